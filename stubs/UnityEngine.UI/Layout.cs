// Stand-in for UnityEngine.UI (Unity UI): layout groups, LayoutElement, ContentSizeFitter and CanvasScaler hold
// their settings as data; no layout is computed (nothing is drawn), so LayoutRebuilder does nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }

		protected RectTransform rectTransform => transform as RectTransform;

		// The active children that take part in the layout.
		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				foreach (Transform child in transform)
					if (child is RectTransform rt && child.gameObject.activeInHierarchy)
						list.Add(rt);
				return list;
			}
		}

		// Places a child's edge at pos from the left (axis 0) or the top (axis 1) of this rect.
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
		{
			rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
			var p = rect.anchoredPosition;
			if (axis == 0)
				p.x = pos + rect.sizeDelta.x * rect.pivot.x;
			else
				p.y = -(pos + rect.sizeDelta.y * (1 - rect.pivot.y));
			rect.anchoredPosition = p;
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
		public bool childControlWidth { get; set; } = true;
		public bool childControlHeight { get; set; } = true;

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount }

		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;

		public override void CalculateLayoutInputVertical() { }
		public override void SetLayoutHorizontal() { }
		public override void SetLayoutVertical() { }
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1;
		public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
		public float flexibleWidth { get; set; } = -1;
		public float flexibleHeight { get; set; } = -1;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, PreferredSize }

		public FitMode horizontalFit { get; set; }
		public FitMode verticalFit { get; set; }
	}

	public class CanvasScaler : UIBehaviour { }

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
