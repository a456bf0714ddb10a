/*
 * Lets a UI Image draw with the "uiSprite" material and its adjustable effects: outline, emission,
 * grayscale, shake, flicker, fill, pixelate and back flame. Each component clones that material on
 * first use, and the ISpriteMaterialHandler getters and setters read and write the clone by shader
 * property id; the named properties route through helpers such as SetOutlineColor called on this.
 * Every setter calls Apply, which queues a cached delegate on LateActionInvoker in play mode and
 * applies at once in edit mode. Applying writes the sprite's UV rect into the clone and assigns
 * either the shared material or the clone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIImageEx : AgsBehaviour, ISpriteMaterialHandler
    {
        Image _image;
        public Image image => this.GetComponent(ref _image);
        public RectTransform rectTransform => transform as RectTransform;
        public Vector2 size => rectTransform.sizeDelta;
        public Color color
        {
            get => image.color;
            set => image.color = value;
        }
        static Material _mat_ext;
        /// <summary>
        /// Shared by every UIImageEx and loaded from the asset manager the first time it is read;
        /// used while the component's effect state is still initial.
        /// </summary>
        static Material mat_ext_global => _mat_ext != null ? _mat_ext : _mat_ext = Util.assetManager.Material.Get("uiSprite");
        Material _mat_ext_instance;
        /// <summary>
        /// Per-component copy made with Instantiate, so property changes here do not reach the
        /// shared material or other images.
        /// </summary>
        Material mat_ext_instance => _mat_ext_instance != null ? _mat_ext_instance : _mat_ext_instance = UnityEngine.Object.Instantiate(Util.assetManager.Material.Get("uiSprite"));
        public void SetOutline(float width, Color color)
        {
            this.SetOutlineColor(color);
            this.SetOutlineWidth(width);
        }
        public void SetBurning(bool v)
        {
            // On sets the back flame to a fixed colour (1, 0.2, 0.4); off sets it to clear.
            this.SetBackFlameColor(v ? new Color(1, 0.2f, 0.4f) : Color.clear);
        }
        /// <summary>
        /// Each property forwards to the matching Get/Set helper, so the setters end up in SetColor
        /// or SetFloat and trigger Apply.
        /// </summary>
        [Category("Base"), Order(22)] public Color emissionColor { get => this.GetEmissionColor(); set => this.SetEmissionColor(value); }
        [Order(23)] public float grayscale { get => this.GetGrayscale(); set => this.SetGrayscale(value); }
        [Category("Outline"), Order(26)] public Color outlineColor { get => this.GetOutlineColor(); set => this.SetOutlineColor(value); }
        [Order(27)] public float outlineWidth { get => this.GetOutlineWidth(); set => this.SetOutlineWidth(value); }
        [Category("Shake"), Order(30)] public float shakeIntensity { get => this.GetShakeIntensity(); set => this.SetShakeIntensity(value); }
        [Category("Flicker"), Order(33)] public Color flickerColor { get => this.GetFlickerColor(); set => this.SetFlickerColor(value); }
        [Order(34)] public float flickerInterval { get => this.GetFlickerInterval(); set => this.SetFlickerInterval(value); }
        [Order(35)] public SpriteMaterialFlickerMode flickerMode { get => this.GetFlickerMode(); set => this.SetFlickerMode(value); }
        [Category("Fill"), Order(38)] public float fillAmount { get => this.GetFillAmount(); set => this.SetFillAmount(value); }
        [Order(39)] public float pixelateScale { get => this.GetPixelateScale(); set => this.SetPixelateScale(value); }
        [Category("Flame"), Order(42)] public Color backFlameColor { get => this.GetBackFlameColor(); set => this.SetBackFlameColor(value); }
        public Color GetColor(int id)
        {
            // The null-conditional makes the getter return the type's default rather than throw
            // when no instance is available.
            return mat_ext_instance?.GetColor(id) ?? default;
        }
        public void SetColor(int id, Color color)
        {
            mat_ext_instance?.SetColor(id, color);
            Apply();
        }
        public float GetFloat(int id)
        {
            return mat_ext_instance?.GetFloat(id) ?? default;
        }
        public void SetFloat(int id, float value)
        {
            mat_ext_instance?.SetFloat(id, value);
            Apply();
        }
        public Vector4 GetVector(int id)
        {
            return mat_ext_instance?.GetVector(id) ?? default;
        }
        public void SetVector(int id, Vector4 value)
        {
            mat_ext_instance?.SetVector(id, value);
            Apply();
        }
        public Vector4[] GetVectorArray(int id)
        {
            return mat_ext_instance?.GetVectorArray(id);
        }
        public void SetVectorArray(int id, Vector4[] value)
        {
            // A null array is ignored entirely, and Apply is not called.
            if (value == null) return;
            mat_ext_instance?.SetVectorArray(id, value);
            Apply();
        }
        public float[] GetFloatArray(int id)
        {
            return mat_ext_instance?.GetFloatArray(id);
        }
        public void SetFloatArray(int id, float[] value)
        {
            if (value == null) return;
            mat_ext_instance?.SetFloatArray(id, value);
            Apply();
        }
        public bool HasProperty(int id)
        {
            return mat_ext_instance?.HasProperty(id) ?? false;
        }
        /// <summary>
        /// Restores the material state through the ResetMaterial helper.
        /// </summary>
        [Button]
        void ResetMat()
        {
            this.ResetMaterial();
        }
        void Apply()
        {
            if (Application.isPlaying)
            {
                // The apply delegate is passed rather than a new method group, so every call hands
                // over the same Action instance.
                LateActionInvoker.Instance?.Set(apply);
            }
            else
            {
                _Apply();
            }
        }
        public bool isInitialMaterial => this.IsInitialMaterial();
        Action _apply;
        /// <summary>
        /// Created once per component from _Apply and reused afterwards.
        /// </summary>
        Action apply => _apply ?? (_apply = _Apply);
        void _Apply()
        {
            // Without an Image component nothing is written or assigned.
            if (image == null) return;
            // The sprite's cached UV rect lets the shader work in that sprite's atlas region; with
            // no sprite the full rect (0, 0, 1, 1) is used.
            mat_ext_instance.SetVector(SpriteMaterialHandlerUtil.id_SpriteRect, image.sprite != null ? image.sprite.GetUVRectCached().ToVector4() : new Vector4(0, 0, 1, 1));
            // While IsInitialMaterial holds, the image shares the global material; after any
            // change it switches to its own copy.
            image.material = this.IsInitialMaterial() ? mat_ext_global : mat_ext_instance;
        }
    }
}
