/*
 * Drives one Animator IK goal toward this object's transform. Start registers OnIK with an
 * OnAnimatorIKListener on the animator's object. OnIK then eases the position and rotation weights
 * toward their targets, or toward zero when isIKActive is off, so switching IK fades rather than
 * snaps.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore
{
    public class IKCtrl : MonoBehaviour
    {
        public bool isIKActive = true;
        public Animator animator;
        public AvatarIKGoal goal;
        [Range(0, 1)]
        public float positionWeight = 1;
        [Range(0, 1)]
        public float rotationWeight = 1;
        public float positionLerpSpeed = 8;
        public float rotationLerpSpeed = 8;
        private float lerpPosWeight;
        private float lerpRotWeight;

        void OnValidate()
        {
            // In the editor, fills an empty field with the nearest Animator on this object or its
            // parents.
            if(animator == null) animator = GetComponentInParent<Animator>();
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

            // Mathf.Lerp clamps t to 0..1. At deltaTime 0.016 and speed 8, t is 0.128, so a weight
            // at 0 moves to 0.128 toward 1.
            lerpPosWeight = Mathf.Lerp(lerpPosWeight, isIKActive ? positionWeight : 0, Time.deltaTime * positionLerpSpeed);
            lerpRotWeight = Mathf.Lerp(lerpRotWeight, isIKActive ? rotationWeight : 0, Time.deltaTime * rotationLerpSpeed);
            animator.SetIKPositionWeight(goal, lerpPosWeight);
            animator.SetIKRotationWeight(goal, lerpRotWeight);

            if (isIKActive)
            {
                animator.SetIKPosition(goal, transform.position);
                animator.SetIKRotation(goal, transform.rotation);
            }
        }
    }
}
