using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Character
    {
        #region Ability
        public bool isDead => isDied;

        public bool TryDie()
        {
            if (isDied) return false;
            Die();
            return true;
        }

        public void DecreaseHp(double v, bool hideEffect, ICharacter applier)
        {
            DecreaseHp(new DamageInfo { damage = v, hideEffect = hideEffect, attacker = applier as Character, target = this });
        }

        /// <summary>
        /// 场上同种角色的数量
        /// </summary>
        public int currentStack => Entity.idToEntitiesDict.TryGetValue(id, out var set) ? Math.Max(1, set.Count) : 1;

        /// <summary>
        /// 单机游戏，没有联机的客户端
        /// </summary>
        public bool isClientMaster => false;

        public bool attackPerformFinished => !isInAttackPerformState;

        public LayerMask hitMask => enemyLayerMask;

        public Collider collider => co;

        public Character skill_namelessMainWeapon => weapon ?? this;

        public AgsAction<Character> onSpawnSubCharacter => onCreatedSubCharacter;

        public Character SpawnAndSetDamageSubCharacter(string id)
        {
            return CreateSubCharacter(id, true, c => c.atk.value = atk.value);
        }

        public void DropItems(IEnumerable<Item> items)
        {
            items?.Where(x => x != null).Foreach(x => Util.DropItem(x, 1, position));
        }

        public BarEffect hpBar => hpBarEffect;

        /// <summary>
        /// 角色身上的灯光（由字段脚本创建和管理）
        /// </summary>
        public List<Light2D> selfLights { get; } = new List<Light2D>();

        /// <summary>
        /// 角色的额外数据：字符串变量
        /// </summary>
        public (Dictionary<string, string> extraStrs, string id) unitData =>
            (varDict.GetAll().Where(x => x.Value is Var<string>).ToDictionary(x => x.Key, x => ((Var<string>)x.Value).value), id);

        public Color collectionColor => config?.typeColor ?? Color.white;

        public void OnGetOutFinalizeBanAbilityArgs(Func<AttackArgs, AttackArgs> func)
        {
            onProcessAttack.AddListener(func);
        }

        public void OnAfterUltimateAbility(Func<AttackArgs, AttackArgs> func)
        {
            onAttackPerform.AddListener(() => func(currentAttackArgsOrNew));
        }

        public void OnPostAwakeReal(Action action)
        {
            onInit.AddListener(action);
        }

        public void OnBossAtkGrow(Action action)
        {
            atk.onChanged.AddListener((v, prev) =>
            {
                if (IsInPool(ConfigIds.type_Boss) && v > prev) action();
            });
        }
        #endregion
    }
}
