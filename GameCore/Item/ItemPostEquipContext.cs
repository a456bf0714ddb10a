/*
 * Builds a scaled copy of an item's equipped fields and merges it into `equipInfo` through
 * `EquipFrom`. Every public scaling method comes down to `EquipFromSelfItem` with a per-field
 * step. `BoostAll` feeds `PowerupAll`, which feeds `MultiplyAll`, and `ExhaustAll` and `HalveAll`
 * also turn into a multiplier for `MultiplyAll`. The filtered overloads pass their own step
 * instead.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;

namespace GameCore
{
    public struct ItemPostEquipContext
    {
        public EquippedFieldGroup equipInfo;
        public Item selfItem;
        public EquippedField field;
        public bool withAffix, withEnchant;
        public AgsAction onEquipEnded;
        public Character selfEntity => selfItem?.ownerCharacter;

        /// <summary>
        /// With `isFullFields` the source is a clone of `equipInfo` itself. Otherwise it is the
        /// item's own fields, built with the `withAffix` and `withEnchant` flags.
        /// </summary>
        void EquipFromSelfItem(Action<EquippedField> processFieldValue,
            Func<EquippedField, string> getOperationUIText = null, bool isFullFields = false)
        {
            // Lambdas inside a struct cannot capture `this`, so the members they use are copied to
            // locals first.
            var selfItem = this.selfItem;
            var field = this.field;
            equipInfo.EquipFrom(isFullFields
                    ? equipInfo.Clone()
                    : selfItem.CreateEquipInfoNoConnection(withAffix, withEnchant, false, false),
                false, null,
                prepareFieldValue: f =>
                {
                    // Fields that cannot be processed, and the field this context was built for,
                    // are cleared instead, so they add nothing to this equip.
                    if (!f.fieldConfig.canProcessFieldValue || f.fieldConfig == field?.fieldConfig)
                    {
                        f.ClearValue();
                        return;
                    }

                    processFieldValue?.Invoke(f);
                },
                getOperationUIText: getOperationUIText ?? (f =>
                    f.GetFinalValueOperationUIText(field?.fieldConfig?.iconRichText ?? selfItem.iconRichText)),
                makeOperationSpriteId: f =>
                    selfItem.CanEquipField(f.fieldConfig) ? field?.fieldConfig?.finalIconId ?? selfItem.iconId : null);
        }

        [ShowInEditor]
        public void MultiplyAll(double mul, Func<EquippedField, string> getOperationUIText = null,
            bool isFullFields = false)
        {
            // `Multiply` receives the extra part only, e.g. mul 1.5 passes 0.5.
            EquipFromSelfItem(v => v.Multiply(mul - 1), getOperationUIText, isFullFields);
        }

        [ShowInEditor]
        public void PowerupAll(double v, Func<EquippedField, string> getOperationUIText = null,
            bool isFullFields = false)
        {
            MultiplyAll(1d + v, getOperationUIText, isFullFields);
        }

        [ShowInEditor]
        public void BoostAll(double v, Func<EquippedField, string> getOperationUIText = null, bool isFullFields = false)
        {
            // Trace: `BoostAll(2)` becomes `PowerupAll(0.2)`, then `MultiplyAll(1.2)`, then
            // `Multiply(0.2)`.
            PowerupAll(v * 0.1, getOperationUIText, isFullFields);
        }

        /// <summary>
        /// Powers up only the fields that pass the filter; the others are left out of this equip.
        /// </summary>
        public void PowerupAll(double v, Func<EquippedField, bool> filter)
        {
            // Here `v` goes to `Multiply` as given, without the minus one that `MultiplyAll`
            // applies.
            EquipFromSelfItem(f =>
            {
                if (filter(f)) f.Multiply(v);
                else f.ClearValue();
            });
        }

        public void BoostAll(double v, Func<EquippedField, bool> filter)
        {
            PowerupAll(v * 0.1, filter);
        }

        public void ExhaustAll(double v, int threshold = 0)
        {
            if (v <= threshold)
                return;
            // Each point above the threshold removes a tenth, floored at zero. For example, v 5
            // gives `MultiplyAll(0.5)`, and v 15 gives `MultiplyAll(0)`.
            var down = (v - threshold) * 0.1f;
            MultiplyAll(Math.Max(0, 1 - down), null, false);
        }

        public void HalveAll(double pow, Func<EquippedField, string> getOperationUIText = null, bool isFullFields = false)
        {
            // `pow` 2 gives a multiplier of 0.25.
            MultiplyAll(Math.Pow(0.5, pow), getOperationUIText, isFullFields);
        }

        public void AddEquippedNumber(string fieldId, double value)
        {
            equipInfo?.FindField(fieldId)?.equippedValueOrNew?.AddNumber(value);
        }

        public EquippedField FindField(string fieldId)
        {
            return equipInfo?.FindField(fieldId);
        }
    }
}
