/*
 * Shows an Inventory's slots as UIInventorySlot elements kept in uiSlots by coordinate, and turns
 * pointer, navigation and submit input into selection, rotation, dragging, swaps and seal edit
 * mode. Assigning inventory subscribes to its onRefresh and calls Refresh. Refresh filters slots
 * by depth and filterSlot, places them by coordinate when no LayoutGroup exists or through the tab
 * bar and page turner otherwise, and wires each element's callbacks into this group. Start adds
 * the highlight listeners and, only if draggingUIItem is already set, the drag handlers and
 * per-frame UpdateDrag. Drop may await a menu choice, then tries a swap and performDropItem before
 * reselecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Threading.Tasks;
using UnityEngine.InputSystem;
using System.Text;
using UnityEngine.UI.Extensions;

namespace GameCore
{
    /// <summary>
    /// 处理库存中诸多格子框的显示，包括点击选中，拖拽互换等
    /// </summary>
    public class UIInventorySlotGroup : AgsBehaviour
    {
        private UIInventorySlot _uiSlotPrefab;
        public UIInventorySlot uiSlotPrefab => this.FindChildOrAddComponent(ref _uiSlotPrefab);
        
        /// <summary>
        /// 获取或者设置一个当前选中的slot坐标。允许为空
        /// </summary>
        public Vector3Int? selectedCoord { get; set; }
        
        /// <summary>
        /// 当前选中的道具
        /// </summary>
        public Item selectedItem => selectedSlot?.item;

        /// <summary>
        /// ui：当前高亮的格子框
        /// </summary>
        public UIInventorySlot highlightedUISlot
        {
            get
            {
                // Null both when nothing is highlighted and when the highlighted coordinate has no
                // built element, for example after a Refresh filtered it out or moved it to
                // another page.
                if (!highlightedCoord.HasValue) return null;
                if (!uiSlots.TryGetValue(highlightedCoord.Value, out var ret)) return null;
                return ret;
            }
        }

        public Item highlightedItem => highlightedUISlot?.item;
        
        /// <summary>
        /// Written by each element's onHighlight and by Drop; Refresh leaves it untouched, so it
        /// can name a coordinate that no longer has an element.
        /// </summary>
        public Vector3Int? highlightedCoord { get; set; }

        /// <summary>
        /// 当前选中的slot
        /// </summary>
        public InventorySlot selectedSlot => (!selectedCoord.HasValue) ? null : inventory.GetSlot(selectedCoord.Value);
                
        /// <summary>
        /// 现在选中的ui格子
        /// </summary>
        public UIInventorySlot selectedUISlot => (!selectedCoord.HasValue) ? null : GetUISlot(selectedCoord.Value);
        
        /// <summary>
        /// Optional; SetUIItemDetailSlot does nothing while this is null.
        /// </summary>
        public UIInventoryItemDetail uiItemDetail { get; set; }

        /// <summary>
        /// ui list容器的transform
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// 设置或者获取当前正处于拖动状态的ui道具
        /// </summary>
        public UIInventorySlot draggingUIItem { get; set; }
        
        /// <summary>
        /// 允许拖拽道具
        /// </summary>
        public bool allowDragAndDrop { get; set; }
        
        /// <summary>
        /// 允许显示拖动中的道具的价格
        /// </summary>
        public bool allowDraggingItemPriceText { get; set; }
        
        /// <summary>
        /// 允许交换道具
        /// </summary>
        public bool allowSwapItem { get; set; } = true;
        /// <summary>
        /// 允许拖拽使用道具
        /// </summary>
        public bool allowDragAndDropToUseItem { get; set; } = true;
        /// <summary>
        /// 允许显示价格
        /// </summary>
        public bool allowPriceText { get; set; }
        
        /// <summary>
        /// 允许显示锁定和未被发现的格子
        /// </summary>
        public bool allowLockedAndUndiscovered { get; set; }
        
        /// <summary>
        /// 允许旋转道具的接口
        /// </summary>
        /// <value></value>
        public bool allowControlPorts { get; set; }
        
        private Canvas _canvas;
        /// <summary>
        /// Used to turn the mouse position into a world position while the drag copy follows the
        /// pointer.
        /// </summary>
        public Canvas canvas => this.GetComponentInParent(ref _canvas);
        
        private RectMask2D _mask;
        public RectMask2D mask => this.GetComponentInParent(ref _mask);

        /// <summary>
        /// 获取快捷键对应的输入动作
        /// </summary>
        public Func<InputAction> getShortcutInputAction { get; set; }
        
        /// <summary>
        /// 允许显示快捷键文字
        /// </summary>
        public bool allowShortcutText { get; set; }

        /// <summary>
        /// 该组所展示的库存
        /// </summary>
        [ShowMembersInInspector]
        public Inventory inventory { 
            get => _inventory;
            // Assignment goes through SetInventory so the listener move and the refresh happen on
            // every set.
            set => SetInventory(value);
        }
        private Inventory _inventory;
        
        private void SetInventory(Inventory value)
        {
            // Unsubscribing from the previous inventory first means only the currently shown
            // inventory can trigger refreshes of this group.
            _inventory?.onRefresh?.RemoveListener(RefreshIfActive);
            _inventory = value;
            _inventory?.onRefresh?.AddListener(RefreshIfActive);
            // Called even for a null value, in which case Refresh just empties uiSlots; unlike the
            // onRefresh path, this call ignores whether the group is active.
            Refresh();
        }

        /// <summary>
        /// 仅在处于激活状态时刷新
        /// </summary>
        private void RefreshIfActive()
        {
            // Inventory changes that arrive while the group is hidden are skipped, not queued.
            if (!this.GetActiveInHierarchy()) return;
            Refresh();
        }
        
        /// <summary>
        /// 道具的uislot
        /// </summary>
        /// <value></value>
        public Dictionary<Vector3Int, UIInventorySlot> uiSlots { get; set; } = new();

        /// <summary>
        /// 当选择了一个ui选项的时候执行的动作
        /// </summary>
        public readonly AgsAction<UIInventorySlot> onSelectedUISlot = new();
        
        /// <summary>
        /// 当选择了一个ui选项的时候执行的动作
        /// </summary>
        public readonly AgsAction<Item> onSelectedUISlotItem = new();
        
        /// <summary>
        /// 当一个uislot被高亮的时候执行的事件
        /// </summary>
        public readonly AgsAction<UIInventorySlot> onHighlightUISlot = new();
        
        /// <summary>
        /// 在Update中执行的drag事件
        /// </summary>
        public readonly AgsAction onUpdateDrag = new();

        /// <summary>
        /// Per-element pointer events arrive here with the element as the first argument; they stay
        /// null until InitDragAndDrop adds handlers, so the forwarding lambdas built in Refresh
        /// then do nothing.
        /// </summary>
        private Action<UIInventorySlot, PointerEventData> onPointerDownItemRaw;
        private Action<UIInventorySlot, PointerEventData> onPointerUpItemRaw;
        private Action<UIInventorySlot, PointerEventData> onBeginDragItemRaw;
        private Action<UIInventorySlot, PointerEventData> onDragItemRaw;
        private Action<UIInventorySlot, PointerEventData> onDropItemRaw;

        /// <summary>
        /// 每一页允许的最大道具数量
        /// </summary>
        public int itemCountPerPage { get; set; } = 16;

        /// <summary>
        /// 当前格子框显示哪一层的深度
        /// </summary>
        public int mainSlotDepth { get; set; } = Inventory.mainDepth;

        private void Awake()
        {

        }
        
        /// <summary>
        /// 当组件开启的时候执行的事件，绑定鼠标拖拽事件
        /// </summary>
        private void Start()
        {
            // InitDragAndDrop returns at once when draggingUIItem is unset, so the drag copy has
            // to be assigned before Start or no drag handling is ever attached.
            InitDragAndDrop();
            InitAutoSelect();
            InitAutoScroll();
        }
        
        /// <summary>
        /// 滚动视图的引用
        /// </summary>
        /// <value></value>
        public ScrollRect scrollRect { get; set; }
        
        /// <summary>
        /// 绑定自动滚动事件
        /// </summary>
        private void InitAutoScroll()
        {
            // Scrolls only for highlights made while a navigation input is held and no drag copy
            // is visible, so hovering with the mouse does not move the view.
            onHighlightUISlot.AddListener(uiSlot =>
            {
                if (draggingUIItem?.gameObject.activeSelf ?? false) return;
                if (!navButtonHold) return;
                if (uiSlot?.coord == null) return;
                ScrollToCoord(uiSlot.coord.Value);
            });
            
            // onUpdateDrag is raised at the end of every UpdateDrag, so this check runs each
            // frame.
            onUpdateDrag.AddListener(AutoScrollOnDragging);
        }
        
        /// <summary>
        /// 导航按钮被按住
        /// </summary>
        private bool navButtonHold => Util.inputManager?.uiNavigateAction?.IsPressed() == true;
        
        /// <summary>
        /// 导航按钮被按下
        /// </summary>
        private bool navButtonDown => Util.inputManager?.uiNavigateAction?.WasPerformedThisFrame() == true;

        private bool anyKeyHoldOrNavButtonDown => Util.inputManager.anyKeyHold || navButtonDown;
        
        /// <summary>
        /// 内容器滚动到对应坐标
        /// </summary>
        /// <param name="selCoord"></param>
        private void ScrollToCoord(Vector3Int selCoord)
        {
            if (!scrollRect) return;
            // Expects the coordinate to have a built element; the highlight listener passes the
            // coordinate of the element that was just highlighted.
            var slotRect = GetUISlot(selCoord).rectTransform.GetActualRect();

            var contentRect = scrollRect.content.GetActualRect();
            var contentSize = contentRect.size;
            var contentMin = contentRect.min;
            // Slot centre as a fraction of the content rectangle, 0 to 1 on each axis.
            var uv = (slotRect.center - contentMin).Divide(contentSize);
            
            // The snapped fraction is used as a normalized point inside the slot rectangle, and
            // that point is turned back into a content fraction on the next line.
            uv = slotRect.GetPointByNormalizedPoint(uv.Snap(1f));
            uv = (uv - contentMin).Divide(contentSize);
            // Stretches the fraction away from the middle by 1.5 so targets near an edge land
            // beyond 0 or 1 and get clamped to the end: 0.8 becomes 0.95, 0.2 becomes 0.05, 0.5
            // stays 0.5.
            uv = (uv - new Vector2(0.5f, 0.5f)) * 1.5f + new Vector2(0.5f, 0.5f);
            
            ScrollTo(uv);
        }

        /// <summary>
        /// 平滑滚动到指定的位置
        /// </summary>
        /// <param name="normalizedPos"></param>
        private void ScrollTo(Vector2 normalizedPos)
        {
            // Unit rectangle used to clamp the target to valid normalized scroll positions.
            var bounds = new Rect(0, 0, 1, 1);
            // For 0.3 unscaled seconds each late update moves a fraction of the remaining
            // distance; the fraction uses the fixed step rather than the frame time, so with a
            // 0.02 s step it is 0.24 per update whatever the frame rate.
            this.SetLateUpdaterForSecondsUnscaled("LerpPos", 0.3f, () =>
            {
                // The scroll view can be destroyed before the 0.3 s run ends.
                if (!scrollRect) return;
                scrollRect.normalizedPosition = Vector3.Lerp(
                    scrollRect.normalizedPosition,
                    normalizedPos.ClampPosition(bounds.min, bounds.max),
                    Time.fixedUnscaledDeltaTime * 12f);
            });
        }

        /// <summary>
        /// 刷新所有slot的共振，刷新前记得设置好选定的物品（selectedItem）
        /// </summary>
        /// <param name="selItem"></param>
        public void RefreshResonanceForSelection(Item selItem)
        {
            // Compares every displayed item with selItem; two null resonance ids count as equal,
            // so with no selection an item without a resonance id is still marked.
            inventory?.GetSlots()?.Foreach(x =>
            {
                var uiSlot = x.ui;
                var xItem = uiSlot?.item;
                // Empty slots and slots without an element keep their previous marks.
                if (xItem == null) return;
                uiSlot.SetResonanceActive(xItem?.resonanceId == selItem?.resonanceId);
                uiSlot.forgeMarkEnabled = xItem.CanForge(selItem);
            });
        }

        /// <summary>
        /// 选第一个道具
        /// </summary>
        public void SelectFirstItem()
        {
            // Takes the first slot of the whole inventory, at any depth and ignoring filterSlot;
            // with no slots it passes null and clears the selection.
            SelectItem(inventory.GetSlots()?.FirstOrDefault()?.coord);
        }

        /// <summary>
        /// 响应点击一个物品框的事件的时候执行的操作
        /// </summary>
        /// <param name="coord"></param>
        public void ClickItem(Vector3Int coord)
        {
            ClickItem(coord, out _, out _, out _);
        }
        
        public void ClickItem(Vector3Int coord, out Vector3Int newCoord, out Vector3Int offset, out bool rotated, bool shouldRefresh = true)
        {
            rotated = false;
            // A second click within 0.3 unscaled seconds on the already selected coordinate
            // rotates the highlighted item's ports: clicks at 1.00 s and 1.20 s rotate, and a
            // third at 1.45 s rotates again because the window restarts from each click.
            if (Time.unscaledTime - lastClickTime < 0.3f)
            {
                if (selectedCoord == coord)
                {
                    // Releasing the right mouse button this frame rotates by +1, any other click
                    // by -1.
                    RotateSelectedItem(Input.GetMouseButtonUp(1) ? 1 : -1);
                    // Rotation forces a refresh even when the caller asked for none, so RotateAnim
                    // receives its onRefresh.
                    shouldRefresh = true;
                    rotated = true;
                }
            }

            // In seal edit mode an empty cell covered by a seal is redirected to the seal's own
            // slot; otherwise newCoord equals coord and offset is zero.
            TryNavSlotForSeal(coord, out newCoord, out offset);
            
            SelectItem(newCoord, shouldRefresh);
            
            // Stored after the check, so the window is measured between consecutive clicks.
            lastClickTime = Time.unscaledTime;
        }
        
        /// <summary>
        /// 选择一个坐标
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="shouldRefresh"></param>
        public void SelectItem(Vector3Int? coord, bool shouldRefresh = true)
        {
            // Only this method raises the selection events; assigning selectedCoord directly
            // changes nothing else.
            selectedCoord = coord;
            var uiSlot = coord == null ? null : GetUISlot(coord.Value);
            
            // Raised even when the coordinate is null or has no element, with a null argument.
            onSelectedUISlot?.Invoke(uiSlot);
            if (uiSlot?.item != null) onSelectedUISlotItem?.Invoke(uiSlot.item);

            SetUIItemDetailSlot(uiSlot);

            if (shouldRefresh)
            {
                // The local handler removes itself on its first run, so it runs once, on the next
                // onRefresh of the inventory, and reapplies the detail panel and resonance marks
                // using the element captured before that refresh.
                inventory.onRefresh.AddListener(CloseOnRefresh);
                inventory.Refresh();
            }
            
            // 刷新共振标记
            void CloseOnRefresh()
            {
                inventory.onRefresh.RemoveListener(CloseOnRefresh);
                SetUIItemDetailSlot(uiSlot);
                RefreshResonanceForSelection(uiSlot?.item);
            }
        }
        
        public void PlaySlotsShowAnim(IEnumerable<Vector3Int> coords)
        {
            // Waits until the inventory reports it is no longer refreshing, then plays each
            // coordinate's show animation with its position in the sequence as the index;
            // coordinates without an element are skipped.
            this.StartWaitUntil(() => !inventory.isRefreshing, () =>
            {
                coords.Foreach((c, i) => 
                {
                    GetUISlot(c)?.PlayShowAnim(i);
                });
            });
        }

        /// <summary>
        /// 旋转当前高亮道具的接口
        /// </summary>
        /// <param name="delta"></param>
        public void RotateSelectedItem(int delta)
        {
            // Works on the highlighted element, not the selected one, and needs allowControlPorts.
            if (!allowControlPorts) return;
            var hItem = highlightedUISlot?.item;
            if (hItem == null) return;
            // Kept for RotateAnim, which runs later from the inventory's onRefresh.
            lastRotateDelta = delta;
            Util.PlaySound(SoundIds.uiClick);
            // Subscribed before RotatePorts so the animation catches the refresh that follows; the
            // handler stays attached until some onRefresh fires.
            inventory.onRefresh.AddListener(RotateAnim);
            inventory.RotatePorts(hItem, delta);
        }
        
        /// <summary>
        /// 播放当前高亮道具接口旋转的动画
        /// </summary>
        private void RotateAnim()
        {
            // One-shot: removes itself first so later refreshes do not replay the animation.
            inventory.onRefresh.RemoveListener(RotateAnim);
            var selUISlot = highlightedUISlot;
            if (selUISlot?.item == null) return;
            // Hides the drag copy so it does not go on showing the ports as they were before
            // rotation.
            CancelDrag();
            SetUIItemDetailSlot(selUISlot);

            // Turns the port group back by the rotation step, 45 degrees per unit of delta, then
            // eases it to identity so the ports appear to turn into place: delta -1 starts the
            // group at -45 degrees.
            selUISlot.cellPortGroup.localRotation *= Quaternion.Euler(0, 0, lastRotateDelta * 45);
            selUISlot.RefreshPorts(false);
            
            // Over 0.15 unscaled seconds each update closes unscaledDeltaTime times 20 of the gap,
            // about a third per frame at 60 fps; the final callback snaps to identity and
            // refreshes the ports with true.
            selUISlot.SetLateUpdaterForSecondsUnscaled("Rotate", 0.15f, 
                () => SetRotate(Quaternion.Lerp(selUISlot.cellPortGroup.localRotation, Quaternion.identity, Time.unscaledDeltaTime * 20)),
                () =>
                {
                    SetRotate(Quaternion.identity); 
                    selUISlot.RefreshPorts(true);
                });
            
            void SetRotate(Quaternion rot)
            {
                selUISlot.cellPortGroup.localRotation = rot;
            }
        }

        /// <summary>
        /// 上一次旋转接口的方向
        /// </summary>
        private int lastRotateDelta;

        /// <summary>
        /// 上一次鼠标点击选择物品框的时间
        /// </summary>
        private float lastClickTime;

        public void SetUIItemDetailSlot(UIInventorySlot uiSlot)
        {
            if (uiItemDetail != null)
            {
                // A null element passes a null slot to the detail view.
                uiItemDetail.SetSlot(uiSlot?.slot);
                uiItemDetail.allowMisty = allowLockedAndUndiscovered;
            }
        }

        /// <summary>
        /// 选择当前高亮的格子
        /// </summary>
        public void SelectItemFromHighlighted()
        {
            // With nothing highlighted this selects the default coordinate (0, 0, 0) rather than
            // clearing the selection.
            SelectItem(highlightedCoord ?? default);
        }
        
        /// <summary>
        /// 坐标是coord的道具框得到道具
        /// </summary>
        /// <param name="coord"></param>
        public void AnimateGainItem(Vector3Int coord)
        {
            // Coordinates without a built element, such as filtered ones or ones on another page,
            // are ignored.
            if (!uiSlots.TryGetValue(coord, out var ui)) return;
            ui.AnimateGainItem();
        }
        
        /// <summary>
        /// 自动选中当前高亮的东西的方法
        /// </summary>
        private void InitAutoSelect()
        {
            onHighlightUISlot.AddListener(uiSlot =>
            {
                if (uiSlot?.coord == null) return;
                // Selection follows highlight only when navigation was pressed this frame or the
                // navigation axis is past 0.02, and never during a drag, so mouse hover only
                // highlights.
                if ((Util.inputManager.uiNavigateAction.WasPressedThisFrame()
                     || Util.inputManager.uiNavAxis.magnitude > 0.02f) // 方便 hold 导航
                    && !isDragging)
                {
                    SelectItem(uiSlot.coord.Value);
                }
            });
        }

        /// <summary>
        /// Checked by each element's onClick so a submit press is handled by UpdateDrag as a drag
        /// start rather than as a click.
        /// </summary>
        private bool isSubmitActionTriggered =>
            Util.inputManager.uiSubmitAction.triggered;

        /// <summary>
        /// 尝试进行拖放
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <returns></returns>
        private async Task<bool> TryDragAndDropToUseItem(Item src, Item dest)
        {
            // Each option pairs a localized label with its action.
            var options = new List<(string name, Action onClick)>();
            
            // 和同一个容器元素合成
            if (src?.ownerInventory == dest?.ownerInventory)
            {
                // Forging is offered only when both items share an owner inventory and the target
                // can forge the dragged item; two null items pass the owner check but not
                // CanForge.
                if (dest?.CanForge(src) == true)
                {
                    options.Add((LocalizationUtil.Localize("合成"), () => dest?.TryForgeWithEffect(new HashSet<Item> { src })));
                }
            }
            
            // 道具的拖拽使用选项
            var itemOptions = dest != null && dest != src && dest.ownerInventory == src.ownerInventory ? 
                src?.getDragAndDropToUseItemOptions?.Invoke(dest) 
            : null;
            // Item-specific options come from the dragged item's callback, and only for a
            // different, non-null target in the same owner inventory.
            if (itemOptions != null)
            {
                options.AddRange(itemOptions);
            }
            
            if (options?.Count > 0)
            {
                var clickedSwap = false;
                var anyClicked = false;
                // A swap entry is put first whenever any other option exists; choosing it returns
                // false so Drop goes on to TrySwapItem.
                options.Insert(0, (LocalizationUtil.Localize("互换"), () => clickedSwap = true));
                Util.SetToRightMenu(Util.OpenUIMessageBox(LocalizationUtil.Localize("选择操作"), 
                    options.Select(x => (x.name, 
                        (Action)(() =>
                        {
                            anyClicked = true;
                            x.onClick?.Invoke();
                        }))).ToList()));
                // Drop stays suspended, yielding once per loop, until a menu entry has been
                // clicked.
                while (!anyClicked)
                {
                    await Task.Yield();
                }
                if (clickedSwap) return false;
                return true;
            }

            // No options: the drop falls through to swapping without a menu.
            return false;
        }

        private bool TrySwapItem(UIInventorySlot src, UIInventorySlot dest)
        {
            // Swaps only inside this group's inventory; a slot from another inventory returns
            // false with no message, leaving the drop to performDropItem.
            if (src?.inventory != inventory || dest?.inventory != inventory) return false;
            // Both elements must have a coordinate here; the cast from a nullable needs a value.
            var coord1 = (Vector3Int)src.coord;
            var coord2 = (Vector3Int)dest.coord;
            if (!inventory.SwapItem(coord1, coord2, out var errorMessage))
            {
                // Failure shows the inventory's error message for 0.5 s together with an error
                // sound.
                Util.OpenUIMessageStrip(errorMessage, 0.5f);
                Util.PlaySound(SoundIds.uiErrorMessage);
                return false;
            }

            Util.PlaySound(SoundIds.uiInventorySwapItem);
            return true;
        }

        
        /// <summary>
        /// 是否使用网格布局组件
        /// </summary>
        public bool useGridLayoutGroup
        {
            get => gridLayoutGroup != null;
            set
            {
                if (value)
                {
                    // Reuses an existing grid but always resets it to a fixed four columns.
                    var gridLayout = this.GetOrAddComponent<GridLayoutGroup>();
                    gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    gridLayout.constraintCount = 4;
                }
                else
                {
                    // Removing the grid can switch the group to coordinate placement, since
                    // isSealchainLayout checks for any LayoutGroup.
                    DestroyImmediate(GetComponent<GridLayoutGroup>());
                }
            }
        }
        
        private GridLayoutGroup _gridLayoutGroup;
        public GridLayoutGroup gridLayoutGroup => this.GetComponent(ref _gridLayoutGroup);

        /// <summary>
        /// 每行显示的项目数
        /// </summary>
        /// <value></value>
        public int columnCount
        {
            // Reads 0 when there is no grid, and the setter then does nothing.
            get => gridLayoutGroup?.constraintCount ?? 0;
            set
            {
                if (gridLayoutGroup != null)
                {
                    gridLayoutGroup.constraintCount = value;
                }
            }
        }

        /// <summary>
        /// 布局用的padding
        /// </summary>
        /// <value></value>
        public RectOffset padding
        {
            // Null without a grid, and writes are dropped.
            get => gridLayoutGroup?.padding;
            set
            {
                if (gridLayoutGroup != null)
                {
                    gridLayoutGroup.padding = value;
                }
            }
        }

        /// <summary>
        /// 使用的分页器
        /// </summary>
        /// <value></value>
        public UIPageTurner uiPageTurner { get; set; }
        
        /// <summary>
        /// 使用的选项卡控件
        /// </summary>
        /// <value></value>
        public UITabBar uiTabBar { get; set; }
        
        /// <summary>
        /// 分类道具的方法：string 和 InventorySlot[] 是类型和对应的道具格子
        /// </summary>
        /// <value></value>
        public Func<IEnumerable<InventorySlot>, (string, InventorySlot[])[]> getGroups { get; set; }

        /// <summary>
        /// 根据传入的道具格子，获取对应的uislot
        /// </summary>
        /// <param name="coord"></param>
        /// <returns></returns>
        public UIInventorySlot GetUISlot(Vector3Int coord) => uiSlots.TryGetValue(coord);

        /// <summary>
        /// 根据坐标获取道具
        /// </summary>
        /// <returns></returns>
        public Item GetItem(Vector3Int coord)
        {
            // Reads the inventory directly, so it also answers for coordinates that are filtered,
            // hidden or on another page.
            if (!inventory.TryGetSlot(coord, out var slot)) return null;
            if (slot == null) return null;
            return slot.item;
        }

        /// <summary>
        /// 设置过滤条件，当需要过滤的时候，
        /// 则该lambda表达式返回真
        /// </summary>
        /// <value></value>
        public Func<InventorySlot, bool> filterSlot { get; set; }
        
        private LayoutGroup _layoutGroup;
        /// <summary>
        /// Any LayoutGroup counts, including the grid added by useGridLayoutGroup.
        /// </summary>
        private LayoutGroup layoutGroup => this.GetComponent(ref _layoutGroup);

        /// <summary>
        /// 是否正在使用sealchain的布局特性
        /// </summary>
        /// <value></value>
        public bool isSealchainLayout => layoutGroup == null;
        
        /// <summary>
        /// 设置为布局特性
        /// </summary>
        public void SetToSealchainLayout()
        {
            // With no LayoutGroup left, Refresh places every element by its coordinate and draws
            // the seal and talent lines.
            DestroyImmediate(layoutGroup);
        }
        
        /// <summary>
        /// Size of one cell; coordinates are multiplied by it to get local positions and layout
        /// sizes.
        /// </summary>
        private Vector3 prefabSize => uiSlotPrefab.size;

        /// <summary>
        /// 允许显示咒印格子
        /// </summary>
        /// <value></value>
        public bool allowSealSlots { get; set; }
        
        private bool _allowRefresh = true;
        /// <summary>
        /// 当道具的被刷新时。
        /// 默认即为true，当设置为false时，只有手动调用Refresh方法才会刷新道具。
        /// </summary>
        public bool allowRefresh
        {
            get => _allowRefresh;
            set
            {
                _allowRefresh = value;
                // Turning refresh back on applies at once whatever changed while it was off;
                // setting true when already true refreshes as well.
                if (value) Refresh();
            }
        }
        
        /// <summary>
        /// When true, Refresh keeps slots of every depth and sets no reference icons on seal-depth
        /// cells.
        /// </summary>
        public bool ignoreDepthCheck { get; set; }

        /// <summary>
        /// 允许连接咒印插口
        /// </summary>
        public bool allowPortConnection => isSealchainLayout && mainSlotDepth == Inventory.mainDepth;
        
        /// <summary>
        /// 当inventory改变时，刷新组
        /// </summary>
        [Button]
        public void Refresh()
        {
            // While disabled nothing is rebuilt and onRefresh is not raised.
            if (!allowRefresh) return;
            // Copied once so the mode stays fixed for the whole pass, including the element
            // callbacks.
            var isSealchainLayout = this.isSealchainLayout;
            // Emptied before the null check, so a null inventory leaves no entries and skips
            // onRefresh; the elements themselves are not removed here.
            uiSlots.Clear();
            if (inventory == null) return;

            /***************************************************************
             * 确保咒印模式的咒印格子已经初始化
             */
            if (isSealchainLayout && allowSealSlots)
            {
                // Gives each main-depth slot a seal-depth twin at the same x and y, adding only
                // missing ones, before the slot list is read below.
                inventory.GetSlots()
                    .Where(x => x.coord.z == Inventory.mainDepth)
                    .Foreach(x =>
                    {
                        var coord = x.coord.SetZ(Inventory.sealDepth);
                        if (inventory.GetSlot(coord) == null)
                        {
                            inventory.AddSlot(coord);
                        }
                    });
            }
            
            /***************************************************************
             * 初始化选择格子的坐标
             */
            if (selectedCoord == null)
            {
                // With nothing selected, the first slot of any depth becomes selected without
                // raising selection events.
                selectedCoord = inventory.GetSlots()?.FirstOrDefault()?.coord;
            }

            /***************************************************************
             * 获取需要的格子框，并且计算所有格子的边界
             */
            var slots = inventory.GetSlots()
                .Where(slot =>
                {
                    // Depth rule: a main-depth group shows seal-depth slots in seal edit mode
                    // (this needs allowSealSlots) and main-depth slots outside it; any other
                    // mainSlotDepth shows its own depth whatever the mode.
                    var isTargetDepth = false;
                    if (mainSlotDepth == Inventory.mainDepth && allowSealSlots && slot.coord.z == Inventory.sealDepth && isSealEditMode)
                    {
                        isTargetDepth = true;
                    }
                    else if (mainSlotDepth == Inventory.mainDepth && slot.coord.z == Inventory.mainDepth && !isSealEditMode)
                    {
                        isTargetDepth = true;
                    }
                    else if (mainSlotDepth != Inventory.mainDepth && slot.coord.z == mainSlotDepth)
                    {
                        isTargetDepth = true;
                    }

                    if (filterSlot != null)
                    {
                        // A slot stays only when filterSlot returns true; false drops it.
                        if (!filterSlot(slot)) return false;
                    }

                    // ignoreDepthCheck skips only the depth rule; filterSlot and the locked-item
                    // rule below still apply.
                    if (!ignoreDepthCheck)
                    {
                        if (!isTargetDepth) return false;
                    }
                    
                    // Items configured to stay hidden until unlocked are left out while locked.
                    if (slot?.item?.config?.hideItemIfNotUnlocked == true && slot?.item?.config?.isUnlocked == false)
                    {
                        return false;
                    }
                    
                    return true;
                })
                .ToList();

            // Only filled in coordinate mode; the other branch never reads it.
            var bounds = new Bounds();
            if (isSealchainLayout)
            {
                // The extremes start at opposite halves of the float range so the first slot
                // replaces both.
                Vector3 min = Vector3.one * float.MaxValue / 2, max = Vector3.one * float.MinValue / 2;
                foreach (var slot in slots)
                {
                    // An item's talentCoord takes the place of the slot coordinate, so talent
                    // items are laid out by talent position.
                    var coord = slot?.item?.talentCoord ?? (Vector3)slot.coord;
                    min = Vector3.Min(min, coord);
                    max = Vector3.Max(max, coord);
                }
                bounds = new Bounds() { min = min, max = max };
                
                var layoutElement = this.GetOrAddComponent<LayoutElement>();
                // Span in cells times cell size, plus one cell because the span counts
                // centre-to-centre distance: x from 0 to 3 with 100-wide cells gives 3 × 100 + 100
                // = 400.
                var minSize = bounds.size.Multiply(prefabSize) + prefabSize;
                layoutElement.minHeight = minSize.y;
                layoutElement.minWidth = minSize.x;

                // Bottom-left pivot while elements are placed; it returns to the centre once
                // placement is done further down.
                rectTransform.pivot = Vector2.zero;
            }
            else
            {
                if (uiTabBar != null)
                {
                    // refresh tab bar
                    (string, InventorySlot[])[] groups = getGroups?.Invoke(slots);
                    // Tabs are only updated when getGroups returns more than one group; otherwise
                    // the full list is used and the tab bar is left as it was.
                    if (groups?.Length > 1)
                    {
                        uiTabBar.tabNames = groups.Select(g => g.Item1).ToArray();
                        // Replaces the captured slots list, so paging and element creation below
                        // only see the chosen group.
                        var ArrangeSlots = new Action<int>(index =>
                        {
                            slots = groups[index].Item2.ToList();
                        });
                        // Choosing a tab returns to the first page and rebuilds; that Refresh
                        // calls getGroups again and applies the tab bar's selected index.
                        uiTabBar.onSelect = index =>
                        {
                            ArrangeSlots(index);
                            if (uiPageTurner != null) uiPageTurner.selectedIndex = 0;
                            Refresh();
                            PlayUISlotsShowAnim();
                        };
                        uiTabBar.Refresh();
                        ArrangeSlots(uiTabBar.selectedIndex);
                    }
                }
                
                if (uiPageTurner != null)
                {
                    // Pages are rounded up: 17 slots at 16 per page give 2 pages, and 0 slots give
                    // 0.
                    uiPageTurner.pageCount = Mathf.CeilToInt((float) slots.Count / itemCountPerPage);
                    // Turning a page rebuilds the whole group, which slices again by the page
                    // turner's selected index.
                    uiPageTurner.onSelect = i => 
                    {
                        Refresh();
                        PlayUISlotsShowAnim();
                    };
                    uiPageTurner.Refresh();
                    // Keeps one page: with 16 per page, page 1 holds slots 16 to 31, or only the
                    // 17th slot when there are 17.
                    slots = slots.Skip(uiPageTurner.selectedIndex * itemCountPerPage).Take(itemCountPerPage).ToList();
                }
            }

            /***************************************************************
             * 创建对应格子数量的格子框
             */
            UIUtility.RefreshElements(uiSlotPrefab, slots.Count, rectTransform, (e, i) =>
            {
                var slot = slots[i];
                var coord = slot.coord;
                var item = slot?.item;
                
                e.allowLockedAndUndiscovered = allowLockedAndUndiscovered;
                
                if (isSealchainLayout)
                {
                    // Cells are placed relative to bounds.min with depth dropped: with 100 × 100
                    // cells, bounds.min (-1, 2) and coord (1, 3) give (2, 1) × 100 = (200, 100).
                    var relativeCoord = (item?.talentCoord ?? coord) - bounds.min;
                    e.transform.localPosition = (prefabSize.Multiply(relativeCoord)).SetZ(0);
                }

                // Only the first element shows the shortcut.
                e.getShortcutInputAction = i == 0 ? getShortcutInputAction : null;
                e.allowShortcutText = allowShortcutText;
                
                // 设置点击行为
                e.onClick = () =>
                {
                    // Ignored while submit triggers this frame, during a drag, or within 0.05 s
                    // after a drop, so the release that ends a drag is not also taken as a click.
                    if (isSubmitActionTriggered) return;
                    if (isDragging || Time.unscaledTime - lastDropTime < 0.05f) return;
                    ClickItem(coord);
                };
                e.onHighlight = () =>
                {
                    // Raising onHighlightUISlot here drives the auto-select and auto-scroll
                    // listeners added in Start.
                    highlightedCoord = coord;
                    onHighlightUISlot?.Invoke(e);
                };

                e.allowPortConnection = allowPortConnection;
                // Pointer events go through the raw handler fields at call time, so handlers added
                // later in InitDragAndDrop still reach elements built earlier.
                e.onBeginDrag = d => onBeginDragItemRaw?.Invoke(e, d);
                e.onPointerDown = d => onPointerDownItemRaw?.Invoke(e, d);
                e.onPointerUp = d => onPointerUpItemRaw?.Invoke(e, d);
                e.onDrag = d => onDragItemRaw?.Invoke(e, d);
                e.onDrop = d => onDropItemRaw?.Invoke(e, d);

                e.coord = coord;
                e.selected = selectedCoord == e.coord;
                e.group = this;
                e.allowPriceText = allowPriceText;
                // Marked when the item shares the selected item's resonance id, with null matching
                // null, and always on seal-depth cells.
                e.SetResonanceActive(item?.resonanceId == selectedItem?.resonanceId || coord.z == Inventory.sealDepth);
                // Seal-depth cells show the icon of the item at the same x and y on the main depth
                // as a guide, unless the depth check is ignored.
                e.SetReferenceIcon(coord.z == Inventory.sealDepth && !ignoreDepthCheck
                    ? inventory.GetSlot(coord.SetZ(Inventory.mainDepth))?.item?.iconOrModelSprite
                    : null);
                // Old port and icon effects are cleared before the slot is set, so outlines from
                // an earlier TrySetFocus do not linger.
                e.ClearPortsEffects();
                e.ClearIconEffects();
                e.SetSlot(slot);
                // Registered by coordinate; GetUISlot, selection and dropping all look elements up
                // here.
                uiSlots[coord] = e;
            });
            // A second pass, so every element is already in uiSlots before any element refreshes
            // its ports.
            uiSlots.Foreach(kv =>
            {
                var (_, ui) = kv;
                ui?.RefreshPorts();
            });

            /***************************************************************
             * 如果用的是sealchain布局，则刷新一些sealchain专属的东西
             */
            if (isSealchainLayout)
            {
                // Back to a centred pivot after placement; focus outlines and line drawing then
                // run on the finished layout.
                rectTransform.pivot = Vector3.one * 0.5f;
                TrySetFocus(selectedItem);
                RefreshSealLines(bounds);
                RefreshTalentLines();
            }

            // Raised only when a rebuild ran to the end.
            onRefresh?.Invoke();
        }
        
        public readonly AgsAction onRefresh = new AgsAction();

        /// <summary>
        /// 获取格子选择标记文字的注入方法，返回真时使用其结果
        /// </summary>
        public delegate bool InjectGetSlotSelectionMarkTextDelegate(UIInventorySlot uiSlot, out string result);

        /// <summary>
        /// 注入的格子选择标记文字获取方法
        /// </summary>
        public InjectGetSlotSelectionMarkTextDelegate injectGetSlotSelectionMarkText { get; set; }

        /// <summary>
        /// 获取格子上应当显示的文字选择标记
        /// </summary>
        /// <param name="uiSlot"></param>
        /// <returns></returns>
        public string GetSlotSelectionMarkText(UIInventorySlot uiSlot)
        {
            // No mark while the drag copy is visible.
            if (draggingUIItem?.gameObject.activeSelf == true) return null;
            // An injected provider wins whenever it returns true, even with a null result.
            if (injectGetSlotSelectionMarkText != null && injectGetSlotSelectionMarkText(uiSlot, out var result))
            {
                return result;
            }
            return GetTutorialText(uiSlot);
        }

        /// <summary>
        /// 获取和设置允许使用教学提示
        /// </summary>
        public bool allowTutorial { get; set; }
        
        /// <summary>
        /// 教学文本
        /// </summary>
        /// <returns></returns>
        private string GetTutorialText(UIInventorySlot uiSlot)
        {
            // Checks run in order and the first matching case decides: seal-depth selection, an
            // empty cell under a seal, then the item hints for main or backpack depth.
            if (!allowTutorial) return null;
            if (selectedCoord?.z == Inventory.sealDepth) return GetSealTutorialText(uiSlot);
            // An empty cell whose selected x and y are covered by a seal only gets the mode-switch
            // hint.
            if (uiSlot?.item == null && selectedCoord.HasValue && GetSealSlot(selectedCoord.Value.SetZ(Inventory.sealDepth)) != null) return GetSwitchSealModeTutorialText();
            if (uiSlot?.item == null) return null;
            // Item hints are only given while the selection is on the main or backpack depth.
            if (selectedCoord?.z != Inventory.mainDepth && selectedCoord?.z != Inventory.backpackInventoryDepth) return null;
            var sb = new StringBuilder();
            void AppendText(string text)
            {
                // Puts each new hint on its own line.
                if (sb.Length > 0) sb.AppendLine();
                sb.Append(text);
            }

            var item = uiSlot?.item;
            var inputManager = Util.inputManager;
            
            // 道具基本操作教程
            if (inputManager.lastInputDeviceIsGamepadOrKeyboard)
            {
                // Long-press dragging is only mentioned for gamepad or keyboard input.
                AppendText(LocalizationUtil.Localize("长按拖动"));
            }
            if (item?.GetOpenedPorts()?.Any() == true) // 如果存在启用的端口
            {
                AppendText(GetRotatePortsTutorialText());
            }

            // The mode-switch hint needs at least one seal in this inventory and an item with
            // opened ports.
            if (inventory?.GetItemCount(ConfigIds.type_Seal) > 0 && item.GetOpenedPorts()?.Any() == true)
            {
                AppendText(GetSwitchSealModeTutorialText());
            }

            // 是否可链接下层容器道具展示共振
            if (item?.parent?.resonanceId != item?.resonanceId)
            {
                // Looks for another main-depth item of a connectable type that shares this item's
                // non-null resonance id and does not already have this item in its chain of self
                // and parents.
                var slotItemToLink = item?.ownerInventory?.GetSlots()?.FirstOrDefault(x => x.coord.z == Inventory.mainDepth && item?.CheckTypeForConnection(x?.item) == true && x.item != item && item?.resonanceId != null && x?.item?.resonanceId == item?.resonanceId && x?.item?.selfAndParents?.Contains(item) == false);
                if (slotItemToLink != null) AppendText(LocalizationUtil.Localize("可链接到{0}产生{1}共鸣").TryFormat(slotItemToLink?.item?.iconRichTextAndDisplayName, item?.resonanceConfig?.iconRichTextAndDisplayName));    
            }

            // 是否可合成
            if (item?.FindItemToForge() != null) AppendText(LocalizationUtil.Localize("{0}合成").TryFormat(inputManager.GetBindingIconRichText(inputManager.func3Action)));
            
            // Can be an empty string rather than null when none of the hints applies.
            return sb.ToString();
        }

        public string GetRotatePortsTutorialText()
        {
            var inputManager = Util.inputManager;
            // Keyboard, gamepad and mouse users see the previous and next page bindings; any other
            // device gets the double-click hint.
            if (inputManager.lastInputDeviceIsGamepadOrKeyboard || inputManager.lastInputDeviceIsMouse)
            {
                return LocalizationUtil.Localize("{0}或{1}旋转接口").TryFormat(inputManager.GetBindingIconRichText(inputManager.prevPageAction), inputManager.GetBindingIconRichText(inputManager.nextPageAction));
            }
            return LocalizationUtil.Localize("双击旋转接口");
        }
        
        public string GetSwitchSealModeTutorialText()
        {
            return LocalizationUtil.Localize("按{0}切换模式").TryFormat(Util.inputManager.GetBindingIconRichText(Util.inputManager.func4Action));
        }
        
        private string GetSealTutorialText(UIInventorySlot uiSlot)
        {
            var sb = new StringBuilder();
            void AppendText(string text)
            {
                if (sb.Length > 0) sb.AppendLine();
                sb.Append(text);
            }
            // A null coordinate falls back to (0, 0, 0); an empty cell under a seal in edit mode
            // is redirected to the seal's slot.
            TryNavSlotForSeal(uiSlot.coord.GetValueOrDefault(), out var sealSlotCoord, out var _);
            uiSlot = GetUISlot(sealSlotCoord);
            // Without an item at the resulting cell there is no seal hint.
            if (uiSlot?.item == null) return null;

            AppendText(GetSwitchSealModeTutorialText());
            // Asks for items to be arranged in the seal's shape, shown by its icon.
            AppendText(LocalizationUtil.Localize("请将道具摆放成{0}形状").TryFormat(uiSlot?.item?.iconRichText));

            return sb.ToString();
        }

        /// <summary>
        /// 格子框按照一定的顺序展现动画
        /// </summary>
        /// <param name="slots"></param>
        public void PlayUISlotsShowAnim(IEnumerable<UIInventorySlot> slots = null)
        {
            // Defaults to every current element, in the dictionary's enumeration order; the
            // position in the sequence is passed as the animation index.
            slots ??= uiSlots.Values;
            // 按特定顺序展示动画
            slots?.Foreach((s, i) =>
            {
                s?.PlayShowAnim(i);
            });               
        }

        /// <summary>
        /// 高亮显示与选中道具相关的道具
        /// </summary>
        /// <param name="item"></param>
        private void TrySetFocus(Item item)
        {
            // Outlines the selected item's chain: each item gets a port outline pointing at the
            // next one, and the last has no successor. For [A, B, C], A points toward B and B
            // toward C.
            var itemFocusOrder = item?.selfAndParents;
            int i = 0, n = (itemFocusOrder?.Count ?? 0) - 1;
            for (; i < n; i++)
            {
                var itemInFocus = itemFocusOrder[i];
                if (itemInFocus != null)
                {
                    // If the next entry is null the lifted subtraction yields null and the
                    // direction falls back to zero.
                    var lineDir = itemFocusOrder[i+1]?.coord - itemInFocus?.coord ?? default;
                    GetUISlot(itemInFocus.coord)?.SetPortOutline(lineDir, 1f, Color.white);
                }                    
            }

            // Incoming enchant sources are rated against this item's equip info; outgoing targets
            // are rated by this item against each source's equip info.
            var thisEquipInfo = item?.GetEquipInfo();
            (item?.enchantFromItems)?.Foreach(x => DrawFri(x?.sourceItem, x?.sourceItem?.GetEnchantingFriendliness(thisEquipInfo) ?? 0));
            (item?.enchantToItems)?.Foreach(x => DrawFri(x?.targetItem, item.GetEnchantingFriendliness(x?.sourceItem?.GetEquipInfo())));
            void DrawFri(Item otherItem, int fri)
            {
                // Seals on either side and zero friendliness draw nothing.
                if (otherItem?.config?.isSeal == true) return;
                if (item?.config?.isSeal == true) return;
                if (fri == 0) return;
                // Negative friendliness dims to 0.5 in red; positive brightens to 1.5 with the
                // default outline colour.
                var color = fri >= 0 ? (Color?)null : Color.red;
                var brightness = fri < 0 ? 0.5f : 1.5f;
                SetItemOutline(otherItem, brightness, color);
            }
        }
        
        /// <summary>
        /// 设置该格子的道具描边
        /// </summary>
        /// <param name="otherItem"></param>
        private void SetItemOutline(Item otherItem, float brightness = 1.5f,  Color? color = null) 
        {
            if (otherItem == null) return;
            // Items without a shown element are skipped.
            var ui = GetUISlot(otherItem.coord);
            ui?.SetIconOutline(1f, color);
            if (ui == null) return;
            ui.SetIconBrightness(brightness);
        }
        
        /// <summary>
        /// 是否允许拖出组
        /// </summary>
        /// <value></value>
        public bool allowDragOutGroup { get; set; }

        /// <summary>
        /// 获取当前是否正拖动着组里的道具
        /// </summary>
        public bool isDragging => draggingUIItem?.gameObject.activeSelf == true;

        /// <summary>
        /// 最近一次执行放手动作的时间
        /// </summary>
        public float lastDropTime { get; private set; }
        
        /// <summary>
        /// 初始化拖放操作
        /// </summary>
        private void InitDragAndDrop()
        {
            // Without a drag copy none of the handlers and no per-frame UpdateDrag are registered.
            if (draggingUIItem == null) return;
            
            draggingUIItem.SetActive(false);
            draggingUIItem.allowSlotBg = false;
            draggingUIItem.SetResonanceActive(true);
            // The copy takes no raycasts, so pointer hits and the pointer-up raycast below find
            // the slots underneath it.
            draggingUIItem.GetComponentsInChildren<Graphic>(true).Foreach(x => x.raycastTarget = false);
            
            onBeginDragItemRaw += (s, e) =>
            {
                // A drag begun on an empty cell under a seal, in seal edit mode, drags the seal
                // and remembers the offset from the grabbed cell to the seal's slot.
                TryNavSlotForSeal(s.coord.Value, out var coord, out var offset);
                Drag(GetUISlot(coord), offset);
            };
            // Runs every frame under the key UpdateDrag for submit-driven dragging.
            this.SetUpdater("UpdateDrag", UpdateDrag);
            onDragItemRaw += (uiSlot, e) =>
            {
                if (!allowDragAndDrop) return;
                // The copy follows the pointer only while visible.
                if (draggingUIItem.gameObject.activeSelf)
                {
                    draggingUIItem.content.SetPosition(Util.inputManager.GetMouseWorldPosition(canvas));
                }
            };

            onDropItemRaw += (uiSlot, e) =>
            {
                // Both onDrop and pointer-up call Drop; when both reach the same group, the second
                // finds the copy hidden, fails CanDrop and only refreshes the inventory.
                Drop(uiSlot);
            };
            onPointerDownItemRaw += (s, e) =>
            {
            };
            onPointerUpItemRaw += (s, e) =>
            {
                // The frontmost hit under the pointer decides the target; the group comes from its
                // parents or, failing that, its children, and that group performs the drop, so
                // drops across groups go through the target's Drop.
                var raycast = EventSystem.current?.RaycastAll(Util.inputManager.mousePosition)?.FirstOrDefault();
                var data = raycast?.gameObject;
                var trySlot = data?.GetComponentInParent<UIInventorySlot>();
                var tryGroup = data?.GetComponentInParent<UIInventorySlotGroup>();
                if (tryGroup == null) tryGroup = data?.GetComponentInChildren<UIInventorySlotGroup>();
                if (tryGroup != null)
                {
                    tryGroup.Drop(trySlot);
                }
                else
                {
                    // With no group under the pointer this group drops onto the hit slot, or onto
                    // null.
                    Drop(trySlot);
                }
            };
        }
        
        /// <summary>
        /// 拖动道具时，自动滚动列表
        /// </summary>
        private void AutoScrollOnDragging()
        {
            // Runs only while a key is held or navigation was just performed, the copy is visible,
            // something is highlighted and a scroll view exists.
            if (!anyKeyHoldOrNavButtonDown) return;
            if (draggingUIItem?.gameObject.activeSelf != true) return;
            if (highlightedCoord == null) return;
            if (!scrollRect) return;
                        
            var viewportRect = scrollRect.viewport.GetActualRect();
            // Only the group the drag started in scrolls.
            if (draggingUIItem?.draggingSourceUIItem?.group != this) return;
            
            var dragUIItemContentCenter = draggingUIItem.content.GetActualRect().center;
            // The copy's centre triggers scrolling within this distance of a viewport edge or past
            // it.
            float triggerMargin = 1;
            
            bool trigUp = dragUIItemContentCenter.y > viewportRect.yMax - triggerMargin;
            bool trigDown = dragUIItemContentCenter.y < viewportRect.yMin + triggerMargin;
            
            bool trigLeft = dragUIItemContentCenter.x < viewportRect.xMin + triggerMargin;
            bool trigRight = dragUIItemContentCenter.x > viewportRect.xMax - triggerMargin;
                        
            if (!trigUp && !trigDown && !trigLeft && !trigRight) return;
            
            var toScrollOffset = dragUIItemContentCenter - viewportRect.center;
            // Adds 2% of the offset from the viewport centre: an offset of (0, 3) moves the
            // normalized position by (0, 0.06), eased by ScrollTo.
            ScrollTo(scrollRect.normalizedPosition + toScrollOffset * 0.02f);
        }
        
        /// <summary>
        /// 每帧执行的拖动更新
        /// </summary>
        private void UpdateDrag()
        {
            if (!allowDragAndDrop) return;
            
            // The slot the event system currently has selected, which is the target of gamepad and
            // keyboard dragging.
            var sel = EventSystem.current?.currentSelectedGameObject?.GetComponent<UIInventorySlot>();
            
            // 拖动中不能选中组外的格子
            if (isDragging)
            {
                // While dragging a copy from this inventory without allowDragOutGroup, selection
                // is kept inside the group: the last in-group slot is remembered and reselected
                // when navigation leaves or clears the selection.
                if (draggingUIItem.draggingSourceUIItem?.group?.inventory == inventory && !allowDragOutGroup)
                {
                    if (sel != null) 
                    {
                        if (sel.group?.inventory == inventory)
                        {
                            lastDraggingSelectedSlot = sel;
                        }
                        else
                        {
                            SelectLast();
                        }
                    }
                    else
                    {
                        SelectLast();
                    }
                }
            }
            
            // 手柄拖拽
            if (isSubmitActionTriggered && sel != null)
            {
                if (sel?.inventory == inventory)
                {
                    // Submit on a slot acts as a click without refresh, so seal redirection and
                    // double-press rotation apply, and then drags the redirected slot unless the
                    // click rotated ports.
                    ClickItem(sel.coord.Value, out var newCoord, out var offset, out var rotated, false);
                    if (!rotated)
                    {
                        Drag(GetUISlot(newCoord), offset);                        
                    }
                    // Layout is brought up to date so the slot rectangle read next is current when
                    // the copy is placed.
                    Canvas.ForceUpdateCanvases();
                    var pos = sel.rectTransform.GetActualRect().center;
                    draggingUIItem.content.SetPosition(pos);
                }
            }
            // Releasing submit drops onto the selected slot through that slot's group; with
            // nothing selected, a drag from this inventory is cancelled.
            if (Util.inputManager.uiSubmitAction.WasReleasedThisFrame())
            {
                if (sel?.group?.inventory == inventory)
                {
                    sel.group.Drop(sel);
                }
                else if (draggingUIItem?.draggingSourceUIItem?.inventory == inventory && sel == null)
                {
                    CancelDrag();
                }
            }
            if (Util.inputManager.uiSubmitAction.phase == InputActionPhase.Performed && isDragging && sel != null)
            {
                // While submit is held, the copy eases toward a point 0.2 above the selected
                // slot's centre, closing unscaledDeltaTime times 20 of the gap per frame, but not
                // within 0.1 s after a click.
                if (sel.group?.inventory == inventory && Time.unscaledTime - lastClickTime > 0.1f)
                {
                    var newPos = Vector2.Lerp(draggingUIItem.content.position, sel.rectTransform.GetActualRect().center + Vector2.up * 0.2f, Time.unscaledDeltaTime * 20f);
                    draggingUIItem.content.SetPosition(newPos);
                }
            }
            // Drives AutoScrollOnDragging.
            onUpdateDrag?.Invoke();
            
            void SelectLast()
            {
                // Also replaces the local selection so the submit checks later this frame use the
                // restored slot.
                sel = lastDraggingSelectedSlot;
                if (sel != null) EventSystem.current?.SetSelectedGameObject(sel.gameObject);
            }
        }

        /// <summary>
        /// 取消拖动物品
        /// </summary>
        public void CancelDrag()
        {
            // Hides the copy and refreshes the source element, whose content Drag hid.
            draggingUIItem.SetActive(false);
            draggingUIItem?.draggingSourceUIItem?.Refresh();
        }

        /// <summary>
        /// 上一次被选中的ui物品格子
        /// </summary>
        private UIInventorySlot lastDraggingSelectedSlot;
        
        /// <summary>
        /// 开始执行拖动事件
        /// </summary>
        public void Drag(UIInventorySlot uiItem, Vector3Int offset = default)
        {
            if (!allowDragAndDrop) return;
            // Empty slots cannot be dragged.
            if (uiItem?.item == null) return;
                        
            // The source shows empty while its item rides on the copy.
            uiItem.SetActiveContent(false);
            draggingUIItem.coord = uiItem.coord;
            draggingUIItem.draggingSourceUIItem = uiItem;
            // Drop adds this offset in x and y to the drop cell, so a seal grabbed by another cell
            // lands in the same relation to the pointer.
            draggingUIItem.draggingOffset = offset;
            draggingUIItem.SetSlot(uiItem.slot);
            draggingUIItem.RefreshPorts();
            // Starts exactly over the source before following the pointer or the selection.
            draggingUIItem.transform.position = uiItem.transform.position;

            draggingUIItem.SetActive(true);
            draggingUIItem.priceText.SetActive(allowDraggingItemPriceText);
        }
        
        /// <summary>
        /// 判断状态是否允许放手
        /// </summary>
        /// <returns></returns>
        private bool CanDrop()
        {
            // Needs dragging enabled, a visible copy and a recorded source.
            if (!allowDragAndDrop) return false;
            if (!draggingUIItem.gameObject.activeSelf) return false;
            if (draggingUIItem?.draggingSourceUIItem == null) return false;
            return true;
        }
        
        /// <summary>
        /// 将拖动中的道具放到目标格子上
        /// </summary>
        /// <param name="dropUIItem"></param>
        public async void Drop(UIInventorySlot dropUIItem)
        {
            // Read before any state changes, since the copy is hidden next.
            var uiItem = draggingUIItem?.draggingSourceUIItem;
            if (!CanDrop())
            {
                // A Drop that cannot proceed still hides the copy and refreshes the inventory so
                // the source is redrawn.
                draggingUIItem.SetActive(false);
                inventory?.Refresh();
                return;
            }

            // Hidden before the first await, so a second Drop arriving meanwhile fails CanDrop.
            draggingUIItem.SetActive(false);

            var coord = dropUIItem?.coord;
            if (uiItem?.item?.IsType(ConfigIds.type_Seal) == true)
            {
                // A seal dropped onto a main-depth cell moves to the seal depth at the same x and
                // y, switching seal edit mode on first: (2, 1, main) becomes (2, 1, seal).
                if (coord?.z == Inventory.mainDepth)
                {
                    if (!isSealEditMode) SetIsSealEditModeWithMessage(true);
                    coord = coord.Value.SetZ(Inventory.sealDepth);
                    dropUIItem = GetUISlot(coord.Value) ?? dropUIItem;
                }
            }

            var destCoord = coord;
            if (coord != null)
            {
                // Applies the drag offset in x and y: a seal grabbed at (3, 2) with its slot at
                // (1, 1) has offset (-2, -1), so a drop on (5, 4) targets (3, 3).
                destCoord = coord.Value + draggingUIItem.draggingOffset.SetZ(0);
                
                // Falls back to the cell under the pointer when the shifted cell has no element.
                dropUIItem = GetUISlot(destCoord.Value) ?? dropUIItem;
            }
            // 目标格子不存在时，尝试在拖动源所在的深度查找
            if (dropUIItem == null) 
            {
                // Still nothing: try the same x and y at the source's depth.
                destCoord = coord?.SetZ(uiItem.coord.Value.z);
                if (destCoord != null)
                {
                    dropUIItem = GetUISlot(destCoord.Value);
                }
            }

            // Captured before anything moves, for the fly animation below.
            var flyFromPosition = dropUIItem?.content.position;
            
            var handled = false;
            
            // Reads the items from the inventories, not from the elements; a non-swap menu choice
            // ends handling here.
            if (allowDragAndDropToUseItem && (await TryDragAndDropToUseItem(GetRealItem(uiItem), GetRealItem(dropUIItem))))
            {
                handled = true;
            }

            if (!handled && allowSwapItem)
            {
                if (TrySwapItem(uiItem, dropUIItem))
                {
                    handled = true;
                }
            }

            // performDropItem is called whatever happened before, and can also mark the drop
            // handled.
            if (performDropItem?.Invoke(uiItem, dropUIItem) == true)
            {
                handled = true;
            }
            
            if (!handled)
            {
                // Unhandled drops redraw the source and rebuild this group so the item shows where
                // it was.
                uiItem?.Refresh();
                Refresh();
            }
            else
            {
                // 仅同容器的对换有动画
                if (uiItem?.group?.inventory == this?.inventory)
                {
                    // Only same-inventory, same-depth drops animate: the source flies in from the
                    // target's old position and the target from the copy's position.
                    if (uiItem?.coord?.z == dropUIItem?.coord?.z)
                    {
                        uiItem?.FlyFrom(flyFromPosition);
                        dropUIItem?.FlyFrom(draggingUIItem.content.position);
                    }
                }
            }

            // After a possible rebuild the element at the destination is looked up again; it may
            // now be null.
            if (destCoord != null)
            {
                // 获取较新的uiitem
                dropUIItem = GetUISlot(destCoord.Value);
            }
            // When the destination differs from the selection it becomes highlighted, selected in
            // the event system and selected here, which refreshes the inventory.
            if (selectedCoord != dropUIItem?.coord)
            {
                Vector3Int? newSelected = dropUIItem?.coord;
                if (newSelected != null && GetUISlot(newSelected.Value)?.item == null) newSelected = dropUIItem?.coord;
                highlightedCoord = newSelected;
                if (newSelected != null)
                {
                    Util.SetSelectedUI(GetUISlot(newSelected.Value).gameObject);
                }
                SelectItem(newSelected);
            }
            
            // Read by element clicks, which ignore the next 0.05 s.
            lastDropTime = Time.unscaledTime;
        }

        /// <summary>
        /// 获取格子上实际存放的道具
        /// </summary>
        /// <returns></returns>
        private Item GetRealItem(UIInventorySlot uiSlot)
        {
            // Uses the element's own inventory, which may belong to another group.
            if (uiSlot?.coord == null) return null;
            InventorySlot slot = null;
            if (uiSlot?.inventory?.slots?.TryGetValue(uiSlot.coord.Value, out slot) != true) return null;
            if (slot == null) return null;
            return slot.item;
        }

        /// <summary>
        /// 道具是否允许被交换，空格子总是允许
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        internal static bool IsSwappable(Item item)
        {
            // Empty slots always count as swappable.
            return item == null || item.allowSwap;
        }

        /// <summary>
        /// 执行丢弃时调用的方法
        /// </summary>
        /// <value></value>
        public Func<UIInventorySlot, UIInventorySlot, bool> performDropItem { get; set; }

        /// <summary>
        /// 是否处于咒印模式
        /// </summary>
        /// <value></value>
        public bool isSealEditMode { get; private set; }

        /// <summary>
        /// 通知玩家咒印选择模式已开启/关闭
        /// </summary>
        /// <param name="v"></param>
        public void SetIsSealEditModeWithMessage(bool v)
        {
            // Does nothing without seal slots or when the mode is unchanged.
            if (!allowSealSlots) return;
            if (isSealEditMode == v) return;
            isSealEditMode = v;
            var state = isSealEditMode
                ? ValueExtension.AddRichTagSpriteName(BuiltinSpriteIds.ui_toggleCheckmark) + LocalizationUtil.Localize("已开启")
                : ValueExtension.AddRichTagSpriteName(BuiltinSpriteIds.ui_toggleCrossmark) + LocalizationUtil.Localize("已关闭");
            Util.OpenUIMessageStrip(LocalizationUtil.Localize("咒印选择模式：{0}").TryFormat(state), 0.5f);
            
            // Rebuilds first so the depth rule shows the new depth, then reselects the same x and
            // y on it without an inventory refresh: (2, 1, main) becomes (2, 1, seal).
            Refresh();
            
            SelectItem(selectedCoord?.SetZ(v ? Inventory.sealDepth : Inventory.mainDepth), false);
            
            // Listeners hear of the new mode only after the group has rebuilt and reselected.
            onSetSealEditMode.Invoke(v);
        }

        public readonly AgsAction<bool> onSetSealEditMode = new AgsAction<bool>();
        
        /// <summary>
        /// 在进行咒印相关操作的时候，重定向到对应的咒印格子上
        /// </summary>
        /// <param name="coord"></param>
        private bool TryNavSlotForSeal(Vector3Int coord, out Vector3Int result, out Vector3Int offset)
        {
            // By default the coordinate is returned unchanged with a zero offset.
            offset = default;
            result = coord;
            
            // Redirection needs coordinate placement, a cell without an element or item, a
            // covering seal and seal edit mode.
            if (!isSealchainLayout) return false;
            if (GetUISlot(coord)?.item != null) return false;
            
            var sealSlot = GetSealSlot(coord);
            if (sealSlot != null && isSealEditMode)
            {
                result = sealSlot.coord;
                // Offset from the clicked cell to the seal's slot, depth included; Drop later
                // keeps only x and y.
                offset = result - coord;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 获取该坐标的咒印格子
        /// </summary>
        /// <param name="coord"></param>
        /// <returns></returns>
        private InventorySlot GetSealSlot(Vector3Int coord)
        {
            // First slot, at any depth, holding a seal whose map has an entry for the x and y
            // offset from that slot to coord: a seal at (1, 1) with a key (2, 1) covers (3, 2).
            return inventory.GetSlots().FirstOrDefault(x => x?.item?.IsType(ConfigIds.type_Seal) == true && x?.item?.config?.sealMap?.itemCoordToConnectionsDict?.ContainsKey((coord - x.coord).ToVector2Int()) == true);
        }

        /// <summary>
        /// 刷新当前容器的咒印端口链接线
        /// </summary>
        private void RefreshSealLines(Bounds bounds)
        {
            // Drawn only with coordinate placement in a main-depth group.
            if (!allowPortConnection)
            {
                return;
            }
            // The drawing is postponed to the end of the frame.
            Util.app.StartWaitForEndOfFrame(() =>
            {
                if (freeLinePrefab == null)
                {
                    return;
                }
                // The line prefab's width serves as the size of one cell.
                var pixelsPerUnit = freeLinePrefab.rectTransform.sizeDelta.x;
                Vector3 ToLocalCoord(Vector3Int coord)
                {
                    // Cell centre relative to bounds.min: with bounds.min (0, 0) and width 100,
                    // cell (2, 1) maps to (250, 150).
                    return ((Vector3)coord - (Vector3)bounds.min + new Vector3(0.5f, 0.5f, 0)) * pixelsPerUnit;
                }
                // One ray per connection of every cell each seal covers, tagged with whether that
                // seal's item is the current selection.
                var rays = inventory.GetSlots().Where(x => x?.item?.IsType(ConfigIds.type_Seal) == true)
                    .SelectManyOrEmpty(x => x?.item?.config?.sealMap?.itemCoordToConnectionsDict?.Select(kv => (coord: x.coord + kv.Key.ToVector3Int(), connections: kv.Value, slot: x))
                    .SelectMany(t => t.connections.Select(c => (t.coord, c, t.slot, selected: selectedItem == t.slot?.item))))
                .ToList();
                UIUtility.RefreshElements(freeLinePrefab, rays.Count, freeLineGroup, (e, i) =>
                {
                    var (coord, c, _, selected) = rays[i];
                    e.transform.localPosition = ToLocalCoord(coord).SetZ(0);
                    // Each line runs from the cell centre along the connection direction, scaled
                    // by the cell size.
                    e.Points = new Vector2[] { Vector2.zero, c.ToVector2() * pixelsPerUnit };
                    e.sprite = Util.assetManager.Sprite.Get(BuiltinSpriteIds.ui_sealLine);
                    // The selected seal's lines and points glow; the others get no emission.
                    e.GetOrAddComponent<UIImageEx>()?.SetEmissionColor(selected ? Color.white * 0.5f : Color.clear);
                });
                UIUtility.RefreshElements(freeLinePointPrefab, rays.Count, freeLinePointGroup, (e, i) =>
                {
                    var (coord, _, _, selected) = rays[i];
                    e.transform.localPosition = ToLocalCoord(coord).SetZ(0);
                    // A full-size point with the slot sprite where a main-depth slot exists at
                    // that x and y, half size otherwise.
                    var isDepth0 = inventory.GetSlot(coord.SetZ(Inventory.mainDepth)) != null;
                    e.transform.localScale = isDepth0 ? Vector3.one : Vector3.one * 0.5f;
                    e.sprite = Util.assetManager.Sprite.Get(isDepth0 ? BuiltinSpriteIds.ui_sealPointHasSlot : BuiltinSpriteIds.ui_sealPoint);
                    e.GetOrAddComponent<UIImageEx>()?.SetEmissionColor(selected ? Color.white * 0.5f : Color.clear);
                });
            });
        }

        /// <summary>
        /// 获取自由线的容器
        /// </summary>
        /// <value></value>
        public RectTransform freeLineGroup => this.FindChild(ref _freeLineGroup, true);
        private RectTransform _freeLineGroup;

        /// <summary>
        /// 获取自由线的预制体
        /// </summary>
        /// <value></value>
        public UILineRenderer freeLinePrefab => this.FindChildOrAddComponent(ref _freeLinePrefab, true);
        private UILineRenderer _freeLinePrefab;

        /// <summary>
        /// 获取自由线端点的容器
        /// </summary>
        /// <value></value>
        public RectTransform freeLinePointGroup => this.FindChild(ref _freeLinePointGroup, true);
        private RectTransform _freeLinePointGroup;

        /// <summary>
        /// 获取自由线端点的预制体
        /// </summary>
        /// <value></value>
        public Image freeLinePointPrefab => this.FindChildOrAddComponent(ref _freeLinePointPrefab, true);
        private Image _freeLinePointPrefab;

        /// <summary>
        /// 允许天赋线
        /// </summary>
        /// <value></value>
        public bool allowTalentLine { get; set; }

        /// <summary>
        /// 重新渲染天赋线
        /// </summary>
        private void RefreshTalentLines()
        {
            if (!allowTalentLine)
            {
                return;
            }
            Util.app.StartWaitForEndOfFrame(() =>
            {
                // One line per currently built element whose item has a talent parent with a
                // talent position.
                var freeLines = uiSlots.Where(x => x.Value?.item?.talentParent?.talentCoord != null).Select(x => (x.Value, x.Value?.item?.talentParent)).ToList();
                var activatedUILines = new List<UILineRenderer>();
                UIUtility.RefreshElements(freeLinePrefab, freeLines.Count, freeLineGroup, (e, i) =>
                {
                    var (uiSlot, talentParent) = freeLines[i];
                    // Starts from the item's talentCoord, or the element coordinate if it has
                    // none, while the line itself is anchored at the element's content position.
                    Vector3 coord1 = uiSlot?.item?.talentCoord ?? (Vector3)uiSlot.coord.Value;
                    Vector3 coord2 = talentParent.talentCoord.Value;
                    var dir = coord2 - coord1;
                    e.rectTransform.position = uiSlot.content.position;
                    
                    var pixelsPerUnit = freeLinePrefab.rectTransform.sizeDelta.x;
                    // Direction in cells times cell width: a child at (2, 3) and a parent at (2,
                    // 1) give (0, -2) and, with width 100, (0, -200).
                    var localDir = dir * pixelsPerUnit;
                    
                    e.Points = new Vector2[] { Vector2.zero, (Vector2)localDir };


                    // A line is active when the item has talent levels, is at level 1 or more and
                    // is unlocked; active lines are white, the others gray.
                    if (uiSlot?.item?.maxTalentLevel > 0 && uiSlot?.item?.talentLevel >= 1 && uiSlot?.item?.isUnlocked == true)
                    {
                        e.color = Color.white;
                        activatedUILines.Add(e);
                    }
                    else
                    {
                        e.color = Color.gray;
                    }

                    e.sprite = Util.assetManager.Sprite.Get(BuiltinSpriteIds.ui_talentLine);
                });
                // Active lines move to the end of the sibling order so they draw above the gray
                // ones.
                activatedUILines.Foreach(c => c.transform.SetAsLastSibling());
            });
        }
    }
}
