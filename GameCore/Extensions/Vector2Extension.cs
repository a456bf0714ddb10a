using UnityEngine;

namespace GameCore
{
	public static class Vector2Extension
	{
		public static Vector2 SetX(this Vector2 v, float x) => new(x, v.y);
		public static Vector2 SetY(this Vector2 v, float y) => new(v.x, y);
		public static Vector2 MultiplyX(this Vector2 v, float x) => new(v.x * x, v.y);
		public static Vector2 Multiply(this Vector2 a, Vector2 b) => Vector2.Scale(a, b);
		public static Vector2 Divide(this Vector2 a, Vector2 b) => new(a.x / b.x, a.y / b.y);
		public static Vector3 ToVector3XZ(this Vector2 v) => new(v.x, 0, v.y);
		public static float ToAngle(this Vector2 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
		public static Vector2 ClampPosition(this Vector2 v, Vector2 min, Vector2 max) => Vector2.Max(min, Vector2.Min(max, v));
		public static Vector3Int ToVector3Int(this Vector2Int v) => new(v.x, v.y, 0);
		public static Vector2 Snap(this Vector2 v, float step = 1) => new(Mathf.Round(v.x / step) * step, Mathf.Round(v.y / step) * step);

		/// <summary>
		/// Takes the new value; true if it differs from the old one.
		/// </summary>
		public static bool ValidateChange(ref this Vector2Int v, Vector2Int value)
		{
			if (v == value) return false;
			v = value;
			return true;
		}
	}
}
