/*
 * Config script whose setupBattle callback prepares a Battle.
 */
using System;
using UnityEngine;

namespace GameCore {
    public class GameModeScript : ConfigScript {
        public Action<Battle> setupBattle;

        public GameModeScript(string id) : base(id) { }
    }
}
