/*
 * Plain data holder that pairs a source and a target item with field values, a field filter and an
 * efficiency factor.
 */
using System;
using System.Collections.Generic;

namespace GameCore
{
    public class ItemEnchantment
    {
        public Item sourceItem;
        public Item targetItem;
        public string sourceIconId;
        public OrderedDictionary<string, ConfigFieldValue> fieldDict;
        public Func<EquippedField, bool> fieldFilter;
        public float efficiency;
    }
}
