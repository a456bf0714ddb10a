using System;
using UnityEngine;

namespace GameCore
{
    public static class UIUtility
    {
        public static void RefreshElements<T>(this T prefab, int count, Transform parent, Action<T, int> init) where T : Component { }
    }
}
