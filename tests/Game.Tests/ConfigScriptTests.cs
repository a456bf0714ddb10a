using System;
using System.IO;
using System.Linq;
using GameContent;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ConfigScriptTests : TestWorld
    {
        // items that carry fields whose scripts the content mod defines (FieldScripts, joined by FieldInitializers)
        const string document = baseFields + @"[field_maxHp#最大生命]
field_inheritId: type_Field
field_fieldType: Number

[field_maxMp#最大法力]
field_inheritId: type_Field
field_fieldType: Number

[field_openedPortCount#接口数]
field_inheritId: type_Field
field_fieldType: Number

[field_spellEnergyRecoveryAtBattleEnd#战斗结束恢复法力]
field_inheritId: type_Field
field_fieldType: Number

[field_bodyScale#体型]
field_inheritId: type_Field
field_fieldType: Number

[type_Item#物品]

[type_Entity#实体]
field_inheritId: type_Item

[type_Character#角色]
field_inheritId: type_Entity

[chr_hero#勇者]
field_inheritId: type_Character
field_maxHp: 100
field_maxMp: 20
field_openedPortCount: 4

[item_manaRing#法力戒指]
field_inheritId: type_Item
field_openedPortCount: 2
field_spellEnergyRecoveryAtBattleEnd: 5

[item_giantRing#巨人戒指]
field_inheritId: type_Item
field_openedPortCount: 2
field_bodyScale: 2
";

        void LoadDocument() => BuildScene(("Config/items.cfg", document), ("Entity/type_Entity.prefab", ""));

        static Character EquipOnHero(string itemId)
        {
            var hero = Entity.Create<Character>("chr_hero", Vector3.zero);
            var inventory = hero.inventoryOrCreate;
            inventory.allowRefreshConnections = true;
            inventory.ForceSetItem(new Vector3Int(1, 0, 0), Item.Create(itemId));
            inventory.RefreshNow();
            return hero;
        }

        [Fact]
        public void The_field_of_an_equipped_item_runs_its_script_on_the_character_event()
        {
            LoadDocument();
            Assert.Equal(5, Util.GetConfig("item_manaRing").GetFieldDouble("field_spellEnergyRecoveryAtBattleEnd"));
            var fieldScripts = new MyModEntry().GetConfigScripts().OfType<FieldScript>().Where(x => x.id.StartsWith("field_")).ToList();
            Assert.Equal(337, fieldScripts.Count);
            Assert.All(fieldScripts, x => Assert.NotNull(x.init));
            var hero = EquipOnHero("item_manaRing");
            hero.mp.value = 0;

            hero.onBattleEnd.Invoke();
            Assert.Equal(5, hero.mp.value);
            hero.onBattleEnd.Invoke();
            Assert.Equal(10, hero.mp.value);
        }

        [Fact]
        public void A_field_handed_to_a_registered_game_script_sets_the_body_scale()
        {
            LoadDocument();
            Assert.NotNull(FieldScripts.dict[ItemScripts.setBodyRatioToValue_onInit].init);

            var hero = EquipOnHero("item_giantRing");

            Assert.Equal(2f, hero.bodyRatio);
        }

        // an item whose field (a mod's, running the content body PowerupForEquippedName) powers up its fields named
        // after the item it counts in the player's inventory
        const string powerupDocument = baseFields + @"[field_maxHp#最大生命]
field_inheritId: type_Field
field_fieldType: Number

[field_openedPortCount#接口数]
field_inheritId: type_Field
field_fieldType: Number

[field_gemBonus#item_gem]
field_inheritId: type_Field
field_fieldType: Number

[field_powerupByName#按名强化]
field_inheritId: type_Field
field_fieldType: ObjId

[type_Item#物品]

[type_Entity#实体]
field_inheritId: type_Item

[type_Character#角色]
field_inheritId: type_Entity

[type_PlayerCharacter#玩家角色]
field_inheritId: type_Character

[chr_hero#勇者]
field_inheritId: type_PlayerCharacter
field_maxHp: 100
field_openedPortCount: 4

[item_gem#宝石]
field_inheritId: type_Item

[item_amp#增幅器]
field_inheritId: type_Item
field_openedPortCount: 2
field_maxHp: 10
field_gemBonus: 5
field_powerupByName: item_gem
";

        [Fact]
        public void A_powerup_by_name_multiplies_only_the_fields_named_after_the_counted_item()
        {
            BuildScene(("Config/items.cfg", powerupDocument), ("Entity/type_Entity.prefab", ""));
            Singleton<ScriptManager>.Instance.fieldScripts["field_powerupByName"] =
                new FieldScript("field_powerupByName") { objectType = typeof(EquippedField), init = FieldScripts.PowerupForEquippedName };
            var hero = Entity.Create<PlayerCharacter>("chr_hero", Vector3.zero);
            var inventory = hero.inventoryOrCreate;
            inventory.allowRefreshConnections = true;
            inventory.ForceSetItem(new Vector3Int(5, 5, 0), Item.Create("item_gem"));
            inventory.ForceSetItem(new Vector3Int(7, 5, 0), Item.Create("item_gem"));
            inventory.ForceSetItem(new Vector3Int(1, 0, 0), Item.Create("item_amp"));
            inventory.RefreshNow();

            var heroItem = inventory.GetItem(Vector3Int.zero);
            Assert.Equal(110, heroItem.GetEquippedFieldNumber("field_maxHp"));
            Assert.Equal(15, heroItem.GetEquippedFieldNumber("field_gemBonus"));
        }

        const string scenarioText =
            "# scenario_shop\r\n" +
            "@设置为对话模式:1\r\n" +
            "\r\n" +
            "## start\r\n" +
            "Welcome, traveller.\r\n" +
            "@选项:Buy,{跳转:shop},{获得:item_a,2}\r\n" +
            "@结束\r\n" +
            "## shop\n" +
            "Here: take it.\n" +
            "@跳转:start\n";

        [Fact]
        public void Scenario_text_parses_into_sections_and_nodes_and_writes_back()
        {
            var scenario = ScenarioDocData.Parse(scenarioText).scenarios.Single();

            Assert.Equal("scenario_shop", scenario.id);
            var config = scenario.configSection.nodes.Single();
            Assert.Equal("设置为对话模式", config.commandId);
            Assert.Equal(new[] { "1" }, config.args);
            Assert.Equal(new[] { "start", "shop" }, scenario.sections.Select(x => x.id));

            var start = scenario.sections[0];
            Assert.False(start.nodes[0].isCommand);
            Assert.Equal("Welcome, traveller.", start.nodes[0].text);
            var option = start.nodes[1];
            Assert.True(option.isCommand);
            Assert.Equal("选项", option.commandId);
            Assert.Equal(new[] { "Buy", "跳转:shop", "获得:item_a,2" }, option.args);
            var gain = new ScenarioNodeData(option.args[2], true);
            Assert.Equal("获得", gain.commandId);
            Assert.Equal(new[] { "item_a", "2" }, gain.args);
            Assert.Equal("结束", start.nodes[2].commandId);
            Assert.Empty(start.nodes[2].args);
            Assert.False(scenario.sections[1].nodes[0].isCommand);
            Assert.Same(start, option.parent);
            Assert.Equal("scenario_shop", option.parent.parent.id);
            Assert.Equal(1, option.indexInParent);

            Assert.Equal("@选项:Buy,{跳转:shop},{获得:item_a,2}", option.ToString());
            var written = scenario.ToString();
            var again = ScenarioDocData.Parse(written).scenarios.Single();
            Assert.Equal(written, again.ToString());
            Assert.Equal(option.args, again.sections[0].nodes[1].args);
        }

        [Fact]
        public void Scenario_file_without_header_takes_the_file_id_and_several_scenarios_split_on_headers()
        {
            var doc = ScenarioDocData.Parse("## a\nhello\n# second\n## b\n@结束:\n", "file_id");

            Assert.Equal(new[] { "file_id", "second" }, doc.scenarios.Select(x => x.id));
            Assert.Empty(doc.scenarios[0].configSection.nodes);
            Assert.Equal("hello", doc.scenarios[0].sections.Single().nodes.Single().ToString());
            Assert.Equal("@结束", doc.scenarios[1].sections.Single().nodes.Single().ToString());
            Assert.Equal(doc.ToString(), ScenarioDocData.Parse(doc.ToString()).ToString());
        }

        [Fact]
        public void Node_made_from_a_message_is_text_even_with_a_colon_and_commas()
        {
            var node = new ScenarioNodeData("Note: one, two");

            Assert.False(node.isCommand);
            Assert.Null(node.commandId);
            Assert.Equal("Note: one, two", node.ToString());
        }

        [Fact]
        public void A_command_node_writes_back_as_written_with_a_quoted_argument_that_holds_commas()
        {
            var node = new ScenarioNodeData("@give:{item:sword,2},\"a, b\"");

            Assert.Equal(new[] { "item:sword,2", "a, b" }, node.args);
            Assert.Equal("@give:{item:sword,2},\"a, b\"", node.ToString());
            Assert.Equal(node.args, new ScenarioNodeData(node.ToString()).args);
        }

        [Fact]
        public void An_option_whose_command_argument_holds_quotes_resolves_to_the_command_with_that_argument()
        {
            StartApp();
            var scenario = ScenarioDocData.Parse("## start\n@选项:Go,{标题:'她说\"好, 的\"'}\n", "scenario_mod").scenarios.Single();

            ScenarioCommandUtil.ResolveNameRef(scenario);

            var title = new ScenarioNodeData(scenario.sections[0].nodes[0].args[1], true);
            Assert.Equal(nameof(GameContent.ScenarioCommandScripts.SetTitle), title.commandId);
            Assert.Equal(new[] { "她说\"好, 的\"" }, title.args);
        }
    }
}
