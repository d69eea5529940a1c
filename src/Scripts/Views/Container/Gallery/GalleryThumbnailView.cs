/*
 * A data-bound gallery thumbnail that shows a title and a fading-in texture, and reports its asset
 * when clicked. Init binds the view model, then maps its Texture2D, Title and CachedAsset
 * properties onto the Texture, Title and Asset setters.
 */
using System;
using DG.Tweening;
using Peppermint.DataBinding;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.ViewModels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views.Container.Gallery
{
    public class GalleryThumbnailView : View< GalleryThumbnailViewModel>, IPointerClickHandler
    {
        [SerializeField] private TMP_Text title;
        [SerializeField] private RawImage rawImage;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        
        public CachedAsset Asset { get; set; }
        public string Title { set => title.text = value; }
        public Texture2D Texture { set => SetTexture(value); }

        public Action<CachedAsset> OnClick;
        
        /// <summary>
        /// The new modifier hides the base Init rather than overriding it, so bindings are created
        /// only when Init is called through this type.
        /// </summary>
        public new void Init(GalleryThumbnailViewModel viewModel)
        {
            base.Init(viewModel);
            CreateBindings();
        }

        protected override void CreateBindings()
        {
            Bindings.Add(new Binding(nameof(GalleryThumbnailViewModel.Texture2D), this, nameof(Texture)));
            Bindings.Add(new Binding(nameof(GalleryThumbnailViewModel.Title), this, nameof(Title)));
            Bindings.Add(new Binding(nameof(GalleryThumbnailViewModel.CachedAsset), this, nameof(Asset)));
            base.CreateBindings();
        }

        private void SetTexture(Texture texture)
        {
            // Stops any running fade and makes the image transparent, so a null texture leaves the
            // thumbnail blank.
            rawImage.DOKill();
            rawImage.color = new Color(1, 1, 1, 0);

            if (texture == null)
            {
                return;   
            }
            
            // A 1920×1080 texture gives about 1.78; the clamp keeps extreme shapes between 0.001
            // and 1000.
            var aspectRatio = Mathf.Clamp((float)texture.width / texture.height, .001f, 1000f);
            aspectRatioFitter.aspectRatio = aspectRatio;
            rawImage.texture = texture;
            
            rawImage.DOFade(1, 0.5f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(Asset);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            rawImage.DOKill();
        }
    }
}
