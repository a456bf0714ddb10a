
/*
 * Polls transform.hasChanged each Update, calls the listeners once, then clears the flag so the
 * next change is detected.
 */
namespace GameCore
{
    public class TransformChangeListener : ListenerComponent
    {
        private void Update()
        {
            if (transform.hasChanged)
            {
                InvokeListeners();
                transform.hasChanged = false;
            }
        }
    }
}
