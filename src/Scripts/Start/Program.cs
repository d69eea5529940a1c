using System;
using System.Linq;
using System.Threading;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using UnityEngine;

namespace BraviLor.Scripts.Start
{
    // The start: what the engine and the scene would do. Usage: Program <api url> [--offline]
    // --offline: the machine has no network. PERSISTENT_DATA_PATH, if set, is the cache folder
    // (Application.persistentDataPath), e.g. the one an earlier start wrote.
    public static class Program
    {
        public static void Main(string[] args)
        {
            string apiUrl = args.FirstOrDefault(arg => !arg.StartsWith("--"));
            if (apiUrl != null)
                AppSettings.ApiUrl = apiUrl.EndsWith("/") ? apiUrl : apiUrl + "/";
            Application.NetworkDisabled = args.Contains("--offline");
            string dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            if (!string.IsNullOrEmpty(dataPath))
                Application.persistentDataPath = dataPath;

            EngineLoop.Initialize();
            _ = ServiceLocator.Instance;
            new SceneBuilder().BuildCacheCanvas();

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };
            EngineLoop.Run(stop.Token);
        }
    }
}
