/*
 * Sets up the UI root's children on wake, then each frame keeps a usable UI selection for
 * navigation and moves a highlight mark onto it. Update first decides which overlay is
 * interactable, then ValidateSelection repairs or forces the selection, then UpdateSelectionMark
 * eases the mark toward the selected rect. The repair draws on a history capped at 40 entries, a
 * pending auto-select target and a fallback to the first selectable. lastSelected and
 * nextAutoSelect carry state between frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Linq;

namespace GameCore
{
	public class UIRoot : AgsBehaviour
	{
		public Canvas uiCanvas => this.FindChild(ref _uiCanvas); Canvas _uiCanvas;
		public CanvasScaler uiCanvasScaler => uiCanvas.GetComponent(ref _uiCanvasScaler); CanvasScaler _uiCanvasScaler;
		public RectTransform uiCanvasRectTransform => uiCanvas.transform as RectTransform;
		public EventSystem uiEventSystem => this.FindChild(ref _uiEventSystem);  EventSystem _uiEventSystem;
		public Camera uiCamera => this.FindChild(ref _uiCam); Camera _uiCam;
		public TMP_Text appVersionText => uiCanvas.FindChild(ref _appVersionText); TMP_Text _appVersionText;
		public UITextGroup uiHintGroup => uiCanvas.FindChildOrAddComponent(ref _uiHintGroup); UITextGroup _uiHintGroup;
		public RectTransform selectionMark => uiCanvas.FindChild(ref _selectionMark); RectTransform _selectionMark;
		public SelectionMarkText selectionMarkText => selectionMark.FindChildOrAddComponent(ref _selectionMarkText); SelectionMarkText _selectionMarkText;

		public class SelectionMarkText : AgsBehaviour
		{
			public TMP_Text textComp => this.FindChild(ref _textComp); TMP_Text _textComp;
			public string text { get => textComp.text; set => textComp.text = value; }
		}

		void Awake()
		{
			uiEventSystem.SetActive(true);
			appVersionText.SetActive(true);
			uiHintGroup.SetActive(true);

			appVersionText.SetText(Util.fullAppVersionCode);
			
			selectionMarkText.SetActive(false);
			
			// Includes inactive children; only texts whose colour is exactly white are switched to
			// the theme white, and all other colours are left alone.
			var texts = GetComponentsInChildren<TMP_Text>(true);
			if (texts != null)
				texts.Foreach(x => {
					if (x.color == UnityEngine.Color.white)
					{
						x.color = ThemeColors.white;
					}
				});
		}

		void Start()
		{
		}

		public GameObject selectedGameObject => EventSystem.current?.currentSelectedGameObject;
		public bool curSelectedCanSelect => CanSelect(selectedGameObject ? selectedGameObject.GetComponent<Selectable>() : null);
		public Selectable[] allSelectables => Selectable.allSelectablesArray;
		public IEnumerable<Selectable> allSelectablesCanSelect => allSelectables?.Where(CanSelect);

		[ShowInInspector]
		public List<Selectable> selectionHistory = new List<Selectable>();
		public void SetNextAutoSelect(Selectable v) => nextAutoSelect = v;
		void Update()
		{
			// Only the current overlay stays interactable, and none of them while Tester.main
			// reports its UI visible.
			UIOverlay.allEnabledOverlays.Foreach(x => { if (x) x.interactable = UIOverlay.currentUIOverlay == x && Tester.main?.isUIVisible != true; });
			ValidateSelection();
			UpdateSelectionMark();
		}
		void ValidateSelection()
		{
			var evt = EventSystem.current;
			if (evt == null)
				return;

			// During a screen transition the mark is hidden and the selection is left untouched.
			if (UIScreenTransition.current != null)
			{
				selectionMark.SetActive(false);
				return;
			}

			var selectedGo = evt.currentSelectedGameObject;
			var selectable = selectedGo ? selectedGo.GetComponent<Selectable>() : null;
			if (!CanSelect(selectable))
			{
				selectable = null;
				// Walks the history newest-first. The first usable entry becomes the selection,
				// and it and everything after it are dropped so it is re-added below. For example,
				// history [A,B,C] with C unusable and B usable leaves [A], and B is then appended
				// again.
				for (int i = selectionHistory.Count - 1; i >= 0; --i)
				{
					var s = selectionHistory[i];
					if (CanSelect(s))
					{
						selectable = s;
						selectionHistory.RemoveRange(i, selectionHistory.Count - i);
						break;
					}
				}
				// A pending auto-select target overrides the history pick and is cleared whether
				// or not it was used.
				if (CanSelect(nextAutoSelect))
					selectable = nextAutoSelect;
				nextAutoSelect = null;

				if (selectable == null)
					selectable = Selectable.allSelectablesArray.FirstOrDefault(CanSelect);

				if (selectable != null)
					evt.SetSelectedGameObject(selectable.gameObject);
			}

			// If navigation was pressed but the selection did not change (and is not an input
			// field), this forces a move. It picks the nearest usable selectable lying within
			// about 60 degrees of the nav axis (dot above 0.5) or within 0.1 units of the last
			// one.
			if (Util.inputManager.uiNavigateAction.WasPressedThisFrame() && selectable == lastSelected && lastSelected != null && selectable.GetComponent<TMP_InputField>() == null) // ensure selection move
			{
				selectable = Selectable.allSelectablesArray.Where(x => x != lastSelected && (Vector3.Dot((x.transform.position - lastSelected.transform.position).normalized, Util.inputManager.uiNavAxis) > 0.5f || Vector3.Distance(x.transform.position, lastSelected.transform.position) < 0.1f)).OrderBy(x => Vector3.Distance(x.transform.position, lastSelected.transform.position)).FirstOrDefault(CanSelect);
				if (selectable)
					evt.SetSelectedGameObject(selectable?.gameObject);
			}

			if (selectable != null)
			{
				// Consecutive duplicates are not recorded, and past 40 entries the oldest is
				// dropped.
				if (selectionHistory?.LastElem() != selectable)
				{
					selectionHistory.Add(selectable);

					if (selectionHistory.Count > 40)
						selectionHistory.RemoveAt(0);
				}
			}

			if (selectable != null)
				lastSelected = selectable;
		}
		bool CanSelect(Selectable s)
		{
			// Also requires the object's scene to have a non-empty path and a navigation mode
			// other than None.
			if (s != null && s.isActiveAndEnabled && s.gameObject.scene.path.IsNotNullOrEmpty() && s.navigation.mode != Navigation.Mode.None && s.IsInteractable() && !Util.IsUIBlocked(s))
				return true;
			return false;
		}
		Selectable lastSelected, nextAutoSelect;
		void UpdateSelectionMark()
		{
			var evt = EventSystem.current;
			if (evt == null)
				return;

			var selectedGo = evt.currentSelectedGameObject;
			var rect = selectedGo ? selectedGo.transform as RectTransform : null;
			var s = selectedGo && selectedGo.TryGetComponent<ISelectionMarkRect>(out var m) ? m : null;
			var text = s?.GetSelectionMarkText();

			var canvasRect = uiCanvasRectTransform.GetActualRect();
			var r = rect != null ? rect.GetActualRect() : default(Rect?);
			// A rect at least a third of the canvas in both dimensions suppresses the mark; on a
			// 1920x1080 canvas that means 640x360 or larger.
			var big = r.HasValue && r.Value.height >= canvasRect.height / 3f && r.Value.width >= canvasRect.width / 3f;

			// The mark shows with gamepad or keyboard as the last input, or whenever the target
			// supplies mark text.
			selectionMark.SetActive(rect != null && rect.GetActiveInHierarchy() && !big && (Util.inputManager.lastInputDeviceIsGamepadOrKeyboard || text.IsNotNullOrEmpty()));
			selectionMarkText.text = text;
			selectionMarkText.SetShowHide(text.IsNotNullOrEmpty());

			if (selectionMark.GetActiveSelf())
			{
				var target = rect;
				if (s != null)
					target = s.GetSelectionMarkRect();
				// The factor is 24 times the unscaled fixed step, so 0.02 gives 0.48 per frame
				// regardless of Time.timeScale.
				selectionMark.rotation = Quaternion.Lerp(selectionMark.rotation, target.rotation, Time.fixedUnscaledDeltaTime * 24f);
				var tp = target.TransformPoint(target.rect.center);
				var mp = selectionMark.rect.center;
				// Subtracting the mark's own centre offset makes its rect centre land on the
				// target's centre whatever its pivot.
				var p = tp - selectionMark.TransformVector(mp);
				selectionMark.position = Vector3.Lerp(selectionMark.position, p, Time.fixedUnscaledDeltaTime * 24f);
				var size = new Vector2(target.rect.width, target.rect.height);
				// Dividing by local scale makes a scaled mark match the target's size;
				// SetAsLastSibling then draws it above its siblings.
				var actualSize = new Vector2(size.x / selectionMark.localScale.x, size.y / selectionMark.localScale.y);
				selectionMark.sizeDelta = actualSize;
				selectionMark.SetAsLastSibling();
			}
		}
	}
}
