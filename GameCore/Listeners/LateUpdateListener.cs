
/*
 * Calls its parameterless listeners every LateUpdate, after the Update calls.
 */
namespace GameCore
{
	public class LateUpdateListener : ListenerComponent
	{
		private void LateUpdate()
		{
			InvokeListeners();
		}
	}
}
