/*
 * Drives a held weapon entity that follows its owner character, keeps an enemy target and turns
 * its model to aim at that target. CreateWeapon builds it as a child of the owner, applies the
 * item's values and routes its inventory calls to the owner's items. Each OnUpdate retargets,
 * works out the aim rotation with an optional procedural melee swing, then places the weapon
 * around the owner facing the target.
 */
using UnityEngine;

namespace GameCore
{
    public class Weapon : Character
    {
        public override bool nonLife => true;
        public override bool allowCollider => false;

        protected override void Awake()
        {
            base.Awake();
            enableUpdate = true;
        }

        public override Item selfItem { get; protected set; }

        /// <summary>
        /// Resets varDict to its initial values before the new item equips into it; a null item
        /// leaves the initial values in place.
        /// </summary>
        public void SetSelfItem(Item selfItem)
        {
            this.selfItem = selfItem;
            varDict.SetValuesToInitial();
            selfItem?.EquipTo(varDict);
        }

        public int indexInOwner { get; set; }

        bool isPureSpriteModel;
        public Vector3 angleOffset { get; set; }

        public override void ReEquip()
        {
        }

        public static Weapon CreateWeapon(Item selfItem, Character owner)
        {
            var weapon = Create<Weapon>(selfItem.id, owner.position, owner.transform);
            weapon.layer = owner.layer;
            weapon.owner = owner;
            weapon.SetSelfItem(selfItem);
            // Each injected handler forwards to the owner and returns true, so the weapon's count,
            // add and remove calls act on the owner's items.
            weapon.inventoryOrCreate.injectGetItemCount += (ConfigAccessor itemCfg, out double resultCount) =>
            {
                resultCount = owner.GetItemCount(itemCfg);
                return true;
            };
            weapon.inventoryOrCreate.injectAddItem +=
                (ConfigAccessor itemCfg, double count, bool checkOnly, out bool added) =>
                {
                    if (checkOnly)
                    {
                        added = owner.CheckAddItem(itemCfg, count, out _, false);
                    }
                    else
                    {
                        added = owner.AddItem(itemCfg, count);
                    }

                    return true;
                };
            weapon.inventoryOrCreate.injectRemoveItem += (ConfigAccessor itemCfg, double count, out bool removed) =>
            {
                removed = owner.RemoveItem(itemCfg, count);
                return true;
            };
            return weapon;
        }

        bool lastIsFlip;
        bool? _useProceduralMeleeAnim;

        bool useProceduralMeleeAnim
        {
            get
            {
                // Computed once on first read and then cached: true only when a model exists, has
                // no "attack" animation, and attackRange is under 1.5; later changes to the model
                // are not picked up.
                if (_useProceduralMeleeAnim == null)
                {
                    var use = model?.HasAnim("attack") == false && attackRange < 1.5f;
                    _useProceduralMeleeAnim = use;
                    return use;
                }

                return (bool)_useProceduralMeleeAnim;
            }
        }

        static float EvalProceduralMeleeAnim(float t)
        {
            // The swing lasts 0.2 s: at 0.1 s, t becomes 0.5 and the angle is -85; from 0.2 s on,
            // the offset is 0.
            t *= 5;
            if (t >= 1f)
                return 0f;
            return Mathf.Lerp(-180f, 10f, t);
        }
        protected override void InitModel()
        {
            base.InitModel();
            isPureSpriteModel = Util.assetManager.Sprite.Get(config?.modelId, true) == model?.sprite;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            {
                var have = enemy;
                // Searches again every 120 frames, or at once when the current enemy is missing,
                // dead or more than 10 units away.
                if (Util.frameCount % 120 == 0 || have == null || have.isDied ||
                    Vector3.Distance(have.transform.position, position) > 10)
                {
                    enemy = have = FindClosestEnemySmart();
                    if (owner)
                        owner.enemy = have;
                }
            }
            var targetPos = aimPosition ?? targetPosition;
            var offset = targetPos - position;
            var angle = -offset.SwapYZ().ToVector2().ToAngle();
            var trans = model.transform;
            var flip = offset.x < 0;

            var recoil = useProceduralMeleeAnim
                ? EvalProceduralMeleeAnim(Time.time - lastAttackPerformTime)
                : 0;
            var anchorRot = useProceduralMeleeAnim ? -10 : isPureSpriteModel ? -45f : 0;

            var rot = angle + (flip ? -anchorRot - recoil : anchorRot + recoil);

            // When the flip state changes, the model snaps to the mirrored angle in one frame
            // instead of easing toward it.
            var dontLerp = flip != lastIsFlip;

            trans.localEulerAngles = new Vector3(45, 0, dontLerp
                    ? rot
                    : Mathf.LerpAngle(trans.localEulerAngles.z, rot, Time.deltaTime * 30f));
            trans.localScale = Vector3.one;
            model.flipY = flip;
            lastIsFlip = flip;

            if (owner != null)
            {
                var delta = targetPos - owner.position;
                var angle2 = Vector3.SignedAngle(Vector3.right, delta.SetY(0).normalized, Vector3.up);
                var rot2 = Quaternion.Euler(0, angle2, 0);
                // angleOffset is turned by the target's yaw around the owner and raised 0.5 units;
                // e.g. offset (1,0,0) with the target straight along +x gives owner + (1, 0.5, 0).
                var pos = owner.position + rot2 * angleOffset + Vector3.up * 0.5f;
                position = pos;
            }
        }
    }
}
