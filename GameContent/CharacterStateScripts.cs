using GameCore;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GameContent
{
    public static class CharacterStateScripts
    {
        static Dictionary<string, CharacterStateScript> _dict;
        public static Dictionary<string, CharacterStateScript> dict => _dict ?? (_dict = new Dictionary<string, CharacterStateScript>());

        public static CharacterStateScript DefineAI(Action<Character, State> init, [CallerMemberName] string stateId = null)
        {
            return Define(init, true, stateId);
        }

        public static CharacterStateScript Define(Action<Character, State> init, [CallerMemberName] string stateId = null)
        {
            return Define(init, false, stateId);
        }

        static CharacterStateScript Define(Action<Character, State> init, bool isAI, [CallerMemberName] string stateId = null)
        {
            var ss = new CharacterStateScript(stateId)
            {
                init = init,
                isAI = isAI,
            };
            dict[stateId] = ss;
            return ss;
        }

        public static CharacterStateScript chaState_birth = Define((cha, s) =>
        {
            var dur = 0f;
            s.enter = () =>
            {
                dur = cha.model?.GetAnimDuration("birth") ?? 0;
                if (dur > 0)
                {
                    cha.model?.PlayAnim("birth");
                }
            };
            s.SetTransition(chaState_idle.id, () => s.localTime >= dur);
        });

        public static CharacterStateScript chaState_idle = Define((cha, s) =>
        {
            s.enter = () =>
            {
                cha.model?.PlayAnim("idle", cha.moveDirection);
                if (cha.rb)
                {
                    cha.rb.velocity = Vector3.zero;
                }
            };
            s.SetTransition(chaState_move.id, () => cha.moveDirection.magnitude > 0);
            s.SetTransition(chaState_die.id, () => cha?.isDied ?? false);
        });

        public static CharacterStateScript chaState_die = Define((cha, s) =>
        {
            s.enter = () =>
            {
                if (cha.rb)
                {
                    cha.rb.velocity = Vector3.zero;
                }
                cha.model.PlayAnim("die", "back");
            };
            s.SetTransition(chaState_idle.id, () => cha?.isDied == false);
            s.SetTransition(chaState_destroy.id, () => cha?.destroyOnDie ?? false);
        });

        public static CharacterStateScript chaState_move = Define((cha, s) =>
        {
            s.update = cha.UpdateMove;
            s.SetTransition(chaState_idle.id, () => cha.moveDirection.magnitude < 0.1f);
            s.SetTransition(chaState_die.id, () => cha.isDied);
        });

        public static CharacterStateScript chaState_destroy = Define((cha, s) =>
        {
            s.update = () =>
            {
                if (s.localFrameCount >= 1)
                {
                    cha.DestroySelf();
                }
            };
        });

        public static CharacterStateScript chaState_attackPrepare = Define((cha, s) =>
        {
            s.enter = () =>
            {
                if (cha.onInjectAttackPrepare.Invoke())
                {
                    return;
                }
                var args = cha.currentAttackArgs;
                if (args is null)
                {
                    return;
                }
                cha.model?.PlayAnim("attackPrepare");
                if (args.prepareDuration <= 0)
                {
                    return;
                }
                var anglePerEmit = args.projectileAngle;
                var muzzlePos = args.muzzlePosition;
                var effectMuzzlePos = muzzlePos?.SetY(0);
                if (effectMuzzlePos is null)
                {
                    return;
                }
                for (int i = 0; i < args.validEmitCount; i++)
                {
                    var ii = i;
                    LineAttackWarningEffect.Spawn(
                        () => (cha.isInAttackPrepareState || cha.isInAttackPrepareHoldingState) && !cha.IsNullOrDied() ? cha.GetMuzzlePosition(effectMuzzlePos.Value, Character.GetShotgunBulletDirection(args.direction, args.validEmitCount, (float)anglePerEmit, ii).SetY(0).normalized) : null,
                        () => (cha.isInAttackPrepareState || cha.isInAttackPrepareHoldingState) && !cha.IsNullOrDied() ? cha.GetMuzzlePosition(effectMuzzlePos.Value, Character.GetShotgunBulletDirection(args.direction, args.validEmitCount, (float)anglePerEmit, ii).SetY(0).normalized) + Character.GetShotgunBulletDirection(args.direction, args.validEmitCount, (float)anglePerEmit, ii).SetY(0).normalized * (float)args.attackRange : null,
                        (float)args.prepareDuration,
                        cha.isPlayerTeam ? ThemeColors.white.SetA(0.5f) : ThemeColors.red.SetA(0.5f),
                        (float)args.projectileRadius * 2);
                }
            };

            s.SetTransition(chaState_attackPerform.id, () => s.localTime > cha.currentAttackArgs?.prepareDuration);
        });

        public static CharacterStateScript chaState_attackPerform = Define((cha, s) =>
        {
            var lastAttackPerformSustainTime = 0f;
            s.enter = () =>
            {
                if (cha.onInjectAttackPerform.Invoke())
                {
                    return;
                }
                cha.model?.PlayAnim("attack");
                cha.AttackPerform();
                cha.DecreaseMpSilent(Mathf.Max((float)(cha.currentAttackArgs?.mpCost ?? 0), 0));
            };
            s.update = () =>
            {
                if (Util.isPaused)
                {
                    return;
                }
                var args = cha.currentAttackArgs;
                if (args is null)
                {
                    return;
                }
                if (s.localTime <= args?.finalPerformSustainDuration)
                {
                    if (Time.time - Mathf.Max(lastAttackPerformSustainTime, s.enterTime) < args?.finalPerformSustainInterval)
                    {
                        return;
                    }
                    cha.AttackPerformEmit();
                    lastAttackPerformSustainTime = Time.time;
                }
            };
            s.SetTransition(chaState_idle.id, () => s.localTime > (cha.attackDuration < (cha.currentAttackArgs?.finalPerformSustainDuration ?? 0) ? cha.attackDuration + (cha.currentAttackArgs?.finalPerformSustainDuration ?? 0) : cha.attackDuration));
        });

        public static CharacterStateScript chaState_standHardening = Define((cha, s) =>
        {
            s.enter = () =>
            {
                cha.model.PlayAnim("standHardening");
                cha.aiStateMachine?.EnterState(chaState_aiIdle.id);
                cha.StopMoveTo();
            };
            s.exit = () =>
            {
                cha.aiStateMachine?.EnterState(chaState_aiFollow.id);
            };
        });

        public static CharacterStateScript chaState_dashPrepare = Define((cha, s) =>
        {
            s.enter = () =>
            {
                var args = cha.currentDashArgs;
                if (args is null)
                {
                    return;
                }
                cha.model.PlayAnim("dashPrepare");
                cha.navAgentEnabled = false;
                cha.lastDashTime = Util.time;
                if (args?.isWarp ?? false)
                {
                    cha.shadowCookie?.SetActive(false);
                }
                if (!args.isWarp && args.readyDuration > 0)
                {
                    LineAttackWarningEffect.Spawn(() => cha != null ? cha.position : null, () => args.destPosition, (float)args.readyDuration, cha.isPlayerTeam ? ThemeColors.white : ThemeColors.red, 1f);
                }
            };
            s.SetTransition(chaState_dashPerform.id, () => s.localTime > cha.currentDashArgs?.readyDuration);
        });

        static System.Action<ParticleSystem> initDashGhostEffectPs = ps =>
        {
            var main = ps.main;
            main.startLifetime = 0.4f;
            var col = ps.colorOverLifetime;
            var g = new Gradient();
            g.colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
            g.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0, 1) };
            col.color = new ParticleSystem.MinMaxGradient(g);
            var r = ps.GetComponent<ParticleSystemRenderer>();
            var m = UnityEngine.Object.Instantiate(r.material);
            m.SetFloat("_LightInfluence", 1f);
            r.material = m;
        };

        public static CharacterStateScript chaState_dashPerform = Define((cha, s) =>
        {
            s.enter = () =>
            {
                var args = cha.currentDashArgs;
                if (args is null)
                {
                    return;
                }
                cha.model.PlayAnim("dash");
                if (args.isWarp)
                {
                    cha.HideHpBarEffect();
                }
                Util.PlaySoundWithRandomPitch((AudioId)args.soundId);
                cha.stamina.value -= 1;
                Debug.DrawLine(cha.position, args.destPosition, Color.yellow, 1);
                if (args.isWarp && cha.co)
                {
                    cha.co.enabled = false;
                }
                cha.model.flipX = args.diff.x < 0;
                cha.onDashStart?.Invoke();
            };
            s.update = () =>
            {
                var args = cha.currentDashArgs;
                if (args is null)
                {
                    return;
                }
                var diff = args.diff;
                var dir = diff.normalized;
                var speed = diff.magnitude / args.finalDuration;
                var pos = cha.position + dir * (float)speed * Time.deltaTime;
                cha.MovePosition(pos);
                if (args.allowGhostEffect)
                {
                    var spr = cha.model?.dashGhostSprite;
                    if (spr != null)
                    {
                        Singleton<SpriteParticleManager>.Instance.Emit(spr, new ParticleSystem.EmitParams()
                        {
                            position = cha.position,
                            startSize = 0.9f,
                            startColor = Color.white,
                            rotation3D = -Character.Direction3DToEulerAngle(dir),
                        }, initDashGhostEffectPs);
                    }
                }
                cha.ClampInStage();
                cha.lastDashTime = Util.time;
            };
            s.exit = () =>
            {
                cha.model.flickerColor = Color.clear;
                cha.onDashEnd?.Invoke();
                cha.lastDashTime = Util.time;
                cha.rb?.Sleep();
                if ((cha.currentDashArgs?.isWarp ?? false) && cha.co)
                {
                    cha.co.enabled = true;
                }
            };
            s.SetTransition(chaState_dashBackswing.id, () => s.localTime >= cha?.currentDashArgs?.finalDuration);
        });

        public static CharacterStateScript chaState_dashBackswing = Define((cha, s) =>
        {
            s.enter = () =>
            {
                cha.model.PlayAnim("dashBackswing");
                if (cha.currentDashArgs?.isWarp ?? false)
                {
                    cha.shadowCookie?.SetActive(true);
                }
            };
            s.SetTransition(chaState_idle.id, () => s.localTime >= cha.currentDashArgs?.backswingDuration);
        });

        public static CharacterStateScript chaState_aiIdle = DefineAI((cha, s) =>
        {

        });

        public static CharacterStateScript chaState_aiFollow = DefineAI((cha, s) =>
        {
            s.enter = () =>
            {
                if (cha.hasNavAgent)
                {
                    cha.navAgentEnabled = true;
                    s.updateInterval = 0.5f;
                }
                else
                {
                    s.updateInterval = 0;
                }
            };
            s.update = () =>
            {
                var positioon = cha.GetFollowPositionAvoidOverlap();
                cha.UpdateMoveTo(positioon);
            };
            var durToWalkAround = UnityEngine.Random.Range(3, 15);
            s.SetTransition(chaState_aiAttackWalkAround.id, () => s.localTime > durToWalkAround && cha.isMob && cha.targetIsValidEnemy);
            s.SetTransition(chaState_aiDash.id, () => cha.weaponOrSelf.distanceFromTarget > cha.weaponOrSelf.attackRange || Time.time - (cha.weaponOrSelf.lastApplyDamageInfo?.applyDamageTime ?? 0) >= cha.weaponOrSelf.attackDuration * 2);
            s.SetTransition(chaState_aiAttack.id);
            s.SetTransition(chaState_aiSelfDestructionStart.id);
            s.SetTransition(chaState_aiDie.id);
        });

        public static CharacterStateScript chaState_aiDie = DefineAI((cha, s) =>
        {
            s.transitionEnterCondition = () =>
            {
                return cha.isDied;
            };
        });

        public static CharacterStateScript chaState_aiDash = DefineAI((cha, s) =>
        {
            s.transitionEnterCondition = () =>
            {
                return cha?.currentDashArgs?.distance > 0 && cha.targetIsValidEnemy && Util.time - cha.lastDashTime > cha?.currentDashArgs?.cooldownDuration && !cha.isStaminaPunishing;
            };
            s.enter = () =>
            {
                var position = cha.GetFollowPositionAvoidOverlap();
                cha.Dash(position);
            };
            s.checkTransitionInterval = 0.01f;
            s.SetTransition(chaState_aiAttack.id, () => !cha.isDashing);
            s.SetTransition(chaState_aiFollow.id, () => !cha.isDashing);
        });

        public static CharacterStateScript chaState_aiSelfDestructionStart = DefineAI((cha, s) =>
        {
            s.transitionEnterCondition = () =>
            {
                return cha.selfDestructionRange > 0 && cha.targetIsValidEnemy && cha.distanceFromTarget <= cha.selfDestructionRange + 2;
            };
            s.enter = () =>
            {
                cha.model.flickerColor = Color.white;
                cha.model.flickerInterval = 0.1f;
            };
            s.SetTransition(chaState_aiSelfDestructionPerform.id, 1f);
        });

        public static CharacterStateScript chaState_aiSelfDestructionPerform = DefineAI((cha, s) =>
        {
            s.enter = () =>
            {
                cha.SelfDestruction();
            };
            s.SetTransition(chaState_aiFollow.id, 1f);
        });

        public static CharacterStateScript chaState_aiAttack = DefineAI((cha, s) =>
        {
            s.transitionEnterCondition = () =>
            {
                return cha.weaponOrSelf.attackRange > 0 && cha.targetIsValidEnemy && cha.weaponOrSelf.distanceFromTarget <= cha.weaponOrSelf.attackRange && Util.time - cha.initTime > 2;
            };
            s.enter = () =>
            {
                cha.navAgentEnabled = false;
                var dir = cha.targetPosition - cha.position;
                cha.AttackWithWeapons(() => dir);
            };
            s.SetTransition(chaState_aiAttackWalkAround.id, () => cha.moveSpeed > 0 && cha.isMob && cha.targetIsValidEnemy && (!cha.weaponOrSelf.isAttacking || cha.weaponOrSelf.distanceFromTarget > cha.weaponOrSelf.attackRange));
            s.SetTransition(chaState_aiFollow.id, () => !cha.weaponOrSelf.isAttacking || cha.weaponOrSelf.distanceFromTarget > cha.weaponOrSelf.attackRange);
        });

        public static CharacterStateScript chaState_aiAttackWalkAround = DefineAI((cha, s) =>
        {
            var destPos = Vector3.zero;
            s.enter = () =>
            {
                cha.stateMachine.EnterState(chaState_idle.id);
                destPos = Util.stage.GetRandomPoint();
            };
            s.update = () =>
            {
                if (Application.isEditor)
                {
                    Debug.DrawLine(cha.position, destPos);
                }
                cha.UpdateMoveTo(destPos);
            };

            s.SetTransition(chaState_aiFollow.id, () => Vector3.Distance(destPos, cha.position) < 0.5f || s.localTime > 15);
        });
    }
}
