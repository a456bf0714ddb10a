/*
 * Awake turns on per-frame updates unless a subclass overrides allowEnableUpdate, then sets shadow
 * radius and monster layer; Init adds AI.
 */
using UnityEngine;

namespace GameCore
{
    public partial class Monster : Character
    {
        protected virtual bool allowEnableUpdate => true;
        protected override void Awake()
        {
            base.Awake();
            if (allowEnableUpdate)
                enableUpdate = true;
            shadowCookieRadius = 1;
            layer = GameLayer.Monster.index;
        }

        protected override void Init()
        {
            base.Init();
            TryCreateStateMachine();
            InitAI(true);
            // Trigger collider, so monsters report overlaps instead of physically blocking.
            coOrCreate.isTrigger = true;
        }
    }
}
