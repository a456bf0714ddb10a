using UnityEngine;

namespace GameCore
{
    partial class Character
    {
        #region Create sub-character in place of an injected one
        // made without asking the inject listeners again (they call this in place of the sub character they took
        // over): it flies from pos to destination and its attacks fire the given projectile
        public Character CreateSubCharacter(string id, Vector3 pos, float flyDuration, Vector3 destination, System.Action<Character> init, AttackArgs projectileProperties)
        {
            return CreateSubCharacterUninjected(id, pos, false, r =>
            {
                init?.Invoke(r);
                if (projectileProperties != null)
                {
                    r.onProcessNewAttackArgs.AddListener(args =>
                    {
                        args.projectileId = projectileProperties.projectileId;
                        args.projectileRadius = projectileProperties.projectileRadius;
                        args.projectileFlySpeed = projectileProperties.projectileFlySpeed;
                        return args;
                    });
                }
                r.PlayFlyAnimation(pos, destination, flyDuration);
            });
        }
        #endregion
    }
}
