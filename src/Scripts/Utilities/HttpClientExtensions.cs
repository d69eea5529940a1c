using System.Net.Http;
using Cysharp.Threading.Tasks;

namespace BraviLor.Scripts.Utilities
{

public static class HttpClientExtensions
{
    public static async UniTask<HttpResponseMessage> DownloadAsync(this HttpClient client, string requestUri, System.IO.Stream destination, System.IProgress<float> progress, System.Threading.CancellationToken cancellationToken = default)
    {
        // Get the http headers first to examine the content length
        using (var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            // On a failed status nothing is written to destination and progress is never reported.
            if (!response.IsSuccessStatusCode)
            {
                return response;
            }

            var contentLength = response.Content.Headers.ContentLength;

            using (var download = await response.Content.ReadAsStreamAsync())
            {

                // Ignore progress reporting when the content length is unknown
                if (!contentLength.HasValue)
                {
                    // This path never reports progress, not even the final 1.
                    await download.CopyToAsync(destination, cancellationToken);
                    return response;
                }

                // Use extension method to report progress while downloading
                await download.CopyToAsync(destination, contentLength.Value, progress, cancellationToken);
                // Reported after the copy so listeners always see completion on the known-length
                // path.
                progress.Report(1);
            }

            return response;
        }
    }
}
}
