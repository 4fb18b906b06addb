/*
 * Hides the action buttons the current level does not allow and reports pointer hover over the
 * side panel to ControlManager. In Start each child is matched by name against
 * LevelDataBase.getActions(). The child named Accelerate stays visible even when it is not listed,
 * and Harvest is also hidden when GameManager's isHarvestButton is off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ActionPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    // Use this for initialization
    void Start()
    {
        string[] actions = LevelDataBase.getActions();
        foreach (Transform act in transform)
        {
            if (!GameManager.Instance.isHarvestButton && act.name == "Harvest")
            {
                act.gameObject.SetActive(false);
            }
            // IndexOf returns -1 for a missing name, so a child is hidden when the level's action
            // list lacks its name.
            if (System.Array.IndexOf(actions, act.name) <= -1 && act.name != "Accelerate")
            {
                act.gameObject.SetActive(false);
            }

        }
    }

    public Transform GetActionSlot(string actionName)
    {
        return transform.Find(actionName);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        ControlManager.Instance.HoverOnSidePanel = true;
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        ControlManager.Instance.HoverOnSidePanel = false;
    }
}
