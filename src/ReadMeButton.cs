/*
 * While the input state is Harvest, hovering turns on DigitsManager's money-left display and
 * records a highlight type parsed from this object's name minus its first three characters;
 * leaving turns the display off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ReadMeButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public static ManipulationState highlightType;
    public InputManager inputManager;
    public void OnPointerEnter(PointerEventData eventData) {
        if (inputManager.manipulationState == ManipulationState.Harvest) {
            inputManager.digitsManager.isShowMoneyLeft = true;
            // Enum.Parse throws if the rest of the name isn't a ManipulationState member, for
            // example "btnHarvest" gives Harvest.
            highlightType =(ManipulationState)Enum.Parse(typeof(ManipulationState),name.Substring(3));
        }
    }
    public void OnPointerExit(PointerEventData eventData) {
        if (inputManager.manipulationState == ManipulationState.Harvest) {
            inputManager.digitsManager.isShowMoneyLeft = false;
        }
    }
}
