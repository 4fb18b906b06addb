/*
 * Shows the game's pop-up panels in response to static events: a dig-cancel prompt when the shovel
 * pauses, and a game-over panel on a win or a fail. Awake subscribes the handlers and OnDestroy
 * unsubscribes them, so the panels respond only while this object exists. A win or a fail pauses
 * the game, fills the shared question text and wires the buttons to replay, back to level select
 * or next level. The prompt's yes and no handlers resume the game and either cancel or resume the
 * shovel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopUpWindows : MonoBehaviour
{
    [SerializeField] private Text txtQuestion;
    [SerializeField] private Button btnLeft;
    [SerializeField] private Button btnMiddle;
    [SerializeField] private Button btnRight;
    [SerializeField] private GameObject gameoverNode;
    [SerializeField] private GameObject cancelDigNode;
    [SerializeField] private GameObject StarNode;
    [SerializeField] private GameObject prefabClock;
    [SerializeField] private ClockDisplay clockDisplay;
    public Transform[] nodePos;
    /// <summary>
    /// Static, so the cancel prompt's visible state is shared by all instances and survives
    /// disabling; Awake clears it and OnEnable reapplies it.
    /// </summary>
    private static bool isCancelShowing;
    private void Awake()
    {
        isCancelShowing = false;
        ShovelManager.PausingShovel += ActiveWindow;
        GameManager.OnWin += ActiveWinWindow;
        GameManager.OnFail += ActiveFailWindow;
    }

    private void OnEnable()
    {
        cancelDigNode.SetActive(isCancelShowing);
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
        ShovelManager.PausingShovel -= ActiveWindow;
        GameManager.OnWin -= ActiveWinWindow;
        GameManager.OnFail -= ActiveFailWindow;
    }

    /// <summary>
    /// Handler for ShovelManager.PausingShovel, which records the prompt as open so that OnEnable
    /// can restore it.
    /// </summary>
    public void ActiveWindow()
    {
        cancelDigNode.SetActive(true);
        isCancelShowing = true;
    }

    public void ActiveWinWindow()
    {
        Debug.Log("active win");
        PauseHandler.GamePause();
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_complete);
        gameoverNode.SetActive(true);
        Debug.Log(transform.name);
        clockDisplay.AnimateToStar(transform, StarNode.transform, nodePos);
        txtQuestion.text = $"Level {GameManager.Instance.currentLevelNo} passed!";
        txtQuestion.fontSize = 40;
        btnRight.onClick.AddListener(OnClickBackButton);

        // Hides the next-level button once levelPair.y reaches the last level that LevelDataBase
        // gives for chapter levelPair.x. For example, with a last level of 8, a y of 8 hides it
        // and a y of 7 shows it.
        if (GameManager.Instance.levelPair.y >= LevelDataBase.GetlastLevelInChapter(GameManager.Instance.levelPair.x))
        {
            btnLeft.gameObject.SetActive(false);
        }
        else
        {
            btnLeft.gameObject.SetActive(true);
            btnLeft.onClick.AddListener(OnClickNextLevelButton);
        }

        btnMiddle.onClick.AddListener(OnClickReplayButton);
        // Invoke runs on scaled time, so the two delayed layout rebuilds below count at normal
        // speed from this point.
        Time.timeScale = 1f;
        Invoke("RefreshStarLayout", 1.29f);
        Invoke("RefreshStarLayout", 3f);
    }

    /// <summary>
    /// Forces the star container's layout to recompute at once; it is called twice on a delay after
    /// the win panel opens.
    /// </summary>
    public void RefreshStarLayout()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(StarNode.GetComponent<RectTransform>());
    }

    private void ActiveFailWindow(FailCondition failCondition)
    {
        Debug.Log("show fail window");
        PauseHandler.GamePause();
        StarNode.SetActive(false);
        gameoverNode.SetActive(true);
        // Any other fail condition leaves the question text unchanged.
        if (failCondition == FailCondition.TimeOut)
        {
            txtQuestion.text = "Time is out! Level failed!";
        }
        else if (failCondition == FailCondition.NoResources)
        {
            txtQuestion.text = "No more resources! Level failed!";
        }
        else if (failCondition == FailCondition.TooMuchFailure)
        {
            txtQuestion.text = "Too much failure! Level failed!";
        }

        txtQuestion.fontSize = 60;
        btnMiddle.onClick.AddListener(OnClickReplayButton);
        btnRight.onClick.AddListener(OnClickBackButton);

        // Each From tween starts at the given value and ends at the current one. The panel grows
        // from zero, the text types in from empty after 0.3 s, and the two buttons pop in after
        // 0.5 s.
        gameoverNode.transform.DOScale(0, 0.5f).From();
        txtQuestion.DOText("", 0.2f).From().SetDelay(0.3f);
        btnLeft.gameObject.SetActive(false);
        btnMiddle.transform.DOScale(0, 0.2f).From().SetDelay(0.5f);
        btnRight.transform.DOScale(0, 0.2f).From().SetDelay(0.5f);
    }

    void OnClickReplayButton()
    {
        GameManager.Instance.Replay();
    }

    void OnClickBackButton()
    {
        GameManager.Instance.BackToLevelSelect();
    }

    void OnClickNextLevelButton()
    {
        GameManager.Instance.GotoNextLevel();
    }

    /// <summary>
    /// Clears the prompt flag first so that a later OnEnable keeps the prompt hidden, then cancels
    /// the shovel and resumes the game.
    /// </summary>
    public void YesOnClick()
    {
        isCancelShowing = false;
        removeAllTheListeners();
        cancelDigNode.SetActive(false);
        ShovelManager.Instance.OnCancelShovel(false);
        PauseHandler.GameResume();
    }

    /// <summary>
    /// Takes the same closing and resume steps as YesOnClick, but resumes the shovel instead of
    /// cancelling it.
    /// </summary>
    public void NoOnClick()
    {
        isCancelShowing = false;
        removeAllTheListeners();
        cancelDigNode.SetActive(false);
        ShovelManager.Instance.OnResumeShovel();
        PauseHandler.GameResume();
    }

    /// <summary>
    /// Plays the click sound shared by both prompt answers before detaching the answer handlers
    /// from the left and right buttons.
    /// </summary>
    private void removeAllTheListeners()
    {
        SoundManager.Instance.PlayClick();
        btnLeft.onClick.RemoveListener(YesOnClick);
        btnRight.onClick.RemoveListener(NoOnClick);
    }
}
