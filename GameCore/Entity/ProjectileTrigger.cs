/*
 * A sphere trigger that projectiles report to, forwarding each entry to onEnter and recording the
 * latest projectile and its time.
 */
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 投射物碰撞检测
    /// </summary>
    public class ProjectileTrigger : AgsBehaviour
    {
        SphereCollider _trigger = null;
        public SphereCollider trigger => GetComponent(ref _trigger);

        public float radius
        {
            get => trigger.radius;
            set => trigger.radius = value;
        }

        public System.Action<Projectile> onEnter { get; set; }
        public Projectile lastEnterProjectile { get; private set; }
        public float lastEnterTime { get; private set; }

        /// <summary>
        /// onEnter runs before the fields update, so the handler still sees the previous entry.
        /// </summary>
        public void Enter(Projectile projectile)
        {
            onEnter?.Invoke(projectile);
            lastEnterProjectile = projectile;
            lastEnterTime = Time.time;
        }
    }
}
