/*
 * Holds a config script whose optional init callback is run against a player character when Init
 * is called.
 */
using Cysharp.Text;
using System;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 成就脚本
    /// </summary>
    public class AchievementScript : ConfigScript
    {
        public Action<PlayerCharacter> init;

        public AchievementScript(string id) : base(id) { }

        public void Init(PlayerCharacter character)
        {
            init?.Invoke(character);
        }
    }
}
