using Telvirix;
using Game;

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
