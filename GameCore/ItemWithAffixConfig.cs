/*
 * Pairs the config accessor of an item with the config accessor of its affix.
 */
namespace GameCore
{
    public struct ItemWithAffixConfig
    {
        public ConfigAccessor itemConfig;
        public ConfigAccessor affixConfig;
    }
}
