using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace GameCore
{
    /// <summary>
    /// JSON of the game's data classes: public fields and public auto-properties (computed properties are left out),
    /// dictionaries and sets included.
    /// </summary>
    public static class AgsJsonUtility
    {
        static readonly JsonSerializerSettings settings = new()
        {
            ContractResolver = new DataContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.Symbol,
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        class DataContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                foreach (var f in objectType.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                        members.Add(f);
                foreach (var p in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.GetIndexParameters().Length == 0 && p.GetMethod?.IsPublic == true && p.SetMethod?.IsPublic == true && IsAutoProperty(p))
                        members.Add(p);
                return members;
            }

            static bool IsAutoProperty(PropertyInfo p)
            {
                for (var t = p.DeclaringType; t != null; t = t.BaseType)
                    if (t.GetField($"<{p.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) != null)
                        return true;
                return false;
            }
        }
    }
}
