/*
 * Keeps a lazily created registry of FieldScript objects keyed by id, where Define builds and
 * registers each entry and rejects duplicate ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameCore;
using UnityEngine;

namespace GameContent
{
    public static partial class FieldScripts
    {
        private static Dictionary<string, FieldScript> _dict;
        public static Dictionary<string, FieldScript> dict => _dict ?? (_dict = new Dictionary<string, FieldScript>());

        /// <summary>
        /// Without an explicit fieldId, the compiler passes the calling member's name, so each
        /// caller registers under its own name.
        /// </summary>
        public static FieldScript Define(Type objectType, Action<InitFieldContext> init, [CallerMemberName] string fieldId = null)
        {
            // A duplicate id logs an error and returns null, leaving the first registration
            // unchanged.
            if (dict.ContainsKey(fieldId))
            {
                Debug.LogError("FieldScript already exists for " + fieldId + ".");
                return null;
            }
            var fieldScript = new FieldScript(fieldId);
            fieldScript.init = init;
            fieldScript.objectType = objectType;
            dict.Add(fieldId, fieldScript);
            return fieldScript;
        }
    }
}
