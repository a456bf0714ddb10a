/*
 * Drives one material color property on every Image under this object from a single 0 to 1 value,
 * in edit mode as well as play mode. Setting time clamps the value, caches the child Images when
 * needed, and blends startColor toward endColor on each Image's material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// 颜色组，使Image组保持相同的颜色系数（Image的材质必须支持颜色属性否则无效）
    /// </summary>
    [ExecuteAlways]
    public class ImageColorGroup : AgsBehaviour
    {
        public Material material;
        public string materialPropertyName = "_Color";

        public Color startColor = Color.black;
        public Color endColor = Color.white;

        [HideInInspector]
        [SerializeField]
        private float _time;

        public float time
        {
            get => _time;
            set => SetTime(value);
        }

        private Image[] images;

        private void SetTime(float v)
        {
            if (material == null)
            {
                return;
            }
            // Example: 0.5 with the default black and white gives grey (0.5, 0.5, 0.5, 1).
            v = Mathf.Clamp01(v);

            if (images == null)
            {
                CacheImages();
            }

            images?.Foreach((x) =>
            {
                // Images still on their default material get a clone of material marked DontSave,
                // so it is not saved with the scene; images already using another material are
                // colored directly.
                if (x.material == x.defaultMaterial)
                {
                    var m = Instantiate(material);
                    m.hideFlags = HideFlags.DontSave;
                    x.material = m;
                }
                x.material.SetColor(this.materialPropertyName, Color.Lerp(startColor, endColor, v));
            });

            _time = v;
        }

        private void OnEnable()
        {
            CacheImages();
        }

        /// <summary>
        /// 缓存子物体的图片以提高性能
        /// </summary>
        private void CacheImages()
        {
            // Includes inactive children, so hidden images follow the color too.
            images = GetComponentsInChildren<Image>(true);
        }
    }
}
