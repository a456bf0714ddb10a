/*
 * Turns a Character into a static stage object. It moves itself to the EnvObject layer and makes
 * its collider a trigger that plays the model's "trigger" animation when a non-trigger collider
 * enters. Its hit points come from the collider width. It ignores buffs, impacts, re-equipping and
 * blood effects, and it shows no damage numbers for decorations. Collider and nav-mesh obstacle
 * shapes come from the model's sprite bounds when they exist, and the base Character versions are
 * used otherwise.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace GameCore
{
    public class EnvObject : Character
    {
        private Vector2 colliderSize;

        public override bool allowNavMeshObstacle => false;

        public bool isDecoration => config?.GetFieldBool(ConfigIds.field_isDecoration, false) ?? false;

        protected override void Awake()
        {
            base.Awake();

            this.layer = GameLayer.EnvObject.index;
        }

        protected override void Init()
        {
            base.Init();

            this.coOrCreate.isTrigger = true;

            // Hit points scale with collider width: a 1.5-wide collider gives 150. colliderSize is
            // set only by the sprite-bounds branch of AddCollider; otherwise it stays zero and
            // maxHp falls to the floor of 1.
            this.maxHp.value = Mathf.Max(1, colliderSize.x * 100);
            this.hp.value = maxHp;

            coOrCreate.GetOrAddComponent<OnTriggerEnterListener>().SetListener("PlayTriggerAnim", otherCo =>
            {
                // Colliders that are themselves triggers are ignored, so only solid bodies set off
                // the animation.
                if (otherCo.isTrigger)
                    return;

                model?.PlayAnim("trigger");
            });
        }

        /// <summary>
        /// Applies nothing and returns null, so callers get no buff back.
        /// </summary>
        public override Buff AddBuff(string id, double count = 1, Character applier = null)
        {
            return null;
        }

        public override void SpawnDieBloodEffect()
        {
        }

        protected override void InitModel()
        {
            base.InitModel();
            if (model != null)
                model.transform.localEulerAngles = new Vector3(0, 0.1f, 0);
        }

        protected override Collider AddCollider()
        {
            if (this.model.GetSpriteLocalBounds() is Bounds modelBounds)
            {
                if (!this.allowCollider)
                {
                    return null;
                }

                var co = this.AddComponent<BoxCollider>();
                var size = modelBounds.size;
                // The width shrinks by 0.5 with a 0.01 minimum, the height is fixed at 2 and the
                // depth at 0.5. For example, a sprite 3 wide gives a 2.5 × 2 × 0.5 box centred at
                // height 1 and offset -0.3 on Z.
                co.size = size.SetX(Mathf.Max(size.x - 0.5f, 0.01f)).SetY(2).SetZ(0.5f);
                co.center = modelBounds.center.SetY(1).SetZ(-0.3f);

                this.colliderSize = co.size;
                return co;
            }

            return base.AddCollider();
        }
        public override void TakeImpact(Vector3 velocity, float dur)
        {

        }

        public override void ReEquip()
        {

        }

        protected override NavMeshObstacle AddNavMeshObstacle()
        {
            if (this.model.GetSpriteLocalBounds() is Bounds modelBounds)
            {
                // allowNavMeshObstacle is overridden to false, so this branch returns null
                // whenever sprite bounds exist.
                if (!this.allowNavMeshObstacle)
                {
                    return null;
                }

                var co = this.AddComponent<NavMeshObstacle>();
                co.shape = NavMeshObstacleShape.Box;
                co.center = modelBounds.center;
                co.size = modelBounds.size.MultiplyX(0.1f);
                return co;
            }

            return base.AddNavMeshObstacle();
        }

        public override void SpawnDecreaseHpTextEffect(double v, Color color, float scale)
        {
            // Decorations still take damage but show no floating number.
            if (this.isDecoration)
                return;

            base.SpawnDecreaseHpTextEffect(v, color, scale);
        }
    }
}
