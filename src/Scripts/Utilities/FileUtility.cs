/*
 * Reads and writes text and JSON files under Application.persistentDataPath, and loads textures
 * from URLs with UnityWebRequest. Objects are saved with Unity's JsonUtility but loaded with
 * Newtonsoft's JsonConvert.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using BraviLor.Scripts.Services;
using UnityEngine;
using UnityEngine.Networking;

namespace BraviLor.Scripts.Utilities
{
    public class FileUtility : IFileUtility
    {
        public async Task<T> LoadObjectFromLocal<T>(string fileName)
        {
            var text = await LoadTextFromFile(fileName);
            return JsonConvert.DeserializeObject<T>(text);
        }

        public async Task<string> LoadTextFromFile(string fileName)
        {
            // fileName may include subfolders, such as "saves/a.json", because it is appended
            // after a '/'.
            var path = Application.persistentDataPath + "/" + fileName;

            if (!File.Exists(path))
            {
                return null;
            }

            return await File.ReadAllTextAsync(path);
        }
        
        public async Task SerializeAndSaveToLocalFile(object value, String fileName)
        {
            await SaveTextToLocalFile(JsonUtility.ToJson(value), fileName);
        }

        public async Task SaveTextToLocalFile(string text, string fileName)
        {
            var path = Application.persistentDataPath + "/" + fileName;
            // Everything before the file name is the folder. For example, ".../saves/a.json" split
            // on "a.json" gives ".../saves/", which is created before writing so nested names
            // work.
            var directory = path.Split(Path.GetFileName(fileName))[0];

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            
            await File.WriteAllTextAsync(path, text);
        }

        public static async UniTask<Texture2D> LoadTexture(string url, CancellationToken cancellationToken = default)
        {
            using var www = UnityWebRequestTexture.GetTexture(url);
            await www.SendWebRequest();
            Texture2D texture;
            // The request is not aborted by the token; the check runs only after the request
            // completes. A texture decoded after cancellation is destroyed before null is
            // returned.
            if (cancellationToken.IsCancellationRequested)
            {
                texture = DownloadHandlerTexture.GetContent(www);
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            
            texture = DownloadHandlerTexture.GetContent(www);

            return texture;
        }
    }
}
