/*
 * Links a character to the sub-characters it spawns, with the spawner as their master.
 * CreateSubCharacter spawns through the stage, sets master and layer, and keeps the sub in
 * subCharacterList until it is destroyed; for a player-character master it also turns the sub into
 * a friendly AI that shares the master's items. Master-aware properties let subs use the master's
 * team and enemy masks, and the list order feeds indexInMasterSubCharacterList, which target
 * selection uses.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    partial class Character
    {
        #region Master
        public Character master { get; private set; }
        public Character masterOrSelf { get { return master ?? this; } }
        /// <summary>
        /// Sub-characters search for and shoot at their master's enemies.
        /// </summary>
        public LayerMask masterOrSelfEnemyLayerMask
        {
            get { return master != null ? master.enemyLayerMask : enemyLayerMask; }
        }
        public LayerMask masterOrSelfTeamLayerMask
        {
            get { return master != null ? master.teamLayerMask : teamLayerMask; }
        }
        #endregion

        #region Sub-Character
        void InitSubCharacters()
        {

        }
        #region Getter
        public int masterSubCharacterCount
        {
            get { return master ? master.subCharacterCount : 0; }
        }
        /// <summary>
        /// Cached index, checked against the list on each read and recomputed with IndexOf when the
        /// entry moved; -1 without a master or when not listed.
        /// </summary>
        public int indexInMasterSubCharacterList
        {
            get { return GetIndexInMasterSubCharacterList(ref _indexInMasterSubCharacterList); }
        }
        int _indexInMasterSubCharacterList = -1;
        int GetIndexInMasterSubCharacterList(ref int cache)
        {
            if (master == null) return -1;
            if (cache != -1 && master.subCharacterList?.Elem(cache) == this) return cache;
            cache = master.subCharacterList?.IndexOf(this) ?? -1;
            return cache;
        }
        #endregion

        #region Destroy sub-characters
        public void DestroySubCharacters()
        {
            // Iterates a copy because the onDestroy listener added at creation removes each sub
            // from subCharacterList.
            subCharacterList?.ToArray()?.Foreach(s => s.DestroySelf());
        }
        #endregion
        #region Create sub-character
        [ShowInInspector]
        public List<Character> subCharacterList { get; set; }
        [HideInInspector]
        public List<Character> subCharacterListOrNew
        {
            get { return subCharacterList ?? (subCharacterList = new List<Character>()); }
        }
        public int subCharacterCount { get { return subCharacterListOrNew?.Count ?? 0; } }
        /// <summary>
        /// Places each copy on a circle of radius randomRadius, or colliderRadius, around pos: the
        /// random direction is flattened and normalized, so spawns sit on the circle's edge rather
        /// than inside it.
        /// </summary>
        public void CreateSubCharacters(GroupedStringList list, Vector3? pos = null, float? randomRadius = null, bool withEffect = true, System.Action<Character> init = null)
        {
            foreach (var e in list)
            {
                for (var i = 0; i < e.count; i++)
                {
                    CreateSubCharacter(e.key, (pos ?? position) + (randomRadius ?? colliderRadius) * Random.insideUnitSphere.SetY(0).normalized, withEffect, init);
                }
            }
        }
        /// <summary>
        /// isEnemyOfPlayer: 子角色的阵营 (敌人在 Monster 层, 否则在 Player 层)
        /// </summary>
        public void CreateSubCharacters(GroupedStringList list, bool isEnemyOfPlayer, System.Action<Character> onCreate)
        {
            // The sub first takes the master's layer and is moved to Monster or Player only when
            // its side differs.
            CreateSubCharacters(list, init: r =>
            {
                if (r.isEnemyOfPlayer != isEnemyOfPlayer)
                    r.layer = isEnemyOfPlayer ? GameLayer.Monster.index : GameLayer.Player.index;
                onCreate?.Invoke(r);
            });
        }
        public Character CreateSubCharacter(string id, bool withEffect = true, System.Action<Character> init = null)
        {
            return CreateSubCharacter(id, position + colliderRadius * Random.insideUnitSphere.SetY(0).normalized, withEffect, init);
        }
        public AgsAction<Character> onCreatedSubCharacter { get { return (AgsAction<Character>)this.GetOrCreateEvent<AgsAction<Character>>(nameof(onCreatedSubCharacter)); } }
        public AgsAction<Character> onSubCharacterCreatedByMaster { get { return (AgsAction<Character>)this.GetOrCreateEvent<AgsAction<Character>>(nameof(onSubCharacterCreatedByMaster)); } }
        public InjectEvent<string, Vector3> onInjectCreateSubCharacter { get { return (InjectEvent<string, Vector3>)this.GetOrCreateEvent<InjectEvent<string, Vector3>>(nameof(onInjectCreateSubCharacter)); } }

        /// <summary>
        /// Buff-system items other than money; such items stay on a player's sub while everything
        /// else is routed to the master.
        /// </summary>
        internal static bool IsAddItemViaBuff(ConfigAccessor itemCfg)
        {
            if (itemCfg?.isUseBuffSystem == true) return itemCfg?.id != ConfigIds.item_moneyItem;
            return false;
        }

        /// <summary>
        /// onInjectCreateSubCharacter can veto the spawn, and then null is returned.
        /// </summary>
        public Character CreateSubCharacter(string id, Vector3 pos, bool withEffect = true, System.Action<Character> init = null)
        {
            if (onInjectCreateSubCharacter?.Invoke(id, pos) == true) return null;
            return CreateSubCharacterUninjected(id, pos, withEffect, init);
        }
        Character CreateSubCharacterUninjected(string id, Vector3 pos, bool withEffect, System.Action<Character> init)
        {
            // Returns null when there is no stage.
            return Util.stage?.CreateEntity<Character>(id, pos, withEffect, r =>
            {
                r.master = this;
                r.layer = layer;
                // Player subs get the friend effect and a collision damage trigger, ignore the
                // Player layer in collisions and lose their nav agent.
                if (isPlayerCharacter)
                {
                    r.model.AddEffect_friend();
                    r.SetEnableCollisionDamageTrigger(true);
                    // Only reads rbOrCreate; the string is discarded.
                    r.rbOrCreate.ToString();
                    r.coOrCreate.excludeLayers = GameLayer.Player;
                    Destroy(r.navAgent);
                    // These hooks always return true, so the sub's own inventory never handles
                    // items: counts, adds and removals of non-buff items, money included, go to
                    // the master.
                    r.injectGetItemCount += (ConfigAccessor itemCfg, out double resultCount) =>
                    {
                        if (IsAddItemViaBuff(itemCfg))
                        {
                            resultCount = r.GetBuffCount(itemCfg?.id);
                        }
                        else
                        {
                            resultCount = r.master.GetItemCount(itemCfg);
                        }
                        return true;
                    };
                    r.injectAddItem += (ConfigAccessor itemCfg, double count, bool checkOnly, out bool added) =>
                    {
                        if (IsAddItemViaBuff(itemCfg))
                        {
                            added = r.AddBuff(itemCfg?.id, count);
                        }
                        else
                        {
                            if (checkOnly) added = r.master.CheckAddItem(itemCfg, count, out _);
                            else added = r.master.AddItem(itemCfg, count);
                        }
                        return true;
                    };
                    r.injectRemoveItem += (ConfigAccessor itemCfg, double count, out bool removed) =>
                    {
                        if (IsAddItemViaBuff(itemCfg)) removed = r.RemoveBuff(itemCfg?.id, count);
                        else removed = r.master.RemoveItem(itemCfg, count);
                        return true;
                    };
                    r.enableUpdate = true;
                    r.shadowCookieRadius = 1;
                    r.allowNavAgent = false;
                    r.TryCreateStateMachine();
                    r.InitAI(false);
                    // AI transitions are checked with interval 0, and the sub heals to full at
                    // each battle start.
                    r.aiStateMachine?.SetAllCheckTransitionInterval(0);
                    r.onBattleStart.AddListener(() => r.IncreaseHp(r.maxHp));
                }
                // Every sub, player-owned or not, is listed and removed again on destroy. init
                // runs before the creation events so their listeners see the configured sub.
                subCharacterListOrNew.Add(r);
                r.onDestroy?.AddListener(() =>
                {
                    subCharacterList?.Remove(r);
                });
                init?.Invoke(r);
                onCreatedSubCharacter?.Invoke(r);
                r.onSubCharacterCreatedByMaster?.Invoke(this);
            });
        }
        #endregion
        #endregion

        #region Visuals
        public override UnityEngine.Coroutine PlayFallAnimation(float height = 10, float duration = 1, System.Action onEnd = null)
        {
            // Subs fall along with the master; only the master's fall gets onEnd.
            subCharacterListOrNew?.Foreach(x => x.PlayFallAnimation(height, duration));
            return base.PlayFallAnimation(height, duration, onEnd);
        }
        #endregion
    }
}
