/*
 * Shows one image page of a plot gallery. LoadMedia loads the cached texture onto both a
 * foreground and a background image with matching aspect ratios, and a click reports the loaded
 * asset. HorizontalAlignment moves the foreground image by its pivot. Destroying the page cancels
 * a load still in progress and frees the texture.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class PlotDetailImage : PlotDetailMedia
    {
        [SerializeField] private RectTransform imageRectTransform;
        [SerializeField] private RawImage image;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private RawImage bgImage;
        [SerializeField] private AspectRatioFitter bgAspectRatioFitter;
        [SerializeField] private Image mediaContainerBackground;

        private Texture2D _texture;
        
        public override Color mediaBackgroundColour
        {
            set => mediaContainerBackground.color = value;
        }
        
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private CachedAsset _asset;
        
        public override Action<CachedAsset> OnClick { get; set; }

        public override float HorizontalAlignment
        {
            get => imageRectTransform.pivot.x;
            set
            {
                // The value is clamped to 0..1 and becomes the pivot's x, so 1.3 becomes 1 and
                // -0.2 becomes 0; the y pivot is kept.
                imageRectTransform.pivot = new Vector2(Mathf.Clamp01(value), imageRectTransform.pivot.y);
            }
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }
        
        public override async UniTask LoadMedia(CachedAsset asset)
        {
            _asset = asset;
            var token = _cancellationTokenSource.Token;
            
            _texture = await FileUtility.LoadTexture(asset.CachedUrl, token);
            
            // Bail if this got killed before the texture was loaded 
            if (token.IsCancellationRequested) return;
            
            // Reached only when the page was not destroyed during the load, since OnDestroy
            // cancels the token.
            image.texture = _texture;
            bgImage.texture = _texture;
            // Example: a 1080 by 1920 portrait texture gives 0.5625, and the same value is used
            // for both images.
            var aspectRatio = ((float) _texture.width / _texture.height).Clamp(0.001f, 1000f);
            aspectRatioFitter.aspectRatio = aspectRatio;
            bgAspectRatioFitter.aspectRatio = aspectRatio;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(_asset);
        }

        private void OnDestroy()
        {
            _cancellationTokenSource.Cancel();
            // Textures created at runtime are not freed along with the GameObject, so the loaded
            // texture is destroyed explicitly.
            Destroy(_texture);
        }
    }
}
