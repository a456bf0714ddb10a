/*
 * Serializable save and settings records: AppData bundles long-lived progress with the state of
 * the current run, while AppSettingsData holds display, audio, control and mod preferences. Nested
 * records go from persistent player data through characters and difficulties down to per-run
 * characters, inventories, slots and items. Small helpers create missing dictionary entries on
 * demand, so lookups through them can add entries to the saved data.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace GameCore
{
	[System.Serializable]
	public class AppData
	{
		[ShowMembersInInspector]
		public PersistentGameData persistentGame = new();
		public GameData inningGame = new();
		public Dictionary<string, string> uiLastSelectionDict = new();
		public int version;
		public string initialAppVersion;
		public string feedbackText;
	}

	[System.Serializable]
	public class AppSettingsData
	{
		/// <summary>
		/// Static, so it is shared and not part of any instance's saved fields; the instance
		/// default is converted implicitly from Vector2Int to Vector2.
		/// </summary>
		public static Vector2Int defaultResolutionSize = new Vector2Int(1280, 800);
		public Vector2 resolutionSize = defaultResolutionSize;
		public int frameRate = 60;
		public float musicVolume = 1;
		public float soundVolume = 1;
		public bool fullscreen = true;
		public GraphicsQualityLevel graphicsQualityLevel = GraphicsQualityLevel.Middle;
		public float uiScaleLerp;
		public bool isVerticalSync;
		public bool autoAim = true;//自动瞄准
		public bool autoShoot;//自动射击
		public float damageTextAlpha = 1;//伤害文字
		public float playerProjectileAlpha = 1;//玩家子弹透明度
		public string keyBindingJson;
		public bool gamepadShake = true;

		/// <summary>
		/// Two independent lists, so a mod id may be ordered without being enabled.
		/// </summary>
		public List<string> enabledModIds = new();
		public List<string> orderedModIds = new();
	}

	[System.Serializable]
	public class PersistentPlayerCharacterData
	{
		public string id;
		public double exp;
		public int level;
		[ShowMembersInInspector]
		public TalentData talent = new TalentData();
		[ShowMembersInInspector]
		public Dictionary<string, DifficultyData> difficulties = new();
		/// <summary>
		/// Keyed by difficulty id. PersistentPlayerData has its own difficulties dictionary, so one
		/// id can have an entry at both the player and the character level.
		/// </summary>
		public DifficultyData GetOrAddDifficulty(string id)
		{
			return difficulties.GetOrSetNew(id);
		}
	}
	[System.Serializable]
	public class TalentData
	{
		public int talentPoint;
		public string typeId;
		public Dictionary<string, string> slotTypeIdToSelectedItemIdDict = new();
		public Dictionary<string, double> itemIdToLevelDict = new();
	}

	[System.Serializable]
	public class PersistentPlayerData
	{
		public float totalPlayedTime;
		[ShowMembersInInspector]
		public Dictionary<string, DifficultyData> difficulties = new();
		[ShowMembersInInspector]
		public Dictionary<string, PersistentPlayerCharacterData> characters = new();
		public Dictionary<string, double> itemAddCountDict = new();
		public Dictionary<string, double> itemIdToWinGameCount = new();
		public Dictionary<string, double> itemIdToFailGameCount = new();
		public HashSet<string> discoveredItemIds = new();
		public HashSet<string> unlockedItemIds = new();
		public Dictionary<string, double> persistentItemDict = new();

		public DifficultyData GetOrAddDifficulty(string id)
		{
			return difficulties.GetOrSetNew(id);
		}

		public PersistentPlayerCharacterData GetCharacter(string chaId)
		{
			// Returning early keeps a null id away from the dictionary, which does not accept null
			// keys.
			return chaId == null ? null : characters.TryGetValue(chaId);
		}

		public PersistentPlayerCharacterData GetOrAddCharacter(string chaId)
		{
			var cha = GetCharacter(chaId);
			if (cha == null)
				characters[chaId] = cha = new PersistentPlayerCharacterData();
			return cha;
		}
	}

	[System.Serializable]
	public class DifficultyData
	{
		/// <summary>
		/// int.MinValue sits below every other int, so any real week number compares greater than
		/// this initial value.
		/// </summary>
		public int lastSubmitLeaderboardWeek { get; set; } = int.MinValue;
		public Dictionary<string, double> persistentItemDict = new();
	}

	[System.Serializable]
	public class GameData
	{
		public PlayerData player;
		public int seed = 0;
		public float timeInBattle;
		public int failedCount;
		public GameMapData gameMap;
		public int endlessModeRepeatCount;
		public bool isUnnormalPlay;
	}

	[System.Serializable]
	public class PlayerData
	{
		public string selectedCharacterId;//某个难度下最后选择的角色
		[ShowMembersInInspector]
		public StringDoublePairData[] initialItems;
		public Dictionary<string, double> inningItemDict = new();
		[ShowMembersInInspector]
		public List<PlayerCharacterData> characters = new();
		public string difficultyId;
		//主要用于判定是否获得在这个角色购买了物品
		public string initialCharacterId;
		[ShowMembersInInspector]
		public RewardReceiverData rewardReceiver = new();

		public PlayerCharacterData GetCharacter(string chaId)
		{
			// A null list yields null, and with duplicate ids the first match wins. Plain string
			// equality means a null chaId matches a character whose id is null.
			return characters?.FirstOrDefault(x => x.id == chaId);
		}

		/// <summary>
		/// Recomputed by a linear search on every read, so renaming selectedCharacterId or a
		/// character's id changes the result at once.
		/// </summary>
		public PlayerCharacterData selectedCharacter => GetCharacter(selectedCharacterId);
	}

	[System.Serializable]
	public class StringDoublePairData
	{
		public string key;
		public double value;

		public StringDoublePairData(string key, double value)
		{
			this.key = key;
			this.value = value;
		}
	}

	[System.Serializable]
	public class PlayerCharacterData
	{
		public string id;
		public Vector3 position;
		public double hp;
		public double mp;
		public Vector3 selfItemCoord;//根据品质有概率摆放的位置
		public double addedExpInThisInning;
		/// <summary>
		/// Sentinels: int.MaxValue ranks below every real ranking, and -1 precedes any stage number
		/// from zero upward.
		/// </summary>
		public int leaderboardRanking = int.MaxValue;
		public int lastTakeDamageStageNumber = -1;
		[ShowMembersInInspector]
		public InventoryData inventory;
		public Dictionary<string, ShoppingData> shoppings = new();
		/// <summary>
		/// Unlike the other collections here, buffs and inventory start as null and must be
		/// assigned before use.
		/// </summary>
		public List<BuffData> buffs;
		/// <summary>
		/// Reading this property inserts a "main" entry into shoppings if there is none, so even a
		/// read changes the saved data.
		/// </summary>
		public ShoppingData shopping => GetOrCreateShoppingData("main");

		public ShoppingData GetOrCreateShoppingData(string id)
		{
			return shoppings.GetOrSetNew(id);
		}
	}
	[System.Serializable]
	public class ShoppingData
	{
		public int restockCount;
		public int lastRestockStageNumber = -1;
		public Dictionary<string, float> itemIdToBuyCountDict = new();
		public List<InventorySlotData> shopSlots = new();

		public void AddBuyCount(string id, int v)
		{
			if ((id == null))
				return;
			// A missing id starts from the lookup result: an existing 2 with v = 3 stores 5.0f.
			// Null ids are skipped because they cannot be dictionary keys.
			itemIdToBuyCountDict[id] = itemIdToBuyCountDict.TryGetValue(id) + v;
		}
	}
	[System.Serializable]
	public class RewardReceiverData
	{
		/// <summary>
		/// Not initialized, so it stays null until assigned.
		/// </summary>
		public Dictionary<int, int> itemStarToCountDict;
		public int lastStageNumber;
	}

	[System.Serializable]
	public class BuffData
	{
		public string id;
		public double count;
		public double elapsedTime;
	}
	[System.Serializable]
	public class InventoryData
	{
		[ShowMembersInInspector]
		public List<InventorySlotData> slots;
		public Dictionary<string, double> itemBuyCountDict = new();
		public Dictionary<string, double> itemSellCountDict = new();

	}

	[System.Serializable]
	public class InventorySlotData
	{
		public Vector3 coord;
		public ItemData item;
		public double itemCount;
		public ItemData selfItem;

		public override string ToString()
		{
			// Null-safe for an empty slot, since item?.id gives null before GetConfig runs.
			return $"({coord}){(item?.id).GetConfig()}x{itemCount}";
		}
	}
	[System.Serializable]
	public class ItemData
	{
		public string id;
		public int star;
		public float efficiency;
		public int connectionDirectionOffset;
		public List<ItemPortData> ports;
		public List<string> affixIds;

		public override string ToString()
		{
			// Each port's ToString output is joined with newlines, and null port entries pass
			// through as null.
			return $"{id.GetConfig()}; star:{star}; ports:{ports?.Select(x => x?.ToString()).JoinStrings("\n")}";
		}
	}

	[System.Serializable]
	public class ItemPortData
	{
		public Vector3 direction;
		public float efficiency;
		public override string ToString()
		{
			return $"direction:{direction}; efficiency:{efficiency}";
		}

		/// <summary>
		/// A shallow copy is fully independent here, because both fields are value types.
		/// </summary>
		public ItemPortData Clone() => (ItemPortData)MemberwiseClone();
	}
}
