/*
 * Rejects pointer hits closer than raycastRaydius to this image's position, so only hits beyond
 * that distance register.
 */
using UnityEngine;
using UnityEngine.UI;
public class ImageRaycast : Image
{
    public float raycastRaydius = 30f;
    public override bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        if(Vector2.Distance(rectTransform.position, sp) < raycastRaydius)
            return false;
        return true;
    }
}
