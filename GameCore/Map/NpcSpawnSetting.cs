/*
 * Data for placing an NPC: its id, a stage pool id, a position and an optional availability check.
 * The parameterised constructor leaves npcId unset, and checkAvailable defaults to null.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public class NpcSpawnSetting
    {
        public string npcId;
        public string stagePoolId;
        public Vector3 position;
        public Func<bool> checkAvailable;

        public NpcSpawnSetting()
        {
           
        }
        
        public NpcSpawnSetting(string stagePoolId, Vector3 position, Func<bool> checkAvailable = null)
        {
            this.stagePoolId = stagePoolId;
            this.position = position;
            this.checkAvailable = checkAvailable;
        }
    }   
}
