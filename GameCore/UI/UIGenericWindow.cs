/*
 * Hosts arbitrary content widgets inside a panel child of an overlay window. The panel, close
 * button and background are looked up on first access through FindChild. The vertical layout group
 * and size fitter are fetched or added on the panel in the same way, each cached in its backing
 * field. Awake wires up closing, and SetChildren replaces whatever the panel holds.
 */
namespace GameCore
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// What a generic window is opened with.
    /// </summary>
    public class UIGenericWindowArgs
    {
        public Func<IEnumerable<Component>> getContentWidgets;
    }

    public class UIGenericWindow : UIOverlay
    {
        private RectTransform _content;
        public RectTransform panel => this.FindChild(ref _content);
        public bool allowCloseByCloseButton = true;
        private Button _closeButton;
        public Button closeButton => this.FindChild(ref _closeButton);
        public Vector2 size { get => panel.sizeDelta; set => panel.sizeDelta = value; }
        private VerticalLayoutGroup _layoutGroup;
        [HideInInspector]
        public VerticalLayoutGroup layoutGroup => panel.GetOrAddComponent(ref _layoutGroup);
        private AgsContentSizeFitter _contentSizeFitter;
        public AgsContentSizeFitter contentSizeFitter => panel.GetOrAddComponent(ref _contentSizeFitter);
        public ContentSizeFitter.FitMode horizontalFit
        {
            get => contentSizeFitter.horizontalFit;
            set => contentSizeFitter.horizontalFit = value;
        }
        public ContentSizeFitter.FitMode verticalFit
        {
            get => contentSizeFitter.verticalFit;
            set => contentSizeFitter.verticalFit = value;
        }
        private RawImage _bg;
        public RawImage bg => this.FindChild(ref _bg);
        [HideInInspector]
        public bool destroyOnClose { get; set; } = true;
        protected override void Awake()
        {
            base.Awake();
            // The close button and the UI cancel action share one handler, which checks
            // allowCloseByCloseButton only when it fires, so changing the flag later takes effect
            // without rebinding.
            closeButton.Bind(null, Util.inputManager.uiCancelAction, () =>
            {
                if (allowCloseByCloseButton)
                {
                    CloseWithAnimation();
                }
            }).With(x => x.selectOnPointerEnter = false);
        }
        protected override void Start()
        {
            base.Start();
        }
        public void ClearChildren() => SetChildren(null);
        public void SetChildren(params Component[] children)
        {
            // All existing panel children are removed first; a null array, as ClearChildren
            // passes, leaves the panel empty.
            panel.DestroyImmediateChildren();
            for (var i = 0; i < (children?.Length ?? 0); i++)
            {
                var child = children[i];
                // A null entry ends the loop, so entries after it are not attached.
                if (child == null)
                {
                    return;
                }
                child.transform.As<RectTransform>().SetParentAndResetTransform(panel);
            }
        }
    }
}
