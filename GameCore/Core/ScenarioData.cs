using System.Collections.Generic;
using System.Linq;

namespace GameCore {
    /// <summary>
    /// 情节：配置片段（第一个片段前的指令）和各片段
    /// </summary>
    public class ScenarioData {
        public string id;
        public ScenarioSectionData configSection;
        public List<ScenarioSectionData> sections = new();

        public ScenarioData(string id) {
            this.id = id;
            configSection = new ScenarioSectionData { parent = this };
        }

        public override string ToString() =>
            new[] { ScenarioDocData.scenarioMark + " " + id }
                .Concat(configSection.nodes.Select(x => x.ToString()))
                .Concat(sections.Select(x => x.ToString()))
                .JoinStrings("\n");
    }

    /// <summary>
    /// 情节片段：'## id' 之后的节点
    /// </summary>
    public class ScenarioSectionData {
        public string id;
        public List<ScenarioNodeData> nodes = new();
        public ScenarioData parent { get; internal set; }

        public override string ToString() =>
            new[] { ScenarioDocData.sectionMark + " " + id }
                .Concat(nodes.EmptyIfNull().Select(x => x.ToString()))
                .JoinStrings("\n");
    }

    /// <summary>
    /// 情节节点：一行文本，或以'@'开头的一行指令（指令:参数0,参数1,{子指令:参数}）
    /// </summary>
    public class ScenarioNodeData {
        public const string commandMark = "@";

        public string text;
        public bool isCommand { get; private set; }
        public string commandId { get; set; }
        public string[] args { get; set; }
        public ScenarioSectionData parent { get; internal set; }
        public int indexInParent => parent?.nodes?.IndexOf(this) ?? -1;

        public ScenarioNodeData(string text, bool isCommand = false) {
            this.text = text;
            var code = text;
            if (!isCommand && text != null && text.StartsWith(commandMark)) {
                isCommand = true;
                code = text.Substring(commandMark.Length);
            }
            this.isCommand = isCommand;
            if (!isCommand)
                return;
            var cmd = Command.ParseSingle(code);
            commandId = cmd.name;
            args = cmd.GetChildren()?.Select(x => x.code).ToArray() ?? new string[0];
        }

        public string ToCode() =>
            args.IsNullOrEmpty()
                ? commandId
                : commandId + ":" + args.Select(ArgToCode).JoinStrings(",");

        // 命令写在{}里，读回来不是原文的参数加上它不含的引号
        static string ArgToCode(string arg) {
            var cmd = Command.Parse(arg);
            var quote = arg.Contains('"') ? "'" : "\"";
            return cmd?.code != arg ? quote + arg + quote : cmd?.isCommand == true ? "{" + arg + "}" : arg;
        }

        public override string ToString() => isCommand ? commandMark + ToCode() : text;
    }
}
