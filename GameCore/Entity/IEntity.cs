using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 场景中的实体：位置和所在的层
    /// </summary>
    public interface IEntity
    {
        Vector3 position { get; }

        int layer { get; }

        bool IsLayerIn(int layerMask) => (layerMask & (1 << layer)) != 0;
    }
}
