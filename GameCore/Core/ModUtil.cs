#if SteamMod
using Steamworks;
#endif
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameCore
{
    public static class ModUtil
    {
        public static List<string> enabledModIds
        {
            get
            {
                var setting = Util.appSettings;
                return setting.enabledModIds ??= new List<string>();
            }
        }
        
        public static List<string> orderedModIds
        {
            get
            {
                var setting = Util.appSettings;
                return setting.orderedModIds ??= new List<string>();
            }
        }
        
        public static ModInfo[] LoadModInfos()
        {
            if (Util.isDemoVersion)
                return new ModInfo[0];

            var modInfos1 = LoadSteamModInfos();
            var modInfos2 = LoadLocalModInfos();
            var modInfos = Util.TryConcatAll(modInfos1, modInfos2)?.ToArray();
            modInfos ??= new ModInfo[0];

            var allModIds = modInfos.Select(x => x.id).Where(x => x.IsNotNullOrEmpty()).Distinct().ToHashSet();

            enabledModIds.RemoveAll(x => !allModIds.Contains(x));
            orderedModIds.RemoveAll(x => !allModIds.Contains(x));
            foreach (var id in allModIds)
            {
                if (!orderedModIds.Contains(id))
                    orderedModIds.Add(id);
            }

            var orderIndex = orderedModIds
                .Select((id, i) => (id, i))
                .ToDictionary(x => x.id, x => x.i);

            return modInfos
                .OrderBy(x => x.id != null && orderIndex.TryGetValue(x.id, out int i) ? i : int.MaxValue)
                .ThenBy(x => x.id)
                .ToArray();
        }

        public static ModInfo[] LoadLocalModInfos()
        {
            if (!Directory.Exists(userModRootFolderPath))
                return null;
            
            var dirs = Directory.GetDirectories(userModRootFolderPath);
            return dirs?
                .Where(x => IsValidModId(Path.GetFileName(x)))?
                .Select(x => ModInfo.LoadOrNew(GetModInfoFilePath(x), false))?
                .Where(x => x != null)?
                .ToArray();
        }

        public static string modInfoFileName => "modinfo.json";

        public static string GetModInfoFilePath(string folderPath)
        {
            return folderPath + "/" + modInfoFileName;
        }

        public static string userModRootFolderPath => Application.persistentDataPath + "/" + userModRootFolderName;
        public static string userModRootFolderName => "UserMods";

        public static bool GetModEnabled(string modId)
        {
            return enabledModIds?.Contains(modId) ?? false;
        }

        public static bool IsValidModId(string id)
        {
            if (id == templateModId)
                return false;
            if (id?.StartsWith(".") == true)
                return false;
            return true;
        }

        public static string templateModId => "TemplateMod";

#region Steam Mods

        public static ModInfo[] LoadSteamModInfos()
        {
            if (!AgsSteamManager.inited)
                return null;
            return WorkshopUtil.GetSubscribedMods()
                .Select(x => x.folderPath)
                .Select(x => ModInfo.Load(GetModInfoFilePath(x), true))?
                .Where(x => x != null)?
                .ToArray();
        }

#endregion

#region Preload

        private static string preloadFolderName => "Preload";

        public static void PreloadMods()
        {
            // Preload
            foreach (var modInfo in LoadModInfos().EmptyIfNull())
            {
                var asses = LoadPreloadLibEntryAssembliesFromMod(modInfo);
                foreach (var ass in asses.EmptyIfNull())
                {
                    try
                    {
                        if (ass == null)
                            continue;
                        var type = ass?.GetTypes()?.FirstOrDefault(x => x.Is(typeof(PreloadLibEntry)) && !x.IsAbstract);
                        if (type == null)
                        {
                            Debug.LogError($"Could not found '{nameof(PreloadLibEntry)}' in '{ass}'");
                            continue;
                        }

                        var model = Activator.CreateInstance(type) as PreloadLibEntry;
                        if (model == null)
                            continue;
                        model.modInfo = modInfo;
                        model.Preload();
                        Debug.Log($"{nameof(PreloadLibEntry)} loaded: {modInfo.name}");
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"Failed to load {nameof(PreloadLibEntry)} in '{modInfo.name}', assembly:'{ass}'\n" + e);
                    }
                }
            }
        }

        public static IEnumerable<Assembly> LoadPreloadLibEntryAssembliesFromMod(ModInfo modInfo)
        {
            if (modInfo == null)
                yield break;
            if (!GetModEnabled(modInfo?.id))
                yield break;
            var path = modInfo.folderPath + "/" + preloadFolderName;
            if (!Directory.Exists(path))
                yield break;
            string[] dlls = Directory.GetFiles(path, "*.dll");
            foreach (string dll in dlls)
            {
                Assembly asm = null;
                try
                {
                    asm = Assembly.Load(File.ReadAllBytes(dll));
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"Failed to load {nameof(PreloadLibEntry)} dll in: {dll}\n{e}");
                }
                yield return asm;
            }
        }
#endregion
    }
}
