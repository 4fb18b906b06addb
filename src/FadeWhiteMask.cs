using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The white overlay of the older demo's pause: it fades in when the game pauses and out when the
/// game goes on.
/// </summary>
public class FadeWhiteMask : MonoBehaviour
{
    private static Image whiteMask;

    void Awake()
    {
        whiteMask = GetComponent<Image>();
    }

    public static void FadeInWhiteMask()
    {
        whiteMask.DOKill();
        whiteMask.DOFade(0.7f, 0.3f);
    }

    public static void FadeOutWhiteMask()
    {
        whiteMask.DOKill();
        whiteMask.DOFade(0f, 0.3f);
    }
}
