/*
 * Chooses what a character follows and attacks and derives positions, distances and directions
 * from it. Each read of target re-runs the GetTarget fallback chain and its processors, and
 * targetPosition and followPosition fall back to the character's own position when no target is
 * found.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;

namespace GameCore
{
    partial class Character
    {
        #region Target
        private Character _target;

        public Character target
        {
            get { return GetTarget(); }
            set { _target = value; }
        }

        /// <summary>
        /// Order: explicit target, enemy, the master's target, the owner's target, then the
        /// previous sibling in the master's list or, for the first sub, the master. When the
        /// master-or-self enemy mask is the Player layer, the player character is used last and
        /// also stored as enemy. onProcessGetTarget gets the last word.
        /// </summary>
        Character GetTarget()
        {
            Character tgt = _target;
            if (tgt == null) tgt = enemy;
            if (tgt == null) tgt = master != null ? master.target : default(Character);
            if (tgt == null) tgt = owner != null ? owner.target : default(Character);
            // Without a master the index is -1 and master?. yields null.
            if (tgt == null) tgt = indexInMasterSubCharacterList != 0 ? master?.subCharacterListOrNew.Elem(indexInMasterSubCharacterList - 1) : master;
            if (tgt == null && masterOrSelfEnemyLayerMask == GameLayer.Player)
            {
                tgt = enemy = Util.playerCharacter;
            }
            tgt = onProcessGetTarget.Invoke(tgt);
            return tgt;
        }

        public ProcessValueEvent<Character> onProcessGetTarget { get { return (ProcessValueEvent<Character>)this.GetOrCreateEvent<ProcessValueEvent<Character>>(nameof(onProcessGetTarget)); } }
        public Vector3 targetPosition
        {
            get
            {
                var tgt = target;
                // Without a target the aim position at own height is used, then the own position;
                // if there is no processor event the result is the target or own position,
                // skipping the aim step.
                return onProcessGetTargetPosition?.Invoke(tgt ? tgt.position : aimPosition?.SetY(position.y) ?? position) ?? (tgt ? tgt.position : position);
            }
        }
        public ProcessValueEvent<Vector3> onProcessGetTargetPosition { get { return (ProcessValueEvent<Vector3>)this.GetOrCreateEvent<ProcessValueEvent<Vector3>>(nameof(onProcessGetTargetPosition)); } }

        #region Follow Position
        public Vector3 followPosition
        {
            get
            {
                var tgt = target;
                return onProcessGetFollowPosition?.Invoke(tgt ? tgt.position : position) ?? (tgt ? tgt.position : position);
            }
        }
        public ProcessValueEvent<Vector3> onProcessGetFollowPosition { get { return (ProcessValueEvent<Vector3>)this.GetOrCreateEvent<ProcessValueEvent<Vector3>>(nameof(onProcessGetFollowPosition)); } }

        /// <summary>
        /// A melee character, with no range and no weapon, chasing an enemy goes to the target
        /// itself; others stop short on the horizontal line by GetOffsetToAvoidOverlap.
        /// </summary>
        public Vector3 GetFollowPositionAvoidOverlap()
        {
            var followPos = followPosition;
            var dir = followPos - position;
            Vector3 followPosAvoidOverlap;
            var tgt = target;
            if (IsEnemy(tgt) && attackRange <= 0 && weapon == null) followPosAvoidOverlap = followPos;
            else followPosAvoidOverlap = followPos - dir.SetY(0).normalized * GetOffsetToAvoidOverlap(tgt);
            return followPosAvoidOverlap;
        }

        /// <summary>
        /// Sum of both radii minus 0.2, plus 1 with a weapon, never negative: radii 0.5 and 0.5
        /// give 0.8, or 1.8 with a weapon.
        /// </summary>
        public float GetOffsetToAvoidOverlap(Character tgt)
        {
            var followingRadius = tgt != null ? tgt.colliderRadius : 0;
            return Mathf.Max(0, followingRadius + colliderRadius - 0.2f + (weapon != null ? 1 : 0));
        }
        #endregion

        public float distanceFromTarget
        {
            get { return Vector3.Distance(targetPosition, position); }
        }

        public bool targetIsEnemy
        {
            get { return IsEnemy(target); }
        }

        public bool targetIsDied
        {
            // Destroyed targets compare equal to null and count as died.
            get { return target == null || target.isDied; }
        }

        public bool targetIsValidEnemy
        {
            get { return targetIsEnemy && !targetIsDied; }
        }

        public Vector3 targetDirection
        {
            // Includes height difference and is zero when standing on the target position.
            get { return (targetPosition - position).normalized; }
        }
        #endregion
    }
}
