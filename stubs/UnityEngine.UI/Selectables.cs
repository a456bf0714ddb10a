// Stand-in for UnityEngine.UI (Unity UI): the selectables (Selectable, Button, Slider) and ScrollRect. They hold
// their values; a Button clicked by the pointer calls its onClick; Selectable keeps the list of enabled selectables.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode { None = 0, Automatic = 3, Explicit = 4 }

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
		public Sprite selectedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public struct ColorBlock
	{
		public Color disabledColor { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap }

		static readonly List<Selectable> s_Selectables = new();

		public static Selectable[] allSelectablesArray => s_Selectables.ToArray();

		public bool interactable { get; set; } = true;
		public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
		public Transition transition { get; set; } = Transition.ColorTint;
		public SpriteState spriteState { get; set; }
		public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
		public Graphic targetGraphic { get; set; }

		void Awake()
		{
			if (targetGraphic == null)
				targetGraphic = GetComponent<Graphic>();
		}

		protected override void OnEnable() => s_Selectables.Add(this);
		protected override void OnDisable() => s_Selectables.Remove(this);

		// Interactable unless it or a CanvasGroup above it says no.
		public bool IsInteractable()
		{
			if (!interactable)
				return false;
			foreach (var group in GetComponentsInParent<CanvasGroup>())
				if (group.enabled && !group.interactable)
					return false;
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		float m_Value;

		public RectTransform fillRect { get; set; }
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1;
		public float value
		{
			get => m_Value;
			set => m_Value = Mathf.Clamp(value, minValue, maxValue);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 normalizedPosition { get; set; }
		public float verticalNormalizedPosition
		{
			get => normalizedPosition.y;
			set => normalizedPosition = new Vector2(normalizedPosition.x, value);
		}
	}
}
