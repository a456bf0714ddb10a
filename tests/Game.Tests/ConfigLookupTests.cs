using System;
using System.IO;
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The config lookups every job rests on, through the scene's ConfigManager on a small config document.
    public class ConfigLookupTests : TestWorld
    {
        const string document = baseFields + @"[field_order#顺序]
field_inheritId: type_Field
field_fieldType: Number

[field_randomWeight#随机权重]
field_inheritId: type_Field
field_fieldType: Number

[field_tagIds#标签]
field_inheritId: type_Field
field_fieldType: String

[field_rarityId#稀有度]
field_inheritId: type_Field
field_fieldType: ObjId

[type_Rarity#稀有度]

[rarity_Common#普通]
field_inheritId: type_Rarity
field_order: 0

[rarity_Rare#稀有]
field_inheritId: type_Rarity
field_order: 1

[type_Item#物品]

[type_Weapon#武器]
field_inheritId: type_Item

[item_sword#剑]
field_inheritId: type_Weapon
field_randomWeight: 1
field_rarityId: rarity_Rare

[item_bow#弓]
field_inheritId: type_Weapon
field_randomWeight: 3
field_rarityId: rarity_Common

[item_apple#苹果]
field_inheritId: type_Item
field_randomWeight: 1
field_tagIds: tag_food

[item_stone#石头]
field_inheritId: type_Item
field_randomWeight: 0
field_tagIds: tag_food
";

        public ConfigLookupTests() => BuildScene(("Config/lookup.cfg", document));

        static string[] Ids(System.Collections.Generic.IEnumerable<ConfigAccessor> configs) => configs.Select(x => x.id).OrderBy(x => x).ToArray();

        [Fact]
        public void GetConfig_finds_a_config_by_id_and_by_name()
        {
            var sword = Util.GetConfig("item_sword");

            Assert.Equal("剑", sword.name);
            Assert.Same(sword, Util.GetConfig("剑"));
            Assert.Same(sword, "剑".GetConfig());
            Assert.Null(Util.GetConfig("item_missing", false));
            Assert.Null(Util.GetConfig(null, false));
        }

        [Fact]
        public void GetConfigs_by_type_lists_the_non_abstract_configs_below_it()
        {
            Assert.Equal(new[] { "item_apple", "item_bow", "item_stone", "item_sword" }, Ids(Util.GetConfigs("type_Item")));
            Assert.Equal(new[] { "item_bow", "item_sword" }, Ids(Util.GetConfigs("type_Weapon")));
            Assert.Equal(new[] { "item_bow" }, Ids(Util.GetConfigs("type_Weapon", filter: x => x.randomWeight > 1)));
            Assert.Contains(Util.GetConfigs(), x => x.id == "type_Weapon");
            Assert.Empty(Util.GetConfigs("type_missing"));
        }

        [Fact]
        public void A_pool_is_a_type_a_tag_or_a_rarity_and_holds_only_what_may_appear()
        {
            Assert.Equal(new[] { "item_apple", "item_bow", "item_sword" }, Ids(Util.GetConfigsInPool("type_Item")));
            Assert.Equal(new[] { "item_apple" }, Ids(Util.GetConfigsInPool("tag_food")));
            Assert.Equal(new[] { "item_sword" }, Ids(Util.GetConfigsInPool("rarity_Rare")));
            Assert.Equal(new[] { "item_sword" }, Ids(Util.GetConfigsInPool("type_Weapon", 0, x => x.finalRarityId == "rarity_Rare")));
        }

        [Fact]
        public void Random_in_pool_follows_the_weights_and_repeats_for_the_same_seed()
        {
            string[] Draw(int seed)
            {
                var random = new System.Random(seed);
                return Enumerable.Range(0, 400).Select(_ => Util.GetConfigRandomInPool("type_Item", null, random).id).ToArray();
            }

            var draws = Draw(7);
            Assert.Equal(draws, Draw(7));
            Assert.DoesNotContain("item_stone", draws);
            Assert.True(draws.Count(x => x == "item_bow") > 2 * draws.Count(x => x == "item_sword"));
            Assert.Equal(new[] { "item_apple", "item_bow", "item_sword" }, draws.Distinct().OrderBy(x => x).ToArray());
            Assert.Null(Util.GetConfigRandomInPool("tag_missing", null, new System.Random(1)));
        }

        [Fact]
        public void Random_in_pool_or_self_keeps_a_concrete_config_and_picks_below_an_abstract_one()
        {
            Assert.Equal("item_stone", Util.GetConfigRandomInPoolOrSelf("item_stone").id);
            var picks = Enumerable.Range(0, 50).Select(i => Util.GetConfigRandomInPoolOrSelf("type_Weapon", null, new System.Random(i)).id).Distinct().OrderBy(x => x);
            Assert.Equal(new[] { "item_bow", "item_sword" }, picks);
            Assert.Null(Util.GetConfigRandomInPoolOrSelf("item_missing"));
        }

        [Fact]
        public void Rarities_are_found_by_their_order()
        {
            Assert.Equal("rarity_Common", Util.GetRarityByIndex(0).id);
            Assert.Equal("rarity_Rare", Util.GetRarityByIndex(1).id);
            Assert.Null(Util.GetRarityByIndex(2));
        }
    }
}
