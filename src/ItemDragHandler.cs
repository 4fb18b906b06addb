/*
 * Tool buttons share one static selection. Pressing an interactable button makes its state the
 * current manipulation state, grows it to 1.2 and shrinks the previously selected button back to
 * 1. Dragging has an effect only for a button whose state is Harvest: it shrinks to half size,
 * follows the pointer across the canvas, and on release slides back to where it started and clears
 * the shared selection. Update clears the selection too when the current state equals this
 * button's state but the button has turned non-interactable. Start must run first, because it
 * caches the canvas, start position and Button that every handler reads.
 */
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine;
public class ItemDragHandler : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IBeginDragHandler, IPointerUpHandler
{
    void Start()
    {
        // myCanvas is static, so each instance writes the same object found by the name "Canvas";
        // RestoreSelectedTile reaches DigitsManager through it.
        myCanvas = GameObject.Find ("Canvas").GetComponent<Canvas> ();
        originalPos = transform.localPosition;
        button = GetComponent<Button> ();
        
    }

    void Update(){
        if (currentState == btnState && !button.interactable) {
            resetButton ();
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if (!button.interactable) {
            return;
        }
        if (btnState != ManipulationState.Harvest) {
            return;
        }
        // The mouse position goes into the canvas's local space using the canvas camera, then back
        // to world space so the button sits under the pointer.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out Vector2 pos);
        transform.position = myCanvas.transform.TransformPoint (pos);
    }
    public void OnEndDrag(PointerEventData eventData) {
        if (btnState != ManipulationState.Harvest) {
            return;
        }
        resetButton ();
    }
    //重置整個狀態。
    public static void resetState() {
        print ("reset state");
        if (currentState != ManipulationState.None) {
            // Static, so it clears the selection whichever button holds it; unlike resetButton it
            // moves no button back.
            selectedButton.transform.DOScale (1f, 0.1f);
            SoundManager.Instance.PlaySingle (SoundManager.Instance.ac_illegal);
        }
        currentState = ManipulationState.None;
        selectedButton = null;
    }

    //重置按鈕。
    void resetButton() {
        print ("reset button");
        if (currentState != ManipulationState.None) {
            // The return targets the local position captured in Start, so it stays right if the
            // parent moves.
            transform.DOLocalMove (originalPos, 0.1f).SetEase(Ease.InBack);
            transform.DOScale (1f, 0.1f);
        }
        currentState = ManipulationState.None;
        selectedButton = null;
    }

    public void OnPointerDown(PointerEventData eventData) {
        //當按鈕不能按就不執行。
        if(!button.interactable){
            SoundManager.Instance.PlaySingle (SoundManager.Instance.ac_illegal);
            return;
        }
        //當按下的按鈕跟當前按鈕狀態不一樣的話就執行。
        if (currentState == ManipulationState.None || currentState != btnState) {

            //上一個選擇的按鈕回到原來大小
            if (selectedButton) {
                selectedButton.transform.DOScale (1f, 0.1f);
            }
            SoundManager.Instance.PlaySingle (SoundManager.Instance.ac_click);

            currentState = btnState;
            selectedButton = gameObject;
            gameObject.transform.DOScale (1.2f, 0.1f);
            print ("current state:" + currentState);
        }
    }
    public void OnBeginDrag(PointerEventData eventData) {
        if (!button.interactable) {
            return;
        }
        if (btnState != ManipulationState.Harvest) {
            return;
        }
        transform.DOScale (0.5f, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData){
    }


    /// <summary>
    /// Shared by every instance, so only one tool is chosen at a time.
    /// </summary>
    public static ManipulationState currentState = ManipulationState.None;
    public static GameObject selectedButton = null;
    public static Canvas myCanvas;

    Button button;
    Vector3 originalPos;
    /// <summary>
    /// Set per button in the inspector; compared with currentState to tell whether this button is
    /// the active tool.
    /// </summary>
    [SerializeField]
    private ManipulationState btnState;
}
