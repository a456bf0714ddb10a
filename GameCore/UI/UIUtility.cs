using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public static class UIUtility
    {
        /// <summary>
        /// Shows count copies of the prefab under parent, in order: the copies made before are used again, more are
        /// cloned as needed and the rest are hidden; init is called on each shown copy with its index.
        /// A prefab that lies under parent stays there hidden, as the template.
        /// </summary>
        public static void RefreshElements<T>(this T prefab, int count, Transform parent, Action<T, int> init) where T : Component
        {
            if (!prefab || !parent) return;
            var template = prefab.transform;
            if (template.parent == parent) prefab.gameObject.SetActive(false);
            var elements = new List<T>();
            foreach (Transform child in parent)
            {
                var element = child != template && child.name == template.name ? child.GetComponent<T>() : null;
                if (element) elements.Add(element);
            }
            for (var i = 0; i < count; i++)
            {
                if (i == elements.Count)
                {
                    var clone = UnityEngine.Object.Instantiate(prefab, parent);
                    clone.name = template.name;
                    elements.Add(clone);
                }
                elements[i].gameObject.SetActive(true);
                init?.Invoke(elements[i], i);
            }
            for (var i = count; i < elements.Count; i++) elements[i].gameObject.SetActive(false);
        }
    }
}
