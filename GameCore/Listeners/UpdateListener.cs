
/*
 * Calls its parameterless listeners once per frame from Update.
 */
namespace GameCore
{
	public class UpdateListener : ListenerComponent
	{
		private void Update()
		{
			InvokeListeners();
		}
	}
}
