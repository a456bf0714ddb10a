/*
 * Wraps one ConfigData record and answers typed questions about it, resolving inheritance on the
 * way. The inherit chain is built by following inheritId upward from this config. fieldDict merges
 * the fields of every config in that chain, with nearer configs taking precedence, and nests
 * fields under group-begin markers. fieldDictIncludeAbstract also files each value under the ids
 * its field config inherits from, and nearly every typed getter reads from it. Most properties
 * cache their first result in a nullable backing field. Gameplay checks such as unlocking, pool
 * eligibility, pricing and affix rules combine these values with global state reached through
 * Util.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace GameCore
{
  public class ConfigAccessor
  {
    /// <summary>
    /// Separator for list-like string fields such as backgroundModelIds; tagIds and
    /// GetFieldStringArray split on the same character written as a literal.
    /// </summary>
    public const char arrayStringSplitter = '|';
    /// <summary>
    /// Reads the live stage number from the running game on every access; maxItemCountInInventory
    /// uses it for its stage-scaled limit.
    /// </summary>
    public static int stageNumber => Util.game.currentStageNumber;

    [HideInInspector]
    public ConfigData configData { get; private set; }

    /// <summary>
    /// Only stores the record. Every other value is derived lazily, so parent configs must already
    /// be reachable through the config manager before the first field read, because inheritance is
    /// resolved through GetConfig.
    /// </summary>
    public ConfigAccessor(ConfigData configData)
    {
      this.configData = configData;
    }

    //! 禁止直接使用字段
    string _displayName;
    //! 禁止直接使用字段
    Sprite _icon;
    //! 禁止直接使用字段
    Sprite _modelSprite;
    //! 禁止直接使用字段
    string _inheritId;
    //! 禁止直接使用字段
    string[] _backgroundIds;
    //! 禁止直接使用字段
    internal string _iconRichTextAndDisplayName;
    //! 禁止直接使用字段
    string _iconRichText;
    //! 禁止直接使用字段
    HashSet<string> _tagIds;
    //! 禁止直接使用字段
    bool? _applyFieldValuesToRoot;
    //! 禁止直接使用字段
    GroupedStringList _dedicatedCharacterIds;
    //! 禁止直接使用字段
    int? _maxWeaponCount;
    //! 禁止直接使用字段
    bool? _disallowInShop;
    //! 禁止直接使用字段
    bool? _onlyAllowInShop;
    //! 禁止直接使用字段
    bool? _disallowInItemBox;
    //! 禁止直接使用字段
    bool? _isScenarioOnly;
    //! 禁止直接使用字段
    bool? _isGameMapNodeReward;
    //! 禁止直接使用字段
    bool? _isFixedAppearingReward;
    //! 禁止直接使用字段
    float? _passConditionGrowthRate;
    //! 禁止直接使用字段
    float? _endlessModePassConditionGrowthRate;
    //! 禁止直接使用字段
    bool? _requireDefeatEliteOrBossToPass;
    //! 禁止直接使用字段
    float? _monsterHpGrowthRate;
    //! 禁止直接使用字段
    float? _monsterBaseHpMul;
    //! 禁止直接使用字段
    float? _endlessModeMonsterHpGrowthRate;
    //! 禁止直接使用字段
    float? _mobCountMultiplier;
    // ! 禁止直接使用字段
    float? _monsterAtkGrowthMul;
    // ! 禁止直接使用字段
    float? _endlessModeMonsterAtkGrowthMul;
    // ! 禁止直接使用字段
    float? _monsterDropMoneyMul;
    //! 禁止直接使用字段
    string _resonanceId;
    //! 禁止直接使用字段
    ConfigAccessor _resonanceConfig;
    //! 禁止直接使用字段
    bool? _hideItemIfNotUnlocked;
    //! 禁止直接使用字段
    Dictionary<string, ConfigFieldValue> _unlockConditionFields;
    //! 禁止直接使用字段
    ConfigFieldValueType? _fieldType;
    //! 禁止直接使用字段
    bool? _fieldTypeIsList;
    //! 禁止直接使用字段
    bool? _hideInUI;
    //! 禁止直接使用字段
    bool? _hideInWorldUI;
    //! 禁止直接使用字段
    bool? _hideInHUD;
    //! 禁止直接使用字段
    string _story;
    //! 禁止直接使用字段
    string _storyTeller;
    //! 禁止直接使用字段
    Transform _entityPrefab;
    //! 禁止直接使用字段
    bool? _disallowRemove;
    //! 禁止直接使用字段
    bool? _disallowChangeValue;
    //! 禁止直接使用字段
    bool? _disallowEquip;
    //! 禁止直接使用字段
    bool? _disallowPostEquipToSelf;
    //! 禁止直接使用字段
    bool? _disallowEquipToConnectionRoot;
    //! 禁止直接使用字段
    bool? _characterOnlyField;
    //! 禁止直接使用字段
    bool? _canEquipToAllRoots;
    //! 禁止直接使用字段
    GroupedStringList _enchantUponSealItemIds;
    //! 禁止直接使用字段
    GroupedStringList _onlyAppearIfHasAnyItem;
    //! 禁止直接使用字段
    int? _appearInDifficultyOrder;
    //! 禁止直接使用字段
    GroupedStringList _appearInStageIds;
    //! 禁止直接使用字段
    Dictionary<string, ConfigFieldValue> _conditionFieldDict;
    //! 禁止直接使用字段
    bool? _hideInUIIfNotEquipped;
    //! 禁止直接使用字段
    bool? _hideInUIIfNotInSelfItem;
    //! 禁止直接使用字段
    ConfigFieldValue? _resonanceEnchant;
    //! 禁止直接使用字段
    bool? _disallowShowListItemCountInUI;
    //! 禁止直接使用字段
    bool? _disallowResonanceItemEfficiencyByStar;
    //! 禁止直接使用字段
    OrderedDictionary<string, ConfigFieldValue> _fieldDictIncludeAbstract;
    //! 禁止直接使用字段
    OrderedDictionary<string, ConfigFieldValue> _fieldDict;
    //! 禁止直接使用字段
    ConfigAccessor[] _allowConnectFromConfigs;
    //! 禁止直接使用字段
    string[] _allowConnectToIds;
    //! 禁止直接使用字段
    bool? _isUseBuffSystem;
    /// <summary>
    /// Type ids whose configs count as using the buff system; isUseBuffSystem passes if the config
    /// is any of these types, including through inheritance.
    /// </summary>
    public static HashSet<string> useBuffSystemTypeIds = new HashSet<string>() {
      ConfigIds.type_Buff,
      ConfigIds.type_Consumable,
    };
    //! 禁止直接使用字段
    string[] _emitSoundIds;
    //! 禁止直接使用字段
    string[] _hitSoundIds;
    //! 禁止直接使用字段
    string[] _genericFieldArgs;
    //! 禁止直接使用字段
    GroupedStringList _slotLimitedItemTypeIds;
    //! 禁止直接使用字段
    GroupedStringList _slotEffectiveItemTypeIds;
    //! 禁止直接使用字段
    FieldScript _fieldScript;
    //! 禁止直接使用字段
    bool? _showNameUITextOnPickup;
    /// <summary>
    /// Static fallback for maxStar when a config has no maxStar field; changing it affects every
    /// config that lacks the field.
    /// </summary>
    public static int defaultMaxStar = 0;
    //! 禁止直接使用字段
    bool? _buffUseBattleTime;
    //! 禁止直接使用字段
    string _gameModeId;
    //! 禁止直接使用字段
    bool? _isInningStatItem;
    //! 禁止直接使用字段
    bool? _isPersistentItem;
    //! 禁止直接使用字段
    bool? _isPersistentItemInCurrentDifficulty;
    //! 禁止直接使用字段
    bool? _isPersistentItemInCurrentCharacterDifficulty;
    //! 禁止直接使用字段
    string[] _recipeIngredientIds;
    //! 禁止直接使用字段
    Type _managedType;
    //! 禁止直接使用字段
    bool? _notOccupyInventory;
    //! 禁止直接使用字段
    int? _maxItemCountInSlot;
    //! 禁止直接使用字段
    int? _phase;
    //! 禁止直接使用字段
    OrderedDictionary<string, ConfigAccessor> _inheritChain;
    //! 禁止直接使用字段
    string _fieldsDebugString;

    internal bool isNameRefResolved { get; set; }

    /// <summary>
    /// Both id and name are null rather than throwing when no record is attached.
    /// </summary>
    public string id => configData?.id;

    public string name => configData?.name;

    public string description => GetFieldString(ConfigIds.field_description);

    /// <summary>
    /// The raw description holds literal backslash-n sequences; they are turned into real line
    /// breaks after localization.
    /// </summary>
    public string localizedDescription => LocalizationUtil.Localize(this.description)?.Replace("\\n", "\n");

    /// <summary>
    /// Uses name when it is non-empty, otherwise the title field, which may itself be inherited.
    /// </summary>
    public string nameOrTitle => name.IsNotNullOrEmpty() ? name : this.title;

    /// <summary>
    /// Read from this config's own data only, so it is never inherited. A null result is not cached
    /// and is looked up again on each access.
    /// </summary>
    public string displayName => _displayName ??= GetFieldDataString(ConfigIds.field_displayName);

    public string finalDisplayName => GetDisplayName();

    string GetDisplayName()
    {
      // Falls back to name, localizes it, then swaps underscores for a middle dot, so a localized
      // "Fire_Sword" shows as "Fire·Sword".
      return (displayName ?? name)?.Localize()?.Replace("_", "·");
    }


    /// <summary>
    /// Builds the UI line for a field value. A custom format from Util.TryFormatFieldUIText wins.
    /// Otherwise a non-empty value is appended after a colon, as in "Attack:5". A bool field whose
    /// value is the checkmark sprite tag shows only the name, because the checkmark adds nothing.
    /// </summary>
    public string GetFieldText(string valueStr, EquippedField field = null)
    {
      // The unmodified localized name is passed to the formatter; the underscore replacement only
      // applies in the fallback branches through finalDisplayName.
      var displayName = (this.displayName ?? this.name)?.Localize();

      string text = null;

      if (Util.TryFormatFieldUIText(displayName, out var formatedText, value: valueStr, cfg: this, field: field))
      {
        text = formatedText;
      }
      else if (valueStr.IsNotNullOrEmpty())
      {
        if (this.fieldTypeIsBool && valueStr == "ui_toggleCheckmark".AddRichTagSpriteName())
        {
          text = finalDisplayName;
        }
        else
        {
          text = finalDisplayName + ":" + valueStr;
        }
      }
      else
      {
        // A null or empty value shows the plain display name with no colon.
        text = finalDisplayName;
      }

      return text;
    }

    public string configDocFilePath => configData?.doc?.filePath;


    /// <summary>
    /// Unity's bool operator on Sprite treats destroyed objects as missing, so the model sprite is
    /// used whenever the icon is absent or destroyed.
    /// </summary>
    public Sprite iconOrModelSprite => icon ? icon : modelSprite;

    /// <summary>
    /// Cached once found. When the asset manager has no icon for modelId, the lookup is repeated on
    /// every access because the cache stays empty.
    /// </summary>
    public Sprite icon => _icon ? _icon : _icon = Util.assetManager.GetIcon(this.modelId);

    public string modelId => GetFieldString(ConfigIds.field_modelId);

    /// <summary>
    /// Chooses the sprite id embedded in rich text.
    /// </summary>
    public string finalIconId
    {
      get
      {
        var iconName = this.iconName;
        // A modelId spelled as the literal string "null" marks a config that should show no icon
        // at all, so null is returned before any sprite fallback.
        if (this.modelId == "null")
        {
          return null;
        }
        // A missing or unknown-icon name is replaced by the dot sprite so rich text always has
        // something to render.
        return iconName is null || iconName == BuiltinSpriteIds.ui_unknown ? BuiltinSpriteIds.ui_dot : iconName;
      }
    }

    /// <summary>
    /// Same caching pattern as icon: a missing sprite is looked up again each time.
    /// </summary>
    public Sprite modelSprite => _modelSprite ? _modelSprite : _modelSprite = GetModelSprite();

    public bool isUnknownIcon => iconName == BuiltinSpriteIds.ui_unknown;
    public bool isNoImageIcon => iconName == BuiltinSpriteIds.ui_noImage;

    /// <summary>
    /// Derived from whichever sprite iconOrModelSprite chose, so isUnknownIcon and isNoImageIcon
    /// compare sprite asset names, not config ids.
    /// </summary>
    public string iconName => iconOrModelSprite?.name;

    /// <summary>
    /// Returns null when there is no model, or when the model's root object has no SpriteRenderer;
    /// child renderers are not searched.
    /// </summary>
    Sprite GetModelSprite()
    {
      var transform = this.model;
      if (transform == null) return null;
      var spriteRenderer = transform.GetComponent<SpriteRenderer>();
      if (spriteRenderer == null) return null;
      return spriteRenderer.sprite;
    }


    /// <summary>
    /// Not cached: each access asks the asset manager again, with its error logging turned off.
    /// </summary>
    public Transform model => Util.assetManager.Model.Get(this.modelId, false)?.transform;

    public bool hasWorldModel => model != null;

    [HideInInspector]
    public string inheritId => _inheritId ??= GetFieldDataString(ConfigIds.field_inheritId);

    /// <summary>
    /// Only the immediate parent; use inheritChain or FindInheritConfig for deeper ancestors.
    /// </summary>
    public ConfigAccessor inheritConfig => GetConfig(this.inheritId, false);

    /// <summary>
    /// Walks the chain from this config toward the root and returns the first match, so this config
    /// itself is tested first.
    /// </summary>
    public ConfigAccessor FindInheritConfig(Func<ConfigAccessor, bool> predicate)
    {
      foreach (var v in this.inheritChain.Values)
        if (predicate(v))
          return v;
      return null;
    }

    public string backStory => GetFieldString(ConfigIds.field_backStory);

    /// <summary>
    /// Unlike localizedDescription, the newline escapes are replaced before localization, so the
    /// lookup key contains real line breaks.
    /// </summary>
    public string localizedBackStory => backStory?.Replace("\\n", "\n").Localize();

    /// <summary>
    /// The parent's model id, or the base Item config's model id when there is no parent; it keys
    /// the theme color table.
    /// </summary>
    public string typeModelId => this.inheritConfig?.modelId ?? Util.GetConfig(ConfigIds.type_Item)?.modelId;

    public Color typeColor => GetTypeColor(this.typeModelId);

    public static Color GetTypeColor(string typeId)
    {
      return ThemeColors.TryGet(typeId, out var color) ? color : Color.white;
    }


    /// <summary>
    /// Cached once split; a missing field leaves the cache null, so the field is read again on the
    /// next access.
    /// </summary>
    public string[] backgroundModelIds => _backgroundIds ??= GetFieldString(ConfigIds.field_backgroundModelIds)?.Split(arrayStringSplitter);

    // 用于游戏内生成描述文本
    public string iconRichTextAndDisplayName => _iconRichTextAndDisplayName ??= iconRichText + this.finalDisplayName;

    /// <summary>
    /// Built from finalIconId, so configs whose modelId is "null" have no icon prefix in their rich
    /// text.
    /// </summary>
    public string iconRichText => _iconRichText ??= finalIconId?.AddRichTagSpriteName();

    public string scenarioId => GetFieldString(ConfigIds.field_scenarioId);

    /// <summary>
    /// Locked or undiscovered configs show "???". Evaluating isUnlocked here may record an unlock
    /// as a side effect.
    /// </summary>
    public string iconRichTextAndDisplayNameOrMisty => (isUnlocked && isDiscovered) ? iconRichTextAndDisplayName : "???";

    /// <summary>
    /// Tags are pipe-separated. A missing field gives null, and HasTag then answers false.
    /// </summary>
    public HashSet<string> tagIds => _tagIds ??= GetFieldString(ConfigIds.field_tagIds)?.Split('|')?.ToHashSet();

    public bool HasTag(string tagId) => tagIds?.Contains(tagId) ?? false;

    // 如果权重为负将无法被选中
    public float randomWeight => GetFieldValue(ConfigIds.field_randomWeight);

    /// <summary>
    /// Computed fresh on every access, because it depends on inventory and character state.
    /// </summary>
    public float finalRandomWeight => GetFinalRandomWeight();

    public float GetFinalRandomWeight()
    {
      var randomWeight = this.randomWeight;
      // Non-positive weights short-circuit to 0 before any bonus or hook can raise them, so such
      // configs stay unselectable.
      if (randomWeight <= 0) return 0;
      if (IsType(ConfigIds.type_Sacrifice))
      {
        // Sacrifice configs get a bonus that grows with how many the player already holds.
        var count = (float)(Util.playerInventory?.GetItemCount(this) ?? 0);
        // The count is divided by 50 and clamped to 0..1, eased, then scaled by 10. Any count of
        // 50 or more adds the same bonus as exactly 50.
        randomWeight += Easings.CubicEaseOut(Mathf.Clamp01(count / 50f)) * 10f;
      }
      // The player character may rewrite the weight through its hook. Without a character or hook,
      // the weight is returned unchanged.
      randomWeight = Util.playerCharacter?.onProcessItemRandomWeight?.Invoke(randomWeight, this) ?? randomWeight;
      return randomWeight;
    }

    public GroupedStringList affixIds => GetFieldValue(ConfigIds.field_affixIds);
    // card type 特定需求（情境牌）
    public bool isEmergencyScenario => GetFieldValue(ConfigIds.field_isEmergencyScenario);
    public bool isOneshotScenario => GetFieldValue(ConfigIds.field_isOneshotScenario);
    public bool isEndingScenario => GetFieldValue(ConfigIds.field_isEndingScenario);
    public string pictureId => GetFieldValue(ConfigIds.field_pictureId);
    public string title => GetFieldValue(ConfigIds.field_title);
    public string localizedTitle => LocalizationUtil.Localize(this.title);
    public GroupedStringList requiredItemIds => GetFieldValue(ConfigIds.field_requiredItemIds);
    /// <summary>
    /// Despite its name, this reads the enchantFromItemIds field as a single string.
    /// </summary>
    public string genreItemId => GetFieldValue(ConfigIds.field_enchantFromItemIds);

    public ConfigFieldValue value => GetFieldValue(ConfigIds.field_value);

    public string envEffectId => GetFieldValue(ConfigIds.field_envEffectId);

    public double equipRange => GetFieldValue(ConfigIds.field_equipRange);

    public int appearInStageNumber => GetFieldInt(ConfigIds.field_appearInStageNumber);
    /// <summary>
    /// With no maximum configured, the upper bound is int.MaxValue, so only the lower bound
    /// (default 0) limits appearance.
    /// </summary>
    public int maxAppearInStageNumber => GetFieldInt(ConfigIds.field_maxAppearInStageNumber, int.MaxValue);

    /// <summary>
    /// Range semantics, inclusive or not, come from Util.IsInRange.
    /// </summary>
    public bool CanAppearInStageNumber(int v)
    {
      return Util.IsInRange(v, appearInStageNumber, maxAppearInStageNumber);
    }
    public int intervalStageNumber => GetFieldInt(ConfigIds.field_intervalStageNumber);

    public int maxTalentLevel => GetFieldInt(ConfigIds.field_maxTalentLevel, 0);
    public int upgradeTalentCost => GetFieldInt(ConfigIds.field_upgradeTalentCost, 1);
    /// <summary>
    /// Cached after the first read; the same pattern is used by most bool and number flags below.
    /// </summary>
    public bool applyFieldValuesToRoot => _applyFieldValuesToRoot ??= GetFieldValue(ConfigIds.field_applyFieldValuesToRoot);

    public bool initialSelectable => GetFieldValue(ConfigIds.field_initialSelectable);
    public int maxLevel => GetFieldValue(ConfigIds.field_maxLevel);
    public double expMul => GetFieldValue(ConfigIds.field_expMul);

    /// <summary>
    /// Null when the field is absent, which lets callers tell "no limit" apart from 0.
    /// </summary>
    public int? maxStageNumber
    {
      get
      {
        // Goes through TryGetFieldNumber, so an inherited maxStageNumber also counts.
        if (!TryGetFieldNumber(ConfigIds.field_maxStageNumber, out var v)) return null;
        return (int)v;
      }
    }

    public bool hasEndlessMode => GetFieldValue(ConfigIds.field_hasEndlessMode);

    /// <summary>
    /// Read from own data only, so order values are not inherited from parent configs.
    /// </summary>
    public int order => GetFieldDataValue(ConfigIds.field_order);

    public int orderInUI => GetFieldDataValue(ConfigIds.field_orderInUI);

    public string rarityId => GetFieldString(ConfigIds.field_rarityId);
    public int? rarityIndex
    {
      get
      {
        // Null when absent, so rarity can tell "no index" apart from index 0.
        if (!TryGetFieldValue(ConfigIds.field_rarityIndex, out var value)) return null;
        return value.intValue;
      }
    }

    // 如果 rarityId 未配置，则会根据 rarityIndex 获取

    public ConfigAccessor rarity
    {
      get
      {
        // Looked up with logging off because an empty or unknown rarityId is expected; the index
        // route is tried only then, and null results when neither is present.
        var config = ConfigAccessor.GetConfig(rarityId, logError: false);
        if (config == null)
        {
          if (rarityIndex == null) return null;
          config = Util.GetRarityByIndex(rarityIndex.Value);
        }
        return config;
      }
    }

    public string finalRarityId
    {
      get
      {
        return rarity?.id;
      }
    }

    /// <summary>
    /// Looks up the theme color keyed by this config's own id, with white when no color is
    /// registered.
    /// </summary>
    public Color rarityColor => ConfigAccessor.GetRarityColor(this.id);

    public static Color GetRarityColor(string rarityId)
    {
      return ThemeColors.TryGet(rarityId, out var color) ? color : Color.white;

    }

    /// <summary>
    /// Null when the field is missing, which CanUnlock and CanAppearInPool read as "not dedicated
    /// to anyone".
    /// </summary>
    public GroupedStringList dedicatedCharacterIds => _dedicatedCharacterIds ??= GetFieldValue(ConfigIds.field_dedicatedCharacterIds);

    public bool IsDedicatedForCharacter(ConfigAccessor chaCfg)
    {
      // False when no character config is given. Otherwise true if the character's id, type, tags,
      // resonance or rarity matches any listed id.
      return chaCfg?.IsInAnyPool(dedicatedCharacterIds) ?? false;
    }

    public string branch => GetFieldValue(ConfigIds.field_branch);

    // 天赋用的分支字段
    public string talentBranch => GetFieldValue(ConfigIds.field_talentBranch);

    public string category => GetFieldValue(ConfigIds.field_category);

    /// <summary>
    /// Checks, in order: the item exists, this config is an affix, the item accepts affixes, the
    /// item is in the optional allow list, and the item is not in the optional deny list.
    /// </summary>
    public bool CanAffixAddToItem(ConfigAccessor itemCfg)
    {
      if (itemCfg == null) return false;

      if (!this.IsType(ConfigIds.type_Affix)) return false;
      if (!itemCfg.CanAddAffix()) return false;
      // The allow list only restricts when present; an affix without it fits any item that passes
      // CanAddAffix.
      if (TryGetFieldValue(ConfigIds.field_canOnlyAffixAddToIds, out var fv) && !itemCfg.IsInAnyPool((GroupedStringList)fv)) return false;
      if (TryGetFieldValue(ConfigIds.field_disallowAffixAddToIds, out fv) && itemCfg.IsInAnyPool((GroupedStringList)fv)) return false;

      return true;
    }

    /// <summary>
    /// Only plain items accept affixes. Consumables, immediate items, buffs, seals and artifacts
    /// are excluded even though they may also be items.
    /// </summary>
    public bool CanAddAffix()
    {
      if (!isItem) return false;
      if (isConsumable) return false;
      if (isImmedItem) return false;
      if (isBuff) return false;
      if (isSeal) return false;
      if (isArtifact) return false;

      return true;
    }


    // 如果为 -1 表示无限制
    public int maxWeaponCount => _maxWeaponCount ??= GetFieldInt(ConfigIds.field_maxWeaponCount, -1);
    /// <summary>
    /// These shop, box and reward flags are cached on first read; changing fieldDict later through
    /// ClearFieldDictCache does not reset them.
    /// </summary>
    public bool disallowInShop => _disallowInShop ??= GetFieldValue(ConfigIds.field_disallowInShop);
    public bool onlyAllowInShop => _onlyAllowInShop ??= GetFieldValue(ConfigIds.field_onlyAllowInShop);
    public bool disallowInItemBox => _disallowInItemBox ??= GetFieldValue(ConfigIds.field_disallowInItemBox);
    public bool isScenarioOnly => _isScenarioOnly ??= GetFieldValue(ConfigIds.field_isScenarioOnly);
    public bool isGameMapNodeReward => _isGameMapNodeReward ??= GetFieldValue(ConfigIds.field_isGameMapNodeReward);
    public bool isFixedAppearingReward => _isFixedAppearingReward ??= GetFieldValue(ConfigIds.field_isFixedAppearingReward);
    public bool disallowEnchant => GetFieldValue(ConfigIds.field_disallowEnchant);
    public int unlockLevel => GetFieldInt(ConfigIds.field_unlockLevel, -1);
    public int unlockByCharacterOrder => GetFieldInt(ConfigIds.field_unlockByCharacterOrder, -1);
    public float passConditionGrowthRate => _passConditionGrowthRate ??= GetFieldValue(ConfigIds.field_passConditionGrowthRate);
    public float endlessModePassConditionGrowthRate => _endlessModePassConditionGrowthRate ??= GetFieldValue(ConfigIds.field_endlessModePassConditionGrowthRate);
    /// <summary>
    /// An explicit false default is given, so a missing field reads as false.
    /// </summary>
    public bool requireDefeatEliteOrBossToPass => _requireDefeatEliteOrBossToPass ??= GetFieldBool(ConfigIds.field_requireDefeatEliteOrBossToPass, false);
    public float monsterHpGrowthRate => _monsterHpGrowthRate ??= GetFieldValue(ConfigIds.field_monsterHpGrowthRate);
    /// <summary>
    /// Multiplier fields use GetFieldFloat with a default of 1, so a missing field leaves the base
    /// value unchanged rather than zeroing it.
    /// </summary>
    public float monsterBaseHpMul => _monsterBaseHpMul ??= GetFieldFloat(ConfigIds.field_monsterBaseHpMul, 1);
    public float endlessModeMonsterHpGrowthRate => _endlessModeMonsterHpGrowthRate ??= GetFieldValue(ConfigIds.field_endlessModeMonsterHpGrowthRate);
    public float mobCountMultiplier => _mobCountMultiplier ??= GetFieldFloat(ConfigIds.field_mobCountMultiplier, 1);
    public float monsterAtkGrowthMul => _monsterAtkGrowthMul ??= GetFieldValue(ConfigIds.field_monsterAtkGrowthMul);
    public float endlessModeMonsterAtkGrowthMul => _endlessModeMonsterAtkGrowthMul ??= GetFieldValue(ConfigIds.field_endlessModeMonsterAtkGrowthMul);
    public float monsterDropMoneyMul => _monsterDropMoneyMul ??= GetFieldFloat(ConfigIds.field_monsterDropMoneyMul, 1);


    public string resonanceId => _resonanceId ??= GetFieldValue(ConfigIds.field_resonanceId);
    /// <summary>
    /// Looked up with logging off because many configs have no resonance. A null result is not
    /// cached and is looked up again next time.
    /// </summary>
    public ConfigAccessor resonanceConfig => _resonanceConfig ??= Util.GetConfig(this.resonanceId, false);

    // 版本限定先行体验
    public bool isUnlockInReleaseVersion
    {
      get
      {
        ConfigFieldValue v = default;
        // True only when the release-version unlock condition exists and its value converts to
        // true.
        return (unlockConditionFields?.TryGetValue(ConfigIds.field_unlockCondition_releaseVersion, out v) ?? false) && v;
      }
    }
    public GroupedStringList unlockAfterItemsUnlocked
    {
      get
      {
        ConfigFieldValue v = default;
        // A missing condition yields a default ConfigFieldValue converted to GroupedStringList,
        // rather than throwing.
        return (unlockConditionFields?.TryGetValue(ConfigIds.field_unlockCondition_afterItemsUnlocked, out v) ?? false) ? v : default(ConfigFieldValue);
      }
    }
    public bool hideItemIfNotUnlocked => _hideItemIfNotUnlocked ??= GetFieldValue(ConfigIds.field_hideItemIfNotUnlocked);
    /// <summary>
    /// Keeps only fields whose field config is of the unlock-condition type. It filters fieldDict,
    /// so abstract alias ids are not included.
    /// </summary>
    public Dictionary<string, ConfigFieldValue> unlockConditionFields => _unlockConditionFields ??= fieldDict.Where(x => Util.GetConfig(x.Key, false)?.IsType(ConfigIds.field_unlockCondition) ?? false).ToDictionary(x => x.Key, x => x.Value);

    /// <summary>
    /// Reading this property can change save state: a config that now meets its conditions is added
    /// to the unlocked set.
    /// </summary>
    public bool isUnlocked => CheckAndUnlock();

    private bool CheckAndUnlock()
    {
      var app = Util.app;
      // An id already in the unlocked set skips all condition checks.
      if (app?.unlockedItemIds?.Contains(this.id) == true) return true;
      if (CanUnlock())
      {
        this.Unlock();
      }
      // Rechecks the set, so the result also reflects an unlock that Unlock just added.
      return app?.unlockedItemIds?.Contains(this.id) ?? false;
    }

    /// <summary>
    /// Dedicated configs fail outright unless the current character matches. Then every unlock
    /// condition must pass the UnlockManager check, and no conditions means unlocked.
    /// </summary>
    public bool CanUnlock()
    {
      var unlockManager = Singleton<UnlockManager>.Instance;

      if (this.dedicatedCharacterIds != null)
      {
        if (IsDedicatedForCharacter(Util.playerCharacter?.config) == false)
        {
          return false;
        }
      }

      foreach (var v in this.unlockConditionFields.EmptyIfNull())
      {
        if (unlockManager.CheckConditionField(v.Key, v.Value) == false) return false;
      }
      return true;
    }
    public void Unlock()
    {
      // Adding an id that is already present leaves the set unchanged, so repeated calls are
      // harmless.
      Util.app.unlockedItemIds.Add(this.id);
      return;
    }

    public bool isDiscovered
    {
      get => Util.app?.discoveredItemIds.Contains(id) ?? false;
      // Writes straight into the app's discovered-id set: true adds the id, false removes it.
      set
      {
        var set = Util.app?.discoveredItemIds;
        if (value)
        {
          set.Add(id);
        }
        else
        {
          set.Remove(id);
        }
      }
    }

    public bool isUnlockedAndDiscovered => isUnlocked && isDiscovered;


    public double price => GetFieldValue(ConfigIds.field_price);

    public double priceFactor => GetFieldFloat(ConfigIds.field_priceFactor);

    /// <summary>
    /// An explicit price field, including an inherited one, always wins. Otherwise the price comes
    /// from priceFactor and the stage number passed in, not the live stage.
    /// </summary>
    public double GetFinalPrice(int stageNumber)
    {
      var f = 0d;
      if (this.TryGetFieldValue(ConfigIds.field_price, out var v))
      {
        f = (double)v;
      }
      else
      {
        f = GameFormulas.GetPrice(this.priceFactor, stageNumber);
      }
      return f;
    }

    /// <summary>
    /// Parsed from this config's own data; an unparsable or missing value defaults to Number and
    /// the result is cached.
    /// </summary>
    public ConfigFieldValueType fieldType => _fieldType ??= Enum.TryParse<ConfigFieldValueType>(this.GetFieldDataString(ConfigIds.field_fieldType), out var r) ? r : ConfigFieldValueType.Number;
    /// <summary>
    /// Any positive number in the field marks the field as a list.
    /// </summary>
    public bool fieldTypeIsList => _fieldTypeIsList ??= this.GetFieldDataFloat(ConfigIds.field_fieldIsList) > 0;
    public bool fieldTypeIsObjId => this.fieldType == ConfigFieldValueType.ObjId;
    public bool fieldTypeIsAssetId => this.fieldType == ConfigFieldValueType.AssetId;
    public bool fieldTypeIsBool => this.fieldType == ConfigFieldValueType.Bool;

    public bool disallowPlusSymbolInUI => GetFieldValue(ConfigIds.field_disallowPlusSymbolInUI);

    // 在 UI 中以百分比显示
    public bool fieldShowAsPercent => GetFieldValue(ConfigIds.field_fieldShowAsPercent);
    public bool fieldIsNegative => GetFieldValue(ConfigIds.field_fieldIsNegative);


    public bool hideInUI => _hideInUI ??= GetFieldValue(ConfigIds.field_hideInUI);
    public bool hideInWorldUI => _hideInWorldUI ??= GetFieldValue(ConfigIds.field_hideInWorldUI);
    public bool hideInHUD => _hideInHUD ??= GetFieldValue(ConfigIds.field_hideInHUD);

    public bool isSacrifice => this.IsType(ConfigIds.type_Sacrifice);

    public bool isItem => this.IsType(ConfigIds.type_Item);
    public bool isItemOrBuff => isItem || isBuff;

    public bool isSkill => this.IsType(ConfigIds.type_Skill);
    public bool isPassiveSkill => this.IsType(ConfigIds.type_PassiveSkill);
    public bool shouldCreateDroppedItemForEntity => this.isItemOrBuff;
    public bool isNpc => this.IsType(ConfigIds.type_Npc);

    public string story
    {
      // The story field can hold "text---teller"; the part before the first "---" is the story.
      get => _story ??= this.GetFieldString(ConfigIds.field_story)?.Split("---")?.Elem(0);
    }
    public string storyTeller
    {
      // A dedicated storyTeller field wins. Otherwise the part after "---" in story is used, so
      // "Once upon a time---Elder" gives "Elder".
      get => _storyTeller ??= this.GetFieldString(ConfigIds.field_storyTeller) ?? this.GetFieldString(ConfigIds.field_story)?.Split("---")?.Elem(1);
    }

    public bool wipGameContent => GetFieldValue(ConfigIds.field_wipGameContent);

    public string leaderboardId => GetFieldValue(ConfigIds.field_leaderboardId);
    public bool isDescending => GetFieldValue(ConfigIds.field_isDescending);
    public string leaderboardScoreRecordItemId => GetFieldValue(ConfigIds.field_leaderboardScoreRecordItemId);



    /// <summary>
    /// Tries entity prefabs keyed by each id in the inherit chain, nearest first, so a config
    /// inherits its parent's prefab unless it has its own.
    /// </summary>
    public Transform entityPrefab => _entityPrefab ??= this.inheritChain.Select(x => Util.assetManager.Entity.Get(x.Key, false)?.transform).FirstOrDefault(x => x != null);

    /// <summary>
    /// Decided by which inventory slot depth the item would go to, unlike notOccupyInventory below,
    /// which reads a config field.
    /// </summary>
    public bool isNotOccupyInventory => Inventory.GetSlotDepthForItem(this) != Inventory.mainDepth;

    public Sprite portraitSprite => Util.assetManager.Sprite.Get("portrait_" + modelId, false);

    /// <summary>
    /// Falls back to the unknown portrait, which is requested with logging on.
    /// </summary>
    public Sprite portraitSpriteOrUnknown => portraitSprite ?? Util.assetManager.Sprite.Get("portrait_playerChr_unknown", true);

    public float cooldownDuration => GetFieldValue(ConfigIds.field_cooldownDuration);

    public float buffDuration => GetFieldValue(ConfigIds.field_buffDuration);

    public bool disallowRemove => _disallowRemove ??= GetFieldValue(ConfigIds.field_disallowRemove);
    public bool disallowChangeValue => _disallowChangeValue ??= GetFieldValue(ConfigIds.field_disallowChangeValue);
    public bool disallowEquip => _disallowEquip ??= GetFieldValue(ConfigIds.field_disallowEquip);
    public bool disallowChangeValueOrEquip => disallowChangeValue || disallowEquip;
    public bool disallowChangeValueAndEquip => disallowChangeValue && disallowEquip;
    /// <summary>
    /// True only when neither value changes nor equipping are blocked.
    /// </summary>
    public bool canProcessFieldValue => !disallowChangeValue && !disallowEquip;
    public bool disallowPostEquipToSelf => _disallowPostEquipToSelf ??= GetFieldValue(ConfigIds.field_disallowPostEquipToSelf);
    public bool disallowEquipToConnectionRoot => _disallowEquipToConnectionRoot ??= GetFieldValue(ConfigIds.field_disallowEquipToConnectionRoot);
    public bool characterOnlyField => _characterOnlyField ??= GetFieldValue(ConfigIds.field_characterOnlyField);
    public bool canEquipToAllRoots => _canEquipToAllRoots ??= GetFieldValue(ConfigIds.field_canEquipToAllRoots);
    public GroupedStringList enchantUponSealItemIds => _enchantUponSealItemIds ??= GetFieldValue(ConfigIds.field_enchantUponSealItemIds);

    public float maxHp => GetFieldValue(ConfigIds.field_maxHp);
    public float atk => GetFieldValue(ConfigIds.field_atk);
    public int openedPortCount => GetFieldValue(ConfigIds.field_openedPortCount);
    /// <summary>
    /// Ports exist only when the opened port count is positive.
    /// </summary>
    public bool allowPorts => openedPortCount > 0;
    public bool disallowInPoolIfNotDiscovered => GetFieldValue(ConfigIds.field_disallowInPoolIfNotDiscovered);

    public GroupedStringList onlyAppearIfHasAnyItem => _onlyAppearIfHasAnyItem ??= GetFieldValue(ConfigIds.field_onlyAppearIfHasAnyItem);
    /// <summary>
    /// -1 is the default and means "any difficulty".
    /// </summary>
    public int appearInDifficultyOrder => _appearInDifficultyOrder ??= GetFieldInt(ConfigIds.field_appearInDifficultyOrder, -1);
    public GroupedStringList appearInStageIds => _appearInStageIds ??= GetFieldValue(ConfigIds.field_appearInStageIds);

    /// <summary>
    /// Matches exactly one difficulty order unless the field is -1.
    /// </summary>
    public bool CanAppearInDifficultyOrder(int difficultyOrder)
    {
      var f = this.appearInDifficultyOrder;
      if (f == -1) return true;
      return difficultyOrder == f;
    }

    /// <summary>
    /// Null list means no requirement. Otherwise the player needs at least the listed count of any
    /// one entry; with no player, every comparison fails and the result is false.
    /// </summary>
    public bool CheckOnlyAppearIfHasAnyItem()
    {
      var glst = this.onlyAppearIfHasAnyItem;
      if (glst == null) return true;
      foreach (var g in glst)
        if (Util.player?.GetItemCount(g.key) >= g.count)
          return true;
      return false;
    }

    /// <summary>
    /// No stage or no list means the config may appear. Otherwise the stage config must be in the
    /// pool of one listed id, by id, type, tag, resonance or rarity.
    /// </summary>
    public bool CanAppearInStage(ConfigAccessor stageCfg)
    {
      if (stageCfg == null) return true;
      var glst = this.appearInStageIds;
      if (glst == null) return true;
      foreach (var g in glst)
        if (stageCfg?.IsInPool(g.key) == true)
          return true;
      return false;
    }

    /// <summary>
    /// Runs the pool checks in order and rejects on the first failure.
    /// </summary>
    public bool CanAppearInPool(int? stageNumber = default, ConfigAccessor stageConfig = default, bool checkRandomWeight = true)
    {
      // Only blocks when the discovered set exists and lacks the id; with no app loaded, this
      // check passes.
      if (disallowInPoolIfNotDiscovered && Util.app?.discoveredItemIds?.Contains(this.id) == false) return false;
      if (CheckOnlyAppearIfHasAnyItem() == false) return false;
      if (CanAppearInDifficultyOrder(Util.player?.difficultyConfig?.order ?? 0) == false) return false;
      if (this.dedicatedCharacterIds != null)
      {
        if (IsDedicatedForCharacter(Util.playerCharacter?.config) == false)
        {
          // A dedicated config for another character is rejected only when that character's
          // share-item-pool variable is explicitly false. With no character, or the variable set
          // to true, it stays in the pool.
          var shareItemPool = Util.playerCharacter?.GetVarValueBool(ConfigIds.field_shareItemPoolFromAllCharacters) == false;
          if (shareItemPool == true) return false;
        }
      }
      // Calls isUnlocked, so this check can record an unlock as a side effect.
      if (!this.isUnlocked) return false;
      // Callers that pick by other rules can pass checkRandomWeight false to keep zero-weight
      // configs.
      if (checkRandomWeight && finalRandomWeight <= 0) return false;
      if (wipGameContent) return false;
      // Omitted arguments fall back to the live stage number and the current map node's config.
      if (!CanAppearInStageNumber(stageNumber ?? Util.game.currentStageNumber)) return false;
      if (!CanAppearInStage(stageConfig ?? Util.game.currentGameMapNode?.config)) return false;
      return true;
    }

    public bool isFieldGroupBegin => this.IsType(ConfigIds.type_FieldGroupBegin);

    public bool isConditionField => this.IsType(ConfigIds.field_conditionField);

    /// <summary>
    /// Same filtering as unlockConditionFields, but for fields of the condition-field type.
    /// </summary>
    public Dictionary<string, ConfigFieldValue> conditionFieldDict => _conditionFieldDict ??= fieldDict.Where(x => Util.GetConfig(x.Key, false)?.IsType(ConfigIds.field_conditionField) ?? false).ToDictionary(x => x.Key, x => x.Value);

    /// <summary>
    /// Copies each field of fieldDict, including inherited and group fields but not abstract
    /// aliases, into the variable dictionary.
    /// </summary>
    public void SetTo(VarDict varDict)
    {
      foreach (var v in fieldDict)
      {
        ConfigFieldValueUtil.SetValueFromConfigFieldValue(varDict, v.Key, v.Value);
      }
    }

    /// <summary>
    /// 获取 C# 中对应的类型
    /// </summary>
    public Type managedType => _managedType ??= inheritChain.Select(x => Singleton<TypeManager>.Instance.GetTypeByConfigId(x.Key)).FirstOrDefault(x => x != null);

    /// <summary>
    /// Read from a config field, unlike isNotOccupyInventory, which asks the inventory for a slot
    /// depth.
    /// </summary>
    public bool notOccupyInventory => _notOccupyInventory ??= GetFieldValue(ConfigIds.field_notOccupyInventory);
    public int maxItemCountInSlot => _maxItemCountInSlot ??= GetFieldInt(ConfigIds.field_maxItemCountInSlot, 1);
    /// <summary>
    /// A limit of 0 or less means a slot can hold unlimited items; the default when unset is 1.
    /// </summary>
    public bool isInfiniteMaxItemCountInSlot => maxItemCountInSlot <= 0;

    public int initialInventorySlotExpandCount => GetFieldInt(ConfigIds.field_initialInventorySlotExpandCount);

    public ConfigFieldValue resonanceEnchant => _resonanceEnchant ??= GetFieldValue(ConfigIds.field_resonanceEnchant);

    public bool disallowShowListItemCountInUI => _disallowShowListItemCountInUI ??= GetFieldValue(ConfigIds.field_disallowShowListItemCountInUI);
    public bool hideInUIIfNotEquipped => _hideInUIIfNotEquipped ??= GetFieldValue(ConfigIds.field_hideInUIIfNotEquipped);
    public bool hideInUIIfNotInSelfItem => _hideInUIIfNotInSelfItem ??= GetFieldValue(ConfigIds.field_hideInUIIfNotInSelfItem);
    public bool disallowResonanceItemEfficiencyByStar => _disallowResonanceItemEfficiencyByStar ??= GetFieldBool(ConfigIds.field_disallowResonanceItemEfficiencyByStar, false);

    /// <summary>
    /// 如果 check items 中某一个为 true，返回 true
    /// </summary>
    public bool IsInAnyPool(IList<string> poolIds)
    {
      // A null list matches nothing; otherwise the first matching pool id returns true.
      if (poolIds == null) return false;
      foreach (var s in poolIds)
      {
        if (this.IsInPool(s)) return true;
      }
      return false;
    }
    /// <summary>
    /// Same as above, but only each entry's key is checked and its count is ignored.
    /// </summary>
    public bool IsInAnyPool(GroupedStringList poolIds)
    {
      if (poolIds == null) return false;
      foreach (var g in poolIds)
      {
        if (this.IsInPool(g.key)) return true;
      }
      return false;
    }

    /// <summary>
    /// Like IsInAnyPool but stricter: only id or inherited type counts, not tags, resonance or
    /// rarity.
    /// </summary>
    public bool IsAnyType(GroupedStringList typeIdList)
    {
      if (typeIdList == null) return false;
      foreach (var g in typeIdList)
      {
        if (this.IsType(g.key)) return true;
      }
      return false;
    }
    /// <summary>
    /// Checks merged and inherited fields, including abstract alias ids, while HasFieldData checks
    /// only this config's own raw data.
    /// </summary>
    public bool HasField(string id)
    {
      return this.fieldDictIncludeAbstract.ContainsKey(id);
    }
    public bool HasFieldData(string id)
    {
      return this.configData.HasField(id);
    }

    /// <summary>
    /// Either bound is null when its field is absent, so an unset bound is distinct from 0.
    /// </summary>
    public (double? min, double? max) GetMinMaxValue()
    {
      double? min = default;
      double? max = default;
      if (this.TryGetFieldValue(ConfigIds.field_minValue, out var v))
      {
        min = (double)v;
      }
      if (this.TryGetFieldValue(ConfigIds.field_maxValue, out v))
      {
        max = (double)v;
      }
      return (min, max);
    }

    public bool TryGetFieldValue(string id, out ConfigFieldValue r)
    {
      // Looks up the merged dictionary, so a field set on a parent config or filed under an
      // abstract field id is found too.
      return this.fieldDictIncludeAbstract.TryGetValue(id, out r);
    }

    public bool TryGetFieldGroupedStringList(string id, out GroupedStringList r)
    {
      var found = this.fieldDictIncludeAbstract.TryGetValue(id, out var v);
      r = v;
      return found;
    }

    public bool TryGetFieldNumber(string id, out double r)
    {
      var found = this.fieldDictIncludeAbstract.TryGetValue(id, out var v);
      // The out value is the converted default when the id is missing; check the return value
      // before using it.
      r = (double)v;
      return found;
    }

    public bool TryGetFieldString(string id, out string r)
    {
      var found = this.fieldDictIncludeAbstract.TryGetValue(id, out var v);
      r = (string)v;
      return found;
    }

    /// <summary>
    /// The string this config holds for the equipped field's id.
    /// </summary>
    public bool TryGetFieldString(EquippedField field, out string r)
    {
      // A null field yields false with a null out value instead of throwing.
      r = null;
      return field != null && TryGetFieldString(field.fieldId, out r);
    }

    /// <summary>
    /// Central lookup behind most properties. Typed results come from ConfigFieldValue's
    /// conversions at the call site.
    /// </summary>
    public ConfigFieldValue GetFieldValue(string id, ConfigFieldValue defaultValue = default)
    {
      if (this.fieldDictIncludeAbstract.TryGetValue(id, out var v))
      {
        return v;
      }
      return defaultValue;
    }

    public string GetFieldString(string id, string defaultValue = default)
    {
      return this.GetFieldValue(id, defaultValue);
    }

    /// <summary>
    /// The caller owns the cache through ref. A missing or empty field returns an empty array that
    /// is not cached; "a|b" gives ["a","b"] and is cached.
    /// </summary>
    public string[] GetFieldStringArray(string id, ref string[] cache)
    {
      if (cache != null) return cache;
      string str = this.GetFieldString(id);
      if (str.IsNullOrEmpty()) return Array.Empty<string>();
      return cache = str?.Split('|');
    }

    /// <summary>
    /// The Get*-typed helpers return the default only when the field is absent; a present field is
    /// always converted.
    /// </summary>
    public float GetFieldFloat(string id, float defaultValue = default)
    {
      if (!this.fieldDictIncludeAbstract.TryGetValue(id, out var v)) return defaultValue;
      return (float)v;
    }

    public double GetFieldDouble(string id, double defaultValue = default)
    {
      if (!this.fieldDictIncludeAbstract.TryGetValue(id, out var v)) return defaultValue;
      return (double)v;
    }

    public int GetFieldInt(string id, int defaultValue = default)
    {
      if (!this.fieldDictIncludeAbstract.TryGetValue(id, out var v)) return defaultValue;
      return (int)v;
    }

    public bool GetFieldBool(string id, bool defaultValue = default)
    {
      if (!this.fieldDictIncludeAbstract.TryGetValue(id, out var v)) return defaultValue;
      return (bool)v;
    }

    public GroupedStringList GetFieldGroupedStringList(string id, GroupedStringList defaultValue = default)
    {
      return this.GetFieldValue(id, defaultValue);
    }

    /// <summary>
    /// The GetFieldData family reads only this config's raw record and ignores inheritance, unlike
    /// the GetField family.
    /// </summary>
    public ConfigFieldValue GetFieldDataValue(string id)
    {
      // A missing raw field still produces a value, built from whatever GetFieldString returns for
      // it.
      return ConfigFieldValue.CreateForField(this, configData.GetFieldString(id));
    }

    public bool TryGetFieldDataValue(string id, out ConfigFieldValue r)
    {
      r = default;
      bool b = this.configData.TryGetFieldString(id, out var v);
      // The value is only built when the raw field exists, so r stays default otherwise.
      if (b) r = ConfigFieldValue.CreateForField(this, v);
      return b;
    }

    public string GetFieldDataString(string id)
    {
      return configData.GetFieldString(id);
    }

    public float GetFieldDataFloat(string id)
    {
      return configData.GetFieldFloat(id);
    }

    public ConfigFieldData GetFieldData(string id)
    {
      return configData.GetField(id);
    }

    [HideInInspector]
    public OrderedDictionary<string, ConfigFieldValue> fieldDictIncludeAbstract => _fieldDictIncludeAbstract ??= this.fieldDict.SelectManyOrEmpty(x => GetConfig(x.Key, false)?.inheritChain?.Where(a => a.Key != ConfigIds.type_Field).Select(kv => new KeyValuePair<string, ConfigFieldValue>(kv.Key, x.Value))).ToOrderedDictionarySafe(x => x.Key, x => x.Value);

    /// <summary>
    /// Visits the inherit chain from this config to the root. Plain fields are added only if not
    /// yet present, so the nearest config wins. Group entries are assigned by key, so a group of
    /// the same key from a later config replaces the earlier one.
    /// </summary>
    OrderedDictionary<string, ConfigFieldValue> CreateFieldDict()
    {
      var fieldDict = new OrderedDictionary<string, ConfigFieldValue>();
      foreach (var config in this.inheritChain.EmptyIfNull())
      {
        if (config.Value?.configData?.GetValidFields() is { } validFields)
        {
          // Sentinel key for fields that come before any group marker.
          var defaultGroup = new ConfigFieldData(this.id, (string)null);
          // Splits each config's fields into runs, each started by a field whose config is a
          // field-group-begin type.
          var groups = GroupSequence(validFields, x => GetConfig(x.key)?.IsType(ConfigIds.type_FieldGroupBegin) ?? false, defaultGroup);
          (groups.TryGetValue(defaultGroup, out var validFields2) ? CreateFieldValues(validFields2).DistinctBy(x => x.Item1).ToOrderedDictionary(x => x.Item1, x => x.Item2) : new OrderedDictionary<string, ConfigFieldValue>()).Foreach(x =>
          {
            if (fieldDict.ContainsKey(x.Key)) return;
            fieldDict[x.Key] = x.Value;
          });

          foreach (var g in groups)
          {
            var config2 = g.Key;
            if (config2 == defaultGroup) continue;
            // The group marker becomes a field value itself, holding its run of fields as
            // children.
            var fieldValue = ConfigFieldValue.CreateForField(config2.key, config2.value);
            var d = CreateFieldValues(g.Value).DistinctBy(x => x.Item1).ToOrderedDictionary(x => x.Item1, x => x.Item2);
            fieldValue.children = d;
            fieldDict[config2.key] = fieldValue;
          }
        }
      }
      return fieldDict;
    }
    /// <summary>
    /// Assigns each item to the group opened by the last marker before it; markers themselves are
    /// never added to a list. For [a, G1, b, c, G2, d] the result is default:[a], G1:[b, c],
    /// G2:[d]. Empty input gives an empty dictionary.
    /// </summary>
    static Dictionary<T, List<T>> GroupSequence<T>(IEnumerable<T> input, Func<T, bool> checkIsGroup, T defaultGroup)
    {
      var groups = new Dictionary<T, List<T>>();
      T currentGroup = defaultGroup;
      var list = input.ToList();
      for (int i = 0; i < list.Count; i++)
      {
        var r = list[i];
        T r2 = r;
        // Each group's list is created when the first item after its marker arrives, so the
        // default group exists whenever the input is non-empty.
        var targetGroup = groups.TryGetValue(currentGroup, out var tempList) ? tempList : (groups[currentGroup] = new List<T>());
        if (checkIsGroup(r2))
        {
          currentGroup = r2;
        }
        else
        {
          targetGroup.Add(r);
        }
        if (i == list.Count - 1)
        {
          groups[currentGroup] = targetGroup;
        }
      }
      return groups;
    }

    /// <summary>
    /// Lazily turns raw field data into key and value pairs, skipping entries with an empty key.
    /// </summary>
    internal static IEnumerable<(string, ConfigFieldValue)> CreateFieldValues(IEnumerable<ConfigFieldData> datas)
    {
      foreach (var data in datas)
      {
        var key = data.key;
        if (key.IsNullOrEmpty()) continue;
        var fieldValue = ConfigFieldValue.CreateForField(key, data.value);
        yield return (key, fieldValue);
      }
    }

    [HideInInspector]
    public OrderedDictionary<string, ConfigFieldValue> fieldDict => _fieldDict ??= CreateFieldDict();

    /// <summary>
    /// Resets only the two field dictionaries. Values already cached in other backing fields, such
    /// as _tagIds or the flags, keep their old results.
    /// </summary>
    internal void ClearFieldDictCache()
    {
      _fieldDict = null;
      _fieldDictIncludeAbstract = null;
    }

    /// <summary>
    /// Gathers allowed source configs registered for every id in the inherit chain and removes
    /// duplicates; a missing list contributes nothing.
    /// </summary>
    public ConfigAccessor[] allowConnectFromConfigs => _allowConnectFromConfigs ??= inheritChain.SelectManyOrEmpty(x => Util.configManager.allowConnectFromConfigsDict.Get(x.Key)).Distinct().ToArray();
    public string[] allowConnectToIds => this.GetFieldStringArray(ConfigIds.field_allowConnectToId, ref _allowConnectToIds);
    public bool isUseBuffSystem => _isUseBuffSystem ??= ConfigAccessor.useBuffSystemTypeIds.Any(IsType);
    public bool isDebuff => this.IsType(ConfigIds.type_Debuff);
    public bool isBuff => this.IsType(ConfigIds.type_Buff);
    public bool isSeal => this.IsType(ConfigIds.type_Seal);
    public bool isConsumable => this.IsType(ConfigIds.type_Consumable);
    public bool isImmedItem => this.IsType(ConfigIds.type_ImmedItem);
    public bool isPositiveBuff => this.IsType(ConfigIds.type_PositiveBuff);
    public bool isArtifact => this.IsType(ConfigIds.type_Artifact);
    public bool isSystemItem => this.IsType(ConfigIds.type_SystemItem);
    public string[] emitSoundIds => this.GetFieldStringArray(ConfigIds.field_emitSoundIds, ref _emitSoundIds);
    public string[] hitSoundIds => this.GetFieldStringArray(ConfigIds.field_hitSoundIds, ref _hitSoundIds);
    public string[] genericFieldArgs => this.GetFieldStringArray(ConfigIds.field_genericFieldArgs, ref _genericFieldArgs);
    public GroupedStringList slotLimitedItemTypeIds => _slotLimitedItemTypeIds ??= this.GetFieldGroupedStringList(ConfigIds.field_slotLimitedItemTypeIds);
    public GroupedStringList slotEffectiveItemTypeIds => _slotEffectiveItemTypeIds ??= this.GetFieldGroupedStringList(ConfigIds.field_slotEffectiveItemTypeIds);
    /// <summary>
    /// Cached once found; with no script registered for this id, the lookup repeats on each access.
    /// </summary>
    public FieldScript fieldScript => _fieldScript ??= Singleton<ScriptManager>.Instance?.fieldScripts?.TryGetValue(this.id);
    public bool showNameUITextOnPickup => _showNameUITextOnPickup ??= GetFieldValue(ConfigIds.field_showNameUITextOnPickup);
    /// <summary>
    /// Falls back to the static defaultMaxStar when the field is absent.
    /// </summary>
    public int maxStar => GetFieldInt(ConfigIds.field_maxStar, defaultMaxStar);
    public string battleMusicId => GetFieldValue(ConfigIds.field_battleMusicId);
    public string bossBattleMusicId => GetFieldValue(ConfigIds.field_bossBattleMusicId);
    public string eliteBattleMusicId => GetFieldValue(ConfigIds.field_eliteBattleMusicId);
    public string nonBattleMusicId => GetFieldValue(ConfigIds.field_nonBattleMusicId);
    public bool buffUseBattleTime => _buffUseBattleTime ??= GetFieldValue(ConfigIds.field_buffUseBattleTime);
    public string gameModeId => _gameModeId ??= GetFieldValue(ConfigIds.field_gameModeId);
    public bool isInningStatItem => _isInningStatItem ??= IsType(ConfigIds.type_InningStatItem);
    public bool isPersistentItem => _isPersistentItem ??= GetFieldValue(ConfigIds.field_isPersistentItem);
    public bool isPersistentItemInCurrentDifficulty => _isPersistentItemInCurrentDifficulty ??= GetFieldValue(ConfigIds.field_isPersistentItemInCurrentDifficulty);
    public bool isPersistentItemInCurrentCharacterDifficulty => _isPersistentItemInCurrentCharacterDifficulty ??= GetFieldValue(ConfigIds.field_isPersistentItemInCurrentCharacterDifficulty);
    public string recipeResultId => GetFieldValue(ConfigIds.field_recipeResultId);
    /// <summary>
    /// Reads nine fixed ingredient slots in order and drops empty ones, so gaps between slots close
    /// up.
    /// </summary>
    public string[] recipeIngredientIds => _recipeIngredientIds ??= (new string[] {
      GetFieldValue(ConfigIds.field_recipeIngredientId0),
      GetFieldValue(ConfigIds.field_recipeIngredientId1),
      GetFieldValue(ConfigIds.field_recipeIngredientId2),
      GetFieldValue(ConfigIds.field_recipeIngredientId3),
      GetFieldValue(ConfigIds.field_recipeIngredientId4),
      GetFieldValue(ConfigIds.field_recipeIngredientId5),
      GetFieldValue(ConfigIds.field_recipeIngredientId6),
      GetFieldValue(ConfigIds.field_recipeIngredientId7),
      GetFieldValue(ConfigIds.field_recipeIngredientId8),
    }).Where(x => x.IsNotNullOrEmpty()).ToArray();
    public int maxItemCountInInventory
    {
      get
      {
        // An explicit limit wins. Without it, the limit is the stage-scaled multiplier, and -1
        // means no limit.
        if (!TryGetFieldValue(ConfigIds.field_maxItemCountInInventory, out var value))
        {
          // 如果没有此 field 则不限制数量
          if (!TryGetFieldValue(ConfigIds.field_maxItemCountInInventoryBasedOnStageMul, out var mul) || (float)mul == 0) return -1;
          // Rounded up, so stage 3 with a multiplier of 1.5 gives ceil(4.5) = 5.
          return (int)Math.Ceiling(ConfigAccessor.stageNumber * mul.numberValue);
        }
        return (int)value;
      }
    }
    public bool maxItemCountInInventoryIncludeSameType => GetFieldValue(ConfigIds.field_maxItemCountInInventoryIncludeSameType);
    public GroupedStringList scenarioRelatedEntityIds => GetFieldValue(ConfigIds.field_scenarioRelatedEntityIds);

    /// <summary>
    /// Characters and weapons, including configs derived from them, count as connection roots.
    /// </summary>
    public bool isConnectionRoot => this.IsType(ConfigIds.type_Character) || this.IsType(ConfigIds.type_Weapon);

    public SealMap sealMap => Util.assetManager.Seal.Get(this.modelId, false);

    /// <summary>
    /// A config's chain contains its own id, so IsType with its own id is true; a null type id is
    /// never matched.
    /// </summary>
    public bool IsType(string typeId)
    {
      if (typeId == null) return false;
      return inheritChain?.ContainsKey(typeId) ?? false;
    }


    /// <summary>
    /// Matches this config's own id, any ancestor id, any tag, the resonance id (unless turned
    /// off), or the resolved rarity id.
    /// </summary>
    public bool IsInPool(string poolId, bool checkResonance = true) => poolId == id || IsType(poolId) || HasTag(poolId) || (checkResonance && resonanceId == poolId) || finalRarityId == poolId;

    public IReadOnlyCollection<ConfigAccessor> derivedConfigs => Util.configManager.derivedConfigsDict?.Get(this);
    /// <summary>
    /// A config counts as abstract as soon as any other config derives from it.
    /// </summary>
    public bool isAbstract => derivedConfigs?.Count > 0;

    public bool hideFieldsInUI => GetFieldValue(ConfigIds.field_hideFieldsInUI);

    public int phase => _phase ??= GetFieldValue(ConfigIds.field_phase);


    #region

    /// <summary>
    /// Follows inheritId from this config upward, so the dictionary is ordered from this config to
    /// the root.
    /// </summary>
    OrderedDictionary<string, ConfigAccessor> CreateInheritChain()
    {
      var d = new OrderedDictionary<string, ConfigAccessor>();
      var checkedIds = new HashSet<string>();
      var current = this;
      while (current != null)
      {
        // A repeated id means the inherit ids form a cycle; the error is logged and the chain
        // stops before the repeat.
        if (!checkedIds.Add(current.id))
        {
          Debug.LogError($"GetInheritChain loop detected: {current.id}, in {this}, current:{current.inheritId}");
          break;
        }
        d.Add(current.id, current);
        var id = current.inheritId;
        if (id.IsNullOrEmpty()) break;
        // Parent lookup logs its own error when the id is unknown; the loop then ends because
        // current is null.
        current = GetConfig(id);
        if (current == null)
        {
          Debug.LogError($"GetInheritChain failed: {id}, in {this}");
        }
      }
      return d;
    }
    public OrderedDictionary<string, ConfigAccessor> inheritChain => _inheritChain ??= CreateInheritChain();

    #endregion

    public GroupedStringList initialItemIds => GetFieldValue(ConfigIds.field_initialItemIds);

    public GroupedStringList peerIds => GetFieldValue(ConfigIds.field_peerIds);


    /// <summary>
    /// Parses once into the caller-owned cache and reuses the result afterwards.
    /// </summary>
    static Vector3 GetOrParse(ref Vector3? cache, string str)
    {
      return cache ??= str.ParseVector3();
    }

    /// <summary>
    /// Logs missing ids by default; callers that expect misses pass false.
    /// </summary>
    static ConfigAccessor GetConfig(string id, bool logError = true) => Util.configManager.GetConfig(id, logError);

    [DebugInfo]
    public string fieldsDebugString => _fieldsDebugString ??= fieldDictIncludeAbstract.Where(x => GetConfig(x.Key, false) != null).Select(x => GetConfig(x.Key, false)?.ToDebugString(x.Value)).JoinStrings("\n");

    public string ToDebugString(ConfigFieldValue fv)
    {
      // Group fields add their children on indented lines below the group's own line.
      return ToStringColored() + ": " + fv.ToDebugString() + ((object)fv.children != null ? "\n\t" + fv.children.Select(x => GetConfig(x.Key, false)?.ToDebugString(x.Value)).JoinStrings("\n\t") : null);
    }

    public string ToDebugString()
    {
      return ToStringColored() + "\n" + fieldsDebugString;
    }

    public string ToStringColored()
    {
      // The id is greyed with a rich-text color tag ahead of the name for debug display.
      return $"<color=#666666>[{id}]</color>" + name;
    }

    public override string ToString()
    {
      // Plain form used in log messages such as the inherit-chain errors.
      return $"[{id}]{name}";
    }
  }
}
