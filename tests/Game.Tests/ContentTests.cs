using System.Collections.Generic;
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shipped content (Resources/) as a run reaches it: usable items, reward and shop NPCs, seals, NPC scenarios
    // and the ending, driven through the game's own code.
    public class ContentTests : TestWorld
    {
        readonly List<string> errors = new();

        App StartRun()
        {
            var app = StartApp();
            Application.logMessageReceived += (message, _, type) => { if (type is LogType.Error or LogType.Exception) errors.Add(message); };
            app.RestartGame(ConfigIds.playerChr_5);
            EngineLoop.Tick(30);
            return app;
        }

        static T Open<T>() where T : UIOverlay
        {
            EngineLoop.RunUntil(() => UIOverlay.currentUIOverlay is T, 300);
            return Assert.IsType<T>(UIOverlay.currentUIOverlay);
        }

        [Fact]
        public void An_upgrade_scroll_is_used_when_gained_and_raises_the_star_of_the_chosen_upgradable_item()
        {
            var app = StartRun();
            Util.player.AddItem("item_bloodCandle", 1);
            Util.player.AddItem("item_upgradeScroll", 1);

            var selector = Open<UIItemSelector>();
            var candle = Util.playerInventory.GetItem("item_bloodCandle");
            Assert.False(selector.filterSlot(Util.playerInventory.GetItem(ConfigIds.item_hammer).ownerSlot));
            selector.onConfirm(selector.uiInventory.uiInventoryItemGroup.uiSlots.Values.Single(x => x.item == candle));

            Assert.Equal(1, candle.star);
            Assert.Equal(0, Util.player.GetItemCount("item_upgradeScroll"));
            Assert.Empty(errors);
        }

        [Fact]
        public void A_chest_offers_only_items_the_inventory_can_take_and_adds_the_chosen_one()
        {
            var app = StartRun();
            var items = Util.CreateItemsForItemBox(100, new System.Random(1));

            Assert.NotEmpty(items);
            Assert.All(items, x => Assert.True(Util.playerInventory.CheckAddItem(x.id, 1, out _), x.id));
            Assert.True(Util.playerCharacter.AddItem(items[0], 1));
            Assert.Empty(errors);
        }

        [Fact]
        public void The_demonic_wheel_spins_eight_prizes_and_gives_the_one_it_stops_on()
        {
            var app = StartRun();
            var character = Util.playerCharacter;
            Util.player.AddItem(ConfigIds.item_moneyItem, 100);
            Util.player.AddItem(ConfigIds.item_kindHeart, 10);
            Util.player.AddItem(ConfigIds.item_sinisterHeart, 10);
            character.TakeDamage(10, null, true, true);
            string State() => $"{Util.player.money} {character.GetItemCount(ConfigIds.item_kindHeart)} {character.GetItemCount(ConfigIds.item_sinisterHeart)} {character.hp.value} {Util.stage.npcs.Count} {Util.playerInventory.GetSlots().Count(x => x.item != null)}";
            var before = State();

            Util.player.AddItem("item_demonicWheel", 1);
            var wheel = Open<UILotteryWheelOverlay>();
            Assert.Equal(8, wheel.uiLotteryWheel.segments.Count);
            EngineLoop.RunUntil(() => UIOverlay.currentUIOverlay is UIHud, 600);

            Assert.IsType<UIHud>(UIOverlay.currentUIOverlay);
            Assert.NotEqual(before, State());
            Assert.Empty(errors);
        }

        [Fact]
        public void A_reward_box_spawns_its_npc_which_offers_items_of_its_rarity_and_gives_the_chosen_one()
        {
            var app = StartRun();
            Util.CreateRewardNpc("npc_uncommonRewardNpc", 1, Util.playerCharacter.position);
            var npc = Util.stage.npcs.Single(x => x.id == "npc_uncommonRewardNpc");

            npc.Interact(Util.playerCharacter);
            var selector = Open<UIRewardSelector>();
            var offered = selector.uiSlotGroup.GetComponentsInChildren<UIInventorySlot>().Where(x => x.item != null).ToList();
            Assert.NotEmpty(offered);
            Assert.All(offered, x => Assert.Equal("rarity_Uncommon", x.item.config.finalRarityId));
            var candle = offered.Single(x => x.item.id == "item_bloodCandle");
            candle.onClick();
            selector.confirmButton.GetComponent<UIButton>().Click();

            Assert.Equal(1, Util.player.GetItemCount("item_bloodCandle"));
            Assert.Empty(errors);
        }

        [Fact]
        public void A_seal_bought_from_the_seal_shop_enchants_the_item_under_its_map()
        {
            var app = StartRun();
            Util.player.AddItem(ConfigIds.item_moneyItem, 100);
            Util.stage.CreateEntity<Npc>("npc_sealShopNpc", Util.playerCharacter.position).InvokeMainFunction();
            var shop = Open<UIShop>();

            var seal = shop.shopInventory.GetSlots().Single(x => x.item?.id == "seal_dot");
            shop.uiShopItemGroup.SelectItem(seal.coord);
            shop.buyButton.GetComponent<UIButton>().Click();
            EngineLoop.Tick(5);

            var bought = Util.playerInventory.GetItem("seal_dot");
            Assert.Equal(Inventory.sealDepth, bought.coord.z);
            Assert.Contains(Util.playerInventory.GetItem(bought.coord.SetZ(Inventory.mainDepth)), bought.itemsOnSeal);
            Assert.True(Util.IsUnlockedAchievement("achievement_sealchain"));
            Assert.Empty(errors);
        }

        [Fact]
        public void An_item_linked_to_the_character_raises_its_max_hp_and_an_active_seal_enchants_more()
        {
            var app = StartRun();
            var maxHp = Util.playerCharacter.maxHp.value;

            Util.player.AddItem("item_redMushroom", 1);
            EngineLoop.Tick(5);
            Assert.True(Util.playerInventory.GetItem("item_redMushroom").isEffective);
            Assert.Equal(maxHp + 5, Util.playerCharacter.maxHp.value);

            Assert.True(app.tester.RunCommandCode("seal_dot"));
            EngineLoop.Tick(5);
            Assert.NotEmpty(Util.playerInventory.GetItem("seal_dot").itemsOnSeal);
            Assert.Equal(maxHp + 15, Util.playerCharacter.maxHp.value);
            Assert.Empty(errors);
        }

        [Fact]
        public void The_statue_takes_the_gold_only_for_a_star_gained()
        {
            var app = StartRun();
            Util.player.AddItem(ConfigIds.item_moneyItem, 100);
            UIScenario Talk()
            {
                Util.stage.CreateEntity<Npc>("npc_statue", Util.playerCharacter.position).Interact(Util.playerCharacter);
                var scenario = Open<UIScenario>();
                scenario.textBox.autoplay = true;
                EngineLoop.RunUntil(() => scenario.menuOptions.Count == 4, 300);
                return scenario;
            }

            var statue = Talk();
            Assert.False(statue.menuOptions[0].interactable);
            statue.Close();

            Util.player.AddItem("item_goldHammer", 1);
            Talk().menuOptions[0].action();
            var selector = Open<UIItemSelector>();
            var hammer = Util.playerInventory.GetItem("item_goldHammer");
            selector.onConfirm(selector.uiInventory.uiInventoryItemGroup.uiSlots.Values.Single(x => x.item == hammer));
            Assert.Equal(100, Util.player.money);
            Open<UIItemRewardEffect>().button.GetComponent<UIButton>().Click();
            EngineLoop.RunUntil(() => Util.player.money < 100, 300);

            Assert.Equal(1, hammer.star);
            Assert.Equal(50, Util.player.money);
            Assert.Empty(errors);
        }

        [Fact]
        public void Talking_to_the_shop_npc_runs_its_scenario_whose_option_opens_the_shop()
        {
            var app = StartRun();
            var npc = Util.stage.CreateEntity<Npc>("npc_shopNpc", Util.playerCharacter.position);

            npc.Interact(Util.playerCharacter);
            var scenario = Open<UIScenario>();
            Assert.Equal("scenario_shopNpc", scenario.scenarioId);
            scenario.textBox.autoplay = true;
            EngineLoop.RunUntil(() => scenario.menuOptions.Count == 2, 300);
            scenario.menuOptions[0].action();

            Open<UIShop>();
            Assert.False(scenario.isRunning);
            Assert.Empty(errors);
        }

        [Fact]
        public void Continue_pressed_while_a_line_types_shows_the_whole_line_and_waits_for_the_next_press()
        {
            StartRun();
            Util.stage.CreateEntity<Npc>("npc_shopNpc", Util.playerCharacter.position).Interact(Util.playerCharacter);
            var textBox = Open<UIScenario>().textBox;
            EngineLoop.RunUntil(() => textBox.typewriter.isShowingText, 300);
            EngineLoop.Tick(8);

            Util.inputManager.uiSubmitAction.Tap();
            EngineLoop.Tick(3);
            Assert.False(textBox.typewriter.isShowingText);
            Assert.NotEmpty(textBox.continueText.text);
        }

        [Fact]
        public void Leaving_the_road_side_event_ends_its_screen_and_the_next_stage_is_fought_from_the_hud()
        {
            var app = StartRun();
            var map = Util.game.gameMap;
            GameMapNodeData Next(string configId)
            {
                var node = map.nodesOrCreate[map.currentNode.nextNodeInstanceIds[0]];
                node.configId = configId;
                return node;
            }
            Util.game.ExploreStage(Next("stage_scenario"));
            var scenario = Open<UIScenario>();
            Assert.Equal("scenario_traveler", scenario.scenarioId);
            scenario.textBox.autoplay = true;
            EngineLoop.RunUntil(() => scenario.menuOptions.Count > 0, 600);
            EngineLoop.Tick(5);
            // 离开 of the trade, 出发 or 空手出发 of the fight
            scenario.menuOptions.Last().action();

            var battle = Next("stage_mob");
            Open<UIGameMap>().CloseWithTransition(() => Util.game.ExploreStage(battle));
            EngineLoop.RunUntil(() => Util.game.currentBattle != null, 300);
            Util.inputManager.attackAction.Press();
            // the stage's monsters spawn around the map and walk up to the player
            Assert.True(EngineLoop.RunUntil(() => Util.playerCharacter.totalDamageInStage > 0, 1500));

            Assert.IsType<UIHud>(UIOverlay.currentUIOverlay);
            Assert.Empty(errors);
        }

        [Fact]
        public void The_ending_scenario_wins_the_game()
        {
            var app = StartRun();
            var won = false;
            Util.playerCharacter.onWinGame.AddListener(() => won = true);

            app.tester.RunCommandCode("RunEndingScenario");
            EngineLoop.RunUntil(() => won, 3000);
            // The last stage is an elite battle: its end, run by the command outside a frame, awaits a 2 s slow-down that frames finish.
            EngineLoop.Tick(150);

            Assert.True(won);
            Assert.Contains(UIOverlay.allEnabledOverlays, x => x is UIGameOver);
            Assert.Empty(errors);
        }
    }
}
