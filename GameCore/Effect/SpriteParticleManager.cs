/*
 * Keeps one child ParticleSystem per sprite, sprite animation or animator, and emits single
 * particles through it. Each Emit overload returns null for a null key. On the first emit for a
 * key it creates the system, applies the shared settings in Init, sets up sprite frames and a base
 * size, and runs the optional init callback. Every emit multiplies the requested size by that base
 * size, so callers pass a scale relative to the sprite's world size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameCore;

public class SpriteParticleManager : Singleton<SpriteParticleManager>
{
    /// <summary>
    /// Keyed by object so all three source kinds share one cache. A repeated key reuses its system,
    /// and any init callback passed on later calls is ignored.
    /// </summary>
    private readonly Dictionary<object, ParticleSystem> dict = new Dictionary<object, ParticleSystem>();

    public ParticleSystem GetParticleSystem(SpriteAnimator key)
    {
        return dict.TryGetValue(key);
    }

    public ParticleSystem GetParticleSystem(Sprite key)
    {
        return dict.TryGetValue(key);
    }

    public ParticleSystem Emit(SpriteAnimator sa, Vector3 position, float scale, Color color)
    {
        return Emit(sa, new ParticleSystem.EmitParams
        {
            position = position,
            startSize = scale,
            startColor = color,
        });
    }

    public ParticleSystem Emit(SpriteAnimator sa, ParticleSystem.EmitParams emitParams, Action<ParticleSystem> init = null)
    {
        if (sa == null)
        {
            return null;
        }

        if (!dict.TryGetValue(sa, out var ps))
        {
            dict[sa] = ps = this.CreateChild<ParticleSystem>();
            Init(ps);
            // An animator uses only its first animation; with no animation, InitAnim gets null and
            // falls back to a 0.5 lifetime with no frames added.
            InitAnim(ps, sa?.animations?.FirstElem());

            init?.Invoke(ps);
        }

        // For example, a base startSize of 1.5 and a requested size of 2 emit a particle of size
        // 3.
        emitParams.startSize = ps.main.startSize.constant * emitParams.startSize;

        // Emission and shape are disabled in Init, so particles appear only through these
        // single-particle calls.
        ps.Emit(emitParams, 1);

        return ps;
    }

    public ParticleSystem Emit(Sprite sprite, ParticleSystem.EmitParams emitParams, Action<ParticleSystem> init = null)
    {
        if (sprite == null)
        {
            return null;
        }

        if (!dict.TryGetValue(sprite, out var ps))
        {
            dict[sprite] = ps = this.CreateChild<ParticleSystem>();
            Init(ps);

            var main = ps.main;
            var tsa = ps.textureSheetAnimation;
            tsa.mode = ParticleSystemAnimationMode.Sprites;
            tsa.AddSprite(sprite);

            // A single sprite is sized by its larger pixel side divided by pixelsPerUnit.
            main.startSize = GetParticleSize(sprite);

            init?.Invoke(ps);
        }

        emitParams.startSize = ps.main.startSize.constant * emitParams.startSize;

        ps.Emit(emitParams, 1);

        return ps;
    }

    public ParticleSystem Emit(SpriteAnimation spriteAnim, ParticleSystem.EmitParams emitParams, Action<ParticleSystem> init = null)
    {
        if (spriteAnim == null)
        {
            return null;
        }

        if (!dict.TryGetValue(spriteAnim, out var ps))
        {
            dict[spriteAnim] = ps = this.CreateChild<ParticleSystem>();
            Init(ps);

            InitAnim(ps, spriteAnim);

            init?.Invoke(ps);
        }

        emitParams.startSize = ps.main.startSize.constant * emitParams.startSize;

        ps.Emit(emitParams, 1);

        return ps;
    }

    private void InitAnim(ParticleSystem ps, SpriteAnimation anim)
    {
        var tsa = ps.textureSheetAnimation;
        tsa.mode = ParticleSystemAnimationMode.Sprites;
        var frames = anim?.frames;

        var main = ps.main;

        // The lifetime equals the animation's duration, so the frame curve, which spans the whole
        // lifetime, plays through the frames once.
        var totalDur = anim?.duration ?? 0.5f;
        main.startLifetime = totalDur;

        if (frames != null)
        {
            var curve = new AnimationCurve();
            var t = 0f;
            frames?.Foreach((x, i) =>
            {
                if (x.sprite == null)
                {
                    return;
                }

                tsa.AddSprite(x.sprite);

                var dur = x.duration;

                // Frames with durations 0.1, 0.1 and 0.2 (total 0.4) give keys (0.25, 0), (0.5,
                // 1/3) and (1, 2/3); each key sits where its frame ends.
                t += dur / totalDur;

                var keyframe = new Keyframe(t, i / (float)frames.Count, 0, 0);

                curve.AddKey(keyframe);

                // This runs for every frame, so the last non-null sprite decides the base size.
                main.startSize = GetParticleSize(x.sprite);
            });

            tsa.frameOverTime = new ParticleSystem.MinMaxCurve(1, curve);
        }
    }

    private float GetParticleSize(Sprite sprite)
    {
        if (sprite == null)
        {
            return 1f;
        }

        var rectSize = sprite.textureRect.size;
        var s = sprite.pixelsPerUnit;

        // For example, a 128x64 rect at 100 pixels per unit gives a base size of 1.28.
        return Mathf.Max(rectSize.x, rectSize.y) / s;
    }

    private void Init(ParticleSystem ps)
    {
        ps.gameObject.layer = GameLayer.Effect.index;

        var psr = ps.GetComponent<ParticleSystemRenderer>();
        // A very large cap keeps big particles from being shrunk by the renderer's screen-relative
        // size limit.
        psr.maxParticleSize = 9999f;
        psr.sharedMaterial = Util.assetManager.Material.Get("particle");
        psr.receiveShadows = true;
        psr.shadowCastingMode = ShadowCastingMode.TwoSided;

        //MAIN
        var main = ps.main;
        // No looping, no start speed and world simulation space mean particles stay where they
        // were emitted, even if the manager moves.
        main.loop = false;
        main.startSpeed = 0;
        main.maxParticles = 1000; //容量
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        //EMISSION
        var em = ps.emission;
        em.enabled = false;

        //SHAPE
        var shape = ps.shape;
        shape.enabled = false;

        //COLOR OVER LIFETIME
        var col = ps.colorOverLifetime;
        col.enabled = true;
        // Alpha stays at 1 until 99% of the lifetime, then drops to 0 in the last 1%.
        var grad = new Gradient();
        grad.alphaKeys = new GradientAlphaKey[]
        {
            new GradientAlphaKey(1, 0),
            new GradientAlphaKey(1, 0.99f),
            new GradientAlphaKey(0, 1),
        };
        grad.colorKeys = new GradientColorKey[]
        {
            new GradientColorKey(Color.white, 0),
            new GradientColorKey(Color.white, 1)
        };
        col.color = new ParticleSystem.MinMaxGradient(grad);

        //TEXTURE SHEET ANIMATION
        var tsa = ps.textureSheetAnimation;
        tsa.enabled = true;
        tsa.mode = ParticleSystemAnimationMode.Sprites;
        // This is a default linear frame curve; InitAnim replaces it when the animation has
        // frames.
        tsa.frameOverTime = new ParticleSystem.MinMaxCurve(1, AnimationCurve.Linear(0, 0, 1, 1));
    }
}
