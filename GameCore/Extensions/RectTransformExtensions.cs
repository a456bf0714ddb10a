/*
 * Measures RectTransforms in world space, maps screen or world points onto those rectangles, and
 * sets anchors from presets. GetActualRect and GetActualBounds push the local rect's min and max
 * corners through TransformPoint, and most other methods build on that result. The
 * point-conversion methods divide a screen point by the screen size and then place it inside the
 * world rect with GetPointByNormalizedPoint. SetActualRect and the single-edge setters write a
 * world rect back by moving the pivot and then resizing. SetAnchor picks anchor values for a
 * preset and sets the pivot to the anchors' midpoint.
 */
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// Some members are aliases that SetAnchor handles identically, such as HorStretchTop and
	/// StretchHorizontalTop, or BottomStretch, HorStretchBottom and StretchHorizontalBottom.
	/// </summary>
	public enum AnchorPresets
	{
		TopLeft,
		TopCenter,
		TopRight,
		
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		
		BottomLeft,
		BottomCenter,
		BottomRight,
		BottomStretch,
		
		VertStretchLeft,
		VertStretchRight,
		VertStretchCenter,
 
		HorStretchTop,
		HorStretchMiddle,
		HorStretchBottom,
        
		StretchHorizontalTop,
		StretchHorizontalMiddle,
		StretchHorizontalBottom,
        
		StretchVerticalLeft,
		StretchVerticalCenter,
		StretchVerticalRight,
        
		StretchAll,
		
	}

	public static class RectTransformExtensions
	{
		public static Rect ClampInRect(this RectTransform obj ,Rect rect)
		{
			// Returns a clamped copy of the world rect and leaves the transform where it is.
			return GetActualRect(obj).ClampPosition(rect);
		}

		public static Bounds WorldToUIBounds(this RectTransform rectTsm,Camera worldCam,Bounds worldBounds)
		{
			Vector3 uiInWorldCamSize = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 1);
            
			Bounds boundsTmp = worldBounds;
			// Only the center is converted, so the extents stay in world units.
			boundsTmp.center = worldCam.WorldToScreenPoint(boundsTmp.center).Divide(uiInWorldCamSize);

			// Passing the Vector3 as a Vector2 drops z, and the returned Vector2 comes back with z
			// = 0, so the center's depth is lost.
			boundsTmp.center = GetActualRect(rectTsm).GetPointByNormalizedPoint(boundsTmp.center);

			return boundsTmp;
		}

		public static Vector3 WorldToUIPosition(this RectTransform rectTsm,Camera worldCam,Vector3 worldPosition)
		{
			Vector3 uiInWorldCamSize = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 1);
             
			worldPosition = worldCam.WorldToScreenPoint(worldPosition).Divide(uiInWorldCamSize);
			worldPosition = GetActualRect(rectTsm).GetPointByNormalizedPoint(worldPosition);
			// The 2D mapping zeroed z, so the result is given the rect's own world depth.
			worldPosition.z = rectTsm.position.z;
			return worldPosition;
		}
		public static Vector3 ScreenToUIPosition(this RectTransform rectTsm,Vector3 screenPos)
		{
			Vector3 uiInWorldCamSize = new Vector3(UnityEngine.Screen.width, UnityEngine.Screen.height, 1);
			screenPos = screenPos.Divide(uiInWorldCamSize);
			// Unlike WorldToUIPosition, the z of the result is left at 0.
			screenPos = GetActualRect(rectTsm).GetPointByNormalizedPoint(screenPos);
			return screenPos;
		}

		public static Vector2 GetPointByNormalizedPoint(this Rect rect,Vector2 normalizedPoint)
		{
			// For example, a rect at (100,50) of size (200,100) with normalized point (0.5,0.5)
			// gives (200,100), the rect's center.
			return rect.position + rect.size * normalizedPoint; 
		} 
	
		public static Rect GetScreenRect(this RectTransform tsm,Camera cam)
		{
			Rect r = tsm.GetActualRect();
			// WorldToScreenPoint returns a Vector3 whose depth is dropped when it is assigned to
			// the 2D corner.
			r.min = cam.WorldToScreenPoint(r.min);
			r.max = cam.WorldToScreenPoint(r.max);
			return r;
		}
		public static Bounds GetActualBounds(this RectTransform tsm)
		{
			// Keeps the z of the transformed corners, whereas GetActualRect keeps only x and y.
			return new Bounds
			{
				min = tsm.GetActualBoundsMin(),
				max = tsm.GetActualBoundsMax(),
			};
		}

		public static Vector3 GetActualBoundsMin(this RectTransform tsm)
		{
			// Only two opposite corners are transformed, so under rotation the result spans those
			// two points, not all four corners.
			return tsm.TransformPoint(tsm.rect.min);
		}

		public static Vector3 GetActualBoundsMax(this RectTransform tsm)
		{
			return tsm.TransformPoint(tsm.rect.max);
		}				
		public static Rect GetActualRect(this RectTransform tsm)
		{
			return new Rect
			{
				min = tsm.GetActualRectMin(),
				max = tsm.GetActualRectMax(),
			};
		}

		public static Vector2 GetActualRectMin(this RectTransform tsm)
		{
			return tsm.TransformPoint(tsm.rect.min);
		}

		public static Vector2 GetActualRectMax(this RectTransform tsm)
		{
			return tsm.TransformPoint(tsm.rect.max);
		}								

		public static void SetActualRect(this RectTransform tsm,Rect r)
		{
			Rect old = tsm.GetActualRect();
			Vector2 offset = r.position - old.position;
			Vector2 offsetSize = r.size - old.size;
			// RectTransform.position is the pivot's world position, so the pivot moves by the edge
			// shift plus its share of the size change. Example: old rect at 0 with width 100,
			// pivot 0.5, new rect at 10 with width 120: the pivot moves by 10 + 0.5 × 20 = 20,
			// from 50 to 70, the new center.
			tsm.position += (Vector3)(offset + tsm.pivot * offsetSize);
			tsm.SetActualSize(r.size);
		}
		public static Vector2 GetActualSize(this RectTransform tsm)
        {
	        return tsm.GetActualRect().size;
        }

        public static void SetActualSize(this RectTransform tsm, Vector2 v)
        {
	        // Converts the world size into local units, which removes the effect of scale.
	        // SetSizeWithCurrentAnchors then keeps the pivot in place, so the move above must
	        // happen first.
	        v = tsm.InverseTransformVector(v);
	        tsm.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, v.x);
	        tsm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, v.y);
        }
        public static void SetActualRectLeft(this RectTransform tsm ,float v)
        {
	        // Each edge setter reads the current world rect, changes one edge, and writes the
	        // whole rect back.
	        tsm.SetActualRect(tsm.GetActualRect().SetLeft(v));
        }				
        public static void SetActualRectRight(this RectTransform tsm ,float v)
        {
	        tsm.SetActualRect(tsm.GetActualRect().SetRight(v));
        }		        
        public static void SetActualRectBottom(this RectTransform tsm ,float v)
        {
	        tsm.SetActualRect(tsm.GetActualRect().SetBottom(v));
        }		
        public static void SetActualRectTop(this RectTransform tsm ,float v)
        {
	        tsm.SetActualRect(tsm.GetActualRect().SetTop(v));
        }		        
    
		public static RectTransform SetAnchor(this RectTransform source, AnchorPresets align,	float offsetX = 0f, float offsetY = 0f)
		{
			// Point presets keep sizeDelta as it is. Stretch presets zero sizeDelta on the
			// stretched axis, so the element spans exactly the anchor range there.
			switch (align)
			{
				case (AnchorPresets.TopLeft):
					{
						source.SetAnchorMinMax(0, 1, 0, 1);
						break;
					}
				case (AnchorPresets.TopCenter):
					{
						source.SetAnchorMinMax(0.5f, 1, 0.5f, 1);
						break;
					}
				case (AnchorPresets.TopRight):
					{
						source.SetAnchorMinMax(1, 1, 1, 1);
						break;
					}

				case (AnchorPresets.MiddleLeft):
					{
						source.SetAnchorMinMax(0, 0.5f, 0, 0.5f);
						break;
					}
				case (AnchorPresets.MiddleCenter):
					{
						source.SetAnchorMinMax(0.5f, 0.5f, 0.5f, 0.5f);
						break;
					}
				case (AnchorPresets.MiddleRight):
					{
						source.SetAnchorMinMax(1, 0.5f, 1, 0.5f);
						break;
					}

				case (AnchorPresets.BottomLeft):
					{
						source.SetAnchorMinMax(0, 0, 0, 0);
						break;
					}
				case (AnchorPresets.BottomCenter):
					{
						source.SetAnchorMinMax(0.5f, 0, 0.5f, 0);
						break;
					}
				case (AnchorPresets.BottomRight):
					{
						source.SetAnchorMinMax(1, 0, 1, 0);
						break;
					}

                
				case (AnchorPresets.HorStretchTop):
				case (AnchorPresets.StretchHorizontalTop):
					{
						source.SetAnchorMinMax(0, 1, 1, 1);
						// With anchor x from 0 to 1, sizeDelta.x is the width beyond the parent's
						// width, so 0 makes the width equal the parent's.
						source.sizeDelta = source.sizeDelta.SetX(0);
						break;
					}
				case (AnchorPresets.HorStretchMiddle):
				case (AnchorPresets.StretchHorizontalMiddle):
					{
						source.SetAnchorMinMax(0, 0.5f, 1, 0.5f);
						source.sizeDelta = source.sizeDelta.SetX(0);
						break;
					}
				case (AnchorPresets.BottomStretch):
				case (AnchorPresets.HorStretchBottom):
				case (AnchorPresets.StretchHorizontalBottom):
					{
						source.SetAnchorMinMax(0, 0, 1, 0);
						source.sizeDelta = source.sizeDelta.SetX(0);
						break;
					}
				case (AnchorPresets.VertStretchLeft):
				case (AnchorPresets.StretchVerticalLeft):
					{
						source.SetAnchorMinMax(0, 0, 0, 1);
						source.sizeDelta = source.sizeDelta.SetY(0);
						break;
					}
				case (AnchorPresets.VertStretchCenter):
				case (AnchorPresets.StretchVerticalCenter):
					{
						source.SetAnchorMinMax(0.5f, 0, 0.5f, 1);
						source.sizeDelta = source.sizeDelta.SetY(0);
						break;
					}
				case (AnchorPresets.VertStretchRight):
				case (AnchorPresets.StretchVerticalRight):
					{
						source.SetAnchorMinMax(1, 0, 1, 1);
						source.sizeDelta = source.sizeDelta.SetY(0);
						break;
					}
                
				case (AnchorPresets.StretchAll):
					{
						source.SetAnchorMinMax(0, 0, 1, 1);
						source.sizeDelta = Vector2.zero;
						break;
					}


			}
			// Applied after the anchors change, so the offset is measured from the new anchor
			// point. The default (0,0) puts the pivot on that point.
			source.anchoredPosition = new Vector2(offsetX, offsetY);
			return source;
		}
        
		private static RectTransform SetAnchorMinMax(this RectTransform source,float minX,float minY,float maxX,float maxY)
		{
			source.anchorMin = new Vector2(minX, minY);
			source.anchorMax = new Vector2(maxX, maxY);
			// The pivot follows the anchor midpoint. For example, TopRight gives a pivot of (1,1),
			// so the element hangs inward from that corner.
			source.pivot = new Vector2((minX+maxX)/2, (minY+maxY)/2);
			return source;
		}
	}
}
