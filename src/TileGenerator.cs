/*
 * Builds and grows a diamond-shaped grid of tile objects held in static arrays, so the static
 * queries read whatever grid is current. StartGame lays out a 2x2 first level while isInit is set.
 * Each loadLevelTiles call for levels 1 to 3 adds a ring, reusing the old tiles as inner cells and
 * randomly typing the new ring as stone, pool or ground; InitTiles then sets up every cell. The
 * neighbour helpers scan a square or the four sides of a cell, skipping cells outside the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

public class TileGenerator : MonoBehaviour
{
    /// <summary>
    /// A step along c moves right by width/2 and down by height/2, a step along r moves left and
    /// down, which gives the diamond layout.
    /// </summary>
    public float width = 1.3050001f, height = 0.67499995f;
    public GameObject pre_tile;
    public int Row;
    public int Col;
    /// <summary>
    /// Static and replaced whole when the grid grows, so references held by callers go stale after
    /// a level load.
    /// </summary>
    static GameObject[,] tiles;
    /// <summary>
    /// Starts at 2x2 and grows by 2 per level, giving 4x4, 6x6 and 8x8 after levels 1 to 3.
    /// </summary>
    static int row = 2, col = 2;
    public InputManager inputManager;
    /// <summary>
    /// While true, numTileOfType returns 0 and StartGame builds the first grid; StartGame clears it
    /// afterwards.
    /// </summary>
    public static bool isInit = true;
    public OldTileType[,] tilesTypes;


    void Start(){
        isInit = true;
        StartGame();
    }

    void Update()
    {
    }
    /// <summary>
    /// Counts non-digging tiles in a family: Pool counts pool, fish and waterflower types, Ground
    /// counts ground and wheat; any other argument gives 0.
    /// </summary>
    public static int GetNumTile(OldTileType tileType) {
        int count = 0;
        foreach (var tile in tiles) {
            OldTileType type = tile.GetComponent<TileSimple>().getType();
            if (tile.GetComponent<TileSimple>().getState() != OldTileState.digging) {
                if (tileType == OldTileType.Pool) {
                    if (type == OldTileType.vegefish|| type == OldTileType.Pool || type == OldTileType.waterflower || type == OldTileType.meatfish) {
                        count++;
                    }
                } else if (tileType == OldTileType.Ground) {
                    if (type == OldTileType.wheat || type == OldTileType.Ground ) {
                        count++;
                    }
                }
            }
        }
        return count;
    }

    public void StartGame() {
        tiles = null;
        tilesTypes = null;
        if (isInit) {
            row = 2;
            col = 2;
            SoundManager.Instance.SFXOverride (SoundManager.Instance.ac_new_plots);
            initFirstLevelTypesAndPos();
            InitTiles(0);
            isInit = false;
        }
    }

    public void loadLevelTiles(int level) {
        // Only levels 1 to 3 grow the grid; other values do nothing.
        if (level > 0 && level < 4) {
            SoundManager.Instance.SFXOverride (SoundManager.Instance.ac_new_plots);
            row += 2;
            col += 2;
            OldTileType[,] tempTilesType = new OldTileType[row, col];
            GameObject[,] tempTiles = new GameObject[row, col];
            float posX = 0f, posY = 0.5f;
            // For level 1 (4x4) with width 1.305 and height 0.675, posX = 0.6525 × 0 = 0 and posY
            // = 0.5 + y + 0.3375 × (4 − 2) = y + 1.175.
            posX = posX + width / 2f * (col - (row + col) / 2f);
            posY = posY + transform.position.y + height / 2f * (row - (row + col) / 4f);
            // Ring cells only: 16 − 4 = 12 for level 1, 36 − 16 = 20 for level 2.
            int length = row * col - (row - 2) * (col - 2);
            // A random fraction between (level−1)/5 and 2(level−1)/5 of the ring; level 1 gives 0
            // stones, level 2 with 20 cells gives 4 to 8.
            int numStoneTile = Mathf.FloorToInt(UnityEngine.Random.Range((level - 1) / 5f, 2f * (level - 1) / 5f) * length);
            // Levels 1 and 2 aim for one pool; level 3 draws 0.2 to 0.4 of its 28 ring cells,
            // giving 5 to 11.
            int numPoolTile = (level == 1 || level == 2) ? 1 : Mathf.FloorToInt(UnityEngine.Random.Range((level - 1) / 10f, 2f * (level - 1) / 10f) * length);
            Debug.Log("generate pool:" + numPoolTile);
            for (int r = 0; r < row; r++) {
                for (int c = 0; c < col; c++) {
                    // Inner cells reuse the old tile one row and column up-left: the old (0,0)
                    // becomes (1,1) in the new grid.
                    if (r > 0 && r < row - 1 && c > 0 && c < col - 1) {
                        tempTiles[r, c] = tiles[r - 1, c - 1];
                        tempTilesType[r, c] = tiles[r - 1, c - 1].GetComponent<TileSimple>().getType();
                        tiles[r - 1, c - 1].GetComponent<TileSimple>().cleanAroundCounting();
                    } else {
                        OldTileType tileType;
                        // Each ring cell is stone with chance numStoneTile/length and pool with
                        // numPoolTile/length among the cells left, and every pick lowers its
                        // counter while length drops each cell, so the quota spreads over the
                        // ring; with 12 cells and one pool, the first cell is a pool with chance
                        // 1/12.
                        float rngTile = UnityEngine.Random.Range(0f, length);
                        if (rngTile < numStoneTile) {
                            tileType = OldTileType.Stone;
                            numStoneTile--;
                        } else if (rngTile < numStoneTile + numPoolTile) {
                            tileType = OldTileType.Pool;
                            numPoolTile--;
                        } else {
                            tileType = OldTileType.Ground;
                        }
                        length--;
                        tempTilesType[r, c] = tileType;
                        // For r = 0, c = 1 the tile sits at posX + 0.6525 and posY − 0.675.
                        Vector3 sp = new Vector3(posX + c * width / 2f - r * width / 2f,
                            posY - c * height / 2f - r * height / 2f - height / 2f, 0);
                        GameObject newTile = Instantiate(pre_tile, sp, Quaternion.identity, transform);
                        // New ring tiles rise by height/2 × level over 0.5 s, so level 1 lifts
                        // them 0.3375.
                        newTile.transform.DOMoveY(newTile.transform.position.y + height / 2f * level, 0.5f);
                        tempTiles[r, c] = newTile;
                    }
                }
            }
            // Swapped only after the loop, because the loop still reads the old tiles for the
            // inner cells.
            tilesTypes = tempTilesType;
            tiles = tempTiles;
            InitTiles(level);
        }
    }
    private void initFirstLevelTypesAndPos() {
        tiles = new GameObject[row, col];
        tilesTypes = new OldTileType[row, col];
        // The first level gets exactly one stone among its four tiles, no pool, and ground
        // elsewhere.
        int numStoneTile = 1, numPoolTile = 0, length = row * col;
        float posX = 0f, posY = 0.5f;
        for (int r = 0; r < row; r++) {
            for (int c = 0; c < col; c++) {
                OldTileType tileType;
                float rngTile = UnityEngine.Random.Range(0f, length);
                if (rngTile < numStoneTile) {
                    tileType = OldTileType.Stone;
                    numStoneTile--;
                } else if (rngTile < numStoneTile + numPoolTile) {
                    tileType = OldTileType.Pool;
                    numPoolTile--;
                } else {
                    tileType = OldTileType.Ground;
                }
                length--;
                tilesTypes[r, c] = tileType;
                Vector3 sp = new Vector3(posX + c * width / 2f - r * width / 2f, posY - c * height / 2f - r * height / 2f, 0);
                GameObject newTile = Instantiate(pre_tile, sp, Quaternion.identity, transform);
                // With a factor of 0 the tween targets the tile's current height.
                newTile.transform.DOMoveY(newTile.transform.position.y + height / 2f * 0, 0.5f);
                tiles[r, c] = newTile;
            }
        }
    }
    private void InitTiles(int level) {
        for (int r = 0; r < row; r++) {
            for (int c = 0; c < col; c++) {
                OldTileType type = tilesTypes[r, c];
                TileSimple ts = tiles[r, c].GetComponent<TileSimple>();
                // Inner cells are reused tiles, re-initialised with their own current type, rate 0
                // and a true flag; water types also refresh their water sides.
                if (r > 0 && r < row - 1 && c > 0 && c < col - 1) {
                    if (ts.getType() != type) {
                        Debug.LogError("????");
                    }
                    ts.init(r, c, ts.getType(), 0, true);
                    if (type == OldTileType.Pool || type == OldTileType.vegefish || type == OldTileType.meatfish || type == OldTileType.waterflower) {
                 
                        ts.SetWaterSides(true);
                    }
                } else {
                    float initRate;
                    // Rate 0 for levels 0 and 1, and a random 0 to 2.5 for new ring tiles at
                    // levels 2 and 3.
                    if (level == 0) {
                        initRate = 0;//first level
                    } else if (level == 1) {
                        initRate = 0;
                    } else {
                        initRate = UnityEngine.Random.Range(0f, 2.5f);
                    }
                    ts.init(r, c, type, initRate, false);
                    ts.initGraphics(true);
                }
            }
        }
    }
    /// <summary>
    /// Destroys every tile and rebuilds and initialises the first 2x2 layout, as a new game does.
    /// </summary>
    public void Restart() {
        // Uses the grown row and col before resetting them to 2, so every tile of the current grid
        // is destroyed; isInit is left as it is.
        for (int r = 0; r < row; r++) {
            for (int c = 0; c < col; c++) {
                Destroy(tiles[r, c]);
                tiles[r, c] = null;
            }
        }
        row = 2;
        col = 2;

        initFirstLevelTypesAndPos();
        InitTiles(0);
    }
    /// <summary>
    /// Collects the neighbours within selectSize cells in each direction, the centre excluded and
    /// clipped at the edges; selectSize 1 at corner (0,0) checks 3 cells. A harvest-state centre
    /// takes harvest neighbours of its own type, a manured centre takes manured neighbours, and any
    /// other centre takes wheat, ground or pig neighbours.
    /// </summary>
    public static TileSimple[] OnGetAround(TileSimple tileSimple, int selectSize) {
        List<TileSimple> around = new List<TileSimple>();
        int r = tileSimple.getRow(), c = tileSimple.getCol();
        for (int i = r - selectSize; i < r + selectSize + 1; i++) {
            for (int j = c - selectSize; j < c + selectSize + 1; j++) {
                if (i >= 0 && i < row && j >= 0 && j < col) {
                    if (i != r || j != c) {
                        TileSimple surround = tiles[i, j].GetComponent<TileSimple>();
                        if (tileSimple.getState() == OldTileState.harvest) {
                            if (surround.getType() == tileSimple.getType() && surround.getState() == OldTileState.harvest) {
                                around.Add(surround);
                            }
                        } else if (tileSimple.Manure>0) {
                            if (surround.Manure >0) {
                                around.Add(surround);
                            }
                        } else {
                            if (surround.getType() == OldTileType.wheat || surround.getType() == OldTileType.Ground || surround.getType() == OldTileType.pig) {
                                around.Add(surround);
                            }
                        }
                    }
                }
            }
        }
        return around.ToArray();
    }
    /// <summary>
    /// Reports the centre's type, with isNegative, to each of the up to eight cells around it.
    /// </summary>
    public void CountAround(TileSimple ts_centerTile, bool isNegative) {
        int selectSize = 1;
        int r = ts_centerTile.getRow(), c = ts_centerTile.getCol();
        for (int i = r - selectSize; i < r + selectSize + 1; i++) {
            for (int j = c - selectSize; j < c + selectSize + 1; j++) {
                if (i >= 0 && i < row && j >= 0 && j < col) {
                    if (i != r || j != c) {
                        tiles[i, j].GetComponent<TileSimple>().CountAround(ts_centerTile.getType(), isNegative);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the in-grid side neighbours that are pool, waterflower or any type whose name
    /// contains "fish", in down, up, left, right order.
    /// </summary>
    public List<TileSimple> IsWaterExpand(int r,int c) {
        Vector2Int[] sides = {
            new Vector2Int(r + 1, c),//down
            new Vector2Int(r - 1, c),//up
            new Vector2Int(r, c - 1),//left
            new Vector2Int(r, c + 1)//right
        };
        List<TileSimple> waterSides = new List<TileSimple>();
        foreach (var side in sides) {
            int cr = side.x, cc = side.y;
            if (cr>=0&&cr<row&&cc>=0&&cc<col) {
                TileSimple ts_side = tiles[cr, cc].GetComponent<TileSimple>();
                if (ts_side.getType() == OldTileType.Pool|| ts_side.getType().ToString().Contains("fish")|| ts_side.getType()==OldTileType.waterflower ) {
                        waterSides.Add(ts_side);
                }
            }
        }
        return waterSides;
    }

    /// <summary>
    /// One flag per side in down, top, left, right order: true means the side isn't water, and a
    /// side outside the grid counts as true. With isInit set it reads tilesTypes instead of the
    /// tile components, so it works before tiles are set up; a top-row cell with a pool below gets
    /// false, true, and then its left and right results.
    /// </summary>
    public bool[] WaterSides(int r, int c, bool isInit = false) {
        Vector2Int[] sides = {
            new Vector2Int(r+1, c),//down
            new Vector2Int(r-1, c),//top
            new Vector2Int(r, c-1),//left
            new Vector2Int(r, c+1)//right
        };
        bool[] waterSides = new bool[4] { false, false, false, false };
        for (int i = 0; i < 4; i++) {
            Vector2Int side = sides[i];
            int cr = side.x, cc = side.y;
            if (cr >= 0 && cr < row && cc >= 0 && cc < col) {
                OldTileType type = isInit ? tilesTypes[cr, cc] : tiles[cr, cc].GetComponent<TileSimple>().getType();
                if (type == OldTileType.Pool || type.ToString().Contains("fish")|| type == OldTileType.waterflower) {
                    waterSides[i] = false;
                } else {
                    waterSides[i] = true;
                }
            } else {
                waterSides[i] = true;
            }

        }
        return waterSides;
    }
    /// <summary>
    /// Counts tiles of exactly this type that are neither dead nor digging.
    /// </summary>
    public static int numTileOfType(OldTileType type) {
        // When the game is still loading
        if (isInit)
            return 0;

        int count = 0;
        for (int r = 0; r < row; r++) {
            for (int c = 0; c < col; c++) {
                TileSimple ts = tiles[r, c].GetComponent<TileSimple>();
                if (ts.getType() == type && ts.getState() != OldTileState.dead && ts.getState() != OldTileState.digging) {
                    count++;
                }
            }
        }
        return count;
    }
}
