using System;
using UnityEngine;

/// <summary>
/// On the main camera: two fingers pan and pinch-zoom the orthographic camera while no tile action
/// is being taken, and the new size is announced through OnCameraZoom.
/// </summary>
public class CameraMoveAndZoom : MonoBehaviour
{
    // Set by the input code while a touch acts on tiles, so the camera leaves that touch alone.
    public static bool isTakingAction;
    public static event Action<float> OnCameraZoom;

    private const float MinSize = 2f;
    private const float MaxSize = 10f;

    private Camera cam;
    private Vector2 lastCenter;
    private float lastDistance;
    private bool pinching;

    private void Awake()
    {
        cam = GetComponent<Camera>();
    }

    private void Update()
    {
        if (isTakingAction || Input.touchCount != 2)
        {
            pinching = false;
            return;
        }
        Vector2 a = Input.GetTouch(0).position;
        Vector2 b = Input.GetTouch(1).position;
        Vector2 center = (a + b) / 2;
        float distance = Vector2.Distance(a, b);
        if (pinching)
        {
            // The world point under the fingers' centre stays under it.
            transform.position += cam.ScreenToWorldPoint(lastCenter) - cam.ScreenToWorldPoint(center);
            if (distance > 0 && lastDistance > 0 && distance != lastDistance)
            {
                cam.orthographicSize = Mathf.Clamp(cam.orthographicSize * lastDistance / distance, MinSize, MaxSize);
                OnCameraZoom?.Invoke(cam.orthographicSize);
            }
        }
        lastCenter = center;
        lastDistance = distance;
        pinching = true;
    }
}
