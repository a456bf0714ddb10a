/*
 * Keeps a registry of runtime types and a lookup from configuration ids to entity types. On Awake
 * it fills the registry with every type from the assembly that defines Util; more can be added or
 * removed later. The config id map is built lazily on first access from a fixed table and cached
 * until ClearCaches discards it.
 */
using Cysharp.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class TypeManager : Singleton<TypeManager>
    {
        public HashSet<Type> types = new HashSet<Type>();


        Dictionary<string, Type> _configIdToType;


        void Awake()
        {
            // Clearing first makes a repeated Awake rebuild the set instead of mixing in stale
            // entries.
            types.Clear();

            var registerType = new Action<Type>(RegisterType);
            typeof(Util).Assembly.GetTypes().Foreach(registerType);
        }

        public void RegisterType(Type type)
        {
            types.Add(type);
        }

        public void UnregisterType(Type type)
        {
            types.Remove(type);
        }

        public Type FindTypeByName(string typeName)
        {
            // Matches either the short or the full name. HashSet order is not defined, so when two
            // types share a short name either one may be returned.
            foreach(var type in types)
            {
                if(type.Name == typeName || type.FullName == typeName)
                {
                    return type;
                }
            }
            return null;
        }

        public Type GetTypeByConfigId(string configId)
        {
            return configIdToType.TryGetValue(configId);
        }

        public void ClearCaches()
        {
            _configIdToType = null;
        }

        /// <summary>
        /// Built on first access and kept until ClearCaches; the ToDictionary copy means the cached
        /// map is a separate instance from the table that built it.
        /// </summary>
        public Dictionary<string, Type> configIdToType => _configIdToType ??= GetConfigIdToTypeDict()?.ToDictionary(x => x.Key, x => x.Value) ?? new();

        public static Dictionary<string, Type> GetConfigIdToTypeDict()
        {
            Dictionary<string, Type> dict = new();
            dict[ConfigIds.type_Entity] = typeof(Entity);
            dict[ConfigIds.type_Monster] = typeof(Monster);
            dict[ConfigIds.type_Boss] = typeof(Boss);
            dict[ConfigIds.type_Trap] = typeof(Trap);
            dict[ConfigIds.type_Servant] = typeof(Servant);
            dict[ConfigIds.type_EnvObject] = typeof(EnvObject);
            dict[ConfigIds.type_Character] = typeof(Character);
            dict[ConfigIds.type_Npc] = typeof(Npc);
            dict[ConfigIds.type_DroppedItem] = typeof(DroppedItem);
            dict[ConfigIds.type_PlayerCharacter] = typeof(PlayerCharacter);
            dict[ConfigIds.type_Weapon] = typeof(Weapon);
            // Every id in useBuffSystemTypeIds maps to Buff; an id equal to one of the fixed keys
            // above overwrites that entry, since later assignments win.
            ConfigAccessor.useBuffSystemTypeIds.Foreach(x => dict[x] = typeof(Buff));
            return dict;
        }
    }
}
