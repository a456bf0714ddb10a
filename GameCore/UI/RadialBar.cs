/*
 * Drives a radial progress display by forwarding fill level and tint to a child Image found by
 * name and cached on first access; Create builds instances by cloning a shared asset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class RadialBar : AgsBehaviour
    {
        private Image _bgSr;
        private Image bg
        {
            get => this.FindChild(ref _bgSr, nameof(bg));
        }
        
        private Image _fillSr;
        private Image fill
        {
            get => this.FindChild(ref _fillSr, nameof(fill));
        }

        public float fillAmount
        {
            get => fill.fillAmount;
            
            set => fill.fillAmount = value;
        }

        public Color fillColor
        {
            get => fill.color;
            
            set => fill.color = value;
        }
        
        public static RadialBar Create()
        {
            var prefab = Util.assetManager.Misc.Get<GameObject>("radialBar")?.GetOrAddComponent<RadialBar>();
            // When the asset lookup yields null, Create returns null, so callers must check the
            // result.
            if (prefab == null) return null;

            return prefab.CloneGameObject<RadialBar>();
        }
    }
}
