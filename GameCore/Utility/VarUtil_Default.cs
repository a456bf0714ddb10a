using System.Collections.Generic;

namespace GameCore {
    public static partial class VarUtil {
        /// <summary>
        /// 值是否处于默认状态：null、0、空字符串或空列表
        /// </summary>
        public static bool IsDefault<T>(T value) {
            switch (value) {
                case null: return true;
                case string s: return s.Length == 0;
                case GroupedStringList list: return list.groupCount == 0;
            }
            return EqualityComparer<T>.Default.Equals(value, default);
        }
    }
}
