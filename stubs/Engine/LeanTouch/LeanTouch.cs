// Stand-in for Lean Touch (Lean.Touch): no touchscreen; the host or a test feeds fingers with
// LeanTouch.SetFinger and ReleaseFinger. Once a frame, after Update (Lean's own Update, here a hook
// of the player loop), the fed fingers become LeanFinger states (Down, Up, Tap: released within
// TapThreshold seconds and SwipeThreshold pixels) and raise OnFingerTap, OnFingerDown and OnGesture.
// A finger changes state at most once a frame: a release fed in the frame it went down waits a frame.
// LeanGesture computes the screen centre, pinch scale, twist and drag of a set of fingers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public static class LeanTouch
    {
        private const float TapThreshold = 0.2f;
        private const float SwipeThreshold = 100f;

        private static readonly List<LeanFinger> Fingers = new();
        private static readonly List<(int Index, Vector2 Position, bool Set)> Fed = new();

        public static event Action<LeanFinger> OnFingerDown;
        public static event Action<LeanFinger> OnFingerTap;
        public static event Action<List<LeanFinger>> OnGesture;

        static LeanTouch() => EngineLoop.FrameWaits += Update;

        /// <summary>Puts finger `index` down at, or moves it to, a screen position (pixels, origin bottom left).</summary>
        public static void SetFinger(int index, Vector2 screenPosition)
        {
            lock (Fed)
                Fed.Add((index, screenPosition, true));
        }

        public static void ReleaseFinger(int index)
        {
            lock (Fed)
                Fed.Add((index, default, false));
        }

        private static void Update()
        {
            Fingers.RemoveAll(f => f.Up);
            foreach (LeanFinger finger in Fingers)
            {
                finger.LastScreenPosition = finger.ScreenPosition;
                finger.Down = false;
                finger.Age += Time.deltaTime;
            }
            ApplyFed();
            foreach (LeanFinger finger in Fingers.ToArray())
            {
                if (finger.Tap)
                    OnFingerTap?.Invoke(finger);
                if (finger.Down)
                    OnFingerDown?.Invoke(finger);
            }
            if (Fingers.Count > 0)
                OnGesture?.Invoke(new List<LeanFinger>(Fingers));
        }

        private static void ApplyFed()
        {
            var changed = new HashSet<int>();
            lock (Fed)
            {
                int applied = 0;
                for (; applied < Fed.Count; applied++)
                {
                    (int index, Vector2 position, bool set) = Fed[applied];
                    if (changed.Contains(index))
                        break;
                    LeanFinger finger = Fingers.Find(f => f.Index == index);
                    if (finger == null && set)
                    {
                        Fingers.Add(new LeanFinger(index, position));
                        changed.Add(index);
                    }
                    else if (finger != null && set)
                        finger.ScreenPosition = position;
                    else if (finger != null)
                    {
                        finger.Up = true;
                        finger.Tap = finger.Age <= TapThreshold &&
                                     Vector2.Distance(finger.ScreenPosition, finger.StartScreenPosition) <= SwipeThreshold;
                        changed.Add(index);
                    }
                }
                Fed.RemoveRange(0, applied);
            }
        }
    }

    public class LeanFinger
    {
        internal readonly int Index;
        internal readonly Vector2 StartScreenPosition;
        internal Vector2 LastScreenPosition;
        internal float Age;
        internal bool Tap;

        public Vector2 ScreenPosition;
        public bool Down;
        public bool Up;

        // The project's additions: the handler its UITouchManager found under the finger (an
        // ILeanTouchHandler, a type of the scripts, hence dynamic here) and whether it was found
        // on an object below the topmost one.
        public dynamic TriggeredHandler;
        public bool BubbleUps;

        internal LeanFinger(int index, Vector2 screenPosition)
        {
            Index = index;
            StartScreenPosition = LastScreenPosition = ScreenPosition = screenPosition;
            Down = true;
        }
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers) => Center(fingers, false);

        public static Vector2 GetScreenDelta(List<LeanFinger> fingers) => Center(fingers, false) - Center(fingers, true);

        public static float GetPinchScale(List<LeanFinger> fingers)
        {
            Vector2 center = Center(fingers, false);
            Vector2 lastCenter = Center(fingers, true);
            float distance = 0f;
            float lastDistance = 0f;
            foreach (LeanFinger finger in fingers)
            {
                distance += Vector2.Distance(finger.ScreenPosition, center);
                lastDistance += Vector2.Distance(finger.LastScreenPosition, lastCenter);
            }
            return lastDistance > 0f ? distance / lastDistance : 1f;
        }

        /// <summary>Counter-clockwise positive, as a z rotation.</summary>
        public static float GetTwistDegrees(List<LeanFinger> fingers)
        {
            if (fingers.Count < 2)
                return 0f;
            Vector2 center = Center(fingers, false);
            Vector2 lastCenter = Center(fingers, true);
            float total = 0f;
            foreach (LeanFinger finger in fingers)
            {
                Vector2 now = finger.ScreenPosition - center;
                Vector2 last = finger.LastScreenPosition - lastCenter;
                float delta = MathF.Atan2(now.y, now.x) - MathF.Atan2(last.y, last.x);
                total += (float)Math.IEEERemainder(delta, 2.0 * Math.PI) * Mathf.Rad2Deg;
            }
            return total / fingers.Count;
        }

        private static Vector2 Center(List<LeanFinger> fingers, bool last)
        {
            if (fingers.Count == 0)
                return Vector2.zero;
            Vector2 sum = Vector2.zero;
            foreach (LeanFinger finger in fingers)
                sum += last ? finger.LastScreenPosition : finger.ScreenPosition;
            return sum / fingers.Count;
        }
    }
}
