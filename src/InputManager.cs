/*
 * Turns single-touch input and number-key hotkeys into farm actions on grid tiles, and draws the
 * cursor, tile highlights, a placement preview and text hints while doing so. Each frame, Update
 * raycasts under the touch and finds the TileSimple that was hit. It then switches on the drag
 * selection held in ItemDragHandler, checks the action against the tile type and the stock counts
 * in DigitsManager, and applies it on a tap. Harvesting and manure collection go through
 * OnManipulateMultiTiles and ChooseManipulation, which act on the touched tile and its neighbours.
 * The static isDigging flag is set by HighlightDiggingTile and cleared by CancelDiggingHighLight;
 * while it is set, these actions shrink to one tile.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Must sit on an object whose first eight children are highlight markers, each with a
/// SpriteRenderer and a child SpriteRenderer. Update hides them, OnManipulateMultiTiles places
/// children zero to seven over neighbouring tiles, and child seven doubles as the digging marker.
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Shows the stock count of the selected item next to the finger; Update clears it every frame
    /// and refills it only when a tile is under the touch.
    /// </summary>
    public Text txtNumUsed;
    /// <summary>
    /// Short label naming the action the touch would perform; it is emptied whenever no action is
    /// taken.
    /// </summary>
    public Text txtActionIndicator;
    /// <summary>
    /// Source of stock counts, the pause flag, the level number and the manure operations used
    /// throughout Update.
    /// </summary>
    public DigitsManager digitsManager;
    public Transform t_canvas;
    /// <summary>
    /// Main highlight placed on the touched tile; it is parked at IMPOSSIBLE_POS whenever nothing
    /// is touched.
    /// </summary>
    public Transform _thighlight;
    /// <summary>
    /// Hint text, either faded by PlayTextNodification or set directly by Update to explain why an
    /// action is refused.
    /// </summary>
    public Text textNodification;
    /// <summary>
    /// Cursor that follows the finger; its sprite tracks the action and the tile type, and its
    /// colour turns grey when the action is not allowed.
    /// </summary>
    [SerializeField] private SpriteRenderer spCurser;
    [SerializeField] private SpriteRenderer spAutoCurser;
    /// <summary>
    /// Ghost of the item that would be placed; it is moved onto the tile when a placing action is
    /// valid and cleared at the start of every frame.
    /// </summary>
    [SerializeField] private SpriteRenderer spShadeIndication;
    /// <summary>
    /// Written every frame from GetHotKey and by the button handlers, and exposed through
    /// manipulationState; the per-tile switch in Update reads ItemDragHandler.currentState instead.
    /// </summary>
    private ManipulationState _state = ManipulationState.None;
    private ManipulationState _autoState = ManipulationState.None;
    /// <summary>
    /// Static so other components can read it. It is true between HighlightDiggingTile and
    /// CancelDiggingHighLight, and while it is true, manure and harvest act on the touched tile
    /// alone.
    /// </summary>
    public static bool isDigging = false;
    public static bool isTouchingOnBar;

    /// <summary>
    /// Neighbourhood size passed to TileGenerator.OnGetAround; it starts at 1, and
    /// updateHarvestArea sets it to 1 while digging and 3 otherwise.
    /// </summary>
    int _selectSize = 1;
    int maxSelectSize = 1;
    SpriteManager spriteManager;
    /// <summary>
    /// The button last pressed through one of the Input handlers; init clears it.
    /// </summary>
    private Transform tBtnDragged;
    private Vector3 originalPos;

    //Displaying
    Sequence textNodificationSequence;
    /// <summary>
    /// Created in init; the Play methods append their tweens to these sequences.
    /// </summary>
    Sequence curserScalingSequence;
    Sequence buttonScalingSequence;

    /// <summary>
    /// Tile handled on the previous frame. It stops a held touch from repeating an action on the
    /// same tile, lets a shovel preview be reverted when the finger moves, and is the tile
    /// CancelDigging marks after the digging pop-up.
    /// </summary>
    TileSimple lastTile;

    /// <summary>
    /// Pop-up opened when the digging tile is tapped with nothing selected.
    /// </summary>
    public PopUpWindows popUpWindow;

    /// <summary>
    /// Far-off point used to hide highlights and the cursor by moving them away rather than
    /// disabling them; a new vector is built on every read.
    /// </summary>
    public static Vector3 IMPOSSIBLE_POS { get { return new Vector3(1000, 1000, 0); } }

    public ManipulationState manipulationState { get { return _state; } }

    void Start()
    {
        // Start only delegates, so the public init can also be called later to reset the input
        // state.
        init();


    }
    /// <summary>
    /// Resets the cursor, the preview, the digging flag and the static selection in
    /// ItemDragHandler, then builds fresh tween sequences. CurserSprite is called before
    /// spriteManager is assigned here, which is why CurserSprite fetches SpriteManager.Instance
    /// itself.
    /// </summary>
    public void init()
    {
        tBtnDragged = null;
        spAutoCurser.sprite = null;
        spShadeIndication.sprite = null;
        spCurser.sprite = CurserSprite(_state);
        isDigging = false;
        // ItemDragHandler keeps its selection in static fields, so it is cleared here together
        // with this component's own state.
        ItemDragHandler.currentState = ManipulationState.None;
        ItemDragHandler.selectedButton = null;
        spriteManager = SpriteManager.Instance;
        textNodificationSequence = DOTween.Sequence();
        curserScalingSequence = DOTween.Sequence();
        buttonScalingSequence = DOTween.Sequence();
    }

    public void ReLoadStartScene()
    {
        // Loads the scene at build index 0; the R hotkey reaches it.
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Polled by Update every frame, with the result written to _state, so with no key pressed it
    /// returns _state unchanged. Keys 1 to 8 select Manure, wheat, waterflower, vegefish, meatfish,
    /// pig, Harvest and Shovel, and every key except Manure first checks that its button is
    /// interactable. A refused key plays the illegal sound and usually falls back to Harvest. The
    /// Shovel and Harvest keys instead keep the current state.
    /// </summary>
    private ManipulationState GetHotKey()
    {

        // R does not return early; the scene load takes effect after the frame, so the key checks
        // below still run.
        if (Input.GetKeyDown(KeyCode.R))
        {
            ReLoadStartScene();
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))//ManipulationState.pig
        {
            // The named button must exist and be active, because GameObject.Find only returns
            // active objects and a null result would throw on GetComponent.
            if (GameObject.Find("BtnPig").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnPig"));
                return ManipulationState.pig;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                return ManipulationState.Harvest;
            }
            
            
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4))//ManipulationState.vegefish
        {
            if (GameObject.Find("BtnFish").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnFish"));
                return ManipulationState.vegefish;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                return ManipulationState.Harvest;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2))//ManipulationState.wheat
        {
            if (GameObject.Find("BtnGrass").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnGrass"));
                return ManipulationState.wheat;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                return ManipulationState.Harvest;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8))//ManipulationState.clear
        {
            // The shovel key is also refused while digging is in progress, matching the
            // notification shown in the refusal branch.
            if (!isDigging && GameObject.Find("BtnClear").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnClear"));
                return ManipulationState.Shovel;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                PlayTextNodification("Shovel is being used for digging.Cancel first to use.");
                return _state;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3))//ManipulationState.waterflower
        {
            if (GameObject.Find("BtnWaterGrass").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnWaterGrass"));
                return ManipulationState.waterflower;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                return ManipulationState.Harvest;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1))//ManipulationState.Manure
        {
            //do not need to judge
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
            // Manure has no interactable check, so the keyboard can always select it.
            PlayButtonScaling(GameObject.Find("BtnManure"));
            return ManipulationState.Manure;
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5))//ManipulationState.meatfish
        {
            if (GameObject.Find("BtnRedFish").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnRedFish"));
                return ManipulationState.meatfish;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                return ManipulationState.Harvest;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7))//ManipulationState.Harvest
        {
            // A non-interactable harvest button falls through to the final return, so the state
            // stays as it was.
            if (GameObject.Find("BtnGet").GetComponent<Button>().interactable)
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
                PlayButtonScaling(GameObject.Find("BtnGet"));
                return ManipulationState.Harvest;
            }
            else
            {
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);

            }
        }

        return _state;
    }

    void PlayTextNodification(string text)
    {
        // Skipping an identical message that is still animating keeps repeated requests from
        // restarting the fade.
        if (text == textNodification.text && DOTween.IsTweening(textNodification)) return;
        textNodification.text = text;
        // Fades in over 0.2 s and, on completion, appends a 0.2 s fade-out delayed by 0.05 s per
        // character. The 25-character cancel message therefore stays fully visible for 1.25 s
        // before fading.
        textNodificationSequence.Append(textNodification.DOFade(1f, 0.2f).OnComplete(() => textNodificationSequence.Append(textNodification.DOFade(0f, .2f).SetDelay(text.Length * 0.05f))));
    }

    /// <summary>
    /// Pops the cursor and the count label to twice their size over 0.1 s; each scales back to 1
    /// when its first tween completes.
    /// </summary>
    void PlayCurserScaling()
    {
        curserScalingSequence.Append(spCurser.transform.DOScale(2f, .1f).SetEase(Ease.OutBounce).OnComplete(() => curserScalingSequence.Append(spCurser.transform.DOScale(1f, .1f).SetEase(Ease.InBounce))));
        curserScalingSequence.Join(txtNumUsed.transform.DOScale(2f, .1f).OnComplete(() => curserScalingSequence.Append(txtNumUsed.transform.DOScale(1f, .1f))));
    }

    /// <summary>
    /// Enlarges a button to scaleMax in 0.05 s with a bounce, then returns it to originalScale in
    /// another 0.05 s; hotkeys and button handlers both use it as feedback.
    /// </summary>
    void PlayButtonScaling(GameObject button, float scaleMax = 1.3f, float originalScale = 1f)
    {
        
        buttonScalingSequence.Append(button.transform.DOScale(scaleMax, .05f).SetEase(Ease.OutBounce).OnComplete(() => buttonScalingSequence.Append(button.transform.DOScale(originalScale, .05f).SetEase(Ease.InBounce))));
    }

    /// <summary>
    /// lastTile is the tile tapped just before the digging pop-up opened, so the cancel flag lands
    /// on that tile. The notification appears only the first time a tile is marked, and lastTile is
    /// cleared in every case.
    /// </summary>
    public void CancelDigging()
    {
        if (lastTile)
        {
            if(!lastTile.IsCancelDigging)
            {
                lastTile.IsCancelDigging = true;
                PlayTextNodification("Digging has been canceled");
            }
        }
        lastTile = null;
    }


    // Update is called once per frame
    void Update()
    {
        // Each frame first hides every marker and clears the labels, then rebuilds them only if
        // exactly one touch lands on a tile outside the UI while the game runs. Because of this
        // reset-first order, anything an early return leaves out simply stays hidden.
        _state = GetHotKey();
        // While digging, child seven is the digging marker placed by HighlightDiggingTile, so only
        // the first seven children are hidden; otherwise all eight are.
        int _childIndex = isDigging ? 7 : 8;

        _thighlight.position = IMPOSSIBLE_POS;
        for (int i = 0; i < _childIndex; i++)
        {
            transform.GetChild(i).position = IMPOSSIBLE_POS;
        }

        spShadeIndication.sprite = null;
        txtNumUsed.text = "";
        spCurser.color = Color.white;


        // Only a single touch counts; zero or several touches hide the cursor and end the frame,
        // so isClick is true everywhere past this check.
        bool isClick = Input.touchCount == 1;
        if (!isClick)
        {
            _thighlight.position = IMPOSSIBLE_POS;
            spCurser.transform.position = IMPOSSIBLE_POS;
            return;
        }

        if (Input.touchCount > 0)
        {
            // Touches over UI elements belong to the buttons and never reach the tiles.
            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
            {
                Debug.Log("Touched the UI");
                return;
            }
        }
        if (digitsManager.isGamePause)
        {
            return; //Because the Time.timescale == 0, so after returing to PlayState, Justclicked the first tile. 
        }
        // Converts the touch to world space; the z value is dropped when rayOrigin is built from x
        // and y.
        Vector3 touchedPosition = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
        bool isTakingAction = false;
        Vector2 rayOrigin = new Vector2(touchedPosition.x, touchedPosition.y);

        // The cursor follows the finger except in the Harvest drag state, where it is parked
        // off-screen.
        if (Input.touchCount == 1 && ItemDragHandler.currentState != ManipulationState.Harvest)
        {
            spCurser.transform.position = rayOrigin;
        }
        else
        {
            spCurser.transform.position = IMPOSSIBLE_POS;
        }


        // Collects colliders near the touch point within a distance of 0.5, and only the first hit
        // is examined.
        RaycastHit2D[] hits = Physics2D.RaycastAll(rayOrigin, rayOrigin, 0.5f);

        Transform hitTransform = hits.Length != 0 ? hits[0].transform : null;

        // A hit without a TileSimple component goes to the final else-if branch, which resets the
        // drag selection.
        TileSimple tileSimple = hitTransform != null ? hitTransform.GetComponent<TileSimple>() : null;
        if (tileSimple)
        {
            // Places the count label 0.1 world units to the right of the finger, converted to
            // canvas coordinates.
            txtNumUsed.GetComponent<RectTransform>().anchoredPosition = WorldToCanvas.WorldToCanvasPosition(touchedPosition + new Vector3(0.1f, 0 ,0));

            HighlightTile(_thighlight,tileSimple);

            string sNodification = "";
            string sMessage = "";

            // With nothing selected, tapping the digging tile while digging pauses the game, opens
            // the pop-up and records the tile for CancelDigging. Any other tile clears lastTile
            // and returns; the digging tile without a fresh press carries on below.
            if (ItemDragHandler.currentState == ManipulationState.None)
            {
                textNodification.text = "";
                txtActionIndicator.text = "";
                if (isDigging && tileSimple.getState() == OldTileState.digging)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        lastTile = tileSimple;
                        digitsManager.PauseGame();
                        popUpWindow.ActiveWindow();
                        return;
                    }
                }
                else
                {
                    lastTile = null;
                    return;
                }
            }

            // A finger resting on last frame's tile is ignored until a new press, so an action
            // fires once per press rather than every frame. This return also leaves
            // CameraMoveAndZoom.isTakingAction at its previous value.
            if (lastTile && lastTile == tileSimple && !(Input.GetMouseButtonDown(0))) return;
            RestoreSelectedTile.initTileSimple(tileSimple);
            // Moving onto a new tile restores the previous tile's graphic, which undoes any shovel
            // preview drawn by GraphicChange further down.
            if (lastTile)
            {
                lastTile.GraphicChange(lastTile.getType(), false);
                lastTile = null;
            }
            // This local shadows the _state field, so the switch follows the drag selection in
            // ItemDragHandler rather than the hotkey state.
            ManipulationState _state = ItemDragHandler.currentState;
            if (_state == ManipulationState.Harvest)
            {
                isClick = true;
            }
            // isClick is true here in every case, so any tile that reaches this point counts as an
            // action for the camera flag below.
            if (isClick)
            {
                isTakingAction = true;
            }

            // The cursor sprite depends on both the selected action and the tile type;
            // CurserSprite holds the mapping.
            spCurser.sprite = CurserSprite(_state, tileSimple.getType());
            // Each case shows the relevant stock count and checks that the tile type fits the
            // action and that stock remains. A failed check greys the cursor and usually sets a
            // reason; seed cases plant with OnPlant, and feed cases call Feed.
            switch (_state)
            {
                case ManipulationState.wheatSeed:
                    txtNumUsed.text = digitsManager.numGrassSeed.ToString();
                    if (tileSimple.getType() == OldTileType.Ground)
                    {
                        // add is called with the state name and true; a false result is treated as
                        // out of stock and blocks planting.
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more grass.";
                        }
                        else
                        {
                            txtActionIndicator.text = "Plant grass";
                            spShadeIndication.sprite = spCurser.sprite;
                            if (isClick)
                            {
                                tileSimple.OnPlant(OldTileType.wheat,true);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        // The reason is picked by tile type: stone, pond, or any other already
                        // occupied tile.
                        if (tileSimple.getType() == OldTileType.Stone)
                        {
                            sNodification = "Grass can't grow on stone.";
                        }
                        else if (tileSimple.getType() == OldTileType.Pool)
                        {
                            sNodification = "Grass can't be planted in pond.";
                        }
                        else
                        {
                            sNodification = "No space for another one.";
                        }
                        
                    }
                    
                    break;
                case ManipulationState.wheat:
                    txtNumUsed.text = digitsManager.numGrass.ToString();
                    // Grass is used as feed here, so only the two fish tile types accept it; a pig
                    // tile gets a message, and other tiles only grey the cursor.
                    if (tileSimple.getType() == OldTileType.vegefish || tileSimple.getType() == OldTileType.meatfish)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more grass.";
                        }
                        else
                        {
                            if (tileSimple.getType() == OldTileType.vegefish)
                            {
                                txtActionIndicator.text = "Feed fish";
                            }
                            else if (tileSimple.getType() == OldTileType.meatfish)
                            {
                                txtActionIndicator.text = "Feed fish";
                            }
                            if (isClick)
                            {
                                tileSimple.Feed(OldTileType.wheat);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.pig)
                        {
                            sNodification = "Pigs don't eat grass.";
                        }
                    }
                    break;
                case ManipulationState.waterflowerSeed:
                    txtNumUsed.text = digitsManager.numHyacinthSeed.ToString();
                    // Hyacinth seeds go only onto Pool tiles; Stone and Ground get specific
                    // reasons, and anything else is treated as occupied.
                    if (tileSimple.getType() == OldTileType.Pool)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more hyacinth.";
                        }
                        else
                        {
                            txtActionIndicator.text = "Place hyacinth";
                            spShadeIndication.sprite = spCurser.sprite;
                            if (isClick)
                            {
                                tileSimple.OnPlant(OldTileType.waterflower, true);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.Stone)
                        {
                            sNodification = "Hyacinth can't grow on stone.";
                        }
                        else if (tileSimple.getType() == OldTileType.Ground)
                        {
                            sNodification = "Hyacinth needs to be placed in ponds.";
                        }
                        else
                        {
                            sNodification = "No space for another one.";
                        }
                    }
                    break;
                case ManipulationState.waterflower:
                    txtNumUsed.text = digitsManager.numWatergrass.ToString();
                    // Hyacinth feeds either fish type, following the same steps as the grass feed
                    // case.
                    if (tileSimple.getType() == OldTileType.vegefish || tileSimple.getType() == OldTileType.meatfish)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more hyacinth.";
                        }
                        else
                        {
                            if(tileSimple.getType() == OldTileType.vegefish)
                            {
                                txtActionIndicator.text = "Feed fish";
                            }
                            else if(tileSimple.getType() == OldTileType.meatfish)
                            {
                                txtActionIndicator.text = "Feed fish";
                            }
                            if (isClick)
                            {
                                tileSimple.Feed(OldTileType.waterflower);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.pig)
                        {
                            sNodification = "Pigs don't eat hyacinth.";
                        }
                    }
                    break;
                case ManipulationState.vegefishSeed:
                    txtNumUsed.text = digitsManager.numFishSeed.ToString();
                    if (tileSimple.getType() == OldTileType.Pool)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more herbivorous fish.";
                        }
                        else
                        {
                            txtActionIndicator.text = "Place herbivorous fish";
                            // The ghost uses the young fish sprite rather than the cursor sprite.
                            spShadeIndication.sprite = spriteManager.fish_init;
                            if (isClick)
                            {
                                tileSimple.OnPlant(OldTileType.vegefish, true);
                            }
                        }
                    }else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.Ground || tileSimple.getType() == OldTileType.Stone)
                        {
                            sNodification = "Fishes can't be placed here.";
                        }
                        else
                        {
                            sNodification = "No space for another one.";
                        }
                    }
                    break;
                case ManipulationState.vegefish:
                    txtNumUsed.text = digitsManager.numFish.ToString();
                    // Herbivorous fish are fed to pig and meatfish tiles; any other tile only
                    // greys the cursor, with no message.
                    if(tileSimple.getType() == OldTileType.pig || tileSimple.getType() == OldTileType.meatfish)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more herbivorous fish.";
                        }
                        else
                        {
                            if (tileSimple.getType() == OldTileType.Pool)
                            {
                                txtActionIndicator.text = "Place herbivorous fish";
                                spShadeIndication.sprite = spriteManager.fish_init;
                            }
                            if (isClick)
                            {
                                tileSimple.Feed(OldTileType.vegefish);
                            }
                        }
                    }
                    else
                    {
                        
                        spCurser.color = Color.grey;
                        
                    }
                    break;
                case ManipulationState.meatfishSeed:
                    txtNumUsed.text = digitsManager.numRedFishSeed.ToString();
                    if (tileSimple.getType() == OldTileType.Pool)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more herbivorous fish.";
                        }
                        else
                        {
                            spShadeIndication.sprite = spriteManager.redFish_init;
                            if (isClick)
                            {
                                tileSimple.OnPlant(OldTileType.meatfish, true);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.Ground || tileSimple.getType() == OldTileType.Stone)
                        {
                            sNodification = "Fishes can't be placed here.";
                        }
                        else
                        {
                            sNodification = "No space for another one.";
                        }
                    }
                    break;
                case ManipulationState.meatfish:
                    txtNumUsed.text = digitsManager.numRedFish.ToString();
                    // meatfish can only be fed to pig tiles.
                    if (tileSimple.getType() == OldTileType.pig)
                    {
                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more herbivorous fish.";
                        }
                        else
                        {
                            if (isClick)
                            {
                                tileSimple.Feed(OldTileType.meatfish);
                            }
                        }
                    }
                    else
                    {
                        
                        spCurser.color = Color.grey;
                    }
                    break;
                case ManipulationState.pigSeed:
                    txtNumUsed.text = digitsManager.numPigSeed.ToString();
                    if (tileSimple.getType() == OldTileType.Ground)
                    {

                        if (!digitsManager.add(_state.ToString(), true))
                        {
                            spCurser.color = Color.grey;
                            sNodification = "You have no more pig.";
                        }
                        else
                        {
                            txtActionIndicator.text = "Place pig";
                            txtNumUsed.text = "1";
                            spShadeIndication.sprite = spCurser.sprite;
                            if (isClick)
                            {
                                tileSimple.OnPlant(OldTileType.pig, true);
                            }
                        }
                    }
                    else
                    {
                        spCurser.color = Color.grey;
                        if (tileSimple.getType() == OldTileType.Pool)
                        {
                            sNodification = "Pigs can't be placed here.";
                        }
                        else if (tileSimple.getType() == OldTileType.Stone)
                        {
                            sNodification = "Pigs can't be placed here.";
                        }
                        else
                        {
                            sNodification = "No space for another one.";
                        }
                    }
                    break;
                case ManipulationState.Manure:
                    // A digging tile refuses manure and returns at once. That return skips the
                    // message display, the ghost placement and the camera-flag update at the end
                    // of Update.
                    if (tileSimple.getState() == OldTileState.digging)
                    {
                        spCurser.color = Color.grey;
                        sNodification = "Tile can't be fertilized while digging.";
                        return;
                    }else
                    {
                        // Fertilising applies only to tiles that hold no manure; a tile that
                        // already holds manure shows nothing in this state.
                        if (tileSimple.Manure <= 0)
                        {
                            txtActionIndicator.text = "Fertilize";

                            txtNumUsed.text = digitsManager.numManure.ToString();
                            if (tileSimple.getType() == OldTileType.wheat 
                                || tileSimple.getType() == OldTileType.Ground 
                                || tileSimple.getType() == OldTileType.pig)
                            {
                                // At least five manure must be in stock, though a tap spreads only
                                // 1 unit onto this single tile; OnManureTile's returned string
                                // becomes the shown reason.
                                if(digitsManager.numManure>=5)
                                {
                                    if (isClick)
                                    {
                                        sNodification =digitsManager.OnManureTile(tileSimple, 1);
                                    }
                                }
                                else
                                {
                                    spCurser.color = Color.grey;
                                    sNodification = "You don't have enough manure to fertilize.";
                                }
                                
                            }
                            else
                            {
                                spCurser.color = Color.grey;
                                sNodification = "Manure can't fertilize this.";
                            }
                        }
                    }
                    
                    break;
                case ManipulationState.Harvest:
                    // A tile that is not ready to harvest but holds manure switches to manure
                    // collection with the hand cursor. A tile with no manure greys the cursor and
                    // shows a timing hint, except bare Ground, Pool and Stone, which stay silent.
                    if(tileSimple.getState()!=OldTileState.harvest)
                    {
                        if (tileSimple.Manure>0)
                        {
                            txtActionIndicator.text = "Collect manure";
                            spCurser.sprite = spriteManager.hand_icon;
                            // The Manure state passed here leaves the per-tile share at -1 because
                            // the tile holds manure, so ChooseManipulation collects with
                            // OnAddManure rather than spreading.
                            OnManipulateMultiTiles(tileSimple, isClick, ManipulationState.Manure);
                        }
                        else
                        {
                            spCurser.color = Color.grey;
                            if(tileSimple.getType() != OldTileType.Ground 
                                && tileSimple.getType() != OldTileType.Pool 
                                && tileSimple.getType() != OldTileType.Stone)
                            {
                                sNodification = "It's not the time for harvesting.";
                            }
                        }      
                    }
                    else
                    {
                        // A ready tile is harvested across the neighbourhood, and the label names
                        // the tile type through its enum text.
                        txtActionIndicator.text = $"Harvest {tileSimple.getType()}";
                        OnManipulateMultiTiles(tileSimple, isClick, ManipulationState.Harvest);
                    }
                    break;
                case ManipulationState.Shovel:
                    // Only one dig can run at a time, so the shovel is refused while isDigging is
                    // set.
                    if (isDigging)
                    {
                        sNodification = "Shovel is being used.";
                    }
                    else
                    {
                        spShadeIndication.sprite = null;

                        // A failed DiggingCheck greys the cursor, and on level 1 it also adds a
                        // hint about digging next to a pond.
                        if (!tileSimple.DiggingCheck())
                        {
                            txtActionIndicator.text = "Dig";
                            if (digitsManager.ilevel == 1)
                            {
                                sNodification = "To expand a pond, use shovel aside a pond.";
                            }
                            spCurser.color = Color.grey;
                        }
                        else
                        {

                            // A diggable tile previews its result by swapping between Ground and
                            // Pool graphics. It is stored in lastTile so the preview is reverted
                            // when the finger moves to another tile.
                            if (tileSimple.getType() == OldTileType.Ground)
                            {
                                tileSimple.GraphicChange(OldTileType.Pool);
                                lastTile = tileSimple;
                            }
                            else if (tileSimple.getType() == OldTileType.Pool)
                            {
                                tileSimple.GraphicChange(OldTileType.Ground);
                                lastTile = tileSimple;
                            }
                            if (isClick)
                            {
                                // A tap clears the tile and, if it held manure, collects it
                                // through OnAddManure.
                                tileSimple.OnClear();
                                if (tileSimple.Manure > 0)
                                {
                                    digitsManager.OnAddManure(tileSimple);
                                }
                            }
                        } 
                    }
                    break;
            }

            // The ghost is drawn at the tile centre only if a case above chose a sprite for it.
            if (spShadeIndication.sprite != null)
            {
                spShadeIndication.transform.position = tileSimple.transform.position;
            }

            if (isClick)
            {
                sMessage = sNodification;

                // A greyed cursor plays the illegal sound, except for Shovel and Harvest, which
                // grey the cursor silently.
                if(spCurser.color == Color.grey && _state != ManipulationState.Shovel && _state != ManipulationState.Harvest)
                {
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
                }
            }


            // Remembering the tile makes next frame's same-tile check wait for a new press.
            lastTile = tileSimple;
            // Shows the reason gathered by the switch, or clears the hint when no reason was set.
            textNodification.text = sMessage;
        }
        else if (hitTransform != null)
        {
            _thighlight.position = IMPOSSIBLE_POS;
            ItemDragHandler.resetState();
        }
        
        // Published every frame for the camera component; an early return above leaves the
        // previous value in place.
        CameraMoveAndZoom.isTakingAction = isTakingAction;
        // Without an action, lastTile is forgotten, a touch that has just begun clears the drag
        // selection, and both hint labels are emptied.
        if (isTakingAction == false)
        {
            lastTile = null;
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                ItemDragHandler.resetState();
            }


            textNodification.text = "";
            txtActionIndicator.text = "";
        }
    }

    /// <summary>
    /// Applies Harvest or manure handling to the touched tile and, outside digging, to the
    /// neighbours that TileGenerator.OnGetAround returns for _selectSize. The neighbour markers are
    /// laid out on every call, but tiles are only changed when isClick is set.
    /// </summary>
    void OnManipulateMultiTiles(TileSimple tileSimple, bool isClick, ManipulationState state)
    {
        // A negative share tells ChooseManipulation to collect manure; it stays -1 unless manure
        // is being spread onto a tile that holds none.
        float _numSharedPerTile = -1;
        if (!isDigging)
        {
            TileSimple[] tiles = TileGenerator.OnGetAround(tileSimple, _selectSize);

            // Up to eight marker children go on the neighbours, skipping the centre tile because
            // the main highlight already covers it. Unused markers are parked off-screen, and
            // neighbours past the eighth get no marker.
            for (int i = 0; i < 8; i++)
            {
                if (i < tiles.Length && tiles[i] != tileSimple)
                {
                    Transform _high = transform.GetChild(i);
                    _high.GetChild(0).GetComponent<SpriteRenderer>().sprite = spCurser.sprite;
                    HighlightTile(_high, tiles[i]);
                }
                else
                {
                    transform.GetChild(i).position = IMPOSSIBLE_POS;
                }

            }

            if (state == ManipulationState.Manure && tileSimple.Manure <= 0)
            {
                // Divides the stock over the centre tile and its neighbours and caps the result at
                // the tile count. For example, 27 manure with 8 neighbours gives 27 / 9 = 3 per
                // tile, while 180 gives 20, which is capped to 9.
                _numSharedPerTile = digitsManager.numManure / (tiles.Length + 1);//Average manure using per tile at the start 

                if (_numSharedPerTile > tiles.Length + 1) _numSharedPerTile = tiles.Length + 1;
            }


            if (isClick)
            {
                 // The centre tile is handled first, then each neighbour, all with the same share.
                 ChooseManipulation(tileSimple, state, _numSharedPerTile);

                if (tiles.Length != 0)
                {
                    foreach (TileSimple item in tiles)
                    {
                        ChooseManipulation(item, state, _numSharedPerTile);
                    }
                }
            }
        }
        else
        {
            // While digging, only the touched tile is handled, with a spreading share of 1.
            if(state == ManipulationState.Manure && tileSimple.Manure <= 0)
            {
                _numSharedPerTile = 1 ;
            }
            if(isClick)
            {
                ChooseManipulation(tileSimple, state, _numSharedPerTile);
            }
        }
    }

    /// <summary>
    /// Dispatches one tile. For Manure, a negative num collects the tile's manure through
    /// OnAddManure, and any other value spreads num onto it. Harvest starts the tile's
    /// HarvestThisTile coroutine on this component, so the coroutine stops if this object is
    /// disabled. Other states do nothing.
    /// </summary>
    void ChooseManipulation(TileSimple tileSimple, ManipulationState state, float num)
    {
        switch (state)
        {
            case ManipulationState.Manure:
                if(num<0)
                {
                    digitsManager.OnAddManure(tileSimple);
                }
                else
                {
                    digitsManager.OnManureTile(tileSimple, num);
                }
                
                break;
            case ManipulationState.Harvest:
                StartCoroutine(tileSimple.HarvestThisTile());

                break;
        }
    }

     /// <summary>
     /// Moves a marker onto a tile and sorts it above the tile: three above for vegefish and Pool
     /// tiles, one above otherwise. With a tile at sorting order 2, a pool marker gets 5 and a
     /// ground marker gets 3. The marker's child, if present, goes to the UI layer at order 4.
     /// </summary>
     void HighlightTile(Transform tHighlight, TileSimple tile)
     {
         tHighlight.position = tile.transform.position;
         if (tHighlight.childCount > 0)
         {
             tHighlight.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 4; //Change the selected order
             tHighlight.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "UI";
         }
        tHighlight.GetComponent<SpriteRenderer>().sortingOrder = tile.getType() == OldTileType.vegefish 
                || tile.getType() == OldTileType.Pool ? tile.GetComponent<SpriteRenderer>().sortingOrder + 3: tile.GetComponent<SpriteRenderer>().sortingOrder + 1;
     }

    /// <summary>
    /// Enters digging mode: hides the clear button, forces _state to Harvest, and flies marker
    /// child seven from the button to the tile in 0.2 s. Update leaves this child in place while
    /// isDigging is true.
    /// </summary>
    public void HighlightDiggingTile(TileSimple tile)
    {
        isDigging = true;
        digitsManager.btnClear.gameObject.SetActive(false);
        _state = ManipulationState.Harvest;
        Transform _highLightDigging = transform.GetChild(7);
        _highLightDigging.position = digitsManager.btnClear.transform.position;
        _highLightDigging.DOMove(tile.transform.position, 0.2f);
        _highLightDigging.GetChild(0).GetComponent<SpriteRenderer>().sprite = spriteManager.shovel_icon;
        // A loop count of -1 repeats forever, so this shake only stops when CancelDiggingHighLight
        // kills it.
        _highLightDigging.GetChild(0).DOShakeScale(1.5f, 0.5f, 2, 45, true).SetLoops(-1, LoopType.Yoyo);
        _highLightDigging.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 0;//Change the selected order
        _highLightDigging.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "Bar";
        _highLightDigging.GetComponent<SpriteRenderer>().sortingOrder = 0;
    }

    /// <summary>
    /// Leaves digging mode and stops the shake. Killing by target catches the endless tween started
    /// in HighlightDiggingTile, and the scale is reset because a killed tween keeps whatever value
    /// it had reached.
    /// </summary>
    public void CancelDiggingHighLight()
    {
        digitsManager.btnClear.gameObject.SetActive(true);
        isDigging = false;
        Transform _highLightDigging = transform.GetChild(7).GetChild(0);
        DOTween.Kill(_highLightDigging);
        _highLightDigging.localScale = Vector3.one;
    }

    /// <summary>
    /// Reads isDigging, so it must run after that flag changes for the harvest and manure area to
    /// match the mode.
    /// </summary>
    public void updateHarvestArea()
    {
        _selectSize = isDigging ? 1 : 3;
    }

    /// <summary>
    /// Maps an action and the tile type under the cursor to an icon. Harvest gives a net for
    /// vegefish, a sickle for wheat and a hand otherwise. Item states show the mature sprite and
    /// seed states the young one. Shovel gives a net over fish tiles and a hand over pigs, and any
    /// unlisted state gets the hand.
    /// </summary>
    public Sprite CurserSprite(ManipulationState state, OldTileType _type = OldTileType.Ground)
    {
        // Fetched here because init calls this method before it assigns spriteManager.
        spriteManager = SpriteManager.Instance;
        if (state == ManipulationState.Harvest)
        {
            if (_type == OldTileType.vegefish)
            {
                return spriteManager.fishNet_icon;
            }
            else if (_type == OldTileType.pig)
            {
                return spriteManager.hand_icon;
            }
            else if (_type == OldTileType.wheat)
            {
                return spriteManager.sikle_icon;
            }
            return spriteManager.hand_icon;
        }
        else if (state == ManipulationState.wheat)
        {
            return spriteManager.grass_mature;
        }
        else if (state == ManipulationState.waterflower)
        {
            return spriteManager.waterGrass_mature;
        }
        else if (state == ManipulationState.vegefish)
        {
            return spriteManager.fish_mature;
        }
        else if (state == ManipulationState.meatfish)
        {
            return spriteManager.redFish_mature;
        }
        else if (state == ManipulationState.pig)
        {
            return spriteManager.pig_mature;
        }

        else if (state == ManipulationState.wheatSeed)
        {
            return spriteManager.grass_init;
        }
        else if (state == ManipulationState.waterflowerSeed)
        {
            return spriteManager.waterGrass_init;
        }
        else if (state == ManipulationState.vegefishSeed)
        {
            return spriteManager.fish_init;
        }
        else if (state == ManipulationState.meatfishSeed)
        {
            return spriteManager.redFish_init;
        }
        else if (state == ManipulationState.pigSeed)
        {
            return spriteManager.pig_init;
        }

        else if (state == ManipulationState.Shovel)
        {
            // Matching on the enum name covers both vegefish and meatfish.
            if (_type.ToString().Contains("fish"))
            {
                return spriteManager.fishNet_icon;
            }
            else if (_type == OldTileType.pig)
            {
                return spriteManager.hand_icon;
            }
            else 
            {
                return spriteManager.shovel_icon;
            }
        }
        else if (state == ManipulationState.Manure)
        {
            return spriteManager.manure;
        }
        return spriteManager.hand_icon;
    }

    /// <summary>
    /// Button handler: pops the button, plays the click, selects wheat, shows the grass icon, and
    /// remembers the button and its position. The other Input handlers, Clear and Get repeat these
    /// steps for their own state and icon.
    /// </summary>
    public void InputGrass()
    {
        PlayButtonScaling(GameObject.Find("BtnGrass"));
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_click);
        _state = ManipulationState.wheat;
        spCurser.sprite = spriteManager.grass_icon;
        tBtnDragged = GameObject.Find("BtnGrass").transform;
        originalPos = tBtnDragged.transform.position;
    }

    public void InputWaterGrass()
    {
        PlayButtonScaling(GameObject.Find("BtnWaterGrass"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.waterflower;
        spCurser.sprite = spriteManager.waterGrass_icon;
        tBtnDragged = GameObject.Find("BtnWaterGrass").transform;
        originalPos = tBtnDragged.transform.position;
    }
    public void InputRedFish(){
        PlayButtonScaling(GameObject.Find("BtnRedFish"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.meatfish;
        print("red fish!");
        spCurser.sprite = spriteManager.redFish_icon;
        tBtnDragged = GameObject.Find("BtnRedFish").transform;
        originalPos = tBtnDragged.transform.position;
    }
    public void InputManure()
    {
        PlayButtonScaling(GameObject.Find("BtnManure"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.Manure;
        spCurser.sprite = spriteManager.manure;
        tBtnDragged = GameObject.Find("BtnRedFish").transform;
        originalPos = tBtnDragged.transform.position;
    }
    public void InputFish(int index)
    {
        PlayButtonScaling(GameObject.Find("BtnFish"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.vegefish;
        spCurser.sprite = spriteManager.fish_icon;
        tBtnDragged = GameObject.Find("BtnFish").transform;
        originalPos = tBtnDragged.transform.position;
    }

    public void InputPig()
    {
        PlayButtonScaling(GameObject.Find("BtnPig"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.pig;
        spCurser.sprite = spriteManager.pig_icon;
        tBtnDragged = GameObject.Find("BtnPig").transform;
        originalPos = tBtnDragged.transform.position;
    }

    public void Clear()
    {
        PlayButtonScaling(GameObject.Find("BtnClear"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.Shovel;
        spCurser.sprite = spriteManager.shovel_icon;
        tBtnDragged = GameObject.Find("BtnClear").transform;
        originalPos = tBtnDragged.transform.position;
    }

    public void Get()
    {
        PlayButtonScaling(GameObject.Find("BtnGet"));
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        _state = ManipulationState.Harvest;
        spCurser.sprite = spriteManager.hand_icon;
        tBtnDragged = GameObject.Find("BtnGet").transform;
        originalPos = tBtnDragged.transform.position;
    }

    /// <summary>
    /// Works out which tool action a tile would accept in place of the current _state. A dead tile
    /// suggests Shovel when it can be dug outside digging mode, and otherwise Manure if its soil
    /// fertiliser is below 3. A live, harvest-ready tile suggests Harvest unless Shovel or Manure
    /// is selected. Selecting Shovel during digging writes a refusal through the ref argument.
    /// </summary>
    ManipulationState getOverrideState(TileSimple tileSimple, bool isClick,ref string _sNodification)
    {
        ManipulationState _overrideState = _state;
        if (tileSimple.getState() == OldTileState.dead)
        {
            // A dead tile with FertilizerOfSoil 2.5 gives Manure during digging, because the dig
            // check is skipped while isDigging is true.
            if (!isDigging && tileSimple.DiggingCheck())
            {
                _overrideState = ManipulationState.Shovel;
            }else if (tileSimple.FertilizerOfSoil < 3f)
            {
                _overrideState = ManipulationState.Manure;
            }
        }
        else
        {
            if (_state == ManipulationState.Shovel)
            {
                if (!isDigging)
                {
                    if (tileSimple.DiggingCheck())
                    {
                        _overrideState = _state;
                    }
                }
                else
                {
                    _sNodification = "Shovel is being used for digging. Cancel first to use.";
                }
            }

            else if (_state == ManipulationState.Manure)
            {
                if (tileSimple.Manure <= 0)
                {
                    if ((tileSimple.getType() == OldTileType.wheat || tileSimple.getType() == OldTileType.Ground || tileSimple.getType() == OldTileType.pig) && digitsManager.numManure > 0)
                    {
                        _overrideState = _state;
                    }
                }
                else if (tileSimple.FertilizerOfSoil < 3f)
                {
                    _overrideState = _state;
                }
            }

            else
            {
                if (tileSimple.getState() == OldTileState.harvest)
                {
                    _overrideState = ManipulationState.Harvest;
                }
            }
        }

        // Only Harvest, Shovel or Manure may override; any other outcome falls back to _state, so
        // a selected wheat over a live tile that is not ready returns wheat.
        if (_overrideState != ManipulationState.Harvest
            && _overrideState != ManipulationState.Shovel
            && _overrideState != ManipulationState.Manure)
        {
            _overrideState = _state;
        }
        return _overrideState;
    }


}
