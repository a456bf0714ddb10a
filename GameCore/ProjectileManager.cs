/*
 * Keeps the list of live projectiles, adding them on creation and removing them on destroy or
 * clear, and steps each one on every physics tick. Position in the list decides how much gets
 * drawn, and a projectile that throws during its update is logged and dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class ProjectileManager : Singleton<ProjectileManager>
    {
        [ShowMembersInInspector]
        public FastList<Projectile> projectiles = new ();

        public Projectile CreateProjectile()
        {
            var projectile = new Projectile();
            projectiles.Add(projectile);
            return projectile;
        }

        public void DestroyProjectile(Projectile projectile)
        {
            projectiles.Remove(projectile);
        }

        void FixedUpdate()
        {
            for (int i = 0; i < projectiles.Count; i++)
            {
                var proj = projectiles[i];
                try
                {
                    // Index 0 to 29 render with tails, 30 to 300 render without tails, and index
                    // 301 onward skips rendering.
                    proj.OnFixedUpdate(allowRender: i <= 300, canRenderTail: i < 30);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    // Decrementing i makes the loop process the same index again after the removal
                    // instead of skipping past it.
                    projectiles.RemoveAt(i--);
                }
            }
        }

        public void Clear()
        {
            projectiles.Clear();
        }
    }
}
