/*
 * Holds a global pause flag with static pause and resume calls. Each call pauses or resumes all
 * sounds, sets the flag, then raises PausingGame or ResumingGame for listeners.
 */
using UnityEngine;

public class PauseHandler : MonoBehaviour
{
    public delegate void PauseGame();
    public delegate void ResumeGame();

    public static event PauseGame PausingGame;
    public static event ResumeGame ResumingGame;
    private static bool isGamePause;

    public static bool IsGamePause
    {
        get { return isGamePause; }
    }

    private void Start()
    {
        // Each new PauseHandler clears the shared flag when it starts.
        isGamePause = false;
    }

    public static void GamePause()
    {
        Debug.Log("---------------------Game pause----------------------------");
        SoundManager.Instance.pauseAllTheSounds();
        isGamePause = true;

        if (PausingGame != null)
        {
            PausingGame();
        }
    }

    public static void GameResume()
    {
        Debug.Log("---------------------Game resume----------------------------");
        // Any exception from the sound manager is swallowed, so the flag reset and the event still
        // follow.
        try
        {
            SoundManager.Instance.unPauseAllTheSounds();
        }
        catch
        {
        }

        isGamePause = false;

        if (ResumingGame != null)
        {
            ResumingGame();
        }
    }
}
