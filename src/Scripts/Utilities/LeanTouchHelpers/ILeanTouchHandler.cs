/*
 * Declares a touch handler with one callback per finger and one per multi-finger gesture, each
 * given a down, active or up state.
 */
using System.Collections.Generic;
using Lean.Touch;

namespace BraviLor.Scripts.Utilities.LeanTouchHelpers {
    public interface ILeanTouchHandler {
        enum State {
            Down,
            Active,
            Up
        }

        void OnFingerUpdate(LeanFinger finger, State fingerState);
        void OnGestureUpdate(List<LeanFinger> gestureFingers, State gestureState);
    }
}
