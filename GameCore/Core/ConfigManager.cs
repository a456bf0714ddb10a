/*
 * Loads every config record from the asset manager into a dictionary keyed by id and wraps each
 * one in a ConfigAccessor. It then rewrites name references to ids and generates extra phase
 * configs and their recipes. Lookup tables such as derived configs, tags, rarity, connections,
 * ingredients and unlock levels are built from that dictionary on first access and cached in
 * fields. Reload and SetConfig drop those caches so they are rebuilt on the next access. Library
 * entries are created from reflected types plus mod-loaded entries, loaded once, and supply the
 * config scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore
{
    /// <summary>
    /// Runs in edit mode as well, so the reload and language listeners are also registered in the
    /// editor.
    /// </summary>
    [ExecuteAlways]
    public class ConfigManager : AgsBehaviour
    {
        static ConfigManager _main;
        /// <summary>
        /// Prefers the instance set in Awake; when that is null or has been destroyed (Unity's
        /// overloaded != treats it as null), it falls back to App.main's manager, or null if
        /// App.main is null.
        /// </summary>
        public static ConfigManager main
        {
            get => _main != null ? _main : App.main?.configManager;
            private set => _main = value;
        }

        void Awake()
        {
            // The last instance to awake becomes the shared one.
            main = this;
        }

        void OnEnable()
        {
            // Asset reloads rebuild every table; language changes only clear the localized display
            // cache.
            AssetManager.onReload.AddListener(Reload);
            LocalizationUtil.onChangeLanguage.AddListener(ClearCacheForLocalzation);
        }

        void OnDisable()
        {
            // Removes the same delegates added in OnEnable, so a disabled manager no longer reacts
            // to reloads or language changes.
            AssetManager.onReload.RemoveListener(Reload);
            LocalizationUtil.onChangeLanguage.RemoveListener(ClearCacheForLocalzation);
        }

        void ClearCacheForLocalzation()
        {
            // Reading configDict here loads the configs if they were not loaded yet; each
            // accessor's cached icon and display name is then cleared so it is rebuilt in the new
            // language.
            configDict?.Values?.Foreach(
                x =>
                {
                    x._iconRichTextAndDisplayName = null;
                }
            );
        }

        /// <summary>
        /// Holds the initial-value table; it is reset to null by Reload and SetConfig.
        /// </summary>
        Dictionary<string, ConfigFieldValue> _fieldIdToDefaultValueDict;

        Dictionary<string, ConfigFieldValue> fieldIdToInitialValueDict
            => _fieldIdToDefaultValueDict ?? (_fieldIdToDefaultValueDict = GetFieldIdToInitialValueDict());

        /// <summary>
        /// Only configs of the Field type that have an initialValue entry are included; the raw
        /// string is rebuilt as a value for that field id, keyed by the field config's id, so any
        /// other id makes TryGetFieldInitialValue return false.
        /// </summary>
        Dictionary<string, ConfigFieldValue> GetFieldIdToInitialValueDict()
        {
            var dict = new Dictionary<string, ConfigFieldValue>();
            foreach (var kv in configDict)
            {
                if (kv.Value.IsType(ConfigIds.type_Field) &&
                    kv.Value.TryGetFieldValue(ConfigIds.field_initialValue, out var val))
                {
                    val = ConfigFieldValue.CreateForField(kv.Key, val.stringValue);
                    dict[kv.Key] = val;
                    continue;
                }
            }

            return dict;
        }

        public bool TryGetFieldInitialValue(string fieldId, out ConfigFieldValue result)
        {
            return fieldIdToInitialValueDict.TryGetValue(fieldId, out result);
        }

        GroupedDict<ConfigAccessor, ConfigAccessor> _derivedConfigsDict;

        /// <summary>
        /// Each config is grouped under its inherited parent, so looking up a parent yields its
        /// direct children; configs without a parent add no key.
        /// </summary>
        GroupedDict<ConfigAccessor, ConfigAccessor> CreateDerivedConfigsDict()
        {
            var dict = new GroupedDict<ConfigAccessor, ConfigAccessor>(
                GetConfigs,
                    (c) =>
                    c?.inheritConfig == null ? null : new[] { c?.inheritConfig }
            );

            dict.dict?.Foreach(
                x =>
                {
                    // Only the children of the Rarity type are sorted, by ascending order, e.g.
                    // rarities with orders 3, 1, 2 end up as 1, 2, 3.
                    if (x.Key?.id == ConfigIds.type_Rarity)
                    {
                        x.Value?.Sort((a, b) =>
                        {
                            if (a == null) return 0;
                            return a.order.CompareTo(b?.order);
                        });
                    }
                }
            );

            return dict;
        }

        public GroupedDict<ConfigAccessor, ConfigAccessor> derivedConfigsDict =>
            _derivedConfigsDict ?? (_derivedConfigsDict = CreateDerivedConfigsDict());

        GroupedDict<string, ConfigAccessor> _tagIdToConfigsDict;

        /// <summary>
        /// A config is listed under every tag id it has, so one with two tags appears in both
        /// groups.
        /// </summary>
        public GroupedDict<string, ConfigAccessor> tagIdToConfigsDict =>
            _tagIdToConfigsDict ?? (_tagIdToConfigsDict = new GroupedDict<string, ConfigAccessor>(
                GetConfigs,
                    (c) =>
                    c?.tagIds
            ));

        GroupedDict<string, ConfigAccessor> _rarityIdToConfigsDict;

        /// <summary>
        /// Groups configs by their final rarity id; configs without one add no key.
        /// </summary>
        public GroupedDict<string, ConfigAccessor> rarityIdToConfigsDict =>
            _rarityIdToConfigsDict ?? (_rarityIdToConfigsDict = new GroupedDict<string, ConfigAccessor>(
                GetConfigs,
                    (c) =>
                    c?.finalRarityId == null ? null : new[] { c?.finalRarityId }
            ));

        GroupedDict<string, ConfigAccessor> _connectableFromDict;

        /// <summary>
        /// Keyed by each id a config allows connecting to, so looking up a target id gives the
        /// configs that may connect from it.
        /// </summary>
        public GroupedDict<string, ConfigAccessor> allowConnectFromConfigsDict => _connectableFromDict ??
            (_connectableFromDict = new GroupedDict<string, ConfigAccessor>(
                GetConfigs,
                    (c) => c?.allowConnectToIds
            ));

        GroupedDict<string, ConfigAccessor> _ingredientToRecipeDict;

        /// <summary>
        /// Keyed by each ingredient id of a recipe, so looking up an ingredient gives every recipe
        /// that uses it.
        /// </summary>
        public GroupedDict<string, ConfigAccessor> ingredientToRecipeDict => _ingredientToRecipeDict ?? (_ingredientToRecipeDict =
            new GroupedDict<string, ConfigAccessor>(
                GetConfigs,
                    (c) =>
                    c?.recipeIngredientIds
            ));

        Dictionary<int, ConfigAccessor[]> _unlockLevelToConfigsDict;

        /// <summary>
        /// Null accessors and levels of zero or less are dropped, then configs are grouped by
        /// level, e.g. levels 2, 0, 2, 5 give {2: [first, third], 5: [fourth]}.
        /// </summary>
        public Dictionary<int, ConfigAccessor[]> unlockLevelToConfigsDict => _unlockLevelToConfigsDict ?? (_unlockLevelToConfigsDict =
            GetConfigs().Where(x => x?.unlockLevel > 0)
                .GroupBy(x => x?.unlockLevel ?? 0)
                .OrderBy(x => x.Key)
                .ToDictionary(
                    x => x.Key,
                    x => x.ToArray()
                )
            );

        public ConfigAccessor[] difficulties
        {
            get
            {
                // The cache key is the property name, supplied by CallerMemberName.
                var cached = GetCache<ConfigAccessor[]>();
                if (cached == null)
                    cached = SetCache(GetConfig(ConfigIds.type_DifficultyItem).derivedConfigs
                        .Where(x => x?.wipGameContent == false)
                        .OrderBy(x => x.order)
                        .ToArray());
                return cached;
            }
        }

        public Dictionary<int, ConfigAccessor> characterOrderToConfig
        {
            get
            {
                var cached = GetCache<Dictionary<int, ConfigAccessor>>();
                // When the player character type is missing, the result is null, which GetCache
                // cannot tell apart from a miss, so the lookup is repeated on each access.
                if (cached == null)
                    cached = SetCache(GetConfig(ConfigIds.type_PlayerCharacter)?.derivedConfigs?.ToDictionarySafe(
                        x => x.order,
                        x => x,
                        true
                    ));
                return cached;
            }
        }

        /// <summary>
        /// Returns default both when the key is missing and when the stored value is of another
        /// type; callers treat null as a miss.
        /// </summary>
        public T GetCache<T>([CallerMemberName] string key = null)
        {
            if (cacheDict.TryGetValue(key, out var v) && v is T tv)
                return tv;

            return default;
        }

        /// <summary>
        /// Returns the value it stored so a getter can assign and return in one expression.
        /// </summary>
        public T SetCache<T>(T value, [CallerMemberName] string key = null)
        {
            cacheDict[key] = value;
            return value;
        }

        /// <summary>
        /// Per-property cache shared by GetCache and SetCache; Reload and SetConfig clear it.
        /// </summary>
        readonly Dictionary<object, object> cacheDict = new Dictionary<object, object>();
        Dictionary<string, ConfigAccessor> _configDict;
        [HideInInspector]
        public Dictionary<string, ConfigAccessor> configDict => _configDict ?? (_configDict = LoadConfigDict());

        [DebugInfo]
        public string debugFieldDictString => configDict?.Where(x => x.Value.IsType(ConfigIds.type_Skill))
                ?.Select(x => x.Value?.ToDebugString())
                .JoinStrings("\n\n");

        /// <summary>
        /// Static, so listeners are shared by all instances; fired at the end of each Reload.
        /// </summary>
        public static readonly AgsAction onReload = new AgsAction();
        [Button]
        public void Reload()
        {
            cacheDict.Clear();
            _fieldIdToDefaultValueDict = null;
            _derivedConfigsDict = null;
            _tagIdToConfigsDict = null;
            _rarityIdToConfigsDict = null;
            _connectableFromDict = null;
            _ingredientToRecipeDict = null;
            _unlockLevelToConfigsDict = null;
            _configDict = null;
            _configScripts = null;
            _characterStateIniters = null;
            _libEntries?.Foreach(x =>
            {
                try
                {
                    x?.Unload();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"LibEntry.Unload Error: {x}, {ex}");
                }
            });
            _libEntries = null;
            // Reading the property only forces the config dictionary to load again before
            // listeners are told about the reload.
            configDict?.ToString();
            onReload?.Invoke();
        }

        Dictionary<string, ConfigScript> _configScripts;

        public Dictionary<string, ConfigScript> configScripts =>
            _configScripts ?? (_configScripts = LoadConfigScripts());

        /// <summary>
        /// Reading libEntries creates and loads the entries if needed. An entry whose
        /// GetConfigScripts throws is logged and contributes nothing, and null scripts are skipped
        /// before they are stored by id.
        /// </summary>
        Dictionary<string, ConfigScript> LoadConfigScripts()
        {
            Dictionary<string, ConfigScript> configScriptDict = new Dictionary<string, ConfigScript>();
            libEntries?.SelectManyOrEmpty(x =>
                {
                    try
                    {
                        return x?.GetConfigScripts();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"LibEntry.GetConfigScripts Error: {x}, {ex}");
                    }

                    return null;
                }
            )?.Where(x => x != null)?.Foreach(
                c =>
                {
                    configScriptDict.Set(c.id, c);
                }
            );

            return configScriptDict;
        }

        List<LibEntry> _libEntries;

        public List<LibEntry> libEntries => _libEntries ?? (_libEntries = LoadLibEntries());

        /// <summary>
        /// Creates one instance of each concrete LibEntry subtype found by LibManager (Distinct
        /// drops repeated types), which needs a public parameterless constructor. It then appends
        /// the mod-loaded entries and calls Load on each one.
        /// </summary>
        List<LibEntry> LoadLibEntries()
        {
            var ret = LibManager.allTypes?.Values.EmptyIfNull()
                .Where(x => x.Is(typeof(LibEntry)) && !x.IsAbstract)
                .Distinct()
                .Select(x => (LibEntry)Activator.CreateInstance(x))
                .ToList();

            // When LibManager has no type table, the query yields null and only the mod entries
            // remain.
            ret = ret ?? new List<LibEntry>();

            var realEntries = Util.assetManager.LoadLibEntriesFromMods().ToList();
            ret.AddRange(realEntries);

            ret.Foreach(
                x =>
                {
                    try
                    {
                        // A failing Load is logged and the entry stays in the list.
                        x?.Load();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"LibEntry.Load Error: {x}, {ex}");
                    }
                }
            );
            return ret;
        }

        Dictionary<string, CharacterStateScript> _characterStateIniters;

        public Dictionary<string, CharacterStateScript> characterStateScripts =>
            _characterStateIniters ?? (_characterStateIniters = configScripts
                .Select(x => x.Value as CharacterStateScript)
                .Where(x => x != null)
                .ToDictionary(x => x.id, x => x)
            );

        public ConfigAccessor GetConfig(string id, bool logError = true)
        {
            ConfigAccessor config = null;
            // A null id skips the lookup and counts as not found.
            if (id != null)
            {
                bool isSucc = configDict?.TryGetValue(id, out config) == true;
            }
            // Pass logError false when a missing id is an expected case, to avoid the error log.
            if (logError && config == null)
                Debug.LogError("没有找到配置, id:{0}".L().TryFormat(id));

            return config;
        }

        /// <summary>
        /// Reading configDict here triggers the full load if it has not run yet.
        /// </summary>
        public IEnumerable<ConfigAccessor> GetConfigs()
        {
            return configDict?.Values;
        }

        Dictionary<string, ConfigAccessor> LoadConfigDict()
        {
            var allDatas = Util.assetManager.Config.GetAll();
            var dataDict = new Dictionary<string, ConfigData>();
            // Null records and records without an id are skipped. For a repeated id, the first
            // record is kept and the later one is dropped, with an error logged only in the
            // editor.
            allDatas.Foreach(c =>
            {
                if (c == null)
                    return;

                if (c.id.IsNullOrEmpty())
                {
                    return;
                }
                if (dataDict.TryGetValue(c.id, out var oldConfig))
                {
                    if (Application.isEditor)
                        Debug.LogError("重复的配置id: {0}, 旧的:{1}, 新的:{2}".L().TryFormat(c.id, oldConfig, c));
                    return;
                }
                dataDict[c.id] = c;
            });

            var res = dataDict?.ToDictionary(
                x => x.Key,
                x => new ConfigAccessor(x.Value)
            );

            var dict = res;

            // Maps each config's name to its accessor so references written as names can be found.
            var nameDict = dict?.ToDictionarySafe(
                x => x.Value?.name,
                x => x.Value,
                false
            );

            // Name references are resolved before autogeneration, so the generated clones copy
            // fields that already hold ids; the generated configs themselves are not passed
            // through TryResolveNameRef.
            res.Values.Foreach(
                x => TryResolveNameRef(dict, nameDict, x)
            );

            AutogenConfigDatas(dict, nameDict);

            return res;
        }

        public void SetConfigs(IReadOnlyCollection<ConfigData> datas)
        {
            datas.Foreach(
                x =>
                {
                    SetConfig(x);
                }
            );
        }

        /// <summary>
        /// Adds or replaces the entry by id and resets the derived tables. The data is wrapped as
        /// given, with no name-reference resolution, and script and library caches are kept.
        /// </summary>
        public ConfigAccessor SetConfig(ConfigData data)
        {
            var configAccessor = new ConfigAccessor(data);
            configDict[configAccessor.id] = configAccessor;
            cacheDict.Clear();
            _fieldIdToDefaultValueDict = null;
            _derivedConfigsDict = null;
            _tagIdToConfigsDict = null;
            _rarityIdToConfigsDict = null;
            _connectableFromDict = null;
            _ingredientToRecipeDict = null;
            _unlockLevelToConfigsDict = null;
            return configAccessor;
        }

        static ConfigAccessor GetOrFindConfig(
            Dictionary<string, ConfigAccessor> dict,
            Dictionary<string, ConfigAccessor> nameDict,
            string idOrName,
            bool logError = true,
            Func<string> getDebugInfo = null
        )
        {
            // The id is tried first, then the name; e.g. a value that is no id but is some
            // config's name returns that config.
            var referred = dict.TryGetValue(idOrName) ?? nameDict?.TryGetValue(idOrName);
            if (referred == null && logError)
            {
                Debug.LogError(
                    "不能通过id或名字找到配置'{0}', {1}"
                        .L().TryFormat(
                            idOrName,
                            getDebugInfo?.Invoke()
                        )
                    );
            }

            return referred;
        }

        /// <summary>
        /// '|' separates array items, and ':' splits one item into an id and its argument text, as
        /// in "a:1|b".
        /// </summary>
        public const char arrayStringSplitter = '|';
        public const char commandIdArgsSplitter = ':';

        /// <summary>
        /// Empty input is returned as is. A match gives the config's id, e.g. a config named Fire
        /// with id skill_fire turns "Fire" into "skill_fire"; with no match the error is logged and
        /// the input comes back unchanged.
        /// </summary>
        public static string ResolveNameRef(Dictionary<string, ConfigAccessor> dict, Dictionary<string, ConfigAccessor> nameDict, string idOrName, Func<string> getDebugInfo = null)
        {
            if (string.IsNullOrEmpty(idOrName))
                return idOrName;

            var referred = GetOrFindConfig(dict, nameDict, idOrName, true, getDebugInfo);

            if (referred != null)
                return referred.id;

            return idOrName;
        }

        public static void TryResolveNameRef(Dictionary<string, ConfigAccessor> dict, Dictionary<string, ConfigAccessor> nameDict, ConfigAccessor obj)
        {
            if (obj == null || obj.isNameRefResolved) return;

            // The flag is set before any recursion, so the parent walk cannot loop and repeated
            // calls do nothing.
            obj.isNameRefResolved = true;

            foreach (var field in (obj.configData?.GetValidFields()).EmptyIfNull())
            {
                Func<string> getFieldDebugInfo = () => "\n字段:'{0}'\n对象:'{1}'".L().TryFormat("[" + field.key + "]" + dict.TryGetValue(field.key)?.name, obj);

                // Field keys may be written as names, so each key is rewritten to the field
                // config's id before that config is looked up.
                obj.configData.SetFieldKey(field.key, ResolveNameRef(dict, nameDict, field.key, ()=>obj?.ToString()));

                var finalField = dict.TryGetValue(field.key);

                if (finalField == null)
                {
                    Debug.LogError("无法解决名字引用: 没有找到字段配置".L() + getFieldDebugInfo());
                    continue;
                }

                // The keys of the field definition's own fields are resolved too.
                foreach (var fieldOfField in (finalField.configData?.GetValidFields()).EmptyIfNull())
                {
                    finalField.configData.SetFieldKey(
                        fieldOfField.key,
                        ResolveNameRef(dict, nameDict, fieldOfField.key, getFieldDebugInfo)
                    );
                }

                // For object-id fields, each '|' item has its id part resolved while its ':'
                // arguments are kept, e.g. "Sword:2|Shield" becomes "item_sword:2|item_shield"
                // when those names map to those ids.
                if (finalField.fieldTypeIsObjId)
                    field.value = field.value?.Split(arrayStringSplitter).Select(x =>
                    {
                        var arr = x?.Split(commandIdArgsSplitter, 2);
                        var displayName = arr?.Elem(0);
                        var args = arr?.Elem(1);
                        displayName = displayName.IsNotNullOrEmpty() ? ResolveNameRef(dict, nameDict, displayName, getFieldDebugInfo) : displayName;
                        if (args.IsNotNullOrEmpty()) return $"{displayName}{commandIdArgsSplitter}{args}";
                        return displayName;
                    }).JoinStrings(arrayStringSplitter);
            }

            // inheritId is read after the keys are resolved, and the parent is resolved first
            // because its genericFieldArgs list the argument types used below.
            var inheritConfig = dict.TryGetValue(obj.inheritId);

            TryResolveNameRef(dict, nameDict, inheritConfig);

            var genericFieldArgTypes = inheritConfig?.GetFieldDataString(ConfigIds.field_genericFieldArgs);
            if (genericFieldArgTypes != null)
            {
                var argTypes = genericFieldArgTypes?.Split(arrayStringSplitter);
                var genericFieldArgs = obj.GetFieldData(ConfigIds.field_genericFieldArgs);

                var args = genericFieldArgs?.value?.Split(arrayStringSplitter);

                // Each position whose declared type is ObjId has its argument resolved to an id;
                // the literal "null" becomes null instead of being looked up.
                for (int i = 0; i < argTypes?.Length; i++)
                {
                    var argType = argTypes[i];
                    var argRaw = args?.Elem(i);

                    if (argType == "ObjId")
                    {
                        argRaw = argRaw == "null" ? null : ResolveNameRef(dict, nameDict, argRaw, ()=> "对象:'{0}'\n参数类型:'{1}'\n参数:'{2}'".L().TryFormat(obj, argTypes.JoinStrings(arrayStringSplitter), args.JoinStrings(arrayStringSplitter)));
                        args.TrySet(i, argRaw);
                    }

                }

                if (genericFieldArgs != null)
                    genericFieldArgs.value = args?.JoinStrings(arrayStringSplitter);
            }
        }

        /// <summary>
        /// Yields the config and then each parent, found by id or name. The walk stops when there
        /// is no inheritId, when a parent is not found, or when a config repeats; a repeat is
        /// logged as a cycle, e.g. A→B→A yields A and B.
        /// </summary>
        static IEnumerable<ConfigAccessor> GetInheritChain(Dictionary<string, ConfigAccessor> doc, Dictionary<string, ConfigAccessor> nameDict, ConfigAccessor config, HashSet<ConfigAccessor> dupChecker = null)
        {
            dupChecker = dupChecker ?? new HashSet<ConfigAccessor>();
            if (!dupChecker.Add(config))
            {
                Debug.LogError($"无法继承: 检测到继承循环: {config}");
            }
            else
            {
                yield return config;
                var inheritId = config.GetFieldDataString(ConfigIds.field_inheritId);
                if (inheritId == null)
                    yield break;
                var inheritConfig = GetOrFindConfig(doc, nameDict, inheritId, getDebugInfo: ()=>config?.ToString());
                if (inheritConfig == null)
                    yield break;
                foreach (var c in GetInheritChain(doc, nameDict, inheritConfig, dupChecker))
                    yield return c;
            }
        }

        /// <summary>
        /// For each config with an autogenNextPhaseItem list, every non-empty item makes a new
        /// phase config cloned from the previous step, plus a recipe that combines two of the
        /// previous step into it. Position sets the phase number, so "X||Y" makes phase_1 and
        /// phase_3, and phase_3 is cloned from phase_1.
        /// </summary>
        void AutogenConfigDatas(Dictionary<string, ConfigAccessor> dict, Dictionary<string, ConfigAccessor> nameDict)
        {
            var tmp = new List<ConfigAccessor>();

            // Overwrites the field if it exists; otherwise inserts it at the front of the field
            // list.
            void SetField(ConfigData cfg, string fieldIdOrName, string v)
            {
                var field = cfg.GetField(fieldIdOrName) ?? cfg.GetField(nameDict.TryGetValue(fieldIdOrName)?.name);
                if (field != null)
                    field.value = v;
                else
                    cfg.InsertField(0, fieldIdOrName, v);
            }

            foreach (var kv in dict.Values)
            {
                var fields = kv?.configData?.fields;
                for (int i = 0; i < (fields?.Count ?? 0); i++)
                {
                    var field = fields[i];
                    if (field.key == ConfigIds.field_autogenNextPhaseItem)
                    {
                        var arr = field.value?.Split(arrayStringSplitter);
                        if (arr.IsNotNullOrEmpty())
                        {
                            var prev = kv;
                            for (int j = 0; j < arr.Length; j++)
                            {
                                string sub = arr[j];
                                if (sub.IsNullOrEmpty())
                                    continue;
                                var newConfig = prev.configData.Clone();
                                var phase = j + 1;

                                var newName = $"phase_{phase}";
                                newConfig.id = kv.id + "_" + newName;
                                newConfig.name = sub;

                                // Model id and config id both get the same "_phase_n" suffix on
                                // the original's values.
                                SetField(newConfig, ConfigIds.field_modelId, kv.configData.GetFieldString(ConfigIds.field_modelId) + "_" + newName);
                                SetField(newConfig, ConfigIds.field_phase, phase.ToString());
                                // Read from the clone, so each step adds 2 to the previous one:
                                // base+2 for phase 1, base+4 for phase 2.
                                SetField(newConfig, ConfigIds.field_rarityIndex, (newConfig.GetFieldFloat(ConfigIds.field_rarityIndex) + 2).ToString());

                                newConfig.RemoveField(ConfigIds.field_story);
                                newConfig.RemoveField(ConfigIds.field_storyTeller);

                                var configAccessor = new ConfigAccessor(newConfig);
                                tmp.Add(configAccessor);

                                // The recipe inherits the Recipe type and is given the id
                                // "recipe_" plus the new config's id.
                                var recipe = new ConfigData();
                                recipe.id = "recipe_" + newConfig.id;
                                recipe.SetFieldString(ConfigIds.field_inheritId, ConfigIds.type_Recipe);
                                recipe.SetFieldString(ConfigIds.field_recipeResultId, newConfig.id);
                                recipe.SetFieldString(ConfigIds.field_recipeIngredientId0, prev.id);
                                recipe.SetFieldString(ConfigIds.field_recipeIngredientId1, prev.id);
                                tmp.Add(new ConfigAccessor(recipe));

                                prev = configAccessor;
                                continue;
                            }
                        }
                    }
                }
            }

            // Added only after the loop because a dictionary cannot change while it is enumerated;
            // an existing entry with the same id is overwritten, and the new configs are not added
            // to nameDict.
            tmp.Foreach(x => dict[x.id] = x);
        }
    }
}
