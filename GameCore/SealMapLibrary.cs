/*
 * Finds where pattern maps occur inside a source map and reports each match with its start corner.
 * Patterns are tried in list order at every placement that fits. A match is dropped if any point
 * it matched was already claimed by an earlier match, so earlier patterns take priority and
 * reported matches never share a point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// 印随                 强化
	/// 模式地图  ->   匹配成功 -> 更新地图
	/// (图案印随地图)
	/// </summary>
	public class SealMapLibrary
	{
		[ShowMembersInInspector] List<SealMap> patternMaps = new List<SealMap>();

		public SealMapLibrary(IEnumerable<SealMap> patternMaps)
		{
			// Null entries are dropped; a null sequence leaves the list itself null.
			this.patternMaps = patternMaps?.Where(x => x != null).ToList();
		}

		public struct PatternMatch
		{
			public Vector2Int startCoord;
			public SealMap map;
		}

		/// <summary>
		/// 在原始地图中扫描匹配图案和映射关系, 返回所有匹配到的图案    被匹配到的图案描述和起始坐标
		/// </summary>
		public IEnumerable<PatternMatch> FindMatchPatterns(SealMap srcMap, System.Func<SealMap, bool> filter = null)
		{
			if (srcMap == null) yield break;
			HashSet<Vector2Int> addedCoords = new HashSet<Vector2Int>();
			HashSet<Vector2Int> resultMatchPoints = new HashSet<Vector2Int>();
			foreach (var patternMap in patternMaps.EmptyIfNull())
			{
				var patternSize = patternMap.size;
				// Placements run from 0 to the size difference inclusive; a pattern larger than
				// the source on either axis gets none.
				for (int x = 0; x <= srcMap.size.x - patternSize.x; x++)
				{
					for (int y = 0; y <= srcMap.size.y - patternSize.y; y++)
					{
						var rect = new RectInt(x, y, patternSize.x, patternSize.y);
						// Whatever MatchPointsInRect leaves in the reused resultMatchPoints set is
						// what gets checked and claimed below.
						if (srcMap.MatchPointsInRect(rect, patternMap, resultMatchPoints))
						{
							if (filter == null || filter(patternMap))
							{
								// The claim check runs after the filter, so filtered-out patterns
								// claim no points.
								if (!AnyAlreadyAdded(addedCoords, resultMatchPoints))
								{
									foreach (var coord in resultMatchPoints) addedCoords.Add(coord);
									yield return new PatternMatch() { startCoord = new Vector2Int(x, y), map = patternMap };
								}
							}
						}
					}
				}
			}
		}

		static bool AnyOverlaps(IEnumerable<RectInt> rects, RectInt rect)
		{
			foreach (var item in rects)
			{
				if (rect.Overlaps(item)) return true;
			}
			return false;
		}

		public void DrawGizmos(Vector3 position, float interval)
		{
			if (patternMaps == null) return;
			var index = 0;
			foreach (var pattern in patternMaps)
			{
				// Ten patterns per row: index 23 draws at offset (3, 2) × interval.
				var x = index % 10;
				var y = index / 10;
				var o = new Vector3(x, y);
				pattern.DrawGizmos(position + o * interval);
				index++;
			}
		}

		static bool AnyAlreadyAdded(HashSet<Vector2Int> addedCoords, HashSet<Vector2Int> resultMatchPoints)
		{
			foreach (var x in resultMatchPoints)
			{
				if (addedCoords.Contains(x)) return true;
			}
			return false;
		}
	}
}
