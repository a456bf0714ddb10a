/*
 * Wraps a Unity Button with selection, outline highlighting, shortcut-key triggering, a
 * pressed-label offset and sprite skinning. Unity pointer, submit and select callbacks route into
 * Select, Click and ClickAndSelect, which play sounds, invoke onClick and move the EventSystem
 * selection. Each frame Update polls the shortcut InputAction and watches interactability and the
 * shortcut binding, refreshing the label colour and a lazily created shortcut-text child. Enabled
 * instances are kept in the static `all` set. The static lastTriggerShortcutFrameCount lets only
 * one button react to shortcuts per frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Action = System.Action;

namespace GameCore
{
	public class UIButton : AgsBehaviour, ISelectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISubmitHandler, IDeselectHandler
	{
		//状态
		public static HashSet<UIButton> all { get; set; } = new();
		public bool selectOnPointerEnter { get; set; } = true;
		public bool allowSetHighlighted { get; set; } = true;
		public bool allowShortcutText { get; set; } = true;

		Button _button;

		public Button button => GetComponent(ref _button);
		TMP_Text _text;
		public TMP_Text text
		{
			get
			{
				return this.TryFindChild(ref _text, AssetPaths.Hierarchy.text);
			}
		}
		public string textString { get; private set; }
		public Func<InputAction> getShortcutInputAction { get; set; }
		public InputAction shortcutInputAction => getShortcutInputAction?.Invoke();
		public Action onClick { get; set; }

		public Action onSelect { get; set; }

		UIImageEx ex { get; set; }

		Image _checkmark;

		/// <summary>
		/// The on state lives in the checkmark's active flag if a checkmark child exists, else in
		/// which sprite a general-skin button shows; with neither, the getter returns false and the
		/// setter does nothing.
		/// </summary>
		public bool isOn
		{
			get
			{
				if (checkmark)
				{
					return checkmark.GetActiveSelf();
				}
				else if (isGeneralButtonSkin)
				{
					return image?.sprite == GetSprite(BuiltinSpriteIds.ui_buttonOn);
				}
				return false;
			}
			set
			{
				if (checkmark)
				{
					checkmark.SetActive(value);
				}
				else if (isGeneralButtonSkin)
				{
					image?.SetSprite(value ? GetSprite(BuiltinSpriteIds.ui_buttonOn) : GetSprite(BuiltinSpriteIds.ui_smallButton));
				}
			}
		}

		/// <summary>
		/// A button counts as highlighted when SetOutlineWidth has left a non-zero outline on its
		/// UIImageEx.
		/// </summary>
		public bool isHighlighted => ex != null ? ex.outlineWidth > 0 : false;

		Image _image;
		public Image checkmark => this.TryFindChild(ref _checkmark, AssetPaths.Hierarchy.checkmark);
		public Image image => GetComponent(ref _image);

		Image _iconImage;

		public Image iconImage => this.TryFindChild(ref _iconImage, AssetPaths.Hierarchy.iconImage);
		Image _bgImage;
		public Image bgImage => GetComponent(ref _bgImage);

		/// <summary>
		/// When the background is disabled, the icon becomes the target graphic so the Button's
		/// transitions still have something visible to tint or swap.
		/// </summary>
		public void SetEnableBgImage(bool v)
		{
			bgImage.enabled = v;
			button.targetGraphic = v ? bgImage : iconImage;
		}
		public bool interactable
		{
			get
			{
				if (!button)
				{
					return false;
				}
				return button.interactable;
			}
			// The shortcut text is shown only while interactable, so it is refreshed after every
			// change.
			set
			{
				if (button != null)
				{
					button.interactable = value;
				}
				RefreshShortcutText();
			}
		}

		/// <summary>
		/// Unlike interactable, IsInteractable also reflects parent CanvasGroups, so input handlers
		/// use this to ignore buttons disabled by their group.
		/// </summary>
		public bool interactableWithGroup
		{
			get
			{
				if (!button)
				{
					return false;
				}
				return button.IsInteractable();
			}
		}

		public string[] clickSoundIds { get; set; }

		public void SetListener(Action action)
		{
			this.onClick = action;
		}

		public Func<bool> checkInteractable { get; set; }

		public bool isGeneralButtonSkin { get; set; }
		public RectTransform rectTransform
		{
			get
			{
				return this.transform as RectTransform;
			}
		}
		public bool onlyShowTextWhenHighlighted
		{
			get
			{
				return _onlyShowTextWhenHighlighted;
			}
			// The label is hidden whatever the value; OnSelect and OnPointerEnter show it again,
			// and OnDeselect and OnPointerExit hide it.
			set
			{
				_onlyShowTextWhenHighlighted = value;
				text.SetActive(false);
			}
		}
		/// <summary>
		/// Set in OnEnable; CanShortcut ignores shortcuts for 0.1 s after it.
		/// </summary>
		float enableTime;

		void SetHighlighted(bool v)
		{
			if (!allowSetHighlighted)
			{
				return;
			}
			SetOutlineWidth(v ? 1 : 0);
		}
		void SetOutlineWidth(float v)
		{
			// The outline component is added to the button's target graphic on first use and
			// reused afterwards.
			this.ex ??= button?.targetGraphic?.GetOrAddComponent<UIImageEx>();
			ex.outlineWidth = v;
			ex.outlineColor = UnityEngine.Color.white;
		}

		Sprite GetSprite(string id)
		{
			return Util.assetManager.Sprite.Get(id);
		}
		bool _onlyShowTextWhenHighlighted { get; set; }

		/// <summary>
		/// A button whose sprite is named ui_button at wake-up is treated as using the general
		/// skin, which enables isOn's sprite mode and RefreshSprites.
		/// </summary>
		void Awake()
		{
			var sprite = image != null ? image.sprite : null;
			if (sprite != null)
			{
				if (sprite?.name == BuiltinSpriteIds.ui_button)
				{
					isGeneralButtonSkin = true;
				}
			}
			RefreshSprites();
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			this.ClickAndSelect();
		}
		public void OnSubmit(BaseEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			this.ClickAndSelect();
		}

		Vector2 sizeDelta => rectTransform.sizeDelta;

		/// <summary>
		/// Re-applied from LateUpdate whenever the width changes, resetting the normal sprite and
		/// the sprite-swap states.
		/// </summary>
		void RefreshSprites()
		{
			if (!isGeneralButtonSkin)
			{
				return;
			}
			image.sprite = GetSprite(BuiltinSpriteIds.ui_button);
			button.transition = Selectable.Transition.SpriteSwap;
			button.spriteState = new SpriteState
			{
				// 按下
				pressedSprite = GetSprite(BuiltinSpriteIds.ui_buttonPressed),
				// 选中
				selectedSprite = GetSprite(BuiltinSpriteIds.ui_buttonSelected),
				// 禁用
				disabledSprite = GetSprite(BuiltinSpriteIds.ui_buttonDisabled)
			};
		}
		/// <summary>
		/// Starts null so the first LateUpdate always runs RefreshSprites.
		/// </summary>
		float? lastSizeDeltaX = null;

		void OnEnable()
		{
			all.Add(this);
			RefreshText();
			enableTime = Time.unscaledTime;
		}
		void OnDisable()
		{
			if (ex)
			{
				ex.outlineWidth = 0;
			}
			all.Remove(this);
		}
		bool? lastInteractable;

		public bool shortcutIsSelectOnly { get; set; }
		public bool shortcutIsClickOnly { get; set; }

		public InputAction lastShortcutInputAction { get; private set; }

		static int lastTriggerShortcutFrameCount { get; set; }
		/// <summary>
		/// Flag trace: with no flags set, a shortcut both selects and clicks; shortcutIsClickOnly
		/// or navigation mode None drops the select; shortcutIsSelectOnly drops the click; with
		/// both flags set, neither happens.
		/// </summary>
		void Update()
		{
			if (shortcutInputAction?.triggered == true && CanShortcut())
			{
				var onlySelect = true;
				var onlyClick = true;
				if (shortcutIsClickOnly || navigation.mode == Navigation.Mode.None)
				{
					onlySelect = false;
				}

				if (shortcutIsSelectOnly)
				{
					onlyClick = false;
				}
				if (onlySelect)
				{
					this.Select();
				}

				if (onlyClick)
				{
					this.Click();
				}

				lastTriggerShortcutFrameCount = Time.frameCount;
			}

			// checkInteractable, when set, overrides the Button's own state and is pushed into it
			// each time its result changes.
			var interactable = checkInteractable != null ? checkInteractable() : this.interactable;
			if (lastInteractable != interactable)
			{
				this.interactable = interactable;
				RefreshText();
				lastInteractable = interactable;
			}
			// A second check catches CanvasGroup changes, which the first comparison cannot see,
			// so the label colour follows group interactability too.
			if (lastInteractable != this.interactableWithGroup)
			{
				RefreshText();
				lastInteractable = this.interactableWithGroup;
			}

			//显示中但未配置快捷键,要再刷新一次
			if (lastShortcutInputAction != shortcutInputAction || (this.shortcutText?.GetActiveSelf() == true && shortcutInputAction == null))
			{
				RefreshText();
			}
			lastShortcutInputAction = shortcutInputAction;
		}

		/// <summary>
		/// Shortcuts are refused shortly after enabling, while the back-quote key is held, when
		/// another button already fired this frame, when the UI is blocked for this button, or when
		/// not interactable with its group.
		/// </summary>
		bool CanShortcut()
		{
			if (Time.unscaledTime - enableTime <= 0.1f)
			{
				return false;
			}
			if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.BackQuote))
			{
				return false;
			}
			if (Time.frameCount == lastTriggerShortcutFrameCount)
			{
				return false;
			}
			if (Util.IsUIBlocked(button))
			{
				return false;
			}
			if (!interactableWithGroup)
			{
				return false;
			}
			return true;
		}
		void LateUpdate()
		{
			if (lastSizeDeltaX != sizeDelta.x)
			{
				lastSizeDeltaX = sizeDelta.x;
				RefreshSprites();
			}
		}

		Vector2? _shortcutTextAnchorOffset = null;
		public Vector2 shortcutTextAnchorOffset
		{
			get
			{
				// Default offset is 8 right and 12 down from the top-left anchor.
				return _shortcutTextAnchorOffset ?? new Vector2(8, -12);
			}
			set
			{
				_shortcutTextAnchorOffset = value;
				shortcutText?.rectTransform?.SetAnchor(AnchorPresets.TopLeft, value.x, value.y);
			}
		}

		TMP_Text _shortcutText;

		public void SetIcon(UnityEngine.Sprite icon)
		{
			iconImage?.SetSprite(icon);
		}
		public void SetText(string t)
		{
			this.textString = t;
			RefreshText();
		}
		public void RefreshText()
		{
			if (this.text)
			{
				if (this.text.text != textString)
				{
					this.text.SetText(textString);
				}

				text.color = interactableWithGroup ? ThemeColors.white : ThemeColors.white.SetA(0.5f);
			}
			RefreshShortcutText();
		}

		/// <summary>
		/// The shortcut child is created only when a binding icon id exists and the button is
		/// visibly styled: a target graphic with alpha above 0 and a transition other than None. It
		/// is named so the shortcutText lookup finds it later.
		/// </summary>
		void RefreshShortcutText()
		{
			if (allowShortcutText && interactableWithGroup)
			{
				//创建示例文本
				var shortcut = shortcutInputAction != null ? Util.inputManager.GetBindingIconId(shortcutInputAction) : null;
				if (shortcutText == null && shortcut.IsNotNullOrEmpty())
				{
					var ac = button != null && button.targetGraphic?.color.a > 0 && button.transition != Selectable.Transition.None;
					if (ac)
					{
						var example = UIFactory.ShortcutText();
						example.transform.SetParentAndResetTransform(transform);
						example.fontSize = 30;
						example.name = AssetPaths.Hierarchy.shortcutText;
						example.rectTransform.SetAnchor(AnchorPresets.TopLeft, shortcutTextAnchorOffset.x, shortcutTextAnchorOffset.y);
					}
				}

				//显示快捷键文本示例
				if (this.shortcutText != null)
				{
					var t = this.shortcutText;
					if (t == null)
					{
						return;
					}
					// Hidden again when the current binding yields an empty icon id.
					t.SetActive(shortcut.IsNotNullOrEmpty());

					if (t.GetActiveSelf())
					{
						shortcutText?.SetText(shortcut.AddRichTagSpriteName());
					}
				}
			}
			else
			{
				// Uses the cached field, so no child is searched for or created when shortcuts are
				// off.
				_shortcutText?.SetActive(false);
			}
		}

		public TMP_Text shortcutText
		{
			get
			{
				return this.TryFindChild(ref _shortcutText, AssetPaths.Hierarchy.shortcutText);
			}
		}
		/// <summary>
		/// Captured on the first press only; OnPointerDown drops the label 4 units and OnPointerUp
		/// restores this height, so repeated presses do not drift.
		/// </summary>
		float? initialTextLocalPosY = null;

		public void OnSelect(BaseEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			// Plays the select sound only when a UI navigate action happened this frame, not for
			// mouse-driven selection.
			this.Select(Util.inputManager?.uiNavigateAction?.WasPerformedThisFrame() == true);
			onSelect?.Invoke();
			if (onlyShowTextWhenHighlighted)
			{
				text.SetShowHide(true);
			}
			this.SetHighlighted(true);
		}

		RectMask2D parentMask => _parentMask ?? (_parentMask = GetComponentInParent<RectMask2D>());
		/// <summary>
		/// True when the button's rect does not overlap the nearest parent RectMask2D's rect; false
		/// when there is no such mask.
		/// </summary>
		public bool isCulling
		{
			get
			{
				var t = parentMaskTsm;
				if (t == null)
				{
					return false;
				}
				return !t.GetActualRect().Overlaps(rectTransform.GetActualRect());
			}
		}
		RectTransform parentMaskTsm => parentMask?.transform as RectTransform;
		RectMask2D _parentMask;

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			var m = Util.inputManager;
			// Requiring the mouse to have moved stops a button that slides under a still cursor,
			// or a gamepad user, from having selection taken by hover.
			if (selectOnPointerEnter && m.lastInputDeviceIsKeyboardOrMouse && m.mousePosition != m.lastMousePosition)
			{
				this.Select(playSound: false);
			}
			if (onlyShowTextWhenHighlighted)
			{
				text.SetShowHide(true);
			}
			this.SetHighlighted(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (onlyShowTextWhenHighlighted)
			{
				text.SetShowHide(false);
			}
			this.SetHighlighted(false);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			if (text != null && initialTextLocalPosY != null)
			{
				text.transform.localPosition = text.transform.localPosition.SetY(initialTextLocalPosY.Value);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			if (!interactableWithGroup)
			{
				return;
			}
			if (text != null)
			{
				initialTextLocalPosY ??= text.transform.localPosition.y;
				text.transform.localPosition = text.transform.localPosition.AddY(-4f);
			}
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (onlyShowTextWhenHighlighted)
			{
				text.SetShowHide(false);
			}
			this.SetHighlighted(false);
		}

		public void Select(bool playSound = true)
		{
			if (playSound)
			{
				Util.PlaySound(SoundIds.uiSelect);
			}

			// When the EventSystem calls OnSelect, this object is already selected, so Select
			// returns here after the sound instead of selecting again.
			if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == gameObject)
			{
				return;
			}

			// alreadySelecting is true while the EventSystem is inside a selection change; calling
			// SetSelectedGameObject then is skipped.
			if (!UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
			{
				UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.gameObject);
				this.SetHighlighted(true);
			}
		}
		public void ClickAndSelect()
		{
			_Click(true);
		}

		public void Click()
		{
			_Click(false);
		}

		void _Click(bool select)
		{
			if (Util.IsUIBlocked(button))
			{
				return;
			}
			onClick?.Invoke();
			// clickSoundIds, when set, replaces the default click sound.
			Util.PlaySound(clickSoundIds ?? SoundIds.uiClick);
			if (select)
			{
				// onClick may destroy this button; Unity's overloaded null check then skips
				// selecting it.
				if (this != null)
				{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.gameObject);
				}
			}
		}

		/// <summary>
		/// Read by Update: mode None makes shortcuts click without selecting.
		/// </summary>
		public Navigation navigation
		{
			get
			{
				return button.navigation;
			}
			set
			{
				button.navigation = value;
			}
		}

	}
}
