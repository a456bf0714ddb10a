using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// 只读地遍历一个列表
    /// </summary>
    public readonly struct ListEnumerable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> list;

        public ListEnumerable(IEnumerable<T> list)
        {
            this.list = list;
        }

        public IEnumerator<T> GetEnumerator() => (list ?? Enumerable.Empty<T>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
