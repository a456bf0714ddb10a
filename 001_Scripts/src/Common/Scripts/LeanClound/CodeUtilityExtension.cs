using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameCore {
    public static class CodeUtilityExtension {
        public static Dictionary<string, FieldInfo> GetFieldDict(this Type type) => CodeUtility.GetFieldDict(type);
    }
}
