/*
 * Builds a Unity GameObject hierarchy from an LDtk JSON string. Load parses the document, makes
 * one child object per level and one per layer, and records entity positions on an
 * LdtkLayerInfoComponent. Layers that have tiles get a Grid, Tilemap and TilemapRenderer. Sprites
 * and Tile assets are created on demand through GetOrCreateTile and GetOrCreateSprite, which cache
 * them by id in shared dictionaries and add them to one asset list that is handed back to the
 * caller.
 */
using ldtk;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace GameCore
{
    public class LdtkLoader
    {
        /// <summary>
        /// Stays null until Load parses the JSON, so tileset lookups return null before then.
        /// </summary>
        private LdtkJson doc;
        public LdtkLoaderSettings settings;
        public string jsonString;
        public Func<string, Texture2D> loadTexture;

        public float pixelsPerUnit => settings.pixelsPerUnit;

        /// <summary>
        /// These caches and the asset list are never cleared, so a second Load reuses earlier
        /// sprites and tiles and appends to the same list.
        /// </summary>
        private Dictionary<string, Sprite> sprites = new();
        private Dictionary<string, Tile> tiles = new();
        private List<UnityEngine.Object> assets = new();

        public LdtkLoader(string jsonString, Func<string, Texture2D> loadTexture, LdtkLoaderSettings settings = null)
        {
            this.jsonString = jsonString;
            this.loadTexture = loadTexture;
            // When no settings are passed, a default LdtkLoaderSettings instance is used.
            this.settings = settings ?? new LdtkLoaderSettings();
        }

        private TilesetDefinition GetTileset(long tilesetId)
        {
            return doc?.Defs?.Tilesets?.FirstOrDefault(x => x.Uid == tilesetId);
        }

        private Sprite GetOrCreateSprite(string id, long tilesetId, Vector2 pixelPos, Vector2 pixelSize, Vector2? pivot = null)
        {
            // The cache is keyed by id alone, so a later call with the same id returns the first
            // sprite even if the position, size or pivot differ.
            if (sprites.TryGetValue(id, out var sprite))
                return sprite;

            var tileset = GetTileset(tilesetId);
            if (tileset == null)
                return null;

            var texture = loadTexture(tileset.RelPath);
            if (texture == null)
            {
                Debug.LogError("Failed to load texture: " + tileset.RelPath);
                return null;
            }

            var tileSize = tileset.TileGridSize;

            var rect = new Rect(pixelPos.x, pixelPos.y, pixelSize.x, pixelSize.y);
            // For example, with a texture height of 256, a y of 32 and a height of 16, rect.y
            // becomes 256 - 16 - 32 = 208.
            rect.y = texture.height - pixelSize.y - rect.y; // Flip the y-axis to match Unity's coordinate system

            // The tileset grid size is passed as pixels per unit, so one grid cell of the texture
            // spans one world unit whatever settings.pixelsPerUnit is.
            sprite = Sprite.Create(
                texture,
                rect,
                pivot ?? new Vector2(0.5f, 0.5f),
                tileSize,
                0,
                SpriteMeshType.Tight);
            sprite.name = id;
            assets.Add(sprite);
            sprites[id] = sprite;
            return sprite;
        }

        private Tile GetOrCreateTile(
            string id, long tilesetId, Vector2 pixelPos, Vector2 pixelSize, Vector2? pivot = null)
        {
            if (tiles.TryGetValue(id, out var tile))
                return tile;
            // The tile shares its id with its sprite, so both caches stay in step.
            var sprite = GetOrCreateSprite(id, tilesetId, pixelPos, pixelSize, pivot);
            if (sprite == null)
                return null;

            tile = ScriptableObject.CreateInstance<Tile>();
            tile.sprite = sprite;
            tile.name = sprite.name;
            assets.Add(tile);
            tiles[id] = tile;
            return tile;
        }

        public GameObject Load() { return Load(out _); }

        public GameObject Load(out List<UnityEngine.Object> assets)
        {
            // The document must be parsed before any GetTileset call, because the sprite and tile
            // helpers all read doc.
            doc = LdtkJson.FromJson(jsonString);
            var root = new GameObject();
            // Select is deferred, so this lambda runs only when the chained call enumerates the
            // sequence.
            doc.Levels.Select(level =>
            {
                var levelTsm = new GameObject(level.Identifier).transform;
                // For example, a level 320 pixels wide with 16 pixels per unit is 20 units wide.
                levelTsm.AddComponent<LdtkLevelInfoComponent>().size =
                    new Vector2((int)level.PxWid, (int)level.PxHei) / pixelsPerUnit;

                // LDtk world Y grows downward, so it is negated; with swapYZ the level ends up at
                // (x, 0, -y).
                var pos = new Vector3(level.WorldX, -level.WorldY, 0) / pixelsPerUnit;
                if (settings.swapYZ)
                    pos = new Vector3(pos.x, pos.z, pos.y);
                levelTsm.localPosition = pos;
                level.LayerInstances?.Foreach((layer, index) =>
                {
                    // create layer game object
                    var layerTsm = new GameObject(layer.Identifier).transform;
                    var layerInfo = layerTsm.AddComponent<LdtkLayerInfoComponent>();


                    layer.EntityInstances?.Foreach((entity, i) =>
                    {
                        if (entity.Tile != null)
                        {
                            // get tileset
                            var tilesetId = entity.Tile.TilesetUid;
                            var tileset = GetTileset(tilesetId);

                            // For example, an LDtk pivot of (0.5, 1) becomes (0.5, 0).
                            var pivot = new Vector2(entity.Pivot[0], entity.Pivot[1]); // [0.0, 1.0]
                            pivot.y = 1 - pivot.y; // Unity's pivot is bottom-left, LDtk's pivot is top-left
                            var tileSize = new Vector2(entity.Tile.W, entity.Tile.H);
                            var tilePos = new Vector2(entity.Tile.X, entity.Tile.Y); // only read when the tile exists

                            // handle pivot
                            if (pivot.y == 0f) pivot.y += pixelsPerUnit * 0.3f / tileSize.y;
                            var tile = GetOrCreateTile(entity.Identifier, tilesetId, tilePos, tileSize, pivot);
                        }

                        // set position
                        var p = new Vector3((float)entity.Px[0], (float)(level.PxHei - entity.Px[1])) /
                                pixelsPerUnit;

                        var tileInfo = layerInfo;

                        // The entities list is created when the first entity of the layer is
                        // added.
                        tileInfo.entities ??= new List<LdtkEntityInfo>();
                        layerInfo.entities.Add(
                            new LdtkEntityInfo { id = entity.Identifier, tags = entity.Tags, position = p.SwapYZ() }
                        );

                        return;
                    });

                    // process tile instances
                    var tiles = Enumerable.Empty<TileInstance>()
                        .TryConcat(layer.AutoLayerTiles)
                        .TryConcat(layer.GridTiles)
                        ?.ToArray();

                    // Layers without tiles get no Grid, Tilemap or renderer.
                    if (tiles is not null && tiles.Length != 0)
                    {
                        // initialize grid
                        var grid = layerTsm.gameObject.AddComponent<Grid>();
                        if (settings.swapYZ) grid.cellSwizzle = GridLayout.CellSwizzle.XZY;

                        // initialize tilemap
                        var tilemap = layerTsm.gameObject.AddComponent<Tilemap>();
                        if (settings.swapYZ) tilemap.orientation = Tilemap.Orientation.XZ;
                        var tilemapRenderer = layerTsm.gameObject.AddComponent<TilemapRenderer>();
                        // Later layers in LayerInstances get lower sorting orders, so they are
                        // drawn beneath earlier ones.
                        tilemapRenderer.sortingOrder = -index;
                        if (settings.material)
                            tilemapRenderer.sharedMaterial = settings.material;
                        tilemapRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                        tilemapRenderer.receiveShadows = true;

                        // load tileset
                        var tilesetId = layer.TilesetDefUid ?? 0;
                        var tileset = GetTileset(tilesetId);

                        // tile sizes are all the same in a tileset, so we can cache texture and tileset for faster access
                        for (var i = 0; i < tiles.Length; i++)
                        {
                            var tile = tiles[i];
                            var tileSize = new Vector2(tileset.TileGridSize, tileset.TileGridSize);
                            var tilePos = new Vector2(tile.Src[0], tile.Src[1]);

                            // Create a new tile!
                            var tileId = $"tile#{tilesetId}#{tile.T}";
                            var unityTile = GetOrCreateTile(tileId, tilesetId, tilePos, tileSize);
                            if (unityTile == null)
                                continue;

                            // get tilemap position
                            // Y-axis: LDtk(top-left) -> Unity(bottom-left)
                            var p = new Vector3((float)tile.Px[0], (float)(level.PxHei - tile.Px[1])) / pixelsPerUnit;
                            // This moves the tile down one cell, because the default Grid cell is
                            // one unit. For example, with PxHei 256, Px (32, 48) and 16 pixels per
                            // unit, p is (2, 13) and then becomes (2, 12).
                            p.y -= 1;

                            // set unity tilemap
                            tilemap.SetTile(p.ToVector3Int(), unityTile);
                        }
                    }

                    // Passing false keeps the layer's local transform unchanged relative to its
                    // level.
                    layerTsm.SetParent(levelTsm, false);
                });

                return levelTsm;
            }).Foreach(x => { x.SetParent(root.transform); });
            // The caller gets the loader's own list, and the same list is also stored on the
            // root's info component.
            assets = this.assets;
            root.AddComponent<LdtkInfoComponent>().assets = assets;
            return root;
        }
    }
}
