/*
 * Fades a full-screen image from opaque black to clear over one second when the scene starts. Fade
 * can later tween its alpha to any value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeScene : MonoBehaviour
{
    private float imageAlpha;
    private Image fadeImg;

    // Use this for initialization
    void Start()
    {
        fadeImg = transform.Find("FadeImage").GetComponent<Image>();
        imageAlpha = 1;
        fadeImg.color = Color.black;
        
        Fade(0, 1);
    }

    public void  Fade(float endValue, float duration)
    {
        fadeImg.DOFade(endValue,duration);
    }
}
