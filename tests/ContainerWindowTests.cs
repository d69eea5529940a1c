/*
 * Drives container windows on the wall as a user would. Windows are opened from the Explore menu,
 * fingers are simulated with LeanTouch.SetFinger and ReleaseFinger, and frames are advanced with
 * TestApp.Frames. Gesture moves two fingers over ten frames and then lets the window settle, so
 * most checks read position, size, angle and stacking after sliding and snapping have ended;
 * Fingers gives single-frame control instead. Toolbar buttons get pointer events directly. Listed
 * reads the wall's private Containers list to check that closed windows are dropped from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraviLor.Scripts.Core;
using BraviLor.Scripts.Utilities;
using BraviLor.Scripts.Views;
using BraviLor.Scripts.Views.Navigation;
using BraviLor.Scripts.Views.Navigation.List;
using Lean.Touch;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace BraviLor.Scripts.Tests
{
    public class ContainerWindowTests
    {
        [Fact]
        public void FingersDragAWindowAndItsToolbarClosesIt()
        {
            using TestApp app = Start();
            // The window is opened before start is recorded, so the offsets measure only the drag.
            ContainerView view = Open(app, "Street view");
            Vector2 start = view.Position;
            Gesture(Centre(view), Centre(view) + new Vector2(-300f, 150f));
            // Ranges rather than exact values allow for the damped follow and the slide after the
            // fingers lift, around the 300 by 150 move.
            Assert.InRange(view.Position.x - start.x, -320f, -250f);
            Assert.InRange(view.Position.y - start.y, 120f, 160f);
            Press(view, ContainerToolbar.ButtonType.Close);
            // Unity's overloaded equality makes a destroyed view equal null, so this waits until
            // the closing window has been destroyed.
            Assert.True(TestApp.Run(() => view == null));
            Assert.Empty(app.Wall.GetComponentsInChildren<ContainerView>());
        }

        [Fact]
        public void TouchesGoToTheTopmostWindowUnderTheFingers()
        {
            using TestApp app = Start();
            ContainerView below = Open(app, "Street view");
            ContainerView video = Open(app, "Flythrough");
            ContainerView top = Open(app, "Street view");
            // below sits at the corner, so the touch at (50, 50) lands on it.
            below.Position = Vector2.zero;
            // The video opens at a random place: it is moved off the corner that is touched.
            video.Position = VectorUtility.ScreenSize - video.Size;
            Vector2 belowStart = below.Position, topStart = top.Position;
            // One frame of touch on below moves it to the last sibling index, in front of the
            // other windows.
            LeanTouch.SetFinger(0, new Vector2(50f, 50f));
            TestApp.Frames(1);
            Assert.Equal(below.transform.parent.childCount - 1, below.transform.GetSiblingIndex());
            LeanTouch.ReleaseFinger(0);
            TestApp.Frames(1);
            // Dragging from top's centre moves only top and brings it to the front again, while
            // below keeps its place.
            Gesture(Centre(top), Centre(top) + new Vector2(200f, 0f));
            Assert.Equal(belowStart, below.Position);
            Assert.True(top.Position.x > topStart.x + 150f);
            Assert.Equal(top.transform.parent.childCount - 1, top.transform.GetSiblingIndex());
        }

        [Fact]
        public void PinchIsLimitedAndTwistSnapped()
        {
            using TestApp app = Start();
            ContainerView view = Open(app, "Street view");
            float aspect = view.Size.x / view.Size.y;
            Vector2 centre = Centre(view);
            // Spread 3 takes the fingers from 100 to 300 px apart. The height stops at its upper
            // limit of 600, and the width follows at the same aspect.
            Gesture(centre, centre, 3f);
            Assert.Equal(600f, view.Size.y, 0.5f);
            Assert.Equal(aspect, view.Size.x / view.Size.y, 2);
            // Spread 0.2 brings the fingers to 20 px apart; the height stops at its lower limit of
            // 400.
            Gesture(centre, centre, 0.2f);
            Assert.Equal(400f, view.Size.y, 0.5f);
            // With settle false only two frames pass after release, so the angle is read before
            // snapping. A 22° twist leaves it between 12° and 22° and not yet a multiple of 5.
            Gesture(centre, centre, 1f, 22f, settle: false);
            float twisted = view.Angle;
            Assert.InRange(twisted, 12f, 22f);
            Assert.NotEqual(0f, twisted % 5f, 1);
            // After 40 frames the angle has snapped to the nearest multiple of 5, within 2.5° of
            // where it was; for example, 17.3° becomes 15°.
            TestApp.Frames(40);
            Assert.Equal(System.MathF.Round(view.Angle / 5f) * 5f, view.Angle, 2);
            Assert.InRange(view.Angle, twisted - 2.5f, twisted + 2.5f);
        }

        [Fact]
        public void DragIsDampedAndReleasedWindowSlidesOnInsideTheScreen()
        {
            using TestApp app = Start();
            ContainerView view = Open(app, "Street view");
            Vector2 centre = Centre(view);
            // The fingers go down, then move 30 px in one frame; a damped drag makes the window
            // follow only part of the way, between 1 and 29 px.
            Fingers(centre, 0f);
            Fingers(centre, 30f);
            Assert.InRange(Centre(view).x - centre.x, 1f, 29f);
            TestApp.Frames(10);
            // held records where the window stands after ten frames with the fingers still down.
            float held = Centre(view).x;
            // The fingers move 30 px further and lift in the same frame. Over 40 frames the window
            // must slide on to 45 px past held, within 1 px.
            Fingers(centre, 60f, lift: true);
            TestApp.Frames(40);
            Assert.Equal(held + 45f, Centre(view).x, 1f);
            // Dragging towards the top-right corner at (1900, 1060) pushes the window against the
            // screen edge. It ends clamped, with Position equal to the screen size minus its size.
            Gesture(Centre(view), new Vector2(1900f, 1060f));
            Assert.Equal(VectorUtility.ScreenSize - view.Size, view.Position);
        }

        [Fact]
        public void FullscreenFillsTheScreenAndRestoresTheWindow()
        {
            using TestApp app = Start();
            ContainerView view = Open(app, "Street view");
            // The move and the 30° twist give the window a position and angle that restoring has
            // to bring back.
            Gesture(Centre(view), Centre(view) + new Vector2(-100f, 50f), 1f, 30f);
            (Vector2 size, Vector2 position, float angle) = (view.Size, view.Position, view.Angle);
            // Fullscreen is animated; after 15 frames the window must fill the screen, centred and
            // unrotated.
            Press(view, ContainerToolbar.ButtonType.Fullscreen);
            TestApp.Frames(15);
            Assert.Equal(VectorUtility.ScreenSize, view.Size);
            Assert.Equal(VectorUtility.ScreenSize / 2f, Centre(view));
            Assert.Equal(0f, view.Angle, 3);
            // A drag while fullscreen leaves the window where it is.
            Gesture(Centre(view), Centre(view) + new Vector2(100f, 0f));
            Assert.Equal(VectorUtility.ScreenSize / 2f, Centre(view));
            Press(view, ContainerToolbar.ButtonType.Fullscreen);
            TestApp.Frames(15);
            // The second press restores the exact size, position and angle recorded before
            // fullscreen.
            Assert.Equal((size, position, angle), (view.Size, view.Position, view.Angle));
        }

        [Fact]
        public void CloseShrinksAndFadesTheWindowAway()
        {
            using TestApp app = Start();
            ContainerView keep = Open(app, "Flythrough");
            ContainerView view = Open(app, "Street view");
            Vector2 size = view.Size;
            Press(view, ContainerToolbar.ButtonType.Close);
            // The other window goes on to fullscreen while this one closes.
            Press(keep, ContainerToolbar.ButtonType.Fullscreen);
            // One frame into closing, the window is partly faded and smaller in both directions.
            TestApp.Frames(1);
            Assert.InRange(view.Opacity, 0.01f, 0.99f);
            Assert.True(view.Size.x < size.x && view.Size.y < size.y);
            Assert.True(TestApp.Run(() => view == null));
            // Once the window is destroyed, the wall's list holds only keep.
            Assert.Equal(new[] { keep }, Listed(app));
            // keep's fullscreen still completes after the other window has gone.
            TestApp.Frames(10);
            Assert.Equal(VectorUtility.ScreenSize, keep.Size);
        }

        [Fact]
        public void ClearContainersClosesEveryWindow()
        {
            using TestApp app = Start();
            Open(app, "Street view");
            Open(app, "Flythrough");
            var availability = (AvailabilityContainerView)Open(app, "Availability");
            Assert.True(TestApp.Run(() => availability.GetComponentInChildren<AvailabilityItemView>() != null));
            // Tapping an availability row opens a plot detail window, and PlotsUpdated is set
            // while that window is open.
            TestApp.Tap(availability.GetComponentInChildren<AvailabilityItemView>());
            Assert.True(TestApp.Run(() => app.Wall.GetComponentInChildren<PlotDetailContainerView>() != null));
            Assert.NotNull(ServiceLocator.Instance.ApplicationViewModel.PlotsUpdated);
            // ClearContainers must close every window, leave the wall's list empty and leave
            // PlotsUpdated null.
            app.Wall.ClearContainers();
            Assert.True(TestApp.Run(() => app.Wall.GetComponentInChildren<ContainerView>() == null));
            Assert.Empty(Listed(app));
            Assert.Null(ServiceLocator.Instance.ApplicationViewModel.PlotsUpdated);
        }

        /// <summary>
        /// Builds the app and runs it until the wall is up; the caller disposes it.
        /// </summary>
        private static TestApp Start()
        {
            var app = new TestApp();
            app.RunToWall();
            return app;
        }

        // Opens a menu item of the Explore folder as a user does and waits for its window to open.
        private static ContainerView Open(TestApp app, string name)
        {
            var down = new PointerEventData(EventSystem.current);
            // The main button and Explore are pressed only when the menu is closed; otherwise the
            // Explore items are expected to be showing already.
            if (app.Wall.GetComponentInChildren<FloatingNavigationBase>().NavigationLevel == NavigationLevel.Closed)
            {
                app.Wall.GetComponentInChildren<ListNavigationMainButton>().OnPointerDown(down);
                Item(app, "Explore").OnPointerDown(down);
            }
            Item(app, name).OnPointerDown(down);
            // The new window is taken as the last ContainerView in hierarchy order, so it must
            // exist as soon as the item is pressed.
            ContainerView view = app.Wall.GetComponentsInChildren<ContainerView>().Last();
            // Waits for the opening animation to end: the height has reached at least 400 and the
            // pivot is back at zero, which the Position checks rely on.
            Assert.True(TestApp.Run(() => view.Size.y >= 400f && view.PivotPoint == Vector2.zero));
            return view;
        }

        private static FloatingListNavigationItem Item(TestApp app, string name)
        {
            FloatingListNavigationItem item = null;
            // Waits until an item with that label exists; if two match, the first is used.
            Assert.True(TestApp.Run(() => (item = app.Wall.GetComponentsInChildren<FloatingListNavigationItem>()
                .FirstOrDefault(i => i.GetComponentInChildren<TMP_Text>().text == name)) != null));
            return item;
        }

        private static Vector2 Centre(ContainerView view)
        {
            var corners = new Vector3[4];
            ((RectTransform)view.transform).GetWorldCorners(corners);
            // The midpoint of the bottom-left and top-right world corners, which stay diagonally
            // opposite when the window is rotated; for example, corners (100, 100) and (500, 400)
            // give (300, 250).
            return (corners[0] + corners[2]) / 2f;
        }

        // Two fingers 100 px apart moved in ten frames, spreading and turning; held, lifted and settled.
        private static void Gesture(Vector2 from, Vector2 to, float spread = 1f, float twist = 0f, bool settle = true)
        {
            // Eleven steps, 0 to 10, place the fingers at tenths of the way, so the last step lies
            // exactly at to with the full spread and twist.
            for (int step = 0; step <= 10; step++)
            {
                Vector2 centre = Vector2.Lerp(from, to, step / 10f);
                // The arm is half the finger gap: 50 px scaled by the spread so far, then rotated
                // by the twist so far. At step 5 with spread 3 it is 100 px, so the fingers are
                // 200 px apart.
                Vector2 arm = new Vector2(50f * Mathf.Lerp(1f, spread, step / 10f), 0f).Rotate(twist * step / 10f);
                LeanTouch.SetFinger(0, centre - arm);
                LeanTouch.SetFinger(1, centre + arm);
                TestApp.Frames(1);
            }
            // The fingers are held still for ten frames before they are released.
            TestApp.Frames(10);
            LeanTouch.ReleaseFinger(0);
            LeanTouch.ReleaseFinger(1);
            // Settling takes 40 frames; two frames are used when a caller needs the state before
            // snapping.
            TestApp.Frames(settle ? 40 : 2);
        }

        // Two fingers either side of a point, moved right; lifted in the same frame if asked.
        private static void Fingers(Vector2 centre, float right, bool lift = false)
        {
            for (int i = 0; i < 2; i++)
            {
                // Finger 0 is at centre.x + right − 50 and finger 1 at centre.x + right + 50, so
                // they are 100 px apart, as in Gesture.
                LeanTouch.SetFinger(i, centre + new Vector2(right + 100f * i - 50f, 0f));
                // With lift, each finger is released in the same frame it moves.
                if (lift)
                    LeanTouch.ReleaseFinger(i);
            }
            TestApp.Frames(1);
        }

        // A toolbar button pressed and released as the event system sends it.
        private static void Press(ContainerView view, ContainerToolbar.ButtonType type)
        {
            // The first button of that type in the view's toolbar.
            ContainerButton button = view.GetComponentsInChildren<ContainerButton>().First(b => b.type == type);
            // pointerPress is set to the button, as the event system does when a press starts.
            var pointer = new PointerEventData(EventSystem.current) { pointerPress = button.gameObject };
            button.OnPointerEnter(pointer);
            button.OnPointerDown(pointer);
            button.OnPointerUp(pointer);
        }

        /// <summary>
        /// Reads the wall's private Containers field by reflection; if the field is renamed, these
        /// tests fail.
        /// </summary>
        private static IEnumerable<ContainerView> Listed(TestApp app) => (List<ContainerView>)typeof(WallModeCanvasView)
            .GetField("Containers", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(app.Wall);
    }
}
