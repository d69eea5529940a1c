/*
 * Describes one queued download: the asset, its target folder, an expected size (0 by default) and
 * a progress value, tagged with a Guid created for each instance.
 */
using System;
using System.IO;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Utilities
{
    public class DownloadItem
    {
        public CachedAsset cachedAsset { get; }
        /// <summary>
        /// Recomputed from DownloadUrl on every read, so it matches the file name DownloadHelper
        /// uses for the destination.
        /// </summary>
        public string FileName => Path.GetFileName(cachedAsset.DownloadUrl);

        public string path { get; }
        public long Size { get; set; }
        public float Progress;

        private readonly Guid _id;
        public Guid ID => _id;

        public DownloadItem(CachedAsset cachedAsset, string path, long size)
        {
            _id = Guid.NewGuid();
            this.Size = size;
            this.cachedAsset = cachedAsset;
            this.path = path;
            this.Progress = 0;
        }

        public DownloadItem(CachedAsset cachedAsset, string path) : this(cachedAsset, path, 0)
        {
        }
    }
}
