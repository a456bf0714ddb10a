using System.Linq;
using GameCore;
using Xunit;

namespace Game.Tests
{
    public class ConfigScriptTests
    {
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

            Assert.Equal("@选项:Buy,{跳转:shop}{获得:item_a,2}", option.ToString());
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
    }
}
