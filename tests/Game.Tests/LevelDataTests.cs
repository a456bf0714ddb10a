using System;
using System.IO;
using System.Linq;
using GameCore;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    public class LevelDataTests
    {
        static string DataPath(string name) =>
            Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "Data", name);

        // sample.ldtk: level "Level_0" of 16x16 px (8 px a cell); layer "envObj" holds the entity "tree"
        // (tag "obstacle", drawn from the tileset) at px (8,16), its bottom edge; layer "ground" holds two grid tiles.
        // The mod loader reads it at 32 pixels a unit, on the XZ plane.
        [Fact]
        public void A_mod_ldtk_file_loads_as_a_prefab_of_levels_layers_entities_and_tiles()
        {
            EngineLoop.Reset();
            var dir = Directory.CreateTempSubdirectory().FullName;
            var path = Path.Combine(dir, "forest.ldtk");
            File.Copy(DataPath("sample.ldtk"), path);
            File.Copy(DataPath("tiles.png"), Path.Combine(dir, "tiles.png"));
            var assetManager = new GameObject("assetManager").AddComponent<AssetManager>();

            var prefab = assetManager.GetOrLoadAllExternalFile(path).OfType<GameObject>().Single();

            Assert.Equal("forest", prefab.name);
            var level = prefab.transform.Find("Level_0");
            Assert.Equal(new Vector2(0.5f, 0.5f), level.GetComponent<LdtkLevelInfoComponent>().size);
            var tree = Assert.Single(level.Find("envObj").GetComponent<LdtkLayerInfoComponent>().entities);
            Assert.Equal("tree", tree.id);
            Assert.Equal(new[] { "obstacle" }, tree.tags);
            Assert.Equal(new Vector3(0.25f, 0, 0), tree.position);
            var ground = level.Find("ground");
            Assert.NotNull(ground.GetComponent<Tilemap>());
            Assert.NotNull(ground.GetComponent<TilemapRenderer>());
            var assets = prefab.GetComponent<LdtkInfoComponent>().assets;
            Assert.Equal(3, assets.OfType<Sprite>().Count());
            Assert.Equal(3, assets.OfType<Tile>().Count());
            Assert.Same(prefab, assetManager.GetOrLoadAllExternalFile(path).OfType<GameObject>().Single());
        }

        // sample.vox: a 2x2x2 model with one corner empty, two palette colours and one glowing material.
        [Fact]
        public void A_vox_file_loads_as_a_model_with_one_face_per_visible_side_and_its_colours()
        {
            EngineLoop.Reset();
            var root = VoxelLoader.Load(File.ReadAllBytes(DataPath("sample.vox")),
                new LoadVoxelSettings { pivot = new Vector3(0.5f, 0, 0.5f), scale = 1f / VoxelLoader.voxelsPerUnit });

            var mesh = root.GetComponentsInChildren<MeshFilter>().Single().sharedMesh;
            Assert.Equal(96, mesh.vertices.Length);
            Assert.Equal(48 * 3, mesh.triangles.Length);
            var material = root.GetComponentInChildren<MeshRenderer>().sharedMaterial;
            Assert.Equal(2, material.mainTexture.width);
        }
    }
}
