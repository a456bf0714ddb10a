/*
 * Turns config and scenario data into text tables. ConfigCsvExporter writes one CSV file per
 * category and turns JSON tokens into cell text. The two table writers work in two passes:
 * CollectHeaders must run on every record before any AddRow, because each row array is sized from
 * headerList.Count when it is made and its cells are placed by header index. AppendRow then joins
 * a finished row with tabs into the shared StringBuilder. Each row class holds one row array and a
 * reference back to its writer, whose header list and counts it reads.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GameCore
{
    public static partial class Util
    {
        #region ====================File====================

        private sealed partial class ConfigCsvExporter
        {
            public string saveFolderPath;
            public string fieldId_category;
            /// <summary>
            /// Maps an ID string to its JSON object; ToCellString uses it to replace the IDs in an
            /// array with each object's "name".
            /// </summary>
            public Dictionary<string, JObject> jDataDict;
            /// <summary>
            /// Applied as the last step to every value ToCellString returns, including null.
            /// </summary>
            public Func<string, string> processCellString;

            /// <summary>
            /// 将一个分类的数据写入 csv~/分类名.csv
            /// </summary>
            internal void WriteCategoryCsv(IGrouping<string, Dictionary<string, string>> g1)
            {
                string category = g1.Key;
                // For example, saveFolderPath "Out" and category "Weapon" give
                // "Out/csv~/Weapon.csv". File.WriteAllText overwrites an existing file and does
                // not create the csv~ folder.
                string path = saveFolderPath + "/csv~/" + category + ".csv";
                List<List<string>> rows = new List<List<string>>();
                List<string> headers = g1.SelectMany(x => x.Keys)
                    .Distinct()
                    .Where(x => !x.EndsWith("~"))
                    .OrderBy(x =>
                    {
                        if (x?.StartsWith("fieldId") == true || x?.StartsWith("fieldValue") == true)
                            return 2;
                        if (x == "name")
                            return 0;
                        return 1;
                    })
                    .ToList();
                // Removing this column from the header list also removes it from every data row,
                // since rows are built from the headers.
                headers.Remove(fieldId_category);
                rows.Add(headers);

                // Each second-level group starts with a blank row and a comment row, for example
                // "//Swords----------". GroupBy keeps groups in the order they first appear.
                g1.GroupBy(x => x.TryGetValue("分类2~")).Foreach(g2 =>
                {
                    rows.Add(new List<string>());
                    rows.Add(new List<string>() { "//" + g2.Key + "----------" });

                    g2.GroupBy(x => x.TryGetValue("分类3~")).Foreach(g3 =>
                    {
                        rows.Add(new List<string>());
                        rows.Add(new List<string>() { "//" + g3.Key });

                        // Records inside a third-level group are sorted by the string value of
                        // "继承".
                        foreach (var obj in g3.OrderBy(x => x.TryGetValue("继承")))
                        {
                            // Cells follow the header order so columns line up, and a field the
                            // record lacks becomes an empty string.
                            var row = headers.Select(field =>
                            {
                                return obj.TryGetValue(field, out var value) ? value : "";
                            }).ToList();
                            rows.Add(row);
                        }
                    });
                });

                // Rows may differ in length, because blank and comment rows hold at most one cell.
                var csv = CsvUtil.ToCsvString(rows, ',');
                File.WriteAllText(path, csv);
            }

            internal string ToCellString(JToken jValue)
            {
                // Same conversion, with the URL flag discarded.
                return ToCellString(jValue, out _);
            }

            internal string ToCellString(JToken jValue, out bool isUrlResult)
            {
                isUrlResult = false;
                string result;
                if (jValue is JArray array)
                {
                    // Each element's string is a key into jDataDict; for example ["a","b"] whose
                    // objects are named "Sword" and "Shield" gives "Sword|Shield". A key missing
                    // from the dictionary throws KeyNotFoundException.
                    result = array.Select(x => jDataDict[x.ToString()]["name"].ToString()).JoinStrings("|");
                }
                else if (jValue is JObject obj && (object)obj["fileUrl"] != null)
                {
                    // An object with a fileUrl entry becomes that URL, and the out flag tells the
                    // caller.
                    result = obj["fileUrl"].ToString();
                    isUrlResult = true;
                }
                else
                {
                    // Any other token becomes its string form, and a null token gives null.
                    result = jValue?.ToString();
                }
                result = processCellString(result);
                return result;
            }
        }

        #endregion

        #region ====================Scenario Table====================

        private sealed class ScenarioTableWriter
        {
            /// <summary>
            /// Column order of the table, in the order headers were first added.
            /// </summary>
            public List<string> headerList;
            public List<string[]> rows;
            public StringBuilder sb;

            internal void AddHeader(string header)
            {
                // Duplicates are ignored, so each command ID gets a single column.
                if (headerList.Contains(header))
                    return;
                headerList.Add(header);
            }

            internal void CollectHeaders(ScenarioData config)
            {
                // Adds one column per distinct commandId in the config section. The "id" and
                // "text" columns that AddRow fills are not added here and must already be in
                // headerList.
                config.configSection.nodes.Foreach(AddNodeHeader);
            }

            internal void AddNodeHeader(ScenarioNodeData node)
            {
                AddHeader(node.commandId);
            }

            internal void AddRow(ScenarioData config)
            {
                var rowBuilder = new ScenarioTableRow();
                rowBuilder.writer = this;
                // The row is sized from the headers collected so far, so collecting after this
                // point would not widen it.
                rowBuilder.row = new string[headerList.Count];
                rowBuilder.SetCell("id", config.id);
                // Each node writes its args, joined with "|", under its commandId column; if the
                // same command appears twice, the later node overwrites the earlier one.
                config.configSection.nodes.Foreach(rowBuilder.SetNodeCell);
                // Newlines are written as the two characters backslash and n, so the cell stays on
                // one tab-separated line. For example, section "s1" with texts "Hi" and "Bye"
                // gives ##s1\nHi\nBye, and sections are separated by \n\n.
                string text = config.sections
                    .Select(x => "##" + x.id + "\\n" + x.nodes.Select(n => n.text).JoinStrings("\\n"))
                    .JoinStrings("\\n\\n");
                rowBuilder.SetCell("text", text);
                rows.Add(rowBuilder.row);
            }

            internal void AppendRow(string[] row)
            {
                sb.AppendLine(row.JoinStrings("\t"));
            }
        }

        private sealed class ScenarioTableRow
        {
            public string[] row;
            public ScenarioTableWriter writer;

            internal void SetCell(string key, string value)
            {
                int index = writer.headerList.IndexOf(key);
                // A null or empty value is stored as "1", so a node without args still leaves a
                // mark in its column. A key that was never collected gives index -1 and the
                // assignment throws.
                row[index] = value.IsNullOrEmpty() ? "1" : value;
            }

            internal void SetNodeCell(ScenarioNodeData node)
            {
                string key = node.commandId;
                string[] args = node.args;
                string value = args?.JoinStrings("|");
                SetCell(key, value);
            }
        }

        #endregion

        #region ====================Config Table====================

        private sealed class ConfigTableWriter
        {
            /// <summary>
            /// Counts how many times each header was added over all CollectHeaders calls, which is
            /// the number of records that use that field.
            /// </summary>
            public Dictionary<string, int> headerUsedCountDict;
            public List<string> headerList;
            /// <summary>
            /// A field used fewer times than this number goes into a fieldId/fieldValue pair
            /// instead of its own column.
            /// </summary>
            public int showHeaderIfUsedCountGreaderThan;
            public List<string[]> rows;
            public StringBuilder sb;

            internal void AddHeader(string header)
            {
                if (header == null)
                    return;
                // Creates the entry at 0 before the increment, so the first use counts as 1.
                headerUsedCountDict.GetOrSet(header, 0);
                headerUsedCountDict[header]++;
                if (headerList.Contains(header))
                    return;
                headerList.Add(header);
            }

            internal void CollectHeaders(ConfigData config)
            {
                // "id" and "name" are added for every record, so their counts equal the number of
                // records.
                AddHeader("id");
                AddHeader("name");
                config.GetValidFields().Foreach(AddFieldHeader);
            }

            internal void AddFieldHeader(ConfigFieldData field)
            {
                AddHeader(field.key);
            }

            internal bool IsRarelyUsed(string header)
            {
                // The comparison is strict: with a threshold of 3, a count of 2 is rare and a
                // count of 3 is not. A header never collected throws KeyNotFoundException.
                return headerUsedCountDict[header] < showHeaderIfUsedCountGreaderThan;
            }

            internal void AddRow(ConfigData config)
            {
                var rowBuilder = new ConfigTableRow();
                rowBuilder.writer = this;
                rowBuilder.row = new string[headerList.Count];
                // Starting at 0 puts the first moved field into fieldId0/fieldValue0.
                rowBuilder.extraFieldCount = 0;
                rowBuilder.SetCell("id", config.id);
                rowBuilder.SetCell("name", config.name);
                config.GetValidFields().Foreach(rowBuilder.SetFieldCell);
                rows.Add(rowBuilder.row);
            }

            internal void AppendRow(string[] row)
            {
                sb.AppendLine(row.JoinStrings("\t"));
            }
        }

        private sealed class ConfigTableRow
        {
            public string[] row;
            public int extraFieldCount;
            public ConfigTableWriter writer;

            internal void SetCell(string key, string value)
            {
                if (key == null)
                    return;
                // Newlines become the literal characters \n so a value cannot split its
                // tab-separated line.
                value = value?.Replace("\n", "\\n");
                // 使用次数少的字段放到 fieldId/fieldValue 列中
                if (writer.headerUsedCountDict[key] < writer.showHeaderIfUsedCountGreaderThan || value != null && value.Trim().IsNullOrEmpty())
                {
                    // For example, with a threshold of 3, a field "speed" used by only 2 records
                    // goes into fieldId0 and fieldValue0, and the next moved field goes into index
                    // 1. Columns fieldId0, fieldValue0 and so on must already be in headerList for
                    // as many fields as a row moves.
                    row[writer.headerList.IndexOf(string.Format("fieldId{0}", extraFieldCount))] = key;
                    row[writer.headerList.IndexOf(string.Format("fieldValue{0}", extraFieldCount))] = value;
                    extraFieldCount++;
                    return;
                }
                int index = writer.headerList.IndexOf(key);
                // A field used often enough, with a value that is not just whitespace, goes into
                // its own column.
                row[index] = value;
            }

            internal void SetFieldCell(ConfigFieldData field)
            {
                SetCell(field.key, field.value);
            }
        }

        #endregion
    }
}
