/*
 * Registers the scenario commands that scenario scripts can call, each as a static
 * ScenarioCommandScript in a shared dictionary keyed by command id and argument count. Each
 * definition attaches up to two delegates: prepare works out what a command will do before it runs
 * (description text, the item to show, whether it can be used, and a prepared value), and run
 * carries it out, usually reading that prepared value. The menu-option command ties these
 * together: it builds child contexts from its own arguments, prepares them to label and enable the
 * option, and runs them in sequence when the option is picked. Commands that open UI or wait set
 * ctx.waiting and clear it from a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameCore;
using UnityEngine;
using static GameCore.RandomExtension;
using static GameCore.StringExtension;
using static GameCore.Util;

namespace GameContent
{
    public static class ScenarioCommandScripts
    {
        /// <summary>
        /// Backing store for the registry; it stays null until the first access through dict.
        /// </summary>
        static Dictionary<(string id, int argCount), ScenarioCommandScript> _dict;
        /// <summary>
        /// Lazily created, so Define calls made from the static field initializers below can write
        /// into it no matter which field is initialized first.
        /// </summary>
        public static Dictionary<(string id, int argCount), ScenarioCommandScript> dict => _dict ??= new Dictionary<(string id, int argCount), ScenarioCommandScript>();

        /// <summary>
        /// Short form that takes the argument signature as text, for example "ConfigId,Number?",
        /// and parses it into argument definitions before delegating to the array overload.
        /// </summary>
        public static ScenarioCommandScript Define(string name, string argCode, Action<ScenarioCommandScript> init = null, [CallerMemberName] string id = null)
        {
            return Define(name, ScenarioCommandArgDefinition.ParseArgs(argCode), init, id);
        }

        /// <summary>
        /// Main registration path. The compiler fills id through CallerMemberName when the caller
        /// passes none, so a definition made in a field initializer uses the calling member's name
        /// as its id.
        /// </summary>
        public static ScenarioCommandScript Define(string name, ScenarioCommandArgDefinition[] args, Action<ScenarioCommandScript> init, [CallerMemberName] string id = null)
        {
            var cmd = new ScenarioCommandScript(id)
            {
                name = name,
                args = args
            };

            // init runs before registration so that the prepare and run delegates it assigns are
            // already present when the entry is stored.
            init?.Invoke(cmd);
            // The key combines id with argCount, so one id can have entries of different arity;
            // defining the same id and count again replaces the earlier entry.
            dict[(id, cmd.argCount)] = cmd;
            return cmd;
        }

        /// <summary>
        /// The (string)null cast makes the call pick the text overload instead of the array
        /// overload, since null converts to both.
        /// </summary>
        public static ScenarioCommandScript Define(string name, Action<ScenarioCommandScript> init, [CallerMemberName] string id = null) => Define(name, (string)null, init, id);


        /// <summary>
        /// Shop entry: prepare rolls one item and checks that the player can buy it, and run
        /// charges the price and hands the item over.
        /// </summary>
        public static ScenarioCommandScript BuyShopItem = Define("商品", "ConfigId", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var id = ctx.arg0;

                // The item comes from the config id through a random source built from
                // ctx.randomId, and run later reuses this same instance through preparedObj.
                var item = CreateRandomRewardItemForScenario(id, CreateRandom(ctx.randomId));
                var player = playerCharacter;

                if (item != null)
                {
                    ctx.descriptionItem = item;
                    ctx.preparedObj = item;
                    // Shopping data is looked up with cmd.id as its key, so purchase counts for
                    // this command are kept apart from other shopping data.
                    ctx.interactable = UIShop.CheckBuyItem(player.inventory, player.data?.GetOrCreateShoppingData(cmd.id), item, out var failedReason, ignoreReach: false);
                    // When the purchase is blocked, the failure reason is appended on its own line
                    // under the price; when it is allowed, that slot gets null.
                    ctx.description = LocalizationUtil.Localize("{0}(需要:{1}){2}").TryFormat(item?.iconRichTextAndDisplayNameWithAffix, item?.priceRichText, !ctx.interactable ? "\n" + failedReason : null);
                }
            };

            // Does not check ctx.interactable again; the menu option built by AddMenuOption is
            // what keeps a blocked purchase from running.
            cmd.run = ctx =>
            {
                var item = ctx.preparedObj as Item;
                if (item == null)
                    return;

                var player = playerCharacter;
                UIMessageStrip.Show(LocalizationUtil.Localize("获得了{0}，减少{1}").TryFormat(item.iconRichTextAndDisplayNameWithAffix, item.priceRichText), showTime: 0.5f);

                // The price is cast to int before removal, so a fractional price such as 12.7
                // takes 12 money items.
                player.RemoveItem(ConfigIds.item_moneyItem, (int)item.price);
                ctx.AddItem(item, 1);
                // Increments the buy count kept in the same per-command shopping data that
                // CheckBuyItem was given in prepare.
                player.data?.GetOrCreateShoppingData(cmd.id)?.AddBuyCount(item.id, 1);
            };
        });

        public static ScenarioCommandScript TakeDamage = Define("受到伤害", "Number", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // The amount is computed once here, with the player's max HP (0 when there is no
                // character) as the extra input, and stored so that run deals exactly the amount
                // shown.
                var number = ctx.GetArgItemCount(0, player?.character?.maxHp?.value ?? 0d);
                ctx.preparedNumber = number;
                ctx.description = LocalizationUtil.Localize("受到{0}点伤害").TryFormat(number.ToString().AddRichTagColor(ThemeColors.red));
            };

            cmd.run = ctx =>
            {
                // Damage goes through armor and the receive-damage multipliers, so the HP lost can
                // differ from the number shown in the description.
                player?.character?.TakeDamage(ctx.preparedNumber, fromCharacter: null, considerArmor: true, considerReceiveDmgMultiDict: true);
            };
        });

        public static ScenarioCommandScript Heal = Define("恢复生命值", "Number", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Computed the same way as TakeDamage, and green rather than red in the text.
                var number = ctx.GetArgItemCount(0, player?.character?.maxHp?.value ?? 0d);
                ctx.preparedNumber = number;
                ctx.description = LocalizationUtil.Localize("恢复{0}点生命值").TryFormat(number.ToString().AddRichTagColor(ThemeColors.green));
            };

            cmd.run = ctx =>
            {
                player?.character?.IncreaseHp(ctx.preparedNumber);
            };
        });

        public static ScenarioCommandScript SetTitle = Define("标题", "String", cmd =>
        {
            cmd.run = ctx =>
            {
                // Localizes the raw argument at run time, so the title follows the current
                // language.
                ctx.host.titleText.SetText(LocalizationUtil.Localize(ctx.arg0), syncTextInputBox: true);
            };
        });

        public static ScenarioCommandScript Close = Define("结束", cmd =>
        {
            cmd.run = ctx =>
            {
                // Passes null as the completion callback; CloseNoTransition below closes with no
                // transition.
                ctx.host.CloseWithTransition(null);
            };
        });


        public static ScenarioCommandScript CloseNoTransition = Define("结束_无转场", cmd =>
        {
            cmd.run = ctx =>
            {
                ctx.host.Close();
            };
        });


        public static ScenarioCommandScript OpenInventoryUI = Define("打开库存UI", cmd =>
        {
            cmd.run = ctx =>
            {
                // The flag is set before the overlay opens and cleared only by the overlay's
                // onClose, so the scenario waits until the player closes the inventory.
                ctx.waiting = true;

                OpenUIInventoryOverlay(w =>
                {
                    w.onClose += () =>
                    {
                        ctx.waiting = false;
                    };
                });
            };
        });

        public static ScenarioCommandScript Wait = Define("等待", "Number", cmd =>
        {
            cmd.run = ctx =>
            {
                ctx.waiting = true;
                // Uses unscaled time, so the wait keeps its length when time scale is changed;
                // waiting clears in the completion callback.
                ctx.host.StartWaitForSecondsUnscaled((float)ctx.arg0Number, () =>
                {
                    ctx.waiting = false;
                });
            };
        });

        public static ScenarioCommandScript RunSectionRandom = Define("随机跳转", "SectionId...", cmd =>
        {
            cmd.run = ctx =>
            {
                // Each argument is a section id, and one is picked at random per run.
                ctx.host.StartRunSection(ctx.args.GetRandomElement());
            };
        });


        public static ScenarioCommandScript RunSection = Define("跳转", "SectionId", cmd =>
        {
            cmd.run = ctx =>
            {
                ctx.host.StartRunSection(ctx.arg0);
            };
        });

        /// <summary>
        /// Argument 0 is the option text, and each later argument is a full command line that
        /// becomes a child context run when the option is chosen.
        /// </summary>
        public static ScenarioCommandScript AddMenuOption = Define("选项", "String,Command...", cmd =>
        {
            cmd.run = ctx =>
            {
                var text = LocalizationUtil.Localize(ctx.arg0);

                var option = new UIScenario.MenuOption()
                {
                    text = text
                };

                // Child contexts share this context's host and node and are built as soon as the
                // option command runs, before the player chooses.
                var actionCtxs = ctx
                    .args
                    ?.Skip(1)
                    .Select(x => ScenarioCommandContext.CreateFromCode(ctx.host, x, ctx.node))
                    .ToArray();

                // Prepares every child now so their descriptions, interactable flags and
                // description items can shape the option before it is shown.
                actionCtxs.Foreach(x => x.TryPrepare());
                // Child descriptions that are not empty are joined line by line and appended under
                // the option text, for example a cost line from 需要 under the label.
                var additionDesc = actionCtxs
                    .Select(x => x.description)
                    .Where(x => x.IsNotNullOrEmpty())
                    .JoinStrings("\n");

                if (additionDesc.IsNotNullOrEmpty())
                {
                    option.text += "\n" + additionDesc;
                }

                // The option is enabled only if every child is interactable; an option with no
                // children stays enabled.
                option.interactable = actionCtxs.All(x => x.interactable);

                option.descriptionItems = actionCtxs.Select(x => x.descriptionItem).Where(x => x != null).ToArray();

                // Runs the children on the host's coroutine so each child can yield, for example
                // while an overlay stays open.
                option.action = () => ctx.host.StartCoroutine(Run());

                IEnumerator Run()
                {
                    // Holding ctx.waiting across the whole loop keeps the scenario from moving on
                    // until every child routine has ended.
                    ctx.waiting = true;

                    // Children run one at a time in argument order; EmptyIfNull covers an option
                    // that had no command arguments.
                    foreach (var actCtx in actionCtxs.EmptyIfNull())
                    {
                        yield return actCtx.RunRoutine();
                    }

                    ctx.waiting = false;
                }

                // A child can hide the option instead of disabling it: if any child sets
                // hideOptionIfNotInteractable and is not interactable, the option is never added.
                // Example: 需要 with 3 of 5 owned shows the option disabled, while 显示选项需要 with the
                // same numbers hides it.
                var add = true;
                if (actionCtxs.Any(x => x.hideOptionIfNotInteractable && !x.interactable))
                {
                    add = false;
                }

                if (add)
                {
                    ctx.host.AddMenuOption(option);
                }
            };
        });

        /// <summary>
        /// Item reward: argument 0 is the config id and the optional argument 1 is a count, read
        /// through GetArgItemCount with the id.
        /// </summary>
        public static ScenarioCommandScript GainItem = Define("获得", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var id = ctx.arg0;
                var count = ctx.GetArgItemCount(1, id);

                var item = CreateRandomRewardItemForScenario(id, CreateRandom(ctx.randomId));
                // Stores the rolled item and count together so run gives exactly what the
                // description showed; the count is truncated to int.
                ctx.preparedObj = new KeyValuePair<Item, int>(item, (int)count);
                ctx.descriptionItem = item;

                // A fourth slot adds the inventory's reason on a new line when CheckAddItem says
                // the item cannot be added; this does not change interactable.
                ctx.description = "{0}:{1}x{2}{3}".TryFormat(
                    LocalizationUtil.Localize("获得").AddRichTagColor(ThemeColors.green),
                    item?.iconRichTextAndDisplayNameWithAffix,
                    count,
                    !playerInventory.CheckAddItem(item, out var addFailedInfo) ? "\n" + addFailedInfo : (string)null);
            };

            cmd.run = ctx =>
            {
                if (ctx.preparedObj is KeyValuePair<Item, int> pair)
                {
                    var (item, count) = pair;

                    // The message shows only when AddItem reports success.
                    if (ctx.AddItem(item, count))
                    {
                        UIMessageStrip.Show(LocalizationUtil.Localize("获得了{0}x{1}").TryFormat(item?.iconRichTextAndDisplayNameWithAffix, count), showTime: 0.5f);
                    }
                }
            };
        });

        public static ScenarioCommandScript LoseItem = Define("失去", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Resolves the config through GetConfigRandomInPoolOrSelf, so a pool id becomes
                // one concrete item, and that item's id is what gets removed.
                var item = Item.Create(GetConfigRandomInPoolOrSelf(ctx.arg0)?.id);
                var id = item?.id;
                var count = ctx.GetArgItemCount(1, id);

                // Stores only the id and a truncated count; run removes by id rather than a
                // specific instance.
                ctx.preparedObj = new KeyValuePair<string, int>(id, (int)count);
                ctx.descriptionItem = item;
                ctx.description = "{0}:{1}x{2}".TryFormat(LocalizationUtil.Localize("失去").AddRichTagColor(ThemeColors.red), item?.iconRichTextAndDisplayName, count);
            };

            cmd.run = ctx =>
            {
                if (ctx.preparedObj is KeyValuePair<string, int> pair)
                {
                    var (id, count) = pair;

                    // The config is looked up again only to get the icon and name for the message.
                    var config = GetConfig(id);
                    player.RemoveItem(id, count);
                    UIMessageStrip.Show(LocalizationUtil.Localize("失去了{0}x{1}").TryFormat(config?.iconRichTextAndDisplayName, count), showTime: 0.5f);
                }
            };
        });

        /// <summary>
        /// Converts all lost-money items into money; the optional argument is a multiplier, with 0
        /// or missing meaning 1 and negative values clamped to 0.
        /// </summary>
        public static ScenarioCommandScript ConvertLostMoneyToMoney = Define("转换遗落筹码", "Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var owned = player?.GetItemCount(ConfigIds.item_lostMoney) ?? 0d;
                // Example: 7 owned with multiplier 1.2 gives 8.4, which rounds to 8 as the target;
                // a multiplier of -2 becomes 0, which gives 0 money.
                var multi = Math.Max(ctx.arg0Number == 0 ? 1d : ctx.arg0Number, 0d);
                var targetAmount = Math.Max(0d, (owned * multi).Round(0f));
                // Disabled when none are owned, so an option using this stays greyed out.
                ctx.interactable = owned > 0;

                ctx.descriptionItem = Item.Create(ConfigIds.item_lostMoney);
                ctx.description = LocalizationUtil.Localize("将[{0}x{1}]转换为[{2}x{3}]").TryFormat(GetConfig(ConfigIds.item_lostMoney)?.iconRichTextAndDisplayName, FormatCount(owned), GetConfig(ConfigIds.item_moneyItem)?.iconRichTextAndDisplayName, FormatCount(targetAmount));
            };

            cmd.run = ctx =>
            {
                // Counts are read again at run time instead of reused from prepare, so items
                // gained or lost between prepare and run are reflected in the conversion.
                var owned = player?.GetItemCount(ConfigIds.item_lostMoney) ?? 0d;
                if (owned <= 0)
                    return;
                var multi = Math.Max(ctx.arg0Number == 0 ? 1d : ctx.arg0Number, 0d);
                var targetAmount = Math.Max(0d, (owned * multi).Round(0f));

                // Removes the whole current stack before adding the rounded money amount.
                player.RemoveItem(ConfigIds.item_lostMoney, owned);
                player.AddItem(ConfigIds.item_moneyItem, targetAmount);
                UIMessageStrip.Show(LocalizationUtil.Localize("筹码转换完成：{0}x{1}").TryFormat(GetConfig(ConfigIds.item_moneyItem)?.iconRichTextAndDisplayName, FormatCount(targetAmount)), showTime: 0.5f);
            };
        });

        /// <summary>
        /// Gate only, with no run step: it marks the context not interactable when the player holds
        /// fewer than the required count.
        /// </summary>
        public static ScenarioCommandScript RequireItem = Define("需要", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var item = GetConfigRandomInPoolOrSelf(ctx.arg0);
                var id = item?.id;
                double count = ctx.GetArgItemCount(1, id);
                double? have = player?.GetItemCount(id);
                ctx.descriptionItem = Item.Create(id);
                // have is null when there is no player, and the lifted comparison then yields
                // false, which disables the option.
                ctx.interactable = have >= count;
                // A count of exactly 1 drops the "xN" suffix; the owned number turns red only when
                // the requirement is not met.
                ctx.description = LocalizationUtil.Localize("需要:{0}(已有:{1})").TryFormat(item?.iconRichTextAndDisplayName + (count == 1 ? null : $"x{FormatCount(count)}"), ctx.interactable ? FormatCount(have ?? 0) : FormatCount(have ?? 0).AddRichTagColor(ThemeColors.red));
            };
        });

        public static ScenarioCommandScript RequireDemoVersion = Define("需要Demo版", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Build-type gates: each sets interactable from a global version flag and adds a
                // red note only when the requirement fails.
                ctx.interactable = isDemoVersion;
                ctx.description = !isDemoVersion ? LocalizationUtil.Localize("需要Demo版").AddRichTagColor(ThemeColors.red) : null;
            };
        });

        public static ScenarioCommandScript RequirePlaytestOrDemoVersion = Define("需要Playtest或Demo版", cmd =>
        {
            cmd.prepare = ctx =>
            {
                ctx.interactable = isDemoVersion || isPlaytest;
                ctx.description = !ctx.interactable ? LocalizationUtil.Localize("需要Playtest或Demo版").AddRichTagColor(ThemeColors.red) : null;
            };
        });

        public static ScenarioCommandScript RequireReleaseVersion = Define("需要正式版", cmd =>
        {
            cmd.prepare = ctx =>
            {
                ctx.interactable = isReleaseVersion;
                ctx.description = !isReleaseVersion ? LocalizationUtil.Localize("需要正式版").AddRichTagColor(ThemeColors.red) : null;
            };
        });

        public static ScenarioCommandScript SetToDialogMode = Define("设置为对话模式", "Number?", cmd =>
        {
            cmd.run = ctx =>
            {
                // Any positive argument enables dialog mode, and 0 or a negative value turns it
                // off.
                ctx.host.SetIsDialogMode(ctx.arg0Number > 0);
            };
        });


        public static ScenarioCommandScript CopyWishlistRedeemCode = Define("复制预约奖励兑换码", cmd =>
        {
            // Async lambda: the local checks and the clipboard write happen right away, and the
            // server lookup finishes later without setting ctx.waiting, so the scenario does not
            // wait for it.
            cmd.run = async ctx =>
            {
                //检测：未注册
                if (userId == 0)
                {
                    OpenUIMessageStrip(LocalizationUtil.Localize("尚未登陆"), 0.5f);
                    return;
                }

                //检测：正式版
                if (isReleaseVersion && !isInActivityForRedeemCode)
                {
                    OpenUIMessageStrip(LocalizationUtil.Localize("正式版不支持此功能"), 0.5f);
                    return;
                }

                //复制的展示内容
                var showText = userId.ToString();
                //写入剪贴板
                GUIUtility.systemCopyBuffer = EncryptWishlistRedeemCode(showText);
                OpenUIMessageStrip(LocalizationUtil.Localize("已复制到剪贴板"), 0.5f);


                //检测：预约奖励的记录
                var redeemRecord = await new NetQuery<NetWishlistRedeem>()
                    .WhereEqualTo(nameof(NetWishlistRedeem.userId), showText)
                    .FirstOrDefault();
                if (redeemRecord == null)
                {
                    redeemRecord = new NetWishlistRedeem { userId = showText };
                    await LeanCloudUtil.UpdateToServer(redeemRecord);
                }
            };
        });

        public static ScenarioCommandScript UseWishlistRedeemCode = Define("使用剪贴板兑换预约奖励", cmd =>
        {
            // Reads back a code made by CopyWishlistRedeemCode: the clipboard text is decrypted
            // and must equal the current user id as a string.
            cmd.run = ctx =>
            {
                if (userId == 0)
                {
                    OpenUIMessageStrip(LocalizationUtil.Localize("尚未登陆"), 0.5f);
                    return;
                }

                var targetId = "item_conspiracyDagger";
                // An item already unlocked ends the command early with a message, so the id is
                // never added twice.
                if (app.unlockedItemIds.Contains(targetId))
                {
                    OpenUIMessageStrip(LocalizationUtil.Localize("已兑换！{0}已解锁").TryFormat(GetConfig(targetId)?.iconRichTextAndDisplayName), 0.5f);
                    return;
                }


                if (DecryptWishlistRedeemCode(GUIUtility.systemCopyBuffer) == userId.ToString())
                {
                    // Unlocks by adding the id to the app's unlocked set.
                    app.unlockedItemIds.Add(targetId);
                    OpenUIMessageStrip(LocalizationUtil.Localize("兑换成功！{0}已解锁").TryFormat(GetConfig(targetId)?.iconRichTextAndDisplayName), 0.5f);
                    return;
                }
                else
                {
                    OpenUIMessageStrip(LocalizationUtil.Localize("兑换码错误"), 0.5f);
                    return;
                }
            };
        });

        /// <summary>
        /// With an argument, destroys every stage entity of that config type; without one, destroys
        /// the NPC attached to the host.
        /// </summary>
        public static ScenarioCommandScript DestroyEntity = Define("销毁实体", "ConfigId?", cmd =>
        {
            cmd.run = BattleAction;

            static void BattleAction(ScenarioCommandContext ctx)
            {
                if (ctx.arg0 != null)
                    stage?.entities?.Where(x => x?.IsType(ctx.arg0) ?? false).ToArray()?.Foreach(x => x.DestroySelf());
                else
                    ctx.host?.npc?.DestroySelf();
            }
        });


        public static ScenarioCommandScript UnlockItem = Define("解锁道具", "ConfigId", cmd =>
        {
            cmd.run = ctx =>
            {
                // Nothing happens when the config id is unknown.
                GetConfig(ctx.arg0)?.Unlock();
            };
        });

        public static ScenarioCommandScript ShowOptionRequireItemLocked = Define("显示选项需要道具未解锁", "ConfigId", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Shows the option only while the item is not yet unlocked; an unknown id also
                // counts as not unlocked because null is not equal to true.
                ctx.interactable = GetConfig(ctx.arg0)?.isUnlocked != true;
                ctx.hideOptionIfNotInteractable = true;
            };
        });
        public static ScenarioCommandScript ShowOptionRequireWithin2DaysAfterGameRelease = Define("显示选项需要发售后限时2天", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Visibility follows the global redeem-code activity flag; the option is hidden
                // outside that window.
                ctx.interactable = isInActivityForRedeemCode;
                ctx.hideOptionIfNotInteractable = true;
            };
        });

        public static ScenarioCommandScript ShowOptionRequireItem = Define("显示选项需要", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var id = GetConfigRandomInPoolOrSelf(ctx.arg0)?.id;
                double count = ctx.GetArgItemCount(1, id);
                double? have = player?.GetItemCount(id);
                // A count of 0 means "has none": the option shows only when have equals 0.
                // Otherwise it shows when have is at least count, for example 3 owned with count
                // 2.
                ctx.interactable = count == 0 ? have == 0 : have >= count;
                ctx.hideOptionIfNotInteractable = true;
            };
        });

        public static ScenarioCommandScript ShowOptionRequireEndlessMode = Define("显示选项需要开启无尽模式", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Unlike the other gates, this reads player without a null check.
                ctx.interactable = player.difficultyConfig?.hasEndlessMode ?? false;
                ctx.hideOptionIfNotInteractable = true;
            };
        });
        public static ScenarioCommandScript ShowOptionRequireItemNot = Define("显示选项需要没有", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var id = GetConfigRandomInPoolOrSelf(ctx.arg0)?.id;
                double count = ctx.GetArgItemCount(1, id);
                double? have = player?.GetItemCount(id);
                // Mirror of 显示选项需要: with count 3, owning 2 shows the option and owning 3 hides it;
                // count 0 still means "has none".
                ctx.interactable = count == 0 ? have == 0 : have < count;
                ctx.hideOptionIfNotInteractable = true;
            };
        });

        /// <summary>
        /// Gate and cost in one command: prepare checks and describes like 需要, and run removes the
        /// items.
        /// </summary>
        public static ScenarioCommandScript RequireAndLoseItem = Define("需要并失去", "ConfigId,Number?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                var item = GetConfigRandomInPoolOrSelf(ctx.arg0);
                var id = item?.id;
                double count = ctx.GetArgItemCount(1, id);
                double? have = player?.GetItemCount(id);
                ctx.descriptionItem = Item.Create(id);
                ctx.interactable = have >= count;
                // In the format string the count is {2} and the owned amount is {1}, so the
                // arguments are passed in a different order from where they appear in the text.
                ctx.description = LocalizationUtil.Localize("需要:{0}x{2}(已有:{1})").TryFormat(item?.iconRichTextAndDisplayName, ctx.interactable ? FormatCount(have ?? 0) : FormatCount(have ?? 0).AddRichTagColor(ThemeColors.red), FormatCount(count));
                // The count is truncated to int for removal while the check above used the full
                // double.
                ctx.preparedObj = new KeyValuePair<string, int>(id, (int)count);
            };

            cmd.run = ctx =>
            {
                if (ctx.preparedObj is KeyValuePair<string, int> pair)
                {
                    var (id, count) = pair;
                    var config = GetConfig(id);
                    player.RemoveItem(id, count);
                    UIMessageStrip.Show(LocalizationUtil.Localize("失去了{0}x{1}").TryFormat(config?.iconRichTextAndDisplayName, count), showTime: 0.5f);
                }
            };
        });

        public static ScenarioCommandScript ShowPicture = Define("插图", "AssetId", cmd =>
        {
            cmd.run = ctx =>
            {
                var assetId = ctx.arg0;
                ctx.host.ShowPicture(assetId);
            };
        });


        public static ScenarioCommandScript EnableBackgroundCover = Define("显示背景遮罩", "Number", cmd =>
        {
            cmd.run = ctx =>
            {
                // The host's background cover is active when the argument is positive.
                ctx.host.bg.SetActive(ctx.arg0Number > 0);
            };
        });

        public static ScenarioCommandScript SelectItemAndUpgradeStar = Define("选择物品并升星", "ConfigId?", cmd =>
        {
            cmd.prepare = ctx =>
            {
                // Enabled only if some inventory slot holds an item that can gain a star and, when
                // argument 0 is given, is of that type.
                ctx.interactable = playerInventory?.GetSlots().Any(x => x?.item?.canUpgradeStar == true && (!ctx.arg0.IsNotNullOrEmpty() || x.item.IsType(ctx.arg0))) == true;
            };

            cmd.run = ctx =>
            {
                ctx.waiting = true;

                // The selector gets the same type filter as prepare; with no argument, every slot
                // passes.
                OpenUIItemSelectorToUpgradeStar(slot =>
                {
                    if (!ctx.arg0.IsNotNullOrEmpty())
                        return true;

                    return slot?.item?.IsType(ctx.arg0) == true;
                }, w =>
                {
                    // Uses += so any existing close handlers on the overlay are kept.
                    w.onClose += () =>
                    {
                        ctx.waiting = false;
                    };
                });
            };
        });

        public static ScenarioCommandScript SelectItemAndDiscard = Define("选择物品并丢弃", "ConfigId?", cmd =>
        {
            cmd.run = BattleAction;

            static void BattleAction(ScenarioCommandContext ctx)
            {
                ctx.waiting = true;
                OpenUIItemSelector(w =>
                {
                    w.inventory = playerInventory;
                    w.title = LocalizationUtil.Localize("选择物品并丢弃");
                    // Only slots whose item matches the optional type and reports that it can be
                    // removed from the inventory can be selected.
                    w.filterSlot = slot => (!ctx.arg0.IsNotNullOrEmpty() || slot?.item?.IsType(ctx.arg0) == true) && slot?.item?.CanRemoveFromInventory(out _) == true;
                    // Cancelling is turned off, so the player must pick an item before the
                    // scenario goes on.
                    w.allowCancel = false;
                    w.onConfirm = selUISlot =>
                    {
                        var selItem = selUISlot?.item;
                        if (selItem != null)
                        {
                            // Removes one item from the chosen slot's coordinate, not by config
                            // id, so that exact stack loses one.
                            player.RemoveItem(selItem.coord, 1);
                            OpenUIMessageStrip(LocalizationUtil.Localize("丢弃了{0}x1").TryFormat(selItem.iconRichTextAndDisplayName), 0.5f);
                        }
                    };

                    // Assigned with = instead of +=, so it replaces any onClose already set on
                    // this window.
                    w.onClose = () =>
                    {
                        ctx.waiting = false;
                    };
                });
            }
        });

        public static ScenarioCommandScript ShowUIGameMap = Define("显示地图", cmd =>
        {
            cmd.run = ctx =>
            {
                // Ends the current stage, passing true to FinishStageAndOpenUIGameMap, and opens
                // the world map.
                game.FinishStageAndOpenUIGameMap(true);
            };
        });

        public static ScenarioCommandScript OpenShopUI = Define("打开商店UI", cmd =>
        {
            cmd.run = ctx =>
            {
                Util.OpenShopUI(null, true);
            };
        });

        public static ScenarioCommandScript InvokeNpcFunction = Define("调用Npc功能", "String", cmd =>
        {
            cmd.run = ctx =>
            {
                ctx.host?.npc?.InvokeFunction(ctx.arg0);
            };
        });


        public static ScenarioCommandScript InvokeNpcMainFunction = Define("调用Npc主功能", cmd =>
        {
            cmd.run = ctx =>
            {
                ctx.host?.npc?.InvokeMainFunction();
            };
        });

        /// <summary>
        /// Arguments come in id/count pairs; even positions are ids and each is followed by an
        /// optional count that defaults to 1.
        /// </summary>
        public static ScenarioCommandScript SetNextBattleReward = Define("设置下次战斗奖励", "ConfigId,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?", cmd =>
        {
            cmd.run = ctx =>
            {
                game.SetupNextBattle(battle =>
                {
                    // Pairs arguments by position: [a, 2, b] becomes (a, 2) and (b, 1). The whole
                    // reward list is replaced.
                    battle.rewardIdCounts = ctx.args
                        .Select((x, i) => (x, i))
                        .Where(x => x.i % 2 == 0)
                        .Select(x => (x.Item1, ctx.GetArgNumber(x.i + 1, 1)))
                        .ToArray()
                        .ToList();
                });
            };
        });

        public static ScenarioCommandScript AddNextBattleReward = Define("添加下次战斗奖励", "ConfigId,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?", cmd =>
        {
            cmd.run = ctx =>
            {
                game.SetupNextBattle(battle =>
                {
                    // Same pairing as above, but the pairs are appended to the rewards already set
                    // for the next battle.
                    battle.AddRewards(ctx.args
                        .Select((x, i) => (x, i))
                        .Where(x => x.i % 2 == 0)
                        .Select(x => (x.Item1, ctx.GetArgNumber(x.i + 1, 1)))
                        .ToArray());
                });
            };
        });

        public static ScenarioCommandScript SetNextBattleStage = Define("设置下次战斗场景", "ConfigId", cmd =>
        {
            cmd.run = ctx =>
            {
                game.SetupNextBattle(battle =>
                {
                    // Overrides only the stage id for the next battle and leaves the rest of its
                    // setup as is.
                    battle.stageId = ctx.arg0;
                });
            };
        });

        public static ScenarioCommandScript SetNextBattleEnemy = Define("设置下次战斗敌人", "ConfigId,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?", cmd =>
        {
            cmd.run = ctx =>
            {
                SetOrAddSpawners(ctx, false);
            };
        });

        public static ScenarioCommandScript AddNextBattleEnemy = Define("添加下次战斗敌人", "ConfigId,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?, ConfigId?,Number?", cmd =>
        {
            cmd.run = ctx =>
            {
                SetOrAddSpawners(ctx, true);
            };
        });

        /// <summary>
        /// Shared by the set and add enemy commands: isAdd false replaces the spawner list and true
        /// appends to it.
        /// </summary>
        static void SetOrAddSpawners(ScenarioCommandContext ctx, bool isAdd)
        {
            game.SetupNextBattle(battle =>
            {
                // The pairing query is lazy and runs when ToList is called below. Example: [slime,
                // 3, bat] gives spawners (slime, 3) and (bat, 1).
                var spawners = ctx.args
                    .Select((x, i) => (x, i))
                    .Where(x => x.i % 2 == 0)
                    .Select(x =>
                    {
                        var id = x.x;
                        var count = ctx.GetArgInt(x.i + 1, 1);
                        return new Spawner
                        {
                            characterId = id,
                            totalSpawnCount = count
                        };
                    });

                // A missing list starts empty so Concat in add mode has a source.
                battle.spawners ??= new List<Spawner>();
                battle.spawners = isAdd ? battle.spawners.Concat(spawners).ToList() : spawners.ToList();
            });
        }

        public static ScenarioCommandScript NextBattleEnemyCountMultiply = Define("下次战斗敌人数量乘以", "Number", cmd =>
        {
            cmd.run = ctx =>
            {
                game.SetupNextBattle(battle =>
                {
                    // Scales the spawners the battle holds when this callback runs, truncating
                    // each result: 5 spawns times 1.5 becomes 7. A battle with no spawner list is
                    // left unchanged.
                    battle.spawners?.Foreach(x => x.totalSpawnCount = (int)(x.totalSpawnCount * ctx.arg0Number));
                });
            };
        });


        public static ScenarioCommandScript RunSectionByItemCount = Define("根据物品数量跳转", "ConfigId,NumberRange,SectionId", cmd =>
        {
            cmd.run = ctx =>
            {
                var id = ctx.arg0;
                // A missing player counts as holding 0.
                var itemCount = player?.GetItemCount(id) ?? 0;

                var numberRange = ctx.arg1;
                var targetSection = ctx.arg2;

                // Jumps only when the count falls in the range; otherwise the command does nothing
                // and the current section carries on.
                if (TryParseAndCheckNumberInRange(numberRange, itemCount))
                {
                    ctx.host.StartRunSection(targetSection);
                }
            };
        });

        public static ScenarioCommandScript RunSectionByStatsAddItemCount = Define("根据统计获得物品数量跳转", "ConfigId,NumberRange,SectionId", cmd =>
        {
            cmd.run = ctx =>
            {
                var id = ctx.arg0;
                // Uses the lifetime count of items gained from persistent stats instead of the
                // amount currently held, with 0 when no entry exists.
                var itemCount = player?.persistentPlayerData?.itemAddCountDict?.TryGetValue(id) ?? 0;

                var numberRange = ctx.arg1;
                var targetSection = ctx.arg2;

                if (TryParseAndCheckNumberInRange(numberRange, itemCount))
                {
                    ctx.host.StartRunSection(targetSection);
                }
            };
        });

        public static ScenarioCommandScript WinGame = Define("通关游戏", cmd =>
        {
            cmd.run = ctx =>
            {
                game.WinGameAndOver();
            };
        });

        public static ScenarioCommandScript ShowPortrait = Define("肖像", "AssetId", cmd =>
        {
            cmd.run = ctx =>
            {
                var assetId = ctx.arg0;
                ctx.host.SetPortrait(assetId);
            };
        });

        public static ScenarioCommandScript OpenUrlToStore = Define("打开应用商店页面", cmd =>
        {
            cmd.run = ctx =>
            {
                Util.OpenUrlToStore();
            };
        });

        public static ScenarioCommandScript OpenUICharacterSelector = Define("显示角色选择界面", cmd =>
        {
            cmd.run = ctx =>
            {
                OpenUIOverlayWithTransition<UICharacterSelect>();
            };
        });

        public static ScenarioCommandScript OpenUICharacterInitialInventory = Define("显示角色初始库存界面", cmd =>
        {
            cmd.run = ctx =>
            {
                OpenUIOverlayWithTransition<UICharacterInitialInventory>();
            };
        });

        public static ScenarioCommandScript AddTalentPoint = Define("获得天赋点", "Number", cmd =>
        {
            cmd.run = ctx =>
            {
                // The number argument is truncated to int, so 2.9 gives 2 points.
                playerCharacter.AddTalentPoint((int)ctx.arg0Number);
            };
        });

        public static ScenarioCommandScript PlaySound = Define("播放音效", "AssetId", cmd =>
        {
            cmd.run = ctx =>
            {
                Util.PlaySound(ctx.arg0);
            };
        });

        public static ScenarioCommandScript CrossFadeMusic = Define("淡入音乐", "AssetId", cmd =>
        {
            cmd.run = ctx =>
            {
                // Passes the asset id straight to the shared music helper, which switches to that
                // track.
                Util.CrossFadeMusic(ctx.arg0);
            };
        });
    }
}
