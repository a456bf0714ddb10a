/*
 * Re-raises each of Unity's six mouse messages for this object's collider through a matching
 * public Action field; a field left null simply skips its call.
 */
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// This script allow to use C# event in MonoBehaviour's Collider mouse input message
    /// </summary>
    public class ColliderMouseListener : MonoBehaviour
    {
        /// <summary>
        /// These are plain delegate fields, not events, so assigning with = replaces earlier
        /// handlers while += adds to them.
        /// </summary>
        public System.Action onMouseOver = default;
        public System.Action onMouseUp = default;
        public System.Action onMouseDown = default;
        public System.Action onMouseUpAsButton = default;
        public System.Action onMouseEnter = default;
        public System.Action onMouseExit = default;

        void OnMouseOver()
        {
            onMouseOver?.Invoke();
        }

        void OnMouseUp()
        {
            onMouseUp?.Invoke();
        }

        void OnMouseDown()
        {
            onMouseDown?.Invoke();
        }

        void OnMouseUpAsButton()
        {
            onMouseUpAsButton?.Invoke();
        }

        void OnMouseEnter()
        {
            onMouseEnter?.Invoke();
        }

        void OnMouseExit()
        {
            onMouseExit?.Invoke();
        }
    }
}
