/*
 * Extension helpers for 2D vectors covering scaling to a range, clamping, random points, rotation,
 * inertia distance and polar conversion.
 */
using UnityEngine;
using BraviLor.Scripts.Models;

namespace BraviLor.Scripts.Utilities {
	public static class VectorUtility {
		public static Vector2 Epsilon => new Vector2(float.Epsilon, float.Epsilon);
		public static Vector2 ScreenSize => new Vector2(Screen.width, Screen.height);
		public static Vector2 CenterPivot => new Vector2(0.5f, 0.5f);

		public static Vector2 AspectRatio(this Vector2 v) {
			var gcf = MathUtility.GreatestCommonFactor(v.x, v.y);
			return new Vector2(v.x / gcf, v.y / gcf);
		}

		public static Vector2 Clamp(this Vector2 v, Vector2 min, Vector2 max) {
			v.x = Mathf.Clamp(v.x, min.x, max.x);
			v.y = Mathf.Clamp(v.y, min.y, max.y);

			return v;
		}

		public static Vector2 ClampPosition(Vector2 position, Vector2 size, Vector2 min, Vector2 max) {
			// For example, size (100,50), min (0,0) and max (800,600) clamp the position to the
			// range (0,0)..(700,550).
			var offset = Vector2.Min(min, size) * -1;
			var limit = Vector2.Min(max - size, max);
			return Clamp(position, offset, limit);
		}

		/// <summary>
		/// Scales uniformly so the larger component lands inside [min, max]; for example, (400,200)
		/// with max 300 becomes (300,150).
		/// </summary>
		public static Vector2 Fit(this Vector2 v, float min, float max) {
			var input = Mathf.Max(v.x, v.y);

			if (input > max) return v * max / input;

			if (input < min) return v * min / input;

			return v;
		}

		public static Vector2 FitX(this Vector2 v, float min, float max) {
			var input = v.x;

			if (input > max) return v * max / input;

			if (input < min) return v * min / input;

			return v;
		}

		public static Vector2 FitY(this Vector2 v, float min, float max) {
			var input = v.y;

			if (input > max) return v * max / input;

			if (input < min) return v * min / input;

			return v;
		}

		public static Vector2 Random(Vector2 a, Vector2 b) {
			var result = a;

			// Each axis uses its own random value, so the point can lie anywhere in the box
			// spanned by a and b, not only on the line between them.
			result.x = Mathf.Lerp(result.x, b.x, UnityEngine.Random.value);
			result.y = Mathf.Lerp(result.y, b.y, UnityEngine.Random.value);

			return result;
		}

		public static Vector2 RoundToInt(this Vector2 v) {
			// Vector2Int converts back to Vector2 implicitly, so the result holds whole-number
			// floats.
			return Vector2Int.RoundToInt(v);
		}

		public static Vector2 Rotate(this Vector2 v, float deg) {
			var s = Mathf.Sin(deg * Mathf.Deg2Rad);
			var c = Mathf.Cos(deg * Mathf.Deg2Rad);
			// x is kept in a temporary so that y is computed from the original x. Positive degrees
			// rotate counter-clockwise, so (1,0) rotated by 90 gives about (0,1).
			var x = c * v.x - s * v.y;
			v.y = s * v.x + c * v.y;
			v.x = x;

			return v;
		}

		public static Vector2 Inertia(this Vector2 velocity, float timeToStop) {
			// Under constant deceleration to rest the average speed is half the starting speed, so
			// this is the distance covered in timeToStop.
			return timeToStop / 2 * velocity;
		}

		public static Vector2 RadianToPolarCoords(this float radian) {
			return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
		}

		public static Vector2 DegreeToPolarCoords(this float degree) {
			return RadianToPolarCoords(degree * Mathf.Deg2Rad);
		}
	}
}
