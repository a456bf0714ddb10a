// Stand-in for IngameDebugConsole (the in-game debug console package): the console object with its popup,
// and DebugLogConsole, which takes a typed line and hands it to executeCommandOverrider (the game's Tester sets it).
using System;
using UnityEngine;

namespace IngameDebugConsole
{
	public class DebugLogManager : MonoBehaviour
	{
		public static DebugLogManager main { get; private set; }

		public bool isLogWindowVisible { get; private set; }

		void Awake()
		{
			main = this;
			if (transform.Find("DebugLogPopup") == null)
				new GameObject("DebugLogPopup").AddComponent<DebugLogPopup>().transform.SetParent(transform, false);
		}

		void OnDestroy()
		{
			if (main == this)
				main = null;
		}

		public void Show() => isLogWindowVisible = true;
		public void Hide() => isLogWindowVisible = false;
	}

	public class DebugLogPopup : MonoBehaviour
	{
		public void Hide() => gameObject.SetActive(false);
	}

	public static class DebugLogConsole
	{
		public static Func<string, bool> executeCommandOverrider;

		// A typed line: the overrider runs it; a line it does not take is reported as unknown.
		public static void ExecuteCommand(string command)
		{
			if (string.IsNullOrWhiteSpace(command))
				return;
			if (executeCommandOverrider?.Invoke(command) != true)
				Debug.LogWarning("Unknown command: " + command);
		}
	}
}
