using System;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Names & Icons

        public Func<string> displayNameOverrider;

        public string displayName => displayNameOverrider?.Invoke() ?? config?.finalDisplayName ?? id;

        public string iconId => config?.finalIconId;

        public Sprite icon => config?.icon;

        public Sprite iconOrModelSprite => config?.iconOrModelSprite;

        public Transform model => config?.model;

        public string iconRichText => iconId?.AddRichTagSpriteName();

        public string iconRichTextAndDisplayName => iconRichText + displayName;

        /// <summary>
        /// 有图标时只显示图标，没有图片时加上名字
        /// </summary>
        public string iconRichTextAndDisplayNameIfNoImage =>
            config?.isNoImageIcon == true || config?.isUnknownIcon == true ? iconRichTextAndDisplayName : iconRichText;

        public string iconRichTextAndDisplayNameWithAffix => iconRichText + GetUIName(false);

        public string iconAndStarRichText => iconRichText + starIconRichText;

        public string iconAndStarRichTextAndDisplayName => iconAndStarRichText + displayName;

        /// <summary>
        /// UI中的名字，非简短时带上词缀
        /// </summary>
        public string GetUIName(bool isShort)
        {
            if (isShort || _affixes == null || _affixes.Count == 0) return displayName;
            return _affixes.Select(x => x.displayName).JoinStrings("") + displayName;
        }

        public string GetTypeUIString(bool allowColor)
        {
            var typeName = config?.inheritConfig?.finalDisplayName;
            if (typeName == null || !allowColor) return typeName;
            return typeName.AddRichTagColor(config.typeColor);
        }

        #endregion

        #region Descriptions

        public Func<string> getDecoratedDescriptionOverrider;

        public string GetDecoratedDescription()
        {
            if (getDecoratedDescriptionOverrider != null) return getDecoratedDescriptionOverrider();
            var description = config?.localizedDescription;
            if (description.IsNullOrEmpty()) return null;
            return Util.FormatCommandString(description, config, null, null, ownerInventory, this);
        }

        public string GetMistyDescription()
        {
            if (!isUnlocked)
            {
                return config?.isUnlockInReleaseVersion == true ? "正式版中解锁".Localize() : "尚未解锁".Localize();
            }
            return "尚未发现".Localize();
        }

        /// <summary>
        /// 作为字段或字段值的弹出说明：名字和代入了字段值的描述
        /// </summary>
        public string GetDetailPopupUIString(Item target, Item selfItem, bool enabled, EquippedField field = null)
        {
            var title = iconRichTextAndDisplayName;
            if (!enabled) title = title.AddRichTagColorGrey();
            var description = config?.localizedDescription;
            if (description.IsNotNullOrEmpty())
            {
                var owner = selfItem ?? target;
                description = Util.FormatCommandString(description, config, field?.GetValueUIText(), field, owner?.ownerInventory, owner);
            }
            return new[] { title, description }.JoinStringsIgnoreNullOrEmpty("\n");
        }

        public string GetDetailPopupUIString(Item target, bool enabled, EquippedField field) =>
            GetDetailPopupUIString(target, null, enabled, field);

        #endregion

        #region Brightness

        /// <summary>
        /// 主栏中没有接到根的道具在UI中变暗
        /// </summary>
        public bool canBrightInUI => ownerInventory == null || coord.z != Inventory.mainDepth || isEffective;

        public float GetUIIconBrightness() => isTalent && maxTalentLevel > 0 && talentLevel < 1 ? 0.5f : 1f;

        #endregion
    }
}
