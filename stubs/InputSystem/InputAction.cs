// Stand-in for UnityEngine.InputSystem (Unity's Input System package): actions and their bindings.
// Nothing reads real devices; a caller drives an action with Press / Release / Tap / SetValue.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

	public struct InputBinding
	{
		public string id;
		public string name;
		public string path;
		public string overridePath;
		public bool isComposite;
		public bool isPartOfComposite;

		// The path the action is bound to: a rebinding's override, else the path of the asset.
		public string effectivePath => overridePath ?? path;

		// The control's name as shown to a player: "<Keyboard>/space" is "Space", "<Mouse>/leftButton" is "LMB".
		public string ToDisplayString()
		{
			var p = effectivePath;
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

		object heldValue;
		int pressFrame = -1, releaseFrame = -1, performFrame = -1;

		public InputAction(string name, string mapName = null)
		{
			this.name = name;
			this.mapName = mapName;
		}

		public void Enable() => enabled = true;
		public void Disable() => enabled = false;

		// Input is sampled at the start of a frame: what is driven now is seen in the next frame.
		static int nextFrame => Time.frameCount + 1;
		int frame => Time.frameCount;

		bool pressed => pressFrame >= 0 && frame >= pressFrame && (releaseFrame < pressFrame || frame < releaseFrame);

		public bool IsPressed() => enabled && pressed;
		public bool WasPressedThisFrame() => enabled && frame == pressFrame;
		public bool WasReleasedThisFrame() => enabled && frame == releaseFrame && releaseFrame > pressFrame;
		public bool WasPerformedThisFrame() => enabled && frame == performFrame;
		public bool triggered => WasPerformedThisFrame();
		public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : pressed ? InputActionPhase.Performed : InputActionPhase.Waiting;

		public TValue ReadValue<TValue>() where TValue : struct => IsPressed() && heldValue is TValue v ? v : default;

		// Driving (the host or a test): the action is held from the next frame until Release.
		public void Press() => SetValue(1f);

		public void Release()
		{
			if (pressFrame >= 0 && releaseFrame < pressFrame)
				releaseFrame = Math.Max(nextFrame, pressFrame + 1);
		}

		// Pressed for exactly one frame (the next one).
		public void Tap()
		{
			Press();
			releaseFrame = pressFrame + 1;
		}

		// A value action (a stick, the navigate vector): a non-default value actuates it, the default value releases it.
		public void SetValue<TValue>(TValue value) where TValue : struct
		{
			if (EqualityComparer<TValue>.Default.Equals(value, default))
			{
				Release();
				return;
			}
			var held = pressFrame >= 0 && releaseFrame < pressFrame;
			if (held && Equals(heldValue, value))
				return;
			if (!held)
			{
				pressFrame = nextFrame;
				releaseFrame = -1;
			}
			heldValue = value;
			performFrame = Math.Max(nextFrame, pressFrame);
		}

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

		public RebindingOperation PerformInteractiveRebinding(int bindingIndex) => new(this, bindingIndex);
	}

	// Waits for the next control that a caller actuates (InputState.Change) and binds the action to it.
	public class RebindingOperation : IDisposable
	{
		internal static readonly List<RebindingOperation> running = new();

		readonly InputAction action;
		readonly int bindingIndex;
		readonly List<string> excludedPaths = new();
		string cancelPath;
		string expectedControlType;
		Action<RebindingOperation> onComplete, onCancel;

		internal RebindingOperation(InputAction action, int bindingIndex)
		{
			this.action = action;
			this.bindingIndex = bindingIndex;
		}

		public RebindingOperation WithControlsExcluding(string path)
		{
			excludedPaths.Add(path);
			return this;
		}

		public RebindingOperation WithCancelingThrough(string path)
		{
			cancelPath = path;
			return this;
		}

		public RebindingOperation WithExpectedControlType(string layoutName)
		{
			expectedControlType = layoutName;
			return this;
		}

		public RebindingOperation OnMatchWaitForAnother(float seconds) => this;

		public RebindingOperation OnComplete(Action<RebindingOperation> callback)
		{
			onComplete = callback;
			return this;
		}

		public RebindingOperation OnCancel(Action<RebindingOperation> callback)
		{
			onCancel = callback;
			return this;
		}

		public RebindingOperation Start()
		{
			running.Add(this);
			return this;
		}

		public void Dispose() => running.Remove(this);

		internal static void OnControlActuated(InputControl control)
		{
			foreach (var op in running.ToArray())
			{
				if (string.Equals(control.path, op.cancelPath, StringComparison.OrdinalIgnoreCase))
				{
					running.Remove(op);
					op.onCancel?.Invoke(op);
				}
				else if (!op.excludedPaths.Exists(p => string.Equals(p, control.path, StringComparison.OrdinalIgnoreCase))
					&& (op.expectedControlType != "Button" || control is ButtonControl))
				{
					running.Remove(op);
					op.action.ApplyBindingOverride(op.bindingIndex, control.path);
					op.onComplete?.Invoke(op);
				}
			}
		}
	}
}
