using System;
using System.Linq;
using System.Threading;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using UnityEngine;

namespace BraviLor.Scripts.Start
{
    // The start: what the engine and the scene would do.
    // Usage: Program <api url> [<development id> <registration key>] [--offline] [--circular]
    // Without an id and key, AppSettings' development starts. --offline: the machine has no network.
    // --circular: the wall takes the circular navigation menu. PERSISTENT_DATA_PATH, if set, is the cache
    // folder (Application.persistentDataPath), e.g. the one an earlier start wrote.
    public static class Program
    {
        public static void Main(string[] args)
        {
            string[] values = args.Where(arg => !arg.StartsWith("--")).ToArray();
            if (values.Length > 0)
                AppSettings.ApiUrl = values[0].EndsWith("/") ? values[0] : values[0] + "/";
            if (values.Length > 1)
                AppSettings.DevelopmentId = int.Parse(values[1]);
            if (values.Length > 2)
                AppSettings.DevelopmentRegistrationKey = values[2];
            Application.NetworkDisabled = args.Contains("--offline");
            string dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            if (!string.IsNullOrEmpty(dataPath))
                Application.persistentDataPath = dataPath;

            EngineLoop.Initialize();
            _ = ServiceLocator.Instance;
            new SceneBuilder(args.Contains("--circular")).BuildCacheCanvas();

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
