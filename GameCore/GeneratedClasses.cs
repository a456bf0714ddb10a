/*
 * Map nodes roll their rewards on first read and keep them, and this code also turns config text
 * into typed values. Reward candidates are built once from configs and cached in the asset
 * manager. Random rewards pick one candidate by weight, lowered by how much the map has already
 * shown that item. Fixed rewards take every eligible fixed candidate, and each pick is recorded on
 * the map. ConfigFieldValue parses text into number, percent, string or list, and
 * ConfigFieldValueUtil writes such values into VarDict, Var and EquippedFieldValue, checking list
 * first, then string kinds, then number kinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace GameCore;

[Serializable]
public class GameMapNodeData
{
	/// <summary>
	/// One reward candidate. Candidates built from formula entries keep the defaults: weight 1,
	/// stage range 0 to Int32.MaxValue and interval 0, and they get their count from getCount
	/// instead of 1.
	/// </summary>
	private class RewardSetting
	{
		public ConfigAccessor itemConfig;
		public float randomWeight = 1;
		public int minStageNumber;
		public int maxStageNumber = Int32.MaxValue;
		public int intervalStageCount;
		public bool isFixedAppearingReward;
		public delegate double GetCountDelegate(GameMapNodeData node);
		public GetCountDelegate getCount;
	}

	/// <summary>
	/// Must be set before any reward property is read, because rolling uses map.random and the
	/// map's appear tracking.
	/// </summary>
	public GameMapData map { get; internal set; }
	public List<string> nextNodeInstanceIds = [];
	public string instanceId;
	public string configId;
	public int stageNumber;
	public UnityEngine.Vector2 uiCoord;
	public int siblingIndex;
	/// <summary>
	/// Stays null until randomRewardsOrCreate is first read; after that the rolled list is reused,
	/// so a node rolls only once.
	/// </summary>
	public List<GameMapNodeRewardData> randomRewards;
	public List<GameMapNodeRewardData> fixedRewards;

	public IEnumerable<Sprite> GetSmallIcons(bool isDebug = false)
	{
		// Random rewards are always shown, but fixed rewards only in debug. Reading them rolls and
		// records rewards on the map if that has not happened yet, and an unknown item gives a
		// null sprite.
		return Util.TryConcatAll(randomRewardsOrCreate, isDebug ? fixedRewardsOrCreate : null).EmptyIfNull().Select(x => Util.GetConfig(x.itemId, false)?.iconOrModelSprite);
	}

	/// <summary>
	/// Built once per cache lifetime from every config flagged as a map-node reward, and copies its
	/// stage window, interval and weight.
	/// </summary>
	static List<RewardSetting> nodeRewards => Util.assetManager.GetOrSetCache(
		"GameMapNodeDatanodeRewards",
		() => Util.GetConfigs().Where(x => x.isGameMapNodeReward).Select(x => new RewardSetting
		{
			itemConfig = x,
			randomWeight = x.randomWeight,
			minStageNumber = x.appearInStageNumber,
			maxStageNumber = x.maxAppearInStageNumber,
			intervalStageCount = x.intervalStageNumber,
			isFixedAppearingReward = x.isFixedAppearingReward,
		}).ToList());
	/// <summary>
	/// Non-fixed config rewards plus one candidate per formula entry; a formula candidate's count
	/// is worked out from the node's stage number and its boss and elite flags.
	/// </summary>
	static List<RewardSetting> randomRewardSettings => Util.assetManager.GetOrSetCache(
		"GameMapNodeDatarandomRewardSettings",
		() => nodeRewards.Where(x => !x.isFixedAppearingReward).Concat(
			GameFormulas.stageRewardItemCountFuncDict.Select(x => new RewardSetting { itemConfig = Util.GetConfig(x.Key), getCount = node => x.Value(node.stageNumber, node.isBossStage, node.isEliteStage)}))
	.ToList());
	static List<RewardSetting> fixedRewardSettings => Util.assetManager.GetOrSetCache(
		"GameMapNodeDatafixedRewardSettings",
		() => nodeRewards.Where(x => x.isFixedAppearingReward).ToList());

	/// <summary>
	/// Exactly one candidate is picked, with weight randomWeight × (1 − map appear weight); for
	/// example, weight 2 with appear weight 0.25 gives 1.5. The count comes from getCount or
	/// defaults to 1, and the pick is then reported to map.Appear for this stage.
	/// </summary>
	public List<GameMapNodeRewardData> randomRewardsOrCreate => randomRewards ??= randomRewardSettings.Where(x => CanAppear(x, checkRandomWeight: true)).GetRandomElementsByWeight(
			x => x.randomWeight * (1 - map.GetAppearWeight(x.itemConfig?.id))
			, map.random, 1).Select(x => new GameMapNodeRewardData(x.itemConfig?.id, x.getCount?.Invoke(this) ?? 1))
		.ToList().With(list => list.Foreach(x => map.Appear(stageNumber, x.itemId)));
	/// <summary>
	/// Every eligible fixed candidate is taken with count 1 and no randomness, and each one is also
	/// recorded on the map.
	/// </summary>
	public List<GameMapNodeRewardData> fixedRewardsOrCreate => fixedRewards ??= fixedRewardSettings.Where(x => CanAppear(x, checkRandomWeight: false))
		.Select(x => new GameMapNodeRewardData(x.itemConfig?.id, 1))
		.ToList().With(list => list.Foreach(x => map.Appear(stageNumber, x.itemId)));

	/// <summary>
	/// A candidate passes only if the map's interval check allows it, its config exists and accepts
	/// this stage and node, and the node is a battle, item-box or scenario stage. A node of none of
	/// these types gets no rewards.
	/// </summary>
	bool CanAppear(RewardSetting x, bool checkRandomWeight)
	{
		return map.CheckAppearInterval(x.itemConfig?.id, x.intervalStageCount, stageNumber) && (x.itemConfig?.CanAppearInPool(stageNumber, config, checkRandomWeight) ?? false)
			&& (isBattleStage || isItemBoxStage || isScenarioStage);
	}

	/// <summary>
	/// Looked up again on every access, and each stage-type flag below calls it once.
	/// </summary>
	public ConfigAccessor config => Util.GetConfig(configId);
	public bool isBattleStage => config.IsType(ConfigIds.type_BattleStage);
	public bool isItemBoxStage => config.IsType(ConfigIds.type_ItemBoxStage);
	public bool isMobStage => config.IsType(ConfigIds.type_MobStage);
	public bool isBossStage => config.IsType(ConfigIds.type_BossStage);
	public bool isEliteStage => config.IsType(ConfigIds.type_EliteStage);
	public bool isScenarioStage => config.IsType(ConfigIds.type_ScenarioStage);

	/// <summary>
	/// Rolls any rewards not yet created and makes a new Item per entry, each paired with its
	/// count.
	/// </summary>
	public List<(Item item, double count)> CreateRewardItems()
	{
		return Util.TryConcatAll(randomRewardsOrCreate, fixedRewardsOrCreate).Select(x => (Item.Create(x.itemId), x.count)).ToList();
	}

	/// <summary>
	/// Reading the reward lists here rolls and records rewards if they do not exist yet, so logging
	/// a node changes map state.
	/// </summary>
	public override string ToString()
	{
		return
@$"configId:{configId}
stage:{stageNumber}
instanceId:{instanceId}
randomRewards:[{randomRewardsOrCreate?.Select(x => $"{x.itemId}:{x.count}").JoinStrings(",")}]
fixedRewards:[{fixedRewardsOrCreate?.Select(x => $"{x.itemId}:{x.count}").JoinStrings(",")}]
coord:{uiCoord}
nextNodeInstanceIds:[{nextNodeInstanceIds.JoinStrings(",")}]";
	}
}
public class GameMapNodeRewardData
{
	public string itemId;
	public double count;

	public GameMapNodeRewardData(string itemId, double count)
	{
		this.itemId = itemId;
		this.count = count;
	}
}
/// <summary>
/// 可赋值给ConfigAccessor.value或ConfigAccessor.valueForClient
/// </summary>
public struct ConfigFieldValue
{
	/// <summary>
	/// Only positive numbers are true, so −1 reads as false.
	/// </summary>
	public bool boolValue { get => numberValue > 0; set => numberValue = value ? 1 : 0; }
	/// <summary>
	/// The cast truncates toward zero: 2.9 gives 2 and −2.9 gives −2.
	/// </summary>
	public int intValue { get => (int)numberValue;  set => numberValue = value; }

	public ConfigFieldValueType type;
	public GroupedStringList groupedStringListValue;
	public string stringValue;
	public double numberValue;
	public bool isPercent;
	public bool isList;
	public OrderedDictionary<string, ConfigFieldValue> children;

	public override string ToString()
	{
		// List values print their grouped list. Other values print by type, and a type outside
		// these cases throws.
		return isList ? 
			groupedStringListValue?.ToString() : 
			type switch
		{
			ConfigFieldValueType.String => stringValue, 
			ConfigFieldValueType.Number => isPercent ? $"{numberValue}%" : numberValue.ToString(),
			ConfigFieldValueType.Bool => boolValue.ToString(),
			ConfigFieldValueType.AssetId => stringValue,
			ConfigFieldValueType.ObjId => stringValue,
			_ => throw new ArgumentOutOfRangeException()
		};
	}

	/// <summary>
	/// The struct copy shares reference fields, so the list and the children dictionary are copied
	/// one level deep; the children's own nested lists stay shared.
	/// </summary>
	public ConfigFieldValue Clone()
	{
		var cloneInstance = this;
		cloneInstance.groupedStringListValue = cloneInstance.groupedStringListValue?.Clone();
		cloneInstance.children = cloneInstance.children?.ToOrderedDictionary(x => x.Key, x => x.Value);
		return cloneInstance;
	}

	/// <summary>
	/// "50%" gives isPercent true, number 50 and type Number, while stringValue keeps "50%".
	/// "1,000" parses as 1000 under invariant culture with NumberStyles.Any. Null or non-numeric
	/// text stays String.
	/// </summary>
	public ConfigFieldValue(string v)
	{
		children = null;
		type = ConfigFieldValueType.String;
		stringValue = v;
		groupedStringListValue = null;
		numberValue = 0;
		isPercent = false;
		isList = false;
		if (v?.EndsWith('%') ?? false)
		{
			isPercent = true;
			v = v.Substring(0, v.Length - 1);
		}
		if (Double.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out var _numberValue))
		{
			type = ConfigFieldValueType.Number;
			this.numberValue = _numberValue;
		}
	}
	public static ConfigFieldValue CreateForField(string fieldId, string v)
	{
		return CreateForField(Util.GetConfig(fieldId), v);
	}
	/// <summary>
	/// The field config's type replaces the parsed type, so a Number field with unparsable text
	/// keeps numberValue 0. With no field config the type is String, and a list field splits on
	/// '|', where empty or null text gives an empty list.
	/// </summary>
	public static ConfigFieldValue CreateForField(ConfigAccessor fieldConfig, string v)
	{
		var configFieldValue = new ConfigFieldValue(v);
		configFieldValue.type = fieldConfig?.fieldType ?? ConfigFieldValueType.String;
		if (fieldConfig?.fieldTypeIsList ?? false)
		{
			configFieldValue.isList = true;
			configFieldValue.groupedStringListValue = v.IsNullOrEmpty() ? new GroupedStringList() : new GroupedStringList(v?.Split('|'));
		}
		return configFieldValue;
	}
	public static implicit operator GroupedStringList(ConfigFieldValue v) => v.groupedStringListValue;
	public static implicit operator string(ConfigFieldValue v) => v.stringValue;
	public static implicit operator double(ConfigFieldValue v) => v.numberValue;
	public static implicit operator float(ConfigFieldValue v) => (float)v.numberValue;
	public static implicit operator bool(ConfigFieldValue v) => v.boolValue;
	public static implicit operator int(ConfigFieldValue v) => v.intValue;
	/// <summary>
	/// Built without parsing, so numberValue is 0.
	/// </summary>
	public static implicit operator ConfigFieldValue(GroupedStringList v) => new ConfigFieldValue { isList = true, type = ConfigFieldValueType.String, groupedStringListValue = v };
	/// <summary>
	/// Unlike the string constructor, this skips parsing: "5" stays String with numberValue 0.
	/// </summary>
	public static implicit operator ConfigFieldValue(string v) => new ConfigFieldValue { type = ConfigFieldValueType.String, stringValue = v };
}
public static class ConfigFieldValueUtil
{
	/// <summary>
	/// A list value takes the first branch whatever its type. Bool goes through the number branch
	/// and is stored as 0 or 1.
	/// </summary>
	public static bool SetValueFromConfigFieldValue(this VarDict varDict, string fieldId, ConfigFieldValue value)
	{
		if (value.IsTypeStringList())
		{
			varDict.GetOrCreateVar(fieldId, (GroupedStringList)null).value = value.groupedStringListValue;
			return true;
		}
		else if (value.IsTypeString())
		{
			varDict.GetOrCreateVar(fieldId, (string)null).value = value.stringValue;
			return true;
		}
		else if (value.IsTypeNumber())
		{
			varDict.GetOrCreateVar(fieldId, 0d).value = value.numberValue;
			return true;
		}
		return false;
	}
	/// <summary>
	/// 直接赋值给VarBase.value，如果varDict是Apply前的改造使用数据是，要用这个方法
	/// </summary>
	public static bool SetValueAndInitialValueFromConfigFieldValue(this VarBase va, ConfigFieldValue value)
	{
		// Each check falls through to the next when the Var's generic type doesn't match, so it
		// returns false rather than converting.
		if (value.IsTypeStringList())
		{
			if (va is Var<GroupedStringList> var)
			{
				var.value = var.initialValue = value.groupedStringListValue;
				return true;
			}
		}
		if (value.IsTypeString())
		{
			if (va is Var<string> var)
			{
				var.value = var.initialValue = value.stringValue;
				return true;
			}
		}
		if (value.IsTypeNumber())
		{
			if (va is Var<double> var)
			{
				var.value = var.initialValue = value.numberValue;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 如果type是字符串或列表，适用于改造装备和使用物品时的属性装备
	/// 使用var.SetValue，需要重新Apply
	/// </summary>
	public static bool EquipFromConfigFieldValue(this VarDict varDict, string fieldId, ConfigFieldValue value, double count, VarDict deltaDictForRestore, double? rootValueNumber = default)
	{
		if (value.IsTypeStringList())
		{
			var va = varDict.GetOrCreateVar(fieldId, (GroupedStringList)null);
			var appendList = GroupedStringList.Multiply(value.groupedStringListValue, count);
			va.SetValue(GroupedStringList.ConcatElements(va.value, appendList));
			deltaDictForRestore?.SetValue(fieldId, appendList);
			return true;
		}
		else if (value.IsTypeString())
		{
			varDict.GetOrCreateVar(fieldId, (string)null).SetValue(value);
			deltaDictForRestore?.SetValue(fieldId, value.stringValue);
			return true;
		}
		else if (value.IsTypeNumber())
		{
			var v = varDict.GetOrCreateVar(fieldId, 0d);
			// A percent is taken of rootValueNumber, or of the current value when none is given:
			// with current 200, "10%" and count 2, add = 200 × 10 × 0.01 × 2 = 40.
			var add = value.isPercent ? (rootValueNumber ?? v.value) * value.numberValue * 0.01 : value.numberValue;
			add *= count;
			var oldValue = v.value;
			v.SetValue(v.value + add);
			// The restore delta stores the change measured after SetValue, not the requested add.
			var addActual = v.value - oldValue;
			deltaDictForRestore?.SetValue(fieldId, addActual);
			return true;
		}
		return false;
	}
	/// <summary>
	/// 如果type是字符串或列表，适用于扫描时的属性装备
	/// 使用EquippedFieldValue，不需要重新Apply
	/// </summary>
	public static bool EquipFromConfigFieldValue(this EquippedFieldValue equippedFieldValue, ConfigFieldValue value)
	{
		if (value.IsTypeStringList())
		{
			equippedFieldValue.groupedStringListValue = GroupedStringList.ConcatElements(equippedFieldValue.groupedStringListValue, value.groupedStringListValue);
			return true;
		}
		else if (value.IsTypeString())
		{
			equippedFieldValue.stringValue = value;
			return true;
		}
		else if (value.IsTypeNumber())
		{
			if (value.isPercent) Plus(ref equippedFieldValue.percentNumberValue, value);
			else Plus(ref equippedFieldValue.numberValue, value);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Starts from an empty value, so the result holds only this one field value.
	/// </summary>
	public static EquippedFieldValue ToEquippedFieldValue(this ConfigFieldValue fv, bool allowUIPlusChar = false)
	{
		var v = new EquippedFieldValue();
		v.EquipFromConfigFieldValue(fv);
		v.allowUIPlusChar = allowUIPlusChar;
		return v;
	}
	#region Debug
	/// <summary>
	/// An ObjId shows its colored config, or nothing when no config is found. Each list entry shows
	/// its colored config or raw key, followed by its count.
	/// </summary>
	public static string ToDebugString(this ConfigFieldValue fv)
	{
		var s = $"({fv.type})".AddRichTagColorGrey();
		return s + (!fv.isList ?
			(fv.type != ConfigFieldValueType.ObjId ?
				fv.ToString() :
				Util.GetConfig(fv.stringValue, false)?.ToStringColored()) :
			fv.groupedStringListValue?.Select(x => $"{Util.GetConfig(x.key, false)?.ToStringColored() ?? x.key}:{x.count}").JoinStrings("|"));
	}

	public static string ToDebugString(this VarDict varDict)
	{
		return varDict.GetAll().Select(x => (Util.GetConfig(x.Key, false)?.ToStringColored() ?? x.Key) + ": " + ToConfigFieldValue(x.Value).ToDebugString()).JoinStrings("\n");
	}


	/// <summary>
	/// Unmatched var types fall back to their value's text through the implicit string conversion,
	/// and a null var gives a null string.
	/// </summary>
	internal static ConfigFieldValue ToConfigFieldValue(VarBase va)
	{
		return va switch
		{
			Var<GroupedStringList> va2 => new ConfigFieldValue { isList = true, groupedStringListValue = va2.value },
			Var<string> va2 => new ConfigFieldValue { type = ConfigFieldValueType.String, stringValue = va2.value },
			Var<double> va2 => new ConfigFieldValue { type = ConfigFieldValueType.Number, numberValue = va2.value },
			_ => va?.GetValue()?.ToString()
		};
	}
	#endregion
	/// <summary>
	/// 判断List类型
	/// 该ConfigFieldValue的类型如果是列表则必会字符串
	/// </summary>
	public static bool IsTypeStringList(this ConfigFieldValue value)
	{
		return value.isList;
	}
	/// <summary>
	/// 判断字符串类型
	/// 该ConfigFieldValue的类型如果是字符串则通常会String, AssetId, ObjId
	/// </summary>
	public static bool IsTypeString(this ConfigFieldValue value)
	{
		return (value.type == ConfigFieldValueType.String) || (value.type == ConfigFieldValueType.AssetId) || (value.type == ConfigFieldValueType.ObjId);
	}
	/// <summary>
	/// 判断数字类型
	/// 该ConfigFieldValue的类型如果是数字则通常会Number, Bool
	/// </summary>
	public static bool IsTypeNumber(this ConfigFieldValue value)
	{
		return (value.type == ConfigFieldValueType.Number) || (value.type == ConfigFieldValueType.Bool);
	}
	/// <summary>
	/// A null field counts as 0 before adding.
	/// </summary>
	static void Plus(ref double? field, double v)
	{
		field = (field ?? 0) + v;
	}

	/// <summary>
	/// numberValue is scaled whatever the type. The children dictionary is copied before each child
	/// is multiplied recursively, so the caller's dictionary is not changed: 5 with children {a:2}
	/// × 3 gives 15 and {a:6}.
	/// </summary>
	public static ConfigFieldValue Multiply(this ConfigFieldValue value, double multiplier)
	{
		value.numberValue *= multiplier;
		if (value.groupedStringListValue?.groupCount > 0)
		{
			value.groupedStringListValue = GroupedStringList.Multiply(value.groupedStringListValue, multiplier);
		}
		if (value.children?.Count > 0)
		{
			value.children = value.children.ToOrderedDictionary(x => x.Key, x => x.Value);
			foreach (var v in value.children.ToArray())
			{
				value.children[v.Key] = Multiply(v.Value, multiplier);
			}
		}
		return value;
	}
	/// <summary>
	/// Numbers are summed, and the lists are joined when either one has groups. Children are left
	/// as they were on the first value.
	/// </summary>
	public static ConfigFieldValue Add(this ConfigFieldValue value, ConfigFieldValue other)
	{
		value.numberValue += other.numberValue;
		if ((value.groupedStringListValue?.groupCount > 0) || (other.groupedStringListValue?.groupCount > 0))
		{
			value.groupedStringListValue = GroupedStringList.ConcatElements(value.groupedStringListValue, other.groupedStringListValue);
		}
		return value;
	}
}
