/*
 * Checks that image, video and gallery windows open from the Explore menu, from a gallery
 * thumbnail and from a plot detail page, each sized from its media and cached on disk. Some tests
 * give TestApp a callback that edits the data folder before start: it writes images of chosen
 * sizes, reverses a gallery's assets or changes menu entries. Open notes the windows of a type
 * already present, runs an action, then waits for a new one. The other helpers send pointer events
 * straight to menu items, toolbar buttons and the volume track, and AssertImage and AssertCached
 * check sizes, centring and cached files.
 */
using System;
using System.IO;
using System.Linq;
using BraviLor.Scripts.ViewModels;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Container.Gallery;
using BraviLor.Scripts.Views.Navigation;
using BraviLor.Scripts.Views.Navigation.List;
using Newtonsoft.Json.Linq;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class MediaContainerTests
    {
        [Fact]
        public void ImageFromMenuGalleryAndPlotOpensAtTheCentreSizedToItsAspect()
        {
            using var app = new TestApp(dir =>
            {
                // Header-only images give the street image 500 by 450 and gallery item 6 1000 by
                // 2000.
                File.WriteAllBytes(Path.Combine(dir, "46", "assets", "street.jpg"), Jpeg(500, 450));
                File.WriteAllBytes(Path.Combine(dir, "46", "assets", "gallery-6.png"), Jpeg(1000, 2000));
            });
            var wall = app.RunToWall();
            // A height of 450 lies between the 400 and 600 limits, so the street image opens at
            // its own size.
            AssertImage(app, Open<ImageContainerView>(wall, () => MenuItem(wall, "Street view")), "street.jpg", 500, 450, new Vector2(500, 450));

            var gallery = Open<GalleryContainerView>(wall, () => MenuItem(wall, "Gallery"));
            Assert.True(TestApp.Run(() => gallery.GetComponentInChildren<GalleryPage>() != null));
            // The thumbnail is found by its cached URL; Single also asserts that exactly one
            // thumbnail matches.
            var thumbnail = gallery.GetComponentsInChildren<GalleryThumbnailView>().Single(t => t.Asset.CachedUrl.EndsWith("gallery-6.png"));
            // 1000 by 2000 is too tall: the height stops at 600 and the width keeps the aspect,
            // 600 × 1000 / 2000 = 300.
            AssertImage(app, Open<ImageContainerView>(wall, () => TestApp.Tap(thumbnail)), "gallery-6.png", 1000, 2000, new Vector2(300, 600));

            var list = Open<AvailabilityContainerView>(wall, () => MenuItem(wall, "Availability"));
            AvailabilityItemView row = null;
            // Waits for the availability row that has a text containing 425.
            Assert.True(TestApp.Run(() => (row = list.GetComponentsInChildren<AvailabilityItemView>()
                .FirstOrDefault(r => r.GetComponentsInChildren<TMP_Text>().Any(t => t.text.Contains("425")))) != null));
            var detail = Open<PlotDetailContainerView>(wall, () => TestApp.Tap(row));
            // Waits until the detail window has finished opening before its image page is tapped.
            Assert.True(TestApp.Run(() => detail.Opacity == 1f && detail.PivotPoint == Vector2.zero));
            var page = detail.GetComponentInChildren<PlotDetailImage>();
            // A 160 by 100 image is too short: the height rises to 400 and the width is 400 × 160
            // / 100 = 640.
            AssertImage(app, Open<ImageContainerView>(wall, () => TestApp.Tap(page)), "ashford.png", 160, 100, new Vector2(640, 400));
        }

        [Fact]
        public void VideoOpensSizedToTheVideoPlaysPausesAndTakesTheVolumeFromItsTrack()
        {
            using var app = new TestApp();
            var wall = app.RunToWall();
            var view = Open<VideoContainerView>(wall, () => MenuItem(wall, "Flythrough"));
            // The video URL must be a cached file named flythrough.mp4.
            AssertCached(app, ((VideoContainerViewModel)view.ViewModel).VideoUrl, "flythrough.mp4");
            var player = view.GetComponentInChildren<MediaPlayer>();
            // The window opens at 711 by 400, already playing, with volume 0.1, which the track
            // also shows.
            Assert.True(TestApp.Run(() => view.Size == new Vector2(711, 400) && view.Opacity == 1f && view.PivotPoint == Vector2.zero));
            Assert.True(player.Control.IsPlaying());
            Assert.Equal(0.1f, player.Control.GetVolume());
            var track = view.GetComponentInChildren<ContainerVolumeTrack>(true);
            Assert.Equal(0.1f, track.Value, 3);

            // Each press of Play toggles playback and swaps the button's icon between toggledIcon
            // and defaultIcon.
            var play = Button(view, ContainerToolbar.ButtonType.Play);
            Press(play);
            Assert.False(player.Control.IsPlaying());
            Assert.Same(play.toggledIcon, play.Icon);
            Press(play);
            Assert.True(player.Control.IsPlaying());
            Assert.Same(play.defaultIcon, play.Icon);

            var volume = Button(view, ContainerToolbar.ButtonType.Volume);
            // The volume track is shown once the button's animation has run for ten frames.
            Press(volume);
            TestApp.Frames(10);
            Assert.True(track.gameObject.activeInHierarchy);
            // An 80 px upward drag takes the volume from 0.1 to 0.5, on both the player and the
            // track, and the icon stays on volume.
            Drag(track, 80f);
            Assert.Equal(0.5f, player.Control.GetVolume(), 3);
            Assert.Equal(0.5f, track.Value, 3);
            Assert.Equal("volume", volume.Icon.name);
            // A 300 px downward drag stops at 0, and the icon switches to mute.
            Drag(track, -300f);
            Assert.Equal(0f, player.Control.GetVolume());
            Assert.Equal("mute", volume.Icon.name);
        }

        [Fact]
        public void GalleryShowsItsAssetsInOrderSixToAPageAndAThumbnailOpensItsVideo()
        {
            using var app = new TestApp(dir =>
            {
                // The first gallery's assets are reversed in the JSON, so the expected order below
                // cannot come from the file's order.
                string file = Path.Combine(dir, "46", "galleries.json");
                var galleries = JArray.Parse(File.ReadAllText(file));
                galleries[0]["assets"] = new JArray(galleries[0]["assets"]!.Reverse());
                File.WriteAllText(file, galleries.ToString());
            });
            var wall = app.RunToWall();
            var view = Open<GalleryContainerView>(wall, () => MenuItem(wall, "Gallery"));
            Assert.Equal("Gallery", view.GalleryTitle);
            GalleryPage[] pages = null;
            Assert.True(TestApp.Run(() => (pages = view.GetComponentsInChildren<GalleryPage>()).Length > 0));
            // Eight assets make two pages: six, then two.
            Assert.Equal(new[] { 6, 2 }, pages.Select(p => p.GetComponentsInChildren<GalleryThumbnailView>().Length));
            var thumbnails = pages.SelectMany(p => p.GetComponentsInChildren<GalleryThumbnailView>()).ToArray();
            Assert.Equal(new[] { "Park entrance.png", "Clock tower.png", "Courtyard.png", "Street scene.jpg", "Doorway.png", "Kitchen.png", "Stairs.png", "Flythrough.mp4" },
                thumbnails.Select(t => t.GetComponentInChildren<TMP_Text>().text));
            // Every thumbnail's asset must be a file in the cache folder.
            Assert.All(thumbnails, t => AssertCached(app, t.Asset.CachedUrl, null));
            RawImage[] images = thumbnails.Select(t => t.GetComponentInChildren<RawImage>()).ToArray();
            // The seven images get textures at their own sizes; the eighth, the video, gets none.
            Assert.True(TestApp.Run(() => images.Take(7).All(i => i.texture != null)));
            Assert.Equal(new[] { 160, 90, 120, 200, 100, 128, 96 }, images.Take(7).Select(i => i.texture.width));
            Assert.Equal(new[] { 90, 160, 120, 100, 150, 96, 128 }, images.Take(7).Select(i => i.texture.height));
            Assert.Null(images[7].texture);

            // A gallery in fullscreen opens a video from its thumbnail and then must leave
            // fullscreen.
            Press(Button(view, ContainerToolbar.ButtonType.Fullscreen));
            Assert.True(view.IsFullscreen);
            var video = Open<VideoContainerView>(wall, () => TestApp.Tap(thumbnails[7]));
            AssertCached(app, ((VideoContainerViewModel)video.ViewModel).VideoUrl, "flythrough.mp4");
            Assert.True(TestApp.Run(() => video.Size == new Vector2(711, 400) && !view.IsFullscreen));
        }

        [Fact]
        public void MenuItemsWithoutGalleryOrMediaOpenNothing()
        {
            using var app = new TestApp(dir =>
            {
                string menu = Path.Combine(dir, "46", "menu.json");
                // Street view is pointed at a PDF, and a mapped item id is changed to 99.
                File.WriteAllText(menu, File.ReadAllText(menu).Replace("street.jpg", "brochure.pdf").Replace("\"mappedItemId\": 20", "\"mappedItemId\": 99"));
                // The PDF is written so that the asset file exists.
                File.WriteAllBytes(Path.Combine(dir, "46", "assets", "brochure.pdf"), new byte[] { 37, 80, 68, 70 });
            });
            var wall = app.RunToWall();
            MenuItem(wall, "Street view");
            MenuItem(wall, "Gallery");
            // Thirty frames give any window time to appear; inactive windows are counted as well.
            TestApp.Frames(30);
            Assert.Empty(wall.GetComponentsInChildren<ContainerView>(true));
        }

        private static void AssertImage(TestApp app, ImageContainerView view, string file, int width, int height, Vector2 size)
        {
            AssertCached(app, ((ImageContainerViewModel)view.ViewModel).ImageAsset.CachedUrl, file);
            // Waits for the opening animation to end, then five more frames confirm that the size
            // stays.
            Assert.True(TestApp.Run(() => view.Size == size && view.PivotPoint == Vector2.zero && view.Opacity == 1f));
            TestApp.Frames(5);
            Assert.Equal(size, view.Size);
            Texture texture = view.GetComponentInChildren<RawImage>().texture;
            // The texture keeps the image's pixel size, and the aspect fitter uses the same ratio.
            Assert.Equal((width, height), (texture.width, texture.height));
            Assert.Equal((float)width / height, view.GetComponentInChildren<AspectRatioFitter>().aspectRatio, 4);
            // With the pivot at zero, Position plus half the size is the screen centre; for
            // example, a 500 by 450 window sits at (710, 315).
            Assert.Equal(new Vector2(960, 540), view.Position + size * 0.5f);
        }

        private static void AssertCached(TestApp app, string path, string file)
        {
            // The path must lie in the app's cache folder and exist; a null file skips the name
            // check.
            Assert.StartsWith(app.CacheFolder, path);
            Assert.True(File.Exists(path));
            if (file != null)
                Assert.Equal(file, Path.GetFileName(path));
        }

        private static T Open<T>(WallModeCanvasView wall, Action open) where T : ContainerView
        {
            // Windows of type T that already exist are recorded, so that a second window of the
            // same type is still found as the new one.
            T[] before = wall.GetComponentsInChildren<T>();
            open();
            T view = null;
            // Waits for a T that was not there before the action ran.
            Assert.True(TestApp.Run(() => (view = wall.GetComponentsInChildren<T>().FirstOrDefault(v => !before.Contains(v))) != null));
            return view;
        }

        private static void MenuItem(WallModeCanvasView wall, string name)
        {
            var menu = wall.GetComponentInChildren<FloatingListNavigation>();
            // The main button and Explore are pressed only when the menu is closed.
            if (menu.NavigationLevel == NavigationLevel.Closed)
            {
                menu.GetComponentInChildren<ListNavigationMainButton>().OnPointerDown(Pointer());
                Item(menu, "Explore").OnPointerDown(Pointer());
            }
            Item(menu, name).OnPointerDown(Pointer());
        }

        private static FloatingListNavigationItem Item(FloatingListNavigation menu, string name)
        {
            FloatingListNavigationItem item = null;
            // SingleOrDefault throws if two items share the label.
            Assert.True(TestApp.Run(() => (item = menu.GetComponentsInChildren<FloatingListNavigationItem>()
                .SingleOrDefault(i => i.GetComponentInChildren<TMP_Text>().text == name)) != null));
            return item;
        }

        private static ContainerButton Button(ContainerView view, ContainerToolbar.ButtonType type) =>
            view.GetComponentsInChildren<ContainerButton>().Single(b => b.type == type);

        // As the event system sends a tap on a button: enter, down, up, exit.
        private static void Press(ContainerButton button)
        {
            // A fresh pointer; pointerPress names the button, as the event system does.
            var pointer = Pointer();
            pointer.pointerPress = button.gameObject;
            button.OnPointerEnter(pointer);
            button.OnPointerDown(pointer);
            button.OnPointerUp(pointer);
            button.OnPointerExit(pointer);
        }

        /// <summary>
        /// Sends a single drag of up pixels in y, between a pointer down with begin and the end of
        /// the drag.
        /// </summary>
        private static void Drag(ContainerVolumeTrack track, float up)
        {
            var pointer = Pointer();
            track.OnPointerDown(pointer);
            track.OnBeginDrag(pointer);
            pointer.delta = new Vector2(0f, up);
            track.OnDrag(pointer);
            track.OnEndDrag(pointer);
        }

        private static PointerEventData Pointer() => new(EventSystem.current);

        // A JPEG header with its size, all the texture reads.
        private static byte[] Jpeg(int width, int height) => new byte[]
        {
            0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0,
            0xFF, 0xD9
        };
    }
}
