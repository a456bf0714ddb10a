using UnityEngine;

namespace GameCore
{
    public class LdtkLoaderSettings
    {
        /// <summary>
        /// 关卡在XZ平面上（Y朝上），瓦片图使用XZ朝向
        /// </summary>
        public bool swapYZ = true;
        public Material material;
        public float pixelsPerUnit = 32;
    }
}
