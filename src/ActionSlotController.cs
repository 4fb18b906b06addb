/*
 * Drives one action button in the side panel: its background sprite for hover, press, selected and
 * disabled looks, its scale while selected, and for the Poo action a count shown in a child label.
 * Pressing an enabled slot asks ControlManager to select or clear the action. ControlManager's
 * OnActionSelected then reaches every slot, so the matching slot toggles and the others unselect.
 * Right-clicks unselect, and OnPooNumAdjust changes the Poo count and disables the slot at zero.
 * Handlers are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class ActionSlotController : MonoBehaviour,
                                    IPointerDownHandler,
                                    IPointerEnterHandler,
                                    IPointerExitHandler,
                                    IPointerClickHandler
{

    [SerializeField]
    GameAction actionName;
    Image iconBg;
    Image iconImage;
    Sprite icon;
    [SerializeField]
    Sprite normalSprite;
    [SerializeField]
    Sprite hoverSprite;
    [SerializeField]
    Sprite clickSprite;
    [SerializeField]
    Sprite disableSprite;
    [SerializeField]
    Sprite disableIcon;
    bool actionSelected;
    bool actionDisabled;

    /// <summary>
    /// Current Poo count, first read from the PooNum label's text; it is used only when actionName
    /// is Poo.
    /// </summary>
    int pooNum;
    TextMeshProUGUI pooNumText;
    static Sprite spPoo;
    void Awake()
    {
        iconBg = GetComponent<Image>();
        iconImage = transform.Find("Icon").GetComponent<Image>();
        // The icon set in the scene is cached so that UpdatePooNum can restore it after showing
        // disableIcon.
        icon = iconImage.sprite;
        spPoo = Resources.Load<Sprite>("Sprites/btn_poo_v1");

        if (actionName == GameAction.Poo)
        {
            pooNumText = transform.Find("PooNum").GetComponent<TextMeshProUGUI>();
            // int.Parse throws if the label text is not an integer, so the Poo slot's PooNum label
            // must start with a number.
            pooNum = int.Parse(pooNumText.text);
            if (pooNum < 1)
            {
                actionDisabled = true;
                iconBg.sprite = disableSprite;
                iconImage.sprite = disableIcon;
            }
        }

        ControlManager.OnRightClicked += Unselect;
        ControlManager.OnActionSelected += CheckActionSelect;
        ControlManager.OnPooNumAdjust += UpdatePooNum;
    }

    void OnDestroy()
    {
        ControlManager.OnRightClicked -= Unselect;
        ControlManager.OnActionSelected -= CheckActionSelect;
        ControlManager.OnPooNumAdjust -= UpdatePooNum;
    }

    public bool ActionDisabled
    {
        get { return actionDisabled; }
        set { actionDisabled = value; }
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (!actionDisabled)
        {
            iconBg.sprite = hoverSprite;
        }
        ControlManager.Instance.HoverAction(actionName);
    }
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        // A selected slot keeps its current sprite on exit instead of reverting to the normal one.
        if (!actionSelected && !actionDisabled)
        {
            iconBg.sprite = normalSprite;
        }
        ControlManager.Instance.HoverActionExit(actionName);
    }
    public void OnPointerClick(PointerEventData pointerEventData)
    {

    }
    public void Unselect()
    {
        transform.DOScale(1, 0.2f);
        actionSelected = false;
        if (!actionDisabled)
        {
            iconBg.sprite = normalSprite;
        }
    }
    void Select()
    {
        transform.DOScale(1.2f, 0.2f);
        actionSelected = true;
    }
    /// <summary>
    /// Every slot receives every selection event. The slot whose action matches toggles, scaling to
    /// 1.2 when selected and back to 1 when unselected, and every other slot unselects.
    /// </summary>
    void CheckActionSelect(GameAction _actionName)
    {
        if (_actionName == actionName)
        {
            if (!actionSelected)
            {
                Select();
            }
            else
            {
                Unselect();
            }
        }
        else
        {
            Unselect();
        }
    }
    void UpdatePooNum(int num, Vector3 flyFromPos)
    {
        if (actionName == GameAction.Poo)
        {
            // num is a signed change. For example, a count of 2 with num -2 gives 0, which
            // disables the slot and swaps in the disabled sprites; any other result re-enables it
            // with the normal sprites.
            int newPooNum = pooNum + num;
            if (newPooNum == 0)
            {
                actionDisabled = true;
                iconBg.sprite = disableSprite;
                iconImage.sprite = disableIcon;
            }
            else
            {
                actionDisabled = false;
                iconBg.sprite = normalSprite;
                iconImage.sprite = icon;
            }
            pooNum = newPooNum;
            pooNumText.text = pooNum.ToString();

        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!actionDisabled)
        {
            SoundManager.Instance.PlayClick();
            iconBg.sprite = clickSprite;
            // An unselected slot sends its action, icon and Poo count; a selected one sends
            // GameAction.Null with no icon, which clears the selection.
            if (!actionSelected)
            {
                ControlManager.Instance.UpdateActionSelect(actionName, icon, pooNum);
            }
            else
            {
                ControlManager.Instance.UpdateActionSelect(GameAction.Null, null, 0);
            }
        }
        else
        {
            SoundManager.Instance.PlayIllegal();
        }

    }
}
