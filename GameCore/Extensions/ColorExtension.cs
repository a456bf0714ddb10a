using UnityEngine;

namespace GameCore
{
	public static class ColorExtension
	{
		public static Color SetA(this Color c, float a) => new(c.r, c.g, c.b, a);
		public static Color MultiplyA(this Color c, float a) => new(c.r, c.g, c.b, c.a * a);
		public static Color MultiplyRGB(this Color c, float v) => new(c.r * v, c.g * v, c.b * v, c.a);
	}
}
