/*
 * Builds a workshop tab and fills it with cards. The tab is a horizontal root holding a scrolling
 * grid on the left and a fixed-width right column, which stacks a scrolling detail panel above an
 * action row. Call BuildView first; CreateActionButton puts buttons into its actionRow, and
 * RefreshCards destroys and refills its grid with one square card per item. Selection is never
 * stored here: RefreshCards reads and writes it through the caller's getSelectedId and
 * setSelectedId callbacks, and a card click walks every grid child to move the on state. The
 * private setters forward to UIUtil, passing null for any value they do not set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// Workshop 相关的布局 / 网格刷新工具。
    /// </summary>
    public static class UIWorkshopUtil
    {
        #region Layout setters (UI-owned, depends on UIUtil)

        /// <summary>设置 LayoutElement 属性（类型安全泛型版本）</summary>
        private static T SetLayout<T>(
            T component,
            float? minW = null, float? prefW = null,
            float? minH = null, float? prefH = null,
            float? flexW = null, float? flexH = null) where T : Component
        {
            // All six optional values are forwarded unchanged, so what a null argument means is
            // decided by UIUtil.SetupLayoutElement.
            return UIUtil.SetupLayoutElement(component, minW, prefW, minH, prefH, flexW, flexH);
        }

        /// <summary>
        /// Only the flexible values are passed, so the min and preferred sizes are sent as null.
        /// </summary>
        private static T SetFlex<T>(T c, float? flexW = null, float? flexH = null) where T : Component => SetLayout(c, flexW: flexW, flexH: flexH);
        /// <summary>
        /// Sets min and preferred width and height together and leaves the flexible values null.
        /// </summary>
        private static T SetSize<T>(T c, float minW, float prefW, float minH, float prefH) where T : Component => SetLayout(c, minW, prefW, minH, prefH);
        private static T SetWidthFlex<T>(
            T c, float minW, float prefW, float? flexW = null, float? flexH = null
        ) where T : Component
        {
            return SetLayout(c, prefW: prefW, minW: minW, flexW: flexW, flexH: flexH);
        }
        private static T SetMinHeightFlexWidth<T>(
            T c, float minH, float flexW
        ) where T : Component
        {
            return SetLayout(c, minH: minH, flexW: flexW);
        }
        private static T SetMinPreferredHeightFlex<T>(
            T c, float minH, float prefH, float? flexH = null
        ) where T : Component
        {
            return SetLayout(c, minH: minH, prefH: prefH, flexH: flexH);
        }

        /// <summary>
        /// Padding is always zero. The defaults control child sizes without force-expanding them,
        /// so children keep their preferred widths.
        /// </summary>
        private static HorizontalLayoutGroup SetupH(
            HorizontalLayoutGroup h, float spacing,
            TextAnchor align = TextAnchor.MiddleLeft,
            bool controlW = true, bool expandW = false,
            bool controlH = true, bool expandH = false)
            => UIUtil.SetupHorizontalLayoutGroup(h, spacing, new RectOffset(0, 0, 0, 0), align, controlW, expandW, controlH, expandH);

        /// <summary>
        /// Accepts padding but substitutes zero padding when it is null. The defaults stretch
        /// children across the width but not the height.
        /// </summary>
        private static VerticalLayoutGroup SetupV(
            VerticalLayoutGroup v, float spacing,
            RectOffset padding = null,
            TextAnchor align = TextAnchor.UpperLeft,
            bool controlW = true, bool expandW = true,
            bool controlH = true, bool expandH = false)
            => UIUtil.SetupVerticalLayoutGroup(v, spacing, padding ?? new RectOffset(0, 0, 0, 0), align, controlW, expandW, controlH, expandH);
        // Local layout helpers
        private static void SetLayoutSize(Component c, float w, float h) => SetSize(c, w, w, h, h);
        /// <summary>
        /// Goes straight to UIUtil rather than through SetLayout.
        /// </summary>
        private static void SetLayoutWidth(Component c, float minWidth, float preferredWidth) => UIUtil.SetLayoutWidth(c, minWidth, preferredWidth);

        #endregion

        #region Grid detail tab view

        /// <summary>
        /// 工坊 Tab 内部结构视图。保留对网格和 detail 面板的引用，
        /// 调用方可在此基础上继续往 tabRoot 上叠加 UI。
        /// </summary>
        public class GridDetailTabView
        {
            /// <summary>
            /// Left-column scroll rect. RefreshCards scrolls it to a card when that card is reached
            /// by navigation input.
            /// </summary>
            public ScrollRect scrollRect;
            /// <summary>
            /// Parent of the cards; RefreshCards destroys all its children at the start of every
            /// rebuild.
            /// </summary>
            public GridLayoutGroup grid;
            public Image detailIcon;
            public TMPro.TMP_Text detailTitle;
            public TMPro.TMP_Text detailMeta;
            public TMPro.TMP_Text detailDesc;
            /// <summary>
            /// Sits in the right column below the detail scroll rect, not inside it, so its buttons
            /// do not scroll with the detail text.
            /// </summary>
            public HorizontalLayoutGroup actionRow;
        }

        /// <summary>
        /// 构建 Workshop Tab 的 「左列 ScrollRect[GridLayoutGroup] | 右列 ScrollRect[Detail面板] + 操作行」 结构。
        /// 调用方在返回的视图上继续附加各自的 UI 即可。
        /// </summary>
        /// <param name="tabRoot">父容器（一个 VerticalLayoutGroup）</param>
        /// <param name="getFallbackIcon">取一个占位图标（也用作详情默认图）</param>
        public static GridDetailTabView BuildView(
            VerticalLayoutGroup tabRoot,
            System.Func<Sprite> getFallbackIcon)
        {
            // Both columns are force-expanded in width and height with 12 spacing, so how leftover
            // width is shared depends on each column's flexible width.
            var root = UIFactory.HorizontalLayoutGroup().With(h =>
                SetupH(h, 12, TextAnchor.UpperLeft, true, true, true, true));
            // Preferred height 520 with flexible height 1 lets the row grow to fill the height
            // tabRoot leaves free.
            SetMinPreferredHeightFlex(root, 0, 520, flexH: 1f);
            root.transform.SetParentAndResetTransform(tabRoot.transform);

            #region Left Column
            var leftScroll = UIFactory.ScrollRect().With(s =>
            {
                s.horizontal = false;
                s.vertical = true;
            });
            // Gives the left scroll a 740 minimum width plus flexible values, so it absorbs
            // whatever width the right column does not take.
            UIUtil.SetLayoutMinWidthAndFlex(leftScroll, 740, 1, 1);
            leftScroll.transform.SetParentAndResetTransform(root.transform);

            var grid = UIFactory.GridLayoutGroup().With(g =>
            {
                // With a Flexible constraint the column count follows the available width. For
                // example, 740 wide with 180 cells and zero spacing fits 4 columns (720), leaving
                // 20 unused.
                g.constraint = GridLayoutGroup.Constraint.Flexible;
                g.cellSize = new Vector2(180, 180);
                g.spacing = Vector2.zero;
                g.childAlignment = TextAnchor.UpperLeft;
                g.padding = new RectOffset(0, 0, 0, 0);
            });
            grid.GetOrAddComponent<LayoutElement>().flexibleWidth = 1;
            // The content size fitter sizes the grid's height to its preferred height, so the
            // scroll rect gains scrollable height as cards are added.
            grid.GetOrAddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            UIFactory.AddContentChildUI(leftScroll, grid);
            #endregion Left Column

            #region Right Column
            var rightColumn = UIFactory.VerticalLayoutGroup().With(v =>
                SetupV(v, 8, null, TextAnchor.UpperLeft, true, true, true, false));
            // Fixed at 420 with flexible width 0, so all surplus width goes to the left column;
            // flexible height 1 fills the row.
            SetWidthFlex(rightColumn, 420, 420, flexW: 0, flexH: 1);
            rightColumn.transform.SetParentAndResetTransform(root.transform);

            var detailScroll = UIFactory.ScrollRect().With(s =>
            {
                s.horizontal = false;
                s.vertical = true;
            });
            // Flexible in both axes, so it takes the column height the action row does not claim.
            SetFlex(detailScroll, 1, 1);
            detailScroll.transform.SetParentAndResetTransform(rightColumn.transform);

            var right = UIFactory.VerticalLayoutGroup().With(v =>
                    SetupV(v, 8, new RectOffset(10, 10, 8, 8),
                        align: TextAnchor.UpperLeft,
                        controlW: true, expandW: true, controlH: true, expandH: false));
            SetWidthFlex(right, 420, 420, flexW: 0);
            // The content size fitter makes the detail content as tall as its text, which is what
            // lets the detail scroll rect scroll.
            right.GetOrAddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            UIFactory.AddContentChildUI(detailScroll, right);

            // Holds the icon and the text column side by side without expanding them.
            var fitRow = UIFactory.HorizontalLayoutGroup().With(h => SetupH(h, 10, TextAnchor.UpperLeft,
                    controlW: true, expandW: false, controlH: true, expandH: false));
            fitRow.transform.SetParentAndResetTransform(right.transform);

            // getFallbackIcon is called once here to give the detail icon a placeholder image.
            var detailIcon = UIFactory.Image(getFallbackIcon(), null).With(i =>
            {
                i.preserveAspect = true;
                SetLayoutSize(i, 150, 150);
            });
            detailIcon.transform.SetParentAndResetTransform(fitRow.transform);

            var detailCol = UIFactory.VerticalLayoutGroup().With(v =>
                SetupV(v, 6, null, TextAnchor.UpperLeft, true, true, true, false));
            // The 150 minimum height matches the icon, and flexible width 1 gives the text column
            // the rest of the row. That is roughly 420 − 20 padding − 150 icon − 10 spacing = 240.
            SetMinHeightFlexWidth(detailCol, 150, 1f);
            detailCol.transform.SetParentAndResetTransform(fitRow.transform);

            // Localized prompt shown until the caller fills in the details of a selected card.
            var detailTitle = UIFactory.Label(LocalizationUtil.Localize("请选择左侧MOD"));
            UIUtil.SetLayoutPreferredHeight(detailTitle, 40);
            detailTitle.transform.SetParentAndResetTransform(detailCol.transform);
            var detailMeta = UIFactory.Label("");
            detailMeta.transform.SetParentAndResetTransform(detailCol.transform);

            // Parented to the right content rather than the fit row, so the description spans the
            // full panel width below the icon.
            var detailDesc = UIFactory.Label("").With(t =>
            {
                t.enableWordWrapping = true;
                t.overflowMode = TMPro.TextOverflowModes.Overflow;
            });
            detailDesc.transform.SetParentAndResetTransform(right.transform);

            // Width flex is passed as null, so only a flexible height of 1 is set on the spacer.
            var spacer = UIFactory.RectTransform().With(r => SetFlex(r, null, 1));
            spacer.transform.SetParentAndResetTransform(right.transform);

            // Centered with zero spacing and no expansion, so action buttons keep their own
            // widths; the row is laid out after detailScroll.
            var actionRow = UIFactory.HorizontalLayoutGroup().With(h =>
                SetupH(h, 0, TextAnchor.MiddleCenter, true, false, true, false));
            UIUtil.SetLayoutPreferredHeight(actionRow, 80);
            actionRow.transform.SetParentAndResetTransform(rightColumn.transform);
            #endregion Right Column

            return new GridDetailTabView
            {
                scrollRect = leftScroll,
                grid = grid,
                detailIcon = detailIcon,
                detailTitle = detailTitle,
                detailMeta = detailMeta,
                detailDesc = detailDesc,
                actionRow = actionRow,
            };
        }

        /// <summary>
        /// 在 GridDetailTabView 的操作行里创建一个右侧动作按钮（统一样式）。
        /// </summary>
        public static UIButton CreateActionButton(GridDetailTabView view, string text, float width)
        {
            // The click action is empty; callers attach behaviour to the returned button.
            var btn = UIFactory.Button(text, false, () => { });
            // Minimum width 60 and preferred width set to the requested width. Height is min 44
            // and preferred 60, inside the row's preferred 80.
            SetLayoutWidth(btn, 60, width);
            btn.GetOrAddComponent<LayoutElement>().With(le =>
            {
                le.minHeight = 44;
                le.preferredHeight = 60;
            });
            btn.transform.SetParentAndResetTransform(view.actionRow.transform);
            return btn;
        }

        /// <summary>
        /// 批量设置按钮可用性。
        /// </summary>
        public static void SetButtonsInteractable(bool interactable, params UIButton[] buttons)
        {
            foreach (var b in buttons)
            {
                // Null entries are skipped, so callers can pass buttons that were never created.
                if (b != null) b.interactable = interactable;
            }
        }

        /// <summary>
        /// 重建左侧网格。
        /// 步骤：清空 grid 子节点 → 为每个 mod 生成一个按钮卡（图标+标题）
        ///      → 选中时触发 refreshDetail，再由调用方自行刷新右侧 detail。
        ///
        /// 参数：
        /// - items：已经过滤/排序的 mod 列表（T 任意，由调用方提取）。
        /// - getId/getTitle/getPreviewUrl：T→ 信息抽取函数。
        /// - getSelectedId：当前选中 ID。
        /// - setSelectedId：点击某卡后回填 ID。
        /// - refreshDetail：点击后要做的预览刷新。
        /// - getFallbackIcon：预览没拿到时的占位图。
        /// - isStale()：加载完成后判断当前会话是否过期，过期则忽略图标回调。
        /// - onIconResolved(modId, sprite)：卡图标替换后的扩展回调。
        /// - isEnabled(item)：返回 false 时卡片灰显。
        /// - onCardReady(item, btn)：按钮创建完毕后的扩展回调。
        /// - onMoveOrder(modId, delta)：非空时在选中卡片上显示左右移动按钮。
        /// - canMoveOrder(item)：返回 false 时该卡片不显示移动按钮。
        /// </summary>
        public static void RefreshCards<T>(
            GridDetailTabView view,
            System.Collections.Generic.IReadOnlyList<T> items,
            System.Func<T, ulong> getId,
            System.Func<T, string> getTitle,
            System.Func<T, string> getPreviewUrl,
            System.Func<ulong> getSelectedId,
            System.Action<ulong> setSelectedId,
            System.Action refreshDetail,
            System.Func<Sprite> getFallbackIcon,
            System.Func<bool> isStale,
            System.Action<ulong, Sprite> onIconResolved = null,
            System.Func<T, bool> isEnabled = null,
            System.Action<T, UIButton> onCardReady = null,
            System.Action<ulong, int> onMoveOrder = null,
            System.Func<T, bool> canMoveOrder = null)
        {
            // Existing cards are destroyed first; the new cards follow the order of items.
            view.grid.transform.DestroyChildren();

            foreach (var item in items)
            {
                var modId = getId(item);
                // Selection is read once per item, and isSelected later decides the initial
                // visibility of the order row.
                var selectedId = getSelectedId();
                var isSelected = modId == selectedId;

                // Declared before assignment so the click lambda can capture the card and compare
                // other grid children against it.
                UIButton card = null;
                card = UIFactory.Button(getTitle(item), () =>
                {
                    // Stores the id and refreshes the detail. It then walks every grid child so
                    // that only this card is on and only its orderRow is shown.
                    setSelectedId(modId);
                    refreshDetail?.Invoke();
                    // navigation 路径下 UI.isOn 不会被自动清除，这里主动让所有卡取消 isSelected。
                    foreach (Transform child in view.grid.transform)
                    {
                        var btn = child.GetComponent<UIButton>();
                        if (btn != null) btn.isOn = btn == card;

                        var rowT = child.Find("orderRow");
                        if (rowT != null) rowT.gameObject.SetActive(btn == card);
                    }
                });
                // Runs only while the navigate action is held. It then scrolls the card into view
                // and clicks it, so moving focus also selects.
                card.onSelect += () => {
                    if (Util.inputManager.uiNavigateAction.IsPressed()) // 使用手柄/键盘，自动滚动页面
                    {
                        Util.ScrollToElement(view.scrollRect, card.rectTransform);
                        card.Click();
                    }
                };

                // 让卡片成为正方形 cell（宽高相等）。
                // 做法：只设 LayoutElement.{min,preferred}W/H = 180 作为约束；销毁独立的 HLG，将其改装为 VLG：
                // 这样颜色 fill 仍覆盖整张卡，图像 + 文本垂直排列并各占 LayoutElement 设定的高度。
                card.GetOrAddComponent<LayoutElement>().With(le =>
                {
                    // 180 matches the grid cellSize, so each card fills exactly one square cell.
                    le.minWidth = 180;
                    le.preferredWidth = 180;
                    le.minHeight = 180;
                    le.preferredHeight = 180;
                });
                // Removed immediately because a deferred Destroy would still leave the horizontal
                // group on the object when the vertical group is added.
                Object.DestroyImmediate(card.GetComponent<HorizontalLayoutGroup>());
                card.GetOrAddComponent<VerticalLayoutGroup>().With(v =>
                {
                    v.childAlignment = TextAnchor.MiddleCenter;
                    v.childControlWidth = true;
                    v.childControlHeight = true;
                    v.childForceExpandWidth = false;
                    v.childForceExpandHeight = false;
                    v.spacing = 2;
                    // Padding of 6 leaves a 168×168 interior. A 120 icon, 2 spacing and a 28 text
                    // line need 150, so both fit.
                    v.padding = new RectOffset(6, 6, 6, 6);
                });

                // 文字取消自动宽度延申，手动设定固定宽度，否则会导致图片比例变化
                var card_text = card.text;
                card_text?.With(t =>
                {
                    // No wrapping plus an ellipsis keeps a long title on one line at a fixed 140
                    // width instead of widening the card.
                    t.enableWordWrapping = false;
                    t.overflowMode = TMPro.TextOverflowModes.Ellipsis;
                    t.alignment = TMPro.TextAlignmentOptions.Center;
                    t.GetOrAddComponent<LayoutElement>().With(le =>
                    {
                        le.preferredWidth = 140;
                        le.minHeight = 28;
                        le.preferredHeight = 28;
                    });
                });

                // Reuses an existing child named iconImage if there is one, otherwise creates it.
                var iconImage = card.FindOrCreateChild<Image>("iconImage");
                iconImage.SetActive(true);
                iconImage.preserveAspect = true;
                // First sibling, so the vertical group places the icon above the title.
                iconImage.transform.SetAsFirstSibling(); // 图片作为卡片的第一个元素显示
                iconImage.GetOrAddComponent<LayoutElement>().With(le =>
                {
                    le.minWidth = 120;
                    le.preferredWidth = 120;
                    le.minHeight = 120;
                    le.preferredHeight = 120;
                });
                // Same comparison as isSelected, made against a fresh read of the selected id.
                card.isOn = modId == getSelectedId();
                // A cached preview is applied at once. Otherwise the fallback is shown while the
                // preview loads asynchronously from the item's URL.
                if (Singleton<WorkshopManager>.Instance.TryGetModPreviewSprite(modId, out var modPreview))
                {
                    card.SetIcon(modPreview);
                    onIconResolved?.Invoke(modId, modPreview);
                }
                else
                {
                    card.SetIcon(getFallbackIcon());
                    Singleton<WorkshopManager>.Instance.LoadModPreviewSpriteAsync(
                        modId,
                        getPreviewUrl(item),
                        sprite =>
                        {
                            // When the caller reports stale, the loaded sprite is dropped, so
                            // neither the card nor onIconResolved sees it.
                            if (isStale()) return;
                            card?.SetIcon(sprite);
                            onIconResolved?.Invoke(modId, sprite);
                        });
                }

                // 卡片不可用时变灰。
                var enabled = isEnabled == null || isEnabled(item);
                if (card.text != null)
                {
                    card.text.color = enabled ? ThemeColors.white : ThemeColors.white.SetA(0.45f);
                    card.text.GetOrAddComponent<CanvasGroup>().alpha = enabled ? 1f : 0.45f;
                }
                if (card.iconImage != null)
                {
                    card.iconImage.color = enabled ? Color.white : Color.white.SetA(0.45f);
                    card.iconImage.GetOrAddComponent<CanvasGroup>().alpha = enabled ? 1f : 0.45f;
                }

                // 可调整顺序时，在卡片底部显示左右移动按钮（仅选中卡可见）。
                if (onMoveOrder != null && (canMoveOrder?.Invoke(item) ?? true))
                {
                    // An existing orderRow is reused so it is not created twice.
                    var move_row = card.transform.Find("orderRow");
                    if (move_row == null)
                    {
                        move_row = UIFactory.HorizontalLayoutGroup()
                            .With(h => SetupH(h, 4, TextAnchor.MiddleCenter, true, false, true, false)).transform;
                        move_row.name = "orderRow";
                        move_row.SetParent(card.transform);
                        var rowRect = move_row as RectTransform;
                        // Anchored to the card's bottom edge across its full width, with a fixed
                        // height of 28.
                        rowRect.anchorMin = new Vector2(0, 0);
                        rowRect.anchorMax = new Vector2(1, 0);
                        rowRect.pivot = new Vector2(0.5f, 0);
                        rowRect.anchoredPosition = Vector2.zero;
                        rowRect.sizeDelta = new Vector2(0, 28);
                        // Each arrow reports the captured modId with −1 or +1 and is sized 28×28.
                        var moveLeftButton = UIFactory.Button("<", () => onMoveOrder(modId, -1)).With(c =>
                        {
                            c.transform.SetParent(move_row);
                            c.GetOrAddComponent<HorizontalLayoutGroup>().With(h => h.padding = new RectOffset(0, 0, 0, 0));
                            c.GetOrAddComponent<LayoutElement>().With(le => le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 28);
                        });
                        var moveRightButton = UIFactory.Button(">", () => onMoveOrder(modId, 1)).With(c =>
                        {
                            c.transform.SetParent(move_row);
                            c.GetOrAddComponent<HorizontalLayoutGroup>().With(h => h.padding = new RectOffset(0, 0, 0, 0));
                            c.GetOrAddComponent<LayoutElement>().With(le => le.preferredWidth = le.minWidth = le.preferredHeight = le.minHeight = 28);
                        });
                    }
                    // Starts visible only on the selected card; the click handler toggles it
                    // later.
                    move_row.gameObject.SetActive(isSelected);
                }
                else
                {
                    // When ordering does not apply, any leftover orderRow on the card is
                    // destroyed.
                    var rowTransform = card.transform.Find("orderRow");
                    if (rowTransform != null) Object.DestroyImmediate(rowTransform.gameObject);
                }


                // 额外控件由调用方附加。
                onCardReady?.Invoke(item, card);

                // The card is parented into the grid only after it is fully configured and passed
                // to onCardReady.
                card.transform.SetParentAndResetTransform(view.grid.transform);
            }
        }
        #endregion
    }
}
