/*
 * A buff entity that sits on a Character, tracks elapsed time against a duration variable and a
 * stack count, and shows a world icon with a draining fill and a stack number. SetTarget raises
 * onSetTarget, and the ListenTarget overloads use that event to subscribe handlers to the new
 * target's events, removing them when onWillDestroyFromTarget fires. EquipTo writes config field
 * values into the target and its weapons, recording per-entity deltas that RestoreVars later
 * subtracts back. UpdateBuff advances the timer and raises onWillTimeEnd once per timer run, until
 * RestartTimer clears timeEnded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public partial class Buff : Entity
    {
        private NumberTextMesh numberText;

        [field: NonSerialized] public Character target { get; private set; }
        public Character applier { get; set; }

        public Var<double> buffDuration => GetOrCreateVarNumber(ConfigIds.field_buffDuration);
        /// <summary>
        /// The config value is unboxed as a nullable int, so a missing config or field yields 0.
        /// </summary>
        public double buffDurationInConfig => (int?)config?.GetFieldValue(ConfigIds.field_buffDuration) ?? 0;
        public double elapsedTime { get; set; }

        /// <summary>
        /// A non-positive duration returns 0, so such a buff never reaches 1 and never ends through
        /// UpdateBuff; with duration 5 and elapsed 2.5 this gives 0.5.
        /// </summary>
        public double normalizedTime
        {
            get
            {
                var dur = buffDuration.value;
                if (dur <= 0) return 0;
                return elapsedTime / dur;
            }
        }

        // 当前层数
        public double count { get; internal set; }
        /// <summary>
        /// Zero or negative maxCount means stacks are unlimited.
        /// </summary>
        public bool isInfinityMaxCount => maxCount <= 0;

        public Var<double> maxCount => GetOrCreateVarNumber(ConfigIds.field_buffMaxCount);
        public double maxCountInConfig => (int?)config?.GetFieldValue(ConfigIds.field_buffMaxCount) ?? 0;

        public override bool allowLit => false;

        float deltaTime => GetDeltaTime();

        /// <summary>
        /// With buffUseBattleTime the buff gets 0 outside battle, so elapsedTime freezes until
        /// battle resumes; otherwise it always advances by the frame delta.
        /// </summary>
        float GetDeltaTime()
        {
            if (config?.buffUseBattleTime ?? false)
            {
                if (!Util.isBattling) return 0f;
                return Time.deltaTime;
            }
            else
            {
                return Time.deltaTime;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            gameObject.layer = GameLayer.Effect.index;
        }

        protected override void InitModel()
        {
            // hideInWorldUI skips base model creation and the icon setup entirely.
            if (config?.hideInWorldUI ?? false) return;
            base.InitModel();

            // A buff that has a model but no icon gets a child SpriteRenderer with a Model
            // component to serve as its icon.
            if (iconModel == null && model != null)
            {
                var spriteRenderer = transform.CreateChild<SpriteRenderer>();
                iconModel = spriteRenderer.AddComponent<Model>();
            }

            if (iconModel != null)
            {
                iconModel.SetActive(false);
                iconModel.name = "iconModel";
                iconModel.sr.sharedMaterial = Util.assetManager.Material.Get("particle");
                iconModel.sortingLayerName = GameSortingLayers.UI;
                iconModel.sprite = config?.iconOrModelSprite;
                iconModel.localPosition = new Vector3(0, 1.7f, -0.02f);
                iconModel.SetScaleFromPixelsPerUnit(0.5f);
                // The delayed reveal runs only when config exists and both hide flags are
                // explicitly false; a null config fails these comparisons.
                if (config?.hideInUI == false)
                {
                    if (config?.hideInWorldUI == false)
                    {
                        // The action starts as null so the lambda can refer to itself and
                        // unregister once Time.time is at least 1 second past its creation time.
                        Action action = null;
                        var t = Time.time;
                        action = () =>
                        {
                            if (Time.time - t >= 1)
                            {
                                RemoveUpdater(action);
                                iconModel.SetActive(true);
                            }
                        };
                        AddUpdater(action);
                    }
                }
            }
            if (model != null)
            {
                model.SetScaleFromPixelsPerUnit(1);
                // 图标和模型 相同
                if (model.sprite == iconModel.sprite)
                {
                    model.SetActive(false);
                    return;
                }
                model.localPosition = new Vector3(0, 0, -0.01f);
                // The birth clip is spawned as a separate effect, and the model switches to idle
                // only after the clip's duration has passed.
                if (TryShowBirthAnim(out var delay))
                {
                    AddTimer(delay, () =>
                    {
                        model.PlayAnim("idle");
                    });
                }
            }
        }

        public bool TryShowBirthAnim()
        {
            return TryShowBirthAnim(out _);
        }

        /// <summary>
        /// dur stays 0 without a model or a birth clip. The position callback returns null once
        /// this buff is destroyed, using Unity's overloaded null check.
        /// </summary>
        public bool TryShowBirthAnim(out float dur)
        {
            dur = 0;
            if (model == null) return false;
            dur = model.GetAnimDuration("birth");
            if (dur > 0)
            {
                Util.SpawnAnimEffect(config?.model, "birth", () =>
                {
                    if (this == null) return null;
                    return transform.position;
                }, model.localScale);
                return true;
            }
            return false;
        }

        [field: NonSerialized] public Model iconModel { get; private set; }

        public AgsAction<Character> onWillDestroyFromTarget => this.GetOrCreateEvent<AgsAction<Character>>();

        // 当目标有变化时 只会进行最简单的set变量
        // 因此需要手动调用洗牌 或者再次移除该buff再加上 属性才会刷新
        public AgsAction<Character> onSetTarget => this.GetOrCreateEvent<AgsAction<Character>>();

        public void SetTarget(Character t)
        {
            // Setting the same target again is a no-op, so onSetTarget listeners do not run twice.
            if (target == t) return;
            target = t;
            onSetTarget.Invoke(t);
        }

        public void ListenTarget(Func<Character, AgsAction> getEvt, Action action)
        {
            ListenTarget<Character>(getEvt, action);
        }

        /// <summary>
        /// Subscription is deferred: it attaches on each later target change, not to the target
        /// that is current at call time. The target is cast with as, so getEvt receives null when
        /// the target is not a TOwner.
        /// </summary>
        public void ListenTarget<TOwner>(Func<TOwner, AgsAction> getEvt, Action action) where TOwner : Entity
        {
            onSetTarget.AddListener(t =>
            {
                ListenTarget(getEvt(t as TOwner), action);
            });
        }

        /// <summary>
        /// A null event is ignored. The handler is removed when onWillDestroyFromTarget fires;
        /// every target change adds another subscription plus a matching removal listener.
        /// </summary>
        void ListenTarget(AgsActionBase evt, Action action)
        {
            if (evt == null) return;
            evt?.AddListener(action);

            onWillDestroyFromTarget.AddListener(() =>
            {
                evt?.RemoveListener(action);
            });
        }

        public void ListenTarget<T0>(Func<Character, AgsAction<T0>> getEvt, Action<T0> action)
        {
            ListenTarget<Character, T0>(getEvt, action);
        }

        public void ListenTarget<TOwner, T0>(Func<TOwner, AgsAction<T0>> getEvt, Action<T0> action) where TOwner : Entity
        {
            onSetTarget.AddListener(t =>
            {
                ListenTarget<T0>(getEvt(t as TOwner), action);
            });
        }

        /// <summary>
        /// Same pattern as the parameterless version, for events that carry one argument.
        /// </summary>
        void ListenTarget<T0>(AgsAction<T0> evt, Action<T0> action)
        {
            if (evt == null) return;
            evt?.AddListener(action);

            onWillDestroyFromTarget.AddListener(() =>
            {
                evt?.RemoveListener(action);
            });
        }

        public void ListenTarget<TValue>(Func<Character, ProcessValueEvent<TValue>> getEvt, Func<TValue, TValue> action)
        {
            ListenTarget<Character, TValue>(getEvt, action);
        }

        public void ListenTarget<TOwner, TValue>(Func<TOwner, ProcessValueEvent<TValue>> getEvt, Func<TValue, TValue> action) where TOwner : Entity
        {
            onSetTarget.AddListener(t =>
            {
                ListenTarget<TValue>(getEvt(t as TOwner), action);
            });
        }

        /// <summary>
        /// Same pattern for value-processing events, whose handlers return a transformed value.
        /// </summary>
        void ListenTarget<T0>(ProcessValueEvent<T0> evt, Func<T0, T0> action)
        {
            if (evt == null) return;
            evt?.AddListener(action);

            onWillDestroyFromTarget.AddListener(() =>
            {
                evt?.RemoveListener(action);
            });
        }

        public void RefreshNumberText()
        {
            if (iconModel == null) return;
            // Number text is created only once the count differs from 1; after that it keeps
            // updating, even if the count drops back to 1.
            if (count == 1 && numberText == null) return;
            if (numberText == null)
            {
                numberText = Util.assetManager.Misc.Get<GameObject>("worldNumberText")?.transform.Spawn().GetOrAddComponent<NumberTextMesh>();
                numberText.transform.SetParent(iconModel.transform);
                numberText.transform.localPosition = new Vector3(0.2f, -0.2f, -0.1f);
                // Dividing by the icon's pixels-per-unit scale keeps the text's world size
                // independent of the sprite's resolution.
                numberText.transform.localScale = Vector3.one / Util.GetScaleByPixelsPerUnit(iconModel.sprite);
                numberText.sortingLayerName = GameSortingLayers.UI;
            }
            numberText.SetNumber(count.Round());
        }

        public void RestartTimer(float elapseTime = 0)
        {
            // Clearing timeEnded lets onWillTimeEnd fire again when the restarted timer next
            // reaches its end.
            elapsedTime = elapseTime;
            timeEnded = false;
        }

        [ShowMembersInInspector]
        private List<EntityDeltaDict> entityDeltaDicts = new List<EntityDeltaDict>();

        /// <summary>
        /// Pairs an entity with the deltas this buff applied to it; the list is searched linearly
        /// by entity reference.
        /// </summary>
        private struct EntityDeltaDict
        {
            public Entity entity;
            [UnityEngine.HideInInspector]
            public VarDict deltaDict;

            [DebugInfo]
            public string varDictDebugString => deltaDict?.ToDebugString();
        }

        /// 获取保存过的字段Delta值
        VarDict GetDeltaDict(Entity e)
        {
            for (var i = 0; i < entityDeltaDicts.Count; i++)
            {
                var d = entityDeltaDicts[i];
                if (d.entity == e) return d.deltaDict;
            }
            return null;
        }

        /// <summary>
        /// The first equip on an entity creates its dict, and later equips on that entity
        /// accumulate into the same dict.
        /// </summary>
        VarDict GetOrCreateDeltaDict(Entity e)
        {
            var sd = GetDeltaDict(e);
            if (sd == null)
            {
                sd = new VarDict();
                entityDeltaDicts.Add(new EntityDeltaDict { entity = e, deltaDict = sd });
            }
            return sd;
        }

        public void ClearDeltaDict()
        {
            entityDeltaDicts.Clear();
        }

        // 恢复属性 有些值我们只能保存Delta而不是绝对值 比如额外加伤害 可能和什么特性有关
        void RestoreVars()
        {
            // Iterates backwards so RemoveAt does not skip entries. Entries for destroyed or
            // inactive entities are dropped without restoring.
            for (var i = entityDeltaDicts.Count - 1; i >= 0; i--)
            {
                var d = entityDeltaDicts[i];
                var entity = d.entity;
                var dict = d.deltaDict;
                if (entity == null || !entity.isActiveInHierarchy)
                {
                    entityDeltaDicts.RemoveAt(i);
                    continue;
                }
                foreach (var kv in dict.GetAll())
                {
                    if (kv.Value is Var<double> vn)
                    {
                        var v = entity.GetVar<double>(kv.Key);
                        // Numbers subtract the recorded delta; an attack of 15 with a recorded
                        // delta of 5 goes back to 10.
                        v?.SetValue(v.value - vn.value);
                    }
                    else if (kv.Value is Var<GroupedStringList> vg)
                    {
                        var v = entity.GetVar<GroupedStringList>(kv.Key);
                        // Grouped lists lose the elements that were added, while strings revert to
                        // their lastValue.
                        v?.SetValue(GroupedStringList.RemoveElements(v.value, vg.value));
                    }
                    else if (kv.Value is Var<string> vs)
                    {
                        var v = entity.GetVar<string>(kv.Key);
                        v?.SetValue(v?.lastValue);
                    }
                }
                // The dict is emptied but the entry stays, so the next equip reuses it.
                dict.Clear();
            }
        }

        // 仅移除效果然后再加上效果
        public void ReEquipToTarget()
        {
            // Restoring first matters, because equipping again without it would stack a second set
            // of deltas on top of the first.
            RestoreVars();
            EquipTo(target);
        }

        public void EquipToTarget()
        {
            EquipTo(target);
        }

        public void EquipTo(Character t)
        {
            // A buff with zero stacks applies nothing. The character is equipped with hasWeapon
            // set when it has weapons, and then each weapon is equipped with hasWeapon false.
            if (count == 0) return;

            _EquipTo(t, t.weaponCount > 0);
            foreach (var w in t.weaponList.EmptyIfNull())
            {
                _EquipTo(w, false);
            }
        }

        private void _EquipTo(Character t, bool hasWeapon)
        {
            foreach (var fkv in config.fieldDict)
            {
                var fieldName = fkv.Key;
                var fieldValue = fkv.Value;
                // Only fields that Item.CanEquipField allows for this entity are applied, and
                // those the target's own equipped field marks disallowPowerup are skipped.
                if (Item.CanEquipField(Util.GetConfig(fieldName), t.config, hasWeapon))
                {
                    var df = t.selfItem?.GetEquippedField(fieldName);
                    if (df?.disallowPowerup == true) continue;
                    // The stack count and this entity's delta dict are passed along, so every
                    // change is recorded for RestoreVars.
                    t.varDict?.EquipFromConfigFieldValue(fieldName, fieldValue, count, GetOrCreateDeltaDict(t), df?.rootValue?.numberValue);
                }
            }
        }

        // 计时结束之前 先执行触发onWillTimeEnd 不然RemoveBuff之类的操作执行后再因onWillTimeEnd访问资源
        // 会导致ObjectDisposedException Buff is destroyed操作
        public AgsAction onWillTimeEnd => this.GetOrCreateEvent<AgsAction>();
        /// <summary>
        /// Set on the first update past the duration; it stops onWillTimeEnd from firing every
        /// frame until RestartTimer resets it.
        /// </summary>
        public bool timeEnded { get; private set; }

        public void UpdateBuff()
        {
            // Inactive buffs neither advance time nor update the icon.
            if (!isActiveInHierarchy) return;
            elapsedTime += deltaTime;
            double rt = normalizedTime;
            if (rt >= 1 && !timeEnded)
            {
                timeEnded = true;
                onWillTimeEnd?.Invoke();
            }
            var m = iconModel;
            if (m != null)
            {
                // The fill shows the remaining fraction; at 0.25 normalized time it is 0.75.
                m.fillAmount = (float)(1f - rt);
            }
        }

        public void RemoveCountFromTarget(double v)
        {
            // Does nothing when there is no target; otherwise the target handles the count change.
            target?.RemoveBuffCount(this, v);
        }
    }
}
