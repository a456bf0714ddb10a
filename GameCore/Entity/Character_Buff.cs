/*
 * Keeps buffs as child objects in a lazily created list, found by id through IsInPool. Adding
 * stacks the count on a buff already found, or creates a new one. AddBuff passes through the
 * injection and id-processing events, the item script hook, count clamping and the UI effects.
 * Removal lowers the count, and the buff is destroyed at zero. UpdateBuffs ticks each buff every
 * frame and removes any whose time has ended. ApplyBuff lets the calling character's processing
 * event rewrite the arguments before the target's AddBuff runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace GameCore
{
    partial class Character
    {
        #region Buff
        List<Buff> _buffs;
        public IReadOnlyList<Buff> buffs
        {
            get { return _buffs; }
        }

        /// <summary>
        /// The first buff whose pool contains id is returned, so a pool id can match a buff with a
        /// different own id. A list that was never created gives a null Count, the loop test is
        /// false, and the result is null.
        /// </summary>
        public Buff GetBuff(string id)
        {
            for (var i = 0; i < buffs?.Count; i ++)
            {
                var buff = buffs[i];
                if (buff == null) continue;
                if (buff.IsInPool(id)) return buff;
            }
            return null;
        }

        public bool HasBuff(string id)
        {
            return GetBuff(id) != null;
        }

        void InitBuffs()
        {

        }
        #endregion
        #region Buff | Event
        public InjectEvent<string> onInjectAddBuff { get { return (InjectEvent<string>)this.GetOrCreateEvent<InjectEvent<string>>(nameof(onInjectAddBuff)); } }
        public ProcessValueEvent<string> onProcessAddBuffId { get { return (ProcessValueEvent<string>)this.GetOrCreateEvent<ProcessValueEvent<string>>(nameof(onProcessAddBuffId)); } }
        public AgsAction<Buff, double> onAddedBuff { get { return (AgsAction<Buff, double>)this.GetOrCreateEvent<AgsAction<Buff, double>>(nameof(onAddedBuff)); } }
        public AgsAction<Buff> onCreatedBuff { get { return (AgsAction<Buff>)this.GetOrCreateEvent<AgsAction<Buff>>(nameof(onCreatedBuff)); } }
        #endregion
        #region Buff | Operation
        public virtual double GetBuffCount(string id)
        {
            return GetBuff(id)?.count ?? 0;
        }

        /// <summary>
        /// A null list is treated as empty, and each entry adds its key with its grouped count.
        /// </summary>
        public void AddBuffs(GroupedStringList idList)
        {
            foreach (var e in idList?.EmptyIfNull() ?? new GroupedStringList())
            {
                AddBuff(e.key, e.count);
            }
        }

        /// <summary>
        /// The order of checks matters. An id with no config returns null. A negative count becomes
        /// a removal, so AddBuff(x, -2) runs RemoveBuff(x, 2) and returns null. A non-living
        /// character gets nothing, and a true result from onInjectAddBuff cancels the add. Only
        /// after these does onProcessAddBuffId swap the id, so the config check above used the
        /// unprocessed id.
        /// </summary>
        public virtual Buff AddBuff(string id, double count = 1, Character applier = null)
        {
            if (Util.GetConfig(id, true) == null) return null;
            if (count < 0)
            {
                RemoveBuff(id, -count);
                return null;
            }
            if (nonLife) return null;
            if (onInjectAddBuff.Invoke(id)) return null;
            id = onProcessAddBuffId.Invoke(id);
            var r = GetBuff(id);
            if (r == null)
            {
                // The new buff is created at the character's position under its transform and then
                // zeroed locally. Icon layout is refreshed before onCreatedBuff fires.
                r = Create<Buff>(id, position, transform);
                r.transform.localPosition = Vector3.zero;
                (_buffs ?? (_buffs = new List<Buff>())).Add(r);
                RefreshBuffIconPositions();
                onCreatedBuff?.Invoke(r);
            }
            (Singleton<ScriptManager>.Instance.itemScripts?.TryGetValue(id))?.AddBuff(new ItemAddBuffContext
            {
                user = this,
                count = count,
                buff = r,
            });
            // The applier is overwritten on every add, including with null.
            r.applier = applier;
            r.SetTarget(this);
            AddBuffCount(r, count);
            // The effect spawns only when a config exists and both hide flags are false; a null
            // config compares as not equal to false, so it is skipped.
            if (r.config?.hideInUI == false)
            {
                if (r.config?.hideInWorldUI == false)
                {
                    AddBuffEffect.Spawn(r.config?.iconOrModelSprite, transform);
                }
            }
            onAddedBuff?.Invoke(r, count);
            return r;
        }

        public bool RemoveBuff(string id, double count = 1)
        {
            if (nonLife) return false;
            var buff = GetBuff(id);
            if (buff == null) return false;
            return RemoveBuffCount(buff, count);
        }

        /// <summary>
        /// The new count is clamped to 0 up to maxCount, or left unbounded when isInfinityMaxCount.
        /// The timer restarts at elapsed time scaled by old count over new count. For example,
        /// count 1 with elapsed 4 plus 1 gives count 2 and RestartTimer(2). At the cap the count
        /// stays the same, equipping is skipped, and the rate equals the elapsed time.
        /// </summary>
        public void AddBuffCount(Buff buff, double v = 1)
        {
            if (buff == null) return;
            var newCount = Math.Clamp(buff.count + v, 0, buff.isInfinityMaxCount ? double.MaxValue : (double)buff.maxCount);
            var notChanged = newCount == buff.count;
            var rate = newCount > 0 ? buff.elapsedTime * buff.count / newCount : 0;
            buff.count = newCount;
            if (!notChanged)
            {
                buff.ReEquipToTarget();
            }
            buff.RestartTimer((float)rate);
            buff.RefreshNumberText();
            buff.TryShowBirthAnim();
            NotifyBuffChanged(buff);
        }

        /// <summary>
        /// A zero amount does nothing and returns false, while a negative amount raises the count.
        /// Above zero the timer restarts from 0. At zero, onWillDestroyFromTarget fires, a die
        /// effect plays if the buff has a model, and the buff leaves the list and is destroyed. The
        /// change notification is sent in both cases.
        /// </summary>
        public bool RemoveBuffCount(Buff buff, double v = 1)
        {
            if (v == 0) return false;
            var count = Math.Clamp(buff.count - v, 0, buff.isInfinityMaxCount ? double.MaxValue : (double)buff.maxCount);
            buff.count = count;
            buff.ReEquipToTarget();
            if (buff.count > 0)
            {
                buff.RestartTimer(0);
                buff.RefreshNumberText();
            }
            else
            {
                buff.onWillDestroyFromTarget?.Invoke(this);
                if (buff.model != null)
                {
                    Util.SpawnDieEffect(buff.config?.modelId, transform.position, buff.model?.localScale ?? Vector3.one);
                }
                _buffs?.Remove(buff);
                RefreshBuffIconPositions();
                buff.DestroySelf();
            }
            NotifyBuffChanged(buff);
            return true;
        }

        /// <summary>
        /// The loop runs backward because RemoveBuffCount can take the current buff out of _buffs.
        /// </summary>
        void UpdateBuffs()
        {
            for (var i = (_buffs?.Count ?? 0) - 1; i >= 0; i--)
            {
                var buff = _buffs?.Elem(i);
                if (buff == null) continue;
                buff.UpdateBuff();
                if (buff?.timeEnded == true)
                {
                    RemoveBuffCount(buff, buff.count);
                }
            }
        }

        public AgsAction<Buff> onBuffChanged { get { return (AgsAction<Buff>)this.GetOrCreateEvent<AgsAction<Buff>>(nameof(onBuffChanged)); } }
        /// <summary>
        /// The per-buff event fires before the general one.
        /// </summary>
        public void NotifyBuffChanged(Buff buff)
        {
            onBuffChanged?.Invoke(buff);
            NotifyBuffsChanged();
        }
        public AgsAction onBuffsChanged { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onBuffsChanged)); } }
        public void NotifyBuffsChanged()
        {
            onBuffsChanged?.Invoke();
        }

        /// <summary>
        /// Only buffs visible in both the UI and the world UI take a slot. Slots are centered on x
        /// = 0 with 0.5 spacing, so 3 icons sit at -0.5, 0 and 0.5, and 2 sit at -0.25 and 0.25. A
        /// visible buff without an icon model still takes a slot. Only x is changed, and the pooled
        /// list is returned when the using block ends.
        /// </summary>
        public virtual void RefreshBuffIconPositions()
        {
            using (CollectionPool<List<Buff>, Buff>.Get(out var list))
            {
                for (var i = 0; i < _buffs?.Count; i ++)
                {
                    var buff = _buffs[i];
                    if (buff == null) continue;
                    if (buff.config?.hideInUI == true) continue;
                    if (buff.config?.hideInWorldUI == true) continue;
                    list.Add(buff);
                }
                var count = list.Count;
                for (var i = 0; i < count; i ++)
                {
                    var iconModel = list[i]?.iconModel;
                    if (iconModel == null) continue;
                    var x = (i - (count - 1) / 2f) * .5f;
                    iconModel.transform.localPosition = iconModel.transform.localPosition.SetX(x);
                }
            }
        }

        /// <summary>
        /// ReEquip calls this after the vars are reset, so each buff adds its effect back onto
        /// fresh values.
        /// </summary>
        public void EquipBuffs()
        {
            for (var i = 0; i < _buffs?.Count; i ++)
            {
                _buffs[i]?.EquipToTarget();
            }
        }
        #endregion

        #region Apply Buff
        public virtual AgsAction<Buff> onApplyBuff { get { return (AgsAction<Buff>)this.GetOrCreateEvent<AgsAction<Buff>>(nameof(onApplyBuff)); } }
        public virtual ProcessValueEvent<ApplyBuffArgs> onProcessApplyBuff { get { return (ProcessValueEvent<ApplyBuffArgs>)this.GetOrCreateEvent<ProcessValueEvent<ApplyBuffArgs>>(nameof(onProcessApplyBuff)); } }

        /// <summary>
        /// Passed by value: onProcessApplyBuff returns a modified copy, which replaces the local
        /// args.
        /// </summary>
        public struct ApplyBuffArgs
        {
            public Character target;
            public Character applier;
            public string buffId;
            public double buffCount;
        }

        public void ApplyBuffs(GroupedStringList idList, Character target)
        {
            ApplyBuffs(idList, target, this);
        }
        public void ApplyBuffs(GroupedStringList idList, Character target, Character applier)
        {
            foreach (var e in idList?.EmptyIfNull() ?? new GroupedStringList())
            {
                ApplyBuff(target, applier, e.key, e.count);
            }
        }

        public virtual Buff ApplyBuff(Character target, string buffId, double count = 1)
        {
            return ApplyBuff(target, this, buffId, count);
        }
        public virtual Buff ApplyBuff(Character target, Character applier, string buffId, double count = 1)
        {
            return ApplyBuff(new ApplyBuffArgs
            {
                target = target,
                applier = applier,
                buffId = buffId,
                buffCount = count,
            });
        }
        /// <summary>
        /// A null or dead target returns null before any processing. The target is read before
        /// processing, so a processed target is ignored, while the processed id, count and applier
        /// drive the target's AddBuff. onApplyBuff fires on the calling character only if a buff
        /// came back.
        /// </summary>
        public virtual Buff ApplyBuff(ApplyBuffArgs args)
        {
            var target = args.target;
            if (target == null || target.isDied) return null;

            args = onProcessApplyBuff.Invoke(args);
            var buff = target.AddBuff(args.buffId, args.buffCount, args.applier);
            if (buff != null) onApplyBuff.Invoke(buff);
            return buff;
        }
        #endregion
    }
}
