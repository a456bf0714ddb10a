/*
 * Registers NPC behaviours as static fields of a partial class. Each field calls Define, which
 * builds an NpcScript keyed by the field's own name and stores it in a shared dictionary. Init
 * callbacks wire events on the spawned Npc to open shops, spawn rewards or start effects.
 * TutorialHandler drives a tutorial as coroutines on one npc, mixing scenario dialog, battles and
 * shop steps. Each shop step hands an open UIShop to ShopGuideHandler, whose async quests block
 * until the player clicks the dialog or a UI event satisfies a check.
 */
using GameCore;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using static GameCore.LocalizationUtil;

namespace GameContent
{
    public static partial class NpcScripts
    {
        /// <summary>
        /// Created on first access, so a Define called from any static field initialiser gets a
        /// dictionary whatever order the initialisers run in.
        /// </summary>
        public static Dictionary<string, NpcScript> dict => _dict ?? (_dict = new Dictionary<string, NpcScript>());
        static Dictionary<string, NpcScript> _dict;

        /// <summary>
        /// When called from a field initialiser, CallerMemberName supplies the field name, so
        /// npc_shopNpc registers under "npc_shopNpc". A repeated id overwrites the earlier entry,
        /// and a null spawnSettings leaves the script with no spawn settings.
        /// </summary>
        static NpcScript Define(NpcSpawnSetting[] spawnSettings = null, System.Action<Npc> init = null, [CallerMemberName] string id = null)
        {
            // Each setting is stamped with the owning script's id.
            if (spawnSettings != null) spawnSettings.Foreach(x => x.npcId = id);
            var npc = new NpcScript(id) { spawnSettings = spawnSettings, init = init };
            dict[id] = npc;
            return npc;
        }

        public static NpcScript npc_characterSelector = Define(new[] { new NpcSpawnSetting(ConfigIds.type_EntryStage, new Vector3(-0.5f, 0, 0.5f)) });
        public static NpcScript npc_shopNpc = Define(null, npc =>
        {
            npc.SetMainFunction(() =>
            {
                Util.OpenShopUI(ui =>
                {
                    ui.SetPortrait("portrait_shopNpc");

                    // The current clip name is captured before the cross-fade so closing the shop
                    // fades back to it; it is null when there is no audio manager, source or clip.
                    var prevMusicId = Util.audioManager?.musicSource?.clip?.name;
                    Util.CrossFadeMusic(MusicIds.shop);
                    ui.onClose += () => Util.CrossFadeMusic(prevMusicId);
                });
            });
        });
        /// <summary>
        /// The lambda after the position is evaluated as a condition: it is true only when the
        /// current player character's id equals playerChr_5.
        /// </summary>
        public static NpcScript npc_moneyFrog = Define(new[] { new NpcSpawnSetting(ConfigIds.type_EntryStage, new Vector3(6, 0, 4), () => 
             Util.playerCharacter?.id == ConfigIds.playerChr_5) });
        public static NpcScript npc_slotShopNpc = Define(null, npc =>
        {
            npc.SetMainFunction(() =>
            {
                Util.OpenShopUI(ui =>
                {
                    // Ties the shop's stored shopping data to this npc's id.
                    ui.shoppingDataId = npc.id;

                    // Restocks ignore the stage number and random and always offer exactly the two
                    // slot-expansion items.
                    ui.overrideCreateRestockItems = (stageNumber, random) => new List<Item>
                    {
                        Item.Create(ConfigIds.item_expandEquipmentSlotItem),
                        Item.Create(ConfigIds.item_expandBackpackSlotItem),
                    };
                    ui.SetPortrait("portrait_slotShopNpc");
                    ui.ShowDialogBubble(Localize("购买槽位……就可以扩展你的背包……了……哈哈哈"), 20, true);
                    // Runs after the override is set, so the first restock uses the fixed list.
                    ui.TryInitialRestock();
                });
            });
        });
        public static NpcScript npc_sealShopNpc = Define(null, npc =>
        {
            // Snapshot taken when init runs, not when the shop opens: the Clone results of every
            // seal item in the player's inventory at that moment, or null when there is no
            // inventory.
            var clonedExistedItems = Util.playerInventory?.GetSlots()?.Where(x => x?.item?.IsType(ConfigIds.type_Seal) == true)?.Select(x => x?.item?.Clone())?.ToList();

            npc.SetMainFunction(() =>
            {
                Util.OpenShopUI(ui =>
                {
                    ui.shoppingDataId = npc.id;
                    ui.overrideCreateRestockItems = (stageNumber, random) =>
                    {
                        // Three random seal rewards, followed by the snapshot clones when there
                        // are any.
                        var list = Util.CreateRandomItemsForReward(3, random, filter: x => x.IsType(ConfigIds.type_Seal)).ToList();
                        if (clonedExistedItems.IsNotNullOrEmpty()) list.AddRange(clonedExistedItems);
                        return list;
                    };

                    // Any purchase empties both the shop inventory and its saved slots, so one buy
                    // clears the whole stock.
                    ui.onPlayerBuyItem.AddListener((playerCha, item, count) =>
                    {
                        ui.shopInventory.Clear();
                        ui.shoppingData.shopSlots?.Clear();
                    });

                    ui.SetPortrait("portrait_sealShopNpc");
                    ui.ShowDialogBubble(Localize("将咒印拖到上面装备栏的格子里，再把物品按照咒印的形状链接起来吧。"), 20, true);
                    ui.TryInitialRestock();
                });
            });
        });
        public static NpcScript npc_holyLightTrigger = Define(null, npc =>
        {
            // Touching the npc plays its death effect, removes it and starts the holy light.
            npc.onPlayerEnter += player =>
            {
                npc.SpawnDieEffect();
                npc.DestroySelf();
                Util.game.StartHolyLight();
            };
            // Applied during init: the player gets the holylight buff and every monster on the
            // current stage gets the freeze buff.
            Util.playerCharacter.AddBuff(ConfigIds.buff_holylight, 1);
            Util.game?.stage?.monsters?.Foreach(x => x.AddBuff(ConfigIds.buff_holylightFreeze, 1));
            Util.OpenUIMessageStrip(Localize("圣光正在封印所有敌人，你已处于无敌状态"), 0.5f);
            npc.onUpdate += () =>
            {
                // Shows the "touch" prompt once every 30 frames instead of every frame.
                if (Time.frameCount % 30 == 0) npc?.ShowWorldTextEffect(Localize("触碰"));
            };
        });
        public static NpcScript npc_itemBoxStageNpc = Define(new[] { new NpcSpawnSetting(ConfigIds.type_ItemBoxStage, new Vector3(0, 0, 0)) }, npc =>
        {
            npc.onStart += () =>
            {
                // The random comes from the npc's randomId through GetOrCreateRandomForStage.
                var random = Util.GetOrCreateRandomForStage(npc.randomId);
                // Two item-box items, each with count 1, followed by the map node's reward items
                // when it has any, become reward npcs at this npc's position; the npc then removes
                // itself.
                Util.CreateRewardNpcs(Util.CreateItemsForItemBox(2, random).Select(x => (x, 1d))
                    .TryConcat(Util.game.currentGameMapNode?.CreateRewardItems()).ToList(), npc.position);

                npc.DestroySelf();
            };
        });
        public static NpcScript npc_scenarioStageNpc = Define(new[] { new NpcSpawnSetting(ConfigIds.type_ScenarioStage, new Vector3(0, 0, 0)) }, npc =>
        {
            npc.onStart += () =>
            {
                // Same reward flow as the item-box stage npc, for scenario stages.
                var random = Util.GetOrCreateRandomForStage(npc.randomId);
                Util.CreateRewardNpcs(Util.CreateItemsForItemBox(2, random).Select(x => (x, 1d))
                    .TryConcat(Util.game.currentGameMapNode?.CreateRewardItems()).ToList(), npc.position);
                
                npc.DestroySelf();
            };
        });
        public static NpcScript npc_statue = Define(new[] { new NpcSpawnSetting(ConfigIds.type_AltarStage, new Vector3(0, 0, 0)) });



        public static NpcScript npc_pride = Define(new[] { new NpcSpawnSetting(ConfigIds.type_EntryStage, new Vector3(-3, 0, 1)) });
        public static NpcScript npc_lust = Define(new[] { new NpcSpawnSetting(ConfigIds.type_EntryStage, new Vector3(2, 0, 1)) });
        public static NpcScript npc_lust_heal = Define(new[] { new NpcSpawnSetting(ConfigIds.type_NewChapterStage, new Vector3(0, 0, -2)) });





        /// <summary>
        /// Pairs a weighted random choice with the items and counts it grants.
        /// </summary>
        class ItemBoxStageNpcRewardSetting
        {
            public (Item item, double count)[] itemCounts;
            public float randomWeight;
            public static ItemBoxStageNpcRewardSetting Create(float randomWeight, params (Item item, double count)[] itemCounts) => new ItemBoxStageNpcRewardSetting { itemCounts = itemCounts, randomWeight = randomWeight };
            /// <summary>
            /// Turns id/count pairs into items with Item.Create; if the array is null the ?. chain
            /// yields null and itemCounts stays null.
            /// </summary>
            public static ItemBoxStageNpcRewardSetting Create(float randomWeight, params (string itemId, double count)[] itemIdCounts) => Create(randomWeight, itemIdCounts?.Select(x => (Item.Create(x.itemId), x.count)).ToArray());
        }

        // ------ Common Reward NPC ------

        public static NpcScript npc_commonRewardNpc = Define(null, npc =>
        {
            npc.onPlayerInteract += player =>
            {
                // Quality rises as the choice count falls: 0 offers 10, 1 offers 4, 2 offers 2.
                // The npc is removed once the choice finishes.
                Util.OpenChoosingItemBox(player, npc, quality: 0, count: 10, onFinish: () =>
                {
                    npc.DestroySelf();
                });
            };
        });

        public static NpcScript npc_uncommonRewardNpc = Define(null, npc =>
        {
            npc.onPlayerInteract += player =>
            {
                Util.OpenChoosingItemBox(player, npc, quality: 1, count: 4, onFinish: () =>
                {
                    npc.DestroySelf();
                });
            };
        });

        public static NpcScript npc_rareRewardNpc = Define(null, npc =>
        {
            npc.onPlayerInteract += player =>
            {
                Util.OpenChoosingItemBox(player, npc, quality: 2, count: 2, onFinish: () =>
                {
                    npc.DestroySelf();
                });
            };
        });

        // ------ Tutorial ------

        class TutorialHandler
        {
            public Npc npc;

            /// <summary>
            /// Records the position of every non-null stage npc so they can be hidden and put back
            /// later; the empty dictionary from the field initialiser is replaced here.
            /// </summary>
            public TutorialHandler(Npc npc)
            {
                this.npc = npc;
                npcInitialPositions = Util.stage.npcs.Where(x => x != null).ToDictionary(x => x, x => x.position);
            }
            public UIScenario uiScenario { get; private set; }

            Dictionary<Npc, Vector3> npcInitialPositions = new Dictionary<Npc, Vector3>();

            /// <summary>
            /// Restarting under the "tutorial" key replaces any tutorial routine already running on
            /// this npc.
            /// </summary>
            public void StartTutorial(IEnumerator routine)
            {
                npc.RestartCoroutine("tutorial", routine);

                // Keep the hero's hp full during the tutorial so that the hero can't die.
                npc.SetUpdater("keepHp", () =>
                {
                    Util.playerCharacter.hp.value = Util.playerCharacter.maxHp;
                });

                // Hides the port trigger and other npcs only after the routine and hp updater are
                // set.
                SetStageUnrelatedObjectsVisible(false);
            }
            

            /// <summary>
            /// Undoes StartTutorial: stops the routine, closes any scenario UI and restores hidden
            /// objects.
            /// </summary>
            public void EndTutorial()
            {
                npc?.TryStopCoroutine("tutorial");
                CloseUI();
                SetStageUnrelatedObjectsVisible(true);
            }

            public IEnumerator OpenUIScenario()
            {
                // OpenUIScenarioAndRun hands the UI to the callback, which fills uiScenario before
                // the portrait is set.
                yield return Util.OpenUIScenarioAndRun(ConfigIds.scenario_shop_tutorial, npc, x => uiScenario = x);
                uiScenario.SetPortrait("portrait_shopNpc");
            }

            public IEnumerator SayAndContinue(string msg)
            {
                yield return Say(msg);
                // The single "continue" option closes the UI, so the next Say reopens a fresh
                // scenario.
                yield return uiScenario.ShowOptions((Localize("继续"), CloseUI));
            }

            public void CloseUI()
            {
                if (uiScenario != null)
                {
                    uiScenario.CloseWithTransition();
                }
                uiScenario = null;
            }

            /// <summary>
            /// Opens the scenario lazily when no UI is open.
            /// </summary>
            public IEnumerator Say(string msg)
            {
                if (uiScenario == null)
                {
                    yield return OpenUIScenario();
                }
                yield return uiScenario.Say(msg);
            }

            /// <summary>
            /// Does not open a UI itself; uiScenario must already be set by an earlier Say or
            /// OpenUIScenario.
            /// </summary>
            public IEnumerator ShowOptions(params (string text, System.Action onSelect)[] options)
            {
                yield return uiScenario.ShowOptions(options);
            }

            /// <summary>
            /// Hiding moves each recorded npc far off to (9999, 9999, 9999); showing returns it to
            /// the position captured in the constructor.
            /// </summary>
            public void SetStageUnrelatedObjectsVisible(bool v)
            {
                Util.stage.portTrigger?.SetActive(v);
                npcInitialPositions.Foreach(x => x.Key.position = v ? x.Value : new Vector3(9999, 9999, 9999));
            }

            /// <summary>
            /// Spawns spawnCount small monsters through a spawner ticked by the npc's
            /// "UpdateSpanwer" updater, waits until it reports isEnded, then waits one real-time
            /// second that ignores time scale.
            /// </summary>
            public IEnumerator BattleStep(int spawnCount)
            {
                var spawner = new Spawner();
                spawner.characterId = ConfigIds.monster_smallKek;
                spawner.totalSpawnCount = spawnCount;
                spawner.stage = Util.stage;
                spawner.Start();
                npc.SetUpdater("UpdateSpanwer", spawner.Update);
                yield return new WaitUntil(() => spawner.isEnded);

                yield return new WaitForSecondsRealtime(1);
            }

            /// <summary>
            /// Opens the shop, then runs the steps one after another as a single guide with
            /// questCount equal to steps.Length, so each step is counted as one quest in the [n/m]
            /// header. The shop closes after the last step; the task is started without being
            /// awaited.
            /// </summary>
            public IEnumerator ShopStep(params System.Func<ShopGuideHandler, Task>[] steps)
            {
                UIShop uiShop = null;
                Util.OpenShopUI(ui =>
                {
                    uiShop = ui;

                    ShopGuideHandler.RunGuide(ui, steps.Length, async g =>
                    {
                        foreach (var step in steps)
                        {
                            await step(g);
                        }
                        ui.CloseWithTransition();
                    }).IgnoreResult();
                }, true);
                // The coroutine resumes only once no screen transition is active and uiShop is
                // null.
                yield return new WaitUntil(() => UIScreenTransition.current == null && uiShop == null);
            }
        }


        public class ShopGuideHandler
        {
            public UIShop uiShop;
            public ShopGuideHandler(UIShop uiShop)
            {
                this.uiShop = uiShop;
            }

            /// <summary>
            /// Dims the screen with the cover, enables the bubble button and waits for one click or
            /// submit, then removes its listener, fades the cover out and disables the button.
            /// </summary>
            public async Task ShowDialog(string text, bool restart = true)
            {
                ShowHideCover(true);
                SetButtonInteractable(true);

                int triggeredCount = 0;
                // Appends a half-transparent hint line showing the submit binding's icon.
                string UpdateDialogText() => text + "\n" + Localize("({0}继续)").TryFormat(Util.inputManager.GetBindingIconRichText(Util.inputManager.uiSubmitAction)).AddRichTagAlpha(0.5f);
                System.Action onClick = () =>
                {
                    triggeredCount++;

                    // Each click rebuilds the text with the current binding icon.
                    uiShop.SetDialogBubbleText(UpdateDialogText());
                };
                onClickCover.AddListener(onClick);

                await _ShowDialog(UpdateDialogText(), () => triggeredCount >= 1, restart);

                onClickCover.RemoveListener(onClick);
                ShowHideCover(false);
                SetButtonInteractable(false);
            }


            /// <summary>
            /// Showing activates the cover at once; both directions fade alpha from its current
            /// value to 0.7 or 0 over 0.5 unscaled seconds, and the final callback deactivates it
            /// only after a hide finishes.
            /// </summary>
            void ShowHideCover(bool show)
            {
                if (show) cover.SetActive(show);
                cover.RestartAnimateFloat("show", cover.color.a, show ? 0.7f : 0, 0.5f, () => Time.unscaledDeltaTime, v => cover.color = new Color(0, 0, 0, v), () => cover.SetActive(show));
            }

            UnityEngine.UI.Image cover;
            UIButton bgButton;
            AgsAction onClickCover = new AgsAction();

            void SetButtonInteractable(bool interactable)
            {
                bgButton.interactable = interactable;
                // Raycasting is switched with interactability so a disabled bubble does not catch
                // clicks.
                bgButton.image.raycastTarget = interactable;
            }
            /// <summary>
            /// Counts each firing of evt that passes check, plays a sound and refreshes the text,
            /// until the count is reached. An optional post dialog then waits for a click, and only
            /// afterwards does currentQuestIndex advance.
            /// </summary>
            public async Task ShowQuest(string dialogText, string questName, int count, AgsActionBase evt, System.Func<bool> check = null, string postDialogText = null, bool restart = true)
            {
                ShowHideCover(false);
                SetButtonInteractable(false);

                int triggeredCount = 0;
                System.Action onTrigger = () =>
                {
                    if (check != null && check() == false) return;

                    triggeredCount++;
                    uiShop.SetDialogBubbleText(ResetText());
                    Util.PlaySound(SoundIds.useItem);
                };
                evt.AddListener(onTrigger);

                // With currentQuestIndex 0, questCount 5 and count 3, the header reads "[1/5]" and
                // the quest line ends "(0/3)", then "(1/3)"; a count of 1 drops the counter.
                string ResetText() => $"[{currentQuestIndex + 1}/{questCount}]" + "\n" + dialogText + "\n" + Localize("任务:") + questName.AddRichTagColorYellow() + (count > 1 ? "({0}/{1})".TryFormat(triggeredCount, count) : null);

                await _ShowDialog(ResetText(), () => triggeredCount >= count, restart);

                evt.RemoveListener(onTrigger);
                if (postDialogText != null) await ShowDialog(ResetText() + "\n" + postDialogText, false);
                currentQuestIndex++;

            }
            public int questCount, currentQuestIndex;


            /// <summary>
            /// Polls checkToNext once per Task.Yield, so it resumes on the following pass. In
            /// debugging, holding LeftAlt and pressing N skips the wait.
            /// </summary>
            async Task _ShowDialog(string text, System.Func<bool> checkToNext, bool restart = true)
            {
                bool Debugging() => Util.isDebugging && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.N);

                uiShop.ShowDialogBubble(text, -1, restart);
                while (checkToNext() == false)
                {
                    if (Debugging()) { await Task.Yield(); break; }

                    await Task.Yield();
                }
            }
            public UIInventorySlotGroup uiEquipGroup => uiShop.uiInventoryPanel.uiInventoryItemGroup;
            public UIInventorySlotGroup uiBackpackGroup => uiShop.uiInventoryPanel.uiSecondInventoryItemGroup;
            public UIInventorySlotGroup uiShopGroup => uiShop.uiShopItemGroup;
            /// <summary>
            /// Null when the shop has no player character.
            /// </summary>
            public Player player => uiShop?.playerCharacter?.player;

            public Inventory inventory => uiShop.playerInventory;

            public void AddItem(string itemId)
            {
                // Puts the item straight into the shop's stock; guide steps fill the shop this way
                // because RunGuide starts it empty.
                uiShop.shopInventory.ForceAddItem(itemId);
            }

            public string GetRichName(string itemId)
            {
                var cfg = Util.GetConfig(itemId);
                // Returns null for an id with no config.
                if (cfg == null) return null;
                return cfg.iconRichTextAndDisplayName.AddRichTagColor(ThemeColors.yellow);
            }

            /// <summary>
            /// One-shot quest checked on each equipment group refresh: it passes once the weapon's
            /// projectileEmitCount reaches count and extraCheck allows it. A missing weapon makes
            /// the lifted comparison false. A non-empty prefix is joined to the quest name with ",
            /// ".
            /// </summary>
            public Task ShowQuestProjectileEmitCount(string text, int count, string postText, string questNamePrefix = null, System.Func<bool> extraCheck = null)
                => ShowQuest(text, (questNamePrefix.IsNotNullOrEmpty() ? questNamePrefix + ", " : null) + Localize("使武器弹道数达到{0}").TryFormat(count), 1, uiEquipGroup.onRefresh,
                    () => player.character?.weapon?.GetVarValueNumber(ConfigIds.field_projectileEmitCount) >= count && (extraCheck == null || extraCheck()), postText);

            /// <summary>
            /// Passes when the last field detail opened is projectileEmitCount on an item of weapon
            /// type; the property pattern also rules out a null info or selfItem.
            /// </summary>
            public Task ShowQuestClickProjectileEmitCountField()
                => ShowQuest(Localize("现在来查看属性详情，你可以看到弹道数都是哪些道具提供的"), Localize("查看武器弹道数属性详情"),
                                        1, uiShop.uiItemDetail.onShowFieldDetail, () => uiShop.uiItemDetail?.lastShowDetailUIFieldInfo?.info is { selfItem: { } selfItem } info &&
                                        selfItem.IsType(ConfigIds.type_Weapon) && info.field?.fieldId == ConfigIds.field_projectileEmitCount, Localize("现在你知道了属性加持的来源"));


            public static async Task RunGuide(UIShop uiShop, int questCount, System.Func<ShopGuideHandler, Task> script)
            {
                var g = new ShopGuideHandler(uiShop);
                // Set before the script runs so every quest header shows the total.
                g.questCount = questCount;
                await g.RunGuide(script);
            }
            async Task RunGuide(System.Func<ShopGuideHandler, Task> script)
            {
                uiShop.SetPortrait("portrait_shopNpc");

                var prevMusicId = Util.audioManager?.musicSource?.clip?.name;
                Util.CrossFadeMusic(MusicIds.shop);
                uiShop.onClose += () => Util.CrossFadeMusic(prevMusicId);

                // Binds the player's inventory and blocks closing and selling, so the player
                // cannot leave or sell during the guide.
                uiShop.playerInventory = Util.player.character?.inventoryOrCreate;
                uiShop.closeButton.SetActive(false);
                uiShop.allowPlayerSell = false;
                uiShop.TryInitialRestock();
                // Restocks once and then empties the shop, so items appear only through the
                // guide's AddItem calls.
                uiShop.shopInventory.Clear();

                // Full-stretch black overlay that starts at 0.7 alpha; later dialogs and quests
                // fade it in or out.
                cover = uiShop.CreateChild<Image>(null).With(x =>
                {
                    x.color = new Color(0, 0, 0, 0.7f);
                    x.rectTransform.SetAnchorToStretchAll(0, 0);
                });

                uiShop.dialogBubble.bg.raycastTarget = true;
                // The dialog bubble's background becomes a button bound to the submit action that
                // fires onClickCover.
                bgButton = uiShop.dialogBubble.bg.AddComponent<Button>().Bind(null, Util.inputManager.uiSubmitAction, () =>
                {
                    onClickCover?.Invoke();
                });
                var cb = bgButton.button.colors;
                // Keeps the disabled bubble from looking greyed out.
                cb.disabledColor = Color.white;
                bgButton.button.colors = cb;
                bgButton.SetUpdater("UpdateOtherShortcuts", () =>
                {
                    // Lets the cancel action advance the dialog too, but only while the bubble is
                    // interactable.
                    if (Util.inputManager.uiCancelAction.triggered && bgButton.interactable)
                    {
                        bgButton.Click();
                    }
                });

                // Moved last so the portrait draws above the cover.
                uiShop.portraitImage.transform.SetAsLastSibling();
                await script(this);

                // Once the script finishes, the bubble is hidden and the cover removed.
                uiShop.dialogBubble.Hide();
                cover.DestroyGameObject();
            }
        }

    }
}
