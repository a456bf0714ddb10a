// Stand-in for Steamworks (Steamworks.NET): the local Steam's data, kept under Application.persistentDataPath/.steam/:
//   steam.json                   leaderboards, and per user (by Steam id) persona name, subscriptions, votes and achievements
//   workshop/<id>/item.json      a Workshop item (title, description, tags, owner, times, visibility, children)
//   workshop/<id>/content/       the item's content folder (a copy of the uploaded folder); subscribed items are installed here
//   workshop/<id>/preview.<ext>  the item's preview image
// The local user: GAME_STEAM_USER_ID / GAME_STEAM_USER_NAME, the app: GAME_STEAM_APP_ID (read each time; fixed defaults).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Steamworks
{
    internal static class SteamStore
    {
        internal static readonly object gate = new object();

        internal static string root => Path.Combine(Application.persistentDataPath, ".steam");
        static string dataFile => Path.Combine(root, "steam.json");
        static string workshopRoot => Path.Combine(root, "workshop");

        internal static ulong userId =>
            ulong.TryParse(Environment.GetEnvironmentVariable("GAME_STEAM_USER_ID"), out var id) && id != 0 ? id : 76561197960265729UL;
        internal static string userName =>
            Environment.GetEnvironmentVariable("GAME_STEAM_USER_NAME") is { Length: > 0 } name ? name : "Player";
        internal static uint appId =>
            uint.TryParse(Environment.GetEnvironmentVariable("GAME_STEAM_APP_ID"), out var id) ? id : 480;
        internal static uint now => (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        internal static T Read<T>(Func<SteamData, T> read)
        {
            lock (gate) return read(Load());
        }

        internal static T Change<T>(Func<SteamData, T> change)
        {
            lock (gate)
            {
                var data = Load();
                var result = change(data);
                Directory.CreateDirectory(root);
                File.WriteAllText(dataFile, JsonConvert.SerializeObject(data, Formatting.Indented));
                return result;
            }
        }

        static SteamData Load() =>
            File.Exists(dataFile) ? JsonConvert.DeserializeObject<SteamData>(File.ReadAllText(dataFile)) ?? new SteamData() : new SteamData();

        internal static string ItemFolder(ulong id) => Path.Combine(workshopRoot, id.ToString());
        internal static string ContentFolder(ulong id) => Path.Combine(ItemFolder(id), "content");

        internal static WorkshopItem LoadItem(ulong id)
        {
            var file = Path.Combine(ItemFolder(id), "item.json");
            lock (gate) return File.Exists(file) ? JsonConvert.DeserializeObject<WorkshopItem>(File.ReadAllText(file)) : null;
        }

        internal static void SaveItem(WorkshopItem item)
        {
            lock (gate)
            {
                Directory.CreateDirectory(ItemFolder(item.id));
                File.WriteAllText(Path.Combine(ItemFolder(item.id), "item.json"), JsonConvert.SerializeObject(item, Formatting.Indented));
            }
        }

        internal static List<WorkshopItem> AllItems()
        {
            if (!Directory.Exists(workshopRoot)) return new List<WorkshopItem>();
            return Directory.GetDirectories(workshopRoot)
                .Select(x => ulong.TryParse(Path.GetFileName(x), out var id) ? LoadItem(id) : null)
                .Where(x => x != null)
                .ToList();
        }

        internal static WorkshopItem CreateItem(uint appId)
        {
            lock (gate)
            {
                var item = new WorkshopItem
                {
                    id = AllItems().Select(x => x.id).DefaultIfEmpty(0UL).Max() + 1,
                    appId = appId,
                    owner = userId,
                    created = now,
                    updated = now,
                };
                SaveItem(item);
                return item;
            }
        }

        internal static bool IsInstalled(ulong id) =>
            Read(d => d.User().subscribed.Contains(id)) && Directory.Exists(ContentFolder(id));
    }

    internal class SteamData
    {
        public Dictionary<ulong, SteamUserData> users = new Dictionary<ulong, SteamUserData>();
        public List<SteamLeaderboardData> leaderboards = new List<SteamLeaderboardData>();

        // The local user's data, which keeps the user's persona name.
        public SteamUserData User()
        {
            var user = users.TryGetValue(SteamStore.userId, out var found) ? found : users[SteamStore.userId] = new SteamUserData();
            user.name = SteamStore.userName;
            return user;
        }
    }

    internal class SteamUserData
    {
        public string name;
        public List<ulong> subscribed = new List<ulong>();
        public Dictionary<ulong, bool> votes = new Dictionary<ulong, bool>();
        public List<string> achievements = new List<string>();
    }

    internal class SteamLeaderboardData
    {
        public ulong id;
        public string name;
        public ELeaderboardSortMethod sortMethod;
        public ELeaderboardDisplayType displayType;
        public List<SteamScoreData> entries = new List<SteamScoreData>();

        // Best first; equal scores keep the order they were set in.
        public List<SteamScoreData> Ranked() => sortMethod == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending
            ? entries.OrderBy(x => x.score).ToList()
            : entries.OrderByDescending(x => x.score).ToList();

        public int RankOf(ulong user) => Ranked().FindIndex(x => x.user == user) + 1;
    }

    internal class SteamScoreData
    {
        public ulong user;
        public int score;
        public int[] details = Array.Empty<int>();
        public ulong ugc;
    }

    internal class WorkshopItem
    {
        public ulong id;
        public uint appId;
        public ulong owner;
        public string title = "";
        public string description = "";
        public List<string> tags = new List<string>();
        public ERemoteStoragePublishedFileVisibility visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
        public uint created;
        public uint updated;
        public List<ulong> children = new List<ulong>();
        public string preview;
    }
}
