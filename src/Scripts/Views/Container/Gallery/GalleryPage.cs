/*
 * A scroller cell that shows one page of gallery thumbnails from a pool of views that only grows.
 * SetData creates views until there are as many views as data items, initialises one view per item
 * and hides the rest. A click on a thumbnail goes through its OnClick to this page's
 * OnThumbnailSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using BraviLor.Scripts.Extensions;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.ViewModels;
using UnityEngine;

namespace BraviLor.Scripts.Views.Container.Gallery
{
    public class GalleryPage : EnhancedScrollerCellView
    {
        [SerializeField] private GalleryThumbnailView thumbnailViewPrefab;
        private readonly List<GalleryThumbnailView> _thumbnails = new();

        public Action<CachedAsset> OnThumbnailSelect;

        public void SetData(List<GalleryThumbnailViewModel> thumbnailData)
        {
            # region Instantiate missing views
            // With 6 pooled views, 8 items add 2 new views, while 4 items add none.
            if (thumbnailData.Count >= _thumbnails.Count)
            {
                for (int i = _thumbnails.Count; i < thumbnailData.Count; i++)
                {
                    var instance =  Instantiate(thumbnailViewPrefab, transform);
                    instance.OnClick += OnThumbnailClicked;
                    _thumbnails.Add(instance);

                }
            }
            # endregion

            # region Set Data to the the view
            for (int i = 0; i < _thumbnails.Count; i++)
            {
                if (i >= thumbnailData.Count)
                {
                    // Surplus views are deactivated rather than destroyed, so a later, fuller page
                    // reuses them.
                    _thumbnails[i].gameObject.SetActive(false);
                    continue;
                }

                _thumbnails[i].Init(thumbnailData[i]);
                _thumbnails[i].gameObject.SetActive(true);
            }
            
            # endregion
        }
        
        private void OnThumbnailClicked(CachedAsset asset)
        {
            OnThumbnailSelect?.Invoke(asset);
        }

        private void OnDestroy()
        {
            // Unsubscribes from every pooled view, including hidden ones.
            foreach (var thumbnailView in _thumbnails)
            {
                thumbnailView.OnClick -= OnThumbnailClicked;
            }
        }
    }
}
