/*
 * Kinds of value a config field can hold: text, number, boolean, or an asset or object ID.
 */
namespace GameCore
{
    public enum ConfigFieldValueType
    {
        String,
        Number,
        Bool,
        AssetId,
        ObjId,
    }
}
