/*
 * Shows one cached image in a container. Assigning ImageAsset, normally through the binding added
 * in AddBindings, starts a texture load. When the load completes, the texture and its aspect ratio
 * are applied, a size is fitted between the view model's minimum and maximum, and the container
 * opens at the screen centre. Destroying the view cancels a pending load and frees the texture.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Peppermint.DataBinding;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.ViewModels;
using UnityEngine;
using UnityEngine.UI;

namespace BraviLor.Scripts.Views
{
    public class ImageContainerView : ContainerView 
    {
        [SerializeField] private GameObject imageGameObject;
        [SerializeField] private RawImage rawImage;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;

        private Texture2D _texture;
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        private CachedAsset _imageAsset;
        public CachedAsset ImageAsset
        {
            get => _imageAsset;
            // Only starts the load; the backing field is set inside LoadImage, so the getter
            // returns the requested asset even while its texture is still loading.
            set => LoadImage(value).Forget();
        }

        protected override void AddBindings()
        {
            base.AddBindings();
            Bindings.Add(new Binding(nameof(ImageAsset), this, nameof(ImageAsset)));
        }

        private async UniTask LoadImage(CachedAsset asset)
        {
            _imageAsset = asset;
            Size = Vector2.zero;
            _texture = await FileUtility.LoadTexture(asset.CachedUrl, _cancellationTokenSource.Token);
            
            // Bail if this got killed before the texture was loaded 
            if (_cancellationTokenSource.IsCancellationRequested) return;
            
            rawImage.texture = _texture;
            // Example: a 1920 by 1080 texture gives about 1.78, and the clamp keeps the value
            // between 0.001 and 1000.
            var aspectRatio = ((float) _texture.width / _texture.height).Clamp(0.001f, 1000f);
            aspectRatioFitter.aspectRatio = aspectRatio;
            
            var newSize = new Vector2(_texture.width, _texture.height);
            newSize = VectorUtility.FitY(newSize, ContainerViewModel.MinSize, ContainerViewModel.MaxSize);

            var centreScreen = VectorUtility.ScreenSize * 0.5f;
            
            OpenContainer(newSize, centreScreen).Forget();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _cancellationTokenSource.Cancel();
            Destroy(_texture);
        }
    }
}
