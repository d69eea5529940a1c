using System.IO;
using System.Linq;
using BraviLor.Scripts.Models;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupCachesEveryAssetAndOpensTheWall()
        {
            using var app = new TestApp();
            app.RunToWall();
            string[] assets = Directory.GetFiles(Path.Combine(app.DataFolder, "developments", "46", "assets"))
                .Select(Path.GetFileName).ToArray();
            string[] cached = Directory.GetFiles(app.CacheFolder, "*", SearchOption.AllDirectories)
                .Select(Path.GetFileName).ToArray();
            Assert.All(assets, asset => Assert.Contains(asset, cached));
        }
    }
}
