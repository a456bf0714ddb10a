using UnityEngine;

namespace GameCore
{
	public static class VectorExtension
	{
		/// <summary>
		/// The point at the angle (degrees) and radius on the ground plane (XZ).
		/// </summary>
		public static Vector3 FromPolar(float angle, float radius) =>
			new(Mathf.Cos(angle * Mathf.Deg2Rad) * radius, 0, Mathf.Sin(angle * Mathf.Deg2Rad) * radius);
	}
}
