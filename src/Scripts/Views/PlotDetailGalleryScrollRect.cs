/*
 * Builds the pages of a plot media gallery: one image or video page per asset, plus a selector
 * knob per page when there are several. It keeps the knobs and video playback in step with the
 * current page. Page clicks are forwarded through OnItemSelected, and knob clicks snap the scroll
 * to that knob's page.
 */
using System;
using System.Collections.Generic;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.Property;
using UnityEngine;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailGalleryScrollRect : ContainerScrollRect<PlotDetailMedia>
    {
        [SerializeField] private PlotDetailImage imagePagePrefab;
        [SerializeField] private PlotDetailVideo videoPagePrefab;
        [SerializeField] private PlotDetailGalleryKnob knobPrefab;
        [SerializeField] private Transform knobContainer;

        public Action<CachedAsset> OnItemSelected;
        public Color mediaBackgroundColour;
        public Color knobColour;
        
        private readonly List<PlotDetailGalleryKnob> _knobs = new List<PlotDetailGalleryKnob>();
        
        public void SetupPages(List<PlotAsset> assets)
        {
            // Knobs are created only for two or more assets, so a single page gets no indicator.
            var majorPage = assets.Count > 1;
            
            for (var i = 0; i < assets.Count; i++)
            {
                var asset = assets[i];
                PlotDetailMedia prefab = asset.IsVideo ? videoPagePrefab : imagePagePrefab;
                var page = Instantiate(prefab, transform);
                page.mediaBackgroundColour = mediaBackgroundColour;
                // Loading is started and not awaited, so pages are added at once and fill in as
                // their media arrives.
                page.LoadMedia(asset.Asset);
                page.OnClick += OnMediaSelected;
                
                pages.Add(page);

                if (majorPage)
                {
                    // Set up a knob
                    var knob = Instantiate(knobPrefab, knobContainer);
                    knob.Colour = knobColour;
                    knob.pageIndex = i;
                    knob.Selected += OnKnobSelected;
                    _knobs.Add(knob);
                }
            }
            
            // Selecting page 0 after setup highlights the first knob and starts playback if the
            // first asset is a video.
            OnPageChange(0);
        }
        
        private void OnMediaSelected(CachedAsset asset)
        {
            OnItemSelected?.Invoke(asset);
        }

        private void OnKnobSelected(int pageIndex)
        {
            SnapToPage(pageIndex);
        }

        protected override void OnPageChange(int pageIndex)
        {
            foreach (var knob in _knobs)
            {
                knob.Toggle(knob.pageIndex == pageIndex);
            }

            // Every playing video is paused before the new page is handled, so at most one video
            // is playing after a page change.
            foreach (var page in pages)
            {
                // pause the video if its playing
                if (page is PlotDetailVideo video)
                {
                    if (video.IsPlaying)
                        video.PauseVideo();
                }
            }
            
            // play the video if the new item is a video
            var newVideo = pageIndex < pages.Count ? pages[pageIndex] as PlotDetailVideo : null;
            // An index past the end of pages, such as 0 with no pages, yields null and starts
            // nothing.
            if (newVideo != null)
                newVideo.PlayVideo();
            
            base.OnPageChange(pageIndex);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            foreach (var knob in _knobs)
            {
                knob.Selected -= OnKnobSelected;
            }
            
            foreach (var page in pages)
            {
                page.OnClick -= OnMediaSelected;
            }
        }
    }
}
