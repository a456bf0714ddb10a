/*
 * Runs a shop overlay: a shop slot group lists the goods and an inventory panel shows the player's
 * inventory, and items are bought or sold with buttons or by dragging between the two. Restocking
 * builds a random item list, stores it as slot data in the player's ShoppingData and rebuilds the
 * live shop slots from that data. As a result, reopening within the same stage shows the same
 * remaining goods. Buying checks money, free space and per-shop buy limits, then charges money and
 * bumps a buy count, which in turn feeds the price text and price growth set up by InitShopItem.
 * The bought item is then merged into a matching item, expands slots, restocks the shop, or is
 * placed as a clone. Awake wires both groups together, OpenUI binds the player inventory and runs
 * the initial restock, and Open pauses the game until Close unpauses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TapTap.TapDB;
using UnityEngine.InputSystem;

namespace GameCore
{
    public class UIShop : UIOverlay
    {
        /// <summary>
        /// Signature for replacing the default stock generator; it receives the stage number and
        /// the Random that CreateRestockSlotDatas builds from its seed string.
        /// </summary>
        public delegate IList<Item> CreateRestockItemsDelegate(int stageNumber, System.Random random);

        /// <summary>
        /// Backing fields for the lazy properties below; each is filled on first access by
        /// FindChild or FindChildOrAddComponent and reused afterwards.
        /// </summary>
        private ScrollRect _shopItemPanel;
        private TMP_Text _shopTitleText;
        private UIInventorySlotGroup _uiShopItemGroup;
        private UIHudStatPanel _uiHudStatPanel;
        private UIInventoryPanel _uiInventoryPanel;
        private UIInventoryItemDetail _itemDetail;
        private Button _closeButton;
        private Button _buyButton;
        private Button _sellButton;
        private Button _refreshButton;
        private Canvas _canvas;
        private Image _portraitImage;
        private Image _bgImage;
        private TMP_Text _titleText;
        private Image _uiItemFlyEffect;
        private UIDialogBubble _dialogBubble;

        public Action onClose;

        /// <summary>
        /// Overwritten in Awake, so it refers to the most recently awoken shop.
        /// </summary>
        public static UIShop currentUIShop { get; private set; }
        /// <summary>
        /// Raised from Buy after payment, with a count of 1; the static twins below fire for
        /// purchases and sales in any shop instance.
        /// </summary>
        public readonly AgsAction<PlayerCharacter, Item, float> onPlayerBuyItem = new();
        public readonly static AgsAction<PlayerCharacter, Item, float> onAnyPlayerBuyItem = new();
        public readonly static AgsAction<PlayerCharacter, Item, float> onAnyPlayerSellItem = new();
        public readonly AgsAction onOpen = new();

        /// <summary>要求刷新界面的某些部分 (按 Util.UISectionNames 的名字)</summary>
        public class RefreshParams
        {
            public string[] include;
            public string[] exclude;
        }
        public readonly AgsAction<RefreshParams> onNeedsRefresh = new();

        public ScrollRect shopItemPanel => FindChild<ScrollRect>(ref _shopItemPanel);
        public TMP_Text shopTitleText => shopItemPanel.FindChild<TMP_Text>(ref _shopTitleText);
        /// <summary>
        /// The shop's slot group lives under the scroll view's viewport and is added there if it is
        /// not found.
        /// </summary>
        public UIInventorySlotGroup uiShopItemGroup => shopItemPanel.viewport.FindChildOrAddComponent<UIInventorySlotGroup>(ref _uiShopItemGroup);
        public UIHudStatPanel uiHudStatPanel => FindChildOrAddComponent<UIHudStatPanel>(ref _uiHudStatPanel);
        public UIInventoryPanel uiInventoryPanel => FindChildOrAddComponent<UIInventoryPanel>(ref _uiInventoryPanel);
        public UIInventoryItemDetail uiItemDetail => FindChildOrAddComponent<UIInventoryItemDetail>(ref _itemDetail);

        /// <summary>
        /// Set by the selection callbacks of both the shop group and the inventory panel; which
        /// group it belongs to decides whether the buy or the sell button shows.
        /// </summary>
        public UIInventorySlot selectedUISlot { get; private set; }

        public Item selectedItem => selectedUISlot?.item;
        public Button closeButton => FindChild(ref _closeButton);
        public Button buyButton => FindChild(ref _buyButton);
        public Button sellButton => FindChild(ref _sellButton);
        public Button restockButton => FindChild(ref _refreshButton);
        public Canvas canvas => GetComponentInParent(ref _canvas);

        public Image portraitImage => FindChild<Image>(ref _portraitImage);
        public Image bgImage => FindChild<Image>(ref _bgImage);
        public TMP_Text titleText => this?.FindChild<TMP_Text>(ref _titleText);
        public Image uiItemFlyEffect => this?.FindChild<Image>(ref _uiItemFlyEffect);
        /// <summary>
        /// The bubble is searched for anywhere below the portrait, not only among its direct
        /// children.
        /// </summary>
        public UIDialogBubble dialogBubble => portraitImage.FindChildDeepOrAddComponent<UIDialogBubble>(ref _dialogBubble);

        /// <summary>
        /// Configures the inventory panel and the shop group so that they share one item detail
        /// view and one dragging visual. Selection in either group then drives the buy/sell buttons
        /// and resonance highlighting in the other.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            currentUIShop = this;
            uiItemDetail.allowShortcutSelect = true;
            uiHudStatPanel.statPanel.overrideUIItemDetail = uiItemDetail;

            uiInventoryPanel.allowMaximizeButton = true;
            uiInventoryPanel.SetControllable(true);
            uiInventoryPanel.SetUIItemDetail(uiItemDetail);
            // The same dragging visual is handed to the shop group further down, so it is parented
            // to the shop root rather than staying inside the inventory panel.
            uiInventoryPanel.draggingUIItem.transform.SetParent(transform);
            uiInventoryPanel.allowTutorial = true;
            uiInventoryPanel.allowSealSlots = true;
            uiInventoryPanel.allowSecondInventory = true;
            // The panel only gets the cancel shortcut while nothing is selected; once any slot is
            // selected it gets none.
            uiInventoryPanel.getShortcutInputAction = () => {
                if (selectedUISlot != null) return null;
                return Util.inputManager.uiCancelAction;
            };
            // An inventory selection replaces any shop selection and highlights resonance in the
            // shop list against the selected item; a null selection passes null.
            uiInventoryPanel.onSelectedUISlot += sel => {
                selectedUISlot = sel;
                uiShopItemGroup?.RefreshResonanceForSelection(selectedUISlot?.item);
            };

            // 当前可购买的商品是一个Group
            uiShopItemGroup.inventory = new();
            uiShopItemGroup.uiItemDetail = uiItemDetail;
            uiShopItemGroup.scrollRect = shopItemPanel;
            uiShopItemGroup.draggingUIItem = uiInventoryPanel.draggingUIItem;
            uiShopItemGroup.allowPriceText = true;
            uiShopItemGroup.allowDraggingItemPriceText = true;
            uiShopItemGroup.allowDragOutGroup = true;
            uiShopItemGroup.allowDragAndDrop = true;
            // Shop slots can be dragged out but cannot be swapped or used by dropping. A drop into
            // the player's inventory is handled by the performDropItem that InitBuy installs.
            uiShopItemGroup.allowSwapItem = false;
            uiShopItemGroup.allowDragAndDropToUseItem = false;
            // The cancel shortcut goes to the shop group only while the selection sits in the
            // player's inventory; with no selection, null differs from the inventory and no
            // shortcut is returned.
            uiShopItemGroup.getShortcutInputAction = () => {
                if (selectedUISlot?.group?.inventory != uiInventoryPanel?.inventory) return null;
                return Util.inputManager.uiCancelAction;
            };
            // Choosing a shop item records it as discovered and refreshes resonance highlighting
            // in the player's inventory.
            uiShopItemGroup.onSelectedUISlot.AddListener(uiSlot => {
                selectedUISlot = uiSlot;
                uiInventoryPanel.uiInventoryItemGroup?.RefreshResonanceForSelection(selectedUISlot?.item);
                Util.AddDiscoveredItem(selectedUISlot?.item);
            });

            uiShopItemGroup.onRefresh.AddListener(() => {
                RefreshUI();
            });

            uiInventoryPanel.allowSealInventoryButton = true;

            uiItemFlyEffect.SetActive(false);

            titleText.SetText(LocalizationUtil.Localize("商店"));
            // The sell and buy listeners and drop handlers are registered before the first
            // RefreshUI, so the buttons start out matching the empty selection.
            InitSell();
            InitBuy();
            InitDialogBubble();
            RefreshUI();
        }

        public void SetPortrait(string portraitId)
        {
            portraitImage.SetSprite(Util.assetManager.Sprite.Get(portraitId));
        }

        /// <summary>
        /// When true, the close button asks for confirmation before closing.
        /// </summary>
        public bool shouldTwiceConfirmOnClose { get; set; } = false;

        /// <summary>
        /// Rebinds the close button each time the overlay is enabled, with a shortcut resolver and
        /// a click handler.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            shopTitleText.SetText(LocalizationUtil.Localize("商店"));
            uiInventoryPanel.titleText.SetText(LocalizationUtil.Localize("库存"));
            // Shortcut rule: while the shop still has slots, cancel closes only when the selection
            // is in the shop; once the shop is empty, only when the selection is in the player's
            // inventory. With nothing selected, neither comparison matches and no shortcut is
            // given.
            closeButton.Bind(LocalizationUtil.Localize("关闭"), () => {
                if (!uiShopItemGroup.uiSlots.IsNullOrEmpty())
                {
                    if (selectedUISlot?.group?.inventory != uiShopItemGroup?.inventory) {
                        return null;
                    }
                    return Util.inputManager.uiCancelAction;
                }
                if (selectedUISlot?.group?.inventory != uiInventoryPanel?.inventory) {
                    return null;
                }
                return Util.inputManager.uiCancelAction;
            }, () => {
                // The inventory panel can veto closing; it shows its own message when it does.
                if (!uiInventoryPanel.CheckCloseAndShowMessage())
                    return;
                if (shouldTwiceConfirmOnClose)
                {
                    Util.OpenUIMessageBox(LocalizationUtil.Localize("确定要关闭吗？"), () => {
                        DoClose();
                    }, () => {
                        // ignore
                    });
                }
                else
                {
                    DoClose();
                }
            });

            // Closing discards items still waiting to be added, notifies the player's close-shop
            // hook, and then starts the closing transition.
            void DoClose()
            {
                // 待添加的物品不保存了
                uiInventoryPanel.ClearTempItems();
                playerCharacter?.onCloseShop?.Invoke();
                CloseWithTransition();
            }
        }

        /// <summary>
        /// Sell wiring: selecting or highlighting in the inventory refreshes the buttons. Dropping
        /// a player-inventory slot that has a coordinate onto the shop group sells it; returning
        /// true marks the drop as handled.
        /// </summary>
        private void InitSell()
        {
            uiInventoryPanel.onSelectedUISlot += uiSlot => {
                RefreshBuyAndSellButtons();
            };
            uiInventoryPanel.onHighlightUISlot += uiSlot => {
                RefreshBuyAndSellButtons();
            };
            RefreshBuyAndSellButtons();
            uiShopItemGroup.performDropItem = (src, dest) => {
                if (src.group?.inventory == uiInventoryPanel?.inventory) {
                    if (src.coord != null) {
                        Sell(src);
                        return true;
                    }
                }
                return false;
            };
        }

        /// <summary>
        /// Finds an item already owned that can absorb the given item by forging, checking the main
        /// inventory before the second one and returning the first hit. With destCoord set, only
        /// the item at that cell in each inventory is considered; otherwise the first slot whose
        /// item sits on the main, backpack or seal depth and accepts the forge.
        /// </summary>
        private Item GetExistedItemForUpgradeStar(Item item, Vector3Int? destCoord) {
            return new[] {uiInventoryPanel.uiInventoryItemGroup?.inventory, uiInventoryPanel.uiSecondInventoryItemGroup?.inventory}
                .Select(inv => {
                    // 如果拖动到某个格子上，只在格子中查找达成合成条件的物品
                    if (destCoord != null) {
                        var a = inv.GetItem(destCoord.Value);
                        if (a?.CanForge(item) == true) {
                            return a;
                        }
                        return null;
                    }
                    // 否则正常查找
                    return inv?.GetSlots()?.FirstOrDefault(x => {
                        // The depth filter keeps items on other inventory layers from being picked
                        // as forge targets.
                        var z = x?.item?.coord.z;
                        if (z == Inventory.mainDepth || z == Inventory.backpackInventoryDepth || z == Inventory.sealDepth) {
                            return x?.item?.CanForge(item) == true;
                        }
                        return false;
                    })?.item;
                })
                .FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// Rebuilds both buttons from the current selection. The selection is captured into locals,
        /// so a click acts on the slot that was selected when the button was bound, even if the
        /// selection changes later.
        /// </summary>
        private void RefreshBuyAndSellButtons()
        {
            var selSlot = selectedUISlot;
            // Falls back to the slot's own item when no item sits in the slot, so a slot that is
            // itself an item can still be sold.
            var selItem = selSlot?.item ?? selSlot?.slot?.selfItem;

            // The sell button appears only for a selection inside the player's inventory; a click
            // asks for confirmation and, on a successful sale, clears the selection and rebuilds
            // the buttons.
            sellButton
                .SetActive(selItem != null &&
                    selSlot?.group?.inventory == uiInventoryPanel?.inventory)
                .Bind(LocalizationUtil.Localize("卖出{0}({1})").TryFormat(selItem?.iconRichText + selItem?.GetUIName(true), selItem?.sellingPriceRichText),
                Util.inputManager.func1Action,
                () => {
                    if (selSlot.coord == null) return;
                    Util.OpenUIMessageBox(LocalizationUtil.Localize("确定卖出{0}吗？").TryFormat(selItem?.iconRichTextAndDisplayName), () => {
                        if (Sell(selSlot)) {
                            uiInventoryPanel.ClearSelection();
                            RefreshBuyAndSellButtons();
                        }
                    }, () => {});
                });

            // When an owned item can absorb the selected one, the label uses the upgrade-star
            // wording with the next-star icon instead of the buy wording. Either way it is
            // followed by the item name and price.
            var existedItem = GetExistedItemForUpgradeStar(selItem, null);
            var content = ($"{(existedItem != null ? $"{(selSlot?.item?.nextStarIconRichText)}{LocalizationUtil.Localize("升星")}" : $"{LocalizationUtil.Localize("购买")}")}{selSlot?.item?.iconRichTextAndDisplayName}({selSlot?.item?.priceRichText})");

            // The buy button appears only when a shop slot holding an item is selected.
            buyButton
                .SetActive(
                    selSlot?.item != null &&
                    selSlot?.group?.inventory == uiShopItemGroup?.inventory
                )
                .Bind(content, Util.inputManager.func2Action, () => {
                    if (selSlot.coord == null) return;
                    // No target cell, so Buy lets the player inventory choose a position and
                    // merges with any forge target it finds.
                    Vector3Int? destCoord = null;
                    Buy(selSlot.coord.Value, ref destCoord);
                });
        }

        /// <summary>
        /// Buy wiring mirrors InitSell. Dropping a shop slot onto the inventory panel buys it,
        /// aimed at the target slot's cell, and then refreshes the shop inventory.
        /// </summary>
        private void InitBuy()
        {
            uiShopItemGroup.onSelectedUISlot.AddListener(uiSlot => {
                RefreshBuyAndSellButtons();
            });
            uiShopItemGroup.onHighlightUISlot.AddListener(uiSlot => {
                RefreshBuyAndSellButtons();
            });
            RefreshBuyAndSellButtons();
            uiInventoryPanel.performDropItem = (src, dest) => {
                if (src.group?.inventory == uiShopItemGroup?.inventory) {
                    if (src.coord != null) {
                        var destCoord = dest?.coord;
                        Buy(src.coord.Value, ref destCoord);
                        shopInventory.Refresh();
                        return true;
                    }
                }
                return false;
            };
        }

        private void InitDialogBubble()
        {
            dialogBubble.SetActive(false);
        }

        /// <summary>
        /// Ignores empty text. A positive duration schedules a hide after that many seconds of
        /// unscaled time; a duration of 0 or less leaves the bubble shown until something else
        /// hides it.
        /// </summary>
        public void ShowDialogBubble(string str, float duration = 20, bool restart = true)
        {
            if (str.IsNullOrEmpty()) return;
            dialogBubble.Show(restart);
            SetDialogBubbleText(str);
            if (duration > 0)
            {
                dialogBubble.SetUpdaterForSecondsUnscaled("hide", duration, null, () => {
                    dialogBubble.Hide();
                });
            }
        }

        /// <summary>
        /// Resets the bubble to its anchor, sets the text and forces a layout rebuild so the panel
        /// rect reflects the new text size right away. It then moves the bubble up by however far
        /// the panel's bottom falls below the shop's bottom.
        /// </summary>
        public void SetDialogBubbleText(string str)
        {
            dialogBubble.rectTransform.anchoredPosition = Vector2.zero;
            dialogBubble.textComp.SetText(str);

            LayoutRebuilder.ForceRebuildLayoutImmediate(dialogBubble.panel);

            Rect screenRect = this.GetRectTransform().GetActualRect();
            Rect dialogBubblePanelRect = dialogBubble.panel.GetActualRect();
            // Example: shop yMin 0 and panel yMin -30 give yError 30, so the bubble rises by 30; a
            // panel already inside the shop gives a negative value that Max clamps to 0.
            float yError = screenRect.yMin - dialogBubblePanelRect.yMin;
            dialogBubble.rectTransform.position += Vector3.up * Mathf.Max(yError, 0);
        }

        /// <summary>
        /// Prefers the item placed in the slot and falls back to the slot's own item.
        /// </summary>
        public bool CanSell(InventorySlot slot, out string reason)
        {
            var itemToSell = slot?.item ?? slot?.selfItem;
            return CanSell(itemToSell, out reason);
        }

        /// <summary>
        /// The item's own removal check runs first and supplies its own reason. A null item, or a
        /// shop opened without allowPlayerSell, fails with the generic cannot-sell reason.
        /// </summary>
        public bool CanSell(Item item, out string reason)
        {
            reason = null;
            if (item?.CanRemoveFromInventory(out reason) == false) return false;
            var result = item != null && allowPlayerSell;

            if (!result) {
                reason = LocalizationUtil.Localize("无法卖出");
            }
            return result;
        }

        public PlayerCharacter playerCharacter => Util.playerCharacter;

        /// <summary>
        /// Sells the item in or of the given UI slot. On refusal it shows the reason and refreshes
        /// both sides, then returns false; callers check that the slot has a coordinate before
        /// calling, because coord.Value is read here.
        /// </summary>
        bool Sell(UIInventorySlot sellUISlot)
        {
            var sellSlot = sellUISlot?.slot;
            if (!CanSell(sellSlot, out var reason)) {
                if (reason != null) {
                    ShowErrorMessageStrip(reason);
                }
                RefreshUI();
                playerInventory?.Refresh();
                return false;
            }
            var item = sellSlot?.item ?? sellSlot?.selfItem;
            var sellPrice = item.sellingPrice;
            var coord = sellUISlot.coord.Value;
            // Selling a slot that is itself the item removes the whole slot; otherwise only the
            // item at that cell is removed.
            if (item == sellSlot.selfItem) {
                uiInventoryPanel.inventory.RemoveSlot(coord);
            }
            else {
                uiInventoryPanel.inventory.RemoveItem(coord);
            }
            // Money is credited as the truncated integer of the selling price, so a price of 12.7
            // pays 12.
            playerCharacter.AddItem(ConfigIds.item_moneyItem, (int)sellPrice);
            Util.PlaySoundWithRandomPitch(SoundIds.uiInventorySwapItem);
            // Zero-price sales are silent: no message strip and no sell sound.
            if (item.sellingPrice != 0)
            {
                ShowMessageStrip(LocalizationUtil.Localize("卖出了{0}，获得{1}").TryFormat(item.displayName, item.sellingPriceRichText));
                Util.PlaySound(SoundIds.uiShopSell);
            }
            RefreshUI();
            shopInventory?.Refresh();
            onAnyPlayerSellItem?.Invoke(playerCharacter, item, 1);
            return true;
        }

        /// <summary>
        /// Checks run in order: a null inventory or item fails with a null reason; too little money
        /// fails with a have/need reason; then capacity is checked unless ignoreAddItemCheck is
        /// set; then the buy limit. The limit applies only when shoppingData is given, the item has
        /// a recorded count and a maximum exists. For example, with a maximum of 2 and 2 recorded
        /// purchases the item is refused, while a never-bought item has no entry and passes.
        /// </summary>
        public static bool CheckBuyItem(Inventory inventory, ShoppingData shoppingData, Item item, out string reason, bool ignoreAddItemCheck = false)
        {
            reason = null;
            if (inventory is null || item is null) return false;
            var moneyCount = inventory?.GetItemCount(ConfigIds.item_moneyItem) ?? 0;
            if (moneyCount < item.price) {
                var moneyConfig = Util.moneyConfig;
                reason = LocalizationUtil.Localize("{0}不足({1}/{2})").TryFormat(moneyConfig.iconRichTextAndDisplayName, Util.FormatCount(moneyCount, 2), (Util.FormatCount(item.price, 2)).AddRichTagColor(ThemeColors.red));
                return false;
            }
            if (!ignoreAddItemCheck && !inventory.CheckAddItem(item, out reason))
                return false;
            var maxBuyCount = item?.maxBuyCountInSingleShop;
            if (shoppingData is not null)
            {
                float currentBuyCount = 0;
                if (shoppingData.itemIdToBuyCountDict?.TryGetValue(item?.id, out currentBuyCount) == true && maxBuyCount is not null)
                {
                    if (currentBuyCount >= maxBuyCount)
                    {
                        reason = LocalizationUtil.Localize("已达到购买上限");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ignoreReach: 不检查购买上限
        /// </summary>
        public static bool CheckBuyItem(Inventory inventory, ShoppingData shoppingData, Item item, out string reason, bool ignoreAddItemCheck = false, bool ignoreReach = false)
        {
            // Skipping the buy limit is done by passing null shopping data to the other overload.
            return CheckBuyItem(inventory, ignoreReach ? null : shoppingData, item, out reason, ignoreAddItemCheck);
        }

        /// <summary>
        /// Looks up the shop slot at the coordinate; an empty cell gives a null item, and the item
        /// overload then returns false.
        /// </summary>
        bool Buy(Vector3Int buyCoord, ref Vector3Int? destCoord)
        {
            var slot = shopInventory.GetSlot(buyCoord);
            return Buy(slot?.item, buyCoord, ref destCoord);
        }

        void ShowMessageStrip(string msg)
        {
            Util.OpenUIMessageStrip(msg, 0.25f);
        }

        void ShowErrorMessageStrip(string msg)
        {
            Util.OpenUIErrorMessageStrip(msg, 0.25f);
        }

        /// <summary>
        /// Redraws the stat panel for the player and rebuilds the buy/sell buttons; it is called
        /// after every buy, sell or refusal.
        /// </summary>
        public void RefreshUI()
        {
            uiHudStatPanel.SetCharacter(playerCharacter);
            RefreshBuyAndSellButtons();
        }

        /// <summary>
        /// 商店当前商品
        /// </summary>
        [ShowMembersInInspector] public Inventory shopInventory => uiShopItemGroup.inventory;

        /// <summary>
        /// Wraps the shop's current slots; the inventory can be null here, so the list may wrap
        /// null.
        /// </summary>
        public ListEnumerable<InventorySlot> productList => new(shopInventory?.GetSlots());

        /// <summary>
        /// Falls back to stage 0 when no game exists.
        /// </summary>
        public int currentStageNumber => Util.game?.currentStageNumber ?? 0;

        [ShowMembersInInspector]
        public ShoppingData shoppingData => shoppingDataId == null ? playerCharacter?.data?.shopping : playerCharacter?.data?.shoppings?.GetOrSetNew(shoppingDataId);

        /// <summary>
        /// The getters read 0 when there is no shopping record; the setters write straight into the
        /// record and so need one to exist.
        /// </summary>
        public int restockCount { get => shoppingData?.restockCount ?? 0; set => shoppingData.restockCount = value; }
        public int lastRestockStageNumber { get => shoppingData?.lastRestockStageNumber ?? 0; set => shoppingData.lastRestockStageNumber = value; }
        public Dictionary<string, float> itemIdToBuyCountDict => shoppingData?.itemIdToBuyCountDict;

        /// <summary>
        /// Selects the shopping record and is also part of the restock seed string.
        /// </summary>
        public string shoppingDataId;
        public CreateRestockItemsDelegate overrideCreateRestockItems;

        bool IsConsumable(ConfigAccessor x) {
            return x.IsType(ConfigIds.type_Consumable) || x.IsType(ConfigIds.type_ImmedItem);
        }

        /// <summary>
        /// Excludes slot items, the restock button, seals, consumables and immediate items, plus
        /// anything IsValidShopItem rejects.
        /// </summary>
        bool defaultFilter(ConfigAccessor x) {
            return !x.IsType(ConfigIds.type_InventorySlot)
                && !x.IsType(ConfigIds.item_restockShopButton)
                && !x.IsType(ConfigIds.type_Seal)
                && !IsConsumable(x) && IsValidShopItem(x);
        }

        /// <summary>
        /// An override generator takes precedence. By default the stock is 4 random items plus the
        /// player's shopExtraItemCount, truncated, then a spanner, a 10% chance of one more random
        /// item requested with 1 instead of 0 as the third argument, and finally the restock
        /// button. For example, with an extra count of 1.5 the code requests 5 random items, so up
        /// to 7 or 8 entries result.
        /// </summary>
        public IList<Item> CreateRestockItems(int stageNumber, System.Random random)
        {
            if (overrideCreateRestockItems != null)
            {
                return overrideCreateRestockItems.Invoke(stageNumber, random);
            }
            var addItemCountFromBaseCount = 4;	// 基础物品
            var itemCount = addItemCountFromBaseCount + (int)playerCharacter.shopExtraItemCount;
            var list = new List<Item>() {};
            list.AddRange(Util.CreateRandomItemsForReward(itemCount, random, 0, stageNumber, defaultFilter));
            list.Add(Item.Create(ConfigIds.item_spanner));
            
            if (random.NextDouble() < 0.1)
            {
                list.AddRange(Util.CreateRandomItemsForReward(1, random, 1, stageNumber, defaultFilter));
            }
            list.Add(Item.Create(ConfigIds.item_restockShopButton));
            return list;
        }

        /// <summary>
        /// The seed string combines stage number, shoppingDataId and restockCount, so each restock
        /// within a stage uses a different seed. Null items are dropped and each remaining item is
        /// wrapped in an initialized shop slot. Slots are laid out along x by index, so the third
        /// lands at (2,0,0), and then converted to slot data for storage.
        /// </summary>
        List<InventorySlotData> CreateRestockSlotDatas() => CreateRestockItems(currentStageNumber, Util.CreateRandom($"UIShop/{currentStageNumber}/{shoppingDataId}/Restock/{restockCount}"))
            .Where(x => x is not null)
            .Select(CreateShopItemSlot)
            .ToArray()
            .Foreach((x, i) => {
                x.coord = i * Vector3Int.right;
            })
            .Select(x => x.GetData()).ToList();

        /// <summary>
        /// 作为玩家的商店打开: 玩家的库存, 可以卖出, 首次进货
        /// </summary>
        public void OpenUI()
        {
            playerInventory = Util.playerInventory;
            allowPlayerSell = true;
            TryInitialRestock();
        }

        public void TryInitialRestock()
        {
            Restock(true);
        }

        public void Restock()
        {
            Restock(false);
        }

        /// <summary>
        /// The initial restock regenerates only when the stage changed since the last restock; it
        /// then resets the restock count, clears buy counts and records the stage. Otherwise the
        /// stored slots, minus those bought, are kept. A manual restock increments the count first,
        /// so it gets a new seed. Either path then rebuilds the live slots from the stored data.
        /// </summary>
        void Restock(bool isInitial)
        {
            if (isInitial)
            {
                if (lastRestockStageNumber != currentStageNumber)
                {
                    restockCount = 0;
                    itemIdToBuyCountDict?.Clear();
                    lastRestockStageNumber = currentStageNumber;
                    shoppingData.shopSlots = CreateRestockSlotDatas();
                }
            }
            else
            {
                restockCount++;
                shoppingData.shopSlots = CreateRestockSlotDatas();
            }
            var slots = new List<InventorySlot>() {};
            foreach (var slotData in shoppingData.shopSlots.EmptyIfNull())
            {
                // Items created from stored data are new objects, so the price hooks from
                // InitShopItem are applied again; data entries that produce no slot are skipped.
                var slot = InventorySlot.CreateFromData(slotData);
                if (slot != null)
                {
                    slot.coord = slotData.coord.ToVector3Int();
                    InitShopItem(slot.item, shoppingData);
                    slots.Add(slot);
                }
            }
            // The player's hook can replace the slot list; a null result keeps the original list.
            slots = playerCharacter?.onRestockProcessShopSlots?.Invoke(slots) ?? slots;
            shopInventory.ResetSlots(slots);
            uiShopItemGroup.PlayUISlotsShowAnim();
            playerCharacter?.onRestockShop?.Invoke(this, isInitial);
        }

        /// <summary>
        /// Adds an item directly to the live shop; it is not written to shoppingData.shopSlots, so
        /// a rebuild from stored data does not include it.
        /// </summary>
        public void AddItem(Item item)
        {
            InitShopItem(item, shoppingData);
            shopInventory.ForceAddItem(item);
        }

        public bool IsValidShopItem(ConfigAccessor x) {
            if (x == null) return false;
            if (!Util.IsValidItemForShop(x, currentStageNumber)) return false;
            if (!CheckMaxCounts(x)) return false;
            return true;
        }

        /// <summary>
        /// A negative inventory maximum means no cap. For example, with a maximum of 1 and one copy
        /// held, the item is excluded; the same-type option counts held items by inheritId instead.
        /// The configured per-shop buy limit is then compared with the recorded purchase count.
        /// </summary>
        bool CheckMaxCounts(ConfigAccessor x) {
            if (x is null) return false;
            var maxCountInInventory = x.maxItemCountInInventory;
            if (maxCountInInventory >= 0 && 
                playerInventory?.GetItemCount(x.id) >= maxCountInInventory) {
                return false;
            }
            if (maxCountInInventory >= 0 && x.maxItemCountInInventoryIncludeSameType && playerInventory?.GetItemCount(x.inheritId) >= maxCountInInventory) {
                return false;
            }
            ConfigFieldValue maxBuyCount = default;
            float buyCount = 0;
            if (x?.TryGetFieldValue(ConfigIds.field_maxBuyCountInSingleShop, out maxBuyCount) == true) {
                if (itemIdToBuyCountDict?.TryGetValue(x?.id, out buyCount) == true) {
                    if (buyCount >= (float)maxBuyCount) {
                        return false;
                    }
                }
            }
            return true;
        }

        public InventorySlot CreateShopItemSlot(Item item)
        {
            var slot = InventorySlot.Create(item);
            InitShopItem(item, shoppingData);
            return slot;
        }

        /// <summary>
        /// Installs price hooks on a shop item. They read shoppingData each time they run, so new
        /// purchases show up without calling this again.
        /// </summary>
        public static void InitShopItem(Item item, ShoppingData shoppingData)
        {
            if (item == null) return;
            // Items with a buy limit show "(bought/max)" after the base price, faded and smaller.
            item.priceRichTextOverrider = () => {
                var str = item.basePriceRichText;
                if (item.maxBuyCountInSingleShop != null)
                {
                    var buyCount = shoppingData.itemIdToBuyCountDict.TryGetValue(item.id);
                    str += $"({buyCount}/{item.maxBuyCountInSingleShop})".AddRichTagAlpha(0.4f).AddRichTagFontScale(0.8f);
                }
                return str;
            };
            // Price grows linearly with purchases: p × (1 + incr × count). For example, a base of
            // 10, an increment of 0.5 and 2 purchases give 10 × 2 = 20.
            double priceIncr = 0;
            if (item?.config?.TryGetFieldNumber(ConfigIds.field_priceIncrBasedOnBuyCount, out priceIncr) == true) {
                item.onProcessPrice.SetListener(p => {
                    var count = shoppingData.itemIdToBuyCountDict.TryGetValue(item?.id);
                    return p * (1 + (double)priceIncr * count);
                });
            }
        }

        /// <summary>
        /// The player inventory is whatever the inventory panel shows; setting it rebinds the
        /// panel.
        /// </summary>
        public Inventory playerInventory {
            get => uiInventoryPanel.inventory;
            set => uiInventoryPanel.inventory = value;
        }

        public float lastOpenTime { get; private set; }

        /// <summary>
        /// Pauses the game while the shop is open; Close clears the pause, so the two calls are
        /// expected to pair.
        /// </summary>
        public override void Open()
        {
            base.Open();
            RefreshUI();
            uiShopItemGroup.PlayUISlotsShowAnim();
            lastOpenTime = Time.time;
            Util.game.paused = true;
            onOpen?.Invoke();
            playerCharacter?.onOpenShop?.Invoke();
        }

        public override void Close()
        {
            base.Close();
            Util.game.paused = false;
            onClose?.Invoke();
        }

        /// <summary>
        /// Only OpenUI turns this on; while it is false, CanSell refuses every item.
        /// </summary>
        public bool allowPlayerSell { get; set; } = false;

        /// <summary>
        /// Buys one shop item. It validates first, then handles the restock button, slot
        /// expansions, slot items and ordinary items in turn. Every success path ends in
        /// RemoveShopSlot, which charges the price and records the purchase.
        /// </summary>
        private bool Buy(Item item, Vector3Int buyCoord, ref Vector3Int? destCoord) {
            if (item == null) return false;
            var existedItem = GetExistedItemForUpgradeStar(item, destCoord);
            // If the dragging visual was disabled this very frame, a drop just happened, so the
            // fly animation starts where the drag ended; otherwise it starts at the shop slot.
            var startPos = uiShopItemGroup.draggingUIItem?.lastDisableFrameCount == Time.frameCount ?
                uiShopItemGroup.draggingUIItem.content.position :
                uiShopItemGroup.GetUISlot(buyCoord).transform.position;
            // Removes the stored and live shop slot unless told not to. It then charges the
            // truncated integer price, increments the buy count, refreshes the UI and raises the
            // purchase events.
            void RemoveShopSlot(bool removeShopSlot = true) {
                if (removeShopSlot) {
                    shoppingData.shopSlots?.RemoveAll(x => x.coord == (Vector3)buyCoord);
                    shopInventory.RemoveSlot(buyCoord);
                }
                playerCharacter.RemoveItem(ConfigIds.item_moneyItem, (int)item.price);

                itemIdToBuyCountDict[item.id] = itemIdToBuyCountDict.TryGetValue(item.id) + 1;
                RefreshUI();
                onPlayerBuyItem?.Invoke(playerCharacter, item, 1);
                playerCharacter?.onBuyShopItem?.Invoke(this, item, 1);
                onAnyPlayerBuyItem?.Invoke(playerCharacter, item, 1);
            }
            // When an owned item can absorb the purchase, the capacity check is skipped, because
            // the item merges into that existing item instead of needing free space.
            if (!CheckBuyItem(playerCharacter.inventory, shoppingData, item, out string reason, existedItem != null)) {
                if (reason.IsNotNullOrEmpty())
                    ShowErrorMessageStrip(reason);
                return false;
            }
            
            // 如果item是restockShopButton 则刷新商店的item
            if (item.IsType(ConfigIds.item_restockShopButton))
            {
                playerCharacter?.onWillBuyRestockShopItem?.Invoke();
                Restock();
                RemoveShopSlot(false);
                ShowMessageStrip(LocalizationUtil.Localize("商店已刷新"));
                shopInventory?.Refresh();
                playerCharacter?.onBuyRestockShopItem?.Invoke();
                return true;
            }
            // 如果item是expandEquipmentSlotButton 则扩充装备栏
            else if (item.IsType(ConfigIds.item_expandEquipmentSlotItem))
            {
                playerInventory.AddItem(ConfigIds.item_expandEquipmentSlotItem);
                var slots = playerInventory.ExpandEquipmentSlots();
                ShowMessageStrip(LocalizationUtil.Localize("槽位已扩充"));
                uiInventoryPanel.uiInventoryItemGroup?.PlaySlotsShowAnim(slots?.Select(x => x.coord));
                RemoveShopSlot(true);
                return true;
            }
            // 如果item是expandBackpackSlotButton 则扩充背包栏
            else if (item.IsType(ConfigIds.item_expandBackpackSlotItem))
            {
                playerInventory.AddItem(ConfigIds.item_expandBackpackSlotItem);
                var slots = playerInventory.ExpandBackpackSlots();
                ShowMessageStrip(LocalizationUtil.Localize("槽位已扩充"));
                uiInventoryPanel.uiSecondInventoryItemGroup?.PlaySlotsShowAnim(slots?.Select(x => x.coord));
                RemoveShopSlot(true);
                return true;
            }
            else if (item.IsType(ConfigIds.type_InventorySlot))
            {
                if (playerInventory.ShouldClickAddInventorySlotButton())
                {
                    ShowAddSlotMessage();
                    return false;
                }
                playerInventory.ShowAddSlotsButtons(item, RefreshUI);
                ShowAddSlotMessage();
                RemoveShopSlot(true);
                return true;
            }
            else
            {
                Util.PlaySoundWithRandomPitch(SoundIds.uiInventorySwapItem);
                if (item.price != 0)
                {
                    ShowMessageStrip(LocalizationUtil.Localize("购买了{0}，减少{1}").TryFormat(item.displayName, item.priceRichText));
                    Util.PlaySoundWithRandomPitch(SoundIds.uiShopBuy);
                }
                // Merging into an item on the seal layer first switches the inventory into seal
                // edit mode.
                if (existedItem != null) {
                    if (existedItem?.coord.z == Inventory.sealDepth) {
                        uiInventoryPanel.uiInventoryItemGroup.SetIsSealEditModeWithMessage(true);
                    }
                    existedItem.TryForgeWithEffect(new() {
                        item
                    });
                    RemoveShopSlot(true);
                }
                else {
                    // The clone goes to the drop target only if that cell is empty, accepts it and
                    // the item occupies inventory space; otherwise AddItem chooses the cell and
                    // reports it.
                    var clonedItem = item?.Clone();
                    var resultCoord = Vector3Int.zero;
                    if (destCoord != null && !playerInventory.HasItem(destCoord.Value) && playerInventory.CanSetItem(destCoord.Value, clonedItem) && clonedItem?.config?.notOccupyInventory == false) {
                        playerInventory.SetItem(destCoord.Value, clonedItem);
                        resultCoord = destCoord.Value;
                    }
                    else {
                        playerInventory.AddItem(clonedItem, out resultCoord);
                    }
                    destCoord = resultCoord;
                    // A purchased seal has its reported cell moved to the seal depth, and seal
                    // edit mode is switched on.
                    if (destCoord != null && clonedItem?.IsType(ConfigIds.type_Seal) == true) {
                        // 跳转到封印栏 并激活封印栏按钮
                        destCoord = destCoord.Value.SetZ(Inventory.sealDepth);
                        uiInventoryPanel.uiInventoryItemGroup.SetIsSealEditModeWithMessage(true);
                    }
                    RemoveShopSlot(true);
                    // The destination UI slot is looked up in the main group first and then in the
                    // second group.
                    var destUISlot = uiInventoryPanel.uiInventoryItemGroup.GetUISlot(resultCoord) ?? uiInventoryPanel.uiSecondInventoryItemGroup.GetUISlot(resultCoord);
                    var itemToRotate = destUISlot?.item;
                    itemToRotate?.RotateToConnect();
                    EventSystem.current.SetSelectedGameObject(destUISlot?.gameObject);
                    
                    // Consumables and buffs fly along a parabola to the buff area, taking 0.08 ×
                    // distance in duration with an arc height of 0.1 × distance. A distance of 10
                    // gives 0.8 seconds and a height of 1, measured in unscaled time.
                    if (clonedItem?.IsType(ConfigIds.type_Consumable) == true || clonedItem?.IsType(ConfigIds.type_Buff) == true) {
                        var endPos = uiHudStatPanel.statPanel.buffGroup.transform.position;
                        uiItemFlyEffect.sprite = clonedItem.iconOrModelSprite;
                        uiItemFlyEffect.SetActive(true);
                        uiItemFlyEffect.transform.position = startPos;
                        var startTime = Time.unscaledTime;
                        var dis = Vector3.Distance(startPos, endPos);
                        var dur = dis * 0.08f;
                        uiItemFlyEffect.SetUpdaterForSecondsUnscaled("Fly", dur, () => {
                            var time = Time.unscaledTime - startTime;
                            uiItemFlyEffect.transform.position = ParabolaAnim.Parabola(startPos, endPos, dis * 0.1f, time / dur);
                        }, () => {
                            uiItemFlyEffect.SetActive(false);
                            Util.PlaySound(SoundIds.uiInventorySwapItem);
                            uiItemFlyEffect.transform.position = endPos;
                        });
                    }
                    else {
                        // Other items animate into their destination slot from the start position.
                        destUISlot?.FlyFrom(startPos, () => {
                            Util.PlaySound(SoundIds.uiInventorySwapItem);
                        });
                    }
                }
                // Clears the shop selection after an ordinary purchase, so the buy button hides on
                // the next refresh.
                uiShopItemGroup.SelectItem(null, true);
                return true;
            }
        }


        /// <summary>
        /// Speech bubble next to the portrait; its panel, background and text are found lazily
        /// under the panel child.
        /// </summary>
        public class UIDialogBubble : AgsBehaviour
        {
            private RectTransform _panel;
            private Image _bg;
            private TMP_Text _textComp;

            public RectTransform rectTransform => transform as RectTransform;

            public RectTransform panel => FindChild(ref _panel);
            public Image bg => panel.FindChild(ref _bg);
            public TMP_Text textComp => panel.FindChild(ref _textComp);
        }

        /// <summary>
        /// Tells the player to click the pending slot in their inventory; it is shown after a slot
        /// item is bought or when pending slots block another purchase.
        /// </summary>
        private void ShowAddSlotMessage() {
            ShowMessageStrip(LocalizationUtil.Localize("请点击库存中的待添加的槽位"));
        }
    }
}
