
/*
 * Forwards each OnAnimatorIK call, with its layer index, to listeners.
 */
namespace GameCore
{
    public class OnAnimatorIKListener : ListenerComponent<int>
    {
        private void OnAnimatorIK(int layer)
        {
            InvokeListeners(layer);
        }
    }
}
