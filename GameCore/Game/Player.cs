/*
 * Keeps the one active player: it owns the current PlayerCharacter, turns input into movement,
 * aiming, attacks and dashes each frame, and drives the HUD, hint bar, progress bar and near-death
 * effect. Building a character runs in a set order: the old character is saved and destroyed, an
 * id is chosen, initial items or saved data are applied, and item-injection delegates are
 * attached. These delegates send special, persistent and per-inning items to dictionaries in
 * persistentPlayerData and data instead of the inventory. ApplyData and GetData move this state to
 * and from PlayerData.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Febucci.UI;
using Febucci.UI.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace GameCore
{
    public class Player : AgsBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it refers to the most recently awakened Player.
        /// </summary>
        public static Player main { get; private set; }
        public UIRoot uiRoot => Util.uiRoot;
        public PlayerCharacter character { get; private set; }
        /// <summary>
        /// Falls back to the origin while no character exists.
        /// </summary>
        public Vector3 characterPosition => character?.position ?? Vector3.zero;

        PlayerCamera _cam;
        public PlayerCamera cam => this.FindChildOrAddComponent(ref _cam);

        public Camera uiCamera => uiRoot.uiCamera;
        PostProcessVolume _uiPostProcessVolume;
        public PostProcessVolume uiPostProcessVolume => uiCamera.GetComponent(ref _uiPostProcessVolume);

        [ShowMembersInInspector]
        public Inventory inventory => character?.inventory;
        public readonly AgsAction onRefreshHpBar = new AgsAction();
        /// <summary>
        /// Reads 0 when there is no character.
        /// </summary>
        public double money => character?.money ?? 0;
        public string moneyIconRichTextAndValue => Util.moneyIconRichText + money;

        public UIHud uiHud { get; private set; }

        SpriteRenderer _aimPoint;
        public SpriteRenderer aimPoint => this.FindChild(ref _aimPoint);

        public bool autoAim => Util.app.settings.autoAim;
        public bool autoShoot => Util.app.settings.autoShoot;
        public string nickname => AgsSteamManager.Instance.GetPlayerNickname();
        /// <summary>
        /// Also true when no character exists, so callers treat "no character" the same as dead.
        /// </summary>
        public bool isCharacterDied => character == null || character.isDied;
        public int currentStageNumber => Util.game?.currentStageNumber ?? 0;

        /// <summary>
        /// main is set before anything else. UpdateControl is registered as a named updater, and
        /// stage entity spawns are passed to the current character. The null checks cover spawns
        /// that happen before a character exists.
        /// </summary>
        void Awake()
        {
            main = this;
            this.SetUpdater("UpdateControl", UpdateControl);
            this.ListenEvent(Util.stage.onCreateEntity, entity => character?.onStageSpawnEntity?.Invoke(entity));
        }

        /// <summary>
        /// Removes the HUD and the character that this Player created.
        /// </summary>
        void OnDestroy()
        {
            uiHud?.DestroyImmediateGameObject();
            character?.DestroySelf();
        }

        /// <summary>
        /// Set to 0.3 on every frame the attack is held outside selectable UI, and reduced by
        /// unscaled time. If the press moves over selectable UI, the timer is not refreshed, so
        /// attacks stop about 0.3 s later.
        /// </summary>
        float holdAttackTimer = 0f;
        /// <summary>
        /// Updated only when auto-aim finds an in-range target, so it keeps its earlier value on
        /// frames without one.
        /// </summary>
        Character autoAimTarget;

        /// <summary>
        /// Picks an aim point in priority order (manual input, then auto-aim target, cursor,
        /// weapon-range point, character position) and moves character.aimPosition smoothly toward
        /// it.
        /// </summary>
        void UpdateAimPosition()
        {
            var mouseWorldPosition = cam.cam.GetWorldPositionOnPlaneXZ(Util.inputManager.mousePosition);
            Vector3? aimPosition = null;

            // True only when auto-aim is on and the aim stick is at rest. Any stick input switches
            // to manual aiming.
            var noAutoAimAffect = autoAim && Util.inputManager.aimAxis == default;

            if (!noAutoAimAffect)
            {
                if (Util.inputManager.lastInputDeviceIsKeyboardOrMouse)
                {
                    aimPosition = mouseWorldPosition;
                }
                else if (Util.inputManager.lastInputDeviceIsGamepad)
                {
                    // With a gamepad, the aim point is 5 units from the character in the stick's
                    // direction on the XZ plane.
                    aimPosition = character.position + Util.inputManager.aimAxis.ToVector3XZ() * 5;
                }
            }

            var maxAttackRangeWeapon = character?.GetMaxAttackRangeWeapon();

            if (noAutoAimAffect)
            {
                Character target = null;
                if (target == null)
                    target = character.FindClosestEnemySmart(character.position);
                // The aim is set to the target's position before the range test. An out-of-range
                // target is still aimed at, but it does not become autoAimTarget. Example: weapon
                // range 6 and target 8 away from the weapon means target is cleared, and the aim
                // stays on the target's position.
                aimPosition = target?.position;

                if (target != null && maxAttackRangeWeapon != null && Vector3.Distance(target.position, maxAttackRangeWeapon.position) > maxAttackRangeWeapon.attackRange)
                    target = null;

                if (target != null)
                {
                    // Only an in-range target is aimed at its center and remembered for auto-shoot
                    // and dash.
                    aimPosition = target.center;
                    autoAimTarget = target;
                }
            }

            if (aimPosition == null && Util.inputManager.lastInputDeviceIsKeyboardOrMouse)
            {
                aimPosition = mouseWorldPosition;
            }

            if (aimPosition == null && maxAttackRangeWeapon != null)
            {
                // Aims 2 units past the longest-range weapon, on the line from the character
                // through that weapon. Example: character at the origin and weapon at (1,0,0) give
                // (3,0,0).
                aimPosition = maxAttackRangeWeapon.position + (maxAttackRangeWeapon.position - character.position).normalized * 2;
            }

            aimPosition ??= character.position;

            // Seeds a null aim with the target, so the Lerp below never starts from null.
            character.aimPosition ??= (Vector3)aimPosition;
            // The factor deltaTime*18 is about 0.3 at 60 fps. Lerp clamps it, so a frame of 1/18 s
            // or longer snaps straight to the target.
            character.aimPosition = Vector3.Lerp((Vector3)character.aimPosition, (Vector3)aimPosition, Time.deltaTime * 18);
        }

        /// <summary>
        /// Only keyboard or mouse can be blocked by a selectable hit, so a gamepad attack is never
        /// suppressed here.
        /// </summary>
        bool IsHitSelectable()
        {
            if (Util.inputManager.lastInputDeviceIsKeyboardOrMouse == false)
                return false;

            return Util.IsHitSelectable();
        }

        /// <summary>
        /// Stops entirely when there is no living character. If the tester UI is visible or the top
        /// overlay is not the HUD, movement is zeroed and aiming, attacking and dashing are skipped
        /// for that frame.
        /// </summary>
        void UpdateControl()
        {
            if (character == null || character.isDied)
                return;

            var charactorCanMove = true;

            if (Util.app?.tester?.isUIVisible == true)
                charactorCanMove = false;

            if (UIOverlay.currentUIOverlay is not UIHud)
                charactorCanMove = false;

            if (charactorCanMove == false)
            {
                character.moveDirection = Vector3.zero;
                return;
            }

            character.moveDirection = Util.inputManager.moveAxis.ToVector3XZ();
            UpdateAimPosition();
            aimPoint.SetActive(character.aimPosition != null);

            if (character.aimPosition != null)
                aimPoint.transform.position = (Vector3)character.aimPosition + Vector3.back * 0.01f;

            if (Util.inputManager.attackAction.IsPressed() && IsHitSelectable() == false)
                holdAttackTimer = 0.3f;

            // Releasing the attack stops the hold-attack and cancels any weapon attack
            // preparation.
            if (Util.inputManager.attackAction.WasReleasedThisFrame())
            {
                holdAttackTimer = 0;
                character.WeaponsCancelAttackPrepare();
            }

            // Unscaled time keeps the hold window the same when timeScale changes.
            holdAttackTimer -= Time.unscaledDeltaTime;
            var keepAttack = autoShoot;

            // With auto-aim on, auto-shoot fires only while a living auto-aim target exists.
            if (autoAim && Util.IsNullOrDied(autoAimTarget))
                keepAttack = false;

            if (holdAttackTimer > 0 || keepAttack)
                character.WeaponsAttack();

            // A dash is ignored while the HUD popup menu is open. On the first pressed frame
            // during the stamina penalty, a cooldown text appears and the rest of the frame is
            // skipped.
            if (Util.inputManager.dashAction.IsPressed() && uiHud?.uiPopupMenu?.isOpen != true)
            {
                if (Util.inputManager.dashAction.triggered && character.isStaminaPunishing)
                {
                    WorldTextEffect.SpawnLimitRate(LocalizationUtil.Localize("冷却中"), ThemeColors.red, character.center);
                    return;
                }

                // When moving, the character dashes along its movement. When standing still, it
                // sidesteps the auto-aim target, or dashes toward the aim point if there is none.
                if (character.moveDirection.magnitude > 0.01f)
                {
                    character.Dash();
                }
                else
                {
                    if (Util.IsNullOrDied(autoAimTarget) == false)
                    {
                        character.DashToSideOf(autoAimTarget);
                    }
                    else
                    {
                        character.Dash(character.aimPosition, true);
                    }
                }
            }
        }

        /// <summary>
        /// At battle start the boss bar is hidden, the progress bar is refreshed and its director
        /// is played. The bar is also refreshed every 0.5 s and once right away. The dash/attack
        /// hints are rebuilt whenever the input device changes or any overlay opens or closes.
        /// </summary>
        void Start()
        {
            this.ListenEventsForUI((Battle b) =>
            {
                uiHud?.bossHpBar.SetActive(false);
                RefreshUIBattleInfos();
                uiHud?.passStageProgressBar?.director?.Play();
            }, Util.game.onStartBattle);

            this.SetIntervalUpdater("RefreshUIBattleInfos", 0.5f, RefreshUIBattleInfos);
            RefreshUIBattleInfos();

            this.ListenEventsForUI(() =>
            {
                if (UIOverlay.currentUIOverlay == uiHud)
                {
                    var input = Util.inputManager;
                    var list = new List<string>()
                    {
                        input.GetBindingIconRichText(input.dashAction) + LocalizationUtil.Localize("冲刺"),
                        input.GetBindingIconRichText(input.attackAction) + LocalizationUtil.Localize("攻击"),
                    };
                    // Hints are shown only while the HUD is the top overlay.
                    Util.uiRoot.uiHintGroup.Set(list);
                }
                else
                {
                    Util.uiRoot.uiHintGroup.Clear();
                }

                // Moving the hint group to the last sibling makes Unity draw it above the other UI
                // under the same parent.
                Util.uiRoot.uiHintGroup.transform.SetAsLastSibling();

            }, Util.inputManager.onLastInputDeviceChanged, UIOverlay.onOpenAnyOverlay, UIOverlay.onCloseAnyOverlay);
        }

        string _difficultyId;
        /// <summary>
        /// Reads "difficulty_1" until a value is set.
        /// </summary>
        public string difficultyId { get => _difficultyId ?? "difficulty_1"; set => _difficultyId = value; }
        public ConfigAccessor difficultyConfig => Util.GetConfig(difficultyId);
        public string initialCharacterId { get; private set; }
        public (string, double)[] initialItems { get; private set; }

        /// <summary>
        /// Rebuilds the character's starting items. The previous set is removed, a new list is
        /// built from talents, skills, config and peer items and the difficulty item, the list is
        /// added without events, one change event is sent, and HP is refilled.
        /// </summary>
        public void RecreateInitialItems()
        {
            var inv = character?.inventoryOrCreate;

            if (inv == null)
                return;

            // Removing the last stored set first keeps repeated calls from stacking the same
            // starting items.
            inv.RemoveItemsMute(initialItems);

            var tal = character?.talent;
            // Talent items without a config are dropped as well: null?.IsType gives null, and null
            // == false is false.
            var selected = tal?.GetSelectedTalentItemIds()?.Where(x => Util.GetConfig(x)?.IsType(ConfigIds.type_DifficultyItem) == false);
            var skills = tal?.GetSkillIdLevels();
            difficultyId = tal?.GetSelectedItemId(ConfigIds.type_DifficultyItem) ?? "difficulty_1";

            // Only the config and peer-derived items go through the max-count filter below. Talent
            // items, skills and the difficulty item are always included.
            var items = selected.EmptyIfNull().Select(x => (x, 1.0)).TryConcat(skills)
                .TryConcat
                (
                    Util.TryConcatAll
                    (
                        character?.config?.initialItemIds,
                        character?.config?.peerIds
                    )
                    .Select(x => (x.key, x.count))?
                    .TryConcat
                    (
                        character?.config?.peerIds?
                            .SelectManyOrEmpty(x =>
                            {
                                var cfg = Util.GetConfig(x.key);
                                return cfg?.initialItemIds?.EmptyIfNull().Select(y => (y.key, y.count));
                            })
                    )?
                    .Where(x =>
                    {
                        var cfg = Util.GetConfig(x.Item1);
                        return inv.WillExceedMaxItemCount(cfg, x.Item2, out _) == false;
                    })
                    .Select(x => (x.Item1, x.Item2))
                )
                .TryConcat(new[] { (difficultyId, 1.0) });

            // Kept so the next rebuild can remove exactly these items and GetData can save them.
            initialItems = items.ToArray();

            inv.ForceAddItemsMute(initialItems);
            inv.NotifyChangedEvent();
            character.hp.value = character.maxHp.value;
        }

        /// <summary>
        /// Recreates the same character id and puts it back where the old one stood.
        /// </summary>
        public void RecreateCharacter()
        {
            var pos = character?.position ?? Vector3.zero;
            RecreateCharacter(character?.id);
            if (character)
            {
                character.position = pos;
            }
        }

        public void RecreateCharacter(string chaId)
        {
            RecreateCharacter(chaId, null);
        }

        string defaultCharacterId => "playerChr_4";
        /// <summary>
        /// Saves and destroys the old character first. An empty id falls back to
        /// initialCharacterId, and an id without config falls back to "playerChr_4". Without
        /// newData, fresh starting items are built. With newData, the saved state is applied later
        /// in this method.
        /// </summary>
        public void RecreateCharacter(string chaId, PlayerCharacterData newData)
        {
            if (character != null)
            {
                SaveCharacterData(character);
                character.DestroySelf();
                character = null;
            }

            if (chaId.IsNullOrEmpty())
                chaId = initialCharacterId;

            if (Util.GetConfig(chaId, false) == null)
                chaId = defaultCharacterId;

            initialCharacterId = chaId;
            character = Entity.Create<PlayerCharacter>(chaId, new Vector3(-0.5f, 0, -0.5f));

            if (character == null)
                return;

            var inventory = character.inventoryOrCreate;
            // Records which character is selected so it can be found again in the saved data.
            data.selectedCharacterId = chaId;

            if (newData == null)
                RecreateInitialItems();

            this.ListenEvents((item, count) =>
            {
                Util.AddDiscoveredItem(item);
            }, character.onAddItem);

            this.ListenEvents((slot) =>
            {
                Util.AddDiscoveredItem(slot?.selfItem);
            }, character.inventoryOrCreate.onAddSlot);

            this.ListenEvents((item, count) =>
            {
                // Adds 1 per add event, whatever count was added.
                persistentPlayerData?.itemAddCountDict?.Plus(item?.id, 1);
            }, character.onAddItem);

            // With isGet, it only reads the stored count (0 if absent or if the dictionary is
            // null). Otherwise it applies a nonzero delta and reports added. A zero delta changes
            // nothing and leaves added false.
            static void Add(Dictionary<string, double> dict, string itemId, double delta, out bool added, bool isGet, out double count)
            {
                count = 0.0;
                added = false;

                if (isGet)
                {
                    count = dict?.TryGetValue(itemId) ?? 0;
                    return;
                }

                if (delta != 0)
                {
                    dict?.Plus(itemId, delta);
                    added = true;
                }
            }

            // Returns true when an item is handled here and false for ordinary items. Version
            // markers and the stage number report computed counts and ignore delta. Slot-expansion
            // items report added without storing anything. Persistent categories are tested in
            // order, so an item with several flags uses the first match: difficulty, then
            // character plus difficulty, then global, then inning stats. System items are claimed
            // but not stored.
            bool InjectItem(ConfigAccessor itemCfg, double delta, out bool added, bool isGet, out double resultCount)
            {
                resultCount = 0;
                added = false;

                if (itemCfg == null)
                    return false;

                if (itemCfg.id == ConfigIds.item_debugVersionMarkItem)
                {
                    resultCount = Util.isDebugging ? 1 : 0;
                    return true;
                }

                if (itemCfg.id == ConfigIds.item_demoVersionMarkItem)
                {
                    resultCount = Util.isDemoVersion ? 1 : 0;
                    return true;
                }

                if (itemCfg.id == ConfigIds.item_releaseVersionMarkItem)
                {
                    resultCount = Util.isReleaseVersion ? 1 : 0;
                    return true;
                }

                if (itemCfg.id == ConfigIds.item_stageNumber)
                {
                    resultCount = Util.game.currentStageNumber;
                    return true;
                }

                if (itemCfg.id == ConfigIds.item_expandEquipmentSlotItem)
                {
                    added = true;
                    return true;
                }

                if (itemCfg.id == ConfigIds.item_expandBackpackSlotItem)
                {
                    added = true;
                    return true;
                }

                if (itemCfg.isPersistentItemInCurrentDifficulty)
                {
                    Add(Util.app?.persistentPlayerData?.GetOrAddDifficulty(difficultyId)?.persistentItemDict, itemCfg.id, delta, out added, isGet, out resultCount);
                    return true;
                }

                if (itemCfg.isPersistentItemInCurrentCharacterDifficulty)
                {
                    Add(Util.app?.persistentPlayerData?.GetOrAddCharacter(character?.id)?.GetOrAddDifficulty(difficultyId)?.persistentItemDict, itemCfg.id, delta, out added, isGet, out resultCount);
                    return true;
                }

                if (itemCfg.isPersistentItem)
                {
                    Add(Util.app?.persistentPlayerData?.persistentItemDict, itemCfg.id, delta, out added, isGet, out resultCount);
                    return true;
                }

                if (itemCfg.isInningStatItem)
                {
                    Add(data?.inningItemDict, itemCfg.id, delta, out added, isGet, out resultCount);
                    return true;
                }

                if (itemCfg.isSystemItem)
                {
                    return true;
                }

                return false;
            }

            // A check-only add passes delta 0, so the dictionaries stay unchanged and added stays
            // false. Slot-expansion items are the exception and still report added.
            bool InjectAdd(ConfigAccessor itemCfg, double count, bool checkOnly, out bool added)
            {
                return InjectItem(itemCfg, checkOnly ? 0 : count, out added, false, out _);
            }

            bool InjectRemove(ConfigAccessor itemCfg, double count, out bool added)
            {
                // The count is negated. Example: removing 3 applies Plus(id, -3).
                return InjectItem(itemCfg, -count, out added, false, out _);
            }

            bool InjectGet(ConfigAccessor itemCfg, out double resultCount)
            {
                return InjectItem(itemCfg, 0, out _, true, out resultCount);
            }

            // Each battle start refills MP for the character and every peer.
            this.ListenEvents(() =>
            {
                character?.IncreaseMpSilent(character?.maxMp);
                character?.peerList?.ForEach(x => x?.IncreaseMpSilent(x?.maxMp));
            }, character.onBattleStart);

            // These delegates route special items through InjectItem for this character.
            character.injectAddItem += InjectAdd;
            character.injectRemoveItem += InjectRemove;
            character.injectGetItemCount += InjectGet;

            character.onDie.AddListener(OnDie);

            cam.followTarget = character.transform;
            character.player = this;
            uiHud?.uiHudStatPanel?.SetCharacter(character);

            // Saved data is applied while change events are suppressed, then a single change
            // notification follows.
            inventory.DoActionWithoutChangedEvent(() =>
            {
                if (newData != null)
                    character?.ApplyData(newData);
            });

            inventory.NotifyChangedEvent();
            // Vibrates the gamepad on damage only when the gamepadShake setting is on.
            character.onTakeDamage.AddListener(() => { if (Util.app?.settings?.gamepadShake != true) return; Util.inputManager.GamepadVibrate(0.5f, 0.25f, 0.75f); });

            RecreateUIHud();

            character.hp.onChanged.AddListener((oldHp, newHp) => NearDeathUpdate(character.isNearDeath));

            // Shows or hides the hint. While the HUD is on top, alpha falls from 0.3 to 0 over
            // each second and a heartbeat plays each time more than a second has passed. lastTime
            // starts at 0, so the first beat is immediate. Example: 0.5 s after a beat, alpha is
            // 0.15.
            void NearDeathUpdate(bool active)
            {
                var hint = uiHud?.nearDeathHint;
                hint?.SetActive(active);
                var lastTime = 0.0f;
                hint?.SetUpdater("nearDeathHintAlpha", () =>
                {
                    if (UIOverlay.currentUIOverlay is not UIHud) return;
                    var t = Time.time - lastTime;
                    hint.color = hint.color.SetA(Mathf.Lerp(0.3f, 0, t));
                    if (t > 1f)
                    {
                        lastTime = Time.time;
                        Util.PlaySound(SoundIds.heartbeat);
                    }
                });
            }

            NearDeathUpdate(character.isNearDeath);

            // Already unlocked achievements are skipped. The rest are initialized for this
            // character, and those whose ids are already in the app's unlocked items are unlocked
            // at once.
            AchievementScripts.dict?.Foreach(x =>
            {
                if (Util.IsUnlockedAchievement(x.Key))
                    return;

                x.Value?.Init(character);
                if (Util.app?.unlockedItemIds?.Contains(x.Key) == true)
                    Util.UnlockAchievement(x.Key);
            });
        }

        [ShowMembersInInspector]
        public PersistentPlayerData persistentPlayerData => Util.persistentPlayerData;

        void RecreateUIHud()
        {
            // The old HUD is destroyed before the new overlay opens.
            uiHud?.DestroyImmediateGameObject();
            uiHud = Util.OpenUIOverlay<UIHud>();
            RefreshUIBattleInfos();
        }

        /// <summary>
        /// Records death statistics. After 4 unscaled seconds, it closes any scenario overlay with
        /// a transition and fails the game.
        /// </summary>
        void OnDie()
        {
            character.deathCount++;
            character.lastDeathStageNumber = currentStageNumber;
            character.lastDeathDifficultyOrder = difficultyConfig?.order ?? 0;

            this.StartWaitForSecondsUnscaled(4, () =>
            {
                (UIOverlay.currentUIOverlay as UIScenario)?.CloseWithTransition();

                Util.game.FailGame();
            });
        }

        void RefreshUIBattleInfos()
        {
            var progressBar = uiHud?.passStageProgressBar;
            if (progressBar == null)
                return;

            var game = Util.game;

            progressBar.SetActive(game.isBattleStage);

            // With no battle, info is the default, so the bar shows zero progress.
            var info = game?.currentOrEndedBattle?.getPassProgressInfo?.Invoke() ?? default;
            var ratingIsFull = info.percent >= info.passSplitterPercent;
            progressBar.progress = info.percent;
            // At or above the pass split, the fill blends from the main color to yellow as
            // ratingProgress rises. Below the split it is red.
            progressBar.fillColor = ratingIsFull ? Color.Lerp(ThemeColors.main, ThemeColors.yellow, info.ratingProgress) : ThemeColors.red;
            progressBar.fillTextComp?.SetText(info.progressText);

            // backFlameColor is set to the fill color once progress is full, so the sound plays
            // only on the first refresh that reaches full.
            if (progressBar.fillImage.backFlameColor != progressBar.fillColor && progressBar.progress >= 1)
            {
                Util.PlaySound(SoundIds.fullRating);
            }

            progressBar.titleTextComp.SetText(info.conditionString);
            progressBar.fillImage.backFlameColor = progressBar.progress >= 1 ? progressBar.fillColor : Color.clear;

            progressBar.fillImage?.image?.SetSprite(Util.assetManager.Sprite.Get(progressBar.progress >= 1 ? BuiltinSpriteIds.ui_progressBarFillWhiteFullRating : BuiltinSpriteIds.ui_progressBarFillWhite));
        }

        /// <summary>
        /// Takes the larger value over the smaller (floored at 0.1), returns 0 for ratios under
        /// 1.5, and otherwise returns the floor of the ratio, negative when evil leads. Examples:
        /// kind 5 and evil 2 give 2; kind 3 and evil 2 give 1; kind 0 and evil 3 give -30.
        /// </summary>
        public static double GetKindEvilValue(double kind, double evil)
        {
            if (kind == evil)
                return 0;

            var ratio = kind > evil ? kind / Math.Max(evil, 0.1) : evil / Math.Max(kind, 0.1);
            if (ratio < 1.5)
                return 0;

            var ceilRatio = Math.Floor(ratio);

            return kind > evil ? ceilRatio : -ceilRatio;
        }

        public double GetKindEvilValue()
        {
            var kind = GetItemCount(ConfigIds.item_kindHeart);
            var evil = GetItemCount(ConfigIds.item_sinisterHeart);
            return GetKindEvilValue(kind, evil);
        }

        /// <summary>
        /// Zero requires an exact balance. A positive v needs at least v, and a negative v needs at
        /// most v; for example, -3 meets v = -2.
        /// </summary>
        public bool IsReachKindEvilValue(double v)
        {
            if (v == 0)
                return this.GetKindEvilValue() == 0;
            else if (v > 0)
                return this.GetKindEvilValue() >= v;
            else
                return this.GetKindEvilValue() <= v;
        }

        /// <summary>
        /// A null list fails, and an empty list passes. Every group must have at least its count.
        /// </summary>
        public bool HasItems(GroupedStringList list)
        {
            if (list == null)
                return false;

            foreach (var group in list)
            {
                if (GetItemCount(group.key) < group.count)
                    return false;
            }

            return true;
        }

        public double GetItemCount(string itemId)
        {
            // Reads 0 without a character.
            return character?.GetItemCount(itemId) ?? 0;
        }

        public void SetItemCount(string itemId, double count)
        {
            character?.SetItemCount(itemId, count);
        }

        public bool AddItem(string itemId, double count)
        {
            return AddItem(itemId, count, out _);
        }

        public bool AddItem(string itemId, double count, out Vector3Int? coord)
        {
            coord = null;
            // Without a character, this returns false and coord stays null.
            return character?.AddItem(itemId, count, out coord) ?? false;
        }

        public bool AddItem(Item item, double count, out Vector3Int? coord)
        {
            coord = null;
            return character?.AddItem(item, count, out coord) ?? false;
        }

        public void RemoveItem(string itemId, double count)
        {
            character?.RemoveItem(itemId, count);
        }

        public void RemoveItem(Vector3Int coord, double count)
        {
            character?.RemoveItem(coord, count);
        }

        [ShowMembersInInspector]
        public PlayerData data { get => _data ??= new PlayerData(); set => _data = value; }
        PlayerData _data;

        /// <summary>
        /// The fields are restored before RecreateCharacter, so an empty character id falls back to
        /// the restored initialCharacterId. Passing the found character data skips the
        /// starting-item rebuild. If no character data exists, starting items are rebuilt.
        /// </summary>
        public void ApplyData(PlayerData data)
        {
            this.data = data;
            var playerCharacter = data?.GetCharacter(data?.selectedCharacterId) ?? data?.characters?.FirstElem();
            initialItems = data?.initialItems?.Select(x => (x.key, x.value)).ToArray();
            difficultyId = data?.difficultyId;
            initialCharacterId = data?.initialCharacterId;
            RecreateCharacter(playerCharacter?.id, playerCharacter);
        }

        /// <summary>
        /// The current character is saved into data first, so the returned data includes its latest
        /// state.
        /// </summary>
        public PlayerData GetData()
        {
            SaveCharacterData(character);

            data.initialCharacterId = initialCharacterId;
            data.difficultyId = difficultyId;
            data.initialItems = initialItems?.Select(x => new StringDoublePairData(x.Item1, x.Item2)).ToArray();
            return data;
        }

        /// <summary>
        /// Replaces the entry with the same id, or appends a new one, so each id has at most one
        /// entry.
        /// </summary>
        void SaveCharacterData(PlayerCharacter cha)
        {
            if (cha == null)
                return;

            data.characters ??= new List<PlayerCharacterData>();
            var index = data.characters.FindIndex(x => x.id == cha.id);
            if (index != -1)
            {
                data.characters[index] = cha?.GetData();
            }
            else
            {
                data.characters.Add(cha?.GetData());
            }
        }
    }
}
