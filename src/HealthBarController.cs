/*
 * Controls a panel of feed, grow and hungry fill bars. Each Update method maps a 0 to 1 value into
 * the fill range between two offsets. ResetBar hides the panel and empties the bars, and
 * SetImageAlpha fades all four images together.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarController : MonoBehaviour
{
    private const float startOffset = 0.06f;
    private const float endOffset = 0.06f;
    [SerializeField]
    Image imgBackground;
    [SerializeField]
    Image imgFeedBar;
    [SerializeField]
    Image imgGrowBar;
    [SerializeField]
    Image imgHungryBar;

    public bool isActive {
        get { return imgBackground.gameObject.activeInHierarchy; }
    }
    void Start()
    {
        ResetBar();

    }

    public void ActiveBar()
    {
        imgBackground.gameObject.SetActive(true);
    }

    public void ResetBar()
    {
        imgBackground.gameObject.SetActive(false);
        UpdateFeedBar(0);
        UpdateGrowBar(0);
        UpdateHungryBar(0);
    }

    public void UpdateGrowBar(float value)
    {
        // With both offsets at 0.06, the fill runs from 0.06 at value 0 to 0.94 at value 1. For
        // example, 0.5 gives 0.06 + 0.5 * 0.88 = 0.5.
        imgGrowBar.fillAmount = startOffset + value * (1 - endOffset - startOffset);
    }

    public void UpdateFeedBar(float value)
    {
        imgFeedBar.fillAmount = startOffset + value * (1 - endOffset - startOffset);
    }
    public void UpdateHungryBar(float value)
    {
        imgHungryBar.fillAmount = startOffset + value * (1 - endOffset - startOffset);
    }

    public void SetImageAlpha(float value)
    {
        SetColorAlpha(imgFeedBar, value);
        SetColorAlpha(imgBackground, value);
        SetColorAlpha(imgGrowBar, value);
        SetColorAlpha(imgHungryBar, value);
    }

    void SetColorAlpha(Image image, float value)
    {
        // Color is a struct, so a new one with the old RGB and the new alpha is assigned back.
        image.color = new Color(image.color.r, image.color.g, image.color.b, value);
    }
}
