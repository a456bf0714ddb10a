using System;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 角色状态脚本的一种
    /// </summary>
    public class CharacterStateScript : ConfigScript
    {
        /// <summary>
        /// 角色初始化函数
        /// </summary>
        public Action<Character, State> init;
        /// <summary>
        /// 是否AI状态
        /// </summary>
        public bool isAI;

        /// <summary>
        /// The id goes only to the base; init stays null and isAI false until assigned.
        /// </summary>
        public CharacterStateScript(string id) : base(id) { }
    }
}
