using System.Collections.Generic;
using System.Linq;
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

        public double talentLevel => GetTalentLevel(talentData);

        double GetTalentLevel(TalentData data) => data?.itemIdToLevelDict.TryGetValue(id) ?? 0;

        public int upgradeTalentCost => config?.upgradeTalentCost ?? 1;

        public bool isTalentLearnedFully => talentLevel >= maxTalentLevel;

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

        /// <summary>
        /// 天赋升一级，天赋树上还没学的前置天赋一并学习，花费天赋点
        /// </summary>
        public bool LearnTalentTraverse(TalentData data, out string msg)
        {
            msg = null;
            if (data == null) return false;
            if (GetTalentLevel(data) >= maxTalentLevel)
            {
                msg = "已经学满了".Localize();
                return false;
            }
            var toLearn = new List<Item> { this };
            for (var p = talentParent; p != null; p = p.talentParent)
            {
                if (p.GetTalentLevel(data) < 1) toLearn.Add(p);
            }
            if (toLearn.Any(x => !x.isUnlocked))
            {
                msg = "尚未解锁".Localize();
                return false;
            }
            var cost = toLearn.Sum(x => x.upgradeTalentCost);
            if (data.talentPoint < cost)
            {
                msg = "灵识不足".Localize();
                return false;
            }
            data.talentPoint -= cost;
            foreach (var x in toLearn)
            {
                data.itemIdToLevelDict[x.id] = x.GetTalentLevel(data) + 1;
                x.RefreshEfficiencyForTalent();
            }
            return true;
        }

        /// <summary>
        /// 重置天赋和天赋树上依赖它的天赋，退还花费的天赋点
        /// </summary>
        public void RefundTalentTraverse(TalentData data)
        {
            if (data == null) return;
            var toRefund = ownerInventory?.GetSlots().Select(x => x.item)
                .Where(x => x != null && (x == this || x.IsTalentDescendantOf(this))).ToList() ?? new List<Item> { this };
            foreach (var x in toRefund)
            {
                var level = x.GetTalentLevel(data);
                if (level <= 0) continue;
                data.talentPoint += (int)(level * x.upgradeTalentCost);
                data.itemIdToLevelDict.Remove(x.id);
                x.RefreshEfficiencyForTalent();
            }
        }

        bool IsTalentDescendantOf(Item ancestor)
        {
            for (var p = talentParent; p != null; p = p.talentParent)
            {
                if (p == ancestor) return true;
            }
            return false;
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
