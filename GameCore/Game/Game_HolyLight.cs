/*
 * A timed effect that, once started on a battle, subscribes to its update and end events and
 * repeatedly kills every monster in the stage, faster over time. Start plays a sound and enables a
 * bloom volume. End unsubscribes, calls onEnd, disables the bloom and shows a localized message.
 * The running flag makes a second Start or End call do nothing.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

#nullable enable
namespace GameCore
{
    public class HolyLight
    {
        public bool running { get; private set; }

        private float lastAttackTime;

        private float startTime;

        private Battle? battle;

        public Action? onEnd;

        public void Start(Battle? battle)
        {
            if (running)
            {
                return;
            }
            if (battle == null)
            {
                return;
            }
            // Kept so Update can reach the stage's monsters and End can unsubscribe from the same
            // battle.
            this.battle = battle;
            Util.PlaySound(SoundIds.holyLightBegin);
            SetAmbientEnabled(true);
            battle.onUpdate += Update;
            battle.onEnd += End;
            startTime = Time.time;
            running = true;
        }

        void Update()
        {
            if (!running)
            {
                return;
            }
            // The interval eases from 1 second to 0.05 seconds over the first 3 seconds and stays
            // there, since Mathf.Lerp clamps t. At 1.5 seconds it is 0.525.
            var attackInterval = Mathf.Lerp(1, 0.05f, (Time.time - startTime) / 3);
            if (Time.time - lastAttackTime > attackInterval)
            {
                // ToArray iterates over a copy, so changes to the monster list during damage don't
                // affect the loop; EmptyIfNull covers a null anywhere in the chain.
                foreach (var monster in (battle?.stage?.monsters?.ToArray()).EmptyIfNull())
                {
                    if (monster == null)
                    {
                        continue;
                    }
                    // Position is read before the lethal hit so the effect spawns where the
                    // monster stood.
                    var pos = monster.position;
                    monster?.TakeDamage(monster.hp);
                    Util.SpawnSpriteParticleEffect("holyLight", pos, 1, Color.white);
                }
                Util.PlaySoundWithRandomPitch(SoundIds.holyLight);
                lastAttackTime = Time.time;
            }
        }

        public void End()
        {
            if (!running)
            {
                return;
            }
            // battle is non-null here because running is only set after Start stores it.
            battle!.onUpdate -= Update;
            battle!.onEnd -= End;
            // onEnd fires before running is cleared.
            onEnd?.Invoke();
            running = false;
            SetAmbientEnabled(false);
            Util.OpenUIMessageStrip("这片区域被净化了！".Localized());
        }

        void SetAmbientEnabled(bool v)
        {
            Util.playerCamera.SetHolyLightBloomVolumeEnabledWithTransition(v, 1);
        }
    }
}
