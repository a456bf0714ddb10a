/*
 * Shows the game-over summary: Play fills one row per stat, hides the texts, then runs a coroutine
 * that slides the rows in one after another and replays the run's experience gain on the progress
 * bar. To do that it rewinds the player's current level and exp by the exp gained this run, then
 * fills the bar one level at a time. At each level-up it plays an effect and lists icons for
 * configs the next level unlocks. Open must run for the close button to work; it closes the
 * overlay and then raises onClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIGameOverSettle : UIOverlay
    {
        TMP_Text _titleText;
        /// <summary>
        /// Each lazy property caches the found component; Unity's bool conversion treats a
        /// destroyed component as false, so a destroyed cache entry triggers a fresh lookup.
        /// </summary>
        public TMP_Text titleText => _titleText ? _titleText : (_titleText = gameObject.FindChild<TMP_Text>("titleText"));

        Button _closeButton;
        public Button closeButton => _closeButton ? _closeButton : (_closeButton = gameObject.FindChild<Button>("closeButton"));

        RectTransform _fieldPanel;
        public RectTransform fieldPanel => _fieldPanel ? _fieldPanel : (_fieldPanel = gameObject.FindChild<RectTransform>("fieldPanel"));

        RectTransform _fieldGroup;
        public RectTransform fieldGroup => _fieldGroup ? _fieldGroup : (_fieldGroup = fieldPanel.FindChild<RectTransform>("fieldGroup"));

        RectTransform _fieldPrefab;
        public RectTransform fieldPrefab => _fieldPrefab ? _fieldPrefab : (_fieldPrefab = fieldGroup.FindChild<RectTransform>("fieldPrefab"));


        RectTransform _willUnlockField;
        public RectTransform willUnlockField => _willUnlockField ? _willUnlockField : (_willUnlockField = fieldPanel.FindChild<RectTransform>("willUnlockField"));

        TMP_Text _willUnlockText;
        public TMP_Text willUnlockText => _willUnlockText ? _willUnlockText : (_willUnlockText = willUnlockField.FindChild<TMP_Text>("willUnlockText"));

        TMP_Text _hintText;
        public TMP_Text hintText => _hintText ? _hintText : (_hintText = willUnlockField.FindChild<TMP_Text>("hintText"));

        RectTransform _progressPanel;
        public RectTransform progressPanel => _progressPanel ? _progressPanel : (_progressPanel = willUnlockField.FindChildOrAddComponent<RectTransform>("progressPanel"));

        UIBar _progressBar;
        public UIBar progressBar => _progressBar ? _progressBar : (_progressBar = progressPanel.FindChildOrAddComponent<UIBar>("progressBar"));

        /// <summary>
        /// Attached on demand to each spawned stat row so its label and value texts can be reached
        /// by name.
        /// </summary>
        public class UIField : AgsBehaviour
        {
            TMP_Text _labelText;
            public TMP_Text labelText => _labelText ? _labelText : (_labelText = gameObject.FindChild<TMP_Text>("labelText"));

            TMP_Text _valueText;
            public TMP_Text valueText => _valueText ? _valueText : (_valueText = gameObject.FindChild<TMP_Text>("valueText"));
        }

        public System.Action onClose { get; set; }

        /// <summary>
        /// Keyed by the animated component and shared by every position animation started from this
        /// overlay.
        /// </summary>
        private Dictionary<object, object> initialValueDict = new();

        public override void Open()
        {
            base.Open();

            // CloseWithAnimation is called before onClose, so listeners run while the closing
            // animation is under way.
            closeButton.Bind("确定".Localize(), () =>
            {
                CloseWithAnimation();
                onClose?.Invoke();
            });
        }

        /// <summary>
        /// Reads getValue only the first time obj is seen; later calls return that first value even
        /// if the live value has moved since. Example: a label first read at y = 0 and later moved
        /// to 50 still yields 0. The cast throws if the same obj was cached earlier with another
        /// value type.
        /// </summary>
        TValue GetInitialValue<TObj, TValue>(TObj obj, Func<TObj, TValue> getValue)
        {
            if (initialValueDict.TryGetValue(obj, out var v))
            {
                return (TValue)v;
            }
            else
            {
                var gv = getValue(obj);
                initialValueDict[obj] = gv;
                return gv;
            }
        }

        /// <summary>
        /// The float animation runs as its own coroutine and this one only waits 0.1 s of real
        /// time. So a caller yielding on it starts its next step 0.1 s later while the first
        /// animation is still playing.
        /// </summary>
        System.Collections.IEnumerator AnimateUIAnchoredPositionY(Component obj, float duration, float targetValue)
        {
            StartCoroutine(Util.AnimateUIFloat(obj, duration, targetValue, GetInitialValue, o => o.GetRectTransform().anchoredPosition.y, (o, v) => o.GetRectTransform().SetAnchoredPositionY(v)));
            yield return new WaitForSecondsRealtime(0.1f);
        }

        public void Play()
        {
            var p = Util.playerCharacter;
            // The title is hidden and given its text here but is not shown again in this method.
            titleText.SetActive(false).SetText("游戏结束".Localize());

            // Row order on screen follows this array; each pair is label then value.
            var settleFields = new (string, string)[]
            {
                ("当前关卡".Localize(), Util.game.currentStageNumber.ToString()),
                ("本局共获得了{0}经验值".Localize().TryFormat(Util.expIconRichText), Util.FormatCount(p.data.addedExpInThisInning, 2)),
                ("最高总伤害".Localize(), Util.FormatCount(Util.playerCharacter?.bestTotalDamage ?? 0, 2)),
                ("最高连击".Localize(), Util.FormatCount(Util.playerCharacter?.GetItemCount(ConfigIds.item_bestCombo) ?? 0, 2)),
                ("最高通过关卡数".Localize(), Util.FormatCount(Util.playerCharacter?.GetItemCount(ConfigIds.item_statsBestPassedStageNumber) ?? 0, 2))
            }.ToList();

            // Every label and value starts at alpha 0 so the later slide-in is the first time they
            // appear.
            fieldPrefab.RefreshElements(settleFields.Count, fieldGroup, (e, i) =>
            {
                var fieldInfo = settleFields[i];
                var uiField = e.GetOrAddComponent<UIField>();
                uiField.labelText.SetCanvasGroupAlpha(0f).SetText(fieldInfo.Item1);
                uiField.valueText.SetCanvasGroupAlpha(0f).SetText(fieldInfo.Item2);
            });

            willUnlockText.SetCanvasGroupAlpha(0f);
            progressBar.SetCanvasGroupAlpha(0f);
            hintText.SetCanvasGroupAlpha(0f);

            IEnumerator Animate()
            {
                // The first child of fieldGroup is skipped, which lines index i up with
                // settleFields[i] below.
                var uiFields = fieldGroup.GetChildren().Skip(1).ToArray();

                IEnumerator AnimateUIField(UIField uiField, (string, string) fieldInfo)
                {
                    yield return AnimateUIAnchoredPositionY(uiField.labelText, 0.5f, 50);
                    yield return AnimateUIAnchoredPositionY(uiField.valueText, 0.5f, 50);
                }

                // Rows start 0.05 s apart and animate concurrently rather than waiting for each
                // other.
                for (int i = 0; i < settleFields.Count; i++)
                {
                    StartCoroutine(AnimateUIField(uiFields[i].GetOrAddComponent<UIField>(), settleFields[i]));
                    yield return new WaitForSecondsRealtime(0.05f);
                }

                var originLevel = 0;
                var originExp = 0d;
                var addedExp = p.data.addedExpInThisInning;

                // Works back from the current level and exp to the state before this run's exp was
                // added, which is where the replay starts.
                Util.DecreaseExp(p.level, p.exp, addedExp, out originLevel, out originExp);

                progressBar.SetValue(originExp, GameFormulas.GetLevelupExp(originLevel));
                void RefreshHintText(int level)
                {
                    hintText.SetText("{0}{1}{2}".TryFormat(
                        BuiltinSpriteIds.ui_level.AddRichTagSpriteName(),
                        level,
                        level >= p.maxLevel ? "(满)".Localize() : null
                        ));
                }

                RefreshHintText(originLevel);
                yield return AnimateUIAnchoredPositionY(hintText, 0.5f, 50);
                yield return AnimateUIAnchoredPositionY(progressBar, 0.5f, 50);

                var currentLevel = originLevel;
                var progressExp = originExp;
                var remainingExp = addedExp;

                // Each pass fills the bar to the end of the current level or until the gained exp
                // runs out. Example: levelupExp 100, progressExp 80, remaining 50 gives delta 20
                // and a level-up, leaving 30. On the next pass progress restarts at 0 and fills by
                // 30. With zero gained exp the body still runs once with delta 0.
                do
                {
                    var levelupExp = GameFormulas.GetLevelupExp(currentLevel);
                    var deltaExp = Math.Min(remainingExp, levelupExp - progressExp);
                    var targetProgressExp = progressExp + deltaExp;

                    progressBar.SetValue(progressExp, targetProgressExp);
                    float lastSoundTime = Time.unscaledTime;
                    // Time scales with the share of a level being filled. 20 of 100 gives 0.4 s,
                    // and the result is clamped to 0–3 s.
                    var duration = Math.Clamp(deltaExp / levelupExp * 2, 0, 3);

                    ConfigAccessor[] unlockConfigs = null;
                    string[] willUnlockConfigIds = null;
                    // The lookup only counts when the config manager, the dictionary and an entry
                    // for the next level all exist. The entry is then narrowed to configs that
                    // apply to this character.
                    if (Util.configManager?.unlockLevelToConfigsDict?.TryGetValue(currentLevel + 1, out unlockConfigs) == true && unlockConfigs != null)
                    {
                        willUnlockConfigIds = unlockConfigs.Where(x => IsUnlockForCharacter(x, p)).Select(cfg => cfg?.id).ToArray();
                    }
                    var willUnlockIcons = willUnlockConfigIds?.Select(x => Util.GetConfig(x, true)).Select(x => x.iconRichText).JoinStrings("");
                    // A single space is used when there is nothing to unlock.
                    willUnlockText.SetText(willUnlockIcons.IsNotNullOrEmpty() ? "即将解锁：{0}".Localize().TryFormat(willUnlockIcons) : " ");
                    yield return AnimateUIAnchoredPositionY(willUnlockText, 0.5f, -20);

                    // Unscaled delta time keeps the fill moving while the game's time scale is
                    // paused. The growing sound is throttled to at most once every 0.1 s.
                    yield return this.StartAnimate(progressExp, targetProgressExp, (float)duration, () => Time.unscaledDeltaTime, (a, b, t) => a + (b - a) * t, v =>
                    {
                        progressBar.SetValue(v, levelupExp);
                        if (Time.unscaledTime - lastSoundTime > 0.1f)
                        {
                            Util.PlaySound(SoundIds.progressBarGrowing);
                            lastSoundTime = Time.unscaledTime;
                        }
                    });

                    progressExp = targetProgressExp;
                    if (progressExp >= levelupExp)
                    {
                        {
                            var ef = Util.OpenUILevelupEffect(currentLevel, currentLevel + 1);
                            // Unity reports a destroyed object as null, so this waits until the
                            // level-up effect has removed itself.
                            yield return new WaitUntil(() => ef == null);
                        }

                        currentLevel++;
                        progressExp = 0;
                        RefreshHintText(currentLevel);
                    }

                    remainingExp -= deltaExp;

                } while (remainingExp > 0);

            }

            StartCoroutine(Animate());
        }

        /// <summary>
        /// Configs without dedicated character ids unlock by matching the character's order.
        /// Otherwise the decision is left to IsDedicatedForCharacter.
        /// </summary>
        static bool IsUnlockForCharacter(ConfigAccessor cfg, Character p)
        {
            if (cfg.dedicatedCharacterIds == null)
            {
                return cfg.unlockByCharacterOrder == p?.config?.order;
            }
            return cfg?.IsDedicatedForCharacter(p?.config) ?? false;
        }

    }
}
