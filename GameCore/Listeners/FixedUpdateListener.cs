
/*
 * Calls its parameterless listeners on every physics FixedUpdate step.
 */
namespace GameCore
{
	public class FixedUpdateListener : ListenerComponent
	{
		private void FixedUpdate()
		{
			InvokeListeners();
		}
	}
}
