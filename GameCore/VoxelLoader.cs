/*
 * Builds a Unity GameObject hierarchy from .vox voxel data. Raw bytes are parsed by VoxReader.
 * Load(IVoxFile) keeps the material chunks whose ids match colour indices used by non-copy models,
 * and turns the scene's transform, group and shape nodes into a VoxData tree. Load(VoxData, …)
 * then builds renderers through CreateHierarchy and CreateModel, places every node with
 * ApplyTransform, runs the name commands ("combine", "noCollider", "ignore") and adds colliders.
 * The static models cache is cleared at the start of each such call, so one load's clones never
 * leak into the next. A separate Burst job moves transforms by velocity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using Object = UnityEngine.Object;
using RenderSettings = UnityEngine.RenderSettings;
using Color = UnityEngine.Color;
using Vector3 = UnityEngine.Vector3;
using VoxReader;
using VoxReader.Interfaces;
using Voxel2Unity;

namespace GameCore
{
	public static class VoxelLoader
	{
		public const int voxelsPerUnit = 15;

		public static Transform Load(byte[] bytes, LoadVoxelSettings settings)
		{
			return Load(VoxReader.VoxReader.Read(bytes), settings);
		}

		public static Transform Load(IVoxFile voxFile, LoadVoxelSettings settings)
		{
			Dictionary<int, VoxMaterial> materials = null;
			// Collects every colour index used by voxels of non-copy models, so that only material
			// chunks for colours that appear in the models are turned into VoxMaterial entries.
			HashSet<int> modelIds = new HashSet<int>();
			foreach (IModel model in voxFile.Models)
			{
				if (model.IsCopy)
					continue;
				foreach (VoxReader.Voxel voxel in model.Voxels)
					modelIds.Add(voxel.ColorIndex);
			}
			List<INodeChunk> nodeChunks = new List<INodeChunk>();
			foreach (IChunk chunk in voxFile.Chunks)
			{
				if (chunk is INodeChunk nodeChunk)
					nodeChunks.Add(nodeChunk);
				if (chunk is IMaterialChunk matChunk && modelIds.Contains(matChunk.Id))
				{
					if (materials == null)
						materials = new Dictionary<int, VoxMaterial>();

					VoxMaterial newMat = new VoxMaterial();
					// The "_type" attribute is parsed case-insensitively; a missing or unknown
					// type falls back to the enum's default value.
					newMat.materialType = Enum.TryParse(matChunk.Attributes?.TryGetValue("_type"), true, out VoxMaterial.Type t) ? t : default(VoxMaterial.Type);

					switch (newMat.materialType)
					{
						default:
							// Types other than glass and emit take their weight from "_weight", or
							// 0 when it is missing or unparsable.
							newMat.materialWeight = float.TryParse(matChunk.Attributes?.TryGetValue("_weight"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float f) ? f : 0f;
							break;
						case VoxMaterial.Type._glass:
							// The glass weight comes from "_alpha"; CreateModel later turns it
							// into pixel alpha as 1 minus the weight.
							newMat.materialWeight = GetFloatAttribute("_alpha");
							break;
						case VoxMaterial.Type._emit:
							// The emission weight is "_emit" times "_flux", with "_flux"
							// defaulting to 1; for example, _emit 0.5 and _flux 2 give 1.0, and a
							// missing "_emit" gives 0.
							newMat.materialWeight = GetFloatAttribute("_emit") * GetFloatAttribute("_flux", defaultValue: 1f);
							break;
					}

					materials[matChunk.Id] = newMat;

					float GetFloatAttribute(string key, float defaultValue = 0f)
						=> float.TryParse(matChunk?.Attributes?.TryGetValue(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
				}
			}
			var palette = voxFile.Palette.Colors.Select(x => (Color)new Color32(x.R, x.G, x.B, x.A)).ToArray();
			// Records the model ids whose voxel grid has already been filled. Later shape nodes
			// that use the same model get sizes and ModelId but no Voxels, and CreateHierarchy
			// clones the first built instance for them instead.
			HashSet<int> loadedModelIds = new HashSet<int>();
			
			// The first node chunk in file order is taken as the scene root; the cast gives null
			// if that chunk is not a transform node.
			ITransformNodeChunk rootTransform = nodeChunks[0] as ITransformNodeChunk;
			// Recursive: each transform node takes rotation and translation from its first frame.
			// Its child is either a group, whose children are built and stripped of null results,
			// or a shape, which supplies the model.
			VoxData CreateVoxData(INodeChunk nodeChunk, VoxData parent = null)
			{
				if (nodeChunk is ITransformNodeChunk transform)
				{
					byte rot = transform.Frames[0].Rotation;
					VoxReader.Vector3 pos = transform.Frames[0].Translation;
					var newVoxData = new VoxData();
					newVoxData.LocalPosition = new UnityEngine.Vector3Int(pos.X, pos.Y, pos.Z);
					newVoxData.Parent = parent;
					newVoxData.RotationData = rot;
					newVoxData.Name = transform.Name;
					newVoxData.Palatte = palette;
					// ChildNodeId and the group's child ids are used directly as indices into
					// nodeChunks, so node ids must match the order in which node chunks were
					// collected.
					if (nodeChunks[transform.ChildNodeId] is IGroupNodeChunk groupNodeChunk)
					{
						newVoxData.children = new List<VoxData>();
						newVoxData.children.AddRange(groupNodeChunk.ChildrenNodes
							.Select(x => CreateVoxData(nodeChunks[x], newVoxData)).Where(x => x != null));
					}
					else if (nodeChunks[transform.ChildNodeId] is IShapeNodeChunk shapeNodeChunk)
					{
						// Only the first model listed in a shape node is used.
						int modelId = shapeNodeChunk.Models[0];
						var model = voxFile.Models.FirstOrDefault(x => x.Id == modelId);
						newVoxData.SizeX = model.Size.X;
						newVoxData.SizeY = model.Size.Y;
						newVoxData.SizeZ = model.Size.Z;
						newVoxData.ModelId = modelId;
						if (loadedModelIds.Add(modelId))
						{
							newVoxData.Voxels = new int[newVoxData.SizeX, newVoxData.SizeY, newVoxData.SizeZ];
							foreach (VoxReader.Voxel voxel in model.Voxels)
							{
								VoxReader.Vector3 position = voxel.Position;
								// Colour indices are stored plus one so that 0 marks an empty
								// cell; index 0 becomes 1, index 254 becomes 255.
								newVoxData.Voxels[position.X, position.Y, position.Z] = voxel.ColorIndex + 1;
							}
						}
					}
					return newVoxData;
				}
				return null;
			}

			VoxData voxData = CreateVoxData(rootTransform);
			voxData.Name = "Root";
			return Load(voxData, materials, settings);
		}

		public static Transform Load(VoxData voxData, Dictionary<int, VoxMaterial> allMaterials)
		{
			// The default pivot is centred on X and Z and at 0 on Y.
			return Load(voxData, allMaterials, new Vector3(0.5f, 0f, 0.5f));
		}

		public static Transform Load(VoxData voxData, Dictionary<int, VoxMaterial> allMaterials, Vector3 pivot)
		{
			// Every other LoadVoxelSettings field keeps its default, so the collider type, LOD
			// count and shader are whatever those defaults give.
			return Load(voxData, allMaterials, new LoadVoxelSettings
			{
				pivot = pivot,
				scale = 0.01f
			});
		}

		public static Transform Load(VoxData voxData, Dictionary<int, VoxMaterial> allMaterials, LoadVoxelSettings settings)
		{
			if (voxData == null)
			{
				Debug.LogError("Failed to Load Vox");
				return null;
			}
			
			// Walks depth-first. On a node whose name carries "combine", the mesh filters are
			// gathered before combining, so the list holds only the pre-existing child meshes,
			// whose GameObjects are then destroyed. ToArray snapshots the remaining children
			// before recursing into them.
			void PostProcessCommands(Transform tsm)
			{
				if (HasCommand(tsm.name, "combine"))
				{
					MeshFilter[] meshFilters = tsm.GetComponentsInChildren<MeshFilter>();
					CombineChildMeshesAndTextures(tsm);
					meshFilters.Foreach(x => Object.DestroyImmediate(x.gameObject));
				}
				
				tsm.GetChildren().ToArray().Foreach(PostProcessCommands);
			}
			
			// Reset here so that model-id clones only refer to transforms built in this call.
			models = new Dictionary<int, Transform>();
			Transform root = CreateHierarchy(voxData, allMaterials, settings);
			ApplyTransform(root, voxData, settings);

			PostProcessCommands(root);

			// Every renderer in the tree gets one collider of the chosen kind. Afterwards, any
			// node whose name has a "noCollider" command loses all colliders in its whole subtree.
			if (settings.colliderType != LoadVoxelSettings.ColliderType.None)
			{
				foreach (Renderer meshRenderer in root.GetComponentsInChildren<Renderer>())
				{
					switch (settings.colliderType)
					{
						case LoadVoxelSettings.ColliderType.Box:
							meshRenderer.gameObject.AddComponent<BoxCollider>();
							break;
						case LoadVoxelSettings.ColliderType.Mesh:
							meshRenderer.gameObject.AddComponent<MeshCollider>();
							break;
					}
				}
				root.GetComponentsInChildren<Transform>().Foreach(x =>
				{
					if(HasCommand(x.name, "noCollider"))
						x.GetComponentsInChildren<Collider>().Foreach(Object.DestroyImmediate);
				});
			}
			return root;
		}

		/// <summary>
		/// Merges every mesh under root, with each submesh as its own CombineInstance, into one
		/// mesh on root. It uses a copy of the first renderer's material, packs the textures into
		/// one atlas and rescales each mesh's UVs into its atlas rectangle. uvs[m] is paired with
		/// packingResult[m], so the m-th collected texture is taken to belong to the m-th mesh
		/// filter.
		/// </summary>
		private static void CombineChildMeshesAndTextures(Transform root)
		{
			List<CombineInstance> combineInstances = new List<CombineInstance>();
			Material combineMat = null;
			List<Texture2D> textures = new List<Texture2D>();
			int totalVerticesCount = 0;
			List<Vector2[]> uvs = new List<Vector2[]>();
			foreach (MeshFilter meshFilter in root.GetComponentsInChildren<MeshFilter>())
			{
				MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
				if (combineMat == null)
				{
					combineMat = Object.Instantiate(meshRenderer.sharedMaterial);
				}
				for (int subMeshIndex = 0; subMeshIndex < meshFilter.sharedMesh.subMeshCount; subMeshIndex++)
				{
					combineInstances.Add(new CombineInstance
					{
						mesh = meshFilter.sharedMesh,
						subMeshIndex = subMeshIndex,
						transform = root.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix
					});
				}
				uvs.Add(meshFilter.sharedMesh.uv);
				totalVerticesCount += meshFilter.sharedMesh.uv.Length;
				
				Texture tex = meshRenderer.sharedMaterial.mainTexture;
				if (tex != null)
					textures.Add(tex as Texture2D);
			}

			MeshFilter filter = root.gameObject.GetOrAddComponent<MeshFilter>();
			MeshRenderer mesh = root.gameObject.GetOrAddComponent<MeshRenderer>();
			filter.sharedMesh = new Mesh();
			// 32-bit indices let the combined mesh exceed 65535 vertices.
			filter.sharedMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			// With mergeSubMeshes and useMatrices both true, the result has a single submesh and
			// each instance's matrix is applied.
			filter.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
			mesh.sharedMaterial = combineMat;

			Texture2D packedTexture = new Texture2D(1, 1);
			packedTexture.filterMode = FilterMode.Point;
			packedTexture.name = root.name;
			// PackTextures with 0 padding resizes the 1x1 texture into the atlas and returns one
			// normalised rectangle per input texture, in input order.
			Rect[] packingResult = packedTexture.PackTextures(textures.ToArray(), 0);
			Vector2[] uv = new Vector2[totalVerticesCount];
			int ui = 0;
			for (int m = 0; m < uvs.Count; m++)
			{
				for (int i = 0; i < uvs[m].Length; i++)
				{
					// Maps the old 0..1 UV into the atlas rectangle; for example, a rect from x
					// 0.5 to 1 and an old u of 0.2 give 0.6.
					uv[ui].x = Mathf.Lerp(packingResult[m].xMin, packingResult[m].xMax, uvs[m][i].x);
					uv[ui].y = Mathf.Lerp(packingResult[m].yMin, packingResult[m].yMax, uvs[m][i].y);
					ui++;
				}
			}
			mesh.sharedMaterial.mainTexture = packedTexture;
			filter.sharedMesh.uv = uv;
		}

		/// <summary>
		/// Commands are read from the second "@"-separated part of a node name, so "Door@combine"
		/// yields the text "combine".
		/// </summary>
		private static Command ParseCommand(string name)
			=> Command.ParseAlwaysGrouped(name?.Split("@").Elem(1));

		private static bool TryGetCommand(string name, string cmdId, out Command cmd)
		{
			cmd = ParseCommand(name)?.FindChild(cmdId);
			return cmd != null;
		}
		
		private static bool HasCommand(string name, string cmdId) => TryGetCommand(name, cmdId, out Command _);

		/// <summary>
		/// Maps a model id to the first transform built for it during the current Load, so repeated
		/// uses of a model are cloned rather than meshed again.
		/// </summary>
		private static Dictionary<int, Transform> models;
		
		/// <summary>
		/// Returns a clone when the model was already built. Otherwise, with more than one LOD, it
		/// makes an empty parent that holds an LODGroup when the node is a leaf; with one LOD or
		/// fewer it calls CreateModel directly. Children are then built recursively and parented,
		/// and the result is cached by model id.
		/// </summary>
		private static Transform CreateHierarchy(VoxData voxData, Dictionary<int, VoxMaterial> materials,
			LoadVoxelSettings settings)
		{
			Transform thisVoxTransform = null;
			if (voxData != null && voxData.ModelId.HasValue && models.TryGetValue(voxData.ModelId.Value, out Transform reference))
			{
				thisVoxTransform = Object.Instantiate(reference);
				ApplyTransform(thisVoxTransform, voxData, settings);
				// Instantiate appends "(Clone)" to the name; removing it keeps command suffixes
				// and names matching the source node.
				thisVoxTransform.name = thisVoxTransform.name.Replace("(Clone)", "");
				return thisVoxTransform;
			}
			
			int childrenCount = voxData.children?.Count ?? 0;
			if (settings.lodCount > 1)
			{
				string voxName = voxData.Name ?? "vox";
				thisVoxTransform = new GameObject(voxName).transform;
				ApplyTransform(thisVoxTransform, voxData, settings);
				if (childrenCount == 0)
				{
					LODGroup lodGroup = thisVoxTransform.AddComponent<LODGroup>();
					lodGroup.animateCrossFading = true;
					lodGroup.fadeMode = LODFadeMode.CrossFade;
					List<LOD> lods = new List<LOD>();
					// Screen-size thresholds fall by a factor of three per level: 0.15, 0.05, then
					// about 0.0167.
					float baseScreenSize = 0.15f;
					for (int i = 1; i < settings.lodCount + 1; i++)
					{
						// The level passed is i*i/2 in integer division: i = 1, 2, 3, 4 give 0, 2,
						// 4, 8.
						VoxData voxLodData = voxData.GetLODVoxelData(i * i / 2);
						if (voxLodData != null)
						{
							Transform voxTransform = CreateModel(voxLodData, materials, settings);
							voxTransform.name = $"{voxName}_lod_{i}";
							voxTransform.SetParent(thisVoxTransform);
							// CreateModel already placed the mesh object with the node transform;
							// it is reset here so it sits exactly on the LOD parent, which carries
							// that transform.
							voxTransform.localPosition = Vector3.zero;
							voxTransform.localEulerAngles = Vector3.zero;
							voxTransform.localScale = Vector3.one;

							LOD lod = new LOD(baseScreenSize, voxTransform.GetComponentsInChildren<Renderer>(true));
							baseScreenSize /= 3;
							lods.Add(lod);
						}
					}

					lodGroup.SetLODs(lods.ToArray());
					lodGroup.RecalculateBounds();
				}
			}
			else
			{
				thisVoxTransform = CreateModel(voxData, materials, settings);
			}

			for (int i = 0; i < childrenCount; i++)
			{
				VoxData childData = voxData.children[i];
				Transform childTsm = CreateHierarchy(childData, materials, settings);
				// A child can be null (for example a node named with "ignore"); the
				// null-conditional and ApplyTransform's null check skip it.
				childTsm?.SetParent(thisVoxTransform?.transform);
				ApplyTransform(childTsm, childData, settings);
			}
			if(voxData.ModelId.HasValue && thisVoxTransform != null)
				models[voxData.ModelId.Value] = thisVoxTransform;
			return thisVoxTransform;
		}

		/// <summary>
		/// Returns null for nodes named with an "ignore" command or when VoxelMesh produces no mesh
		/// or texture. Otherwise it creates a material with the given shader or Standard, then,
		/// when materials are present, adds an emission map and glass alpha to the texture.
		/// </summary>
		private static Transform CreateModel(VoxData voxData, Dictionary<int, VoxMaterial> materials, LoadVoxelSettings settings)
		{
			if (HasCommand(voxData?.Name, "ignore"))
			{
				return null;
			}
			Mesh[] meshs = null;
			Texture2D tex = null;
			VoxelMesh meshMaker = new VoxelMesh();
			// The mesh scale is the per-voxel scale times the VoxData lod level.
			meshMaker.CreateVoxelMesh(voxData, voxData.lodLevel * settings.scale, settings.pivot, ref meshs, ref tex);
			
			if (meshs == null || tex == null || meshMaker == null)
				return null;

			Material material = new Material(settings.shader
				? settings.shader
				: Shader.Find("Standard"));

			material.enableInstancing = true;
			material.mainTexture = tex;
			tex.name = "tex_diffuse";
			material.name = "Material";
			// "_Glossiness" is the Standard shader's smoothness; 0 gives a matte surface.
			material.SetFloat("_Glossiness", 0);

			if (materials != null && materials.Count > 0 && tex.width > 0 && tex.height > 0)
			{
				// Collects the distinct stored values in the grid, including 0 for empty cells.
				// Each value minus one is both the material key and the palette index.
				HashSet<int> indices = new HashSet<int>();
				for (int x = 0; x < voxData.SizeX; x++)
				{
					for (int y = 0; y < voxData.SizeY; y++)
					{
						for (int z = 0; z < voxData.SizeZ; z++)
						{
							var paletteId = voxData.Voxels[x, y, z];
							indices.Add(paletteId);
						}
					}
				}

				#region Emission

				// For each used emissive colour, the palette colour is kept with its alpha
				// replaced by the emission weight.
				var emissionColors = indices.Where(x => materials.TryGetValue(x - 1).materialType == VoxMaterial.Type._emit)
					.Select(x => voxData.Palatte[x - 1].SetA(materials.TryGetValue(x - 1).materialWeight)).ToArray();

				if (emissionColors.Length > 0)
				{
					Texture2D emissionTex = Object.Instantiate(tex);
					emissionTex.name = "tex_emission";
					Color[] diffusePixels = tex.GetPixels();
					material.SetTexture("_EmissionMap", emissionTex);
					// The emission colour is white scaled by the strongest weight among the used
					// emissive colours.
					material.SetColor("_EmissionColor", Color.white * emissionColors.Max(x => x.a));
					material.EnableKeyword("_EMISSION");

					Color[] emPixels = emissionTex.GetPixels();
					for (int i = 0; i < emPixels.Length; i++)
						emPixels[i] = Color.clear;

					// Diffuse pixels that exactly equal an emissive colour at full alpha are
					// copied to the emission map scaled by the weight; for example, weight 0.5
					// turns (1,0,0,1) into (0.5,0,0,0.5). All other pixels stay clear.
					for (int i = 0; i < diffusePixels.Length; i++)
					{
						foreach (var color in emissionColors)
						{
							Color dC = diffusePixels[i];
							if (dC.Equals(color.SetA(1f)))
								emPixels[i] = dC * color.a;
						}
					}

					emissionTex.SetPixels(emPixels);
					emissionTex.Apply();
				}

				#endregion

				#region Transparency

				// Unlike emission, every glass material is used here, whether or not this model
				// contains it, with the material key indexing the palette directly. Alpha is 1
				// minus the weight, so _alpha 0.3 gives 0.7.
				var alphaColors = materials.Where(x => x.Value.materialType == VoxMaterial.Type._glass)
					.Select(x => voxData.Palatte[x.Key].SetA(1f - x.Value.materialWeight)).ToArray();
				if (alphaColors.Length > 0)
				{
					Color[] pixels = tex.GetPixels();
					for (int i = 0; i < pixels.Length; i++)
					{
						foreach (var color in alphaColors)
						{
							if (pixels[i].Equals(color.SetA(1f)))
								pixels[i].a = color.a;
						}
					}
					tex.SetPixels(pixels);
					tex.Apply();
				}

				#endregion
			}
			
			Transform mTsm = new GameObject(voxData.Name).transform;
			ApplyTransform(mTsm, voxData, settings);
			// Only the first generated mesh is attached.
			if (meshs != null && meshs.Length > 0)
			{
				MeshFilter filter = mTsm.AddComponent<MeshFilter>();
				MeshRenderer renderer = mTsm.AddComponent<MeshRenderer>();
				meshs[0].name = "Mesh";
				filter.mesh = meshs[0];
				renderer.material = material;
			}
			return mTsm;
		}

		/// <summary>
		/// Decomposes the node's rotation byte and swaps Y and Z in the Euler angles and the scale,
		/// negating Y and Z rotation. Position is the node's voxel offset with Y and Z swapped,
		/// plus the pivot offset, all times lod level and scale. With the default pivot, pivot
		/// minus 0.5 is (0, -0.5, 0).
		/// </summary>
		private static void ApplyTransform(Transform tsm, VoxData voxData, LoadVoxelSettings settings)
		{
			if (tsm == null)
				return;

			ExtractMatrix(voxData.RotationData).Decompose(out Vector3 p, out Quaternion r, out Vector3 s);

			Vector3 euler = r.eulerAngles;
			euler = TrySwapYZ(euler);
			euler.y = -euler.y;
			euler.z = -euler.z;
			s = TrySwapYZ(s);
			
			var offset = (settings.pivot - Vector3.one * 0.5f).Multiply(voxData.Size.SwapYZ());
			
			tsm.localPosition = p + (voxData.LocalPosition.ToVector3().SwapYZ() + offset) * voxData.lodLevel * settings.scale;
			tsm.localEulerAngles = euler;
			tsm.localScale = s;
		}
		
		private static Vector3 TrySwapYZ(Vector3 v)
		{
			var temp = v.y;
			v.y = v.z;
			v.z = temp;
			return v;
		}
		
		/// <summary>
		/// Bits 0–1 pick the column of row 0's nonzero entry and bits 2–3 that of row 1; row 2
		/// takes the remaining column, 3 - (num1 + num2). Bits 4–6 set each row's sign, negative
		/// when set. For example, byte 17 gives rows (0,-1,0), (1,0,0), (0,0,1).
		/// </summary>
		private static Matrix4x4 ExtractMatrix(byte rotByte)
		{
			Matrix4x4 matrix = Matrix4x4.identity;
			if (rotByte == 0)
				return matrix;
			int num1 = (int)rotByte & 3;
			int num2 = ((int)rotByte & 12) >> 2;
			bool flag1 = ((int)rotByte & 16) == 0;
			bool flag2 = ((int)rotByte & 32) == 0;
			bool flag3 = ((int)rotByte & 64) == 0;
			matrix.SetRow(0, Vector4.zero);
			matrix[0, num1] = flag1 ? 1f : -1f;
			matrix.SetRow(1, Vector4.zero);
			matrix[1, num2] = flag2 ? 1f : -1f;
			matrix.SetRow(2, Vector4.zero);
			matrix[2, 3 - (num1 + num2)] = flag3 ? 1f : -1f;
			return matrix;
		}
	}

	/// <summary>
	/// Burst-compiled parallel job that moves each transform by its velocity times deltaTime.
	/// velocities is indexed by the transform's index, so its entries must line up with the
	/// TransformAccessArray order.
	/// </summary>
	[BurstCompile]
	public struct TransformMoveJob : IJobParallelForTransform
	{
		[ReadOnly]
		public NativeArray<Vector3> velocities;

		[ReadOnly]
		public float deltaTime;
		
		public void Execute(int index, TransformAccess transform)
		{
			transform.position += velocities[index] * deltaTime;
		}
	}
}
