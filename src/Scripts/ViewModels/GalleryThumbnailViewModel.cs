/*
 * Holds the texture, cached asset and title for one gallery thumbnail, and owns the texture, which
 * Destroy releases through Unity.
 */
using BraviLor.Scripts.Models;
using UnityEngine;

namespace BraviLor.Scripts.ViewModels
{
    public class GalleryThumbnailViewModel : ViewModel<GalleryThumbnailViewModel>
    {
        private Texture2D _texture2D;
        private CachedAsset _cachedAsset;
        private string _title;
        
        #region Getters/Setters
           public Texture2D Texture2D
           {
               get => _texture2D;
               set => SetProperty(ref _texture2D, value);
           }
           public CachedAsset CachedAsset
           {
               get => _cachedAsset;
               set => SetProperty(ref _cachedAsset, value);
           }
           public string Title
           {
               get => _title;
               set => SetProperty(ref _title, value);
           }
        #endregion

        /// <summary>
        /// Only Texture2D goes through its setter and raises a change notification; the asset and
        /// title are written straight to their fields.
        /// </summary>
        public GalleryThumbnailViewModel(CachedAsset cachedAsset, Texture2D texture2D, string title)
        {
            Texture2D = texture2D;
            _cachedAsset = cachedAsset;
            _title = title;
        }
        
        public override void Destroy()
        {
            // Here Object is UnityEngine.Object, so the texture's engine resource is released and
            // the texture must not be used after Destroy.
            if(_texture2D != null)
                Object.Destroy(_texture2D);
        }
    }
}
