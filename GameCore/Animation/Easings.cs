using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// Easing curves on t in [0, 1].
	/// </summary>
	public static class Easings
	{
		public static float CubicEaseOut(float t)
		{
			var f = t - 1;
			return f * f * f + 1;
		}

		public static float SineEaseInOut(float t) => 0.5f * (1 - Mathf.Cos(t * Mathf.PI));
	}
}
