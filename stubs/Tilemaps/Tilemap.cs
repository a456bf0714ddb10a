// Stand-in for UnityEngine.Tilemaps (Unity's tilemap module): the tiles and settings are held, nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    public class Tilemap : GridLayout
    {
        public enum Orientation { XZ, Custom }

        Dictionary<Vector3Int, TileBase> tiles = new();

        public Color color = Color.white;
        public Orientation orientation;
        public Matrix4x4 orientationMatrix = Matrix4x4.identity;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
        }
    }

    public class TilemapRenderer : Renderer
    {
        public enum SortOrder { TopRight }
        public enum DetectChunkCullingBounds { Manual }

        public SortOrder sortOrder;
        public DetectChunkCullingBounds detectChunkCullingBounds;
        public Vector3 chunkCullingBounds;
    }
}
