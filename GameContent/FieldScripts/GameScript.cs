using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameContent
{
    using GameCore;

    /// <summary>
    /// A script that registers its listeners (by config id) when FieldScripts is loaded.
    /// </summary>
    [Serializable]
    public abstract class GameScript<TId> where TId : GameId, new()
    {
        protected TId config = new TId();

        protected GameScriptContext g => GameScriptContext.main;

        public virtual void Register()
        {
        }
    }

    /// <summary>
    /// What a GameScript reaches: the field scripts registry, the frame loop and the world.
    /// </summary>
    public class GameScriptContext
    {
        public static readonly GameScriptContext main = new GameScriptContext();

        public GameWorld world => GameWorld.main;

        /// <summary>
        /// Adds the listener to the init of the field script with this id (defined for Character if missing).
        /// </summary>
        public void RegisterListener(string fieldId, Action<InitFieldContext> listener)
        {
            (FieldScripts.dict.TryGetValue(fieldId, out var script) ? script : FieldScripts.Define(typeof(Character), null, fieldId)).init += listener;
        }

        public void WaitForFrames(int frames, Action action)
        {
            Util.game?.StartWaitForFrames(frames, action);
        }
    }

    /// <summary>
    /// The id of a config that a GameScript is bound to; empty for a script bound by its name.
    /// </summary>
    [Serializable]
    public class GameId
    {
        public string id;

        public string GetIdOrName(string name) => string.IsNullOrEmpty(id) ? name : id;
    }

    [Serializable]
    public class GameId<T> : GameId
    {
    }

    public class ItemFieldScriptConfig
    {
    }

    /// <summary>
    /// The config of an item that is a light.
    /// </summary>
    public class LightConfig : ConfigAccessor
    {
        public LightConfig(ConfigData configData) : base(configData)
        {
        }
    }

    public static class SetCharacterRelevantUpdateOptions
    {
        /// <summary>
        /// Makes the character update each frame (pickups and intervals a script listens to run there).
        /// </summary>
        public static void StartIfNeed(Character character)
        {
            if (character != null)
                character.enableUpdate = true;
        }
    }

    public static partial class FieldScripts
    {
        static readonly bool gameScriptsRegistered = RegisterGameScripts();

        // every nested GameScript registers its listeners before the Define list of the static constructor runs
        static bool RegisterGameScripts()
        {
            foreach (var type in typeof(FieldScripts).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                         .Where(x => !x.IsAbstract && typeof(GameScript<GameId<ItemFieldScriptConfig>>).IsAssignableFrom(x)))
                ((GameScript<GameId<ItemFieldScriptConfig>>)Activator.CreateInstance(type, true)).Register();
            return true;
        }
    }
}
