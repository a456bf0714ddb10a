using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Fields whose FieldInitializers join was wrong or empty, run through the equip path of a character's grid.
    public class FieldJoinTests : TestWorld
    {
        static readonly string[] countFields =
        {
            "field_halveBasedOnNearbyItemCount", "field_powerupBasedOnItemsSold", "field_boostBasedOnItemsSold",
            "field_powerupBasedOnLinkedToThisItemCount", "field_boostBasedOnLinkedToThisItemCount",
            "field_powerupBasedOnLinkedItemTotalStarCount", "field_boostBasedOnLinkedItemTotalStarCount",
            "field_powerupBasedOnLinkedItemTotalPrice", "field_powerupBasedOnSurroundingItemsTotalPrice",
            "field_powerupBasedOnSurroundingItemCount", "field_boostBasedOnSurroundingItemCount",
            "field_boostBasedOnLinkedItemTotalPrice", "field_powerupBasedOnLinkedItemCount", "field_boostBasedOnLinkedItemCount",
            "field_powerupBasedOnBuyItemCount", "field_boostBasedOnBuyItemCount", "field_powerupBasedOnSellItemCount",
        };

        static string Field(string id, string type, string more = "") => $"[{id}#{id}]\nfield_inheritId: type_Field\nfield_fieldType: {type}\n{more}\n";

        static readonly string document = baseFields
            + string.Concat(new[] { "field_maxHp", "field_maxMp", "field_openedPortCount", "field_maxStar", "field_price", "field_armor",
                "field_continueRecoverArmorCount", "field_continueRecoverArmorCountPercent", "field_incrMpPercentOnTakeDamage",
                "field_attackWithMaster" }.Select(x => Field(x, "Number")))
            + string.Concat(countFields.Select(x => Field(x, "ObjId")))
            + Field("field_fieldIsList", "Bool") + Field("field_modelEffectIds", "String", "field_fieldIsList: 1\n")
            + @"[type_Item#物品]

[type_Entity#实体]
field_inheritId: type_Item

[type_Buff#增益]
field_inheritId: type_Entity

[item_armor#护甲]
field_inheritId: type_Buff

[type_Character#角色]
field_inheritId: type_Entity

[type_PlayerCharacter#玩家角色]
field_inheritId: type_Character

[chr_hero#勇者]
field_inheritId: type_PlayerCharacter
field_maxHp: 100
field_maxMp: 20
field_armor: 4
field_openedPortCount: 4

[chr_imp#小鬼]
field_inheritId: type_Character
field_attackWithMaster: 1

[chr_lazyImp#懒小鬼]
field_inheritId: type_Character

[item_herb#草药]
field_inheritId: type_Item
field_openedPortCount: 2
field_maxStar: 2
field_price: 2
"
            + string.Concat(countFields.Select(x => ItemWith("item_" + x, x, "item_herb")))
            + ItemWith("item_armorRing", "field_continueRecoverArmorCount", "10") + ItemWith("item_armorCharm", "field_continueRecoverArmorCountPercent", "0.5")
            + ItemWith("item_manaRing", "field_incrMpPercentOnTakeDamage", "0.25") + ItemWith("item_ghostMask", "field_modelEffectIds", "ghost");

        // an item with two ports (left, right), 10 max hp and the field
        static string ItemWith(string id, string fieldId, string value) => $"\n[{id}#{id}]\nfield_inheritId: type_Item\nfield_openedPortCount: 2\nfield_maxHp: 10\n{fieldId}: {value}\n";

        public FieldJoinTests() => BuildScene(("Config/items.cfg", document), ("Entity/type_Entity.prefab", ""), ("CorePrefab/stage.prefab", ""));

        static readonly Vector3Int right = new Vector3Int(1, 0, 0);

        static PlayerCharacter CreateHero()
        {
            var hero = Entity.Create<PlayerCharacter>("chr_hero", Vector3.zero);
            hero.inventoryOrCreate.allowRefreshConnections = true;
            return hero;
        }

        static PlayerCharacter EquipOnHero(string itemId)
        {
            var hero = CreateHero();
            hero.inventory.ForceSetItem(right, Item.Create(itemId));
            hero.inventory.RefreshNow();
            return hero;
        }

        // hero (0,0) - herb (1,0) - item (2,0) - herb (3,0) in a row, linked through their ports; a herb above
        // the item is nearby but not linked. The linked herb is one star up; the shop sold 2 herbs and bought 3.
        [Theory]
        [InlineData("field_halveBasedOnNearbyItemCount", 110 * 0.125)]
        [InlineData("field_powerupBasedOnItemsSold", 130)]
        [InlineData("field_boostBasedOnItemsSold", 112)]
        [InlineData("field_powerupBasedOnLinkedToThisItemCount", 120)]
        [InlineData("field_boostBasedOnLinkedToThisItemCount", 111)]
        [InlineData("field_powerupBasedOnLinkedItemTotalStarCount", 120)]
        [InlineData("field_boostBasedOnLinkedItemTotalStarCount", 111)]
        [InlineData("field_powerupBasedOnLinkedItemTotalPrice", 130)]
        [InlineData("field_powerupBasedOnSurroundingItemsTotalPrice", 150)]
        [InlineData("field_powerupBasedOnSurroundingItemCount", 130)]
        [InlineData("field_boostBasedOnSurroundingItemCount", 112)]
        [InlineData("field_boostBasedOnLinkedItemTotalPrice", 112)]
        [InlineData("field_powerupBasedOnLinkedItemCount", 120)]
        [InlineData("field_boostBasedOnLinkedItemCount", 111)]
        [InlineData("field_powerupBasedOnBuyItemCount", 140)]
        [InlineData("field_boostBasedOnBuyItemCount", 113)]
        [InlineData("field_powerupBasedOnSellItemCount", 130)]
        public void A_count_field_powers_up_boosts_or_halves_its_item_by_what_its_name_counts(string fieldId, double maxHp)
        {
            var hero = CreateHero();
            var inventory = hero.inventory;
            var herb = Item.Create("item_herb");
            UIShop.onAnyPlayerSellItem.Invoke(hero, herb, 2);
            UIShop.onAnyPlayerBuyItem.Invoke(hero, herb, 3);
            var linkedHerb = Item.Create("item_herb");
            linkedHerb.UpgradeStar();
            var item = Item.Create("item_" + fieldId);

            inventory.ForceSetItem(right, linkedHerb);
            inventory.ForceSetItem(new Vector3Int(2, 0, 0), item);
            inventory.ForceSetItem(new Vector3Int(3, 0, 0), Item.Create("item_herb"));
            inventory.ForceSetItem(new Vector3Int(2, 1, 0), Item.Create("item_herb"));
            inventory.RefreshNow();

            Assert.Equal(new[] { linkedHerb, inventory.GetItem(Vector3Int.zero) }, item.parents);
            Assert.Equal(maxHp, hero.maxHp.value, 6);
        }

        // Out of battle the interval runs once, at the first update; then only battle time counts.
        [Theory]
        [InlineData("item_armorRing", 4)]
        [InlineData("item_armorCharm", 2)]
        public void Armor_recovers_by_count_or_share_of_the_armor_field_up_to_it(string itemId, double armor)
        {
            var hero = EquipOnHero(itemId);

            EngineLoop.Tick(3);

            Assert.Equal(armor, hero.currentArmor);
        }

        [Fact]
        public void A_hit_restores_the_share_of_max_mp()
        {
            var hero = EquipOnHero("item_manaRing");
            hero.mp.value = 0;

            hero.TakeDamage(10);

            Assert.Equal(5, hero.mp.value);
        }

        [Fact]
        public void Model_effects_come_with_the_item_and_go_with_it()
        {
            var hero = EquipOnHero("item_ghostMask");
            Assert.Equal(0.5f, hero.model.GetColor().a);

            hero.inventory.ForceSetItem(right, (Item)null);
            hero.inventory.RefreshNow();

            Assert.Equal(1f, hero.model.GetColor().a);
        }

        [Fact]
        public void A_servant_with_attackWithMaster_attacks_when_its_master_does()
        {
            var hero = CreateHero();
            var imp = hero.CreateSubCharacter("chr_imp", Vector3.one);
            var lazyImp = hero.CreateSubCharacter("chr_lazyImp", Vector3.one);
            Assert.Null(imp.currentAttackArgs);

            hero.onAttackPerform.Invoke();

            Assert.NotNull(imp.currentAttackArgs);
            Assert.Null(lazyImp.currentAttackArgs);
        }
    }
}
