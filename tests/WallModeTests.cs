/*
 * Tests that drive the app through its TestApp harness. The theory first edits the theme's
 * style.json in the data directory. It then runs to the wall view and checks the background image
 * against the video, the state of the idle video, the TextMeshPro style sheet colours and the
 * floating menu's binding. The fact builds a small FontTester hierarchy by hand, sets its private
 * fields through SceneBuilder.Set, and checks that the dropdown's choice reaches nested texts.
 */
using System.IO;
using System.Linq;
using BraviLor.Scripts.Start;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.Views.Navigation.List;
using Newtonsoft.Json.Linq;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class WallModeTests
    {
        /// <summary>
        /// Without video, the Background image must show a loaded texture and BackgroundVideo must
        /// stay off; setting wallBackgroundVideoUrl reverses both.
        /// </summary>
        [Theory]
        [InlineData(false, "#445566")]
        [InlineData(true, "#112233")]
        public void WallShowsThemeBackgroundStylesAndMenu(bool video, string headerColour)
        {
            using var app = new TestApp(editData: dir =>
            {
                // The edit happens in the directory given to editData, and the null-forgiving
                // operators assume the container and images objects exist in the file.
                string file = Path.Combine(dir, "46", "style.json");
                JObject style = JObject.Parse(File.ReadAllText(file));
                style["container"]!["secondary"] = headerColour;
                if (video)
                    style["images"]!["wallBackgroundVideoUrl"] = "{assets}flythrough.mp4";
                File.WriteAllText(file, style.ToString());
            });
            var wall = app.RunToWall();
            var image = wall.GetComponentsInChildren<RawImage>(true).Single(i => i.name == "Background");
            var background = wall.GetComponentsInChildren<MediaPlayer>(true).Single(p => p.name == "BackgroundVideo");
            var idle = wall.GetComponentsInChildren<MediaPlayer>(true).Single(p => p.name == "IdleVideo");
            // The texture must be non-null with a positive width, so an enabled image holding an
            // empty texture counts as no background.
            Assert.Equal(!video, image.enabled && image.texture != null && image.texture.width > 0);
            Assert.Equal(video, background.gameObject.activeSelf && background.Control.IsPlaying());
            // The idle video must be ready to play while its object stays inactive.
            Assert.False(idle.gameObject.activeSelf);
            Assert.True(idle.Control.CanPlay());

            TMP_StyleSheet sheet = TMP_Settings.GetStyleSheet();
            // The opening tag adds FF alpha to the six-digit colour, so "#112233" becomes
            // "<color=#112233FF>".
            Assert.Equal($"<color={headerColour}FF>", sheet.GetStyle(ThemeUtility.ContainerHeaderTextStyle).styleOpeningDefinition);
            Assert.Equal("<color=#FFFFFFFF>", sheet.GetStyle(ThemeUtility.ContainerBodyTextStyle).styleOpeningDefinition);

            var menu = wall.GetComponentInChildren<FloatingListNavigation>();
            // Assert.Same checks reference identity, so the menu must hold the view model's own
            // root item and menu theme.
            Assert.Same(wall.ViewModel.RootNavigationItem, menu.CurrentNavigationItem);
            Assert.Same(wall.ViewModel.Theme.MenuTheme, menu.CurrentTheme);
        }

        [Fact]
        public void FontTesterSetsChosenFontOnEveryText()
        {
            using var app = new TestApp(start: false);
            var root = new GameObject("FontTester", typeof(RectTransform));
            // The root stays inactive while fields are set, so no enable callbacks run before
            // container and dropdown exist.
            root.SetActive(false);
            var tester = root.AddComponent<FontTester>();
            var container = new GameObject("Texts", typeof(RectTransform)).GetComponent<RectTransform>();
            container.SetParent(root.transform, false);
            var first = new GameObject("A", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            var nested = new GameObject("B", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            first.transform.SetParent(container, false);
            // B is nested under A, so the tester must reach texts below the container's direct
            // children.
            nested.transform.SetParent(first.transform, false);
            var dropdown = new GameObject("Dropdown", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
            dropdown.transform.SetParent(root.transform, false);
            var fonts = new[] { ScriptableObject.CreateInstance<TMP_FontAsset>(), ScriptableObject.CreateInstance<TMP_FontAsset>() };
            SceneBuilder.Set(tester, "fontAssets", new System.Collections.Generic.List<TMP_FontAsset>(fonts));
            SceneBuilder.Set(tester, "container", container);
            SceneBuilder.Set(tester, "dropdown", dropdown);
            // OnValidate is non-public, so reflection invokes it after the fields are set.
            typeof(FontTester).GetMethod("OnValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(tester, null);
            root.SetActive(true);
            Assert.All(new[] { first, nested }, text => Assert.Same(fonts[0], text.font));

            // Setting the dropdown to index 1 must switch both texts to the second font.
            dropdown.value = 1;
            Assert.All(new[] { first, nested }, text => Assert.Same(fonts[1], text.font));
            Object.DestroyImmediate(root);
        }
    }
}
