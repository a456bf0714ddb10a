/*
 * Gathers the config scripts from seven registries into one array, and passes Load and Unload
 * straight through to the base class.
 */
using System.Linq;
using GameCore;

namespace GameContent
{
    public class MyModEntry : LibEntry
    {
        public override ConfigScript[] GetConfigScripts()
        {
            // The empty array seeds the Concat chain, so the result follows this registry order
            // and keeps any script that appears in more than one registry.
            return new ConfigScript[0]
                .Concat(FieldScripts.dict.Values)
                .Concat(UnlockScripts.dict.Values)
                .Concat(NpcScripts.dict.Values)
                .Concat(ItemScripts.dict.Values)
                .Concat(ScenarioCommandScripts.dict.Values)
                .Concat(CharacterStateScripts.dict.Values)
                .Concat(GameModeScripts.dict.Values)
                .ToArray();
        }

        public override void Load()
        {
            base.Load();
        }

        public override void Unload()
        {
            base.Unload();
        }
    }
}
