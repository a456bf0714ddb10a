using System.Collections.Generic;
using UnityEngine;

namespace GameContent
{
	public static class GameUtil
	{
		/// <summary>
		/// The four grid neighbours: up, right, down, left.
		/// </summary>
		public static readonly List<Vector3Int> adjacentOffsetDirList = new List<Vector3Int> { Vector3Int.up, Vector3Int.right, Vector3Int.down, Vector3Int.left };

		/// <summary>
		/// The opposite of each direction in adjacentOffsetDirList, in the same order.
		/// </summary>
		public static readonly List<Vector3Int> adjacentOppositeOffsetDirList = new List<Vector3Int> { Vector3Int.down, Vector3Int.left, Vector3Int.up, Vector3Int.right };
	}
}
