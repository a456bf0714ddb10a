/*
 * Fluent helpers that configure Unity UI layout on a component and hand the same component back
 * for chaining. Every SetLayout shortcut funnels into the nullable-parameter SetupLayoutElement,
 * which writes only the values it is given and then calls the delegate overload that gets or adds
 * the LayoutElement. The layout group helpers follow the same get-or-add pattern, while the
 * factory helpers build a spacer or a vertical scroll view through UIFactory.
 */
namespace GameCore
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public static class UIUtil
    {
        /// <summary>
        /// Gets the component's LayoutElement, adding one if absent, and runs setup on it. The
        /// lambda in the overload below resolves to this overload because a lambda cannot convert
        /// to a float argument.
        /// </summary>
        public static T SetupLayoutElement<T>(T component, Action<LayoutElement> setup)
            where T : Component
        {
            component.GetOrAddComponent<LayoutElement>().With(setup);
            return component;
        }
        /// <summary>
        /// Null means leave as is: only supplied values are written, so repeated calls on the same
        /// component accumulate. For example, SetLayoutFlex(c, flexibleHeight: 1) after
        /// SetLayoutWidth(c, 50, 80) keeps min width 50 and preferred width 80 and adds
        /// flexibleHeight 1.
        /// </summary>
        public static T SetupLayoutElement<T>(
            this T component,
            float? minWidth = null,
            float? preferredWidth = null,
            float? minHeight = null,
            float? preferredHeight = null,
            float? flexibleWidth = null,
            float? flexibleHeight = null
        ) where T : Component => SetupLayoutElement(component, le =>
        {
            if (minWidth != null)
                le.minWidth = minWidth.Value;
            if (preferredWidth != null)
                le.preferredWidth = preferredWidth.Value;
            if (minHeight != null)
                le.minHeight = minHeight.Value;
            if (preferredHeight != null)
                le.preferredHeight = preferredHeight.Value;
            if (flexibleWidth != null)
                le.flexibleWidth = flexibleWidth.Value;
            if (flexibleHeight != null)
                le.flexibleHeight = flexibleHeight.Value;
        });
        /// <summary>
        /// Positional arguments fill the first two optional slots, minWidth and preferredWidth.
        /// </summary>
        public static T SetLayoutWidth<T>(T component, float minWidth, float preferredWidth) where T : Component
            => SetupLayoutElement(component, minWidth, preferredWidth);
        public static T SetLayoutHeight<T>(T component, float minHeight, float preferredHeight) where T : Component
            => SetupLayoutElement(component, minHeight: minHeight, preferredHeight: preferredHeight);
        /// <summary>
        /// The positional order here matches minWidth, preferredWidth, minHeight, preferredHeight
        /// in the target signature; reordering either side silently swaps the axes.
        /// </summary>
        public static T SetLayoutSize<T>(T component, float minWidth, float preferredWidth, float minHeight, float preferredHeight) where T : Component
            => SetupLayoutElement(component, minWidth, preferredWidth, minHeight, preferredHeight);
        public static T SetLayoutFlex<T>(this T component, float? flexibleWidth = null, float? flexibleHeight = null) where T : Component
            => SetupLayoutElement(component, flexibleWidth: flexibleWidth, flexibleHeight: flexibleHeight);
        public static T SetLayoutHeightAndFlex<T>(T component, float minHeight, float preferredHeight, float flexibleHeight) where T : Component
            => SetupLayoutElement(component, minHeight: minHeight, preferredHeight: preferredHeight, flexibleHeight: flexibleHeight);
        public static T SetLayoutWidthAndFlex<T>(T component, float minWidth, float preferredWidth, float flexibleWidth) where T : Component
            => SetupLayoutElement(component, minWidth: minWidth, preferredWidth: preferredWidth, flexibleWidth: flexibleWidth);
        public static T SetLayoutPreferredWidthAndHeight<T>(T component, float preferredWidth, float minHeight, float preferredHeight) where T : Component
            => SetupLayoutElement(component, preferredWidth: preferredWidth, minHeight: minHeight, preferredHeight: preferredHeight);
        public static T SetLayoutMinHeightAndFlexWidth<T>(T component, float minHeight, float flexibleWidth) where T : Component
            => SetupLayoutElement(component, minHeight: minHeight, flexibleWidth: flexibleWidth);
        public static T SetLayoutMinWidthAndFlex<T>(T component, float minWidth, float flexibleWidth, float flexibleHeight) where T : Component
            => SetupLayoutElement(component, minWidth: minWidth, flexibleWidth: flexibleWidth, flexibleHeight: flexibleHeight);
        public static T SetLayoutPreferredHeight<T>(T component, float preferredHeight) where T : Component
            => SetupLayoutElement(component, preferredHeight: preferredHeight);
        /// <summary>
        /// Every property of the group is overwritten on each call, including on a group that
        /// already existed, so the defaults here replace earlier settings. By default, children are
        /// stretched across the width and get their layout height without being expanded to fill.
        /// </summary>
        public static T SetupVerticalLayoutGroup<T>(
            this T component,
            float spacing,
            RectOffset padding,
            TextAnchor childAlignment = TextAnchor.UpperLeft,
            bool childControlWidth = true,
            bool childForceExpandWidth = true,
            bool childControlHeight = true,
            bool childForceExpandHeight = false
        ) where T : Component
        {
            component.GetOrAddComponent<VerticalLayoutGroup>().With(v =>
            {
                v.spacing = spacing;
                v.padding = padding;
                v.childAlignment = childAlignment;
                v.childControlWidth = childControlWidth;
                v.childForceExpandWidth = childForceExpandWidth;
                v.childControlHeight = childControlHeight;
                v.childForceExpandHeight = childForceExpandHeight;
            });
            return component;
        }
        /// <summary>
        /// This has the same overwrite behaviour as the vertical helper, but the defaults centre
        /// children vertically at the left and do not stretch widths, so spacers or flexible widths
        /// decide the horizontal distribution.
        /// </summary>
        public static T SetupHorizontalLayoutGroup<T>(
            this T component,
            float spacing,
            RectOffset padding,
            TextAnchor childAlignment = TextAnchor.MiddleLeft,
            bool childControlWidth = true,
            bool childForceExpandWidth = false,
            bool childControlHeight = true,
            bool childForceExpandHeight = false
        ) where T : Component
        {
            component.GetOrAddComponent<HorizontalLayoutGroup>().With(h =>
            {
                h.spacing = spacing;
                h.padding = padding;
                h.childAlignment = childAlignment;
                h.childControlWidth = childControlWidth;
                h.childForceExpandWidth = childForceExpandWidth;
                h.childControlHeight = childControlHeight;
                h.childForceExpandHeight = childForceExpandHeight;
            });
            return component;
        }
        public static T AddToParent<T>(this T component, Transform parent) where T : Component
        {
            component.transform.SetParentAndResetTransform(parent);
            return component;
        }
        /// <summary>
        /// Min and preferred are both set to width, so the layout gives the button that width
        /// unless a flexible width lets it grow.
        /// </summary>
        public static void SetButtonWidth(this UIButton button, float width)
            => SetLayoutWidth(button, width, width);
        public static void SetButtonHeight(UIButton button, float minHeight, float preferredHeight)
            => SetLayoutHeight(button, minHeight, preferredHeight);
        /// <summary>
        /// Null entries are skipped; a null array itself would throw in the foreach.
        /// </summary>
        public static void SetButtonsWidth(float width, params UIButton[] buttons)
        {
            foreach (var b in buttons)
            {
                if (b != null)
                {
                    SetButtonWidth(b, width);
                }
            }
        }
        public static void SetButtonsInteractable(bool interactable, params UIButton[] buttons)
        {
            foreach (var b in buttons)
            {
                if (b != null)
                {
                    b.interactable = interactable;
                }
            }
        }
        /// <summary>
        /// Creates an empty RectTransform whose only layout role is flexibility. In a horizontal
        /// group, the default flex of 1 absorbs leftover width, and with equal flex on both sides
        /// of a widget the space is split evenly, centring it.
        /// </summary>
        public static RectTransform CreateFlexibleSpacer(float flexibleWidth = 1, float flexibleHeight = 0)
        {
            return SetLayoutFlex(UIFactory.RectTransform(), flexibleWidth, flexibleHeight);
        }
        /// <summary>
        /// Scrolling is restricted to vertical. layoutInit runs only when given, and parenting
        /// happens last, after the scroll rect is configured.
        /// </summary>
        public static ScrollRect CreateVerticalScrollRect(Transform parent, Action<LayoutElement> layoutInit = null)
        {
            var scrollRect = UIFactory.ScrollRect().With(s =>
            {
                s.horizontal = false;
                s.vertical = true;
            });
            if (layoutInit != null)
            {
                SetupLayoutElement(scrollRect, layoutInit);
            }
            scrollRect.transform.SetParentAndResetTransform(parent);
            return scrollRect;
        }
    }
}
