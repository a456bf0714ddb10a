using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore
{
    /// <summary>
    /// A manager component of which one exists: Instance finds it in the scene, or creates its object.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T _instance;

        protected virtual bool dontDestroyOnLoad => true;

        public static T Instance
        {
            get
            {
                if (_instance) return _instance;
                for (var i = 0; i < SceneManager.sceneCount && !_instance; i++)
                    foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                        if (_instance = root.GetComponentInChildren<T>(true)) break;
                if (_instance) return _instance;
                // Created inactive so that Instance is set before the component's Awake runs.
                var go = new GameObject(typeof(T).Name);
                go.SetActive(false);
                _instance = go.AddComponent<T>();
                if (_instance.dontDestroyOnLoad) DontDestroyOnLoad(go);
                go.SetActive(true);
                return _instance;
            }
        }
    }
}
