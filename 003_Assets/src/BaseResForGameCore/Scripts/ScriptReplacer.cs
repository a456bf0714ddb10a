using UnityEngine;
using AGS4;
using UnityEngine.UI;

namespace GameCore
{
    public class ScriptReplacer : AgsBehaviour
    {
    }
}
