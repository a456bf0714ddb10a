
/*
 * Calls its listeners on every OnGUI call, which can come several times per frame.
 */
namespace GameCore
{
	public class OnGUIListener : ListenerComponent
	{
		private void OnGUI()
		{
			InvokeListeners();
		}
	}
}
