using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    [Serializable]
    public class SpriteAnimationFrame
    {
        public Sprite sprite;

        // seconds
        public float duration;

        public List<Command> commands;
    }
}
