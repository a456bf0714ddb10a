/*
 * Wraps a sprite-based game object. It exposes the object's transform, flip and scale, and plays
 * animations through either a SpriteAnimator or a Unity Animator. It also routes shader parameters
 * into MaterialPropertyBlocks, one handler per child renderer. The Set* methods write a value into
 * every handler's block and then call Apply, which in play mode defers the push to
 * LateActionInvoker. The Get* methods read only the first handler's block. Named status effects
 * are kept in a set, and each id maps to an EffectHandler. That handler either adds its colour to
 * one of three shared EffectBufferHandlers, which send a colour array and count to the shader, or
 * runs its own callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;

namespace GameCore
{
    public class Model : AgsBehaviour, ISpriteMaterialHandler
    {
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 localPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public Vector3 localEulerAngles
        {
            get => transform.localEulerAngles;
            set => transform.localEulerAngles = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 localScale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        /// <summary>
        /// Reading returns only z, which flipX and flipY treat as the unsigned base size. Writing
        /// rebuilds the whole scale from initialScale rather than from the current scale, so a flip
        /// set earlier is not carried over.
        /// </summary>
        public float localScaleUnit
        {
            get => localScale.z;
            set => localScale = initialScale.Multiply(Util.modelScaleFor45DegreesCamera * value);
        }

        /// <summary>
        /// Its x sign decides initialIsFlipped, so a negative x here makes the model start
        /// mirrored.
        /// </summary>
        public Vector3 initialScale { get; set; } = Vector3.one;
        SpriteRenderer _sr;

        public SpriteRenderer sr => this.GetComponent(ref _sr);

        public Material sharedMaterial
        {
            get => sr ? sr.sharedMaterial : null;
            set { if (sr != null) sr.sharedMaterial = value; }
        }

        /// <summary>
        /// When initialScale is mirrored, the meaning of the sign is inverted. For example, with
        /// initialScale.x = -1 and z = 2, setting true stores x = 2, and the getter then sees x
        /// &gt;= 0 and reports true. The magnitude of x is always taken from z.
        /// </summary>
        public bool flipX
        {
            get => initialIsFlipped ? localScale.x >= 0 : localScale.x < 0;
            set
            {
                if(initialIsFlipped) value = !value;
                var localScale = this.localScale;
                localScale.x = localScale.z * (value ? -1 : 1);
                this.localScale = localScale;
            }
        }

        /// <summary>
        /// The magnitude of y is copied from z, so setting this replaces any separate y scale.
        /// </summary>
        public bool flipY
        {
            get => localScale.y < 0;
            set
            {
                var localScale = this.localScale;
                localScale.y = localScale.z * (value ? -1 : 1);
                this.localScale = localScale;
            }
        }

        private bool initialIsFlipped => initialScale.x < 0;

        public Sprite sprite
        {
            get => sr ? sr.sprite : null;
            set { if (sr) sr.sprite = value; }
        }

        SpriteRenderer[] _boneSrs;

        /// <summary>
        /// Collected once, inactive children included; renderers added later are not in the array.
        /// </summary>
        public SpriteRenderer[] boneSrs
            => _boneSrs ?? (_boneSrs = transform.GetComponentsInChildren<SpriteRenderer>(true));

        /// <summary>
        /// World-space top of the renderer bounds, or the pivot position when there is no
        /// SpriteRenderer.
        /// </summary>
        public Vector3 top => sr ? sr.bounds.GetTop() : transform.position;

        Sprite _dashGhostSprite;
        /// <summary>
        /// Decided on first access: the current sprite, or the "dashDust" asset when no sprite is
        /// set; later sprite changes are not picked up.
        /// </summary>
        public Sprite dashGhostSprite => _dashGhostSprite ?? (_dashGhostSprite = sprite ?? Util.assetManager.Misc.Get<Sprite>("dashDust"));

        /// <summary>
        /// Goes through localScaleUnit, so initialScale and the camera factor are applied on top of
        /// the pixels-per-unit scale.
        /// </summary>
        public void SetScaleFromPixelsPerUnit(float mul = 1)
        {
            localScaleUnit = Util.GetScaleByPixelsPerUnit(sprite) * mul;
        }

        [HideInInspector] public Animator mecanimAnim { get; private set; }

        /// <summary>
        /// The direction prefix of the last directional animation. It persists between calls so
        /// that diagonal movement can keep the previous facing.
        /// </summary>
        [HideInInspector] public string animDirName { get; set; } = "right";

        /// <summary>
        /// Reused by PlayAnim(string, string) to build the combined name without a new builder per
        /// call.
        /// </summary>
        StringBuilder animNameSb = new StringBuilder();

        /// <summary>
        /// DataUtility.GetPadding gives the transparent border in pixels as left, bottom, right,
        /// top; dividing by pixelsPerUnit converts it to local units. For example, a 10 px left
        /// padding at 100 ppu moves min.x in by 0.1. Returns null when there is no renderer or
        /// sprite.
        /// </summary>
        public Bounds? GetSpriteLocalBounds()
        {
            if (sr == null || sr.sprite == null) return null;

            var padding = UnityEngine.Sprites.DataUtility.GetPadding(sr.sprite) / sr.sprite.pixelsPerUnit;
            var localBounds = sr.sprite.bounds;
            var min = localBounds.min;
            var max = localBounds.max;
            min.x += padding.x;
            min.y += padding.y;
            max.x -= padding.z;
            max.y -= padding.w;
            return new Bounds((max + min) / 2, max - min);
        }

        /// <summary>
        /// Both animators are cached; when both exist, the SpriteAnimator wins in every Play, Has
        /// and duration call.
        /// </summary>
        void Awake()
        {
            mecanimAnim = GetComponent<Animator>();
            anim = GetComponent<SpriteAnimator>();
        }

        /// <summary>
        /// Reads the backing field so that handlers are not built just to be torn down.
        /// </summary>
        void OnDestroy()
        {
            _rens?.Foreach(x => x?.Destroy());
        }

        MaterialHandler[] _rens;

        /// <summary>
        /// Built lazily on first use, for every Renderer in the children including inactive ones.
        /// Building them changes those renderers' shadows, sort point and possibly material.
        /// </summary>
        MaterialHandler[] rens => _rens ?? (_rens = GetComponentsInChildren<Renderer>(true).Select(CreateHandler)
                .ToArray());

        MaterialHandler CreateHandler(Renderer ren)
        {
            var x = new MaterialHandler(ren);
            if (ren is SpriteRenderer sr) sr.spriteSortPoint = SpriteSortPoint.Pivot;
            return x;
        }

        /// <summary>
        /// Owns one renderer and its working property block. Setters edit block, and Apply pushes
        /// it to the renderer.
        /// </summary>
        class MaterialHandler
        {
            public Renderer ren { get; private set; }

            public SpriteRenderer sr => ren as SpriteRenderer;

            public MaterialPropertyBlock block { get; private set; }

            MaterialPropertyBlock initialBlock;

            public MaterialHandler(Renderer ren)
            {
                this.ren = ren;
                block = new MaterialPropertyBlock();
                initialBlock = new MaterialPropertyBlock();

                // Sprite renderers get shadows enabled and the built-in default sprite shader
                // swapped for the shared "sprite" material. They also get the sprite's UV rect
                // written into the block, or the full rect (0,0,1,1) when there is no sprite.
                if (ren is SpriteRenderer sr)
                {
                    sr.receiveShadows = true;
                    sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

                    if (sr.sharedMaterial?.shader == UnityBuiltinAssets.spriteDefaultShader)
                        sr.sharedMaterial = globalSpriteMat;

                    sr.GetPropertyBlock(block);
                    block.SetVector(SpriteMaterialHandlerUtil.id_SpriteRect,
                        sr.sprite != null ? sr.sprite.GetUVRectCached().ToVector4() : new Vector4(0, 0, 1, 1));
                    sr.SetPropertyBlock(block);
                }
                else
                {
                    ren.GetPropertyBlock(block);
                }

                // Captured after the sprite-rect write, so the snapshot includes that setup.
                if (ren) ren.GetPropertyBlock(initialBlock);
            }

            public void Destroy()
            {
            }

            static Material _globalSpriteMat;

            /// <summary>
            /// Static and shared across all models; a null result from the asset lookup is retried
            /// on the next access.
            /// </summary>
            public static Material globalSpriteMat
            {
                get
                {
                    var value = _globalSpriteMat != null ? _globalSpriteMat : Util.assetManager.Material.Get("sprite");
                    _globalSpriteMat = value;
                    return value;
                }
            }

            public void Apply()
            {
                // A destroyed renderer is skipped instead of throwing.
                if(!ren)return;
                ren.SetPropertyBlock(block);
            }
        }


        /// <summary>
        /// Evaluating this builds the handlers if they do not exist yet.
        /// </summary>
        int renCount => rens?.Length ?? 0;

        /// <summary>
        /// Touches only the root SpriteRenderer; child renderers keep their own order.
        /// </summary>
        public int sortingOrder
        {
            get => sr ? sr.sortingOrder : 0;
            set { if (sr != null) sr.sortingOrder = value; }
        }

        public string sortingLayerName
        {
            get => sr ? sr.sortingLayerName : null;
            set { if (sr != null) sr.sortingLayerName = value; }
        }

        [HideInInspector] public SpriteAnimator anim { get; private set; }
        Coroutine animateYCoroutine;

        /// <summary>
        /// The previous direction given to PlayAnim(name, dir), compared against the next one to
        /// decide whether facing changes on diagonals.
        /// </summary>
        Vector3 lastDir = Vector3.zero;

        /// <summary>
        /// The order is right, back, left, forward; LerpRotateAnimation steps through it as t
        /// rises.
        /// </summary>
        static Vector3[] dirs = new Vector3[] { Vector3.right, Vector3.back, Vector3.left, Vector3.forward };

        /// <summary>
        /// Returns 0 when neither animator exists or the SpriteAnimator lacks the clip.
        /// </summary>
        public float GetAnimDuration(string animName)
        {
            if (anim != null)
            {
                return anim.GetAnimation(animName)?.duration ?? 0;
            }
            else if (mecanimAnim != null)
            {
                return mecanimAnim.GetClipDuration(animName);
            }
            
            return 0;
        }

        public void PlayAnim(string animName)
        {
            if (anim != null)
            {
                anim.Play(animName);
            }
            else if (mecanimAnim != null)
            {
                // The Animator is only told to play when it has that state; otherwise the call
                // does nothing.
                mecanimAnim.PlayIfHasState(animName);
            }
        }
        
        public bool HasAnim(string animName)
        {
            if (anim != null)
            {
                return anim.HasAnimation(animName);
            }
            
            if (mecanimAnim != null)
            {
                return mecanimAnim.HasState(animName);
            }

            return false;
        }

        /// <summary>
        /// Uses the stored lastDir, then records dir for the next call.
        /// </summary>
        public void PlayAnim(string animName, Vector3 dir)
        {
            PlayAnim(animName, dir, lastDir);
            lastDir = dir;
        }

        public void PlayAnim(string animName, Vector3 dir, Vector3 lastDir)
        {
            // Unequal |x| and |z| means the move is not an exact diagonal. After snapping, any x
            // picks "right"; otherwise the sign of z picks "forward" or "back".
            if (Mathf.Abs(dir.x) != Mathf.Abs(dir.z))
            {
                dir = dir.Snap();

                if (dir.x != 0)
                    animDirName = "right";
                else if (dir.z > 0)
                    animDirName = "forward";
                else if (dir.z < 0)
                    animDirName = "back";
            }

            else
            {
                // On an exact diagonal, only an axis whose rounded value changed since lastDir can
                // change the facing. Because the z check runs second, it wins when both axes
                // changed. For example, going from (0,0,1) to (0.707,0,0.707) rounds x from 0 to 1
                // and gives "right", while z stays at 1, so the facing stays "right".
                if (Mathf.Round(lastDir.x) != Mathf.Round(dir.x))
                    animDirName = dir.x != 0 ? "right" : dir.z > 0 ? "forward" : 
                        dir.z < 0 ? "back" : "right";

                if (Mathf.Round(lastDir.z) != Mathf.Round(dir.z))
                    animDirName = dir.z > 0 ? "forward" : dir.z < 0 ? "back" : dir.x != 0 ? "right" : animDirName;
            }
            
            PlayAnim(animName, animDirName);
        }

        /// <summary>
        /// Tries "dirName@animName", such as "right@walk", and falls back to the bare animName when
        /// that directional variant does not exist.
        /// </summary>
        public void PlayAnim(string animName, string dirName)
        {
            animNameSb.Clear();
            animNameSb.Append(dirName);
            animNameSb.Append("@");
            animNameSb.Append(animName);
            var s = animNameSb.ToString();

            if (!HasAnim(s)) s = animName;
            PlayAnim(s);
        }

        public void LerpRotateAnimation(string animId, float t)
        {
            // Each unit of t is one full turn through the four directions, and Repeat wraps the
            // index. For example, t = 1.25 gives floor(5) = 5, which wraps to 1, which is "back".
            var index = Mathf.FloorToInt(t * dirs.Length);
            index = (int)Mathf.Repeat(index, dirs.Length);
            var dir = dirs[index];
            PlayAnim(animId, dir, dir);
            var absScaleX = this.localScale.x.Abs();
            // Facing left is shown by negating the x scale; every other direction uses a positive
            // x.
            this.transform.SetLocalScaleX(dir.x >= 0 ? absScaleX : -absScaleX);
        }

        /// <summary>
        /// Captured on the first fall only, so every later fall lands on that same local y.
        /// </summary>
        float? initialY;

        /// <summary>
        /// Shares animateYCoroutine, so starting a new fall stops the running one, and the stopped
        /// fall's onEnd is never called.
        /// </summary>
        public Coroutine PlayFallAnimation(float height, float duration, Action onEnd = null)
        {
            return RestartCoroutine(ref animateYCoroutine, Coroutine());

            IEnumerator Coroutine()
            {
                initialY ??= transform.localPosition.y;

                var startTime = Time.time;

                while (Time.time - startTime < duration)
                {
                    var t = (Time.time - startTime) / duration;

                    // The offset shrinks linearly from height to 0 over the duration.
                    var offsetY = (1 - t) * height;

                    transform.SetLocalPositionY(initialY.Value + offsetY);
                    // t * duration is the elapsed time, so the index is floor(8 * elapsed). That
                    // makes two full turns per second, with each direction shown for 0.125 s.
                    LerpRotateAnimation("idle", t * duration * 2);

                    yield return null;
                }

                // Snaps exactly to the start y after the loop. A duration of 0 or less skips the
                // loop and lands at once.
                transform.SetLocalPositionY(initialY.Value);
                Util.PlaySound(SoundIds.objectDrop);

                onEnd?.Invoke();
            }
        }

        [ButtonAttribute]
        public void ResetToInitial()
        {
            this.ResetMaterial();

            ClearEffects();
        }

        /// <summary>
        /// Cached so every scheduling call passes the same delegate instance.
        /// </summary>
        Action _disableTakeDamageEffect;
        Action disableTakeDamageEffect => _disableTakeDamageEffect ?? (_disableTakeDamageEffect = () => SetEnableTakeDamageEffect(false));

        Action _disableInvincibleEffect;
        Action disableInvincibleEffect => _disableInvincibleEffect ??
                                          (_disableInvincibleEffect = () => SetEnableInvincibleEffect(false));

        /// <summary>
        /// Nothing happens when the rate gate returns false. Each effect is switched off 0.1 s
        /// after its requested duration.
        /// </summary>
        public void PlayTakeDamageEffect(float takeDamageDuration, float invincibleDuration)
        {
            if(!Util.LimitRateInvoke(nameof(PlayTakeDamageEffect), 1,10))return;

            SetEnableTakeDamageEffect(true);
            SetEnableInvincibleEffect(true);
            Singleton<DelayCallManager>.Instance.SetDelaySecondsCall(disableTakeDamageEffect,
                takeDamageDuration + 0.1f);
            Singleton<DelayCallManager>.Instance.SetDelaySecondsCall(disableInvincibleEffect,
                invincibleDuration + 0.1f);
        }

        public void SetEnableTakeDamageEffect(bool v)
        {
            shakeIntensity = v ? 0.05f : 0;
        }

        public void SetEnableInvincibleEffect(bool v)
        {
            // Switching off leaves the mode at EmissionColor, with a black colour and a zero
            // interval.
            flickerColor = v ? Color.white : Color.black;
            flickerInterval = v ? 0.05f : 0;
            flickerMode = SpriteMaterialFlickerMode.EmissionColor;
        }

        public void LerpWarningColor(float t)
        {
            // x ranges from -2 to 2, and Color.Lerp clamps, so the colour sits fully at white or
            // black whenever |sin| exceeds 0.5. At t = 0 the colour is pure red and the outline
            // width is 0.
            var x = Mathf.Sin(t * 100) * 2;
            var color = x > 0 ? Color.Lerp(Color.red, Color.white, x) : Color.Lerp(Color.red, Color.black, -x);
            color.a = 1;

            outlineColor = color;
            outlineWidth = t * 1;
        }

        /// <summary>
        /// The parameter shadows the property, which is why the property is written through this.
        /// </summary>
        public void SetEnableDisappearEffect(bool v, float flickerInterval = 0.2f)
        {
            flickerColor = v ? Color.white.SetA(0.3f) : Color.white;
            this.flickerInterval = v ? flickerInterval : 0;
            flickerMode = SpriteMaterialFlickerMode.Alpha;
        }

        Coroutine animateAlphaCoroutine;

        public void StartAnimateFadeIn() => StartAnimateFadeIn(0.5f);

        public void StartAnimateFadeIn(float duration)
        {
            RestartAnimateAlpha(duration, t => Mathf.Lerp(0, 1, t));
        }

        public void StartAnimateFadeOut(float duration)
        {
            RestartAnimateAlpha(duration, t => Mathf.Lerp(1, 0, t));
        }

        /// <summary>
        /// Only alpha is animated; the other colour channels keep their current values. A new fade
        /// replaces any running fade.
        /// </summary>
        void RestartAnimateAlpha(float duration, Func<float, float> lerpMethod)
        {
            RestartCoroutine(ref animateAlphaCoroutine,
                AnimateFloat(duration, t => color = color.SetA(lerpMethod.Invoke(t))));
        }

        /// <summary>
        /// Uses Util.time, not Time.time. The final call with 1 guarantees the exact end value, and
        /// it is the only call when duration is 0 or less.
        /// </summary>
        IEnumerator AnimateFloat(float duration, Action<float> setValue)
        {
            var startTime = Util.time;

            while (Util.time - startTime < duration)
            {
                var t = (Util.time - startTime) / duration;
                setValue.Invoke(t);
                yield return null;
            }

            setValue.Invoke(1);
        }

        /// <summary>
        /// Stops the coroutine stored in the ref field before storing and returning the new one.
        /// </summary>
        Coroutine RestartCoroutine(ref Coroutine coroutine, IEnumerator routine)
        {
            if (coroutine != null) StopCoroutine(coroutine);
            return coroutine = StartCoroutine(routine);
        }

        /// <summary>
        /// The first handler serves as the read source for all getters; the setters below write
        /// every handler, so the blocks stay in step.
        /// </summary>
        MaterialHandler ren => rens?.Elem(0);

        [Category("Base")]
        [Order]
        public Color color
        {
            get => this.GetColor();
            set => this.SetColor(value);
        }

        [Order]
        public Color emissionColor
        {
            get => this.GetEmissionColor();
            set => this.SetEmissionColor(value);
        }

        [Order]
        public float grayscale
        {
            get => this.GetGrayscale();
            set => this.SetGrayscale(value);
        }

        [Category("Outline")]
        [Order]
        public Color outlineColor
        {
            get => this.GetOutlineColor();
            set => this.SetOutlineColor(value);
        }

        [Order]
        public float outlineWidth
        {
            get => this.GetOutlineWidth();
            set => this.SetOutlineWidth(value);
        }

        [Category("Shake")]
        [Order]
        public float shakeIntensity
        {
            get => this.GetShakeIntensity();
            set => this.SetShakeIntensity(value);
        }

        [Category("Flicker")]
        [Order]
        public Color flickerColor
        {
            get => this.GetFlickerColor();
            set => this.SetFlickerColor(value);
        }

        [Order]
        public float flickerInterval
        {
            get => this.GetFlickerInterval();
            set => this.SetFlickerInterval(value);
        }

        [Order]
        public SpriteMaterialFlickerMode flickerMode
        {
            get => this.GetFlickerMode();
            set => this.SetFlickerMode(value);
        }

        [Category("Fill")]
        [Order]
        public float fillAmount
        {
            get => this.GetFillAmount();
            set => this.SetFillAmount(value);
        }

        /// <summary>
        /// Ids of active effects, kept whether or not a handler exists for them.
        /// </summary>
        HashSet<string> _effectIds;

        HashSet<string> effectIds => _effectIds ?? (_effectIds = new HashSet<string>(8));

        /// <summary>
        /// Replaces the whole set; a null sequence just clears it.
        /// </summary>
        public void SetEffects(IEnumerable<string> ids)
        {
            ClearEffects();
            
            foreach (var id in ids.EmptyIfNull())
                AddEffect(id);
        }

        /// <summary>
        /// A duplicate add does nothing. An unknown id is still recorded but shows nothing.
        /// </summary>
        public void AddEffect(string id)
        {
            if (effectIds.Add(id))
            {
                effectHandlers?.TryGetValue(id)?.SetEnabled(true);
            }
        }

        public void RemoveEffect(string id)
        {
            if (effectIds.Remove(id))
            {
                effectHandlers?.TryGetValue(id)?.SetEnabled(false);
            }
        }

        /// <summary>
        /// Reads the backing field so that an empty model does not allocate the set.
        /// </summary>
        public void ClearEffects()
        {
            foreach (var i in _effectIds.EmptyIfNull())
            {
                effectHandlers?.TryGetValue(i)?.SetEnabled(false);
            }

            _effectIds?.Clear();
        }

        public void AddEffect_friend()
        {
            AddEffect("friend");
        }

        public void AddEffect_darkFire()
        {
            AddEffect("darkFire");
        }

        Dictionary<string, EffectHandler> _effectHandlers;

        /// <summary>
        /// Built once per model. Ids must be unique or ToDictionary throws. Entries with a buffer
        /// add their colour to it. Entries without one ("idolum", "ghost") rely on their own getter
        /// and setter callbacks.
        /// </summary>
        [ShowMembersInInspector]
        Dictionary<string, EffectHandler> effectHandlers => _effectHandlers ?? (_effectHandlers =
            new List<EffectHandler>
            {
                new EffectHandler("ablaze", new Color(1, 0.4f, 0.4f, 0.8f), buffBuffer),
                new EffectHandler("poison", new Color(0.4f, 0.6f, 0.4f, 0.8f), buffBuffer),
                new EffectHandler("elec", new Color(1, 1, 0.4f, 0.8f), buffBuffer),
                new EffectHandler("freeze", new Color(0.4f, 0.4f, 1, 0.8f), buffBuffer),
                new EffectHandler("fire", new Color(1, 0.137f, 0.173f, 1), backFlameBuffer),
                new EffectHandler("darkFire", new Color(0.573f, 0.098f, 0.698f, 1), backFlameBuffer),
                new EffectHandler("highlightDarkFire", new Color(1, 0.232f, 0.965f, 1), backFlameBuffer),
                new EffectHandler("holy", new Color(1, 0.92f, 0.83f, 1), outlineBuffer, null,v =>
                {
                    outlineWidth = v ? 1 : 0;
                    SetChildEffectEnabled("holyGlow",v);
                }),
                new EffectHandler("holyFreeze", new Color(1, 0.92f, 0.83f, 1), buffBuffer),
                new EffectHandler("water", new Color(0.13f, 0.55f, 1, 1), outlineBuffer, null
                    , v => { outlineWidth = v ? 1 : 0; }),
                new EffectHandler("wood", new Color(0.13f, 0.5f, 0.15f, 1), outlineBuffer, null,
                    v => { outlineWidth = v ? 1 : 0; }),
                new EffectHandler("friend", new Color(0.29f, 0.36f, 0.29f, 1), outlineBuffer, null,
                    v => { outlineWidth = v ? 1 : 0; }),
                new EffectHandler("idolum", default, () => this.GetIdolumIntensity() > 0, v => this.SetIdolumIntensity(v ? 1 : 0)),
                new EffectHandler("seduced", new Color(1, 0.4f, 0.8f, 1), buffBuffer),
                new EffectHandler("ghost", default, () => this.GetColor().a == 0.5f,
                    v => this.SetColor(v ? this.GetColor().SetA(0.5f) : this.GetColor().SetA(1))),
                new EffectHandler("reaper", new Color(1, 0.232f, 0.965f, 1), backFlameBuffer, null,v =>
                {
                    outlineWidth = v ? 1 : 0;
                    SetChildEffectEnabled("reaperGlow",v);
                }),
                new EffectHandler("holyLightTrigger", new Color(1, 0.92f, 0.83f, 1), outlineBuffer,
                    null, v =>
                    {
                        outlineWidth = v ? 1 : 0;
                        SetChildEffectEnabled("holyLightTriggerGlow",v);
                    }),
            }.ToDictionary(x => x.id, x => x));

        /// <summary>
        /// Enabling spawns the effect prefab under this transform only when no child of that name
        /// exists. Renaming the clone to the id lets later lookups find it. Disabling destroys that
        /// child immediately.
        /// </summary>
        void SetChildEffectEnabled(string id, bool v)
        {
            if (v)
            {
                if (this.FindChild<Transform>(id) == null)
                {
                    var prefab = Util.assetManager.Effect.Get(id);
                    var newGo =  prefab?.Clone();
                    newGo.transform.SetParent(this.transform);
                    newGo.transform.localPosition = Vector3.zero;
                    newGo.name = id;
                }
            }
            else
            {
                DestroyImmediate(this.FindChild<Transform>(id)?.gameObject);
            }
        }

        /// <summary>
        /// Links one effect id to a buffer colour and/or callbacks; an effect can have both, as
        /// "holy" does.
        /// </summary>
        class EffectHandler
        {
            Color _color;

            [HideInInspector] public string id { get; private set; }

            public Color color
            {
                get => _color;
                set
                {
                    _color = value;
                    // Clears every colour in the shared buffer, not only this handler's, before
                    // adding the new one.
                    buffer?.Clear();
                    buffer?.Add(value);
                }
            }

            public bool enabled
            {
                // With a buffer, enabled means the buffer holds this colour; without one, it is
                // the getter's result, or false if there is no getter.
                get => buffer == null ? getEnabled?.Invoke() ?? false : buffer.Has(color);
                set => SetEnabled(value);
            }

            public void SetEnabled(bool v)
            {
                buffer?.SetEnabled(color, v);
                setEnabled?.Invoke(v);
            }

            EffectBufferHandler buffer;
            Func<bool> getEnabled;
            Action<bool> setEnabled;

            public EffectHandler(string id, Color color, Func<bool> getEnabled, Action<bool> setEnabled)
                : this(id, color, null, getEnabled, setEnabled)
            {
            }

            public EffectHandler(string id, Color color, EffectBufferHandler buffer, Func<bool> getEnabled = null,
                Action<bool> setEnabled = null)
            {
                this.id = id;
                // Color is assigned while buffer is still null, so construction leaves the shared
                // buffer untouched.
                this.color = color;
                this.buffer = buffer;
                this.getEnabled = getEnabled;
                this.setEnabled = setEnabled;
            }

            public override string ToString()
            {
                return id;
            }
        }

        /// <summary>
        /// Collects the colours of the active effects that share one shader colour array, and
        /// refreshes that array whenever the set actually changes.
        /// </summary>
        class EffectBufferHandler
        {
            const int maxColorCount = 8;

            public Action<Vector4[], int> onRefresh;

            HashSet<Vector4> colors = new HashSet<Vector4>();
            /// <summary>
            /// A static array shared by all buffers and models, reused on every refresh.
            /// </summary>
            static Vector4[] buffer_colors = new Vector4[maxColorCount];

            public EffectBufferHandler(Action<Vector4[], int> onRefresh)
            {
                this.onRefresh = onRefresh;
            }

            /// <summary>
            /// In play mode, the cached refresh delegate is handed to LateActionInvoker; in the
            /// editor outside play mode, it runs at once.
            /// </summary>
            void Refresh()
            {
                if (Application.isPlaying) Singleton<LateActionInvoker>.Instance.Set(refresh);
                else _Refresh();
            }

            Action _refresh;
            Action refresh => _refresh ?? (_refresh = _Refresh);

            void _Refresh()
            {
                // At most eight colours are copied; the count passed on is the set's full size.
                colors.CopyTo(buffer_colors, 0, Mathf.Min(maxColorCount, colors.Count));
                onRefresh?.Invoke(buffer_colors, colors.Count);
            }

            public bool Has(Color color)
            {
                return colors?.Contains(color) ?? false;
            }

            public bool SetEnabled(Color color, bool v)
            {
                return v ? Add(color) : Remove(color);
            }

            public bool Add(Color color)
            {
                var v = colors.Add(color);
                if (v) Refresh();
                return v;
            }

            public void Clear()
            {
                colors.Clear();
                Refresh();
            }

            public bool Remove(Color color)
            {
                var v = colors.Remove(color);
                if (v) Refresh();
                return v;
            }
        }

        EffectBufferHandler _buffBuffer;

        /// <summary>
        /// The refresh writes the colour array and count, then calls _Apply directly instead of
        /// Apply.
        /// </summary>
        EffectBufferHandler buffBuffer => _buffBuffer ?? (_buffBuffer = new EffectBufferHandler((v, c) =>
        {
            this.SetBuffColors(v);
            this.SetBuffColorCount(c);
            _Apply();
        }));

        EffectBufferHandler _backFlameBuffer;

        EffectBufferHandler backFlameBuffer => _backFlameBuffer ?? (_backFlameBuffer = new EffectBufferHandler((v, c) =>
        {
            this.SetBackFlameColors(v);
            this.SetBackFlameColorCount(c);
            _Apply();
        }));

        EffectBufferHandler _outlineBuffer;

        EffectBufferHandler outlineBuffer => _outlineBuffer ?? (_outlineBuffer = new EffectBufferHandler((v, c) =>
        {
            this.SetOutlineColors(v);
            this.SetOutlineColorCount(c);
            _Apply();
        }));

        /// <summary>
        /// Same pattern as the buffer refresh: in play mode it is deferred with one cached
        /// delegate, otherwise it pushes immediately.
        /// </summary>
        void Apply()
        {
            if (Application.isPlaying) Singleton<LateActionInvoker>.Instance.Set(apply);
            else _Apply();
        }

        Action _apply;

        Action apply => _apply ?? (_apply = _Apply);


        void _Apply()
        {
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.Apply();
            }
        }

        /// <summary>
        /// True only when the first handler's block holds the property.
        /// </summary>
        public bool HasProperty(int id)
        {
            return ren?.block?.HasProperty(id) == true;
        }

        public Color GetColor(int id)
        {
            return ren?.block?.GetColor(id) ?? default;
        }

        /// <summary>
        /// Writes every handler's block, then schedules a single push through Apply. With no
        /// renderers, nothing is written.
        /// </summary>
        public void SetColor(int id, Color color)
        {
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.block?.SetColor(id, color);
            }

            Apply();
        }

        public float GetFloat(int id)
        {
            return ren?.block?.GetFloat(id) ?? default;
        }

        public void SetFloat(int id, float value)
        {
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.block?.SetFloat(id, value);
            }

            Apply();
        }

        public Vector4 GetVector(int id)
        {
            return ren?.block?.GetVector(id) ?? default;
        }

        public void SetVector(int id, Vector4 value)
        {
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.block?.SetVector(id, value);
            }

            Apply();
        }

        public Vector4[] GetVectorArray(int id)
        {
            return ren?.block?.GetVectorArray(id) ?? null;
        }

        public void SetVectorArray(int id, Vector4[] value)
        {
            // A null array is ignored, leaving the previous value and skipping Apply.
            if(value == null) return;
            
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.block?.SetVectorArray(id, value);
            }

            Apply();
        }

        public float[] GetFloatArray(int id)
        {
            return ren?.block?.GetFloatArray(id) ?? null;
        }

        public void SetFloatArray(int id, float[] value)
        {
            if(value == null)return;
            
            for (int i = 0; i < renCount; i++)
            {
                rens[i]?.block?.SetFloatArray(id, value);
            }

            Apply();
        }
    }
}
