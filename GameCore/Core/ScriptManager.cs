/*
 * Builds and caches lookup tables of config scripts by kind: NPC, field, item and game-mode
 * scripts are keyed by id, and scenario commands by id plus argument count. Each public property
 * builds its table from Util.configManager.configScripts on first access and keeps it until
 * ClearCaches nulls the backing field. Enabling the component hooks ClearCaches to
 * AssetManager.onBeforeReload, so the first access after a reload rebuilds from the new config.
 * Field scripts also get extra entries cloned from a parent script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using g = GameCore.GameData;

namespace GameCore {
    public class ScriptManager : Singleton<ScriptManager> {
        Dictionary<string, NpcScript> _npcScripts;
        Dictionary<string, FieldScript> _fieldScripts;
        Dictionary<string, ItemScript> _itemScripts;
        Dictionary<string, GameModeScript> _gameModeScripts;
        Dictionary<(string commandId, int argCount), ScenarioCommandScript> _scenarioCommandScripts;

        private void OnEnable() {
            // call this when start launching, clear cache to make sure reloading config scripts
            AssetManager.onBeforeReload.AddListener(ClearCaches);
        }

        private void OnDisable() {
        }

        /// <summary>
        /// Only the references are dropped, so a caller still holding an old dictionary keeps the
        /// stale contents, while the next property access builds a new one.
        /// </summary>
        public void ClearCaches() {
            _npcScripts = null;
            _fieldScripts = null;
            _itemScripts = null; ;
            _gameModeScripts = null;
            _scenarioCommandScripts = null;
        }

        public Dictionary<string, NpcScript> npcScripts => _npcScripts ?? (_npcScripts = CreateScriptDict<NpcScript>());

        public Dictionary<string, FieldScript> fieldScripts => _fieldScripts ?? (_fieldScripts = CreateFieldScripts());

        public Dictionary<string, ItemScript> itemScripts => _itemScripts ?? (_itemScripts = CreateScriptDict<ItemScript>());

        public Dictionary<string, GameModeScript> gameModeScripts => _gameModeScripts ?? (_gameModeScripts = CreateScriptDict<GameModeScript>());

        /// <summary>
        /// If ToDictionarySafe returns null, the table falls back to an empty dictionary, so this
        /// property never yields null.
        /// </summary>
        public Dictionary<(string commandId, int argCount), ScenarioCommandScript> scenarioCommandScripts => _scenarioCommandScripts ?? (_scenarioCommandScripts =
            Util.configManager.configScripts
                .Select(x => x.Value as ScenarioCommandScript).Where(x => x != null)
                .ToDictionarySafe(x => (x.id, x.argCount), x => x)
                    ?? new Dictionary<(string commandId, int argCount), ScenarioCommandScript>());

        /// <summary>
        /// The `as T` cast with the null filter keeps only scripts of exactly this kind, keyed by
        /// their id.
        /// </summary>
        static Dictionary<string, T> CreateScriptDict<T>() where T : ConfigScript =>
            Util.configManager.configScripts
                .Select(x => x.Value as T).Where(x => x != null)
                .ToDictionarySafe(x => x.id, x => x) ?? new();

        Dictionary<string, FieldScript> CreateFieldScripts() {
            // The base scripts must be in the dictionary before the autogen pass, because it looks
            // up parent scripts in this same dictionary.
            var ret = CreateScriptDict<FieldScript>();
            AutogenFieldScripts(ret);
            return ret;
        }

        /// <summary>
        /// For example, Field config "X" inherits from "Base", and "Base" has generic field args
        /// and a script, so "Base" is cloned and re-registered as "X". Its genericArgs come from
        /// X's string split on '|', so "a|b" gives ["a","b"].
        /// </summary>
        static void AutogenFieldScripts(Dictionary<string, FieldScript> fieldScripts) {
            Util.GetConfigs().Foreach(cfg => {
                if (cfg == null)
                    return;
                if (!cfg.IsType(ConfigIds.type_Field))
                    return;
                var inherit = cfg.inheritConfig;
                // The ?. check also skips configs with no inherited config.
                if (inherit?.GetFieldDataString(ConfigIds.field_genericFieldArgs) == null)
                    return;
                var baseScript = fieldScripts.TryGetValue(inherit.id);
                if (baseScript == null)
                    return;
                var newScript = baseScript.Clone();
                newScript.id = cfg.id;
                newScript.genericArgs = cfg.GetFieldString(ConfigIds.field_genericFieldArgs, null)?.Split('|');
                // The indexer overwrites any script already registered under this id.
                fieldScripts[cfg.id] = newScript;
            });
        }

    }
}
