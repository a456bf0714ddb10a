/*
 * Drives a timed show/hide transition for a GameObject and the animators under it. Show activates
 * the object and puts each child animator into its show phase. Hide gives each child a hide phase
 * and stores a callback that deactivates the object once the hide has run out. Every LateUpdate
 * advances time by unscaled delta after an accumulated start delay. Evaluate turns that time into
 * an eased 0..1 value for the overridable Evaluate(float). Child lists, longest durations and
 * delays are cached lazily and reset through ClearCachesSelf, and in the editor
 * OnDrawGizmosSelected plays the preview started by EditorShow.
 */
namespace GameCore {
    using System;
    using System.Linq;
    using UnityEngine;

    /*
        隐藏动画需要成为一种工具
        这种工具需要支持将一个子物体设置为ShowHideAnimator时能适配
        
    */

    /// <summary>
    /// 隐藏动画组件
    /// </summary>
    public class ShowHideAnimator : MonoBehaviour {
        /// <summary>
        /// Set by Hide and run at most once by LateUpdate when the hide finishes; it deactivates
        /// the object first, then calls the caller's callback.
        /// </summary>
        private Action onHideOneshot;

        public float showDuration = 0.25f;
        public float hideDuration = 0.25f;

        //这个子animator的显示隐藏时间
        private ShowHideAnimator[] _childAnimators;
        /// <summary>
        /// Filled lazily by the WithChildren getters and reset to null by ClearCachesSelf, so a
        /// changed hierarchy is only seen after that call.
        /// </summary>
        private float? _hideDurationWithChildren;
        private float? _showDurationWithChildren;
        
        public ShowHideAnimatorDelayType delayType;

        /// <summary>
        /// 当播放的时候，延迟时间
        /// </summary>
        public float showDelay;

        /// <summary>
        /// Cache for actualShowDelay, reset by ClearCachesSelf.
        /// </summary>
        private float? _actualShowDelay;

        [HideInInspector]
        public bool editorIsPlaying;

        /// <summary>
        /// 时间
        /// </summary>
        [HideInInspector]
        public virtual float time { get;set; }
        
        //是否隐藏
        [HideInInspector]
        public bool isHide { get; private set; }

        /// <summary>
        /// 是否正在显示
        /// </summary>
        [HideInInspector]
        public bool isShow => !isHide;

        /// <summary>
        /// 子动画
        /// </summary>
        [HideInInspector]
        public ShowHideAnimator[] childAnimators => this.GetComponentsInChildren(ref _childAnimators, true);

        /// <summary>
        /// 获取子节点中最大的隐藏时间
        /// </summary>
        [HideInInspector]
        public float hideDurationWithChildren {
            get {
                if(_hideDurationWithChildren == null) {
                    // LINQ Max throws on an empty array; the result stays cached until
                    // ClearCachesSelf.
                    var value = childAnimators.Max(x=>x.hideDuration);
                    _hideDurationWithChildren = value;
                    return value;
                }else {
                    return _hideDurationWithChildren.Value;
                }
            }
        }

        /// <summary>
        /// 获取子节点中最大的显示时间
        /// </summary>
        [HideInInspector]
        public float showDurationWithChildren {
            get {
                if(_showDurationWithChildren == null) {
                    
                    var value = childAnimators.Max(x=>x.showDuration);
                    _showDurationWithChildren = value;
                    return value;
                }else {
                    return _showDurationWithChildren.Value;
                }
            }
        }

        /// <summary>
        /// Time is clamped to 0 or more, so -1 never matches; Show and EditorShowSelf set it to
        /// force the next Evaluate to draw.
        /// </summary>
        private float lastTime = -1;

        #region 清除缓存数据
        [UnityEngine.ContextMenu("Clear Caches")]
        private void ClearCaches() {
            var animators = childAnimators;
            if(animators == null) {
                return;
            }

            // Resets the caches on every animator in the list, so each one recomputes its
            // durations and delay on next use.
            animators.Foreach(x=>x.ClearCachesSelf());
        }

        private void ClearCachesSelf() {
            _childAnimators = null;
            _hideDurationWithChildren = null;
            _showDurationWithChildren = null;
            _actualShowDelay = null;
        }

        #endregion

        /// <summary>
        /// 上一次点击显示显示的时间
        /// </summary>
        protected float showTime { get; private set; }

        #region 动画的更新主流程
        protected virtual void Awake() {
            //判断父物体是否有父动画(若有则新生成的动画时间需要有处理）
            var parentAnimatorState = (Component)this.transform.parent;
            // A new animator under a parent animator leaves the parent's cached child list and
            // durations stale; only the direct parent is cleared.
            var parentAnimator = parentAnimatorState?.GetComponent<ShowHideAnimator>();

            parentAnimator?.ClearCachesSelf();
        }

        protected virtual void Start() {

        }

        protected virtual void OnEnable() {

            if(Application.isPlaying) {
                // Show runs only in play mode, and only when the object's scene has a non-empty
                // path.
                if(!string.IsNullOrEmpty(gameObject.scene.path)) {
                    Show(true);
                }
            }
        }

        protected virtual void OnDisable() {
            // Resets to the fully shown end state: not hiding, time at showDuration, one
            // LateUpdate to draw it, then the subclass hook clears its state.
            isHide = false;

            time = showDuration;
            LateUpdate();
            ClearInitialState();
        }

        /// <summary>
        /// 立即显示自身
        /// </summary>
        public virtual void ShowSelf(bool restart) {
            // Time restarts when asked or when switching from hide to show, so a show already
            // under way keeps its progress.
            if(restart || isHide) {
                time = 0;
            }

            isHide = false;
            LateUpdate();
        }

        /// <summary>
        /// 立即显示
        /// </summary>
        /// <param name="restart">是否重新播放</param>
        public virtual void Show(bool restart) {
            this.SetActive(true);

            for(int i=0;i<this.childAnimators?.Length;++i) {
                this.childAnimators[i].ShowSelf(restart);
            }

            showTime = Time.unscaledTime;
            // Forces the next Evaluate to draw even if time equals the last drawn value; showTime
            // starts the delay countdown in LateUpdate.
            lastTime = -1;
        }

        /// <summary>
        /// 立即隐藏自身
        /// </summary>
        public virtual void HideSelf(bool restart) {
            // Mirrors ShowSelf: a restart, or a switch from show to hide, sets time back to 0.
            if(restart || !isHide) {
                time = 0;
            }
            isHide = true;
        }

        /// <summary>
        /// 立即隐藏
        /// </summary>
        public virtual void Hide(bool restart,Action onHide = null) {
            // An inactive object gets no LateUpdate, so the callback runs at once instead of being
            // stored.
            if(!this.gameObject.activeInHierarchy) {
                onHide?.Invoke();
                this.SetActive(false);
                return;
            }

            onHideOneshot = ()=>{
                this.SetActive(false);
                onHide?.Invoke();
            };

            for(int i=0;i<childAnimators.Length;++i) {
                childAnimators[i].HideSelf(restart);
            }
        }
        
        float duration => isHide ? this.hideDuration : this.showDuration;


        protected virtual void LateUpdate() {
            if(isHide) {
                // The hide is done when own time reaches hideDuration and, if a callback is
                // pending, every child is gone, disabled, not hiding, or past its own
                // hideDuration; after that this returns before Evaluate on each later frame while
                // hidden.
                if(time >= hideDuration && (onHideOneshot == null || childAnimators.All(x => !x || !x.isActiveAndEnabled || !x.isHide || x.time >= x.hideDuration))) {
                    onHideOneshot?.Invoke();
                    onHideOneshot = null;
                    return;
                }
            }

            Evaluate();

            //已经经过的时间
            var si = Time.unscaledTime - showTime;
            // Time only advances once the accumulated delay has passed since the last Show; with a
            // delay of 0.2 the first 0.2 s keep drawing the start state.
            if(si >= actualShowDelay) {
                time += deltaTime;
            }
        }

        /// <summary>
        /// 实际上的延迟时间
        /// </summary>
        float actualShowDelay {
            get {
                if(_actualShowDelay == null) {
                    // GetComponentsInParent includes this object, so delays add up down the
                    // hierarchy: a parent with Constant 0.1 plus a child with BySiblingIndex at
                    // index 2 and showDelay 0.05 gives 0.1 + 0.1 = 0.2.
                    var value = GetComponentsInParent<ShowHideAnimator>().Sum(x=>x.selfActualShowDelay);
                    _actualShowDelay = value;

                    return value;
                }else {
                    return _actualShowDelay.Value;
                }
            }
        }

        /// <summary>
        /// 自身的实际延迟
        /// </summary>
        float selfActualShowDelay {
            get {
                float value;

                switch(this.delayType) {
                    case ShowHideAnimatorDelayType.Constant:
                        value = this.showDelay;
                        break;

                    case ShowHideAnimatorDelayType.BySiblingIndex:
                        // Staggers siblings: index 3 with showDelay 0.05 gives 0.15.
                        value = this.transform.GetSiblingIndex() * this.showDelay;
                        break;

                    case ShowHideAnimatorDelayType.ByParentSiblingIndex:
                        // Needs a parent transform; this staggers by the parent's position among
                        // its own siblings.
                        value = this.transform.parent.GetSiblingIndex() * this.showDelay;
                        break;
                        
                    default:
                        value = 0;
                        break;
                }

                return value;                
            }
        }

        /// <summary>
        /// Unscaled, so the animation still runs when Time.timeScale is 0.
        /// </summary>
        protected virtual float deltaTime => Time.unscaledDeltaTime;

        public void Evaluate() {
            float duration = this.duration;

            if(duration <= 0) {
                // Guards the division below against a zero or negative duration.
                duration = 0.001f;
            }

            time = Mathf.Clamp(time,0,duration);

            if(time == lastTime) {
                return;
            }

            lastTime = time;

            float nt = time / duration;
            nt = Mathf.Clamp01(nt);
            // While hiding, the value runs backwards, so Evaluate(float) sees 1 as fully shown and
            // 0 as fully hidden in both phases; hideDuration 0.25 and time 0.0625 give 0.75 before
            // easing.
            nt = Easings.SineEaseInOut(isHide ? 1 - nt : nt);

            Evaluate(nt);
        }


        /// <summary>
        /// 根据当前位置获取到当前应该绘制的状态
        /// </summary>
        /// <param name="nt">当前标准化时间</param>
        public virtual void Evaluate(float nt) {

        }
        #endregion


        #region 编辑器模式下预览动画效果

        public void EditorStop() {
            for(int i=0;i<childAnimators?.Length;++i) {
                childAnimators[i].EditorStopSelf();
            }
        }

        public void EditorStopSelf() {
            editorIsPlaying = false;

            // Jumps straight to the finished show state and lets the subclass reset.
            this.time = showDuration;
            LateUpdate();
            ClearInitialState();
        }

        public void EditorShow() {
            // Drops cached delays and durations so edits to showDelay or sibling order appear in
            // the preview.
            ClearCaches();

            for(int i=0;i<childAnimators?.Length;++i) {
                childAnimators[i].EditorShowSelf();
            }
        }

        public void EditorShowSelf() {
            editorIsPlaying = true;
            this.time = 0;
            lastTime = -1;
            showTime = Time.unscaledTime;
        }

        #endregion

        /// <summary>
        /// 在关闭的时候清空所有的状态啊
        /// </summary>
        protected virtual void ClearInitialState() {

        }

        protected virtual void OnDrawGizmosSelected() {
            if(editorIsPlaying) {
                // LateUpdate does not run in edit mode here, so gizmo drawing of the selected
                // object drives the preview until the show finishes.
                LateUpdate();
                if(time >= showDuration) {
                    EditorStopSelf();
                }
            }
        }
    }
}
