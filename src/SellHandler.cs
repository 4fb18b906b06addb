/*
 * While the input state is neither Shovel nor Harvest, hovering turns on DigitsManager's
 * money-left display and leaving turns it off. In those two states hovering leaves the display as
 * it is; ReadMeButton handles the Harvest case.
 */
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine;

public class SellHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
    public InputManager inputManager;
    
    public void OnPointerClick(PointerEventData eventData) {
    }
    public void OnPointerEnter(PointerEventData eventData) {
        if (inputManager.manipulationState != ManipulationState.Shovel && inputManager.manipulationState != ManipulationState.Harvest) {
            inputManager.digitsManager.isShowMoneyLeft = true;
        }
    }
    public void OnPointerExit(PointerEventData eventData) {
        if (inputManager.manipulationState != ManipulationState.Shovel && inputManager.manipulationState != ManipulationState.Harvest) {
            inputManager.digitsManager.isShowMoneyLeft = false;
        }
    }
}
