
/*
 * Like Monster without the layer: Awake enables updates unless allowEnableUpdate is overridden,
 * and Init builds the state machine, starts AI and makes its collider a trigger.
 */
namespace GameCore
{
    public class Servant : Character
    {
        protected virtual bool allowEnableUpdate => true;
        protected override void Awake()
        {
            base.Awake();
            if (allowEnableUpdate)
                enableUpdate = true;
            shadowCookieRadius = 1;
        }

        protected override void Init()
        {
            base.Init();
            TryCreateStateMachine();
            InitAI(true);
            coOrCreate.isTrigger = true;
        }
    }
}
