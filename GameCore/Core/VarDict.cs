using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// The vars of an entity (or of a delta to restore), by id.
    /// </summary>
    public class VarDict
    {
        readonly Dictionary<string, VarBase> dict = new();

        public event Action<string, VarBase> onCreateVar;

        // copies: a var's listeners may create vars while the caller goes through them
        public KeyValuePair<string, VarBase>[] GetAll() => dict.ToArray();

        public VarBase GetVar(string id) => id != null && dict.TryGetValue(id, out var v) ? v : null;

        public Var<T> GetVar<T>(string id) => GetVar(id) as Var<T>;

        public bool TryGetVar<T>(string id, out Var<T> r) => (r = GetVar<T>(id)) != null;

        public Var<T> CreateVar<T>(string id, T initialValue)
        {
            var v = new Var<T>(initialValue);
            dict[id] = v;
            onCreateVar?.Invoke(id, v);
            return v;
        }

        public Var<T> GetOrCreateVar<T>(string id, T initialValue) => GetVar<T>(id) ?? CreateVar(id, initialValue);

        public void SetValue<T>(string id, T value) => GetOrCreateVar(id, value).value = value;

        public void SetValuesToInitial()
        {
            foreach (var v in dict.Values.ToArray())
                v.SetToInitial();
        }

        public void ClearEvents()
        {
            foreach (var v in dict.Values)
                v.ClearEvents();
        }

        public void Clear() => dict.Clear();
    }
}
