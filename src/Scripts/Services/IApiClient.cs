/*
 * A UniTask contract for server access. It covers authentication with an attempt count and an
 * interval, text requests, posts and start-up information. It also covers size lookup for download
 * items and a cancellable single-item download that reports progress as DownloadItem values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;

namespace BraviLor.Scripts.Services
{
    public interface IApiClient
    {
        UniTask<bool> Authenticate(int attempts, float intervalSeconds);
        UniTask<string> Request(string requestUri);
        UniTask<HttpResponseMessage> Post(string requestUri, StringContent content);
        UniTask<string> GetStartupInformation(DevelopmentInfo rootDevelopmentInfo);
        UniTask<List<DownloadItem>> GetAssetSizes(List<DownloadItem> downloadItems, CancellationToken cancellationToken);
        UniTask<bool> DownloadAsset(DownloadItem downloadItem, IProgress<DownloadItem> progress, CancellationToken cancellationToken);
    }
}
