/*
 * Looks up unlock scripts by id and runs their check function on a config field value. The
 * id-to-script map is built lazily from the config manager's scripts, keeping only UnlockScript
 * instances. It is dropped on Awake and whenever the asset manager reloads, so the next lookup
 * rebuilds it.
 */
using Cysharp.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class UnlockManager : Singleton<UnlockManager>
    {
        static Dictionary<string, UnlockScript> _unlockScripts;

        void Awake()
        {
            Reload();
        }

        void OnEnable()
        {
            AssetManager.onReload.AddListener(Reload);
        }

        void OnDisable()
        {
            AssetManager.onReload.RemoveListener(Reload);
        }

        void Reload()
        {
            _unlockScripts = null;
        }

        /// <summary>
        /// When the config manager or its scripts are missing, an empty map is cached and not
        /// rebuilt until the next reload.
        /// </summary>
        static Dictionary<string, UnlockScript> unlockScripts => _unlockScripts ??= (Util.configManager?.configScripts?.Select(x => x.Value as UnlockScript).Where(x => x != null).ToDictionary(x => x.id, x => x)) ?? new();

        public bool CheckConditionField(string fieldId, ConfigFieldValue value)
        {
            if(unlockScripts != null && unlockScripts.TryGetValue(fieldId, out var unlockScript))
            {
                return unlockScript.check(value);
            }
            // An id with no unlock script gives false.
            return false;
        }
    }

    /// <summary>
    /// 解锁脚本
    /// </summary>
    public class UnlockScript : ConfigScript
    {
        public Func<ConfigFieldValue, bool> check;

        public UnlockScript(string id) : base(id) { }
    }
}
