using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// MonoBehaviour component whose ExecuteAlways attribute lets it run in Edit Mode too.
    /// </summary>
    [ExecuteAlways]
    public class EditorAutoSetChildrenSortingOrderByPositionZ : MonoBehaviour
    {
    }
}
