// Stand-in for UnityEngine.Transform and RectTransform: a plain 2D model of position, rotation and
// scale in a parent/child tree with sibling order. The root canvas is sized to the screen, so world
// coordinates are screen pixels. No layout engine: a rect's size is its sizeDelta plus its anchors'
// share of the parent's rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal readonly List<Transform> Children = new();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => Children.Count;
        /// <summary>
        /// Enumeration runs over a copy of the child list made when it starts, so moving children
        /// inside a foreach does not change which ones are visited; Unity's enumerator reads
        /// children by index from the live list.
        /// </summary>
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        public virtual Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(_localRotation) * (inParent - localPosition);
            return new Vector3(Divide(unrotated.x, _localScale.x), Divide(unrotated.y, _localScale.y),
                Divide(unrotated.z, _localScale.z));
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 scale = new(Divide(1f, _localScale.x), Divide(1f, _localScale.y), Divide(1f, _localScale.z));
                Matrix4x4 fromParent = Matrix4x4.Scale(scale) * Matrix4x4.Rotate(Quaternion.Inverse(_localRotation)) *
                                       Matrix4x4.Translate(-localPosition);
                return _parent == null ? fromParent : fromParent * _parent.worldToLocalMatrix;
            }
        }

        private static float Divide(float value, float scale) => scale == 0f ? 0f : value / scale;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (_parent == newParent)
                return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            _parent?.Children.Remove(this);
            _parent = newParent;
            _parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            if (!gameObject.Destroyed)
                gameObject.RefreshActive();
        }

        /// <summary>
        /// A root transform reports index 0 here, and SetSiblingIndex leaves it in place, while
        /// Unity orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => _parent?.Children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
                return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Clamp(index, 0, _parent.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private float _z;

        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += offset * (Vector2.one - pivot);
            }
        }

        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect;
                var size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * parentRect.width,
                    sizeDelta.y + (anchorMax.y - anchorMin.y) * parentRect.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = ParentRect;
                return new Vector2(parentRect.x + parentRect.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                    parentRect.y + parentRect.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 reference = AnchorReference;
                return new Vector3(reference.x + anchoredPosition.x, reference.y + anchoredPosition.y, _z);
            }
            set
            {
                Vector2 reference = AnchorReference;
                anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
                _z = value.z;
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect parentRect = ParentRect;
            if (axis == Axis.Horizontal)
                sizeDelta = new Vector2(size - (anchorMax.x - anchorMin.x) * parentRect.width, sizeDelta.y);
            else
                sizeDelta = new Vector2(sizeDelta.x, size - (anchorMax.y - anchorMin.y) * parentRect.height);
        }

        /// <summary>
        /// An array shorter than four throws IndexOutOfRangeException here, while Unity logs an
        /// error and returns without filling it.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
