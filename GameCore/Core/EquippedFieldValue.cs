/*
 * Holds one field modifier made of a replacement string, a grouped string list to concatenate, a
 * flat number and a percentage, and turns it into game state or UI text. EquipFrom merges several
 * modifiers into one, Multiply scales it and EquipTo writes the result into the VarDict variable
 * for a field id. The display methods render the value as rich text, and the field's
 * ConfigAccessor decides whether strings are config ids, whether numbers show as bool icons or
 * percents, and whether a positive number is colored good or bad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameCore
{
    public class EquippedFieldValue
    {
        public string stringValue;
        public GroupedStringList groupedStringListValue;
        public double? numberValue;
        public double? percentNumberValue;
        /// <summary>
        /// Always passed as allowPlusChar to AppendUINumber, and also used as allowColor by the
        /// overloads that take no color flag.
        /// </summary>
        public bool allowUIPlusChar;
        public void Multiply(double v)
        {
            // Lifted nullable multiplication keeps absent parts null, so only the parts that are
            // set scale; numberValue 5 with v 2 becomes 10.
            percentNumberValue = percentNumberValue * v;
            numberValue = numberValue * v;
            if (groupedStringListValue != null)
            {
                groupedStringListValue = GroupedStringList.Multiply(groupedStringListValue, v);
            }
        }
        /// <summary>
        /// Folds the percent into the flat number and clears it: number 20 and percent 50 give 20 +
        /// 20 * 0.5 = 30. Does nothing unless both are set.
        /// </summary>
        public void ApplyPercent() {
            if (!numberValue.HasValue || !percentNumberValue.HasValue) {
                return;
            }
            this.numberValue = numberValue + numberValue * (percentNumberValue / 100);
            percentNumberValue = default;
        }
        /// <summary>
        /// A string overwrites the variable, while a list is appended to the list already stored.
        /// </summary>
        public void EquipTo(VarDict varDict, string fieldId) {
            if (this.stringValue != null) {
                varDict.GetOrCreateVar(fieldId, default(string)).value = this.stringValue;
            } else if (this.groupedStringListValue != null) {
                var v = varDict.GetOrCreateVar(fieldId, default(GroupedStringList));
                v.value = GroupedStringList.ConcatElements(v.value, this.groupedStringListValue);
            }
            // The percent scales the variable's current value before this modifier's own number is
            // added: existing 10, percent 20 and number 5 give 12, then 17.
            if (this.percentNumberValue.HasValue) {
                var v = varDict.GetOrCreateVar(fieldId, 0d);
                v.value += v.value * this.percentNumberValue.Value * 0.01;
            }
            if (this.numberValue.HasValue) {
                var v = varDict.GetOrCreateVar(fieldId, 0d);
                v.value += this.numberValue.Value;
            }
        }
        /// <summary>
        /// Merges another modifier into this one. Numbers and percents add, so 10% plus 20% is 30%
        /// rather than compounding. A non-null incoming string wins, and lists are concatenated.
        /// </summary>
        public void EquipFrom(EquippedFieldValue v) {
            if (v.numberValue.HasValue) {
                Plus(ref numberValue, v.numberValue.Value);
            }
            if (v.percentNumberValue.HasValue) {
                Plus(ref percentNumberValue, v.percentNumberValue.Value);
            }
            if (v.stringValue != null) {
                this.stringValue = v.stringValue;
            }
            if (v.groupedStringListValue != null) {
                this.groupedStringListValue = GroupedStringList.ConcatElements(this.groupedStringListValue, v.groupedStringListValue);
            }
        }
        /// <summary>
        /// Overwrites the flat number, unlike AddNumber, which adds to it.
        /// </summary>
        public void SetFloat(double v) {
            var sr = this;
            sr.numberValue = v;
        }
        public void AddNumber(double v)
        {
            Plus(ref numberValue, v);
        }
        /// <summary>
        /// Starts an unset field at 0 so the addition produces a value; plain lifted addition would
        /// leave null + 3 as null.
        /// </summary>
        static void Plus(ref double? field, double v)
        {
            var d = field.GetValueOrDefault();
            if (!field.HasValue) {
                d = 0;
                field = d;
            }
            field = field + v;
        }
        public string GetDisplayStringValue(ConfigAccessor fieldConfig)
        {
            // For object-id fields, stringValue is a config id that is resolved to a display name.
            // Otherwise it is shown as it is.
            if (!fieldConfig.fieldTypeIsObjId)
                return stringValue;
            var valueCfg = stringValue.GetConfig();
            return GetValueDisplayStringValue(valueCfg);
        }
        public GroupedStringList GetDisplayStringListValue(ConfigAccessor fieldConfig)
        {
            // A null fieldConfig counts as not an object-id field, and the list is returned
            // unchanged.
            if (fieldConfig?.fieldTypeIsObjId != true) {
                return groupedStringListValue;
            }
            return groupedStringListValue
            ?.Select(x => {
                var valueCfg = x.key.GetConfig();
                var s = GetValueDisplayStringValue(valueCfg);
                // Entries whose config is locked are shown as "???" so that their name stays
                // hidden; counts are kept.
                if (valueCfg?.isUnlocked == false) {
                    s = "???";
                }
                return new GroupedStringList.Group() { key = s, count = x.count };
            })
            .ToArray();
        }

        /// <summary>
        /// Picks the text by config type. Field configs give their display name, rarity configs
        /// give their display name followed by a localized suffix, and anything else gives icon
        /// rich text plus the name. A null config yields null.
        /// </summary>
        string GetValueDisplayStringValue(ConfigAccessor valueCfg) {
            if (valueCfg?.IsType(ConfigIds.type_Field) == true) {
                return valueCfg?.finalDisplayName;
            } else if (valueCfg?.IsType(ConfigIds.type_Rarity) == true) {
                return valueCfg?.finalDisplayName + "道具".Localize();
            } else {
                return valueCfg?.iconRichTextAndDisplayName;
            }
        }
        
        public string GetDisplayStringListValueString(ConfigAccessor fieldConfig) {
            return GetDisplayStringListValue(fieldConfig)
            ?.Select(x => {
                string s = x.key;
                // Negative fields paint every entry red.
                if (fieldConfig?.fieldIsNegative == true) {
                    s = s.AddRichTagColor(ThemeColors.red);
                }
                // The "xN" suffix needs a count other than 1 and a config that explicitly returns
                // false; a null config fails the == false test, so it hides counts.
                if (x.count != 1 && fieldConfig?.disallowShowListItemCountInUI == false) {
                    return s + "x" + Util.FormatCount(x.count);
                }
                return s;
            })
            .JoinStrings(",");
        }

        /// <summary>
        /// Uses a different order from AppendUIString (percent, string, list, number), and the list
        /// part shows counts only.
        /// </summary>
        public void AppendUIOperationUIText(StringBuilder sb, ConfigAccessor fieldConfig, bool allowColor)
        {
            if (percentNumberValue.HasValue) {
                AppendUINumber(sb, percentNumberValue.Value, allowUIPlusChar, allowColor, fieldConfig: fieldConfig);
                sb.Append("%");
            }
            if (this.stringValue != null) {
                sb.Append(GetDisplayStringValue(fieldConfig));
            }
            if (groupedStringListValue != null) {
                sb.Append(getDisplayStringListValueString(fieldConfig));
            }
            if (this.numberValue.HasValue)
            {
                AppendUINumber(sb, numberValue.Value, allowUIPlusChar, allowColor, fieldConfig: fieldConfig);
            }
        }

        /// <summary>
        /// Lists only the group counts, not their names: groups with counts 2 and 3 give "2,3".
        /// </summary>
        string getDisplayStringListValueString(ConfigAccessor fieldConfig) {
            return GetDisplayStringListValue(fieldConfig)
            ?.Select(x => Util.FormatCount(x.count))
            .JoinStrings(",");
        }

        public string GetUIString(ConfigAccessor fieldConfig)
        {
            StringBuilder sb = new StringBuilder();
            AppendUIString(sb, this.allowUIPlusChar, fieldConfig);
            return sb.ToString();
        }

        public string GetUIString(bool allowColor, ConfigAccessor fieldConfig)
        {
            StringBuilder sb = new StringBuilder();
            AppendUIString(sb, allowColor, fieldConfig);
            return sb.ToString();
        }

        public void AppendUIString(StringBuilder sb, ConfigAccessor fieldConfig)
        {
            AppendUIString(sb, this.allowUIPlusChar, fieldConfig);
        }

        /// <summary>
        /// Order is string, list, number, percent. For example, number 5 and percent 10 with the
        /// plus sign allowed render as "+5+10%", with color tags.
        /// </summary>
        public void AppendUIString(StringBuilder sb, bool allowColor, ConfigAccessor fieldConfig)
        {
            if (this.stringValue != null)
            {
                sb.Append(GetDisplayStringValue(fieldConfig));
            }
            if (groupedStringListValue != null)
            {
                sb.Append(GetDisplayStringListValueString(fieldConfig));
            }
            if (this.numberValue.HasValue)
            {
                AppendUINumber(sb, numberValue.Value, allowUIPlusChar, allowColor, fieldConfig: fieldConfig);
            }
            if (percentNumberValue.HasValue) {
                AppendUINumber(sb, percentNumberValue.Value, allowUIPlusChar, allowColor, fieldConfig: fieldConfig);
                sb.Append("%");
            }
        }
        /// <summary>
        /// Overload with coloring always enabled.
        /// </summary>
        public static void AppendUINumber(StringBuilder sb, double v, bool allowPlusChar, ConfigAccessor fieldConfig, bool? showAsPercent = default) {
            AppendUINumber(sb, v, allowPlusChar, true, fieldConfig, showAsPercent);
        }
        public static void AppendUINumber(StringBuilder sb, double v, bool allowPlusChar, bool allowColor, ConfigAccessor fieldConfig, bool? showAsPercent = default) {
            // Bool fields show a checkmark sprite for a positive value and a cross otherwise, with
            // no number or percent.
            if (fieldConfig?.fieldTypeIsBool == true) {

                if (v > 0) {
                    sb.Append("ui_toggleCheckmark".AddRichTagSpriteName());
                } else {
                    sb.Append("ui_toggleCrossmark".AddRichTagSpriteName());
                }
                return;
            }
            // When showAsPercent is null, it takes the config's fieldShowAsPercent and stores it
            // back into the parameter so the trailing "%" check agrees. For example, 0.25 becomes
            // 25 and renders as "+25%".
            if (showAsPercent ?? (showAsPercent = fieldConfig?.fieldShowAsPercent) == true) {
                v *= 100;
            }
            var positive = v >= 0d;
            // For negative fields a rise is bad, so the sign that maps to green is flipped. Zero,
            // or coloring turned off, gives white.
            if (fieldConfig?.fieldIsNegative == true) {
                positive = !positive;
            }
            var color = (v == 0 || !allowColor) ? ThemeColors.white : (positive ? ThemeColors.green : ThemeColors.red);
            if (v >= 0) {
                if (allowPlusChar) {
                    sb.Append("+");
                }
                var s = Util.FormatCount(v);
                // Non-negative numbers get color only if the plus sign is allowed or the field
                // disallows changing its value. Negative numbers get color whenever allowColor is
                // set.
                if ((allowPlusChar || fieldConfig?.disallowChangeValue == true) && allowColor) {
                    s = s.AddRichTagColor(color);
                }
                sb.Append(s);
            } else {
                // The minus sign stays outside the color tag, and only the magnitude is formatted
                // and colored.
                sb.Append("-");
                var s = Util.FormatCount(Math.Abs(v));
                if (allowColor) {
                    s = s.AddRichTagColor(color);
                }
                sb.Append(s);
            }
            if (showAsPercent == true) {
                sb.Append("%");
            }
        }
        /// <summary>
        /// Copies every field; the list goes through GroupedStringList.Clone and the others are
        /// assigned directly.
        /// </summary>
        public EquippedFieldValue Clone() {
            return new EquippedFieldValue() {
                stringValue = this.stringValue,
                groupedStringListValue = this.groupedStringListValue?.Clone(),
                numberValue = this.numberValue,
                percentNumberValue = this.percentNumberValue,
                allowUIPlusChar = this.allowUIPlusChar
            };
        }
    }
}
