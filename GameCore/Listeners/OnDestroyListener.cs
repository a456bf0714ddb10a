
/*
 * Calls its listeners when this component or its GameObject is destroyed.
 */
namespace GameCore
{
	public class OnDestroyListener : ListenerComponent
	{
		private void OnDestroy()
		{
			InvokeListeners();
		}
	}
}
