/*
 * Runs a per-level guided tutorial. Awake reads a JSON list of tutorials from Resources into a
 * dictionary keyed by level id, and InitTutorial picks the current level's array of UISlot steps.
 * TutorialUpdate handles the step at tutorialStep: it finds the target through uIElementsFinder,
 * places the dimming mask or a hand hint, and subscribes one handler to the game event that proves
 * the step was done. That handler unsubscribes itself and calls NextStep. The fields tutorialStep,
 * currentKey, pos, maskScale and isShowMask carry state between these callbacks, and HideMask
 * schedules HideMaskAndNextStep whenever it hides a shown mask. Orientation changes and camera
 * zoom re-place or rescale the mask, and once the last step has passed, animal starvation shows
 * feeding hints.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;
using System.IO;
using System;
using Random = UnityEngine.Random;

public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// The dimming mask. It is fetched again in ChangeMaskDir and OnCameraZoom, and in HideMask
    /// when null, so it follows whatever slot uIElementsFinder returns at that moment.
    /// </summary>
    private Transform MaskTransform;
    [SerializeField] private RawImage imgBg;

    /// <summary>
    /// One tutorial step. The type picks the branch TutorialUpdate runs, and the key is read per
    /// type: "row,col" tiles joined by '-' for Map and HandImage, "row,col:Name" for TileType and
    /// ItemStage, an item name for SeedPanel, part of an action name for ActionPanel, and an order
    /// index or "wait:" plus index for TaskPanel.
    /// </summary>
    [System.Serializable]
    public class UISlot
    {
        public UIElementsType type;
        public string key;
    }

    [System.Serializable]
    public class Tutorial
    {
        public string id;
        public UISlot[] slots;
    }

    /// <summary>
    /// Root object for JsonUtility, which cannot read a top-level JSON array and needs the array
    /// inside an object field.
    /// </summary>
    public class Tutorials
    {
        public Tutorial[] tutorialArray;
    }

    //for editor level
    Dictionary<string, UISlot[]> tutorialDic;
    /// <summary>
    /// Steps of the active level, indexed by tutorialStep. Serialized so the context-menu load and
    /// save commands can show and edit it in the inspector.
    /// </summary>
    [SerializeField] private UISlot[] currentLevelSequance;
    
    //常规道具引导流程
    private int tutorialStep = -1;

    public UIElementsFinder uIElementsFinder;
    /// <summary>
    /// Guards the mask state. ShowMask only does its full work when this is false, and HideMask
    /// only fades and schedules the next step when it is true.
    /// </summary>
    private bool isShowMask;
    /// <summary>
    /// The one hand hint sequence at a time. InitTutorial creates it empty and paused, so IsPlaying
    /// checks never meet null before the first hint.
    /// </summary>
    private Sequence currentHandTween;

    //当前ui位置
    [SerializeField] private Transform currentUISlot;
    //当前ui关键key值
    [SerializeField] private string currentKey;
    /// <summary>
    /// Set by TutorialUpdate and ChangeMaskDir, then read later by ShowMask() and
    /// OnReadyToDeliverToClient, which show the mask after the step was set up.
    /// </summary>
    private Vector3 pos;
    private float maskScale;

    /// <summary>
    /// Prefix meaning "wait for an event first". A TaskPanel step waits for the order to be ready
    /// before showing its mask, and an ActionPanel step waits for the shovel to finish.
    /// </summary>
    public const string waitKey = "wait:";

    /// <summary>
    /// Raised by OnSelectEatItem when the player picks the food that the starve hint pointed to.
    /// </summary>
    public static event SelectedWheat OnSelectedWheat;
    public delegate void SelectedWheat();

    /// <summary>
    /// Must run before InitTutorial, which looks up tutorialDic. The camera's starting orthographic
    /// size becomes the reference that OnCameraZoom scales against.
    /// </summary>
    void Awake()
    {
        string dataStr = Resources.Load("Data/tutorials", typeof(TextAsset)).ToString();  // jsonFile：资源名，不能写后缀名
        Tutorials tListWrapper = JsonUtility.FromJson<Tutorials>(dataStr);
        tutorialDic = new Dictionary<string, UISlot[]>();
        foreach (var tutorial in tListWrapper.tutorialArray)
        {
            // With duplicate ids in the JSON, the later entry overwrites the earlier one.
            tutorialDic[tutorial.id] = tutorial.slots;
        }

        MaskTransform = uIElementsFinder.GetUISlot(UIElementsType.MaskImage, "");
        MaskTransform.gameObject.SetActive(false);
        originCameraSize = Camera.main.orthographicSize;
        CameraMoveAndZoom.OnCameraZoom += OnCameraZoom;
    }

    private void OnDestroy()
    {
        // Static events keep references to this instance, so every handler the controller may have
        // added is removed here.
        CameraMoveAndZoom.OnCameraZoom -= OnCameraZoom;
        CanvasHandler.OnCanvasDirectionChange -= OnCanvasDirectionChange;
        // A step left unfinished keeps its handler on these static events; the next level must
        // not call into this destroyed controller.
        TileController.OnAnimalStarve -= OnAnimalStarve;
        TileController.OnTileStateChange -= OnTileTypeChanged;
        TileController.OnTileStateChange -= OnTileItemStageChanged;
        ControlManager.OnTileSelected -= OnTileSelect;
        ControlManager.OnActionSelected -= OnActionSelected;
        ControlManager.OnItemSelected -= OnSeedItemSelect;
        ControlManager.OnItemSelected -= OnSelectEatItem;
        ClientSlotController.OnReadyToDeliverToClient -= OnReadyToDeliverToClient;
        ClientSlotController.OnDeliveredToClient -= OnDeliveredToClient;
        ShovelManager.EndingShovel -= OnShovelEnd;
        AcceleratorButtonController.OnAccelerateStateChange -= OnAccelerateClicked;
        // Cancels every pending Invoke on this behaviour, including delayed NextStep,
        // HideMaskAndNextStep, HideMaskAndStartTimer and ChangeMaskDir.
        CancelInvoke();
    }

    /// <summary>
    /// Delay before the level clock starts: 2.5s per client plus 1.5s per order. For example, two
    /// clients with 3 and 1 orders give 5 + 4.5 + 1.5 = 11s.
    /// </summary>
    private float GetWaitTime()
    {
        var clients = LevelDataBase.getClientDatas();
        float t = clients.Length * 2.5f;
        foreach (var item in clients)
        {
            t += item.orders.Length * 0.5f * 3f;
        }
        return t;
    }

    //trigger by gameManager
    public static bool hasTutorial = false;

    /// <summary>
    /// Resets the per-level state and then starts either the task preview or, for levels without a
    /// tutorial, only the delayed clock.
    /// </summary>
    public void InitTutorial(UIElementsFinder _uiElementsFinder)
    {
        uIElementsFinder = _uiElementsFinder;
        Debug.Log("inittutorial");

        isShowMask = true;
        tutorialStep = 0;
        currentKey = "";
        currentUISlot = null;
        tileSelectCounter = 0;
        // An empty, paused sequence gives HideMask and HandAnimation a valid object to test
        // IsPlaying on.
        currentHandTween = DOTween.Sequence();
        currentHandTween.Pause();

        //init current tutorial
        if (currentLevelSequance == null)
        {
            currentLevelSequance = new UISlot[] { };
        }

        //stop tutorial
        if (!tutorialDic.TryGetValue(GameManager.Instance.currentLevelId, out UISlot[] slots))
        {
            // A sequence left from an earlier level is dropped, so the step HideMask schedules
            // finds nothing to run.
            currentLevelSequance = new UISlot[] { };
            HideMask(0, 0f);
            Debug.Log("No tutorial, will start timer in " + GetWaitTime() + "s");
            Invoke("HideMaskAndStartTimer", GetWaitTime());
            hasTutorial = false;
            return;
        }

        //init events
        hasTutorial = true;
        currentLevelSequance = slots;

        // These two handlers are added only for tutorial levels. Both are removed in OnDestroy.
        CanvasHandler.OnCanvasDirectionChange += OnCanvasDirectionChange;
        TileController.OnAnimalStarve += OnAnimalStarve;

        // Clears any timer still pending from an earlier level before the preview is scheduled.
        CancelInvoke();
        // An entry whose slot array is empty gets neither a preview nor a clock from this method.
        if (currentLevelSequance.Length != 0)
        {
            Invoke("TaskHighLightTutorial", 0.2f);
        }
    }

    [ContextMenu("LoadCurrentTutorial")]
    void LoadCurrentSequence()
    {
        string dataStr = Resources.Load("Data/tutorials", typeof(TextAsset)).ToString();  // jsonFile：资源名，不能写后缀名
        Tutorials tListWrapper = JsonUtility.FromJson<Tutorials>(dataStr);
        tutorialDic = new Dictionary<string, UISlot[]>();
        currentid = GetComponent<GameManager>().currentLevelId;
        foreach (var tutorial in tListWrapper.tutorialArray)
        {
            tutorialDic[tutorial.id] = tutorial.slots;
            if (tutorial.id == currentid)
            {
                currentLevelSequance = tutorial.slots;
                return;
            }
        }

        currentLevelSequance = new UISlot[] { };
        Debug.Log("init tutorial:" + currentLevelSequance.Length);
    }

    /// <summary>
    /// Level id last read by the LoadCurrentTutorial context menu.
    /// </summary>
    public string currentid;

    [ContextMenu("SaveCurrentTutorial")]
    void SaveCurrentSequence()
    {
        if (currentLevelSequance.Length == 0)
        {
            return;
        }
        string dataStr = Resources.Load("Data/tutorials", typeof(TextAsset)).ToString();  // jsonFile：资源名，不能写后缀名
        Tutorials tListWrapper = JsonUtility.FromJson<Tutorials>(dataStr);
        List<Tutorial> tList = new List<Tutorial>(tListWrapper.tutorialArray);
        Tutorial tutorial = new Tutorial();
        tutorial.id = GetComponent<GameManager>().currentLevelId;
        tutorial.slots = currentLevelSequance;
        tList.Add(tutorial);
        tListWrapper.tutorialArray = tList.ToArray();
        dataStr = JsonUtility.ToJson(tListWrapper);
        File.WriteAllText("Assets/Resources/Data/tutorials1", dataStr);
    }

    /// <summary>
    /// Previews the first task slot (key "0") with the mask placed at an offset from its first
    /// child. It then schedules HideMaskAndStartTimer, which starts the clock and, through
    /// HideMask, leads into step 0. If the slot is not found, no timer is scheduled here.
    /// </summary>
    void TaskHighLightTutorial()
    {

        //获取第一个任务坐标，并且高亮显示
        UISlot startHighLight = new UISlot();
        startHighLight.type = UIElementsType.TaskPanel;
        startHighLight.key = "0";
        Transform t = uIElementsFinder.GetUISlot(startHighLight.type, startHighLight.key);
        MaskTransform.gameObject.SetActive(true);
        if (t)
        {
            // InitTutorial left isShowMask true, so this call only moves the mask, which the line
            // above already activated. Because isShowMask stays true, the later HideMask fades the
            // mask and advances the step.
            ShowMask(0.7f, 0.3f, t.GetChild(0).transform.position + new Vector3(-10, 60, 0), 1f, false);
            // Setting the step to -1 makes the increment in HideMaskAndNextStep land on step 0 once
            // this preview mask is hidden.
            tutorialStep = -1;//让下一关提到指定索引的步骤上
            //开启定时导航
            Invoke("HideMaskAndStartTimer", GetWaitTime());
        }
    }


    /// <summary>
    /// Handles exactly one step: it hides the previous hint, resolves the new target, subscribes
    /// the completion handler and, for most types, shows the mask.
    /// </summary>
    void TutorialUpdate()
    {
        //hide hand animation
        HideMask(0f, 0.3f);
        // A step of -1 (during the preview) or past the end (a finished tutorial) stops here
        // without subscribing anything.
        if (tutorialStep < 0 || tutorialStep >= currentLevelSequance.Length)
        {
            Debug.Log("invaild step:" + tutorialStep);
            return;
        }
        //一次只执行一步
        var step = currentLevelSequance[tutorialStep];
        // A step with an empty key subscribes no handler, so no event moves the tutorial on from
        // it.
        if (string.IsNullOrEmpty(step.key))
        {
            Debug.Log("Tutorial: key is empty at step:" + tutorialStep);
            return;
        }
        //particular process
        if (step.type == UIElementsType.MaskImage && step.key == "0")
        {
            MaskTransform.gameObject.SetActive(false);
            Debug.Log("hide mask / disable hand animation ");
            return;
        }

        Debug.Log(step.type + " " + step.key); 

        Transform uiSlot = uIElementsFinder.GetUISlot(step.type, step.key);
        if (uiSlot == null)
        {
            Debug.Log("Tutorial: current slot is empty");
            return;
        }

        // These fields are what the completion handlers compare against and what ShowMask() later
        // reads.
        currentUISlot = uiSlot;
        currentKey = step.key;
        pos = currentUISlot.position;
        maskScale = 2f;

        switch (step.type)
        {
            case UIElementsType.Map:
                MaskTransform.gameObject.SetActive(false);
                // Worked example: landscape gives 8, so with an orthographic size of 5 the ratio
                // is 1.6 and Max keeps 2. With size 3 it is 2.67. Portrait gives 12, so size 5
                // yields 2.4.
                float wh = uIElementsFinder.canvasHandler.isLandScape ? 8 : 12;

                maskScale = Mathf.Max(maskScale, wh / Camera.main.orthographicSize);
                

                Debug.Log("maskScale: " + maskScale);
                // The target is nudged by 0.3 on x and z before projection, so the mask sits on
                // the tile rather than on its pivot.
                pos = Camera.main.WorldToScreenPoint(currentUISlot.position + new Vector3(0.3f, 0f, 0.3f));
                ControlManager.OnTileSelected += OnTileSelect;
                break;
            case UIElementsType.TaskPanel:
                pos = uiSlot.GetChild(0).transform.position;
                // A wait key returns before ShowMask. OnReadyToDeliverToClient shows the mask
                // later, using the pos and maskScale stored here.
                if (currentKey.Contains(waitKey))
                {
                    Debug.Log("subscribe to OnReadyToDeliverToClient");
                    ClientSlotController.OnReadyToDeliverToClient += OnReadyToDeliverToClient;
                    return;
                }
                else
                {
                    Debug.Log("subscribe to delivered");

                    ClientSlotController.OnDeliveredToClient += OnDeliveredToClient;
                }
                break;
            case UIElementsType.ActionPanel:
                if (currentKey.Contains(waitKey))
                {
                    Debug.Log("subscribe to ending shovel");
                    // If the shovel is not in use there is nothing to wait for, so the step
                    // advances at once.
                    if (ShovelManager.Instance.isUsing)
                    {
                        ShovelManager.EndingShovel += OnShovelEnd;
                    }
                    else
                    {
                        NextStep();
                    }
                    return;
                }
                else
                {
                    ControlManager.OnActionSelected += OnActionSelected;
                }
                break;
            case UIElementsType.SeedPanel:
                ControlManager.OnItemSelected += OnSeedItemSelect; 
                break;
            case UIElementsType.HandImage:
                // The path animation shows its own hint and subscribes OnTileSelect itself, so the
                // mask is not shown.
                HandAnimation(currentUISlot, step.key);
                return;
            case UIElementsType.TileType:
                // TileType and ItemStage steps wait silently for a tile state that matches the
                // key, with no mask.
                TileController.OnTileStateChange += OnTileTypeChanged;
                return;
            case UIElementsType.ItemStage:
                TileController.OnTileStateChange += OnTileItemStageChanged;
                return;
            case UIElementsType.AccelerateBar:
                AcceleratorButtonController.OnAccelerateStateChange += OnAccelerateClicked;
                break;
            default:
                break;
        }

        Debug.Log(pos);
        // Reached by Map, non-wait TaskPanel, non-wait ActionPanel, SeedPanel, AccelerateBar and
        // the default case.
        ShowMask();
    }

    /// <summary>
    /// A key containing "1" expects double speed to be switched on, any other key expects it
    /// switched off. Key "1" with IsTwiceSpeed true advances, and key "0" with IsTwiceSpeed false
    /// also advances.
    /// </summary>
    void OnAccelerateClicked(bool IsTwiceSpeed)
    {
        //only open 1
        if (currentKey.Contains("1") == IsTwiceSpeed)
        {
            AcceleratorButtonController.OnAccelerateStateChange -= OnAccelerateClicked;
            NextStep();
        }
    }

    void ShowMask()
    {
        ShowMask(0.7f, 0.3f, pos, maskScale);
    }

    /// <summary>
    /// Public hook that advances the step directly, with no check of the current key.
    /// </summary>
    public void OnPointerDown()
    {
        Debug.Log("Tutorial:OnPointerDown");
        NextStep();
    }

    /// <summary>
    /// True when "row,col" equals one of the pieces that MapManager.DivideStr gives from currentKey
    /// split on '-'.
    /// </summary>
    public bool isOnOneofTheSwipingTiles(int row, int col)
    {
        string[] substr = MapManager.DivideStr(currentKey, '-');
        string coordinate = row + "," + col;
        if (Array.IndexOf(substr, coordinate) >= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts a tile only if its position in the path equals the counter, and only the first tile
    /// may come from a touch-began. For path "1,1-1,2", a began touch on 1,1 at counter 0 passes,
    /// then a drag onto 1,2 passes at counter 1.
    /// </summary>
    bool SwipeRight(bool isTouchBegan, int row, int col, string[] substr)
    {
        string coordinate = row + "," + col;
        Debug.Log($"check tile:{coordinate} isBegan:{isTouchBegan} index of touched tile:{Array.IndexOf(substr, coordinate)} counter: {tileSelectCounter}");
        if (Array.IndexOf(substr, coordinate) == tileSelectCounter && isTouchBegan == (tileSelectCounter == 0))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Progress along a multi-tile path. It is reset by InitTutorial, by a wrong strict tile and on
    /// completion.
    /// </summary>
    int tileSelectCounter = 0;

    public void OnTileSelect(TileController tileController, GameAction action, bool isTouchBegan)
    {
        if (currentKey.Contains("-"))
        {
            string[] substr = MapManager.DivideStr(currentKey, '-');
            // The strict flag comes from a ":strict" key in HandAnimation and demands the tiles in
            // order. Without it, any touch on a path tile counts, and repeats count again.
            if (ControlManager.Instance.singleSelectDisabled)
            {
                if (SwipeRight(isTouchBegan, tileController.Row, tileController.Col, substr))
                {
                    tileSelectCounter++;
                }
                else
                {
                    Debug.Log($"wrong sequence, reset counter");
                    tileSelectCounter = 0;
                }

                Debug.Log(
                    "hand animation select counter:" + tileSelectCounter);
            }
            else if (isOnOneofTheSwipingTiles(tileController.Row, tileController.Col))
            {
                tileSelectCounter++;
                Debug.Log(
                    "current counter:" + tileSelectCounter);
            }

            
            // After the last tile, the selection is executed and NextStep is delayed by 0.6 + 0.4
            // per tile minus the time since the hand started. With 3 tiles and 1s elapsed that is
            // 1.8 - 1 = 0.8s, and a negative value becomes 0.
            if (tileSelectCounter >= substr.Length)
            {
                tileSelectCounter = 0;
                ControlManager.Instance.singleSelectDisabled = false;
                ControlManager.Instance.ExecutePreviewTiles();
                ControlManager.OnTileSelected -= OnTileSelect;
                double waitTime = 0.3f + 0.4f * substr.Length + 0.3 - (Time.time - handAniStartTime);
                Invoke("NextStep", Mathf.Max(0, (float)waitTime));
            }
            return;
        }

        // A single-tile step matches by transform against the slot that TutorialUpdate resolved.
        if (tileController.transform == currentUISlot)
        {
            ControlManager.OnTileSelected -= OnTileSelect;

            NextStep();
        }
    }

    public void OnTileItemStageChanged(int row, int col, Item currentItem, ItemStage currentItemStage, TileType currentTileType, TileStatus currentTileStatus)
    {
        // Key format "row,col:Stage". For example, tile 2,3 reaching a stage named Ripe gives
        // "2,3:Ripe".
        var str = row + "," + col + ":" + currentItemStage.ToString();
        if (str == currentKey)
        {
            TileController.OnTileStateChange -= OnTileItemStageChanged;
            NextStep();
        }
    }

    public void OnTileTypeChanged(int row, int col, Item currentItem, ItemStage currentItemStage, TileType currentTileType, TileStatus currentTileStatus)
    {
        var str = row + "," + col + ":" + currentTileType.ToString();
        Debug.Log(str + " : " + currentKey);
        if (str == currentKey)
        {
            TileController.OnTileStateChange -= OnTileTypeChanged;
            NextStep();
        }
    }

    /// <summary>
    /// "wait:" + index must equal the key, so "wait:2" matches only client 2. The key is then
    /// rewritten to "2" so that OnDeliveredToClient matches the same client.
    /// </summary>
    public void OnReadyToDeliverToClient(int index)
    {
        Debug.Log("ready deliver to client" + $"{index}" + "：" + currentKey);
        //订单需要补进currentKey
        if (waitKey + index == currentKey)
        {
            ///first client is ready
            ClientSlotController.OnReadyToDeliverToClient -= OnReadyToDeliverToClient;
            ShowMask(0.7f, 0.3f, pos, maskScale);
            Debug.Log("subscribe to delivered event");
            currentKey = index.ToString();
            ClientSlotController.OnDeliveredToClient += OnDeliveredToClient;
        }
    }

    public void OnDeliveredToClient(int index)
    {
        Debug.Log("on delivered to client" + $"{index}" + "：" + currentKey);
        if (index.ToString() == currentKey)
        {
            ClientSlotController.OnDeliveredToClient -= OnDeliveredToClient;
            NextStep();
        }
    }

    /// <summary>
    /// Matches when the selected item's name equals the key.
    /// </summary>
    void OnSeedItemSelect(Item itemInfo, string desc, bool isAnimal)
    {
        if (itemInfo.name == currentKey)
        {
            Debug.Log("selected seed");
            ControlManager.OnItemSelected -= OnSeedItemSelect;
            NextStep();
        }
    }

    void OnActionSelected(GameAction action)
    {
        // Substring match, so the key may be any part of the action's name.
        if (action.ToString().Contains(currentKey))
        {
            ControlManager.OnActionSelected -= OnActionSelected;
            NextStep();
        }
    }

    void OnShovelEnd()
    {
        ShovelManager.EndingShovel -= OnShovelEnd;
        NextStep();
    }

    /// <summary>
    /// Every completion handler calls this after unsubscribing itself. HideMaskAndNextStep and
    /// OnPointerDown call it too.
    /// </summary>
    void NextStep()
    {
        tutorialStep++;
        TutorialUpdate();
    }

    //最上的遮罩
    public void ShowMask(float colorAlpha, float spendTime, Vector3 Maskpos, float maskScale, bool handAnimation = true)
    {
        // The position is always updated. Showing the hand, activating the mask, scaling it,
        // setting the raycast radius (40 per unit of scale, so 80 at scale 2) and fading run only
        // while the mask is hidden.
        MaskTransform.position = Maskpos;
        if (!isShowMask)
        {
            if (handAnimation)
            {
                HandAnimation(Maskpos);
            }
                
            MaskTransform.gameObject.SetActive(true);
            MaskTransform.localScale = maskScale * Vector3.one;
            MaskTransform.GetComponent<ImageRaycast>().raycastRaydius = 40f * maskScale;
            imgBg = MaskTransform.GetComponentInChildren<RawImage>();
            imgBg.DOKill();
            imgBg.DOFade(colorAlpha, spendTime);
            isShowMask = true;
            
        }
    }

    /// <summary>
    /// Starts the level clock with the level's time limit and hides the mask. Through HideMask it
    /// also schedules the step that follows the preview.
    /// </summary>
    void HideMaskAndStartTimer()
    {
        HideMask(0, 0.3f);//防止手势特效意外被杀
        TimeCounter.initClockStar(LevelDataBase.getTimeLimit());
        MaskTransform.gameObject.SetActive(false);
        isAnimaOver = true;
    }

    public void HideMask(float colorAlpha, float spendTime)
    {
        // A playing hand hint is killed with complete:true, and both the hand and its path line
        // are hidden.
        if (currentHandTween.IsPlaying())
        {
            currentHandTween.Pause();
            DOTween.Kill(currentHandTween, complete: true);
            var handT = uIElementsFinder.GetUISlot(UIElementsType.HandImage, "");
            var hand = handT.gameObject;
            if (hand != null)
            {
                Debug.Log("disable hand animation:" + hand.name);
                hand.SetActive(false);
                hand.GetComponentInChildren<LineRenderer>(true).gameObject.SetActive(false);
            }
        }
        if (isShowMask)
        {
            isShowMask = false;
            // The mask can be missing here when the canvas layout has replaced it, so it is
            // fetched again before fading.
            if (MaskTransform == null)
            {
                MaskTransform = uIElementsFinder.GetUISlot(UIElementsType.MaskImage, "");
            }
            imgBg = MaskTransform.GetComponentInChildren<RawImage>();
            if (imgBg)
            {
                imgBg.DOKill();
                imgBg.DOFade(0, 0.3f);
            }
            // Every HideMask that actually hides a shown mask schedules HideMaskAndNextStep, which
            // advances the step; TutorialUpdate begins with HideMask, so advancing depends on
            // isShowMask having been set by the previous ShowMask.
            Invoke("HideMaskAndNextStep", 0.4f);
        }
    }


    /// <summary>
    /// Runs 0.4s after HideMask, once the 0.3s fade is done, then moves on.
    /// </summary>
    public void HideMaskAndNextStep()
    {
        MaskTransform.gameObject.SetActive(false);
        NextStep();
    }

    /// <summary>
    /// After an orientation change, fetches the mask again and recomputes pos for the current step
    /// by the same rules as TutorialUpdate, but without subscribing any events. It then moves the
    /// mask and the hand.
    /// </summary>
    public void ChangeMaskDir()
    {
        // Past the last step the finished tutorial has no slot, and its mask stays hidden.
        if (tutorialStep >= currentLevelSequance.Length)
        {
            return;
        }
        MaskTransform = uIElementsFinder.GetUISlot(UIElementsType.MaskImage, "");
        if (tutorialStep >= 0 && tutorialStep < currentLevelSequance.Length)
        {
            MaskTransform.gameObject.SetActive(true);
        }
        imgBg = MaskTransform.GetComponentInChildren<RawImage>();
        imgBg.DOKill();
        imgBg.DOFade(0.7f, 0.3f);

        // During the preview (step -1) the fade is restored, but no step is repositioned.
        if (tutorialStep < 0)
        {
            return;
        }

        var step = currentLevelSequance[tutorialStep];
        Transform uiSlot = uIElementsFinder.GetUISlot(step.type, step.key);


        currentUISlot = uiSlot;
        currentKey = step.key;
        pos = currentUISlot.position;
        maskScale = 2f;

        switch (step.type)
        {
            case UIElementsType.Map:
                MaskTransform.gameObject.SetActive(false);
                float wh = uIElementsFinder.canvasHandler.isLandScape ? 8 : 12;


                maskScale = Mathf.Max(maskScale, wh / Camera.main.orthographicSize);

                pos = Camera.main.WorldToScreenPoint(currentUISlot.position + new Vector3(0.3f, 0f, 0.3f));
                break;
            case UIElementsType.TaskPanel:
                pos = uiSlot.GetChild(0).transform.position;
                break;
        }

        MaskTransform.position = pos;
        HandAnimation(pos);
    }

    public void OnCanvasDirectionChange(bool islandsacpe)
    {
        // Because of the 0.5s delay, ChangeMaskDir reads slot positions after the switch rather
        // than in the same frame.
        Invoke("ChangeMaskDir", 0.5f);
    }

    /// <summary>
    /// Single-point hint: the hand moves to pos over 0.3s and fades in from transparent, then the
    /// hand and press indicator pulse in 100 yoyo loops of 0.3s.
    /// </summary>
    void HandAnimation(Vector3 pos)
    {
        var handT = uIElementsFinder.GetUISlot(UIElementsType.HandImage, "");
        if (handT == null)
        {
            Debug.Log("error: can't find hand transform");
            return;
        }

        handT.gameObject.SetActive(true);

        if (currentHandTween.IsPlaying())
        {
            DOTween.Kill(currentHandTween);//picked map can lead to hand missing.
        }

        var hand = handT.Find("Hand").GetComponent<Image>();
        var pressedIndi = handT.Find("PressedIndication").GetComponent<Image>();
        pressedIndi.transform.localScale = Vector3.one;
        hand.transform.localScale = Vector3.one;
        hand.color = new Color(1, 1, 1, 0);
        pressedIndi.color = new Color(1, 1, 1, 0);

        currentHandTween = DOTween.Sequence();
        currentHandTween.Append(handT.DOMove(pos, 0.3f));
        currentHandTween.Join(hand.DOFade(1f, 0.2f).SetDelay(0.1f));
        currentHandTween.Append(hand.transform.DOScale(1.2f, 0.3f).SetLoops(100, LoopType.Yoyo));
        currentHandTween.Join(pressedIndi.transform.DOScale(1.2f, 0.3f).SetLoops(100, LoopType.Yoyo));
        currentHandTween.Join(pressedIndi.DOFade(0.8f, 0.3f).SetLoops(100, LoopType.Yoyo));
        currentHandTween.Play();
    }

    bool isAnimaOver = false;

    /// <summary>
    /// Path hint: a ":strict" suffix is removed from the key and turns on in-order selection. The
    /// method subscribes OnTileSelect and draws a line through the tiles. The hand walks 0.4s per
    /// tile and loops forever until HideMask or another hint kills it.
    /// </summary>
    Transform HandAnimation(Transform handTransform, string key)
    {
        if (currentHandTween.IsPlaying())
        {
            DOTween.Kill(currentHandTween, complete: false);
            handTransform.gameObject.SetActive(false);
        }

        if (key.Contains(":strict"))
        {
            ControlManager.Instance.singleSelectDisabled = true;
            key = key.Remove(key.LastIndexOf(":strict"));
            currentKey = key;
        }

        string[] substr = MapManager.DivideStr(key, '-');
        if (substr == null && substr.Length == 0)
        {
            return null;
        }

        ControlManager.OnTileSelected += OnTileSelect;
        int size = substr.Length;
        Vector2[] tileCoordinate = new Vector2[size];
        Vector3[] positions = new Vector3[size];
        Vector3[] positions_height = new Vector3[size];
        for (int i = 0; i < size; i++)
        {
            var str = substr[i];
            var t = uIElementsFinder.GetUISlot(UIElementsType.Map, str);
            if (i == 0)
            {
                // currentUISlot becomes the first tile, even if a later tile then fails to
                // resolve.
                currentUISlot = t;
            }
            if (t == null)
            {
                Debug.Log("can't find tile by " + str);
                return null;
            }
            //拿到每一个操作地块的投屏坐标
            positions_height[i] = t.position;
            // The line points sit at height 0.4 above the tile positions.
            positions_height[i].y = 0.4f;
            positions[i] = Camera.main.WorldToScreenPoint(t.position + new Vector3(0.3f, 0f, 0.3f));
        }
        handTransform.gameObject.SetActive(true);
        handTransform.position = positions[0];
        var hand = handTransform.Find("Hand").GetComponent<Image>();
        var pressedIndi = handTransform.Find("PressedIndication").GetComponent<Image>();
        pressedIndi.transform.localScale = Vector3.one;
        hand.transform.localScale = Vector3.one;
        hand.color = new Color(1, 1, 1, 0);
        pressedIndi.color = new Color(1, 1, 1, 0);

        //add line renderer
        var lr = handTransform.GetComponentInChildren<LineRenderer>(true);
        lr.gameObject.SetActive(true);
        lr.positionCount = positions_height.Length;
        lr.SetPositions(positions_height);

        currentHandTween = DOTween.Sequence();
        currentHandTween.Append(hand.DOFade(0.7f, 0.2f));
        currentHandTween.Join(pressedIndi.DOFade(1.0f, 0.3f));
        currentHandTween.Join(pressedIndi.transform.DOScale(1.2f, 0.2f));
        for (int i = 0; i < size; i++)
        {
            currentHandTween.Append(handTransform.DOMove(positions[i], 0.4f));
        }
        currentHandTween.Append(hand.DOFade(0.0f, 0.2f));
        currentHandTween.Join(pressedIndi.DOFade(0.0f, 0.3f));
        currentHandTween.AppendInterval(0.3f);
        currentHandTween.SetLoops(-1);
        currentHandTween.Play();
        // OnTileSelect subtracts this time to work out how much of the hand loop has already
        // played.
        handAniStartTime = Time.time;
        return null;
    }

    float handAniStartTime;

    float originCameraSize;
    /// <summary>
    /// Mask scale is clamp(0.5 × maskScale × originCameraSize / size, 2, 9). With maskScale 2 and a
    /// start size of 5: size 2.5 gives 2, size 1 gives 5, and size 10 is clamped up to 2.
    /// </summary>
    public void OnCameraZoom(float size)
    {
        MaskTransform = uIElementsFinder.GetUISlot(UIElementsType.MaskImage, "");
        imgBg = MaskTransform.GetComponentInChildren<RawImage>();
        MaskTransform.localScale = Mathf.Clamp(0.5f * maskScale * originCameraSize / size, 2, 9) * Vector3.one;
    }

    /// <summary>
    /// Acts only after the last step on levels that have a sequence. It restores timeScale from the
    /// accelerator state, does nothing more for dead animals, and for a starving animal points the
    /// hand at the first food with more than one in stock.
    /// </summary>
    public void OnAnimalStarve(bool isStarve, bool isDead, string coordinate, string itemName)
    {
        //seeds have higher priority
        if (tutorialStep < currentLevelSequance.Length || currentLevelSequance.Length < 1)
        {
            return;
        }

        var bar = uIElementsFinder.GetUISlot(UIElementsType.AccelerateBar, "");
        if(bar == null)
        {
            return;
        }

        Time.timeScale = bar.GetComponent<AcceleratorButtonController>().IsTwiceSpeed() ? 2 : 1;
        if (isDead)
        {
            return;
        }

        var handT = uIElementsFinder.GetUISlot(UIElementsType.HandImage, "");
        if (currentHandTween.IsPlaying())
        {
            currentHandTween.Pause();
            DOTween.Kill(currentHandTween, complete: true);
            var hand = uIElementsFinder.GetUISlot(UIElementsType.HandImage, "").gameObject;
            if (hand != null)
            {
                hand.SetActive(false);
            }
        }

        if (isStarve)
        {
            Time.timeScale = 1;
            var itemInfo = ItemBase.getItemInfo(itemName);
            var eatItems = itemInfo.eatItems;
            //遍历本地块所能吃的所有东西，如果有足够的资源可以进行吃，则通知手势高亮
            foreach (var eatItem in eatItems)
            {
                // A count of 0 or 1 is skipped. For example, 1 left is skipped and 2 left gets a
                // hint.
                if (GameManager.Instance.GetItemNumByName(eatItem) <= 1)
                {
                    Debug.Log("eat item " + eatItem + " has only one left. Skip");
                    continue;
                }
                //if the right item is already in hand, hand animate at the animal tile
                if (ControlManager.Instance.CurrentItem.name == eatItem)
                {
                    Debug.Log("please select " + eatItem);
                    // When the right food is already selected, the hand points at the animal's
                    // tile, offset down by 0.5 on screen-space projection input.
                    pos = Camera.main.WorldToScreenPoint(uIElementsFinder.GetUISlot(UIElementsType.Map, coordinate).position + new Vector3(0.3f, -0.5f, 0.3f));
                    HandAnimation(pos);
                    return;
                }
                else//otherwise hand animate at the seed panel position
                {
                    Debug.Log("please feed " + itemName);
                    currentKey = eatItem; 
                    // The key now holds the food name, which OnSelectEatItem compares against.
                    // A handler left from an earlier starve is dropped first, so it runs once.
                    ControlManager.OnItemSelected -= OnSelectEatItem;
                    ControlManager.OnItemSelected += OnSelectEatItem;
                    var t = uIElementsFinder.GetUISlot(UIElementsType.SeedPanel, eatItem).position;
                    HandAnimation(t);
                    return;
                }
            }
        }
        else
        {
            //恢复
            ControlManager.OnItemSelected -= OnSelectEatItem;
            handT.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Stays subscribed after firing. It is removed only on recovery, or just before being added
    /// again for a new starve.
    /// </summary>
    void OnSelectEatItem(Item itemInfo, string desc, bool isAnimal)
    {
        if (itemInfo.name == currentKey)
        {
            if (OnSelectedWheat != null)
            {
                OnSelectedWheat();
            }
        }
    }
}
