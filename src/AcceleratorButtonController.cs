/*
 * Keeps a two-state speed flag that sets Time.timeScale to 1 or 2, shows it on the button's sprite
 * and on a child particle object, and raises OnAccelerateStateChange after each press. Start must
 * run before the first press, because it caches the sprites that UpdateDisplay later swaps in.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Toggles the game between normal and double time scale and broadcasts each change to listeners of
/// OnAccelerateStateChange.
/// </summary>
public class AcceleratorButtonController : MonoBehaviour
{
    private bool isTwiceSpeed;
    private Sprite highlightedSprite;
    private Sprite disabledSprite;
    private Transform particle;

    public delegate void AccelerateStateChange(bool isSpeedUp);
    public static event AccelerateStateChange OnAccelerateStateChange;

    private void Start()
    {
        isTwiceSpeed = false;
        Time.timeScale = isTwiceSpeed ? 2 : 1;
        // These sprites are cached before UpdateDisplay overwrites the sprite state, so the
        // original highlighted sprite stays available as the double-speed look.
        highlightedSprite = GetComponent<Button>().spriteState.highlightedSprite;
        disabledSprite = GetComponent<Button>().spriteState.disabledSprite;
        particle = transform.GetChild(0);
        particle.gameObject.SetActive(false);
        UpdateDisplay();
    }

    public void onAccelerateButtonPressed()
    {
        isTwiceSpeed = !isTwiceSpeed;
        particle.gameObject.SetActive(isTwiceSpeed);
        Time.timeScale = isTwiceSpeed ? 2 : 1;
        UpdateDisplay();
        if (OnAccelerateStateChange != null)
        {
            OnAccelerateStateChange(isTwiceSpeed);
        }
    }

    private void UpdateDisplay()
    {
        GetComponent<Image>().sprite = isTwiceSpeed ? highlightedSprite : disabledSprite;
        // Pressed, highlighted and selected all get the current sprite, so hovering or clicking
        // shows the same look as the current speed.
        SpriteState _spriteState = GetComponent<Button>().spriteState;
        _spriteState.pressedSprite = GetComponent<Image>().sprite;
        _spriteState.highlightedSprite = GetComponent<Image>().sprite;
        _spriteState.selectedSprite = GetComponent<Image>().sprite;
        // SpriteState is a struct, so the edited copy must be assigned back for the change to take
        // effect.
        GetComponent<Button>().spriteState = _spriteState;
    }

    public bool IsTwiceSpeed()
    {
        return isTwiceSpeed;
    }
}
