/*
 * Manages a play area whose size is the border transform's scale, with a nav mesh that is rebuilt
 * on every resize and bounds that all spawn positions are clamped to. Load clears the stage,
 * clones the stage prefab, takes the size from its level info and spawns env objects from its
 * layers. It then builds a background with separate background, foreground and port tilemaps,
 * placed relative to that size. All entity creation runs through one generic CreateEntity, which
 * clamps the position, sorts the entity into type-specific collections and raises onCreateEntity.
 * Port triggers and tilemap fades are started separately by callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Tilemaps;
using Unity.AI.Navigation;

namespace GameCore
{
	public partial class Stage : AgsBehaviour
	{
		public NavMeshSurface navMeshSurface => ground.GetComponent(ref _navMeshSurface);
		private NavMeshSurface _navMeshSurface;

		public Transform border => this.FindChildOrAddComponent(ref _border, "border");
		private Transform _border;

		public Transform ground => border.FindChildOrAddComponent(ref _ground, "ground");
		private Transform _ground;

		public Vector3 size
		{
			// The setter forces y to 1, so setting (20,0,20) reads back as (20,1,20).
			get => border.localScale;
			set => SetSize(value);
		}

		void SetSize(Vector3 value)
		{
			border.localScale = value.SetY(1);
			// The nav mesh is rebaked after the border scale changes so the walkable surface
			// follows the new area.
			navMeshSurface.BuildNavMesh();
			// Bounds are computed only here, so later moves of the border do not update them; a
			// size of (20,1,20) at the origin spans -10..10 in x and z and -0.5..0.5 in y.
			bounds = new Bounds(border.position, size);
		}

		public Bounds bounds { get; private set; }

		public static string borderColliderName => "border";

		private void Awake()
		{
			// Gives a default 20x20 area before any Load; Load may replace it with the level's
			// size.
			size = new Vector3(20, 0, 20);
			NavMesh.pathfindingIterationsPerFrame = 100;
		}

		public Transform entityGroup => this.FindOrCreateChild(ref _entityGroup, "entityGroup");
		private Transform _entityGroup;

		public HashSet<Monster> monsters { get; private set; } = new();
		public HashSet<Npc> npcs { get; private set; } = new();
		public HashSet<Entity> entities { get; private set; } = new();

		List<EnvObject> envObjects = new();
		/// <summary>
		/// Holds the last duplicate number handed out per npc id; neither DestroyEntities nor Clear
		/// resets it.
		/// </summary>
		Dictionary<string, int> npcIdToTopDupIdDict = new();

		/// <summary>
		/// Raised after the entity has been added to the collections.
		/// </summary>
		public readonly AgsAction<Entity> onCreateEntity = new();

		public bool IsInStage(Vector3 pos) => bounds.Contains(pos);

		public Vector3 ClampPosition(Vector3 pos)
		{
			if (!TryClampPosition(pos, out var clamped))
				return pos;
			return clamped;
		}

		/// <summary>
		/// Returns true only when the position was outside and newPos was moved; because bounds
		/// have a height of 1, a point with y = 2 counts as outside even when its x and z are
		/// inside.
		/// </summary>
		public bool TryClampPosition(Vector3 pos, out Vector3 newPos)
		{
			var outOfBounds = !bounds.Contains(pos);
			newPos = pos;
			if (outOfBounds)
			{
				newPos = pos.ClampInBounds(bounds);
			}

			return outOfBounds;
		}

		public Vector3 GetRandomPoint()
		{
			return bounds.GetRandomPoint().SetY(0);
		}

		public void DestroyEnvObjects()
		{
			// Entries are null-checked because env objects are not removed from the list when they
			// are destroyed elsewhere.
			envObjects?.Foreach(x => { if (x != null) x.DestroySelf(); });
			envObjects.Clear();
		}

		void CreateEnvObject(string id, Vector3 pos, string[] tags)
		{
			void Create()
			{
				// An id without a config gets one built on the fly as an env object: the model id
				// is the id itself, max hp is 1 and the decoration flag comes from a "Decoration"
				// tag. An existing config is used as it is.
				if (Util.GetConfig(id, false) == null)
				{
					var config = new ConfigData();
					config.id = id;
					config.SetFieldString(ConfigIds.field_inheritId, ConfigIds.type_EnvObject);
					config.SetFieldString(ConfigIds.field_modelId, id);
					config.SetFieldString(ConfigIds.field_maxHp, "1");

					var isDecoration = tags.EmptyIfNull().Contains("Decoration");
					if (isDecoration)
						config.SetFieldString(ConfigIds.field_isDecoration, "1");

					Util.configManager.SetConfig(config);
				}

				var envObj = CreateEntity<EnvObject>(id, pos);
				envObj.model?.StartAnimateFadeIn(0.5f);
			}

			Create();
		}

		public Entity CreateEntity(string id, Vector3 pos)
		{
			return CreateEntity<Entity>(id, pos);
		}

		public T CreateEntity<T>(string id, Vector3 pos, Action<T> init = null)
			where T : Entity
		{
			return CreateEntity<T>(id, pos, false, init);
		}

		public T CreateEntity<T>(string id, Vector3 pos, bool withEffect, Action<T> init = null)
			where T : Entity
		{
			// A null or empty id creates nothing, so CreateRandomMonsterWithEffect with no configs
			// returns quietly.
			if (id.IsNullOrEmpty())
				return null;

			// Spawns are pulled inside the stage bounds before the entity exists.
			pos = ClampPosition(pos);

			var entity = Entity.Create(id, pos, init);
			if (withEffect) entity.ShowSpawnEffect(0, 1);
			
			// The id is recorded as discovered on every creation, not just the first.
			Util.AddDiscoveredItem(id);

			AddToList(entity);
			onCreateEntity?.Invoke(entity);

			return entity;
		}

		/// <summary>
		/// Player-team characters are left out of every collection, including entities. Only
		/// monsters remove themselves from their set on destroy; npcs and env objects stay listed
		/// until cleared.
		/// </summary>
		void AddToList(Entity entity)
		{
			// Player
			var character = entity as Character;
			if (character != null && character.isPlayerTeam)
				return;

			// Monster
			var monster = entity as Monster;
			if (monster != null)
			{
				monsters.Add(monster);
				monster.onDestroy.AddListener(() => monsters.Remove(monster));
			}
			// Npc
			else
			{
				var npc = entity as Npc;
				if (npc != null)
				{
					// Each npc gets one more than the number stored for its id, and that number is
					// stored back, so npcs sharing an id get consecutive numbers.
					var dupId = npcIdToTopDupIdDict.TryGetValue(npc.id) + 1;
					npcIdToTopDupIdDict[npc.id] = dupId;
					npc.dupId = dupId;

					npcs.Add(npc);
				}
				else
				{
					// EnvObject
					var envObj = entity as EnvObject;
					if (envObj != null)
					{
						envObjects.Add(envObj);
					}
				}
			}

			entities.Add(entity);
		}

		public Player player => Util.player;

		public void CreateRandomMonsterWithEffect(IEnumerable<ConfigAccessor> monsterConfigs)
		{
			if (player?.character == null)
				return;

			// The offset is horizontal with length up to the camera's orthographic size, so
			// monsters appear roughly within the visible area; CreateEntity then clamps the
			// position into the bounds.
			var pos = player.character.position +
			          UnityEngine.Random.insideUnitSphere.SetY(0) * Util.playerCamera.cam.orthographicSize;

			CreateEntityWithEffect<Monster>(monsterConfigs?.GetRandomElement()?.id, pos);
		}

		public Entity CreateEntityWithEffect(string id, Vector3 pos)
		{
			return CreateEntityWithEffect<Entity>(id, pos);
		}

		public T CreateEntityWithEffect<T>(string id, Vector3 pos, Action<T> init = null)
			where T : Entity
		{
			return CreateEntity<T>(id, pos, true, init);
		}

		public void DestroyMonsters()
		{
			// Iterates a copy, so onDestroy listeners removing monsters from the set do not
			// disturb the loop.
			monsters?.ToArray().Foreach(x =>
			{
				if (x != null)
				{
					x.SpawnDieAndBloodEffect();
					x.DestroySelf();
				}
			});
			monsters.Clear();
		}

		public void DestroyEntities()
		{
			// Monsters go first so they get death and blood effects; the remaining entities are
			// destroyed without effects.
			DestroyMonsters();
			entities?.ToArray().Foreach(x =>
			{
				if (x != null)
					x.DestroySelf();
			});
			entities.Clear();

			monsters.Clear();
			npcs.Clear();
		}

		public void DestroyProjectiles()
		{
			Singleton<ProjectileManager>.Instance.Clear();
		}

		public bool loaded => model != null;

		Animator _envEffectGroup;
		Animator envEffectGroup => this.FindChild(ref _envEffectGroup, "envEffectGroup");

		ParticleSystem _fog;
		ParticleSystem fog => envEffectGroup.FindChild(ref _fog, "fog");

		public void Clear()
		{
			DestroyEntities();
			Util.ClearBloodSplashEffects();
			Singleton<ProjectileManager>.Instance.Clear();
			if (model != null)
			{
				model.DestroyImmediateGameObject();
			}
		}

		Transform model;
		Tilemap portTilemap;
		Tilemap foregroundTilemap;

		[ShowMembersInInspector]
		public ConfigAccessor config { get; private set; }

		/// <summary>
		/// The XZY swizzle lays cells on the ground plane. Manual culling bounds of 999 keep chunks
		/// from being culled, and sorting order -10 draws these tiles behind other renderers in the
		/// background layer.
		/// </summary>
		static Tilemap CreateTilemap(Transform parent, string childName, out TilemapRenderer ren, out Grid grid)
		{
			var child = parent.CreateChild(childName);
			child.localScale = Util.modelScaleFor45DegreesCamera;

			grid = child.GetOrAddComponent<Grid>();
			grid.cellSwizzle = GridLayout.CellSwizzle.XZY;

			ren = child.GetOrAddComponent<TilemapRenderer>();
			ren.sharedMaterial = Util.assetManager.Material.Get("background", true);
			ren.sortingLayerName = GameSortingLayers.Background;
			ren.sortOrder = TilemapRenderer.SortOrder.TopRight;
			ren.detectChunkCullingBounds = TilemapRenderer.DetectChunkCullingBounds.Manual; // To show/hide by disable EnvObjectGroupView. chunukCullingBounds will be ignored if manual.
			ren.chunkCullingBounds = Vector3.one * 999;
			ren.sortingOrder = -10;

			var tilemap = child.GetOrAddComponent<Tilemap>();
			tilemap.orientationMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 1, 0), Vector3.one);
			tilemap.orientation = Tilemap.Orientation.Custom;
			return tilemap;
		}

		public void Load(ConfigAccessor stageConfig)
		{
			// Clearing happens before the null check, so a null config still leaves an empty stage
			// with its previous size.
			Clear();

			if (stageConfig == null)
			{
				Debug.LogError($"Failed to load stage. config is null.");
				return;
			}

			config = stageConfig;

			if (model != null)
			{
				model.DestroyImmediateGameObject();
			}

			var modelId = stageConfig?.modelId;
			var prefab = Util.assetManager.Stage.Get(modelId, false);
			model = prefab?.transform.CloneGameObjectAsChild<Transform>(transform, resetLocal: true);
			if (model != null)
			{
				model.name = modelId;

				var ldtkLevelInfoComponent = model.GetComponent<LdtkLevelInfoComponent>();
				// Each axis of the level size is reduced by 2, and SetSize then forces y to 1; a
				// level size of (30,0,20) gives (28,1,18). Without level info the current size is
				// kept.
				size = (ldtkLevelInfoComponent?.size.ToVector3XZ() - Vector3.one * 2) ?? size;

				// InitModel centres the model first, so env objects spawn at world positions that
				// are already centred.
				InitModel(model, (id, pos, parent, tags) => { CreateEnvObject(id, pos, tags); });
			}

			// Port bounds depend on the size that was just set, so this must follow the size
			// update.
			LoadBackground(stageConfig.backgroundModelIds.GetRandomElement(), GetPortBounds());

			// The fog sits on the far edge (z = size.z / 2) and its width matches the stage width.
			fog.transform.localPosition = Vector3.forward * size.z / 2;
			var shape = fog.shape;
			shape.scale = shape.scale.SetX(size.x);

			envEffectGroup?.PlayIfHasState(stageConfig?.envEffectId);
		}

		/// <summary>
		/// Returns a stage-sized box moved one full depth along z; for size (20,1,20) that is z
		/// 10..30, just beyond the far edge.
		/// </summary>
		Bounds GetPortBounds()
		{
			var bounds = new Bounds(Vector3.zero, size);
			bounds = bounds.OffsetZ(bounds.size.z);
			return bounds;
		}

		void InitModel(Transform model, Action<string, Vector3, Transform, string[]> createEnvObj)
		{
			if (model == null)
				return;
			var ldtkLevelInfoComponent = model.GetComponent<LdtkLevelInfoComponent>();
			var size = ldtkLevelInfoComponent?.size.ToVector3XZ() ?? Vector3.zero;
			// Shifts the model by half the level size so it is centred; a 30x20 level moves by
			// (-15,0,-10).
			model.localPosition -= size.SetY(0) / 2;

			for (int i = 0; i < model.childCount; i++)
			{
				var child = model.GetChild(i);
				var name = child.name;

				if (name.StartsWith("ground"))
				{
					var r = child.GetComponent<TilemapRenderer>();
					if (r != null)
					{
						r.sortingLayerName = GameSortingLayers.Background;
						r.sharedMaterial = Util.assetManager.Material.Get("ground", true);
					}
				}
				else if (name.StartsWith("envObj"))
				{
					var entities = child.GetComponent<LdtkLayerInfoComponent>()?.entities;

					// A layer without LdtkLayerInfoComponent yields zero iterations.
					for (int j = 0; j < (entities?.Count ?? 0); j++)
					{
						var info = entities[j];
						var id = info.id;
						var pos = info.position;
						createEnvObj(id, model.TransformPoint(pos), child, info.tags);
					}
				}
			}
		}

		public NextStageTrigger portTrigger { get; private set; }

		public void DestroyPortTrigger()
		{
			if (portTrigger != null)
			{
				portTrigger.DestroyImmediateGameObject();
			}
		}

		public void RecreatePortTrigger(Action onPlayerEnter)
		{
			DestroyPortTrigger();
			portTrigger = CreatePortTrigger(onPlayerEnter);
		}

		public NextStageTrigger CreatePortTrigger(Action onPlayerEnter)
		{
			var bounds = GetPortBounds();
			var port = Util.assetManager.Misc.Get<GameObject>("nextStageTrigger", true)
				.Clone().GetOrAddComponent<NextStageTrigger>();
			port.transform.SetParent(transform);
			// The trigger spans the stage width and sits at the port region's near z, which is the
			// stage's far edge.
			port.size = port.size.SetX(bounds.size.x);
			port.transform.position =
				bounds.center.SetZ(bounds.min.z);
			port.onPlayerEnter = onPlayerEnter;

			return port;
		}

		public void StartFadeOutPortModel()
		{
			// The port tiles fade from opaque to clear over 1 second; the foreground fades in over
			// 1 second after a 4 second delay.
			StartAnimateTilemapFade(portTilemap, 1, 0, 1);
		}

		public void StartFadeInForeground()
		{
			StartAnimateTilemapFade(foregroundTilemap, 0, 1, 1, 4);
		}

		void StartAnimateTilemapFade(Tilemap tilemap, float startAlpha, float destAlpha, float duration, float delay = 0)
		{
			IEnumerator Cr()
			{
				// The start alpha is applied at once, so a fading-in tilemap stays hidden during
				// the delay. The null checks cover a tilemap that was never built or was destroyed
				// during the fade.
				if (tilemap != null)
				{
					tilemap.color = tilemap.color.SetA(startAlpha);
				}

				yield return new WaitForSeconds(delay);
				yield return this.StartAnimateFloat(startAlpha, destAlpha, duration,
					x =>
					{
						if (tilemap != null)
						{
							tilemap.color = tilemap.color.SetA(x);
						}
					});
			}

			StartCoroutine(Cr());
		}

		void LoadBackground(string modelId, Bounds portBounds)
		{
			// Removes the previous background by name so reloading does not stack backgrounds.
			DestroyImmediate(this.Find("background")?.gameObject);

			var prefab = Util.assetManager.Stage.Get(modelId, false);
			var background = prefab?.transform.CloneGameObjectAsChild<Transform>(base.transform, resetLocal: true);

			if (background == null)
				return;
			background.name = "background";

			var envObj = background.Find("envObj");
			var backgroundTilemap = CreateTilemap(envObj, "background", out var _, out _);
			foregroundTilemap = CreateTilemap(envObj, "foreground", out var fgRenderer, out _);
			fgRenderer.sortingLayerName = GameSortingLayers.Foreground;
			fgRenderer.sharedMaterial = Util.assetManager.Material.Get("foreground", true);
			portTilemap = CreateTilemap(envObj, "port", out _, out _);

			var ldtkLevelInfoComponent = background.GetComponent<LdtkLevelInfoComponent>();
			var size = ldtkLevelInfoComponent?.size.ToVector3XZ() ?? Vector3.zero;
			var stageBounds = new Bounds(background.position, size);

			InitModel(background, (id, pos, parent, tags) =>
			{
				// The port region wins over the foreground region, which is the stage box mirrored
				// before the near edge; anything else goes to the background tilemap.
				var inPortBounds = portBounds.Contains(pos);
				var inForegroundBounds = BoundsExtension.OffsetZ(new Bounds(Vector3.zero, this.size), -this.size.z)
					.Contains(pos);
				var tilemap = inPortBounds ? portTilemap :
					inForegroundBounds ? foregroundTilemap :
					backgroundTilemap;

				// Y and Z are swapped to match the tilemap's XZY cell swizzle.
				var tilePos = background.InverseTransformPoint(pos).SwapYZ().ToVector3Int();

				// Ids with a model prefab become cloned objects rather than tiles, so the port and
				// foreground tilemap fades do not affect them.
				var modelPrefab = Util.assetManager.Model.GetNoFallback(id, false);
				if (modelPrefab != null)
				{
					// For foreground renderers
					var envObj = modelPrefab.Clone();
					envObj.transform.position = pos;
					envObj.transform.localScale = envObj.transform.localScale.MultiplyY(Util.modelScaleYFor45DegreesCamera);
					envObj.transform.localRotation = Quaternion.Euler(0, 1, 0);
					envObj.transform.parent = background;

					if (inForegroundBounds)
					{
						foreach (var x in envObj.GetComponentsInChildren<Renderer>())
						{
							if (x.sharedMaterial?.shader == UnityBuiltinAssets.spriteDefaultShader)
								x.sharedMaterial = Util.assetManager.Material.Get("foreground", true);
						}
					}
				}
				else
				{
					// For fg/bg animation
					tilemap.SetTile(tilePos, Util.assetManager.Stage.Get<TileBase>(id, true));
				}
			});
		}

		public Vector3 GetMonsterSpawnPositionAwayFromPlayer(Vector3 playerPos)
		{
			int count = 10;
			float min = 7f;
			float max = 13f;

			// Tries up to 10 random directions at a distance of 7 to 13 and returns the first
			// point inside the bounds, including their y range.
			for (int i = 0; i < count; i++)
			{
				Vector2 unitCirclePoint = UnityEngine.Random.insideUnitCircle.normalized;
				Vector3 direction = new Vector3(unitCirclePoint.x, 0, unitCirclePoint.y); // Convert Vector2 to Vector3
				float range = UnityEngine.Random.Range(min, max);
				Vector3 spawnPosition = playerPos + direction * range;

				if (bounds.Contains(spawnPosition))
				{
					return spawnPosition;
				}
			}

			// The fallback heads toward the stage centre and snaps to the nearest point in bounds;
			// if the player stands exactly at the centre, dir is zero and the player's own
			// position comes back.
			var dir = (bounds.center - playerPos).SetY(0).normalized;
			var newPos = playerPos + dir * UnityEngine.Random.Range(min, max);

			if (!bounds.Contains(newPos))
			{
				newPos = bounds.ClosestPoint(newPos);
			}

			return newPos;
		}
	}
}
