/*
 * Runs armor as a refillable pool: the armor var holds the maximum, and the current amount is the
 * armor item count. When a battle starts the item is filled to the var's value, and when it ends
 * the item is removed; both steps happen only if the character has the var. In between, the
 * onProcessTakeDamage hook absorbs incoming damage from the item first, and any buff change whose
 * id is the armor item redraws the bar.
 */
using System;
using UnityEngine;

namespace GameCore
{
    partial class Character
    {
        #region Armor
        [HideInInspector]
        public Var<double> armor { get { return GetOrCreateVarNumber(ConfigIds.field_armor); } }
        [HideInInspector]
        public double currentArmor
        {
            get { return GetItemCount(ConfigIds.item_armor); }
        }

        void InitArmor()
        {
            onBuffChanged.AddListener(buff =>
            {
                if (buff?.id == ConfigIds.item_armor) SpawnArmorBarEffect();
            });
            onProcessTakeDamage.AddListener(ProcessTakeDamageWithArmor);
            onBattleStart.AddListener(() =>
            {
                if (HasVar(ConfigIds.field_armor)) SetItemCount(ConfigIds.item_armor, armor);
            });
            onBattleEnd.AddListener(() =>
            {
                if (HasVar(ConfigIds.field_armor)) RemoveItem(ConfigIds.item_armor, GetItemCount(ConfigIds.item_armor));
            });
        }

        /// <summary>
        /// Damage that is zero or negative, or flagged to ignore defense, passes through untouched.
        /// Otherwise up to the current armor is absorbed. For example, armor 5 and damage 8 lets 3
        /// through and leaves 0 armor; armor 10 and damage 4 lets 0 through and leaves 6. Sound and
        /// icon play only when something was absorbed.
        /// </summary>
        DamageInfo ProcessTakeDamageWithArmor(DamageInfo dmgInfo)
        {
            if (dmgInfo.damage <= 0) return dmgInfo;
            if (dmgInfo.ignoreDefense) return dmgInfo;
            var absorbed = Math.Min(GetItemCount(ConfigIds.item_armor), dmgInfo.damage);
            if (absorbed <= 0) return dmgInfo;
            dmgInfo.damage -= absorbed;
            RemoveItem(ConfigIds.item_armor, absorbed);
            Util.PlaySoundWithRandomPitch(SoundIds.shield);
            AddBuffEffect.Spawn(Util.GetConfig(ConfigIds.item_armor)?.icon, transform);
            return dmgInfo;
        }

        /// <summary>
        /// The HP bar is refreshed first. The armor bar is then drawn from current versus maximum
        /// armor, with its background hidden.
        /// </summary>
        public void SpawnArmorBarEffect()
        {
            SpawnHpBarEffect();
            var bar = BarEffect.UpdateOrSpawn(transform, currentArmor, armor, new Vector3(0, 1.5f, -0.0305f), ThemeColors.armor, isPlayerTeam ? 120 : 5);
            bar?.bg?.SetActive(false);
        }
        #endregion
    }
}
