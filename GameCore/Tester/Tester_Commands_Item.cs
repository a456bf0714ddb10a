/*
 * Registers item, economy and progression cheats. Several commands read an item name from the
 * clipboard, resolve it with GetConfigSmart and show an error strip when nothing matches. Others
 * act on the item selected in an open shop or in the most recent item detail view.
 */
using Febucci.UI.Core;
using System;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_Item()
		{
			AddCommand("AddItemToShopFromClipboard", "添加剪贴板道具到商店".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				var itemName = GUIUtility.systemCopyBuffer;
				var itemCfg = GetConfigSmart(itemName);
				if (itemCfg == null)
				{
					Util.OpenUIErrorMessageStrip("Not found:" + itemName, 0.5f);
					return;
				}
				(UIOverlay.currentUIOverlay as UIShop)?.AddItem(Item.Create(itemCfg.id));
			});

			AddCommand("CreateDroppedItemFromClipboard", "生成剪贴板的掉落物".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				var itemName = GUIUtility.systemCopyBuffer;
				var itemCfg = GetConfigSmart(itemName);
				if (itemCfg == null)
				{
					Util.OpenUIErrorMessageStrip("Not found:" + itemName, 0.5f);
					return;
				}
				// Drops one item within half a unit of the player, on the horizontal plane.
				DroppedItem.Create(itemCfg.id, 1, Util.playerCharacter.position + UnityEngine.Random.insideUnitSphere.SetY(0) * 0.5f);
			});

			AddCommand("SelectItemAndUpgradeStar", "选择物品并升星".I18NFinal(), "物品".I18NFinal(), () =>
			{
				Util.OpenUIItemSelectorToUpgradeStar();
			});

			AddCommand("AddMoney9999", "添加钱9999".I18NFinal(), "物品".I18NFinal(), KeyCode.M, () =>
			{
				Util.player.AddItem(ConfigIds.item_moneyItem, 9999);
			});

			AddCommand("AddTalentPoint100", "添加灵识100".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				// Adds 100 talent points to every character in the persistent player data, not
				// only the current one.
				Util.app.persistentGameData.player.characters.Values.Foreach(x =>
				{
					x.talent.talentPoint += 100;
				});
			});

			AddCommand("Levelup", "升级".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				Util.player.character.AddExp(GameFormulas.GetLevelupExp(Util.player.character.level));
			});

			AddCommand("Levelupx10", "升级x10".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				// The level is read again on each pass, so each grant matches the requirement of
				// the new level.
				for (var i = 0; i < 10; i++)
				{
					Util.player.character.AddExp(GameFormulas.GetLevelupExp(Util.player.character.level));
				}
			});

			AddCommand("AddItemStar", "将道具升星".I18NFinal(), "物品".I18NFinal(), KeyCode.I, () =>
			{
				UpgradeSelectedItemStar();
			});

			// Does nothing unless a shop is open with a slot selected; the inventory refresh shows
			// the new star.
			static void UpgradeSelectedItemStar()
			{
				var ui = UIOverlay.currentUIOverlay as UIShop;
				if (ui?.selectedUISlot is not { } slot)
				{
					return;
				}
				slot.item.UpgradeStar(out var _);
				ui.playerInventory?.Refresh();
			}

			AddCommand("UnlockSelected", "解锁选中的道具".I18NFinal(), "物品".I18NFinal(), KeyCode.A, () =>
			{
				UnlockSelectedItem();
			});

			static void UnlockSelectedItem()
			{
				// The selection is the item of the last entry in UIInventoryItemDetail.all.
				var item = UIInventoryItemDetail.all?.LastOrDefault()?.item;
				if (item == null)
				{
					Util.OpenUIErrorMessageStrip("No item selected", 0.5f);
					return;
				}
				Util.app.unlockedItemIds.Add(item.id);
				Util.app.discoveredItemIds.Add(item.id);
				UIMessageStrip.Show("解锁了：{0}".I18NFinal().TryFormat(item.iconRichTextAndDisplayName), 0.5f);
			}

			AddCommand("ResetCurrentCharacterUnlockedItems", "重置当前角色解锁道具进度".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				var app = Util.app;
				var chaCfg = Util.playerCharacter?.config;
				if (app == null || chaCfg == null)
				{
					Util.OpenUIErrorMessageStrip("Character not ready", 0.5f);
					return;
				}
				// Picks unlocked item ids belonging to the current character. These are shared
				// items, with no dedicated characters, whose unlock order equals the character's
				// order, plus dedicated items that include this character. The ids are copied to
				// an array before removal, so the sets are not changed while being enumerated.
				var unlockedItemIds = app.unlockedItemIds.EmptyIfNull().Where(id =>
				{
					var cfg = Util.GetConfig(id);
					if (cfg == null || !cfg.IsType(ConfigIds.type_Item))
					{
						return false;
					}
					var shared = cfg.dedicatedCharacterIds == null && cfg.unlockByCharacterOrder == chaCfg.order;
					var exclusive = cfg.dedicatedCharacterIds != null && cfg.IsDedicatedForCharacter(chaCfg);
					return exclusive || shared;
				}).ToArray();
				unlockedItemIds.Foreach(id =>
				{
					app.unlockedItemIds.Remove(id);
					app.discoveredItemIds.Remove(id);
				});
				UIMessageStrip.Show("已重置当前角色解锁道具进度：{0} 项".I18NFinal().TryFormat(unlockedItemIds.Length), 0.5f);
			});

			AddCommand("RemoveItemFromClipboard", "移除剪贴板中的物品".I18NFinal(), "物品".I18NFinal(), KeyCode.None, () =>
			{
				var itemName = GUIUtility.systemCopyBuffer;
				var itemCfg = GetConfigSmart(itemName);
				if (itemCfg == null)
				{
					Util.OpenUIErrorMessageStrip("Not found:" + itemName, 0.5f);
					return;
				}
				Util.player.character.RemoveItem(itemCfg.id, 1);
			});
		}
	}
}
