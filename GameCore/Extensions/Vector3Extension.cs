using UnityEngine;

namespace GameCore
{
	public static class Vector3Extension
	{
		public static Vector3 SetX(this Vector3 v, float x) => new(x, v.y, v.z);
		public static Vector3 SetY(this Vector3 v, float y) => new(v.x, y, v.z);
		public static Vector3 SetZ(this Vector3 v, float z) => new(v.x, v.y, z);
		public static Vector3 WithY(this Vector3 v, float y) => v.SetY(y);
		public static Vector3 AddY(this Vector3 v, float y) => new(v.x, v.y + y, v.z);
		public static Vector3 MultiplyX(this Vector3 v, float x) => new(v.x * x, v.y, v.z);
		public static Vector3 MultiplyY(this Vector3 v, float y) => new(v.x, v.y * y, v.z);
		public static Vector3 Multiply(this Vector3 a, Vector3 b) => Vector3.Scale(a, b);
		public static Vector3 Divide(this Vector3 a, Vector3 b) => new(a.x / b.x, a.y / b.y, a.z / b.z);
		public static Vector3 SwapYZ(this Vector3 v) => new(v.x, v.z, v.y);
		public static Vector2 ToVector2(this Vector3 v) => new(v.x, v.y);
		public static Vector2 ToVector2FromXZ(this Vector3 v) => new(v.x, v.z);
		public static Vector3Int ToVector3Int(this Vector3 v) => new(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));
		public static Vector3 ClampInBounds(this Vector3 v, Bounds bounds) => Vector3.Max(bounds.min, Vector3.Min(bounds.max, v));

		/// <summary>
		/// Each component rounded to a multiple of step.
		/// </summary>
		public static Vector3 Snap(this Vector3 v, float step = 1) =>
			new(Mathf.Round(v.x / step) * step, Mathf.Round(v.y / step) * step, Mathf.Round(v.z / step) * step);

		/// <summary>
		/// The rotation about Z that turns the X axis toward the direction (in the XY plane).
		/// </summary>
		public static Quaternion LookRotation2D(this Vector3 dir) => Quaternion.Euler(0, 0, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);

		/// <summary>
		/// Where the camera's ray through the screen point meets the horizontal plane at height y.
		/// </summary>
		public static Vector3 GetWorldPositionOnPlaneXZ(this Camera cam, Vector3 screenPosition, float y = 0)
		{
			var ray = cam.ScreenPointToRay(screenPosition);
			var d = Mathf.Abs(ray.direction.y) < 1e-6f ? 0 : (y - ray.origin.y) / ray.direction.y;
			return ray.GetPoint(d).SetY(y);
		}

		public static Vector3Int SetZ(this Vector3Int v, int z) => new(v.x, v.y, z);
		public static Vector2Int ToVector2Int(this Vector3Int v) => new(v.x, v.y);
		public static Vector2 ToVector2(this Vector3Int v) => new(v.x, v.y);
		public static Vector2 ToVector2(this Vector2Int v) => new(v.x, v.y);
		public static Vector3 ToVector3(this Vector3Int v) => new(v.x, v.y, v.z);
	}
}
