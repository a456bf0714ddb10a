using UnityEngine;

namespace GameCore
{
    public class GameTextAsset : ScriptableObject
    {
        public string text;
        public string extension;
    }
}
