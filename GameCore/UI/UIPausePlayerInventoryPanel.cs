/*
 * Sets up the pause menu's inventory page for the player character. The stat panel and the
 * inventory panel share one item-detail view. The inventory gets its extra features, a battle-time
 * lock and a discard option. All wiring happens once in Awake, and the option builders are
 * re-evaluated whenever the inventory panel asks for them. On disable, the inventory panel is
 * asked to check whether closing needs a message.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace GameCore
{
    public class UIPausePlayerInventoryPanel : AgsBehaviour
    {
        private UIHudStatPanel _uiHudStatPanel;

        public UIHudStatPanel uiHudStatPanel =>
            GetComponentOrFind(ref _uiHudStatPanel, "uiHudStatPanel");

        private UIInventoryPanel _uiInventoryPanel;

        public UIInventoryPanel uiInventoryPanel =>
            GetComponentOrFind(ref _uiInventoryPanel, "uiInventoryPanel");

        private UIInventoryItemDetail _uiInventoryItemDetail;

        public UIInventoryItemDetail uiItemDetail =>
            GetComponentOrFind(ref _uiInventoryItemDetail, "uiItemDetail");

        PlayerCharacter playerCharacter => Util.playerCharacter;

        void Awake()
        {
            uiHudStatPanel.SetCharacter(playerCharacter);
            // Pointing the stat panel at the same detail widget makes stat and inventory
            // selections show their details in one place.
            uiHudStatPanel.statPanel.overrideUIItemDetail = uiItemDetail;
            uiInventoryPanel.allowTutorial = true;
            uiInventoryPanel.inventory = playerCharacter.inventory;
            // The null-conditional only skips this refresh. The settings below are still applied
            // when the player has no inventory.
            uiInventoryPanel.inventory?.Refresh();
            uiInventoryPanel.allowSecondInventory = true;
            uiInventoryPanel.allowSealSlots = true;
            uiInventoryPanel.SetUIItemDetail(uiItemDetail);
            // Controllability is fixed from the battle state at Awake. The slot-mark callback
            // below instead checks isBattling on every call.
            uiInventoryPanel.SetControllable(!Util.isBattling);
            // During battle, an occupied slot reports true with a localized message. Empty slots,
            // and any slot outside battle, report false with a null message.
            uiInventoryPanel.injectGetSlotSelectionMarkText = (UIInventorySlot uiSlot, out string msg) =>
            {
                msg = null;
                if (uiSlot?.item != null && Util.isBattling)
                {
                    msg = "战斗中无法调整背包".Localize();
                    return true;
                }

                return false;
            };
            // The list is rebuilt on each request, so the discard option appears only while an
            // item is selected and the current stage number is at least 1.
            uiInventoryPanel.getExtraToolOptions = () =>
            {
                List<MenuOption> options = new List<MenuOption>();
                Item selItem = uiInventoryPanel?.selectedUISlot?.item;
                if (selItem != null && Util.game.currentStageNumber >= 1)
                {
                    options.Add(new MenuOption("丢弃".Localize(),
                        () => Util.inputManager.func1Action, () =>
                        {
                            // The item's own removal check runs first. On refusal its message is
                            // shown as an error strip and nothing is removed.
                            if (!selItem.CanRemoveFromInventory(out string msg))
                            {
                                Util.OpenUIErrorMessageStrip(msg);
                                return;
                            }

                            Util.OpenUIMessageBox("确定要丢弃吗".Localize(),
                                () =>
                                {
                                    // The item captured when the options were built is removed by
                                    // its coordinate. One unit is then dropped at the player's
                                    // position with delayed pickup, and only after the
                                    // confirmation box is accepted.
                                    uiInventoryPanel.inventory.RemoveItem(selItem.coord);
                                    Util.DropItemDelayPickup(selItem, 1,
                                        playerCharacter.position);
                                }, () => { });
                        }));
                }

                return options;
            };
            // Refreshing here makes the newly assigned extra-option builder take effect right
            // away.
            uiInventoryPanel.RefreshToolButtons();

            uiItemDetail.allowShortcutSelect = true;
        }

        void OnDisable()
        {
            this.uiInventoryPanel?.CheckCloseAndShowMessage();
        }
    }
}
