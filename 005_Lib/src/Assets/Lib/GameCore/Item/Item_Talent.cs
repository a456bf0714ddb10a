using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Talent

        public TalentData talentData { get; private set; }

        public bool isTalent => talentData != null;

        /// <summary>
        /// 天赋树上的坐标
        /// </summary>
        public Vector3? talentCoord { get; private set; }

        public Item talentParent { get; private set; }

        public int maxTalentLevel => config?.maxTalentLevel ?? 0;

        public double talentLevel => talentData?.itemIdToLevelDict.TryGetValue(id) ?? 0;

        public void SetAsTalent(TalentData data, Vector3 coord, Item parent)
        {
            talentData = data;
            talentCoord = coord;
            talentParent = parent;
            RefreshEfficiencyForTalent();
        }

        /// <summary>
        /// 天赋的字段按等级生效
        /// </summary>
        public void RefreshEfficiencyForTalent()
        {
            if (!isTalent || maxTalentLevel <= 0) return;
            efficiency = (float)talentLevel;
            equipInfo = null;
        }

        public bool IsSelectable() => isTalent && maxTalentLevel > 0;

        /// <summary>
        /// 已解锁且至少升了一级的天赋才能选用
        /// </summary>
        public bool CanSelectTalent(out string reason)
        {
            reason = null;
            if (!isUnlocked)
            {
                reason = "尚未解锁".Localize();
                return false;
            }
            if (maxTalentLevel > 0 && talentLevel < 1)
            {
                reason = "尚未学习".Localize();
                return false;
            }
            return true;
        }

        #endregion
    }
}
