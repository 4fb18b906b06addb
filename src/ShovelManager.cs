/*
 * Times a single dig on one tile and announces its phases through static events. OnBeginShovel
 * stores the tile and duration and sets progress to 1; Update lowers it each unpaused frame, and
 * when it drops below 0 the dig ends and the tile switches type. OnCancelShovel, OnPauseShovel and
 * OnResumeShovel act on the stored tile, so they need OnBeginShovel to have run first.
 */
using UnityEngine;

public class ShovelManager : MonoBehaviour
{
    public static event BeginShovel BeginningShovel;
    public delegate void BeginShovel();
    public static event EndShovel EndingShovel;
    public delegate void EndShovel();
    public static event PauseShovel PausingShovel;
    public delegate void PauseShovel();
    public static event ResumeShovel ResumingShovel;
    public delegate void ResumeShovel();

    /// <summary>
    /// The seconds a dig takes, the default of OnBeginShovel's time parameter.
    /// </summary>
    public const float DIG_TIME = 11f;

    public float CurrentProgress { get; private set; }
    public bool isUsing { get; private set; }

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static ShovelManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        isUsing = false;
        CurrentProgress = 0;
    }

    void OnDestroy()
    {
    }

    float loadingTime;//how many seconds will this last
    TileController diggingTile;
    public void OnBeginShovel(TileController currentTile, float time = DIG_TIME)
    {
        if (BeginningShovel != null)
            BeginningShovel();


        loadingTime = time;
        CurrentProgress = 1;

        isUsing = true;

        diggingTile = currentTile;
    }

    public void OnCancelShovel(bool isFinished)
    {
        CurrentProgress = 0;
        isUsing = false;

        if (EndingShovel != null)
        {
            Debug.Log("sent end shovel event");
            EndingShovel();
        }
        diggingTile.CancelDigging();
    }

    void Update()
    {
        if (PauseHandler.IsGamePause) return;
        if (isUsing)
        {
            // With the default 11 seconds, progress falls by 1/11 per second of unpaused time and
            // crosses 0 after about 11 seconds.
            CurrentProgress -= Time.deltaTime / loadingTime;
            if (CurrentProgress  < 0f)
            {
                // Ending first clears isUsing, so the switch runs once and later frames skip this
                // block.
                OnCancelShovel(true);
                diggingTile.SwitchTileType();
            }
        }
    }

    public void OnPauseShovel()
    {
        if (PausingShovel != null) PausingShovel();
        diggingTile.PauseShovelAnimation();
    }

    public void OnResumeShovel()
    {
        if (ResumingShovel != null) ResumingShovel();
        diggingTile.ResumeShovelAnimation();
    }
}
