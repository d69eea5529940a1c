/*
 * Maps a gallery from the API into the app's Gallery. Each asset record becomes a NavigationItem
 * of type Asset whose CachedAsset holds only the download URL. Size and modification date are not
 * carried over.
 */
using System;
using System.Collections.Generic;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class GalleryApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public EnmGalleryPresentationMode PresentationMode { get; set; }
        public List<AssetApiResultModel> Assets { get; set; }
    }

    public static class GalleryApiResultModelExtension
    {
        public static Gallery FromApi(this GalleryApiResultModel input)
        {
            return new Gallery()
            {
                Id = input.Id,
                Name = input.Name,
                PresentationMode = (GalleryPresentationMode)input.PresentationMode,
                Assets = input.Assets.ConvertAll(AssetApiResultToGalleryAsset)
            };
        }

        private static NavigationItem AssetApiResultToGalleryAsset(AssetApiResultModel input)
        {
            return new NavigationItem()
            {
                Type = NavigationItemType.Asset,
                Id = input.AssetId,
                Order = input.Order,
                Name = input.Name,
                Asset = new CachedAsset()
                {
                    DownloadUrl = input.FileUrl
                }
            };
        }
    }
}
