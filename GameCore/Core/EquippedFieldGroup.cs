using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
	/// <summary>
	/// 已装备的字段组（一个物品的字段，或一个字段的子字段）
	/// </summary>
	public class EquippedFieldGroup
	{
		private readonly List<EquippedField> fields = new List<EquippedField>();

		/// <summary>
		/// 拥有此组的字段，物品的根组为null
		/// </summary>
		public EquippedField parentField { get; private set; }

		private Item _selfItem;

		public Item selfItem
		{
			get { return _selfItem ?? parentField?.selfItem; }
			set { _selfItem = value; }
		}

		private Item _sourceItem;

		public Item sourceItem
		{
			get { return _sourceItem ?? parentField?.sourceItem; }
			set { _sourceItem = value; }
		}

		public EquippedFieldGroup(EquippedField parentField = null)
		{
			this.parentField = parentField;
		}

		public int fieldCount => fields.Count;

		public List<EquippedField> GetFields()
		{
			return fields;
		}

		public EquippedField FindField(string fieldId)
		{
			return fields.Find(x => x.fieldId == fieldId);
		}

		public EquippedField GetOrCreateField(string fieldId)
		{
			var field = FindField(fieldId);
			if (field == null)
			{
				field = new EquippedField(this, fieldId);
				fields.Add(field);
			}

			return field;
		}

		//把other的字段值加到本组的同名字段上，没有则新建
		public void EquipFrom(EquippedFieldGroup other, bool useRootValue = false,
			Func<EquippedField, bool> filter = null, Action<EquippedField> prepareFieldValue = null,
			Func<EquippedField, string> getOperationUIText = null,
			Func<EquippedField, string> makeOperationSpriteId = null)
		{
			if (other == null)
				return;
			foreach (var otherField in other.fields.ToArray())
			{
				if (filter != null && !filter(otherField))
					continue;
				prepareFieldValue?.Invoke(otherField);
				if (otherField.rootValue == null && otherField.equippedValue == null && otherField.childGroup == null)
					continue;
				GetOrCreateField(otherField.fieldId).EquipFrom(otherField, filter, getOperationUIText, useRootValue,
					makeOperationSpriteId);
			}
		}

		public void EquipTo(VarDict varDict)
		{
			foreach (var field in fields)
				field.EquipTo(varDict);
		}

		public EquippedFieldGroup Clone()
		{
			var group = new EquippedFieldGroup(parentField) { _selfItem = _selfItem, _sourceItem = _sourceItem };
			foreach (var field in fields)
			{
				var clone = field.Clone();
				clone.parentGroup = group;
				group.fields.Add(clone);
			}

			return group;
		}
	}

	/// <summary>
	/// 按id加在字段上的修正值
	/// </summary>
	public struct EquipModifier
	{
		public string id;
		public double value;

		public EquipModifier(string id, double value)
		{
			this.id = id;
			this.value = value;
		}
	}
}
