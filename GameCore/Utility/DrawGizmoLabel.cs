/*
 * Declares a MonoBehaviour component in GameCore for attaching to GameObjects.
 */
using UnityEngine;

namespace GameCore
{
    public class DrawGizmoLabel : MonoBehaviour
    {
    }
}
