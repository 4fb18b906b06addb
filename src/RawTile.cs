/*
 * Plain data component for one tile in the editor layout: it holds a serialized tile type, row,
 * column and poo level, and shows or hides the MeshRenderer on the child named "UI_Selector".
 */
using UnityEngine;

/// <summary>
/// for editor tool use only
/// </summary>
public class RawTile : MonoBehaviour
{
    [SerializeField] private TileType tileType;
    public int Row { get; set; }
    public int Col { get; set; }
    public TileType GetTileType { get { return tileType; } set { tileType = value; } }
    public float pooLevel;

    public void DisableMeshRenderer()
    {
        transform.Find("UI_Selector").GetComponent<MeshRenderer>().enabled = false;
    }

    public void EnableMeshRenderer()
    {
        transform.Find("UI_Selector").GetComponent<MeshRenderer>().enabled = true;
    }

    /// <summary>
    /// Flips the selector's visibility and returns the new state.
    /// </summary>
    public bool ToggleMeshRenderer()
    {
        bool isEnabled = !transform.Find("UI_Selector").GetComponent<MeshRenderer>().enabled;
        transform.Find("UI_Selector").GetComponent<MeshRenderer>().enabled = isEnabled;
        return isEnabled;
    }
}
