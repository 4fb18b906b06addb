/*
 * Switches between a portrait and a landscape UI canvas when the screen orientation changes,
 * checked each frame in LateUpdate, and announces each switch through OnCanvasDirectionChange. On
 * a switch it activates the matching canvas, points WorldToCanvas.t_canvas at that canvas's
 * RectTransform and fits the orthographic camera size to the map from MapManager.
 */
using UnityEngine;
public class CanvasHandler : MonoBehaviour
{
    public delegate void CanvasDirectionChange(bool islandscape);
    public static event CanvasDirectionChange OnCanvasDirectionChange;
    
    public GameObject portraitCanvas;
    public GameObject landscapeCanvas;
    public bool isLandScape;

    public bool isAutoHandle;

    void Awake()
    {
        // Portrait is assumed at startup, so WorldToCanvas targets the portrait canvas until
        // LateUpdate sees a landscape orientation.
        WorldToCanvas.t_canvas = portraitCanvas.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (isAutoHandle)
        {
            // With isAutoHandle the flag follows the screen's width and height. The canvas switch
            // below checks Screen.orientation instead and overwrites the flag when it switches.
            isLandScape = Screen.width > Screen.height;
        }
        if (landscapeCanvas.activeInHierarchy)
        {
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                landscapeCanvas.SetActive(false);
                portraitCanvas.SetActive(true);
                // Portrait sizes the camera by rows: for example, 6 rows give an orthographicSize
                // of 7.
                Camera.main.orthographicSize = MapManager.CurrentRow + 1;
                WorldToCanvas.t_canvas = portraitCanvas.GetComponent<RectTransform>();
                isLandScape = false;
                if (OnCanvasDirectionChange != null)
                {
                    OnCanvasDirectionChange(isLandScape);
                }
            }
        }

        if (portraitCanvas.activeInHierarchy)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                landscapeCanvas.SetActive(true);
                portraitCanvas.SetActive(false);
                // Landscape sizes the camera by columns: for example, 9 columns give 9 / 2 + 1 =
                // 5.5, and the float cast keeps the half.
                Camera.main.orthographicSize = (float)MapManager.CurrentCol / 2 + 1;
                WorldToCanvas.t_canvas = landscapeCanvas.GetComponent<RectTransform>();
                isLandScape = true;

                if (OnCanvasDirectionChange != null)
                {
                    OnCanvasDirectionChange(isLandScape);
                }
            }
        }
    }
}
