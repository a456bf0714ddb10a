using System;
using UnityEngine;

namespace GameCore
{
	// The TELVIRIX names of the framework: the same classes as AgsBehaviour, AgsAction and AgsUtil.

	public class TelvirixBehaviour : AgsBehaviour
	{
	}

	public class TelvirixAction : AgsAction
	{
	}

	public class TelvirixAction<T> : AgsAction<T>
	{
	}

	public class TelvirixAction<T1, T2> : AgsAction<T1, T2>
	{
	}

	public static class TelvirixUtil
	{
		public static void SetUpdater(Component owner, string key, Action action) => AgsUtil.SetUpdater(owner, key, action);

		public static void SetUpdaterForSeconds(Component owner, string key, float seconds, Action action, Action onDone) =>
			AgsUtil.SetUpdaterForSeconds(owner, key, seconds, action, onDone);
	}
}
