using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ApiServer;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Start;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviLor.Scripts.Tests
{
    // One app as the start builds it, against the API server stand-in on a free loopback port serving a
    // copy of the sample data, with its cache in a temporary folder.
    public sealed class TestApp : IDisposable
    {
        /// <summary>
        /// Each test copies this folder, so edits made through editData never reach the shared
        /// sample data.
        /// </summary>
        public static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "Data");

        private ApiServerHost _server;

        public TestApp(Action<string> editData = null, bool circularMenu = false, bool start = true)
        {
            // A new folder per test, holding its data copy and cache; Dispose deletes it.
            Root = Directory.CreateTempSubdirectory("app-test").FullName;
            DataFolder = Path.Combine(Root, "data");
            CopyFolder(SampleData, DataFolder);
            // Runs on the copy before the server starts, so the server serves the edited files
            // from the first request.
            editData?.Invoke(Path.Combine(DataFolder, "developments"));
            Application.persistentDataPath = Path.Combine(Root, "cache");
            Directory.CreateDirectory(Application.persistentDataPath);
            // Port 0 lets the system choose a free port, and BaseUrl carries the one chosen.
            // Starting on the thread pool and then blocking waits until the server listens.
            _server = Task.Run(() => ApiServerHost.StartAsync(0, DataFolder)).Result;
            AppSettings.ApiUrl = _server.BaseUrl;
            // Must come before the loop and locator are created, or they would reuse the previous
            // test's singletons.
            ResetApp();
            EngineLoop.Initialize();
            // Read only for its side effect: the locator is built now, after the reset and with
            // this test's API URL.
            _ = ServiceLocator.Instance;
            Scene = new SceneBuilder(circularMenu);
            if (start)
                Scene.BuildCacheCanvas();
        }

        public string Root { get; }
        public string DataFolder { get; }
        public SceneBuilder Scene { get; }
        public WallModeCanvasView Wall => Scene.Canvas.GetComponentInChildren<WallModeCanvasView>();

        public string CacheFolder => Application.persistentDataPath;

        // Runs frames, a fixed step each, until the condition holds or the real time runs out.
        public static bool Run(Func<bool> until, float seconds = 20f)
        {
            var clock = Stopwatch.StartNew();
            while (!until())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                // A fixed step of 1/30 s makes frame-based timing the same on every run; only the
                // give-up limit uses real time.
                EngineLoop.RunFrame(1f / 30f);
            }
            return true;
        }

        // A finger's tap through the event system at the object's screen centre, where it must be topmost.
        public static void Tap(Component target)
        {
            var corners = new Vector3[4];
            ((RectTransform)target.transform).GetWorldCorners(corners);
            // Corners run bottom-left, top-left, top-right, bottom-right, so 0 and 2 are opposite
            // corners and their midpoint is the centre.
            Vector2 point = (corners[0] + corners[2]) / 2f;
            MoveMenuAside(point);
            GameObject hit = EventSystem.current.PointerDown(point);
            EventSystem.current.PointerUp(point);
            // The hit may be any descendant of the target, including inactive ones.
            Assert.True(hit != null && target.GetComponentsInChildren<Transform>(true).Contains(hit.transform),
                $"{hit?.name} is over {target.name}");
        }

        // Windows open at random places: a menu lying over the point is dragged aside, as a user would.
        private static void MoveMenuAside(Vector2 point)
        {
            var results = new List<RaycastResult>();
            var drag = new PointerEventData(EventSystem.current) { position = point };
            EventSystem.current.RaycastAll(drag, results);
            // With no hits, FirstOrDefault gives a result whose object is null, so the loop does
            // not run.
            for (Transform over = results.FirstOrDefault().gameObject?.transform; over != null; over = over.parent)
            {
                if (over.TryGetComponent(out FloatingNavigationBase menu))
                {
                    menu.OnBeginDrag(drag);
                    // Drags toward the other half of the screen. With a width of 1920 and x = 400
                    // the drag ends at 1300.
                    drag.position += new Vector2(point.x < Screen.width / 2f ? 900f : -900f, 0f);
                    menu.OnDrag(drag);
                    menu.OnEndDrag(drag);
                    // Lets the move settle before the tap's raycast.
                    Frames(5);
                    return;
                }
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.RunFrame(1f / 30f);
        }

        // Runs until the wall mode is on screen with its menu and the cache canvas is gone.
        public WallModeCanvasView RunToWall()
        {
            Assert.True(Run(() => Wall != null && Wall.gameObject.activeInHierarchy && Scene.CacheCanvas == null &&
                                  Wall.GetComponentInChildren<Views.Navigation.INavigationMenu>() != null),
                "The wall mode did not open");
            return Wall;
        }

        /// <summary>
        /// Can be called more than once, and before Dispose to cut the app off from the server.
        /// </summary>
        public void StopServer()
        {
            if (_server != null)
                Task.Run(() => _server.DisposeAsync().AsTask()).Wait();
            _server = null;
        }

        public void Dispose()
        {
            Object.DestroyImmediate(Scene.Canvas.gameObject);
            Object.DestroyImmediate(Scene.EventSystem.gameObject);
            // Lets the destroyed objects finish tearing down before the server goes away.
            Frames(2);
            StopServer();
            // These settings are static and outlive the test, so the values the next test expects
            // are restored.
            AppSettings.DevelopmentId = 46;
            AppSettings.IsLoadingFromCache = false;
            AppSettings.IsDevelopmentLocked = false;
            Application.NetworkDisabled = false;
            try
            {
                // A file still held open can make this fail; the folder is then left behind rather
                // than failing the test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        // The app's singletons live in IoC for the process: each test starts with new ones.
        private static void ResetApp()
        {
            // Reaches IoC's private static registry by name; renaming that field makes this throw.
            var instances = (IDictionary)typeof(IoC).GetField("Instances", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
            instances!.Clear();
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                // The target folder is new, so copying without overwrite never meets an existing
                // file.
                File.Copy(file, target);
            }
        }
    }
}
