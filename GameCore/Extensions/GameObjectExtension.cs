using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Child lookups cached in a field (the name defaults to the calling property's name), and component helpers.
    /// A required child that is missing (its prefab did not hold it) is created as a plain child object (a button with its image);
    /// TryFindChild and the lookups that return a value without a field give null instead.
    /// </summary>
    public static class GameObjectExtension
    {
        static Transform FindTransform(Transform parent, string name, bool deep)
        {
            if (!parent || string.IsNullOrEmpty(name)) return null;
            var result = parent.Find(name);
            if (result || !deep) return result;
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                for (var i = 0; i < t.childCount; i++)
                {
                    var child = t.GetChild(i);
                    if (child.name == name) return child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        static T Find<T>(Component parent, string name, bool deep, bool create) where T : Component
        {
            if (!parent) return null;
            var child = FindTransform(parent.transform, name, deep);
            if (!child) return create ? AsPrefabHolds(CreateChild<T>(parent, name)) : null;
            var result = child.GetComponent<T>();
            if (result || !create) return result;
            return typeof(T) == typeof(RectTransform) ? (T)(Component)child.gameObject.AddComponent<RectTransform>() : AsPrefabHolds(child.gameObject.AddComponent<T>());
        }

        // A button made for a missing prefab part gets an image as its target graphic, as the prefabs' buttons have.
        static T AsPrefabHolds<T>(T c) where T : Component
        {
            if (c is UnityEngine.UI.Button button && !button.targetGraphic)
                button.targetGraphic = button.GetComponent<UnityEngine.UI.Graphic>() ?? button.gameObject.AddComponent<UnityEngine.UI.Image>();
            return c;
        }

        static T Cache<T>(ref T field, Component parent, string name, bool deep, bool create) where T : Component
        {
            if (field) return field;
            return field = Find<T>(parent, name, deep, create);
        }

        public static T FindChild<T>(this Component c, ref T field, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, false, true);

        public static T FindChild<T>(this Component c, ref T field, bool deep, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, deep, true);

        public static T FindChild<T>(this GameObject go, ref T field, [CallerMemberName] string name = null, Component parent = null) where T : Component =>
            Cache(ref field, parent ? parent : go ? go.transform : null, name, false, true);

        public static T FindChild<T>(this Component c, string name) where T : Component => Find<T>(c, name, false, false);

        public static T FindChild<T>(this GameObject go, string name) where T : Component => go ? Find<T>(go.transform, name, false, false) : null;

        public static T TryFindChild<T>(this Component c, ref T field, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, false, false);

        public static T FindChildDeep<T>(this Component c, ref T field, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, true, true);

        public static T FindChildDeep<T>(this GameObject go, string name) where T : Component => go ? Find<T>(go.transform, name, true, false) : null;

        public static T FindChildOrAddComponent<T>(this Component c, ref T field, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, false, true);

        public static T FindChildOrAddComponent<T>(this Component c, ref T field, bool deep, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, deep, true);

        public static T FindChildOrAddComponent<T>(this GameObject go, ref T field, [CallerMemberName] string name = null, Component parent = null) where T : Component =>
            Cache(ref field, parent ? parent : go ? go.transform : null, name, false, true);

        public static T FindChildOrAddComponent<T>(this Component c, string name) where T : Component => Find<T>(c, name, false, true);

        public static T FindChildOrAddComponent<T>(this GameObject go, string name) where T : Component => go ? Find<T>(go.transform, name, false, true) : null;

        public static T FindChildDeepOrAddComponent<T>(this Component c, ref T field, [CallerMemberName] string name = null) where T : Component =>
            Cache(ref field, c, name, true, true);

        public static T FindOrCreateChild<T>(this Component c, ref T field, string name) where T : Component => Cache(ref field, c, name, false, true);

        public static T FindOrCreateChild<T>(this Component c, string name) where T : Component => Find<T>(c, name, false, true);

        public static Transform FindOrCreateChild(this Component c, string name) => Find<Transform>(c, name, false, true);

        /// <summary>
        /// The component of the child of that name, else the one on the object itself, else a new child.
        /// </summary>
        public static T GetComponentOrFind<T>(this Component c, ref T field, string name, bool deep) where T : Component
        {
            if (field) return field;
            if (!c) return null;
            field = Find<T>(c, name, deep, false);
            if (!field) field = c.GetComponent<T>();
            return field ? field : Cache(ref field, c, name, deep, true);
        }

        /// <summary>
        /// A new child object carrying T (a RectTransform under a RectTransform).
        /// </summary>
        public static T CreateChild<T>(this Component parent, string name = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            if (parent)
            {
                go.layer = parent.gameObject.layer;
                if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
                go.transform.SetParent(parent.transform, false);
            }
            if (typeof(T) == typeof(RectTransform) && !(go.transform is RectTransform)) return (T)(Component)go.AddComponent<RectTransform>();
            return go.transform as T ?? go.AddComponent<T>();
        }

        public static Transform CreateChild(this Component parent, string name) => parent.CreateChild<Transform>(name);

        public static Transform Find(this Component c, string name) => c ? c.transform.Find(name) : null;

        public static IEnumerable<Transform> GetChildren(this Component c)
        {
            var t = c ? c.transform : null;
            for (var i = 0; i < (t ? t.childCount : 0); i++) yield return t.GetChild(i);
        }

        public static T SetActive<T>(this T c, bool active) where T : Component
        {
            if (c) c.gameObject.SetActive(active);
            return c;
        }

        // shows or hides the child of that name (made if missing)
        public static void SetActive(this GameObject go, string childName, bool active)
        {
            if (go) go.transform.FindOrCreateChild(childName).gameObject.SetActive(active);
        }

        public static bool GetActiveSelf(this Component c) => c && c.gameObject.activeSelf;

        public static bool GetActiveSelf(this GameObject go) => go && go.activeSelf;

        public static bool GetActiveInHierarchy(this Component c) => c && c.gameObject.activeInHierarchy;

        public static T AddComponent<T>(this Component c) where T : Component => c.gameObject.AddComponent<T>();

        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
        {
            var result = go.GetComponent<T>();
            return result ? result : typeof(T) == typeof(RectTransform) ? (T)(Component)go.AddComponent<RectTransform>() : go.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component c) where T : Component => c.gameObject.GetOrAddComponent<T>();

        public static Component GetOrAddComponent(this Component c, System.Type type) => c.GetComponent(type) ?? c.gameObject.AddComponent(type);

        public static T GetOrAddComponent<T>(this Component c, ref T field) where T : Component => field ? field : field = c.GetOrAddComponent<T>();

        public static T GetOrAddComponent<T>(this GameObject go, ref T field, Component target) where T : Component =>
            field ? field : field = (target ? target.gameObject : go).GetOrAddComponent<T>();

        public static T GetComponent<T>(this Component c, ref T field) where T : Component => field ? field : field = c ? c.GetComponent<T>() : null;

        public static T GetComponent<T>(this GameObject go, ref T field) where T : Component => field ? field : field = go ? go.GetComponent<T>() : null;

        public static T GetComponentInParent<T>(this Component c, ref T field) where T : Component => field ? field : field = c ? c.GetComponentInParent<T>() : null;

        public static T[] GetComponentsInChildren<T>(this Component c, ref T[] field, bool includeInactive = false) =>
            field ??= c ? c.GetComponentsInChildren<T>(includeInactive) : null;

        public static RectTransform GetRectTransform(this Component c) => c ? c.transform as RectTransform : null;

        public static T As<T>(this Component c) where T : Component => c as T;

        public static void DestroyGameObject(this Component c)
        {
            if (c) Object.Destroy(c.gameObject);
        }

        public static void DestroyImmediateGameObject(this Component c)
        {
            if (c) Object.DestroyImmediate(c.gameObject);
        }

        public static void DestroyImmediateChildren(this Component c)
        {
            var t = c ? c.transform : null;
            for (var i = (t ? t.childCount : 0) - 1; i >= 0; i--) Object.DestroyImmediate(t.GetChild(i).gameObject);
        }

        public static GameObject Clone(this GameObject prefab) => Object.Instantiate(prefab);

        public static T CloneGameObject<T>(this T prefab) where T : Component => Object.Instantiate(prefab);

        /// <summary>
        /// A copy of the prefab's object under parent; resetLocal puts it at the parent's origin with no rotation and unit scale.
        /// </summary>
        public static T CloneGameObjectAsChild<T>(this T prefab, Transform parent, bool resetLocal = false) where T : Component
        {
            if (!prefab) return null;
            var result = Object.Instantiate(prefab, parent);
            if (resetLocal)
            {
                result.transform.localPosition = Vector3.zero;
                result.transform.localRotation = Quaternion.identity;
                result.transform.localScale = Vector3.one;
            }
            return result;
        }

        public static T CloneGameObjectAsChild<T>(this T prefab, Transform parent, Vector3 position) where T : Component
        {
            var result = prefab.CloneGameObjectAsChild(parent);
            if (result) result.transform.position = position;
            return result;
        }

        /// <summary>
        /// As CloneGameObjectAsChild, but the copy starts inactive (its Awake waits until it is activated).
        /// </summary>
        public static T CloneGameObjectAsChildInactive<T>(this T prefab, Transform parent) where T : Component
        {
            if (!prefab) return null;
            var active = prefab.gameObject.activeSelf;
            prefab.gameObject.SetActive(false);
            var result = prefab.CloneGameObjectAsChild(parent);
            prefab.gameObject.SetActive(active);
            return result;
        }

        public static void SetParentAndResetTransform(this Transform t, Transform parent)
        {
            t.SetParent(parent, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        public static void SetLocalPositionY(this Transform t, float y) => t.localPosition = t.localPosition.SetY(y);

        public static void SetLocalScaleX(this Transform t, float x) => t.localScale = t.localScale.SetX(x);

        public static bool ContainsFlag(this LayerMask mask, int layer) => (mask.value & (1 << layer)) != 0;

        public static T SetCanvasGroupAlpha<T>(this T c, float alpha) where T : Component
        {
            if (c) c.GetOrAddComponent<CanvasGroup>().alpha = alpha;
            return c;
        }

        public static void DestroyChildren(this Component c)
        {
            var t = c ? c.transform : null;
            for (var i = (t ? t.childCount : 0) - 1; i >= 0; i--) Object.Destroy(t.GetChild(i).gameObject);
        }

        public static void SetPosition(this Component c, Vector3 position) => c.transform.position = position;

        public static void SetSizeDelta(this RectTransform t, float? sizeX = null, float? sizeY = null) =>
            t.sizeDelta = new Vector2(sizeX ?? t.sizeDelta.x, sizeY ?? t.sizeDelta.y);

        public static void SetAnchoredPosition(this Component c, Vector2 position) => c.GetRectTransform().anchoredPosition = position;

        public static void SetAnchoredPositionX(this RectTransform t, float x) => t.anchoredPosition = t.anchoredPosition.SetX(x);

        public static void SetAnchoredPositionY(this RectTransform t, float y) => t.anchoredPosition = t.anchoredPosition.SetY(y);

        /// <summary>
        /// Anchors at the parent's corners: the rect fills the parent, grown by sizeDelta.
        /// </summary>
        public static void SetAnchorToStretchAll(this RectTransform t, float sizeDeltaX = 0, float sizeDeltaY = 0)
        {
            t.anchorMin = Vector2.zero;
            t.anchorMax = Vector2.one;
            t.anchoredPosition = Vector2.zero;
            t.sizeDelta = new Vector2(sizeDeltaX, sizeDeltaY);
        }

        public static void SetAnchorToStretchAll(this RectTransform t, Vector2 sizeDelta) => t.SetAnchorToStretchAll(sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// Whether the rect lies inside the viewport on the axes asked for.
        /// </summary>
        public static bool IsFullyVisibleInViewport(this RectTransform t, RectTransform viewport, bool checkX, bool checkY)
        {
            var r = t.GetActualRect();
            var v = viewport.GetActualRect();
            return (!checkX || (r.xMin >= v.xMin && r.xMax <= v.xMax)) && (!checkY || (r.yMin >= v.yMin && r.yMax <= v.yMax));
        }
    }
}
