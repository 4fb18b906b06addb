/*
 * Builds and maintains the grid of tile objects in a static two-dimensional array that the static
 * methods read or rewrite. Start loads the tile prefabs and takes the container from the first
 * child, then initMap fills the array from the level layout, so the prefab fields and tileArray
 * must be set before other static calls work. Tiles are named "row,col,Type", and CheckTilesAround
 * reads that name back to find a tile's neighbours. When a 2×2 block of matching tiles passes the
 * check, the four are hidden and replaced by one merged tile whose name lists their coordinates,
 * so ReplaceGiantTileBack can restore them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapManager : MonoBehaviour
{
    /// <summary>
    /// The prefab fields are static so static methods such as ReplaceTile can instantiate them;
    /// they stay null until some instance's Start has run.
    /// </summary>
    static GameObject grassTile;
    static GameObject poolTile;
    static GameObject rockTile;
    /// <summary>
    /// Merged-tile prefab, used only by ReplaceWithGiantTile when the target type is Grass.
    /// </summary>
    static GameObject grassTile2;
    /// <summary>
    /// Parent for every instantiated tile; Start takes it from this object's first child.
    /// </summary>
    static Transform tileContainer;

    /// <summary>
    /// tile array stores all tiles, after editor changed, this will be static. Only script can change this 2D array
    /// </summary>
    static TileController[,] tileArray;

    const int DEFAULT_ROW = 5;
    const int DEFAULT_COL = 5;
    const int DEFAULT_WATER = 5;
    const int DEFAULT_STONE = 6;

    public int customRow = DEFAULT_ROW;
    public int customCol = DEFAULT_COL;
    public int iWater = DEFAULT_WATER;
    public int iStone = DEFAULT_STONE;

    // Start is called before the first frame update
    void Start()
    {
        grassTile = Resources.Load("Prefabs/Tiles/grass") as GameObject;
        grassTile2 = Resources.Load("Prefabs/Tiles/grass2") as GameObject;
        poolTile = Resources.Load("Prefabs/Tiles/pool") as GameObject;
        rockTile = Resources.Load("Prefabs/Tiles/rock") as GameObject;
        tileContainer = transform.GetChild(0);
        initMap();

    }

    /// <summary>
    /// Grid size of the current layout, set by GenerateInitMap; CheckTile uses these as bounds
    /// rather than the array's own lengths.
    /// </summary>
    public static int CurrentRow;
    public static int CurrentCol;

    /// <summary>
    /// Returns null when the map is not built, the cell is outside the array, or the layout gave
    /// that cell a type with no prefab.
    /// </summary>
    static Transform GetTileTransform(int r, int c)
    {
        if (tileArray == null) return null;
        if (r >= 0 && r < tileArray.GetLength(0) &&
            c >= 0 && c < tileArray.GetLength(1) &&
            tileArray[r, c] != null)
            return tileArray[r, c].transform;
        return null;
    }

    /// <summary>
    /// A key without the separator is logged and yields null rather than a one-element array: "4"
    /// gives null, "4,7" gives {"4","7"}.
    /// </summary>
    public static string[] DivideStr(string key, char separator = ',')
    {
        if (key.IndexOf(separator) < 0)
        {
            Debug.Log("invalid key:" + key);
            return null;
        }

        return key.Split(separator);
    }

    /// <summary>
    /// Succeeds only for exactly two integer parts: "3,4" sets r=3 and c=4, while "3,4,Grass" fails
    /// because it splits into three. On failure callers must ignore r and c, since "3,x" returns
    /// false with r already set to 3.
    /// </summary>
    public static bool TryParseRowAndCol(string key, out int r, out int c, char separator = ',')
    {
        r = c = 0;
        string[] keyList = DivideStr(key, separator);
        if (keyList == null)
            return false;
        if (keyList.Length != 2)
        {
            Debug.Log("invalid key:" + key);
            return false;
        }

        if (!int.TryParse(keyList[0], out r) || !int.TryParse(keyList[1], out c))
        {
            Debug.Log("invalid key:" + key);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The key must be just "r,c"; a tile's own name has a third part and is rejected by
    /// TryParseRowAndCol.
    /// </summary>
    public static Transform GetTileTransform(string key)
    {
        // Format: r,c
        int r, c;
        if (!TryParseRowAndCol(key, out r, out c))
            return null;
        return GetTileTransform(r, c);
    }

    /// <summary>
    /// Needs the prefab fields and tileContainer set first, as Start does before calling it.
    /// </summary>
    public static void initMap()
    {
        tileArray = GenerateInitMap();
    }

    static TileController[,] GenerateInitMap()
    {
        // The layout's dimensions define the grid, and CurrentRow and CurrentCol are updated
        // before any tile is created.
        TileData[,] tileLayout = LevelDataBase.getTileLayout();
        int row = tileLayout.GetLength(0);
        int col = tileLayout.GetLength(1);
        CurrentRow = row;
        CurrentCol = col;
        TileController[,] tileArray = new TileController[row, col];

        // Indices count down in world space from an offset origin: with 5 columns startWidth =
        // -1.1 + 2.5 + 0.3 = 1.7, so columns 0..4 land at x = 1.7..-2.3; with 5 rows startHeight =
        // 1.8, giving z = 1.8..-2.2.
        float startWidth = -1.1f + col / 2f + 0.3f;
        float startHeight = -1f + row / 2f + 0.3f;

        for (int r = 0; r < row; r++)
        {
            for (int c = 0; c < col; c++)
            {
                GameObject prefab;
                TileType type = tileLayout[r, c].type;
                switch (type)
                {
                    case TileType.Rock:
                        prefab = rockTile;
                        break;

                    case TileType.Pool:
                        prefab = poolTile;
                        break;

                    case TileType.Grass:
                        prefab = grassTile;
                        break;

                    // A cell of any other type gets no object and stays null in the array, so
                    // GetTileTransform returns null for it.
                    default:
                        tileArray[r, c] = null;
                        continue;
                }

                Vector3 position = new Vector3(startWidth - c, 0, startHeight - r);

                GameObject tile = Instantiate(prefab, position, Quaternion.identity, tileContainer);
                tile.name = GetName(r, c, type);
                tileArray[r, c] = tile.GetComponent<TileController>();
                // The tile starts from the poo level stored in the layout for its cell.
                tileArray[r, c].initTile(r, c, (tileLayout[r, c].pooLevel));
            }
        }

        return tileArray;
    }

    /// <summary>
    /// Random generator that writes into the existing tileArray, which must already be sized row by
    /// col; its grid is centred, so 5 columns give x = -2..2 with indices counting up.
    /// </summary>
    void GenerateInitMap(int row, int col, int iWater, int iStone)
    {
        float startWidth = 0f - col / 2f + 0.5f;
        float startHeight = 0f - row / 2f + 0.5f;

        int total = row * col;
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                GameObject prefab;
                // Selection sampling: a cell becomes rock with chance iStone/total and pool with
                // chance iWater/total, and all three counts shrink as cells are used, so the grid
                // ends with exactly iStone rocks and iWater pools when both fit. For 5×5 with 6
                // rocks the first cell is rock with chance 6/25; if all six are still unplaced at
                // the last six cells, each of those is certain to be rock.
                float randValue = Random.Range(0f, total);
                if (randValue < iStone)
                {
                    prefab = rockTile;
                    iStone--;
                }
                else if (randValue < iStone + iWater)
                {
                    prefab = poolTile;
                    iWater--;
                }
                else
                {
                    prefab = grassTile;
                }
                total--;

                Vector3 position = new Vector3(startWidth + j, 0, startHeight + i);

                GameObject tile = Instantiate(prefab, position, Quaternion.identity, tileContainer);
                // The type is read back from the prefab's controller, so the name matches what the
                // prefab actually is.
                TileType type = tile.GetComponent<TileController>().GetTileType;
                tile.name = GetName(i, j, type);
                tileArray[i, j] = tile.GetComponent<TileController>();
                tileArray[i, j].randomPooLevel(0.3f, 0.8f);
            }
        }
    }

    /// <summary>
    /// Swaps one tile for a new one of the target type at the same world position, keeping its row,
    /// column and poo level, and points the array cell at the new controller.
    /// </summary>
    public static void ReplaceTile(GameObject currentTile, TileType targetTileType)
    {
        Debug.Log("replacing tile");
        //deep copy data from old tile
        Vector3 position = currentTile.transform.position;
        TileController currentTileController = currentTile.GetComponent<TileController>();
        // Values are copied out before Destroy so the new tile can be initialised from them.
        float pooLevel = currentTileController.PooLevel;
        int r = currentTileController.Row;
        int c = currentTileController.Col;

        //destroy
        Destroy(currentTile);

        //initialize new tile
        GameObject prefab;
        switch (targetTileType)
        {
            case TileType.Grass:
                prefab = grassTile;
                break;

            case TileType.Pool:
                prefab = poolTile;
                break;

            // For any type other than Grass or Pool the method returns here after the old tile is
            // already destroyed, so no replacement is created and the array cell is left as it
            // was.
            default:
                return;
        }

        // Instantiated under the container first, then moved to the saved world position.
        GameObject tile = Instantiate(prefab, tileContainer);
        tile.transform.position = position;
        tile.name = GetName(r, c, targetTileType);
        TileController newTileController = tile.GetComponent<TileController>();
        newTileController.initTile(r, c, pooLevel);
        // DoActionCheck runs only after initTile has given the new tile its coordinates and poo
        // level.
        newTileController.DoActionCheck();
        tileArray[r, c] = newTileController;
    }

    /// <summary>
    /// Merges several tiles into one: world position and poo level are averaged, the sources are
    /// hidden but stay in tileArray, and the merged tile itself is not stored in the array.
    /// </summary>
    public static void ReplaceWithGiantTile(TileController[] currentTiles, TileType targetTileType)
    {
        //deep copy data
        Vector3 position = Vector3.zero;
        float pooLevel = 0;
        string giantName = "";
        int minR = int.MaxValue, minC = int.MaxValue;
        foreach (var item in currentTiles)
        {
            position += item.transform.position;
            int r = item.Row;
            int c = item.Col;
            minR = Mathf.Min(minR, r);
            minC = Mathf.Min(minC, c);
            // Builds the name that ReplaceGiantTileBack parses: tiles (2,3),(3,3),(2,4),(3,4) give
            // "2,3;3,3;2,4;3,4" once the trailing ';' is trimmed.
            giantName += r + "," + c + ";";
            pooLevel += item.PooLevel;
            // Disabled sources fail CheckTile, so they cannot be picked into another merge while
            // hidden.
            item.enabled = false;
            item.gameObject.SetActive(false);
        }

        giantName = giantName.TrimEnd(';');

        position = position / currentTiles.Length;
        pooLevel = pooLevel / currentTiles.Length;

        //initialize new tile
        GameObject prefab;
        switch (targetTileType)
        {
            case TileType.Grass:
                prefab = grassTile2;
                break;

            // Only Grass has a giant prefab; for other types the source tiles are shown again.
            default:
                foreach (var item in currentTiles)
                {
                    item.enabled = true;
                    item.gameObject.SetActive(true);
                }
                return;
        }

        GameObject tile = Instantiate(prefab, tileContainer);
        tile.transform.position = position;
        tile.name = giantName;
        TileController newTileController = tile.GetComponent<TileController>();
        // The merged tile takes the smallest row and column of its sources, (2,3) in the example
        // above.
        newTileController.initTile(minR, minC, pooLevel);
    }

    /// <summary>
    /// Undoes ReplaceWithGiantTile: each "r,c" pair in the merged tile's name selects a hidden
    /// source in tileArray, which is re-enabled with the merged tile's poo level before the merged
    /// object is destroyed. The name must keep the format built there, or int.Parse throws.
    /// </summary>
    public static void ReplaceGiantTileBack(TileController giantTile)
    {
        ControlManager.Instance.PauseForSeconds();
        string[] tileNames = giantTile.name.Split(';');
        foreach (var item in tileNames)
        {
            string[] tileInfo = item.Split(',');
            int r = int.Parse(tileInfo[0]);
            int c = int.Parse(tileInfo[1]);
            TileController tile = tileArray[r, c];
            tile.initTile(giantTile.PooLevel);
            tile.gameObject.SetActive(true);
            tile.enabled = true;
        }

        Destroy(giantTile.gameObject);
    }

    static IEnumerator waitForSecondsToEnableTile(TileController tile)
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Names look like "2,3,Grass"; CheckTilesAround relies on the first two parts being row and
    /// column.
    /// </summary>
    static string GetName(int i, int j, TileType type)
    {
        return i + "," + j + "," + type.ToString();
    }

    /// <summary>
    /// A cell qualifies only if it lies inside CurrentRow × CurrentCol and its tile is enabled, of
    /// the given type, empty, and has at least minPooLevel; the log lines only trace which test
    /// failed.
    /// </summary>
    static bool CheckTile(int thisRow, int thisCol, TileType type, float minPooLevel)
    {
        bool satisfied = true;

        if (thisRow < 0 || thisRow >= CurrentRow || thisCol < 0 || thisCol >= CurrentCol)
        {
            satisfied = false;
            Debug.Log("check tile:" + thisRow + "," + thisCol + ": out of grid");
        }
        else
        {
            TileController neighbourTile = tileArray[thisRow, thisCol];

            if (!neighbourTile.enabled || type != neighbourTile.GetTileType || !neighbourTile.isEmpty || neighbourTile.PooLevel < minPooLevel)
            {
                satisfied = false;
                Debug.Log("check tile:" + thisRow + "," + thisCol + ": type wrong");
            }
        }

        Debug.Log("check tile:" + thisRow + "," + thisCol + ":" + satisfied.ToString());
        return satisfied;
    }

    /// <summary>
    /// The first two comma parts of name give the centre cell. For an even unit it looks for a 2×2
    /// block containing that cell and merges the first match at once; for an odd unit it only tests
    /// all eight neighbours and changes nothing. The centre cell itself is never passed to
    /// CheckTile.
    /// </summary>
    public static bool CheckTilesAround(Vector3 dir, string name, int unit, TileType type, float minPooLevel)
    {
        string[] tile = name.Split(',');
        int row = int.Parse(tile[0]);
        int col = int.Parse(tile[1]);

        // Blocks are tried in a fixed order, row+1 before row-1 and col+1 before col-1, so for
        // centre (2,2) the first candidate is (3,2),(2,3),(3,3).
        if (unit % 2 == 0)//check special cases
        {
            List<TileController> currentTiles = new List<TileController>();
            currentTiles.Add(tileArray[row, col]);

            // check 4 rounds
            // 678
            // 5x3
            // 021
            // first: 7-5-8
            if (CheckTile(row + 1, col, type, minPooLevel))
            {
                if (CheckTile(row, col + 1, type, minPooLevel) && CheckTile(row + 1, col + 1, type, minPooLevel))
                {
                    currentTiles.Add(tileArray[row + 1, col]);
                    currentTiles.Add(tileArray[row, col + 1]);
                    currentTiles.Add(tileArray[row + 1, col + 1]);
                    Debug.Log("7 - 5 -8");
                    ReplaceWithGiantTile(currentTiles.ToArray(), type);
                    return true;
                }
                else if (CheckTile(row, col - 1, type, minPooLevel) && CheckTile(row + 1, col - 1, type, minPooLevel))
                { //second: 7-3-6
                    currentTiles.Add(tileArray[row + 1, col]);
                    currentTiles.Add(tileArray[row, col - 1]);
                    currentTiles.Add(tileArray[row + 1, col - 1]);
                    Debug.Log("7 - 3 -6");
                    ReplaceWithGiantTile(currentTiles.ToArray(), type);
                    return true;
                }
            }

            //third: 1-5-2
            if (CheckTile(row - 1, col, type, minPooLevel))
            {
                if (CheckTile(row, col + 1, type, minPooLevel) && CheckTile(row - 1, col + 1, type, minPooLevel))
                {
                    currentTiles.Add(tileArray[row - 1, col]);
                    currentTiles.Add(tileArray[row, col + 1]);
                    currentTiles.Add(tileArray[row - 1, col + 1]);
                    Debug.Log("1 -5- 2");
                    ReplaceWithGiantTile(currentTiles.ToArray(), type);
                    return true;
                }
                else if (CheckTile(row, col - 1, type, minPooLevel) && CheckTile(row - 1, col - 1, type, minPooLevel))
                {
                    //fourth: 1-3-0
                    currentTiles.Add(tileArray[row - 1, col]);
                    currentTiles.Add(tileArray[row, col - 1]);
                    currentTiles.Add(tileArray[row - 1, col - 1]);
                    Debug.Log("1 - 3 - 0");
                    ReplaceWithGiantTile(currentTiles.ToArray(), type);
                    return true;
                }
            }

            return false;
        }
        else
        {
            // Odd units need the full 3×3 ring: any neighbour outside the grid or failing
            // CheckTile returns false, so a centre on the grid's border always fails.
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    if (i == 0 && j == 0) continue;
                    int thisRow = row + i;
                    int thisCol = col + j;

                    if (!CheckTile(thisRow, thisCol, type, minPooLevel))
                        return false;
                }
            }
        }

        return true;
    }
}
