/*
 * Carries one asset record as the API returns it: id, file URL, name, size, last modification date
 * and order.
 */
using System;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class AssetApiResultModel
    {
        public int AssetId { get; set; }
        public string FileUrl { get; set; }
        public string Name { get; set; }
        public long FileSize { get; set; }
        public DateTime? FileLastModificationDate { get; set; }
        public int Order { get; set; }
    }
}
