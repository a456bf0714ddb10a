// Stand-in for UnityEngine (the Unity engine): Resources (reads the project's Resources/ folder) and
// JsonUtility (Unity's field rules, on Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // The folder is GAME_RESOURCES_PATH, else the first "Resources" folder found going up from the program.
    // Text files load as TextAsset, .png as Texture2D/Sprite (with their pixels), .wav/.ogg/.mp3 as a silent AudioClip; there are no prefabs, so a GameObject or
    // component asks get a blank placeholder asset, as does a missing sprite or texture.
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new();
        static readonly string[] s_Images = { ".png", ".jpg", ".jpeg", ".bmp", ".tga", ".psd", ".gif" };
        static readonly string[] s_Audio = { ".wav", ".ogg", ".mp3" };
        static readonly string[] s_NotText = { ".prefab", ".asset", ".mat", ".meta", ".unity", ".wav", ".ogg", ".mp3", ".anim", ".controller" };

        internal static string Folder
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                {
                    var r = Path.Combine(d.FullName, "Resources");
                    if (Directory.Exists(r)) return r;
                }
                return null;
            }
        }

        // A new world (EngineLoop.Reset) loads its assets anew: the prefabs of the last one hold what that world added.
        internal static void Reset() => s_Cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            var file = Find(path, type);
            var key = (file ?? path, type);
            if (s_Cache.TryGetValue(key, out var o) && o) return o;
            o = file != null ? FromFile(file, type) : Placeholder(Path.GetFileName(path), type);
            if (o != null) s_Cache[key] = o;
            return o;
        }

        static string Find(string path, Type type)
        {
            var folder = Folder;
            if (folder == null || string.IsNullOrEmpty(path)) return null;
            var dir = Path.GetDirectoryName(Path.Combine(folder, path));
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            var files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            foreach (var cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                foreach (var f in files)
                    if (string.Equals(Path.GetFileNameWithoutExtension(f), name, cmp) && FromFileKind(f, type)) return f;
            return null;
        }

        static bool IsImage(string f) => s_Images.Contains(Path.GetExtension(f).ToLowerInvariant());
        static bool IsAudio(string f) => s_Audio.Contains(Path.GetExtension(f).ToLowerInvariant());
        static bool IsText(string f) => !IsImage(f) && !s_NotText.Contains(Path.GetExtension(f).ToLowerInvariant());

        static bool FromFileKind(string f, Type type) =>
            type == typeof(Object) ? IsText(f) || IsImage(f) || IsAudio(f)
            : type.IsAssignableFrom(typeof(TextAsset)) ? IsText(f)
            : type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite) ? IsImage(f)
            : type == typeof(AudioClip) && IsAudio(f);

        static Object FromFile(string f, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(f);
            if (IsText(f) && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(f)) { name = name };
            if (IsAudio(f)) return type.IsAssignableFrom(typeof(AudioClip)) ? new AudioClip { name = name } : null;
            if (!IsImage(f)) return null;
            var tex = new Texture2D(1, 1) { name = name };
            tex.LoadImage(File.ReadAllBytes(f));
            var (w, h) = (tex.width, tex.height);
            if (type != typeof(Sprite)) return type.IsAssignableFrom(typeof(Texture2D)) ? tex : null;
            var s = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        static Object Placeholder(string name, Type type)
        {
            if (type == typeof(Sprite)) { var s = Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
            var go = new GameObject(name, false);
            return type == typeof(GameObject) ? go : go.AddComponent(type);
        }
    }

    public static class JsonUtility
    {
        static readonly Dictionary<int, WeakReference<Object>> s_Refs = new();

        static JsonSerializerSettings Settings(bool pretty) => new()
        {
            ContractResolver = Resolver.Instance,
            Formatting = pretty ? Formatting.Indented : Formatting.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.Symbol,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings(prettyPrint));
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false));
        }

        // Unity's rules: fields only (public or [SerializeField], not [NonSerialized]); a reference to an
        // engine Object is written as {"instanceID":n}.
        sealed class Resolver : DefaultContractResolver
        {
            public static readonly Resolver Instance = new();

            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var l = new List<MemberInfo>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && !Cloner.EngineBase(t); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!Cloner.NonSerialized(f) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Cloner.Serializable(f.FieldType))
                            l.Add(f);
                return l;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var l = new List<JsonProperty>();
                foreach (var m in GetSerializableMembers(type))
                {
                    var p = CreateProperty(m, MemberSerialization.Fields);
                    p.Readable = p.Writable = true;
                    var ft = ((FieldInfo)m).FieldType;
                    var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
                    if (typeof(Object).IsAssignableFrom(ft)) p.Converter = RefConverter.Instance;
                    else if (et != null && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = RefConverter.Instance;
                    l.Add(p);
                }
                return l;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray
                    || (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)))
                    return base.CreateContract(objectType);
                return CreateObjectContract(objectType);
            }
        }

        sealed class RefConverter : JsonConverter
        {
            public static readonly RefConverter Instance = new();
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s)
            {
                var o = value as Object;
                var id = o ? o.GetInstanceID() : 0;
                if (id != 0) lock (s_Refs) s_Refs[id] = new WeakReference<Object>(o);
                w.WriteStartObject(); w.WritePropertyName("instanceID"); w.WriteValue(id); w.WriteEndObject();
            }
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
            {
                if (r.TokenType == JsonToken.Null) return null;
                var id = Newtonsoft.Json.Linq.JObject.Load(r)["instanceID"]?.ToObject<int>() ?? 0;
                lock (s_Refs) return s_Refs.TryGetValue(id, out var wr) && wr.TryGetTarget(out var o) && t.IsInstanceOfType(o) ? o : null;
            }
        }
    }
}
