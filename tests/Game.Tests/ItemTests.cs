using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Items made from config data: their place in a character's grid, the connections through their ports,
    // the fields they equip, forging, stars, prices and saving.
    public class ItemTests : TestWorld
    {
        const string document = baseFields + @"[field_maxHp#最大生命]
field_inheritId: type_Field
field_fieldType: Number

[field_openedPortCount#接口数]
field_inheritId: type_Field
field_fieldType: Number

[field_maxStar#最大星级]
field_inheritId: type_Field
field_fieldType: Number

[field_price#价格]
field_inheritId: type_Field
field_fieldType: Number

[field_recipeResultId#配方结果]
field_inheritId: type_Field
field_fieldType: ObjId

[field_recipeIngredientId0#材料0]
field_inheritId: type_Field
field_fieldType: ObjId

[field_recipeIngredientId1#材料1]
field_inheritId: type_Field
field_fieldType: ObjId

[type_Item#物品]

[type_Character#角色]
field_inheritId: type_Item

[type_Recipe#配方]

[chr_hero#勇者]
field_inheritId: type_Character
field_maxHp: 100
field_openedPortCount: 4

[item_ring#戒指]
field_inheritId: type_Item
field_maxHp: 10
field_openedPortCount: 2
field_maxStar: 2
field_price: 8

[item_herb#草药]
field_inheritId: type_Item

[item_water#水]
field_inheritId: type_Item

[item_potion#药水]
field_inheritId: type_Item

[recipe_potion#药水配方]
field_inheritId: type_Recipe
field_recipeResultId: item_potion
field_recipeIngredientId0: item_herb
field_recipeIngredientId1: item_water
";

        // Forging shows the forge screen, whose slots draw with the UI sprite material.
        public ItemTests() => BuildScene(("Config/items.cfg", document), ("UIOverlay/UIForgeEffect.prefab", ""), ("Material/uiSprite.mat", ""));

        static readonly Vector3Int right = new Vector3Int(1, 0, 0);

        static Inventory CreateGrid()
        {
            return new Inventory { allowRefreshConnections = true };
        }

        [Fact]
        public void An_item_in_the_character_grid_connects_through_its_ports_and_its_field_changes_the_character()
        {
            var hero = new GameObject("chr_hero").AddComponent<Character>();
            var inventory = hero.inventoryOrCreate;
            inventory.allowRefreshConnections = true;
            var heroItem = inventory.GetItem(Vector3Int.zero);
            var ring = Item.Create("item_ring");

            inventory.ForceSetItem(right, ring);
            inventory.RefreshNow();

            Assert.Equal("chr_hero", heroItem.id);
            Assert.Same(heroItem, ring.parent);
            Assert.Same(heroItem, ring.connectionRoot);
            Assert.Equal(Vector3Int.left, ring.connectedDirection);
            Assert.True(ring.isEffective);
            Assert.Equal(110, hero.maxHp.value);
            Assert.Equal(110, heroItem.GetEquippedFieldNumber("field_maxHp"));
        }

        [Fact]
        public void Neighbours_connect_only_when_their_opened_ports_face_each_other()
        {
            var inventory = CreateGrid();
            var hero = Item.Create("chr_hero");
            var ring = Item.Create("item_ring");
            inventory.ForceSetItem(Vector3Int.zero, hero);
            inventory.ForceSetItem(right, ring);

            Assert.Equal(new[] { right, new Vector3Int(-1, 0, 0) }, ring.GetOpenedPorts());
            ring.RotatePorts(2);
            Assert.Equal(new[] { Vector3Int.up, Vector3Int.down }, ring.GetOpenedPorts());
            inventory.RefreshNow();
            Assert.Null(ring.parent);
            Assert.False(ring.isEffective);
            Assert.Equal(100, hero.GetEquippedFieldNumber("field_maxHp"));

            inventory.RotatePorts(ring, 2);
            inventory.RefreshNow();
            Assert.Same(hero, ring.parent);
            Assert.Equal(110, hero.GetEquippedFieldNumber("field_maxHp"));
        }

        [Fact]
        public void Taking_one_of_two_copies_from_the_grid_leaves_the_other_found_by_its_id()
        {
            var inventory = CreateGrid();
            var kept = Item.Create("item_ring");
            inventory.ForceSetItem(Vector3Int.zero, kept);
            inventory.ForceSetItem(right, Item.Create("item_ring"));

            Assert.True(inventory.RemoveItem(right));
            Assert.Same(kept, inventory.GetItem("item_ring"));
        }

        [Fact]
        public void Forging_two_items_by_a_recipe_gives_the_result_item_in_place()
        {
            var inventory = CreateGrid();
            var herb = Item.Create("item_herb");
            var water = Item.Create("item_water");
            inventory.ForceSetItem(Vector3Int.zero, herb);
            inventory.ForceSetItem(right, water);

            Assert.True(herb.CanForge(water));
            Assert.False(herb.CanForge(Item.Create("item_herb")));
            Assert.False(herb.CanForge(Item.Create("item_withoutConfig")));
            Assert.True(herb.TryForgeWithEffect(new HashSet<Item> { water }));

            Assert.Equal("item_potion", (UIOverlay.currentUIOverlay as UIForgeEffect)?.uiResultItem.item?.id);
            Assert.Equal("item_potion", inventory.GetItem(Vector3Int.zero)?.id);
            Assert.Null(inventory.GetItem(right));
            Assert.Equal(0, inventory.GetItemCount("item_herb"));
            Assert.Equal(1, inventory.GetItemCount("item_potion"));
            Assert.False(Item.Create("item_potion").TryForgeWithEffect(new HashSet<Item> { Item.Create("item_water") }));
        }

        [Fact]
        public void Forging_the_same_item_upgrades_the_star_up_to_the_max_star()
        {
            var inventory = CreateGrid();
            var ring = Item.Create("item_ring");
            var upgrades = 0;
            ring.onUpgradeStar.AddListener(() => upgrades++);
            inventory.ForceSetItem(Vector3Int.zero, ring);
            inventory.ForceSetItem(right, Item.Create("item_ring"));

            Assert.True(ring.TryForgeWithEffect(new HashSet<Item> { inventory.GetItem(right) }));
            Assert.Equal(1, ring.star);
            Assert.Null(inventory.GetItem(right));
            Assert.True(ring.UpgradeStar());
            Assert.True(ring.isStarMax);
            Assert.False(ring.UpgradeStar());
            Assert.False(ring.CanForge(Item.Create("item_ring")));
            Assert.Equal(2, ring.star);
            Assert.Equal(2, upgrades);
        }

        [Fact]
        public void The_price_comes_from_the_config_and_passes_through_onProcessPrice()
        {
            var ring = Item.Create("item_ring");
            Assert.Equal(8, ring.price);
            Assert.Equal(4, ring.sellingPrice);

            ring.onProcessPrice.AddListener(p => p * 0.5);
            Assert.Equal(4, ring.price);
            Assert.Equal(0, Item.Create("item_herb").price);
        }

        [Fact]
        public void An_item_saved_with_GetData_comes_back_equal_with_CreateFromData()
        {
            var ring = Item.CreateWithAffix("item_ring", "item_herb", 3);
            ring.UpgradeStar();
            ring.RotatePorts(1);
            ring.efficiency = 1.5f;

            var data = ring.GetData();
            var loaded = Item.CreateFromData(data);

            Assert.Equal(ring.id, loaded.id);
            Assert.Equal(1, loaded.star);
            Assert.Equal(1.5f, loaded.efficiency);
            Assert.Equal(ring.GetOpenedPorts(), loaded.GetOpenedPorts());
            Assert.Equal(new[] { "item_herb" }, loaded.affixes.Select(x => x.id));
            Assert.Equal(data.ports.Select(x => (x.direction, x.efficiency)), loaded.GetData().ports.Select(x => (x.direction, x.efficiency)));
            Assert.Equal(data.connectionDirectionOffset, loaded.GetData().connectionDirectionOffset);
            Assert.Null(Item.CreateFromData(null));
        }
    }
}
