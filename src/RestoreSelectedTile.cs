/*
 * Holds one tile in a static field set by initTileSimple; digRestoredTile hands any manure on it
 * to the canvas's DigitsManager, clears the tile and empties the field.
 */
using UnityEngine;

public class RestoreSelectedTile : MonoBehaviour {
    public static TileSimple tileSimple;
    void Start() {
        tileSimple = null;
    }

    public static void initTileSimple(TileSimple _tileSimple) {
        RestoreSelectedTile.tileSimple = _tileSimple;
    }

    public static void digRestoredTile() {
        if (tileSimple.Manure > 0) {
            ItemDragHandler.myCanvas.GetComponent<DigitsManager>().OnAddManure(tileSimple);
        }
        tileSimple.OnClear();
        RestoreSelectedTile.tileSimple = null;
    }
}
