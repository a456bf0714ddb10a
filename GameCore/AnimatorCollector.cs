/*
 * Wraps the three animation systems a hierarchy may use (SpriteAnimator, legacy Animation and
 * Mecanim Animator) behind one AnimatorInfo API, so callers can play, query and trigger clips by
 * name without knowing which system is present. GetAnimatorInfos walks a target and its children,
 * and for each Transform the private helpers create one wrapper per matching component type. The
 * MonoBehaviour caches that list in anims on Awake through TryCache. Its Play, Playback and query
 * methods then fan out to every cached entry, so one name is sent to all the systems found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using Object = UnityEngine.Object;

namespace GameCore
{
    public class AnimatorCollector : MonoBehaviour
    {
        /// <summary>
        /// Base wrapper with no-op defaults; each subclass overrides only what its system supports,
        /// so an unsupported call does nothing and an unsupported query returns 0, null or false.
        /// </summary>
        public abstract class AnimatorInfo
        {
            public Component component;
            /// <summary>
            /// Blend time in seconds that the legacy and Mecanim wrappers pass to their cross-fades
            /// when a clip starts.
            /// </summary>
            public float crossFadeDuration = 0.1f;

            public AnimatorInfo()
            {
                Init();
            }

            protected virtual void Init()
            {
            }

            public virtual bool hasComponent => false;
            /// <summary>
            /// Does nothing when the name is already the playing one, so calling it every frame
            /// keeps a clip running instead of restarting it; Playback is the unconditional
            /// restart.
            /// </summary>
            public void Play(string clipName)
            {
                if (playingAnimationName == clipName) return;

                Playback(clipName);
            }

            public virtual void Play(string clipName, float normalizedTime, float speed = 1)
            {
            }

            public void Playback(string clipName)
            {
                // Restarts from the beginning: normalized time 0 at the default speed 1.
                Play(clipName, 0);
            }

            public virtual float GetAnimationDuration(string clipName)
            {
                return 0;
            }

            public virtual float normalizedTime => 0;
            public virtual string playingAnimationName => null;

            /// <summary>
            /// アニメーションクリップを有効化時から自動で再生
            /// </summary>
            public virtual void AllowPlaybackOnEnable(bool v)
            {
            }

            public virtual void ResetTrigger(string name)
            {
            }

            public virtual void SetTrigger(string name)
            {
            }

            public virtual bool HasState(string name)
            {
                return false;
            }
            public virtual bool HasParameter(string name)
            {
                return false;
            }

            public virtual IEnumerable<string> GetAnimationNames()
            {
                return null;
            }
        }
        
        public abstract class AnimatorInfo<T> : AnimatorInfo where T : Component
        {
            /// <summary>
            /// Hides the base field with a typed view; the getter uses as, so a component of
            /// another type reads as null.
            /// </summary>
            public new T component
            {
                get => base.component as T;
                set => base.component = value;
            }

            /// <summary>
            /// Compares through UnityEngine.Object equality, so a destroyed component also counts
            /// as absent.
            /// </summary>
            public override bool hasComponent => base.component != null;
        }

        public class SpriteAnimatorInfo : AnimatorInfo<SpriteAnimator>
        {
            public override float normalizedTime => component.normalizedTime;
            public override string playingAnimationName => component.playingAnimation?.name;

            public override float GetAnimationDuration(string clipName)
            {
                return component?.GetAnimation(clipName)?.duration ?? 0;
            }

            public override void Play(string name, float normalizedTime, float speed = 1)
            {
                component.Play(name);
                component.normalizedTime = normalizedTime;
            }

            public override void AllowPlaybackOnEnable(bool v)
            {
                component.playbackOnEnable = v;
            }

            public override bool HasState(string name)
            {
                return component.GetAnimation(name) != null;
            }
            
            public override IEnumerable<string> GetAnimationNames()
            {
                // Null entries in the animation list yield null names rather than being skipped.
                return component.animations?.Select(x => x?.name);
            }
        }

        public class LegacyAnimatorInfo : AnimatorInfo<Animation>
        {
            /// <summary>
            /// Time.time at which the clip would have been at normalized time 0, so elapsed time
            /// can be derived later.
            /// </summary>
            private float lastPlayStartTime;
            private float playingAnimDur => playingAnimClip?.length ?? 0;
            private float playPassedTime => Time.time - lastPlayStartTime;
            private AnimationState playingAnimState => component[playingAnimationName];

            /// <summary>
            /// Elapsed time scaled by the state's speed, divided by clip length and not wrapped, so
            /// it passes 1 once the clip runs past its end. Example: a 2 s clip started at 0.5 when
            /// Time.time was 10 gives lastPlayStartTime 9; at Time.time 10.5 with speed 1 this
            /// returns 1.5 / 2 = 0.75.
            /// </summary>
            public override float normalizedTime => playingAnimDur <= 0 ? 0 : (playPassedTime * playingAnimState.speed) / playingAnimDur;
            public override string playingAnimationName => playingAnimClip?.name;
            private AnimationClip playingAnimClip;

            public override float GetAnimationDuration(string clipName)
            {
                return component?.GetClip(clipName)?.length ?? 0;
            }

            public override void Play(string name, float normalizedTime, float speed = 1)
            {
                // Returning early for unknown names also keeps playingAnimClip non-null for the
                // length read below.
                if (!HasState(name)) return;
                // PlayMode.StopAll fades out every other animation on this component while
                // blending into the new one.
                component.CrossFade(name, crossFadeDuration, PlayMode.StopAll);
                playingAnimClip = component?.GetClip(name);

                // Backdates the start so the elapsed-time formula in normalizedTime reproduces the
                // requested starting point.
                lastPlayStartTime = Time.time - playingAnimClip.length * normalizedTime;

                var state = component[name];
                if (state != null)
                {
                    state.normalizedTime = normalizedTime;
                    state.speed = speed;
                }
            }

            public override bool HasState(string name)
            {
                return component.GetClip(name) != null;
            }

            public override IEnumerable<string> GetAnimationNames()
            {
                return component.GetStates()?.Select(x => x?.name);
            }
        }

        public class MecanimAnimatorInfo : AnimatorInfo<Animator>
        {
            /// <summary>
            /// Reads layer 0 only.
            /// </summary>
            public override float normalizedTime => component.GetCurrentAnimatorStateInfo(0).normalizedTime;
            /// <summary>
            /// Takes the first clip reported on layer 0; when none is reported it falls back to the
            /// name last passed to Play.
            /// </summary>
            public override string playingAnimationName => component.GetCurrentAnimatorClipInfo(0)?.Elem(0).clip?.name ?? m_playingAnimationName;
            private string m_playingAnimationName;
            /// <summary>
            /// Animator speed from before any temporary change made by Play; it is non-null only
            /// while a scaled speed is waiting to be restored.
            /// </summary>
            private float? m_baseSpeed;

            public override float GetAnimationDuration(string clipName)
            {
                return component?.GetCilp(clipName)?.length ?? 0;
            }
            
            public override void Play(string clipName, float normalizedTime, float speed = 1)
            {
                if(!component.GetActiveInHierarchy()
                   || !HasState(clipName)) return;
                m_playingAnimationName = clipName;

                // Layer 0, with the start offset converted to seconds: normalized time 0.5 on a 2
                // s clip starts 1 s in.
                component.CrossFadeInFixedTime(clipName, crossFadeDuration, 0, normalizedTime * GetAnimationDuration(clipName));
                
                if (speed != 1)
                {
                    // Scales from the remembered base speed rather than the current one, so
                    // overlapping calls don't compound: base 1, then Play at speed 2 gives 2, and
                    // a second Play at 3 before the restore gives 3, not 6.
                    var prevSpeed = m_baseSpeed ?? component.speed;
                    m_baseSpeed = prevSpeed;
                    component.speed = prevSpeed * speed;
                    
                    // The clip duration is passed as the time span; the callback restores the base
                    // speed and clears m_baseSpeed so the next scaled Play reads the live speed
                    // again.
                    TelvirixUtil.SetUpdaterForSeconds(component, "TempSetSpeed", GetAnimationDuration(clipName), null, ()=>
                    {
                        component.speed = prevSpeed;
                        m_baseSpeed = null;
                    });
                }
            }

            public override void ResetTrigger(string name)
            {
                component.ResetTrigger(name);
            }

            public override void SetTrigger(string name)
            {
                component.SetTriggerIfExists(name);
            }

            public override bool HasState(string name)
            {
                return component.HasState(name);
            }

            public override bool HasParameter(string name)
            {
                return component.HasParameter(name);
            }
            
            public override IEnumerable<string> GetAnimationNames()
            {
                // Lists clip names from the runtime controller; a missing controller yields null.
                return component.runtimeAnimatorController?.animationClips?.Select(x => x.name);
            }
        }

        /// <summary>
        /// Filled by TryCache; entries may be null, and the loops below skip them.
        /// </summary>
        public List<AnimatorInfo> anims;

        private void Awake()
        {
            TryCache();
        }

        public static IEnumerable<string> GetAnimationNames(Component comp)
        {
            // Builds fresh wrappers for comp's hierarchy without touching any cache, so it also
            // works on objects that have no AnimatorCollector.
            return GetAnimatorInfos(comp)
                   .SelectManyOrEmpty(x => x?.GetAnimationNames());
        }

        public IEnumerable<string> GetAnimationNames()
        {
            // A system that returns null names contributes nothing instead of throwing.
            return anims.SelectMany(x => x.GetAnimationNames() ?? Enumerable.Empty<string>());
        }

        public float GetAnimationDuration(string name)
        {
            // Longest duration among the systems that know the name, with 0 from those that don't;
            // Enumerable.Max throws if anims is empty.
            return anims.Max(x => x.GetAnimationDuration(name));
        }

        public void ForeachAnims(Action<AnimatorInfo> action)
        {
            for (var i = 0; i < anims.Count; i++)
            {
                var info = anims[i];
                if (info == null) continue;
                action(info);
            }
        }

        /// <summary>
        /// Restarts animName on every non-null cached entry; a missing list is a no-op.
        /// </summary>
        public void Playback(string animName)
        {
            if (anims == null) return;
            for (var i = 0; i < anims.Count; i++)
            {
                var info = anims[i];
                if (info == null) continue;
                info.Playback(animName);
            }
        }
        public void Play(string animName, float normalizedTime, float speed = 1)
        {
            if (anims == null) return;
            for (var i = 0; i < anims.Count; i++)
            {
                var info = anims[i];
                if (info == null) continue;
                info.Play(animName, normalizedTime, speed);
            }
        }
        
        public bool AnyAnim(Func<AnimatorInfo, bool> f)
        {
            // False when the list is missing or empty; null entries are never passed to f.
            return anims?.Any(x => x != null && f(x)) ?? false;
        }

        public void TryCache()
        {
            // Builds only when anims is null, so a list already assigned, even an empty one, is
            // kept.
            anims = anims ?? GetAnimatorInfos(this).ToList();
        }

        public static IEnumerable<AnimatorInfo> GetAnimatorInfos(Component target)
        {
            if (target == null) yield break;

            // GetComponentsInChildren includes target's own Transform and, called with no
            // argument, skips inactive GameObjects.
            foreach (var t in target.GetComponentsInChildren<Transform>())
            {
                foreach (var info in _GetAnimatorInfos(t))
                {
                    if (info == null) continue;
                    // Skips the null slots that _GetAnimatorInfos yields for component types a
                    // Transform lacks.
                    if (!info.hasComponent) continue;
                    
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Returns GetComponent's result through result, along with whether it was found.
        /// </summary>
        static bool TryGetComponent<T>(Component comp, out T result) where T : Component
        {
            result = comp.GetComponent<T>();
            if (result != null)
            {
                return true;
            }
            return false;
        }

        private static IEnumerable<AnimatorInfo> _GetAnimatorInfos(Component target)
        {
            if (!target) yield break;

            // Yields three items in this fixed order, with null for each type the Transform lacks;
            // the caller filters them out.
            yield return GetCompInfo<SpriteAnimatorInfo, SpriteAnimator>(target);
            yield return GetCompInfo<LegacyAnimatorInfo, Animation>(target);
            yield return GetCompInfo<MecanimAnimatorInfo, Animator>(target);
        }
        
        private static T GetCompInfo<T, TComp>(Component target) where T : AnimatorInfo, new() where TComp : Component
        {
            TComp legacyAnimation;
            if (target.TryGetComponent(out legacyAnimation))
            {
                // Here component is the untyped AnimatorInfo field, because T is constrained only
                // to AnimatorInfo.
                return new T()
                {
                    component = legacyAnimation,
                };
            }
            return null;
        }
    }
}
