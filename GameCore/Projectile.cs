/*
 * Simulates a single projectile without a GameObject: a manager creates it, and its OnFixedUpdate
 * is called on each physics step. Emit must run once after position, velocity and lifetime are
 * set, because it records the start values that the range and lifetime properties rely on. Each
 * step moves the projectile, sphere-casts along the distance just travelled, and calls Hit for
 * each collider. It then counts down the lifetime and, when drawing is enabled, emits sprite
 * particles. Animations are read from the effect named by the config's modelId and are cached per
 * config in a dictionary shared by all projectiles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static UnityEngine.ParticleSystem;
using Object = UnityEngine.Object;

namespace GameCore
{
    public class Projectile
    {
        public Projectile()
        {
        }

        public Vector3 position { get; set; }

        public Vector3 velocity
        {
            // When overrideVelocity is set and returns a value, that value replaces direction
            // times speed. The setter never affects the override.
            get => overrideVelocity?.Invoke() ?? (direction * speed);
            set
            {
                // A zero velocity keeps the previous direction and only sets speed to 0, so the
                // heading is not lost.
                if (value != Vector3.zero)
                {
                    direction = value.normalized;
                }

                speed = value.magnitude;
            }
        }

        public float radius { get; set; }

        public float remainingLifetime { get; set; }

        /// <summary>
        /// This is the distance the projectile can cover at its launch speed. For example,
        /// startLifetime 2 and a start velocity of length 10 give 20.
        /// </summary>
        public float startRange => startLifetime * startSpeed;

        public float passedRange { get; private set; }


        public float remainingRange
        {
            // Range is derived from lifetime at the current speed, so setting it changes
            // remainingLifetime. For example, a range of 6 at speed 3 gives 2 seconds.
            get { return remainingLifetime * speed; }
            set { remainingLifetime = value / speed; }
        }

        public float speed { get; set; }
        public float startSpeed => startVelocity.magnitude;

        public float passedLifetime => startLifetime - remainingLifetime;

        public Color color { get; set; }
        public LayerMask layerMask { get; set; }

        public Func<RaycastHit, bool> checkHitToDie { get; set; }

        public Vector3 lastPosition { get; private set; }

        public float startLifetime { get; set; }
        public Vector3 startPosition { get; set; }
        public Vector3 startVelocity { get; set; }
        public Vector3 startDirection => startVelocity.normalized;
        public Vector3 direction { get; private set; }

        public Action onUpdate { get; set; }

        public Action onDestroy;

        public Character owner { get; set; }

        public Character.AttackArgs attackArgs { get; set; }

        public bool isSub => attackArgs?.isSub ?? false;
        public Func<Vector3?> overrideVelocity { get; set; }
        public float distanceFromOwner => owner != null ? (position - owner.position).magnitude : 0f;

        [HideInInspector]
        public readonly VarDict varDict = new();

        /// <summary>
        /// The parameterless GetOrCreateVar overload takes its key from the calling property's
        /// name, so each of these properties is stored in varDict under its own name, for example
        /// "piercingCount".
        /// </summary>
        public Var<double> piercingCount => GetOrCreateVar(0d);
        public Var<double> reflectingCount => GetOrCreateVar(0d);

        public Var<Character> parrySourceCharacter => GetOrCreateVar<Character>(defaultValue: null);
        public Var<Collider> piercingCollider => GetOrCreateVar<Collider>(defaultValue: null);
        public Var<Vector3> piercingDirection => GetOrCreateVar<Vector3>();

        public static Projectile Create(ConfigAccessor projectileConfig)
        {
            var instance = Singleton<ProjectileManager>.Instance.CreateProjectile();
            instance.Init(projectileConfig);
            return instance;
        }


        public string[] emitSoundIds => config?.emitSoundIds;
        public string[] hitSoundIds => config?.hitSoundIds;

        public Var<T> GetOrCreateVar<T>(string id, T initialValue = default)
        {
            return varDict.GetOrCreateVar<T>(id, initialValue);
        }

        public Var<T> GetOrCreateVar<T>(T defaultValue = default, [CallerMemberName] string key = null)
        {
            return varDict.GetOrCreateVar<T>(key, defaultValue);
        }

        public ConfigAccessor config { get; set; }

        private void Init(ConfigAccessor projectileConfig)
        {
            config = projectileConfig;
        }

        public virtual void DestroySelf()
        {
            Singleton<ProjectileManager>.Instance.DestroyProjectile(this);
            ShowAnim(animInfos?.dieAnim,position);
        }

        public void Emit()
        {
            // Lifetime is clamped to the range 0 to 120 seconds, so a value of 200 becomes 120 and
            // a negative value becomes 0. A lifetime of 0 makes isDied true right away.
            startLifetime = Mathf.Clamp(startLifetime, 0, 120f);
            remainingLifetime = startLifetime;
            lastPosition = position;
            // The start values are taken from the current state, so position and velocity must be
            // set before Emit is called.
            startVelocity = velocity;
            startPosition = position;
            passedRange = 0;
            direction = velocity.normalized;

            Util.PlaySoundWithRandomPitch(emitSoundIds);
            ShowAnim(animInfos?.emitAnim, position);
        }

        
        /// <summary>
        /// This buffer is static and shared by every projectile, so results are read right after
        /// each cast. A single cast reports at most 512 hits.
        /// </summary>
        static RaycastHit[] hitBuffer = new RaycastHit[512];

        /// <summary>
        /// Applied to the particle systems used to draw projectile sprites: it sets the renderer's
        /// sorting order and alignment, then scales and offsets the transform.
        /// </summary>
        private static Action<ParticleSystem> initPs = ps =>
        {
            var psr = ps.GetComponent<ParticleSystemRenderer>();
            psr.sortingOrder = 1;
            psr.alignment = ParticleSystemRenderSpace.Local;
            ps.transform.localScale = Util.modelScaleFor45DegreesCamera;
            ps.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        };

        internal virtual void OnFixedUpdate(bool allowRender, bool canRenderTail)
        {
            if (isDied)
            {
                return;
            }
            // The order matters. The raycast uses the lastPosition and direction that movement has
            // just set. A hit from the raycast sets remainingLifetime to 0, so UpdateLife destroys
            // the projectile in this same step.
            UpdateMovement();
            UpdateRaycast();
            UpdateLife();
            if (allowRender && color.a > 0)
            {
                RenderModel();
                if (canRenderTail)
                {
                    RenderTail();
                }
            }
        }

        private float fixedDeltaTime => Util.fixedDeltaTime;
        private float deltaTime => Util.deltaTime;

        private void UpdateLife()
        {
            // onDestroy runs before DestroySelf, so a handler can still read the projectile's
            // state. A projectile stopped by Die reaches this point in its next UpdateLife.
            remainingLifetime -= fixedDeltaTime;
            if (remainingLifetime <= 0)
            {
                onDestroy?.Invoke();
                DestroySelf();
            }
        }

        public bool isDied => remainingLifetime <= 0f;

        public void Die()
        {
            if(isDied)
                return;
            // Die only sets the lifetime to zero. The actual removal happens in UpdateLife.
            remainingLifetime = 0;
        }
        
        private void UpdateMovement()
        {
            lastPosition = position;

            var validMove = velocity * fixedDeltaTime;
            position += validMove;
            var diff = diffFromLastPosition;
                    
            if (diff != Vector3.zero)
            {
                // Direction follows the real displacement, so a projectile moved by
                // overrideVelocity still faces the way it actually went. When it did not move, the
                // old direction is kept.
                direction = diff.normalized;
            }
            // onUpdate runs after the move, so it sees the new position. passedRange then adds the
            // planned step rather than any change that onUpdate itself made.
            onUpdate?.Invoke();
            passedRange += validMove.magnitude;
        }

        public Vector3 diffFromLastPosition => position - lastPosition;


        private void UpdateRaycast()
        {
            var validMove = diffFromLastPosition;
            float dist = validMove.magnitude;
            if (dist < 0)
                dist = 0.01f;
            // The sphere is swept from the previous position across the distance moved this step,
            // with 0.2 added to the radius. Hits along the whole path are found, even when a step
            // is longer than the target.
            var hitNum = Physics.SphereCastNonAlloc(lastPosition, radius+0.2f,
                direction, hitBuffer, dist, layerMask);
            if (hitNum > 0)
            {
                for (int i = 0; i < hitNum; i++)
                {
                    var hit = hitBuffer[i];
                    // Once a hit has killed the projectile, the remaining hits in the buffer are
                    // ignored, so one step can damage only until the first killing hit.
                    if (isDied) // 命中至死亡,开始限制子弹击中
                    {
                        return;
                    }
                    if (hit.collider != null)
                    {
                        Hit(hit);
                    }
                }
            }
        }

        public RaycastHit currentHit { get; private set; }
        
        public void Hit(RaycastHit _hit)
        {
            currentHit = _hit;
            // currentHit is stored even for hits that do not kill. With no checkHitToDie, every
            // hit kills. A check that returns false lets the projectile pass through that
            // collider.
            if(checkHitToDie != null && !checkHitToDie(_hit))
                return;
            ShowAnim(animInfos?.hitAnim, position);
            Die();
        }

        private static Dictionary<ConfigAccessor, AnimInfos> animInfosDict =>
            Util.assetManager?.GetOrSetNewCache<Dictionary<ConfigAccessor, AnimInfos>>("Projectile/animInfoDict");

        /// <summary>
        /// The lookup is cached per instance. A null config gives null, which is not cached, so it
        /// is looked up again on each access.
        /// </summary>
        private AnimInfos animInfos => _animInfos ??= GetOrCreateAnimInfos(config);

        private AnimInfos _animInfos;

        private static AnimInfos GetOrCreateAnimInfos(ConfigAccessor config)
        {
            if (config == null)
            {
                return null;
            }

            AnimInfos info = null;
            // Projectiles that share a config share one AnimInfos, and it is built only on the
            // first request.
            if (!(animInfosDict?.TryGetValue(config, out info) ?? false))
            {
                return animInfosDict[config] = new AnimInfos(config);
            }

            return info;
        }

        public void RenderModel()
        {
            // The birth animation plays until its duration has passed since launch, and the idle
            // animation plays after that.
            if (animInfos?.birthAnim != null && passedLifetime < animInfos?.birthAnim.anim.duration)
            {
                RenderModel(animInfos?.birthAnim);
            }
            else
            {
                RenderModel(animInfos?.idleAnim);
            }
        }

        private void RenderModel(AnimInfo info)
        {
            var anim = info?.anim;
            if(anim?.frames == null)
                return;
            // The frame is chosen from the time elapsed since launch, wrapping around. For
            // example, with a duration of 0.5, 10 frames and 0.73 seconds passed, 14.6 wraps to
            // 4.6, which gives frame 4.
            var frameIndex = (int)Mathf.Repeat(passedLifetime / anim.duration * anim.frames.Count,anim.frames.Count);
            var frame = anim.frames.Elem(frameIndex);
            if(frame == null)
                return;
            
            // Each particle lives for two fixed steps and is emitted again every step, so the
            // sprite stays visible without gaps. Its size is the projectile's diameter.
            Singleton<SpriteParticleManager>.Instance?.Emit(frame.sprite, new EmitParams()
            {
                position = GetPos(info, position),
                startSize = radius * 2,
                startColor = color,
                rotation3D = GetAngle(info),
                startLifetime = Time.fixedDeltaTime*2f,
            },initPs);
        }
        
        public void RenderTail()
        { 
            var info = animInfos?.tailAnim;
            if(info == null)
                return;
            Vector3 angles = GetAngle(info);
            ShowAnim(info, position,angles);
        }

        private Vector3 GetPos(AnimInfo info, Vector3 pos)
        {
            // A grounded animation is drawn at height 0 whatever the projectile's y is.
            if(info is { grounded: true })
                pos.y = 0;
            return pos;
        }

        private Vector3 GetAngle(AnimInfo info)
        {
            // An animation marked velDir is rotated to the current direction. Any other animation
            // always uses the angle for Vector3.right.
            if(info is { velDir: true })
                return -Direction3DToEulerAngle(direction);
            else
            {
                return -Direction3DToEulerAngle(Vector3.right);
            }
        }
        
        private Vector3 Direction3DToEulerAngle(Vector3 dir) 
        { 
            // A vector with z equal to 0 is treated as a direction in the XY plane, and its y is
            // moved into z before the XZ angle is taken.
            if(dir.z==0) 
                dir = new Vector3(dir.x,0,dir.y); 
            Vector3 res = new Vector3 (); 
            res.z = -dir.normalized.ToVector2FromXZ().ToAngle(); 
            // For directions pointing toward negative x, the x rotation is set to 225 and the z
            // angle is negated.
            if(dir.x < 0) 
            { 
                res.x = 225f; 
                res.z = -res.z; 
            } 
            return res; 
        }
        
        class AnimInfo
        {
            public SpriteAnimation anim;
            public bool velDir;
            public bool grounded;

            public AnimInfo(SpriteAnimation anim)
            {
                this.anim = anim;
                // Only the commands "velDir" and "grounded" set flags, and any other command name
                // is ignored. A null animation gives both flags false.
                foreach (var command in anim?.commands.EmptyIfNull())
                {
                    switch (command?.name)
                    {
                        case "velDir":
                            velDir = true;
                            break;
                        case "grounded":
                            grounded = true;
                            break;
                    }
                }
            }
        }

        class AnimInfos
        {
            public AnimInfo idleAnim;
            public AnimInfo birthAnim;
            public AnimInfo dieAnim;
            public AnimInfo emitAnim;
            public AnimInfo hitAnim;
            public AnimInfo tailAnim;

            public AnimInfos(ConfigAccessor config)
            {
                // Each of the six animations below stays null when the effect, its SpriteAnimator
                // or the named animation is missing, and callers skip null ones.
                var animator = Util.assetManager.Effect.Get(config?.modelId)?.transform?.GetComponent<SpriteAnimator>();
                AnimInfo GetAnimInfo(string name)
                {
                    var anim = animator?.GetAnimation(name);
                    if (anim is { })
                    {
                        return new AnimInfo(anim);
                    }

                    return null;
                }

                idleAnim = GetAnimInfo("idle");
                birthAnim = GetAnimInfo("birth");
                tailAnim = GetAnimInfo("tail");
                hitAnim = GetAnimInfo("hit");
                dieAnim = GetAnimInfo("die");
                emitAnim = GetAnimInfo("emit");
            }
        }

        void ShowAnim(AnimInfo info, Vector3 pos)
        {
            if (info == null)
            {
                return;
            }

            ShowAnim(info, pos, GetAngle(info));
        }

        void ShowAnim(AnimInfo info, Vector3 pos, Vector3 angle)
        {
            if (info == null)
            {
                return;
            }

            // A one-shot effect whose particle lasts exactly one run of the animation, unlike
            // RenderModel, which redraws a single frame on each step.
            Singleton<SpriteParticleManager>.Instance.Emit(info.anim, new EmitParams()
            {
                position = GetPos(info, pos),
                startSize = radius * 2,
                startColor = color,
                rotation3D = angle,
                startLifetime = info.anim.duration
            }, initPs);
        }
    }
}
