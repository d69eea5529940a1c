// Stand-in for UnityEngine.UI.ScrollRect: dragging moves the content inside the view, with inertia and
// the movement type keeping it over the view once released; the canvas update (once after each enable,
// run with the frame's tweens) calls Rebuild, which subclasses override. No layout engine.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        private static readonly List<ScrollRect> PendingRebuilds = new();

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;

        protected Vector2 m_ContentStartPosition = Vector2.zero;
        protected Bounds m_ContentBounds;

        [NonSerialized] private Vector2 _pointerStartPosition;
        [NonSerialized] private Vector2 _prevPosition;
        [NonSerialized] private bool _dragging;

        static ScrollRect()
        {
            EngineLoop.Tweens += RebuildPending;
        }

        public Vector2 velocity { get; set; }

        public RectTransform viewRect => viewport != null ? viewport : (RectTransform)transform;

        protected override void OnEnable()
        {
            if (!PendingRebuilds.Contains(this))
                PendingRebuilds.Add(this);
        }

        public virtual void Rebuild(CanvasUpdate executing)
        {
            if (executing != CanvasUpdate.PostLayout || content == null)
                return;
            m_ContentBounds = ContentBounds();
            _prevPosition = content.anchoredPosition;
        }

        /// <summary>
        /// Any pointer button starts a drag here, where Unity answers only the left button.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || content == null)
                return;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out _pointerStartPosition);
            m_ContentStartPosition = content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, null, out Vector2 local))
                return;
            Vector2 position = m_ContentStartPosition + (local - _pointerStartPosition);
            m_ContentBounds = ContentBounds();
            if (movementType == MovementType.Clamped)
                position += Offset(position - content.anchoredPosition);
            Move(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData) => _dragging = false;

        protected virtual void LateUpdate()
        {
            if (content == null)
                return;
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 position = content.anchoredPosition;
            if (_dragging && inertia && deltaTime > 0f)
            {
                // During a drag, velocity is the raw speed of the last frame; Unity eases it
                // toward that speed by deltaTime times 10 each frame.
                velocity = (position - _prevPosition) / deltaTime;
            }
            else if (!_dragging && deltaTime > 0f)
            {
                velocity = inertia ? velocity * Mathf.Pow(decelerationRate, deltaTime) : Vector2.zero;
                if (velocity.magnitude < 1f)
                    velocity = Vector2.zero;
                position += velocity * deltaTime;
                m_ContentBounds = ContentBounds();
                // elasticity is never read: Elastic content is not held back while dragged and is
                // put back over the view at once on release, where Unity resists drags past the
                // edge and eases the content back with SmoothDamp over elasticity seconds.
                if (movementType != MovementType.Unrestricted)
                    position += Offset(position - content.anchoredPosition);
                Move(position);
            }
            _prevPosition = content.anchoredPosition;
        }

        private void Move(Vector2 position)
        {
            Vector2 current = content.anchoredPosition;
            content.anchoredPosition = new Vector2(horizontal ? position.x : current.x, vertical ? position.y : current.y);
            m_ContentBounds = ContentBounds();
        }

        // The content's bounds in the view's local space.
        private Bounds ContentBounds()
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var bounds = new Bounds(viewRect.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++)
                bounds.Encapsulate(viewRect.InverseTransformPoint(corners[i]));
            return bounds;
        }

        // How far the content, moved by delta, must go to cover the view (or, if smaller, to sit at its left and top).
        private Vector2 Offset(Vector2 delta)
        {
            Rect view = viewRect.rect;
            Vector3 min = m_ContentBounds.min;
            Vector3 max = m_ContentBounds.max;
            return new Vector2(
                horizontal ? AxisOffset(min.x + delta.x, max.x + delta.x, view.xMin, view.xMax, false) : 0f,
                vertical ? AxisOffset(min.y + delta.y, max.y + delta.y, view.yMin, view.yMax, true) : 0f);
        }

        private static float AxisOffset(float min, float max, float viewMin, float viewMax, bool alignMax)
        {
            if (max - min < viewMax - viewMin)
                return alignMax ? viewMax - max : viewMin - min;
            if (min > viewMin)
                return viewMin - min;
            return max < viewMax ? viewMax - max : 0f;
        }

        private static void RebuildPending()
        {
            ScrollRect[] pending = PendingRebuilds.ToArray();
            PendingRebuilds.Clear();
            foreach (ScrollRect scrollRect in pending)
            {
                if (!scrollRect.isActiveAndEnabled)
                    continue;
                try
                {
                    scrollRect.Rebuild(CanvasUpdate.PostLayout);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
