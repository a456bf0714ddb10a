/*
 * Drives an inventory screen made of two scroll lists, each holding a slot group, which can show
 * the same Inventory side by side. Child components are found lazily through ref-cached fields,
 * and most settings are written to both groups at once. Awake routes both groups' selection,
 * highlight and drop events into the panel's own callbacks and remembers the last selected slot.
 * Update then uses that slot for rotate and forge input. Refresh rebuilds the toolbar and icon
 * buttons, then raises onRefresh; the first list's own refresh event also triggers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#nullable enable
namespace GameCore
{
    public class UIInventoryPanel : AgsBehaviour
    {
        /// <summary>
        /// Backing cache for scrollRect; the helper resolves the child on first access and reuses
        /// it afterwards.
        /// </summary>
        UIInventoryScrollRect? _scrollRect;

        UIInventoryScrollRect? _backpackScrollRect;

        public UIInventoryScrollRect scrollRect =>
            this.FindChildOrAddComponent(ref _scrollRect);

        public UIInventoryScrollRect secondScrollRect =>
            this.FindChildOrAddComponent(ref _backpackScrollRect);

        public UIInventorySlotGroup? uiInventoryItemGroup => scrollRect?.uiInventoryItemGroup;

        public UIInventorySlotGroup? uiSecondInventoryItemGroup =>
            secondScrollRect?.uiInventoryItemGroup;

        UIInventorySlot? _draggingUIItem;

        public UIInventorySlot draggingUIItem =>
            this.FindChildOrAddComponent(ref _draggingUIItem);

        RectTransform? _toolbarButtonPanel;

        public RectTransform toolbarButtonPanel =>
            this.FindChild(ref _toolbarButtonPanel);

        RectTransform? _toolbarButtonGroup;

        public RectTransform toolbarButtonGroup =>
            toolbarButtonPanel.FindChild(ref _toolbarButtonGroup);

        Button? _buttonPrefab;

        public Button toolbarButtonPrefab =>
            toolbarButtonGroup.FindChild(ref _buttonPrefab);

        Canvas? _canvas = null;

        public Canvas? canvas => this.GetComponentInParent(ref _canvas);

        TMP_Text? _titleText;

        public TMP_Text? titleText =>
            this.FindChild(ref _titleText);

        TMP_Text? _infoText;

        public TMP_Text? infoText =>
            this.FindChild(ref _infoText);

        /// <summary>
        /// The getter reads only the first group, while the setter writes both groups, so the two
        /// can differ only if a group is changed directly.
        /// </summary>
        public bool allowDragAndDrop
        {
            get => uiInventoryItemGroup?.allowDragAndDrop ?? false;
            set
            {
                uiInventoryItemGroup.allowDragAndDrop = value;
                uiSecondInventoryItemGroup.allowDragAndDrop = value;
            }
        }

        public bool allowTutorial
        {
            get => uiInventoryItemGroup?.allowTutorial ?? false;
            set
            {
                uiInventoryItemGroup.allowTutorial = value;
                uiSecondInventoryItemGroup.allowTutorial = value;
            }
        }

        public UIInventorySlotGroup.InjectGetSlotSelectionMarkTextDelegate?
            injectGetSlotSelectionMarkText
        {
            get => uiInventoryItemGroup?.injectGetSlotSelectionMarkText;
            set
            {
                uiInventoryItemGroup.injectGetSlotSelectionMarkText = value;
                uiSecondInventoryItemGroup.injectGetSlotSelectionMarkText = value;
            }
        }

        public Func<UnityEngine.InputSystem.InputAction>? getShortcutInputAction
        {
            get => uiInventoryItemGroup?.getShortcutInputAction;
            set
            {
                uiInventoryItemGroup.getShortcutInputAction = value;
                uiSecondInventoryItemGroup.getShortcutInputAction = value;
            }
        }

        /// <summary>
        /// Fired for selections in either group, after selectedUISlot has been updated.
        /// </summary>
        public Action<UIInventorySlot>? onSelectedUISlot
        {
            get; set;
        }

        public Action<UIInventorySlot>? onHighlightUISlot
        {
            get; set;
        }

        //用于处理item dropped时的情况，返回true表示已处理
        public Func<UIInventorySlot, UIInventorySlot, bool>? performDropItem { get; set; }

        /// <summary>
        /// Turning this on shows the second list and its refresh, shows both titles and narrows the
        /// first list. Its left anchor moves to the second list's right anchor, so if the second
        /// list's anchorMax.x is 0.4, the first list starts at x 0.4. Turning it off resets
        /// anchorMin.x to 0 so the first list fills the width. Content is left-pivoted when split
        /// and centred when alone.
        /// </summary>
        public bool allowSecondInventory
        {
            get => secondScrollRect?.GetActiveSelf() ?? false;
            set
            {
                secondScrollRect?.SetActive(value);

                secondScrollRect?.With(x =>
                {
                    x.uiInventoryItemGroup.allowRefresh = value;
                });

                secondScrollRect?.titleText?.SetActive(value);
                scrollRect?.titleText?.SetActive(value);

                scrollRect?.GetRectTransform().With(
                    x =>
                    {
                        x.anchorMin = x.anchorMin.SetX(value ? uiSecondPanelAnchorMaxX : 0);
                        x.sizeDelta = x.sizeDelta.SetX(0);
                    });

                scrollRect?.scrollRect?.content?.With(x =>
                {
                    x.pivot = x.pivot.SetX(value ? 0 : 0.5f);
                });
            }
        }

        /// <summary>
        /// Cached on first read and never refreshed. Awake sets the flag to false, which does not
        /// read it, so the first read comes when the second list is first enabled.
        /// </summary>
        float? _uiSecondPanelAnchorMaxX;
        float uiSecondPanelAnchorMaxX
        {
            get => _uiSecondPanelAnchorMaxX ??= secondScrollRect.GetRectTransform().anchorMax.x;
        }

        /// <summary>
        /// Both groups receive the same Inventory; the second group differs only by the
        /// mainSlotDepth set in Awake.
        /// </summary>
        [ShowMembersInInspector]
        public Inventory? inventory
        {
            get => uiInventoryItemGroup?.inventory;
            set
            {
                uiInventoryItemGroup.inventory = value;
                uiSecondInventoryItemGroup.inventory = value;
            }
        }

        public void SetUIItemDetail(UIInventoryItemDetail v)
        {
            scrollRect.SetUIItemDetail(v);
            secondScrollRect.SetUIItemDetail(v);
        }

        /// <summary>
        /// When the second title is omitted, the second list's title is set to null.
        /// </summary>
        public void SetTitle(string v, string? secondInventoryTitle = null)
        {
            scrollRect?.titleText?.SetText(v);
            secondScrollRect?.titleText?.SetText(secondInventoryTitle);
        }

        /// <summary>
        /// Both lists share one drag visual, which lets an item dragged from one list be shown over
        /// the other.
        /// </summary>
        public void SetDraggingUIItem(UIInventorySlot v)
        {
            scrollRect.draggingUIItem = v;
            secondScrollRect.draggingUIItem = v;
        }

        public void ClearSelection()
        {
            uiInventoryItemGroup.SelectItem(null, true);
            uiSecondInventoryItemGroup.SelectItem(null, true);
        }

        public RectTransform rectTransform => transform as RectTransform;

        Image? _bg;

        public Image bg =>
            this.FindChild(ref _bg);

        Image? _bg2;

        public Image bg2 =>
            this.FindChild(ref _bg2);

        /// <summary>
        /// Reward (1) selects bg2; 0 selects bg.
        /// </summary>
        public static class BgStyle { public const int Reward = 1; }

        public int bgStyle
        {
            // The getter returns 1 whenever bg is hidden, whatever bg2 shows. A setter value other
            // than 0 or 1 hides both images, and the getter then reports 1.
            get => !bg.GetActiveSelf() ? 1 : 0;
            set
            {
                bg.SetActive(value == 0);
                bg2.SetActive(value == 1);
            }
        }

        /// <summary>
        /// The second list is hidden first, so the panel starts as a single centred list. The
        /// listeners make selectedUISlot track whichever group selected last. The drop wrappers
        /// report false, meaning not handled, when no performDropItem is assigned. The second group
        /// is given the backpack depth, and the first list's refresh event is tied to Refresh.
        /// </summary>
        void Awake()
        {
            allowSecondInventory = false;

            SetDraggingUIItem(draggingUIItem);
            SetTitle(
                LocalizationUtil.Localize("装备"),
                LocalizationUtil.Localize("背包"));

            uiInventoryItemGroup.onSelectedUISlot.AddListener(s =>
            {
                selectedUISlot = s;
                onSelectedUISlot?.Invoke(s);
            });

            uiInventoryItemGroup.onHighlightUISlot.AddListener(s =>
            {
                onHighlightUISlot?.Invoke(s);
            });

            uiInventoryItemGroup.performDropItem += (a, b) =>
            {
                return performDropItem?.Invoke(a, b) ?? false;
            };

            uiSecondInventoryItemGroup.onSelectedUISlot.AddListener(s =>
            {
                selectedUISlot = s;
                onSelectedUISlot?.Invoke(s);
            });

            uiSecondInventoryItemGroup.onHighlightUISlot.AddListener(s =>
            {
                onHighlightUISlot?.Invoke(s);
            });

            uiSecondInventoryItemGroup.performDropItem += (a, b) =>
            {
                return performDropItem?.Invoke(a, b) ?? false;
            };

            secondScrollRect.uiInventoryItemGroup.mainSlotDepth = Inventory.backpackInventoryDepth;

            this.ListenEvent(scrollRect.onRefresh, Refresh);
        }

        /// <summary>
        /// Set only by the group selection listeners in Awake, so it stays null until a slot is
        /// selected.
        /// </summary>
        public UIInventorySlot? selectedUISlot
        {
            get;
            private set;
        }

        /// <summary>
        /// Each action fires once, on the frame its input is released. Rotation is applied through
        /// the group that owns the selected slot, so it works in either list. The forge action here
        /// passes no partner items, unlike the toolbar option.
        /// </summary>
        void Update()
        {
            if (Util.inputManager.nextPageAction.WasReleasedThisFrame())
            {
                selectedUISlot?.group?.RotateSelectedItem(1);
            }

            if (Util.inputManager.prevPageAction.WasReleasedThisFrame())
            {
                selectedUISlot?.group?.RotateSelectedItem(-1);
            }

            if (Util.inputManager.func3Action.WasReleasedThisFrame())
            {
                selectedUISlot?.item?.TryForgeWithEffect();
            }
        }

        /// <summary>
        /// Raised at the end of Refresh, after the toolbar has been rebuilt.
        /// </summary>
        public readonly AgsAction onRefresh = new();

        public void Refresh()
        {
            RefreshToolButtons();
            onRefresh?.Invoke();
        }

        /// <summary>
        /// Returns false only when a pending slot still has to be added. The weapon cost check
        /// fires when the MP cost share reaches 1 or more, for example 1.2. That check and the
        /// unlinked weapon check only show warnings and still return true.
        /// </summary>
        public bool CheckCloseAndShowMessage()
        {
            //如果仍然网格未激活，则不允许关闭面板
            if (inventory.ShouldClickAddInventorySlotButton())
            {
                Util.OpenUIErrorMessageStrip(
                    LocalizationUtil.Localize("请点击库存中的待添加的槽位").AddRichTagColor(ThemeColors.red),
                    .5f);
                return false;
            }

            var weaponItem = inventory?.ownerPlayerCharacter?.weapon?.selfItem;
            if ((weaponItem?.GetMpCostPercentInOwner() ?? 0) >= 1)
            {
                Util.OpenUIErrorMessageStrip(
                    LocalizationUtil.Localize("警告：{0}的{1}超过了的上限").TryFormat(
                        weaponItem?.iconRichTextAndDisplayName,
                        Util.GetConfig(ConfigIds.field_attackMpCost)?.finalDisplayName
                        ).AddRichTagColor(ThemeColors.red),

                    .5f);
            }

            var characterPlayer = inventory?.ownerEntity as PlayerCharacter;
            var playerWeapon = characterPlayer?.selfItem;
            var flagHasWeapon = characterPlayer?.GetChildWeaponItems()?.Any() == true;
            // A null characterPlayer makes the lifted comparison false, so no warning is shown.
            if (characterPlayer?.atk <= 0
                && playerWeapon != null
                && !flagHasWeapon)
            {
                Util.OpenUIErrorMessageStrip(
                    LocalizationUtil.Localize("注意：{0}没有和武器相链接").TryFormat(characterPlayer?.iconRichTextAndDisplayName)
                        .AddRichTagColor(ThemeColors.red),
                    .5f);
            }

            return true;
        }

        /// <summary>
        /// ToArray takes a snapshot of the matching entries first, so slots are removed after
        /// enumeration ends and the dictionary is not modified while being read.
        /// </summary>
        public void ClearTempItems()
        {
            inventory.GetSlotDict().Where(
                x => x.Value?.item?.isTemp == true)
            .ToArray()
            .Foreach(
                x => inventory.RemoveSlot(x.Key));
        }

        /// <summary>
        /// Keeps the selected item itself plus neighbours with a different id, so same-id
        /// neighbours are dropped. Each remaining item is mapped to the first group's UI slot at
        /// its coord, and only slots that hold an item are kept. Returns null when nothing is
        /// selected in the first group.
        /// </summary>
        public UIInventorySlot[]? GetReferencedUISlotsForForge()
        {
            var selItem = uiInventoryItemGroup.selectedUISlot?.item;
            var nearbySlots = selItem?.GetNearbyItemsForForge()?
                .Where(x => x == selItem || x?.id != selItem.id)
                .Where(x => x != null)
                .Select(x => uiInventoryItemGroup.GetUISlot(x!.coord))
                .Where(x => x?.hasItem ?? false)
                .ToArray();

            return nearbySlots;
        }

        /// <summary>
        /// A single referenced slot is treated like none, so the merge option only appears with two
        /// or more slots. Its shortcut is func3, the same action Update uses for a plain forge.
        /// Extra options from getExtraToolOptions are added after it.
        /// </summary>
        public List<MenuOption> GetToolOptions()
        {
            var options = new List<MenuOption>();

            var uiItems = GetReferencedUISlotsForForge();

            if (uiItems?.Length == 1)
            {
                uiItems = null;
            }

            if (uiItems?.Length > 0)
            {
                options.Add(new MenuOption(
                    LocalizationUtil.Localize("合成"),
                    () => Util.inputManager.func3Action,
                    () =>
                    {
                        var slot = uiInventoryItemGroup.selectedItem;
                        slot?.TryForgeWithEffect(
                            uiItems.Select(x => x.item).ToHashSet()!);
                    }));
            }

            getExtraToolOptions?.Invoke()?.Foreach(option => options.Add(option));

            return options;
        }

        /// <summary>
        /// Optional source of additional toolbar options; a null result adds nothing.
        /// </summary>
        public Func<IEnumerable<MenuOption>?>? getExtraToolOptions;

        RectTransform? _iconToolButtonGroup;
        public RectTransform? iconToolButtonGroup =>
            this.FindChild(ref _iconToolButtonGroup);

        Button? _uiTalentButton;
        public Button? uiTalentButton =>
            iconToolButtonGroup?.FindChild(ref _uiTalentButton);

        Button? _uiSealButton;
        public Button? uiSealButton =>
            iconToolButtonGroup?.FindChild(ref _uiSealButton);

        /// <summary>
        /// Not read anywhere in this class, including SetControllable.
        /// </summary>
        public bool allowSealInventoryButton { get; set; }

        public bool allowMaximizeButton { get; set; }

        public bool allowTools { get; set; }

        public bool allowTalentButton { get; set; }

        public bool allowSealButton { get; set; }

        public bool allowSealSlots
        {
            get => uiInventoryItemGroup?.allowSealSlots ?? false;
            set => uiInventoryItemGroup.allowSealSlots = value;
        }

        public bool allowRotateItem
        {
            get => uiInventoryItemGroup?.allowControlPorts ?? false;
            set
            {
                uiInventoryItemGroup.allowControlPorts = value;
                uiSecondInventoryItemGroup.allowControlPorts = value;
            }
        }

        /// <summary>
        /// The toolbar group is hidden before it is rebuilt and shown again only when there is at
        /// least one option. The talent button opens a preview of the owner's skill talent
        /// inventory, with locked and undiscovered entries visible. The talent and seal buttons are
        /// shown only when allowed and the inventory holds at least one Skill or Seal item. A null
        /// inventory compares as false and hides them.
        /// </summary>
        public void RefreshToolButtons()
        {
            toolbarButtonGroup.SetActive(false);

            if (allowTools)
            {
                var options = GetToolOptions();

                UIUtility.RefreshElements(
                    toolbarButtonPrefab,
                    options.Count,
                    toolbarButtonGroup,
                    (e, i) =>
                    {
                        var option = options[i];
                        var b = UIFactory.Bind(e,
                            option.text,
                            option.getShortcut,
                            option.action);
                        b.navigation = option.navigation;
                        option.initButton?.Invoke(b);
                    });

                toolbarButtonGroup.SetActive(options.Count > 0);
            }
            else
            {
                toolbarButtonGroup.SetActive(false);
            }

            UIFactory.Bind(uiTalentButton, (string?)null, () =>
            {
                Util.OpenUIItemTree(ui =>
                {
                    ui.uiInventory.uiInventoryItemGroup.allowLockedAndUndiscovered = true;
                    ui.inventory = inventory?.ownerPlayerCharacter?.skillTalentInventory;
                    ui.SetAsPreview();
                });
            });
            uiTalentButton.SetActive(allowTalentButton && inventory?.GetItemCount(ConfigIds.type_Skill) > 0);

            // The seal button flips the first group's seal edit mode; its func4 shortcut is
            // click-only.
            UIFactory.Bind(uiSealButton, (string?)null, Util.inputManager.func4Action,
                () =>
                {
                    uiInventoryItemGroup.SetIsSealEditModeWithMessage(!uiInventoryItemGroup.isSealEditMode);
                })?.With(x => x.shortcutIsClickOnly = true);
            uiSealButton.SetActive(allowSealButton && inventory?.GetItemCount(ConfigIds.type_Seal) > 0);
        }

        /// <summary>
        /// Sets six of the flags together; allowSealSlots, allowMaximizeButton and
        /// allowSealInventoryButton are left unchanged.
        /// </summary>
        public void SetControllable(bool v)
        {
            allowTools = v;
            allowRotateItem = v;
            allowDragAndDrop = v;
            allowTalentButton = v;
            allowSealButton = v;
            allowTutorial = v;
        }
    }
}
