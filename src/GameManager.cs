/*
 * Keeps one persistent game manager object that holds the selected chapter and level, tracks item
 * counts during a level, and drives scene changes and game-state events. Selecting a level,
 * advancing, replaying or returning to level select all reload LevelDataBase and then go through
 * LoadSceneWithFade. That method either fades and loads asynchronously or falls back to a direct
 * load. Item counts live in two dictionaries that are cleared on scene changes. Tile-count updates
 * trigger a resource check that can raise OnFail, and listeners subscribe to static events for
 * win, fail, item-count changes, pause and resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    [SerializeField] public int currentChapter;

    /// <summary>
    /// A value of -1 means no level is chosen: Awake then skips level data init, and
    /// BackToLevelSelect sets it back to -1.
    /// </summary>
    [SerializeField] public int currentLevel = -1;

    /// <summary>
    /// Per item name, x holds the count on the item bar and y the count placed on tiles;
    /// CheckItemNum adds both.
    /// </summary>
    private Dictionary<string, Vector2Int> currentItemNumDic;
    /// <summary>
    /// Per item name, the amount a task still needs; entries that reach zero are removed by
    /// UpdateTaskItemNumDic.
    /// </summary>
    private Dictionary<string, int> taskItemNumDic;
    public bool isHarvestButton;

    private static GameManager instance;

    /// <summary>
    /// Setting this selects a level: it stores both parts, loads that level's data and starts a
    /// scene change, so one assignment is enough to enter a level.
    /// </summary>
    public Vector2Int levelPair
    {
        get
        {
            return new Vector2Int(currentChapter, currentLevel);
        }
        set
        {
            currentChapter = value.x;
            currentLevel = value.y;
            // The level index is passed before the chapter here, the reverse of the pair's order.
            LevelDataBase.initLevelData(currentLevel, currentChapter);
            LoadSceneWithFade(1);
        }
    }

    public string currentLevelId { get { return LevelDataBase.getLevelID(currentChapter, currentLevel); } }

    /// <summary>
    /// Zero-based indices are shown one-based, e.g. chapter 0, level 2 gives "1-3".
    /// </summary>
    public string currentLevelNo { get { return $"{currentChapter + 1}-{currentLevel + 1}"; } }

    public static event Win OnWin;
    public delegate void Win();

    public static event Fail OnFail;
    public delegate void Fail(FailCondition failCondition);

    public static event UpdateItemNum OnUpdateItemNum;
    public delegate void UpdateItemNum(string itemName, int itemNum);

    public static event PauseGame PausingGame;
    public delegate void PauseGame();

    public static event ResumeGame ResumingGame;
    public delegate void ResumeGame();

    public GameState State { get; private set; }
    public bool IsGamePause { get; private set; }

    public TutorialController tutorialController;

    public static GameManager Instance { get { return instance; } }

    public string version;

    void Awake()
    {
        version = Application.version;
        // Keeps a single instance across scene loads: a second copy destroys its own object and
        // the first stays in place.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            State = GameState.Before;
            instance = this;
            currentItemNumDic = new Dictionary<string, Vector2Int>();
            taskItemNumDic = new Dictionary<string, int>();

            //load data base
            LevelDataBase.initDataBase();
            // Level data is only loaded when a level was already set on the component; -1 means
            // none.
            if (currentLevel >= 0)
            {
                LevelDataBase.initLevelData(levelPair.y, levelPair.x);
            }

            IsGamePause = false;
            State = GameState.During;
        }

        DontDestroyOnLoad(this.gameObject);

        // GameObject.Find returns null when no TutorialManager exists, and the GetComponent call
        // then throws; the empty catch leaves tutorialController null, which the check below logs.
        try
        {
            tutorialController = GameObject.Find("TutorialManager").GetComponent<TutorialController>();
        }
        catch { };

        if (tutorialController == null)
        {
            Debug.Log("failed to find tutorial controller on game manager");
        }
    }

    /// <summary>
    /// Direct scene load used when no FadeScene object exists. It clears per-level counts, reloads
    /// level data and opens the level scene for a valid chapter and level; otherwise it opens level
    /// select unless that scene is already active.
    /// </summary>
    void loadLevel()
    {
        if (MusicManager.Instance != null)
        {
            MusicManager.Instance.ChangeScene();
        }

        currentItemNumDic.Clear();
        taskItemNumDic.Clear();

        LevelDataBase.initLevelData(levelPair.y, levelPair.x);
        if (LevelDataBase.isValidLevelNo(currentChapter, currentLevel))
        {
            SceneManager.LoadScene("LEVEL_Combined");
            PauseHandler.GameResume();
            Debug.Log("going to load " + currentLevelNo);
        }
        else if (SceneManager.GetActiveScene().name != "LevelSelect")
        {
            SceneManager.LoadScene("LevelSelect");
        }
    }

    void Update()
    {
    }

    public void GamePause()
    {
        Debug.Log("Game pause");
        SoundManager.Instance.pauseAllTheSounds();
        IsGamePause = true;
        State = GameState.Paused;

        if (PausingGame != null)
        {
            PausingGame();
        }
    }

    public void GameResume()
    {
        Debug.Log("Game resume");
        SoundManager.Instance.unPauseAllTheSounds();
        IsGamePause = false;
        State = GameState.During;

        if (ResumingGame != null)
        {
            ResumingGame();
        }
    }

    /// <summary>
    /// Adds itemNum to the amount needed, so negative values reduce it; e.g. 3 needed plus -3
    /// reaches 0 and the entry is dropped, after which GetTaskItemNumByName returns 0. A new name
    /// is stored as given, even when itemNum is 0.
    /// </summary>
    public void UpdateTaskItemNumDic(string itemName, int itemNum)
    {
        if (taskItemNumDic.ContainsKey(itemName))
        {
            taskItemNumDic[itemName] += itemNum;
            if (taskItemNumDic[itemName] == 0)
            {
                taskItemNumDic.Remove(itemName);
            }
        }
        else
        {
            taskItemNumDic.Add(itemName, itemNum);
        }
    }

    public int GetTaskItemNumByName(string itemName)
    {
        if (taskItemNumDic.ContainsKey(itemName))
        {
            return taskItemNumDic[itemName];
        }
        return 0;
    }

    // itemNum: build resource item on item bar
    public void UpdateItemNumDic(string itemName, int itemNum, bool isInit)
    {
        // Replaces the item-bar count (x) but keeps the tile count (y); a new name starts with 0
        // on tiles.
        if (currentItemNumDic.ContainsKey(itemName))
        {
            currentItemNumDic[itemName] = new Vector2Int(itemNum, currentItemNumDic[itemName].y);
        }
        else
        {
            currentItemNumDic.Add(itemName, new Vector2Int(itemNum, 0));
        }
        // Passing isInit true keeps listeners from being notified for starting counts.
        if (OnUpdateItemNum != null && !isInit) { OnUpdateItemNum(itemName, itemNum); }
    }

    public void UpdateTileItemNumDic(string itemName, int itemNum)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            Debug.LogError("invalid item name: " + itemName + "!");
            return;
        }
        
        if (currentItemNumDic.ContainsKey(itemName))
        {
            // Adds itemNum to the tile count, e.g. y of 2 with itemNum -1 leaves 1, then checks
            // whether the item running out makes the tasks unreachable.
            int resultNum = currentItemNumDic[itemName].y + itemNum;
            currentItemNumDic[itemName] = new Vector2Int(currentItemNumDic[itemName].x, resultNum);

            DetermineWhetherResourcesAreUsedUp(itemName);
        }
        else
        {
            Debug.LogError("No " + itemName + "!");
        }
    }



    /// <summary>
    /// Sum of item-bar and tile counts; an unknown name counts as 0.
    /// </summary>
    public int CheckItemNum(string itemName)
    {
        if (currentItemNumDic.ContainsKey(itemName))
        {
            return currentItemNumDic[itemName].x + currentItemNumDic[itemName].y;
        }
        return 0;
    }



    /// <summary>
    /// Raises a NoResources failure when an item's total is zero or less and the tasks can no
    /// longer be met. It fails at once if the item is itself still needed by a task. Otherwise it
    /// checks items whose products are task items, or task items that eat this item.
    /// </summary>
    public void DetermineWhetherResourcesAreUsedUp(string itemName)
    {
        // Milk and egg updates are checked against the animals that produce them.
        if (itemName == "milk")
        {
            itemName = "cow";
        }
        if (itemName == "egg")
        {
            itemName = "chicken";
        }
        
        if (CheckItemNum(itemName) <= 0)
        {
            if (GetTaskItemNumByName(itemName) > 0)
            {
                UpdateFail(FailCondition.NoResources);//The energy for the task has run out
                return;
            }

            // Producer branch: only tasks whose item appears in this item's product list are
            // considered.
            if (ItemBase.getItemInfo(itemName).product != null)//"Some animal items produce new items, such as cattle"
            {
                foreach (var task in taskItemNumDic)
                {
                    var taskItemName = task.Key;
                    if (System.Array.IndexOf(ItemBase.getItemInfo(itemName).product, taskItemName) > -1)
                    {
                        foreach (var productItemName in ItemBase.getItemInfo(itemName).product)//Check all the item names it produces
                        {
                            // The level goes on if any one product already has at least the amount
                            // its task needs, judged by item-bar count only.
                            if (GetItemNumByName(productItemName) >= GetTaskItemNumByName(productItemName))
                            {
                                Debug.Log(itemName + " is used up, but " + productItemName + " are enough to deliver");
                                return; //A produced item is sufficient for delivery
                            }
                        }

                        UpdateFail(FailCondition.NoResources);//Not all of it was obtained
                        return;
                    }
                }
            }
            else//"Some competition with the task item directly, such as chicken"
            {
                foreach (var task in taskItemNumDic)
                {
                    // Eater branch: each task item whose eatItems include the used-up item is
                    // checked.
                    if (System.Array.IndexOf(ItemBase.getItemInfo(task.Key).eatItems, itemName) > -1)
                    {
                        // Here the full total of the task item, bar plus tiles, is compared with
                        // its needed amount.
                        if (CheckItemNum(task.Key) >= task.Value)
                        {
                            Debug.Log(itemName + " is used up, but " + task.Key + " are enough to deliver");
                            return; //The last item is used up, but the remainder is sufficient
                        }

                        //Enough to satisfy the case where our goal is met by eating other means
                        bool haveOtherFood = false;
                        // Looks for any other food of the task item with a positive total,
                        // skipping the task item's own entry.
                        foreach (var otherFood in currentItemNumDic)
                        {
                            if (otherFood.Key != task.Key)
                            {
                                var otherFoodName = otherFood.Key;//Check other options than just eating eggs
                                if (System.Array.IndexOf(ItemBase.getItemInfo(task.Key).eatItems, otherFoodName) > -1 && CheckItemNum(otherFoodName) > 0)
                                {
                                    haveOtherFood = true;
                                    Debug.Log("Although have no " + itemName + "," + task.Key + " have other food:" + otherFoodName);
                                }
                            }
                        }

                        if (haveOtherFood)
                        {
                            return;
                        }

                        UpdateFail(FailCondition.NoResources);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns only the item-bar count, unlike CheckItemNum, which adds tile counts.
    /// </summary>
    public int GetItemNumByName(string name)
    {
        if (currentItemNumDic.ContainsKey(name))
        {
            return currentItemNumDic[name].x;
        }
        return 0;
    }

    /// <summary>
    /// State is set to Ended before listeners run, so handlers already see the level as over.
    /// </summary>
    public void UpdateWin()
    {
        State = GameState.Ended;

        if (OnWin != null)
            OnWin();
    }

    public void UpdateFail(FailCondition failCondition)
    {
        Debug.Log("game over");
        State = GameState.Ended;

        if (OnFail != null)
            OnFail(failCondition);
    }

    /// <summary>
    /// Advances one level and rolls over to level 0 of the next chapter when the index runs past
    /// the chapter; e.g. with lastChapter 3, chapter 1 rolls to chapter 2, but from chapter 2 it
    /// returns to level select instead.
    /// </summary>
    public void GotoNextLevel()
    {
        State = GameState.During;
        currentLevel += 1;

        if (!LevelDataBase.isValidLevelNo(currentChapter, currentLevel))
        {
            if (currentChapter < LevelDataBase.lastChapter - 1)
            {
                currentChapter += 1;
                currentLevel = 0;
            }
            else
            {
                BackToLevelSelect();
                return;
            }
        }
        
        // Stores the new selection in PlayerPrefs under these keys before the scene loads.
        PlayerPrefs.SetInt("last selected level", levelPair.y);
        PlayerPrefs.SetInt("last selected chapter", levelPair.x);
        LevelDataBase.initLevelData(levelPair.y, levelPair.x);
        LoadSceneWithFade(1);
    }

    public void BackToLevelSelect()
    {
        State = GameState.Before;
        // Hands the level just left to LevelButtonManager before clearing currentLevel to -1,
        // which makes the scene load pick level select.
        LevelButtonManager.lastLevelSelected = currentLevel;
        currentLevel = -1;

        Debug.Log("current level: -1");
        MusicManager.Instance.ChangeScene();
        LoadSceneWithFade(1);
    }

    public void Replay()
    {
        State = GameState.During;
        LevelDataBase.initLevelData(levelPair.y, levelPair.x);
        LoadSceneWithFade(1);
    }

    private FadeScene fadeScene;
    private AsyncOperation async;
    private bool isFadeSceneFinish = false;

    /// <summary>
    /// Fades over duration seconds while the next scene loads asynchronously; SetFadeSceneFinish is
    /// scheduled for the same duration so activation waits for the fade.
    /// </summary>
    private void LoadSceneWithFade(float duration)
    {
        if (GameObject.Find("FadeScene"))
        {
            fadeScene = GameObject.Find("FadeScene").GetComponent<FadeScene>();
            fadeScene.Fade(1, duration);
            MusicManager.Instance.ChangeScene();
            // Counts are cleared here because loadLevel, which also clears them, is not called on
            // this path.
            currentItemNumDic.Clear();
            taskItemNumDic.Clear();
            StartCoroutine("LoadScene");
            Invoke("SetFadeSceneFinish", duration);
        }
        else
            loadLevel();
    }
    /// <summary>
    /// Picks the target scene from the current chapter and level and holds activation until
    /// isFadeSceneFinish is set, then resets the flag so the next load waits again.
    /// </summary>
    IEnumerator LoadScene()
    {
        if (LevelDataBase.isValidLevelNo(currentChapter, currentLevel))
        {
            async = SceneManager.LoadSceneAsync("LEVEL_Combined");
            PauseHandler.GameResume();
        }
        else if (SceneManager.GetActiveScene().name != "LevelSelect")
        {
            async = SceneManager.LoadSceneAsync("LevelSelect");
        }
        // With activation off, isDone stays false until activation is allowed, so the loop keeps
        // yielding each frame.
        async.allowSceneActivation = false;
        while (!async.isDone)
        {
            if (isFadeSceneFinish)//once the fade has finished, allow the loaded scene to activate
            {
                async.allowSceneActivation = true;
                isFadeSceneFinish = false;
            }
            yield return null;
        }
    }

    private void SetFadeSceneFinish()
    {
        isFadeSceneFinish = true;
    }

    /// <summary>
    /// Editor context-menu command that logs an ID from LevelDataBase.generateID.
    /// </summary>
    [ContextMenu("PrintID")]
    void PrintID()
    {
        Debug.Log(LevelDataBase.generateID());
    }
}
