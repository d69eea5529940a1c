/*
 * Maps cached assets to local file destinations, filters a download queue to the files still
 * missing on disk, streams a URL into a file, and points an asset's CachedUrl at its local copy. A
 * destination is the given folder, a '/', and the file name taken from the asset's DownloadUrl, so
 * one URL maps to one file per folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Utilities
{
    public static class DownloadHelper
    {
        public static async UniTask<HttpResponseMessage> DownloadFileToPath(HttpClient httpClient, string url, string path, IProgress<float> progress, CancellationToken cancellationToken)
        {
            // FileMode.Create truncates any existing file, and the stream is disposed once
            // DownloadAsync ends, whether it completes, throws or is cancelled.
            await using var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            return await httpClient.DownloadAsync(url, file, progress, cancellationToken: cancellationToken);
        }

        public static string GetDownloadPath(this CachedAsset asset, string path)
        {
            var fileName = Path.GetFileName(asset.DownloadUrl);
            // A URL ending in '/' gives an empty name, so the method returns null, which
            // IsDownloadedOrNull treats as nothing to download.
            if (!string.IsNullOrEmpty(fileName))
            {
                return (path + "/" + fileName);
            }

            return null;
        }

        public static List<DownloadItem> FilterDownloadQueue(this List<DownloadItem> downloadItems)
        {
            // Keeps only items that still need downloading, then one item per DownloadUrl. For
            // example, two items that share a URL but have different folders keep just the first.
            return downloadItems.Where(downloadItem => downloadItem.IsDownloadedOrNull())
                .GroupBy(downloadItem => downloadItem.cachedAsset.DownloadUrl)
                .Select(g => g.First())
                .ToList();
        }

        public static bool IsDownloadedOrNull(this DownloadItem downloadItem)
        {
            return downloadItem.cachedAsset.IsDownloadedOrNull(downloadItem.path);
        }

        public static bool IsDownloadedOrNull(this CachedAsset asset, string path)
        {
            var destination = asset.GetDownloadPath(path);
            // Returns true only when a destination exists and no file is there yet, which means
            // the asset still has to be downloaded.
            return !string.IsNullOrWhiteSpace(destination) && !File.Exists(destination);
        }

        public static void FillInCachedUrls(this List<DownloadItem> downloadItems)
        {
            foreach (var downloadItem in downloadItems)
            {
                downloadItem.cachedAsset.FillInCachedUrl(downloadItem.path);
            }
        }

        public static void FillInCachedUrl(this CachedAsset asset, string path)
        {
            // This branch runs when the file already exists or when no destination could be
            // derived; in the second case CachedUrl becomes null.
            if (!asset.IsDownloadedOrNull(path))
            {
                asset.CachedUrl = asset.GetDownloadPath(path);
            }
        }
    }
}
