using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GameContent;
using GameCore;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class OnlineTests : TestWorld
    {
        const string redeemItemId = "item_conspiracyDagger";

        public OnlineTests() => SetUser(1001);

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("GAME_STEAM_USER_ID", null);
            Environment.SetEnvironmentVariable("GAME_STEAM_USER_NAME", null);
        }

        static void SetUser(ulong id)
        {
            Environment.SetEnvironmentVariable("GAME_STEAM_USER_ID", id.ToString());
            Environment.SetEnvironmentVariable("GAME_STEAM_USER_NAME", "Player" + id);
        }

        // The game starts its Steam and LeanCloud calls in a frame (a button, an Update), so their awaits go on in the engine loop
        // (started from the test's thread, outside a frame, they would go on in the thread pool, racing the frames).
        internal static T InFrame<T>(Func<Task<T>> start)
        {
            Task<T> task = null;
            ThreadManager.EnqueueToMainThread(() => task = start());
            Assert.True(EngineLoop.RunUntil(() => task?.IsCompleted == true, 300));
            return task.Result;
        }

        static void InFrame(Func<Task> start) => InFrame(async () =>
        {
            await start();
            return true;
        });

        static ModInfo LocalMod(string folder, string title)
        {
            var path = Path.Combine(ModUtil.userModRootFolderPath, folder);
            Directory.CreateDirectory(Path.Combine(path, "Script"));
            File.WriteAllText(Path.Combine(path, "Script", "Entry.cs"),
                $"namespace {folder} {{ public class Entry : GameCore.LibEntry {{ public static int loads; public override void Load() => loads++; }} }}");
            File.WriteAllText(ModUtil.GetModInfoFilePath(path), $"{{\"title\":\"{title}\"}}");
            return ModUtil.LoadLocalModInfos().Single(x => x.id == folder);
        }

        // What the upload button of the workshop's user-mods tab does.
        static (string result, bool needsAgreement) Upload(ModInfo mod)
        {
            string result = null;
            WorkshopUploadModArgs ctx = null;
            ctx = new WorkshopUploadModArgs
            {
                publishedId = mod.publishedId,
                folderPath = mod.folderPath,
                iconFilePath = mod.iconFilePath,
                onSucceed = () => result = "ok",
                onFailed = err => result = err,
                onCreateMod = () =>
                {
                    mod.publishedId = ctx.publishedId;
                    mod.Save();
                },
            };
            InFrame(() => WorkshopUtil.UploadMod(ctx));
            return (result, ctx.userNeedsToAcceptWorkshopLegalAgreement);
        }

        static List<WorkshopModDetails> Query(WorkshopQueryModsDetailsArgs.QueryType order)
        {
            List<WorkshopModDetails> found = null;
            InFrame(() => WorkshopUtil.QueryMods(new WorkshopQueryModsDetailsArgs
            {
                queryType = order,
                returnLongDescription = true,
                detailsCallback = x => found = x,
                onFailed = Assert.Fail,
            }));
            return found;
        }

        static void Subscribe(ulong publishedId, bool subscribe = true) => InFrame(() => WorkshopUtil.SetSubscribedAsync(publishedId, subscribe));

        static void RunScenarioCommand(string id) => InFrame(() =>
        {
            ScenarioCommandContext.CreateFromCode(null, id, null).Run();
            return Task.CompletedTask;
        });

        [Fact]
        public void A_mod_uploaded_to_the_Workshop_is_found_by_a_query_and_once_subscribed_is_in_the_mod_list()
        {
            StartApp();
            var mod = LocalMod("Lanterns", "Brighter lanterns");

            // The local user has accepted the Workshop legal agreement: no legal page opens.
            Assert.Equal(("ok", false), Upload(mod));
            Assert.NotEqual(0UL, mod.publishedId);
            var found = Query(WorkshopQueryModsDetailsArgs.QueryType.RankedByPublicationDate);
            Assert.Equal(mod.publishedId, Assert.Single(found).publishedId);
            Assert.DoesNotContain(ModUtil.LoadModInfos(), x => x.isOnlineMod);

            Subscribe(mod.publishedId);

            var online = Assert.Single(ModUtil.LoadModInfos(), x => x.isOnlineMod);
            Assert.Equal(mod.publishedId.ToString(), online.id);
            Assert.Equal("Brighter lanterns", online.name);
            Assert.True(File.Exists(Path.Combine(online.folderPath, "Script", "Entry.cs")));
        }

        [Fact]
        public void Scores_of_several_players_settled_by_the_game_are_shown_by_the_leaderboard_screen_with_rank_name_and_score()
        {
            var app = StartApp();
            foreach (var (user, score) in new (ulong, double)[] { (1001, 20), (1002, 1500.5), (1003, 1e6) })
            {
                SetUser(user);
                app.RestartGame(ConfigIds.playerChr_5);
                Util.player.AddItem(ConfigIds.item_bestTotalDamage, score - Util.player.GetItemCount(ConfigIds.item_bestTotalDamage));
                var info = new SettleInfo();
                InFrame(() => Util.playerCharacter.SettleForLeaderboard(info));
                Assert.Equal(1, info.leaderboardRanking);
            }

            InFrame(() => app.OpenUILeaderboard());
            var board = Assert.IsType<UIGenericWindow>(UIOverlay.currentUIOverlay);
            Assert.Contains("总伤害排行\n1. Player1003  1M\n2. Player1002  1500.5\n3. Player1001  20", board.GetComponentsInChildren<TMPro.TMP_Text>().Select(x => x.text));
        }

        [Fact]
        public void A_feedback_goes_up_with_the_save_file_and_the_log_of_the_feedback_before()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_5);
            foreach (var text in new[] { "first", "second" })
            {
                var window = Util.OpenUIFeedback();
                window.GetComponentInChildren<TMPro.TMP_InputField>().text = text;
                InFrame(() =>
                {
                    window.GetComponentsInChildren<UIButton>().Single(x => x.textString == "提交").Click();
                    return Task.CompletedTask;
                });
            }

            var sent = InFrame(() => new NetQuery<NetFeedback>().OrderBy("createdAt").ToList());
            Assert.Equal(new[] { "first", "second" }, sent.Select(x => x.text));
            static string Read(NetFile file) => File.ReadAllText(new Uri(file.url).LocalPath);
            Assert.All(sent, x => Assert.Equal(x.saveFile.netId, x.saveDataGuid));
            Assert.Equal(File.ReadAllText(app.GetSaveDataPath()), Read(sent[1].saveFile));
            Assert.Null(sent[0].prevLogFile);
            Assert.Equal(Read(sent[0].logFile), Read(sent[1].prevLogFile));
        }

        [Fact]
        public void The_copied_wishlist_code_unlocks_its_item_and_a_wrong_code_is_refused()
        {
            var app = StartApp();
            app.RestartGame(ConfigIds.playerChr_5);
            SetUser(1002);
            RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));
            var othersCode = GUIUtility.systemCopyBuffer;
            SetUser(1001);

            foreach (var wrong in new[] { othersCode, "not a code" })
            {
                GUIUtility.systemCopyBuffer = wrong;
                RunScenarioCommand(nameof(ScenarioCommandScripts.UseWishlistRedeemCode));
                Assert.DoesNotContain(redeemItemId, app.unlockedItemIds);
            }

            RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));
            Assert.NotEqual(othersCode, GUIUtility.systemCopyBuffer);
            RunScenarioCommand(nameof(ScenarioCommandScripts.UseWishlistRedeemCode));
            Assert.Contains(redeemItemId, app.unlockedItemIds);
        }

        [Fact]
        public void Copying_the_wishlist_code_leaves_one_redeem_record_per_player_however_often_it_runs()
        {
            StartApp();
            for (int i = 0; i < 2; i++)
                RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));
            StartApp();
            RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));
            SetUser(1002);
            RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));

            var records = InFrame(() => new NetQuery<NetWishlistRedeem>().OrderBy(nameof(NetWishlistRedeem.userId)).ToList());
            Assert.Equal(new[] { "1001", "1002" }, records.Select(x => x.userId));
        }

        [Fact]
        public void Uploading_a_published_mod_again_updates_its_item_and_replaces_the_subscribed_copy()
        {
            StartApp();
            var mod = LocalMod("Lanterns", "Brighter lanterns");
            Upload(mod);
            Subscribe(mod.publishedId);
            File.Delete(Path.Combine(mod.folderPath, "Script", "Entry.cs"));
            File.WriteAllText(Path.Combine(mod.folderPath, "Script", "Main.cs"), "namespace Lanterns { }");
            mod.title = "Lanterns 2";
            mod.Save();

            Assert.Equal("ok", Upload(mod).result);

            Assert.Single(Query(WorkshopQueryModsDetailsArgs.QueryType.RankedByPublicationDate));
            var online = Assert.Single(ModUtil.LoadSteamModInfos());
            Assert.Equal("Lanterns 2", online.name);
            Assert.Equal(new[] { "Main.cs" }, Directory.GetFiles(Path.Combine(online.folderPath, "Script")).Select(Path.GetFileName));
        }

        [Fact]
        public void Another_players_mod_is_listed_and_can_be_subscribed_but_an_upload_over_it_is_refused()
        {
            StartApp();
            SetUser(1002);
            var theirs = LocalMod("Lanterns", "Their lanterns");
            Upload(theirs);
            SetUser(1001);
            var mine = LocalMod("MyLanterns", "My lanterns");
            mine.publishedId = theirs.publishedId;

            Assert.Equal(EResult.k_EResultAccessDenied.Localize(), Upload(mine).result);

            Assert.Equal(theirs.publishedId, Assert.Single(Query(WorkshopQueryModsDetailsArgs.QueryType.RankedByTrend)).publishedId);
            Subscribe(theirs.publishedId);
            Assert.Equal("Their lanterns", Assert.Single(ModUtil.LoadSteamModInfos()).name);
            List<WorkshopSubscribedModInfo> subscribed = null;
            InFrame(() => WorkshopUtil.QuerySubscribedMods(x => subscribed = x, Assert.Fail));
            Assert.True(EngineLoop.RunUntil(() => subscribed != null, 100));
            var info = Assert.Single(subscribed);
            Assert.Equal(theirs.publishedId, info.publishedId);
            Assert.True(info.isInstalled);
            Assert.True(File.Exists(ModUtil.GetModInfoFilePath(info.folderPath)));
        }

        [Fact]
        public void More_subscribed_mods_than_one_result_page_holds_are_all_listed()
        {
            StartApp();
            var mod = LocalMod("Lanterns", "Brighter lanterns");
            var published = new List<ulong>();
            for (var i = 0; i <= Constants.kNumUGCResultsPerPage; i++)
            {
                mod.publishedId = 0;
                Upload(mod);
                Subscribe(mod.publishedId);
                published.Add(mod.publishedId);
            }
            List<WorkshopSubscribedModInfo> subscribed = null;
            InFrame(() => WorkshopUtil.QuerySubscribedMods(x => subscribed = x, Assert.Fail));
            Assert.Equal(published.OrderBy(x => x), subscribed.Select(x => x.publishedId).OrderBy(x => x));
        }

        [Fact]
        public void The_online_list_ranks_by_votes_or_date_and_its_count_query_counts_every_mod()
        {
            StartApp();
            var older = LocalMod("Older", "Older");
            Upload(older);
            var newer = LocalMod("Newer", "Newer");
            Upload(newer);

            Assert.True(InFrame(() => WorkshopUtil.VoteUpModAsync(older.publishedId)));
            Assert.False(InFrame(() => WorkshopUtil.VoteUpModAsync(newer.publishedId + 100)));

            Assert.Equal(new[] { newer.publishedId, older.publishedId },
                Query(WorkshopQueryModsDetailsArgs.QueryType.RankedByPublicationDate).Select(x => x.publishedId));
            var byVote = Query(WorkshopQueryModsDetailsArgs.QueryType.RankedByVote);
            Assert.Equal(new[] { older.publishedId, newer.publishedId }, byVote.Select(x => x.publishedId));
            Assert.Equal(1u, byVote[0].votesUp);
            uint count = 0;
            InFrame(() => WorkshopUtil.QueryMods(new WorkshopQueryModsDetailsArgs { countCallback = x => count = x }));
            Assert.Equal(2u, count);
        }

        [Fact]
        public void An_enabled_subscribed_mod_is_loaded_by_the_next_start_and_leaves_the_enabled_mods_once_unsubscribed()
        {
            var app = StartApp();
            var mod = LocalMod("Lanterns", "Brighter lanterns");
            Upload(mod);
            Subscribe(mod.publishedId);
            Directory.Delete(mod.folderPath, true);
            var id = mod.publishedId.ToString();
            app.assetManager.SetModEnabled(id, true);
            app.SaveSettings();

            app = StartApp();
            var loaded = Assert.Single(app.configManager.libEntries, x => x.modInfo?.id == id);
            Assert.True(loaded.modInfo.isOnlineMod);
            Assert.Equal(1, (int)loaded.GetType().GetField("loads").GetValue(null));

            Subscribe(mod.publishedId, false);
            Assert.Empty(ModUtil.LoadModInfos());
            Assert.DoesNotContain(id, ModUtil.enabledModIds);
        }

        [Fact]
        public void A_release_build_after_the_wishlist_event_copies_no_code_and_keeps_no_record()
        {
            StartApp();
            Assert.False(Util.isInActivityForRedeemCode);
            GUIUtility.systemCopyBuffer = "";
            AppConfig.main.SetDevelopmentStage(DevelopmentStage.Release);
            try
            {
                RunScenarioCommand(nameof(ScenarioCommandScripts.CopyWishlistRedeemCode));
            }
            finally
            {
                AppConfig.main.SetDevelopmentStage(DevelopmentStage.Playtest);
            }

            Assert.Equal("", GUIUtility.systemCopyBuffer);
            Assert.Equal(0, InFrame(() => new NetQuery<NetWishlistRedeem>().Count()));
        }
    }
}
