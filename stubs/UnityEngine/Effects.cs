// Stand-in for UnityEngine (the Unity engine): particles, animation and audio. Nothing is simulated,
// animated or played; they hold the values set on them. An animator state without clips is over at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemAnimationMode { Grid, Sprites }
    public enum ParticleSystemRenderSpace { View, Local }
    public enum ParticleSystemRenderMode { Billboard, HorizontalBillboard }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        MinMaxCurve m_StartSize = 1, m_StartLifetime = 5, m_StartSpeed = 5, m_StartRotation = 0, m_FrameOverTime = 0;
        MinMaxGradient m_ColorOverLifetime = new(Color.white);
        bool m_Loop = true, m_Emission = true, m_Shape = true, m_Color, m_Sheet;
        int m_MaxParticles = 1000, m_Count;
        float m_RateOverDistance;
        ParticleSystemSimulationSpace m_Space;
        ParticleSystemAnimationMode m_SheetMode;
        Vector3 m_ShapeScale = Vector3.one;
        List<Sprite> m_Sprites = new();

        public MainModule main => new(this);
        public EmissionModule emission => new(this);
        public ShapeModule shape => new(this);
        public ColorOverLifetimeModule colorOverLifetime => new(this);
        public TextureSheetAnimationModule textureSheetAnimation => new(this);

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { m_Count = 0; if (withChildren) Children(p => p.m_Count = 0); }
        public void Emit(int count) => m_Count = Math.Min(m_MaxParticles, m_Count + count);
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        void Children(Action<ParticleSystem> a)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p);
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMax = constant; mode = ParticleSystemCurveMode.Constant; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { curveMultiplier = multiplier; this.curve = curve; mode = ParticleSystemCurveMode.Curve; }
            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { this.gradient = gradient; }
        }

        public struct EmitParams
        {
            public Vector3 position, rotation3D;
            public float startSize, startLifetime, rotation;
            public Color32 startColor;
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public MinMaxCurve startSize { get => s.m_StartSize; set => s.m_StartSize = value; }
            public MinMaxCurve startLifetime { get => s.m_StartLifetime; set => s.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => s.m_StartSpeed; set => s.m_StartSpeed = value; }
            public MinMaxCurve startRotation { get => s.m_StartRotation; set => s.m_StartRotation = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public int maxParticles { get => s.m_MaxParticles; set => s.m_MaxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_Space; set => s.m_Space = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Emission; set => s.m_Emission = value; }
            public MinMaxCurve rateOverDistance { get => s.m_RateOverDistance; set => s.m_RateOverDistance = value.constant; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Shape; set => s.m_Shape = value; }
            public Vector3 scale { get => s.m_ShapeScale; set => s.m_ShapeScale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Color; set => s.m_Color = value; }
            public MinMaxGradient color { get => s.m_ColorOverLifetime; set => s.m_ColorOverLifetime = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_Sheet; set => s.m_Sheet = value; }
            public ParticleSystemAnimationMode mode { get => s.m_SheetMode; set => s.m_SheetMode = value; }
            public MinMaxCurve frameOverTime { get => s.m_FrameOverTime; set => s.m_FrameOverTime = value; }
            public void AddSprite(Sprite sprite) => s.m_Sprites.Add(sprite);
        }
    }

    public enum ParticleSystemCurveMode { Constant, Curve }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.5f;
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
    }

    // ---- animation ----


    public sealed class AnimationClip : Object
    {
        readonly Dictionary<(string, Type, string), AnimationCurve> m_Curves = new();
        public float length
        {
            get
            {
                float l = 0;
                foreach (var c in m_Curves.Values) if (c.length > 0) l = Math.Max(l, c[c.length - 1].time);
                return l;
            }
        }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null) m_Curves.Remove((relativePath, type, propertyName));
            else m_Curves[(relativePath, type, propertyName)] = curve;
        }
        public void ClearCurves() => m_Curves.Clear();
    }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips => Array.Empty<AnimationClip>();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Overrides = new();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get => m_Overrides.TryGetValue(name, out var c) ? c : null;
            set => m_Overrides[name] = value;
        }
        public override AnimationClip[] animationClips => runtimeAnimatorController?.animationClips ?? Array.Empty<AnimationClip>();
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash, shortNameHash;
        public float normalizedTime;
        public bool IsName(string name) { var h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }


    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public enum AvatarIKGoal { }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new();
        int m_State;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public int layerCount => 1;
        public AnimatorControllerParameter[] parameters => Array.Empty<AnimatorControllerParameter>();

        // A CRC-32 of the name: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public bool HasState(int layerIndex, int stateID) => false;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = StringToHash(stateName);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => m_State = stateNameHash;
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer);
        public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1, float fixedTime = 0) => Play(stateName);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new() { shortNameHash = m_State, fullPathHash = m_State, normalizedTime = 1 };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => Array.Empty<AnimatorClipInfo>();

        public void SetTrigger(int id) => m_Params[id] = true;
        public void ResetTrigger(string name) => m_Params.Remove(StringToHash(name));
        public void SetBool(int id, bool v) => m_Params[id] = v;
        public void SetFloat(int id, float v) => m_Params[id] = v;

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        public float speed { get; set; } = 1;
        public float length => clip?.length ?? 0;
    }

    // Legacy animation: keeps its clips and which is "playing"; no time passes in a state.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new();
        public AnimationClip clip { get; set; }
        public AnimationState this[string name] => m_States.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_States.Add(new AnimationState { clip = clip, name = newName });
        }
        void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var s = this[animation];
            if (s == null) return false;
            foreach (var o in m_States) if (o != s) o.enabled = false;
            s.enabled = true;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        public void Rewind() { foreach (var s in m_States) s.time = 0; }
        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
    }

    // ---- audio ----

    public enum AudioType { MPEG = 13, OGGVORBIS = 14 }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    // Plays nothing; holds its clip and settings. It is playing from Play until Stop, or, for a clip that does not
    // loop, until the clip's length has passed on the unscaled clock (time spent paused not counted).
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;
        float m_StartTime, m_PauseTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool isPlaying => m_Playing && !m_Paused && clip != null && (loop || Time.unscaledTime - m_StartTime < clip.length);

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Time.unscaledTime;
        }

        public void Stop() => m_Playing = m_Paused = false;

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PauseTime = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartTime += Time.unscaledTime - m_PauseTime;
        }
    }

    // Distorts nothing; holds its level (0..1).
    public sealed class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel { get; set; } = 0.5f;
    }

}
