// Stand-in for the Unity engine's UnityEngine.EventSystems: the pointer interfaces, PointerEventData
// and EventSystem.current; the host sends a pointer event to the target or its nearest parent that
// handles it.
using System;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position;
        public GameObject pointerEnter;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : Behaviour
    {
        /// <summary>
        /// Each read here searches the live scene for the first EventSystem on an active object;
        /// Unity's current is the EventSystem most recently enabled.
        /// </summary>
        public static EventSystem current => Object.FindObjectOfType<EventSystem>();
        public bool IsPointerOverGameObject() => Input.PointerOverUI;
        /// <summary>
        /// pointerId is ignored here and every pointer gets the same answer; Unity checks the given
        /// pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => Input.PointerOverUI;

        /// <summary>Sends a pointer event to the target or its nearest parent with a handler of type T.</summary>
        public static GameObject Send<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class
        {
            for (var t = target ? target.transform : null; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<T>();
                bool any = false;
                foreach (var h in handlers)
                {
                    if (h is Behaviour b && (!b.enabled || !b.gameObject.activeInHierarchy)) continue;
                    any = true;
                    try { call(h, data); } catch (Exception e) { Debug.LogException(e); }
                }
                if (any) return t.gameObject;
            }
            return null;
        }
    }
}
