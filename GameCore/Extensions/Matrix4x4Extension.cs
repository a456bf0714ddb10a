using UnityEngine;

namespace GameCore
{
	public static class Matrix4x4Extension
	{
		// Position, rotation and scale of a TRS matrix; a mirrored basis gives a negative x scale.
		public static void Decompose(this Matrix4x4 m, out Vector3 position, out Quaternion rotation, out Vector3 scale)
		{
			position = new Vector3(m.m03, m.m13, m.m23);
			var x = new Vector3(m.m00, m.m10, m.m20);
			var y = new Vector3(m.m01, m.m11, m.m21);
			var z = new Vector3(m.m02, m.m12, m.m22);
			scale = new Vector3(x.magnitude, y.magnitude, z.magnitude);
			if (Vector3.Dot(Vector3.Cross(x, y), z) < 0)
				scale.x = -scale.x;
			rotation = Quaternion.LookRotation(z / scale.z, y / scale.y);
		}
	}
}
