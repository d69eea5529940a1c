/*
 * Startup tests that run a fresh TestApp and check the cache folder, the status texts and the
 * wall's menu. Printed swaps the console writer for a run, so status messages, texts and log lines
 * can be checked for content and order. Key reads a development's registration key from the sample
 * data, and Replace edits development 46's settings before the server starts. Tests that change
 * static AppSettings or the culture restore them in finally blocks, because these are process-wide
 * and the tests run one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Models;
using BraviLor.Scripts.Models.LocalArea;
using BraviLor.Scripts.Services;
using BraviLor.Scripts.Utilities;
using Newtonsoft.Json.Linq;
using TMPro;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupCachesEveryAssetAndOpensTheWall()
        {
            using var app = new TestApp();
            // Everything printed during startup is kept for the step checks below.
            string shown = Printed(() => app.RunToWall());
            AssertAssetsCached(app, 46);
            // Holds the output index of each expected status line, ending with the 100.0 %
            // progress text. A -1 means the line never appeared, and the indexes must rise so the
            // steps ran in this order.
            int[] steps = new[]
                {
                    "Startup Information", "Development Settings", "Theme", "Menu Data", "Plots", "Root Plot Containers",
                    "Galleries", "Plot Listing Settings", "Local Area", "3D Site Plan", "GDPR Info"
                }.Select(step => "StatusMessage: Getting " + step)
                .Append("StatusMessage: Downloading Assets").Append("<mspace=20>100</mspace>.<mspace=20>0</mspace> %")
                .Select(step => shown.IndexOf(step, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, steps);
            Assert.Equal(steps.Order(), steps);
            Assert.Contains("[text] StatusDescription: Downloaded ", shown);
            // The wall's sorted menu texts are exactly these two.
            Assert.Equal(new[] { "Explore", "Local area" }, MenuTexts(app));

            // Two windows asking at once for a development's theme both get it.
            var themes = IoC.Resolve<IGetThemeService>();
            // Development 47 is requested with its own key, read from the sample data.
            var mill = new DevelopmentInfo { Id = 47, RegistrationKey = Key(47) };
            Task<Theme>[] both = { themes.Get(mill), themes.Get(mill) };
            Assert.True(TestApp.Run(() => both.All(task => task.IsCompleted)));
            // Both tasks must finish, and neither may fault or be cancelled.
            Assert.All(both, task => Assert.Equal(TaskStatus.RanToCompletion, task.Status));

            // A comma-decimal locale reads the API's dot-decimal coordinates as they are.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The service runs with IsLoadingFromCache set; TestApp.Dispose sets it back to false.
            AppSettings.IsLoadingFromCache = true;
            try
            {
                Task<LocalArea> area = new GetLocalAreaService(new FileUtility()).Get(new DevelopmentInfo { Id = 46 });
                Assert.True(TestApp.Run(() => area.IsCompleted));
                Assert.Equal((51.752, -1.2577), (area.Result.CenterLatitude, area.Result.CenterLongitude));
                Assert.Equal((51.7541, -1.2603), (area.Result.PoiList[0].Location.x, area.Result.PoiList[0].Location.y));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Each fault must stop startup with a status that says there is a problem, names the
        /// failing step and names the cause. The wall must stay closed, and no exception may be
        /// printed.
        /// </summary>
        [Theory]
        [InlineData("wrong key", "Startup Information", "401")]
        [InlineData("dead API", "Startup Information", "refused")]
        [InlineData("no 3D site plan", "Site Plan 3D", "404")]
        public void StartupFailureNamesTheProblemInTheStatus(string fault, string step, string problem)
        {
            string shown = Printed(() =>
            {
                // The fault chooses the data edit: a replaced registration key, a deleted 3D site
                // plan file, or none for the dead API, where the server is stopped after startup
                // instead.
                using var app = new TestApp(fault switch
                {
                    "wrong key" => dir => Replace(dir, "REGISTRATION_KEY_PLACEHOLDER", "WRONG_KEY"),
                    "no 3D site plan" => dir => File.Delete(Path.Combine(dir, "46", "siteplan-3d.json")),
                    _ => null
                });
                if (fault == "dead API")
                    app.StopServer();
                // The status text is passed as the failure message, so a timeout shows what was on
                // screen.
                Assert.True(TestApp.Run(() => Status(app).Contains("problem")), Status(app));
                Assert.Contains(step, Status(app));
                Assert.Contains(problem, Status(app));
                // Thirty more frames confirm that the wall stays closed after the failure.
                TestApp.Frames(30);
                Assert.Null(app.Wall);
            });
            // The app is disposed inside Printed, so its disposal output is checked too.
            Assert.DoesNotContain("Exception:", shown);
        }

        [Fact]
        public void LockedDevelopmentLeavesItsServiceDataOutOfTheCache()
        {
            using var app = new TestApp(dir => Replace(dir, "\"lockStatus\": 0", "\"lockStatus\": 1"));
            app.RunToWall();
            // The lock comes from lockStatus 1 in the development file.
            string[] files = Directory.GetFiles(Path.Combine(app.CacheFolder, "46", "ServiceCache"))
                .Select(Path.GetFileName).OrderBy(name => name).ToArray();
            // Only startup.txt is written to the service cache; no other service response is
            // stored.
            Assert.Equal(new[] { "startup.txt" }, files);
        }

        [Fact]
        public void DevelopmentGroupCachesEachDevelopmentAndOpensTheLast()
        {
            // The key is saved so the finally block can restore it; DevelopmentId goes back to 46,
            // as TestApp.Dispose also sets it.
            string key = AppSettings.DevelopmentRegistrationKey;
            try
            {
                // Development 100 is started with its own key; startup must cache 46 and 47 and
                // make 47 active.
                AppSettings.DevelopmentId = 100;
                AppSettings.DevelopmentRegistrationKey = Key(100);
                using var app = new TestApp();
                app.RunToWall();
                AssertAssetsCached(app, 46);
                AssertAssetsCached(app, 47);
                Assert.Equal(47, ServiceLocator.Instance.ApplicationViewModel.ActiveDevelopmentInfo.Id);
                // As a server does, the stand-in reads one key: a header holding the group's and a member's is refused.
                var request = new HttpRequestMessage(HttpMethod.Get, AppSettings.ApiUrl + "api/v1/GetStartupInformation/46");
                // The header carries two values, the active key and another one, and the request
                // must be refused with 401.
                request.Headers.Add("Registration-Key", new[] { AppSettings.DevelopmentRegistrationKey, "REGISTRATION_KEY_PLACEHOLDER" });
                Assert.Equal(HttpStatusCode.Unauthorized, Task.Run(() => new HttpClient().SendAsync(request)).Result.StatusCode);
            }
            finally
            {
                AppSettings.DevelopmentId = 46;
                AppSettings.DevelopmentRegistrationKey = key;
            }
        }

        /// <summary>
        /// After one online run fills the cache, the server is stopped and the app is started as a
        /// separate process with --offline against the same cache folder. It must print both menu
        /// texts within 60 seconds and log a cache load.
        /// </summary>
        [Fact]
        public void OfflineStartOpensTheWallFromTheCache()
        {
            using var app = new TestApp();
            app.RunToWall();
            app.StopServer();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            start.ArgumentList.Add(AppSettings.ApiUrl);
            start.ArgumentList.Add("--offline");
            // The child process finds the cache through this environment variable.
            start.Environment["PERSISTENT_DATA_PATH"] = app.CacheFolder;
            var lines = new List<string>();
            using var child = Process.Start(start)!;
            try
            {
                // Output arrives on another thread, so every access to lines is locked.
                child.OutputDataReceived += (_, e) =>
                {
                    lock (lines)
                        lines.Add(e.Data);
                };
                child.BeginOutputReadLine();
                bool opened = SpinWait.SpinUntil(() =>
                {
                    lock (lines)
                        return new[] { ": Explore", ": Local area" }
                            .All(name => lines.Any(line => line?.StartsWith("[text] ") == true && line.EndsWith(name)));
                }, TimeSpan.FromSeconds(60));
                lock (lines)
                {
                    Assert.True(opened, string.Join("\n", lines));
                    Assert.Contains(lines, line => line?.Contains("Trying to Load From Local Cache") == true);
                }
            }
            finally
            {
                // Kill(true) ends the child and its descendants even when the asserts fail.
                child.Kill(true);
            }
        }

        /// <summary>
        /// Each asset file in the sample data must appear by name somewhere under that
        /// development's cache folder, in any subfolder.
        /// </summary>
        private static void AssertAssetsCached(TestApp app, int development)
        {
            string[] cached = Directory.GetFiles(Path.Combine(app.CacheFolder, development.ToString()), "*",
                SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
            string[] assets = Directory.GetFiles(Path.Combine(app.DataFolder, "developments", development.ToString(), "assets"))
                .Select(Path.GetFileName).ToArray();
            Assert.All(assets, asset => Assert.Contains(asset, cached));
        }

        // What the run prints to standard output: the texts that change on screen and the log.
        private static string Printed(Action run)
        {
            var screen = new StringWriter();
            TextWriter console = Console.Out;
            // The writer is synchronized because app threads may write during the run; the old
            // writer is restored even if run throws.
            Console.SetOut(TextWriter.Synchronized(screen));
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return screen.ToString();
        }

        private static string Key(int development) => (string)JObject.Parse(File.ReadAllText(
            Path.Combine(TestApp.SampleData, "developments", development.ToString(), "development.json")))["registrationKey"];

        /// <summary>
        /// Inactive items are included; the first text of each item is taken, and the texts are
        /// sorted.
        /// </summary>
        private static string[] MenuTexts(TestApp app) =>
            app.Wall.GetComponentsInChildren<Views.Navigation.List.FloatingListNavigationItem>(true)
                .Select(item => item.GetComponentInChildren<TMP_Text>(true).text).OrderBy(text => text).ToArray();

        /// <summary>
        /// Returns the first text named StatusMessage on the cache canvas, inactive ones included.
        /// </summary>
        private static string Status(TestApp app) =>
            app.Scene.CacheCanvas.GetComponentsInChildren<TMP_Text>(true).First(text => text.name == "StatusMessage").text;

        /// <summary>
        /// Plain text replacement in development 46's development.json; the file is left unchanged
        /// if the text is absent.
        /// </summary>
        private static void Replace(string developments, string from, string to)
        {
            string file = Path.Combine(developments, "46", "development.json");
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }
    }
}
