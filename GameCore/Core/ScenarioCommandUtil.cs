/*
 * Rewrites and checks the command nodes of a loaded scenario against the command definitions held
 * by the script manager. ResolveNameRef walks every section and node. It turns command names into
 * definition ids and normalizes arguments by their declared type, recursing into arguments that
 * are themselves commands. The lookup helpers read the shared definition dictionary exposed by
 * scripts, and name lookups also add to it. CheckErrors then enforces rules on menu options, on
 * having sections and on how sections end; problems are not thrown but logged through
 * Debug.LogError with an ErrorContext naming the scenario, section and node involved.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using g = GameCore.GameData;

namespace GameCore {
    public static class ScenarioCommandUtil {

        /// <summary>
        /// 将参数中的节点名处理为正确id
        /// </summary>
        public static void ResolveNameRef(ScenarioData scenario) {
            scenario.sections?.Foreach(section => {
                section.nodes?.Foreach(node => {
                    // Plain text nodes only get their rich text tags resolved; the error context
                    // lets tag problems be reported against this node.
                    if (!node.isCommand) {
                        node.text = Util.ResolveRichTextTags(node.text, new ScenarioCommandUtil.ErrorContext() { scenario = scenario, section = section, node = node });
                    }
                    ResolveNodeName(node);
                });

                // Declared inside the section callback so badNode can capture the current section
                // for its report. Lookup uses the name plus the argument count, so the same name
                // with a different count can resolve to another definition or to none.
                void ResolveNodeName(ScenarioNodeData node) {
                    if (!node.isCommand)
                        return;
                    var commandId = node.commandId;
                    var argCount = node.args?.Length ?? 0;
                    var commandDef = GetDefinitionByName(commandId, argCount);
                    if (commandDef != null) {
                        // From here on commandId holds the definition id, not the name the author
                        // wrote, which is what CheckErrors compares against.
                        node.commandId = commandDef.id;
                        // Select is lazy, but the ToArray at the end runs it at once; an argument
                        // with no definition, or of a type not listed below, is kept unchanged.
                        node.args = node.args?.Select((arg, i) => {
                            var argDef = commandDef.GetArg(i);
                            if (argDef.HasValue) {
                                var argType = argDef.Value.type;
                                switch (argType) {
                                    case ScenarioCommandArgType.Command: {
                                        // A command-typed argument is parsed as its own command
                                        // node and resolved recursively, so nested names become
                                        // ids too, and errors inside it are reported against the
                                        // nested node.
                                        var node = new ScenarioNodeData(arg, true);
                                        ResolveNodeName(node);
                                        return node.ToCode();
                                    }
                                    case ScenarioCommandArgType.ConfigId: {
                                        // Matches either id or name, so an argument written as a
                                        // config name is replaced by that config's id; an
                                        // unmatched value is logged and left as written.
                                        var cfg = Util.GetConfigs().FirstOrDefault(x => x.id == arg || x.name == arg);
                                        if (cfg != null)
                                            return cfg.id;
                                        else
                                            badArg();
                                        break;
                                    }
                                    case ScenarioCommandArgType.SectionId: {
                                        // Matches by id only, so a hit returns the same text; this
                                        // case just verifies that the target section exists in
                                        // this scenario.
                                        var sec = scenario.sections.FirstOrDefault(x => x.id == arg);
                                        if (sec != null)
                                            return sec.id;
                                        else
                                            badArg(LocalizationUtil.Localize("没有找到片段:'{0}'").TryFormat(arg));
                                        break;
                                    }
                                    // 仅校验格式是否正确
                                    case ScenarioCommandArgType.NumberRange: {
                                        if (!Util.TryParseNumberRange(arg, out _, out _, out _))
                                            badArg(LocalizationUtil.Localize("格式错误, 期望格式：min~max，例如：'1~5'（表示1至5），或者：'1~'（表示不小于1） 或 '~5' （表示不大于5） "));
                                        break;
                                    }
                                }
                            }
                            // Also reached after a failed check, because each error case breaks
                            // out of the switch, so invalid arguments stay in the node as written.
                            return arg;

                            void badArg(string msg = null) => badNode(LocalizationUtil.Localize("未知参数:'{0}'. {1}").TryFormat(arg, msg));
                        }).ToArray();
                    } else {
                        // A node with an unknown command keeps its original commandId and args.
                        badNode(LocalizationUtil.Localize("未知指令:'{0}', 参数数量:{1}").TryFormat(commandId, argCount));
                    }

                    void badNode(string msg = null) {
                        Debug.LogError(new ErrorContext() { message = msg, scenario = scenario, section = section, node = node });
                    }
                }
            });
        }

        /// <summary>
        /// Keys are (name, argument count) pairs; returns null when no ScriptManager instance
        /// exists.
        /// </summary>
        public static Dictionary<(string name, int argCount), ScenarioCommandScript> scripts {
            get {
                var m = Singleton<ScriptManager>.Instance;
                if (m == null)
                    return null;
                return m.scenarioCommandScripts;
            }
        }

        /// <summary>
        /// Tries the exact (name, count) key first, then scans for a definition with that name
        /// whose IsMatchArgCount accepts the count. A hit from the scan is stored under the
        /// requested key, so later calls with the same pair go straight to the dictionary.
        /// </summary>
        public static ScenarioCommandScript GetDefinitionByName(string commandName, int argCount) {
            var def = scripts.TryGetValue((commandName, argCount));
            if (def == null) {
                def = scripts.Values.FirstOrDefault(x => x?.name == commandName && x?.IsMatchArgCount(argCount) == true);
                if (def != null)
                    scripts[(commandName, argCount)] = def;
            }
            return def;
        }

        /// <summary>
        /// Returns null when no definition matches.
        /// </summary>
        public static ScenarioCommandScript GetDefinition(string commandId, int argCount) {
            return TryGetDefinition(commandId, argCount, out var def) ? def : null;
        }

        /// <summary>
        /// Matches on id alone, whatever the argument count, and returns the first hit; when none
        /// match, the default pair's Value is null.
        /// </summary>
        static ScenarioCommandScript GetDefinition(string commandId) {
            return scripts.FirstOrDefault(x => x.Value.id == commandId).Value;
        }

        /// <summary>
        /// Unlike GetDefinitionByName, the fallback scan matches on id and its result is not stored
        /// back.
        /// </summary>
        public static bool TryGetDefinition(string commandId, int argCount, out ScenarioCommandScript def) {
            var r = scripts.TryGetValue((commandId, argCount), out def);
            if (!r) {
                def = scripts.Values.FirstOrDefault(x => x.id == commandId && x.IsMatchArgCount(argCount));
                r = def != null;
            }
            return r;
        }

        /// <summary>
        /// Passed to Debug.LogError as the message object, so the logged text is what ToString
        /// builds.
        /// </summary>
        public struct ErrorContext {
            public string message;
            public ScenarioData scenario;
            public ScenarioSectionData section;
            public ScenarioNodeData node;
            /// <summary>
            /// Writes the message, then bold-labelled scenario id, section id and node, then a full
            /// dump of the section, or of the whole scenario only when no section is set.
            /// </summary>
            public override string ToString() {
                var sb = new StringBuilder();
                if (message.IsNotNullOrEmpty()) sb.AppendLine(message);
                if (scenario != null) {
                    sb.Append(LocalizationUtil.Localize("情节ID:").AddRichTagBold());
                    sb.AppendLine(scenario.id);
                }
                if (section != null) {
                    sb.Append(LocalizationUtil.Localize("片段ID:").AddRichTagBold());
                    sb.AppendLine(section.id);
                }
                if (node != null) {
                    sb.Append(LocalizationUtil.Localize("节点:").AddRichTagBold());
                    sb.AppendLine(node.ToString());
                }
                if (section != null) {
                    sb.Append(LocalizationUtil.Localize("片段:").AddRichTagBold());
                    sb.AppendLine(section.ToString());
                } else if (scenario != null) {
                    sb.Append(LocalizationUtil.Localize("情节:").AddRichTagBold());
                    sb.AppendLine(scenario.ToString());
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Each rule is checked and logged on its own; nothing stops at the first error.
        /// Definitions are fetched by id, so node commandIds must already be ids, as ResolveNameRef
        /// leaves them.
        /// </summary>
        public static void CheckErrors(ScenarioData scenario) {
            var def_AddMenuOption = GetDefinition("AddMenuOption");
            var def_RunSection = GetDefinition("RunSection");
            var def_RunSectionRandom = GetDefinition("RunSectionRandom");
            var def_Close = GetDefinition("Close");
            var def_RunSectionByItemCount = GetDefinition("RunSectionByItemCount");
            var def_RunSectionByStatsAddItemCount = GetDefinition("RunSectionByStatsAddItemCount");

            void CheckHasSection(ScenarioData s) {
                if (s.sections.IsNullOrEmpty()) {
                    BadScenario(s, LocalizationUtil.Localize("情节 '{0}' 没有片段").TryFormat(s.id));
                }
            }

            // '添加菜单选项'指令中其他指令必须在最后
            scenario.sections?.Foreach(section => {
                section.nodes?.Foreach(node => {
                    if (node.commandId == def_AddMenuOption.id) {
                        // The first argument is skipped; the rest are parsed as command nodes.
                        var argCommandNodes = node.args?.Skip(1).Select(x => new ScenarioNodeData(x, true)).ToArray();
                        argCommandNodes?.Foreach((argCommandNode, i) => {
                            check(def_RunSection);
                            check(def_RunSectionRandom);
                            check(def_Close);
                            void check(ScenarioCommandScript checkCommand) {
                                // Example: with nested commands [X, Close], Close sits at index 1
                                // of 2 and passes; with [Close, X], index 0 is not 1 and an error
                                // is logged.
                                if (argCommandNode.commandId == checkCommand.id && i != argCommandNodes.Length - 1) {
                                    badNode(LocalizationUtil.Localize("指令 '{0}' 必须是 '{1}' 的最后一个指令").TryFormat(checkCommand.name, node.commandId));
                                }
                            }
                            void badNode(string msg) {
                                Debug.LogError(new ErrorContext() { message = msg, scenario = scenario, section = section, node = node });
                            }
                        });
                    }
                });
            });

            // 必须包含一个片段
            CheckHasSection(scenario);

            // 必须包含一个 '结束本次情节'
            scenario.sections.Foreach(section => {
                // A section passes if any of its nodes is Close or one of the four section-jump
                // commands, counting commands nested in menu options; otherwise the section is
                // reported.
                if (!GetAllNodes(section).Any(x => x.commandId == def_Close.id || checkTarget(x))) {
                    BadScenario(scenario, LocalizationUtil.Localize("情节 '{0}' 缺少 '{1}' 指令, 在片段：'{2}'. ").TryFormat(scenario.id, def_Close.name, section.id));
                }
            });

            bool checkTarget(ScenarioNodeData node) =>
                node.commandId == def_RunSection.id
                || node.commandId == def_RunSectionRandom.id
                || node.commandId == def_RunSectionByItemCount.id
                || node.commandId == def_RunSectionByStatsAddItemCount.id;

            IEnumerable<ScenarioNodeData> GetAllNodes(ScenarioSectionData section) {
                // Yields the top-level nodes in order and, right after each AddMenuOption node,
                // its nested command arguments from the second one onward.
                foreach (var node in section.nodes.EmptyIfNull()) {
                    yield return node;
                    if (node.isCommand && node.commandId == def_AddMenuOption.id) {
                        var nodes = node.args.EmptyIfNull().Skip(1).Select(x => new ScenarioNodeData(x, true));
                        foreach (var n in nodes)
                            yield return n;
                    }
                }
            }
        }

        /// <summary>
        /// Logs an error tied only to the scenario, with no section or node.
        /// </summary>
        internal static void BadScenario(ScenarioData scenario, string msg) {
            Debug.LogError(new ErrorContext() { message = msg, scenario = scenario });
        }
    }
}
