/*
 * Runs a level editor scene. It loads one level from LevelDataBase, builds a grid of tile objects
 * under the "Map" object, and copies the level's actions, starting resources, client orders, time
 * limit, seasons and durations into UI controls. UI callbacks and touch input edit working copies
 * of that data: tileDatas, resourceDic, clientDataDic, actions and the scalar fields. Output turns
 * those copies into a dictionary and writes it over the current level's entry in the "levels" JSON
 * file. InitEditor must run first, because it creates the dictionaries and arrays that every
 * handler reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using MiniJSON;

public class EditorManager : MonoBehaviour {

    /// <summary>
    /// Prefabs loaded in Awake. GenerateInitMap and ChangeTileType clone them for each cell.
    /// </summary>
    GameObject grassTile;
    GameObject poolTile;
    GameObject rockTile;
    GameObject grassTile2;

    Transform tileContainer;
    /// <summary>
    /// Tile components built by GenerateInitMap, indexed [row, col]. A cell is null when its type
    /// is not Rock, Pool or Grass.
    /// </summary>
    RawTile[,] tileArray;


    public int CurrentRow;
    public int CurrentCol;

    
    //编辑工具

    RawTile currentRawTile;

    /// <summary>
    /// Latches while a single touch is held, so Update acts only once per tap.
    /// </summary>
    bool isTouch;
    public Text textUI;

    public Dropdown dropdownTileType;
    public Text textPoo;
    public Slider sliderPoo;

    /// <summary>
    /// Action toggles matched to action strings by their GameObject name. ChangeActionSlots uses
    /// index 0 for the shovel and index 1 for the other action.
    /// </summary>
    public Toggle[] toggleActions;
    /// <summary>
    /// Each resource toggle is named after its resource and has an InputField as child 2.
    /// </summary>
    public Toggle[] toggleRecourses;
    /// <summary>
    /// Starting resources by name. Toggles and their input fields edit it, and UpdateRecourse turns
    /// it into resourcelist.
    /// </summary>
    Dictionary<string, int> resourceDic;


    public GameObject ClientPanel;
    public GameObject ItemInfo;
    public GameObject ClientRoot;
    /// <summary>
    /// Client panels in client-index order. Entry i is the panel whose buttons act on clientDataDic
    /// key i.
    /// </summary>
    GameObject[] clientpanels;
    /// <summary>
    /// Orders for each client, keyed by client index 0..n-1 and then by resource name. Clients are
    /// added and removed only at the end, which keeps the keys contiguous for UpdateClientData.
    /// </summary>
    Dictionary<int, Dictionary<string, int>> clientDataDic;


    
    public InputField input_timelimit;
    public InputField input_seasons;
    public InputField input_durations;
    public InputField input_levelName;

    /// <summary>
    /// Four corner transforms. Awake scales them by screen width.
    /// </summary>
    public Transform rd;
    public Transform ru;
    public Transform lu;
    public Transform ld;

    string levelName;
    /// <summary>
    /// Working copy of the map layout, [row, col]. Output serializes this array, not the tile
    /// objects.
    /// </summary>
    TileData[,] tileDatas;
    string[] actions;
    Resource[] resourcelist;
    ClientData[] allClients;
    float timeLimit;
    Season[] seasons;
    float[] durations;
    /// <summary>
    /// Set from the name input field and written by Output. levelName above is only read from the
    /// database in InitEditor.
    /// </summary>
    string levelname;
    //Init Map
    void Awake()
    {
        //初始化资源

        grassTile = Resources.Load("Prefabs/Tiles/grassEditor") as GameObject;
        grassTile2 = Resources.Load("Prefabs/Tiles/grass2Editor") as GameObject;

        poolTile = Resources.Load("Prefabs/Tiles/poolEditor") as GameObject;

        rockTile = Resources.Load("Prefabs/Tiles/rockEditor") as GameObject;

        // DestroyImmediate with true is allowed to remove components from loaded assets.
        // Afterwards, tiles cloned from these prefabs carry no TileController.
        DestroyImmediate(grassTile.GetComponent<TileController>(), true);
        DestroyImmediate(grassTile2.GetComponent<TileController>(), true);
        DestroyImmediate(poolTile.GetComponent<TileController>(), true);
        DestroyImmediate(rockTile.GetComponent<TileController>(), true);

        grassTile.transform.Find("Action_Status").gameObject.SetActive(false);
        grassTile2.transform.Find("Action_Status").gameObject.SetActive(false);
        poolTile.transform.Find("Action_Status").gameObject.SetActive(false);
        rockTile.transform.Find("Action_Status").gameObject.SetActive(false);
        
        // Needs a scene object named "Map". Every tile is parented here, and CleanMap clears it.
        tileContainer = GameObject.Find("Map").transform;
        
        InitEditor();

        // Scale relative to a 606-pixel-wide reference. For example, a 1212-pixel-wide screen
        // gives 2.0.
        float screenRatio = Screen.width *1.0f / 606;
        ru.localScale = screenRatio * Vector3.one;
        rd.localScale = screenRatio * Vector3.one;
        lu.localScale = screenRatio * Vector3.one;
        ld.localScale = screenRatio * Vector3.one;
    }

    /// <summary>
    ///关卡参数的响应事件
    /// </summary>
    /// <param name="str"></param>
    public void OnTimelimitChange(string str)
    {
        // An empty field keeps the time limit; a fraction is kept as typed.
        if (string.IsNullOrEmpty(str))
        {
            return;
        }
        // Text that is not a number makes Convert.ToSingle throw, and the previous limit stays.
        timeLimit = Convert.ToSingle(str);
    }

    public void OnSeasonsChange(string str)
    {
        if (string.IsNullOrEmpty(str))
        {            
            return;
        }

        string[] seasonStr;
        // A comma at position 0 falls through to the single-value branch, where Convert.ToInt32
        // then fails on the whole string.
        if (str.IndexOf(",") >0)
        {
            seasonStr= MapManager.DivideStr(str, ',');
        }
        else{
            seasonStr=new string[1];
            seasonStr[0]=str;
        }
       
        seasons = new Season[seasonStr.Length];
        for (int i = 0; i < seasonStr.Length; i++)
        {
            // For example, "1,3" becomes two seasons cast from 1 and 3.
            seasons[i] = (Season)Convert.ToInt32(seasonStr[i]);
        }
    }

    public void OnDurationsChange(string str)
    {
        // At least one comma is required. A lone value such as "30" is only logged, and durations
        // is left unchanged.
        if (str.IndexOf(",")<0)
        {
            Debug.Log(str+" is invaild durations");
            return;
        }
        string[] d = MapManager.DivideStr(str, ',');
        durations = new float[d.Length];
        for (int i = 0; i < d.Length; i++)
        {
            // For example, "10,20.5" gives durations {10, 20.5}. float.Parse uses the current
            // culture's decimal separator.
            durations[i] = float.Parse(d[i]);
        }
    }

    public void OnLevelNameChange(string str)
    {
        if (str == "" || str == null)
        {
            return;
        }
        levelname = str;
    }

    /// <summary>
    /// stype[] 转 string类型
    /// </summary>
    public string CastArrayToString(Season[] seasons)
    {
        // Appends "value," for each season and then trims the last comma. For example, {1,3} gives
        // "1,3," and then "1,3". An empty array makes Substring throw, because the length becomes
        // -1.
        string ls = "";
        foreach (Season var in seasons)
        {
            ls += (int)var + ",";
        }
        ls = ls.Substring(0, ls.Length - 1);
        return ls;
    }

    /// <summary>
    /// float[] 转 String
    /// </summary>
    public string CastArrayToString(float[] durations)
    {
        // Same trailing-comma trim as the Season overload. For example, {10, 20.5} gives
        // "10,20.5".
        string ld = "";
        foreach (float var in durations)
        {
            ld = ld + var + ",";
        }
        ld = ld.Substring(0, ld.Length - 1);
        return ld;
    }

    //UI方法
    public void OnToggleClick(Toggle toggle, bool value)
    {
        if (value)
        {
            // Turning a toggle on registers the resource with 0. The field then shows that 0 until
            // onEndEdit stores a typed amount.
            AddResourceContent(toggle.name, 0);
            toggle.transform.GetChild(2).GetComponent<InputField>().interactable = true;
            toggle.transform.GetChild(2).GetComponent<InputField>().text = resourceDic[toggle.name].ToString();
        }
        else
        {
            // Turning a toggle off removes the resource entirely and locks its field.
            DeleteResourceContent(toggle.name);
            toggle.transform.GetChild(2).GetComponent<InputField>().text = "";
            toggle.transform.GetChild(2).GetComponent<InputField>().interactable = false;            

        }
    }

    /// <summary>
    /// 将Resource[] resourcelist中的内容生成顾客订单栏目
    /// </summary>
    public void InitResourceList()
    {
        // Resets the client order dictionary here. InitClientPanel adds to it and must run after
        // this.
        clientDataDic = new Dictionary<int, Dictionary<string, int>>();
        for (int i = 0; i < resourcelist.Length; i++)
        {
            foreach (Toggle toggle in toggleRecourses)
            {
                if (toggle.name == resourcelist[i].name)
                {
                    // If the toggle was off, setting isOn fires OnToggleClick, which stores 0. The
                    // next line then overwrites it with the loaded amount.
                    toggle.isOn = true;
                    AddResourceContent(resourcelist[i].name, resourcelist[i].num);
                    toggle.transform.GetChild(2).GetComponent<InputField>().text = resourcelist[i].num.ToString();
                    toggle.transform.GetChild(2).GetComponent<InputField>().interactable = true;
                }
            }
        }
    }

    /// <summary>
    /// 清空客户panel
    /// </summary>
    public void CleanClientPanel()
    {
        // Removes the last client each pass until clientpanels is empty. DeleteClientTask returns
        // at once when there is nothing left.
        do
        {
            DeleteClientTask();
        }
        while (clientpanels.Length != 0);
    }

    /// <summary>
    /// 根据关卡数据更新客户端panel
    /// </summary>
    public void InitClientPanel()
    {
        // The root width starts at 30 and grows by 280 for each client. For example, three clients
        // give 870.
        float width = 30.0f;
        clientpanels = new GameObject[allClients.Length];
        for(int i = 0; i < allClients.Length; i++)
        {
            clientpanels[i] = new GameObject();
            clientpanels[i] = Instantiate(ClientPanel, ClientRoot.transform);
            clientpanels[i].transform.Find("Text").GetComponent<Text>().text = i.ToString();
            clientpanels[i].name = i.ToString();
            width += 280;

            Dictionary<string, int> dic = new Dictionary<string, int>();
            // Key i must not exist yet, which holds because InitResourceList cleared the
            // dictionary.
            clientDataDic.Add(i, dic);

            ClientRoot.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

            for(int j = 0; j < allClients[i].orders.Length; j++)
            {
                GameObject tempTask = Instantiate(ItemInfo, clientpanels[i].transform.Find("list"));
                tempTask.GetComponent<Text>().text = allClients[i].orders[j].name + ":" + allClients[i].orders[j].num;
                // A client with two orders of the same name makes Dictionary.Add throw here.
                dic.Add(allClients[i].orders[j].name, allClients[i].orders[j].num);
                tempTask.name = allClients[i].orders[j].name;
            }

            // Copies the loop variable so each button's lambda keeps its own client index rather
            // than the final value of i.
            int clientIndex = i;
            clientpanels[i].transform.Find("Image").Find("ButtonAdd").GetComponent<Button>().onClick.AddListener(()=> { UpdateClientItem(clientIndex); });
            clientpanels[i].transform.Find("Image").Find("ButtonDel").GetComponent<Button>().onClick.AddListener(() => { DeleteClientItem(clientIndex); });
        }
    }

    /// <summary>
    /// 根据面板数据更新关卡数据
    /// </summary>
    public void UpdateClientData()
    {
        // Assumes the keys are exactly 0..Count-1, which adding and removing clients only at the
        // end keeps true.
        int clientCount = clientDataDic.Count;
        ClientData[] res = new ClientData[clientCount];
        for (int i = 0; i < clientCount; i++)
        {
            int orderCount = clientDataDic[i].Count;
            res[i] = new ClientData();
            res[i].orders = new Resource[orderCount];
            String[] dicKeys = clientDataDic[i].Keys.ToArray();
            for (int j = 0; j < orderCount; j++)
            {
                res[i].orders[j] = new Resource();
                res[i].orders[j].name = dicKeys[j];
                res[i].orders[j].num = clientDataDic[i][dicKeys[j]];
            }
        }
        // Replaces allClients, which Output serializes, with the state of the panels.
        allClients = res;  
    }

    /// <summary>
    /// 更新指定顾客需求
    /// </summary>
    /// <param name="i">顾客编号</param>
    public void UpdateClientItem(int i)
    {
        GameObject clientTask = clientpanels[i];
        Dropdown dropdown = clientTask.GetComponentInChildren<Dropdown>();
        // The selected dropdown label is the resource name. The amount comes from the InputField
        // under the dropdown, and empty text makes Convert.ToInt32 throw.
        String key = dropdown.options[dropdown.value].text;
        int value = Convert.ToInt32(dropdown.transform.GetComponentInChildren<InputField>().text);
        
        GameObject itemList = clientTask.transform.Find("list").gameObject;
        Dictionary<string, int> dic = clientDataDic[i];
        if (dic.ContainsKey(key))
        {
            // Adds the typed amount to an existing order and clamps it at zero. For example, 3
            // plus -5 gives -2, which becomes 0. The row label is found by the resource name.
            dic[key] += value;
            if (dic[key] < 0) dic[key] = 0;
            itemList.transform.Find(key).GetComponent<Text>().text = key + ":" + dic[key];
        }
        else
        {
            // A new resource gets a list row named after the resource, so later updates and
            // deletes can find it by name.
            GameObject tempTask = Instantiate(ItemInfo, clientpanels[i].transform.Find("list"));
            tempTask.GetComponent<Text>().text = key + ":" + value;
            tempTask.name = key;
            dic.Add(key, value);
        }
    }

    /// <summary>
    /// 删除指定顾客的一条需求
    /// </summary>
    /// <param name="i">顾客编号</param>
    public void DeleteClientItem(int i)
    {
        Transform itemList = clientpanels[i].transform.Find("list");
        int childCount = itemList.childCount;
        // A client without orders has nothing to delete.
        if (childCount == 0)
        {
            return;
        }
        // Deletes the most recently added row, the last child of the list, and its order entry.
        String key = itemList.GetChild(childCount - 1).name;
        Dictionary<string, int> dic = clientDataDic[i];
        if (dic.ContainsKey(key))
        {
            dic.Remove(key);
            // Destroy is deferred to the end of the frame, so the row still counts in childCount
            // until then.
            Destroy(itemList.transform.Find(key).gameObject);
        }
        else
        {
            Debug.Log("???");
        }
    }

    /// <summary>
    /// 增加一个顾客
    /// </summary>
    public void AddClientTask()
    {
        GameObject clientTask = Instantiate(ClientPanel, ClientRoot.transform);
        // The new panel is the last child, so its index is childCount - 1. This assumes ClientRoot
        // holds only client panels.
        clientTask.name =(ClientRoot.transform.childCount - 1).ToString();
        // Grows clientpanels by one, copying the old entries and putting the new panel last.
        GameObject[] tempclientpanels = clientpanels;
        clientpanels = new GameObject[ClientRoot.transform.childCount];
        for(int i = 0; i < ClientRoot.transform.childCount - 1; i++)
        {
            clientpanels[i] = tempclientpanels[i];
        }
        clientpanels[ClientRoot.transform.childCount - 1] = clientTask;
        float width = ClientRoot.GetComponent<RectTransform>().rect.width + 280;
        ClientRoot.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);

        Dictionary<string, int> dic = new Dictionary<string, int>();
        // Adds an empty order dictionary under the new index, extending the 0..n-1 key range.
        clientDataDic.Add(ClientRoot.transform.childCount - 1, dic);
        clientTask.transform.Find("Text").GetComponent<Text>().text = (ClientRoot.transform.childCount - 1).ToString();
        // Copied into a local so both button lambdas capture this client's index.
        int index = ClientRoot.transform.childCount - 1;
        clientTask.transform.Find("Image").Find("ButtonAdd").GetComponent<Button>().onClick.AddListener(() => { UpdateClientItem(index); });
        clientTask.transform.Find("Image").Find("ButtonDel").GetComponent<Button>().onClick.AddListener(() => { DeleteClientItem(index); });
    }
    /// <summary>
    /// 删除最近一个顾客
    /// </summary>
    public void DeleteClientTask()
    {
        // Removes only the last client: it shrinks the array, destroys the panel, narrows the root
        // by 280 and drops dictionary key n-1.
        int childCount = clientpanels.Length;
        if (childCount <= 0) return;
        GameObject[] tempclientpanels = new GameObject[childCount - 1];
        for (int i = 0; i < childCount - 1; i++)
        {
            tempclientpanels[i] = clientpanels[i];
        }
        Destroy(clientpanels[childCount - 1]);
        clientpanels = tempclientpanels;
        float width = ClientRoot.GetComponent<RectTransform>().rect.width - 280;
        ClientRoot.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        clientDataDic.Remove(childCount - 1);
    }

    /// <summary>
    /// Resource列表增加一条内容
    /// </summary>
    public void AddResourceContent(string name,int num)
    {
        // Works as an upsert: an existing name gets the new amount instead of a duplicate-key
        // error.
        if (resourceDic.ContainsKey(name))
        {
            resourceDic[name] = num;
            return;
        }
        resourceDic.Add(name, num);
    }
    /// <summary>
    /// Resource列表删除一条内容
    /// </summary>
    public void DeleteResourceContent( string name)
    {
        // Removing a name that is not present does nothing.
        if (resourceDic.ContainsKey(name))
        {
            resourceDic.Remove(name);
        }

    }

    /// <summary>
    /// 将字典中数据更新resourcelist
    /// </summary>
    public void UpdateRecourse()
    {
        // Rebuilds resourcelist from resourceDic. Output reads resourcelist as it was last built
        // here or as loaded in InitEditor.
        Resource[] res = new Resource[resourceDic.Count];
        String[] keys = resourceDic.Keys.ToArray();
        for (int i = 0; i < keys.Length; i++)
        {
            res[i] = new Resource();
            res[i].name = keys[i];
            res[i].num = resourceDic[keys[i]];
        }
        resourcelist = res;
    }

   

    /// <summary>
    /// 编辑器初始化
    /// </summary>
    public void InitEditor()
    {
        // Reloads the database and selects the current level before any getter below is used.
        LevelDataBase.initDataBase();
        LevelDataBase.initLevelData(GameManager.Instance.currentLevel, GameManager.Instance.currentChapter);
        //读取关卡名
        levelName = LevelDataBase.getLevelName();
        //读取地形
        tileDatas = LevelDataBase.getTileLayout();
        // Builds tile objects from tileDatas, so tileDatas must be loaded first.
        tileArray = GenerateInitMap();
        //重置触摸状态
        isTouch = false;
        //关闭地块编辑工具
        sliderPoo.enabled = false;
        

        //初始化关卡资源dic与UI
        resourceDic=new Dictionary<string, int>();
        actions = LevelDataBase.getActions();
        foreach(Toggle toggle in toggleActions){
            // An action toggle is on only if its name appears in the level's action list.
            if (Array.IndexOf(actions, toggle.name) > -1)
            {
                toggle.isOn = true;
            }
            else
            {
                toggle.isOn = false;
            }
        }
        foreach(Toggle toggle in toggleRecourses)
        {
            // Each toggle captures itself, so the listener passes the toggle that changed.
            toggle.onValueChanged.AddListener((value)=> { OnToggleClick(toggle, value); });
            // The amount typed in the toggle's field (child 2) is the resource's starting number.
            toggle.transform.GetChild(2).GetComponent<InputField>().onEndEdit.AddListener((str) => { AddResourceContent(toggle.name, Convert.ToInt32(str)); });
        }
        // Loaded after the listeners are attached, so InitResourceList's isOn changes run through
        // OnToggleClick.
        resourcelist = LevelDataBase.getInitResources();
        //设定UI
        InitResourceList();

        //初始化客户端数据
        allClients = LevelDataBase.getClientDatas();
        //初始化Panel
        InitClientPanel();


        timeLimit = LevelDataBase.getTimeLimit();
        input_timelimit.text = timeLimit.ToString();
        levelname = LevelDataBase.getLevelName();
        input_levelName.text = levelname;

        seasons = LevelDataBase.getSeasons();
        // A single season equal to 0 leaves the field as it is. Any other list is shown
        // comma-joined.
        if (seasons.Length != 1 || seasons[0] != 0)
        {
            input_seasons.text = CastArrayToString(seasons);
        }

        durations = LevelDataBase.getDurations();
        // An empty durations array makes CastArrayToString throw here.
        input_durations.text = CastArrayToString(durations);

        input_timelimit.onEndEdit.AddListener((str)=>{ OnTimelimitChange(str); });
        input_seasons.onEndEdit.AddListener((str) => { OnSeasonsChange(str); });
        input_durations.onEndEdit.AddListener((str) => { OnDurationsChange(str); });
        input_levelName.onEndEdit.AddListener((str)=>{ OnLevelNameChange(str); });



    }

    /// <summary>
    ///重置编辑器数据 根据关键字生成地图 设定需求道具
    /// </summary>
    public void RestartEditor()
    {
        // Panels are cleared first, while clientpanels still describes the old level. InitEditor
        // then rebuilds everything.
        CleanClientPanel();       
        CleanMap();
        InitEditor();
    }
    private Transform GetTileTransform(int r, int c)
    {
        if (tileArray == null) return null;
        // Returns null for out-of-range indices, for empty cells and before the grid exists.
        if (r >= 0 && r < tileArray.GetLength(0) && c >= 0 && c < tileArray.GetLength(1) && tileArray[r, c] != null)
        {
            return tileArray[r, c].transform;
        }
        return null;
    }
    private RawTile[,] GenerateInitMap()
    {


        int rowCount = tileDatas.GetLength(0);
        int colCount = tileDatas.GetLength(1);

        RawTile[,] tArray = new RawTile[rowCount, colCount];
        //原地图长宽
        float len = -1.1f + colCount / 2.0f + 0.3f;
        // Rows follow the same pattern along z: z = rowCount/2 - 0.7 - i. For example, four rows
        // run from 1.3 to -1.7.
        float wid = -1f + rowCount / 2.0f + 0.3f;

        for (int i = 0; i < rowCount; i++)
        {
            for (int j = 0; j < colCount; j++)
            {
                Vector3 tilePos = new Vector3(len - j, 0, wid - i);
                GameObject tile;
                TileType type = tileDatas[i, j].type;
                if (type == TileType.Rock)
                {
                    tile = rockTile;
                }
                else if (type == TileType.Pool)
                {
                    tile = poolTile;
                }
                else if (type == TileType.Grass)
                {
                    tile = grassTile;
                }
                else
                {
                    // Any other tile type leaves the cell empty, with no object.
                    tArray[i, j] = null;
                    continue;
                }
                GameObject obj = Instantiate(tile, tilePos, Quaternion.identity, tileContainer);
                // The "row,col,type" name is parsed back into indices by ChangeTileType and
                // OnSliderValueChange.
                obj.name = GetName(i, j, type);
                obj.AddComponent<RawTile>();
                tArray[i, j] = obj.GetComponent<RawTile>();
                // Tiles start with their mesh hidden. Selecting a tile in Update shows it.
                obj.GetComponent<RawTile>().DisableMeshRenderer();
                tArray[i, j].Row = i;
                tArray[i, j].Col = j;
                tArray[i, j].GetTileType = type;
                tArray[i, j].pooLevel = tileDatas[i,j].pooLevel;

            }
        }
        return tArray;
    }

    public void ChangeRow(bool add)
    {

        int rowCount = tileDatas.GetLength(0);
        int colCount = tileDatas.GetLength(1);
        //更新地图
        TileData[,] tArray = add ? new TileData[rowCount + 1, colCount] : new TileData[rowCount - 1, colCount];
        
        // When removing, only the first rowCount - 1 rows are copied, so the last row is dropped.
        for (int i = 0; i < (add ? rowCount : rowCount - 1); i++)
        {
            for (int j = 0; j < colCount; j++)
            {
                tArray[i,j] = tileDatas[i,j];
            }
        }
        if (add)
        {
            for (int j = 0; j < colCount; j++)
            {
                // New cells default to Grass with pooLevel 1.
                tArray[rowCount,j] = new TileData();
                tArray[rowCount, j].type = TileType.Grass;
                tArray[rowCount, j].pooLevel = 1;
            }
        }
        // The layout is changed first and the objects redrawn from it afterwards, so tileDatas is
        // what Output sees.
        tileDatas = tArray;
        //重绘地图
        CleanMap();
        GenerateInitMap();
    }
    public void ChangeCol(bool add)
    {
        // Same as ChangeRow, but for the last column: removing drops it, and adding appends a
        // Grass column with pooLevel 1.
        int rowCount = tileDatas.GetLength(0);
        int colCount = tileDatas.GetLength(1);
        TileData[,] tArray = add ? new TileData[rowCount, colCount + 1] : new TileData[rowCount, colCount - 1];
        for (int i = 0; i < rowCount; i++)
        {
            for (int j = 0; j < (add ? colCount : colCount - 1); j++)
            {
                tArray[i, j] = tileDatas[i, j];
            }
        }
        if (add)
        {
            for (int i = 0; i < rowCount; i++)
            {
                tArray[i, colCount] = new TileData();
                tArray[i, colCount].type = TileType.Grass;
                tArray[i, colCount].pooLevel = 1;
            }
        }
        tileDatas = tArray;
        //重绘地图
        CleanMap();
        GenerateInitMap();
    }

    public void ChangeActionSlots(bool isShovel)
    {
        // Index 0 is the shovel toggle and index 1 the other action. The actions list follows the
        // toggle's current state.
        int num = isShovel ? 0 : 1;
        if (!toggleActions[num].isOn)
        {
            actions= DeleteString(actions, toggleActions[num].name);
        }
        else
        {
            actions = AddString(actions, toggleActions[num].name);
        }
    }

    /// <summary>
    /// delete "key" in the string[] "list" return a new list
    /// </summary>
    public string[] DeleteString(string[] list, string key)
    {
        // Removes every occurrence of key and returns a new array. Keeps the order of the
        // remaining items.
        List<string> res=new List<string>();
        foreach(string var in list)
        {
            if (var != key)
            {
                res.Add(var);
            }
        }
        return res.ToArray();
    }
    /// <summary>
    /// add "key" in the string[] "list" return a new list
    /// </summary>
    public string[] AddString(string[] list, string key)
    {
        // Returns the same array when key is already present, so adding never creates duplicates.
        if (list.Contains(key))
            return list;
        List<string> res = new List<string>();
        foreach (string var in list)
        {           
            res.Add(var);
        }
        res.Add(key);
        return res.ToArray();
    }

    public void ChangeTileType(TileType type)
    {
        // Choosing the tile's current type does nothing.
        if (currentRawTile.GetTileType == type)
        {
            return;
        }
        GameObject obj;

        //获取position
        Vector3 objPos = currentRawTile.transform.position;
        //获取位置索引
        int i, j;
        // The name is "row,col,type" from GetName; the part before the last comma is "row,col".
        MapManager.TryParseRowAndCol(currentRawTile.name.Substring(0, currentRawTile.name.LastIndexOf(',')), out i, out j,',');

        // Types other than Rock and Pool get the grass prefab, while tileDatas stores the type
        // that was passed in.
        if (type == TileType.Rock)
        {
            obj = rockTile;
        }
        else if(type==TileType.Pool){
            obj = poolTile;
        }
        else
        {
            obj = grassTile;
        }
        // The tile data is replaced with the new type but keeps the old pooLevel. The old object
        // is then swapped for a fresh clone at the same position.
        RawTile oldTile = currentRawTile;       
        currentRawTile = null;
        tileDatas[i, j] = new TileData();
        tileDatas[i, j].type = type;
        tileDatas[i, j].pooLevel = oldTile.pooLevel;
        Destroy(oldTile.gameObject);
        GameObject newTile = Instantiate(obj,objPos, Quaternion.identity, tileContainer);
        newTile.name = GetName(i, j, type);
        newTile.AddComponent<RawTile>();
        currentRawTile = newTile.GetComponent<RawTile>();
        currentRawTile.pooLevel = tileDatas[i,j].pooLevel;
        currentRawTile.GetTileType=type;
        // The replacement stays selected, so its mesh is shown.
        currentRawTile.EnableMeshRenderer();

    }


    /// <summary>
    /// 清空地图，并且关闭地块编辑工具
    /// </summary>
    public void CleanMap()
    {
        currentRawTile = null;
        sliderPoo.enabled = false;
        // Walks children from last to first while destroying them. Destroy takes effect at frame
        // end.
        for (int i = tileContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(tileContainer.GetChild(i).gameObject);
        }
    }

    //获取对象
    private string GetName(int i, int j, TileType type)
    {
        return i.ToString() + "," + j.ToString() + "," + type.ToString();
    }

    //检测输入
    private void Update()
    {
        // Only a single, ongoing touch is handled. Lifting the finger or a second touch resets the
        // latch.
        if (Input.touchCount != 1 || Input.GetTouch(0).phase == TouchPhase.Ended)
        {
            isTouch = false;
            return;
        }
        transform.position = Input.GetTouch(0).position;
        int fingerId = Input.GetTouch(0).fingerId;
        // Touches over UI are ignored, so taps on panels don't select tiles.
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(fingerId))
        {
            Debug.Log("touch ui");
            return;
        }

        RaycastHit[] hitInfos = Physics.RaycastAll(Camera.main.ScreenPointToRay(transform.position), Mathf.Infinity);
        if (hitInfos.Length == 0) return;
        // The first hit is treated as the tile. Hits on objects without RawTile leave
        // currentRawTile null.
        RaycastHit hit = hitInfos[0];
        if (!isTouch)
        {
            isTouch = true;
            // Taps alternate: a tap with a tile selected only deselects it, and the next tap
            // selects.
            if (currentRawTile != null)
            {
                currentRawTile.DisableMeshRenderer();
                currentRawTile = null;
                textUI.text = "当前选择的Tile：null";
                sliderPoo.enabled = false;

            }
            else
            {
                currentRawTile = hit.transform.GetComponent<RawTile>();
                currentRawTile.EnableMeshRenderer();
                textUI.text = "当前选择的Tile：" + currentRawTile.name;
                // Dropdown value 3 means keep the type. Any other value v applies TileType v + 1,
                // so value 0 gives TileType 1.
                if (dropdownTileType.value != 3)
                {
                    ChangeTileType((TileType)(dropdownTileType.value + 1));
                }
                sliderPoo.enabled = true;
                // The slider works in tenths: pooLevel 0.5 shows as 5.
                sliderPoo.value = currentRawTile.pooLevel * 10;
                
            }
        }
    }
    /// <summary>
    /// 修改地形类型
    /// </summary>
    public void OnChangeTileTypeValue()
    {
        if (currentRawTile != null && dropdownTileType.value != 3)
        {
            ChangeTileType((TileType)(dropdownTileType.value + 1));
        }
        
    } 

    public void OnSliderValueChange()
    {
        // Converts back from the slider's scale, so 5 gives 0.5. Writes to both the tile and
        // tileDatas so Output saves it.
        textPoo.text = "PooLevel:" + sliderPoo.value / 10.0f;
        currentRawTile.pooLevel = sliderPoo.value / 10.0f;
        int i, j;
        MapManager.TryParseRowAndCol(currentRawTile.name.Substring(0, currentRawTile.name.LastIndexOf(',')), out i, out j, ',');
        tileDatas[i, j].pooLevel = currentRawTile.pooLevel;
    }

    public void ReLoadScene()
    {
        // Saves before replaying, so the reloaded level uses the edits.
        Output();
        GameManager.Instance.Replay();
    }

    /// <summary>
    /// 输出json
    /// </summary>
    public void Output()
    {
        // Copies the client panels into allClients before serializing. resourcelist is used as it
        // stands.
        UpdateClientData();
        string jsonStr = LevelDataBase.LoadFile("levels");
        Dictionary<string, object> level = (Dictionary<string, object>)Json.Deserialize(jsonStr);
        // The entry key comes from levelPair, and only that entry in the parsed "levels" file is
        // replaced.
        string key = LevelDataBase.getLevelID(GameManager.Instance.levelPair.x, GameManager.Instance.levelPair.y);
        Dictionary<string, object> levelData = new Dictionary<string, object>();

        //levelname
        levelData.Add("levelName",levelname);
        //layout
        List<object> tiletype = new List<object>();
        List<object> pooleveltype = new List<object>();
        //init layout
        for (int i = 0; i < tileDatas.GetLength(0); i++)
        {
            List<object> ttp = new List<object>();
            List<object> pltp = new List<object>();
            for (int j = 0; j < tileDatas.GetLength(1); j++)
            {
                ttp.Add((int)tileDatas[i,j].type);
                pltp.Add(tileDatas[i, j].pooLevel);
            }
            tiletype.Add(ttp);
            pooleveltype.Add(pltp);
        }
        levelData.Add("layout", tiletype);
        levelData.Add("pooLevel", pooleveltype);

        //action
        List<object> listAction = new List<object>();
        for(int i = 0; i < actions.Length; i++)
        {
            listAction.Add(actions[i]);
        }
        levelData.Add("listAction", listAction);

        List<object> listContent = new List<object>();
        List<object> itemNum = new List<object>();
        for(int i = 0; i < resourcelist.Length; i++)
        {
            listContent.Add(resourcelist[i].name);
            itemNum.Add(resourcelist[i].num);
        }
        levelData.Add("listContent", listContent);
        levelData.Add("itemNum", itemNum);

        List<object> clients = new List<object>();
        // Each client becomes an object with parallel "nameList" and "itemNum" arrays.
        for(int i = 0; i < allClients.Length; i++)
        {
            Dictionary<string, object> orders = new Dictionary<string, object>();
            Resource[] clientOrders = allClients[i].orders;
            List<object> nameList = new List<object>();
            List<object> numList = new List<object>();
            for (int j = 0; j < clientOrders.Length; j++)
            {
                nameList.Add(clientOrders[j].name);
                numList.Add(clientOrders[j].num);
            }
            orders.Add("nameList", nameList);
            orders.Add("itemNum", numList);

            clients.Add(orders);
        }
        levelData.Add("clients", clients);
        levelData.Add("timeLimit", timeLimit);
        // The "seasons" key is written only when the season count is not exactly one.
        if (seasons.Length != 1)
        {
            Debug.Log(seasons.Length+":"+seasons);
            List<object> seasonList = new List<object>();
            for (int i = 0; i < seasons.Length; i++)
            {
                seasonList.Add((int)seasons[i]);
            }
            levelData.Add("seasons", seasonList);

        }
        // The "durations" key is left out when there are no durations.
        if(durations.Length != 0)
        {
            List<object> durationsList = new List<object>();
            for (int i = 0; i < durations.Length; i++)
            {
                durationsList.Add(durations[i]);
            }
            levelData.Add("durations", durationsList);
        }

        level[key] = levelData;

        string json_str = Json.Serialize(level);
        LevelDataBase.SaveFile("levels", json_str);
        // Reloads the database so later reads see the file that was just saved.
        LevelDataBase.initDataBase();

    }

    /// <summary>
    /// 添加并跳转到下一关
    /// </summary>
    public void AddOneLevel()
    {
        // Saves the current level first, then registers a level after it and moves to it by
        // incrementing currentLevel.
        Output();
        LevelDataBase.UpdateChaptersAndLevels(GameManager.Instance.currentLevel, GameManager.Instance.currentChapter, true);
        GameManager.Instance.currentLevel++;
        LevelDataBase.initLevelData(GameManager.Instance.currentLevel,GameManager.Instance.currentChapter);
        // Reloads scene index 2 so the editor opens on the new level.
        SceneManager.LoadScene(2);
    }

    /// <summary>
    /// 删除当前关卡
    /// </summary>
    public void DeleteCurrentLevel()
    {
        LevelDataBase.UpdateChaptersAndLevels(GameManager.Instance.currentLevel, GameManager.Instance.currentChapter,false);
        Debug.Log(GameManager.Instance.currentLevel);
        // After deleting, moves back one level unless already at level 0, then reloads the editor
        // scene.
        if(GameManager.Instance.currentLevel != 0)
        {
            GameManager.Instance.currentLevel--;
        }
        Debug.Log(GameManager.Instance.currentLevel);
        LevelDataBase.initLevelData(GameManager.Instance.currentLevel, GameManager.Instance.currentChapter);
        SceneManager.LoadScene(2);
    }
}
