/*
 * Runs a looping cycle of seasons loaded from LevelDataBase and tells the rest of the game when
 * they change. One instance is kept as a static singleton. Start loads the season list, durations
 * and time limit, splits the limit into three clock segments, initialises WeatherDisplay objects
 * and schedules an announcement of the first season. Each frame UpdateSeason advances a timer,
 * raises a pre-change event shortly before a season ends and a change event when it ends, and
 * feeds the background material. Events carry Season values as ints, while currentIndex and
 * nextIndex are positions in the season list.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public delegate void SeasonChange(int currentseason);
    public static event SeasonChange OnSeasonChange;
    public delegate void SeasonPreChange(int nextSeason);
    public static event SeasonPreChange OnSeasonPreChange;


    public GameObject[] clockStars;
    public Material[] clockMaterials;
    public Shader clockFillerShader;
    public Material BgColorMaterial;

    private float[] durations;
    private Season[] seasons;

    private static float timeLimit;
    [Range(0.01f, 0.5f)]
    public float bgChangeColorSpeed;

    private float seasonTimer;
    private int currentIndex;
    private int nextIndex;
    public string curSeason;

    private bool isStart = false;

    private static WeatherManager instance;
    public static WeatherManager Instance { get { return instance; } }

    public SeasonDisplay[][] seasonDisplay { get; private set; }



    public bool showPreChange;
    /// <summary>
    /// current season in enum
    /// </summary>
    public int getCurrentSeason()
    {
        // Returns 0 until seasons is loaded and non-empty.
        if (seasons != null && seasons.Length > 0)
        {
            return (int)(seasons[currentIndex]);
        }
        return 0;
    }

    public int getNextSeason()
    {
        // Assumes Start has loaded seasons; nextIndex starts at 1 and is wrapped into range only
        // once UpdateSeason runs.
        return (int)(seasons[nextIndex]);
    }

    public int GetFirstSeason()
    {
        // Can run before Start, so it loads the season list itself when needed; an empty list
        // gives 0.
        if (seasons == null)
        {
            seasons = LevelDataBase.getSeasons();
        }

        return seasons.Length == 0 ? 0 : (int)(instance.seasons[0]);
    }

    public bool isSeasonAvailable()
    {
        if (seasons == null)
        {
            seasons = LevelDataBase.getSeasons();
        }
        // True only with two or more seasons, the only case where a change can happen.
        return seasons.Length > 1;
    }

    void Awake()
    {
        // A second manager destroys its own GameObject and leaves the existing instance in place.
        if (instance != null)
        {
            Debug.LogWarning("duplicate weather manager");
            Destroy(gameObject);
            return;
        }

        instance = this;
        currentIndex = 0;
        nextIndex = 1;
    }


    // Use this for initialization
    void Start()
    {
        seasons = LevelDataBase.getSeasons();
        durations = LevelDataBase.getDurations();
        timeLimit = LevelDataBase.getTimeLimit();

        DistributeSeasonToClock();
        seasonTimer = 0;
        curSeason = seasons.Length == 0 ? "" : CastIntSeasonToString(currentIndex);

        foreach (var weatherDisplay in FindObjectsOfType<WeatherDisplay>())
        {
            weatherDisplay.Init();
        }
        // Delayed 0.5 seconds by method name; UpdateSeason raises OnSeasonChange only on
        // transitions, so this announces the opening season.
        Invoke("ShowSeasonChangeAtStart", 0.5f);
    }

    void ShowSeasonChangeAtStart()
    {
        // Skipped when paused or with at most one season, and not rescheduled.
        if(PauseHandler.IsGamePause)
        {
            return;
        }
        if(seasons.Length <= 1)
        {
            return;
        }
        if(OnSeasonChange != null)
            OnSeasonChange((int)(seasons[currentIndex]));
    }

    void SetClockImageDataToShader()
    {
        for (int i = 0; i < 3; i++)
        {
            clockMaterials[i].shader = clockFillerShader;
            clockMaterials[i].SetFloat("_Duration", durations[currentIndex]);
            clockMaterials[i].SetFloat("_TimeLimit", timeLimit);
            clockMaterials[i].SetFloat("_StarNum", i);
        }
    }

    /// <summary>
    /// Cuts timeLimit into three equal segments and walks the durations, wrapping round the season
    /// list, until all three are filled. Example: limit 90, durations {20, 50}: segment 0 gets {s0
    /// 0.67, s1 1}, segment 1 gets {s1 1}, segment 2 gets {s1 0.33, s0 1}. Without seasons the
    /// segments stay empty.
    /// </summary>
    void DistributeSeasonToClock()
    {
        seasonDisplay = new SeasonDisplay[3][];
        if (seasons.Length == 0)
        {
            return;
        }
        float timeStage = 0;
        int index = 0;

        List<SeasonDisplay> clockSeason = new List<SeasonDisplay>();

        float timePart = timeLimit / 3;
        int clockIndex = 0;

        // Each pass takes one season's duration and closes as many segments as that duration
        // reaches; seasons keep cycling until the whole limit is covered and all three segments
        // are filled.
        do
        {
            float seasonLeft = durations[index];

            while (((timeStage + seasonLeft) >= (clockIndex + 1) * timePart) && clockIndex < 3)
            {
                float left = ((clockIndex + 1) * timePart) - timeStage;
                timeStage += left;
                seasonLeft -= left;
                clockSeason.Add(new SeasonDisplay(seasons[index], 1));

                seasonDisplay[clockIndex] = clockSeason.ToArray();
                clockSeason.Clear();

                clockIndex++;
            }
            // The season ended exactly on a segment boundary, so no partial entry is left for the
            // next segment.
            if (seasonLeft == 0)
            {
                index++;
                index %= seasons.Length;
            }
            else
            {
                timeStage += seasonLeft;
                // The ratio marks where this season ends inside the current segment, not its
                // share: with segment length 30 and timeStage 20 it is 0.67, and the season that
                // closes the segment gets 1.
                float ratio = (timeStage - clockIndex * timePart) / timePart;
                clockSeason.Add(new SeasonDisplay(seasons[index], ratio));
                index++;
                index %= seasons.Length;
            }

        } while (timeStage < timeLimit || clockIndex < 3);
    }


    void SetBgColorMaterialDataToShader(float duration, int curSeason, int nextSeason)
    {
        BgColorMaterial.SetFloat("_Ratio", bgChangeColorSpeed);
        BgColorMaterial.SetFloat("_Duration", duration);
        BgColorMaterial.SetFloat("_Timer", seasonTimer);
        // _isStart stays 0 until the timer passes bgChangeColorSpeed of the duration, then latches
        // at 1; with speed 0.1 and duration 20 it flips at 2 seconds.
        if(!isStart)
        {
            if ((seasonTimer / duration) < bgChangeColorSpeed)
            {
                BgColorMaterial.SetFloat("_isStart", 0);
            }
            else
            {
                BgColorMaterial.SetFloat("_isStart", 1);
                isStart = true;
            }
                
        }
        if (seasons.Length < 2)
        {
            // With fewer than two seasons the shader gets the season value minus one, and
            // _NextSeason is not set.
            BgColorMaterial.SetInt("_CurSeason", curSeason - 1);
        }
        else
        {
            BgColorMaterial.SetInt("_CurSeason", curSeason);
            BgColorMaterial.SetInt("_NextSeason", nextSeason);
        }
    }

    /// <summary>
    /// update season info, raise season change event
    /// </summary>
    void UpdateSeason()
    {
        if(PauseHandler.IsGamePause)
        {
            return;
        }

        // The timer runs even without seasons; a pause freezes it.
        seasonTimer += Time.deltaTime;
        if (seasons.Length < 1)
        {
            return;
        }

        nextIndex = (currentIndex + 1) % seasons.Length;

        if (seasonTimer > durations[currentIndex])//change to Next seaon
        {
            showPreChange = false;
            // Overshoot carries into the next season: durations {20, 50} and timer 20.3 give timer
            // 0.3, currentIndex 1, nextIndex 0.
            seasonTimer -= durations[currentIndex];
            currentIndex++;
            currentIndex %= seasons.Length;
            nextIndex = (currentIndex + 1) % seasons.Length;

            Debug.Log("current season: " + currentIndex);

            curSeason = CastIntSeasonToString(currentIndex);
            if (OnSeasonChange != null)
            {
                OnSeasonChange((int)seasons[currentIndex]);
                Debug.Log("WeatherManager: current season is " + CastIntSeasonToString(currentIndex));
            }
        }
        else if(showPreChange == false &&seasonTimer + 5 > durations[currentIndex])
        {
            showPreChange = true;
            Debug.Log("WeatherManager: next season is " + CastIntSeasonToString(currentIndex));
            if (OnSeasonPreChange != null)
            {
                Debug.Log("send out the event " + CastIntSeasonToString(nextIndex));
                OnSeasonPreChange((int)(seasons[nextIndex]));
            }
        }

        SetBgColorMaterialDataToShader(durations[currentIndex], (int)(seasons[currentIndex]), (int)(seasons[nextIndex]));

    }

    /// <summary>
    /// cast season to string name
    /// </summary>
    public string CastIntSeasonToString(int season)
    {
        // Takes a position in the season list, not a season value, and returns that Season as
        // text.
        return ""+(seasons[season]);
    }


    // Update is called once per frame
    void Update()
    {
        UpdateSeason();
    }
}
