using UnityEngine;

/// <summary>
/// Static level clock: counts unpaused time after initClockStar and reports TimeOut once the limit
/// passes.
/// </summary>
public class TimeCounter : MonoBehaviour
{
    //计时器
    private static float timeCounter;
    //是否已初始化
    public static bool init;
    //时间上限
    private static float timeLimit;

    //结束时可获得的星星数量
    private static int starNum;

    private void Awake()
    {
        // Reset here because static fields keep their values across scene loads.
        timeCounter = 0;
        starNum = 3;

        init = false;
    }

    void Start()
    {
    }

    /// <summary>
    /// Until this is called, Update counts nothing.
    /// </summary>
    public static void initClockStar(float maxTime)
    {
        init = true;
        timeLimit = maxTime;
    }

    //检测游戏结束
    private void Update()
    {
        //暂停时无法计算时间条
        if (PauseHandler.IsGamePause)
        {
            return;
        }

        if (!init)
        {
            return;
        }
        timeCounter += Time.deltaTime;
        if (timeCounter > timeLimit)
        {
            //Time Out
            GameManager.Instance.UpdateFail(FailCondition.TimeOut);
            // Disabled so the timeout is reported only once; init is cleared so the clock's rings
            // stop reading the elapsed time.
            this.enabled = false;
            init = false;
        }
    }

    //返回0-1
    public static float getTimeDisplay()
    {
        // Share left of the current third, e.g. limit 90 with 40 elapsed gives 1 - 10/30 ≈ 0.67.
        return 1.0f - timeCounter % (timeLimit / 3.0f) / (timeLimit / 3.0f);
    }

    public static int getStarNum()
    {
        // Thirds fully elapsed, e.g. 40 of 90 gives 1.
        return Mathf.FloorToInt(timeCounter / (timeLimit / 3.0f));
    }
}
