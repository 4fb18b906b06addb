/*
 * Simulates one tile of a farming grid at a given row and col. The tile can be bare terrain, a
 * crop or an animal, and it draws itself through sprite renderers, DOTween animations and sound
 * calls. Awake must run before init or any drawing call, because it finds the scene objects and
 * renderers that every other method uses. Update either advances or rewinds a dig, or runs
 * per-type timers for growth, hunger, manure and soil fertility. Player input methods (the OnInput
 * calls, Feed, TS_Fertilize, OnClear and OnPlant) change type and state, and the timers read those
 * values each frame. Neighbour counters are kept in step through tileGenerator.CountAround and
 * this class's CountAround, and timerForDie and timerForFertilizer read them.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TileSimple : MonoBehaviour
{
    /// <summary>
    /// The current tile type. It picks which timers Update runs and what each input does, and it
    /// changes when a dig finishes, when something is planted and when the tile is cleared.
    /// </summary>
    [SerializeField] OldTileType type = OldTileType.Ground;
    [SerializeField] GameObject stoneNode;
    /// <summary>
    /// The current phase. Update skips dead tiles entirely, and a digging tile runs only the dig
    /// progress.
    /// </summary>
    [SerializeField] private OldTileState state;
    /// <summary>
    /// spCrop is the renderer on the child named "Crop", which shows the plant or animal.
    /// tileSprite is this object's own renderer, the tile top.
    /// </summary>
    SpriteRenderer spCrop, tileSprite;
    Transform t_canvas;
    /// <summary>
    /// The three bars are children of one group, growBar.parent, which ResetProgressBarVisible
    /// shows or hides.
    /// </summary>
    [SerializeField] private Transform growBar;
    [SerializeField] private Transform starveBar;
    [SerializeField] private Transform FeedBar;
    /// <summary>
    /// Fractions from 0 to 1, each drawn as a bar offset of value minus 1: 0 puts a bar at -1 and 1
    /// puts it at 0. growScale is capped by feedScale and hungerScale chases growScale. While
    /// digging, hungerScale instead holds the time undone by cancelling.
    /// </summary>
    float growScale, hungerScale, feedScale;

    /// <summary>
    /// timeForDigging is read again from digitsManager on every digging frame. timeDigged grows
    /// until CancelDigState sets it back to 0.
    /// </summary>
    float timeForDigging, timeDigged;
    float fertilizerConsumeSpeed = .2f;
    /// <summary>
    /// Kept between 0 and 3 by the clamps in timerForFertilizer and TS_Fertilize.
    /// SetColorOnFertilized splits this range into colour bands at 1 and 2.
    /// </summary>
    [SerializeField] private float fertilizerOfSoil = 3;

    /// <summary>
    /// Set in OnPlant to 1/harvestTime, so growScale climbs from 0 to 1 in harvestTime seconds
    /// unless feedScale stops it first.
    /// </summary>
    float growingSpeed;
    /// <summary>
    /// Hunger rate per second, chosen per type in OnPlant.
    /// </summary>
    float dyingSpeed;
    [SerializeField] int row, col;


    /// <summary>
    /// Awake overwrites this with the starve bar's colour.
    /// </summary>
    [SerializeField] Color cDyingColor;
    [SerializeField] Color cInitTileTop, cInitTileLeftSide, cInitTileRightSide;
    [SerializeField] Color cWaterTop, cWaterTileLeft, cWaterTileRight;
    [SerializeField] Color cHealthTile, cRichTile, cPoorTile;
    InputManager inputManager;
    TileGenerator tileGenerator;


    [SerializeField] SpriteRenderer srFrontLeftSide, srFrontRightSide, srBackLeftSide, srBackRightSide;
    [SerializeField] SpriteRenderer srWaterBase;


    /// <summary>
    /// Static, so one flag pauses every tile's Update at once.
    /// </summary>
    public static bool isGamePause;
    /// <summary>
    /// How many of each kind are counted around this tile. CountAround adds or removes one, and
    /// cleanAroundCounting zeroes all five.
    /// </summary>
    [SerializeField] int iPigAround, iHerbFishAround, iCarnFishAround, iHyacinthAround, iGrassAround;
    /// <summary>
    /// When set during a dig, the dig runs backward: hungerScale grows at twice real time until it
    /// catches up with timeDigged.
    /// </summary>
    bool isCancelDigging;

    /// <summary>
    /// While an animal is starving, this shows the food it needs and bounces it up and down.
    /// </summary>
    public SpriteRenderer spStarvingIndication;

    /// <summary>
    /// Static and shared by all tiles. It scales only the look-ahead step in timerForHarvest's
    /// test, not the growth that is added.
    /// </summary>
    public static float growingRatio;


    public string description => gameObject.name;
    public Transform manureNode;
    /// <summary>
    /// Counts manure objects under manureNode. timerForManure stops at maxManurePerTile, and
    /// ClearManure resets the count.
    /// </summary>
    [SerializeField] int numManure = 0;
    float manureGenerateTimer;
    /// <summary>
    /// Set in OnPlant from digitsManager, for animals only.
    /// </summary>
    float manureGenerateGap;
    public GameObject preManure;
    const float maxManurePerTile = 6;
    /// <summary>
    /// Created in Awake. OnPlant appends its planting bounce to it.
    /// </summary>
    Sequence cropSequence;

    public OldTileType getType()
    {
        return type;
    }

    public OldTileState getState()
    {
        return state;
    }

    public int getRow()
    {
        return row;
    }

    public int getCol()
    {
        return col;
    }

    /// <summary>
    /// Needs Awake to have run, since SetSortingOrders and CountAround use the renderers and
    /// tileGenerator that Awake finds. The tile then reports itself to tileGenerator as a positive
    /// neighbour.
    /// </summary>
    public void init(int _row, int _col, OldTileType _type, float _fertilizerOfSoil, bool isProgressKept = false)
    {
        row = _row;
        col = _col;
        type = _type;
        SetSortingOrders();

        // With isProgressKept, growScale, hungerScale and fertilizerOfSoil keep their current
        // values.
        if (!(isProgressKept))
        {
            growScale = hungerScale = 0;
            fertilizerOfSoil = _fertilizerOfSoil;
        }
        // For example, "Ground 2,3". OnPlant and OnClear build the name the same way, and
        // description returns it.
        name = type.ToString() + " " + row.ToString() + "," + col.ToString();
        tileGenerator.CountAround(this, false);
    }

    /// <summary>
    /// Zeroes the counters so a full recount can start from nothing.
    /// </summary>
    public void cleanAroundCounting()
    {
        iCarnFishAround = iPigAround = iGrassAround = iHerbFishAround = iHyacinthAround = 0;
    }

    /// <summary>
    /// Ground, Stone and Pool tiles have nothing growing, so their bars are hidden and reset.
    /// </summary>
    public void initGraphics( bool init=true)
    {
        GraphicChange(type, init);
        if (type == OldTileType.Ground || type==OldTileType.Stone || type == OldTileType.Pool)
        {
            ResetProgressBarVisible(false);
        }
    }

    /// <summary>
    /// The base layer grows with row+col. For row 2, col 3 it is 25: back sides and water base 25,
    /// front sides 26, top 28, stone 29, crop 30 for fish or 32 for other types.
    /// </summary>
    public void SetSortingOrders()
    {
        int layer = (row + col)*5;
        srFrontLeftSide.sortingOrder = layer + 1;
        srFrontRightSide.sortingOrder = layer + 1;
        stoneNode.GetComponent<SpriteRenderer>().sortingOrder = layer + 4;
        srBackLeftSide.sortingOrder = layer + 0;
        srBackRightSide.sortingOrder = layer + 0;
        srWaterBase.sortingOrder = layer + 0;
        tileSprite.sortingOrder = layer + 3;
        // Both type names that contain "fish" put the crop 2 above the top, below the stone's +4.
        // Every other type puts it 4 above.
        if (type.ToString().Contains("fish"))
        {
            spCrop.sortingOrder = tileSprite.sortingOrder + 2;
        }
        else
        {
            spCrop.sortingOrder = tileSprite.sortingOrder + 4;
            
        }

        // Existing manure is lifted to the crop's order. GenerateManure places new manure one
        // above the crop instead.
        foreach (Transform tr in manureNode)
        {
            tr.GetComponent<SpriteRenderer>().sortingOrder = spCrop.sortingOrder;
        }

        // The bar orders depend only on column. For col 3: background 30, feed 32, grow 34, starve
        // 36. The parent mask range is 31 to 35 and the grow bar's mask range is 35 to 37.
        int layerNumUI = col * 10;

        FeedBar.GetComponent<SpriteRenderer>().sortingOrder = layerNumUI + 2;

        growBar.GetComponent<SpriteRenderer>().sortingOrder = layerNumUI + 4;
        growBar.GetComponent<SpriteMask>().frontSortingOrder = layerNumUI + 7;
        growBar.GetComponent<SpriteMask>().backSortingOrder = layerNumUI + 5;
        starveBar.GetComponent<SpriteRenderer>().sortingOrder = layerNumUI + 6;
        growBar.parent.GetComponent<SpriteRenderer>().sortingOrder = layerNumUI;
        growBar.parent.GetComponent<SpriteMask>().frontSortingOrder = layerNumUI + 5;
        growBar.parent.GetComponent<SpriteMask>().backSortingOrder = layerNumUI + 1;




        // Water types get the fixed water colours. Other types get the fertility colour on top and
        // the initial side colours.
        if (type == OldTileType.Pool || type == OldTileType.vegefish || type == OldTileType.meatfish || type == OldTileType.waterflower)
        {
            tileSprite.color = cWaterTop;
            srFrontLeftSide.color = cWaterTileLeft;
            srFrontRightSide.color = cWaterTileRight;

        }
        else
        {
            SetColorOnFertilized();
            srFrontLeftSide.color = cInitTileLeftSide;
            srFrontRightSide.color = cInitTileRightSide;

        }
    }

    /// <summary>
    /// Shows the stone only on a Stone tile, and hides it on every other type.
    /// </summary>
    public void GraphicChange(OldTileType type, bool isInit = false)
    {
        // Hiding the stone first leaves it hidden for every type that does not reach the Stone
        // branch.
        stoneNode.SetActive(false);
        switch (type)
        {
            case OldTileType.Pool:
            case OldTileType.vegefish:
            case OldTileType.meatfish:
            case OldTileType.waterflower:
                
                tileSprite.color = cWaterTop;
                srFrontLeftSide.color = cWaterTileLeft;
                srFrontRightSide.color = cWaterTileRight;

                // Only water types ask tileGenerator which of the four walls to show. Other types
                // keep whatever walls are active.
                SetWaterSides(isInit);
                break;
            default:
                SetColorOnFertilized();

                srFrontLeftSide.color = cInitTileLeftSide;
                srFrontRightSide.color = cInitTileRightSide;
                if (type == OldTileType.Stone)
                {
                    stoneNode.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Maps the first four booleans from tileGenerator.WaterSides onto front-left, back-right,
    /// back-left and front-right, in that order. The returned collection needs at least four
    /// entries.
    /// </summary>
    public void SetWaterSides(bool isInit = false)
    {

        var obj = tileGenerator.WaterSides(row, col, isInit);

        SpriteRenderer[] tiles = { srFrontLeftSide, srBackRightSide, srBackLeftSide, srFrontRightSide };
        
        for (int i = 0; i < 4; i++)
        {
            tiles[i].gameObject.SetActive(obj[i]);
        }

    }

    /// <summary>
    /// Looks up "Canvas", "InputManager", "TileGenerator" and the child "Crop" by name, and fails
    /// if any is missing. The inspector value of cDyingColor is replaced by the starve bar's
    /// colour.
    /// </summary>
    void Awake()
    {
        t_canvas = GameObject.Find("Canvas").transform;
        tileSprite = GetComponent<SpriteRenderer>();
        spCrop = transform.Find("Crop").GetComponent<SpriteRenderer>();
        cDyingColor = starveBar.GetComponent<SpriteRenderer>().color;
        inputManager = GameObject.Find("InputManager").GetComponent<InputManager>();
        tileGenerator = GameObject.Find("TileGenerator").GetComponent<TileGenerator>();
        cropSequence = DOTween.Sequence();
    }

    /// <summary>
    /// The setter zeroes hungerScale, so unwinding starts from the time dug so far.
    /// </summary>
    public bool IsCancelDigging
    {
        get
        {
            return isCancelDigging;
        }
        set
        {
            isCancelDigging = value;
            hungerScale = 0;
        }
    }
    

    /// <summary>
    /// Does nothing while paused. A digging tile advances or rewinds its dig. Any other tile that
    /// is not dead runs the timers for its type.
    /// </summary>
    void Update()
    {
        if (isGamePause)
        {
            return;
        }
        if (state == OldTileState.digging)
        {
            float dt = Time.deltaTime;
            // Cancelling freezes timeDigged and grows hungerScale at 2x. After 3 seconds of
            // digging, cancelling takes 1.5 seconds to unwind.
            if (isCancelDigging)
            {
                hungerScale += dt * 2;
            }
            else
            {
                timeDigged += dt;
            }
            // The time is looked up by the current type on every frame, so a type change mid-dig
            // would change the target.
            timeForDigging = inputManager.digitsManager.GetDiggingTime(type);
            if (timeDigged >= timeForDigging)
            {
                // Ground becomes Pool only if tileGenerator returns at least one water neighbour,
                // and those neighbours then redraw their walls. With an empty list the tile stays
                // Ground, but the sound still plays and the dig still ends.
                if (type == OldTileType.Ground)
                {
                    var waterSides = tileGenerator.IsWaterExpand(row, col);
                    if (waterSides.Count > 0)
                    {
                        type = OldTileType.Pool;
                        foreach (var waterTile in waterSides)
                        {
                            waterTile.SetWaterSides(false);
                        }
                    }

                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_newpool);
                }
                else if (type == OldTileType.Stone)
                {
                    type = OldTileType.Ground;
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_digging_done_rock);
                }
                else if (type == OldTileType.Pool)
                {
                    type = OldTileType.Ground;
                    // The walls hidden for water show again, and the water beside it draws its
                    // side toward the new ground.
                    foreach (var side in new[] { srFrontLeftSide, srBackRightSide, srBackLeftSide, srFrontRightSide })
                    {
                        side.gameObject.SetActive(true);
                    }
                    foreach (var waterTile in tileGenerator.IsWaterExpand(row, col))
                    {
                        waterTile.SetWaterSides(false);
                    }
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_digging_done_rock);

                }
                // CancelDigState serves both finished and cancelled digs. GraphicChange then
                // redraws the tile for its possibly new type.
                CancelDigState();
                GraphicChange(type);
            }
            else
            {
                if (isCancelDigging)
                {
                    // The starve bar slides in from the right. With timeForDigging 4, 3 seconds
                    // dug (grow x -0.25) and hungerScale 1, x = -0.25 + 1 - 0.25 = 0.5.
                    starveBar.localPosition = new Vector3(growBar.localPosition.x + 1 - hungerScale / timeForDigging, 0, 0);
                    if (timeDigged <= hungerScale)
                    {
                        CancelDigState();
                    }
                }
                else
                {
                    // For example, 2 of 4 seconds dug puts the grow bar at -0.5.
                    growBar.localPosition = new Vector3((timeDigged / timeForDigging) - 1, 0, 0);
                }
            }
        }
        else if (state != OldTileState.dead)
        {
            // Pig and both fish produce manure in every living state. They grow only while
            // stocking, and every other living state runs hunger.
            if (type.ToString().Contains("fish") || type == OldTileType.pig)//animal
            {
                timerForManure();
                if (state == OldTileState.stocking)
                {
                    timerForHarvest();
                }
                else
                {
                    timerForDie();
                }
            }
            else if (type == OldTileType.wheat)
            {
                if (state == OldTileState.stocking)
                {
                    timerForHarvest();
                    timerForFertilizer();
                }
                else if (state == OldTileState.harvest)
                {
                    timerForFertilizer();
                }
                else if (state == OldTileState.needManure)
                {
                    timerForDie();
                }
            }
            else if (type == OldTileType.Ground)
            {
                timerForFertilizer();
            }
            else if (type == OldTileType.waterflower)
            {
                if (state == OldTileState.stocking)
                {
                    timerForHarvest();
                }
            }
        }
    }
    
    /// <summary>
    /// Stops the looping dig sound, clears the highlight, sets state to ready and resets dig time,
    /// hunger and the bars.
    /// </summary>
    void CancelDigState()
    {
        Debug.Log("cancel digging on" + gameObject.name);
        SoundManager.Instance.StopLoop();
        inputManager.CancelDiggingHighLight();          
        state = OldTileState.ready;
        timeDigged = 0;
        hungerScale = 0;
        growBar.localPosition = new Vector3(-1, 0, 0);
        ResetProgressBarVisible(false);
    }

    /// <summary>
    /// Sums the neighbours this type counts and sets satisfaction = 1 - sum/4, floored at 0. A
    /// vegefish with 2 grass neighbours gets 0.5, and 4 or more give 0.
    /// </summary>
    void timerForDie()
    {
        float satisfaction = 1f;
        float sum = 0;
        if (type == OldTileType.vegefish)
        {
            sum = iGrassAround + iHyacinthAround;
        }
        else if (type == OldTileType.meatfish)
        {
            sum = iGrassAround + iHyacinthAround + iHerbFishAround;
        }
        else if (type == OldTileType.pig)
        {
            sum = iCarnFishAround + iHerbFishAround;
        }

        // A sum above 8 is only logged. Satisfaction is still clamped to 0 below.
        if (sum > 8)
        {
            Debug.LogError("wrong around counting " + gameObject.name);
        }
        satisfaction = ((1f - (sum / 4)));
        if (satisfaction < 0)
        {
            satisfaction = 0;
        }

        // Satisfaction scales only this look-ahead step, while hungerScale rises by the full step.
        // A tile whose growScale is 0 fails the test on its first call and dies.
        if (hungerScale + Time.deltaTime * dyingSpeed * satisfaction < growScale)
        {
            hungerScale += Time.deltaTime * dyingSpeed;
            // Since the grow bar sits at growScale - 1, this works out to growScale - hungerScale.
            // For example, 0.8 and 0.3 give 0.5.
            starveBar.localPosition = new Vector3(growBar.localPosition.x + 1 - hungerScale, 0, 0);

            // The colour warning and the hungry sound start only when no tween runs on spCrop and
            // the margin is under 0.3. A margin above 0.3 kills them, and the colour stays
            // wherever the tween left it.
            if (!spCrop.DOIsTweening())
            {
                
                if ((growScale - hungerScale)<.3f)
                {
                    spCrop.DOColor(cDyingColor, .2f).SetLoops(-1, LoopType.Yoyo);
                    SoundManager.Instance.PlayHungryLoop(type.ToString(), GetComponent<AudioSource>());
                }
            }
            else if((growScale-hungerScale)>.3f)
            {
                DOTween.Kill(spCrop, false);
                SoundManager.Instance.StopHungryLoop(GetComponent<AudioSource>());

            }
        }
        else
        {
            hungerScale = growScale;
            Die();
        }
    }

    /// <summary>
    /// Marks the tile dead, so Update runs no more timers. It then stops the tweens and loop sound,
    /// tints the crop (fish also tint the tile and sink), plays the death sound for the species and
    /// hides the bars.
    /// </summary>
    void Die()
    {
        Debug.Log(gameObject.name + " die!");
        state = OldTileState.dead;
        if (type == OldTileType.wheat)
        {
            ResetGraphicsAfterHarvest();
        }
        // Removes this tile from the neighbour counts. For this reason OnClear removes only tiles
        // that are not dead.
        tileGenerator.CountAround(this, true);
        DOTween.Kill(spCrop,false);

        SoundManager.Instance.StopHungryLoop(GetComponent<AudioSource>());

        DOTween.Kill(spCrop.transform, false);
        spCrop.transform.localScale = Vector3.one;
        spCrop.color = cDyingColor;
        if (type.ToString().Contains("fish"))
        {
            tileSprite.color = ( cDyingColor);
            spCrop.transform.DOLocalMoveY(-.2f, .5f);
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_dead_fish);
        }
        else if (type == OldTileType.pig)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_dead_pig);
        }
        else if (type == OldTileType.wheat)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_deadGrass);
        }

        Debug.Log("kill starve tween when dead"+gameObject.name);
        DOTween.Kill(spStarvingIndication.transform,false);
        spStarvingIndication.sprite = null;
        ResetProgressBarVisible(false);
    }

    /// <summary>
    /// Bars are reset to empty whatever b is: grow and feed at -1, starve at +1. The group is
    /// toggled only when its active state differs from b.
    /// </summary>
    private void ResetProgressBarVisible(bool b)
    {
        growBar.localPosition = new Vector3(-1, 0, 0);
        FeedBar.localPosition = new Vector3(-1, 0, 0);
        starveBar.localPosition = new Vector3(1, 0, 0);

        if (growBar.parent.gameObject.activeInHierarchy != b)
            growBar.parent.gameObject.SetActive(b);
    }


    /// <summary>
    /// Grows toward feedScale, then clamps to it. At full the tile turns ripe; below full the
    /// animal has used up its feed and starts starving. A pig planted with feedScale 0.25 starves
    /// when growScale reaches 0.25.
    /// </summary>
    void timerForHarvest()
    {
        if (growScale + Time.deltaTime * growingSpeed * growingRatio < feedScale)
        {
            growScale += Time.deltaTime * growingSpeed;
        }
        else
        {
            growScale = feedScale;
            SpriteManager spriteManager = SpriteManager.Instance;
            // OnPlant and Feed set feedScale to exactly 1 at most, so a full bar passes this
            // tolerance test.
            if (growScale >= 0.999f)
            {
                state = OldTileState.harvest;
                spCrop.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), .5f).SetLoops(-1, LoopType.Yoyo);
                if (type == OldTileType.vegefish)
                {
                    spCrop.sprite = spriteManager.fish_mature;
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_harvest_fish);
                }
                else if (type == OldTileType.meatfish)
                {
                    spCrop.sprite = spriteManager.redFish_mature;
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_harvest_fish);
                }
                else if (type == OldTileType.pig)
                {
                    spCrop.sprite = spriteManager.pig_mature;
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_harvest_pig);
                }
                else if (type == OldTileType.wheat)
                {
                    spCrop.sprite = spriteManager.grass_mature;
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_harvest_grass);
                }
                else if (type == OldTileType.waterflower)
                {
                    spCrop.sprite = spriteManager.waterGrass_mature;
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_harvest_hyacinth);
                }

                // Only plants hide the bars when ripe. Animals keep them showing.
                if (type == OldTileType.wheat || type == OldTileType.waterflower)
                {
                    growBar.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                // Plants never reach this branch, since their feedScale is 1. Each animal shows
                // its own food sprite, and the indicator bounces between y 0.5 and 0.3.
                state = OldTileState.starving;
                if (type == OldTileType.vegefish)
                {
                    spStarvingIndication.sprite = spriteManager.grass_init;
                }
                else if (type == OldTileType.meatfish)
                {
                    spStarvingIndication.sprite = spriteManager.fish_init;
                }
                else if (type == OldTileType.pig)
                {
                    spStarvingIndication.sprite = spriteManager.redFish_init;
                }
                else
                {
                    spStarvingIndication.sprite = null;
                }
                spStarvingIndication.transform.localPosition = new Vector3(0, 0.5f, 0);
                spStarvingIndication.transform.DOLocalMoveY(0.3f, .2f).SetLoops(-1, LoopType.Yoyo);
            }
        }
        // The bar is updated on every call, whichever branch ran.
        growBar.localPosition = new Vector3(growScale - 1, 0, 0);
    }

    /// <summary>
    /// The timer restarts on each tick whether or not manure is made, so a full tile waits one
    /// whole gap after ClearManure.
    /// </summary>
    void timerForManure()
    {
        manureGenerateTimer += Time.deltaTime;
        if (manureGenerateTimer > manureGenerateGap)
        {
            manureGenerateTimer = 0;
            if (numManure < maxManurePerTile)
            {
                GenerateManure();
                
            }
        }
    }

    /// <summary>
    /// Does not check the cap itself; timerForManure does. The three corners are inset by the
    /// manure's half-size and span the lower half of the tile's bounds: left and right edges just
    /// below centre, and the bottom slightly right of centre.
    /// </summary>
    public void GenerateManure()
    {
        numManure++;
        Transform t = tileSprite.transform;
        Bounds spriteBounds = tileSprite.bounds;
        Bounds spManureBounds = preManure.GetComponent<SpriteRenderer>().bounds;

        Vector3 topRightBounds = new Vector3(spriteBounds.max.x - spManureBounds.extents.x, spriteBounds.center.y - spManureBounds.extents.y, t.position.z);
        Vector3 topLeftBounds = new Vector3(spriteBounds.min.x + spManureBounds.extents.x, spriteBounds.center.y - spManureBounds.extents.y, t.position.z);
        Vector3 bottomBounds = new Vector3(spriteBounds.center.x + spManureBounds.extents.x, spriteBounds.min.y + spManureBounds.extents.y, t.position.z);

        Vector3 t_position = getRandomPointInTriangle(topRightBounds, topLeftBounds, bottomBounds);
        var newManure = Instantiate(preManure, t_position, Quaternion.identity, manureNode);
        // New manure draws one above the crop.
        newManure.GetComponent<SpriteRenderer> ().sortingOrder = spCrop.sortingOrder + 1;
    }

    /// <summary>
    /// Uses barycentric weights. When r1+r2 &gt; 1, both are mirrored so r3 stays at 0 or more and
    /// the point stays inside. For example, 0.7 and 0.6 become 0.3 and 0.4, with r3 = 0.3. Z comes
    /// from A.
    /// </summary>
    private Vector3 getRandomPointInTriangle(Vector3 A,Vector3 B,Vector3 C)
    {
        float r1 = UnityEngine.Random.value;
        float r2 = UnityEngine.Random.value;

        if ((r1 + r2) > 1)
        {
            r1 = 1 - r1;
            r2 = 1 - r2;
        }

        float r3 = 1 - r1 - r2;

        float x = (r1 * A.x) + (r2 * B.x) + (r3 * C.x);
        float y = (r1 * A.y) + (r2 * B.y) + (r3 * C.y);

        return new Vector3(x, y, A.z);
    }
    public float FertilizerOfSoil
    {
        get
        {
            return fertilizerOfSoil;
        }
    }

    void timerForFertilizer()
    {
        // Each animal neighbour adds 2, so 4 or more animals give weight 0.
        int i = (iCarnFishAround + iHerbFishAround + iPigAround)*2;
        // For example, one pig nearby gives i = 2 and weight 0.05 × 0.75 = 0.0375. With
        // fertilizerConsumeSpeed 0.2, a crop loses 0.0075 per second.
        float dangerWeight = .05f * (1-(float)i /8);
        if (dangerWeight < 0)
        {
            dangerWeight = 0;
        }

        // Ground gains half the loss rate, capped at 3. With no neighbours that is 0.2 × 0.05 ×
        // 0.5 = 0.005 per second.
        if (type == OldTileType.Ground)
        {
            fertilizerOfSoil += Time.deltaTime * fertilizerConsumeSpeed * dangerWeight * .5f;
            if (fertilizerOfSoil > 3f)
            {
                fertilizerOfSoil = 3;
            }
        }
        else
        {
            fertilizerOfSoil -= Time.deltaTime * fertilizerConsumeSpeed * dangerWeight;

            if (fertilizerOfSoil < 0)
            {
                fertilizerOfSoil = 0;
                // This also moves a ripe wheat tile to needManure, after which Update runs
                // timerForDie on it.
                state = OldTileState.needManure;
            }
        }
        // Called every frame, but it starts a tween only when the colour band changes.
        SetColorOnFertilized();

    }

    /// <summary>
    /// Only wheat, Ground, pig and Stone are recoloured. For example, fertility 1.5 falls in the
    /// healthy band.
    /// </summary>
    void SetColorOnFertilized()
    {
        if (type == OldTileType.wheat || type == OldTileType.Ground || type == OldTileType.pig || type == OldTileType.Stone)
        {
            Color c = tileSprite.color;
            if (fertilizerOfSoil <= 1)
            {
                c = cPoorTile;
            }
            else if (fertilizerOfSoil <= 2)
            {
                c = cHealthTile;
            }
            else
            {
                c = cRichTile;
            }

            // While a 0.5 second tween runs, further changes wait for a later call.
            if (tileSprite.color != c && !tileSprite.DOIsTweening())
            {
                tileSprite.DOColor(c, .5f);
                // The degrade sound only plays for colours other than rich, which means fertility
                // is 2 or less. That keeps the clip index in PlayFertilizerDegradeSound below the
                // array length. Leaving the poor colour is a rise, so it plays no degrade sound.
                if (c != cRichTile && tileSprite.color != cPoorTile && type == OldTileType.wheat)
                {
                    PlayFertilizerDegradeSound();
                }
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the loop over the children is not disturbed
    /// by the removals.
    /// </summary>
    public void ClearManure()
    {
        numManure = 0;
        foreach(Transform t in manureNode)
        {
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Slides the starve bar back out only if it had moved. It also restores the crop colour and
    /// stops the warning, the hungry sound and the starving bounce. The indicator sprite is left in
    /// place.
    /// </summary>
    void hungerToZero()
    {
        if (hungerScale > 0)
        {
            starveBar.DOLocalMoveX(1, .2f);            
        }
        hungerScale = 0;
        spCrop.color = Color.white;
        DOTween.Kill(spCrop, false);
        SoundManager.Instance.StopHungryLoop(GetComponent<AudioSource>());
        DOTween.Kill(spStarvingIndication.transform, false);
    }

    /// <summary>
    /// Returns false when fertility is above 2. Otherwise it adds 1.01, capped at 3: 1.5 becomes
    /// 2.51, which is rich. numFertilizer is not read.
    /// </summary>
    public bool TS_Fertilize( float numFertilizer)
    {
        if (FertilizerOfSoil > 2f)
        {
            return false;
        }
        fertilizerOfSoil += 1.01f;
        if (fertilizerOfSoil > 3f)
        {
            fertilizerOfSoil = 3;
        }
        // Bare types become ready. Every other type is set to stocking, whatever its state was.
        if (type == OldTileType.Stone || type == OldTileType.Ground|| type == OldTileType.Pool)
        {
            state = OldTileState.ready;
        }
        else
        {
            state = OldTileState.stocking;
        }
        hungerToZero();
        SetColorOnFertilized();
        return true;
    }

    public int Manure
    {
        get
        {
            return numManure;
        }
    }

    /// <summary>
    /// Ground gets wheat planted on it, and either fish type is fed wheat. Other types ignore the
    /// input.
    /// </summary>
    public void OnInputGrass()
    {
        switch (type)
        {
            case OldTileType.Ground:
                OnPlant(OldTileType.wheat);
                break;
            case OldTileType.vegefish:
                Feed(OldTileType.wheat);
                break;
            case OldTileType.meatfish:
                Feed(OldTileType.wheat);
                break;
            default:
                break;
        }
    }

    public void OnInputWaterGrass()
    {
        switch (type)
        {
            case OldTileType.Pool:
                OnPlant(OldTileType.waterflower);
                break;
            case OldTileType.vegefish:
                Feed(OldTileType.waterflower);
                break;
            case OldTileType.meatfish:
                Feed(OldTileType.waterflower);
                break;
            default:
                break;
        }
    }

    public void OnInputRedFish()
    {
        switch (type)
        {
            case OldTileType.Pool:
                OnPlant(OldTileType.meatfish);
                break;
            case OldTileType.pig:
                Feed(OldTileType.meatfish);
                break;
            default:
                break;
        }
    }

    public void OnInputManure()
    {
        switch (type)
        {
            case OldTileType.Ground:
                OnPlant(OldTileType.Manure);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// digitsManager supplies the feed value. A value of 0 or less does nothing. The animal's sound
    /// plays before the state check, so dead, ready and needManure tiles play it and change nothing
    /// else.
    /// </summary>
    public void Feed(OldTileType food)
    {        
        float feedValue = inputManager.digitsManager.Feed(food, type);
        if (feedValue > 0)
        {
            AudioClip feedClip = null;
                if (type == OldTileType.vegefish)
                {
                feedClip = SoundManager.Instance.ac_feed_herb_fish;
                }
                else if (type == OldTileType.meatfish)
                {
                feedClip = SoundManager.Instance.ac_feed_carn_fish;
                }
                else if (type == OldTileType.pig)
                {
                feedClip = SoundManager.Instance.ac_feed_pig;
                }
            if (feedClip != null)
            {
                SoundManager.Instance.PlaySingle(feedClip);
            }

            if (state == OldTileState.harvest)
            {
                hungerToZero();
            }
            else if (state == OldTileState.stocking)
            {
                hungerToZero();
                // For example, feedScale 0.25 plus 0.5 gives 0.75, which puts the bar at -0.25.
                // Any total of 1 or more caps at exactly 1.
                if (feedScale + feedValue < 1)
                {
                    feedScale += feedValue;
                }
                else
                {
                    feedScale = 1;
                }
                FeedBar.localPosition = new Vector3(feedScale - 1, 0, 0);
            }
            else if (state == OldTileState.starving)
            {
                hungerToZero();
                spStarvingIndication.sprite = null;

                if (feedScale + feedValue < 1)
                {
                    feedScale += feedValue;
                }
                else
                {
                    feedScale = 1;
                }
                FeedBar.localPosition = new Vector3(feedScale - 1, 0, 0);
                // Back to stocking, so timerForHarvest resumes growth up to the new feedScale.
                state = OldTileState.stocking;
            }
        }
    }

    public bool OnInputFish()
    {
        switch (type)
        {
            case OldTileType.Pool:
                OnPlant(OldTileType.vegefish);
                break;
            case OldTileType.pig:
                Feed(OldTileType.vegefish);
                break;
            case OldTileType.meatfish:
                Feed(OldTileType.vegefish);
                break;
            default:
                break;
        }

        // Returns true whatever the type.
        return true;
    }

    public bool OnInputPig()
    {
        switch (type)
        {            
            case OldTileType.Ground:
                OnPlant(OldTileType.pig);
                break;
            default:
                break;
        }
        return true;
    }

    /// <summary>
    /// putSeeds
    /// </summary>
    public void OnPlant(OldTileType tileType, bool isEmpty = true)
    {
        // Planting is ignored while a dig runs.
        if (state == OldTileState.digging)
        {
            return;
        }

        SetColorOnFertilized();
        spCrop.color = Color.white;
        if (spStarvingIndication.transform.DOIsTweening())
        {
            DOTween.Kill(spStarvingIndication.transform, false);
        }

            spStarvingIndication.sprite = null;
            spCrop.transform.DOLocalMoveY(0, 0);

            // The type, sorting, name and bars change before the harvest time check. If that check
            // returns early, state stays as it was.
            type = tileType;
        if (type.ToString().Contains("fish"))
        {
            spCrop.sortingOrder = tileSprite.sortingOrder + 2;
        }
        else
        {
            spCrop.sortingOrder = tileSprite.sortingOrder + 4;
        }
        name = tileType.ToString() + " " + row + "," + col;
        ResetProgressBarVisible(true);
        growScale = hungerScale = 0;

        // Plants can grow all the way at once. Animals start with a quarter of the bar's worth of
        // feed.
        if (type == OldTileType.wheat || type == OldTileType.waterflower)
        {
            feedScale = 1;
        }
        else
        {
            feedScale = .25f;
        }
        FeedBar.localPosition = new Vector3(feedScale - 1, 0, 0);
        float harvestTime = inputManager.digitsManager.GetHarvestTime(type);
        if (harvestTime <= 0)
        {
            return;
        }
        // isEmpty is false when HarvestThisTile replants. That skips the neighbour recount, the
        // seed record, the manure reset and the bounce.
        if (isEmpty)
        {
            tileGenerator.CountAround(this, false);
            print("input new seed");
            inputManager.digitsManager.add(type + "Seed");

            if (type != OldTileType.wheat && type != OldTileType.waterflower)
            {
                manureGenerateTimer = 0;
                manureGenerateGap = inputManager.digitsManager.GetManureGenerateGap(type);
            }
            cropSequence.Append(spCrop.transform.DOScale(new Vector3(2.5f, 2.5f, 2.5f), .1f).SetEase(Ease.OutBounce).OnComplete(() =>
            {
                cropSequence.Append(spCrop.transform.DOScale(new Vector3(1f, 1f, 1f), .1f).SetEase(Ease.InBounce));
            }));
        }


        // For example, harvestTime 20 gives growingSpeed 0.05 per second. A fish then gets
        // dyingSpeed 0.02, and wheat always gets 0.2.
        this.growingSpeed = 1f / harvestTime;
        SpriteManager spriteManager = SpriteManager.Instance;

        switch (type)
        {
            case OldTileType.wheat:
                spCrop.sprite = spriteManager.grass_init;
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_new_grass);
                dyingSpeed = fertilizerConsumeSpeed;
                break;
            case OldTileType.waterflower:
                spCrop.sprite = spriteManager.waterGrass_init;
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_new_hyacinth);
                dyingSpeed = growingSpeed;
                break;
            case OldTileType.pig:
                spCrop.sprite = spriteManager.pig_init;
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_new_pig);
                dyingSpeed = growingSpeed;
                break;
            case OldTileType.vegefish:
                spCrop.sprite = spriteManager.fish_init;
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_new_herb_fish);
                dyingSpeed = growingSpeed / 2.5f;
                break;
            case OldTileType.meatfish:
                spCrop.sprite = spriteManager.redFish_init;
                SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_new_carn_fish);
                dyingSpeed = growingSpeed / 2.5f;
                break;
            default:
                break;
        }
        state = OldTileState.stocking;
    }

    /// <summary>
    /// Returns false during a dig. Ground is diggable only beside water that tileGenerator reports.
    /// Every other type returns true.
    /// </summary>
    public bool DiggingCheck()
    {
        if (state == OldTileState.digging)
        {
            return false;
        }

        if (type == OldTileType.Ground)
        {
            List<TileSimple> waterSides = tileGenerator.IsWaterExpand(row, col);
            if (waterSides.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The parameter type hides the field, so the switch is on the neighbour's type. Types not
    /// listed leave every counter unchanged.
    /// </summary>
    public void CountAround(OldTileType type,bool isNegative)
    {
        int i = isNegative? -1:1;
        switch (type)
        {
            case OldTileType.vegefish:
                iHerbFishAround += i;
                break;
            case OldTileType.meatfish:
                iCarnFishAround += i;
                break;
            case OldTileType.pig:
                iPigAround += i;
                break;
            case OldTileType.wheat:
                iGrassAround += i;
                break;
            case OldTileType.waterflower:
                iHyacinthAround += i;
                break;
            default:
                break;
        }
    }

	public void OnClear()
	{
		if (state == OldTileState.digging)
		{
			Debug.Log("digging");
			return;
		}
		// Terrain that can be dug starts a dig. Anything else is a crop to remove.
		if (type == OldTileType.Stone || type == OldTileType.Pool || 
			(type == OldTileType.Ground && tileGenerator.IsWaterExpand(row, col).Count > 0))
        {
            state = OldTileState.digging;
            inputManager.digitsManager.btnClear.SendMessage("resetButton");
            inputManager.HighlightDiggingTile(this);
            ResetProgressBarVisible(true);
            SoundManager.Instance.PlayLoop(SoundManager.Instance.ac_digging_loop);
        }
        else
        {
            // An empty crop sprite means there is nothing to remove.
            if (spCrop.sprite == null)
            {
                return;
            }
            Debug.Log("dig out crop" + gameObject.name);
            spCrop.sprite = null;
            SoundManager.Instance.StopHungryLoop(GetComponent<AudioSource>());
            if (state != OldTileState.dead)
            {
                // Only living tiles are removed from counts, since Die already removed dead ones.
                // A ripe tile is shoveled into a harvest.
                tileGenerator.CountAround(this, true);
                if (state == OldTileState.harvest)
                {
                    // The coroutine runs until its first yield before this method continues.
                    StartCoroutine(HarvestThisTile(true));
                }
                else
                {

                    StartCoroutine (inputManager.digitsManager.DigOutUndead(this));
                }
            }
            else
            {
                if (type.ToString().Contains("fish"))
                {
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_clear_dead_fish);
                    
                }
                else if (type == OldTileType.pig)
                {
                    SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_clear_dead_pig);
                }
                else if (type == OldTileType.wheat)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_clear_dead_grass);
                }
            }

            // Water crops revert to Pool. Other types go back to Ground, with their colour
            // computed while the old type still applies.
            if (type == OldTileType.vegefish || type == OldTileType.waterflower || type == OldTileType.meatfish)
            {
                type = OldTileType.Pool;
                tileSprite.color = cWaterTop;
            }
            else
            {
                SetColorOnFertilized();
                type = OldTileType.Ground;
            }
            ResetProgressBarVisible(false);

            state = OldTileState.ready;
        }
        // Shared cleanup for both paths, including a dig that has just started.
        name = type.ToString() + " " + row + "," + col;
        spCrop.color = Color.white;
        if (spCrop.DOIsTweening())
        {
            DOTween.Kill(spCrop, false);
        }
        if (spStarvingIndication.transform.DOIsTweening())
        {
            DOTween.Kill(spStarvingIndication.transform, false);
        }
        spStarvingIndication.sprite = null;
        spCrop.transform.DOLocalMoveY(0, 0);
        isCancelDigging = false;
    }
    /// <summary>
    /// Stops the ripe pulse on the crop and restores its scale.
    /// </summary>
    void ResetGraphicsAfterHarvest()
    {
        DOTween.Kill(spCrop.transform, false);
        spCrop.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Setting the state to ready first stops Update's timers while digitsManager.OnHarvest runs. A
    /// shovel clears the crop; otherwise the same type is replanted from zero growth.
    /// </summary>
    public IEnumerator HarvestThisTile(bool isShovel = false)
    {
        ResetGraphicsAfterHarvest();
        state = OldTileState.ready;
       yield return StartCoroutine( inputManager.digitsManager.OnHarvest(this,isShovel));
        if (isShovel)
        {
            print("reset spcrop:" + name);
            spCrop.sprite = null;
            ResetProgressBarVisible(false);
        }
        else
        {
            OnPlant(type, false);
        }
    }

    
    /// <summary>
    /// Suggests the player's action. Ripe wheat gets Harvest. Hungry vegefish and pigs get their
    /// food, and dead ones get Shovel. Any other type gets Shovel, and unlisted states keep the
    /// current manipulation.
    /// </summary>
    public ManipulationState chooseManipulationForPlayer()
    {
        switch (type)
        {
            case OldTileType.wheat:

                if (state == OldTileState.harvest)
                {
                    return ManipulationState.Harvest;
                } 
                else
                {
                    return inputManager.manipulationState;
                }

            case OldTileType.vegefish:

                switch (state)
                {
                    case OldTileState.stocking:
                        return ManipulationState.wheat;

                    case OldTileState.harvest:
                        return ManipulationState.Harvest;

                    case OldTileState.starving:
                        return ManipulationState.wheat;

                    case OldTileState.dead:
                        return ManipulationState.Shovel;

                    default:
                        return inputManager.manipulationState;
                }

             case OldTileType.pig:

                switch (state)
                {
                    case OldTileState.stocking:
                        return ManipulationState.vegefish;
                    case OldTileState.harvest:
                        return ManipulationState.Harvest;
                    case OldTileState.dead:
                        return ManipulationState.Shovel;
                    case OldTileState.starving:
                        return ManipulationState.vegefish;
                    default:
                       return inputManager.manipulationState;
                }

        }
        return ManipulationState.Shovel;
    }

    void PlayFertilizerDegradeSound()
    {
        // Scales fertility to a clip index. With 4 clips, fertility 1.6 gives floor(2.13) = 2.
        int i = Mathf.FloorToInt((fertilizerOfSoil/3) * SoundManager.Instance.ac_tileFertilizerDown_clips.Length);
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_tileFertilizerDown_clips[i]);
    }
}
