/*
 * Converts an API menu tree into NavigationItem nodes by recursing through SubNodes and setting
 * each child's Parent to the mapped node. The numeric Type decides what extra data a node gets. A
 * folder takes its first asset as a preview child, and an asset must have a file URL. A web asset
 * uses WebAssetUri, and a room planner copies its configuration keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class MenuItemApiResultModel
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string WebAssetUri { get; set; }
        public int Type { get; set; }
        public string NodeType { get; set; }
        public List<MenuItemApiResultModel> SubNodes { get; set; }
        public List<AssetApiResultModel> Assets { get; set; }
        public int? MappedItemId { get; set; }
        public bool IsTabletHomeView { get; set; }
        /// <summary>
        /// Starts as an empty list, so copying it for a room planner works even when nothing
        /// assigns it.
        /// </summary>
        public List<string> ConfigurationKeys { get; set; } = new List<string>();
        public int Order { get; set; }
    }

    public static class MenuItemApiResultModelExtension
    {
        public static NavigationItem FromApi(this MenuItemApiResultModel model)
        {
            var item = new NavigationItem();
            item.Id = model.Id;
            item.Name = model.Name;
            // Enum.Parse on the number's text gives the enum member with that value. A number that
            // no member has still parses, producing an undefined enum value instead of failing.
            item.Type = (NavigationItemType)Enum.Parse(typeof(NavigationItemType), model.Type.ToString());
            // A missing mapped id becomes 0.
            item.MappedItemId = model.MappedItemId ?? 0;
            item.Order = model.Order;
            item.IsHomeView = model.IsTabletHomeView;
            item.SubNodes = new List<NavigationItem>();

            if(item.Type == NavigationItemType.Folder)
            {
                // Only the first asset is used. Assets must not be null here, or FirstOrDefault
                // throws.
                var asset = model.Assets.FirstOrDefault();

                if(asset != null)
                {
                    // The preview is added before any converted sub-nodes, so it is SubNodes[0] of
                    // a folder with assets. Its name has the file extension removed.
                    var folderPreview = new NavigationItem()
                    {
                        Type = NavigationItemType.Asset,
                        Order = asset.Order,
                        Id = asset.AssetId,
                        Name = RemoveNameExtensions(asset.Name),
                        Asset = new CachedAsset()
                        {
                            DownloadUrl = asset.FileUrl,
                        },
                        Parent = item,
                    };
                    item.SubNodes.Add(folderPreview);
                }
            }

            if(item.Type == NavigationItemType.Asset)
            {
                var asset = model.Assets.FirstOrDefault();

                if(asset != null)
                {
                    item.Asset = new CachedAsset()
                    {
                        DownloadUrl = asset.FileUrl,
                    };
                }
                else
                {
                    // The exception passes up through the recursive calls, so one asset without a
                    // file stops conversion of the whole tree.
                    throw new Exception(string.Format("Asset with name {0} doesn't have associated file", item.Name));
                }
            }
            

            if(item.Type == NavigationItemType.WebAsset)
            {
                item.Type = NavigationItemType.WebAsset;
                item.Asset = new CachedAsset()
                {
                    DownloadUrl = model.WebAssetUri,
                };
            }

            if (item.Type == NavigationItemType.RoomPlanner)
            {
                item.Keys = new List<string>(model.ConfigurationKeys);
            }

            // SubNodes must be non-null. Each child is converted depth-first and then linked back
            // to this node.
            foreach(var i in model.SubNodes)
            {
                var mapped = i.FromApi();
                item.SubNodes.Add(mapped);
                mapped.Parent = item;
            }

            return item;
        }

        private static string RemoveNameExtensions(string name)
        {
            // For example, "Plan.pdf" becomes "Plan". A name without an extension is returned
            // unchanged.
            if(Path.HasExtension(name))
            {
                return Path.GetFileNameWithoutExtension(name);
            }

            return name;
        }
    }
}
