
/*
 * Calls its listeners each time this component is disabled.
 */
namespace GameCore
{
	public class OnDisableListener : ListenerComponent
	{
		private void OnDisable()
		{
			InvokeListeners();
		}
	}
}
