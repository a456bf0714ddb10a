/*
 * Node kinds for a seal map, stored in a byte each; Empty is 0, the default of an unset value.
 */
namespace GameCore
{
    public enum SealMapNodeType : byte
    {
        Empty,
        Item,
        ConnectionCross,
        ConnectionBackslash,
        ConnectionSlash,
    }
}
