/*
 * Turns command tokens in description text into live game values, opens item-tree windows for
 * talents and inventories, builds message and option windows, rewrites custom tags into rich text,
 * and exports loaded config data into per-file cfg text. FormatCommandString hands FormatCommand a
 * resolver that picks a value by command name, using the field, inventory and item passed in as
 * context. The talent helpers capture the player's talent data in closures that the window
 * callbacks read and change later. Message boxes go through OpenUITextOptions, and the export
 * reads cloned configs from result, grouped by their file-name field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

using Steamworks;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

using Events = UnityEngine.Events;
using Navigation = UnityEngine.UI.Navigation;

namespace GameCore
{
	public static partial class Util
	{
		public static string FormatCommandString(string str, ConfigAccessor? fieldConfig, string valueStr, EquippedField? field, Inventory? ownerInventory, Item? item, Func<Command?, string>? fallback = null)
		{
			// The resolver is called once per command found in str. A matched name returns its own
			// text, and unmatched names fall through to the line after the switch.
			string fallbackFunc_str = str.FormatCommand(cmd =>
			{
				switch (cmd?.name)
				{
					case "red": return cmd?.child0?.valueString?.AddRichTagColor(ThemeColors.red);
					case "yellow": return cmd?.child0?.valueString?.AddRichTagColor(ThemeColors.yellow);

					case "genericArg":
						{
							var arg = cmd?.child0;
							// With no first child the index -1 is passed; otherwise the child is
							// cast to int to choose which field text to show.
							return Util.GetSomeFieldText(fieldConfig, arg is null ? -1 : (int)arg);
						}
					case "value": return valueStr;
					// Returns null straight from the resolver, so this case never reaches the
					// fallback delegate below.
					case "novalue": return null;
					case "playerLevel": return playerCharacter.level.ToString();
					// Release builds show one localized label and other builds another; both are
					// wrapped in the same clickable link with id storePage.
					case "wishlistOrStorePage": return "<link=\"storePage\"><color=#77CCFF><u>{0}</u></color></link>".TryFormat(isReleaseVersion ? LocalizationUtil.Localize("跳转Steam网页") : LocalizationUtil.Localize("添加愿望单"));
					// The field's final numeric value is used as a key into
					// characterOrderToConfig.
					case "valueCharacterOrderToDisplay": return configManager.characterOrderToConfig.TryGetValue((int)(field?.GetFinalValueNumber()).Value)?.iconRichTextAndDisplayNameOrMisty;
					case "valueItemCount": return (ownerInventory?.GetItemCount(field.valueString) ?? 0).FormatCount(2);
					case "valueLinkedItemCount": return (item?.GetParentCountByPool(field?.valueString) ?? 0).FormatCount(2);
					// Sums starCount over the item's parent items that are in the field's pool; a
					// null item or null result gives 0.
					case "valueLinkedItemTotalStarCount": return (item?.GetParentItems(x => x?.IsInPool(field?.valueString) == true)?.Sum(x => x.spawnParam.starCount) ?? 0).FormatCount(2);
					case "valueLinkedItemTotalPrice": return (item?.GetParentItems(x => x?.IsInPool(field?.valueString) == true)?.Sum(x => x.spawnParam.price) ?? 0).FormatCount(2);
					case "valueSurroundingItemsTotalPrice": return (item?.GetSurroundingItems(x => x?.IsInPool(field?.valueString) == true)?.Sum(x => x.spawnParam.price) ?? 0).FormatCount(2);
					case "valueSurroundingItemCount": return (item?.GetSurroundingItems(x => x?.IsInPool(field?.valueString) == true)?.Count() ?? 0).FormatCount(2);
					// Counts slots whose item has at least one enchantment whose source item is in
					// the field's pool.
					case "valueHasEnchantmentItemCount": return (ownerInventory?.GetSlots()?.Count(slot =>
					{
						if (slot == null) return false;
						return slot.item?.enchantFromItems?.Any(e =>
						{
							if (e == null) return false;
							return e.sourceItem?.IsInPool(field?.valueString) == true;
						}) == true;
					}) ?? 0).FormatCount(2);
					// Counts slots whose item is of the field's type and also has at least one
					// resonance item.
					case "valueResonanceItemCount": return (ownerInventory?.GetSlots()?.Count(slot =>
					{
						if (slot == null) return false;
						return slot.item?.IsType(field?.valueString) == true
							&& slot.item?.resonanceItems?.Any() == true;
					}) ?? 0).FormatCount(2);
					case "emptySlotCount": return (ownerInventory == null ? 0 : Util.GetEmptySlotCountInMainDepth(ownerInventory)).FormatCount(2);

					case "valueNearbyItemCount": return (item?.GetNearbyItems(x => x.IsInPool(field?.valueString))?.Count() ?? 0).FormatCount(2);
					case "valueLinkedToThisItemCount": return (item?.GetChildCountByPool(field?.valueString) ?? 0).FormatCount(2);
					case "valueItemBuyCount": return (ownerInventory?.itemBuyCountDict.TryGetValue(field?.valueString) ?? 0).FormatCount(2);
					case "valueItemSellCount": return (ownerInventory?.itemSellCountDict.TryGetValue(field?.valueString) ?? 0).FormatCount(2);
					case "parentItem": return item.parent?.iconRichTextAndDisplayName;
					case "willBecomeParentItem":
						{
							string fallbackReason = null;
							// CanSetItem runs only when an inventory is given; with none, fail
							// stays false and no failure note is added.
							bool fail = ownerInventory is null ? false : !ownerInventory.CanSetItem(item?.coord ?? default, item?.parent, out fallbackReason);
							string line = LocalizationUtil.Localize("将变成:{0}").TryFormat(item?.parent?.iconRichTextAndDisplayName);
							// When the move would fail, the red reason from CanSetItem is appended
							// after the line built just above.
							if (fail)
							{
								line += LocalizationUtil.Localize("(但是会失败：{0})").TryFormat(fallbackReason.AddRichTagColor(ThemeColors.red));
							}
							return line;
						}
				}
				// The null-coalescing means a fallback that returns null also ends in the
				// command's string conversion.
				return fallback?.Invoke(cmd) ?? (string)cmd;
			});
			return fallbackFunc_str;
		}
		public static int GetEmptySlotCountInMainDepth(Inventory inventory)
		{
			// Only the main layer is counted, and an inventory without one reports 0.
			var mainLayer = inventory.GetMainLayer();
			if (mainLayer == null)
				return 0;
			return mainLayer.GetEmptySlots().Count();
		}

		public static IReadOnlyList<Entity> SortEntitiesByDistanceAscending(List<Entity> entities, Vector3 center)
		{
			// Sorts the caller's list in place and returns that same instance. Example: distances
			// 5, 2, 9 from center come out ordered 2, 5, 9.
			entities.Sort((a, b) => Vector3.Distance(a.position, center).CompareTo(Vector3.Distance(b.position, center)));
			return entities;
		}

		public static void AddTalentTreeToStackStackIfHasTalentItem(PlayerCharacter cha, Action<UIItemTree>? init = null, Action<ConfigAccessor?>? onSelect = null)
		{
			var talentData = cha.talentData;
			var typeId = talentData.typeId;
			// The selected item id is kept per talent type, and this reads the value held at the
			// moment the window opens.
			var btnSelItemId = talentData.slotTypeIdToSelectedItemIdDict.GetOrDefault(typeId);
			var inv = cha.inventory.All(i => i.config.IsType(typeId));
			// allowSelect is captured once here, so later changes to noInput do not affect this
			// window.
			var allowSelect = cha.inventory.noInput;
			Util.OpenUIItemTree(inv, ui =>
			{
				// Confirm checking and confirm handling share CanSelectTalentItem, so a blocked
				// confirm is also ignored if it fires anyway.
				ui.checkConfirm += (out string? reason) =>
				{
					return CanSelectTalentItem(ui.selectedItem, out reason);
				};
				ui.onConfirm += () =>
				{
					if (CanSelectTalentItem(ui.selectedItem, out var reason) == false) return;
					SetSelectTalentItem(ui.selectedUISlot?.itemConfig);
				};
				// On close, if the item selected at open time can no longer be selected, the first
				// selectable item is stored instead, or null when none qualifies.
				ui.onClose += () => 
				{
					var btnSelItem = inv.GetSlots().FirstOrDefault(x => x?.item?.id == btnSelItemId)?.item;
					if (!CanSelectTalentItem(btnSelItem, out var reason))
					{
						SetSelectTalentItem(GetFirstSelectTalentItem()?.config);
					}
				};
				if (allowSelect == false)
				{
					ui.confirmButton.SetActive(false);
				}

				init?.Invoke(ui);
			});
			// Returns false with a null reason when selection is not allowed or the item is null;
			// otherwise the item decides and supplies the reason.
			bool CanSelectTalentItem(Item? item, out string? reason)
			{
				reason = null;
				if (allowSelect == false)
					return false;
				if (item == null) return false;
				return item.CanSelectTalent(out reason);
			}
			void SetSelectTalentItem(ConfigAccessor? itemCfg)
			{
				// Writes the id into the per-type dictionary (null when no config) before
				// notifying onSelect.
				talentData.slotTypeIdToSelectedItemIdDict[typeId] = itemCfg?.id;
				onSelect?.Invoke(itemCfg);
			}
			Item? GetFirstSelectTalentItem()
			{
				return inv.GetSlots().FirstOrDefault(x => CanSelectTalentItem(x.item, out _))?.item;
			}
		}

		public static void AddTalentToUIStack(PlayerCharacter cha, bool isTalentTree = false, string? title = null, Inventory? inventory = null, Action<UIItemTree>? init = null)
		{
			// Only in talent-tree mode on platforms with this flag is the input scheme forced to
			// the controller scheme before the window opens.
			if (isTalentTree && PlatformManager.instance.flags.HasFlags(PlatformFlags.IsOmniControlSupported))
			{
				inputManager.currentInputScheme = inputManager.controllerScheme;
			}
			// Without a given inventory, one is built from the character's distinct talent tree
			// items, one slot per element.
			inventory = (inventory ?? Inventory.CreateFromItemConvert(cha.GetDistinctTalentTreeInventory(), elem => new InventorySlot(elem)))!;
			OpenUIItemTree(inventory, ui =>
			{
				var uiInv = ui.uiInventory;
				var uiGroup = uiInv.uiInventoryItemGroup;
				var talentData = cha.talentData;
				uiInv.titleText.SetText(title);
				uiInv.inventory = inventory;
				uiGroup.allowLockedAndUndiscovered = true;
				uiGroup.uiItemDetail.getMenuOptions = item =>
				{
					// Locked items get no options at all, while unlocked items get a list that may
					// be empty.
					if (!item.isUnlocked) return null;
					List<MenuOption> r = new List<MenuOption>();
					if (isTalentTree)
					{
						if (item?.config != null)
						{
							if (item?.IsType(ConfigIds.type_PlayerCharacter) == false)
							{
								void AddMenuOption(string text, Func<InputAction?> getShortcut, Action action, Func<bool>? checkInteractable)
								{
									// Each option has navigation turned off and its click sounds
									// cleared; the actions below play their own sounds instead.
									r.Add(new(text, getShortcut, action) { navigation = new() { mode = Navigation.Mode.None }, checkInteractable = checkInteractable, initButton = b => { b.clickSoundIds = null; } });
								}
								// The learn option uses func3Action as its shortcut and stays
								// interactable until the talent is fully learned.
								AddMenuOption(LocalizationUtil.Localize("获得{0}").TryFormat(LocalizationUtil.Localize("(消耗{0}{1})").TryFormat(BuiltinSpriteIds.ui_talentPoint.AddRichTagSpriteName(), item.upgradeTalentCost)), () => { return inputManager.func3Action; }, () =>
								{
									if (item.LearnTalentTraverse(talentData, out var msg))
									{
										Util.PlaySound(SoundIds.talentUpgrade);
									}
									else
									{
										if (msg != null)
										{
											// A failed learn shows its message in red in an error
											// strip (0.5f is passed), and the UI refreshes whether
											// or not learning worked.
											Util.OpenUIErrorMessageStrip(msg.AddRichTagColor(ThemeColors.red), 0.5f);
										}
									}
									RefreshUIAndSelectFirstNonLocked();
								}
								, () =>
								{
									return !item.isTalentLearnedFully;
								});
								// The reset option uses func4Action as its shortcut and is
								// interactable only while talentLevel is above 0.
								AddMenuOption(LocalizationUtil.Localize("重置"), () => { return inputManager.func4Action; }, () =>
								{
									item.RefundTalentTraverse(talentData);
									RefreshUIAndSelectFirstNonLocked();
									Util.PlaySound(SoundIds.talentDowngrade);
								}
								, () =>
								{
									return item.talentLevel > 0;
								});
							}
						}
					}
					return r;
				};
				// Runs once before the slot is selected and init runs, so the info text and detail
				// are filled on first show.
				RefreshUIAndSelectFirstNonLocked();
				Util.SetSelectedUI(ui?.selectedUISlot?.gameObject);
				init?.Invoke(ui);

				void RefreshUIAndSelectFirstNonLocked()
				{
					// The info line shows the talent point count only in talent-tree mode;
					// otherwise it is set to null.
					uiInv.infoText.SetText(isTalentTree ? LocalizationUtil.Localize("{0}灵识点:{1}").TryFormat(BuiltinSpriteIds.ui_talentPoint.AddRichTagSpriteName(), talentData.talentPoint) : null);
					uiGroup.Refresh();
					// Re-pointing the detail at the selected slot makes it show the new level and
					// rebuild its menu after a learn or reset.
					uiGroup.SetUIItemDetailSlot(uiGroup.selectedUISlot);
				}
			});
		}

		public static void OpenUITextOptions(string msg, IList<(string text, Action action)> options)
		{
			// w is declared before assignment so the open callback and button actions can refer to
			// the window.
			UIGenericWindow? w = null;
			w = Util.OpenUIGenericWindow(new()
			{
				getContentWidgets = GetContentWidgets
			}, () => 
			{
				if (w)
				{
					// After opening, selects the first child of the panel's second child.
					Util.SetSelectedUI(w?.panel?.GetChild(1)?.GetChild(0)?.gameObject);
				}
			});

			IEnumerable<Component> GetContentWidgets()
			{
				yield return UIFactory.Text(msg);
				// With no options, only the message text is shown and no button row is built.
				if (options.Count > 0)
				{
					HorizontalLayoutGroup optGrp = UIFactory.HorizontalLayoutGroup();
					optGrp.SetLayoutGroupChildForceExpand(true, true);
					for (int i = 0; i < (options?.Count ?? 0); i++)
					{
						var (text, action) = options[i];
						var btn = UIFactory.Button(text, () =>
						{
							// Clicks after the window stops showing are ignored; otherwise the
							// option's action runs and then the window closes with animation.
							if (w?.isShowing != true)
								return;
							action?.Invoke();
							w.CloseWithAnimation();
						});
						optGrp.AddChildUI(btn);
					}
					yield return optGrp;
				}
			}
		}

		/// <summary>确认框; 有 onCancel 时才显示取消按钮</summary>
		public static UIGenericWindow OpenUIMessageBox(string msg, Action onClick = null, Action onCancel = null)
			=> OpenUIMessageBox(msg, onCancel == null
				? new[] { (LocalizationUtil.Localize("确认"), onClick) }
				: new[] { (LocalizationUtil.Localize("确认"), onClick), (LocalizationUtil.Localize("取消"), onCancel) });

		public static UIGenericWindow OpenUIMessageBox(string msg, params IList<(string name, Action action)> options)
		{
			OpenUITextOptions(msg, options);
			// Returns the current overlay cast to UIGenericWindow, which is null if that overlay
			// is another type.
			return UIOverlay.currentUIOverlay as UIGenericWindow;
		}

		/// <summary>把窗口移到屏幕右侧作为操作菜单, 只能通过选项关闭</summary>
		public static UIGenericWindow SetToRightMenu(UIGenericWindow w)
		{
			var panel = w?.panel;
			if (panel == null) return w;
			w.allowCloseByCloseButton = false;
			// Anchors and pivots at the right middle of the parent, then shifts the panel 40 units
			// left of the edge.
			panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(1f, 0.5f);
			panel.anchoredPosition = new Vector2(-40f, 0f);
			return w;
		}

		/// <summary>
		/// Calls open at once; no stack of openers is kept here.
		/// </summary>
		public static void AddToUIStack(Action open) => open?.Invoke();

		public static void AddInventoryToUIStack(Inventory inventory, string? title = null, Action<UIItemTree>? init = null)
		{
			Util.AddToUIStack(() =>
			{
				Util.OpenUIItemTree(inventory, ui =>
				{
					var uiInv = ui.uiInventory;
					var uiGroup = uiInv.uiInventoryItemGroup;
					uiInv.titleText.SetText(title);
					uiInv.inventory = inventory;
					uiInv.infoText.SetText("");
					uiGroup.Refresh();
					uiGroup.allowLockedAndUndiscovered = true;
					uiGroup.SetUIItemDetailSlot(uiGroup.selectedUISlot);
					Util.SetSelectedUI(ui?.selectedUISlot?.gameObject);
					init?.Invoke(ui);
				});
			});
		}

		public static string ReplaceTagsForRichText(string str, object? debugInfo = null)
		{
			// Matches spans like <tag.a|b>text</tag>; the lazy match ends each span at the first
			// closing tag that follows.
			string result = Regex.Replace(str, @"<tag\.([^>]+)>(.*?)</tag>", match =>
			{
				string content = match.Groups[2].Value;
				string[] tags = match.Groups[1].Value?.Split("|");

				StringBuilder sb = new();
				// Opening tags are written in listed order and closing tags in that same order.
				// Example: a and b mapping to b and size=20 give <b><size=20>text</b></size>.
				tags.Foreach(tag =>
				{
					string tag2 = GetRichTagId(tag);
					sb.Append($"<{tag2}>");
				});
				sb.Append(content);
				tags.Foreach(tag =>
				{
					string tag2 = GetRichTagId(tag);
					// Keeps only the part before the first equals sign, so size=20 closes as
					// </size>.
					sb.Append($"</{tag2?.Split("=", 2)?.Elem(0)}>");
				});
				return sb.ToString();

				string GetRichTagId(string tagName, bool logError = true)
				{
					if (Util.richTagNameToIdDict.TryGetValue(tagName, out string richTagId))
					{
						return richTagId;
					}
					else
					{
						if (logError)
						{
							Debug.LogError(LocalizationUtil.Localize("没有找到富文本tag:{0}\n{1}").TryFormat(tagName, debugInfo));
						}
						// Unknown names are logged together with debugInfo and then used as
						// written.
						return tagName;
					}
				}
			});
			return result;
		}
		public static string gameConfigPath => AssetManager.GetEditorExternalResourcesPath("Config");

		/// <summary>配置目录下的 json 数据, 按文件名</summary>
		public static Dictionary<string, JToken> OpenJsonData()
		{
			// Maps each json file name without extension to its parsed content; a missing folder
			// gives an empty dictionary.
			return Directory.Exists(gameConfigPath)
				? Directory.GetFiles(gameConfigPath, "*.json").ToDictionary(Path.GetFileNameWithoutExtension, x => JToken.Parse(File.ReadAllText(x)))
				: new();
		}

		/// <summary>已加载的所有配置数据的副本</summary>
		public static IEnumerable<ConfigData> result => GetConfigs().Select(x => x.configData.Clone());

		public static void DoExportDataToCfgs()
		{
			string saveFolderPath = $"{Path.GetDirectoryName(Util.gameConfigPath)}/DataMod/";
			string fieldId_category = ConfigIds.field_fileName;

			List<string> r = new();
			var jDataDict = Util.OpenJsonData();
			// Groups the cloned configs by their file-name field; groups with a null or empty name
			// write nothing.
			Util.result.GroupBy(x => x.GetFieldString(fieldId_category)).ToList().ForEach(g =>
			{
				var fileNameNoEx = g.Key;
				if (fileNameNoEx.IsNullOrEmpty())
					return;

				string resPath = saveFolderPath + "/" + fileNameNoEx + ".cfg";

				string content = g.Select(config =>
				{
					// The file-name field is removed from each clone before serializing, so it
					// does not appear in the cfg text.
					config.RemoveField(fieldId_category);
					return config.ToString();
				}).JoinStrings("\n\n");

				r.Add(fileNameNoEx);
				// Configs of one group are joined with a blank line between them and written as a
				// single file.
				File.WriteAllText(resPath, content);
			});

			StringBuilder allCategoriesInfo = new StringBuilder();
			foreach (var cat in r)
			{
				allCategoriesInfo.AppendLine(cat);
			}
			// Logs every written file name, one per line.
			Debug.Log(allCategoriesInfo.ToString());
		}
	}
}
