
/*
 * Calls its listeners each time this component is enabled.
 */
namespace GameCore
{
	public class OnEnableListener : ListenerComponent
	{
		private void OnEnable()
		{
			InvokeListeners();
		}
	}
}
