/*
 * Holds asset records and mod metadata. AssetInfo resolves its assets lazily and caches them in
 * loadedAssets: it first takes the parent mainAsset's assets whose name equals id, and otherwise
 * loads externalFilePath through the asset manager. ModInfo reads and writes a JSON file and
 * derives its folder, icon path and id from that file's path.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using System.IO;
using Object = UnityEngine.Object;
using Febucci.UI;
using UnityEngine.Rendering.PostProcessing;

namespace GameCore {
    public static class UnityBuiltinAssets {
        public static Shader spriteDefaultShader;

        private static Shader _spriteDefaultShader;
        /// <summary>
        /// Runs once before first use. The private field is still unset at that point, so
        /// Shader.Find always runs here and leaves null if no shader matches.
        /// </summary>
        static UnityBuiltinAssets() {
            if (!_spriteDefaultShader) {
                _spriteDefaultShader = Shader.Find("Sprites/Default");
            }
            spriteDefaultShader = _spriteDefaultShader;
        }
    }

    public class AssetInfo
    {
        public string id;
        /// <summary>
        /// 以文件形式存储在磁盘中的完整路径
        /// </summary>
        public string externalFilePath;
        public object[] loadedAssets { get; set; }
        /// <summary>
        /// The external file is tried only while the cache is still null. A mainAsset with no
        /// matching names yields an empty array, which ends the lookup, and a cached result is
        /// never reloaded.
        /// </summary>
        public object[] assets
        {
            get
            {
                if (loadedAssets == null && mainAsset != null)
                {
                    loadedAssets = mainAsset.assets?.Where(x => x is Object f && f.name == id).ToArray();
                }

                if (loadedAssets == null && externalFilePath != null)
                {
                    loadedAssets = Util.assetManager.GetOrLoadAllExternalFile(externalFilePath);
                }

                return loadedAssets;
            }
        }
        public object loadedAsset
        {
            // Reads only the cache and never triggers loading, unlike asset. The setter replaces
            // the cache with a single-item array.
            get => loadedAssets?.FirstElem();
            set => loadedAssets = new object[] { value };
        }
        public object asset => assets?.FirstElem();
        /// <summary>
        /// Reading assets may load them. The items are scanned in order and the first one matching
        /// the type is returned.
        /// </summary>
        public object GetAsset(Type type)
        {
            foreach (var item in assets.EmptyIfNull())
            {
                if (item?.Is(type) == true)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// With no match, a value type gives its default, such as 0 for int.
        /// </summary>
        public T GetAsset<T>()
        {
            if (GetAsset(typeof(T)) is T ret)
            {
                return ret;
            }
            return default;
        }
        public AssetInfo mainAsset { get; set; }
        public override string ToString()
        {
            // Gives "hero:" while nothing is cached and "hero:3" once three assets are cached.
            return $"{id}:{loadedAssets?.Length}";
        }
    }


    public class ModInfo
    {
        /// <summary>
        /// For the file path "Mods/Foo/info.json", a local mod's id is "Foo", while an online mod's
        /// id is publishedId as text.
        /// </summary>
        public string id
        {
            get
            {
                if (!isOnlineMod)
                {
                    return folderName;
                }
                return publishedId.ToString();
            }
        }
        public string title;
        public ulong publishedId;

        public const string iconFileName = "modicon.png";
        public string folderName => Path.GetFileName(folderPath);
        public string name => title.IsNotNullOrEmpty() ? title : folderName;
        public string folderPath => Path.GetDirectoryName(filePath);
        public string iconFilePath => folderPath + "/" + iconFileName;
        public bool hasIconFile => File.Exists(iconFilePath);

        public bool isOnlineMod
        {
            get;
            private set;
        }
        public string filePath
        {
            get;
            private set;
        }
        public void Save()
        {
            var str = AgsJsonUtility.ToJson(this, true);
            File.WriteAllText(filePath, str);
        }
        /// <summary>
        /// A new instance gets filePath, but isOnlineMod stays false whatever the argument.
        /// </summary>
        public static ModInfo LoadOrNew(string filePath, bool isOnlineMod)
        {
            var info = Load(filePath, isOnlineMod);
            if (info == null)
            {
                info = new ModInfo();
                info.filePath = filePath;
            }
            return info;
        }
        public static ModInfo Load(string filePath, bool isOnlineMod)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            var info = AgsJsonUtility.FromJson<ModInfo>(File.ReadAllText(filePath));
            // These values are set after parsing, so they come from the call rather than the JSON.
            info.filePath = filePath;
            info.isOnlineMod = isOnlineMod;
            return info;
        }
        public override string ToString()
        {
            return $"[{id}]{name}";
        }
    }
}
