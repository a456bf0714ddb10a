/*
 * Tracks which input device the player used last and exposes the game's input actions, which are
 * looked up lazily from the "gameInput" action asset. It also provides mouse positions, gamepad
 * rumble and binding helpers. Each frame, Update records the mouse position and sets
 * lastInputDevice to whichever scanned device has a pressed control, disabling HID, pen, touch,
 * sensor and joystick devices along the way. The binding helpers read lastInputDevice to choose
 * between gamepad and keyboard/mouse bindings, build sprite ids for prompt icons and list
 * rebindable bindings. Rebinding and reset write the asset's binding overrides as JSON into the
 * app settings, and Start loads them back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.HID;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace GameCore
{
    public class InputManager : Singleton<InputManager>
    {
        /// <summary>
        /// Static, so subscribers need no instance; it is raised from the device-change callback
        /// added in Awake when a Gamepad is reported Disconnected.
        /// </summary>
        public static AgsAction onGamepadDisconnected = new AgsAction();
        /// <summary>
        /// Passed to Util.Change by the lastInputDevice setter, so listeners hear about device
        /// switches made by Update or by assigning currentInputScheme.
        /// </summary>
        public readonly AgsAction<InputDevice> onLastInputDeviceChanged = new AgsAction<InputDevice>();

        InputDevice _lastInputDevice;
        /// <summary>
        /// Caches filled on first use by GetAction; each stays null until its property is read.
        /// </summary>
        InputAction _attackAction, _dashAction, _interactAction, _aimAction, _pauseAction;
        InputAction _uiSubmitAction, _uiNavigateAction, _uiCancelAction;
        InputAction _func1Action, _func2Action, _func3Action, _func4Action;
        InputAction _selectAction;
        InputAction _nextPageAction, _prevPageAction;
        InputActionAsset _asset;

        public InputDevice lastInputDevice
        {
            get => _lastInputDevice;
            private set
            {
                Util.Change(ref _lastInputDevice, value, onLastInputDeviceChanged);
            }
        }

        public bool lastInputDeviceIsGamepad => lastInputDevice is Gamepad;
        public bool lastInputDeviceIsGamepadOrKeyboard => lastInputDevice is Gamepad || lastInputDevice is Keyboard;
        /// <summary>
        /// DualShockGamepad is a Gamepad subclass, so a PlayStation pad also makes
        /// lastInputDeviceIsGamepad true; GetIconId uses this check to swap in PS icon names.
        /// </summary>
        public bool lastInputDeviceIsPlayStation => lastInputDevice is DualShockGamepad;

        public bool lastInputDeviceIsKeyboardOrMouse => lastInputDevice is Keyboard || lastInputDevice is Mouse;
        public bool lastInputDeviceIsKeyboard => lastInputDevice is Keyboard;
        public bool lastInputDeviceIsMouse => lastInputDevice is Mouse;

        /// <summary>
        /// These read the legacy Input class rather than the Input System actions used elsewhere in
        /// this class.
        /// </summary>
        public bool anyKeyDown => Input.anyKeyDown;
        public bool anyKeyHold => Input.anyKey;

        public bool isMouseDown => Input.GetMouseButtonDown(0);
        public Vector3 mouseScrollDelta => Input.mouseScrollDelta;

        /// <summary>
        /// Both are written only in Update; lastMousePosition holds the previous frame's value, so
        /// their difference is the per-frame mouse movement.
        /// </summary>
        public Vector3 mousePosition { get; private set; }
        public Vector3 lastMousePosition { get; private set; }

        /// <summary>
        /// Loaded on first access from the asset manager's Misc group and cached; while
        /// Util.assetManager is null this returns null and the lookup is tried again on the next
        /// access.
        /// </summary>
        public InputActionAsset asset => _asset != null
            ? _asset
            : _asset = Util.assetManager != null ? Util.assetManager.Misc.Get<InputActionAsset>("gameInput") : null;

        public InputAction attackAction => GetAction("Player/Attack", ref _attackAction);
        public InputAction dashAction => GetAction("Player/Dash", ref _dashAction);
        public InputAction interactAction => GetAction("Player/Interact", ref _interactAction);
        public InputAction aimAction => GetAction("Player/Aim", ref _aimAction);
        public InputAction pauseAction => GetAction("Player/Pause", ref _pauseAction);

        public InputAction uiSubmitAction => GetAction("UI/Submit", ref _uiSubmitAction);
        public InputAction uiNavigateAction => GetAction("UI/Navigate", ref _uiNavigateAction);
        public InputAction uiCancelAction => GetAction("UI/Cancel", ref _uiCancelAction);

        public InputAction func1Action => GetAction("Player/Func1", ref _func1Action);
        public InputAction func2Action => GetAction("Player/Func2", ref _func2Action);
        public InputAction func3Action => GetAction("Player/Func3", ref _func3Action);
        public InputAction func4Action => GetAction("Player/Func4", ref _func4Action);

        public InputAction selectAction => GetAction("Player/Select", ref _selectAction);

        public InputAction nextPageAction => GetAction("Player/NextPage", ref _nextPageAction);
        public InputAction prevPageAction => GetAction("Player/PrevPage", ref _prevPageAction);

        /// <summary>
        /// Because of ??=, a failed lookup leaves the cache null and FindAction runs again on the
        /// next read; the asset must be loaded before any action property is read.
        /// </summary>
        InputAction GetAction(string id, ref InputAction cache)
        {
            return cache ??= asset.FindAction(id);
        }

        private void Awake()
        {
            // Only gamepad disconnections are forwarded; other device kinds and other change types
            // are ignored.
            InputSystem.onDeviceChange += (device, change) =>
            {
                if (device is Gamepad && change == InputDeviceChange.Disconnected)
                {
                    onGamepadDisconnected?.Invoke();
                }
            };
        }

        void Start()
        {
            // Unity runs OnEnable before Start, so saved overrides are applied to an asset that is
            // already enabled.
            LoadBindings();
        }

        /// <summary>
        /// Casts a ray from the canvas camera through the mouse position and intersects it with the
        /// canvas plane, whose normal is the canvas forward and which passes through the canvas
        /// position. If the ray is parallel to the plane or points away from it, Raycast fails and
        /// the ray origin is returned. canvas.worldCamera must be set.
        /// </summary>
        public Vector3 GetMouseWorldPosition(Canvas canvas)
        {
            var ray = canvas.worldCamera.ScreenPointToRay(mousePosition);
            var plane = new Plane(canvas.transform.forward, canvas.transform.position);

            if (plane.Raycast(ray, out var distance))
            {
                return ray.GetPoint(distance);
            }

            return ray.origin;
        }

        /// <summary>
        /// 让当前手柄执行震动
        /// </summary>
        /// <param name="duration">震动持续时间（秒）</param>
        /// <param name="low">低频震动强度（0~1）</param>
        /// <param name="high">高频震动强度（0~1）</param>
        public void GamepadVibrate(float duration, float low = 0.25f, float high = 0.75f)
        {
            StartCoroutine(Do());

            // Gamepad.current is re-read at every step, so if the pad changes or disconnects
            // mid-rumble the calls reach the new pad or are skipped by the null checks.
            IEnumerator Do()
            {
                Gamepad.current?.SetMotorSpeeds(low, high);
                Gamepad.current?.ResumeHaptics();
                // Uses scaled Time.time, so with timeScale 0 the loop never reaches endTime. For
                // example, duration 0.3 started at time 10 stops on the first frame at or after
                // 10.3.
                float endTime = Time.time + duration;

                while (Time.time < endTime)
                {
                    // Resumed every frame so the motors keep the set speeds until endTime.
                    Gamepad.current?.ResumeHaptics();
                    yield return null;
                }

                Gamepad.current?.PauseHaptics();
            }
        }

        private void OnEnable()
        {
            // Enables every action map in the asset while this component is enabled; OnDisable
            // turns them all off again.
            asset.Enable();
        }

        private void OnDisable()
        {
            asset.Disable();
        }

        void Update()
        {
            // Copied before the overwrite so lastMousePosition keeps the previous frame's value.
            lastMousePosition = mousePosition;
            mousePosition = Input.mousePosition;

            // 方法1: 强制禁用 Touchscreen、滑杆传感提供的虚假输入
            foreach (var device in InputSystem.devices)
            {
                // Devices of these kinds are disabled instead of scanned, so they never become
                // lastInputDevice.
                if (device is HID or Pen or Touchscreen or Sensor or Joystick)
                {
                    InputSystem.DisableDevice(device, false);
                }
                else
                {
                    // Any pressed control makes its device the last device; if several devices
                    // have pressed controls in one frame, the one enumerated last wins.
                    foreach (var control in device.allControls)
                    {
                        // 过滤鼠标上的怪异轴输入
                        if (device is Mouse && (control is AxisControl || control is Vector2Control) &&
                            !(control is ButtonControl))
                            continue;
                        // IsPressed compares actuation with a press point, so a stick or trigger
                        // pushed far enough also switches the device.
                        if (control.IsPressed()) lastInputDevice = device;
                    }
                }
            }
        }

        public Vector2 uiNavAxis => uiNavigateAction.ReadValue<Vector2>();
        public Vector2 moveAxis => uiNavigateAction.ReadValue<Vector2>();
        public Vector2 aimAxis => aimAction.ReadValue<Vector2>();

        /// <summary>
        /// Returns null when the action has no binding for the current device kind. Otherwise it
        /// wraps the icon id as a sprite rich-text tag.
        /// </summary>
        public string GetBindingIconRichText(InputAction action)
        {
            var id = GetBindingIconId(action);
            return id == null ? null : ValueExtension.AddRichTagSpriteName(id);
        }

        public string GetBindingIconId(InputAction action)
        {
            var binding = GetBindingForCurrentDevice(action);
            // A default InputBinding has a null path, which is how GetBindingForCurrentDevice
            // reports that no binding was found.
            return binding.path == null ? null : GetBindingIconId(binding);
        }

        /// <summary>
        /// 根据最后一个输入设备获取对应的动作绑定
        /// </summary>
        /// <param name="action">动作</param>
        /// <returns>绑定</returns>
        public InputBinding GetBindingForCurrentDevice(InputAction action)
        {
            if (action == null)
                return default;
            // With no device yet, the keyboard/mouse branch below is used. A device that is
            // neither keyboard, mouse nor Gamepad gets no binding. A gamepad gets the first
            // binding whose path contains <Gamepad>/.
            if (!lastInputDeviceIsKeyboardOrMouse && lastInputDevice != null)
            {
                if (!lastInputDeviceIsGamepad)
                    return default;
                return action.bindings.FirstOrDefault(x => x.path?.Contains("<Gamepad>/") ?? false);
            }

            // Takes the first keyboard or mouse binding in the asset's binding order, so that
            // order decides which key is shown.
            return action.bindings.FirstOrDefault(x =>
                (x.path?.Contains("<Keyboard>/") ?? false) || (x.path?.Contains("<Mouse>/") ?? false));
        }

        string GetBindingIconId(InputBinding binding)
        {
            return GetIconId(binding);
        }

        /// <summary>
        /// Builds the sprite id from the binding path. For example, &lt;Keyboard&gt;/space becomes
        /// ui_Keyboard_space, and with a DualShock as the last device &lt;Gamepad&gt;/buttonSouth
        /// becomes ui_Gamepad_PS_buttonSouth.
        /// </summary>
        string GetIconId(InputBinding binding)
        {
            var path = binding.path;
            if (lastInputDeviceIsPlayStation)
            {
                path = path.Replace("Gamepad", "Gamepad_PS");
            }

            return "ui_" + path?.Replace("<", "")?.Replace(">/", "_");
        }

        string GetCurrentSchemeName()
        {
            // Anything that is not a Gamepad, including the mouse or no device at all, maps to the
            // keyboard prefix.
            return lastInputDeviceIsGamepad ? "<Gamepad>/" : "<Keyboard>/";
        }

        public string controllerScheme => "<Gamepad>/";

        /// <summary>设为 controllerScheme 时按手柄输入显示 UI</summary>
        public string currentInputScheme
        {
            get => GetCurrentSchemeName();
            // Only the controller scheme has an effect, and only while a pad is connected; any
            // other value leaves lastInputDevice, and therefore the getter's result, unchanged.
            set
            {
                if (value == controllerScheme && Gamepad.current != null) lastInputDevice = Gamepad.current;
            }
        }

        public IEnumerable<(InputAction action, int index, string displayName)> GetRebindableActionAndDisplayNames()
        {
            return GetRebindableActionAndDisplayNames(GetCurrentSchemeName());
        }

        /// <summary>
        /// Lazy iterator. It first yields the direction parts of UI/Navigate for the scheme, then
        /// the first matching binding of each listed gameplay action. Indices are positions in each
        /// action's bindings list, which is the form Rebind takes.
        /// </summary>
        public IEnumerable<(InputAction action, int index, string displayName)>
            GetRebindableActionAndDisplayNames(string schemeName)
        {
            for (int i = 0; i < uiNavigateAction.bindings.Count; i++)
            {
                var binding = uiNavigateAction.bindings[i];
                if (binding.isComposite)
                    continue;
                // Gamepad d-pad parts are left out here, and keyboard arrow keys below, so only
                // the other direction bindings are offered for rebinding.
                if (binding.path.StartsWith("<Gamepad>/dpad"))
                    continue;
                if (!binding.path.StartsWith(schemeName))
                    continue;
                if (schemeName.StartsWith("<Keyboard>/") && binding.path.Contains("Arrow"))
                    continue;
                // The part names up, down, left and right get localized labels; any other part
                // name is shown as it is.
                var displayName = binding.name switch
                {
                    "up" => "上".Localize(),
                    "down" => "下".Localize(),
                    "left" => "左".Localize(),
                    "right" => "右".Localize(),
                    _ => binding.name
                };
                yield return (uiNavigateAction, i, displayName);
            }

            // Built on each enumeration; reading these properties also fills their caches through
            // GetAction.
            List<(InputAction action, string displayName)> actionDisplayNames = new()
            {
                (attackAction, "攻击".Localize()),
                (dashAction, "冲刺".Localize()),
                (interactAction, "交互".Localize()),
                (func1Action, "功能1".Localize()),
                (func2Action, "功能2".Localize()),
                (func3Action, "功能3".Localize()),
                (func4Action, "功能4".Localize()),
                (selectAction, "选择".Localize()),
                (nextPageAction, "下一页".Localize()),
                (prevPageAction, "上一页".Localize()),
            };

            foreach (var (action, displayName) in actionDisplayNames)
            {
                // Actions with no binding for the scheme are skipped rather than yielded with -1.
                var index = FindBindingIndex(action, schemeName);
                if (index != -1)
                {
                    yield return (action, index, displayName);
                }
            }
        }

        /// <summary>
        /// Composite heads are skipped because their path is not a control path, so the first
        /// matching part or plain binding is returned.
        /// </summary>
        int FindBindingIndex(InputAction action, string schemeName)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                if (binding.isComposite)
                    continue;
                if (!IsMatch(binding, schemeName))
                    continue;
                return i;
            }

            return -1;
        }

        bool IsMatch(InputBinding binding, string schemeName)
        {
            if (binding.path.StartsWith(schemeName))
                return true;
            // The keyboard scheme also accepts mouse bindings, matching the keyboard-or-mouse
            // choice in GetBindingForCurrentDevice.
            if (schemeName.StartsWith("<Keyboard>") && binding.path.StartsWith("<Mouse>"))
                return true;
            return false;
        }

        public void Rebind(InputAction action, int bindingIndex, System.Action onComplete = null,
            System.Action onCancel = null)
        {
            // The action stays disabled during the rebinding operation and is re-enabled in both
            // callbacks.
            action?.Disable();

            // Excluding mouse position and delta stops mouse movement from being captured. Escape
            // cancels, and OnMatchWaitForAnother(0.1f) waits 0.1 s after a candidate in case a
            // better match arrives.
            action?.PerformInteractiveRebinding(bindingIndex)
                .WithControlsExcluding("<Mouse>/position")
                .WithControlsExcluding("<Mouse>/delta")
                .WithCancelingThrough("<Keyboard>/escape")
                .WithExpectedControlType("Button") // this filters senseless controls
                .OnMatchWaitForAnother(0.1f)
                .OnComplete(operation =>
                {
                    operation.Dispose();
                    action?.Enable();
                    // Saving happens only on completion, so a cancelled rebind leaves the stored
                    // JSON untouched.
                    SaveBindings();
                    onComplete?.Invoke();
                })
                .OnCancel(operation =>
                {
                    operation.Dispose();
                    action.Enable();
                    onCancel?.Invoke();
                })
                .Start();
        }

        public void ResetBindings()
        {
            // Enumerating the asset visits every action in all its maps. Removing the overrides
            // returns each action to its authored bindings, and the override-free JSON is then
            // saved.
            foreach (var action in asset)
            {
                action.RemoveAllBindingOverrides();
            }

            SaveBindings();
        }

        public void SaveBindings()
        {
            // Stored in the app settings; if serialisation fails, GetBindingsJson logs the error
            // and null is stored.
            Util.app.settings.keyBindingJson = GetBindingsJson();
            Util.app.SaveSettings();
        }

        public void LoadBindings()
        {
            // Bad or missing JSON is logged by LoadBindingsFromJson and not thrown to the caller.
            LoadBindingsFromJson(Util.app.settings.keyBindingJson);
        }

        public string GetBindingsJson()
        {
            try
            {
                return asset.SaveBindingOverridesAsJson();
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Save bindings failed: " + ex);
            }

            return null;
        }

        public void LoadBindingsFromJson(string json)
        {
            try
            {
                asset.LoadBindingOverridesFromJson(json);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Load bindings failed: " + ex);
            }
        }
    }
}
