/*
 * Represents one field equipped on an item: an id, its config (loaded on first use), a base layer
 * in rootValue and an accumulated bonus layer in equippedValue, plus an optional child group of
 * nested fields. Values arrive through the constructor's ConfigFieldValue or through EquipFrom,
 * which merges another field's layers and child group into this one and may record UI operation
 * texts. They are read back through GetFinalValueNumber, the string and list getters, EquipTo into
 * a VarDict, and the UI text builders. The constructor sets parentGroup before fieldScript.TryInit
 * runs, so the script can already reach the parent group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// 已装备的字段
	/// </summary>
	public partial class EquippedField
	{
		private ConfigAccessor _fieldConfig;

		public string fieldId { get; private set; }

		public ConfigAccessor fieldConfig
		{
			// The config is cached once Util.GetConfig returns non-null; a null result is stored
			// as null, so the lookup runs again on the next access.
			get { return _fieldConfig ?? (_fieldConfig = Util.GetConfig(fieldId)); }
		}

		public FieldScript fieldScript
		{
			get { return fieldConfig?.fieldScript; }
		}

		/// <summary>
		/// Base layer of the value; GetFinalValueNumber scales it by equippedValue's percent before
		/// adding equippedValue's flat number.
		/// </summary>
		public EquippedFieldValue rootValue;

		public EquippedFieldValue rootValueOrNew
		{
			get { return rootValue ?? (rootValue = new EquippedFieldValue()); }
		}

		/// <summary>
		/// Bonus layer built up by EquipFrom merges; SetToDisallowPowerup drops it and keeps
		/// rootValue.
		/// </summary>
		public EquippedFieldValue equippedValue;

		public EquippedFieldValue equippedValueOrNew
		{
			get { return equippedValue ?? (equippedValue = new EquippedFieldValue()); }
		}

		/// <summary>
		/// 在UI中的排序
		/// </summary>
		public float orderInUI => fieldConfig?.GetFieldFloat(ConfigIds.field_orderInUI) ?? 0;

		/// <summary>
		/// 父级字段组
		/// </summary>
		public EquippedFieldGroup parentGroup { get; internal set; }

		/// <summary>
		/// 子级字段组
		/// </summary>
		public EquippedFieldGroup childGroup { get; private set; }

		public EquippedFieldGroup childGroupOrNew
		{
			get { return childGroup ?? (childGroup = new EquippedFieldGroup(this)); }
		}

		private Item _selfItem;

		/// <summary>
		/// 关联自身的Item
		/// </summary>
		public Item selfItem
		{
			// With no item set on this field, the parent group's selfItem is used; this is null
			// when there is no parent group.
			get { return _selfItem ?? parentGroup?.selfItem; }
			set { _selfItem = value; }
		}

		private Item _sourceItem;

		/// <summary>
		/// 来源item，可能来自下级的Item
		/// </summary>
		public Item sourceItem
		{
			get { return _sourceItem ?? parentGroup?.sourceItem; }
			set { _sourceItem = value; }
		}

		public bool disallowPowerup { get; private set; }

		/// <summary>
		/// Once set, every later EquipFrom call returns at once, and GetUIText shows the no-powerup
		/// marker instead of the min/max range.
		/// </summary>
		public void SetToDisallowPowerup()
		{
			disallowPowerup = true;
			equippedValue = null;
		}

		public double valueNumber => GetFinalValueNumber();
		public string valueString => GetValueConfigId();

		public GroupedStringList valueGroupedStringList => GetFinalValueGroupedStringList();

		public EquippedField(EquippedFieldGroup parent, string fieldId) : this(parent, fieldId, null, false)
		{
		}

		public EquippedField(EquippedFieldGroup parent, string fieldId, ConfigFieldValue? value,
			bool useRootValue)
			: this(parent, fieldId, null, value, useRootValue)
		{
		}

		private EquippedField(EquippedFieldGroup parent, string fieldId, ConfigAccessor fieldConfig,
			ConfigFieldValue? value, bool useRootValue)
		{
			this.fieldId = fieldId;
			_fieldConfig = fieldConfig;

			//控制脚本必须初始化！
			parentGroup = parent;

			// The value is written before TryInit so the field script sees it during
			// initialisation.
			if (value.HasValue)
				EquipFromConfigFieldValue(value.Value, useRootValue);

			fieldScript?.TryInit(this);
		}

		private string _rootOperationUIText;

		public string rootOperationUIText
		{
			get { return _rootOperationUIText; }
			set { _rootOperationUIText = value; }
		}

		private List<string> _operationUITexts;

		public List<string> operationUITexts
		{
			get { return _operationUITexts ?? (_operationUITexts = new List<string>()); }
		}

		private string _sourceIconId;

		public string sourceIconId
		{
			get { return _sourceIconId; }
			set { _sourceIconId = value; }
		}

		private AgsAction<ItemPostEquipContext> _postEquip;

		public AgsAction<ItemPostEquipContext> postEquip
		{
			get { return _postEquip ?? (_postEquip = new AgsAction<ItemPostEquipContext>()); }
		}

		public void PostEquip(ItemPostEquipContext equipCtx)
		{
			// A condition field whose condition fails for its own item fires no handlers, and
			// neither does a field marked disallowPostEquipToSelf when the context belongs to that
			// same item.
			if ((fieldConfig?.isConditionField ?? false) && !CheckCondition(selfItem))
				return;
			if ((fieldConfig?.disallowPostEquipToSelf ?? false) && ReferenceEquals(selfItem, equipCtx.selfItem))
				return;
			_postEquip?.Invoke(equipCtx);
		}

		public void Multiply(double v)
		{
			rootValue?.Multiply(v);
			equippedValue?.Multiply(v);
		}

		public void ClearValue()
		{
			rootValue = null;
			equippedValue = null;
		}

		public void ApplyRootPercent()
		{
			rootValue?.ApplyPercent();
			// Recurses into child fields, so the whole subtree applies its root percents.
			childGroup?.GetFields()?.Foreach(x => x?.ApplyRootPercent());
		}

		/// <summary>
		/// Static switch shared by every instance; while false, EquipFrom merges values but records
		/// no operation texts or source icon.
		/// </summary>
		internal static bool allowBuildUIInfo;

		//使用other的value并做一些操作，去掉自己的value，自己变为other的样子
		public void EquipFrom(EquippedField otherField, Func<EquippedField, bool> filter = null,
			Func<EquippedField, string> getOperationUIText = null,
			bool useRootValue = false, Func<EquippedField, string> getSourceIconId = null)
		{
			if (otherField == null)
				return;

			if (disallowPowerup)
				return;

			// When the source item's config asks for it and this field's item is a connection
			// root, the source's root layer is merged into this root layer; rootValueOrNew also
			// creates an empty root on the source field if it had none.
			var applyFieldValuesToRoot = otherField.selfItem?.config?.applyFieldValuesToRoot ==
			                             true && selfItem?.isConnectionRoot == true;
			if (applyFieldValuesToRoot)
			{
				rootValueOrNew.EquipFrom(otherField.rootValueOrNew);
			}
			else
			{
				// Otherwise both of the source's layers are merged into one target: this root when
				// useRootValue is set, else this equipped layer.
				var valueOwner = useRootValue ? rootValueOrNew : equippedValueOrNew;
				if (otherField.rootValue != null)
					valueOwner.EquipFrom(otherField.rootValue);
				if (otherField.equippedValue != null)
					valueOwner.EquipFrom(otherField.equippedValue);
			}

			if (allowBuildUIInfo && !useRootValue)
			{
				var operationText = getOperationUIText?.Invoke(otherField);
				var sourceIconId = getSourceIconId?.Invoke(otherField);
				// With no text callback result, a default is built from the source's merged value,
				// prefixed by the icon from getSourceIconId or by the source item's icon/display
				// text.
				if (operationText == null && otherField.sourceItem != null)
				{
					operationText =
						otherField.GetFinalValueOperationUIText((sourceIconId?.AddRichTagSpriteName()) ??
						                                        otherField.sourceItem?.iconRichTextAndDisplayNameIfNoImage,
							true, !applyFieldValuesToRoot);
				}

				if (operationText != null)
				{
					// Texts from root-applied merges go first in the list, and other merges are
					// appended in call order.
					if (applyFieldValuesToRoot)
						operationUITexts.Insert(0, operationText);
					else
						operationUITexts.Add(operationText);
				}

				// Overwritten on each recorded merge, even with null, so only the latest source's
				// icon remains.
				this.sourceIconId = sourceIconId;
			}

			if (otherField.childGroup != null)
			{
				// The child group is created on demand and merged with the same filter, text
				// callback and useRootValue.
				childGroupOrNew.EquipFrom(otherField.childGroup, useRootValue: useRootValue, filter: filter,
					getOperationUIText: getOperationUIText);
			}
		}

		public bool IsType(string typeId)
		{
			return fieldConfig?.IsType(typeId) == true;
		}

		public override string ToString()
		{
			return GetUIText();
		}

		public IEnumerable<string> GetValueConfigIds()
		{
			// Only object-id field types yield anything; ids come in this order: root string, root
			// list keys, equipped string, equipped list keys.
			if (!fieldConfig.fieldTypeIsObjId)
				yield break;
			if (rootValue?.stringValue != null)
				yield return rootValue.stringValue;
			if (rootValue?.groupedStringListValue != null)
				foreach (var x in rootValue.groupedStringListValue)
					yield return x.key;
			if (equippedValue?.stringValue != null)
				yield return equippedValue.stringValue;
			if (equippedValue?.groupedStringListValue != null)
				foreach (var x in equippedValue.groupedStringListValue)
					yield return x.key;
		}

		public string GetValueConfigId()
		{
			// Returns null when the sequence is empty.
			return GetValueConfigIds()?.FirstOrDefault();
		}

		public double GetFinalValueNumber()
		{
			// Example: root 100, equipped percent 10 and number 5 gives 100 + 10 = 110, then 115;
			// a configured max of 112 clamps it to 112.
			var number = rootValue?.numberValue ?? 0;
			if (equippedValue != null)
			{
				if (equippedValue.percentNumberValue.HasValue)
					number = number + number * equippedValue.percentNumberValue.Value * 0.01;

				if (equippedValue.numberValue.HasValue)
					number = number + equippedValue.numberValue.Value;
			}

			if (fieldConfig?.TryGetFieldValue(ConfigIds.field_minValue, out var minValue) == true)
				number = Math.Max(number, (double)minValue);

			if (fieldConfig?.TryGetFieldValue(ConfigIds.field_maxValue, out var maxValue) == true)
				number = Math.Min(number, (double)maxValue);

			return number;
		}

		public string GetFinalValueString()
		{
			// An equipped string takes precedence over the root string.
			return equippedValue?.stringValue ?? rootValue?.stringValue;
		}

		public GroupedStringList GetFinalValueGroupedStringList()
		{
			// Equipped list elements are passed first and root elements second.
			return GroupedStringList.ConcatElements(equippedValue?.groupedStringListValue,
				rootValue?.groupedStringListValue);
		}

		public void EquipFromConfigFieldValue(ConfigFieldValue v, bool useRootValue = false)
		{
			// Unsupported value kinds are logged and not written.
			if (!ConfigFieldValueUtil.EquipFromConfigFieldValue(useRootValue ? rootValueOrNew : equippedValueOrNew, v))
				Debug.LogError($"Not supported field:{v}");
		}

		public bool CheckCondition(Item item)
		{
			// Non-condition fields always report false; otherwise the field script, invoked by
			// fieldId, sets canEquip on the context.
			if (!fieldConfig.isConditionField)
				return false;
			var c = new ItemFieldConditionEquipContext() {field = this, item = item};
			Util.InvokeFieldScript(fieldId, c);
			return c.canEquip;
		}

		public void EquipTo(VarDict varDict)
		{
			// Writes root before equipped and then the child group, all under this field's id.
			rootValue?.EquipTo(varDict, fieldId);
			equippedValue?.EquipTo(varDict, fieldId);
			childGroup?.EquipTo(varDict);
		}

		public string GetUITextWithChildren()
		{
			var sb = new StringBuilder();
			sb.Append(GetUIText());
			// Each child appears on its own line, indented by a tab.
			if (childGroup?.fieldCount > 0)
			{
				sb.Append("\n");
				sb.Append(childGroup.GetFields().Select(x => "\t" + x.GetUIText()).JoinStrings("\n"));
			}

			return sb.ToString();
		}

		public string GetUIText()
		{
			var sb = new StringBuilder();
			var c = fieldConfig;
			sb.Append(c?.GetFieldText(GetValueUIText(), this));

			if (disallowPowerup)
			{
				sb.Append("(禁止提升)".Localize().AddRichTagAlpha(0.5f));
			}
			else
			{
				// A missing config yields the default pair, so both bounds are null and no range
				// is shown.
				var (minValue, maxValue) = c?.GetMinMaxValue() ?? default;
				if (minValue != null || maxValue != null)
				{
					// The range is shown only for a connection-root item that has some value.
					// Example: min 0 and max 100 append "(0~100)". With only one bound, that
					// bound's display name comes first, as in "name:0".
					if (rootValue != null || equippedValue != null)
					{
						//有增益或减益
						if (selfItem?.isConnectionRoot ?? false)
						{
							//在matrix中~
							sb.Append(" <color=#ffffff77>(");
							var minField = Util.GetConfig(ConfigIds.field_minValue);
							var maxField = Util.GetConfig(ConfigIds.field_maxValue);
							var minName = minField?.finalDisplayName;
							var maxName = maxField?.finalDisplayName;
							if (minValue != null && maxValue != null)
							{
								EquippedFieldValue.AppendUINumber(sb, minValue.Value, false, false, c);
								sb.Append("~");
								EquippedFieldValue.AppendUINumber(sb, maxValue.Value, false, false, c);
							}
							else if (minValue != null)
							{
								sb.Append(minName);
								sb.Append(":");
								EquippedFieldValue.AppendUINumber(sb, minValue.Value, false, false, c);
							}
							else if (maxValue != null)
							{
								sb.Append(maxName);
								sb.Append(":");
								EquippedFieldValue.AppendUINumber(sb, maxValue.Value, false, false, c);
							}

							sb.Append(")</color>");
						}
					}
				}
			}

			return sb.ToString();
		}

		public string GetValueUIText()
		{
			// When the root permits a plus sign and a bonus exists, the merged value of both
			// layers is rendered instead of the separate parts.
			if (rootValue?.allowUIPlusChar == true && equippedValue != null)
			{
				var finalValue = GetFinalValue();
				finalValue.allowUIPlusChar = true;
				return finalValue.GetUIString(fieldConfig);
			}

			return _GetValueUIText();
		}

		private string _GetValueUIText()
		{
			var sb = new StringBuilder();

			//Number是计算出来的数值
			//Value是表示（结果）的字符串
			var number = false;
			// The root is rendered as a number only when the equipped layer has no string and is
			// not a numeric value on a bool field.
			if (equippedValue?.stringValue != null)
			{
			}
			else if (fieldConfig?.fieldTypeIsBool == true && equippedValue?.numberValue != null)
			{
			}
			else
			{
				number = true;
			}

			if (number && rootValue != null)
			{
				var applyFieldValuesToRoot = selfItem?.config?.applyFieldValuesToRoot == false;
				rootValue?.AppendUIString(sb, applyFieldValuesToRoot, fieldConfig);
			}

			if (equippedValue?.stringValue != null)
			{
				sb.Append(equippedValue?.GetDisplayStringValue(fieldConfig));
			}
			else if (equippedValue?.groupedStringListValue != null)
			{
				sb.Append(equippedValue?.GetDisplayStringListValueString(fieldConfig));
			}
			else if (equippedValue?.numberValue != null || equippedValue?.percentNumberValue != null)
			{
				var allowPlus = fieldConfig?.disallowPlusSymbolInUI == false;

				// Without a root, the equipped percent and number are printed as they are, percent
				// first with a "%" suffix.
				if (rootValue == null)
				{
					if (equippedValue?.percentNumberValue != null)
					{
						EquippedFieldValue.AppendUINumber(sb, equippedValue?.percentNumberValue ?? 0, allowPlus, fieldConfig);
						sb.Append("%");
					}

					if (equippedValue?.numberValue != null)
					{
						EquippedFieldValue.AppendUINumber(sb, equippedValue?.numberValue ?? 0, allowPlus, fieldConfig);
					}
				}
				else
				{
					//比较最终结果的差
					var hasRootPercent = rootValue.percentNumberValue != null;
					// A root percent is turned into a fraction, such as 30 into 0.3; otherwise the
					// root number is used.
					var rootNumber = hasRootPercent ? rootValue.percentNumberValue * 0.01f : rootValue.numberValue;
					var number1 = rootNumber ?? 0;
					var number2 = number1;

					if (equippedValue?.percentNumberValue != null)
					{
						//百分比乘上一级值
						number2 += (hasRootPercent ? 1 : number1) * equippedValue?.percentNumberValue * 0.01f ?? 0;
					}

					if (equippedValue?.numberValue != null)
					{
						//(增加)加上百分比..假设加值是x...(x + x*y%)-x
						number2 += equippedValue?.numberValue ?? 0;
					}

					// Only the net change is shown, which is 13 in the example; for root 30% plus
					// equipped 20%, it is 0.5 - 0.3 = 0.2.
					var diff = number2 - number1;

					// A zero change prints nothing; the last argument is true for a percent root
					// or a field configured to show as a percent.
					if (diff != 0)
						EquippedFieldValue.AppendUINumber(sb, diff, allowPlus, fieldConfig,
							hasRootPercent || fieldConfig.fieldShowAsPercent);
				}
			}

			return sb.ToString();
		}

		private EquippedFieldValue GetFinalValue()
		{
			// Merges root first and equipped second into a new value, so neither layer of this
			// field is changed.
			var v = new EquippedFieldValue();
			if (rootValue != null)
				v.EquipFrom(rootValue);
			if (equippedValue != null)
				v.EquipFrom(equippedValue);
			return v;
		}

		/// <summary>
		/// 获取最终的操作说明UI文本，比如：10+10%
		/// </summary>
		/// <returns></returns>
		public string GetFinalValueOperationUIText(string sourceText, bool allowUIPlusChar = true,
			bool allowColor = true)
		{
			// Returns null when there are no values, so EquipFrom records no text for such a
			// source.
			if (rootValue == null && equippedValue == null)
				return null;
			var sb = new StringBuilder();
			var v = GetFinalValue();
			v.allowUIPlusChar = allowUIPlusChar;
			sb.Append(sourceText);
			v.AppendUIOperationUIText(sb, fieldConfig, allowColor);
			return sb.ToString();
		}

		public EquippedField Clone()
		{
			// Values, child group and operation texts are copied through Clone or ToList; the
			// parent group, config and item references are shared.
			return new EquippedField(parentGroup, fieldId, _fieldConfig, null, false)
			{
				rootValue = rootValue?.Clone(), equippedValue = equippedValue?.Clone(),
				childGroup = childGroup?.Clone(),
				_operationUITexts = _operationUITexts?.ToList()
			};
		}
	}
}
