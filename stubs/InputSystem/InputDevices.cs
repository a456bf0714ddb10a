// Stand-in for UnityEngine.InputSystem (Unity's Input System package): the device list and the device and
// control types the game asks about. No hardware is read: a caller adds a device (InputSystem.AddDevice<T>)
// and actuates its controls (LowLevel.InputState.Change).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public enum InputDeviceChange { Added, Disconnected }

	public static class InputSystem
	{
		static readonly List<InputDevice> deviceList = new();

		public static ReadOnlyArray<InputDevice> devices => new(deviceList);

		public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

		public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
		{
			var device = new TDevice();
			deviceList.Add(device);
			if (device is Gamepad pad)
				Gamepad.current = pad;
			onDeviceChange?.Invoke(device, InputDeviceChange.Added);
			return device;
		}

		public static void DisableDevice(InputDevice device, bool keepSendingEvents = false) => device.enabled = false;

		internal static void Reset()
		{
			deviceList.Clear();
			onDeviceChange = null;
			Gamepad.current = null;
			RebindingOperation.running.Clear();
		}
	}

	public class InputControl
	{
		public string name { get; }
		public InputDevice device { get; internal set; }
		public string path => $"<{device?.GetType().Name}>/{name}";
		internal object value;

		public InputControl(string name) => this.name = name;

		public bool IsPressed() => device?.enabled != false && magnitude >= 0.5f;

		internal virtual float magnitude => value is float f ? Math.Abs(f) : 0;
	}

	public class InputDevice : InputControl
	{
		readonly List<InputControl> controls = new();
		public bool enabled { get; internal set; } = true;

		public ReadOnlyArray<InputControl> allControls => new(controls);

		public InputDevice(params InputControl[] controls) : base(null)
		{
			device = this;
			foreach (var c in controls)
			{
				c.device = this;
				this.controls.Add(c);
			}
		}

		public InputControl this[string controlName] => controls.Find(x => x.name == controlName);
	}

	// The keys a player has, by their control names ("<Keyboard>/2"): letters, digits, function keys, arrows, modifiers
	// and the other keys the game binds.
	public class Keyboard : InputDevice
	{
		static readonly string[] keys = "abcdefghijklmnopqrstuvwxyz".Select(x => x.ToString())
			.Concat(Enumerable.Range(0, 10).Select(x => x.ToString()))
			.Concat(Enumerable.Range(1, 12).Select(x => "f" + x))
			.Concat(new[] { "upArrow", "downArrow", "leftArrow", "rightArrow", "leftShift", "rightShift", "leftCtrl", "rightCtrl",
				"leftAlt", "rightAlt", "leftMeta", "rightMeta", "escape", "enter", "space", "tab" })
			.ToArray();

		public Keyboard() : base(keys.Select(x => (InputControl)new ButtonControl(x)).ToArray()) { }
	}

	public class Mouse : InputDevice
	{
		public Mouse() : base(new ButtonControl("leftButton"), new ButtonControl("rightButton"), new Vector2Control("position"), new Vector2Control("delta")) { }
	}

	public class Gamepad : InputDevice
	{
		public static Gamepad current { get; internal set; }

		public float lowFrequencyMotorSpeed { get; private set; }
		public float highFrequencyMotorSpeed { get; private set; }
		public bool hapticsPaused { get; private set; }

		public Gamepad() : base(new ButtonControl("buttonSouth"), new ButtonControl("buttonEast"), new ButtonControl("start"), new Vector2Control("leftStick"), new Vector2Control("rightStick"), new Vector2Control("dpad")) { }

		public void SetMotorSpeeds(float lowFrequency, float highFrequency)
		{
			lowFrequencyMotorSpeed = lowFrequency;
			highFrequencyMotorSpeed = highFrequency;
		}

		public void PauseHaptics() => hapticsPaused = true;
		public void ResumeHaptics() => hapticsPaused = false;
	}

	public class Joystick : InputDevice { }
	public class Pen : InputDevice { }
	public class Touchscreen : InputDevice { }
	public class Sensor : InputDevice { }
}

namespace UnityEngine.InputSystem.Controls
{
	public class AxisControl : InputControl
	{
		public AxisControl(string name) : base(name) { }
	}

	public class ButtonControl : AxisControl
	{
		public ButtonControl(string name) : base(name) { }
	}

	public class Vector2Control : InputControl
	{
		public Vector2Control(string name) : base(name) { }

		internal override float magnitude => value is Vector2 v ? v.magnitude : 0;
	}
}

namespace UnityEngine.InputSystem.HID
{
	public class HID : InputDevice { }
}

namespace UnityEngine.InputSystem.DualShock
{
	public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.LowLevel
{
	public static class InputState
	{
		// Driving (the host or a test): sets a control's value (a float for buttons and axes, a Vector2 for sticks).
		public static void Change<TValue>(InputControl control, TValue value) where TValue : struct
		{
			control.value = value;
			if (control.IsPressed())
				RebindingOperation.OnControlActuated(control);
		}
	}
}

namespace UnityEngine.InputSystem.Utilities
{
	public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
	{
		readonly IReadOnlyList<TValue> list;

		public ReadOnlyArray(IReadOnlyList<TValue> list) => this.list = list;

		public int Count => list?.Count ?? 0;
		public TValue this[int index] => list[index];
		public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(list ?? Array.Empty<TValue>())).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
