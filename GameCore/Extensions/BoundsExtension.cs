using UnityEngine;

namespace GameCore
{
	public static class BoundsExtension
	{
		public static Bounds OffsetZ(this Bounds b, float z)
		{
			b.center += new Vector3(0, 0, z);
			return b;
		}

		/// <summary>
		/// A copy grown by the amounts on each axis (negative shrinks).
		/// </summary>
		public static Bounds MakeExpand(this Bounds b, float x, float y, float z)
		{
			b.size += new Vector3(x, y, z);
			return b;
		}

		public static Vector3 GetTop(this Bounds b) => new(b.center.x, b.max.y, b.center.z);

		public static Vector3 GetExtents(this Bounds b) => b.size / 2;

		public static Bounds SetExtents(this Bounds b, Vector3 extents)
		{
			b.size = extents * 2;
			return b;
		}

		public static Vector3 GetRandomPoint(this Bounds b) =>
			new(Random.Range(b.min.x, b.max.x), Random.Range(b.min.y, b.max.y), Random.Range(b.min.z, b.max.z));
	}
}
