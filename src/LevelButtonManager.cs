/*
 * Builds a level select list inside a ScrollRect. Start creates one button per chapter that has
 * levels, plus a clear-data button and an auto-harvest toggle, all kept in chapterButtons.
 * Clicking a chapter hides that list and creates one button per level, with star counts read from
 * PlayerPrefs; Back destroys those buttons and shows the chapters again. Picking a level saves the
 * selection and hands the chapter and level to GameManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelButtonManager : MonoBehaviour
{
    #region Public Fields
    public Button btnBack;
    #endregion

    #region Private Fields
    [SerializeField] Button preBtnLevel;
    Text autoHarvestBtnText;
    #endregion

    #region Public static fields
    /// <summary>
    /// Holds -2 until Start loads PlayerPrefs, where -1 means nothing saved; OnClearData puts the
    /// level back to -2. Being static, both survive scene reloads.
    /// </summary>
    public static int lastLevelSelected = -2;

    public static int lastChapterSelected = -2;
    #endregion

    private const string lastLevelKey = "last selected level";
    private const string lastChapterKey = "last selected chapter";
    private const string lastPosKey = "last level select position";

    private ScrollRect scrollRect;

    private GameObject[] chapterButtons;
    private List<GameObject> levelButtons;

    public LevelButtonManager() { }

    #region Init
    private void Start()
    {
        btnBack.gameObject.SetActive(false);
        levelButtons = new List<GameObject>();
        lastLevelSelected = PlayerPrefs.GetInt(lastLevelKey, -1);
        lastChapterSelected = PlayerPrefs.GetInt(lastChapterKey, -1);

        scrollRect = transform.GetComponentInParent<ScrollRect>();

        float lastChapterPosition = LevelDataBase.lastChapter;

        // Slots 0 to lastChapter-1 hold chapter buttons, left null for empty chapters. Slot
        // lastChapter holds the clear button and the last slot holds the auto-harvest toggle.
        chapterButtons = new GameObject[LevelDataBase.lastChapter + 2];

        for (int j = 0; j < LevelDataBase.lastChapter; j++)
        {
            if (LevelDataBase.GetlastLevelInChapter(j) <= 0)
            {
                Debug.Log("No levels in chapter " + (j+1));
                continue;
            }

            Button btnLevel = Instantiate(preBtnLevel, transform);

            if (j == lastChapterSelected) btnLevel.OnSelect(null);

            string levelText = string.Format("{0}", j + 1);
            btnLevel.GetComponentInChildren<Text>().text = levelText;

            btnLevel.name = "BtnLevel" + levelText;

            Transform m_stars = btnLevel.transform.Find("Stars");

            // A per-iteration copy, since a lambda capturing j directly would see its final value.
            int chapter = j;

            btnLevel.onClick.AddListener(() => { OnClickCreateLevelButtons(chapter); });

            m_stars.gameObject.SetActive(false);

            chapterButtons[j] = btnLevel.gameObject;
        }

        Button btnClear = Instantiate(preBtnLevel, transform);

        btnClear.GetComponentInChildren<Text>().text = "Clear data & reload";

        btnClear.onClick.AddListener(OnClearData);

        chapterButtons[LevelDataBase.lastChapter] = btnClear.gameObject;


        Button btnAutoOn = Instantiate(preBtnLevel, transform);

        autoHarvestBtnText = btnAutoOn.GetComponentInChildren<Text>();
        // The text shows the action a click will take, whatever the mode is now.
        autoHarvestBtnText.text = "Harvest Auto " + (!GameManager.Instance.isHarvestButton ? "On" : "Off");
        
        btnAutoOn.onClick.AddListener(OnClickHarvestAuto);

        chapterButtons[LevelDataBase.lastChapter + 1] = btnAutoOn.gameObject;

        // Maps the saved chapter to a scroll position. With lastChapter 30 and chapter 14, the
        // clamp gives 14 and (14-8)/(30-18) = 0.5, so the view sits at 0.5. With nothing saved
        // (-1) the clamp gives 8 and the view stays at the top, 1.
        scrollRect.verticalNormalizedPosition = 1.0f - ((Mathf.Clamp(lastChapterSelected,8,lastChapterPosition-10)-8)/(lastChapterPosition-18));

        if( lastChapterSelected != -1)
        {
            OnClickCreateLevelButtons(lastChapterSelected);
        }
    }

    private void OnDestroy()
    {
        for (int j = 0; j < chapterButtons.Length; j++)
        {
            // Null slots from empty chapters and objects already destroyed both test false here.
            if (chapterButtons[j])
            {
                chapterButtons[j].GetComponent<Button>().onClick.RemoveAllListeners();
            }
        }


        for (int j = 0; j < levelButtons.Count; j++)
        {
            if (levelButtons[j])
            {
                levelButtons[j].GetComponent<Button>().onClick.RemoveAllListeners();
            }
        }
    }
    #endregion

    #region Private Method
    /// <summary>
    /// Shows or hides every chapter-list button, the clear and auto-harvest ones included. On
    /// showing, it restores the scroll position for the saved chapter.
    /// </summary>
    private void ToggleChapterButtons(bool isActive)
    {
        for (int j = 0; j < chapterButtons.Length; j++)
        {
            if (chapterButtons[j])
            {
                chapterButtons[j].SetActive(isActive);
            }
        }

        float lastChapterPosition = LevelDataBase.lastChapter;

        if (isActive)
        {
            scrollRect.verticalNormalizedPosition = 1.0f - ((Mathf.Clamp(lastChapterSelected, 8, lastChapterPosition - 10) - 8) / (lastChapterPosition - 18));
        }
    }

    private void CreateLevelButtons(int j)
    {
        float lastLevelPosition = LevelDataBase.GetlastLevelInChapter(j);

        int m_numberOfLevels = LevelDataBase.GetlastLevelInChapter(j);

        if (m_numberOfLevels <= 0)
        {
            Debug.Log("No levels in chapter " + (j + 1));
            return;
        }

        for (int i = 0; i < m_numberOfLevels; i++)
        {
            Button btnLevel = Instantiate(preBtnLevel, transform);

            // Highlights the button only if both chapter and level match the saved selection.
            if (j == lastChapterSelected && i == lastLevelSelected) btnLevel.OnSelect(null);

            string levelText = string.Format("{0} - {1}", j + 1, i + 1);
            btnLevel.GetComponentInChildren<Text>().text = levelText;

            btnLevel.name = "BtnLevel" + levelText;

            Transform m_stars = btnLevel.transform.Find("Stars");

            // Stars are saved under the level's ID. -1, the default when nothing is stored, hides
            // the star row, while 0 shows it with every star black.
            int numberStarsAchieved = PlayerPrefs.GetInt(LevelDataBase.getLevelID(j, i), -1);

            m_stars.gameObject.SetActive(numberStarsAchieved >= 0);

            Image[] stars = m_stars.GetComponentsInChildren<Image>(true);

            // Stars at or past the achieved count turn black, so with 2 earned only stars[2] does.
            // The Stars object needs at least three Images.
            for (int k = 0; k < 3; k++)
            {
                if (k >= numberStarsAchieved)
                {
                    stars[k].color = Color.black;
                }
            }

            int level = i;
            int chapter = j;

            btnLevel.onClick.AddListener(() => { OnClickLoadLevel(level, chapter); });

            levelButtons.Add(btnLevel.gameObject);

        }

        GetLevelNumberInAllLevelsByChapterAndLevel(lastChapterSelected, lastLevelSelected);

        // Mathf.Max keeps the divisor at least 1 for short chapters. With 40 levels and level 20
        // saved, (20-8)/22 ≈ 0.55, which puts the view near 0.45.
        if(lastChapterSelected == j) scrollRect.verticalNormalizedPosition = 1.0f - ((Mathf.Clamp(lastLevelSelected,8, lastLevelPosition-10)-8)/Mathf.Max(1, lastLevelPosition-18));
    }

    private void DeleteAllLevelButtons()
    {
        // Listeners are removed before Destroy, and the list is cleared afterwards so OnDestroy
        // finds nothing left.
        foreach (GameObject m_go in levelButtons)
        {
            if (m_go != null)
            {
                m_go.GetComponent<Button>().onClick.RemoveAllListeners();
                Destroy(m_go);
            }
        }
        levelButtons.Clear();
    }

    int GetLevelNumberInAllLevelsByChapterAndLevel(int chapter, int level)
    {
        // Uses a fixed offset per chapter, so chapter 2 level 1 gives 46. Chapters outside 0 to 3
        // log a message and yield 0.
        int levelNumber = 0;

        if (chapter == 0)
        {
            levelNumber = level;
        }
        else if (chapter == 1)
        {
            levelNumber = 9 + level;
        }
        else if (chapter == 2)
        {
            levelNumber = 45 + level;
        }
        else if (chapter == 3)
        {
            levelNumber = 48 + level;
        }
        else
            Debug.Log("Incorrect Input");

        return levelNumber;
    }

    private void OnClickHarvestAuto()
    {
        // Toggles the shared flag, then rebuilds the label in the same form as in Start.
        GameManager.Instance.isHarvestButton = !GameManager.Instance.isHarvestButton; 
        autoHarvestBtnText.text = (!GameManager.Instance.isHarvestButton ? "On" : "Off");
        autoHarvestBtnText.text = "Harvest Auto " + autoHarvestBtnText.text;
    }

    private void OnClearData()
    {
        // Wipes every PlayerPrefs key, saved selection and star counts included, then hides the
        // star row on each child button. Only lastLevelSelected is reset among the statics.
        PlayerPrefs.DeleteAll();
        lastLevelSelected = -2;

        Button[] buttons = GetComponentsInChildren<Button>();

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.Find("Stars").gameObject.SetActive(false);
        }
    }

    private void OnClickLoadLevel(int level, int chapter)
    {
        // Only the level static changes here; the chapter goes to PlayerPrefs and is read back on
        // the next Start. No scene is loaded here, and GameManager just receives the chapter and
        // level pair.
        lastLevelSelected = level;

        PlayerPrefs.SetInt(lastLevelKey, lastLevelSelected);
        PlayerPrefs.SetInt(lastChapterKey, chapter);
        PlayerPrefs.SetFloat(lastPosKey, scrollRect.verticalNormalizedPosition);

        GameManager.Instance.levelPair = new Vector2Int(chapter, level);
    }

    private void OnClickCreateLevelButtons(int chapter)
    {
        // Hides the chapter list before building that chapter's level buttons and showing Back.
        ToggleChapterButtons(false);
        CreateLevelButtons(chapter);
        btnBack.gameObject.SetActive(true);
    }

    public void OnClickBackToChapters()
    {
        DeleteAllLevelButtons();
        ToggleChapterButtons(true);
        btnBack.gameObject.SetActive(false);
    }
    #endregion
}
