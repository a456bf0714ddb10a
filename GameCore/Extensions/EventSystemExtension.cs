/*
 * Runs a UI raycast through an EventSystem at a screen position and returns the hit list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
	public static class EventSystemExtension
	{
		public static List<RaycastResult> RaycastAll(this EventSystem eventSystem, Vector3 position)
		{
			return eventSystem.RaycastAll(position, new List<RaycastResult>());
		}
		/// <summary>
		/// The caller may pass a list to reuse instead of allocating one per query.
		/// </summary>
		public static List<RaycastResult> RaycastAll(this EventSystem eventSystem, Vector3 position, List<RaycastResult> result)
		{
			// A fresh pointer event carrying only the position is enough for the raycasters to
			// test against.
			PointerEventData pPointer = new PointerEventData(eventSystem);
			pPointer.position = position;
			eventSystem.RaycastAll(pPointer, result);

			return result;
		}
	}
}
