using UnityEngine;

namespace GameCore
{
	public static class RectExtension
	{
		public static Rect Lerp(Rect a, Rect b, float t) =>
			new(Vector2.Lerp(a.position, b.position, t), Vector2.Lerp(a.size, b.size, t));

		public static Rect AddX(this Rect r, float x) => new(r.x + x, r.y, r.width, r.height);
		public static Rect AddY(this Rect r, float y) => new(r.x, r.y + y, r.width, r.height);
		public static Rect AddWidth(this Rect r, float width) => new(r.x, r.y, r.width + width, r.height);
		public static Rect SetWidth(this Rect r, float width) => new(r.x, r.y, width, r.height);
		public static Rect SetSizeY(this Rect r, float height) => new(r.x, r.y, r.width, height);

		public static Rect SetLeft(this Rect r, float v)
		{
			r.xMin = v;
			return r;
		}

		public static Rect SetRight(this Rect r, float v)
		{
			r.xMax = v;
			return r;
		}

		public static Rect SetBottom(this Rect r, float v)
		{
			r.yMin = v;
			return r;
		}

		public static Rect SetTop(this Rect r, float v)
		{
			r.yMax = v;
			return r;
		}

		public static Rect SetCenter(this Rect r, Vector2 center)
		{
			r.center = center;
			return r;
		}

		public static Vector4 ToVector4(this Rect r) => new(r.x, r.y, r.width, r.height);

		/// <summary>
		/// The rect moved (not resized) to lie inside bounds as far as it fits.
		/// </summary>
		public static Rect ClampPosition(this Rect r, Rect bounds)
		{
			r.x = Mathf.Max(bounds.xMin, Mathf.Min(r.x, bounds.xMax - r.width));
			r.y = Mathf.Max(bounds.yMin, Mathf.Min(r.y, bounds.yMax - r.height));
			return r;
		}

		/// <summary>
		/// The world rect an orthographic camera at the given transform's position sees.
		/// </summary>
		public static Rect GetWorldRect(this Camera cam, Transform at)
		{
			var size = new Vector2(cam.orthographicSize * 2 * cam.aspect, cam.orthographicSize * 2);
			return new Rect((Vector2)at.position - size / 2, size);
		}

		public static void SetWorldRect(this Camera cam, Rect rect, Transform at)
		{
			cam.orthographicSize = rect.height / 2;
			at.position = new Vector3(rect.center.x, rect.center.y, at.position.z);
		}
	}
}
