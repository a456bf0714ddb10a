/*
 * Base for pooled visual effects. Spawn looks up a prefab by id, takes an instance from the pool,
 * places it, makes sure the requested component type is present, stores the per-frame callback and
 * calls Init to record the start time. Each Update runs that callback and returns the object to
 * the pool once normalizedTime reaches 1. A null duration keeps normalizedTime at 0, so such an
 * effect lives until something calls Recycle. useUnscaledTime selects the clock for both the start
 * time and the current time.
 */
using System;
using global::System.Collections.Generic;
using static GameCore.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCore {
    public class Effect : AgsBehaviour {
        public float initTime { get; protected set; }
        protected float globalTime => useUnscaledTime ? Time.unscaledTime : Time.time;
        /// <summary>
        /// Measured from the latest Init, which runs on every Spawn, so a reused pooled instance
        /// starts again at zero.
        /// </summary>
        public virtual float localTime => globalTime - initTime;
        /// <summary>
        /// The duration of the effect, represents the survival time. Null if infinite
        /// </summary>
        public virtual float? duration { get; set; } = 5;
        public virtual bool isInfinite => !duration.HasValue;
        public virtual void SetToInfiniteDuration() {
            duration = null;
        }

        /// <summary>
        /// From 0 to 1 if duration is not null, representing the local life ratio
        /// </summary>
        public virtual float normalizedTime => duration == null ? 0 : Mathf.Clamp01(localTime / Mathf.Max(duration.Value, 0.001f));
        public virtual bool useUnscaledTime { get; set; } = false;

        public SpriteRenderer sr => this.GetComponent(ref _sr);
        private SpriteRenderer _sr;
        public SpriteAnimator anim => this.GetComponent(ref _anim);
        private SpriteAnimator _anim;
        public Vector3 position {
            get => transform.position;
            set => transform.position = value;
        }

        public System.Action onUpdate { get; set; }

        /// <summary>
        /// Awake runs once per instance, so a reused pooled object keeps this layer and material.
        /// </summary>
        private void Awake() {
            gameObject.layer = GameLayer.Effect.index;
            if (sr != null) {
                sr.sharedMaterial = assetManager.Material.Get("sprite");
            }
        }

        protected virtual void Init() {
            initTime = globalTime;
        }

        protected virtual void Update() {
            onUpdate?.Invoke();
            // normalizedTime divides by the duration floored at 0.001, so a zero duration ends on
            // the first Update after any time passes; with duration 2, one second in gives 0.5.
            if (normalizedTime >= 1) {
                Recycle();
            }
        }

        public bool isLiving => gameObject.activeSelf;
        public void Recycle() {
            PoolManagerUtil.Recycle(this.transform);
        }

        public static Effect Spawn(string id, Vector3 pos, Action onUpdate = null) {
            return Spawn(id, pos, Vector3.one, onUpdate);
        }

        public static Effect Spawn(string id, Vector3 pos, Vector3 scale, Action onUpdate = null) {
            return Spawn<Effect>(id, pos, Quaternion.identity, scale, null, onUpdate);
        }

        public static T Spawn<T>(string id, Vector3 pos, Action onUpdate = null) where T : Effect {
            return Spawn<T>(id, pos, Vector3.one, onUpdate);
        }

        public static T Spawn<T>(string id, Vector3 pos, Vector3 scale, Action onUpdate = null) where T : Effect {
            return Spawn<T>(id, pos, Quaternion.identity, scale, null, onUpdate);
        }

        public static T Spawn<T>(string id, Vector3 pos, Quaternion rot, Vector3 scale, Transform parent = null, Action onUpdate = null) where T : Effect {
            // An unknown id returns null before anything is taken from the pool.
            var effectPrefab = assetManager.Effect.Get(id)?.transform;
            if (effectPrefab == null) {
                return null;
            }
            var effectTsm = PoolManagerUtil.Spawn(effectPrefab, parent);
            effectTsm.position = pos;
            // The scale argument multiplies the prefab's own scale; a prefab scale of 2 with a
            // scale of 0.5 gives 1.
            effectTsm.localScale = effectPrefab.localScale.Multiply(scale);
            effectTsm.rotation = rot;
            // T is added when the prefab lacks it, so one prefab can be spawned as any Effect
            // subclass.
            var effect = effectTsm.GetOrAddComponent<T>();
            // Assigned on every spawn, null included, so a callback from the instance's previous
            // use is dropped.
            effect.onUpdate = onUpdate;
            // duration is read live by normalizedTime, so callers can still set it after Spawn
            // returns.
            effect.Init();

            return effect;
        }
    }
}
