using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore {
    /// <summary>
    /// 情节文件：'# 情节id' 开始一个情节（文件开头省略时用文件名），'## 片段id' 开始一个片段，
    /// 其余每个非空行是一个节点（文本，或以'@'开头的指令）
    /// </summary>
    [Serializable]
    public class ScenarioDocData {
        public const string scenarioMark = "#";
        public const string sectionMark = "##";

        public List<ScenarioData> scenarios = new();

        public static ScenarioDocData Parse(string text, string defaultId = null) {
            var doc = new ScenarioDocData();
            ScenarioData scenario = null;
            ScenarioSectionData section = null;
            foreach (var rawLine in (text ?? "").Replace("\r\n", "\n").Split('\n')) {
                var line = rawLine.Trim();
                if (line.Length == 0)
                    continue;
                if (line.StartsWith(sectionMark)) {
                    section = new ScenarioSectionData { id = line.Substring(sectionMark.Length).Trim() };
                    GetScenario().sections.Add(section);
                    section.parent = scenario;
                } else if (line.StartsWith(scenarioMark)) {
                    doc.scenarios.Add(scenario = new ScenarioData(line.Substring(scenarioMark.Length).Trim()));
                    section = null;
                } else {
                    var s = section ?? GetScenario().configSection;
                    s.nodes.Add(new ScenarioNodeData(line) { parent = s });
                }
            }
            return doc;

            ScenarioData GetScenario() {
                if (scenario == null)
                    doc.scenarios.Add(scenario = new ScenarioData(defaultId));
                return scenario;
            }
        }

        public override string ToString() => scenarios.JoinStrings("\n\n");
    }
}
