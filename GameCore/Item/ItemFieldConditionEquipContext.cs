/*
 * Carries an equipped field and its item, with a canEquip flag and helpers that read the field's
 * final value.
 */
namespace GameCore
{
    public class ItemFieldConditionEquipContext
    {
        public EquippedField field;
        public Item item;
        public bool canEquip;

        public string GetFieldValueString() => field.GetFinalValueString();
        public double GetFieldValueNumber() => field.GetFinalValueNumber();
    }
}
