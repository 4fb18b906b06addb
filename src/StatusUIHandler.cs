using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Forwards a press on a tile status icon to the tile that owns it.
/// </summary>
public class StatusUIHandler : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            // The search starts at the parent; icons with no TileController above them are
            // ignored.
            TileController controller = transform.parent.GetComponentInParent<TileController>();
            if (controller)
            {
                ControlManager.Instance.TouchTile(controller);
            }
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
