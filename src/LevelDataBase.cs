/*
 * Loads chapter and level definitions from JSON and exposes the currently selected level through
 * static getters. On first use each file is copied from Resources into persistentDataPath, and
 * later reads and writes use that copy. Chapters are parsed with JsonUtility into arrays of level
 * ids, while levels are parsed with MiniJSON into a dictionary keyed by id. initLevelData turns a
 * chapter and level index into an id and then into a parsed LevelData, which the getters return,
 * so it must run before any getter. UpdateChaptersAndLevels inserts or deletes a level id,
 * rewrites both files and reloads everything.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text;
using MiniJSON;
using System;

[System.Serializable]
public class TileData
{
    public TileType type;
    public float pooLevel;
}


[System.Serializable]
public class Resource
{
    public string name;
    public int num;
}


[System.Serializable]
public class LevelData
{

    public string levelName;
    public TileData[,] tileLayout;
    public string[] listAction;
    public Resource[] listResource;
    public ClientData[] clients;
    public float timeLimit;
    public Season[] seasons;
    public float[] durations;

}
[System.Serializable]
public class ClientData
{
    public Resource[] orders;
}

[System.Serializable]
public class ChapterData
{
    //chapter name
    public string name;
    public string[] levelIds;

}
//缓存所有关卡数据和章节数据在内存中
[System.Serializable]
public class GameData
{
    /// <summary>
    /// Maps each level id to its raw MiniJSON dictionary; getLevelData parses entries from it when
    /// they are needed.
    /// </summary>
    public  Dictionary<string, object> levelDic;
    public Chapters chapters;

}

[System.Serializable]
public class Chapters
{
    public ChapterData[] chapterDataArray;
}
public class LevelDataBase : MonoBehaviour
{
    public static GameData gameData;
    /// <summary>
    /// Holds the level chosen by the last initLevelData call; it stays null until then, or after an
    /// invalid id is given.
    /// </summary>
    static private LevelData levelData;


    /// <summary>
    /// Returns the number of level ids in the chapter, or 0 with a log message for an out-of-range
    /// chapter. Reading lastChapter first makes sure the database is loaded.
    /// </summary>
    public static int GetlastLevelInChapter(int chapter)
    {
        if (chapter < 0 || chapter >= lastChapter)
        {
            Debug.Log("invaild chapter");
            return 0;

        }
        return gameData.chapters.chapterDataArray[chapter].levelIds.Length;
    }

    /**\用指定数据库中的关卡数据初始化 */
    public static int lastChapter
    {
        
        get {
            // Loads the database lazily on first access, so range checks can run before any
            // explicit initialisation.
            if(gameData == null)
            {
                initDataBase();
            }
            return gameData.chapters.chapterDataArray.Length;
        }

    }    
    public static void initLevelData( int levelIndex, int chapter = 0)
    {
        
            // The arguments are evaluated left to right, so getLevelID runs first; through
            // lastChapter it loads gameData if needed before gameData.levelDic is read. An invalid
            // chapter or index yields an empty id, getLevelData then returns null, and every
            // getter afterwards throws.
            levelData = getLevelData(getLevelID(chapter, levelIndex), gameData.levelDic);
    }
    /**
     * 测试正在编辑的章节和关卡名字
     * return 如果关卡名字有错返回false  */
    public static bool isValidLevelNo(int chapter, int levelIndex)
    {
        // Valid pairs have a chapter in 0 to lastChapter - 1 and a level index in 0 to that
        // chapter's level count - 1; for example, with 2 chapters of 3 levels, (1, 3) fails the
        // second check.
        if(chapter < 0 || chapter >= lastChapter)
        {
            Debug.Log("invaild chapter:" + chapter);
            return false;
        }
            
        if(levelIndex < 0||levelIndex >= GetlastLevelInChapter(chapter))
        {
            Debug.Log("invaild level index:" + levelIndex);
            return false;

        }
            
        return true;
    }

    public static bool isValidLevelNo(Vector2Int pair)
    {
        // x is taken as the chapter and y as the level index within it.
        return isValidLevelNo(pair.x, pair.y);
    }

    /** 根据给定的章节和关卡号 查找对应的关卡Id，关卡名支持更新和更改*/
    public static string getLevelID(int chapter,int levelIndex)
    {
        // An empty string marks an invalid position, and getLevelData rejects it.
        if (!isValidLevelNo(chapter, levelIndex))
        {
            Debug.Log(chapter + " " + levelIndex);
            return "";
        }

        return gameData.chapters.chapterDataArray[chapter].levelIds[levelIndex];

    }
    public static string getLevelName()
    {
        // This getter and those below return the stored objects themselves, so changes to the
        // returned arrays alter the loaded level.
        return levelData.levelName;
    }
    public static TileData[,] getTileLayout()
    {
        return levelData.tileLayout;
    }
    public static string[] getActions()
    {

        return levelData.listAction;
    }
    public static Resource[] getInitResources()
    {
        return levelData.listResource;
    }
    public static ClientData[] getClientDatas()
    {
        return levelData.clients;
    }
    public static float getTimeLimit()
    {
        return levelData.timeLimit;
    }
    public static Season[] getSeasons()
    {
        return levelData.seasons;
    }
    public static float[] getDurations()
    {
        return levelData.durations;
    }

    public static string LoadFile(string filename)
    {
        // For "levels" the path becomes persistentDataPath/levelsOutput.json, which is the same
        // file SaveFile writes.
        string path = Application.persistentDataPath + '/' +filename + "Output.json";

        
        if (File.Exists(path))
        {
            Debug.Log("Load file from:"+path);
            string jsonOutput = File.ReadAllText(path, Encoding.UTF8);
            if(!string.IsNullOrEmpty(jsonOutput))
            {
                return jsonOutput;
            }
        }

        // Reached when the saved file is missing or empty; the file is created or truncated and
        // filled with the bundled Data/<filename> text asset, which is then returned. WriteLine
        // adds a trailing newline that the JSON parsers ignore.
        StreamWriter stream = File.CreateText(path);
        Debug.Log("Create file at:" + path);
        string asset = Resources.Load("Data/" + filename, typeof(TextAsset)).ToString();
        stream.WriteLine(asset);
        stream.Close();
        stream.Dispose();
        return asset;
    }
    private Season[] fourSeasons = { Season.Spring, Season.Summer, Season.Autumn, Season.Winter };
    private Season[] simpleSeasons = new Season[1];
    public static void initDataBase()
    {
        // Each call replaces gameData entirely, so data from earlier loads and edits is discarded
        // and reread from the saved files.
        gameData = new GameData();
        //load chapter
        string chapterJsonText = LevelDataBase.LoadFile("chapters");
        gameData.chapters = JsonUtility.FromJson<Chapters>(chapterJsonText);
        // If chapter parsing fails, the method returns before levels are read and levelDic stays
        // null.
        if(gameData.chapters == null)
        {
            Debug.Log("chapter file can't be deserialized");
            return;

        }
        if(gameData.chapters.chapterDataArray.Length == 0)
        {
            Debug.Log("No chapter");
            
        }
        
        //load Levels
        string levelJsonText = LevelDataBase.LoadFile("levels");
        // MiniJSON yields nested Dictionary<string, object> and List<object> values, with integers
        // as long and fractions as double, which the parsers below depend on.
        gameData.levelDic = (Dictionary<string, object>)Json.Deserialize(levelJsonText);
        if (gameData.levelDic.Count < 1)
        {
            Debug.LogError("empty level dic");

        }
    }
    /**
     * \return :generate a unique ascii string with 32 ascii char, for example:
     * createID() ==> 25cd17ca19629249b7005c2c4719497d
     */
    public static string generateID()
    {
        return Guid.NewGuid().ToString("N");
    }

    static private LevelData getLevelData(string id, Dictionary<string, object> levelDic)
    {
        // An empty or unknown id is logged and gives null instead of a LevelData.
        if(string.IsNullOrEmpty(id) || !levelDic.ContainsKey(id))
        {
            Debug.Log("invalid level id:"+id);
            return null;
        }
        LevelData data = new LevelData();
        Dictionary<string, object> dicLevel = (Dictionary<string, object>)levelDic[id];
        // The keys levelName, layout, pooLevel, listAction, listContent, itemNum, clients and
        // timeLimit are required; a missing one throws KeyNotFoundException.
        data.levelName = (string)dicLevel["levelName"];
        data.tileLayout = Parse2DTileArray((List<object>)dicLevel["layout"], (List<object>)dicLevel["pooLevel"]);
        data.listAction = ParseStringArray((List<object>)dicLevel["listAction"]);
        data.listResource = ParseResource((List<object>)dicLevel["listContent"], (List<object>)dicLevel["itemNum"]);
        data.clients = ParseClientData((List<object>)dicLevel["clients"]);
        // timeLimit may be a JSON integer (long) or have a fraction (double).
        data.timeLimit = Convert.ToSingle(dicLevel["timeLimit"]);
        // seasons and durations are optional; a missing list is passed on as null and
        // ParseSeasonCycle then applies its defaults.
        List<object> seasonList = dicLevel.ContainsKey("seasons") ? (List<object>)dicLevel["seasons"] : null;
        List<object> durationList = dicLevel.ContainsKey("durations")? (List<object>)dicLevel["durations"]:null;
        ParseSeasonCycle(seasonList,durationList,out data.seasons,out data.durations);
        return data;
    }

    static private string[] ParseStringArray(List<object> list)
    {
        string[] names = new string[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            names[i] = Convert.ToString(list[i]);
        }
        return names;
    }

    static private ClientData[] ParseClientData(List<object> clientList)
    {
        // Each client entry must be an object with parallel nameList and itemNum arrays, and these
        // become that client's orders.
        ClientData[] clientDatas = new ClientData[clientList.Count];
        for (int i = 0; i < clientList.Count; i++)
        {
            Dictionary<string, object> clientDic = (Dictionary<string, object>)clientList[i];
            List<object> nameList = (List<object>)clientDic["nameList"];
            List<object> itemNumList = (List<object>)clientDic["itemNum"];

            clientDatas[i] = new ClientData();
            clientDatas[i].orders = ParseResource(nameList, itemNumList);

        }
        return clientDatas;
    }

    static private Resource[] ParseResource(List<object> nameList, List<object> itemNum)
    {
        // A length mismatch is only logged. The loop follows nameList, so a shorter itemNum throws
        // and extra counts are ignored.
        if (nameList.Count != itemNum.Count)
        {
            Debug.LogError("nameList.Length != itemNum.Length");
        }

        Resource[] resources = new Resource[nameList.Count];
        for (int i = 0; i < nameList.Count; i++)
        {
            resources[i] = new Resource();
            resources[i].name = (string)nameList[i];
            // Counts pass through Int16, so values outside -32768..32767 throw OverflowException;
            // for example names ["seed","water"] with counts [3,5] give two resources with num 3
            // and 5.
            resources[i].num = Convert.ToInt16(itemNum[i]);

        }
        return resources;
    }

    static private void ParseSeasonCycle(List<object> seasonList, List<object> durationList, out Season[] seasons, out float[] durations)
    {
        // When a list is missing or the two lengths differ, the defaults are a single Season with
        // value 0 and a duration of 1000.
        seasons = new Season[1];
        durations = new float[]{ 1000};
        if (seasonList == null)
            return;
        if (durationList == null)
            return;
        if (seasonList.Count != durationList.Count)
            return;
        int cnt = seasonList.Count;
        seasons = new Season[cnt];
        durations = new float[cnt];
        for (int i =0; i< cnt; ++i)
        {
            int season = Convert.ToInt16(seasonList[i]);
            // Season values are the enum's integer values; for example 2 maps to the third
            // declared member.
            seasons[i] = (Season)season;

            // The cast needs each duration to be a JSON integer, which MiniJSON stores as long; a
            // duration with a fraction is a double and throws InvalidCastException here.
            long duration = (long)durationList[i];
            durations[i] = (int)duration;



        }
    }

    static private TileData[,] Parse2DTileArray(List<object> typeList, List<object> pooLevelList)
    {
        // Rows come from the outer lists and columns from the first row. Mismatches are only
        // logged, so a shorter row or an empty list throws while indexing.
        int row = typeList.Count;
        int pooCount = pooLevelList.Count;
        if (row != pooCount)
        {
            Debug.LogError("Row of typeList and pooLevelList is different:" + row + "," + pooCount);
        }
        int col = ((List<object>)typeList[0]).Count;
        int pooCol = ((List<object>)pooLevelList[0]).Count;
        if (col != pooCol)
        {
            Debug.LogError("Col of typeList and pooLevelList is different:" + col + "," + pooCol);
        }

        TileData[,] output_array = new TileData[row, col];
        for (int i = 0; i < row; i++)
        {
            List<object> row_list = ((List<object>)typeList[i]);
            List<object> pooRow_list = ((List<object>)pooLevelList[i]);
            for (int j = 0; j < col; j++)
            {
                // For example layout [[0,1],[2,0]] with pooLevel [[0.5,0],[0,1]] gives a 2x2 grid
                // whose tile [0,1] has type 1 and pooLevel 0.
                int type = Convert.ToInt16(row_list[j]);
                double pooLevel = Convert.ToDouble(pooRow_list[j]);
                output_array[i, j] = new TileData();
                output_array[i, j].type = (TileType)type;
                output_array[i, j].pooLevel = (float)pooLevel;
            }

        }
        return output_array;

    }
    /**
     * 在指定关卡后插入或删除关卡
     */
    public static void UpdateChaptersAndLevels(int levelindex ,int chapter, bool insert)
    {
        //初始化新id 和新的章节数据
        string newId = generateID();
        // The id is read before the chapter changes, because a deletion removes it from the list.
        string oldId = getLevelID(chapter, levelindex);
        ChapterData[] newchapterDataArray = new ChapterData[gameData.chapters.chapterDataArray.Length];
        // n is the change in the chapter's level count: +1 for insert, -1 for delete.
        int n =  insert ? 1: -1;
        string[] newLevelIds = new string[gameData.chapters.chapterDataArray[chapter].levelIds.Length +n];

        // Inserting after index 1 in [a,b,c] gives [a,b,new,c]; deleting index 1 gives [a,c],
        // since from that index on each slot takes the id at i + 1.
        for (int i = 0; i < gameData.chapters.chapterDataArray[chapter].levelIds.Length +n; i++)
        {
            if (i < levelindex)
            {
                newLevelIds[i] = gameData.chapters.chapterDataArray[chapter].levelIds[i];
            }
            else if (i == levelindex)
            {
                newLevelIds[i] = (insert)? gameData.chapters.chapterDataArray[chapter].levelIds[i]: gameData.chapters.chapterDataArray[chapter].levelIds[i-n];
                
            }
            else if( i == levelindex+1 && insert)
            {
                // The new id always goes right after levelindex, so the inserted level follows the
                // chosen one.
                newLevelIds[i] = newId;
            }
            else
            {
                newLevelIds[i] = gameData.chapters.chapterDataArray[chapter].levelIds[i - n];
            }
        }
        //更新新的章节信息到数据库
        for (int i = 0; i < gameData.chapters.chapterDataArray.Length; i++)
        {
            if (i == chapter)
            {
                // The chapter objects themselves are reused; only the target chapter's levelIds
                // array is replaced.
                newchapterDataArray[i] = gameData.chapters.chapterDataArray[i];
                newchapterDataArray[i].levelIds = newLevelIds;
            }
            else
            {
                newchapterDataArray[i] = gameData.chapters.chapterDataArray[i];
            }
        }
        gameData.chapters.chapterDataArray = newchapterDataArray;
        //Retrieve the json string of chapter Data
        string newChaptersJson = JsonUtility.ToJson(gameData.chapters);
        //更新到chapter数据文件中
        SaveFile("chapters", newChaptersJson);
        
        //增加或删除新的关卡
        //Retrieve the json string of levels

        if (insert)
        {
            // The index still points to the original level after an insertion, so the new entry
            // starts as a copy of that level's dictionary. The copy is one level deep, so nested
            // lists are shared until the file is reloaded.
            gameData.levelDic.Add(newId, new Dictionary<string, object>((Dictionary<string, object>)gameData.levelDic[getLevelID(chapter, levelindex)]));
            Dictionary<string, object> newLevel = (Dictionary<string, object>)gameData.levelDic[newId];//取出field
            // The renamed level's name contains the source level's name so it can be told apart in
            // an editor.
            newLevel["levelName"] = "已在" +newLevel["levelName"].ToString()+"之后加一关，请在此处修改本关名称";
            
             
        }
        else
        {
            // Deletion removes the dictionary entry for the id taken from the list before it
            // changed.
            gameData.levelDic.Remove(oldId);
        }

        // The level file is written after the chapter file, and initDataBase afterwards rereads
        // both saved files.
        string newLevelsJson = Json.Serialize(gameData.levelDic);
        //开始写入levels数据文件中
        SaveFile("levels", newLevelsJson);
        
        //update the database
        initDataBase();



    }

    //将文件保存至对应json 文件中
    public static void SaveFile(string filename,string content)
    {
        // Overwrites the same persistentDataPath/<filename>Output.json that LoadFile reads, so
        // saved edits take priority over the bundled Resources data.
        File.WriteAllText(Path.Combine(JsonPath, filename + "Output.json"), content);
    }
    //存储json 文件的路径属性
    public static string JsonPath
    {
        get
        {
            return Application.persistentDataPath;
        }
    }

    /// <summary>
    /// Counts the levels of the earlier chapters plus the level within its own chapter to form
    /// "level" plus that count; for example chapter 1 level 1 after a chapter of 3 gives "level4".
    /// </summary>
    public static string GetLevelName(int chapter, int level)
    {
        // Level indices count from zero, so chapter 0 level 0 gives "level0". A chapter or level
        // past the end gives null, while a negative chapter skips the loop and gives "level0".
        int levelIndex = 0;
        int numChapter = LevelDataBase.gameData.chapters.chapterDataArray.Length;
        if (chapter >= numChapter)
        {
            return null;
        }
        for (int i = 0; i <= chapter; i++)
        {
            int numLevel = LevelDataBase.gameData.chapters.chapterDataArray[i].levelIds.Length;
            if (i == chapter && level >= numLevel)
            {
                return null;
            }
            for (int j = 0; j < (i == chapter ? level : numLevel); j++)
            {
                levelIndex += 1;
            }
        }
        return "level"+levelIndex;
    }

}
