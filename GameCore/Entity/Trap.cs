
/*
 * Init starts the state machine and AI, makes its collider a trigger and enables collision damage
 * triggering.
 */
namespace GameCore
{
    public class Trap : Character
    {
        protected override void Init()
        {
            base.Init();
            TryCreateStateMachine();
            InitAI(true);
            coOrCreate.isTrigger = true;
            rbOrCreate.ToString();
            SetEnableCollisionDamageTrigger(true);
        }
    }
}
