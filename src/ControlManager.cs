/*
 * Turns single-finger touches into actions on farm tiles, and keeps a cursor that follows the
 * finger showing the held item, its count, a forbidden mark and a tip. Side-panel code picks an
 * action or item through UpdateActionSelect and UpdateItemSelect. When a touch starts, the first
 * tile turns that selection into the action used for the whole drag. Each frame Update raycasts
 * from the touch point and hands the hit tile to TouchTile, which exits the previous tile, enters
 * the new one and raises OnTileSelected. Lifting the finger resets the gesture and cancels seed
 * previews that were not applied. Count changes from harvesting, taking or delivering items go out
 * through static events for inventory views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;


/// <summary>
/// 控制角色的动作：抓取、种植
/// </summary>
public class ControlManager : MonoBehaviour
{
    //===========基本信息

    [SerializeField] private GameAction currentActionName;
    /// <summary>
    /// Held item. It is flagged empty in Start and again on every action change, and selecting an
    /// item replaces it with a deep copy.
    /// </summary>
    [SerializeField] private Item currentItem = new Item();
    /// <summary>
    /// Count shown for the held item or, under the Poo action, the poo amount; it becomes 0 when
    /// the cursor is cleared.
    /// </summary>
    [SerializeField] private int currentItemAmount;
    private Image currentCursorImg;
    private Sprite currentCursorIcon;
    private TextMeshProUGUI currentCursorNum;
    private Image forbiddenImg;
    private Image tipBg;
    private TextMeshProUGUI tipText;

    private PopUpWindows popUp;

    /// <summary>
    /// Tile under the finger in the current gesture. Null means no gesture is running, which is how
    /// TouchTile spots the first tile and Update spots a release to clean up.
    /// </summary>
    private TileController lastTileController;
    private TileController lastEnterTile;
    private bool hoverOnSidePanel;
    /// <summary>
    /// Action resolved by the first touched tile from currentActionName. It stays fixed for the
    /// rest of the drag, is what CurrentAction returns, and goes back to Null on release.
    /// </summary>
    private GameAction actionOfBegan;

    [SerializeField] private Sprite harvestIcon;
    [SerializeField] private Sprite shovelIcon;
    [SerializeField] private Sprite nullIcon;

    private Sprite oldSprite;

    /// <summary>
    /// True while the finger is on the tile that started the gesture; tile callbacks receive it to
    /// tell a touch start from a drag onto a later tile.
    /// </summary>
    [SerializeField] private bool firstTouch = true;

    /// <summary>
    /// When true, seed drags over empty tiles are queued as previews instead of being planted tile
    /// by tile.
    /// </summary>
    public bool singleSelectDisabled;

    [SerializeField] private List<TileController> previewTileControllers;

    //===========脚本回调
    public delegate void ActionSelect(GameAction actionName);

    public delegate void ItemSelect(Item itemInfo, string desc, bool isAnimal);

    public delegate void TileSelect(TileController tileController, GameAction action, bool isTouchBegan);

    public delegate void ClientSelect(int index);

    public delegate void ItemNumAdjust(string itemName, int adjustAmount, Vector3 flyFromPos, bool isReverse = false);

    public delegate void PooNumAdjust(int adjustAmount, Vector3 flyFromPos);

    public delegate void RightClickAction();

    public delegate void ClearAction();

    /// <summary>
    /// The events are static, so listeners subscribe without a reference to the instance; every
    /// raise is null-checked and does nothing when there are no subscribers.
    /// </summary>
    public static event RightClickAction OnRightClicked;
    public static event ActionSelect OnActionSelected;
    public static event ActionSelect OnActionHover;
    public static event ActionSelect OnActionHoverExit;
    public static event ItemSelect OnItemSelected;
    public static event ItemSelect OnItemHover;
    public static event ItemSelect OnItemHoverExit;
    public static event TileSelect OnTileSelected;
    public static event ClientSelect OnClientSelected;
    public static event ItemNumAdjust OnItemNumAdjust;
    public static event PooNumAdjust OnPooNumAdjust;
    public static event ClearAction OnClearAction;

    //singleton
    private static ControlManager instance;

    public static ControlManager Instance => instance;

    /// <summary>
    /// Keeps one instance: a later duplicate destroys its own GameObject, and the kept one survives
    /// scene loads.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
        }

        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Reports the action resolved for the running touch, not the one picked on the side panel; it
    /// is Null between gestures.
    /// </summary>
    public GameAction CurrentAction => actionOfBegan;

    public Item CurrentItem
    {
        get => currentItem;
        set => currentItem = value;
    }

    public int CurrentItemAmount
    {
        get => currentItemAmount;
        set => currentItemAmount = value;
    }

    public bool HoverOnSidePanel
    {
        get => hoverOnSidePanel;
        // Moving over the side panel hides the cursor icon if an action is selected; leaving the
        // panel does not show it again here.
        set
        {
            hoverOnSidePanel = value;
            if (currentActionName != GameAction.Null && hoverOnSidePanel)
            {
                HideCursorIcon();
            }
        }
    }

    /// <summary>
    /// Cursor parts are found by child name (Icon, Num, No, TipBg/TipText); a missing child makes
    /// this throw.
    /// </summary>
    private void Start()
    {
        previewTileControllers = new List<TileController>();

        actionOfBegan = GameAction.Null;
        currentItem.isEmpty = true;

        currentCursorImg = transform.Find("Icon").GetComponent<Image>();
        currentCursorNum = transform.Find("Num").GetComponent<TextMeshProUGUI>();
        forbiddenImg = transform.Find("No").GetComponent<Image>();
        tipBg = transform.Find("TipBg").GetComponent<Image>();
        tipText = transform.Find("TipBg").Find("TipText").GetComponent<TextMeshProUGUI>();
    }


    /// <summary>
    /// Seconds left during which Update ignores touches; it keeps counting below zero, which still
    /// passes the check.
    /// </summary>
    private float timer;

    /// <summary>
    /// Blocks touch handling for the next 0.5 seconds of unpaused play; the countdown only runs
    /// while the game is not paused, because Update returns before decrementing.
    /// </summary>
    public void PauseForSeconds()
    {
        timer = 0.5f;
    }

    // Update is called once per frame
    void Update()
    {
        //stop when game paused
        if (PauseHandler.IsGamePause)
        {
            return;
        }

        //timer is running
        timer -= Time.deltaTime;
        if (timer > 0)
        {
            return;
        }

        // Only a single finger that has not ended drives a gesture. Two or more fingers, a lift or
        // no touch fall to the release branch below.
        if (Input.touchCount == 1 && Input.GetTouch(0).phase != TouchPhase.Ended)
        {
            // The cursor object follows the finger, and its position then serves as the ray
            // origin.
            transform.position = Input.GetTouch(0).position;

            int fingerId = Input.GetTouch(0).fingerId;
            // Touches over UI return before raycasting and leave any running gesture as it is.
            if (EventSystem.current.IsPointerOverGameObject(fingerId))
            {
                Debug.Log("touch ui");
                return;
            }

            //on game
            RaycastHit[] hitList = Physics.RaycastAll(Camera.main.ScreenPointToRay(transform.position),
                Mathf.Infinity);
            if (hitList.Length == 0)
            {
                return;
            }

            // Only the first entry of the hits is used; a hit without a TileController gives null,
            // which TouchTile ignores.
            RaycastHit hit = hitList[0];
            TileController tileController = hit.transform.GetComponent<TileController>();
            TouchTile(tileController);
        }
        else
        {
            //catch null trigger
            if (lastTileController != null)
            {
                // Ends the gesture: leaves the last tile, clears the forbidden mark, tip and
                // cursor, sets the action back to Null and cancels any seed previews not applied
                // by ExecutePreviewTiles.
                lastTileController.OnTouchExit();
                this.ActiveCurrentAction();
                this.HideTipText();
                this.HideCursorIcon();
                currentCursorImg.sprite = SetNullSprite(currentCursorIcon);
                actionOfBegan = GameAction.Null;

                lastTileController = null;
                firstTouch = true;
                
                ResetPreviewTiles();
            }
        }
    }

    /// <summary>
    /// pointer script
    /// </summary>
    /// <param name="tileController"></param>
    public void TouchTile(TileController tileController)
    {
        // Staying on the same tile during a drag is ignored, so each tile is entered once per
        // pass.
        if (tileController == null || lastTileController == tileController)
        {
            return;
        }

        //check is shoveling
        //init purchase if shovelinging
        if (tileController.IsShoveling)
        {
            // A shoveling tile opens the shovel window only when it starts the gesture. It still
            // becomes the last tile below, so later tiles in the same drag are not treated as
            // starts.
            if (lastTileController == null)
            {
                Debug.Log("going to pop up the shovel window");
                PauseHandler.GamePause();
                ShovelManager.Instance.OnPauseShovel();
            }
        }
        else
        {
            // firstTouch is true only for the tile that begins the gesture.
            firstTouch = lastTileController == null;
            if (lastTileController == null)
            {
                //确定操作：鼠标点在地块上时可以判定
                actionOfBegan = tileController.getAction(currentActionName);
                Debug.Log("======Touch begin: " + actionOfBegan);
                // Harvest and shovel show their own cursor icon for the drag; other actions keep
                // the icon set by the selection.
                if (actionOfBegan == GameAction.Harvest || actionOfBegan == GameAction.Shovel)
                {
                    if (actionOfBegan == GameAction.Harvest)
                    {
                        currentCursorImg.sprite = harvestIcon;
                    }
                    else
                    {
                        currentCursorImg.sprite = shovelIcon;
                    }

                    currentCursorImg.DOFade(1, 0.1f);
                }
            }
            else
            {
                // On moving to a new tile, the previous one is exited first, and the cursor icon
                // is shown again in case the side panel hid it.
                lastTileController.OnTouchExit();
                if (this.currentActionName != GameAction.Null)
                {
                    ShowCursorIcon();
                }
            }

            // enter decides whether listeners hear about this tile; the touch itself is applied
            // either way.
            bool enter = tileController.OnTouchEnter();
            // Entering with a unit 2 item may merge this tile into a giant tile; no action is
            // taken on the hidden tile, but it is kept as the last tile so the release resets the touch.
            if (!tileController.gameObject.activeInHierarchy) { lastTileController = tileController; return; }
            // With multi-select, seed drags on empty tiles only preview. They are applied by
            // ExecutePreviewTiles or undone on release.
            if (singleSelectDisabled && actionOfBegan == GameAction.Seed && tileController.isEmpty)
            {
                Debug.Log("preview " + tileController.name);
                this.previewTileControllers.Add(tileController);
                tileController.Preview(firstTouch);
            }
            else
            {
                tileController.OnTouch(firstTouch, false);
            }

            // Listeners get the resolved action and whether this tile started the gesture.
            if (OnTileSelected != null & enter)
            {
                OnTileSelected(tileController, actionOfBegan, firstTouch);
            }
        }

        lastTileController = tileController;
    }


    /// <summary>
    /// Applies every queued seed preview as a non-first touch and empties the queue. It must run
    /// before the finger lifts, since release cancels whatever is still queued.
    /// </summary>
    public void ExecutePreviewTiles()
    {
        Debug.Log("ExecutePreviewTiles" + previewTileControllers.Count);
        foreach (var tileController in previewTileControllers)
        {
            if (tileController != null)
            {
                Debug.Log("execute touch:" + tileController.name);
                tileController.OnTouch(false, false);
            }
        }

        previewTileControllers.Clear();
    }

    /// <summary>
    /// Undoes queued previews; tiles destroyed since they were queued are skipped by the null
    /// check.
    /// </summary>
    public void ResetPreviewTiles()
    {
        foreach (var tileController in previewTileControllers)
        {
            if (tileController != null)
            {
                Debug.Log("cancel preview:" + tileController.name);
                tileController.CancelPreview();
            }
        }

        previewTileControllers.Clear();
    }

    //===========执行指定脚本

    /// <summary>
    /// 单选 
    /// </summary>
    public void UpdateActionSelect(GameAction actionName, Sprite sprite = null, int pooNum = 0)
    {
        Debug.Log("action:" + actionName);
        // Null, Harvest or a missing sprite all fall back to the harvest icon.
        if (actionName == GameAction.Null || actionName == GameAction.Harvest || sprite == null)
        {
            sprite = harvestIcon;
        }

        // State is updated before OnActionSelected is raised, so listeners read the new action and
        // the cleared item.
        UpdateActionInfo(actionName, sprite, pooNum);

        if (OnActionSelected != null)
        {
            OnActionSelected(actionName);
        }
    }

    public void HoverAction(GameAction actionName)
    {
        if (OnActionHover != null)
        {
            OnActionHover(actionName);
        }
    }

    public void HoverActionExit(GameAction actionName)
    {
        if (OnActionHoverExit != null)
        {
            OnActionHoverExit(actionName);
        }
    }


    /// <summary>
    ///  单选
    /// </summary>
    /// <param name="itemInfo"></param>
    public void UpdateItemSelect(Item itemInfo, Sprite sprite, int amount, string desc, bool isAnimal)
    {
        // The action must be selected first: it clears the held item, and UpdateItemInfo then sets
        // the new one. The other order would leave the cursor empty.
        if (isAnimal)
        {
            UpdateActionSelect(GameAction.Raise);
        }
        else
        {
            UpdateActionSelect(GameAction.Seed);
        }

        Debug.Log("select:" + itemInfo.name);
        UpdateItemInfo(itemInfo, sprite, amount);

        if (OnItemSelected != null)
        {
            OnItemSelected(itemInfo, desc, isAnimal);
        }
    }


    /// <summary>
    /// 显示物体介绍
    /// </summary>
    /// <param name="itemInfo"></param>
    /// <param name="desc"></param>
    public void HoverItem(Item itemInfo, string desc, bool isAnimal)
    {
        if (OnItemHover != null)
        {
            OnItemHover(itemInfo, desc, isAnimal);
        }
    }

    /// <summary>
    /// 隐藏物体介绍
    /// </summary>
    /// <param name="itemInfo"></param>
    /// <param name="desc"></param>
    public void HoverItemExit(Item itemInfo, string desc, bool isAnimal)
    {
        if (OnItemHoverExit != null)
        {
            OnItemHoverExit(itemInfo, desc, isAnimal);
        }
    }

    /// <summary>
    /// 从集装箱取
    /// </summary>
    /// <param name="num"></param>
    public void UpdateSelectedItemNum(int num, Vector3 flyFromPos)
    {
        //update source list number
        if (OnItemNumAdjust != null)
        {
            // The inventory is told of the change before the held count is checked, so it updates
            // even when the cursor is then cleared.
            OnItemNumAdjust(currentItem.name, num, flyFromPos);
        }

        //remove from source list, hide cursor icon
        if (currentItemAmount + num < 1)
        {
            // A total below 1 empties the cursor instead of being stored. Holding 1 with num -1
            // gives 0, so ClearCursorIcon sets the count to 0; holding 3 gives 2, which is kept.
            this.HideTipText();
            this.ClearCursorIcon();
            return;
        }

        currentItemAmount += num;
        UpdateCursorNum();
    }

    /// <summary>
    /// 卖出
    /// </summary>
    public void DeliverItemToClient(string itemName, int num, Vector3 flyToPos)
    {
        //update target list
        if (OnItemNumAdjust != null)
        {
            // Delivery reuses the item event with isReverse set and the target position passed in
            // the position slot.
            OnItemNumAdjust(itemName, num, flyToPos, true);
        }

        // Only the held stack shrinks; delivering a different item changes just the inventory.
        if (currentItem.name == itemName)
        {
            //remove from source list, hide cursor icon
            if (currentItemAmount + num < 1)
            {
                this.HideTipText();
                this.ClearCursorIcon();
                return;
            }

            currentItemAmount += num;
            UpdateCursorNum();
        }
    }

    /// <summary>
    /// 收获
    /// </summary>
    /// <param name="itemName"></param>
    /// <param name="num"></param>
    public void HarvestItem(string itemName, int num, Vector3 flyFromPos)
    {
        //update source list number
        if (OnItemNumAdjust != null)
        {
            OnItemNumAdjust(itemName, num, flyFromPos);
        }

        // The cursor count follows only when the harvested item is the one being held; a positive
        // total marks the held item as no longer empty.
        if (currentItem.name == itemName)
        {
            //update states
            currentItemAmount += num;
            UpdateCursorNum();

            //change isEmpty status to false
            if (currentItemAmount > 0 && currentItem.isEmpty)
            {
                currentItem.isEmpty = false;
            }
        }
    }

    //===========更新玩家状态

    //玩家选项改变，触发action、item变化
    private void UpdateActionInfo(GameAction actionName, Sprite sprite, int pooNum)
    {
        currentActionName = actionName;
        // Any action change drops the held item, leaving an empty one.
        currentItem = new Item();
        currentItem.isEmpty = true;

        // Null and the actions that wait for an item (Seed, Raise, Feed) show the empty icon; all
        // other actions show the given sprite.
        switch (actionName)
        {
            case GameAction.Null:
            case GameAction.Seed:
            case GameAction.Raise:
            case GameAction.Feed:
                currentCursorIcon = nullIcon;
                break;
            default:
                currentCursorIcon = sprite;
                break;
        }

        UpdateCursorIcon();

        // Only Poo carries a count on the cursor, taken from pooNum; every other action clears the
        // number text.
        if (actionName == GameAction.Poo)
        {
            currentItemAmount = pooNum;
            UpdateCursorNum();
        }
        else
        {
            ClearCursorNum();
        }
    }

    private void UpdateItemInfo(Item itemInfo, Sprite sprite, int amount)
    {
        // The deep copy keeps later edits to the held item, such as isEmpty, off the caller's
        // item.
        currentItem = Item.DeepCopy(itemInfo);
        currentItemAmount = amount;
        currentCursorIcon = sprite;

        UpdateCursorIcon();
        UpdateCursorNum();
    }


    private void ClearCursorIcon()
    {
        // OnClearAction fires first. Then the image is hidden at once by a zero-length fade, and
        // the item is marked empty with a count of 0.
        if (OnClearAction != null)
        {
            OnClearAction.Invoke();
        }

        this.HideCursorIcon();
        currentCursorImg.DOFade(0, 0f);
        currentItem.isEmpty = true;
        currentItemAmount = 0;

        ClearCursorNum();
    }

    private void UpdateCursorIcon()
    {
        // SetNativeSize resizes the image to the new sprite.
        currentCursorImg.sprite = SetNullSprite(currentCursorIcon);
        currentCursorImg.SetNativeSize();
    }

    private void UpdateCursorNum()
    {
    }

    private void ClearCursorNum()
    {
        this.currentCursorNum.text = "";
    }

    public void HideCursorIcon()
    {
        // Icon and number fade out together over 0.1 s.
        currentCursorImg.DOFade(0, 0.1f);
        currentCursorNum.DOFade(0, 0.1f);
    }

    public void ShowCursorIcon()
    {
        // Nothing is shown if no icon has been set.
        if (currentCursorIcon != null)
        {
            currentCursorImg.DOFade(1, 0.1f);
            currentCursorNum.DOFade(1, 0.1f);
        }
    }

    public void DisableCurrentAction()
    {
        this.forbiddenImg.DOFade(1, 0.1f);
    }

    public void DisableCurrentItem()
    {
        // The forbidden mark is shown only while an item is held.
        if (!currentItem.isEmpty)
            this.forbiddenImg.DOFade(1, 0.1f);
    }

    public void ActiveCurrentAction()
    {
        this.forbiddenImg.DOFade(0, 0.1f);
    }

    /// <summary>
    /// 显示tip
    /// </summary>
    /// <param name="text"></param>
    public void ShowTipText(string text)
    {
        this.tipText.text = text;
        // The background fades to 70% opacity and the text to full.
        this.tipBg.DOFade(0.7f, 0.1f);
        this.tipText.DOFade(1f, 0.1f);
    }

    public void HideTipText()
    {
        this.tipBg.DOFade(0f, 0.1f);
        this.tipText.DOFade(0, 0.1f);
    }

    public void UpdatePooNum(int num, Vector3 flyFromPos)
    {
        //remove from source list, hide cursor icon
        if (currentItemAmount + num <= 0)
        {
            // Because the test is <= 0, a total of exactly 0 also clears the cursor, leaving the
            // count at 0. OnPooNumAdjust fires in both cases, after the local update.
            this.ClearCursorIcon();
        }
        else
            currentItemAmount += num;

        if (OnPooNumAdjust != null)
        {
            OnPooNumAdjust(num, flyFromPos);
        }
    }

    private Sprite SetNullSprite(Sprite sprite)
    {
        // Maps a missing sprite to nullIcon so the cursor image never gets a null sprite.
        return (sprite == null) ? nullIcon : sprite;
    }
}
