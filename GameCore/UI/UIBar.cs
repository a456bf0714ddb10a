/*
 * Drives a bar for a character. SetValue sizes the fill image to the current/maximum ratio and
 * writes the value text. Other members pass buffs and an icon config on to child components. Child
 * widgets are looked up lazily and cached in backing fields. A jar bar slides its fill vertically,
 * while a normal bar anchors it middle-left and resizes its width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace GameCore
{
    public class UIBar : UIBehaviour
    {
        public Character owner { get; set; }
        public virtual bool isJar { get; set; } = false;
        public virtual bool allowMaxValueText { get; set; } = true;
        public Color color
        {
            get => fillImage.color;
            set => fillImage.color = value;
        }
        private Image _fillImage;
        public Image fillImage
        {
            get => this.FindChildDeep(ref _fillImage);
        }
        private Image _iconImage;
        public Image iconImage
        {
            get => this.FindChildDeep(ref _iconImage);
        }
        private TMP_Text _valueText;
        public TMP_Text valueText
        {
            get => this.FindChildDeep(ref _valueText);
        }
        
        private TMP_Text _nameText;
        public TMP_Text nameText
        {
            get => this.FindChildDeep(ref _nameText);
        }
        
        private UIStatItemGroup _buffGroup;
        public UIStatItemGroup buffGroup
        {
            get => this.FindChildOrAddComponent(ref _buffGroup);
        }
        
        public Func<double, string> formatNumber { get; set; }
        
        private RectTransform rectTransform => transform as RectTransform;

        public double value { get; private set; }
        public double maxValue { get; private set; }

        public void SetValue(double cur)
        {
            // Reuses the maximum stored by the last two-argument call.
            SetValue(cur, maxValue);
        }
        public void SetValue(double cur, double max)
        {
            var bgRect = transform as RectTransform;
            // Divides the actual rect size by the lossy scale to get local units for sizing the
            // fill.
            var size = bgRect.GetActualRect().size / (Vector2)rectTransform.lossyScale;
            if (isJar)
            {
                var ratio = Clamp01(cur / max);

                // Moves the fill down by the empty share of the height; with height 100 and ratio
                // 0.25 it sits at y = -75.
                fillImage.rectTransform.anchoredPosition = fillImage.rectTransform.anchoredPosition.SetY(-size.y * (1 - (float)ratio));
            }
            else
            {
                fillImage.rectTransform.SetAnchor(AnchorPresets.MiddleLeft);
                // Width is the clamped ratio of the full width; 50 of 200 on a 300-wide bar gives
                // 75.
                fillImage.rectTransform.sizeDelta = new Vector2(size.x * (float)Clamp01(cur / max), size.y);
            }

            var valueStr = FormatNumber(cur);
            var maxValueStr = FormatNumber(max);
            // Joins current and maximum with a slash, or shows the current value alone.
            valueText.SetText(allowMaxValueText ? valueStr + "/" + maxValueStr : valueStr);
            
            value = cur;
            maxValue = max;
        }

        private string FormatNumber(double value)
        {
            // A custom formatter, when set, replaces the default count format.
            if (formatNumber == null)
                return Util.FormatCount(value);
            return formatNumber(value);
        }

        private double Clamp01(double value) => Math.Max(0, Math.Min(1, value));
        
        public void SetBuffs(IReadOnlyList<Buff> buffs)
        {
            // Gives each buff's config, its stack count (0 for null) and its remaining fraction,
            // computed as 1 minus normalizedTime.
            buffGroup?.Refresh(buffs, b => b?.config, b => b?.count ?? 0, b => (float)(1 - (b?.normalizedTime ?? 0)));
        }
        
        public void SetIconFromConfig(ConfigAccessor config)
        {
            var icon = iconImage;
            if (icon == null) return;
            UIFactory.SetIconFromConfig(icon, config);
        }
    }
}
