/*
 * Shows season banners and plays the season transition animation in response to WeatherManager's
 * static events. A pre-change event fades in an "X is coming" label; a change event fades in the
 * season name and plays the Close clip at playSpeed. A delayed Invoke hides each label again.
 * Update eases both canvas groups toward their target alphas, so the show and hide methods only
 * set targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class SeasonChangeAnim : MonoBehaviour
{
    /// <summary>
    /// Replaced in Start with the Animation on this object, which must hold a clip named Close.
    /// </summary>
    public Animation anima;
    public Transform text;
    [Range(0.001f, 2f)]
    public float playSpeed;//控制启动速度,两个一起用就能控制动画开始和关闭

    private CanvasGroup seasonChangeCanvasGroup;
    private TextMeshProUGUI tMProSeasonChange;

    [SerializeField] private CanvasGroup seasonComingCanvasGroup;
    [SerializeField] private TextMeshProUGUI tMProSeasonComing;

    public float textStayDuration = 1f;
    public WeatherManager weatherManager;
    private float alphaForChange;
    private float alphaForComing;


    // Start is called before the first frame update
    void Start()
    {
        anima = transform.GetComponent<Animation>();
        if (text != null){ 
            seasonChangeCanvasGroup = text.GetComponent<CanvasGroup>();
            tMProSeasonChange = text.GetChild(0).GetComponent<TextMeshProUGUI>();
            // The change label's child text starts with weatherManager.curSeason.
            tMProSeasonChange.SetText(weatherManager.curSeason);
        }
        WeatherManager.OnSeasonChange += OnSeasonChange;
        WeatherManager.OnSeasonPreChange += OnSeasonPreChange;
    }

    private void OnSeasonPreChange(int season)
    {
        Debug.Log("season pre changed showing");
        Season seasonEnum = (Season)season;
        tMProSeasonComing.SetText(seasonEnum.ToString() + " is coming");
        ComingUIShow();
        // Hides after one clip length at playSpeed plus the stay time: playSpeed 0.5 and
        // textStayDuration 1 give 3 s.
        Invoke("ComingUIHide", 1f / playSpeed + textStayDuration);
    }

    public void OnSeasonChange(int season)
    {
        Season seasonEnum = (Season)season;
        tMProSeasonChange.SetText(seasonEnum.ToString());
        UIShow();
        Invoke("UIHide", 1f / playSpeed + textStayDuration);//显示文字
        //播放向上动画
        anima["Close"].speed = playSpeed;
        anima.Play("Close");
    }

    public void PlayAnima()
    {
        anima["Close"].speed = playSpeed;
        anima.Play("Close");
    }

    IEnumerator OpenAnim()
    {
        yield return new WaitForSeconds(1 / playSpeed - 0.01f);
        // A negative speed plays Close backwards, starting just before a forward run of
        // 1/playSpeed seconds would end.
        anima["Close"].speed = -playSpeed;
        anima.Play("Close");
    }



    private void Update()
    {
        // Both fades depend on this group, so with no text assigned neither label fades.
        if (seasonChangeCanvasGroup != null)
        {
            if(alphaForChange != seasonChangeCanvasGroup.alpha)
            {
                // Exponential ease: at playSpeed 1 and a 0.016 s frame, alpha covers 6.4% of the
                // gap, then snaps once within 0.02 so the comparison above stops firing.
                seasonChangeCanvasGroup.alpha = Mathf.Lerp(seasonChangeCanvasGroup.alpha, alphaForChange, 4f * playSpeed * Time.deltaTime);
                if (Mathf.Abs(seasonChangeCanvasGroup.alpha - alphaForChange) < 0.02f)
                {
                    seasonChangeCanvasGroup.alpha = alphaForChange;
                }
            }

            if(alphaForComing != seasonComingCanvasGroup.alpha)
            {
                seasonComingCanvasGroup.alpha = Mathf.Lerp(seasonComingCanvasGroup.alpha, alphaForComing, 4f * playSpeed * Time.deltaTime);
                if (Mathf.Abs(seasonComingCanvasGroup.alpha - alphaForComing) < 0.02f)
                {
                    seasonComingCanvasGroup.alpha = alphaForComing;
                }
            }
        }
    }

    public void UIShow()
    {
        alphaForChange = 1f;
    }

    public void UIHide()
    {
        alphaForChange = 0f;
    }

    public void ComingUIShow()
    {
        alphaForComing = 1f;
    }

    public void ComingUIHide()
    {
        alphaForComing = 0f;
    }

    void OnDestroy()
    {
        WeatherManager.OnSeasonChange -= OnSeasonChange;
        WeatherManager.OnSeasonPreChange -= OnSeasonPreChange;
        // Also drops any hide calls still pending from Invoke.
        CancelInvoke();
    }
}
