/*
 * Static helpers for gameplay effects, audio and UI, which pass their work to the sprite particle
 * manager, the audio manager, the event system and the asset manager. Effect spawning funnels
 * through one private overload: a sprite is emitted directly, and otherwise an effect prefab's
 * SpriteAnimator is emitted. The audio helpers pick a random id from a list before looking up the
 * clip. The UI raycast helpers share one pointer buffer and one result list, so each call clears
 * and refills them. The window and overlay openers clone a prefab under the UI canvas, run the
 * caller's init, then open it.
 */
using System;
using System.Linq;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace GameCore
{
    public static partial class Util
    {
        /// <summary>
        /// Created on first use from the event system current at that moment, then reused by every
        /// raycast helper below; each caller overwrites its position before raycasting.
        /// </summary>
        static PointerEventData uiRaycastPointerBuffer => _uiRaycastPointerBuffer ?? (_uiRaycastPointerBuffer = new PointerEventData(UnityEngine.EventSystems.EventSystem.current));

        /// <summary>
        /// Only Character hits take damage; other entities in the sphere are skipped. The enemies
        /// collection is read only inside the using block, which disposes the handle from
        /// OverlapSphereEntity when the loop ends.
        /// </summary>
        public static void ApplyExplosionDamage(Character applier, Vector3 pos, float radius, double damage, LayerMask enemyLayerMask)
        {
            using (OverlapSphereEntity(pos, radius, enemyLayerMask, out var enemies))
            {
                foreach (var e in enemies)
                {
                    var c = e as Character;
                    if (c == null) continue;
                    applier.ApplyExplosionDamage(damage, c);
                }
            }
        }

        /// <summary>
        /// Uses the "explosion" effect id by default.
        /// </summary>
        public static void SpawnExplosionEffect(Vector3 pos, float size, Color color) => SpawnExplosionEffect("explosion", pos, size, color);
        public static void SpawnExplosionEffect(string effectId, Vector3 pos, float size, Color color)
        {
            // A zero direction makes the emitted particle's rotation 0.
            SpawnSpriteParticleEffect(effectId, pos, Vector3.zero, size, color);
        }

        public static void ClearBloodSplashEffects()
        {
            // Clears the three variants bloodSplash0 to bloodSplash2, the same range
            // SpawnBloodSplashEffect picks from; variants with no particle system returned are
            // skipped by the null-conditional call.
            Enumerable.Range(0, 3).Foreach(x =>
            {
                var sprt = assetManager.Misc.Get<Sprite>($"bloodSplash{x}");
                var ps = Singleton<SpriteParticleManager>.Instance.GetParticleSystem(sprt);
                ps?.Clear();
            });
        }
        public static void SpawnBloodSplashEffect(Vector3 pos, Vector3 dir)
        {
            // Random.Range with int arguments excludes the maximum, so the index is 0, 1 or 2.
            var sprt = assetManager.Misc.Get<Sprite>($"bloodSplash{UnityEngine.Random.Range(0, 3)}");
            // Y is flattened to 0 so the splash sits on the ground plane, and initBloodSplashPs is
            // passed as the system's init callback.
            var ps = SpawnSpriteParticleEffect(sprt, pos.SetY(0), dir, 1, Color.white, initBloodSplashPs);
            var main = ps.main;
            // Start size is the sprite's height in world units, for example 64 pixels at 32 pixels
            // per unit gives 2.
            main.startSize = sprt.rect.height / sprt.pixelsPerUnit;
        }

        public static void SpawnBurnOutEffect(Vector3 pos)
        {
            SpawnSpriteParticleEffect("burnOut", pos);
        }

        /// <summary>
        /// These overloads fill in the defaults (no direction, size 1, white) and forward to the
        /// id-based path.
        /// </summary>
        public static ParticleSystem SpawnSpriteParticleEffect(string id, Vector3 pos) => SpawnSpriteParticleEffect(id, pos, Vector3.zero, 1, Color.white);
        public static ParticleSystem SpawnSpriteParticleEffect(string id, Vector3 pos, float size, Color color) => SpawnSpriteParticleEffect(id, pos, Vector3.zero, size, color);
        public static ParticleSystem SpawnSpriteParticleEffect(string id, Vector3 pos, Vector3 dir) => SpawnSpriteParticleEffect(id, pos, dir, 1);
        public static ParticleSystem SpawnSpriteParticleEffect(string id, Vector3 pos, Vector3 dir, float size) => SpawnSpriteParticleEffect(id, pos, dir, size, Color.white);
        public static ParticleSystem SpawnSpriteParticleEffect(string id, Vector3 pos, Vector3 dir, float size, Color color, Action<ParticleSystem> init = null)
        {
            return SpawnSpriteParticleEffect(id, null, pos, dir, size, color, init);
        }
        public static ParticleSystem SpawnSpriteParticleEffect(string id, ParticleSystem.EmitParams par, Action<ParticleSystem> init = null)
        {
            return SpawnSpriteParticleEffect(id, null, par, init);
        }
        public static ParticleSystem SpawnSpriteParticleEffect(Sprite sprite, Vector3 pos, Vector3 dir, float size, Color color, Action<ParticleSystem> init = null)
        {
            return SpawnSpriteParticleEffect(null, sprite, pos, dir, size, color, init);
        }
        /// <summary>
        /// The direction is normalized, projected onto the XZ plane and turned into an angle for
        /// the particle rotation; a zero vector is never normalized and gives rotation 0.
        /// </summary>
        static ParticleSystem SpawnSpriteParticleEffect(string id, Sprite sprite, Vector3 pos, Vector3 dir, float size, Color color, Action<ParticleSystem> init = null)
        {
            var par = new ParticleSystem.EmitParams()
            {
                position = pos,
                startSize = size,
                startColor = color,
                rotation = dir != Vector3.zero ? dir.normalized.ToVector2FromXZ().ToAngle() : 0,
            };
            return SpawnSpriteParticleEffect(id, sprite, par, init);
        }
        /// <summary>
        /// A non-null sprite takes priority and id is ignored. Otherwise the id must name an effect
        /// prefab with a SpriteAnimator. If neither holds, null is returned, so callers that use
        /// the result must allow for null.
        /// </summary>
        static ParticleSystem SpawnSpriteParticleEffect(string id, Sprite sprite, ParticleSystem.EmitParams par, Action<ParticleSystem> init = null)
        {
            ParticleSystem ps = null;
            if (sprite != null)
            {
                ps = Singleton<SpriteParticleManager>.Instance.Emit(sprite, par, init);
            } else
            {
                if (assetManager.Effect.Get(id) is GameObject prefab && prefab.TryGetComponent<SpriteAnimator>(out var spriteAnim))
                {
                    ps = Singleton<SpriteParticleManager>.Instance.Emit(spriteAnim, par, init);
                }
            }
            return ps;
        }

        /// <summary>
        /// CrossFadeMusic still calls PauseMusicWithFade when given no ids.
        /// </summary>
        [Obsolete]
        public static void PauseMusic() => Singleton<AudioManager>.Instance.PauseMusic();
        [Obsolete]
        public static void UnpauseMusic() => Singleton<AudioManager>.Instance.UnpauseMusic();
        [Obsolete]
        public static void StopMusic() => Singleton<AudioManager>.Instance.StopMusic();
        [Obsolete]
        public static void PauseMusicWithFade() => Singleton<AudioManager>.Instance.PauseMusicWithFade(2);

        public static void CrossFadeMusic(this AudioId id) => CrossFadeMusic(id.ids);
        /// <summary>
        /// A null or empty list fades the music out instead of crossfading. Otherwise one id is
        /// picked at random, so an AudioId with several ids can play a different track each time.
        /// </summary>
        public static void CrossFadeMusic(string[] ids)
        {
            if (ids.IsNullOrEmpty()) {
                PauseMusicWithFade();
                return;
            }
            Singleton<AudioManager>.Instance.CrossFadeMusic(assetManager.Music.Get(ids?.GetRandomElement(), false), 1, true);
        }

        public static void PlayMusic(this AudioId id) => PlayMusic(id.ids);
        /// <summary>
        /// Unlike CrossFadeMusic, an empty list stops the music at once rather than fading.
        /// </summary>
        public static void PlayMusic(string[] ids)
        {
            if (ids.IsNullOrEmpty()) {
                Singleton<AudioManager>.Instance.StopMusic();
                return;
            }
            Singleton<AudioManager>.Instance.PlayMusic(assetManager.Music.Get(ids?.GetRandomElement(), false), true);
        }

        public static void PlaybackMusic(string id)
        {
            Singleton<AudioManager>.Instance.PlaybackMusic(assetManager.Music.Get(id), true);
        }

        /// <summary>
        /// Picks a random group and plays its key; a null list or null group set yields a null id,
        /// which PlaySound(string) ignores.
        /// </summary>
        public static void PlaySound(GroupedStringList id) => PlaySound(id?.GetGroups()?.GetRandomElement().key);
        public static void PlaySound(this AudioId id) => PlaySound(id.ids);
        public static void PlaySoundWithRandomPitch(this AudioId id) => PlaySoundWithRandomPitch(id.ids);

        public static void PlaySound(string id)
        {
            // Null or empty ids return before any asset lookup.
            if (string.IsNullOrEmpty(id)) return;
            Singleton<AudioManager>.Instance.PlaySound(assetManager.Sound.Get(id), null);
        }

        /// <summary>
        /// Stops only the first id, while PlaySound picks one at random, so for a multi-id AudioId
        /// this may not stop the clip that is actually playing.
        /// </summary>
        public static void StopSound(this AudioId id) => StopSound(id.ids?.Elem(0));
        public static void StopSound(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            Singleton<AudioManager>.Instance.StopSound(assetManager.Sound.Get(id));
        }
        public static void PlaySound(string[] ids)
        {
            PlaySound(ids.GetRandomElement());
        }
        /// <summary>
        /// The pitch passed here is used as given; the randomness lies only in the callers that
        /// compute it.
        /// </summary>
        public static void PlaySoundWithPitch(string id, float pitch)
        {
            if (string.IsNullOrEmpty(id)) return;
            Singleton<AudioManager>.Instance.PlaySoundWithRandomPitch(assetManager.Sound.Get(id), pitch);
        }
        public static void PlaySoundWithRandomPitch(string[] ids, float pitch)
        {
            PlaySoundWithPitch(ids.GetRandomElement(), pitch);
        }
        public static void PlaySoundWithRandomPitch(string[] ids)
        {
            // Pitch is drawn uniformly from 0.75 to 1.25.
            PlaySoundWithPitch(ids.GetRandomElement(), UnityEngine.Random.Range(0.75f, 1.25f));
        }

        /// <summary>
        /// A null component or a culling UIButton counts as blocked. Otherwise the component is
        /// blocked only when all five sample points (centre and four points near the corners) are
        /// covered by other UI. The &amp;&amp; chain stops at the first uncovered point, so one
        /// visible point is enough to return false.
        /// </summary>
        public static bool IsUIBlocked<T>(T s) where T : Component
        {
            if (s == null) return true;
            if (s?.GetComponent<UIButton>()?.isCulling == true) return true;
            return IsUIBlocked(s, new Vector2(0.5f, 0.5f))
                && IsUIBlocked(s, new Vector2(0.9f, 0.9f))
                && IsUIBlocked(s, new Vector2(0.1f, 0.1f))
                && IsUIBlocked(s, new Vector2(0.1f, 0.9f))
                && IsUIBlocked(s, new Vector2(0.9f, 0.1f))
            ;
        }

        /// <summary>
        /// Maps a normalized point in the rect, for example (0.5, 0.5) for the centre, to a
        /// position at the transform's z depth, projects it through the UI camera and raycasts
        /// there. No hit means not blocked. A hit on s itself or on any child of s (inactive
        /// parents included in the search) also means not blocked. Any other topmost hit means
        /// blocked.
        /// </summary>
        static bool IsUIBlocked<T>(T s, Vector2 normalizedPoint) where T : Component
        {
            var tr = s.transform as RectTransform;
            var localPoint = (Vector3)tr.GetActualRect().GetPointByNormalizedPoint(normalizedPoint);
            localPoint.z = tr.position.z;
            var itemScreenPos = uiCamera.WorldToScreenPoint(localPoint);

            uiRaycastPointerBuffer.position = itemScreenPos;
            // RaycastAll appends to the list, so the shared buffer must be emptied first or hits
            // from the previous query would remain.
            uiRaycastBuffer.Clear();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(uiRaycastPointerBuffer, uiRaycastBuffer);
            GameObject hitObject = uiRaycastBuffer.FirstElem().gameObject;

            if (hitObject == null) return false;
            // The pooled list is returned to ListPool when the using block ends, including on the
            // early return.
            using (ListPool<T>.Get(out var tempSelfList))
            {
                hitObject.GetComponentsInParent<T>(true, tempSelfList);
                if (tempSelfList.Contains(s)) {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// True when the topmost UI hit under the mouse is itself a Selectable or sits under one;
        /// inactive parents are not searched, unlike in IsUIBlocked.
        /// </summary>
        public static bool IsHitSelectable()
        {
            var rscBuf = uiRaycastBuffer;
            rscBuf.Clear();
            uiRaycastPointerBuffer.position = inputManager.mousePosition;
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(uiRaycastPointerBuffer, rscBuf);
            var go = rscBuf.FirstElem().gameObject;
            if (go == null) return false;
            using (ListPool<Selectable>.Get(out var selfParentSelectables))
            {
                go.GetComponentsInParent(false, selfParentSelectables);
                return selfParentSelectables.Count > 0;
            }
        }

        public static bool IsPointerOverUI()
        {
            // Any UI hit under the mouse counts, whether or not it is interactive.
            return GetPointerHit().gameObject != null;
        }

        public static RaycastResult GetPointerHit()
        {
            var rscBuf = uiRaycastBuffer;
            rscBuf.Clear();
            uiRaycastPointerBuffer.position = inputManager.mousePosition;
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(uiRaycastPointerBuffer, rscBuf);
            // With no hits FirstOrDefault returns a default RaycastResult whose gameObject is
            // null, which IsPointerOverUI relies on.
            return rscBuf.FirstOrDefault();
        }

        public static GameObject uiSelectedGameObject => UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
        public static void SetSelectedUI(GameObject go)
        {
            // Skips the call when the object is already selected, so selecting the same object
            // again does nothing.
            if (UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject == go) return;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(go);
        }

        public static UIGenericWindow OpenUIGenericWindow(params Component[] children)
        {
            // The window is already open before its children are set.
            var w = OpenUIWindow<UIGenericWindow>();
            w.SetChildren(children);
            return w;
        }

        /// <summary>
        /// 窗口的内容由 args.getContentWidgets 生成; onOpen 在窗口打开后的下一帧调用
        /// </summary>
        public static UIGenericWindow OpenUIGenericWindow(UIGenericWindowArgs args, Action onOpen = null)
        {
            // A null args or a missing getContentWidgets passes null children. onOpen is delayed
            // one frame by StartWaitForFrames.
            var w = OpenUIGenericWindow(args?.getContentWidgets?.Invoke()?.ToArray());
            w.StartWaitForFrames(1, onOpen);
            return w;
        }

        public static UIMessageStrip OpenUIMessageStrip(string message, float normalizedPosX = 0.5f) => UIMessageStrip.Show(message, normalizedPosX);

        /// <summary>
        /// Plays the error sound and colours the whole message red before showing the strip.
        /// </summary>
        public static UIMessageStrip OpenUIErrorMessageStrip(string message, float normalizedPosX = 0.5f)
        {
            PlaySound(SoundIds.uiErrorMessage);
            return UIMessageStrip.Show(message?.AddRichTagColor(ThemeColors.red), normalizedPosX);
        }

        public static void OpenUIWorkshop() => OpenUIWindow<UIWorkshop>();

        public static UIInventoryOverlay OpenUIInventoryOverlay(Action<UIInventoryOverlay> init = null)
        {
            // The panel is made controllable before init, so init can override that; Open runs
            // last.
            var w = CreateUIOverlay<UIInventoryOverlay>();
            w.uiInventoryPanel.SetControllable(true);
            init?.Invoke(w);
            w.Open();
            return w;
        }

        public static UIInventoryOverlay OpenUIInventoryForGainItem(Vector3Int coord, Action<UIInventoryOverlay> init = null)
        {
            // After opening, the slot at coord is selected, given event-system focus and then
            // animated as a newly gained item.
            var w = OpenUIInventoryOverlay(init);
            w.SelectItem(coord);
            SetSelectedUI(w?.selectedUISlot?.gameObject);
            w.AnimateGainItem(coord);
            return w;
        }

        public static UIItemSelector OpenUIItemSelector(Action<UIItemSelector> init = null)
        {
            // Order matters: init sets up the inventory and filter, Refresh builds the slots from
            // them, then the first slot, or the default coord when there is none, is selected and
            // focused before opening.
            var w = CreateUIOverlay<UIItemSelector>();
            init?.Invoke(w);
            w.Refresh();
            w.SelectItem(w.firstUISlot?.coord ?? default);
            SetSelectedUI(w?.selectedUISlot?.gameObject);
            w.Open();
            return w;
        }

        public static void OpenUIRewardSelectorWithTransition(Action<UIRewardSelector> init = null)
        {
            // Everything runs inside the screen transition callback, after the overlay has been
            // created.
            CreateUIOverlayWithTransition<UIRewardSelector>((UIRewardSelector r) =>
            {
                init?.Invoke(r);
                SetSelectedUI(r?.selectedUISlot?.gameObject);
                r.Open();
            });
        }

        public static UIItemSelector OpenUIItemSelectorToUpgradeStar(Func<InventorySlot, bool> filter = null, Action<UIItemSelector> init = null)
        {
            return OpenUIItemSelectorToUpgradeStar(playerInventory, filter, init);
        }

        public static UIItemSelector OpenUIItemSelectorToUpgradeStar(Inventory inv, Func<InventorySlot, bool> filter = null, Action<UIItemSelector> init = null)
        {
            return OpenUIItemSelector(w =>
            {
                w.inventory = inv;
                w.title = "选择物品并升星".Localize();
                w.allowCancel = true;
                // A slot passes only when the caller's optional filter accepts it and its item can
                // upgrade its star.
                w.filterSlot = slot => (filter == null || filter(slot)) && slot?.item?.canUpgradeStar is true;
                // The selector stays open after confirming, so the reward effect can play first.
                w.allowCloseOnConfirm = false;
                w.onConfirm = selUISlot =>
                {
                    var slot = selUISlot;
                    // The item is checked again at confirm time. Without a valid item the selector
                    // closes at once; with one, it is upgraded and the selector closes only after
                    // the reward effect closes.
                    if (slot?.slot?.item != null && slot?.slot?.item?.canUpgradeStar is true)
                    {
                        slot?.slot?.item?.UpgradeStar(out _);
                        OpenUIItemRewardEffect(slot?.slot?.item).onClose += () =>
                        {
                            w?.CloseWithAnimation();
                        };
                    } else
                    {
                        w.CloseWithAnimation();
                    }
                };
                // init runs after these defaults, so it can replace any of them, including
                // onConfirm.
                init?.Invoke(w);
            });
        }

        public static UIItemRewardEffect OpenUILevelupEffect(int fromLevel, int toLevel)
        {
            // Shows the reward effect with a single level-up item, then hides each slot's name and
            // backgrounds and doubles the icon scale.
            var w = OpenUIItemRewardEffect("升级!!".Localize(), new Item[] { Item.Create(ConfigIds.item_levelupEffect) });
            w.uiSlots.ForEach(x =>
            {
                x.nameText.SetActive(false);
                x.bgImage.SetActive(false);
                x.slotBgImage.SetActive(false);
                x.iconImage.transform.localScale *= 2;
            });
            // For example, 3 and 4 give "lv.3 -> lv.4".
            w.SetDescription("lv.{0} -> lv.{1}".TryFormat(fromLevel, toLevel));
            return w;
        }

        public static Coroutine OpenUIDifficultyWithTransition(Action<UIItemTree> init = null)
        {
            PlaySound(SoundIds.uiWindowOpen);
            // The sound plays straight away, while the tree opens inside the transition callback;
            // the caller gets the coroutine, not the tree.
            return UIScreenTransition.Perform(() =>
            {
                var tree = OpenUIDifficulty();
                init?.Invoke(tree);
            });
        }

        public static UIItemTree OpenUIDifficulty()
        {
            // The title comes from the difficulty type's config, and selection is allowed.
            return OpenUIItemTree(playerCharacter, ConfigIds.type_DifficultyItem, GetConfig(ConfigIds.type_DifficultyItem)?.iconRichTextAndDisplayName, true);
        }

        /// <summary>
        /// Returns null when the character has no talent inventory for typeId. The inventory counts
        /// as a talent tree when any slot's item is selectable. The caller's onSelect and init are
        /// wrapped into tree.init, so they run when the tree calls its init, not during this
        /// method.
        /// </summary>
        public static UIItemTree OpenUIItemTree(PlayerCharacter cha, string typeId, string title, bool allowSelect, Action<ConfigAccessor> onSelect = null, Action<UIItemTree> init = null)
        {
            var inv = cha.GetTalentInventory(typeId);
            if (inv == null) return null;
            var isTalentTree = inv.GetSlots()?.Any(x => x.item.IsSelectable()) ?? false;
            var talentData = cha.talentData;
            var btnSelItemId = talentData.slotTypeIdToSelectedItemIdDict.TryGetValue(typeId);
            var selectedCfg = GetConfig(btnSelItemId, false);
            return OpenUIItemTree(cha, inv, title, isTalentTree, (w) =>
            {
                w.allowSelect = allowSelect;
                w.init = w =>
                {
                    w.onSelect += cfg =>
                    {
                        onSelect?.Invoke(cfg);
                    };
                    init?.Invoke(w);
                };
            });
        }

        /// <summary>
        /// r is set inside the callback, so the tree is returned only if AddTalentToUIStack runs
        /// the callback before returning; otherwise the result is null.
        /// </summary>
        static UIItemTree OpenUIItemTree(PlayerCharacter cha, Inventory inventory, string title, bool isTalentTree, Action<UIItemTree> init = null)
        {
            UIItemTree r = null;
            AddTalentToUIStack(cha, isTalentTree, title, inventory, (tree) =>
            {
                r = tree;
                tree.cash = cha;
                // Talent data and the balance effect apply only to talent trees.
                tree.talentData = isTalentTree ? cha.talentData : null;
                tree.isAddBalanceEffect = isTalentTree;
                tree.title = title;
                tree.inventory = inventory;
                // Confirming is allowed only when an item is selected and it can be selected as a
                // talent; with nothing selected the reason stays null and the check fails.
                tree.checkConfirm = (out string reason) => { reason = null; return tree.selectedItem?.CanSelectTalent(out reason) == true; };
                init?.Invoke(tree);
            });
            return r;
        }

        public static UIItemTree OpenUIItemTree(Action<UIItemTree> init = null)
        {
            // Create, run init, then open, so init sees the overlay before it opens.
            var w = CreateUIOverlay<UIItemTree>();
            init?.Invoke(w);
            w.Open();
            return w;
        }

        public static UIItemTree OpenUIItemTree(Inventory inventory, Action<UIItemTree> init = null)
        {
            return OpenUIItemTree(tree =>
            {
                tree.inventory = inventory;
                init?.Invoke(tree);
            });
        }

        public static UIItemRewardEffect OpenUIItemRewardEffect(Item item)
        {
            // A null item gives a null array rather than an array holding null.
            return OpenUIItemRewardEffect(item == null ? null : new Item[] { item });
        }

        public static UIItemRewardEffect OpenUIItemRewardEffect(Item[] items)
        {
            return OpenUIItemRewardEffect(null, items);
        }

        public static UIItemRewardEffect OpenUIItemRewardEffect(InventorySlot[] slots)
        {
            return OpenUIItemRewardEffect(null, slots);
        }

        public static UIItemRewardEffect OpenUIItemRewardEffect(string title, InventorySlot[] slots, Action<UIItemRewardEffect> init = null)
        {
            // init runs inside CreateUIOverlay, before SetTitle and SetSlots, so the title and
            // slots given here overwrite any init has set.
            var w = CreateUIOverlay<UIItemRewardEffect>(init);
            w.SetTitle(title);
            w.SetSlots(slots);
            w.Open();
            return w;
        }

        public static UIItemRewardEffect OpenUIItemRewardEffect(string title, Item[] items, Action<UIItemRewardEffect> init = null)
        {
            // As above, init runs before the title and items are set.
            var w = CreateUIOverlay<UIItemRewardEffect>(init);
            w.SetTitle(title);
            w.SetItems(items);
            w.Open();
            return w;
        }

        public static T CreateUIEffect<T>(Action<T> init = null) where T : Component
        {
            // The effect prefab is looked up by the type's name and cloned inactive under the
            // canvas, so init configures it before its components are enabled by SetActive.
            var w = assetManager.UIEffect.Get(typeof(T).Name).transform
                .CloneGameObjectAsChildInactive(uiRoot.uiCanvasRectTransform).GetOrAddComponent<T>();
            init?.Invoke(w);
            w.SetActive(true);
            return w;
        }

        public static T OpenUIOverlay<T>(Action<T> init = null) where T : UIOverlay
        {
            var w = CreateUIOverlay(init);
            w.Open();
            return w;
        }

        public static Coroutine OpenUIOverlayWithTransition<T>(Action<T> init = null, Action<T> onOpen = null) where T : UIOverlay
        {
            // Inside the transition, init runs first, then Open, then onOpen.
            return CreateUIOverlayWithTransition<T>((x) =>
            {
                init?.Invoke(x);
                x.Open();
                onOpen?.Invoke(x);
            });
        }

        public static Coroutine CreateUIOverlayWithTransition<T>(Action<T> init = null)
            where T : UIOverlay
        {
            // The sound plays at once; the overlay is created in the transition callback and is
            // not opened here, so init must open it if needed.
            PlaySound(SoundIds.uiWindowOpen);
            return UIScreenTransition.Perform(() =>
            {
                CreateUIOverlay(init);
            });
        }

        public static T CreateUIOverlay<T>(Action<T> init = null) where T : UIOverlay
        {
            // The overlay prefab is found by T's name, and GetOrAddComponent adds T if the prefab
            // lacks it.
            var w = assetManager.UIOverlay.Get(typeof(T).Name).transform.CloneGameObjectAsChild(uiRoot.uiCanvasRectTransform, true).GetOrAddComponent<T>();
            init?.Invoke(w);
            return w;
        }

        public static T OpenUIWindow<T>(Action<T> init = null) where T : UIGenericWindow
        {
            var w = CreateUIWindow<T>(init);
            w.Open();
            return w;
        }

        public static T CreateUIWindow<T>(Action<T> init = null) where T : UIGenericWindow
        {
            // Every window type clones the same UIGenericWindow prefab; T is added to the clone
            // when the prefab doesn't already carry it.
            var w = assetManager.UIOverlay.Get(nameof(UIGenericWindow)).transform.CloneGameObjectAsChild(uiRoot.uiCanvasRectTransform, true).GetOrAddComponent<T>();
            init?.Invoke(w);
            return w;
        }
        public static UIForgeEffect OpenUIForgeEffect(Item itemA, Item itemB, Item resultItem, string forgeInfoStr)
        {
            // Create, set the two input items, the result and the info text, then open.
            var w = CreateUIOverlay<UIForgeEffect>();
            w.SetItems(itemA, itemB, resultItem, forgeInfoStr);
            w.Open();
            return w;
        }
    }
}
