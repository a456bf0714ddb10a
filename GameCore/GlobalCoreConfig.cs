using UnityEngine;

namespace GameCore
{
    /// <summary>核心的全局设置 (Resources/GlobalCoreConfig), 没有该资源时用默认值</summary>
    public class GlobalCoreConfig : ScriptableObject
    {
        static GlobalCoreConfig _instance;
        public static GlobalCoreConfig Instance => _instance ? _instance : _instance = Resources.Load<GlobalCoreConfig>(nameof(GlobalCoreConfig)) ?? CreateInstance<GlobalCoreConfig>();

        public string textMeshProVersion = "1.1.0";
        public string textMeshProSpriteShader = "TextMeshPro/Sprite";
    }
}
