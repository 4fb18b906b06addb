// Stand-in for the Unity engine's UnityEngine.UI: Image, RawImage, Text, Button, Toggle, Slider,
// InputField, Dropdown, ScrollRect and the layout groups as plain data holders with their events
// (nothing is drawn; Button and Toggle answer pointer clicks).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// UI components hold state and fire their UnityEvents only when a setter changes the value;
    /// Button and Toggle react to the host's clicks through IPointerClickHandler.
    /// </summary>
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public int fillOrigin;
        public bool fillClockwise = true;
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp(value, 0, 1); }
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
        /// <summary>
        /// Always true here; Unity's Image may reject points by sprite alpha when
        /// alphaHitTestMinimumThreshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public SpriteState spriteState;
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here; Unity's Button ignores all but the left.
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            // Like Button here, ignores which pointer button was used, while Unity's Toggle
            // answers only the left.
            if (interactable && isActiveAndEnabled) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        float current;
        public float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.RoundToInt(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string current = "";
        public string text
        {
            get => current;
            set
            {
                if (current == (value ?? "")) return;
                current = value ?? "";
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int current;
        public int value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, 0, Mathf.Max(0, options.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<string> names) { foreach (var n in names) options.Add(new OptionData(n)); }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public Vector2 normalizedPosition = new Vector2(0, 1);
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition.y = value; }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment;
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public Corner startCorner;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity recomputes the layout of the root and its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
