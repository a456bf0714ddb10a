using Telvirix;
using Game;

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
