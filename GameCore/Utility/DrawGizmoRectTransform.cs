/*
 * MonoBehaviour component whose ExecuteAlways attribute lets it run in Edit Mode too.
 */
using UnityEngine;

namespace GameCore
{
    [ExecuteAlways]
    public class DrawGizmoRectTransform : MonoBehaviour
    {
    }
}
