/*
 * Defines the app's version, channel and development stage as a component that is loaded lazily
 * from a Resources prefab. The version string feeds three derived values: a parsed Version, a
 * stage-tagged display string and an integer bundle code. The development stage also selects the
 * Steam app id.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public class AppConfig : TelvirixBehaviour
    {
        private static AppConfig _main;
        /// <summary>
        /// Loads on first access; while the cached reference tests false, such as when the prefab
        /// is missing, every access calls Load again.
        /// </summary>
        public static AppConfig main =>_main 
            ? _main
            : _main = Load();

        private static AppConfig Load()
        {
            return UnityEngine.Resources.Load<GameObject>("AppConfig")?.GetComponent<AppConfig>();
        }

        public string ToJson() => JsonUtility.ToJson(this, true);
        
        [Order(23)]
        public string versionCode;

        /// <summary>
        /// Non-release stages append the separator and the stage name, e.g. "1.2.3" in Demo gives
        /// "1.2.3#Demo".
        /// </summary>
        [Order(21)]
        public string fullVersionCode =>
            developmentStage == DevelopmentStage.Release
                ? versionCode
                : $"{versionCode}{versionVariantSp}{developmentStage}";


        [Order(22)]
        public Version version
        {
            // Unparsable text yields null, which makes bundleCode 0.
            get => Version.TryParse(versionCode, out var v) ? v : null;
            set => versionCode = value.ToString();
        }

        [Order(24)]
        public int bundleCode => ToBundleVersionCode(version);

        [Order(25)]
        public AppChannelType appChannelType;
        
        [Order(26)]
        public DevelopmentStage developmentStage;
        
        public const char versionVariantSp = '#';
        
        [HideInInspector]
        public uint steamFullVersionAppId => 0;
        [HideInInspector]
        public uint steamDemoVersionAppId => 0;
        [HideInInspector]
        public uint steamPlaytestVersionAppId => 0;

        [Order(32)]
        public uint steamAppId =>
            developmentStage switch
            {
                DevelopmentStage.Demo => steamDemoVersionAppId,
                DevelopmentStage.Playtest => steamPlaytestVersionAppId,
                _ => steamFullVersionAppId
            };

        public void SetDevelopmentStage(DevelopmentStage stage)
        {
            developmentStage = stage;
        }
        
        /// <summary>
        /// 主版本号*10000 + 次版本号*100 + 修订号
        /// </summary>
        private static int ToBundleVersionCode(Version v)
        {
            if (v == null)
                return 0;
                
            // E.g. 1.2.3 gives 10000 + 200 + 3 = 10203.
            return v.Major * 10000 + v.Minor * 100 + v.Build;
        }
    }
}
