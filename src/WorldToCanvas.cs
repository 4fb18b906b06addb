/*
 * Converts a world position to a point on the canvas held in t_canvas, or returns zero when none
 * is set.
 */
using UnityEngine;

public class WorldToCanvas : MonoBehaviour
{
    public static RectTransform t_canvas;
    public static Vector2 WorldToCanvasPosition(Vector3 position)
    {
        if (t_canvas == null)
        {
           Debug.Log("no canvas");
            return Vector2.zero;
        }

        Vector2 canvasPosition = Camera.main.WorldToViewportPoint(position);

        canvasPosition.x *= t_canvas.sizeDelta.x;
        canvasPosition.y *= t_canvas.sizeDelta.y;

        // Viewport 0 to 1 is scaled by the canvas size, then shifted by the pivot, e.g. width
        // 1000, pivot 0.5, viewport x 0.75 gives 250.
        canvasPosition.x -= t_canvas.sizeDelta.x * t_canvas.pivot.x;
        canvasPosition.y -= t_canvas.sizeDelta.y * t_canvas.pivot.y;

        return canvasPosition;
    }
}
