/*
 * Groups the using character, the buff and a double count for adding a buff through an item.
 */
namespace GameCore
{
    public struct ItemAddBuffContext
    {
        public Character user;
        public Buff buff;
        public double count;
    }
}
