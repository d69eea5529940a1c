/*
 * Wraps one shared HttpClient for the development's server API. GetStartupInformation stores the
 * DevelopmentInfo, and that also sets the Registration-Key default header. Authenticate,
 * GetAssetSizes and DownloadAsset then read that info's Id and key, so GetStartupInformation must
 * run first or they hit a null reference. Every route is built by prefixing AppSettings.ApiUrl. A
 * 401 from the asset calls becomes an AuthenticationException, while other failures come back as
 * null or false. Downloads stream to a ".temp" file that is renamed to the real name only after a
 * successful, uncancelled transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading;

using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Utilities;

using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace BraviLor.Scripts.Services
{
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Shared by all calls, so the Registration-Key default header set through developmentInfo
        /// goes with every request, including downloads handed to DownloadHelper.
        /// </summary>
        private readonly HttpClient _httpClient;

        private DevelopmentInfo _developmentInfo;

        private DevelopmentInfo developmentInfo
        {
            get => _developmentInfo;
            // Remove comes before Add because Add would append a second value to the header
            // instead of replacing it; a null value throws here when RegistrationKey is read.
            set
            {
                _developmentInfo = value;
                _httpClient.DefaultRequestHeaders.Remove("Registration-Key");
                _httpClient.DefaultRequestHeaders.Add("Registration-Key", value.RegistrationKey);
            }
        }

        public ApiClient()
        {
            // ServicePointManager settings are process-wide, so they affect every connection the
            // app makes, not only this client's.
            ServicePointManager.DefaultConnectionLimit = 20;
            ServicePointManager.DnsRefreshTimeout = 15;
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Tries up to attempts times and waits intervalSeconds after each failed try, including
        /// the last one. For example, attempts 3 and intervalSeconds 2 gives at most three posts
        /// and 6 s of waiting before returning false; attempts 0 returns false without sending any
        /// request.
        /// </summary>
        public async UniTask<bool> Authenticate(int attempts, float intervalSeconds)
        {
            var payload = JsonConvert.SerializeObject(new {DevelopmentId = developmentInfo.Id, KeyString = developmentInfo.RegistrationKey});
            var content = new StringContent(payload, Encoding.UTF8, "application/json");
            
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                Debug.Log($"Authenticating with the server: (Attempt {attempt + 1} of {attempts}.)");

                // Post returns the response for any status code, so only thrown network errors
                // escape this loop.
                var response = await Post(Constants.Routes.Authenticate, content);

                if (response.IsSuccessStatusCode)
                {
                    Debug.Log("Authenticated with the server.");
                    return true;
                }

                await UniTask.Delay(TimeSpan.FromSeconds(intervalSeconds));
            }

            return false;
        }

        public async UniTask<string> Request(string requestUri) {
            var requestUriString = AppSettings.ApiUrl + requestUri;
            // GetStringAsync throws for a non-success status, so callers get an exception rather
            // than an error body.
            return await _httpClient.GetStringAsync(requestUriString);
        }

        public async UniTask<HttpResponseMessage> Post(string requestUri, StringContent content) {
            var requestUriString = AppSettings.ApiUrl + requestUri;
            return await _httpClient.PostAsync(requestUriString, content);
        }

        public async UniTask<string> GetStartupInformation(DevelopmentInfo rootDevelopmentInfo) {
            // Storing the info here sets the Registration-Key header and the Id that later routes
            // are built from.
            developmentInfo = rootDevelopmentInfo;

            return await Request(Constants.Routes.GetStartupInformation + "/" + rootDevelopmentInfo.Id);
        }

        public async UniTask<List<DownloadItem>> GetAssetSizes(List<DownloadItem> downloadItems, CancellationToken cancellationToken)
        {
            // An empty list is handed back at once, without contacting the server.
            if (downloadItems.Count == 0)
            {
                return downloadItems;
            }

            // Sends only the file names as a JSON array; the reply is read as a name-to-size map.
            var downloadItemNames = JsonConvert.SerializeObject(downloadItems.Select(asset => asset.FileName).ToList());
            var content = new StringContent(downloadItemNames, Encoding.UTF8, "application/json");

            var response = await Post($"{Constants.Routes.GetAssetSizes}/{developmentInfo.Id}", content);

            // Unauthorized is checked before the generic failure check, so it surfaces as an
            // exception instead of a null result.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException();
            }

            if (!response.IsSuccessStatusCode)
            {
                Debug.Log($"Could not retrieve asset sizes: {response.StatusCode}");
                return null;
            }

            var jsonResponse = await response.Content.ReadAsStringAsync();
            var fileSizes = JsonConvert.DeserializeObject<Dictionary<string, long>>(jsonResponse);

            if (fileSizes == null)
            {
                Debug.Log("Could not read asset size info");
                return null;
            }

            // The same item instances are updated in place and the input list is returned. Items
            // missing from the map keep their existing Size, and lookup is by exact FileName.
            foreach (var item in downloadItems)
            {
                if (fileSizes.TryGetValue(item.FileName, out var size))
                {
                    item.Size = size;
                }
            }

            return downloadItems;
        }

        public async UniTask<bool> DownloadAsset(DownloadItem downloadItem, IProgress<DownloadItem> progress, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            // Only the last segment of the download URL is used, both for the server route and for
            // the local file name.
            var fileName = Path.GetFileName(downloadItem.cachedAsset.DownloadUrl);
            var requestUri = AppSettings.ApiUrl + Constants.Routes.Assets + "/" + fileName;
            
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Debug.Log("DownloadAsset: Empty File Name! \n URL: " + downloadItem.cachedAsset.DownloadUrl);
                return true;
            }

            var path = downloadItem.path + "/" + fileName;
            var tempPath = path + ".temp";

            // Progress<T> posts to the synchronization context that is current at creation, so the
            // item's Progress and the outer report are updated there.
            IProgress<float> localProgress = new Progress<float>((v) =>
            {
                downloadItem.Progress = v;
                progress.Report(downloadItem);
            });
            Debug.Log("Downloading: " + requestUri);
            var response = await DownloadHelper.DownloadFileToPath(_httpClient, requestUri, tempPath, localProgress, cancellationToken);

            if (response?.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException();
            }

            // A cancelled download counts as failed even if the server answered with success, and
            // the temp file is then not moved.
            if (response == null || !(response.IsSuccessStatusCode && !cancellationToken.IsCancellationRequested))
            {
                Debug.Log($"Download failed: {response?.StatusCode}");
                return false;
            }

            // Renaming last means the final path appears only once the whole file has been
            // written.
            File.Move(tempPath, path);

            return true;
        }
    }
}
