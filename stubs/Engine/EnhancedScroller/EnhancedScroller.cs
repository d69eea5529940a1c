// Stand-in for EnhancedUI.EnhancedScroller: a scroller that asks its delegate for the number of cells,
// each cell's size and a view per cell, and lays the views out in a plain column (or row, with
// scrollDirection Horizontal) under its ScrollRect's content. Setting Delegate reloads on the next
// frame; views are recycled by prefab. No virtualisation: every cell gets a view.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        [NonSerialized] public int dataIndex;
        [NonSerialized] internal EnhancedScrollerCellView Prefab;
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum
        {
            Vertical,
            Horizontal
        }

        public ScrollDirectionEnum scrollDirection;

        [NonSerialized] private readonly List<EnhancedScrollerCellView> _active = new();
        [NonSerialized] private readonly List<EnhancedScrollerCellView> _recycled = new();
        [NonSerialized] private IEnhancedScrollerDelegate _delegate;
        [NonSerialized] private bool _reloadData;
        [NonSerialized] private RectTransform _container;

        public IEnhancedScrollerDelegate Delegate
        {
            get => _delegate;
            set
            {
                _delegate = value;
                _reloadData = true;
            }
        }

        public ScrollRect ScrollRect => GetComponent<ScrollRect>();

        private bool Vertical => scrollDirection == ScrollDirectionEnum.Vertical;

        private RectTransform Container
        {
            get
            {
                if (_container != null)
                    return _container;
                ScrollRect scrollRect = ScrollRect;
                if (scrollRect != null && scrollRect.content != null)
                    return _container = scrollRect.content;
                _container = (RectTransform)new GameObject("Container", typeof(RectTransform)).transform;
                _container.SetParent(transform, false);
                _container.anchorMin = Vertical ? new Vector2(0f, 1f) : Vector2.zero;
                _container.anchorMax = Vertical ? Vector2.one : new Vector2(0f, 1f);
                _container.pivot = Vertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
                _container.sizeDelta = Vector2.zero;
                if (scrollRect != null)
                    scrollRect.content = _container;
                return _container;
            }
        }

        // After the frame's UniTask waits, which in Unity run before Update: a view's DelayFrame(1)
        // (AvailabilityContainerView's column sizes) is done before the first reload asks it for cells.
        private void LateUpdate()
        {
            if (_reloadData)
                ReloadData();
        }

        public void ReloadData()
        {
            _reloadData = false;
            foreach (EnhancedScrollerCellView cell in _active)
            {
                if (cell == null)
                    continue;
                cell.gameObject.SetActive(false);
                _recycled.Add(cell);
            }
            _active.Clear();
            if (_delegate == null)
                return;
            int count = _delegate.GetNumberOfCells(this);
            float offset = 0f;
            for (int i = 0; i < count; i++)
            {
                float size = _delegate.GetCellViewSize(this, i);
                // Passes the data index as the cell index as well; the library can loop its cells,
                // where the two differ, and this stub has no loop option.
                EnhancedScrollerCellView cell = _delegate.GetCellView(this, i, i);
                cell.dataIndex = i;
                Place(cell.transform as RectTransform, offset, size);
                _active.Add(cell);
                offset += size;
            }
            Container.SetSizeWithCurrentAnchors(Vertical ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, offset);
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            // Reuses a hidden view only if it came from the very same prefab object, whereas the
            // library matches recycled views by the prefab's cellIdentifier string.
            int index = _recycled.FindIndex(cell => cell != null && cell.Prefab == cellPrefab);
            if (index < 0)
            {
                EnhancedScrollerCellView created = Instantiate(cellPrefab, Container);
                created.Prefab = cellPrefab;
                return created;
            }
            EnhancedScrollerCellView recycled = _recycled[index];
            _recycled.RemoveAt(index);
            recycled.transform.SetAsLastSibling();
            recycled.gameObject.SetActive(true);
            return recycled;
        }

        private void Place(RectTransform cell, float offset, float size)
        {
            if (cell == null)
                return;
            cell.anchorMin = Vertical ? new Vector2(0f, 1f) : Vector2.zero;
            cell.anchorMax = Vertical ? Vector2.one : new Vector2(0f, 1f);
            cell.pivot = Vertical ? new Vector2(0.5f, 1f) : new Vector2(0f, 0.5f);
            cell.sizeDelta = Vertical ? new Vector2(0f, size) : new Vector2(size, 0f);
            cell.anchoredPosition = Vertical ? new Vector2(0f, -offset) : new Vector2(offset, 0f);
        }
    }
}
