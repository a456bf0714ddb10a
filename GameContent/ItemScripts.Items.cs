/*
 * Defines item behaviours and registers each one under its field name in a shared lookup as the
 * static fields initialise. Define builds an ItemScript, lets a callback attach onUse or onAddBuff
 * handlers, and then stores it in dict. The demonic wheel builds a pool of outcome settings and
 * draws two negative and six non-negative ones with a random source tied to the item id. It shows
 * them on a wheel overlay, picks the winner by weight up front, and applies it when the overlay
 * closes. The other items upgrade the stars of sacrifice-type items, double money or kind hearts,
 * or double some rewards at the next settle.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace GameContent
{
	public static partial class ItemScripts
	{
		/// <summary>
		/// This field has no initializer, and dict creates it on first access, so Define calls made
		/// from other static field initializers always find a dictionary whatever order the fields
		/// initialise in.
		/// </summary>
		private static Dictionary<string, ItemScript> _dict;

		public static Dictionary<string, ItemScript> dict => _dict ??= new();

		/// <summary>
		/// init runs before the script is stored, so the entry is fully configured once it is
		/// registered. A repeated id replaces the earlier script.
		/// </summary>
		public static ItemScript Define(Action<ItemScript>? init, [System.Runtime.CompilerServices.CallerMemberName] string id = null)
		{
			var result = new ItemScript(id);
			init?.Invoke(result);
			dict[id] = result;
			return result;
		}

		#region 恶魔转盘

		/// <summary>
		/// Describes one wheel segment: action is applied on a win and message is shown afterwards,
		/// while icon and countStr are drawn on the wheel. negative picks the pool and the colour,
		/// and chance is the selection weight.
		/// </summary>
		public class DemonWheelSetting
		{
			public Action action;
			public string message;
			public Sprite? icon;
			public string countStr;
			public bool negative;
			public float chance;

			/// <summary>
			/// The message and icon are resolved now, but the NPC is only created when action runs,
			/// at the user's position at that moment.
			/// </summary>
			public static DemonWheelSetting CreateRewardNpc(ItemUseContext ctx, string npcId, double count, bool negative, float chance)
			{
				return new DemonWheelSetting()
				{
					action = () =>
					{
						Util.CreateRewardNpc(npcId, count, ctx.user.position);
					},
					message = LocalizationUtil.Localize("掉落了{0}x{1}").TryFormat(Util.GetConfig(npcId, true)?.iconRichTextAndDisplayName, count),
					icon = Util.GetConfig(npcId, true)?.icon,
					countStr = $"{count}",
					negative = negative,
					chance = chance,
				};
			}

			/// <summary>
			/// The message uses the count read now, while action multiplies the count read when it
			/// runs. With 300 held and mul 1.5 the message reads a gain of 150; with mul 0.5 the
			/// difference is -150, which becomes a loss of 150.
			/// </summary>
			public static DemonWheelSetting MultiplyItemCount(ItemUseContext ctx, string itemId, double mul, bool negative, float chance)
			{
				return new DemonWheelSetting()
				{
					action = () =>
					{
						ctx.user.SetItemCount(itemId, ctx.user.GetItemCount(itemId) * mul);
					},
					message = LocalizationUtil.Localize("数量x{0}").TryFormat(mul) + "," + GetOrLoseString(itemId, ctx.user.GetItemCount(itemId) * (mul - 1f)),
					icon = Util.GetConfig(itemId, true)?.icon,
					countStr = $"x{mul}",
					negative = negative,
					chance = chance,
				};
			}

			/// <summary>
			/// countStr adds "+" only for positive counts, because a negative count already prints
			/// its own minus: 100 gives "+100" and -500 gives "-500".
			/// </summary>
			public static DemonWheelSetting AddItemCount(ItemUseContext ctx, string itemId, double count, bool negative, float chance)
			{
				var name = Util.GetConfig(itemId, true)?.iconRichTextAndDisplayName;
				return new DemonWheelSetting()
				{
					action = () =>
					{
						ctx.user.AddItem(itemId, count);
					},
					message = GetOrLoseString(itemId, count),
					icon = Util.GetConfig(itemId, true)?.icon,
					countStr = $"{(count > 0 ? "+" : null)}{count}",
					negative = negative,
					chance = chance,
				};
			}

			/// <summary>
			/// A negative count is negated so the loss message shows a positive amount. Zero takes
			/// the gain branch.
			/// </summary>
			static string GetOrLoseString(string itemId, double count)
			{
				if (count < 0)
				{
					return LocalizationUtil.Localize("失去了{0}x{1}").TryFormat(Util.GetConfig(itemId, true)?.iconRichTextAndDisplayName, Util.FormatCount(-count));
				}
				else
				{
					return LocalizationUtil.Localize("获得了{0}x{1}").TryFormat(Util.GetConfig(itemId, true)?.iconRichTextAndDisplayName, Util.FormatCount(count));
				}
			}

			/// <summary>
			/// The damage scales with current hp, not maximum hp: at 80 hp a percent of 0.5 deals
			/// 40.
			/// </summary>
			public static DemonWheelSetting TakeDamagePercent(ItemUseContext ctx, double damagePercent, float chance)
			{
				return new DemonWheelSetting()
				{
					action = () =>
					{
						ctx.user.TakeDamage(ctx.user.hp * damagePercent, null, true, true);
					},
					message = LocalizationUtil.Localize("失去了{0:P0}的生命值").TryFormat(damagePercent),
					icon = Util.GetSprite(BuiltinSpriteIds.ui_hp, true),
					countStr = "-{0:P0}".TryFormat(damagePercent),
					negative = true,
					chance = chance,
				};
			}

			/// <summary>
			/// The heal scales with maxHp, so a percent of 1 restores a full bar's worth.
			/// </summary>
			public static DemonWheelSetting HealPercent(ItemUseContext ctx, double healPercent, float chance)
			{
				return new DemonWheelSetting()
				{
					action = () =>
					{
						ctx.user.Heal(ctx.user.maxHp * healPercent);
					},
					message = LocalizationUtil.Localize("恢复了{0:P0}的生命值").TryFormat(healPercent),
					icon = Util.GetSprite(BuiltinSpriteIds.ui_hp, true),
					countStr = "+{0:P0}".TryFormat(healPercent),
					negative = false,
					chance = chance,
				};
			}

			/// <summary>
			/// General factory for outcomes that the specialised helpers do not cover.
			/// </summary>
			public static DemonWheelSetting Create(Action action, string message, Sprite? icon, string countStr, bool negative, float chance)
			{
				return new DemonWheelSetting()
				{
					action = action,
					message = message,
					icon = icon,
					countStr = countStr,
					negative = negative,
					chance = chance,
				};
			}
		}

		public static ItemScript item_demonicWheel = Define(scr =>
		{
			scr.onUse = ctx =>
			{
				// The list is rebuilt on each use because every factory captures ctx and reads the
				// current item counts into its message.
				DemonWheelSetting[] settings =
				[
					DemonWheelSetting.CreateRewardNpc(ctx, ConfigIds.npc_commonRewardNpc, 1f, false, 1f),
					DemonWheelSetting.CreateRewardNpc(ctx, ConfigIds.npc_commonRewardNpc, 2f, false, 0.2f),
					DemonWheelSetting.CreateRewardNpc(ctx, ConfigIds.npc_uncommonRewardNpc, 1f, false, 0.1f),

					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 1.2, false, 0.2f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 1.5, false, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 2, false, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 4, false, 0.005f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 1.2, false, 0.2f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 1.5, false, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 2, false, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 4, false, 0.005f),

					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 1.2, false, 0.2f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 1.5, false, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 2, false, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 4, false, 0.01f),

					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, 10000, false, 0.1f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, 2000, false, 0.2f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, 500, false, 0.8f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, 100, false, 1f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_hammer, 1, false, 0.1f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_goldHammer, 1, false, 0.01f),

					DemonWheelSetting.HealPercent(ctx, 1f, 0.4f),
					DemonWheelSetting.HealPercent(ctx, 0.5f, 0.8f),
					DemonWheelSetting.HealPercent(ctx, 0.2f, 1f),

					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 0.8, true, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 0.8, true, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 0.8, true, 0.1f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 0.5, true, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 0.5, true, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 0.5, true, 0.05f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_kindHeart, 0.2, true, 0.03f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_sinisterHeart, 0.2, true, 0.03f),
					DemonWheelSetting.MultiplyItemCount(ctx, ConfigIds.item_moneyItem, 0.2, true, 0.03f),

					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, -100, true, 0.5f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, -500, true, 0.4f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, -2000, true, 0.2f),
					DemonWheelSetting.AddItemCount(ctx, ConfigIds.item_moneyItem, -10000, true, 0.05f),

					DemonWheelSetting.TakeDamagePercent(ctx, 0.5f, 0.2f),
					DemonWheelSetting.TakeDamagePercent(ctx, 0.2f, 0.4f),
				];

				// A single random source drives the sampling, the shuffle and the weighted pick
				// below.
				var rand = Util.GetOrCreateRandomForStage(ctx.item.id);
				// Two segments come from the negative pool and six from the rest, and the shuffle
				// mixes them so negatives land at random positions.
				var selected = settings.Where(x => x.negative).GetRandomElements(rand, 2)
					.Concat(settings.Where(x => !x.negative).GetRandomElements(rand, 6))
					.Randomize(rand)
					.ToList();

				// Pairing each segment with its index lets the wheel be told which segment wins.
				// The choice is made before any animation, weighted by chance, so a 1.0 segment is
				// five times as likely as a 0.2 one.
				var selectedWeighted = selected
					.Select((x, i) => (x, i))
					.GetRandomElementByWeight(x => x.x.chance, rand);

				var wheel = Util.CreateUIOverlay<UILotteryWheelOverlay>();
				// Even-indexed segments are darkened to 0.8 so neighbours differ in colour. The
				// last tuple value is chance clamped to 0.5–1, so 0.005 is passed as 0.5.
				wheel.Setup(selected.Select((x, i) => (x.icon, x.countStr, (x.negative ? GameCore.ThemeColors.red : GameCore.ThemeColors.main).MultiplyRGB(i % 2 == 0 ? 0.8f : 1f), Mathf.Clamp(x.chance, 0.5f, 1f))).ToArray(), selectedWeighted.i);
				// The outcome is applied only when the overlay closes, after the spin has been
				// shown.
				wheel.onClose = () =>
				{
					selectedWeighted.x.action?.Invoke();
					if (selectedWeighted.x.message is { })
					{
						ctx.ShowUIUseItemMessage(selectedWeighted.x.message);
					}
				};
					
				// Closing automatically after five seconds fires onClose, which applies the
				// result.
				wheel.StartWaitForSeconds(5f, () =>
				{
					wheel.CloseWithAnimation();
				});
			};
		}, nameof(item_demonicWheel));

		#endregion

		#region 升级卷

		public static ItemScript item_upgradeScroll = Define(scr =>
		{
			scr.onUse = ctx =>
			{
				// Cancelling drops the scroll back near the user instead of losing it, while
				// confirming only reports the upgraded item.
				Util.OpenUIItemSelectorToUpgradeStar(ctx.user?.inventory, null, w =>
				{
					w.onConfirm += s =>
					{
						ctx.ShowUIUseItemMessage(LocalizationUtil.Localize("升星了{0}").TryFormat(s?.item?.iconAndStarRichTextAndDisplayName));
					};
					w.onCancel += () =>
					{
						Util.DropItemDelayPickup(ctx.item, 1, ctx.user.position);
					};
				});
			};
		}, nameof(item_upgradeScroll));

		#endregion

		#region 星之碎片

		public static ItemScript item_starFragment = Define(scr =>
		{
			scr.onUse = ctx =>
			{
				var user = ctx.user;
				// Each candidate is tagged with false for an inventory item or true for an item
				// lying on the ground. The tag later adds the on-ground note to the message.
				var invWeaponSlots = user?.inventory?.GetSlots()?.Where(x => x?.item?.canUpgradeStar == true && x?.item?.IsType(ConfigIds.type_Sacrifice) == true)?.Select(x => (x?.item, false));
				var droppedItems = DroppedItem.idToDroppedItemsDict?.Values?.SelectManyOrEmpty(x => x)?.Where(x => x?.item?.canUpgradeStar == true && x?.item?.IsType(ConfigIds.type_Sacrifice) == true)?.Select(x => (x?.item, true));

				// The lowest-star candidates come first and at most three are taken, so the
				// weakest sacrifices are upgraded.
				var toUpgrades = Util.TryConcatAll(invWeaponSlots!, droppedItems!)?.OrderBy(x => x.item?.star)?.Take(3)?.ToHashSet();
				// With no candidates, the fragment is dropped back near the user so the use costs
				// nothing.
				if (toUpgrades.IsNullOrEmpty())
				{
					ctx.ShowUIUseItemMessage("没有可升星的祭品");
					Util.DropItemDelayPickup(ctx.item, 1, user.position);
					return;
				}
				foreach (var toUpgrade in toUpgrades!)
				{
					toUpgrade.item.UpgradeStar();
				}

				// Lists every upgraded item on its own line and marks those on the ground.
				ctx.ShowUIUseItemMessage(LocalizationUtil.Localize("升星了以下道具：") + "\n" + toUpgrades?.Select(x => x.item?.iconAndStarRichTextAndDisplayName + (x.Item2 ? LocalizationUtil.Localize("（在地上）") : "")).JoinStrings("\n"));
			};
		}, nameof(item_starFragment));


		#endregion


		#region 祝已经有东西的人

		public static ItemScript item_doubleMoney = Define(scr =>
		{
			scr.onUse = ctx =>
			{
				// Money is doubled through the context helper, which also reports the change.
				ctx.MultiplyItemCountAndShowUIUseItemMessage(ConfigIds.item_moneyItem, 2);
			};
		}, nameof(item_doubleMoney));

		public static ItemScript item_doubleMaxHp = Define(scr =>
		{
			scr.onUse = ctx =>
			{
				ctx.MultiplyItemCountAndShowUIUseItemMessage(ConfigIds.item_kindHeart, 2);
			};
		}, nameof(item_doubleMaxHp));

		/// <summary>
		/// The buff waits for the target's next settle, doubles the qualifying rewards and then
		/// spends one stack.
		/// </summary>
		public static ItemScript item_doubleNextStageReward = Define(scr =>
		{
			scr.onAddBuff = ctx =>
			{
				ctx.buff?.ListenTarget(x => x.onSettle, info =>
				{
					// A buff with no target ignores the settle.
					if (ctx.buff?.target == null)
					{
						return;
					}

					// A settle with no rewards keeps the stack, so the buff carries over to a
					// later settle.
					if (info.itemRewards.IsNullOrEmpty())
					{
						return;
					}

					// Doubling adds the base count to extraCount: a reward of 3 gains 3 extra,
					// however much extra it already had.
					info.itemRewards?.Where(x => Predicate(x.item))?.Foreach(x =>
					{
						x.extraCount += x.count;
					});

					// The note is added and the stack is spent even when no reward passes
					// Predicate.
					info.AddUIField(ctx.buff.iconRichTextAndDisplayName, LocalizationUtil.Localize("使奖励翻倍了"));
					ctx.buff.RemoveCountFromTarget(1);

					// Null items are rejected. NPC-type items are rejected unless they are also
					// item boxes. Items matching this buff's own item id are rejected, so the buff
					// never doubles itself.
					static bool Predicate(Item item)
					{
						if (item == null)
						{
							return false;
						}

						if (item?.IsType(ConfigIds.type_Npc) is true && item?.IsType(ConfigIds.type_ItemBox) is false)
						{
							return false;
						}

						if (item?.IsType(ConfigIds.item_doubleNextStageReward) is true)
						{
							return false;
						}

						return true;
					}
				});
			};

		}, nameof(item_doubleNextStageReward));

		#endregion
	}
}
