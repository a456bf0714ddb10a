/*
 * Builds named audio ids from the names of static fields. Each field initializer calls Get, which
 * takes the field's name as a base id and may expand it into numbered variants. Get records the
 * resulting array in its class's registry and returns an AudioId. AudioId wraps an array of ids
 * and converts to and from strings and arrays. Music and sound effects keep separate registries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GameCore
{
    public static class MusicIds
    {
        private static Dictionary<string, AudioId> _all;

        /// <summary>
        /// Lazy creation means the dictionary exists by the time the first field initializer calls
        /// Get, whatever the declaration order.
        /// </summary>
        public static Dictionary<string, AudioId> all => _all ??= new Dictionary<string, AudioId>();

        /// <summary>
        /// With CallerMemberName, a field initializer passes its own field name. For example, boss
        /// = Get(2) yields "boss0" and "boss1", while title = Get() keeps the bare "title".
        /// </summary>
        private static AudioId Get(int variantCount = 1, [CallerMemberName] string id = null)
        {
            var ids = variantCount > 1
                ? Enumerable.Range(0, variantCount).Select(x => $"{id}{x}").ToArray()
                : new[] { id };
            // The registry is keyed by base name, so a repeated name overwrites the earlier entry.
            // The array converts to AudioId through the implicit string[] operator.
            all[id] = ids;
            return new AudioId(ids);
        }
        public static AudioId title = Get();

        public static AudioId shop = Get();

        public static AudioId boss = Get(2);

        public static AudioId failed = Get();
        public static AudioId win = Get();
        public static AudioId rest1 = Get();
    }

    /// <summary>
    /// Holds one or more interchangeable ids, and a default instance has null ids.
    /// </summary>
    public struct AudioId
    {
        public string[] ids;

        public bool IsNullOrEmpty() => ids.IsNullOrEmpty();

        /// <summary>
        /// One string can carry several ids separated by semicolons, so "a;b" becomes ["a","b"],
        /// and a null string gives null ids.
        /// </summary>
        public AudioId(string id) : this(id?.Split(";"))
        {
        }

        public AudioId(string[] ids)
        {
            this.ids = ids;
        }

        public static implicit operator AudioId(string id)
        {
            return new AudioId(id);
        }

        public static implicit operator AudioId(string[] ids)
        {
            return new AudioId(ids);
        }

        public static implicit operator string(AudioId id)
        {
            // Gives back a single element chosen by GetRandomElement rather than the whole set,
            // and null ids give null.
            return id.ids?.GetRandomElement();
        }

        public static implicit operator string[](AudioId id)
        {
            return id.ids;
        }

        public override string ToString()
        {
            // Joins with the same semicolon the string constructor splits on, so the output can be
            // turned back into the same ids.
            return ids?.JoinStrings(";");
        }
    }

    /// <summary>
    /// Works like MusicIds but keeps its own registry, so sound and music names never share a
    /// dictionary.
    /// </summary>
    public class SoundIds
    {
        private static Dictionary<string, AudioId> _all;

        public static Dictionary<string, AudioId> all => _all ??= new Dictionary<string, AudioId>();

        private static AudioId Get(int variantCount = 1, [CallerMemberName] string id = null)
        {
            var ids = variantCount > 1
                ? Enumerable.Range(0, variantCount).Select(x => $"{id}{x}").ToArray()
                : new[] { id };
            all[id] = ids;
            return new AudioId(ids);
        }

        #region 效果

        /// <summary>
        /// kill expands to kill0 through kill5, while a count of 1, as for miss, keeps the bare
        /// name with no suffix.
        /// </summary>
        public static AudioId kill = Get(6);
        public static AudioId miss = Get();
        public static AudioId dash = Get();
        public static AudioId criticalHit = Get();
        public static AudioId heal = Get(2);
        public static AudioId mp = Get();
        public static AudioId attackSpeedBuff = Get();
        public static AudioId heartbeat = Get();
        public static AudioId holyLightTrigger = Get();
        public static AudioId fullRating = Get();

        #endregion

        #region env

        /// <summary>
        /// Expands to footstep0 through footstep9.
        /// </summary>
        public static AudioId footstep = Get(10);

        #endregion

        #region 战斗

        public static AudioId attack_knife = Get(2);
        public static AudioId attack_magicArrow = Get(3);
        public static AudioId attack_lightningSmall = Get(4);
        public static AudioId attack_lightningBig = Get(5);
        public static AudioId attack_fireArrow = Get();
        public static AudioId attack_axe = Get(2);
        public static AudioId attack_bow = Get(6);
        public static AudioId attack_crossbow = Get(5);

        public static AudioId hit = Get();
        public static AudioId pickup = Get(2);

        public static AudioId explosion_medium = Get();
        public static AudioId explosion_small = Get();
        public static AudioId explosion_large = Get();

        public static AudioId forge = Get();
        public static AudioId spawnShop = Get();
        public static AudioId warp = Get();
        public static AudioId land = Get();
        public static AudioId objectDrop = Get();
        public static AudioId typing = Get();
        public static AudioId rewardItem = Get();
        public static AudioId teleport = Get();
        public static AudioId useItem = Get();
        public static AudioId progressBarGrowing = Get();
        public static AudioId clank = Get();
        public static AudioId shield = Get();
        public static AudioId upgradeStar = Get();
        public static AudioId holyLight = Get();
        public static AudioId holyLightBegin = Get();


        #endregion

        #region 货物

        /// <summary>
        /// Expands to supplyBoxTakeDamage0 through supplyBoxTakeDamage2.
        /// </summary>
        public static AudioId supplyBoxTakeDamage = Get(3);

        #endregion

        #region 菜单界面

        public static AudioId pageTurn = Get(5);
        public static AudioId talentUpgrade = Get();
        public static AudioId talentDowngrade = Get();
        public static AudioId uiShopOpen = Get();
        public static AudioId uiShopBuy = Get();
        public static AudioId uiShopSell = Get(2);
        public static AudioId uiInventorySwapItem = Get();
        public static AudioId uiMessageStrip = Get();
        public static AudioId uiErrorMessage = Get();
        public static AudioId uiClick = Get();
        public static AudioId uiSelect = Get();
        public static AudioId uiWindowOpen = Get();
        public static AudioId uiWindowClose = Get();
        public static AudioId uiStartGame = Get();
        public static AudioId uiBattleEndStatOpen = Get();
        public static AudioId uiBattleEndStatRate = Get();
        public static AudioId uiBattleEndStatReward = Get();
        public static AudioId uiBattleEndStatScoreShow = Get(2);
        /// <summary>
        /// Expands to uiBattleEndStatNewRecord0 through uiBattleEndStatNewRecord2.
        /// </summary>
        public static AudioId uiBattleEndStatNewRecord = Get(3);

        #endregion
    }
}
