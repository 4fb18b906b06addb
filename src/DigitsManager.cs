/*
 * Runs the farm game's economy, level goals and season clock from one MonoBehaviour. Inventory
 * counters for crops, animals, manure and seeds live in public int fields. Harvesting, digging,
 * feeding, fertilizing and level rewards change those counters and start DOTween animations that
 * bump the matching UI labels. On every unpaused frame, Update advances the season, enables each
 * button by whether its counter is positive, and calls UpdateDigits. UpdateDigits compares the
 * current goal's count with its target and either fails the run, grants the goal's gain or loads
 * the next level. Levels advance through LoadNextLevel, initNextGoalWithNote and initNextGoal,
 * which pause play while a note is shown and resume it once the level's tiles are loaded, sharing
 * the pause state with TileSimple's static flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;

public class DigitsManager : MonoBehaviour
{
    /// <summary>
    /// Ordered level goals, indexed by ilevel; once ilevel reaches their length, UpdateDigits shows
    /// the closing note instead of checking a goal.
    /// </summary>
    public Goal[] goals;
    public Season season;
    public Image imgCurrentSeason;
    public Image imgNextSeason;
    /// <summary>
    /// Fraction of the current season still left, from 1 down to 0; Update lowers it and the two
    /// season images fill from it.
    /// </summary>
    private float seasonTimer = 1.0f;

    public const int grass_stock_per_ha = 1;
    public const int fish_stock_per_ha = 1;
    public const int pig_stock_per_ha = 1;
    public const int water_grass_stock_per_ha = 1;
    public const int water_grass_harvest_per_ha = 1;
    public const int manure_stock_per_ha = 1;
    public const int grass_harvest_per_ha = 2;
    public const int fish_harvest_per_ha = 2;
    public const int pig_harvest_per_ha = 2;
    public const int fish_eat_grass_per_ha_per_second = 1;
    public const int pig_eat_fish_per_ha_per_second = 1;

    /// <summary>
    /// Units of food taken from the inventory per Feed call, by food and eater; OnFeed takes fewer
    /// when fewer remain.
    /// </summary>
    public const int grass_feed_fish_per_time = 10;
    public const int grass_feed_red_fish_per_time = 10;
    public const int water_grass_feed_fish_per_time = 5;
    public const int water_grass_feed_red_fish_per_time = 5;
    public const int fish_feed_pig_per_time = 5;
    public const int fish_feed_red_fish_per_time = 1;
    public const int red_fish_feed_pig_per_time = 5;
    /// <summary>
    /// Upper and lower price values per product; the serialized fishPrice, grassPrice and pigPrice
    /// start inside these ranges.
    /// </summary>
    public const int fish_max_price = 12;
    public const int fish_min_price = 8;
    public const int grass_max_price = 8;
    public const int grass_min_price = 2;
    public const int pig_max_price = 20;
    public const int pig_min_price = 15;

    /// <summary>
    /// Growth periods counted in months; the *_second_in_game properties below turn each into
    /// seconds of play.
    /// </summary>
    public const int fish_harvest_period = 5;
    public const int grass_harvest_period = 3;
    public const int pig_harvest_period = 12;
    public const int water_grass_harvest_period = 6;

    public const int red_fish_harvest_per_ha = 3;
    public const int red_fish_stock_per_ha = 1;
    public const int red_fish_harvest_period = 5;

    public int num_fish_per_buy = 1;
    public int num_pig_per_buy = 1;
    public int num_grass_per_buy = 1;
    public int numMoney = 100;
    public int numGrass = 5;
    /// <summary>
    /// Current prices, kept private but serialized so they can be tuned in the Inspector.
    /// </summary>
    [SerializeField]
    private int fishPrice = 10;
    [SerializeField]
    private int grassPrice = 5;
    [SerializeField]
    private int pigPrice = 18;
    public int numFish;
    public int numPig;
    public int numFeedRequirement;
    public int numFeedNow;
    public int numFeedPigNow;
    public int numFeedPigRequirement;
    public int numRedFish;
    public int numWatergrass;
    public int numManure;
    public int numFishSeed;
    public int numRedFishSeed;
    public int numGrassSeed;
    public int numHyacinthSeed;
    public int numPigSeed;

    public Text txtFish;
    public Text txtMoney;
    public Text txtGrass;
    public Text txtFeed;
    public Text txtPig;
    public Text txtGoal;
    public Text txtNow;
    public Text txtWaterGrass;
    public Text txtManure;
    public Text txtRedFish;
    public Text txtFishSeed;
    public Text txtGrassSeed;
    public Text txtPigSeed;
    public Text txtHyacinthSeed;
    public Text txtRedFishSeed;
    public Slider feedSlider;
    public Button btnGrass;
    public Button btnPig;
    public Button btnFish;
    public Button btnClear;

    public Button btnWaterGrass;
    public Button btnManure;
    public Button btnRedFish;
    public Button btnFishSeed;
    public Button btnGrassSeed;
    public Button btnPigSeed;
    public Button btnRedFishSeed;
    public Button btnHyacinthSeed;

    /// <summary>
    /// Full-screen overlay that Start sets to white and fades out; OnRestartFadeComplete fades it
    /// out again after a restart.
    /// </summary>
    public Image imgMask;
    public Image imgGoalArea;
    public Image imgGoalCrop;
    /// <summary>
    /// Sprite that ShowGains moves from screen centre to the rewarded button.
    /// </summary>
    public Image imgGaining;

    public Text txtGrassPrice;
    public Text txtFishPrice;
    public Text txtPigPrice;

    public InputManager inputManager;
    public GameObject goQuickText;
    
    public const float MaxFertilizerPerTile = 3f;

    /// <summary>
    /// Seconds needed to dig each tile type, read through GetDiggingTime; the stone time is raised
    /// to 25 once any goal is met in UpdateDigits.
    /// </summary>
    private float timeForDiggingPool = 1f; // in seconds
    private float timeForDiggingStone = 2f; 
    private float timeForDiggingSoil = 10f;

    /// <summary>
    /// Index into goals of the level being played; LoadNextLevel increments it and Start resets it
    /// to 0.
    /// </summary>
    public int ilevel = 0;
    /// <summary>
    /// Days per month, used to turn the month-based periods into days before dividing by the game's
    /// day rate.
    /// </summary>
    private int num_day_per_month = 30;
    private int lastNumOfGoal;

    /// <summary>
    /// Returns the dig time in seconds for pools, ground and stone, and 0 for any other tile type.
    /// </summary>
    public float GetDiggingTime(OldTileType type) {
        switch (type) {
            case OldTileType.Pool: return timeForDiggingPool;
            case OldTileType.Ground: return timeForDiggingSoil;
            case OldTileType.Stone: return timeForDiggingStone;
            default: return 0f;
        }
    }
    /// <summary>
    /// Seconds of play for one fish harvest: the period in months times days per month, divided by
    /// TimeManager's in-game days per second. For example, with 10 days per second, 5 * 30 / 10
    /// gives 15 seconds.
    /// </summary>
    public float fish_harvest_second_in_game {
        get {
            return fish_harvest_period * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    public float red_fish_harvest_second_in_game {
        get {
            return red_fish_harvest_period * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    public float grass_harvest_second_in_game {
        get {
            return grass_harvest_period * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    public float water_grass_harvest_second_in_game {
        get {
            return water_grass_harvest_period * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    public float pig_harvest_second_in_game {
        get {
            return pig_harvest_period * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    /// <summary>
    /// Same conversion for a fixed 5 months; min_fish_feed_per_ha_pig below uses 12.
    /// </summary>
    public float min_grass_feed_per_ha_fish {
        get {
            return 5 * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }
    public float min_fish_feed_per_ha_pig {
        get {
            return 12 * num_day_per_month / TimeManager.num_of_day_per_second_in_game;
        }
    }

    /// <summary>
    /// Shared DOTween sequence that GraphicUpdateDigitOneByOne appends its number bumps to; it is
    /// created first thing in Start.
    /// </summary>
    Sequence sequence;
    /// <summary>
    /// Sets up the opening state. Price labels pulse between full and half opacity for 1000 yoyo
    /// loops, the white mask fades out over one second, the first goal is shown, and the season
    /// clock starts in spring at full growth speed.
    /// </summary>
    void Start()
    {
        sequence = DOTween.Sequence();
        txtGrassPrice.DOFade(.5f, 1).SetLoops(1000, LoopType.Yoyo);
        txtFishPrice.DOFade(.5f, 1).SetLoops(1000, LoopType.Yoyo);
        txtPigPrice.DOFade(.5f, 1).SetLoops(1000, LoopType.Yoyo);

        this.imgMask.color = Color.white;
        this.imgGoalCrop.transform.localScale = Vector3.zero;
        txtNow.text = "0";
        txtGoal.text = "0";
        imgMask.DOFade(0, 1);
        
        ilevel = 0;
        // Shows goal 0 and pauses play until initNextGoal resumes it.
        initNextGoalWithNote();

        txtGrass.text = this.numGrass.ToString();
        txtFish.text = this.numFish.ToString();
        txtPig.text = this.numPig.ToString();
        this.txtManure.text = this.numManure.ToString();

        season = Season.Spring;
        seasonTimer = 1.0f;
        // The ratio drops by 0.2 per season index; it is set again each time the season turns in
        // Update.
        TileSimple.growingRatio = 1 - (int)season * .2f;
        UpdateSeasonImage();
    }

    /// <summary>
    /// Shows the current season's sprite and plays its sound, then shows the following season,
    /// wrapping from the last index, 3, back to spring.
    /// </summary>
    private void UpdateSeasonImage()
    {
        imgCurrentSeason.sprite = SpriteManager.Instance.getSeasonSprite(season);
        imgCurrentSeason.SetNativeSize();
        switch (season) {
            case Season.Spring: SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_seasonSpring); break;
            case Season.Summer: SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_seasonSummer); break;
            case Season.Autumn: SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_seasonAutumn); break;
            case Season.Winter: SoundManager.Instance.PlayOneShot(SoundManager.Instance.ac_seasonWinter); break;
        }
        Season nextSeason = ((int) season + 1 > 3 ? Season.Spring : (Season) ((int) season + 1));
        imgNextSeason.sprite = SpriteManager.Instance.getSeasonSprite(nextSeason);
        imgNextSeason.SetNativeSize();
        Debug.Log(nextSeason.ToString());
    }

    /// <summary>
    /// Fills the two season images as complements: a timer of 0.25 shows the current season at a
    /// quarter and the next season at three quarters.
    /// </summary>
    private void UpdateSeasonFillAmount() {
        imgCurrentSeason.fillAmount = seasonTimer;
        imgNextSeason.fillAmount = 1 - seasonTimer;
    }

    /// <summary>
    /// Runs after a restart fade: fades the white mask back out and resets the tile grid and the
    /// input handling.
    /// </summary>
    private void OnRestartFadeComplete() {
        imgMask.DOFade(0, 1f);
        GameObject.Find("TileGenerator").GetComponent<TileGenerator>().Restart();
        this.inputManager.init();
    }
    
    /// <summary>
    /// Spends food from the inventory to feed an animal tile and returns the growth reward from
    /// OnFeed. Fish fed wheat use grass at ratio 0.5, otherwise water grass at 1. Red fish take
    /// fish at 5, wheat at 0.1 or water grass at 0.2. Pigs take fish at 0.5, otherwise red fish at
    /// 1. Any other eater gets 0 and spends nothing.
    /// </summary>
    public float Feed(OldTileType food, OldTileType type)
    {
        float reward;
        switch(type) 
        {
            case OldTileType.vegefish:
                if(food == OldTileType.wheat) {
                    reward = OnFeed(ref numGrass, grass_feed_fish_per_time, this.fish_harvest_second_in_game, txtGrass, 0.5f);
                    break;
                }
                // Every food other than wheat falls through to water grass, so for fish the food
                // argument is only compared with wheat.
                reward = OnFeed(ref numWatergrass, water_grass_feed_fish_per_time, this.fish_harvest_second_in_game, txtWaterGrass, 1f);
                break;
            case OldTileType.meatfish:
                if(food == OldTileType.vegefish) {
                    reward = OnFeed(ref numFish, fish_feed_red_fish_per_time, this.red_fish_harvest_second_in_game, txtFish, 5f);
                    break;
                }
                if(food == OldTileType.wheat) {
                    reward = OnFeed(ref numGrass, grass_feed_red_fish_per_time, this.red_fish_harvest_second_in_game, txtGrass, 0.1f);
                    break;
                }
                reward = OnFeed(ref numWatergrass, water_grass_feed_red_fish_per_time, this.red_fish_harvest_second_in_game, txtWaterGrass, 0.2f);
                break;
            case OldTileType.pig:
                if(food == OldTileType.vegefish) {
                    reward = OnFeed(ref numFish, fish_feed_pig_per_time, this.pig_harvest_second_in_game, txtFish, 0.5f);
                    break;
                }
                reward = OnFeed(ref numRedFish, red_fish_feed_pig_per_time, this.pig_harvest_second_in_game, txtRedFish, 1f);
                break;
            default:
                reward = 0f;
                break;
        }
        return reward;
    }

    /// <summary>
    /// Seconds between manure drops for each animal, returned by GetManureGenerateGap.
    /// </summary>
    private const float manureGenerateGap_BlueFish = 20f;
    private const float manureGenerateGap_RedFish = 20f;
    private const float manureGenerateGap_Pig = 10f;

    /// <summary>
    /// Takes one feeding from the counter passed by reference and returns the food units spent per
    /// second of the eater's harvest time, scaled by ratio. With 4 grass left and 10 needed, all 4
    /// are taken and the reward is 4 / harvest_time * ratio; at 15 s and 0.5 that is about 0.13. An
    /// empty counter plays the illegal sound, changes nothing and returns 0.
    /// </summary>
    private float OnFeed(ref int numCrop, int feed_per_ha_per_time, float harvest_time, Text textNum, float ratio = 1)
    {
        if(numCrop > 0)
        {
            
            if(numCrop - feed_per_ha_per_time < 0)
            {
                float tmpNumCrop = numCrop;
                numCrop = 0;
                // The label animates from the old count down by the whole remainder, ending at 0.
                StartCoroutine(GraphicUpdateDigitOneByOne(tmpNumCrop, -tmpNumCrop, textNum));
                return tmpNumCrop / harvest_time * ratio;
            }

            // Passes the count before subtraction as the start value; swapping these two lines
            // would animate from the already reduced count.
            StartCoroutine(GraphicUpdateDigitOneByOne(numCrop, -feed_per_ha_per_time, textNum));
            numCrop -= feed_per_ha_per_time;
            return feed_per_ha_per_time / harvest_time * ratio;
        }else{
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_illegal);
            return 0f;
        }
    }

    /// <summary>
    /// Sets the label to the start value, then appends a 0.2 s grow to 1.5x onto the shared
    /// sequence. When the grow ends, the label shows start plus increment, rounded, and a shrink
    /// back to 1x is appended. The coroutine only waits to the end of the frame, so callers that
    /// yield on it don't wait for the tween.
    /// </summary>
    IEnumerator GraphicUpdateDigitOneByOne(float numCrop, float numIncre, Text textNum)
    {
        textNum.text = Mathf.RoundToInt(numCrop).ToString();
        sequence.Append(textNum.rectTransform.DOScale(1.5f, 0.2f).OnComplete(()=>{
            textNum.text = Mathf.RoundToInt(numCrop + numIncre).ToString();
            sequence.Append(textNum.rectTransform.DOScale(1f, 0.2f));
        }));
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Applies a signed change to a counter only if the result stays at or above zero, and returns
    /// whether it does. With isCheck true nothing changes, which lets callers test a spend first. A
    /// change of -1 on 0 gives -1, so the call returns false and the counter stays at 0.
    /// </summary>
    private bool OnAdd(ref int numCrop, float plant_per_ha_per_time, bool isCheck, Text txtNum){
        float numNew = numCrop + plant_per_ha_per_time;
        if(numNew >= 0)
        {
            if(!isCheck)
            {
                StartCoroutine(GraphicUpdateDigitOneByOne(numCrop, plant_per_ha_per_time, txtNum));
                numCrop = Mathf.RoundToInt(numNew);
            }
            return true;
        }else{
            return false;
        }
    }
    //check if the deduction is legal 
    //if isCheck == true, then don't confirm
    public bool add(string sType, bool isCheck = false){
        // Names ending in Seed spend one seed of that crop; other names spend one of the crop
        // itself. Each OldTileType name maps to its counter and label, and names that match no
        // case return false. UpdateDigits builds these names from goal.type plus a Seed suffix.
        if(sType.EndsWith("Seed")){
            sType = sType.TrimEnd("Seed".ToCharArray());
            switch(sType){
                case "vegefish": return OnAdd(ref numFishSeed, -1, isCheck, txtFishSeed);
                case "meatfish": return OnAdd(ref numRedFishSeed, -1, isCheck, txtRedFishSeed);
                case "wheat": return OnAdd(ref numGrassSeed, -1, isCheck, txtGrassSeed);
                case "pig": return OnAdd(ref numPigSeed, -1, isCheck, txtPigSeed);
                case "waterflower": return OnAdd(ref numHyacinthSeed, -1, isCheck, txtHyacinthSeed);
                case "Manure": return OnAdd(ref numManure, -1, isCheck, txtManure);
            }
        }else{
            switch(sType){
                case "vegefish": return OnAdd(ref numFish, -1, isCheck, txtFish);
                case "meatfish": return OnAdd(ref numRedFish, -1, isCheck, txtRedFish);
                case "wheat": return OnAdd(ref numGrass, -1, isCheck, txtGrass);
                case "pig": return OnAdd(ref numPig, -1, isCheck, txtPig);
                case "waterflower": return OnAdd(ref numWatergrass, -1, isCheck, txtWaterGrass);
                case "Manure": return OnAdd(ref numManure, -1, isCheck, txtManure);
            }
        }
        return false;
    }

    /// <summary>
    /// Seconds from planting to harvest for each crop or animal type, and -1 for types with no
    /// harvest period.
    /// </summary>
    public float GetHarvestTime(OldTileType type) {
        switch (type) {
            case OldTileType.vegefish: return fish_harvest_second_in_game;
            case OldTileType.meatfish: return red_fish_harvest_second_in_game;
            case OldTileType.wheat: return grass_harvest_second_in_game;
            case OldTileType.waterflower: return water_grass_harvest_second_in_game;
            case OldTileType.pig: return pig_harvest_second_in_game;
            default: return -1f;
        }
    }

    /// <summary>
    /// Manure interval for each animal type; every other type gets an infinite gap.
    /// </summary>
    public float GetManureGenerateGap(OldTileType type) {
        switch (type) {
            case OldTileType.vegefish: return manureGenerateGap_BlueFish;
            case OldTileType.meatfish: return manureGenerateGap_RedFish;
            case OldTileType.pig: return manureGenerateGap_Pig;
            default: return Mathf.Infinity;
        }
        
    }

    /// <summary>
    /// Gives one seed of the dug tile's type and commits the count at once. It then flies the
    /// mature sprite from the tile to that seed button and bumps its label. The caller's yield ends
    /// after PlayHarvest's 0.2 s wait.
    /// </summary>
    public IEnumerator DigOutUndead(TileSimple tileSimple) {
        int initNumSeed = 0;
        Button btnFlyTo = null;
        Text txtNum = null;
        int numIncreSeed = 1;
        OldTileType type = tileSimple.getType();
        switch(type)
        {
            case OldTileType.wheat:
                initNumSeed = this.numGrassSeed;
                numIncreSeed = 1;
                // The counter is raised before the animation so that Update and UpdateDigits see
                // the new seed at once.
                numGrassSeed = initNumSeed + numIncreSeed;
                btnFlyTo = this.btnGrassSeed;
                break;
            case OldTileType.waterflower:
                initNumSeed = this.numHyacinthSeed;
                numIncreSeed = 1;
                numHyacinthSeed = initNumSeed + numIncreSeed;
                btnFlyTo = this.btnHyacinthSeed;
                break;
            case OldTileType.vegefish:
                initNumSeed = this.numFishSeed;
                numIncreSeed = 1;

                numFishSeed = initNumSeed + numIncreSeed;
                btnFlyTo = this.btnFishSeed;
                break;
            case OldTileType.meatfish:
                initNumSeed = this.numRedFishSeed;
                numIncreSeed = 1;

                numRedFishSeed = initNumSeed + numIncreSeed;
                btnFlyTo = this.btnRedFishSeed;
                break;
            case OldTileType.pig:
                initNumSeed = this.numPigSeed;
                numIncreSeed = 1;
                numPigSeed = initNumSeed + numIncreSeed;
                btnFlyTo = this.btnPigSeed;
                break;
        }

        // play animation
        Vector3 startPos = WorldToCanvas.WorldToCanvasPosition(tileSimple.transform.position);
        // The flight ends at the seed button chosen in the switch above.
        Vector3 endPos = btnFlyTo.transform.position;
        Sprite sprite = CropSpriteFromType(type, false, false);

        txtNum = btnFlyTo.GetComponentInChildren<Text>();
        yield return StartCoroutine(PlayHarvest(initNumSeed, numIncreSeed, txtNum, startPos, endPos, sprite));
        
    }

    /// <summary>
    /// Starts the fly-to sprite, waits 0.2 s, then bumps the label from initNum by numIncre; the
    /// caller has already changed the counter.
    /// </summary>
    IEnumerator PlayHarvest(float initNum, int numIncre, Text textNum, Vector3 startPos, Vector3 endPos, Sprite sprite) {
        PlayFlyToAnimation(numIncre, startPos, endPos, sprite);
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(GraphicUpdateDigitOneByOne(initNum, numIncre, textNum));
    }

    /// <summary>
    /// Builds a temporary Image under this object at startPos and pops it to 2x with a bounce, then
    /// shrinks it to 0.1x. Meanwhile it moves for 0.5 s along a Catmull-Rom path from the pointer's
    /// world position to endPos, and the object is destroyed when the path ends.
    /// </summary>
    void PlayFlyToAnimation(int numIncre, Vector3 startPos, Vector3 endPos, Sprite sprite) {
        GameObject go = new GameObject();
        go.transform.SetParent(this.transform);
        Image imageMove = go.AddComponent<Image>();
        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(startPos.x, startPos.y);
        go.GetComponent<RectTransform>().localScale = Vector3.one;
        imageMove.sprite = sprite;
        imageMove.color = Color.white;
        imageMove.SetNativeSize();
        go.GetComponent<RectTransform>().DOScale(2*Vector3.one,0.1f).SetEase(Ease.OutBounce).OnComplete(() => {
            // after harvesting, move to the button of new num
            go.GetComponent<RectTransform>().DOScale(0.1f*Vector3.one,0.2f).SetEase(Ease.InBounce);
        });
        Vector3[] path = new Vector3[] {Camera.main.ScreenToWorldPoint(Input.mousePosition),endPos};
        go.GetComponent<RectTransform>().DOPath(path, 0.5f, PathType.CatmullRom,PathMode.Full3D,10).OnComplete(()=>{
            Destroy(go);
        });
    }

    // Update is called once per frame
    void Update()    {
        // Space toggles pause and is read before the pause check, so it can also resume play.
        if(Input.GetKeyDown(KeyCode.Space)) {
            UpdatePause();
        }
        // While paused, the button updates, seed keys, season clock and goal checks all stop.
        if(isGamePause) return;
        // Each inventory button is usable only while its counter is above zero.
        this.btnGrass.interactable = numGrass > 0;
        this.btnWaterGrass.interactable = numWatergrass > 0;
        this.btnFish.interactable = numFish > 0;
        this.btnRedFish.interactable = numRedFish > 0;
        this.btnPig.interactable = numPig > 0;
        this.btnManure.interactable = numManure > 0;

        this.btnGrassSeed.interactable = numGrassSeed > 0;
        this.btnHyacinthSeed.interactable = numHyacinthSeed > 0;
        this.btnFishSeed.interactable = numFishSeed > 0;
        this.btnRedFishSeed.interactable = numRedFishSeed > 0;
        this.btnPigSeed.interactable = numPigSeed > 0;

        // P, F and C each add one pig, fish or red fish seed per press, at no cost.
        if(Input.GetKeyDown(KeyCode.P)){
            numPigSeed ++;
        }
        if(Input.GetKeyDown(KeyCode.F)){
            numFishSeed ++;
        }
        if(Input.GetKeyDown(KeyCode.C)){
            numRedFishSeed ++;
        }
        // 0.016666668 is 1/60, so the season timer falls from 1 to 0 in about 60 seconds of
        // unpaused play.
        seasonTimer -= Time.deltaTime * 0.016666668f;
        if (seasonTimer < 0)
        {
            seasonTimer = 1.0f;
            // Advances the season and wraps to spring after index 3, then resets growth speed.
            // Each later season grows 0.2 slower, so index 2 gives 0.6.
            season = (Season) ((int) season + 1);
            if ((int) season > 3) season = Season.Spring;
            TileSimple.growingRatio = 1 - (int)season * .2f;
            UpdateSeasonImage();
        }
        UpdateSeasonFillAmount();

        UpdateDigits();
    }

    /// <summary>
    /// Shows the failure note with the sprite of the crop that ran out; the caller pauses first.
    /// </summary>
    private void FailGame(Sprite sprite) {
        noteController.initFail("Oh No! You ran out of a unrecyclable resources. Wanna try again? Press [R] To restart.", sprite);
    }
    
    /// <summary>
    /// Counts progress toward a goal. Area goals count tiles through TileGenerator: pools and
    /// ground through GetNumTile, crop areas through numTileOfType. Crop goals read the inventory
    /// counter, and unknown crop types give -1. The float result is floored to an int.
    /// </summary>
    private int GetNumOfTileOrCrop(bool isArea, OldTileType type) {
        float value = 0;

        //如果是锄地完成目标
        if (isArea) {
            if (type == OldTileType.Pool || type == OldTileType.Ground) {
                    value = TileGenerator.GetNumTile(type);
            } else {
                value = TileGenerator.numTileOfType(type);
            }
        } else {
            //如果是收获完成目标 (作物可以直接减少)
            switch(type){
                case OldTileType.wheat: value = numGrass; break;
                case OldTileType.waterflower: value = numWatergrass; break;
                case OldTileType.meatfish: value = numRedFish; break;
                case OldTileType.vegefish: value = numFish; break;
                case OldTileType.pig: value = numPig; break;
                default: value = -1f; break;
            }
        }

        return Mathf.FloorToInt(value);
    }

    /// <summary>
    /// Checks the current goal on each unpaused frame. It shows the closing note once every goal is
    /// done, fails the run when a crop goal can no longer be reached, and animates the progress
    /// number. On success it grants the gain or loads the next level.
    /// </summary>
    void UpdateDigits()
    {
        if(ilevel >= goals.Length) {
            noteController.initFail("You finished all the tasks in Hyper Ecofarm Demo. Thank you for playing!", null);
            return;
        }
        // On level 0 the shovel button is unlocked once and its note shown; ShowGains later reads
        // the same interactable flag.
        if(ilevel == 0 && !btnClear.interactable){
            btnClear.interactable = true;
            noteController.initNote(SpriteManager.Instance.shovel_icon,false,"Shovel has multiple usage, like digging out dead crops and expand a pond(cost a lot more time). Tap to cancel.", -1, -1, false);
        }
        Goal goal = goals[ilevel];
        int num = GetNumOfTileOrCrop(goal.isArea, goal.type);
        // A crop goal can't be met any more once its crop can't come back: no seed of it left and
        // no live tile holding it.
        if (!goal.isArea && num < goal.num && !add(goal.type + "Seed", true) && TileGenerator.numTileOfType(goal.type) == 0) {
            // Pausing stops Update from reaching this check again every frame while the failure
            // note is up.
            PauseGame();
            FailGame(CropSpriteFromType(goal.type));
            return;
        }
        // The label changes only while it isn't already tweening, so a new count waits until the
        // running bump ends.
        if (num.ToString() != txtNow.text) {
            if (!DOTween.IsTweening(txtNow.transform)) {
                bool isGettingNearToTheGoal = false;
                // Compares with the old label to tell progress from loss; only a rising count
                // plays a progress sound.
                if (int.Parse(txtNow.text) < num) {
                    isGettingNearToTheGoal = true;
                }
                txtNow.text = num.ToString();
                txtNow.transform.DOScale(2f, .2f).OnComplete(() => {

                    txtNow.transform.DOScale(1f, .2f);
                    if (isGettingNearToTheGoal) {
                        // Picks a clip by the share of the goal reached: with 5 clips, 3 of 10
                        // gives floor(1.5) = 1. At or past the goal, the index reaches the clip
                        // count and the guard below skips the sound.
                        int index = Mathf.FloorToInt((float) num / goal.num * SoundManager.Instance.ac_progress_clips.Length);
                        if (index < SoundManager.Instance.ac_progress_clips.Length) {
                            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_progress_clips[index]);
                        }
                    }
                });
                
            }
        }

        

        // Any met goal raises the stone dig time to 25 seconds. A goal with a positive gain pauses
        // play and hands out the reward: straight away when the gain text is empty, otherwise
        // through a note. A goal without a gain moves on at once.
        if(num >= goal.num) {
            timeForDiggingStone = 25;
            if(goal.gain.num > 0) {
                PauseGame();
                if(goal.gain.text == "") {
                    ShowGains();
                } else {
                    initGainWithNote(goal.gain);
                }
            }
            else{
                LoadNextLevel();
            }
        }
    }
    /// <summary>
    /// Pauses both this manager and TileSimple through its shared static flag.
    /// </summary>
    public void PauseGame()
    {
        isGamePause = true;
        TileSimple.isGamePause = true;
    }

    /// <summary>
    /// Adds the current goal's gain to its seed or manure counter, then animates. The label bumps
    /// from the old count, the gain sprite jumps to screen centre at 3x and flies to the button,
    /// and the button pulses. When the pulse ends, the next level loads, except on level 0 while
    /// the shovel button is still locked.
    /// </summary>
    public void ShowGains() {
        Debug.Log("show gains of level:" + ilevel);
        Goal g = goals[ilevel];
        
        Button btnToGoTo = null;
        Text txtNumToChange = null;
        float numBefore = 0f;
        switch(g.gain.type)
        {
            case OldTileType.wheat:
                btnToGoTo = this.btnGrassSeed;
                txtNumToChange = txtGrass;
                numBefore = numGrassSeed;
                numGrassSeed += g.gain.num;
                break;
            case OldTileType.waterflower:
                btnToGoTo = this.btnHyacinthSeed;
                numBefore = numHyacinthSeed;
                numHyacinthSeed += g.gain.num; 
                break;
            case OldTileType.meatfish:
                btnToGoTo = this.btnRedFishSeed;
                numBefore = numRedFishSeed;
                numRedFishSeed += g.gain.num; 
                break;
            case OldTileType.vegefish:
                btnToGoTo = this.btnFishSeed;
                numBefore = numFishSeed;
                numFishSeed += g.gain.num; 
                break;
            case OldTileType.pig:
                btnToGoTo = this.btnPigSeed; 
                numBefore = numPigSeed;
                numPigSeed += g.gain.num; 
                break;
            case OldTileType.Manure:
                btnToGoTo = this.btnManure;
                numBefore = numManure;
                numManure += g.gain.num;
                break;
        }

        // Gain types without a case leave no button, so nothing animates and the level doesn't
        // advance from here.
        if(btnToGoTo){

            // The label that bumps is the button's own child Text, replacing the one chosen in the
            // switch.
            txtNumToChange = btnToGoTo.GetComponentInChildren<Text>();
            StartCoroutine(GraphicUpdateDigitOneByOne(numBefore, g.gain.num, txtNumToChange));

            imgGaining.sprite = this.CropSpriteFromType(g.gain.type, false, true);    
            imgGaining.transform.DOLocalMove(Vector3.zero, 0f);
            imgGaining.transform.DOScale(3f , 0f);
            imgGaining.transform.DOMove(btnToGoTo.transform.position, .5f).OnComplete(() => {
                imgGaining.transform.DOScale(0f , .5f);
            } );

            Vector3 oldScale = btnToGoTo.transform.localScale;
            btnToGoTo.transform.DOScale(Vector3.one*2f , .2f).SetDelay(0.2f).OnComplete(()=>{
                btnToGoTo.transform.DOScale(oldScale, .2f);
                if(ilevel == 0 && !btnClear.interactable) {} else 
                    LoadNextLevel();
            });
        }
    }

    /// <summary>
    /// Pulses the shovel button to 1.5x and back, after a 0.2 s delay.
    /// </summary>
    public void ShowShovel() {
        btnClear.transform.DOScale(1.5f * Vector3.one, 0.2f).SetDelay(0.2f).OnComplete(() => {
            btnClear.transform.DOScale(Vector3.one,  0.2f);
        });
    }

    /// <summary>
    /// Advances ilevel at once. After a 0.3 s grow of the goal icon, it shows the next goal's note,
    /// while the goal text shrinks away.
    /// </summary>
    void LoadNextLevel()
    {
        this.ilevel++;
        Debug.Log("level to:" + ilevel);
        imgGoalCrop.transform.DOScale(2.5f , 0.3f).OnComplete(initNextGoalWithNote);
        txtGoal.transform.DOScale(0f , 0.3f);
    }
    /// <summary>
    /// Clears the pause flag here and on TileSimple.
    /// </summary>
    public void ContinueGame()
    {
        isGamePause = false;
        TileSimple.isGamePause = false;
    }

    /// <summary>
    /// Plays a click and flips pause, fading the white mask in on pause and out on resume.
    /// </summary>
    public void UpdatePause() {
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_click);
        if(isGamePause) {
            this.ContinueGame();
            FadeWhiteMask.FadeOutWhiteMask();
            Debug.Log("Game continue");
        } else {
            this.PauseGame();
            FadeWhiteMask.FadeInWhiteMask();
            Debug.Log("Game pause");
        }
    }

    public bool isShowMoneyLeft;
    /// <summary>
    /// Starts true, so Update does nothing past the pause key until initNextGoal resumes play.
    /// </summary>
    public bool isGamePause = true;


    /// <summary>
    /// Shows the gain note with the mature sprite and the gain amount, and no target.
    /// </summary>
    void initGainWithNote(Gain gain)
    {
        Debug.Log("initGainWithNote gains of level:" + ilevel);
        //show Gain num and description
        Sprite gainSprite = this.CropSpriteFromType(gain.type, false, false);   
        this.noteController.initNote(gainSprite, false, gain.text, gain.num, -1, false);
    }

    //get from goals[ilevel]
    public NoteController noteController;
    /// <summary>
    /// Pauses play and presents the goal at ilevel with its current count and target. An empty goal
    /// text skips the note and starts the goal straight away through initNextGoal.
    /// </summary>
    void initNextGoalWithNote(){
        if(ilevel < goals.Length) {
            PauseGame();
            Goal g = goals[ilevel];

            Sprite goalSprite = this.CropSpriteFromType(g.type, g.isArea, false);   
            int numExisting = GetNumOfTileOrCrop(g.isArea, g.type);

            if(g.text == "") {
                initNextGoal();
                return;  
            }
            //show next goal and decription
            noteController.initNote(goalSprite, g.isArea, g.text, numExisting, g.num, true);
        }
    }

    /// <summary>
    /// Starts the current goal. The goal icon grows to 1.5x over 0.5 s, then the level's tiles are
    /// loaded and play resumes. The icon sprite and the "/ num" target text are set right away, and
    /// only while ilevel is within goals.
    /// </summary>
    public void initNextGoal(){
        float scaleNum = 1.5f; 
        imgGoalCrop.transform.DOScale(scaleNum , .5f).OnComplete(() => {
            GameObject.Find("TileGenerator").GetComponent<TileGenerator>().loadLevelTiles(ilevel);
            ContinueGame();
        });
        txtGoal.transform.DOScale(1f, 0.3f);
        
        if(ilevel < goals.Length) {
            Goal g = goals[ilevel];
            Debug.Log("init next level: " + ilevel + g.type);
            imgGoalCrop.sprite = CropSpriteFromType(g.type,g.isArea);
            imgGoalCrop.SetNativeSize();
            txtGoal.text = "/ " + g.num;
        }
    }

    //获得Goal
    private Sprite CropSpriteFromType(OldTileType type,  bool isArea = false, bool isSeed = false){
        // Maps a type to its sprite: area goals get area icons, seeds get the initial growth
        // sprite and everything else the mature one. Manure uses one sprite in both item cases,
        // and unmapped types give null.
        SpriteManager manager = SpriteManager.Instance;
        if(!isArea){
            if(isSeed){
                switch(type){
                    case OldTileType.wheat: return manager.grass_init;
                    case OldTileType.waterflower: return manager.waterGrass_init;
                    case OldTileType.pig: return manager.pig_init;
                    case OldTileType.vegefish: return manager.fish_init;
                    case OldTileType.meatfish: return manager.redFish_init;
                    case OldTileType.Manure: return manager.manure;
                }
            }else{
                switch(type){
                    case OldTileType.wheat: return manager.grass_mature;
                    case OldTileType.waterflower: return manager.waterGrass_mature;
                    case OldTileType.pig: return manager.pig_mature;
                    case OldTileType.vegefish: return manager.fish_mature;
                    case OldTileType.meatfish: return manager.redFish_mature;
                    case OldTileType.Manure: return manager.manure;
                }
            }
        }else{
            switch(type){
                case OldTileType.Ground: return manager.groundArea;
                case OldTileType.Pool: return manager.pondArea;
                case OldTileType.wheat: return manager.grassArea;
                case OldTileType.waterflower: return manager.waterGrassArea;
                case OldTileType.pig: return manager.PigArea;
                case OldTileType.vegefish: return manager.hFishArea;
                case OldTileType.meatfish: return manager.OfishArea;
            }
        }
        return null;
    }

    /// <summary>
    /// 对瓷砖施肥，返回一个string用于提升玩家体验
    /// </summary>
    public string OnManureTile(TileSimple tileSimple, float numFertilizer = 1f)
    {
        // Fertilizes only when the stock covers numFertilizer. If the tile accepts it, one unit of
        // manure is spent; if not, the tile generates manure and a message comes back. Too little
        // manure returns an empty string and plays no sound.
        if(numManure - numFertilizer >= 0)
        {
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_fertilize);
            if(tileSimple.TS_Fertilize(numFertilizer)) {
                OnAdd(ref numManure, -1f, false, txtManure);
            } else {
                tileSimple.GenerateManure();
                return "This tile don't need fertilize.";
            }
               
        }
        return "";
    }
    /// <summary>
    /// Plays the collect sound and flies the manure sprite to its button, bumping from the old
    /// count. It then adds the tile's manure and clears the tile; the amount must be read before
    /// ClearManure.
    /// </summary>
    public void OnAddManure(TileSimple tileSimple) {
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_collectManure);
        Vector3 startPos = WorldToCanvas.WorldToCanvasPosition(tileSimple.transform.position);
        Vector3 endPos = btnManure.transform.position;
        Sprite sprite = SpriteManager.Instance.manure;

        StartCoroutine(PlayHarvest(this.numManure, tileSimple.Manure, txtManure, startPos, endPos, sprite));
        numManure += tileSimple.Manure;
        tileSimple.ClearManure();
    }
    
    /// <summary>
    /// Harvests a tile into the inventory: wheat gives 2, water grass 1, fish 2, red fish 3 and
    /// pigs 2. Each harvest also gives one seed, plus one more when dug with the shovel. Counters
    /// change first, then the animations run in turn: seed, crop, and for a shovel the extra seed.
    /// For example, shoveling wheat with 4 grass and 2 seeds stores 6 and 4, and the labels go 2 to
    /// 3, 4 to 6, then 3 to 4.
    /// </summary>
    public IEnumerator OnHarvest(TileSimple tileSimple, bool isShovel=false){
        int initNum = 0;
        int initNumSeed = 0;
        int numIncre = 0;
        int numIncreSeed = 1;

        Button btnFlyTo = null;
        Button btnFlyToSeed = null;
        int extraForDig = 0;

        OldTileType type = tileSimple.getType();
        switch(type)
        {
            case OldTileType.wheat:
                initNum = this.numGrass;
                initNumSeed = this.numGrassSeed;
                numIncre = 2;  
                extraForDig = isShovel? 1 : 0;
                numGrass = initNum + numIncre;
                numGrassSeed = initNumSeed + extraForDig + numIncreSeed;
                btnFlyTo = this.btnGrass;
                btnFlyToSeed = this.btnGrassSeed;
                break;
            case OldTileType.waterflower:
                initNum = this.numWatergrass;
                initNumSeed = this.numHyacinthSeed;
                numIncre = 1;
                extraForDig = isShovel? 1 : 0;
                numWatergrass = initNum + numIncre;
                numHyacinthSeed = initNumSeed + numIncreSeed + extraForDig;
                btnFlyTo = this.btnWaterGrass;
                btnFlyToSeed = this.btnHyacinthSeed;
                break;
            case OldTileType.vegefish:
                initNum = this.numFish;
                initNumSeed = this.numFishSeed;
                numIncre = 2;
                extraForDig = isShovel? 1 : 0;
                numFish = initNum + numIncre;
                numFishSeed = initNumSeed + numIncreSeed + extraForDig;
                btnFlyTo = this.btnFish;
                btnFlyToSeed = this.btnFishSeed;
                break;
            case OldTileType.meatfish:
                initNum = this.numRedFish;
                initNumSeed = this.numRedFishSeed;
                numIncre = 3;
                extraForDig = isShovel? 1 : 0;
                numRedFish = initNum + numIncre;
                numRedFishSeed = initNumSeed + numIncreSeed + extraForDig;
                btnFlyToSeed = this.btnRedFishSeed;
                btnFlyTo = this.btnRedFish;
                break;
            case OldTileType.pig:
                initNum= this.numPig;
                initNumSeed = this.numPigSeed;
                numIncre = 2;
                extraForDig = isShovel? 1 : 0;
                numPig = initNum + numIncre;
                numPigSeed = initNumSeed + numIncreSeed + extraForDig;
                btnFlyToSeed = this.btnPigSeed;
                btnFlyTo = this.btnPig;
                break;
        }
        
        // play animation
        Vector3 startPos = WorldToCanvas.WorldToCanvasPosition(tileSimple.transform.position);
        Vector3 endPos = btnFlyTo.transform.position;
        Sprite sprite = CropSpriteFromType(type, false, true);

        // Each yield waits for a flight's 0.2 s lead-in, so the flights start one after another.
        if(btnFlyTo != null){
            yield return StartCoroutine(PlayHarvest(initNumSeed, numIncreSeed, btnFlyToSeed.GetComponentInChildren<Text>(), startPos, btnFlyToSeed.transform.position, sprite));
            yield return StartCoroutine(PlayHarvest(initNum, numIncre, btnFlyTo.GetComponentInChildren<Text>(), startPos, endPos, CropSpriteFromType(type, false, false)));
            if(isShovel)
            {

                // Starts from the seed count after the first bump, so the label continues from
                // where the earlier animation left it.
                yield return StartCoroutine(PlayHarvest(initNumSeed + numIncreSeed, extraForDig, btnFlyToSeed.GetComponentInChildren<Text>(), startPos,btnFlyToSeed.transform.position, sprite));
            }
        }
    }

    /// <summary>
    /// One level goal, serializable so it can be set in the Inspector. With isArea set, it asks for
    /// num tiles of type; otherwise, num of that item in the inventory. gain is the reward, and a
    /// non-empty text is shown as the goal's note.
    /// </summary>
    [Serializable]
    public class Goal{
        public OldTileType type;
        public bool isArea;
        public int num;
        public Gain gain;
        public string text;
    }

    /// <summary>
    /// Reward for a goal. With an empty text, ShowGains adds num of type to the matching seed or
    /// manure counter; with a non-empty text, UpdateDigits shows it as a note through
    /// initGainWithNote.
    /// </summary>
    [Serializable]
    public class Gain{
        public OldTileType type;
        public int num;
        public string text;
    }
}
