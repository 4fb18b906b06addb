/*
 * Shows a short description panel for the selected action or item and fades it in or out, driven
 * by ControlManager events that are subscribed only while the object is enabled. An action
 * selection picks a fixed text per GameAction, an item selection shows the description string
 * passed with the event, and a clear fades the background and text to zero. The descShowing flag
 * keeps the fade-in from restarting when the selection changes while the panel is already visible.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ActionDescController : MonoBehaviour
{
    private Image descBg;
    private TextMeshProUGUI descText;

    bool descShowing;

    /// <summary>
    /// Each handler added here is removed in OnDisable, so a disabled panel does not react to
    /// selections.
    /// </summary>
    void OnEnable() {
      ControlManager.OnActionSelected += ShowActionSelected;
      ControlManager.OnClearAction += HideDesc;
      ControlManager.OnItemSelected += ShowItemSelected;
    }

    void OnDisable() {
      ControlManager.OnActionSelected -= ShowActionSelected;
      ControlManager.OnItemSelected -= ShowItemSelected;      
      ControlManager.OnClearAction -= HideDesc;
    }

    // Use this for initialization
    void Start()
    {
        descBg = GetComponent<Image>();
        descText = transform.Find("ActionDescText").GetComponent<TextMeshProUGUI>();

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void ShowActionSelected(GameAction actionName)
    {
        // GameAction values without a case hit the default branch, which keeps the previous text
        // but still fades the panel in below.
        switch (actionName)
        {
            case GameAction.Shovel:
                descText.text = "Shovel<br>Dig out items, extend ponds, fill ponds";
                break;
            case GameAction.Seed:
                descText.text = "Seed<br>Pick seed and plant crops";
                break;
            case GameAction.Water:
                descText.text = "Watering<br>Watering crops, ground and ponds";
                break;
            case GameAction.Poo:
                descText.text = "Fertilize<br>Fertilize the ground for plants";
                break;
            case GameAction.Pickup:
                descText.text = "Collect<br>Collect manures";
                break;
            case GameAction.Raise:
                descText.text = "Livestock<br>Raise livestocks";
                break;
            case GameAction.Feed:
                descText.text = "Feeding<br>Feeding livestocks";
                break;
            case GameAction.Harvest:
                descText.text = "Harvest<br>Harvest crops and livestocks";
                break;
            default:
                break;

        }
        if (!descShowing)
        {
            // The background fades to 0.4 alpha over 0.3 seconds so it stays partly see-through,
            // while the text fades to fully opaque.
            descBg.DOFade(0.4f, 0.3f);
            descText.DOFade(1, 0.3f);
            descShowing = true;
        }
    }

    private void ShowItemSelected(Item itemInfo, string desc, bool isAnimal)
    {
        descText.text = desc;
        if (!descShowing)
        {
            descBg.DOFade(0.4f, 0.3f);
            descText.DOFade(1, 0.3f);
            descShowing = true;
        }
    }

    private void HideItemSelected(Item itemInfo, string desc, bool isAnimal)
    {
        HideDesc();
    }

    private void HideDesc()
    {
        // The fade runs without checking descShowing, so every clear event restarts it even when
        // the panel is already hidden.
        descBg.DOFade(0f, 0.3f);
        descText.DOFade(0f, 0.3f);
        descShowing = false;
    }

    private void HideDescStr(GameAction _name)
    {
        HideDesc();
    }
}
