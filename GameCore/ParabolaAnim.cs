/*
 * Places this object each LateUpdate on a vertical arc from startPoint to destPoint, using time as
 * 0–1 progress; in play mode while isPlaying it advances by frame time, so a trip takes one second
 * and then rests at destPoint, while in edit mode the clamped time can be scrubbed by hand.
 */
using UnityEngine;

namespace GameCore
{
	[ExecuteAlways]
	public class ParabolaAnim : MonoBehaviour
	{
		public float time = default;
		public float height = default;
		public Transform startPoint = default;
		public Transform destPoint = default;
		public bool playbackOnEnable = true;
		public bool isPlaying = default;

		void OnEnable()
		{
			if (playbackOnEnable)
			{
				time = 0;
				isPlaying = true;
			}
		}

		void LateUpdate()
		{
			if (startPoint == null) return;
			if (destPoint == null) return;
			if (isPlaying && Application.isPlaying)
			{
				time += Time.deltaTime;
			}
			time = Mathf.Clamp01(time);

			this.transform.position = Parabola(startPoint.position, destPoint.position, height, time);
		}

		public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
		{
			var Position = Vector3.Lerp(start, end, t);
			return new Vector3(Position.x, ParabolaY(height, t) + Mathf.Lerp(start.y, end.y, t), Position.z);
		}

		public static float ParabolaY(float height, float t)
		{
			// Zero at t = 0 and t = 1 and peaks at t = 0.5: -4h(0.25) + 4h(0.5) = h.
			return -4 * height * t * t + 4 * height * t;
		}
	}
}
