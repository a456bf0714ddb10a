/*
 * Loads a scene additively and gathers its root objects under one new GameObject named after the
 * scene. The loaded scene is then merged into the active scene. The singleton variant remembers
 * that GameObject by scene name and keeps it across scene loads, so a second request reuses it
 * instead of loading again. The coroutine wrappers start the same routines on a given
 * MonoBehaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore
{
    public static class SceneManagerUtility
    {
        private static Dictionary<string, GameObject> singletonLookup = new Dictionary<string, GameObject>();

        public static Coroutine LoadSceneAsGameObject(MonoBehaviour coroutineHandler, string name, Action<GameObject> rootCallback = null)
        {
            return coroutineHandler.StartCoroutine(LoadSceneAsGameObject(name, rootCallback));
        }

        public static Coroutine LoadSceneAsSingleton(MonoBehaviour coroutineHandler, string name, Action<GameObject> rootCallback = null)
        {
            return coroutineHandler.StartCoroutine(LoadSceneAsSingleton(name, rootCallback));
        }

        public static void UnloadSingletonScene(string name)
        {
            // Only destroys the object and keeps the dictionary entry. Unity's destroyed object
            // then compares equal to null, so a later LoadSceneAsSingleton loads the scene again.
            if (singletonLookup.ContainsKey(name))
            {
                GameObject.Destroy(singletonLookup[name]);
            }
        }

        public static IEnumerable<Scene> GetAllScenes()
        {
            for (var i = 0; i < SceneManager.sceneCount; i++)
            {
                yield return SceneManager.GetSceneAt(i);
            }
        }

        public static IEnumerator LoadSceneAsGameObject(string name, Action<GameObject> rootCallback = null)
        {
            // Waits until the additive load finishes before looking the scene up by name.
            yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);

            var scene = SceneManager.GetSceneByName(name);
            var go = new GameObject(name);

            foreach (var root in scene.GetRootGameObjects())
            {
                root.transform.SetParent(go.transform);
            }
            // The callback runs after the roots are reparented but before MergeScenes moves
            // everything into the active scene and removes the loaded one.
            rootCallback?.Invoke(go);

            SceneManager.MergeScenes(scene, SceneManager.GetActiveScene());
        }

        public static IEnumerator LoadSceneAsSingleton(string name, Action<GameObject> rootCallback = null)
        {
            GameObject singleton = null;
            // A missing key or a destroyed object both leave singleton null and trigger a load.
            // The callback passed to the nested routine captures the new root.
            singletonLookup.TryGetValue(name, out singleton);
            if (singleton == null)
            {
                yield return LoadSceneAsGameObject(name, x => singleton = x);
                GameObject.DontDestroyOnLoad(singleton);
            }
            singletonLookup[name] = singleton;
            rootCallback?.Invoke(singleton);
        }
    }
}
