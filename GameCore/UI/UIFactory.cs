/*
 * Builds Unity UI widgets in code and wires them to callbacks, mostly by instantiating named
 * prefabs from the asset manager's UIWidget set through the private Create helper. Each builder
 * hands Create an init delegate that fills in text, state or listeners, and Create then reparents
 * any child components under the new object. Composite fields such as the enum, dropdown and
 * slider fields layer on the simpler builders: a label plus a pager or button, with the value read
 * through a getter and written through a setter, so the field never holds the value itself.
 * Extension methods also bind existing buttons and set images from a model's animator or sprite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.RectTransform;

namespace GameCore
{
    /// <summary>
    /// Stateless helpers; every widget is created fresh unless an extension method reuses a
    /// component already on the target.
    /// </summary>
    public static class UIFactory
    {
        public static UIButton Bind(this Button btn, string text, System.Action onClick) => btn.Bind(text, (InputAction)null, onClick);

        public static UIButton Bind(this Button btn, System.Action onClick) => btn.Bind((string)null, onClick);

        public static UIButton Bind(this Button btn, InputAction act, System.Action action, string text = null) => btn.Bind(text, act, action);

        public static UIButton Bind(this Button btn, System.Func<InputAction> activation, System.Action action, string text = null) => btn.Bind(text, activation, action);

        public static UIButton Bind(this Button btn, System.Func<InputAction> getShortcutInputAction, System.Action listener) => btn.Bind((string)null, getShortcutInputAction, listener);

        public static UIButton Bind(this Button btn, string text, InputAction shortcutInputAction, System.Action action) => btn.Bind(text, () => shortcutInputAction, action);

        /// <summary>
        /// All the Bind overloads end here; a plain InputAction is wrapped in a lambda that returns
        /// it, and a null action becomes a lambda returning null. GetOrAddComponent reuses a
        /// UIButton already on the button, so binding twice replaces its shortcut, text and
        /// listener.
        /// </summary>
        public static UIButton Bind(this Button btn, string text, System.Func<InputAction> getShortcutInputAction, System.Action action)
        {
            UIButton uiButton = btn.GetOrAddComponent<UIButton>();
            uiButton.getShortcutInputAction = getShortcutInputAction;
            uiButton.SetText(text);
            uiButton.SetListener(action);
            return uiButton;
        }

        public static void SetIconFromConfig(this Image image, ConfigAccessor config)
        {
            if (image == null)
                return;

            // The null-conditional access lets a null config clear the image to no model and no
            // icon.
            image.SetModelOrIcon(config?.model, config?.icon);
        }

        public static void SetIcon(this Image image, Sprite icon)
        {
            if (image == null)
                return;

            image.SetModelOrIcon(null, icon);
        }

        /// <summary>
        /// An explicit icon wins over the model: the model is applied first, but unless it
        /// succeeded and icon is null, the animator is removed and the icon sprite is set. For
        /// example, a model with an animator and a null icon keeps the animation, while the same
        /// model with an icon shows the static icon.
        /// </summary>
        public static void SetModelOrIcon(this Image image, Transform model, Sprite icon)
        {
            if (model != null && image != null)
            {
                if (image.SetModel(model) && icon == null)
                    return;
            }

            GameObject.DestroyImmediate(image.GetComponent<SpriteAnimator>());
            image?.SetSprite(icon);
        }

        /// <summary>
        /// Returns true when the image got visuals from the model: either a copied SpriteAnimator
        /// or the model's SpriteRenderer sprite. Returns false when the model is null or has
        /// neither, after any old animator on the image is removed.
        /// </summary>
        public static bool SetModel(this Image image, Transform model)
        {
            var spriteAnimator = model?.GetComponent<SpriteAnimator>();
            if (spriteAnimator != null)
            {
                var uiSpriteAnimator = image.GetOrAddComponent<SpriteAnimator>();
                uiSpriteAnimator.sourceAnimator = spriteAnimator;
                uiSpriteAnimator.CopyAnimationsFromSource();
                // Unscaled time keeps the copied animation playing while Time.timeScale is zero.
                uiSpriteAnimator.useUnscaledTime = true;
                uiSpriteAnimator.PlaybackByIndex(0);

                image.enabled = true;
            }
            else
            {
                GameObject.DestroyImmediate(image.GetComponent<SpriteAnimator>());

                var spriteRenderer = model ? model.GetComponent<SpriteRenderer>() : null;
                var sprite = spriteRenderer ? spriteRenderer.sprite : null;
                if (sprite == null)
                    return false;

                image?.SetSprite(sprite);
            }
            return true;
        }

        public static TMP_Text ShortcutText()
        {
            return Create<TMP_Text>("uiShortcutText");
        }

        /// <summary>
        /// The pager starts with zero pages and is already parented inside the labeled field when
        /// init runs, so init must set pageCount and call Refresh.
        /// </summary>
        public static UILabeledField PagerField(string label, System.Action<UIPageTurner> init)
        {
            UIPageTurner ins = PageTurner(0, true);
            var uiField = LabeledField(label, ins);
            init?.Invoke(ins);
            return uiField;
        }

        public static UILabeledField EnumField<T>(string label, IDictionary<T, string> nameDict, System.Func<T> getValue, System.Action<T> setValue) where T : System.Enum
        {
            return PagerField(label, f =>
            {
                // The options array is built once per field, and selection indexes into it.
                var options = System.Enum.GetValues(typeof(T)) as T[];
                // If the current value is not among the enum's values, FindIndex leaves
                // selectedIndex at its not-found result.
                f.selectedIndex = options.FindIndex(x => x.Equals(getValue()));
                f.onSelect = i =>
                {
                    setValue(options[i]);
                };
                f.getText = () =>
                {
                    // Uses the display name from nameDict when the lookup yields one; otherwise it
                    // falls back to the enum value's own string form.
                    return nameDict.TryGetValue(options.Elem(f.selectedIndex)) ?? $"{options.Elem(f.selectedIndex)}";
                };
                f.pageCount = options.Length;
                f.Refresh();
            });
        }

        public static UILabeledField DropdownField<T>(string label, IList<T> options, System.Func<T, string> getText, System.Func<T> getValue, System.Action<T> setValue)
        {
            // The field is declared before assignment so the click handler can reach it and update
            // the button caption once the user picks an option.
            UILabeledField field = null;
            field = ButtonField(label, getText(getValue()), () =>
            {
                DropdownWindow(options.Count, x => getText(options[x]), x =>
                {
                    setValue(options[x]);
                    if (field != null && field.field != null)
                        field.field.GetComponent<UIButton>()?.SetText(getText(getValue()));
                });
            });
            field?.field?.GetComponent<Button>()?.SetLayoutElementMinWidth(120);
            return field;
        }

        /// <summary>
        /// The window and scroll rect variables are captured by the button closures before they are
        /// assigned; both are set before the window opens, so they hold values by the time a click
        /// or select can fire.
        /// </summary>
        public static UIGenericWindow DropdownWindow(int optionCount, System.Func<int, string> getText, System.Action<int> setValue)
        {
            UIGenericWindow w = null;
            UnityEngine.UI.ScrollRect scrollRect = null;
            var optionFields = Enumerable.Range(0, optionCount).Select(x =>
            {
                var button = UIFactory.Button(getText(x), () =>
                {
                    // The window closes before setValue runs, so the setter sees the dropdown
                    // already closing.
                    w.CloseWithAnimation();
                    setValue(x);
                });
                button.GetComponent<LayoutElement>().minHeight = 60;
                button.onSelect += () =>
                {
                    // Scrolling follows selection only while the UI navigate action is pressed.
                    if (!Util.inputManager.uiNavigateAction.IsPressed())
                        return;

                    Util.ScrollToElement(scrollRect, button.rectTransform);
                };
                return button;
            }).ToArray();

            scrollRect = UIFactory.ScrollRect(optionFields);

            w = Util.OpenUIGenericWindow(scrollRect);
            // Height is 60 per option plus 50, capped at 600: 5 options give 350, 10 options would
            // give 650 and are clamped to 600, leaving the scroll rect to scroll.
            w.size = new Vector2(300, Mathf.Min(optionCount * 60 + 50, 600));

            return w;
        }

        public static UILabeledField SliderField(string label, Func<float> getValue, Action<float> setValue, Func<float, string> format = null)
        {
            // Six steps from 0 to 1 in fifths (0, 0.2, 0.4, 0.6, 0.8, 1) are offered as dropdown
            // choices, not as a continuous slider.
            List<float> options = Enumerable.Range(0, 6).Select(x => x / 5f).ToList();
            // Without a format the value is shown as a percentage, so 0 reads "0%" and 1 reads
            // "100%".
            return DropdownField<float>(label, options, x => format != null ? format(x) : $"{x * 100}%", getValue, setValue);
        }

        /// <summary>
        /// The AddChild helpers build a field with the matching builder and then parent it under
        /// the parent with its transform reset.
        /// </summary>
        public static UILabeledField AddChildPagerField(Component parent, string label, System.Action<UIPageTurner> init)
        {
            var uiField = PagerField(label, init);
            AddChildUI(parent, uiField);
            return uiField;
        }

        public static UILabeledField AddChildToggleField(Component parent, string label, bool isOn, System.Action<bool> onChanged)
        {
            var uiField = ToggleField(label, isOn, onChanged);
            AddChildUI(parent, uiField);
            return uiField;
        }

        public static UILabeledField AddChildButtonField(Component parent, string label, string buttonText, System.Action action)
        {
            var uiField = ButtonField(label, buttonText, action);
            AddChildUI(parent, uiField);
            return uiField;
        }

        public static UILabeledField AddChildEnumField<T>(Component parent, string label, IDictionary<T, string> nameDict, System.Func<T> getValue, System.Action<T> setValue) where T : System.Enum
        {
            var uiField = EnumField(label, nameDict, getValue, setValue);
            AddChildUI(parent, uiField);
            return uiField;
        }

        public static UILabeledField AddChildDropdownField<T>(Component parent, string label, IList<T> options, System.Func<T, string> getText, System.Func<T> getValue, System.Action<T> setValue)
        {
            var uiField = DropdownField<T>(label, options, getText, getValue, setValue);
            AddChildUI(parent, uiField);
            return uiField;
        }

        public static UILabeledField AddChildSliderField(Component parent, string label, Func<float> getValue, Action<float> setValue)
        {
            var uiField = SliderField(label, getValue, setValue, null);
            AddChildUI(parent, uiField);
            return uiField;
        }


        public static UILabeledField ToggleField(string label, bool isOn, System.Action<bool> onChanged)
        {
            var toggle = Toggle(isOn, onChanged);
            UILabeledField field = LabeledField(label, toggle);
            // Turning off forced width expansion keeps the toggle at its own width instead of
            // stretching across the field group.
            field.fieldLayoutGroup?.With(x => x.childForceExpandWidth = false);
            return field;
        }

        public static UILabeledField ButtonField(string label, string buttonText, System.Action action)
        {
            var button = Button(buttonText, action);
            UILabeledField field = LabeledField(label, button);
            field.fieldLayoutGroup?.With(x => x.childForceExpandWidth = false);
            return field;
        }

        /// <summary>
        /// No prefab id is passed, so Create makes a bare GameObject carrying only a RectTransform.
        /// </summary>
        public static RectTransform RectTransform(params Component[] children)
        {
            return Create<RectTransform>(null, null, children);
        }

        public static HorizontalLayoutGroup HorizontalLayoutGroup(params Component[] children)
        {
            return Create<HorizontalLayoutGroup>("uiHorizontalLayoutGroup", null, children);
        }

        public static VerticalLayoutGroup VerticalLayoutGroup(params Component[] children)
        {
            return Create<VerticalLayoutGroup>("uiVerticalLayoutGroup", null, children);
        }

        public static GridLayoutGroup GridLayoutGroup(params Component[] children)
        {
            return Create<GridLayoutGroup>("uiGridLayoutGroup", null, children);
        }

        /// <summary>
        /// The listener flips isOn before invoking the callback, so the callback receives the new
        /// state; a null callback still lets the toggle flip.
        /// </summary>
        public static UIButton Toggle(bool isOn, System.Action<bool> action)
        {
            var ins = Create<UIButton>("uiToggle", ins =>
            {
                ins.isOn = isOn;
                ins.SetListener(() =>
                {
                    ins.isOn = !ins.isOn;
                    action?.Invoke(ins.isOn);
                });
            });
            return ins;
        }

        public static UIButton Button(string text, System.Action action) => UIFactory.Button(text, true, action);

        public static UIButton Button(string text, bool interactable, System.Action action) => UIFactory.Button(text, interactable, null, false, action);

        public static UIButton Button(string text, bool interactable, bool isOn, System.Action action) => UIFactory.Button(text, interactable, null, isOn, action);

        public static UIButton Button(string text, System.Func<InputAction> getShortcutInputAction, System.Action action) => UIFactory.Button(text, true, getShortcutInputAction, false, action);

        /// <summary>
        /// All Button overloads end here. They default to interactable, no shortcut and off.
        /// </summary>
        public static UIButton Button(string text, bool interactable, System.Func<InputAction> getShortcutInputAction, bool isOn, System.Action action)
        {
            var ins = Create<UIButton>("uiButton", ins =>
            {
                ins.getShortcutInputAction = getShortcutInputAction;
                ins.isOn = isOn;
                ins.interactable = interactable;
                ins.SetText(text);
                ins.SetListener(action);
            });
            return ins;
        }

        public static UIPageTurner PageTurner(int pageCount = 1, bool repeat = false)
        {
            var ins = Create<UIPageTurner>("uiPageTurner", ins =>
            {
                ins.pageCount = pageCount;
                ins.repeat = repeat;
            });
            return ins;
        }

        public static TMP_InputField InputField(string text = null)
        {
            var ins = Create<TMP_InputField>("uiInputField", ins =>
            {
                ins.text = text;
                // The placeholder text goes through Localize, and the placeholder and its TMP_Text
                // are both optional.
                ins.placeholder?.GetComponent<TMP_Text>()?.SetText("请输入...".Localize());
            });
            return ins;
        }

        public static TMP_InputField MultilineInputField(string text = null)
        {
            var ins = Create<TMP_InputField>("uiMultilineInputField", ins =>
            {
                ins.text = text;
                ins.placeholder?.GetComponent<TMP_Text>()?.SetText("请输入...".Localize());
            });
            return ins;
        }

        public static TMP_Text Label(string text)
        {
            var ins = Create<TMP_Text>("uiLabel", ins =>
            {
                ins.SetText(text);
            });
            return ins;
        }

        public static UILabeledField LabeledField(string label, Component field)
        {
            var ins = Create<UILabeledField>("uiLabeledField", ins =>
            {
                ins.label.SetText(label);
                // The field keeps world position when reparented into fieldGroup, unlike the
                // AddChild helpers, which reset the transform.
                field.transform.SetParent(ins.fieldGroup);
            });
            return ins;
        }

        public static RawImage RawImage(Texture2D tex)
        {
            var ins = Create<RawImage>("uiRawImage", ins =>
            {
                ins.texture = tex;
            });
            return ins;
        }

        public static Image Image(Sprite sprite, string name = null)
        {
            var ins = Create<Image>("uiImage", ins =>
            {
                ins.sprite = sprite;
                // The object name falls back to the sprite's name when no name is given.
                ins.name = name ?? sprite?.name;
            });
            return ins;
        }

        public static UIInventorySlot InventorySlot(InventorySlot slot)
        {
            return Create<UIInventorySlot>("uiSlotPrefab", ins => ins.SetSlot(slot));
        }

        public static TMP_Text Text(string text = null)
        {
            return Create<TMP_Text>("uiText", ins => ins.SetText(text));
        }

        /// <summary>
        /// Children go under the scroll rect's content rather than the scroll rect itself, so they
        /// move with scrolling; null children are skipped.
        /// </summary>
        public static UnityEngine.UI.ScrollRect ScrollRect(params Component[] children)
        {
            var ins = Create<UnityEngine.UI.ScrollRect>("uiScrollRect", ins =>
            {
                children?.Foreach(c =>
                {
                    if (c != null)
                        c.transform.SetParentAndResetTransform(ins.content);
                });
            });
            return ins;
        }

        /// <summary>
        /// Adds to an existing scroll rect the same way the ScrollRect builder does, placing
        /// children under content.
        /// </summary>
        public static void AddContentChildUI<T>(this T parent, params Component[] children) where T : UnityEngine.UI.ScrollRect
        {
            children?.Foreach(c =>
            {
                if (c != null)
                    c.transform.SetParentAndResetTransform(parent.content);
            });
        }

        public static void AddChildUI<T>(this T parent, params Component[] children) where T : Component
        {
            children?.Foreach(c =>
            {
                if (c != null)
                    c.transform.SetParentAndResetTransform(parent.transform);
            });
        }

        /// <summary>
        /// Existing children are destroyed immediately, not at frame end, so they are gone before
        /// the new ones are attached.
        /// </summary>
        public static void SetChildren<T>(T parent, params Component[] children) where T : Component
        {
            parent.transform.DestroyImmediateChildren();
            AddChildUI(parent, children);
        }

        /// <summary>
        /// With a prefab id, the prefab is instantiated and T is fetched or added on it; without
        /// one, a bare GameObject named after T is created. Scale is reset to one, init runs next,
        /// and children are attached last, so init runs before any children from this call are
        /// attached.
        /// </summary>
        private static T Create<T>(string prefabId = null, System.Action<T> init = null, IList<Component> children = null) where T : Component
        {
            T ins = default;
            if (ins == null && prefabId != null)
            {
                var prefab = Util.assetManager.UIWidget.Get(prefabId);
                ins = GameObject.Instantiate(prefab).GetOrAddComponent<T>();
            }
            if (ins == null)
            {
                // Reached whenever no prefab id was given, so RectTransform and similar builders
                // get a fresh object here.
                ins = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            ins.transform.localScale = Vector3.one;
            init?.Invoke(ins);

            children?.Foreach(c =>
            {
                if (c != null)
                    c.transform.SetParentAndResetTransform(ins.transform);
            });
            return ins;
        }
    }
}
