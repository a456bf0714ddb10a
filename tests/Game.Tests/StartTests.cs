using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : TestWorld
    {
        [Fact]
        public void The_start_opens_the_title_and_a_typed_RestartGame_begins_a_run_with_the_chosen_character()
        {
            var app = StartApp();
            Assert.IsType<UITitle>(UIOverlay.currentUIOverlay);

            Assert.True(app.tester.RunCommandCode(ConfigIds.playerChr_5));
            Assert.True(app.tester.RunCommandCode("RestartGame"));
            EngineLoop.Tick(5);

            Assert.Equal(ConfigIds.playerChr_5, Util.playerCharacter.id);
            Assert.Equal(0, Util.game.currentStageNumber);
            Assert.True(Util.stage.config.IsType(ConfigIds.type_EntryStage));
            Assert.True(File.Exists(app.GetSaveDataPath(0)));
        }

        [Fact]
        public void The_pause_action_pressed_in_a_run_opens_the_pause_screen()
        {
            var app = StartApp();
            Assert.True(app.tester.RunCommandCode("RestartGame"));
            EngineLoop.Tick(60);
            Assert.IsType<UIHud>(UIOverlay.currentUIOverlay);

            Util.inputManager.pauseAction.Tap();
            EngineLoop.Tick(120);

            Assert.IsType<UIPause>(UIOverlay.currentUIOverlay);
        }

        [Fact]
        public void A_typed_StartNextStage_runs_a_battle_and_EndLevelBattle_settles_it_into_the_stats()
        {
            var app = StartApp();
            var exceptions = new List<string>();
            Application.logMessageReceived += (message, _, type) => { if (type == LogType.Exception) exceptions.Add(message); };

            Assert.True(app.tester.RunCommandCode("RestartGame"));
            EngineLoop.Tick(5);
            Assert.True(app.tester.RunCommandCode("StartNextStage"));
            EngineLoop.Tick(600);
            Assert.True(Util.stage.config.IsType(ConfigIds.type_BattleStage));
            Assert.NotEmpty(Util.stage.monsters);

            Assert.True(app.tester.RunCommandCode("EndLevelBattle"));
            EngineLoop.Tick(60);
            Assert.Null(Util.game.currentBattle);
            Assert.Empty(Util.stage.monsters);
            Assert.Equal(1, app.persistentItemDict[ConfigIds.item_statsBestPassedStageNumber]);
            Assert.Empty(exceptions);
        }

        [Fact]
        public void Settings_and_a_save_slot_written_by_the_game_are_read_back_by_a_second_app()
        {
            var app = StartApp();
            app.musicVolume = 0.25f;
            app.SaveSettings();
            app.RestartGame(ConfigIds.playerChr_5);
            app.unlockedItemIds.Add("slot3Marker");
            app.SaveData(3);
            EngineLoop.Tick(5);

            var second = StartApp();
            Assert.NotSame(app, second);
            Assert.Equal(0.25f, second.musicVolume);
            Assert.Equal(ConfigIds.playerChr_5, Util.playerCharacter.id);
            Assert.DoesNotContain("slot3Marker", second.unlockedItemIds);

            second.LoadDataAndStartStage(3);
            Assert.Contains("slot3Marker", second.unlockedItemIds);
            Assert.Equal(ConfigIds.playerChr_5, Util.playerCharacter.id);
            Assert.Equal(1, Util.playerCharacter.inventory.GetItemCount(Util.player.difficultyId));
        }

        [Fact]
        public void An_item_that_doubles_the_money_adds_as_much_money_as_there_was()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_4);
            Util.player.AddItem(ConfigIds.item_moneyItem, 9999);

            Util.playerCharacter.UseItem(nameof(GameContent.ItemScripts.item_doubleMoney));

            Assert.Equal(19998, Util.player.money);
        }

        [Fact]
        public void A_music_volume_picked_in_the_settings_screen_is_saved_when_it_closes_and_read_back_at_the_next_start()
        {
            StartApp();
            var settings = Util.OpenUIOverlay<UIGameSettings>();
            UIButton Button(Component parent, string text) => parent.GetComponentsInChildren<UIButton>().First(x => x.textString == text);
            Button(settings.uiGameSettingsPanel.uiTabGroup.buttonGroup, "音频").Click();
            settings.GetComponentsInChildren<UILabeledField>().First(x => x.label.text == "音乐音量").field.GetComponent<UIButton>().Click();
            Button(UIOverlay.currentUIOverlay, "20%").Click();
            settings.Close();
            EngineLoop.Tick();

            Assert.Equal(0.2f, StartApp().musicVolume);
        }

        [Fact]
        public void A_key_pressed_to_rebind_in_the_settings_screen_is_shown_and_bound_again_at_the_next_start()
        {
            StartApp();
            var settings = Util.OpenUIOverlay<UIGameSettings>();
            settings.GetComponentsInChildren<UIButton>().First(x => x.textString == "按键").Click();
            var up = settings.GetComponentsInChildren<UILabeledField>().First(x => x.label.text == "上").field.GetComponent<UIButton>();
            up.Click();
            InputState.Change(InputSystem.AddDevice<Keyboard>()["i"], 1f);
            Assert.Equal("I", up.textString);

            StartApp();
            Assert.Contains(Util.inputManager.uiNavigateAction.bindings, x => x.name == "up" && x.effectivePath == "<Keyboard>/i");
        }

        [Fact]
        public void Quitting_from_the_pause_screen_writes_the_save_and_no_frame_runs_after()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_5);
            File.Delete(app.GetSaveDataPath(0));
            Util.inputManager.pauseAction.Tap();
            EngineLoop.Tick(120);
            UIButton Button(string text) => UIOverlay.currentUIOverlay.GetComponentsInChildren<UIButton>().First(x => x.textString == text);
            Button("系统").Click();
            Button("退出游戏").Click();
            Button("确认").Click();
            var frame = Time.frameCount;
            EngineLoop.Tick(5);

            Assert.True(File.Exists(app.GetSaveDataPath(0)));
            Assert.True(EngineLoop.hasQuit);
            Assert.Equal(frame + 1, Time.frameCount);
        }

        [Fact]
        public void The_built_in_content_and_an_enabled_local_mod_compiled_from_its_scripts_are_loaded()
        {
            var modFolder = Path.Combine(dataPath, "UserMods", "TestMod");
            Directory.CreateDirectory(Path.Combine(modFolder, "Script"));
            File.WriteAllText(Path.Combine(modFolder, "modinfo.json"), "{\"title\":\"Test Mod\"}");
            File.WriteAllText(Path.Combine(modFolder, "Script", "Entry.cs"),
                "namespace TestMod { public class Entry : GameCore.LibEntry { public static int loads; public override void Load() => loads++; } }");
            File.WriteAllText(App.settingsDataPath, "{\"enabledModIds\":[\"TestMod\"]}");

            var app = StartApp();

            var entries = app.configManager.libEntries;
            Assert.Contains(entries, x => x is GameContent.MyModEntry);
            var mod = Assert.Single(entries, x => x.modInfo?.id == "TestMod");
            Assert.Equal("Test Mod", mod.modInfo.name);
            Assert.Equal(1, (int)mod.GetType().GetField("loads").GetValue(null));
            Assert.True(File.Exists(Path.Combine(modFolder, "Script", "__compiled.dll")));
        }

        [Fact]
        public void A_mod_whose_scripts_do_not_compile_is_left_out()
        {
            var modFolder = Path.Combine(dataPath, "UserMods", "BrokenMod");
            Directory.CreateDirectory(Path.Combine(modFolder, "Script"));
            File.WriteAllText(Path.Combine(modFolder, "Script", "Entry.cs"), "namespace BrokenMod { public class Entry : GameCore.LibEntry { int x = \"text\"; } }");
            File.WriteAllText(App.settingsDataPath, "{\"enabledModIds\":[\"BrokenMod\"]}");

            var app = StartApp();

            Assert.DoesNotContain(app.configManager.libEntries, x => x.modInfo?.id == "BrokenMod");
            Assert.Contains(app.configManager.libEntries, x => x is GameContent.MyModEntry);
        }

        [Fact]
        public void A_leaderboard_score_is_uploaded_for_the_character_and_difficulty_and_the_best_is_kept()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_5);
            var character = Util.playerCharacter.config;
            var difficulty = Util.player.difficultyConfig;

            Util.player.AddItem(ConfigIds.item_bestTotalDamage, 500);
            var first = OnlineTests.InFrame(() => app.UploadLeaderboardScore(character, difficulty));
            Assert.True(first.success);
            Assert.Equal(1, first.rank);

            Util.player.RemoveItem(ConfigIds.item_bestTotalDamage, 400);
            var second = OnlineTests.InFrame(() => app.UploadLeaderboardScore(character, difficulty));
            Assert.False(second.rankChanged);

            var none = app.UploadLeaderboardScore(character, null);
            Assert.False(none.Result.success);
        }

        [Fact]
        public void A_difficulty_picked_in_the_tree_applies_to_the_run_its_confirm_rebuilds()
        {
            var app = StartApp();
            Assert.True(app.tester.RunCommandCode("RestartGame"));
            EngineLoop.Tick(5);
            app.unlockedItemIds.Add("difficulty_a_3");

            Assert.True(app.tester.RunCommandCode("OpenGameMap"));
            Assert.True(EngineLoop.RunUntil(() => UIOverlay.currentUIOverlay is UIItemTree, 300));
            var tree = (UIItemTree)UIOverlay.currentUIOverlay;
            Assert.Equal("difficulty_a_3", tree.selectedItem?.id);
            Assert.True(app.tester.RunCommandCode("AddTalentPoint100"));
            Assert.True(tree.selectedItem.LearnTalentTraverse(Util.playerCharacter.talentData, out _));
            tree.confirmButton.GetComponent<UIButton>().Click();

            Assert.Equal("difficulty_a_3", Util.player.difficultyConfig.id);
        }

        [Fact]
        public void The_damage_of_a_scenario_takes_the_armor_first()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_4);
            var character = Util.playerCharacter;
            character.AddItem(ConfigIds.item_armor, 3);
            EngineLoop.Tick(60);

            ScenarioCommandContext.CreateFromCode(null, "TakeDamage:10", null).Run();

            Assert.Equal(0, character.GetItemCount(ConfigIds.item_armor));
            Assert.Equal(character.maxHp.value - 7, character.hp.value);
        }

        [Fact]
        public void A_logged_exception_keeps_the_stack_of_where_it_was_thrown()
        {
            StartApp();
            static void ThrowingStep() => throw new InvalidOperationException("broken step");
            try { ThrowingStep(); }
            catch (Exception e) { Debug.LogException(e); }

            var entry = LogManager.Instance.logs.Last();
            Assert.Equal(LogType.Exception, entry.type);
            Assert.Contains(nameof(ThrowingStep), entry.stackTrace);
        }

        [Fact]
        public void ModifyDataFile_changes_the_saved_file_and_not_the_running_data()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_4);
            app.ModifyDataFile(x => x.inningGame.failedCount = 2);

            Assert.Equal(0, app.data.inningGame.failedCount);
            app.LoadDataAndStartStage(0);
            Assert.Equal(2, Util.game.failedCount);
        }

        [Fact]
        public void A_broken_settings_file_gives_the_default_settings_and_a_deleted_slot_starts_afresh()
        {
            Directory.CreateDirectory(dataPath);
            File.WriteAllText(App.settingsDataPath, "{ not json");
            var app = StartApp();
            Assert.Equal(new AppSettingsData().frameRate, app.targetFrameRate);

            app.RestartGame(ConfigIds.playerChr_5);
            app.DeleteDataFile(0);
            Assert.False(File.Exists(app.GetSaveDataPath(0)));

            StartApp();
            Assert.Null(App.main.data.inningGame?.player);
        }
    }
}
