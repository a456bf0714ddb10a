/*
 * A dense 2D grid stored row-major in one flat array; the indexers do no bounds checks, while Get
 * returns default for out-of-range cells.
 */
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 暂时不使用GameKit的二维数组, 因为GameKit的ArrayMap对于where, select, elemAt操作非常慢, 是对于一次生成所有key-value而言
    /// 自己手写一个性能更好
    /// </summary>
    public class ArrayMap<T>
    {
        /// <summary>
        /// x + y * width -> T;
        /// </summary>
        public T[] data;
        public int width;
        public int height;
        public ArrayMap(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.data = new T[width * height];
        }

        public T this[int x, int y]
        {
            get
            {
                // Cell (2,1) at width 4 is index 6; an x at or past width silently reads the next
                // row instead of failing.
                return data[x + y * width];
            }
            set => data[x + y * width] = value;
        }

        public T this[Vector2Int coord]
        {
            get => this[coord.x, coord.y];
            set => this[coord.x, coord.y] = value;

        }
        public T Get(int x, int y)
        {
            if (x<0 || x>= width || y < 0 || y >= height) return default(T);
            return this[x, y];
        }
    }
}
