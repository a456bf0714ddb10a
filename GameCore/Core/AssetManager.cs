/*
 * Turns game content into per-category lookups, serves fallbacks built at runtime, and manages
 * user mods. Each category dictionary is created on first access of its property. Its category id
 * is that property's name, which is also the folder name searched under Resources and in each mod.
 * The Config, Stage, Scenario and Seal categories build their entries from LoadAllAssetInfos,
 * which joins Resources assets with files from enabled mods. Mod files are turned into Unity
 * objects by file extension and cached by path until Reload destroys them. The class also keeps
 * mod order and enable state, loads mod script assemblies, and on start prepares a rules folder
 * with logs, templates and a polled command file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Aseprite;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameCore
{
    /// <summary>
    /// Component that owns the category dictionaries, a general object cache and the cache of
    /// loaded mod files; its own transform holds the runtime prefab templates.
    /// </summary>
    public class AssetManager : AgsBehaviour
    {
        /// <summary>
        /// Set in Awake; the static main property reads it first.
        /// </summary>
        static AssetManager _main;

        /// <summary>
        /// The `!=` test uses Unity's overloaded equality, so a destroyed instance counts as
        /// missing and the getter falls back to App.main's assetManager, or null when App.main is
        /// null.
        /// </summary>
        public static AssetManager main
        {
            get => _main != null ? _main : App.main?.assetManager;
            private set => _main = value;
        }

        #region 数据和事件

        /// <summary>
        /// Maps category id to its dictionary, filled by CreateDict the first time each category
        /// property is read; Reload walks it to clear every dictionary's cache.
        /// </summary>
        [ShowMembersInInspector(foldout = false)]
        readonly Dictionary<string, AssetDictBase> categoryDict = new();
        /// <summary>
        /// Raised at the start of Reload, while cached objects are still alive; onReload is raised
        /// once the caches are gone.
        /// </summary>
        public static readonly AgsAction onBeforeReload = new();
        public static readonly AgsAction onReload = new();

        /// <summary>
        /// Pixels per unit for sprites built from mod .png and .ase files; changing it affects only
        /// files loaded after the change.
        /// </summary>
        public int pixelsPerUnit { get; set; } = 32;

        AssetDict<GameObject> _UIOverlay;

        AssetDict<GameObject> _UIWidget;

        AssetDict<GameObject> _CorePrefab;

        AssetDict<ConfigData> _Config;

        AssetDict<Sprite> _Sprite;

        AssetDict<Sprite> _Picture;

        AssetDict<Material> _Material;

        AssetDict<Shader> _Shader;

        AssetDict<GameObject> _Entity;

        AssetDict<Object> _Misc;

        AssetDict<TextAsset> _Localization;

        AssetDict<GameObject> _Effect;

        AssetDict<GameObject> _UIEffect;

        AssetDict<GameObject> _Model;

        AssetDict<AudioClip> _Sound;

        AssetDict<AudioClip> _Music;

        AssetDict<GameObject> _Stage;

        AssetDict<ScenarioData> _Scenario;

        AssetDict<SealMap> _Seal;

        #endregion

        #region 初始化和基础方法

        /// <summary>
        /// Sets the static instance before anything else, so the mod setup and the sprite lookup
        /// that follow can reach the dictionaries through main.
        /// </summary>
        void Awake()
        {
            main = this;
            // Calls SetActive(false) on this component.
            this.SetActive(false);
            InitMod();
            // Registers TMPGetSprite as the sprite lookup for TextMeshProExtension; OnDestroy
            // passes the same method to Dispose.
            TextMeshProExtension.Init(TMPGetSprite);
        }

        void OnDestroy()
        {
            TextMeshProExtension.Dispose(TMPGetSprite);
        }

        /// <summary>
        /// Static so the registered delegate stays the same object across Init and Dispose; it
        /// resolves through main and returns null when no instance is reachable.
        /// </summary>
        static Sprite TMPGetSprite(string id)
        {
            return main?.GetIcon(id);
        }

        /// <summary>
        /// Hooks NumberTextMesh into the Sprite and Material categories through main, so those
        /// lookups work once an instance exists and give null before that.
        /// </summary>
        static AssetManager()
        {
            NumberTextMesh.loadSprite = (x) => main?.Sprite.Get<Sprite>(x, false);
            NumberTextMesh.loadMaterial = (x) => main?.Material.Get<Material>(x, false);
        }

        /// <summary>
        /// Searches three places in a fixed order and keeps the first hit: Sprite (which itself
        /// falls back to Misc), then Model asked for a Sprite, then the sprite of a Seal map.
        /// </summary>
        public Sprite GetIcon(string id)
        {
            var r = Sprite.Get<Sprite>(id, false)
                    ?? Model.Get<Sprite>(id, false)
                    ?? Seal.Get(id, false)?.sprite;

            return r;
        }

        ///<summary>
        ///重读游戏数据，如更改布局、开关mod和模式
        ///</summary>
        public void Reload()
        {
            // Listeners run first, so they can let go of assets that are about to be destroyed.
            onBeforeReload?.Invoke();
            // Destroys the Unity objects in cacheDict and in the mod file cache, plus the
            // TextMeshPro caches.
            DestroyCaches();
            // Clears every category dictionary created so far, so the next lookup reloads from
            // Resources and mods.
            categoryDict.Foreach(kv => kv.Value?.ClearCache());
            onReload?.Invoke();
        }

        /// <summary>
        /// Gives the Config category its own loader, which turns text assets into ConfigData
        /// entries and groups them by config id.
        /// </summary>
        void InitConfigDataDict(AssetDict<ConfigData> dict)
        {
            // Every asset in the Config folder goes through this lambda and yields zero or more
            // entries; a null result is treated as empty by SelectManyOrEmpty.
            dict.loadAllInfos = () => LoadAllAssetInfos(dict.categoryId)?.SelectManyOrEmpty(assetInfo =>
            {
                // Mod .cfg and .csv files arrive as GameTextAsset, which carries the original
                // extension.
                var value = assetInfo.asset as GameTextAsset;
                var extension = value?.extension;
                var text = value?.text;
                // A plain TextAsset from Resources has no extension, so its text is always parsed
                // as CSV.
                if (text == null)
                {
                    text = (assetInfo.asset as TextAsset)?.text;
                    extension = ".csv";
                }

                if (text == null)
                {
                    return null;
                }

                // An asset whose id ends with "~" is skipped as a comment file.
                if (assetInfo?.id?.EndsWith("~") == true)
                {
                    return null; // 注释字段
                }

                // A .cfg document gets the source file path, and then each of its configs becomes
                // one entry keyed by its id, or by "" when the id is null. Any extension other
                // than .cfg or .csv yields nothing.
                return
                    extension is ".cfg"
                        ? ConfigDocData.Parse(text)
                            .With(x => x?.SetFilePath(assetInfo?.externalFilePath))
                            ?.configs
                            ?.Select(cfg => new AssetInfo { id = cfg.id ?? "", loadedAsset = cfg })
                        : extension is ".csv"
                            ? CsvTable.Parse(text).With(csv =>
                            {
                                // CSV path: each content row becomes one ConfigData built from the
                                // header columns.
                                var headers = csv?.GetHeaders();
                                // Maps each non-empty header to its column index. OrderBy is
                                // stable and puts headers starting with "fieldId" last, so plain
                                // columns are added to a config before the id/value pairs.
                                var headerIndexDict = headers?
                                    .Select((x, i) => (x, i))
                                    .Where(x => x.x.IsNotNullOrEmpty())
                                    .OrderBy(x => x.x.StartsWith("fieldId") ? 1 : 0)
                                    .ToOrderedDictionary(x => x.x, x => x.i);

                                // One document object holds the file path and is shared by every
                                // config made from this file.
                                var dummyDoc = new ConfigDocData();
                                dummyDoc?.SetFilePath(assetInfo?.externalFilePath);
                                var doc = dummyDoc;
                                // These columns never become fields directly: comment columns
                                // ending with "~", "fieldValue" columns (read through their
                                // matching fieldId column), and id and name, which fill properties
                                // of the config instead.
                                var ignoredHeaderIndices = headerIndexDict?
                                    .Where(x => x.Key.EndsWith("~") || x.Key.StartsWith("fieldValue") ||
                                                x.Key == "id" || x.Key == "name")
                                    .Select(x => x.Value)
                                    .ToHashSet();
                                // For a "fieldId" column, the cell gives the field name and the
                                // matching "fieldValue" column gives its value.
                                var fieldIdHeaderIndices = headerIndexDict?
                                    .Where(x => x.Key.StartsWith("fieldId"))
                                    .Select(x => x.Value)
                                    .ToHashSet();
                                // Example: headers id,name,hp,fieldId1,fieldValue1,note~ and row
                                // a,A,10,atk,5,x give a config with id "a", name "A" and fields
                                // hp=10 and atk=5; the note~ column is dropped.
                                return csv?.GetContentRows()?.ToArray()
                                    .With(rows => rows == null
                                        ? null
                                        : rows.Select(row =>
                                        {
                                            // Id and name are read by header name, whatever column
                                            // they sit in.
                                            var cfg = new ConfigData
                                            {
                                                id = row.Elem(headerIndexDict.TryGetValue("id")),
                                                name = row.Elem(headerIndexDict.TryGetValue("name")),
                                            };
                                            cfg?.SetDoc(doc);
                                            foreach (var kv in headerIndexDict)
                                            {
                                                var header = kv.Key;
                                                var i = kv.Value;
                                                // Skips empty headers and the ignored columns listed
                                                // above.
                                                if (header.IsNullOrEmpty()) continue;
                                                if (ignoredHeaderIndices?.Contains(i) == true) continue;
                                                var k = header;
                                                var v = row.Elem(i);
                                                if (fieldIdHeaderIndices?.Contains(i) == true)
                                                {
                                                    k = v;
                                                    // Finds the value column by renaming the header, so
                                                    // "fieldId2" pairs with "fieldValue2"; -1 is passed
                                                    // on when there is no matching column.
                                                    var v2Index = headerIndexDict?.TryGetValue(header.Replace("fieldId", "fieldValue")) ?? -1;
                                                    v = row.Elem(v2Index);
                                                }

                                                // Empty cells add no field, so a blank cell in a
                                                // column leaves that field unset for that row.
                                                if (k.IsNullOrEmpty() || v.IsNullOrEmpty()) continue;
                                                // The two-character sequence backslash-n in a cell
                                                // becomes a real line break.
                                                cfg.AddField(k, v.Replace("\\n", "\n"));
                                            }

                                            // Rows with no id are keyed by the empty string.
                                            return new AssetInfo { id = cfg.id ?? "", loadedAsset = cfg };
                                        }))?.ToList();
                            })
                            : null;
            })
                .Where(x => x != null)
                .GroupBy(x => x.id)
                .ToDictionarySafe(x => x.Key, x => x.ToList(), false);
        }

        /// <summary>
        /// Runtime prefab templates live under child objects of this component's transform, with
        /// one child per category id.
        /// </summary>
        public Transform runtimePrefabGroup => transform;

        /// <summary>
        /// Gives the Entity category a fallback that clones a template chosen through the entity's
        /// config.
        /// </summary>
        void InitEntityDict(AssetDict<GameObject> dict)
        {
            // Runs when a lookup for an entity id finds no asset; gives null for a null or empty
            // id, or when no template matches.
            dict.getFallback = (id, type) =>
            {
                Transform t = null;
                if (!string.IsNullOrEmpty(id))
                {
                    // The config's inheritChain is searched in its own order, and the first entry
                    // whose id names a child of the Entity group picks the template.
                    var cfg = Util.GetConfig(id);
                    var group = runtimePrefabGroup.FindOrCreateChild(dict.categoryId);
                    t = cfg?.inheritChain?.Select(x => group.Find(x.Value.id))?.FirstOrDefault(x => x != null);
                    if (t != null)
                    {
                        // The chosen template is cloned, renamed to the requested id and placed
                        // back under the Entity group, so the clone can be found there by that id.
                        t = Instantiate(t);
                        t.name = id;
                        t.SetParent(group);
                    }
                }

                return t?.gameObject;
            };
        }

        /// <summary>
        /// Shared fallback for prefab categories such as Effect and UIEffect: unknown ids get a
        /// runtime prefab from FindOrCreateRuntimePrefab.
        /// </summary>
        void InitPrefabDict(AssetDict<GameObject> dict)
        {
            dict.getFallback = (id, type) => FindOrCreateRuntimePrefab(dict.categoryId, id)?.gameObject;
        }

        /// <summary>
        /// Returns the group child named id if there is one. Otherwise it clones the group's
        /// "default" child, names the clone id, runs init on it and parents it under the group.
        /// Gives null for an empty id or when the group has no "default" child.
        /// </summary>
        Transform FindOrCreateRuntimePrefab(string categoryId, string id, Action<Transform> init = null)
        {
            Transform t = null;
            if (!string.IsNullOrEmpty(id))
            {
                var group = runtimePrefabGroup.FindOrCreateChild(categoryId);
                t = group.Find(id);
                // A clone made by an earlier call keeps the id as its name, so later calls find
                // and reuse it here instead of cloning again.
                if (t == null)
                {
                    var prefab = group.Find("default");
                    t = prefab ? Instantiate(prefab) : null;
                    if (t != null)
                    {
                        t.name = id;
                        init?.Invoke(t);
                        // Parents under the category group reached through main, which is the same
                        // group as above when this instance is main.
                        t.SetParent(main.runtimePrefabGroup.FindOrCreateChild(categoryId));
                    }
                }
            }

            return t;
        }

        #endregion

        #region 模型对象

        /// <summary>
        /// Categories built without an init get whatever default loading AssetDict does, with this
        /// property's name as their category id.
        /// </summary>
        public AssetDict<GameObject> UIOverlay =>
            GetOrCreateDict(ref _UIOverlay);

        public AssetDict<GameObject> UIWidget =>
            GetOrCreateDict(ref _UIWidget);

        /// <summary>
        /// CorePrefab sets the same fallback that InitPrefabDict sets.
        /// </summary>
        public AssetDict<GameObject> CorePrefab =>
            GetOrCreateDict(ref _CorePrefab, dict =>
            {
                dict.getFallback = (id, type) => FindOrCreateRuntimePrefab(dict.categoryId, id)?.gameObject;
            });

        public AssetDict<ConfigData> Config =>
            GetOrCreateDict(ref _Config, InitConfigDataDict);

        /// <summary>
        /// A sprite id missing from the Sprite category is looked up as a Sprite in Misc.
        /// </summary>
        public AssetDict<Sprite> Sprite =>
            GetOrCreateDict(ref _Sprite, dict =>
            {
                dict.getFallback = (id, type) => Misc.Get<Sprite>(id, false);
            });

        public AssetDict<Sprite> Picture =>
            GetOrCreateDict(ref _Picture);

        public AssetDict<Material> Material =>
            GetOrCreateDict(ref _Material);

        public AssetDict<Shader> Shader =>
            GetOrCreateDict(ref _Shader);

        public AssetDict<GameObject> Entity =>
            GetOrCreateDict(ref _Entity, InitEntityDict);

        /// <summary>
        /// Misc falls back to a runtime prefab only when a GameObject is asked for; any other type
        /// gets null.
        /// </summary>
        public AssetDict<Object> Misc =>
            GetOrCreateDict(ref _Misc, dict =>
            {
                dict.getFallback = (id, type) =>
                    type.Is(typeof(GameObject))
                        ? FindOrCreateRuntimePrefab(dict.categoryId, id)?.gameObject
                        : null;
            });

        public AssetDict<TextAsset> Localization =>
            GetOrCreateDict(ref _Localization);


        public AssetDict<GameObject> Effect =>
            GetOrCreateDict(ref _Effect, InitPrefabDict);

        public AssetDict<GameObject> UIEffect =>
            GetOrCreateDict(ref _UIEffect, InitPrefabDict);

        /// <summary>
        /// Model asked for a GameObject first tries a template clone. When there is none, it builds
        /// a sprite object under the Model group, named with the id, so later calls find it there.
        /// Any other requested type gets null.
        /// </summary>
        public AssetDict<GameObject> Model =>
            GetOrCreateDict(ref _Model, dict =>
            {
                dict.getFallback = (id, type) =>
                {
                    if (type.Is(typeof(GameObject)))
                    {
                        var go = FindOrCreateRuntimePrefab(dict.categoryId, id);
                        if (go == null)
                        {
                            // The new SpriteRenderer casts two-sided shadows and receives them, so
                            // a flat sprite can take part in 3D lighting.
                            var sr = main.runtimePrefabGroup.FindOrCreateChild(dict.categoryId).CreateChild<SpriteRenderer>(id);
                            sr.shadowCastingMode = ShadowCastingMode.TwoSided;
                            sr.receiveShadows = true;
                            // The sprite is looked up in Sprite, then Stage as a Sprite, then in
                            // Seal maps; if all three fail, the renderer is left with no sprite.
                            sr.sprite = Sprite.Get(id, false)
                                        ?? Stage.Get<Sprite>(id, false)
                                        ?? Seal.Get(id, false)?.sprite;
                            // Every generated model uses the material with the id "sprite".
                            sr.sharedMaterial = Material.Get("sprite", true);
                            return sr.transform.gameObject;
                        }
                        
                        return go.gameObject;
                    }

                    return null;
                };
            });

        public AssetDict<AudioClip> Sound =>
            GetOrCreateDict(ref _Sound);

        public AssetDict<AudioClip> Music =>
            GetOrCreateDict(ref _Music);

        /// <summary>
        /// Stage entries come from the parts of level prefabs, not from the prefabs themselves.
        /// </summary>
        public AssetDict<GameObject> Stage =>
            GetOrCreateDict(ref _Stage, dict =>
            {
                // For each prefab carrying an LdtkInfoComponent, its listed assets followed by its
                // direct children become entries keyed by object name. Other assets are ignored,
                // and objects sharing a name end up in one list.
                dict.loadAllInfos = () => LoadAllAssetInfos(dict.categoryId)?
                    .SelectManyOrEmpty(assetInfo =>
                    {
                        var prefab = assetInfo.asset as GameObject;
                        if (prefab == null) return null;
                        var loader = prefab.GetComponent<LdtkInfoComponent>();
                        if (loader == null) return null;
                        return loader.assets.EmptyIfNull().TryConcat(
                                prefab.transform.GetChildren().Select(x => x.gameObject))
                            .Select(obj => new AssetInfo { id = obj.name, loadedAsset = obj });
                    })
                    .Where(x => x != null)
                    .GroupBy(x => x.id)
                    .ToDictionary(x => x.Key, x => x.ToList());
            });

        /// <summary>
        /// Each Scenario text file may hold several scenarios; each one has its name references
        /// resolved and becomes an entry keyed by its own id.
        /// </summary>
        public AssetDict<ScenarioData> Scenario =>
            GetOrCreateDict(ref _Scenario, dict =>
            {
                // The asset id is passed to the parser along with the text.
                dict.loadAllInfos = () => LoadAllAssetInfos(dict.categoryId)?
                    .SelectManyOrEmpty(x => ScenarioDocData.Parse((x.asset as TextAsset)?.text, x.id).scenarios.With(s => s.Foreach(ScenarioCommandUtil.ResolveNameRef)))
                    .Select(sce => new AssetInfo
                    {
                        id = sce.id,
                        loadedAsset = sce
                    })
                    .Where(x => x != null)
                    .GroupBy(x => x.id)
                    .ToDictionary(x => x.Key, x => x.ToList());
            });

        /// <summary>
        /// Each sprite in the Seal folder is turned into a SealMap keyed by the map's name;
        /// anything that is not a sprite is skipped.
        /// </summary>
        public AssetDict<SealMap> Seal =>
            GetOrCreateDict(ref _Seal, dict =>
            {
                dict.loadAllInfos = () => LoadAllAssetInfos(dict.categoryId)?
                    .Select(assetInfo =>
                    {
                        var sprite = assetInfo.asset as Sprite;
                        if (sprite == null) return null;
                        var sealMap = SealMap.CreateFromSprite(sprite);
                        return new AssetInfo
                            { id = sealMap.name, loadedAsset = sealMap };
                    })
                    .Where(x => x != null)
                    .GroupBy(x => x.id)
                    .ToDictionary(x => x.Key, x => x.ToList());
            });

        /// <summary>
        /// Editor-only asset path for the template content; GetEditorExternalResourcesPath appends
        /// a category id to it.
        /// </summary>
        public static string editorExternalResourcesPath = "Assets/ExternalAssets/Resources";

        public static string GetEditorExternalResourcesPath(string categoryId) =>
            $"{editorExternalResourcesPath}/{categoryId}";

        /// <summary>
        /// Resources entries come first, followed by entries from enabled mods in the order
        /// LoadModInfos gives. A null result from either source adds nothing.
        /// </summary>
        public AssetInfo[] LoadAllAssetInfos(string categoryId) =>
            LoadAllAssetInfosFromResources(categoryId)
                .EmptyIfNull()
                .TryConcat(LoadAllAssetInfosFromMods(categoryId))
                .ToArray();

        /// <summary>
        /// Loads every object under the Resources folder named categoryId. Each GameObject also
        /// yields an entry for each direct child, keyed by the child's name.
        /// </summary>
        public List<AssetInfo> LoadAllAssetInfosFromResources(string categoryId)
        {
            var r = new List<AssetInfo>();
            var objs = ResourcesFileLister.LoadAllDeep(categoryId, typeof(Object)).EmptyIfNull();
            foreach (var obj in objs)
            {
                var info = new AssetInfo()
                {
                    id = obj.name,
                    loadedAsset = obj
                };
                if (obj is GameObject go)
                {
                    foreach (var child in go.transform.GetChildren())
                    {
                        var i = new AssetInfo()
                        {
                            id = child.name,
                            loadedAsset = child.gameObject,
                        };
                        r.Add(i);
                    }
                }

                // A prefab's child entries are added before the prefab's own entry.
                r.Add(info);
            }

            return r;
        }

        /// <summary>
        /// Creates the dictionary once and stores it in the backing field. CallerMemberName makes
        /// the calling property's name, such as "Sprite", the category id.
        /// </summary>
        AssetDict<T> GetOrCreateDict<T>(ref AssetDict<T> cache, Action<AssetDict<T>> init = null, [System.Runtime.CompilerServices.CallerMemberName] string categoryId = null) =>
            cache ?? (cache = CreateDict(init, categoryId));

        /// <summary>
        /// Builds the dictionary, registers it under its category id, then runs init, so fallbacks
        /// and loaders are set before the dictionary is returned.
        /// </summary>
        AssetDict<T> CreateDict<T>(Action<AssetDict<T>> init = null, [System.Runtime.CompilerServices.CallerMemberName] string categoryId = null)
        {
            var r = new AssetDict<T>(this, categoryId);
            // Registers in main's map, which is this instance's map only when this instance is
            // main.
            main.categoryDict[categoryId] = r;
            init?.Invoke(r);
            return r;
        }

        /// <summary>
        /// Called by Reload before the category caches are cleared.
        /// </summary>
        void DestroyCaches()
        {
            cacheDict.Foreach(kv =>
            {
                if (kv.Value is Object obj)
                {
                    // Only Unity objects are destroyed; any other cached values are just dropped
                    // by the Clear below.
                    Object.DestroyImmediate(obj);
                }
            });
            cacheDict.Clear();
            TextMeshProExtension.DestroyCaches();
            DestroyExternalCaches();
        }

        /// <summary>
        /// General-purpose cache shared by callers under any key, kept until the next Reload.
        /// </summary>
        public Dictionary<object, object> cacheDict { get; } = new();

        /// <summary>
        /// Succeeds only when the key exists and its value is of type T. For a key holding a value
        /// of another type it gives false and default, and the GetOrSet methods then overwrite that
        /// value.
        /// </summary>
        public bool TryGetCache<T>(object key, out T r)
        {
            r = default;
            if (cacheDict.TryGetValue(key, out var v))
            {
                if (v is T v2)
                {
                    r = v2;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates and stores a new T the first time a key is used.
        /// </summary>
        public T GetOrSetNewCache<T>(object key) where T : new() =>
            TryGetCache<T>(key, out var r) ? r : SetCache(key, new T());

        public T SetCache<T>(object key, T value)
        {
            cacheDict[key] = value;
            return value;
        }

        /// <summary>
        /// getValue runs only on a miss, and its result is stored even when it is null.
        /// </summary>
        public T GetOrSetCache<T>(object key, Func<T> getValue)
        {
            return TryGetCache<T>(key, out var r) ? r : SetCache(key, getValue());
        }
        #endregion

        #region Mod
        /// <summary>
        /// Runs from Awake: starts polling for command files, sets up log mirroring, then refreshes
        /// the rules folder.
        /// </summary>
        void InitMod()
        {
            InitModRunCommand();
            InitModLog();
            TryCreateAiRuleFolder();
        }

        /// <summary>
        /// Runs command text that is dropped into the rules resources folder as run_command.txt.
        /// </summary>
        void InitModRunCommand()
        {
            var commandFilePath = aiRuleResourcePath + "/run_command.txt";
            // Registered as an updater named "CheckModCommand", so the check repeats on each tick
            // the app runs it.
            Util.app.SetUpdater("CheckModCommand", () =>
            {
                if (!File.Exists(commandFilePath)) return;
                string commandStr = null;
                // When the file cannot be read, the text stays null, the tick ends, and the file
                // is tried again on a later tick.
                try
                {
                    commandStr = File.ReadAllText(commandFilePath);
                }
                catch
                {
                }

                if (commandStr == null) return;
                Tester.main.RunCommandCode(commandStr);
                // The file is deleted only after its command has run, so each written command runs
                // once.
                File.Delete(commandFilePath);
            });
        }

        /// <summary>
        /// Mirrors the game log to logs.txt, but only while that file exists; TryCreateAiRuleFolder
        /// creates it.
        /// </summary>
        void InitModLog()
        {
            var path = this.logPath;
            // An existing log file is overwritten with the whole current log at start, so it holds
            // only this session's entries.
            if (File.Exists(path))
            {
                File.WriteAllText(path, LogManager.Instance?.GetAllLogsAsString());
            }
            // Every new log entry is appended as one line; when the file is missing, the entry is
            // skipped.
            this.ListenEvent(LogManager.Instance.onLogAdded, x =>
            {
                if (!File.Exists(path)) return;
                File.AppendAllLines(path, new[] { x.ToString() });
            });
        }

        /// <summary>
        /// All these paths sit under the user mod root, in .trae/rules and its resources subfolder.
        /// </summary>
        private string logPath => aiRuleResourcePath + "/logs.txt";

        private string aiRulePath => userModRootFolderPath + "/.trae/rules";

        string aiRuleResourcePath => aiRulePath + "/resources";

        /// <summary>
        /// Refreshes the rules folder only when the user mod root exists and the stored app version
        /// differs from the running one; any exception is logged and ends the refresh.
        /// </summary>
        void TryCreateAiRuleFolder()
        {
            try
            {
                if (!Directory.Exists(userModRootFolderPath))
                {
                    return;
                }

                // app_version.txt records the app version that last filled the folder.
                var appVersionFilePath = aiRuleResourcePath + "/app_version.txt";
                var remoteVersion = File.Exists(appVersionFilePath)
                    ? File.ReadAllText(appVersionFilePath)
                    : null;
                // When the versions match, nothing is rewritten, so files the user changed there
                // are kept.
                if (remoteVersion == Util.appVersionCode) return;
                // Writes the version, resets logs.txt to the whole current log, then writes the
                // project rules and readme from the Misc text assets "modGuide" and "modReadme".
                appVersionFilePath.TryCreateDirectoryAndWriteAllText(Util.appVersionCode);
                logPath.TryCreateDirectoryForFile();
                File.WriteAllText(logPath, LogManager.Instance?.GetAllLogsAsString());
                
                var aiGuideTextStr = Util.assetManager?.Misc
                    ?.Get<TextAsset>("modGuide", true)?.text;
                (aiRulePath + "/project_rules.md")
                    .TryCreateDirectoryAndWriteAllText(aiGuideTextStr);
                var readmeTextStr = Util.assetManager?.Misc
                    ?.Get<TextAsset>("modReadme", true)?.text;
                (userModRootFolderPath + "/readme.txt")
                    .TryCreateDirectoryAndWriteAllText(readmeTextStr);

                // Deletes dest and copies src into it. The first filter drops .meta and .asmdef
                // files; the second keeps only paths whose file name does not end with "~".
                void ReplaceFolder(string src, string dest)
                {
                    dest.TryDeleteFolder();
                    src.CopyFolder(
                        dest,
                        x =>
                        {
                            var ext = Path.GetExtension(x);
                            return ext != ".meta" && ext != ".asmdef";
                        },
                        x => Path.GetFileName(x)?.EndsWith("~") == false
                    );
                }

                // Copies the template mod and the game source code into the resources folder,
                // under the template mod id and the source folder name.
                ReplaceFolder(
                    templateModFolderPath,
                    aiRuleResourcePath + "/" + templateModId);
                ReplaceFolder(
                    sourceCodeFolderPath,
                    aiRuleResourcePath + "/" + sourceCodeFolderName);

                // In the editor, the GameContent folder next to the source code is also copied
                // into the template's Script folder.
                if (Application.isEditor)
                {
                    var dest = aiRuleResourcePath + "/" + templateModId + "/Script";
                    ReplaceFolder(
                        sourceCodeFolderPath + "/../GameContent",
                        dest);

                    foreach (var file in Directory.EnumerateFiles(dest, "*.cs", SearchOption.AllDirectories))
                    {
                        // Group 1 of the pattern is the namespace name, so each copied "namespace
                        // GameContent" line becomes "namespace MyMod".
                        file.FileTextRegexReplaceByGroup(@"^\s*namespace\s+(GameContent)\b", 1, "MyMod");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Creating the root first lets TryCreateAiRuleFolder pass its existence check, and then
        /// the folder is opened through Application.OpenURL.
        /// </summary>
        public void TryCreateUserModFolderAndOpen()
        {
            userModRootFolderPath.TryCreateFolder();
            TryCreateAiRuleFolder();
            Application.OpenURL(userModRootFolderPath);
        }

        /// <summary>
        /// Cached answer for hasUserModEnabled; null means it must be recomputed, and SetModEnabled
        /// resets it.
        /// </summary>
        bool? _hasUserModEnabled;

        public bool hasUserModEnabled => _hasUserModEnabled ??= CheckHasUserModEnabled();

        /// <summary>
        /// True when any folder directly under the user mod root has a valid mod id and is enabled;
        /// false when the root does not exist.
        /// </summary>
        bool CheckHasUserModEnabled()
        {
            if (!Directory.Exists(userModRootFolderPath)) return false;
            foreach (var folderPath in Directory.EnumerateDirectories(userModRootFolderPath).EmptyIfNull())
            {
                var folderName = Path.GetFileName(folderPath);
                if (!IsValidModId(folderName)) continue;
                if (GetModEnabled(folderName)) return true;
            }

            return false;
        }

        /// <summary>
        /// In the editor, the template is the Resources folder under Assets/ExternalAssets; in a
        /// build, it is a folder in StreamingAssets named after the template mod id.
        /// </summary>
        public static string templateModFolderPath =>
            Application.isEditor
                ? Application.dataPath + "/ExternalAssets/Resources"
                : Application.streamingAssetsPath + "/" + templateModId;

        public static string sourceCodeFolderPath =>
            Application.isEditor
                ? Application.dataPath + "/Lib/GameCore"
                : Application.streamingAssetsPath + "/" + sourceCodeFolderName;

        public static string sourceCodeFolderName => "SourceCode";

        public static string userModRootFolderName => ModUtil.userModRootFolderName;

        public static string userModRootFolderPath => ModUtil.userModRootFolderPath;

        public List<string> enabledModIds => ModUtil.enabledModIds;

        public List<string> orderedModIds { get => ModUtil.orderedModIds; set => Util.appSettings.orderedModIds = value; }

        public static string templateModId => ModUtil.templateModId;

        public static string modInfoFileName => ModUtil.modInfoFileName;

        public static string GetModInfoFilePath(string folderPath) => ModUtil.GetModInfoFilePath(folderPath);

        public ModInfo[] LoadModInfos() => ModUtil.LoadModInfos();

        public ModInfo[] LoadSteamModInfos() => ModUtil.LoadSteamModInfos();

        public ModInfo[] LoadLocalModInfos() => ModUtil.LoadLocalModInfos();

        public bool GetModEnabled(string modId) => ModUtil.GetModEnabled(modId);

        static bool IsValidModId(string id) => ModUtil.IsValidModId(id);

        /// <summary>
        /// Appends each non-empty id that is not yet in the order list, keeping existing positions.
        /// Settings are saved once, only when something was added and save is true.
        /// </summary>
        public bool EnsureOrderedModIds(IEnumerable<string> modIds, bool save = true)
        {
            if (modIds == null) return false;
            var changed = false;
            foreach (var id in modIds)
            {
                if (id.IsNullOrEmpty()) continue;
                if (orderedModIds.Contains(id)) continue;
                orderedModIds.Add(id);
                changed = true;
            }

            if (changed && save) Util.app.SaveSettings();
            return changed;
        }

        /// <summary>
        /// Moves a mod by offset within the list the user sees, by swapping it with the visible
        /// neighbour in the full order list.
        /// </summary>
        public bool MoveOrderedModId(string modId, int offset, IReadOnlyList<string> visibleOrderedIds, bool save = true)
        {
            if (modId.IsNullOrEmpty()) return false;
            if (visibleOrderedIds == null || visibleOrderedIds.Count == 0) return false;
            if (offset == 0) return false;

            var index = -1;
            for (var i = 0; i < visibleOrderedIds.Count; i++)
            {
                if (visibleOrderedIds[i] != modId) continue;
                index = i;
                break;
            }

            if (index < 0) return false;

            // Example: visible [a, b, c] and moving c by -1 picks b; c and b then swap places in
            // orderedModIds, even if hidden ids sit between them.
            var neighborIndex = index + offset;
            // A move past either end of the visible list does nothing and returns false.
            if (neighborIndex < 0 || neighborIndex >= visibleOrderedIds.Count) return false;
            var neighborId = visibleOrderedIds[neighborIndex];
            return SwapOrderedModIds(modId, neighborId, save);
        }

        /// <summary>
        /// Swaps the two ids in place; it fails when either id is empty or missing from the order
        /// list, or when both are the same entry.
        /// </summary>
        public bool SwapOrderedModIds(string fromId, string toId, bool save = true)
        {
            if (fromId.IsNullOrEmpty() || toId.IsNullOrEmpty()) return false;
            var fromIndex = orderedModIds.IndexOf(fromId);
            var toIndex = orderedModIds.IndexOf(toId);
            if (fromIndex < 0 || toIndex < 0 || fromIndex == toIndex) return false;

            (orderedModIds[fromIndex], orderedModIds[toIndex]) =
                (orderedModIds[toIndex], orderedModIds[fromIndex]);

            if (save) Util.app.SaveSettings();
            return true;
        }

        /// <summary>
        /// Enabling adds the id to the enabled list and, if missing, to the end of the order list.
        /// Disabling only removes it from the enabled list, so its place in the order is kept.
        /// </summary>
        public void SetModEnabled(string modId, bool v)
        {
            if (v)
            {
                if (!enabledModIds.Contains(modId))
                    enabledModIds.Add(modId);
                if (!orderedModIds.Contains(modId))
                    orderedModIds.Add(modId);
            }
            else
            {
                enabledModIds.Remove(modId);
            }
            // Forces hasUserModEnabled to be recomputed on next read.
            _hasUserModEnabled = null;
            // While any mod is enabled, the current inning game is flagged isUnnormalPlay, as long
            // as persistent game data exists. Settings are saved after every call.
            if (anyModEnabled)
            {
                if (Util.app?.persistentGameData != null)
                {
                    Util.app.data.inningGame.isUnnormalPlay = true;
                }
            }
            Util.app.SaveSettings();
        }

        public bool anyModEnabled => enabledModIds?.Count > 0;

        public string GetModFolderPath(string modId) => userModRootFolderPath + "/" + modId;

        /// <summary>
        /// Objects made from mod files, keyed by normalized file path, kept until Reload destroys
        /// them.
        /// </summary>
        readonly Dictionary<string, Object[]> loadedExternalObjects = new Dictionary<string, Object[]>();

        /// <summary>
        /// Collects entries for one category from every mod that LoadModInfos returns; disabled
        /// mods add nothing. A debug log lists the source file paths when any are found.
        /// </summary>
        public AssetInfo[] LoadAllAssetInfosFromMods(string categoryId)
        {
            var mods = LoadModInfos();
            var r = mods?.SelectManyOrEmpty(x => LoadAllAssetInfosFromMod(x, categoryId))?.ToArray();
            if (r != null && r.Length > 0)
            {
                Debug.Log($"MOD资源加载成功。分类：{categoryId}，资源：\n{r?.Select(x => x?.externalFilePath)?.JoinStrings("\n")}".TryFormat());
            }
            return r;
        }

        /// <summary>
        /// Every file under the mod's category folder, at any depth, gives one main entry whose id
        /// is the file name without its extension, plus one entry for each sub-asset name. Only the
        /// main entry carries the file path; sub-entries point to it through mainAsset.
        /// </summary>
        public AssetInfo[] LoadAllAssetInfosFromMod(ModInfo modInfo, string categoryId)
        {
            // Returns null when the mod is not enabled (including a null modInfo) or has no folder
            // for this category.
            if (!GetModEnabled(modInfo?.id)) return null;
            var folderPath = $"{modInfo.folderPath}/{categoryId}";
            if (!Directory.Exists(folderPath)) return null;
            return Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories)
                .SelectManyOrEmpty(x =>
                {
                    try
                    {
                        var mainAsset = new AssetInfo
                        {
                            id = Path.GetFileNameWithoutExtension(x),
                            externalFilePath = x
                        };
                        var subAssetNames = LoadSubAssetNames(x);
                        return new[] { mainAsset }.Concat((subAssetNames?.Select(a =>
                                                              new AssetInfo
                                                                  { id = a, mainAsset = mainAsset }))
                                                          .EmptyIfNull())
                            .ToArray();
                    }
                    catch (Exception e)
                    {
                        // A file that fails is logged with the mod, category and path, and
                        // skipped; the other files still load.
                        Debug.LogError($"加载MOD资源失败。mod：{modInfo}，分类：{categoryId}，路径：{x}".TryFormat() +
                                       "\n" + e);
                        return null;
                    }
                })
                .Where(x => x != null)
                .ToArray();
        }

        /// <summary>
        /// 加载所有已启用的MOD库。
        /// </summary>
        public IEnumerable<LibEntry> LoadLibEntriesFromMods()
        {
            // Mods are visited in the order LoadModInfos gives; a mod with no assembly is skipped
            // quietly.
            foreach (var modInfo in LoadModInfos().EmptyIfNull())
            {
                LibEntry libEntry = null;
                try
                {
                    var assembly = LoadLibAssemblyFromMod(modInfo);
                    if (assembly == null) continue;

                    // Uses the first non-abstract type in the assembly that is a LibEntry.
                    var type = assembly?.GetTypes()
                        .FirstOrDefault(x => x.Is(typeof(LibEntry)) && !x.IsAbstract);
                    if (type == null)
                    {
                        Debug.LogError($"Could not found '{nameof(LibEntry)}' in '{assembly}'");
                        continue;
                    }
                    // The entry is created through a parameterless constructor and told which mod
                    // it came from.
                    libEntry = Activator.CreateInstance(type) as LibEntry;
                    libEntry.modInfo = modInfo;
                    Debug.Log($"Script loaded: {modInfo.name}");
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to load script in '" + modInfo.name + "'\n" + e);
                }

                // The yield sits outside the try block because C# does not allow yield return
                // inside a try that has a catch clause.
                if (libEntry != null) yield return libEntry;
            }
        }

        /// <summary>
        /// 加载某个MOD的assembly。
        /// </summary>
        public Assembly LoadLibAssemblyFromMod(ModInfo modInfo)
        {
            // Returns null when the mod is disabled or has no Script folder.
            if (!GetModEnabled(modInfo?.id)) return null;
            var folderPath = $"{modInfo.folderPath}/Script";
            if (!Directory.Exists(folderPath)) return null;
            var compiledDllFile = $"{folderPath}/__compiled.dll";
            var files = Directory.GetFiles(folderPath, "*.cs", SearchOption.AllDirectories);
            byte[] dllBytes = default;
            byte[] pdbBytes = default;
            // Outside the editor, __compiled.dll is reused while no .cs file under Script is newer
            // than it.
            if (File.Exists(compiledDllFile) && !Application.isEditor)
            {
                var compiledAt = File.GetLastWriteTime(compiledDllFile);
                var latest = files?.Select(x => File.GetLastWriteTime(x)).Max();
                if (latest <= compiledAt)
                {
                    return Assembly.Load(File.ReadAllBytes(compiledDllFile));
                }
            }

            // Otherwise the Script folder is compiled; outside the editor the new DLL bytes are
            // saved for the next start.
            var asm = LibCompiler.CompileAndLoad(folderPath, modInfo.name, ref dllBytes, ref pdbBytes);
            if (dllBytes != null && !Application.isEditor)
            {
                File.WriteAllBytes(compiledDllFile, dllBytes);
            }
            return asm;
        }

        /// <summary>
        /// Destroys every object made from mod files and empties the path cache, so the files are
        /// read again on next use.
        /// </summary>
        void DestroyExternalCaches()
        {
            loadedExternalObjects.ToArray().Foreach(x => x.Value.Foreach(a =>
            {
                Destroy(a);
            }));
            loadedExternalObjects.Clear();
        }

        /// <summary>
        /// Only .ase files have sub-assets: each slice is split by AtlasGenerator.TrySubSlice, and
        /// the names of the pieces are returned. Any other extension gives null.
        /// </summary>
        static List<string> LoadSubAssetNames(string filePath)
        {
            switch (Path.GetExtension(filePath))
            {
                case ".ase":
                {
                    using var fs = File.OpenRead(filePath);
                    return ASEParser.ReadSlices(fs)
                        .SelectManyOrEmpty(x => AtlasGenerator.TrySubSlice(x))
                        .Select(x => x.name)
                        .ToList();
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parent object for prefabs built from mod .ase and .ldtk files, created on first use
        /// under the runtime prefab group.
        /// </summary>
        Transform externalPrefabGroup => runtimePrefabGroup.FindOrCreateChild("_ExternalPrefab");

        /// <summary>
        /// 在外部路径加载所有文件。
        /// </summary>
        public Object[] GetOrLoadAllExternalFile(string filePath)
        {
            // The normalized path is the cache key, so two spellings of the same path share one
            // entry.
            filePath = filePath.FixPath();
            if (loadedExternalObjects.TryGetValue(filePath, out var r))
            {
                return r;
            }

            var ext = Path.GetExtension(filePath);
            var name = Path.GetFileNameWithoutExtension(filePath);
            var assets = new List<Object>();
            // An .ase file gives, in order: a prefab with a SpriteAnimator, a copy of the first
            // frame sprite renamed to the file name, every frame sprite, and each distinct texture
            // those frames use.
            if (ext == ".ase")
            {
                var prefab = new GameObject(name);
                var animator = prefab.AddComponent<SpriteAnimator>();
                var fileBytes = File.ReadAllBytes(filePath);
                // Frames are built with this manager's pixelsPerUnit.
                animator.LoadAse(fileBytes, new LoadAseSettings()
                {
                    pixelsPerUnit = this.pixelsPerUnit
                });
                assets.Add(prefab);
                var sprites = animator.animations
                    ?.SelectMany(x => x?.frames)
                    ?.Select(x => x.sprite)
                    ?.Where(x => x != null)
                    ?.ToList();
                var firstSprite = sprites?.FirstElem();
                // A copy is made so that a lookup by file name finds a sprite without renaming one
                // of the animation's own frames.
                var firstSprite2 = firstSprite
                    ? UnityEngine.Object.Instantiate(firstSprite)
                    : null;
                if (firstSprite2 != null)
                {
                    firstSprite2.name = name;
                    assets.Add(firstSprite2);
                }

                if (sprites != null)
                {
                    foreach (var sprite in sprites)
                    {
                        assets.Add(sprite);
                    }
                }

                var textures = sprites?
                    .Select(x => x?.texture)
                    .Where(x => x != null)
                    .Distinct()
                    .ToArray();
                if (textures != null)
                {
                    foreach (var texture in textures)
                    {
                        assets.Add(texture);
                    }
                }

                // Parented under the external prefab group.
                prefab.transform.SetParent(externalPrefabGroup);
            }
            else if (ext == ".png")
            {
                // A .png gives its texture and one sprite covering the whole image, pivoted at the
                // centre.
                var texture2D = LoadTexture2D(filePath);
                assets.Add(texture2D);
                var sprite = UnityEngine.Sprite.Create(
                    texture2D,
                    new Rect(0f, 0f, texture2D.width, texture2D.height),
                    new Vector2(0.5f, 0.5f),
                    pixelsPerUnit);
                sprite.name = name;
                assets.Add(sprite);
            }
            else if (ext == ".txt")
            {
                var textAsset = new TextAsset(File.ReadAllText(filePath));
                textAsset.name = name;
                assets.Add(textAsset);
            }
            else if (ext == ".cfg" || ext == ".csv")
            {
                // .cfg and .csv text is wrapped in a GameTextAsset with its extension, which the
                // Config loader reads to choose the parser.
                var textFileContent = File.ReadAllText(filePath);
                var textAsset = ScriptableObject.CreateInstance<GameTextAsset>();
                textAsset.text = textFileContent;
                textAsset.name = name;
                textAsset.extension = ext;
                assets.Add(textAsset);
            }
            else if (ext == ".ldtk")
            {
                // Texture paths inside an .ldtk file are resolved relative to the folder holding
                // that file.
                var prefab = new LdtkLoader(
                    jsonString: File.ReadAllText(filePath),
                    loadTexture: texPath => LoadTexture2D(Path.GetDirectoryName(filePath) + "/" + texPath)
                ).Load();
                prefab.name = name;
                prefab.transform.SetParent(externalPrefabGroup);
                assets.Add(prefab);
            }
            else if (ext == ".ogg")
            {
                var ac = LoadClip(filePath, AudioType.OGGVORBIS);
                if (ac != null)
                    assets.Add(ac);
            }
            else if (ext == ".mp3")
            {
                var ac = LoadClip(filePath, AudioType.MPEG);
                if (ac != null)
                    assets.Add(ac);
            }

            // Extensions not handled above produce an empty array, and that empty result is cached
            // too.
            r = assets.ToArray();
            loadedExternalObjects[filePath] = r;

            return r;
        }

        /// <summary>
        /// The 1x1 size is replaced by the image's own size when LoadImage reads the file.
        /// </summary>
        static Texture2D LoadTexture2D(string filePath)
        {
            var texture2D = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            // Point filtering and no mipmaps keep pixel-art edges sharp.
            texture2D.filterMode = FilterMode.Point;
            texture2D.wrapMode = TextureWrapMode.Repeat;
            texture2D.name = Path.GetFileNameWithoutExtension(filePath);
            var fileBytes = File.ReadAllBytes(filePath);
            texture2D.LoadImage(fileBytes);
            return texture2D;
        }

        #region AudioClip

        /// <summary>
        /// Loads a clip from disk through UnityWebRequestMultimedia and names it after the file;
        /// gives null when the request reports an error.
        /// </summary>
        static AudioClip LoadClip(string filePath, AudioType type)
        {
            // The audio loader needs a URL, so the path is converted by ToUrl.
            var url = ToUrl(filePath);
            using var www = SendWWW(() => UnityWebRequestMultimedia.GetAudioClip(url, type));
            var r = (www?.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
            if (r != null)
            {
                r.name = Path.GetFileNameWithoutExtension(filePath);
            }
            return r;
        }

        /// <summary>
        /// Sends the request and waits in a loop until it finishes, so the caller gets a finished
        /// request; returns null when the request reports an error.
        /// </summary>
        static UnityWebRequest SendWWW(Func<UnityWebRequest> method)
        {
            var www = method();
            www.SendWebRequest();
            while (!www.isDone)
            {
            } // 等待

            return www.error.IsNullOrEmpty() ? www : null;
        }

        static string ToUrl(string path)
        {
            return !ApplicationExtension.isStandalonePlatform && path?.Contains("file://") == false
                ? "file://" + path
                : path;
        }

        #endregion
        #endregion
    }
}
