/*
 * Extends ScrollRect so content snaps to one of a list of pages instead of scrolling freely.
 * Dragging follows the pointer in view-local space and clamps or rubber-bands against the bounds,
 * shifted by the current snap position. When a drag ends, the code moves at most one page left or
 * right and fires OnPageChange if the index changed. LateUpdate then moves the content toward that
 * page, with SmoothDamp under Elastic movement or by decaying inertia otherwise. Rebuild jumps
 * straight to the snapped page. The pages list and snappedIndex are filled from outside and must
 * agree: snappedIndex must index pages whenever pages is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class ContainerScrollRect<T> : ScrollRect
        where T : ScrollPage
    {
        [HideInInspector]
        public int snappedIndex;

        [HideInInspector]
        public List<T> pages = new List<T>();

        /// <summary>
        /// A reused buffer for the four world corners of content, so GetBounds allocates nothing
        /// per call.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// The view rect's local rectangle as Bounds. All offsets are measured in this space.
        /// </summary>
        private Bounds ViewBounds => new Bounds(viewRect.rect.center, viewRect.rect.size);

        public System.Action OnPageChanged;

        private Vector2 _pointerStartPosition;
        private Vector2 _prevPosition;
        /// <summary>
        /// The anchored position of the snapped page. CalculateOffset adds it to the content
        /// bounds, so a zero offset means the content rests where this page wants it.
        /// </summary>
        private Vector2 _snapPosition;
        private bool _dragging;

        public bool draggingEnabled = true;

        protected virtual void OnPageChange(int pageIndex)
        {
            OnPageChanged?.Invoke();
        }

        /// <summary>
        /// Forces a layout and bounds refresh, then moves content by the whole offset in one step
        /// with no animation. It resets _prevPosition so the next LateUpdate does not read the jump
        /// as drag velocity.
        /// </summary>
        public override void Rebuild(CanvasUpdate executing)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            UpdateBounds();

            if (pages.Count > 0)
            {
                _snapPosition = pages[snappedIndex].rectTransform.anchoredPosition;
            }

            var offset = content.anchoredPosition + CalculateOffset(_snapPosition);
            content.anchoredPosition = offset;
            _prevPosition = content.anchoredPosition;
        }

        /// <summary>
        /// Only records the target and raises the page change; LateUpdate does the actual movement.
        /// The index is not range-checked, so it must be valid for pages.
        /// </summary>
        protected virtual void SnapToPage(int pageIndex)
        {
            if (pageIndex == snappedIndex)
            {
                return;
            }

            snappedIndex = pageIndex;

            _snapPosition = pages[pageIndex].rectTransform.anchoredPosition;

            OnPageChange(pageIndex);
        }

        protected override void LateUpdate()
        {
            var deltaTime = Time.unscaledDeltaTime;
            // The remaining distance from the current content position to the snapped page's
            // position. It is recomputed every frame.
            var offset = CalculateOffset(_snapPosition);

            // Skipping zero-delta frames avoids dividing by zero in the velocity estimate below.
            if (deltaTime > 0)
            {
                if (!_dragging)
                {
                    if (offset != Vector2.zero || velocity != Vector2.zero)
                    {
                        var position = content.anchoredPosition;

                        // Each axis is handled independently. HandleElasticRelease writes both the
                        // position and the velocity component for the axis it is given.
                        for (var axis = 0; axis < 2; axis++)
                        {
                            position = HandleElasticRelease(offset, axis, position, deltaTime);
                        }

                        SetContentAnchoredPosition(position);
                    }
                }

                if (_dragging && inertia)
                {
                    // While dragging, velocity is estimated from frame-to-frame movement and
                    // smoothed. At 60 fps the blend factor is about 0.0167 × 10 ≈ 0.17 per frame.
                    var newVelocity = (Vector3)(content.anchoredPosition - _prevPosition) / deltaTime;
                    velocity = Vector3.Lerp(velocity, newVelocity, deltaTime * 10);
                }
            }

            _prevPosition = content.anchoredPosition;
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            if (!draggingEnabled)
            {
                return;
            }
            
            // The bounds are refreshed before the drag starts so the first OnDrag clamps against
            // the current layout.
            UpdateBounds();

            _pointerStartPosition = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, Camera.main, out _pointerStartPosition);
            
            m_ContentStartPosition = content.anchoredPosition;
            // The flag is only set when dragging is enabled. Drags that began while disabled are
            // then ignored by OnDrag and OnEndDrag too.
            _dragging = true;
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            // A pointer position that cannot be projected onto the view plane is skipped for this
            // frame.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, Camera.main, out var localCursor))
            {
                return;
            }

            UpdateBounds();

            var pointerDelta = localCursor - _pointerStartPosition;
            var position = m_ContentStartPosition + pointerDelta;
            // The delta is the proposed move from the current position plus the snap shift. Adding
            // the result to position clamps the content against the snapped bounds for any
            // movement type.
            var offset = CalculateOffset(position - content.anchoredPosition + _snapPosition);
            position += offset;

            if (movementType == MovementType.Elastic)
            {
                // Under Elastic, part of the clamp is given back with RubberDelta, so the content
                // stretches past the edge with growing resistance instead of stopping.
                position = HandleElasticDragging(offset, position);
            }

            SetContentAnchoredPosition(position);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            _dragging = false;

            // The index is captured first because DragToPageHorizontally changes snappedIndex
            // directly instead of going through SnapToPage.
            var prevPageIndex = snappedIndex;
            DragToPageHorizontally();

            if (prevPageIndex != snappedIndex)
            {
                OnPageChange(snappedIndex);
            }
        }

        private void DragToPageHorizontally()
        {
            if (pages.Count == 0)
            {
                return;
            }

            var offset = m_ContentStartPosition - content.anchoredPosition;
            // The threshold is a quarter of the view width. For example, an 800-wide view gives
            // extents 400 and a threshold of 200. Dragging content left by more than 200 advances
            // one page; dragging right by more than 200 goes back one.
            var threshold = ViewBounds.extents.x * 0.5f;

            if (offset.x > threshold)
            {
                snappedIndex++;
            }
            else if (offset.x < -threshold)
            {
                snappedIndex--;
            }

            // The clamp keeps a drag past the first or last page on that page. A single drag never
            // moves more than one page.
            snappedIndex = Mathf.Clamp(snappedIndex, 0, pages.Count - 1);
            _snapPosition = pages[snappedIndex].rectTransform.anchoredPosition;
        }

        private Vector2 HandleElasticDragging(Vector2 offset, Vector2 position)
        {
            if (offset.x != 0)
            {
                // The offset is a correction back into bounds, so subtracting the rubber amount
                // lets content sit that far outside. This is applied per axis.
                position.x -= RubberDelta(offset.x, ViewBounds.size.x);
            }

            if (offset.y != 0)
            {
                position.y -= RubberDelta(offset.y, ViewBounds.size.y);
            }

            return position;
        }

        /// <summary>
        /// There are three cases per axis. Elastic with remaining offset damps toward the target,
        /// using elasticity as the smoothing time. Otherwise, with inertia, velocity decays and
        /// keeps moving the content. In all other cases the velocity is zeroed.
        /// </summary>
        private Vector2 HandleElasticRelease(Vector2 offset, int axis, Vector2 position, float deltaTime)
        {
            if (movementType == MovementType.Elastic && offset[axis] != 0)
            {
                var speed = velocity[axis];
                var smoothnessTime = elasticity;
                var currentPos = content.anchoredPosition;

                position[axis] = Mathf.SmoothDamp(currentPos[axis],
                    currentPos[axis] + offset[axis],
                    ref speed, smoothnessTime,
                    float.PositiveInfinity, deltaTime);

                // Speeds under 1 unit per second are treated as stopped, so the damping settles
                // instead of creeping.
                if (Mathf.Abs(speed) < 1)
                {
                    speed = 0;
                }

                velocity = axis == 0 ? new Vector2(speed, velocity.y) : new Vector2(velocity.x, speed);
            }
            else if (inertia)
            {
                // Decay is frame-rate independent. For example, with a rate of 0.135, one second
                // of frames leaves 13.5% of the starting velocity.
                var speed = velocity[axis] * Mathf.Pow(decelerationRate, deltaTime);
                velocity = axis == 0 ? new Vector2(speed, velocity.y) : new Vector2(velocity.x, speed);

                if (Mathf.Abs(velocity[axis]) < 1)
                {
                    velocity = axis == 0 ? new Vector2(0, velocity.y) : new Vector2(velocity.x, 0);
                }

                position[axis] += velocity[axis] * deltaTime;
            }
            else
            {
                velocity = axis == 0 ? new Vector2(0, velocity.y) : new Vector2(velocity.x, 0);
            }

            return position;
        }

        private static float RubberDelta(float overStretching, float viewSize)
        {
            // A hyperbolic rubber-band curve that never reaches viewSize. For example,
            // overstretching 100 in a 400 view gives (1 − 1/1.1375) × 400 ≈ 48.4.
            return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize *
                   Mathf.Sign(overStretching);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            return InternalCalculateOffset(ViewBounds, m_ContentBounds, horizontal, vertical, delta);
        }

        /// <summary>
        /// Shifts the content bounds by delta and returns how far they must move back so the view
        /// is covered. Horizontally the left edge is checked before the right; vertically the top
        /// is checked before the bottom.
        /// </summary>
        private static Vector2 InternalCalculateOffset(Bounds viewBounds, Bounds contentBounds, bool horizontal, bool vertical, Vector2 delta)
        {
            var offset = Vector2.zero;

            var min = contentBounds.min;
            var max = contentBounds.max;

            if (horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;

                var maxOffset = viewBounds.max.x - max.x;
                var minOffset = viewBounds.min.x - min.x;

                if (minOffset < -float.Epsilon)
                {
                    offset.x = minOffset;
                }
                else if (maxOffset > float.Epsilon)
                {
                    offset.x = maxOffset;
                }
            }

            if (vertical)
            {
                min.y += delta.y;
                max.y += delta.y;

                var maxOffset = viewBounds.max.y - max.y;
                var minOffset = viewBounds.min.y - min.y;

                if (maxOffset > float.Epsilon)
                {
                    offset.y = maxOffset;
                }
                else if (minOffset < -float.Epsilon)
                {
                    offset.y = minOffset;
                }
            }

            return offset;
        }

        /// <summary>
        /// Keeps axes whose scrolling is disabled fixed and skips unchanged positions. After a real
        /// move it refreshes the bounds so the next offset uses the new edges.
        /// </summary>
        private void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal)
            {
                position.x = content.anchoredPosition.x;
            }

            if (!vertical)
            {
                position.y = content.anchoredPosition.y;
            }

            if (position == content.anchoredPosition)
            {
                return;
            }

            content.anchoredPosition = position;
            UpdateBounds();
        }

        private void UpdateBounds()
        {
            m_ContentBounds = GetBounds();
            var contentSize = m_ContentBounds.size;
            var contentPos = m_ContentBounds.center;
            var pivot = content.pivot;

            AdjustBounds(ViewBounds, pivot, ref contentSize, ref contentPos);

            m_ContentBounds.size = contentSize;
            m_ContentBounds.center = contentPos;
        }

        /// <summary>
        /// If the content is smaller than the view on an axis, it is treated as view-sized and
        /// recentred by its pivot. For example, a view of 800, content of 600 and pivot x of 0 give
        /// excess 200, so the centre shifts by +100.
        /// </summary>
        private static void AdjustBounds(Bounds viewBounds, Vector2 contentPivot, ref Vector3 contentSize,
            ref Vector3 contentPos)
        {
            var excess = viewBounds.size - contentSize;
            
            if (excess.x > 0)
            {
                contentPos.x -= excess.x * (contentPivot.x - 0.5f);
                contentSize.x = viewBounds.size.x;
            }

            if (excess.y <= 0)
            {
                return;
            }

            contentPos.y -= excess.y * (contentPivot.y - 0.5f);
            contentSize.y = viewBounds.size.y;
        }

        private Bounds GetBounds()
        {
            content.GetWorldCorners(_corners);
            var viewWorldToLocalMatrix = viewRect.worldToLocalMatrix;
            return InternalGetBounds(_corners, ref viewWorldToLocalMatrix);
        }

        /// <summary>
        /// Transforms the four world corners into view-local space and takes their per-axis min and
        /// max. This stays correct if the content is rotated or scaled.
        /// </summary>
        private static Bounds InternalGetBounds(IReadOnlyList<Vector3> corners, ref Matrix4x4 viewWorldToLocalMatrix)
        {
            var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (var j = 0; j < 4; j++)
            {
                var v = viewWorldToLocalMatrix.MultiplyPoint3x4(corners[j]);
                vMin = Vector3.Min(v, vMin);
                vMax = Vector3.Max(v, vMax);
            }

            var bounds = new Bounds(vMin, Vector3.zero);
            bounds.Encapsulate(vMax);

            return bounds;
        }
    }
}
