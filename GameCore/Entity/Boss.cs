
/*
 * Monster whose nav agent, if present, gets top avoidance priority (0).
 */
namespace GameCore
{
    public class Boss : Monster
    {
        protected override void Init()
        {
            base.Init();
            if (navAgent)
                navAgent.avoidancePriority = 0;
        }
    }
}
