// Stand-in for UnityEngine.EventSystems.EventSystem and the part of its input module that the host and
// tests need: `current` (the scene's active one), RaycastAll (the enabled raycast-target graphics under a
// screen point, topmost first; later in depth-first hierarchy order is on top; nothing under a CanvasGroup
// that blocks no raycasts), and PointerDown / PointerMove / PointerUp / Click, which send one pointer's
// events at a screen point as Unity's touch input module would: enter up the hit's parent chain, down to
// the first handler up the chain, drags once moved past the threshold, up to the pressed object, click to
// the first click handler up the chain from the object hit at press time if the release point's click
// handler is the same object, exit.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private const float DragThreshold = 10f;
        private static readonly List<EventSystem> Systems = new();

        [NonSerialized] private BaseRaycaster _raycaster;
        [NonSerialized] private PointerEventData _pointer;
        [NonSerialized] private GameObject _enter;
        [NonSerialized] private GameObject _drag;
        [NonSerialized] private GameObject _click;
        [NonSerialized] private bool _dragging;

        public static EventSystem current => Systems.Count > 0 ? Systems[0] : null;

        protected override void OnEnable() => Systems.Add(this);

        protected override void OnDisable() => Systems.Remove(this);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (_raycaster == null)
                _raycaster = GetComponent<ScreenRaycaster>() ?? gameObject.AddComponent<ScreenRaycaster>();
            var roots = new List<Transform>();
            var hits = new List<(GameObject gameObject, List<int> order)>();
            foreach (Graphic graphic in Graphic.Enabled.ToArray())
            {
                List<int> order = DrawOrder(graphic.transform, roots);
                if (graphic.raycastTarget && graphic.isActiveAndEnabled && Contains(graphic.rectTransform, eventData.position) &&
                    !Blocked(graphic.transform))
                    hits.Add((graphic.gameObject, order));
            }
            hits.Sort((a, b) => Compare(b.order, a.order));
            for (int i = 0; i < hits.Count; i++)
            {
                raycastResults.Add(new RaycastResult
                {
                    gameObject = hits[i].gameObject, module = _raycaster, depth = hits.Count - i, index = i,
                    screenPosition = eventData.position
                });
            }
        }

        public GameObject PointerDown(Vector2 position)
        {
            // A new press first releases the current one: this stub has a single pointer, whereas
            // Unity's touch input module tracks each touch on its own.
            if (_pointer != null)
                PointerUp(_pointer.position);
            GameObject hit = Hit(position);
            _pointer = new PointerEventData(this) { position = position, pressPosition = position };
            _enter = hit;
            for (Transform t = hit?.transform; t != null; t = t.parent)
                Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(_pointer));
            GameObject pressed = Handler<IPointerDownHandler>(hit);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(_pointer));
            _click = Handler<IPointerClickHandler>(hit);
            _pointer.pointerPress = pressed ?? _click;
            _drag = Handler<IDragHandler>(hit);
            _dragging = false;
            return hit;
        }

        public void PointerMove(Vector2 position)
        {
            if (_pointer == null)
                return;
            PointerEventData pointer = _pointer;
            // Enter and exit stay with the object hit at press time; Unity's touch module re-runs
            // enter and exit as a held finger moves over other objects.
            pointer.delta = position - pointer.position;
            pointer.position = position;
            if (_drag == null)
                return;
            if (!_dragging && (position - pointer.pressPosition).magnitude >= DragThreshold)
            {
                Execute<IBeginDragHandler>(_drag, h => h.OnBeginDrag(pointer));
                _dragging = true;
            }
            if (!_dragging)
                return;
            if (pointer.pointerPress != _drag)
            {
                Execute<IPointerUpHandler>(pointer.pointerPress, h => h.OnPointerUp(pointer));
                pointer.pointerPress = null;
                _click = null;
            }
            Execute<IDragHandler>(_drag, h => h.OnDrag(pointer));
        }

        public void PointerUp(Vector2 position)
        {
            if (_pointer == null)
                return;
            PointerEventData pointer = _pointer;
            _pointer = null;
            pointer.delta = position - pointer.position;
            pointer.position = position;
            GameObject pressed = pointer.pointerPress;
            GameObject clickHandler = Handler<IPointerClickHandler>(Hit(position));
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(pointer));
            if (_click != null && _click == clickHandler)
                Execute<IPointerClickHandler>(_click, h => h.OnPointerClick(pointer));
            pointer.pointerPress = null;
            _click = null;
            // No drop is sent here, whereas after a drag Unity also sends IDropHandler up the
            // chain from the object under the release point, before end drag.
            if (_dragging)
                Execute<IEndDragHandler>(_drag, h => h.OnEndDrag(pointer));
            _drag = null;
            _dragging = false;
            for (Transform t = _enter != null ? _enter.transform : null; t != null; t = t.parent)
                Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(pointer));
            _enter = null;
        }

        public void Click(Vector2 position)
        {
            PointerDown(position);
            PointerUp(position);
        }

        private GameObject Hit(Vector2 position)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        private static GameObject Handler<T>(GameObject target)
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                if (Receivers<T>(t.gameObject).Any())
                    return t.gameObject;
            }
            return null;
        }

        private static IEnumerable<T> Receivers<T>(GameObject target) =>
            target.Components.Where(c => !c.Destroyed && (c is not Behaviour b || b.isActiveAndEnabled)).OfType<T>();

        private static void Execute<T>(GameObject target, Action<T> send)
        {
            if (target == null)
                return;
            foreach (T handler in Receivers<T>(target).ToArray())
            {
                try
                {
                    send(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static bool Contains(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null || rect.lossyScale.x == 0f || rect.lossyScale.y == 0f)
                return false;
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }

        private static bool Blocked(Transform transform)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts)
                    return true;
            }
            return false;
        }

        // The root's rank among the roots seen, then the sibling index at each level down to the object.
        private static List<int> DrawOrder(Transform transform, List<Transform> roots)
        {
            var order = new List<int>();
            Transform t = transform;
            for (; t.parent != null; t = t.parent)
                order.Insert(0, t.GetSiblingIndex());
            if (!roots.Contains(t))
                roots.Add(t);
            order.Insert(0, roots.IndexOf(t));
            return order;
        }

        private static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < Math.Min(a.Count, b.Count); i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return a.Count.CompareTo(b.Count);
        }

        private sealed class ScreenRaycaster : BaseRaycaster
        {
        }
    }
}
