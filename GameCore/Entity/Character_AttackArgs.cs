using System;
using System.Collections.Generic;

namespace GameCore
{
    partial class Character
    {
        #region Attack args
        public partial class AttackArgs
        {
            // the items the attack's projectiles carry (taken from the inventory as ammunition)
            public List<Item> items;
            // the args each projectile is emitted with: clones of these
            public AttackArgs emitArgs => this;
            public double berserkFactor = 1;
            public bool IsRotate;
            public bool clearSimilarProjectilesBeforeShoot;
            public double rotateNextRange;
            public double shootNormailizedDir;
            public int Count
            {
                get { return emitCount; }
                set { emitCount = value; }
            }
            // the data the attack was made from: its projectile's config
            public ConfigAccessor _data => Util.GetConfig(projectileId, false);

            // maps the attack hands on: to the args of the next attack and to the values this one processes
            public AttackMap nextMap, map;

            public void InjectAttackNextMap(Func<AttackMap, AttackMap> inject)
            {
                nextMap = inject(nextMap ?? new AttackMap());
            }

            public void InjectAttackMap(Func<AttackMap, AttackMap> inject)
            {
                map = inject(map ?? new AttackMap());
            }
        }

        public class AttackMap
        {
            public Func<AttackArgs, AttackArgs> processNewAttackArgs;
            public Func<Entity, double> process;

            public AttackMap OnProcessNewAttackArgs(Func<AttackArgs, AttackArgs> func)
            {
                var prev = processNewAttackArgs;
                processNewAttackArgs = prev == null ? func : args => func(prev(args));
                return this;
            }

            public AttackMap OnProcess(Func<Entity, double> func)
            {
                process = func;
                return this;
            }
        }

        public partial class DamageInfo
        {
            // keywords of the damage (KWs_char), set by what makes it
            public readonly HashSet<string> kw = new HashSet<string>();
            // taken without the take-damage process (only the armor, unless ignoreDefense)
            public bool ignoreTakeDamageProcess;
        }

        // the attack args as the equipment's fields shape them: the projectile a sub character made for it fires
        public AttackArgs GetEquipmentProjectileProperties()
        {
            return NewAttackArgs();
        }
        #endregion
    }
}
