/*
 * Draws colored season sectors on three clock rings and fills the ring of the current star with
 * the elapsed-time value.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeatherDisplay : MonoBehaviour
{
    public Sprite dotSprite;
    public Color[] colorsets;

    public SeasonDisplay[][] seasonCycleData;

    //----------------------------------component----------------------------
    public Image[] masks;
    ClockDisplay clockDisplay; //外圈

    bool init = false;
    /// <summary>
    /// Must be called once WeatherManager has built seasonDisplay; Update does nothing until then.
    /// </summary>
    public void Init()
    {
        seasonCycleData = WeatherManager.Instance.seasonDisplay;
        clockDisplay = GetComponent<ClockDisplay>();

        
        for (int starNum = 0; starNum < 3; ++starNum)
        {
            SeasonDisplay[] clockSeasonCycleData = seasonCycleData[starNum];
            if(clockSeasonCycleData != null)
            {
                // Star index 0 uses the last mask and star 2 the first, so the rings map in
                // reverse order.
                int clockIndex = 2 - starNum;
                // Entries are added from last to first, and later UI children draw over earlier
                // ones, so entry 0 ends on top.
                for(int i = clockSeasonCycleData.Length - 1; i >= 0; --i)
                {                    
                    Season season = clockSeasonCycleData[i].season;
                    float percent = clockSeasonCycleData[i].percent;
                    GenerateSeasonFan(season,clockIndex,percent);
                }
            }
            
        }
        init = true;
    }

    void GenerateSeasonFan(Season season,int clockIndex ,float percent)
    {
        GameObject obj = new GameObject()
        {
            name = season.ToString(),
            transform =
                {
                    parent = masks[clockIndex].transform,
                    localPosition = Vector3.zero,
                    localScale = Vector3.one,
                }
        };
        Image image = obj.AddComponent<Image>();
        image.sprite = dotSprite;
        image.rectTransform.sizeDelta = masks[clockIndex].rectTransform.sizeDelta;
        // colorsets needs one color for each Season value, indexed by that value.
        image.color = colorsets[(int)season];
        image.type = masks[clockIndex].type;
        image.fillOrigin = masks[clockIndex].fillOrigin;
        // Each sector fills against the mask's direction and covers percent of the ring.
        image.fillClockwise = !masks[clockIndex].fillClockwise;
        image.fillAmount = percent;
    }

    // Update is called once per frame
    void Update()
    {
        if (!TimeCounter.init || PauseHandler.IsGamePause)
        {
            return;
        }
        if (!init)
        {
            return;
        }
        // The ring for TimeCounter's current star has its fill set every unpaused frame.
        masks[2 - TimeCounter.getStarNum()].fillAmount = TimeCounter.getTimeDisplay();

    }
}
