/*
 * A note panel whose child slides between a low resting height and a point 1200 units above it.
 * The counted initNote and initFail raise it with a mask fade, a sound and text, and set isInit
 * only when the rise tween finishes; the short initNote snaps it to the low position, and
 * initNoteFinished arms it. A press while armed lowers it and fades the mask. When the fade ends
 * it reloads scene 0 after a failure, starts the next goal, or shows the shovel or gains depending
 * on whether a count was shown. isInit keeps presses during tweens from acting.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class NoteController : MonoBehaviour, IPointerDownHandler {
    private bool isInit;
    private bool isGoal;
    private RectTransform t_Note;
    public DigitsManager digitsManager;
    private Image imgMask;
    [SerializeField]
    private Image imgCrop, imgArea;
    [SerializeField]
    private Text textDesc, textNow, textNeed;
    private float lowPosY;
    private float highPosY;
    //fail時是true，黑色遮罩以下為false。
    private bool isFail;

    void Start() {
        t_Note = transform.GetChild(0).GetComponent<RectTransform>();
        // lowPosY comes from the child's scene position, so the note must be laid out lowered; a
        // low of -900 gives a high of 300.
        lowPosY = t_Note.localPosition.y;
        highPosY = lowPosY + 1200;
        imgMask = GetComponent<Image>();
    }

    //提供菜單上文字資料。// 解鎖之後進這
    public void initNote(Sprite spCrop, bool isArea, string text, int iNow, int iNeed, bool _isGoal=true) {
        // Cleared first so a press during the half-second rise is ignored; the tween's OnComplete
        // sets it again.
        isInit = false;
        imgCrop.sprite = spCrop;
        imgCrop.SetNativeSize();
        imgArea.gameObject.SetActive(isArea);
        /*
         * Unlock 後的界面裡面有顯示目標農作物
         * 顯示 5/20 之類的數字
         *
         * */

        //根據圖片調整Size
        if (spCrop == SpriteManager.Instance.shovel_icon || spCrop == SpriteManager.Instance.pig_icon) {
            imgCrop.rectTransform.localScale = 1.5f * Vector3.one;
        } else {
            imgCrop.rectTransform.localScale = 2f * Vector3.one;
        }

        imgMask.DOFade(0.3f, 1);
        t_Note.DOLocalMoveY(this.highPosY, 0.5f).OnComplete(() => {
            isInit = true;
        });
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_up);
        // Real newlines become carriage returns, then Regex.Unescape turns escape sequences typed
        // into the text, such as a backslash followed by n, into real characters.
        text = text.Replace("\n", "\r");
        textDesc.text = Regex.Unescape(text);

        // A negative count shows nothing; with iNow 5 and iNeed 20 the texts read "5" and "/ 20".
        if (iNow < 0) {
            textNow.text = "";
        } else {
            textNow.text = iNow.ToString();
        }

        if (iNeed < 0) {
            textNeed.text = "";
        } else {
            textNeed.text = "/ " + iNeed.ToString();
        }

        // Read when the note closes: true starts the next goal, false shows a digit display.
        isGoal = _isGoal;
    }

    public void initFail(string text,Sprite spCrop)
    {
        //單次開關控制，防止連續輸出
        if (isFail)
        {
            return;
        }
        isFail = true;

        isInit = false;
        if (spCrop!=null)
        {
            imgCrop.sprite = spCrop;
            imgCrop.SetNativeSize();
            //根據圖片調整Size
            if (spCrop == SpriteManager.Instance.pig_icon)
            {
                imgCrop.rectTransform.localScale = 1.5f * Vector3.one;
            }
            else
            {
                imgCrop.rectTransform.localScale = 2f * Vector3.one;
            }
        }
        else
        {
            //沒指定的話關掉
            imgCrop.gameObject.SetActive(false);
        }
        //提示fail都不會是area
        imgArea.gameObject.SetActive(false);

        imgMask.DOFade(0.3f, 1);
        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_up);
        t_Note.DOLocalMoveY(this.highPosY, 0.5f).OnComplete(() => {
            isInit = true;
        });
        textNow.text = "";
        textNeed.text = "";
        text = text.Replace("\n", "\r");
        textDesc.text = Regex.Unescape(text);
    }

    //一開始進來
    public void initNote(Sprite spCrop, bool isArea, string text) {
        imgCrop.sprite = spCrop;
        imgCrop.SetNativeSize();

        //根據圖片調整Size
        if (spCrop == SpriteManager.Instance.shovel_icon || spCrop == SpriteManager.Instance.pig_icon) {
            // The first-entry note uses smaller scales (0.7 and 1) than the raised note (1.5 and
            // 2), and leaves isInit to initNoteFinished.
            imgCrop.rectTransform.localScale = 0.7f * Vector3.one;
        } else {
            imgCrop.rectTransform.localScale = 1f * Vector3.one;
        }

        SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_up);
        // A zero duration snaps the note to its low position.
        t_Note.DOLocalMoveY(this.lowPosY, 0);
        imgArea.gameObject.SetActive(isArea);
        textDesc.text = text;
        textNow.text = textNeed.text = "";
    }

    //第一個遊戲目標
    public void initNoteFinished() {
        isInit = true;
    }

    //點數字解釋來到這，進入點數字後關掉解釋
    public void OnPointerDown(PointerEventData eventData) {
        if (isInit) {
            isInit = false;
            SoundManager.Instance.PlaySingle(SoundManager.Instance.ac_task_scroll_down);
            t_Note.DOLocalMoveY(lowPosY, 0.5f);
            // The branching runs in the fade's completion callback, so the scene change or the
            // next display starts only after the half-second fade.
            GetComponent<Image>().DOFade(0f, 0.5f).OnComplete(() => {

                // A click on the failure note restarts from scene 0, as the R key does.
                if (isFail)
                {
                    SceneManager.LoadScene(0);
                    return;
                }

                if (isGoal) {
                    // Any button moves on to the next goal, since the closed note can't be
                    // opened again.
                    digitsManager.initNextGoal();
                } else {
                    // textNow is empty after a negative iNow, after initFail or after the short
                    // initNote, and an empty count picks the shovel display.
                    if (textNow.text=="") {
                        //顯示數字中最上面是挖
                        digitsManager.ShowShovel();
                    } else {
                        digitsManager.ShowGains();
                    }
                }
            });
        }
    }
}
