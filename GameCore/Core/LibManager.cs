using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// The lib entry types built into the game: those of the assemblies loaded from files (a mod's compiled
    /// assembly is loaded from bytes and comes in through AssetManager.LoadLibEntriesFromMods instead).
    /// </summary>
    public static class LibManager
    {
        static Dictionary<string, Type> _allTypes;

        public static Dictionary<string, Type> allTypes => _allTypes ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(x => !x.IsDynamic && x.Location.IsNotNullOrEmpty())
            .SelectMany(x =>
            {
                try
                {
                    return x.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null).ToArray();
                }
            })
            .Where(x => x.Is(typeof(LibEntry)) && !x.IsAbstract)
            .ToDictionary(x => x.FullName, x => x);
    }
}
