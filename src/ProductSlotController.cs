/*
 * Shows one product of a side slot as an icon with a count, loading the sprite by item name from
 * Resources. After init, it listens to ControlManager's static item-count event and adds each
 * change for its item to the number in its label. It sends the new total to GameManager and, while
 * visible, flies copies of the icon between the slot and a given position. Forward changes fly in
 * from a world position; reverse changes fly out, and the last icon announces its arrival through
 * SideSlotController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ProductSlotController : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI iconNumText;

    /// <summary>
    /// Set only by init; until then no count event matches this slot.
    /// </summary>
    private string itemName;

    // Awake is called when the script instance is being loaded.
    void Awake() {
        // The event is static, so the handler is removed in OnDestroy so that a destroyed slot is
        // not called.
        ControlManager.OnItemNumAdjust += AdjustItemNum;
    }    
    // OnDestroy is called when the gameobj is removed.
    void OnDestroy() {
        ControlManager.OnItemNumAdjust -= AdjustItemNum; 
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Must run before any count event, since the "0" it writes is the running total that
    /// AdjustItemNum parses.
    /// </summary>
    public void init(string name) {
        itemName = name;
        iconNumText.text = "0";
        icon.sprite = getSprite(itemName);
        icon.SetNativeSize();
    }

    private static Sprite getSprite(string name)
    {
        // Builds the Resources path from the item name; when no sprite has that name the load
        // returns null and the icon is left empty.
        return Resources.Load<Sprite>("Sprites/Items/" + name);
    }

    private void AdjustItemNum(string _itemName, int _adjustAmount, Vector3 flyFromPos, bool isReverse = false) {
        if (itemName == _itemName) {
            // The count lives only in the label: text "2" and an adjustment of 3 give "5", which
            // is also sent to GameManager.
            int newNum = int.Parse(iconNumText.text);
            newNum += _adjustAmount;
            iconNumText.text = newNum.ToString();
            GameManager.Instance.UpdateItemNumDic(itemName, newNum, false);

            // Inactive slots still update their count but skip the animation.
            if(gameObject.activeInHierarchy){
                Debug.Log("going to play fly to animation for " + itemName);
                PlayFlyToAnimation(_adjustAmount, icon.sprite, flyFromPos, isReverse);
            }
        }
   }

    private void PlayFlyToAnimation(int _adjustNum, Sprite spIcon, Vector3 flyFromPos, bool isReverse = false) {
        if (_adjustNum == 0) {
            Debug.Log("_adjustNum can't be 0");
            return;
        }
        // Forward removals have no animation; only reverse calls animate a negative amount.
        if (_adjustNum < 0 && !isReverse) {
            return;
        }
        Vector2 fromPos, toPos;
        if (!isReverse) {
            toPos = GetComponent<RectTransform>().position;
            fromPos = WorldToCanvas.WorldToCanvasPosition(flyFromPos);
            Debug.Log("fly from" + fromPos + " to" + toPos);
        } else {
            fromPos = GetComponent<RectTransform>().position;
            toPos = flyFromPos;
            Debug.Log("fly from" + fromPos + " to" + toPos);
        }
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        // One icon per unit: an amount of -3 spawns three icons starting 0, 0.1 and 0.2 s apart,
        // each popping to 1.2x and back while it moves for 0.5 s.
        for (int i = 0; i < Mathf.Abs(_adjustNum); i++) {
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
            img.sprite = spIcon;
            img.color = Color.white;
            img.SetNativeSize();
            go.GetComponent<RectTransform>().DOScale(1.2f * Vector3.one, 0.1f).SetDelay(i * 0.1f).SetEase(Ease.Linear).OnComplete(() => go.GetComponent<RectTransform>().DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack));
            // Each icon destroys itself when its move ends, so none are left on the canvas. The
            // last icon flown to a client announces its arrival, as the side slots do.
            bool isLast = isReverse && i == Mathf.Abs(_adjustNum) - 1;
            go.GetComponent<RectTransform>().DOMove(toPos, 0.5f).SetDelay(i * 0.1f).OnComplete(() => {
                Destroy(go);
                if (isLast) SideSlotController.FlyToAnimationFinishedAt(flyFromPos);
            });
        }
    }
}
