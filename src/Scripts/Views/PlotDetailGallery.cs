/*
 * Wraps a paging scroll rect of plot media. Setup passes the colours on and builds the pages,
 * optionally starting hidden, and Toggle fades the whole gallery in or out. AlignImages tweens
 * every page's horizontal alignment together. Item taps from the scroll rect are forwarded through
 * OnGalleryItemSelected, and the owning container can end or switch off dragging during its
 * gestures.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using BraviLor.Scripts.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailGallery : MonoBehaviour
    {
        [SerializeField] private PlotDetailGalleryScrollRect scrollRect;
        [SerializeField] private CanvasGroup canvasGroup;
        
        public Action<CachedAsset> OnGalleryItemSelected;
        public Color mediaBackgroundColour;
        public Color knobColour;
        
        private Tweener _fadeTween;
        private Tweener _alignmentTween;

        public bool draggingEnabled
        {
            set => scrollRect.draggingEnabled = value;
        } 
        
        private void Awake()
        {
            scrollRect.OnItemSelected += OnItemSelected;
        }

        private void OnItemSelected(CachedAsset asset)
        {
            OnGalleryItemSelected?.Invoke(asset);
        }

        public void Setup(List<PlotAsset> assets, bool startActive = true)
        {
            gameObject.SetActive(true);
            // Colours are copied to the scroll rect before SetupPages, because it reads them while
            // creating each page and knob.
            scrollRect.mediaBackgroundColour = mediaBackgroundColour;
            scrollRect.knobColour = knobColour;
            scrollRect.SetupPages(assets);

            // A gallery set up hidden is transparent and ignores input, and _isActive is false, so
            // the first Toggle shows it.
            if (!startActive)
            {
                _isActive = false;
                canvasGroup.alpha = 0f;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
        }

        private bool _isActive = true;
        
        public void Toggle()
        {
            _isActive = !_isActive;
            var newAlpha = _isActive ? 1f : 0f;
            _fadeTween?.Kill();
            // Input flags change only after the 0.2 second fade ends, so a gallery being hidden
            // keeps taking input until it is fully transparent.
            _fadeTween = canvasGroup.DOFade(newAlpha, 0.2f).OnComplete(() =>
            {
                canvasGroup.interactable = _isActive;
                canvasGroup.blocksRaycasts = _isActive;
            });
        }

        public void EndDragging()
        {
            scrollRect.OnEndDrag(new PointerEventData(EventSystem.current));
        }

        public void AlignImages(float percentage)
        {
            var images = scrollRect.pages;
            if (images.Count <= 0) return;
            
            _alignmentTween?.Kill();
            // The tween starts from the first page's alignment and writes each value to every page
            // over 0.2 seconds; with no pages it returns before anything is killed or started.
            var initValue = images[0].HorizontalAlignment;
            _alignmentTween = DOVirtual.Float(initValue, percentage, 0.2f, (value) =>
            {
                foreach (var page in images)
                    page.HorizontalAlignment = value;
            }).SetEase(Ease.InOutQuad);
        }
        
        private void OnDestroy()
        {
            scrollRect.OnItemSelected -= OnItemSelected;
        }
    }
}
