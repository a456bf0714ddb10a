using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	// the stage as the field scripts reach it: its instance, groups of entities, characters around a point
	public partial class Stage
	{
		public static Stage I => Util.stage;

		public List<Entity> CreateEntityGroup(string id, int count, bool withEffect, bool awayFromPlayer)
		{
			var list = new List<Entity>();
			for (var i = 0; i < count; i++)
			{
				var pos = awayFromPlayer && player?.character != null ? GetMonsterSpawnPositionAwayFromPlayer(player.character.position) : GetRandomPoint();
				var entity = CreateEntity<Entity>(id, pos, withEffect);
				if (entity != null) list.Add(entity);
			}
			return list;
		}

		// the living enemies of the center within the radius
		public static void CollectEnemies(Character center, float radius, List<Character> result)
		{
			result.Clear();
			center?.OverlapEnemies(center.position, radius, ref result);
		}

		// the living characters of the center's side (the center too) within the radius that hold the item: the
		// enemies of whoever hit the center
		public static void CollectEnemies(Character center, string itemId, float radius, List<Character> result) =>
			CollectEnemies(center, new[] { itemId }, radius, result);

		public static void CollectEnemies(Character center, string itemId0, string itemId1, float radius, List<Character> result) =>
			CollectEnemies(center, new[] { itemId0, itemId1 }, radius, result);

		static readonly Collider[] colliders = new Collider[128];

		static void CollectEnemies(Character center, string[] itemIds, float radius, List<Character> result)
		{
			result.Clear();
			if (center == null) return;
			var count = Physics.OverlapSphereNonAlloc(center.position, radius, colliders, center.teamLayerMask);
			for (var i = 0; i < count; i++)
			{
				var c = colliders[i].GetComponent<Character>();
				if (c.IsNullOrDied() || result.Contains(c)) continue;
				if (itemIds.Any(x => !string.IsNullOrEmpty(x) && c.GetItemCount(x) > 0)) result.Add(c);
			}
		}
	}
}
