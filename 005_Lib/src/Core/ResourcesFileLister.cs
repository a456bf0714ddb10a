using System;
using Object = UnityEngine.Object;

namespace GameCore
{
    public static class ResourcesFileLister
    {
        public static Object[] LoadAllDeep(string category, Type type) => null;
    }
}
