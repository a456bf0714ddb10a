/*
 * Points the animator's head at this object's position, fading the look-at weight in or out as
 * isIKActive changes. It registers OnIK through the same listener as IKCtrl.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore
{
    public class IKHeadCtrl : MonoBehaviour
    {
        public bool isIKActive = true;
        public Animator animator;
        [Range(0, 1)]
        public float weight = 1;
        private float lerpWeight;

        void OnValidate()
        {
            if (animator == null) animator = GetComponentInParent<Animator>();
        }

        void Start()
        {
            var runner = animator;
            if (runner == null) return;
            runner.GetOrAddComponent<OnAnimatorIKListener>().SetListener(this, OnIK);
        }

        private void OnIK(int layer)
        {
            if (animator == null) return;
            // The easing speed is fixed at 8 here, unlike IKCtrl's adjustable speeds.
            lerpWeight = Mathf.Lerp(lerpWeight, isIKActive ? weight : 0, Time.deltaTime * 8);
            animator.SetLookAtWeight(lerpWeight);

            if (isIKActive)
            {
                animator.SetLookAtPosition(transform.position);
            }
        }
    }
}
