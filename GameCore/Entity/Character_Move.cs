/*
 * Moves a character: speed and stamina, a stamina bar, positioning, knockback and dash setup.
 * Position changes go through the nav agent, else the rigidbody, else the transform. Draining
 * stamina to zero starts a punishment that blocks dashing until stamina refills to the maximum.
 * Knockback runs as a takeImpact state that returns to the default state after its duration. Dash
 * only builds its args and enters the dash-prepare state.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Animations;

namespace GameCore
{
    partial class Character
    {
        #region Move
        [HideInInspector]
        public Var<double> moveSpeed { get { return GetOrCreateVarNumber(ConfigIds.field_moveSpeed); } }
        public Var<double> stamina = new Var<double>();
        Vector3 _moveDirection;
        public Vector3 moveDirection
        {
            get { return _moveDirection; }
            // The previous value is saved, not the new one. Setting (1,0,0) and then zero leaves
            // lastValidMoveDirection at (1,0,0), but setting (1,0,0) and then (0,1,0) also leaves
            // it at (1,0,0).
            set
            {
                if (_moveDirection != Vector3.zero) lastValidMoveDirection = _moveDirection;
                _moveDirection = value;
            }
        }
        public Vector3 lastValidMoveDirection { get; private set; }
        RadialBar radialBar;
        RadialBar radialBarOrCreate
        {
            get { return radialBar ?? (radialBar = CreateRadialBar()); }
        }
        RadialBar CreateRadialBar()
        {
            var b = RadialBar.Create();
            b.transform.SetParent(transform);
            b.transform.localPosition = new Vector3(0.5f, 1.5f, -0.1f);
            return b;
        }
        /// <summary>
        /// Stamina starts at maxStamina, and every change is clamped to 0 up to maxStamina. Hitting
        /// 0 sets punishment, and only reaching the maximum clears it. With max 100, dropping to 0
        /// turns the bar red, 50 is still red, and 100 turns it green. The bar shows stamina over
        /// max, and its "hide" updater deactivates it once full.
        /// </summary>
        void InitMovement()
        {
            stamina.value = maxStamina;
            stamina.onProcessChange.AddListener((v, prev) => Math.Clamp(v, 0, maxStamina));
            stamina.onChanged.AddListener((v, prev) =>
            {
                if (v <= 0) isStaminaPunishing = true;
                else if (v >= maxStamina) isStaminaPunishing = false;
                var b = radialBarOrCreate;
                b.fillAmount = (float)((double)stamina / maxStamina);
                b.fillColor = isStaminaPunishing ? ThemeColors.red : ThemeColors.green;
                b.SetActive(true);
                AgsUtil.SetUpdater(b, "hide", () =>
                {
                    if (b.fillAmount >= 1) b.SetActive(false);
                });
            });
        }

        /// <summary>
        /// An agent on the nav mesh warps. An agent off the mesh is disabled while the position is
        /// written directly, then re-enabled. Without an agent the rigidbody moves, and without
        /// either the position is set.
        /// </summary>
        public void MovePosition(Vector3 newPos)
        {
            if (navAgent != null)
            {
                if (navAgent.isOnNavMesh)
                {
                    navAgent.Warp(newPos);
                }
                else
                {
                    navAgent.enabled = false;
                    position = newPos;
                    navAgent.enabled = true;
                }
            }
            else
            if (rb != null) rb.MovePosition(newPos);
            else position = newPos;
        }
        void SetNavAgentEnabled(bool v)
        {
            if (v) navAgentOrCreate.enabled = true;
            else if (navAgent != null) navAgent.enabled = v;
        }
        [HideInInspector]
        public bool navAgentEnabled
        {
            get { return navAgent != null && navAgent.enabled; }
            set
            {
                SetNavAgentEnabled(value);
            }
        }

        /// <summary>
        /// Unlike setting allowNavAgent to false, this also clears the reference.
        /// </summary>
        public void DestroyNavAgent()
        {
            if (navAgent != null)
            {
                Destroy(navAgent);
                navAgent = null;
            }
        }
        public bool hasNavAgent { get { return navAgent != null; } }

        /// <summary>
        /// Within 0.1 of the target the character plays idle and stops. Zero speed returns before
        /// any animation. The model faces left when the target is to the left. Off the agent, each
        /// frame moves deltaTime times speed toward the target, so speed 5 at 0.02 s steps 0.1.
        /// </summary>
        public void UpdateMoveTo(Vector3 destPos)
        {
            var diff = destPos - position;
            if (diff.magnitude < .1f)
            {
                model.PlayAnim("idle", diff.normalized);
                return;
            }
            var moveSpeed = this.moveSpeed;
            if (moveSpeed == 0) return;
            if (moveSpeed > 0 || attackRange > 0)
            {
                model.flipX = diff.x < 0;
            }
            model?.PlayAnim("move", diff.normalized);
            if (navAgent != null)
            {
                SetNavAgentDestination(destPos);
            }
            else if (rb)
            {
                rb.MovePosition(Vector3.MoveTowards(rb.position, destPos, (float)(Util.deltaTime * moveSpeed)));
            }
            else
            {
                position = Vector3.MoveTowards(position, destPos, (float)(Util.deltaTime * moveSpeed));
            }
        }

        /// <summary>
        /// Only the agent's path is reset; rigidbody and transform movement stop when UpdateMoveTo
        /// is no longer called.
        /// </summary>
        public void StopMoveTo()
        {
            if (navAgent != null) navAgent.ResetPath();
        }

        /// <summary>
        /// The teleport effect plays at both the old and new positions around the move.
        /// </summary>
        public void Teleport(Vector3 pos)
        {
            Util.SpawnSpriteParticleEffect("teleport", position);
            Util.PlaySoundWithRandomPitch(SoundIds.teleport);
            MovePosition(pos);
            Util.SpawnSpriteParticleEffect("teleport", pos);
        }

        #region Set Nav Agent Destination
        /// <summary>
        /// The character is moved when the stage clamp changes its position, and also whenever the
        /// agent is off the nav mesh.
        /// </summary>
        public void ClampInStage()
        {
            var posChanged = Util.stage.TryClampPosition(position, out var newPos);
            if (navAgent != null && !navAgent.isOnNavMesh) posChanged = true;
            if (posChanged) MovePosition(newPos);
        }
        public void SetNavAgentDestination(Vector3 pos)
        {
            ClampInStage();
            if (navAgent != null)
            {
                navAgent.SetDestination(pos);
            }
        }
        #endregion

        public virtual void UpdateMove()
        {

        }
        #endregion

        #region Take Impact
        public ProcessValueEvent<Vector3> onProcessTakeImpact { get { return (ProcessValueEvent<Vector3>)this.GetOrCreateEvent<ProcessValueEvent<Vector3>>(nameof(onProcessTakeImpact)); } }
        public static string stateId_takeImpact { get { return ConfigIds.chaState_takeImpact; } }
        /// <summary>
        /// The processed velocity is ignored if it is zero or the character is not living. The
        /// shared takeImpact state gets its update overwritten each call, moving by velocity times
        /// deltaTime per frame and clamping into the stage until the duration ends. For example,
        /// (10,0,0) for 0.1 s travels about 1 unit.
        /// </summary>
        public virtual void TakeImpact(Vector3 velocity, float duration = 0.1f)
        {
            velocity = onProcessTakeImpact?.Invoke(velocity) ?? velocity;
            if (velocity == Vector3.zero) return;
            if (nonLife) return;
            var state = stateMachineOrCreate.GetOrCreateState(stateId_takeImpact);
            state.update = () =>
            {
                MovePosition(position + velocity * Util.deltaTime);
                ClampInStage();
            };
            state.SetTransitionToDefaultState(duration);
            stateMachineOrCreate.EnterState(stateId_takeImpact);
        }
        #endregion

        #region Dash
        public float lastDashTime { get; set; }
        /// <summary>
        /// finalDuration uses an explicit duration first, then distance over speed, then 1; a 6
        /// unit dash at speed 12 lasts 0.5. cooldownDuration is 1 / cooldownSpeed, so 2 gives 0.5
        /// and 0 gives 0.
        /// </summary>
        public class DashArgs
        {
            public double distance;
            public double speed;
            public double duration;
            public double readyDuration;
            public double cooldownSpeed;
            public bool isWarp;
            public Vector3 destPosition { get; set; }
            public Vector3 startPosition { get; set; }
            public Vector3 diff { get { return destPosition - startPosition; } }
            public double finalDuration
            {
                get { return duration > 0 ? duration : (speed > 0 ? diff.magnitude / speed : 1); }
            }
            public double backswingDuration;
            public double cooldownDuration
            {
                get { return cooldownSpeed > 0 ? 1 / cooldownSpeed : 0; }
            }
            public bool allowGhostEffect { get { return !isWarp; } }
            public string soundId;
        }

        public Var<double> maxStamina { get { return GetOrCreateVarNumber(ConfigIds.field_maxStamina); } }
        public bool isStaminaPunishing { get; private set; }
        public AgsAction onDashStart { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onDashStart)); } }
        public AgsAction onDashEnd { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onDashEnd)); } }

        public State currentState { get { return stateMachine?.currentState; } }
        /// <summary>
        /// Covers the three dash phases in the normal state machine.
        /// </summary>
        public bool isDashing
        {
            get
            {
                return currentState?.id == ConfigIds.chaState_dashPrepare
                || currentState?.id == ConfigIds.chaState_dashPerform
                || currentState?.id == ConfigIds.chaState_dashBackswing;
            }
        }
        /// <summary>
        /// Stops short of the target by the overlap offset, and the clamped dash cannot go beyond
        /// the dash distance.
        /// </summary>
        public void DashToSideOf(Character cha)
        {
            if (cha == null) return;
            var dir = (cha.position - position).normalized;
            var dist = Vector3.Distance(cha.position, position) - GetOffsetToAvoidOverlap(cha);
            Dash(position + dir * dist, true);
        }
        /// <summary>
        /// Each call replaces currentDashArgs with freshly processed args, even when the dash is
        /// then aborted. Without destPos the target is moveDirection times distance, so a zero
        /// moveDirection gives a dash shorter than 0.01 and nothing is entered.
        /// </summary>
        public void Dash(Vector3? destPos = null, bool clampDistance = false)
        {
            if (isStaminaPunishing) return;
            currentDashArgs = NewDashArgs();
            var start = position;
            var dist = (float)currentDashArgs.distance;
            var dir = moveDirection.normalized;
            var dest = destPos ?? (position + dir * dist);
            if (clampDistance)
            {
                var diff = dest - start;
                dest = start + diff.normalized * Mathf.Min(dist, diff.magnitude);
            }
            currentDashArgs.startPosition = start;
            currentDashArgs.destPosition = dest;
            if (Vector3.Distance(currentDashArgs.destPosition, currentDashArgs.startPosition) < .01f) return;
            stateMachineOrCreate.EnterState(ConfigIds.chaState_dashPrepare);
        }

        #region Event
        DashArgs _currentDashArgs;
        [ShowMembersInInspector(foldout = false)]
        public DashArgs currentDashArgs
        {
            get { return _currentDashArgs ?? (_currentDashArgs = NewDashArgs()); }
            set { _currentDashArgs = value; }
        }

        public ProcessValueEvent<DashArgs> onProcessNewDashArgs { get { return (ProcessValueEvent<DashArgs>)this.GetOrCreateEvent<ProcessValueEvent<DashArgs>>(nameof(onProcessNewDashArgs)); } }
        /// <summary>
        /// Fresh default args pass through the processing event, and a null result keeps the
        /// unprocessed args.
        /// </summary>
        public DashArgs NewDashArgs()
        {
            var args = new DashArgs();
            args = onProcessNewDashArgs?.Invoke(args) ?? args;
            return args;
        }

        /// <summary>
        /// Only the x sign matters: a negative x gives y = 180, and anything else gives all zeros.
        /// </summary>
        public static Vector3 Direction3DToEulerAngle(Vector3 dir)
        {
            var r = new Vector3();
            if (dir.x < 0) r.y = 180;
            return r;
        }
        #endregion
        #endregion
    }
}
