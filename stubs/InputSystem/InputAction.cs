// Stand-in for UnityEngine.InputSystem (Unity's Input System package): actions and their bindings.
// Nothing reads real devices, so no action is ever pressed.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public enum InputActionPhase { Disabled, Waiting, Performed }

	public struct InputBinding
	{
		public string id;
		public string name;
		public string path;
		public string overridePath;
		public bool isComposite;

		// The control's name as shown to a player: "<Keyboard>/space" is "Space", "<Mouse>/leftButton" is "LMB".
		public string ToDisplayString()
		{
			var p = overridePath ?? path;
			if (string.IsNullOrEmpty(p))
				return "";
			var control = p.Substring(p.LastIndexOf('/') + 1);
			return control switch
			{
				"leftButton" => "LMB",
				"rightButton" => "RMB",
				"middleButton" => "MMB",
				_ => char.ToUpperInvariant(control[0]) + control.Substring(1),
			};
		}
	}

	public class InputAction
	{
		public string name { get; }
		internal string mapName { get; }
		internal readonly List<InputBinding> bindingList = new();
		public ReadOnlyArray<InputBinding> bindings => new(bindingList);
		public bool enabled { get; private set; }

		public InputAction(string name, string mapName = null)
		{
			this.name = name;
			this.mapName = mapName;
		}

		public void Enable() => enabled = true;
		public void Disable() => enabled = false;

		public bool IsPressed() => false;
		public bool WasPressedThisFrame() => false;
		public bool WasReleasedThisFrame() => false;
		public bool WasPerformedThisFrame() => false;
		public bool triggered => false;
		public InputActionPhase phase => enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;

		public TValue ReadValue<TValue>() where TValue : struct => default;

		internal void ApplyBindingOverride(int bindingIndex, string path)
		{
			var b = bindingList[bindingIndex];
			b.overridePath = path;
			bindingList[bindingIndex] = b;
		}

		public void RemoveAllBindingOverrides()
		{
			for (var i = 0; i < bindingList.Count; i++)
				ApplyBindingOverride(i, null);
		}

		public RebindingOperation PerformInteractiveRebinding(int bindingIndex) => new();
	}

	// Waits for the next control that is actuated; no device is read here, so none comes.
	public class RebindingOperation : IDisposable
	{
		public RebindingOperation WithControlsExcluding(string path) => this;
		public RebindingOperation WithCancelingThrough(string path) => this;
		public RebindingOperation WithExpectedControlType(string layoutName) => this;
		public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
		public RebindingOperation OnComplete(Action<RebindingOperation> callback) => this;
		public RebindingOperation OnCancel(Action<RebindingOperation> callback) => this;
		public RebindingOperation Start() => this;
		public void Dispose() { }
	}
}
