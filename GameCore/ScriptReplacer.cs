/*
 * Declares an empty component that inherits all its behaviour from AgsBehaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class ScriptReplacer : AgsBehaviour
    {
    }
}
