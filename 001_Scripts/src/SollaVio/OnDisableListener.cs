using Telvirix;
using Game;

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
