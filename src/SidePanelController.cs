/*
 * Builds the side panel. On Start it clears the scroll content, creates one slot per starting
 * resource, registers each count with GameManager and keys each slot by item name for
 * GetSlotTransform. Pointer enter and exit set ControlManager's hover flag, and ShowPanel and
 * HidePanel slide the panel to fixed x positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class SidePanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject sideSlotPrefab;
    [SerializeField]
    private bool isSeed = true;

    private Transform listContainer;
    private Dictionary<string, Transform> slotDic;

    public Transform GetSlotTransform(string name)
    {
        // Returns null when the name has no slot, including before Start has filled the
        // dictionary.
        Transform ret = null;
        if(slotDic != null)
        {
            if(!slotDic.TryGetValue(name, out ret))
            {
                Debug.Log("can't find "+name+" under the seed panel");
            }
        }
        return ret;
    }

    void Awake()
    {
        //获取第一层级的物体（父物体）  
        listContainer = transform.Find("Viewport").Find("Content");
        slotDic = new Dictionary<string, Transform>();
    }


    private void Start()
    {
        InitSidePanelItems();

        Debug.Log("InitSidePanel");
    }

    private void Update()
    {
    }

    private void InitSidePanelItems()
    {
        listContainer = transform.Find("Viewport").Find("Content");
        if (listContainer.childCount > 0)
        {
            Debug.Log("clear side panel");
            // 遍历返回所有第一层级子物体  
            foreach (Transform child in listContainer)
            {
                // Destroy takes effect at the end of the frame, so the old children stay in the
                // container until then.
                Destroy(child.gameObject);
            }
        }
        slotDic.Clear();

        Resource[] inventory = LevelDataBase.getInitResources();

        for (int i = 0; i < inventory.Length; i++)
        {
            GameObject go = Instantiate(sideSlotPrefab, listContainer);
            go.GetComponent<SideSlotController>().SetupUIInfo(inventory[i].name, inventory[i].num);
            GameManager.Instance.UpdateItemNumDic(inventory[i].name, inventory[i].num, true);
            // A duplicate resource name overwrites the key, so lookups return the later slot.
            slotDic[inventory[i].name]= go.transform;
        }
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        ControlManager.Instance.HoverOnSidePanel = true;
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        ControlManager.Instance.HoverOnSidePanel = false;
    }

    private void CheckActionSelect(GameAction _actionName)
    {
        // Only the Seed action shows the panel; any other action hides it.
        if (_actionName == GameAction.Seed)
        {
            ShowPanel();
            return;
        }
        HidePanel();
    }

    private void ShowPanel()
    {
        transform.DOMoveX(45, 0.3f);
    }
    
    private void HidePanel()
    {
        transform.DOMoveX(-90, 0.3f);
        // Also scrolls the list back to the top, so it reopens there.
        transform.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0, 1.0f);
    }
}
