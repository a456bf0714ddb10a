/*
 * Defines the tutorial shop NPC and the coroutines that run the first-time tutorial on the entry
 * stage. The callback passed to Define starts TutorialSetupRoutine, which runs only on a save that
 * has not yet recorded the tutorial scenario. That routine hides the other stage NPCs, blocks the
 * exit portal, and then reveals the lust NPC, the pride NPC and the tutorial NPC one after
 * another, each after the previous one has been talked to. Talking to the tutorial NPC runs
 * TutorialRoutine through a new TutorialHandler. That routine alternates dialogue, battle steps
 * and shop quests, and ends by destroying the NPC, which lets the setup routine unblock the portal
 * and save.
 */
using GameCore;
using System.Collections;
using System.Linq;
using UnityEngine;
using static GameCore.LocalizationUtil;
using System;
using System.Collections.Generic;

namespace GameContent
{
    public partial class NpcScripts
    {
        /// <summary>
        /// The spawn condition is true only when the current player character's id is playerChr_4;
        /// if there is no player character, the null-conditional makes the comparison false and the
        /// NPC does not spawn.
        /// </summary>
        public static NpcScript npc_shopNpc_tutorial = Define(new[] { new NpcSpawnSetting(ConfigIds.type_EntryStage, new Vector3(4f, 0, 0), () => 
            Util.playerCharacter?.id == ConfigIds.playerChr_4) }, npc =>
        {
            // The setup coroutine is started on the game object and not on the NPC, so the reveal
            // sequence below does not depend on this NPC's own lifetime.
            Util.game.StartCoroutine(TutorialSetupRoutine());

            // Every interaction builds a fresh TutorialHandler, so no handler state is carried
            // from one interaction to the next.
            npc.onPlayerInteract += player =>
            {
                var tutorialHandler = new TutorialHandler(npc);
                tutorialHandler.StartTutorial(TutorialRoutine(tutorialHandler));
            };

        });

        /// <summary>
        /// Gates the portal until the tutorial NPC is gone, and walks the player through the lust,
        /// pride and tutorial NPCs in a fixed order.
        /// </summary>
        static IEnumerator TutorialSetupRoutine()
        {
            var game = Util.game;
            var stage = Util.stage;

            {
                // itemAddCountDict serves as a per-save marker; a count of 1 or more for the shop
                // tutorial scenario means the setup already ran on this save.
                var r = Util.app?.data?.persistentGame?.player?.itemAddCountDict;
                if (r != null && r.TryGetValue(ConfigIds.scenario_shop_tutorial) >= 1) yield break;
                // The marker is written before any waiting happens; the data is persisted only by
                // the SaveData call at the end of this routine.
                if (r != null) r.Set(ConfigIds.scenario_shop_tutorial, 1);
            }

            // The NPC lookups below run on the next frame, not in the frame in which the setup
            // started.
            yield return null;

            var npc_pride = stage.npcs.FirstOrDefault(x => x.id == ConfigIds.npc_pride);
            var npc_shopNpc_tutorial = stage.npcs.FirstOrDefault(x => x.id == ConfigIds.npc_shopNpc_tutorial);
            var npc_lust = stage.npcs.FirstOrDefault(x => x.id == ConfigIds.npc_lust);
            var npc_characterSelector = stage.npcs.FirstOrDefault(x => x.id == ConfigIds.npc_characterSelector);

            // The characterSelector NPC stays visible but cannot be interacted with, while the
            // other three are hidden until their turn.
            npc_pride?.SetActive(false);
            npc_shopNpc_tutorial?.SetActive(false);
            npc_lust?.SetActive(false);
            npc_characterSelector?.SetInteractable(false);

            // While this hook is set, entering the portal shows a message box, and clicking it
            // moves the player back out of the trigger; the hook returns true.
            stage.portTrigger.injectOnPlayerEnter = () =>
            {
                Util.OpenUIMessageBox(Localize("请先完成新手引导"), onClick: () => game.MovePlayerBackFromPortTrigger(stage.portTrigger));
                return true;
            };
            npc_lust.ShowSpawnEffect();
            // Pride is shown only after lust has been talked to and the UI has returned to the
            // HUD, which WaitForNpcInteract waits for.
            yield return WaitForNpcInteract(npc_lust);
            npc_lust.DestroySelf();

            npc_pride?.ShowSpawnEffect();
            yield return WaitForNpcInteract(npc_pride);
            npc_pride?.DestroySelf();

            npc_shopNpc_tutorial?.ShowSpawnEffect();
            // The wait ends only when this local reference compares equal to null; TutorialRoutine
            // destroys this NPC as its final step.
            yield return new WaitUntil(() => npc_shopNpc_tutorial == null);

            // Clearing the hook releases the portal, after which the saved marker keeps this
            // sequence from running again on later visits.
            stage.portTrigger.injectOnPlayerEnter = null;

            Util.app.SaveData();
        }

        /// <summary>
        /// Completes after the first player interaction with the NPC, plus one second, plus the
        /// time until the active overlay is the HUD again.
        /// </summary>
        static IEnumerator WaitForNpcInteract(Npc npc)
        {
            var interacted = false;
            // The local handler unsubscribes itself, so it fires at most once and does not stay
            // attached to the NPC.
            npc.onPlayerInteract += OnInteract;
            void OnInteract(PlayerCharacter player)
            {
                npc.onPlayerInteract -= OnInteract;
                interacted = true;
            }

            yield return new WaitUntil(() => interacted);
            // WaitForSeconds uses scaled time, so this delay lasts longer if the game's time scale
            // is lowered.
            yield return new WaitForSeconds(1);

            yield return new WaitUntil(() => UIOverlay.currentUIOverlay is UIHud);
        }

        /// <summary>
        /// Runs the whole tutorial script; every step is yielded, so each one finishes before the
        /// next begins.
        /// </summary>
        static IEnumerator TutorialRoutine(TutorialHandler th)
        {
            yield return th.OpenUIScenario(); 


            yield return th.Say(Localize("你看上去充满了困惑，但没关系，让我来给你一些指导。"));


            // The first option has an empty action and lets the script continue, while the close
            // option calls EndTutorial.
            yield return th.ShowOptions(
                (Localize("新手引导"), () => { }/* this option is not used to close UI */), ($"{Localize("关闭")}", th.EndTutorial));


            yield return th.Say(Localize("好，我们先来进行一场热身吧，接下来我将召唤几个敌人的幻象，击败它们！"));
            yield return th.ShowOptions(($"{Localize("开始")}", th.CloseUI));

            // The three battle steps pass 6, 12 and 24, doubling each time.
            yield return th.BattleStep(6);

            yield return th.SayAndContinue(Localize("很好，你很快就掌握了战斗技巧，但这只是开胃菜，我们需要提升战力。"));

            // The character is rebuilt before the first shop step, and is rebuilt again at the end
            // of the last shop step.
            Util.player.RecreateCharacter();

            yield return th.ShopStep(
                async g =>
                {
                    var addCount = 1000;
                    Util.player.character.AddItem(ConfigIds.item_moneyItem, addCount);
                    // IsType(...) == false keeps empty slots out of the removal, because a null
                    // item yields null and not false; every non-character item is removed, and the
                    // longbow is then added as the only weapon.
                    g.inventory.GetSlots().ToList().Where(x => x?.item?.IsType(ConfigIds.type_PlayerCharacter) == false).Foreach(x => g.inventory.RemoveItem(x.coord));
                    g.inventory.AddItem(ConfigIds.item_longbow);

                    await TaskUtil.WaitUnscaled(0.5f);

                    await g.ShowDialog(Localize("欢迎来到道具商店，下面我将会引导你使用商店"));
                    g.AddItem(ConfigIds.item_tutorial_etherCrystal);
                    g.AddItem(ConfigIds.item_tutorial_dynamite);
                    // The quest count of 2 matches the two tutorial items put into the shop just
                    // before.
                    await g.ShowQuest(Localize("现在我们来学会购买商品"), Localize("购买商店物品"), 2, g.uiShop.onPlayerBuyItem, postDialogText: Localize("很好，从商店购买物品可以提升战斗力，要好好利用它们。"));
                },
                g =>
                {
                    // The extra predicate means that only selecting an item of the PlayerCharacter
                    // type advances this quest; selecting a weapon does not.
                    return g.ShowQuest(Localize("现在来查看角色"), Localize("选择装备栏里的角色"),
                        1, g.uiEquipGroup.onSelectedUISlotItem, () => g.uiEquipGroup.selectedItem?.IsType(ConfigIds.type_PlayerCharacter) == true,
                        Localize("这是你当前控制的角色，刚才购买的商品提升了角色的属性"));
                },
                g =>
                {
                    return g.ShowQuest(Localize("现在来查看武器"), Localize("选择装备栏里的武器"),
                        1, g.uiEquipGroup.onSelectedUISlotItem, () => g.uiEquipGroup.selectedItem?.IsType(ConfigIds.type_Weapon) == true,
                        Localize("这是武器，刚才购买的商品提升了武器的属性"));

                },
                g =>
                {
                    return g.ShowQuest(Localize("现在来学习查看属性详情，如果不明白属性有什么作用，可以点击它查看详情"), Localize("查看物品属性详情"),
                        5, g.uiShop.uiItemDetail.onShowFieldDetail, postDialogText: Localize("现在你知道物品可以查看属性详情"));
                },
                g =>
                {
                    return g.ShowQuest(Localize("现在来移动物品，可以拖拽来移动"), Localize("移动物品"),
                        5, g.inventory.onSwapItem, postDialogText: Localize("现在你知道物品是可以移动的"));
                },
                g =>
                {
                    return g.ShowQuest(Localize("现在来旋转物品，请注意物品的接口") + "\n" + g.uiEquipGroup.GetRotatePortsTutorialText(), Localize("旋转物品"),
                        5, g.inventory.onRotatePorts, postDialogText: Localize("对，物品是可以旋转的"));

                });

            yield return th.SayAndContinue(Localize("你学会了一些基础的装备技巧，你战斗力提升了，现在我们来上一些强度。"));

            yield return th.BattleStep(12);



            yield return th.SayAndContinue(Localize("很厉害嘛！"));


            yield return th.ShopStep(
                async g =>
                {
                    await g.ShowDialog(Localize("好，我们继续"));
                },
                async g =>
                {
                    g.AddItem(ConfigIds.item_tutorial_scissors);
                    // The projectile targets in this shop step grow from 2 to 3, 5, 7 and 9; each
                    // one is written as a sum in the call.
                    await g.ShowQuestProjectileEmitCount(Localize("现在我们来提升武器的弹道数，我把道具放到商店了"),
                        1 + 1, Localize("很好，现在你知道有些道具可以提升弹道数。"));

                },
                async g =>
                {
                    // green mushroom
                    g.AddItem(ConfigIds.item_tutorial_greenMushroom);
                    // TryFormat puts the rich name of the wood resonance into the {0} slot of the
                    // localized text.
                    await g.ShowQuestProjectileEmitCount(Localize("现在我们来学习共鸣，相同元素的道具会形成共鸣并获得额外效果，比如{0}共鸣可以提升弹道数").TryFormat(g.GetRichName(ConfigIds.resonance_wood)),
                        2 + 1, Localize("很好，你成功学会了共鸣"));

                },
                g => g.ShowQuestClickProjectileEmitCountField(),
                async g =>
                {
                    g.AddItem(ConfigIds.item_tutorial_gardenerMask);

                    // This quest names the gardener mask and the green mushroom, both added
                    // earlier in this shop step, so the order of these lambdas matters.
                    await g.ShowQuestProjectileEmitCount(Localize("现在我们来学习附魔，{0}可以给{1}和武器附魔，这样你可以多获得2个弹道。").TryFormat(g.GetRichName(ConfigIds.item_tutorial_gardenerMask), g.GetRichName(ConfigIds.item_tutorial_greenMushroom)),
                        3 + 2, Localize("现在你学会了附魔"));
                },
                g => g.ShowQuestClickProjectileEmitCountField(),
                async g =>
                {
                    g.AddItem(ConfigIds.item_tutorial_chargeHorn);

                    await g.ShowQuestProjectileEmitCount(Localize("我们继续学习附魔，这里有一个{0}，把它和{1}串起来形成链条，用{2}放到最后，你会获得很多弹道。")
                        .TryFormat(g.GetRichName(ConfigIds.item_tutorial_chargeHorn), g.GetRichName(ConfigIds.item_tutorial_greenMushroom), g.GetRichName(ConfigIds.item_tutorial_gardenerMask)),
                        3 + 4, Localize("很好"));
                },
                g => g.ShowQuestClickProjectileEmitCountField(),
                async g =>
                {
                    g.AddItem(ConfigIds.item_tutorial_redMushroom);

                    var redMushroom = g.uiShop.shopInventory.GetItem(ConfigIds.item_tutorial_redMushroom);
                    // The shop's red mushroom gets exactly two ports, at the right and up local
                    // coordinates with angle 1, before the quest asks the player to chain it.
                    redMushroom.ResetPorts(new 
                        List<(Vector3Int localCoord, float angle)>
                    {
                        (localCoord: Vector3Int.right, angle: 1f),
                        (localCoord: Vector3Int.up, angle: 1f),
                    });

                    await g.ShowQuestProjectileEmitCount(Localize("再练习一次，这里又有一个新的{0}道具，让它和其他{0}串起来，再让{1}连在它们的后面，这样你应该又可以获得很多弹道。")
                        .TryFormat(g.GetRichName(ConfigIds.resonance_wood), g.GetRichName(ConfigIds.item_tutorial_gardenerMask)),
                        3 + 6, Localize("很好"));
                }
                );

            yield return th.SayAndContinue(Localize("你很有天分，我们继续上强度。"));

            yield return th.BattleStep(24);



            yield return th.SayAndContinue(Localize("太棒了！"));


            yield return th.ShopStep(
                async g =>
                {
                    await g.ShowDialog(Localize("你已经很厉害了，但还可以再进一步！"));
                },
                async g =>
                {
                    // scissors
                    g.inventory.AddItem(ConfigIds.item_tutorial_scissors);
                    // The item goes straight into the player inventory and not the shop; the quest
                    // needs 10 projectiles, and its extra check passes only when some inventory
                    // item has star 1 or higher.
                    await g.ShowQuestProjectileEmitCount(Localize("相同道具可以合成并升星，升星之后属性会提升，我已经把新的{0}放到你装备栏里了，将它合成吧").TryFormat(g.GetRichName(ConfigIds.item_tutorial_scissors)),
                        1 + 3 + 6, Localize("现在你成功学会了升星"), Localize("合成并升星"), () => g.inventory?.GetSlots()?.Any(x => x?.item?.star >= 1) == true);
                },
                g => g.ShowQuestClickProjectileEmitCountField(),
                g =>
                {
                    return g.ShowQuest(Localize("我们来学习背包"), Localize("移动装备栏的物品到背包栏"),
                    1, g.uiBackpackGroup.onSelectedUISlotItem, postDialogText: Localize("这是背包栏，装备栏的槽位是有限的，装满了只能移动到这里"));
                },
                async g =>
                {
                    // Only connection-root items are kept, so the inventory is cleared down to
                    // those before the seal is offered in the shop.
                    g.inventory.GetSlots().ToList().Where(x => x?.item?.isConnectionRoot != true).Foreach(x => g.inventory.RemoveItem(x.coord));

                    // The seal is forced into the shop slot at the default coordinate.
                    g.uiShop.shopInventory.ForceSetItem(default, ConfigIds.seal_tutorial_12);
                    // The following seal quests read the swapped item's z coordinate, which tells
                    // backpackInventoryDepth apart from sealDepth, so the player moves the seal
                    // into the backpack and then back into the equipment bar.
                    await g.ShowQuest(Localize("现在我们来学习咒印"), Localize("购买咒印"),
                        1, g.uiShop.onPlayerBuyItem, postDialogText: Localize("这叫咒印"));
                },
                g => g.ShowQuest(Localize("咒印和普通道具一样，也可以移动"), Localize("移动咒印"),
                        5, g.inventory.onSwapItem, () => g.inventory.lastSwapItem2?.IsType(ConfigIds.type_Seal) == true, postDialogText: Localize("你学会了移动咒印")),
                g => g.ShowQuest(Localize("咒印也可以放到背包里"), Localize("把咒印移动到背包栏"),
                        1, g.inventory.onSwapItem, () => g.inventory.lastSwapItem2?.IsType(ConfigIds.type_Seal) == true && g.inventory.lastSwapItem2?.coord.z == Inventory.backpackInventoryDepth, postDialogText: Localize("你学会了把咒印移动到背包栏")),
                g => g.ShowQuest(Localize("把咒印放回装备栏吧"), Localize("把咒印移动到装备栏"),
                        1, g.inventory.onSwapItem, () => g.inventory.lastSwapItem2?.IsType(ConfigIds.type_Seal) == true && g.inventory.lastSwapItem2?.coord.z == Inventory.sealDepth, postDialogText: Localize("你学会了把咒印移动到装备栏")),
                g => g.ShowQuest(Localize("库存有两种模式，一种是咒印模式，一种是普通模式") + "\n" + g.uiEquipGroup.GetSwitchSealModeTutorialText(), Localize("切换咒印模式"),
                        3, g.uiEquipGroup.onSetSealEditMode, () => g.uiEquipGroup.isSealEditMode, postDialogText: Localize("你学会了切换模式，咒印模式用于摆放咒印，普通模式用于摆放一般物品")),
                g => g.ShowQuest(Localize("现在关闭咒印模式") + "\n" + g.uiEquipGroup.GetSwitchSealModeTutorialText(), Localize("关闭咒印模式"),
                        3, g.uiEquipGroup.onSetSealEditMode, () => !g.uiEquipGroup.isSealEditMode, postDialogText: Localize("好，现在可以再次摆放普通物品了")),
                async g =>
                {
                    g.AddItem(ConfigIds.item_tutorial_greenMushroom);
                    g.AddItem(ConfigIds.item_tutorial_redMushroom);


                    // After this quest, the weapon-detail quest completes only when the shown
                    // field belongs to a Weapon item and its fieldId is projectileEmitCount.
                    await g.ShowQuestProjectileEmitCount( Localize("只要将道具摆放成咒印的形状就可以激活咒印（连线也要一致），再结合共鸣，就可以变得更加强大"),
                        6, Localize("很好，你成功学会了激活咒印"));
                },
                g => g.ShowQuest(Localize("现在来查看属性详情，你可以看到弹道数都是哪些道具提供的"), Localize("查看武器弹道数属性详情"),
                        1, g.uiShop.uiItemDetail.onShowFieldDetail, () => g.uiShop.uiItemDetail?.lastShowDetailUIFieldInfo?.info is { selfItem: { } selfItem } info && 
                        selfItem.IsType(ConfigIds.type_Weapon) && info.field?.fieldId == ConfigIds.field_projectileEmitCount, Localize("现在你知道了属性加持的来源")),
                async g =>
                {
                    // This dialogue is the last shop quest step; the character is then rebuilt, as
                    // it was before the first shop step.
                    await g.ShowDialog(Localize("那么教学先到这里，还有很多技巧，你可以慢慢摸索"));
                    
                    // recover hero
                    Util.player.RecreateCharacter();
                });

            yield return th.SayAndContinue(Localize("祝你好运。"));

            // EndTutorial runs before the NPC is destroyed, and that destruction is what releases
            // the setup routine's wait for the NPC to disappear.
            th.EndTutorial();
            th.npc.DestroySelf();

        }
    }
}
