/*
 * Shows the game's stage map as a scrollable graph of node buttons joined by line images, and lets
 * the player choose the next node to enter. Refresh rebuilds the node and line elements from the
 * map data, places them by each node's uiCoord, wires explicit controller navigation, and sizes
 * the node group. Awake hooks the highlight and click handlers, refreshes, then scrolls to and
 * selects the current node. Highlighting or clicking a node fills the item detail panel with its
 * rewards and an enter option that closes the map and then explores that node. The uiNodes
 * dictionary, keyed by node instance id, is rebuilt on each Refresh and read by currentUINode,
 * navigation, line drawing and scrolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIGameMap : UIOverlay
    {
        ScrollRect _uiScrollRect;
        public ScrollRect uiScrollView => transform.FindChild(ref _uiScrollRect, "uiScrollView");
        public RectTransform content => uiScrollView.content;
        RectTransform _uiNodeGroup;
        public RectTransform uiNodeGroup => content.FindChild(ref _uiNodeGroup, "uiNodeGroup");
        UIGameMapNode _uiNodePrefab;
        public UIGameMapNode uiNodePrefab => uiNodeGroup.FindChildOrAddComponent(ref _uiNodePrefab, "uiNodePrefab");

        RectTransform _uiLineGroup;
        public RectTransform uiLineGroup => content.FindChild(ref _uiLineGroup, "uiLineGroup");
        RawImage _uiLinePrefab;
        public RawImage uiLinePrefab => uiLineGroup.FindChild(ref _uiLinePrefab, "uiLinePrefab");
        UIHudStatPanel _uiHudStatPanel;
        public UIHudStatPanel uiHudStatPanel => transform.FindChildOrAddComponent(ref _uiHudStatPanel, "uiHudStatPanel");
        UIInventoryItemDetail _uiItemDetail;
        public UIInventoryItemDetail uiItemDetail => transform.FindChildOrAddComponent(ref _uiItemDetail, "uiItemDetail");
        Button _closeButton;
        public Button closeButton => transform.FindChildOrAddComponent(ref _closeButton, "closeButton");
        public GameMapData map => Util.game?.gameMap;
        public bool isViewOnly { get; set; }
        /// <summary>
        /// False when the input manager or the navigate action is missing, thanks to the
        /// null-conditional chain compared with true.
        /// </summary>
        bool navButtonHold => Util.inputManager?.uiNavigateAction?.IsPressed() == true;
        Dictionary<string, UIGameMapNode> uiNodes = new();
        public Action<UIGameMapNode> onHighlightNode;
        public Action<UIGameMapNode> onClickNode;
        public Action onClickCloseButton;

        /// <summary>
        /// Null when the current node is not among the displayed elements, for example after the
        /// stage filter in Refresh hides it.
        /// </summary>
        public UIGameMapNode currentUINode => uiNodes.Values.FirstOrDefault(x => x.node.instanceId == map.currentNode.instanceId);
        protected override void Awake()
        {
            base.Awake();

            onHighlightNode += uiNode =>
            {
                // Scrolls only while navigation is held and the node is not fully inside the
                // viewport, so selection changes that are already visible leave the scroll
                // position alone.
                if (navButtonHold && !uiNode.rectTransform.IsFullyVisibleInViewport(uiScrollView.viewport, false, true))
                {
                    ScrollToNode(uiNode);
                }
                // A highlight with no navigation press this frame and a nav axis magnitude of 0.02
                // or less leaves the detail panel as it is.
                if (Util.inputManager.uiNavigateAction.WasPressedThisFrame() || Util.inputManager.uiNavAxis.magnitude > 0.02f)
                {
                    RefreshItemDetail(uiNode);
                }
            };
            onClickNode += uiNode =>
            {
                RefreshItemDetail(uiNode);
                // Debug shortcut: holding LeftShift while clicking enters the node directly, even
                // when it is not interactable.
                if (Util.isDebugging && UnityEngine.Input.GetKey(KeyCode.LeftShift))
                {
                    ExploreStage(uiNode);
                }
            };

            // Must run before currentUINode and ScrollToNode, because both depend on uiNodes and
            // the preferred height that Refresh fills in.
            Refresh();
            var curNode = currentUINode;
            ScrollToNode(curNode);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(curNode?.gameObject);
            uiItemDetail.allowShortcutSelect = true;
            // Navigation events stay off until the navigate input is released, so a direction
            // still held on arrival does not move the selection at once.
            UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = false;
            this.StartWaitUntil(() => !navButtonHold, () => UnityEngine.EventSystems.EventSystem.current.sendNavigationEvents = true);
            uiHudStatPanel.SetCharacter(Util.playerCharacter);
            uiHudStatPanel.statPanel.overrideUIItemDetail = uiItemDetail;
        }

        public override void Open()
        {
            base.Open();

            UIFactory.Bind(closeButton, LocalizationUtil.Localize("关闭"), Util.inputManager.uiCancelAction, () =>
            {
                onClickCloseButton?.Invoke();
                CloseWithTransition();
            });
            // The close button appears only in view-only mode or while the current node is at
            // stage 0.
            closeButton.SetActive(isViewOnly || map.currentNode?.stageNumber == 0);
        }

        public bool isDebugging { get; private set; }
        public void SetIsDebugging(bool v)
        {
            // Debug mode shows every stage, fixed rewards and debug small icons, so the map is
            // rebuilt immediately.
            isDebugging = v;
            Refresh();
        }
        void ExploreStage(UIGameMapNode uiNode)
        {
            // The game's ExploreStage call runs as the callback of the close transition.
            CloseWithTransition(() => Util.game.ExploreStage(uiNode.node));
        }

        void RefreshItemDetail(UIGameMapNode uiNode)
        {
            var node = uiNode.node;
            var item = Item.Create(node.config.id);
            // Random rewards are always listed. Fixed rewards are added only in debug mode;
            // otherwise a null sequence is passed to TryConcatAll.
            var rewards = Util.TryConcatAll(new IEnumerable<GameMapNodeRewardData>[] { node.randomRewardsOrCreate, isDebugging ? node.fixedRewardsOrCreate : null }).ToList();
            item.getDecoratedDescriptionOverrider = () =>
            {
                var builder = new System.Text.StringBuilder();
                if (rewards?.Count > 0)
                {
                    builder.AppendLine(LocalizationUtil.Localize("将获得："));
                }
                return builder.ToString();
            };

            // Each reward line shows the config's icon and name, with a " x N" suffix unless the
            // count is 1, so a count of 3 gives "name x 3". Detail text is produced only for
            // type_Item items.
            if (rewards?.Count > 0)
                item.getEquippedFieldUIInfosOverrider = () => rewards.Select(x => new ItemEquippedFieldUIInfo()
                {
                    fieldText = Util.GetConfig(x.itemId)?.iconRichTextAndDisplayName + (x.count == 1 ? null : $" x {x.count}"),
                    getDetailText = () =>
                    {
                        var item = Item.Create(x.itemId);
                        if (!item.IsType(ConfigIds.type_Item)) return null;
                        return item.GetDetailPopupUIString(null, true, null);
                    }
                }).ToList();
            uiItemDetail.getMenuOptions = item =>
            {
                // No menu is offered in view-only mode or for non-interactable nodes.
                if (isViewOnly) return null;
                // The entering flag lives in this closure, so repeated activations of the same
                // option can start exploration only once.
                var entering = false;
                if (!uiNode.interactable)
                {
                    return null;
                }
                return new List<MenuOption>()
                    {
                        new MenuOption(LocalizationUtil.Localize("进入"), () => Util.uiSelectedGameObject == uiNode.gameObject ? Util.inputManager.uiSubmitAction : null, () => {
                            if (entering) return;
                            entering = true;
                            ExploreStage(uiNode);
                        })
                    };
            };
            uiItemDetail.SetItem(item);
        }

        LayoutElement _uiNodeGroupLayoutElem;
        /// <summary>
        /// Its preferred size is set at the end of Refresh and read back by ScrollToNode.
        /// </summary>
        LayoutElement uiNodeGroupLayoutElem => uiNodeGroup.GetComponent(ref _uiNodeGroupLayoutElem);

        public void Refresh()
        {
            if (map == null) return;
            // Without debugging, only stages up to five beyond the current one are shown; at stage
            // 3 that means stages 0 to 8.
            var curStage = map.currentNode?.stageNumber ?? 0;
            var nodes = map.nodesOrCreate.Values
                .Where(x => isDebugging || x.stageNumber <= curStage + 5)
                .ToList();

            var nodeSize = uiNodePrefab.rectTransform.sizeDelta;
            var spacing = nodeSize.MultiplyX(0.2f) * 0.5f;

            // Maps each node to the set of displayed nodes that link to it. Links whose target id
            // is not in the map are dropped. The result decides interactability and
            // down-navigation.
            var nodeToPrevNodes = nodes
                .SelectMany(node => node.nextNodeInstanceIds
                    .Where(nextId => map.nodesOrCreate.ContainsKey(nextId))
                    .Select(nextId => (node, map.nodesOrCreate[nextId])))
                .GroupBy(x => x.Item2)
                .ToDictionary(g => g.Key,
                    g => new HashSet<GameMapNodeData>(g.Select(x => x.Item1)));
            var min = Vector2.one * float.MaxValue;
            var max = Vector2.one * float.MinValue;

            // uiNodes is refilled from scratch with one element per filtered node index.
            uiNodes.Clear();
            uiNodePrefab.RefreshElements(nodes.Count, uiNodeGroup, (e, i) =>
            {
                var node = nodes[i];
                e.nameText.text = node.config?.finalDisplayName;
                // Random jitter of insideUnitCircle minus 0.5 on each axis, times a quarter of the
                // node size, gives -0.375 to 0.125 node sizes per axis and changes on every
                // Refresh.
                var offset = nodeSize * (UnityEngine.Random.insideUnitCircle - new Vector2(0.5f, 0.5f)) * 0.25f;
                e.rectTransform.localPosition = node.uiCoord * (nodeSize + spacing) + offset;
                e.onHighlight = () => onHighlightNode?.Invoke(e);
                // Interactable only when the current node links directly to this node and the map
                // is not view-only.
                e.interactable = !isViewOnly && nodeToPrevNodes.TryGetValue(node)?.Contains(map.currentNode) == true;
                e.onClick = () => onClickNode?.Invoke(e);
                e.SetSmallIcons(node?.GetSmallIcons(isDebugging)?.ToArray());
                e.node = node;
                e.SetOutline(e.interactable ? 1 : 0, ThemeColors.main);
                // Interactable or explored nodes are fully opaque; all others are drawn at 0.4
                // alpha.
                var alpha = e.interactable ? 1 : map.exploredNodeInstanceIds.Contains(node.instanceId) ? 1f : 0.4f;
                e.SetAlpha(alpha);
                e.iconImage.SetSprite(node.config?.icon);
                // The name text appears only when the icon image ends up disabled.
                e.nameText.SetActive(!e.iconImage.enabled);
                min = Vector2.Min(min, e.rectTransform.localPosition);
                max = Vector2.Max(max, e.rectTransform.localPosition);
                // Instance ids must be unique among shown nodes, because Dictionary.Add throws on
                // a repeated key.
                uiNodes.Add(node.instanceId, e);
            });

            // Left and right neighbours come from each stage's node order in this list.
            var nodeToParentStage = nodes.GroupBy(n => n.stageNumber).ToDictionary(g => g.Key, g => g.ToList().OrderBy(n => n.stageNumber).ToList());


            foreach (var pair in uiNodes)
            {
                var node = pair.Value.node;
                var parentStage = nodeToParentStage[node.stageNumber];
                var index = parentStage.IndexOf(node);
                var prev = index > 0 ? uiNodes.TryGetValue(parentStage[index - 1].instanceId) : null;
                var next = index < parentStage.Count - 1 ? uiNodes.TryGetValue(parentStage[index + 1].instanceId) : null;
                // Down goes to the nearest linking node by uiCoord distance, and up goes to the
                // nearest displayed successor.
                var sameLine = nodeToPrevNodes.TryGetValue(node)?.OrderBy(x => Vector3.Distance(x.uiCoord, node.uiCoord)).FirstOrDefault();
                var other = node.nextNodeInstanceIds.Select(x => uiNodes.TryGetValue(x)).Where(x => x != null)
                                .OrderBy(x => Vector3.Distance(x.node.uiCoord, node.uiCoord))
                                .FirstOrDefault();
                pair.Value.button.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = prev?.button,
                    selectOnRight = next?.button,
                    selectOnDown = sameLine is null ? null : uiNodes.TryGetValue(sameLine.instanceId)?.button,
                    selectOnUp = other == null ? (Selectable)null : other?.button,
                };
            }
            // The extent of node positions plus a margin of four node sizes becomes the group's
            // preferred width and height.
            var margin = nodeSize * 4;
            var size = max - min + margin;
            uiNodeGroupLayoutElem.preferredWidth = size.x;
            uiNodeGroupLayoutElem.preferredHeight = size.y;

            uiNodes.Values.Foreach(e =>
            {
                // Shifts every node down by half the vertical extent of the node positions. For
                // example, an extent of 1000 with a margin of 400 gives a size of 1400 and a shift
                // of 700 minus 200, which is 500.
                e.rectTransform.localPosition -= Vector3.up * size.y / 2 - new Vector3(0, margin.y / 2);
            });

            // One line for each link whose target is displayed. Sources are already limited to the
            // filtered nodes.
            var connections = nodes.SelectMany(node => node.nextNodeInstanceIds.Where(x => uiNodes.ContainsKey(x)).Select(endId => (node.instanceId, endId))).ToList();
            uiLinePrefab.RefreshElements(connections.Count, uiLineGroup, (e, i) =>
            {
                var (startId, endId) = connections[i];
                if (!uiNodes.TryGetValue(startId, out var startUINode) || !uiNodes.TryGetValue(endId, out var endUINode))
                {
                    return;
                }
                var start = startUINode.rectTransform.position;
                var diff = endUINode.rectTransform.position - start;
                var tsm = e.rectTransform;
                // Converts the world-space distance into the line's local units by dividing by its
                // x scale.
                var length = diff.magnitude / tsm.lossyScale.x;
                // Lines leaving the current node are highlighted. Other lines are fully opaque
                // only when both ends are explored, and 0.4 alpha otherwise.
                var highlighted = map.currentNode.instanceId == startId;
                var alpha = highlighted ? 1f : map.exploredNodeInstanceIds.Contains(endId) && map.exploredNodeInstanceIds.Contains(startId) ? 1f : 0.4f;
                e.color = ThemeColors.gameMapLine.SetA(alpha);
                var fwd = startUINode.transform.forward;
                var dir = diff.normalized;
                var perp = Vector3.Cross(fwd, dir).normalized;
                // With forward set to the node's forward vector and up set to Cross(forward, dir),
                // the rect's local x axis points along dir, toward the end node.
                tsm.rotation = Quaternion.LookRotation(fwd, perp);
                tsm.sizeDelta = new Vector2(length, tsm.sizeDelta.y);
                // Tiles the texture once per height of line length, so a 300-long, 20-high line
                // repeats it 15 times.
                e.uvRect = new Rect(0, 0, length / tsm.sizeDelta.y, 1);
                if (highlighted)
                {
                    e.SetUpdater("UpdateLine", () =>
                    {
                        // The highlighted line's texture scrolls by 2 UV units per unscaled
                        // second.
                        e.uvRect = new Rect(-UnityEngine.Time.unscaledTime * 2, 0, length / tsm.sizeDelta.y, 1);
                    });
                }
                else
                {
                    // Elements are reused across refreshes, so a line that is no longer
                    // highlighted must drop its animation.
                    e.RemoveUpdater("UpdateLine");
                }
                e.rectTransform.position = start;
            });
        }

        void ScrollToNode(UIGameMapNode uiNode)
        {
            if (uiNode == null) return;
            // Maps the node's y position into 0 to 1 over the group height minus the four-node
            // margin. With a preferred height of 1400 and a node height of 100 the range is 1000,
            // so a node at y 0 gives 500 / 1000 = 0.5.
            var uiNodePos = uiNode.rectTransform.localPosition.y;
            var uiNodeGroupHeight = uiNodeGroupLayoutElem.preferredHeight;
            uiNodeGroupHeight -= uiNode.rectTransform.sizeDelta.y * 4;
            uiNodePos += uiNodeGroupHeight / 2;
            var normalizedPosY = Mathf.Clamp01(uiNodePos / uiNodeGroupHeight);
            ScrollTo(normalizedPosY);
        }
        void ScrollTo(float normalizedPosY)
        {
            // For 0.3 unscaled seconds, each frame moves the vertical position by a fraction of
            // unscaledDeltaTime × 12 of the remaining gap. It approaches the target without
            // jumping, and x stays unchanged.
            this.SetUpdaterForSecondsUnscaled("LerpPos", 0.3f, () =>
            {
                var pos = uiScrollView.normalizedPosition;
                pos.y = Mathf.Lerp(pos.y, normalizedPosY, UnityEngine.Time.unscaledDeltaTime * 12);
                uiScrollView.normalizedPosition = pos;
            });
        }
    }
}
