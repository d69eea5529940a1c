/*
 * Routes LeanTouch input to UI components that implement ILeanTouchHandler. The constructor
 * captures the current EventSystem and subscribes to LeanTouch's static finger-down and gesture
 * events. Dispose must be called to unsubscribe, or the static events keep this instance alive and
 * keep calling it. On finger down, a UI raycast at the finger's position picks a handler and
 * stores it on the finger. Each gesture frame, fingers are grouped by that stored handler, and
 * each handler gets either a single-finger update or a multi-finger gesture update with a combined
 * state.
 */
using System;
using System.Collections.Generic;
using Lean.Touch;
using UnityEngine;
using UnityEngine.EventSystems;


namespace BraviLor.Scripts.Utilities.LeanTouchHelpers {
    public class UITouchManager : IDisposable {
        private static readonly Comparison<RaycastResult> RaycastComparer = DefaultRaycastComparer;
        private readonly EventSystem _eventSystem;

        public UITouchManager() {
            _eventSystem = EventSystem.current;

            LeanTouch.OnFingerDown += OnFingerDown;
            LeanTouch.OnGesture += OnGesture;
        }

        public void Dispose() {
            LeanTouch.OnFingerDown -= OnFingerDown;
            LeanTouch.OnGesture -= OnGesture;
        }

        /// <summary>
        /// Orders results so the topmost UI element comes first. The order is: higher sorting layer
        /// value, then higher sortingOrder, then greater depth when both share a root raycaster,
        /// then nearer distance, with equal distances falling back to the lower index. For example,
        /// sortingOrder 5 against 2 gives 2.CompareTo(5) = -1, so the order-5 result sorts first.
        /// </summary>
        private static int DefaultRaycastComparer(RaycastResult lhs, RaycastResult rhs) {
            if (lhs.sortingLayer != rhs.sortingLayer) {
                // Uses the layer value to properly compare the relative order of the layers.
                var rid = SortingLayer.GetLayerValueFromID(rhs.sortingLayer);
                var lid = SortingLayer.GetLayerValueFromID(lhs.sortingLayer);
                // Comparing rhs to lhs reverses the order, so the higher layer value comes first.
                return rid.CompareTo(lid);
            }

            if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);

            // comparing depth only makes sense if the two raycast results have the same root canvas (case 912396)
            if (lhs.depth != rhs.depth && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
                return rhs.depth.CompareTo(lhs.depth);

            if (Math.Abs(lhs.distance - rhs.distance) < float.Epsilon) return lhs.index.CompareTo(rhs.index);

            return lhs.distance.CompareTo(rhs.distance);
        }

        private void OnFingerDown(LeanFinger finger) {
            // When nothing is hit, the finger's TriggeredHandler is left as it was rather than
            // cleared.
            if (!GetTriggerHandler(finger, out var handler))
                return;

            finger.TriggeredHandler = handler;
        }

        private void OnGesture(List<LeanFinger> fingers) {
            var groupsByHandler = GroupGesturesByHandlers(fingers);

            foreach (var group in groupsByHandler) {
                // Groups are never empty, so a count below 2 means exactly one finger, which goes
                // through OnFingerUpdate on its own handler.
                if (group.Value.Count < 2) {
                    var finger = group.Value[0];
                    var state = GetFingerState(finger);

                    finger.TriggeredHandler?.OnFingerUpdate(finger, state);
                    continue;
                }

                var gestureState = GetGestureState(group.Value);

                group.Key.OnGestureUpdate(group.Value, gestureState);
            }
        }

        /// <summary>
        /// Fingers without a handler are dropped and reach no handler at all; the handler object
        /// itself is the dictionary key.
        /// </summary>
        private static Dictionary<ILeanTouchHandler, List<LeanFinger>> GroupGesturesByHandlers(
            List<LeanFinger> fingers) {
            Dictionary<ILeanTouchHandler, List<LeanFinger>> groupsByHandler = new();

            foreach (var finger in fingers) {
                var handler = finger.TriggeredHandler;
                if (handler == null)
                    continue;

                if (!groupsByHandler.TryGetValue(handler, out List<LeanFinger> groups)) {
                    groups = new List<LeanFinger>(1);
                    groupsByHandler.Add(handler, groups);
                }

                groups.Add(finger);
            }

            return groupsByHandler;
        }

        /// <summary>
        /// The first finger whose state is not Active decides the result. For example, states
        /// Active, Up, Down give Up, while all Active gives Active.
        /// </summary>
        private static ILeanTouchHandler.State GetGestureState(List<LeanFinger> gestureFingers) {
            var gestureState = ILeanTouchHandler.State.Active;

            foreach (var finger in gestureFingers) {
                gestureState = GetFingerState(finger);
                if (gestureState != ILeanTouchHandler.State.Active)
                    break;
            }

            return gestureState;
        }

        private static ILeanTouchHandler.State GetFingerState(LeanFinger finger) {
            var state = ILeanTouchHandler.State.Active;
            // Down is tested first, so a finger flagged both Down and Up in the same frame reports
            // Down.
            if (finger.Down)
                state = ILeanTouchHandler.State.Down;
            else if (finger.Up)
                state = ILeanTouchHandler.State.Up;
            return state;
        }

        /// <summary>
        /// Attempts to find a UI object under the PointerEventData's position and
        /// return it's ILeanTouchHandler if one is attached
        /// </summary>
        /// <param name="finger"></param>
        /// <param name="handler"></param>
        /// <returns>true if a handler is found</returns>
        private bool GetTriggerHandler(LeanFinger finger, out ILeanTouchHandler handler) {
            var results = new List<RaycastResult>();
            var raycastPointer = new PointerEventData(EventSystem.current) {
                position = finger.ScreenPosition
            };
            // The raycast uses the EventSystem captured at construction, while the pointer data is
            // built from EventSystem.current.
            _eventSystem.RaycastAll(raycastPointer, results);

            if (results.Count == 0) {
                handler = null;
                return false;
            }

            //Get top Raycast Result
            results.Sort(RaycastComparer);
            // After sorting, index 0 is the topmost hit; TryGetComponent sets handler to null when
            // the component is absent.
            results[0].gameObject.TryGetComponent(out handler);

            if (handler != null) {
                // BubbleUps false marks a direct hit; true below marks a handler found on an
                // element under the topmost one.
                finger.BubbleUps = false;
                return true;
            }

            //If no handler is found check for a parent bubble up controller
            for (var i = 1; i < results.Count; i++) {
                // Lower results are searched in sorted order, so the nearest handler beneath the
                // top element wins.
                results[i].gameObject.TryGetComponent(out handler);
                if (handler != null) {
                    finger.BubbleUps = true;
                    return true;
                }
            }

            // handler is null here, as left by the last TryGetComponent.
            return false;
        }
    }
}
