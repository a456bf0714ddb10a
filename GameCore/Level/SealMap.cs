/*
 * Builds a grid of node types (items plus slash, backslash or cross connections), either from a
 * sprite drawn in 3x3 pixel cells or from item points and a connectivity test. It then compares
 * such grids and reports which directions each item connects in. Both builders fill the shared
 * static buffer, keyed by cell coordinate, and hand it to Create. Create shifts every cell by the
 * bounding-box minimum into an ArrayMap. Items sit on even-even cells and connections on the cells
 * between them, so item point = cell / 2.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// 封口地图，用于检测连线谜题的解
    /// 地图中每个格子 width=3,height=3，因为像素大小是3
    /// 道具点坐标 = 格子坐标 / 2
    /// </summary>
    public class SealMap
    {
        public string name;

        /// <summary>
        /// Scratch dictionary shared by both builders; each clears it before filling, and Create
        /// consumes it before the builder returns, so cells from an earlier map never reach the
        /// next one.
        /// </summary>
        static Dictionary<Vector2Int, SealMapNodeType> buffer = new();
        /// <summary>
        /// The eight neighbour offsets, orthogonal and diagonal; GetConnections yields directions
        /// in this order.
        /// </summary>
        static Vector2Int[] eightDirs = new Vector2Int[]{
                new Vector2Int(1, -1),  new Vector2Int(1, 0), new Vector2Int(1, 1),
                new Vector2Int(0, -1),  new Vector2Int(0, 1),
                new Vector2Int(-1, -1), new Vector2Int(-1, 0), new Vector2Int(-1, 1) };

        /// <summary>
        /// A centre pixel equal to this colour marks an Item cell; any other non-transparent centre
        /// is read as a connection.
        /// </summary>
        static Color itemColor = new Color32(238, 87, 112, 255);
        const int pixelsPerUnit = 3;
        /// <summary>
        /// 地图数据
        /// </summary>
        ArrayMap<SealMapNodeType> map { get; set; }
        /// <summary>
        /// 地图尺寸
        /// </summary>
        public Vector2Int size => new Vector2Int(map.width, map.height);
        /// <summary>
        /// 地图左下角坐标
        /// </summary>
        public Vector2Int min { get; private set; }
        /// <summary>
        /// 可视化地图的sprite
        /// </summary>
        public Sprite sprite { get; private set; }

        /// <summary>
        /// 从sprite中创建地图
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        public static SealMap CreateFromSprite(Sprite sprite)
        {
            var tex = sprite.texture;
            var rect = sprite.textureRect;
            // GetPixels returns the region row by row from the bottom, so index x + y * width
            // addresses pixel (x, y) with y growing upward.
            var colors = tex.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);

            buffer.Clear();
            // Steps one 3x3 block at a time, and cell (x/3, y/3) gets the type read from that
            // block; empty cells are left out, so the bounding box in Create covers only drawn
            // cells.
            for (int x = 0; x < rect.width; x += pixelsPerUnit)
            {
                for (int y = 0; y < rect.height; y += pixelsPerUnit)
                {
                    var nodeType = GetNodeType(colors, x, y, (int)rect.width);
                    var mapCoord = new Vector2Int(x / pixelsPerUnit, y / pixelsPerUnit);
                    if (nodeType != SealMapNodeType.Empty)
                        buffer.Add(mapCoord, nodeType);
                }
            }
            var sealMap = Create(buffer);
            sealMap.sprite = sprite;
            sealMap.name = sprite.name;
            return sealMap;
        }

        public static SealMap CreateFromItems(IEnumerable<Vector2Int> itemPoints, System.Func<Vector2, Vector2, bool> checkConnectable)
        {
            buffer.Clear();
            foreach (var point in itemPoints)
            {
                // Items go on even-even cells; the halfway cell point * 2 + dir always has an odd
                // coordinate, so connections never overwrite items. A repeated item point makes
                // Dictionary.Add throw.
                buffer.Add(point * 2, SealMapNodeType.Item);
                foreach (var dir in eightDirs)
                {
                    var p2 = point + dir;
                    if (checkConnectable(point, p2))
                    {
                        var p3 = point * 2 + dir;
                        var prevNodeType = buffer.TryGetValue(p3);
                        // Diagonals (1,1) and (-1,-1) give Slash, (-1,1) and (1,-1) give
                        // Backslash, and orthogonal directions give Cross. Both ends of a link
                        // write the same cell with the same type, e.g. items (1,0) and (2,1) both
                        // reach cell (3,1) as Slash.
                        var curNodeType = dir.x < 0 && dir.y < 0 || dir.x > 0 && dir.y > 0 ? SealMapNodeType.ConnectionSlash :
                            dir.x < 0 && dir.y > 0 || dir.x > 0 && dir.y < 0 ? SealMapNodeType.ConnectionBackslash : SealMapNodeType.ConnectionCross;
                        // An existing Cross already accepts every direction, and a lookup yielding
                        // Empty counts as a free cell. Two different types on one cell merge into
                        // Cross: item (1,0) toward (2,1) writes Slash at (3,1), then item (2,0)
                        // toward (1,1) writes Backslash there, so it becomes Cross.
                        if (prevNodeType == SealMapNodeType.ConnectionCross)
                            continue;
                        if (prevNodeType != SealMapNodeType.Empty)
                        {
                            if (prevNodeType != curNodeType)
                                buffer[p3] = SealMapNodeType.ConnectionCross;
                        }
                        else
                            buffer[p3] = curNodeType;
                    }
                }
            }
            return Create(buffer);
        }

        static SealMap Create(IEnumerable<KeyValuePair<Vector2Int, SealMapNodeType>> points)
        {
            var mp = new SealMap();
            // Bounding box of all keys; min becomes the origin so stored coordinates start at
            // (0,0). Example: cells (0,0), (1,0), (2,0) give min (0,0), max (2,0), size (3,1).
            Vector2Int min = new(int.MaxValue, int.MaxValue), max = new(int.MinValue, int.MinValue);
            foreach (var p in points)
            {
                min = Vector2Int.Min(min, p.Key);
                max = Vector2Int.Max(max, p.Key);
            }
            var size = max - min + Vector2Int.one;
            // With items on even cells at both edges, width and height come out odd; an even size
            // is only logged and the map is still built.
            if (size.x % 2 == 0 || size.y % 2 == 0)
                Debug.LogError($"size必须是奇数，现在它是:{size}");
            mp.min = min;
            mp.map = new ArrayMap<SealMapNodeType>(size.x, size.y);
            foreach (var p in points)
                mp.map[p.Key - min] = p.Value;
            return mp;
        }

        /// <summary>
        /// 绘制调试用的Gizmos
        /// </summary>
        /// <param name="mapPos">封口地图在世界中的位置</param>
        public void DrawGizmos(Vector2 mapPos)
        {
        }

        /// <summary>
        /// 根据xy衣服为封口地图节点染色
        /// </summary>
        /// <param name="colors">封口地图本身的像素</param>
        /// <param name="startX">开始采样的坐标量,y同理</param>
        /// <returns></returns>
        static SealMapNodeType GetNodeType(Color[] colors, int startX, int startY, int textureWidth)
        {
            var x = startX + 1;
            var y = startY + 1;
            // Samples the centre pixel of the 3x3 block whose lower-left corner is (startX,
            // startY).
            var c = colors[x + y * textureWidth];
            if (c == itemColor)
                return SealMapNodeType.Item;
            if (c.a > 0)
            {
                var lu = colors[x - 1 + (y + 1) * textureWidth].a;
                var ru = colors[x + 1 + (y + 1) * textureWidth].a;
                var lb = colors[x - 1 + (y - 1) * textureWidth].a;
                var rb = colors[x + 1 + (y - 1) * textureWidth].a;
                if (lu > 0 && rb > 0 && lb == 0 && ru == 0)
                    return SealMapNodeType.ConnectionBackslash;
                if (lb > 0 && ru > 0 && lu == 0 && rb == 0)
                    return SealMapNodeType.ConnectionSlash;
                return SealMapNodeType.ConnectionCross;
            }
            return SealMapNodeType.Empty;
        }

        /// <summary>
        /// 判断一个格子矩形内是否满足自身
        /// 不允许红色，只允许红色变绿色或保持红色
        /// </summary>
        public bool MatchPointsInRect(RectInt rect, SealMap patternMap, HashSet<Vector2Int> resultMatchPoints)
        {
            // Only rect.position is used, and the compared area is patternMap.size starting there.
            // Every non-empty pattern cell must match the cell at the same offset here. The first
            // mismatch returns false, leaving the cells matched so far in resultMatchPoints; on
            // success it holds every cell the pattern covers.
            resultMatchPoints.Clear();
            var pRect = new RectInt(Vector2Int.zero, patternMap.size);
            for (int x = 0; x < pRect.size.x; x++)
            {
                for (int y = 0; y < pRect.size.y; y++)
                {
                    // 确保猜想的图案存在的位置一定匹配到了非空的格子
                    var p = new Vector2Int(x, y) + pRect.position;
                    var pType = patternMap.GetNodeType(p);
                    if (pType != SealMapNodeType.Empty)
                    {
                        var thatP = new Vector2Int(x, y) + rect.position;
                        var thatNodeType = GetNodeType(thatP);
                        if (!MatchPointType(pType, thatNodeType))
                            return false;
                        resultMatchPoints.Add(thatP);
                    }
                }
            }
            return true;
        }
        public IEnumerable<(Vector2Int coord, SealMapNodeType nodeType)> GetNodes()
        {
            // Yields non-empty cells column by column, in map-local coordinates (already shifted
            // by min).
            for (int x = 0; x < map.width; x++)
                for (int y = 0; y < map.height; y++)
                {
                    var coord = new Vector2Int(x, y);
                    var nodeType = map.Get(x, y);
                    if (nodeType != SealMapNodeType.Empty)
                        yield return (coord, nodeType);
                }
        }

        /// <summary>
        /// 每个连接点有哪些连接坐标
        /// </summary>
        public Dictionary<Vector2Int, HashSet<Vector2Int>> itemCoordToConnectionsDict => _itemCoordToConnectionsDict ??= GetItemCoordToConnectionsDict();
        /// <summary>
        /// Cache filled on the first read of itemCoordToConnectionsDict; map is assigned only in
        /// Create, so the cached result stays valid.
        /// </summary>
        Dictionary<Vector2Int, HashSet<Vector2Int>> _itemCoordToConnectionsDict;

        Dictionary<Vector2Int, HashSet<Vector2Int>> GetItemCoordToConnectionsDict()
        {

            // Keys each item by its item point (local cell / 2) and maps it to the set of
            // directions it connects in, not to neighbour coordinates.
            var dict = GetNodes()
                .Where(x => x.nodeType == SealMapNodeType.Item)
                .Select(x =>
                {
                    var coord = x.coord / 2;
                    return (item: coord, coords: GetConnections(x.coord));
                })
                .ToDictionary(x => x.item, x => x.coords.ToHashSet());

            // 最初始的原点是离地图中心最近的
            var center = size / 2 / 2;
            // The centre cell halved into item space, e.g. size (5,5) gives (1,1). The item
            // nearest it becomes (0,0) and all keys are shifted by it. Ties go to the first item
            // in GetNodes order, and an empty map shifts by (0,0).
            var closestToCenter = dict.OrderBy(x => Vector2Int.Distance(x.Key, center)).FirstOrDefault().Key;
            return dict.ToDictionary(x => x.Key - closestToCenter, x => x.Value);
        }
        public IEnumerable<Vector2Int> GetConnections(Vector2Int coord)
        {
            foreach (var dir in eightDirs)
                if (HasConnection(coord, dir))
                    yield return dir;
        }
        /// <summary>
        /// True when the cell one step from coord in dir is a connection running along dir. Slash
        /// runs only along (1,1) and (-1,-1), Backslash only along (-1,1) and (1,-1), and Cross
        /// along all eight; items and empty cells never connect.
        /// </summary>
        public bool HasConnection(Vector2Int coord, Vector2Int dir)
        {
            var globalCoord = coord + dir;
            var nodeType = GetNodeType(globalCoord);
            switch (nodeType)
            {
                case SealMapNodeType.ConnectionSlash:
                    return dir == new Vector2Int(-1, -1) || dir == new Vector2Int(1, 1);
                case SealMapNodeType.ConnectionBackslash:
                    return dir == new Vector2Int(-1, 1) || dir == new Vector2Int(1, -1);
                case SealMapNodeType.ConnectionCross:
                    return dir == Vector2Int.down || dir == Vector2Int.up || dir == Vector2Int.left || dir == Vector2Int.right
                        || (Mathf.Abs(dir.x) == 1 && Mathf.Abs(dir.y) == 1);
                default:
                    return false;
            }
        }
        public SealMapNodeType GetNodeType(Vector2Int coord) => GetNodeType(coord.x, coord.y);
        /// <summary>
        /// Reads ArrayMap with map-local coordinates, not the ones before the shift by min.
        /// </summary>
        public SealMapNodeType GetNodeType(int x, int y) => map.Get(x, y);
        public bool IsEmpty(int x, int y) => GetNodeType(x, y) == SealMapNodeType.Empty;
        public bool IsEmpty(Vector2Int coord) => GetNodeType(coord) == SealMapNodeType.Empty;

        public static bool MatchPointType(SealMapNodeType a, SealMapNodeType b)
        {
            // Empty matches only Empty, and Cross matches Cross or either diagonal. Each diagonal
            // matches itself or Cross, and any other type matches only itself. Requiring both
            // orders keeps the result symmetric, so Slash and Backslash never match each other and
            // Item matches only Item.
            bool _Match(SealMapNodeType a, SealMapNodeType b)
            {
                if (a == SealMapNodeType.Empty)
                    return b == SealMapNodeType.Empty;
                if (a == SealMapNodeType.ConnectionCross)
                    return b == SealMapNodeType.ConnectionCross || b == SealMapNodeType.ConnectionBackslash || b == SealMapNodeType.ConnectionSlash;
                if (a == SealMapNodeType.ConnectionBackslash)
                    return b == SealMapNodeType.ConnectionCross || b == SealMapNodeType.ConnectionBackslash;
                if (a == SealMapNodeType.ConnectionSlash)
                    return b == SealMapNodeType.ConnectionCross || b == SealMapNodeType.ConnectionSlash;
                return a == b;
            }
            return _Match(a, b) && _Match(b, a);
        }
    }
}
