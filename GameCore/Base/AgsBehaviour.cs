using System.Runtime.CompilerServices;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Base of the game's components: child lookups cached in a field, named after the calling property by default.
    /// </summary>
    public class AgsBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Hierarchy label in editor.
        /// </summary>
        public virtual string GetHierarchyLabel() => null;

        protected T FindChild<T>(ref T field, [CallerMemberName] string name = null) where T : Component =>
            GameObjectExtension.FindChild(this, ref field, name);

        protected T FindChildOrAddComponent<T>(ref T field, [CallerMemberName] string name = null) where T : Component =>
            GameObjectExtension.FindChildOrAddComponent(this, ref field, name);

        protected T GetComponentOrFind<T>(ref T field, [CallerMemberName] string name = null) where T : Component =>
            GameObjectExtension.GetComponentOrFind(this, ref field, name, false);

        protected T GetComponentOrFindDeep<T>(ref T field, [CallerMemberName] string name = null) where T : Component =>
            GameObjectExtension.GetComponentOrFind(this, ref field, name, true);

        protected T GetComponent<T>(ref T field) where T : Component => GameObjectExtension.GetComponent(this, ref field);

        protected T GetComponentInParent<T>(ref T field) where T : Component => GameObjectExtension.GetComponentInParent(this, ref field);

        protected T CreateChild<T>(string name = null) where T : Component => GameObjectExtension.CreateChild<T>(this, name);
    }
}
