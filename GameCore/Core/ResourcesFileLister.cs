using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace GameCore
{
    /// <summary>
    /// Loads every asset under Resources/&lt;category&gt; and its sub-folders (Resources.LoadAll reads one folder only).
    /// A .cfg file comes as a GameTextAsset, an .inputactions file as its InputActionAsset, an image as its sprite and texture,
    /// a prefab as its object, a material as a blank material, an .ldtk level file as the prefab the game's LDtk loader builds.
    /// </summary>
    public static class ResourcesFileLister
    {
        public static string resourcesFolderPath => Application.dataPath + "/Resources";

        public static Object[] LoadAllDeep(string category, Type type)
        {
            var folder = $"{resourcesFolderPath}/{category}";
            if (!Directory.Exists(folder)) return Array.Empty<Object>();
            var r = new List<Object>();
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".meta") continue;
                var path = Path.ChangeExtension(Path.GetRelativePath(resourcesFolderPath, file), null).Replace('\\', '/');
                switch (ext)
                {
                    case ".cfg":
                        var textAsset = ScriptableObject.CreateInstance<GameTextAsset>();
                        textAsset.name = Path.GetFileNameWithoutExtension(file);
                        textAsset.text = File.ReadAllText(file);
                        textAsset.extension = ext;
                        r.Add(textAsset);
                        break;
                    case ".inputactions":
                        var inputAsset = InputActionAsset.FromJson(File.ReadAllText(file));
                        inputAsset.name = Path.GetFileNameWithoutExtension(file);
                        r.Add(inputAsset);
                        break;
                    case ".mat":
                        r.Add(new Material((Shader)null) { name = Path.GetFileNameWithoutExtension(file) });
                        break;
                    case ".prefab":
                        r.Add(Resources.Load(path, typeof(GameObject)));
                        break;
                    case ".ldtk":
                        r.AddRange(AssetManager.main.GetOrLoadAllExternalFile(file));
                        break;
                    case ".png":
                        r.Add(Resources.Load(path, typeof(Sprite)));
                        r.Add(Resources.Load(path, typeof(Texture2D)));
                        break;
                    default:
                        r.Add(Resources.Load(path, type));
                        break;
                }
            }
            return r.Where(x => x != null && type.IsInstanceOfType(x)).ToArray();
        }
    }
}
