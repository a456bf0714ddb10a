using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 加载出的LDtk根物体，记下加载时生成的资源（精灵、瓦片）
    /// </summary>
    public class LdtkInfoComponent : MonoBehaviour
    {
        public List<UnityEngine.Object> assets;
    }

    /// <summary>
    /// 关卡的大小（单位）
    /// </summary>
    public class LdtkLevelInfoComponent : MonoBehaviour
    {
        public Vector2 size;
    }

    /// <summary>
    /// 图层中的实体
    /// </summary>
    public class LdtkLayerInfoComponent : MonoBehaviour
    {
        public List<LdtkEntityInfo> entities;
    }

    [Serializable]
    public class LdtkEntityInfo
    {
        public string id;
        public string[] tags;
        public Vector3 position;
    }
}
