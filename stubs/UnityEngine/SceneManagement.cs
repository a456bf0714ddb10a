// Stand-in for UnityEngine.SceneManagement (the Unity engine's scenes). There are no scene files:
// the host registers what builds each scene (EngineLoop.RegisterScene); loading runs that builder at the
// start of the next frame, after destroying the objects of the old scenes (not those kept by DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }
        public string name => m_Data?.name;
        public string path => m_Data == null ? "" : "Assets/Scenes/" + m_Data.name + ".unity";
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public int handle => m_Data?.GetHashCode() ?? 0;

        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var g in EngineLoop.AllGameObjects())
                if (g.m_Scene == m_Data && g.m_Transform.m_Parent == null) l.Add(g);
            return l.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public bool Equals(Scene o) => m_Data == o.m_Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> s_Registered = new();
        static readonly List<SceneData> s_Loaded = new();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_Pending = new();
        static readonly SceneData s_DontDestroy = new() { name = "DontDestroyOnLoad", buildIndex = -1 };
        static SceneData s_Active, s_Building;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Reset();

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = new SceneData { name = "Main", buildIndex = -1 };
            s_Loaded.Add(s_Active);
            s_Building = null;
            sceneLoaded = null;
        }

        internal static void Register(string name, Action build)
        {
            s_Registered.RemoveAll(r => r.name == name);
            s_Registered.Add((name, build));
        }

        internal static SceneData CreationScene => s_Building ?? s_Active;

        public static int sceneCount => s_Loaded.Count;
        public static Scene GetActiveScene() => new(s_Active);
        public static Scene GetSceneAt(int index) => new(s_Loaded[index]);
        public static Scene GetSceneByName(string name) => new(s_Loaded.Find(s => s.name == name));

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (s_Registered.FindIndex(r => r.name == sceneName) < 0) return Missing(sceneName);
            var op = new AsyncOperation { progress = 0.9f };
            s_Pending.Add((sceneName, mode, op));
            return op;
        }

        static AsyncOperation Missing(string scene)
        {
            Debug.LogError($"Scene '{scene}' couldn't be loaded because it has not been added to the build settings (EngineLoop.RegisterScene)");
            return null;
        }

        internal static void ProcessLoads()
        {
            if (s_Pending.Count == 0) return;
            var pending = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var (name, mode, op) in pending)
            {
                var index = s_Registered.FindIndex(r => r.name == name);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var g in EngineLoop.AllGameObjects())
                        if (g.m_Transform.m_Parent == null && g.m_Scene != s_DontDestroy) EngineLoop.DestroyNow(g);
                    foreach (var s in s_Loaded.ToArray()) Unload(s);
                }
                var data = new SceneData { name = name, buildIndex = index };
                s_Loaded.Add(data);
                if (mode == LoadSceneMode.Single) s_Active = data;
                s_Building = data;
                try { EngineLoop.BuildDeferred(s_Registered[index].build ?? (() => { })); }
                finally { s_Building = null; }
                if (mode == LoadSceneMode.Single) Time.LevelLoaded();
                op.Complete();
                sceneLoaded?.Invoke(new Scene(data), mode);
            }
        }

        static void Unload(SceneData s)
        {
            s_Loaded.Remove(s);
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            var src = s_Loaded.Find(s => new Scene(s) == sourceScene);
            var dst = s_Loaded.Find(s => new Scene(s) == destinationScene);
            if (src == null || dst == null || src == dst) return;
            foreach (var g in sourceScene.GetRootGameObjects()) EngineLoop.SetScene(g.m_Transform, dst);
            if (s_Active == src) s_Active = dst;
            Unload(src);
        }

        internal static void MoveToDontDestroyOnLoad(Object target)
        {
            var t = (target as GameObject)?.transform ?? (target as Component)?.transform;
            if (t == null) return;
            if (t.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            EngineLoop.SetScene(t, s_DontDestroy);
        }
    }
}
