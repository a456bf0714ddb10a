using Telvirix;
using Game;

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
