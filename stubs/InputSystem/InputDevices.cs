// Stand-in for UnityEngine.InputSystem (Unity's Input System package): the device list and the device and
// control types the game asks about. No hardware is read, so the device list stays empty.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
	public enum InputDeviceChange { Disconnected }

	public static class InputSystem
	{
		public static ReadOnlyArray<InputDevice> devices => default;

		// No device comes or goes, so no change is ever reported.
		public static event Action<InputDevice, InputDeviceChange> onDeviceChange { add { } remove { } }

		public static void DisableDevice(InputDevice device, bool keepSendingEvents = false) => device.enabled = false;
	}

	public class InputControl
	{
		public bool IsPressed() => false;
	}

	public class InputDevice : InputControl
	{
		public bool enabled { get; internal set; } = true;

		public ReadOnlyArray<InputControl> allControls => default;
	}

	public class Keyboard : InputDevice { }

	public class Mouse : InputDevice { }

	public class Gamepad : InputDevice
	{
		public static Gamepad current { get; }

		public float lowFrequencyMotorSpeed { get; private set; }
		public float highFrequencyMotorSpeed { get; private set; }
		public bool hapticsPaused { get; private set; }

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
	public class AxisControl : InputControl { }

	public class ButtonControl : AxisControl { }

	public class Vector2Control : InputControl { }
}

namespace UnityEngine.InputSystem.HID
{
	public class HID : InputDevice { }
}

namespace UnityEngine.InputSystem.DualShock
{
	public class DualShockGamepad : Gamepad { }
}

// Only named by the game's using directives.
namespace UnityEngine.InputSystem.LowLevel
{
	public static class InputState
	{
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
