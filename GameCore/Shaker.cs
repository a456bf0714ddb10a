/*
 * Jitters this object's local position, and optionally its rotation, around the pose captured when
 * the component is enabled. Shake and StopShake only toggle enabled. OnEnable captures the pose
 * and resets the intensity, and OnDisable restores the pose.
 */
using UnityEngine;

namespace GameCore
{
	public class Shaker : MonoBehaviour 
	{
		
		public bool allowShakePosition = true;
		public bool allowShakeRotation = false;
		public float shakeIntensity = .3f;
		public float duration = .5f; 
		
		Vector3 originalLocalPosition;
		Quaternion originalLocalRotation;
		float currentIntensity;

		public void Shake()
		{
			// If the component is already enabled, OnEnable does not run again, so the intensity
			// is not reset.
			enabled = true;
		}

		public void StopShake()
		{
			enabled = false;
		}

		private void OnEnable()
		{
			originalLocalPosition = transform.localPosition;
			originalLocalRotation = transform.localRotation;

			currentIntensity = shakeIntensity;
		}

		private void OnDisable()
		{
			transform.SetLocalPositionAndRotation(originalLocalPosition, originalLocalRotation);
		}

		void Update () 
		{
			if (allowShakePosition)
			{
				transform.localPosition = originalLocalPosition + Random.insideUnitSphere * currentIntensity;
			}

			if (allowShakeRotation)
			{
				transform.localRotation = new Quaternion(
				originalLocalRotation.x + Random.Range (-currentIntensity, currentIntensity) * .2f,
				originalLocalRotation.y + Random.Range (-currentIntensity, currentIntensity) * .2f,
				originalLocalRotation.z + Random.Range (-currentIntensity, currentIntensity) * .2f,
				originalLocalRotation.w + Random.Range (-currentIntensity, currentIntensity) * .2f);
			}

			if (duration > 0) 
			{
				// Duration is the time for an intensity of 1 to reach zero. With intensity 0.3 and
				// duration 0.5, it drops by 2 per second and ends after 0.15 s. A duration of 0 or
				// less shakes until StopShake.
				currentIntensity -= (Time.deltaTime / duration);
			}

			if (currentIntensity <= 0) 
			{
				StopShake();
			}
		}
	}
}
