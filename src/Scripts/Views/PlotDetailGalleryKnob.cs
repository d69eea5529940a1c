/*
 * A gallery page indicator that animates over 0.2 seconds. When its page is selected it widens to
 * selectedWidth and keeps its current height; otherwise it returns to the size it had at Awake.
 */
using DG.Tweening;
using UnityEngine;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailGalleryKnob : Container.Gallery.GalleryPageKnob
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private float selectedWidth;

        private Vector2 _cachedSizeDelta;

        private void Awake()
        {
            _cachedSizeDelta = rectTransform.sizeDelta;
        }

        public override void Toggle(bool isSelected)
        {
            base.Toggle(isSelected);
            var newSize = isSelected ? new Vector2(selectedWidth, rectTransform.sizeDelta.y) : _cachedSizeDelta;
            rectTransform.DOSizeDelta(newSize, 0.2f);
        }
    }
}
