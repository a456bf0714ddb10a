using System.Collections.Generic;
using System.Linq;
using GameCore;
using Xunit;

namespace Game.Tests
{
    public class DataFormatTests
    {
        [Fact]
        public void CsvTable_reads_quoted_cells_and_finds_columns_by_header()
        {
            var table = CsvTable.Parse("id,text\r\nitem_a,\"one, two\"\nitem_b,\"say \"\"hi\"\"\nthere\"\n");

            Assert.Equal(new[] { "id", "text" }, table.GetHeaders());
            Assert.Equal("one, two", table.GetCell(1, "text"));
            Assert.Equal("say \"hi\"\nthere", table.GetCell(2, "text"));
            Assert.Equal(new[] { "item_a", "item_b" }, table.GetRowsAtColumn(table.GetHeaderIndex("id")).Skip(1));
            Assert.Null(table.GetCell(1, "missing"));

            table.SetCell(3, "id", "item_c");
            Assert.Equal(table.ToCsvString(), CsvTable.Parse(table.ToCsvString()).ToCsvString());
        }

        [Fact]
        public void ConfigDoc_reads_blocks_fields_multiline_values_and_comments_and_writes_them_back()
        {
            var text = "[item_sword#Sword]\r\ndesc:\"\"\"line one\nline two: more\"\"\"\r\n//old:1\r\nprice:12\r\n[item_shield#Shield]\nprice：5\n";

            var doc = ConfigDocData.Parse(text);

            Assert.Equal(new[] { "item_sword", "item_shield" }, doc.configs.Select(x => x.id));
            var sword = doc.GetConfig("item_sword");
            Assert.Equal("Sword", sword.name);
            Assert.Equal(12f, sword.GetFieldFloat("price"));
            Assert.Equal("line one\nline two: more", sword.GetFieldString("desc"));
            Assert.True(sword.GetField("//old").isComment);
            Assert.Equal(new[] { "desc", "price" }, sword.GetValidFields().Select(x => x.key));
            Assert.Equal("5", doc.GetConfig("item_shield").GetFieldString("price"));

            sword.SetFieldString("price", "20");
            var again = ConfigDocData.Parse(doc.ToString());
            Assert.Equal("20", again.GetConfig("item_sword").GetFieldString("price"));
            Assert.Equal("line one\nline two: more", again.GetConfig("item_sword").GetFieldString("desc"));
            Assert.Equal(doc.ToString(), again.ToString());
        }

        [Fact]
        public void Command_parses_nested_commands_and_turns_them_back_into_code()
        {
            var cmd = Command.Parse("give:{item:sword,2},\"a, b\"");

            Assert.True(cmd.isCommand);
            Assert.Equal("give", cmd.name);
            Assert.Equal(2, cmd.childCount);
            Assert.Equal("item", cmd.child0.name);
            Assert.Equal(2, (int)cmd.child0.child1);
            Assert.Equal("a, b", cmd.child1.nameNoQuotes);
            Assert.Same(cmd, cmd.child0.child0.root);
            Assert.Equal(cmd.code, Command.Parse(cmd.code).code);

            var list = Command.ParseMultiple("a:1;b:2");
            Assert.Equal(new[] { "a", "b" }, list.Select(x => x.name));
        }

        [Fact]
        public void Observable_collections_fire_their_events()
        {
            var log = new List<string>();
            var dict = new ObservableDictionary<string, int>();
            dict.onAdd.AddListener((k, v) => log.Add($"add {k}={v}"));
            dict.onRemove.AddListener((k, v) => log.Add($"remove {k}={v}"));
            dict.onChanged.AddListener(() => log.Add("changed"));

            dict["a"] = 1;
            dict["a"] = 2;
            dict.AddRange(new Dictionary<string, int> { ["b"] = 3, ["c"] = 4 });
            dict.Remove("b");

            Assert.Equal(new[] { "add a=1", "changed", "remove a=1", "add a=2", "changed",
                "add b=3", "add c=4", "changed", "remove b=3", "changed" }, log);

            var set = new ObservableHashSet<int>();
            var count = 0;
            set.onChanged.AddListener(() => count++);
            Assert.True(set.Add(1));
            Assert.False(set.Add(1));
            set.Clear();
            Assert.Equal(2, count);
        }
    }
}
