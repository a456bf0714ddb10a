using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
	/// <summary>
	/// 字段脚本使用的部分：装备后回调、按id的修正值、吸收其他道具的字段
	/// </summary>
	public partial class EquippedField
	{
		public string id => fieldId;

		public string nameString => fieldConfig?.name;

		private Item _valueItem;

		/// <summary>
		/// 字段值所指的道具
		/// </summary>
		public Item valueItemVar => _valueItem?.id == valueString ? _valueItem : _valueItem = Item.Create(valueString);

		public void OnPostEquip(Action<ItemPostEquipContext> action)
		{
			postEquip.AddListener(action);
		}

		private Dictionary<string, double> _modifiers;

		/// <summary>
		/// 最终数值加上按id记下的修正值
		/// </summary>
		public double GetFinalValueDouble()
		{
			return GetFinalValueNumber() + (_modifiers?.Values.Sum() ?? 0);
		}

		public bool TryUpdateModifier(EquipModifier modifier)
		{
			_modifiers ??= new Dictionary<string, double>();
			if (_modifiers.TryGetValue(modifier.id, out var old) && old == modifier.value)
				return false;
			_modifiers[modifier.id] = modifier.value;
			return true;
		}

		public bool TryRemoveModifier(string modifierId)
		{
			return _modifiers?.Remove(modifierId) == true;
		}

		/// <summary>
		/// 把相邻的、在池中的道具的字段加到装备信息中
		/// </summary>
		public void Absorb(ItemPostEquipContext ctx, ConfigFieldValue pools)
		{
			var item = ctx.selfItem;
			if (item == null || ctx.equipInfo == null)
				return;
			foreach (var other in item.GetNearbyItems(x => x.IsInAnyPool(pools)).ToArray())
			{
				ctx.equipInfo.EquipFrom(other.CreateEquipInfoNoConnection(true, true, true, false),
					filter: f => f.fieldConfig?.canProcessFieldValue == true);
			}
		}
	}
}
