// Stand-in for UnityEngine.Networking's texture requests, for local files only: GetTexture takes a
// file:// URL or a plain path; SendWebRequest reads the file on the next frame, then completes its
// operation; DownloadHandlerTexture.GetContent gives the Texture2D (its size from the file's header)
// and throws, as Unity does, for a request that failed (missing file, no image, not a local file).
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly string _url;
        internal Texture2D Texture;
        internal string Error;

        internal UnityWebRequest(string url) => _url = url;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Action onNextFrame = null;
            onNextFrame = () =>
            {
                EngineLoop.FrameWaits -= onNextFrame;
                Load();
                operation.Complete();
            };
            EngineLoop.FrameWaits += onNextFrame;
            return operation;
        }

        private void Load()
        {
            string path = _url;
            if (Uri.TryCreate(_url, UriKind.Absolute, out Uri uri) && uri.IsFile)
                path = uri.LocalPath;
            else if (uri != null)
            {
                Error = $"Unsupported URL: {_url}";
                return;
            }
            if (!File.Exists(path))
            {
                Error = $"Cannot open file: {path}";
                return;
            }
            var texture = new Texture2D(0, 0);
            if (texture.LoadImage(File.ReadAllBytes(path)))
                Texture = texture;
            else
                Error = $"Failed to decode image: {path}";
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new(uri);
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www) =>
            www.Texture ?? throw new InvalidOperationException(www.Error ?? "The request has not finished.");
    }
}
