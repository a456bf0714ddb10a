using System.Collections.Generic;
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The jobs of a run on the shipped Resources: the battle, a game mode's goal, talents, a stage built from its
    // LDtk level and a retry after death. No config or resource may be missing on their way.
    public class ShippedDataTests : TestWorld
    {
        readonly List<string> errors = new();

        App Start(string characterId)
        {
            var app = StartApp();
            Application.logMessageReceived += (message, _, type) => { if (type is LogType.Error or LogType.Exception) errors.Add(message); };
            Assert.True(app.tester.RunCommandCode(characterId));
            Assert.True(app.tester.RunCommandCode("RestartGame"));
            EngineLoop.Tick(5);
            return app;
        }

        [Fact]
        public void The_starting_weapon_shoots_the_stage_mobs_dead_their_attacks_hurt_the_player_and_a_dash_moves_him()
        {
            var app = Start(ConfigIds.playerChr_4);
            var character = Util.playerCharacter;
            Assert.Equal("item_longbow", Assert.Single(character.weaponList).selfItem.id);

            app.settings.autoShoot = true;
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(60);
            Assert.True(app.tester.RunCommandCode("SpawnMonster300"));
            Assert.Contains(Util.stage.monsters, x => x.id == "monster_smallKek");
            EngineLoop.Tick(600);

            Assert.True(character.killCountInStage > 0);
            Assert.True(character.hp.value < character.maxHp.value);
            var start = character.position;
            character.moveDirection = Vector3.right;
            character.Dash();
            character.moveDirection = Vector3.zero;
            EngineLoop.Tick(30);
            Assert.True(Vector3.Distance(start, character.position) > 2);
            Assert.Empty(errors);
        }

        [Fact]
        public void A_monster_whose_hp_bar_has_faded_gets_a_new_one_and_leaves_the_next_monster_its_own()
        {
            var app = Start(ConfigIds.playerChr_4);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            Assert.True(EngineLoop.RunUntil(() => Util.stage.monsters.Count >= 2, 600));
            var (first, second) = (Util.stage.monsters.First(), Util.stage.monsters.Last());
            first.SpawnHpBarEffect();
            var faded = first.hpBarEffect;
            Assert.True(EngineLoop.RunUntil(() => !faded.isLiving, 1200));

            second.SpawnHpBarEffect();
            first.SpawnHpBarEffect();
            Assert.Same(second.transform, second.hpBarEffect.followTarget);
            Assert.Same(first.transform, first.hpBarEffect.followTarget);
        }

        [Fact]
        public void Three_dashes_spend_the_stamina_and_it_comes_back_for_a_fourth_a_few_seconds_later()
        {
            Start(ConfigIds.playerChr_4);
            var character = Util.playerCharacter;
            bool DashMoves(Vector3 direction)
            {
                var start = character.position;
                character.moveDirection = direction;
                character.Dash();
                character.moveDirection = Vector3.zero;
                EngineLoop.Tick(30);
                return Vector3.Distance(start, character.position) > 2;
            }
            Assert.True(DashMoves(Vector3.right));
            Assert.True(DashMoves(Vector3.left));
            Assert.True(DashMoves(Vector3.right));

            EngineLoop.Tick(150);
            Assert.True(DashMoves(Vector3.left));
            Assert.Empty(errors);
        }

        [Fact]
        public void A_dash_enters_its_state_straight_from_the_one_it_leaves()
        {
            Start(ConfigIds.playerChr_4);
            var character = Util.playerCharacter;
            var from = character.stateMachine.currentState;
            var entered = new List<string>();
            character.stateMachine.onEnterState.AddListener(x => entered.Add(x?.id));
            character.moveDirection = Vector3.right;
            character.Dash();

            Assert.Equal(new[] { ConfigIds.chaState_dashPrepare }, entered);
            Assert.Same(from, character.stateMachine.lastState);
        }

        [Fact]
        public void The_smith_holding_attack_reaches_his_kill_goal_in_a_first_stage_battle()
        {
            var app = Start(ConfigIds.playerChr_5);
            Assert.Equal("gameMode_reachKillCount", Util.playerCharacter.gameModeId);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            Util.inputManager.attackAction.Press();

            Assert.True(EngineLoop.RunUntil(() => Util.game.hasHolyLightTrigger, 90 * 50));
            Assert.True(Util.playerCharacter.killCountInStage >= 30);
            Assert.Empty(errors);
        }

        [Fact]
        public void The_crossbows_attacks_spend_mp_and_it_comes_back()
        {
            var app = Start(ConfigIds.playerChr_4);
            Assert.True(app.tester.RunCommandCode("item_crossbow"));
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(60);
            var character = Util.playerCharacter;
            Assert.Contains(character.weaponList, x => x.selfItem.id == "item_crossbow");
            Util.inputManager.attackAction.Press();
            EngineLoop.Tick(300);
            var mp = character.mp.value;
            Assert.True(mp < character.maxMp.value);

            Util.inputManager.attackAction.Release();
            EngineLoop.Tick(150);
            Assert.True(character.mp.value > mp);
            Assert.Empty(errors);
        }

        [Fact]
        public void Reaching_the_game_mode_goal_brings_the_holy_light_trigger_and_its_touch_ends_the_battle()
        {
            var app = Start("playerChr_2");
            Assert.Equal("gameMode_survive", Util.playerCharacter.gameModeId);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(300);
            Assert.True(app.tester.RunCommandCode("AddBattleTime30"));
            EngineLoop.Tick(300);

            var trigger = Util.game.holyLightTrigger;
            Assert.NotNull(trigger);
            trigger.onPlayerEnter(Util.playerCharacter);
            EngineLoop.Tick(300);

            Assert.Null(Util.game.currentBattle);
            Assert.Empty(Util.stage.monsters);
            Assert.Empty(errors);
        }

        [Fact]
        public void Talent_points_are_spent_on_the_talent_trees_and_the_difficulty_tree_lists_the_difficulties()
        {
            var app = Start(ConfigIds.playerChr_5);
            var character = Util.playerCharacter;
            Assert.True(app.tester.RunCommandCode("AddTalentPoint100"));
            foreach (var typeId in new[] { ConfigIds.type_Weapon, ConfigIds.type_Skill, ConfigIds.type_Armor })
            {
                var talent = character.GetTalentInventory(typeId).GetSlots().First().item;
                Assert.True(talent.LearnTalentTraverse(character.talentData, out _));
            }
            Assert.Equal(97, character.talentData.talentPoint);

            Assert.True(app.tester.RunCommandCode("OpenGameMap"));
            EngineLoop.Tick(120);
            var tree = Assert.IsType<UIItemTree>(UIOverlay.currentUIOverlay);
            Assert.Equal(new[] { "difficulty_1", "difficulty_a_3" }, tree.uiSlots.Values.Select(x => x.item.id).OrderBy(x => x));
            Assert.Empty(errors);
        }

        [Fact]
        public void A_talent_tree_learns_a_talent_for_a_point_and_refuses_to_pick_it_unlearned()
        {
            var app = Start(ConfigIds.playerChr_4);
            var talentData = Util.playerCharacter.talentData;
            Assert.True(app.tester.RunCommandCode("AddTalentPoint100"));
            var tree = Util.OpenUIItemTree(Util.playerCharacter, ConfigIds.type_Weapon, null, true);
            EngineLoop.Tick(5);
            var confirm = tree.confirmButton.GetComponent<UIButton>();
            confirm.Click();
            Assert.Same(tree, UIOverlay.currentUIOverlay);
            Assert.Null(talentData.slotTypeIdToSelectedItemIdDict[ConfigIds.type_Weapon]);

            Util.inputManager.func3Action.Tap();
            EngineLoop.Tick(5);
            Assert.Equal(99, talentData.talentPoint);
            Assert.Equal(1, tree.selectedItem.talentLevel);
            confirm.Click();
            Assert.Equal("item_crossbow", talentData.slotTypeIdToSelectedItemIdDict[ConfigIds.type_Weapon]);
            Assert.Empty(errors);
        }

        [Fact]
        public void A_battle_stage_is_built_from_its_ldtk_level_with_the_level_objects()
        {
            var app = Start(ConfigIds.playerChr_4);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(60);

            Assert.NotNull(Util.stage.transform.Find("stage_clearing"));
            Assert.Equal(new Vector3(20, 1, 20), Util.stage.size);
            var objects = Util.stage.entities.OfType<EnvObject>().OrderBy(x => x.id).ToList();
            Assert.Equal(new[] { "grass", "tree" }, objects.Select(x => x.id));
            Assert.True(objects[0].isDecoration);
            Assert.NotNull(objects[1].model.sprite);
            Assert.Empty(errors);
        }

        [Fact]
        public void The_gallery_lists_each_entry_once_and_no_system_config_and_pages_through_without_a_missing_resource()
        {
            var app = Start(ConfigIds.playerChr_4);
            var ids = UIGalleryPanel.GetInfo().itemIdCounts.Select(x => x.itemId).ToList();
            Assert.Equal(ids.Distinct(), ids);
            Assert.Contains("skill_sharpEye", ids);
            Assert.DoesNotContain(ids, x => new[] { ConfigIds.item_moneyItem, ConfigIds.item_bestTotalDamage, "difficulty_1", "difficulty_a_3" }.Contains(x));

            Util.OpenUIOverlayWithTransition<UIGalleryOverlay>();
            EngineLoop.RunUntil(() => UIOverlay.currentUIOverlay is UIGalleryOverlay, 300);
            var pages = ((UIGalleryOverlay)UIOverlay.currentUIOverlay).uiGalleryPanel.uiPageTurner;
            Assert.True(pages.pageCount > 1);
            for (var i = 1; i < pages.pageCount; i++)
            {
                pages.Move(1);
                EngineLoop.Tick(10);
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void The_last_stage_of_each_difficulty_is_a_battle_and_winning_it_records_the_win_in_the_save()
        {
            var app = Start("playerChr_2");
            var game = Util.game;
            foreach (var difficulty in Util.GetConfigs(ConfigIds.type_DifficultyItem))
            {
                Util.player.difficultyId = difficulty.id;
                for (var seed = 0; seed < 20; seed++)
                {
                    var map = GameMapData.CreateMap(seed, game.maxStageNumber + 1, 0, game.stageCountPerChapter);
                    Assert.All(map.nodesOrCreate.Values.Where(x => x.stageNumber == game.maxStageNumber), x => Assert.True(x.isBattleStage));
                }
            }

            Util.player.difficultyId = "difficulty_1";
            game.RecreateGameMap();
            Assert.True(app.tester.RunCommandCode("StartEndStage"));
            EngineLoop.Tick(300);
            Assert.True(app.tester.RunCommandCode("AddBattleTime30"));
            Assert.True(app.tester.RunCommandCode("AddBattleTime30"));
            EngineLoop.Tick(300);
            game.holyLightTrigger.onPlayerEnter(Util.playerCharacter);
            EngineLoop.Tick(300);

            Assert.Null(game.currentBattle);
            Assert.Equal(1, Util.persistentPlayerData.itemIdToWinGameCount.TryGetValue("difficulty_1"));
            Assert.Empty(errors);
        }

        [Fact]
        public void A_death_with_a_retry_left_offers_the_retry_and_the_next_one_ends_the_run()
        {
            var app = Start(ConfigIds.playerChr_4);
            Assert.Equal(2, Util.game.maxFailedCount);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(60);
            Assert.True(app.tester.RunCommandCode("Die"));
            EngineLoop.Tick(400);
            Assert.IsType<UIGenericWindow>(UIOverlay.currentUIOverlay);

            app.RetryGame();
            EngineLoop.Tick(120);
            Assert.IsType<UIHud>(UIOverlay.currentUIOverlay);
            Assert.True(app.tester.RunCommandCode("Die"));
            EngineLoop.Tick(400);
            Assert.Equal(2, Util.game.failedCount);
            Assert.IsType<UIGameOverSettle>(UIOverlay.currentUIOverlay);
            Assert.Empty(errors);
        }
    }
}
