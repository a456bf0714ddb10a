/*
 * Config script carrying NPC spawn settings and an Npc init callback.
 */
using System;
using UnityEngine;

namespace GameCore {
    public class NpcScript : ConfigScript {

        public NpcSpawnSetting[] spawnSettings;

        public Action<Npc> init;

        public NpcScript(string id) : base(id) {
        }
    }
}
