/*
 * Simulates one farm grid tile that holds at most one plant or animal item. Each frame, Update
 * moves the item's growth toward a feed ceiling. It also tracks starvation, timed production and
 * dropped manure, and drains or restores the tile's manure level. That level sets a Normal,
 * LowManure or NoManure status, which in turn scales plant growth. Player input takes two steps:
 * CheckAction (through OnTouchEnter or DoActionCheck) decides whether the held action is allowed
 * and whether it is a feed, then OnTouch or Preview runs UpdateTile using that stored decision.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine.EventSystems;
public class TileController : MonoBehaviour {
    float[] plantGrowRatio = new float[] { PLANT_GROW_RATIO_SPRING, PLANT_GROW_RATIO_SUMMER, PLANT_GROW_RATIO_AUTUMN, PLANT_GROW_RATIO_WINTER };
    float[] fertilizerConsumingRatio = new float[] { PLANT_CONSUME_FERTILIZER_RATIO_SPRING, PLANT_CONSUME_FERTILIZER_RATIO_SUMMER, PLANT_CONSUME_FERTILIZER_RATIO_AUTUMN, PLANT_CONSUME_FERTILIZER_RATIO_WINTER };
    float[] starveSpeedSeasonRatio = new float[] { ANIMAL_STARVE_SPEED_SPRING, ANIMAL_STARVE_SPEED_SUMMER, ANIMAL_STARVE_SPEED_AUTUMN, ANIMAL_STARVE_SPEED_WINTER };
    float[] initialFeedValueSeasonRatio = new float[] { ANIMAL_INITIAL_RATIO_SPRING, ANIMAL_INITIAL_RATIO_SUMMER, ANIMAL_INITIAL_RATIO_AUTUMN, ANIMAL_INITIAL_RATIO_WINTER };
    float[] eatSeasonRatio = new float[] { ANIMAL_EAT_RATIO_SPRING, ANIMAL_EAT_RATIO_SUMMER, ANIMAL_EAT_RATIO_AUTUMN, ANIMAL_EAT_RATIO_WINTER };
    float[] pooSeasonRatio = new float[] { ANIMAL_POO_RATIO_SPRING, ANIMAL_POO_RATIO_SUMMER, ANIMAL_POO_RATIO_AUTUMN, ANIMAL_POO_RATIO_WINTER };
    public delegate void ItemChange(Item cur_item);

    /// <summary>
    /// In this class the two flags mean: true and false when hunger begins, false and false when
    /// growth resumes, and false and true when the item dies. The coordinate is the first three
    /// characters of the tile's object name.
    /// </summary>
    public delegate void AnimalStarve(bool isStarve, bool isDead, string coordinate, string currentItemName);

    public delegate void TileStateChange(int row, int col, Item currentItem, ItemStage currentItemStage, TileType currentTileType, TileStatus currentTileStatus);

    /// <summary>
    /// These events are static, so every tile instance raises them. Subscribers tell tiles apart by
    /// Row and Col or by the coordinate string.
    /// </summary>
    public static event ItemChange OnItemChange;
    public static event AnimalStarve OnAnimalStarve;
    public static event TileStateChange OnTileStateChange;
    
    /// <summary>
    /// Never null in this class. Removing an item replaces it with a new Item marked empty, and
    /// placing one stores the result of Item.DeepCopy.
    /// </summary>
    Item currentItem = new Item();
    public bool isEmpty { get { return currentItem.isEmpty; } }

    /// <summary>
    /// Seconds since the animal last dropped manure. It only advances while no manure lies on the
    /// tile.
    /// </summary>
    float pooTimer = 0;
    /// <summary>
    /// Result of the last CheckAction, which UpdateTile reads before acting. It is reset to true
    /// when the pointer leaves the tile.
    /// </summary>
    bool actionAvailable = true;
    public int Row { get; private set; }
    public int Col { get; private set; }

    


    [SerializeField] private TileType tileType;
    public TileType GetTileType { get { return tileType; } }

    [SerializeField] private Transform tileStatusNode;
    [SerializeField] private Transform itemTransforms;
    [SerializeField] private Transform statuTransforms;
    
    /// <summary>
    /// Set when a dig starts on an empty tile and cleared only by CancelDigging. While it is set,
    /// seeding, raising, watering and fertilizing are refused.
    /// </summary>
    bool isShoveling = false;
    public bool IsShoveling {get{return isShoveling;}}
    bool isGrowing = false;
    bool hasPoo = false;
    /// <summary>
    /// Stage of the held item: Growing, Waiting (a plant on grass short of manure), Producing (mode
    /// 1 items after their first growth), Mature, Die, or Null once the item is removed.
    /// </summary>
    ItemStage currentItemStage;
    [SerializeField] private ItemController currentItemController;

    #region bars
    [SerializeField] private GameObject preHealthBarCanvas;
    [SerializeField] private GameObject preHealthBarCanvas2;
    HealthBarController healthBarController;
    HealthBarController healthBarController2;
    #endregion

    //health
    bool isHungry;
    #region Selecting
    Transform uiSelector;
    #endregion
    #region Tile Buff Ratios
    float waterLevel = 1f;
    /// <summary>
    /// Manure level of the tile. On grass and rock tiles, 0.3 or less is NoManure, above 0.3 up to
    /// 0.7 is LowManure, and above 0.7 is Normal. The seasonal cap is 0.3 in winter and 1 in every
    /// other season.
    /// </summary>
    [SerializeField]float pooLevel = 0.3f;
    public float PooLevel { get { return pooLevel; } }

    int maxPooLevel = 3;
    /// <summary>
    /// Changed only through UpdateTileStatusAndGrowRatio, which refreshes the grass sprite and
    /// raises OnTileStateChange whenever the value differs.
    /// </summary>
    TileStatus currentTileStatus;
    /// <summary>
    /// Ceiling that currentGrowValue may not pass. It starts at the item's defaultMaxHealth and
    /// rises with each feed up to 1. Once growth catches up, the item matures if the ceiling is 1
    /// and starts starving if it is below 1.
    /// </summary>
    float feedValue;
    /// <summary>
    /// Plant growth is scaled by these tile factors: full on Normal, two thirds on LowManure, one
    /// third on any other status.
    /// </summary>
    const float GROW_RATIO_GREEN = 1f; float growRatio = 0;
    const float GROW_RATIO_YELLOW = 0.6666f;// 2 / 3 INCLUDE SNOWY WEATHER
    const float GROW_RATIO_GREY = 0.3333f;// 1 / 3

    float beforeDieValue = .2f;// when current grow value - starve valur < beforedieValue send msg, and init is true

    #region Plant Properties
    const float PLANT_GROW_RATIO_SPRING = 1f;
    const float PLANT_GROW_RATIO_SUMMER = 1f;
    const float PLANT_GROW_RATIO_AUTUMN = 1.5f; // 2 / (3 - (1 / 3))
    const float PLANT_GROW_RATIO_WINTER = 1f;

    const float PLANT_CONSUME_FERTILIZER_RATIO_SPRING = 1f;
    const float PLANT_CONSUME_FERTILIZER_RATIO_SUMMER = 1f;
    const float PLANT_CONSUME_FERTILIZER_RATIO_AUTUMN = 3;// 2 / 0.6667 autumn use more & snow use more as well
    const float PLANT_CONSUME_FERTILIZER_RATIO_WINTER = 1f;
    #endregion
    #region Animal Properties
    const float ANIMAL_GROW_RATIO_SPRING = 1f;
    const float ANIMAL_GROW_RATIO_SUMMER = 1.5f;
    const float ANIMAL_GROW_RATIO_AUTUMN = 1f;
    const float ANIMAL_GROW_RATIO_WINTER = 1f;

    const float ANIMAL_STARVE_SPEED_SPRING = 1f;
    const float ANIMAL_STARVE_SPEED_SUMMER = 1f;
    const float ANIMAL_STARVE_SPEED_AUTUMN = 1f;
    const float ANIMAL_STARVE_SPEED_WINTER = 1f;

    const float ANIMAL_INITIAL_RATIO_SPRING = 1f;
    const float ANIMAL_INITIAL_RATIO_SUMMER = 1f;
    const float ANIMAL_INITIAL_RATIO_AUTUMN = 1f;
    const float ANIMAL_INITIAL_RATIO_WINTER = 1f;

    const float ANIMAL_EAT_RATIO_SPRING = 1f;
    const float ANIMAL_EAT_RATIO_SUMMER = 0.6f;
    const float ANIMAL_EAT_RATIO_AUTUMN = 0.75f;
    const float ANIMAL_EAT_RATIO_WINTER = 0.75f;

    const float ANIMAL_POO_RATIO_SPRING = 1f;
    const float ANIMAL_POO_RATIO_SUMMER = 1.5f;
    const float ANIMAL_POO_RATIO_AUTUMN = 1f;
    const float ANIMAL_POO_RATIO_WINTER = 1f;
    #endregion

    /// <summary>
    /// Season index. It selects an entry of the item's growthBuff array and is cast to Season when
    /// the manure cap is looked up.
    /// </summary>
    int currentSeason;
    /// <summary>
    /// Growth progress from 0 to 1. For mode 1 items it restarts at 0 when production begins and
    /// then measures the producing phase.
    /// </summary>
    float currentGrowValue = 0;
    /// <summary>
    /// Hunger built up since growth last advanced. Each successful growth step resets it to 0, and
    /// the item dies once it reaches currentGrowValue.
    /// </summary>
    float currentStarveValue = 0;
    /// <summary>
    /// Makes the before-die warning fire once per starving spell. Feeding clears it.
    /// </summary>
    bool beforeDieSend = false;
    #endregion
    #region Prefabs
    [SerializeField] private GameObject[] prefabs;
    #endregion
    #region Visual Effects
    [SerializeField] private GameObject preHeartVfx;
    [SerializeField] private GameObject preDustVfx;
    [SerializeField] private GameObject preSoilVfx;
    [SerializeField] private GameObject preAngryVfx;
    ParticleSystem ps_heart; ParticleSystem ps_dust; ParticleSystem ps_soil; ParticleSystem ps_angry;
    #endregion
    #region Produce
    /// <summary>
    /// Seconds counted toward the item's own produceGap. It is reset when the product appears, on
    /// harvest and on removal.
    /// </summary>
    float produceTimer = 0f;
    float produceGap = 0f;
    /// <summary>
    /// True while a finished product waits to be collected. While it is true, any touch action
    /// passes UpdateTile's availability check.
    /// </summary>
    bool isProductReady;
    #endregion
    /// <summary>
    /// Seconds since start, or since the last fertilizer-degrade sound. The sound plays only when
    /// this is at least 2, so quick status changes do not repeat it.
    /// </summary>
    float startTimer = 0f;
    /// <summary>
    /// Tiles of type Null do nothing: both Start and Update return at once.
    /// </summary>
    void Start()
    {
        if(tileType == TileType.Null)
        {
            return;
        }
        startTimer = 0f;
        growRatio = 0f;
        GetFields();
        currentItem.isEmpty = true;
        UpdateTileStatus();
        ToggleUISelector(false, true);

        AudioSource[] sources = itemTransforms.GetComponentsInChildren<AudioSource>(true);
        SoundManager.Instance.AddToSoundList(sources);

        // currentSeason is set before this first call, so the season-change branch is skipped and
        // the call only computes status and grow ratio. Later calls come from
        // WeatherManager.OnSeasonChange.
        currentSeason = WeatherManager.Instance.GetFirstSeason();
        SeasonChangeGrowthBuff(currentSeason);
        WeatherManager.OnSeasonChange += SeasonChangeGrowthBuff;
    }

    private void SeasonChangeGrowthBuff(int nextSeason)
    {
        if (nextSeason != currentSeason)
        {
            Debug.Log("change season to " + nextSeason);
            // Entering spring refills manure to 1 and entering winter sets it to 0.3, whatever it
            // was before. Any other season only clamps it to that season's cap, which is 1.
            if (nextSeason == (int)Season.Spring)
            {
                pooLevel = GetMaxPooLevelByTileStatus(TileStatus.Normal);
            }
            else if (nextSeason == (int)Season.Winter)
            {
                pooLevel = GetMaxPooLevelByTileStatus(TileStatus.NoManure);
            }
            else
            {
                pooLevel = Mathf.Min(pooLevel, GetMaxPooLevelBySeason());
            }
            if (nextSeason == (int)(Season.Autumn))
            {
                currentGrowValue = 1f;
            }
        }
        // Status and grow ratio are refreshed even when the season did not change.
        currentSeason = nextSeason;
        UpdateTileStatusAndGrowRatio();
    }

    /// <summary>
    /// For plants the ratio is the tile factor times the season's growthBuff: a growthBuff of 1.2
    /// on a LowManure tile gives 0.6666 × 1.2 ≈ 0.8. Animals use growthBuff alone and ignore
    /// manure. An empty tile gets 0, and an item in neither category keeps the previous ratio.
    /// </summary>
    private void UpdateGrowRatio()
    {
        if(currentItem.isEmpty)
        {
            growRatio = 0;
            return;
        }
        // Categories are compared by the enum's name, so itemCategory holds strings.
        if (System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Plant.ToString()) > -1)
        {
            float ratio = PLANT_GROW_RATIO_SPRING;
            var growthBuff = currentItem.growthBuff[currentSeason];
            switch (currentTileStatus)
            {
                case TileStatus.Normal:
                    ratio = GROW_RATIO_GREEN * growthBuff;
                    break;
                case TileStatus.LowManure:
                    ratio = GROW_RATIO_YELLOW * growthBuff;
                    break;
                default:
                    ratio = GROW_RATIO_GREY * growthBuff;
                    break;
            }
            growRatio = ratio;
        }
        else if (System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Animal.ToString()) > -1)
        {
            var growthBuff = currentItem.growthBuff[currentSeason];
            growRatio = growthBuff;
        }
    }
    /// <summary>
    /// Mirrors Start: it unregisters the item audio sources and drops the season and tutorial
    /// subscriptions, so a destroyed tile receives no more callbacks.
    /// </summary>
    private void OnDestroy()
    {
        AudioSource[] sources = itemTransforms.GetComponentsInChildren<AudioSource>(true);
        SoundManager.Instance.RemoveFromSoundList(sources);
        WeatherManager.OnSeasonChange -= SeasonChangeGrowthBuff;
        TutorialController.OnSelectedWheat -= OnWheatSelected;
    }
    /// <summary>
    /// Sets manure to a random float between min and max. The status sprite catches up in the next
    /// Update.
    /// </summary>
    public void randomPooLevel(float min,float max)
    {
        pooLevel = UnityEngine.Random.Range(min, max);
    }
    /// <summary>
    /// Places the tile in the grid and sets its manure level. UpdateTileStatus redraws the sprite
    /// for the stored status; the status itself is recomputed from the new level in the next
    /// Update.
    /// </summary>
    public void initTile(int _row,int _col, float _pooLevel)
    {
        Row = _row;
        Col = _col;
        pooLevel = _pooLevel;
        UpdateTileStatus();
    }
    public void initTile(float _pooLevel) {
        pooLevel = _pooLevel;
        UpdateTileStatus();
    }

    #region Methods
    /// <summary>
    /// Builds the tile's runtime children under its own transform. These are a health bar, one
    /// instance of every item prefab (all kept under Tile_Item and shown by name later) and four
    /// particle effects that start stopped. The children named Tile_Status, Tile_Item,
    /// Action_Status and UI_Selector are looked up by name.
    /// </summary>
    void GetFields()
    {
        GameObject cloneCanvas = Instantiate(preHealthBarCanvas, this.transform);
        healthBarController = cloneCanvas.GetComponent<HealthBarController>();
        if (preHealthBarCanvas2 == null) preHealthBarCanvas2 = preHealthBarCanvas;

        tileStatusNode = this.transform.Find("Tile_Status");
        itemTransforms = this.transform.Find("Tile_Item");
        for (int i = 0; i < prefabs.Length; i++)
        {
            GameObject itemInstance = Instantiate(prefabs[i], itemTransforms);
            // Drops the last seven characters, the "(Clone)" suffix Unity adds to instantiated
            // copies. Each child's name then equals the item name that UpdateTile and
            // RemoveCurrentItem compare against.
            itemInstance.name = itemInstance.name.Remove(itemInstance.name.Length-7);
        }
        //Juice Effects
        ps_heart = Instantiate(preHeartVfx, this.transform).GetComponentInChildren<ParticleSystem>();
        ps_heart.Stop();
        ps_dust = Instantiate(preDustVfx, this.transform).GetComponentInChildren<ParticleSystem>();
        ps_dust.Stop();
        ps_soil = Instantiate(preSoilVfx, this.transform).GetComponentInChildren<ParticleSystem>();
        ps_soil.Stop();
        ps_angry = Instantiate(preAngryVfx, this.transform).GetComponentInChildren<ParticleSystem>();
        ps_angry.Stop();

        // Moves effects up by tile type: pools raise the angry effect by 1, while grass and rock
        // raise the heart effect by 0.2 and the angry effect by 1.5.
        if(tileType == TileType.Pool)
        {
            ps_angry.transform.position += new Vector3(0, 1, 0);
        }
        else if (tileType.ToString().Contains("Grass") || tileType == TileType.Rock)
        {
            ps_heart.transform.position += new Vector3(0, .2f, 0);
            ps_angry.transform.position += new Vector3(0, 1.5f, 0);
        }
        statuTransforms = this.transform.Find("Action_Status");
        if (statuTransforms == null)
        {
            Debug.LogError("can't find statusTransforms of " + this.name);
        }
        // Action status animators start disabled. ShovelChangeTileType and ResumeShovelAnimation
        // enable the shovel's animator when needed.
        foreach(Animator a in statuTransforms.GetComponentsInChildren<Animator>())
        {
            a.enabled = false;
        }
        //Reset Valuablee
        uiSelector = this.transform.Find("UI_Selector");
        currentItem.isEmpty = true;

    }
    /// <summary>
    /// Per-frame simulation, skipped while paused. It runs growth or starvation for a growing item,
    /// then a mature animal's hunger and manure drop, then manure drain or recovery. Status and
    /// grow ratio are updated last, so the next frame uses the new ratio.
    /// </summary>
    void Update()
    {
        if (PauseHandler.IsGamePause || tileType == TileType.Null) { return; }
        startTimer += Time.deltaTime;
        if (isGrowing)
        {
            //Update grow bar
            if (!currentItem.isEmpty && currentItemStage != ItemStage.Waiting)
            {
                // A plant on grass whose manure falls below its pooMinLevel stops and waits. It
                // grows again only when fertilizer or poo is applied in UpdateTile, which sets
                // isGrowing back on.
                if (System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Plant.ToString()) > -1 && tileType.ToString().Contains("Grass") && pooLevel < currentItem.pooMinLevel)
                {
                    isGrowing = false;
                    currentItemStage = ItemStage.Waiting;
                    currentItemController.StatusChange("poo");
                    DoActionCheck();
                     if (OnTileStateChange != null)
                    {
                        OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                    }
                    return;
                }
            }
            // Example: deltaTime 0.02, growSpeed 0.05 and growRatio 0.8 give a growDelta of 0.0008
            // for this frame.
            float growDelta = Time.deltaTime * currentItem.growSpeed * growRatio;
            // Growth advances only while it stays at or below feedValue, so feeding raises how far
            // the item can grow.
            if (currentGrowValue + growDelta <= feedValue)
            {
                if (currentItemController != null && currentItemController.GetComponent<AudioSource>() != null)
                {
                    SoundManager.Instance.StopHungryLoop(currentItemController.GetComponent<AudioSource>());
                }
                
                // Mode 1 items split growth into two phases, each counted from 0 to 1. Before
                // producing, the delta is divided by produceStartRatio; afterwards it is divided
                // by 1 − produceStartRatio. With produceStartRatio 0.25, a raw delta of 0.01 adds
                // 0.04 before production and about 0.0133 after.
                if (currentItem.mode == 1)
                {
                    if (currentItemStage != ItemStage.Producing)
                    {
                        currentGrowValue += growDelta / currentItem.produceStartRatio;
                    }
                    else
                    {
                        currentGrowValue += growDelta / (1 - currentItem.produceStartRatio);
                    }
                }
                else
                {
                    currentGrowValue += growDelta;
                }
                healthBarController.UpdateGrowBar(currentGrowValue);
                // A successful growth step clears built-up hunger, so starvation only grows while
                // growth is stalled.
                currentStarveValue = 0;
                healthBarController.UpdateHungryBar(currentStarveValue);
                
                if (isHungry)
                {
                    isHungry = false;
                    if (OnAnimalStarve != null)
                    {
                        Debug.Log("end hungry");
                        OnAnimalStarve(false, false, this.name.Substring(0, 3), currentItem.name);
                        TutorialController.OnSelectedWheat -= OnWheatSelected;
                    }
                }
                // Reaching 1 before producing switches the item to Producing. Growth restarts at 0
                // and the feed ceiling falls back to defaultMaxHealth, so the item needs feeding
                // again to keep progressing.
                if (currentItem.mode == 1)
                {
                    if (currentGrowValue >= 1 && currentItemStage != ItemStage.Producing)
                    {
                        currentItemStage = ItemStage.Producing;
                        currentGrowValue = 0;
                        feedValue = currentItem.defaultMaxHealth;
                        healthBarController.UpdateFeedBar(feedValue);
                        healthBarController.SetImageAlpha(1f);
                        if (OnTileStateChange != null)
                        {
                            OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                        }
                    }
                    // produceTimer only advances in frames where growth also advances. The product
                    // bar shows produceTimer / produceGap, so 3 of 10 seconds shows 0.3.
                    if (currentItemStage == ItemStage.Producing)
                    {
                        if(isProductReady)
                        {
                            currentItemController.StatusChange("ready");
                        }
                        else
                        {
                            currentItemController.StatusChange("normal");
                            produceTimer += Time.deltaTime;
                            if (produceTimer > currentItem.produceGap)
                            {
                                produceTimer = 0;
                                isProductReady = true;
                                Debug.Log("produce time");
                                ToggleProduct(true);
                                ToggleProduct(1f);
                            }
                            else
                            {
                                ToggleProduct(produceTimer / currentItem.produceGap);
                            }
                        }
                        
                    }
                }
            }
            else if (Mathf.Approximately(feedValue,1f))
            {
                // Growth is stalled but the feed ceiling is full. A mode 1 item not yet producing
                // starts producing. Anything else, including a mode 1 item already producing,
                // becomes Mature and stops growing.
                if (currentItem.mode == 1 && currentItemStage != ItemStage.Producing)
                {
                    currentItemStage = ItemStage.Producing;
                    currentGrowValue = 0;
                    healthBarController.SetImageAlpha(1);
                    feedValue = currentItem.defaultMaxHealth;
                    healthBarController.UpdateFeedBar(feedValue);
                    if (OnTileStateChange != null)
                    {
                        OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                    }
                }
                else
                {
                    // is animal or resource
                    currentItemController.StatusChange("ready");
                    SoundManager.Instance.PlayHarvestSound(currentItem.name);
                    currentItemStage = ItemStage.Mature;
                    isGrowing = false;
                    currentItemController.ItemGrown();
                    DoActionCheck();
                    if (OnTileStateChange != null)
                    {
                        OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                    }
                }
                
            }
            else
            {
                // Growth is stalled below a full ceiling, so the item starves this frame.
                ItemStarving();
                //auto die
            }

        }
        // Mature animals cannot grow further, so any leftover feed pays down hunger instead:
        // starve 0.3 and feed 0.5 become 0 and 0. They keep starving every frame, without the
        // hungry status change.
        if (!currentItem.isEmpty && System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Animal.ToString()) > -1)
        {
            //animal cannot be hungry when it is mature

            if (currentItemStage == ItemStage.Mature)
            {
                if (feedValue > 0)
                {
                    currentStarveValue -= feedValue;
                    if (currentStarveValue < 0)
                    {
                        currentStarveValue = 0;
                    }
                    feedValue = 0;
                }
                ItemStarving(true);
            }

            // The drop timer pauses while manure lies on the tile. It never runs for a dead animal
            // or for one whose popFrequence is 0 or less.
            if (!hasPoo && currentItemStage != ItemStage.Die && currentItem.popFrequence > 0)
            {
                pooTimer += Time.deltaTime;
                if (pooTimer > currentItem.popFrequence)
                {
                    pooTimer = 0;
                    TogglePoo(true);
                    if (currentItemStage != ItemStage.Mature)
                    {
                        currentItemController.StatusChange("ready");
                    }
                }
            }
        }
        // Plants on grass drain manure at pooLostSpeed per second, never below 0. Draining from 1
        // down to the 0.7 threshold takes about 86 seconds.
        if (!currentItem.isEmpty && System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Plant.ToString()) > -1 && tileType.ToString().Contains("Grass"))
        {
            pooLevel -= Time.deltaTime * pooLostSpeed;
            pooLevel = Mathf.Max(0, pooLevel);
        }
        // Empty grass tiles and grass tiles holding an animal recover at half the drain speed, up
        // to the seasonal cap. Going from 0.3 to 0.7 takes about 229 seconds.
        if(currentItem.isEmpty || (!currentItem.isEmpty && System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Animal.ToString()) > -1))
        {
            if (tileType.ToString().Contains("Grass"))
            {

                pooLevel += Time.deltaTime * pooRecoverySpeed;
                pooLevel = Mathf.Min(pooLevel, GetMaxPooLevelBySeason());
            }
        }
        UpdateTileStatusAndGrowRatio();
    }
    /// <summary>
    /// The bool overload shows the product model or returns to the grown model. The float overload
    /// passes production progress from 0 to 1 to the item controller.
    /// </summary>
    private void ToggleProduct(bool isShow)
    {
        if (isShow)
        {
            currentItemController.ItemProductionBegin();
        }
        else {
            currentItemController.ItemGrown();
        }
    }
    private void ShowGrown()
    {
        Debug.Log("show grown");
        currentItemController.ItemGrown();
    }
    private void ToggleProduct(float num)
    {
        currentItemController.ItemProduced(num);
    }
    /// <summary>
    /// Upper manure bound of each status, also used as the thresholds in GetCurrentStatus: Normal
    /// 1, LowManure 0.7, anything else 0.3.
    /// </summary>
    private float GetMaxPooLevelByTileStatus(TileStatus tileStatus)
    {
        switch (tileStatus)
        {
            case TileStatus.Normal: return 1f;
            case TileStatus.LowManure: return 0.7f;
            default: return 0.3f;
        }

    }
    /// <summary>
    /// Winter caps manure at 0.3 and every other season at 1. Fertilizing, recovery and getAction
    /// all respect this cap.
    /// </summary>
    private float GetMaxPooLevelBySeason()
    {
        return GetMaxPooLevelByTileStatus(GetBestTileStatusBySeason((Season)(currentSeason)));
    }
    private TileStatus GetBestTileStatusBySeason(Season season)
    {
        switch (season)
        {
            case Season.Spring: return TileStatus.Normal;
            case Season.Summer: return TileStatus.Normal;
            case Season.Autumn: return TileStatus.Normal;
            default: return TileStatus.NoManure;
        }
    }
    /// <summary>
    /// Each fertilizer or poo adds 0.4. A tile at 0.3 in summer reaches 0.7 after one use, which is
    /// still LowManure, and reaches the cap of 1 after two uses.
    /// </summary>
    const float pooIncrement = .4f;
    const float pooLostSpeed = 0.0035f;
    const float pooRecoverySpeed = 0.00175f;
    /// <summary>
    /// Only grass and rock tiles change status, and the last matching check wins. A level of 0.8
    /// first matches LowManure (at most 1, above 0.3), then Normal (above 0.7), so Normal is
    /// returned. Levels above 1 match only the last check. Other tile types keep their stored
    /// status.
    /// </summary>
    private TileStatus GetCurrentStatus()
    {
        
        TileStatus rTileStatus = currentTileStatus;

        if (pooLevel <= GetMaxPooLevelByTileStatus(TileStatus.NoManure))
        {
            if (tileType.ToString().Contains("Grass") || tileType == TileType.Rock)
            {
                rTileStatus = TileStatus.NoManure;
            }
        }
        if (pooLevel <= GetMaxPooLevelByTileStatus(TileStatus.Normal) && pooLevel > GetMaxPooLevelByTileStatus(TileStatus.NoManure))
        {
            if (tileType.ToString().Contains("Grass") || tileType == TileType.Rock)
            {
                rTileStatus = TileStatus.LowManure;
            }
        }
        if (pooLevel > GetMaxPooLevelByTileStatus(TileStatus.LowManure))
        {
            if (tileType.ToString().Contains("Grass") || tileType == TileType.Rock)
            {
                rTileStatus = TileStatus.Normal;

            }
        }
        return rTileStatus;
    }
    private void UpdateTileStatusAndGrowRatio()
    {
        TileStatus toSetStatus = GetCurrentStatus();
        if (currentTileStatus != toSetStatus)
        {
            currentTileStatus = toSetStatus;

            if (startTimer >= 2f)
            {
                SoundManager.Instance.PlayFertilizerDegradeSound(currentTileStatus);
                startTimer = 0f;
            }

            UpdateTileStatus();
            
            if (OnTileStateChange != null)
            {
                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
            }
        }
        // The ratio is recomputed on every call, so season or item changes apply even when the
        // status stays the same.
        UpdateGrowRatio();
    }
    /// <summary>
    /// Hunger rises at the item's starveSpeed per second. The item survives while hunger stays
    /// below currentGrowValue, so a more grown item has more margin. Mature animals call this with
    /// isMature set; they skip the hungry status change, and the hunger message is not sent for
    /// them.
    /// </summary>
    void ItemStarving(bool isMature = false)
    {
        currentStarveValue += (Time.deltaTime * currentItem.starveSpeed);
        if (currentStarveValue < currentGrowValue)
        {
            // The hungry bar shows 1 − grow + starve. Grow 0.6 with starve 0.1 gives 0.5, and the
            // bar reaches 1 at death.
            healthBarController.UpdateHungryBar(1 - currentGrowValue + currentStarveValue);
            // When hunger begins, OnWheatSelected is subscribed so the tutorial's wheat selection
            // repeats the message. It is unsubscribed when growth resumes, on death and on
            // removal.
            if (!isHungry)
            {
                if (!isMature)
                {
                    currentItemController.StatusChange("hungry");
                }
                    isHungry = true;
                if (OnAnimalStarve != null && currentItemStage != ItemStage.Mature)
                {

                    Debug.Log("begin hungry");
                    OnAnimalStarve(true,false, this.name.Substring(0, 3), currentItem.name);
                    //send hungry message only once
                    TutorialController.OnSelectedWheat += OnWheatSelected;
                }
            }
            // With beforeDieValue 0.2 and grow 0.6, the warning fires once hunger passes 0.4.
            if((currentGrowValue-currentStarveValue)<beforeDieValue&&!beforeDieSend)
            {
                SoundManager.Instance.PlayHungryLoop(currentItem.name, currentItemController.GetComponent<AudioSource>());
                currentItemController.StatusChange("before_die");
                beforeDieSend = true;
            }
        }
        else
        {
            // On death the item stays on the tile in the Die stage and is subtracted from the tile
            // item totals. Only the shovel clears it, and getAction turns any action on it into
            // Shovel.
            healthBarController.UpdateHungryBar(1);
            SoundManager.Instance.StopHungryLoop(currentItemController.GetComponent<AudioSource>());
            SoundManager.Instance.PlayDeadSound(currentItem.name);
            isGrowing = false;
            currentItemStage = ItemStage.Die;

            if (OnTileStateChange != null)
            {
                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
            }
            GameManager.Instance.UpdateTileItemNumDic(currentItem.name, -1);
            currentItemController.ItemDie();
            DoActionCheck();
            if (OnAnimalStarve != null)
            {
                Debug.Log("die because hunger");
                OnAnimalStarve(false,true, this.name.Substring(0, 3), currentItem.name);
                //send one message at a time, yet every one in the stack got the message
                TutorialController.OnSelectedWheat -= OnWheatSelected;
            }
        }
    }
    /// <summary>
    /// On hover, the tile is highlighted and lifted to height 0.15 over 0.3 seconds. The method
    /// returns whether the held action is allowed here and stores that result for the following
    /// OnTouch.
    /// </summary>
    public bool OnTouchEnter()
    {
        ToggleUISelector(true);
        this.transform.DOMoveY(0.15f, 0.3f);
        return CheckAction(ControlManager.Instance.CurrentAction, ControlManager.Instance.CurrentItem, ControlManager.Instance.CurrentItemAmount);
    }
    /// <summary>
    /// Undoes the highlight and lift, and forgets the last check so a later touch is not blocked by
    /// it.
    /// </summary>
    public void OnTouchExit()
    {
        ToggleUISelector(false);
        this.transform.DOMoveY(0, 0.3f);
        ResetAction();
    }

    /// <summary>
    /// Applies the held action using ControlManager's current selection. isPreview only shows a
    /// model without changing any state, and isTouchBegan is what lets a dig start.
    /// </summary>
    public void OnTouch(bool isTouchBegan = false,bool isPreview = false)
    {
        UpdateTile(ControlManager.Instance.CurrentAction, ControlManager.Instance.CurrentItem, ControlManager.Instance.CurrentItemAmount, isTouchBegan, isPreview);
    }
    public void Preview(bool isTouchBegan = false)
    {
        OnTouch(isTouchBegan, true);
        
    }
    /// <summary>
    /// Plays the illegal sound and hides every item model under Tile_Item.
    /// </summary>
    public void CancelPreview()
    {
        SoundManager.Instance.PlayIllegal();
        foreach (Transform trans in itemTransforms)
        {
            trans.gameObject.SetActive(false);
        }

    }
    /// <summary>
    /// Re-evaluates the held action after a state change. It is skipped while the pointer is over
    /// the side panel.
    /// </summary>
    public void DoActionCheck()
    {
        if (!ControlManager.Instance.HoverOnSidePanel) 
        {
            CheckAction(ControlManager.Instance.CurrentAction, ControlManager.Instance.CurrentItem, ControlManager.Instance.CurrentItemAmount);

        }
    }

    /// <summary>
    /// Maps the requested action to the one that should run on this tile. A dead item always yields
    /// Shovel. Unless harvest-button mode is on or an idle shovel is chosen, a tile with something
    /// to collect (mature item, manure or ready product), or a request of no action, yields
    /// Harvest.
    /// </summary>
    public GameAction getAction(GameAction actionName)
    {
        if(currentItemStage == ItemStage.Die)
        {
            return GameAction.Shovel;
        }
        else if (!GameManager.Instance.isHarvestButton&&(ShovelManager.Instance.isUsing || actionName!=GameAction.Shovel)) {

            if (currentItemStage == ItemStage.Mature ||hasPoo|| isProductReady || actionName == GameAction.Null)
            {
                // Holding poo over a plant on a non-Normal tile keeps the requested action so the
                // plant can be fertilized. The exception is winter at NoManure, where the 0.3 cap
                // leaves nothing to add.
                if (ControlManager.Instance.CurrentItem.name == "poo" && ControlManager.Instance.CurrentItemAmount > 0)
                {
                    if (System.Array.IndexOf(currentItem.itemCategory, "Plant") > -1 && currentTileStatus != TileStatus.Normal)
                    {
                        if (WeatherManager.Instance.curSeason == "Winter" && currentTileStatus == TileStatus.NoManure)
                        {
                            return GameAction.Harvest;
                        }
                        else
                        {
                            return actionName;
                        }
                    }
                }
                return GameAction.Harvest;
            }
            else if (ControlManager.Instance.CurrentItem.name == "poo")
            {
                // Holding poo on a tile already at its seasonal cap becomes Harvest and plays the
                // illegal sound.
                if(pooLevel<GetMaxPooLevelBySeason())
                {
                    return actionName;
                }
                else
                {
                        SoundManager.Instance.PlayIllegal();
                   return GameAction.Harvest;
                }
            }
        }
        return actionName;
    }

    /// <summary>
    /// Decides whether an action may run, shows a tip text, and sets the two fields UpdateTile
    /// reads: actionAvailable and tryFeed. Actions without a case here, such as Harvest, stay
    /// available.
    /// </summary>
    bool CheckAction(GameAction actionName, Item item, int itemAmount)
    {
        actionAvailable = true;
        tryFeed = false;

        string text = "";
        switch (actionName)
        {
            case GameAction.Shovel:
                {
                    if (ShovelManager.Instance.isUsing)
                    {
                        actionAvailable = false;
                    }
                    else
                    {
                        if (tileType == TileType.Rock)
                        {
                            text = "Remove Rock";
                            ControlManager.Instance.ShowTipText(text);
                        }
                        else if (tileType.ToString().Contains("Grass"))
                        {
                            if (currentItem.isEmpty)
                            {
                                text = "Dig Pond";
                            }
                            else
                            {
                                text = "Remove " + currentItem.displayName;
                            }
                            ControlManager.Instance.ShowTipText(text);
                        }
                        else if (tileType == TileType.Pool)
                        {
                            if (currentItem.isEmpty)
                            {
                                text = "Fill Pond";
                            }
                            else
                            {
                                text = "Remove " + currentItem.displayName;
                            }
                            ControlManager.Instance.ShowTipText(text);
                        }
                    }
                    break;
                }
            case GameAction.Seed:
            case GameAction.Raise:
                {
                    // With nothing left of the held item, the action is refused silently.
                    if (itemAmount <= 0)
                    {
                        actionAvailable = false;
                    }
                    else
                    {
                        if (isShoveling)
                        {
                            text = "Cannot " + (actionName == GameAction.Seed ? " place " : " raise ") + " now";
                            ControlManager.Instance.ShowTipText(text);
                            actionAvailable = false;
                            ControlManager.Instance.DisableCurrentItem();
                        }
                        else
                        {
                            // The checks run in order. Fertilizer items are allowed only on grass.
                            // An occupied tile refuses plants and accepts only foods its animal
                            // eats. An empty tile must be listed in the item's growTiles.
                            // Multi-tile items on a single tile ask MapManager whether the
                            // neighbours fit.
                            if (System.Array.IndexOf(item.itemCategory, ItemCategory.Fertilizer.ToString()) > -1)
                            {
                                if (tileType.ToString().Contains("Grass"))
                                {
                                    actionAvailable = true;
                                }
                                else
                                {
                                    actionAvailable = false;
                                }
                                Debug.Log("check poo:" + actionAvailable);

                            }
                            else if (!isEmpty && currentItem.itemCategory != null)
                            {
                                if (System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Plant.ToString()) > -1)
                                {
                                    actionAvailable = false;

                                    text = "Cannot plant" + item.displayName + " here";
                                    ControlManager.Instance.ShowTipText(text);
                                    ControlManager.Instance.DisableCurrentItem();
                                }

                                // For a wrong food the angry effect plays, unless the held item
                                // has the same name as the animal.
                                if (System.Array.IndexOf(currentItem.itemCategory, ItemCategory.Animal.ToString()) > -1)
                                {
                                    if (System.Array.IndexOf(currentItem.eatItems, item.name) > -1)
                                    {
                                        text = "Feed with " + item.displayName;
                                        ControlManager.Instance.ShowTipText(text);
                                        tryFeed = true;
                                    }
                                    else
                                    {
                                        actionAvailable = false;
                                        text = "Cannot feed" + item.displayName + " to" + currentItem.displayName;
                                        ControlManager.Instance.ShowTipText(text);
                                        ControlManager.Instance.DisableCurrentItem();

                                        if (ControlManager.Instance.CurrentItem.name != currentItem.name)
                                        {
                                            ps_angry.Play();
                                        }

                                    }
                                }
                            }
                            else if (System.Array.IndexOf(item.growTiles, tileType.ToString()) < 0)
                            {
                                actionAvailable = false;
                                ControlManager.Instance.DisableCurrentItem();

                                text = "Cannot " + (actionName == GameAction.Seed ? " plant " : " raise ") + item.displayName + " here";
                                ControlManager.Instance.ShowTipText(text);
                            }
                            else if (item.unit > 0 && !(tileType.ToString().Contains("2")))
                            {
                                Vector3 checkMouse = Input.mousePosition - transform.position;
                                // The screen mouse position minus the tile's world position is
                                // passed with the unit count, tile type and pooMinLevel, and
                                // MapManager's answer decides availability.
                                actionAvailable = MapManager.CheckTilesAround(checkMouse, this.name, item.unit, tileType, item.pooMinLevel);
                                if (!actionAvailable) break;
                            }
                            else
                            {
                                actionAvailable = true;
                            }
                        }
                    }
                    break;
                }
            case GameAction.Water:
                {
                    if (isShoveling)
                    {
                        actionAvailable = false;
                        ControlManager.Instance.DisableCurrentAction();

                        text = "Cannot watering now";
                        ControlManager.Instance.ShowTipText(text);
                    }
                    else
                    {
                        if (tileType == TileType.Rock)
                        {
                            actionAvailable = false;
                            ControlManager.Instance.DisableCurrentAction();
                        }
                        else if (tileType.ToString().Contains("Grass"))
                        {
                            if (currentItem.isEmpty)
                            {
                                text = "Watering ground";
                            }
                            else
                            {
                                text = "Watering " + currentItem.displayName;
                            }
                            ControlManager.Instance.ShowTipText(text);
                        }
                        else if (tileType == TileType.Pool)
                        {
                            text = "Add water";
                            ControlManager.Instance.ShowTipText(text);
                        }
                    }
                    break;
                }
            case GameAction.Poo:
                {
                    if (itemAmount <= 0)
                    {
                        actionAvailable = false;
                    }
                    else
                    {
                        if (isShoveling)
                        {
                            actionAvailable = false;
                            ControlManager.Instance.DisableCurrentAction();

                            text = "Cannot fertilize now";
                            ControlManager.Instance.ShowTipText(text);
                        }
                        else
                        {
                            if (tileType == TileType.Rock)
                            {
                                actionAvailable = false;
                                ControlManager.Instance.DisableCurrentAction();
                            }
                            else if (tileType.ToString().Contains("Grass"))
                            {
                                if (currentItem.isEmpty)
                                {
                                    text = "Fertilize ground";
                                }
                                else
                                {
                                    text = "Fertilize " + currentItem.displayName;
                                }
                                ControlManager.Instance.ShowTipText(text);
                            }
                            else if (tileType == TileType.Pool)
                            {
                                actionAvailable = false;
                                ControlManager.Instance.DisableCurrentAction();
                            }
                        }
                    }
                    break;
                }
        }
        return actionAvailable;
    }

    bool CheckPooLevelAndWaterLevel(Item item)
    {
        if (item.waterMinLevel < waterLevel && item.pooMinLevel < pooLevel)
        {
            return true;
        }
        return false;
    }

    void ResetAction()
    {
        actionAvailable = true;
    }

    /// <summary>
    /// Set by CheckAction when the held item is a food this tile's animal eats, so UpdateTile feeds
    /// instead of placing.
    /// </summary>
    bool tryFeed = false;

    /// <summary>
    /// Runs an action. A blocked action plays the illegal sound and stops, except Harvest, or any
    /// action while a product is ready.
    /// </summary>
    void UpdateTile(GameAction actionName, Item item, int itemAmount, bool isTouchBegan = false,bool isPreview = false)
    {
        Debug.Log("Action:" + actionName + " is " + actionAvailable);
        if (!actionAvailable && actionName != GameAction.Harvest && !isProductReady)
        {
            SoundManager.Instance.PlayIllegal();
            return;
        }
        switch (actionName)
        {
            case GameAction.Shovel:
                // Shoveling again during a dig does nothing. On an empty tile the dig starts only
                // on the initial touch and clears the selected action. On an occupied tile the
                // item is removed at once.
                if (!isShoveling)
                {
                    if (currentItem.isEmpty)
                    {
                        //dig
                        Debug.Log("dig empty");
                        if (isTouchBegan)
                        {
                            SoundManager.Instance.PlayDigLoop();
                            ShovelChangeTileType();
                            ControlManager.Instance.UpdateActionSelect(GameAction.Null);
                        }
                        
                    }
                    else
                    {
                        Debug.Log("dig not empty");
                        ps_soil.Play();
                        SoundManager.Instance.PlayDigOnce(currentItem.name);
                        RemoveCurrentItem();
                        // Tile type names containing "2" mark giant tiles, which MapManager swaps
                        // back after the item is removed.
                        if (tileType.ToString().Contains("2"))
                        {
                            MapManager.ReplaceGiantTileBack(this);
                        }
                    }
                }
                break;
            case GameAction.Seed:
            case GameAction.Raise:
                {
                    // Fertilizer is recognized by the first category entry only. It adds 0.4 up to
                    // the seasonal cap and restarts growth on an occupied grass tile that is not
                    // growing.
                    if (item.itemCategory[0].Equals(ItemCategory.Fertilizer.ToString()))
                    {
                        // A preview has no model to show and changes nothing.
                        if (isPreview)
                        {
                            return;
                        }
                        SoundManager.Instance.PlayFertilize();
                        pooLevel += pooIncrement;
                        pooLevel = Mathf.Min(pooLevel, GetMaxPooLevelBySeason());
                        if (!currentItem.isEmpty && tileType.ToString().Contains("Grass") && !isGrowing)
                        {
                            Debug.Log(this.name + " set to growing " + currentItem.mode);
                            isGrowing = true;
                            currentItemStage = ItemStage.Growing;
                            currentItemController.StatusChange("normal");
                            if (OnTileStateChange != null)
                            {
                                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                            }
                        }
                        UpdateTileStatusAndGrowRatio();
                        ControlManager.Instance.UpdateSelectedItemNum(-1, transform.position);
                        DoActionCheck();

                        return;
                    }
                    // Placement finds the hidden child whose name matches the item, shows it and
                    // takes its controller. A preview stops after the plant animation. A real
                    // placement stores the item, uses one from stock, counts it on the map, starts
                    // growth and clears any leftover manure flag.
                    if (!tryFeed)
                    {
                        foreach (Transform trans in itemTransforms)
                        {
                            if (trans.name == item.name)
                            {

                                ps_soil.Play();
                                SoundManager.Instance.PlayPlaceSound(item.name);
                                trans.gameObject.SetActive(true);

                                currentItemController = trans.GetComponent<ItemController>();
                                if (currentItemController == null) { return; }
                                if (isPreview)
                                {
                                    Debug.Log("show: " + trans.name);
                                    currentItemController.ItemPlant();
                                    return;
                                }
                                Debug.Log("plant:" + trans.name);

                                currentItem = Item.DeepCopy(item);
                                currentItem.isEmpty = false;
                                UpdateGrowRatio();

                                healthBarController.SetImageAlpha(1);
                                ControlManager.Instance.UpdateSelectedItemNum(-1, transform.position);

                                GameManager.Instance.UpdateTileItemNumDic(currentItem.name, 1);

                                if (OnItemChange != null)
                                {
                                    OnItemChange(currentItem);
                                }

                                GrowItem(true);
                                DoActionCheck();
                                TogglePoo(false);

                                if (OnTileStateChange != null)
                                {
                                    OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                                }

                                break;
                            }
                        }
                    }
                    else if (currentItemStage != ItemStage.Die && !isPreview)
                    {
                        ps_heart.Play();
                        SoundManager.Instance.PlayFeedSound(currentItem.name);
                        // eatItems and eatItemsBuff are parallel arrays: a food's index in one
                        // gives its feed amount in the other. Feed is capped at 1, so 0.7 plus a
                        // buff of 0.5 gives 1, which lets the item mature once growth catches up.
                        int eatItemIndex = System.Array.IndexOf(currentItem.eatItems, item.name);
                        float itemBuff = currentItem.eatItemsBuff[eatItemIndex];
                        if (feedValue + itemBuff <= 1)
                        {
                            feedValue += itemBuff;
                        }
                        else
                        {
                            feedValue = 1f;
                        }
                        // Feeding cancels the before-die warning so it can fire again in a later
                        // starving spell.
                        if(beforeDieSend)
                        {
                            currentItemController.StatusChange("cancel_before_die");
                        }
                        beforeDieSend = false;
                        healthBarController.UpdateFeedBar(feedValue);
                        ControlManager.Instance.UpdateSelectedItemNum(-1, transform.position);
                        GameManager.Instance.DetermineWhetherResourcesAreUsedUp(item.name);
                        if (currentItemStage!=ItemStage.Mature)
                        {
                            currentItemController.StatusChange("feed");
                        }
                    }
                    break;

                }
            case GameAction.Poo:
                {
                    SoundManager.Instance.PlayFertilize();

                    // Works like fertilizer in the Seed branch, but the count is taken from the
                    // poo stock through UpdatePooNum.
                    pooLevel += pooIncrement;
                    pooLevel = Mathf.Min(pooLevel, GetMaxPooLevelBySeason());
                    if (!currentItem.isEmpty && tileType.ToString().Contains("") && !isGrowing)
                    {
                        isGrowing = true;
                        currentItemStage = ItemStage.Growing;
                        currentItemController.StatusChange("normal");
                        if (OnTileStateChange != null)
                        {
                            OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
                        }
                    }
                    UpdateTileStatusAndGrowRatio();
                    DoActionCheck();
                    ControlManager.Instance.UpdatePooNum(-1, transform.position);
                    break;

                }

            // One harvest touch collects everything ready. A product pays out using the parallel
            // product and productNum arrays, or the item itself once if there is no product list.
            // A mature item regrows from 0 and gives one unit. Dropped manure is also collected.
            case GameAction.Harvest:
                if (isProductReady)
                {
                    Debug.Log("harvest product");
                    isProductReady = false;
                    produceTimer = 0;
                    ToggleProduct(false);
                    ToggleProduct(0);
                    if (currentItem.product != null)
                    {
                        for (int i = 0; i < currentItem.product.Length; i++)
                        {
                            ControlManager.Instance.HarvestItem(currentItem.product[i], currentItem.productNum[i], transform.position);
                        }
                    }
                    else
                    {
                        ControlManager.Instance.HarvestItem(currentItem.name, 1, transform.position);
                    }
                }
                if (currentItemStage == ItemStage.Mature)
                {
                    SoundManager.Instance.PlayClick();
                    ResetGrowBars();
                    GrowItem(false);
                    ControlManager.Instance.HarvestItem(currentItem.name, 1, transform.position);
                }
                if (hasPoo)
                {
                    SoundManager.Instance.PlayCollectManure();
                    TogglePoo(false);
                    // After manure is collected, the status animation returns to hungry or normal
                    // to match the item's hunger.
                    if (!isHungry)
                    {
                        currentItemController.StatusChange("normal");
                    }
                    else
                    {
                        currentItemController.StatusChange("hungry");
                    }
                    ControlManager.Instance.HarvestItem("poo", 1, transform.position);
                }
                DoActionCheck();
                break;
        }
    }
    /// <summary>
    /// Starts a timed dig through ShovelManager, passing this tile and DIG_TIME, and shows the
    /// shovel animation and bar. isShoveling stays true until CancelDigging.
    /// </summary>
    void ShovelChangeTileType()
    {
        isShoveling = true;
        ShovelManager.Instance.OnBeginShovel(this, ShovelManager.DIG_TIME);
        if (statuTransforms == null)
        {
            Debug.LogError("reassign action status");
        }
        if (statuTransforms != null)
        {
            if (statuTransforms.childCount > 0)
            {
                foreach (Transform trans in statuTransforms)
                {
                    if (trans.name == "Shovel")
                    {
                        StatusAnimation(trans);
                        trans.Find("Shovelbar Canvas").gameObject.SetActive(true);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Pause and resume change only the Shovel child's animator and its bar, leaving isShoveling as
    /// it is.
    /// </summary>
    public void PauseShovelAnimation()
    {
        if (statuTransforms.childCount > 0)
        {
            foreach (Transform trans in statuTransforms)
            {
                if (trans.name == "Shovel")
                {
                    trans.GetComponent<Animator>().enabled = false;
                    trans.Find("Shovelbar Canvas").gameObject.SetActive(false);
                }
            }
        }
    }
    public void ResumeShovelAnimation()
    {
            foreach (Transform trans in statuTransforms)
            {
                if (trans.name == "Shovel")
                {
                    trans.GetComponent<Animator>().enabled = true;
                    trans.Find("Shovelbar Canvas").gameObject.SetActive(true);
                }
            }
    }
    /// <summary>
    /// Ends the digging state, stops the looping dig sound, and fades out the shovel animation and
    /// bar.
    /// </summary>
    public void CancelDigging()
    {
        isShoveling = false;
        Debug.Log(this.name + " is no longer shoveled");
        SoundManager.Instance.StopLoop();
        if (statuTransforms != null)
        {
            foreach (Transform trans in statuTransforms)
            {
                if (trans.name == "Shovel")
                {
                    CancelStatusAnimation(trans);
                    trans.Find("Shovelbar Canvas").gameObject.SetActive(false);
                }
            }
        }
        else
        {
            Debug.Log("cant find status transform of " + this.name);
        }
        
        Debug.Log("action after cancel digging: "+ControlManager.Instance.CurrentAction);
    }
    /// <summary>
    /// Completes a dig. Rock becomes grass in place by hiding the rock model, while grass and pool
    /// swap for each other through MapManager.ReplaceTile with this game object. Other types only
    /// get the dust effect and sound. The item is marked empty in every case.
    /// </summary>
    public void SwitchTileType()
    {
        ps_dust.Play();
        currentItem.isEmpty = true;
        SoundManager.Instance.PlayDigDone(tileType);
        if (tileType == TileType.Rock)
        {
            tileType = TileType.Grass;
            foreach (Transform trans in itemTransforms)
            {
                if (trans.name == "rock")
                {
                    print("set child rock false:"+this.name);
                    trans.gameObject.SetActive(false);
                    // Moves the status node to height 0.8 at once and rechecks the held action
                    // against the new grass tile.
                    statuTransforms.DOMoveY(0.8f, 0);
                    CheckAction(ControlManager.Instance.CurrentAction, ControlManager.Instance.CurrentItem,  ControlManager.Instance.CurrentItemAmount);
                }
            }
            if (OnTileStateChange != null)
            {
                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
            }
        }
        else if (tileType == TileType.Grass)
        {
            tileType = TileType.Pool;
            if (OnTileStateChange != null)
            {
                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
            }
            MapManager.ReplaceTile(gameObject, TileType.Pool);
        }
        else if (tileType == TileType.Pool)
        {
            tileType = TileType.Grass;
            if (OnTileStateChange != null)
            {
                OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
            }
            MapManager.ReplaceTile(gameObject, TileType.Grass);
        }
    }

    
    /// <summary>
    /// Shows an action status by enabling its animator and fading its sprite in over 0.1 seconds.
    /// CancelStatusAnimation reverses both.
    /// </summary>
    void StatusAnimation(Transform stTransform)
    {
        stTransform.GetComponent<Animator>().enabled = true;
        stTransform.GetComponent<SpriteRenderer>().DOFade(1f, 0.1f);
    }
    void CancelStatusAnimation(Transform stTransform)
    {
        stTransform.GetComponent<Animator>().enabled = false;
        stTransform.GetComponent<SpriteRenderer>().DOFade(0f, 0.1f);
    }
    /// <summary>
    /// Shoveling an item gives one unit back while it grows or waits for manure, two when it is
    /// mature or producing, and none when it is dead. Any dropped manure is collected as well.
    /// </summary>
    void RemoveCurrentItem()
    {
        // The model is hidden before currentItem is replaced, because the match needs the item's
        // name.
        foreach (Transform trans in itemTransforms)
        {
            if (trans.name == currentItem.name)
            {
                trans.gameObject.SetActive(false);
            }
        }
        // Only living items are subtracted from the tile item count here. A dead one was already
        // subtracted in ItemStarving.
        if (currentItemStage == ItemStage.Growing || currentItemStage == ItemStage.Waiting)
        {
            ControlManager.Instance.HarvestItem(currentItem.name, 1, transform.position);
            GameManager.Instance.UpdateTileItemNumDic(currentItem.name, -1);
        }
        else if (currentItemStage == ItemStage.Mature || currentItemStage == ItemStage.Producing)
        {
            ControlManager.Instance.HarvestItem(currentItem.name, 1, transform.position);
            ControlManager.Instance.HarvestItem(currentItem.name, 1, transform.position);
            GameManager.Instance.UpdateTileItemNumDic(currentItem.name, -1);
        }
        else if (currentItemStage == ItemStage.Die)
        {
            Debug.Log("should only get related manure");
        }

        currentItemStage = ItemStage.Null;
        currentItem = new Item();
        currentItem.isEmpty = true;
        // A product left on the removed item goes with it, and so does its hunger's handler.
        isProductReady = false;
        produceTimer = 0;
        TutorialController.OnSelectedWheat -= OnWheatSelected;
        // The controller is cleared first, so the manure step below only logs and clears hasPoo,
        // but it still gives the player one poo.
        currentItemController.ClearUpAnimations();
        currentItemController = null;
        if (hasPoo)
        {
            TogglePoo(false);
            ControlManager.Instance.HarvestItem("poo", 1, transform.position);
        }
        ResetGrowBars();
        DoActionCheck();
        if (OnTileStateChange != null)
        {
            OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
        }
    }

    /// <summary>
    /// Clears growth, feed and hunger and stops growth. Callers set the next stage themselves.
    /// </summary>
    void ResetGrowBars()
    {
        feedValue = 0;
        currentGrowValue = 0;
        currentStarveValue = 0;
        healthBarController.ResetBar();
        isGrowing = false;
    }

    /// <summary>
    /// Starts growth from 0 with feed at defaultMaxHealth. With defaultMaxHealth 0.4, the item
    /// grows to 0.4 and then needs feeding. Mode 1 items show the bar at half opacity until they
    /// begin producing.
    /// </summary>
    void GrowItem(bool isFirst)
    {
        currentItemStage = ItemStage.Growing;
        if (currentItem.mode == 1)
        {
            healthBarController.SetImageAlpha(0.5f);
        }
        healthBarController.ActiveBar();
        currentGrowValue = 0;
        feedValue = currentItem.defaultMaxHealth;
        healthBarController.UpdateFeedBar(feedValue);
        isGrowing = true;
        UpdateGrowRatio();
        currentItemController.ItemPlant();

        if (OnTileStateChange != null)
        {
            OnTileStateChange.Invoke(Row, Col, currentItem, currentItemStage, tileType, currentTileStatus);
        }
    }

    /// <summary>
    /// Shows exactly one status sprite among the children of Tile_Status, chosen by name, and hides
    /// the rest. A status outside the three leaves the children untouched.
    /// </summary>
    void UpdateTileStatus()
    {
        switch (currentTileStatus)
        {
            case TileStatus.Normal:
                foreach (Transform trans in tileStatusNode)
                {
                    if (trans.name == "Tile_Grass_Green")
                    {
                        trans.gameObject.SetActive(true);
                    }
                    else
                    {
                        trans.gameObject.SetActive(false);
                    }
                }
                break;
            case TileStatus.LowManure:
                foreach (Transform trans in tileStatusNode)
                {
                    if (trans.name == "Tile_Grass_Yellow")
                    {
                        trans.gameObject.SetActive(true);
                    }
                    else
                    {
                        trans.gameObject.SetActive(false);
                    }
                }
                break;
            case TileStatus.NoManure:
                foreach (Transform trans in tileStatusNode)
                {
                    if (trans.name == "Tile_Grass_Grey")
                    {
                        trans.gameObject.SetActive(true);
                    }
                    else
                    {
                        trans.gameObject.SetActive(false);
                    }
                }
                break;
            default: break;

        }
    }
    /// <summary>
    /// Fades the selector's _TintColor alpha to 0.3 when selected and to 0 otherwise, over 0.3
    /// seconds, or instantly with hardSet.
    /// </summary>
    void ToggleUISelector(bool selected, bool hardSet = false)
    {
        float alphaTo = selected ? 0.3f : 0f;
        float t = hardSet ? 0 : 0.3f;
        uiSelector.GetComponent<MeshRenderer>().material.DOFade(alphaTo, "_TintColor", t);
    }
    /// <summary>
    /// hasPoo is updated even when no controller exists, so the flag stays correct after the model
    /// is gone.
    /// </summary>
    void TogglePoo(bool show)
    {
        if (currentItemController != null)
        {
            currentItemController.TogglePoo(show);
        }
        else
        {
            Debug.Log("no current itemcontroller");
        }

        hasPoo = show;
    }
    #endregion
    /// <summary>
    /// While subscribed during hunger, each tutorial wheat selection repeats the begin-hungry
    /// message for this tile.
    /// </summary>
    void OnWheatSelected()
    {
        if (OnAnimalStarve != null&&currentItem!=null)
        {

            OnAnimalStarve(true, false,this.name.Substring(0, 3), currentItem.name);
        }
    }
}
