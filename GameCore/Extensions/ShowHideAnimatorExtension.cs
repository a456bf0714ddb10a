/*
 * Gives components one way to show or hide. A ShowHideAnimator is used when one is present, and
 * plain activation is the fallback. Hide always ends by calling the optional callback: at once
 * when the object is already inactive or has no animator, and otherwise through the animator.
 * State and duration queries treat a missing animator as instant.
 */
namespace GameCore {
    using System;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /*
        隐藏动画的主要的目的是期望统一一些隐藏动画的效果

        隐藏动画和Animator一起结合使用的情况较少

        隐藏动画的本质得分 
        1.对象操作状态;
        2.对象隐藏状态
    */
    public static class ShowHideAnimatorExtension {
        
        /// <summary>
        /// Shows without restart, so an animation already running is passed restart false.
        /// </summary>
        public static void Show(this Component obj) {
            Show(obj,false);
        }

        public static void Show(this Component obj,bool restart) {
            var animator = obj?.GetComponent<ShowHideAnimator>();

            //这个物体没有动画
            if(animator != null) {
                animator.Show(restart);
            }else {
                obj.SetActive(true);
            }
        }

        

        public static void Hide(this Component obj,Action onHide = null) {
            Hide(obj,false,onHide);
        }

        /// <summary>
        /// An inactive object counts as already hidden, so onHide runs at once and the animator is
        /// never asked.
        /// </summary>
        public static void Hide(this Component obj,bool restart,Action onHide = null) {
            if(!obj.GetActiveSelf()) {
                onHide?.Invoke();
                return;
            }

            var animator = obj?.GetComponent<ShowHideAnimator>();

            //这个物体没有动画
            if(animator != null) {
                animator.Hide(restart,onHide: onHide);
            }else {
                obj.SetActive(false);
                onHide?.Invoke();
            }
        }

        /// <summary>
        /// 设置显示或者隐藏
        /// </summary>
        public static void SetShowHide(this Component obj,bool show) {
            // Skips the work when the state already matches, so an animation is not started again.
            if(GetShowHide(obj) == show) {
                return;
            }

            if(show) {
                Show(obj);
            }else {
                Hide(obj);
            }
        }

        /// <summary>
        /// With an animator, the object counts as shown only when it is active and the animator is
        /// not in its hidden state; an object that is active but hidden returns false.
        /// </summary>
        public static bool GetShowHide(this Component obj) {
            var animator = obj.GetComponent<ShowHideAnimator>();

            if(animator != null) {
                return !animator.isHide && obj.GetActiveSelf();
            }else {
                return obj.GetActiveSelf();
            }
        }

        /// <summary>
        /// 获取显示动画的时间(若为null，则为0)
        /// </summary>
        public static float GetShowDuration(this Component obj) {
            if(!obj.TryGetComponent(out ShowHideAnimator animator)) {
                return 0;
            }
            return animator.showDurationWithChildren;
        }
        
        /// <summary>
        /// 获取隐藏动画的时间(若为null，则为0)
        /// </summary>
        public static float GetHideDuration(this Component obj) {
            if(!obj.TryGetComponent(out ShowHideAnimator animator)) {
                return 0;
            }
            return animator.hideDurationWithChildren;
        }
    }
}
