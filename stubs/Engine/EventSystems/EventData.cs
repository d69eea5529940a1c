// Stand-in for UnityEngine.EventSystems' event data: BaseEventData, PointerEventData, RaycastResult and
// BaseRaycaster (the module a result came from), and UnityEngine.SortingLayer, which has one layer here.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentEventSystem = eventSystem;
        }

        public EventSystem currentEventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerPress { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector2 screenPosition;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        // One flat screen space: every raycaster is its own root.
        public BaseRaycaster rootRaycaster => this;
    }
}

namespace UnityEngine
{
    public static class SortingLayer
    {
        // Only the default layer exists, whose id is its value.
        public static int GetLayerValueFromID(int id) => id;
    }
}
