/*
 * A side-panel slot for one item: it shows the item's icon, its count and a background colored by
 * how well the item grows in the current season, and it adds one product slot per product. It
 * reacts to ControlManager's static events. A click sends the selection to ControlManager, whose
 * OnItemSelected reaches every slot, so the matching slot scales up and the rest scale down. Count
 * adjustments update the number, enable or disable the slot and fly icons in or out. Flying
 * sequences are tracked so that OnDestroy can kill them, and the static fly-finished event tells
 * listeners that an icon has reached a position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class SideSlotController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField]
    private string itemName;
    private int itemNum;
    private Item itemInfo;

    //Image component
    private Image iconBg;
    private Image icon;
    private Sprite iconSprite;
    private TextMeshProUGUI iconNumText;
    [SerializeField]
    private Sprite hoverSprite;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite clickSprite;
    [SerializeField]
    private Sprite disableSprite;
    [SerializeField]
    private Sprite iconDisableSprite;
    [SerializeField]
    private Sprite greenSpite;
    [SerializeField]
    private Sprite yellowSprite;
    [SerializeField]
    private Sprite graySprite;

    /// <summary>
    /// Selected slots scale to 1.5x and unselected ones to 1.2x; disabled slots show gray sprites
    /// and refuse clicks.
    /// </summary>
    private bool itemSelected;
    private bool itemDisabled;
    Color32 hoverColor = new Color32(112, 166, 255, 255);
    Color normalColor = new Color32(255, 255, 255, 255);
    Color clickColor = new Color32(78, 140, 245, 255);
    Color disableColor = new Color32(200, 200, 200, 255);
    [SerializeField]
    private bool isSeed;
    private bool isAnimal;

    [SerializeField]
    private GameObject preProductSlot;

    /// <summary>
    /// Holds only live sequences: each one removes itself when its icon arrives.
    /// </summary>
    private List<Sequence> flyingSequences;

    public delegate void FlyToAnimationFinished(Vector3 flyToPosition);
    public static event FlyToAnimationFinished OnFlyToAnimationFinished;

    /// <summary>
    /// An event can only be raised inside its own class, so this static method lets
    /// ProductSlotController announce an arrival too.
    /// </summary>
    public static void FlyToAnimationFinishedAt(Vector3 flyToPosition)
    {
        if (OnFlyToAnimationFinished != null) OnFlyToAnimationFinished(flyToPosition);
    }


    void Awake()
    {
        ControlManager.OnRightClicked += Unselect;
        ControlManager.OnItemSelected += CheckItemSelect;
        ControlManager.OnActionSelected += ActionUpdate;
        ControlManager.OnItemNumAdjust += AdjustItemNum;
        WeatherManager.OnSeasonChange += CheckSeason;
        // All these handlers are on static events and are removed in OnDestroy.
        flyingSequences = new List<Sequence>();
    }

    // OnDestroy is called when the gameobj is removed.
    void OnDestroy()
    {
        ControlManager.OnRightClicked -= Unselect;
        ControlManager.OnItemSelected -= CheckItemSelect;
        ControlManager.OnActionSelected -= ActionUpdate;
        ControlManager.OnItemNumAdjust -= AdjustItemNum;
        WeatherManager.OnSeasonChange -= CheckSeason;
        foreach(Sequence sequence in flyingSequences)
        {
            // Killing the sequences stops callbacks that would otherwise run after this slot is
            // gone.
            sequence.Kill();
        }
    }

    void Init()
    {
        iconBg = GetComponent<Image>();
        icon = transform.Find("Icon").GetComponent<Image>();
        iconNumText = transform.Find("Num").GetComponent<TextMeshProUGUI>();
    }
    public void SetupUIInfo(string _itemName, int _itemNum)
    {
        itemName = _itemName;

        // SetupUIInfo runs right after Instantiate, before Start, so it looks up the child
        // components itself.
        Init();
        itemInfo = ItemBase.getItemInfo(_itemName);
        // An "Animal" category marks the slot as animal, which both selection matching and the
        // hover calls pass along.
        if(System.Array.Exists(itemInfo.itemCategory, element => element == "Animal"))
        {
            isAnimal = true;
        }
        iconSprite = ItemBase.getItemSeedIcon(_itemName);
        iconDisableSprite = ItemBase.getItemSeedDisableIcon(_itemName);
        icon.sprite = iconSprite;
        icon.SetNativeSize();
        itemNum = _itemNum;
        iconNumText.text = _itemNum.ToString();

        // The season background is set while itemDisabled is still false; a zero count then
        // overrides it with gray.
        CheckSeason(WeatherManager.Instance.GetFirstSeason());
        if (itemNum == 0)
        {
            itemDisabled = true;
            iconBg.sprite = graySprite;
            icon.sprite = iconDisableSprite;
        }

        if (itemInfo.product != null)
        {
            for (int i = 0; i < itemInfo.product.Length; i++)
            {
                // Adds one ProductSlotController child per product name, each starting at 0.
                GameObject go = Instantiate(preProductSlot, transform);
                go.GetComponent<ProductSlotController>().init(itemInfo.product[i]);
            }
        }

    }
    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        string desc = itemInfo.description;
        ControlManager.Instance.HoverItem(itemInfo, desc, isAnimal);

    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        // Enter always sends description; exit sends seedDesc for seed slots.
        string desc = isSeed? itemInfo.seedDesc: itemInfo.description;
        ControlManager.Instance.HoverItemExit(itemInfo, desc, isAnimal);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!itemDisabled)
        {
            SoundManager.Instance.PlayClick();
            //this item haven't been selected
            if (!itemSelected)
            {
                // Clicking an unselected slot selects it through ControlManager; clicking the
                // selected one resets the action to Null instead.
                string desc = itemInfo.description;
                ControlManager.Instance.UpdateItemSelect(itemInfo,iconSprite, itemNum, desc, isAnimal);
                return;
            }
            //click on selected item
            ControlManager.Instance.UpdateActionSelect(GameAction.Null, null, 0);
        }
        else
        {
            SoundManager.Instance.PlayIllegal();
        }
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
    }

    private void Unselect()
    {
        //cancel animation
        transform.DOScale(1.2f, 0.2f);
        itemSelected = false;
        ToggleActive();
    }

    private void ToggleActive()
    {
        // Disabled wins over both selection and season; otherwise the season background is
        // refreshed and the normal icon restored.
        if (itemDisabled)
        {
            iconBg.sprite = graySprite;
            icon.sprite = iconDisableSprite;
            return;
        }
        CheckSeason(WeatherManager.Instance.getCurrentSeason());
        if (itemSelected)
        {
            icon.sprite = iconSprite;
            return;
        }
        icon.sprite = iconSprite;
    }

    private void Select()
    {
        //animation
        transform.DOScale(1.5f, 0.2f);
        itemSelected = true;
    }

    private void CheckItemSelect(Item _itemInfo, string _desc, bool _isAnimal)
    {
        //check if this item matches the item given
        if(_itemInfo.name == itemName && _isAnimal == isAnimal)
        {
            // Matches on both name and animal flag; every other slot unselects.
            Select();
            return;
        }
        Unselect();
    }

    private void ActionUpdate(GameAction _actionName)
    {
        // Any action change unselects every slot.
        Unselect();
    }

    // Interface for adjusting current exsisting numbers
    private void AdjustItemNum(string _itemName, int _adjustNum, Vector3 flyFromPos, bool isReverse = false)
    {
        if(_itemName == itemName)
        {
            // The new total sets the state before it is stored: 2 with -2 gives 0, which disables
            // the slot and grays it; a later change that leaves a positive total enables it again.
            if(itemNum + _adjustNum <= 0)
            {
                itemDisabled = true;
                ToggleActive();
            }
            else
            {
                itemDisabled = false;
                ToggleActive();
            }
            itemNum += _adjustNum;
            iconNumText.text = itemNum.ToString();

            // The running count is sent to GameManager with false, unlike the true used when the
            // panel is built.
            GameManager.Instance.UpdateItemNumDic(itemName, itemNum, false);

            // Hidden slots update their count without spawning icons.
            if (gameObject.activeInHierarchy)
            {
                PlayFlyToAnimation(_adjustNum, icon.sprite, flyFromPos, isReverse);
            }

        }

    }

    // animtaion related functions 
    private void PlayFlyToAnimation(int _adjustNum, Sprite spIcon, Vector3 flyFromPos, bool isReverse = false) {
        if (_adjustNum == 0) {
            Debug.Log("_adjustNum can't be 0");
            return;
        }
        // Removals animate only when reversed; forward calls animate additions only.
        if (_adjustNum < 0 && !isReverse) {
            return;
        }
        Vector2 fromPos, toPos;
        // Forward icons start at the world position converted to canvas space and end at this
        // slot; reverse icons leave this slot for flyFromPos.
        if (!isReverse) {
            toPos = GetComponent<RectTransform>().position;
            fromPos = WorldToCanvas.WorldToCanvasPosition(flyFromPos);
        } else {
            fromPos = GetComponent<RectTransform>().position;
            toPos = flyFromPos;
        }
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        int adjustNum = Mathf.Abs(_adjustNum);
        // Icon i waits i*0.1 s, so a reversed -3 sends three icons 0.1 s apart, each moving for
        // 0.5 s.
        for (int i = 0; i < adjustNum; i++) {
            Sequence flyingSequence = DOTween.Sequence();
            flyingSequence.SetAutoKill(true);
            flyingSequences.Add(flyingSequence);
            GameObject go = new GameObject();
            go.transform.SetParent(canvasTransform);
            go.name = isReverse.ToString();
            Image img = go.AddComponent<Image>();
            if (!isReverse) {
                go.GetComponent<RectTransform>().anchoredPosition = fromPos;
            } else { 
                go.GetComponent<RectTransform>().position = fromPos;
            }
            go.GetComponent<RectTransform>().localScale = Vector3.one;
            img.sprite = iconSprite;
            img.SetNativeSize();
            flyingSequence.PrependInterval(i * 0.1f);
            // Only incoming icons pop to 1.2x and back before they move.
            if (!isReverse)
            {
                flyingSequence.Append(go.GetComponent<RectTransform>().DOScale(1.2f * Vector3.one, 0.1f).SetDelay(i * 0.1f).SetEase(Ease.OutExpo));
                flyingSequence.Append(go.GetComponent<RectTransform>().DOScale(Vector3.one, 0.1f).SetEase(Ease.InQuad));
            }
            flyingSequence.Append(go.GetComponent<RectTransform>().DOMove(toPos, 0.5f));
            flyingSequence.AppendCallback(() =>
            {
                Destroy(go);
                flyingSequences.Remove(flyingSequence);
                Debug.Log("flying sequence get removed");
            });
            // For reversed flights the last icon raises OnFlyToAnimationFinished with its target
            // after it lands.
            if(i == adjustNum - 1)
            {
                if (!isReverse) break;
                flyingSequence.AppendCallback(() =>
                {
                    if (OnFlyToAnimationFinished != null) OnFlyToAnimationFinished(flyFromPos);
                });
            }
            flyingSequence.Play();
        }
    }

    // sprite related function 

    private void OnSeasonChangeSetBgSprite(int curSeason)
    {
        //if this item is not in seed type
        //ignores all season, background no need to change
        if(itemInfo.growthBuff.Length == 0)
        {
            // With no growth buffs the buff counts as 1, which gives the yellow background.
            iconBg.sprite = SetBgSprite(1);
            return;
        }

        // One buff per season, indexed by the season number.
        float growthBuff = itemInfo.growthBuff[curSeason];
        iconBg.sprite = SetBgSprite(growthBuff);
    }

    private Sprite SetBgSprite(float growthBuff)
    {
        // Thresholds: a buff of 0.2 gives gray, 0.8 gives yellow and 1.5 gives green.
        if (growthBuff < 0.3)
        {
            //gray
            return graySprite;
        }
        else if (growthBuff < 1.2)
        {
            //normal
            return yellowSprite;
        }
        else
        {
            //not gray nor yellow, but not exactly gree either
            return greenSpite;
        }
    }
    private void CheckSeason(int curSeason)
    {
        // A disabled item stays gray whatever the season.
        if (itemDisabled)
        {
            iconBg.sprite = graySprite;
            return;
        }
        // The poo item keeps the normal background in every season.
        if(string.Equals(itemName, "poo"))
        {   
            iconBg.sprite = normalSprite;
            return;
        }
        OnSeasonChangeSetBgSprite(curSeason);
    }

}
