/*
 * Holds what the UI shows for one equipped field row. Unset values fall back to the field's
 * config: the icon, the order and the detail text. The detail text is built from three sections:
 * the field's own popup text, the popups of the configs it refers to, and its operation texts.
 * Empty sections are dropped and the rest are joined by newlines.
 */
using System;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class ItemEquippedFieldUIInfo
    {
        public string fieldText;
        public string valueUIText;
        public EquippedField field;
        public Item target;
        public Item selfItem;
        string _iconId;
        public float indent;
        Func<string> _getDetailText;
        float? _order;
        public bool enabled = true;
        public EquippedFieldGroup equipInfo => this.field?.parentGroup;
        public string iconId
        {
            // Cached on first read. If the config has no icon, it is looked up again on each read.
            get => _iconId ??= this.field?.fieldConfig?.finalIconId;
            set => _iconId = value;
        }

        public Func<string> getDetailText
        {
            get => _getDetailText ??= GetDetailText;
            set => _getDetailText = value;
        }

        public float order
        {
            // An explicit value wins, then the field's `orderInUI`, then 0.
            get => _order ?? this.field?.orderInUI ?? 0;
            set => _order = value;
        }

        [NotNull] public string finalFieldText => GetFinalFieldText();

        string GetFinalFieldText()
        {
            var t = fieldText ?? field?.GetUIText();
            // The icon sprite tag goes before the text, and the text is wrapped in an indent tag
            // only when `indent` is positive.
            t = iconId.AddRichTagSpriteName() + t;
            if (indent > 0)
                t = $"<indent={indent}>{t}</indent>";
            return t;
        }

        string GetDetailText()
        {
            if (field == null)
                return null;
            var fieldConfig = field.fieldConfig;
            var genericItem = Item.Create(field.fieldId);
            var sb = new StringBuilder(genericItem
                .GetDetailPopupUIString(target, selfItem, enabled, field));
            var valueSb = new StringBuilder();
            string[] genericArgTypes = null;
            var inheritConfig = fieldConfig.inheritConfig;
            // Keeps the field's generic args only at positions where the inherited config has a
            // non-empty arg. Nulls and duplicates are removed.
            if (inheritConfig?.genericFieldArgs != null)
            {
                var inheritArgTypes = inheritConfig.genericFieldArgs;
                genericArgTypes = (fieldConfig?.genericFieldArgs)?.Select((x, i) =>
                        inheritArgTypes.Elem(i)?.IsNotNullOrEmpty() == true
                            ? x
                            : null)
                    .Distinct().Where(x => x != null)
                    .ToArray();
            }

            // Configs that are missing or hidden are skipped, and each id is listed once. Entries
            // are separated by line breaks, and locked items show "???" instead of their text.
            foreach (var item in (field.GetValueConfigIds()
                         .TryConcat(genericArgTypes)).Select(x => Util.GetConfig(x, false))
                         .Where(x => x?.hideInUI == false)
                         .DistinctBy(x => x.id)
                         .Select(x => Item.Create(x.id)))
            {
                if (valueSb.Length > 0)
                    valueSb.AppendLine();
                var itemText = item.GetDetailPopupUIString(target, selfItem, enabled);
                if (itemText.IsNotNullOrEmpty())
                    valueSb.Append(item.isUnlocked ? itemText : "???");
            }

            var srcSb = new StringBuilder();
            // The root operation text leads only when there are operation texts; the rest follow,
            // separated by spaces.
            if (field.operationUITexts.Count > 0)
            {
                srcSb.Append(field.rootOperationUIText);
            }

            field.operationUITexts.ForEach(x =>
            {
                if (srcSb.Length > 0)
                    srcSb.Append(" ");
                srcSb.Append(x);
            });

            return
                new string[] { sb.ToString(), valueSb.ToString(), srcSb.ToString() }.JoinStringsIgnoreNullOrEmpty(
                    "\n");
        }
    }
}
