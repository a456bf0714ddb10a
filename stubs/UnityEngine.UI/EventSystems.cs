// Stand-in for UnityEngine.EventSystems (Unity UI's event system): the current EventSystem and its selection
// (select / deselect handlers are called), event data, handler interfaces, and the pointer that the host drives on
// a named object (Click, Drag). Nothing is drawn, so only the object the pointer was put on is under it.
using System;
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

		GameObject pointerOver;
		Vector2 pointerOverPosition;

		// The object the host put the pointer on, while it is active and the pointer stays where it was.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			if (pointerOver != null && pointerOver.activeInHierarchy && eventData.position == pointerOverPosition)
				raycastResults.Add(new RaycastResult { gameObject = pointerOver });
		}

		// Driving (the host): the mouse button pressed on one object and released on another (a drag) or the same one
		// (a click), as the input module delivers it: pointer down to the nearest object up the hierarchy that handles
		// it; on a drag, begin-drag and drag to the drag handler; pointer up to the pressed object, a click where it was
		// pressed and released on the same click handler, and a drop up the hierarchy of the object released on.
		public void Click(GameObject target) => Drag(target, target);

		public void Drag(GameObject from, GameObject to)
		{
			var data = new PointerEventData(this) { position = Input.mousePosition };
			PointAt(from, data.position);
			var press = Handler<IPointerDownHandler>(from);
			Execute<IPointerDownHandler>(press, h => h.OnPointerDown(data));
			press ??= Handler<IPointerClickHandler>(from);
			var click = Handler<IPointerClickHandler>(from);
			var drag = from != to ? Handler<IDragHandler>(from) : null;
			if (drag != null)
			{
				Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
				if (press != drag)
				{
					Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
					press = click = null;
				}
				Execute<IDragHandler>(drag, h => h.OnDrag(data));
			}
			PointAt(to, data.position);
			Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			if (click != null && click == Handler<IPointerClickHandler>(to))
				Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
			if (drag != null)
				Execute<IDropHandler>(Handler<IDropHandler>(to), h => h.OnDrop(data));
		}

		void PointAt(GameObject target, Vector2 position)
		{
			pointerOver = target;
			pointerOverPosition = position;
		}

		static GameObject Handler<T>(GameObject target) where T : IEventSystemHandler
		{
			for (var t = target != null ? target.transform : null; t != null; t = t.parent)
				if (Array.Exists(t.GetComponents<T>(), h => Receives(h)))
					return t.gameObject;
			return null;
		}

		static void Execute<T>(GameObject target, Action<T> send) where T : IEventSystemHandler
		{
			if (target != null)
				foreach (var h in target.GetComponents<T>())
					if (Receives(h))
						try { send(h); }
						catch (Exception e) { Debug.LogException(e); }
		}
	}
}
