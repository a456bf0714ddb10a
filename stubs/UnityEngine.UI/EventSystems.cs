// Stand-in for UnityEngine.EventSystems (Unity UI's event system): the current EventSystem and its selection
// (select / deselect handlers are called), event data, handler interfaces. No pointer is raycast: nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
		public Camera pressEventCamera { get; set; }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }
		public bool alreadySelecting { get; private set; }
		public bool sendNavigationEvents { get; set; } = true;

		protected override void OnEnable()
		{
			if (current == null)
				current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
		}

		// The old selection gets OnDeselect, the new one OnSelect.
		public void SetSelectedGameObject(GameObject selected)
		{
			if (alreadySelecting || selected == currentSelectedGameObject)
				return;
			alreadySelecting = true;
			var data = new BaseEventData(this);
			var old = currentSelectedGameObject;
			if (old != null)
				foreach (var h in old.GetComponents<IDeselectHandler>())
					if (Receives(h))
						h.OnDeselect(data);
			currentSelectedGameObject = selected;
			if (selected != null)
				foreach (var h in selected.GetComponents<ISelectHandler>())
					if (Receives(h))
						h.OnSelect(data);
			alreadySelecting = false;
		}

		static bool Receives(IEventSystemHandler h) => h is not Behaviour b || b.isActiveAndEnabled;

		// Nothing is drawn, so no graphic is under any point.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
	}
}
