/*
 * Defines the JSON shape of a tile type, with health, die speed, categories, actions and manure
 * buffs, plus static loaders for tile data and prefabs. Both loaders take a full Resources path
 * with no folder prefix and cache their last result in a static field.
 */
using UnityEngine;
[System.Serializable]
public class ManureBuff
{
    public string name;
    public float buffValue;
}

[System.Serializable]
public class Tile
{
    public string name;
    public string displayName;
    public float dieSpeed;
    public float health;
    public string[] encounterActions;
    public string[] tileCategory;
    public ManureBuff[] manureBuff;

}

public class TileBase : MonoBehaviour
{
    /**
     * @param filename ：text file name under resources floader , don't need file parttern
     * @return : Object of the itemBase
     */
    public static Tile getTileInfo(string fileName)
    {
        // A missing asset makes the cast yield null, so reading text throws; the parsed Tile
        // replaces the cached tile.
        TextAsset textAsset = Resources.Load(fileName) as TextAsset;
        tile = JsonUtility.FromJson<Tile>(textAsset.text);
        return tile;
    }
    public static GameObject getTilePrefab(string fileName)
    {
        tilePrefab = Resources.Load(fileName) as GameObject;
        return tilePrefab;
    }

    public static Tile tile;
    public static GameObject tilePrefab;
}
