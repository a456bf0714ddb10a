/*
 * Sets up a sprite-based light that draws with the "light" material and is tilted 45 degrees on
 * its x axis. On Awake it also makes sure the player camera has a "LightCamera" child. That child
 * renders the light, effect, UI and dropped-item layers into a low-resolution, point-filtered
 * texture, and rebuilds the texture when the screen size changes.
 */
using UnityEngine;

namespace GameCore
{
    [RequireComponent(typeof(SpriteRenderer))]
    public partial class Light2D : TelvirixBehaviour
    {
        SpriteRenderer _sr;
        SpriteRenderer sr => this.GetOrAddComponent(ref _sr);

        MaterialPropertyBlock mpb;

        static int id_Step = Shader.PropertyToID("_Step");

        void Awake()
        {
            // SetRadius writes into this block, so it must not run before Awake.
            mpb = new();
            sr.GetPropertyBlock(mpb);
            transform.localEulerAngles = new(45, 0, 0);
            gameObject.layer = GameLayer.Light.index;
            sr.sprite = Util.assetManager.Misc.Get<Sprite>("whitebox");
            sr.sharedMaterial = Util.assetManager.Material.Get("light");
            ValidateManager();
        }

        public void SetRadius(float radius)
        {
            transform.localScale = new(radius, radius, radius);
            // Step is the radius over three, rounded up, with a floor of 2: radius 9 gives 3,
            // radius 4 gives 2.
            mpb.SetInt(id_Step, Mathf.Max(Mathf.CeilToInt(radius / 3), 2));
            sr.SetPropertyBlock(mpb);
        }

        void ValidateManager()
        {
            var cam = Util.playerCamera?.cam;
            if (!cam) return;

            var lightCam = cam.FindChild<Camera>("LightCamera");
            // The first light builds the shared camera; later lights find it by name and stop
            // here.
            if (lightCam) return;

            lightCam = cam.CreateChild<Camera>("LightCamera");
            lightCam.CopyFrom(cam);
            lightCam.backgroundColor = lightCam.backgroundColor.SetA(0);
            lightCam.cullingMask = GameLayer.Light | GameLayer.Effect | GameLayer.UI | GameLayer.DroppedItem;

            int pixelSize = 640;
            setTargetTexture();

            Vector2Int lastScreenSize = new(Screen.width, Screen.height);
            TelvirixUtil.SetUpdater(lightCam, "Update", () =>
            {
                if (lastScreenSize.ValidateChange(new(Screen.width, Screen.height)))
                    setTargetTexture();
            });

            void setTargetTexture()
            {
                var lastTexture = lightCam.targetTexture;
                if (lastTexture)
                    Destroy(lastTexture);

                // Height stays 640 and width follows the aspect ratio: 1920x1080 gives 1137x640.
                var texture = new RenderTexture((int)(Screen.width / (float)Screen.height * pixelSize), pixelSize, 0);
                texture.filterMode = FilterMode.Point;
                lightCam.targetTexture = texture;
            }
        }
    }
}
