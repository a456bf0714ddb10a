using Telvirix;
using Game;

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
