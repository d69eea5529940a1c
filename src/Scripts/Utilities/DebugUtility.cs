/*
 * Draws a plus-shaped marker at a world point with two Debug.DrawLine calls.
 */
using UnityEngine;

namespace BraviLor.Scripts.Utilities
{
    public static class DebugUtility
    {
        public static void DrawCrosshairOnPoint(Vector3 point, float radius, Color color = default)
        {
            // The default colour is transparent black, so passing that colour explicitly also
            // falls back to green.
            if (color == default)
            {
                color = Color.green;
            }
            // Each arm reaches half the radius either side of the point, so radius 2 draws lines
            // from -1 to +1.
            var halfSize = radius / 2f;
            var left = point + Vector3.left * halfSize;
            var right = point + Vector3.right * halfSize;

            Debug.DrawLine(left, right, color);

            var up = point + Vector3.up * halfSize;
            var down = point + Vector3.down * halfSize;
            Debug.DrawLine(up, down, color);
        }
    }
}
