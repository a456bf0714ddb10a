/*
 * Holds a scenario command's name, argument definitions and prepare and run actions.
 * IsMatchArgCount checks a supplied argument count in two ways: GetNormalArgCount gives the
 * minimum, and GetArg, which lets a trailing params argument take any extra position, gives the
 * maximum. ParseArgs builds the definitions from comma-separated text such as "A, B?, C...", where
 * "?" marks an argument optional and "..." marks it params.
 */
using System;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class ScenarioCommandScript : ConfigScript
    {
        public string name;
        public ScenarioCommandArgDefinition[] args;
        public Action<ScenarioCommandContext> prepare;
        public Action<ScenarioCommandContext> run;

        public int argCount => args?.Length ?? 0;
        
        /// <summary>
        /// Example: with args "A, B?", a count of 1 or 2 passes, 0 fails the lower bound, and 3
        /// fails because GetArg(2) is null; with "A, B...", any count from 1 up passes.
        /// </summary>
        public bool IsMatchArgCount(int c)
        {
            // 检查上限是否匹配
            bool check1 = c <= 0 || GetArg(c - 1) != null;
            
            // 检查下限是否匹配
            bool check0 = c >= GetNormalArgCount();
            
            return check1 && check0;
        }

        /// <summary>
        /// Counts the leading required arguments and stops at the first optional or params one,
        /// even if required arguments follow it.
        /// </summary>
        private int GetNormalArgCount()
        {
            int length = args?.Length ?? 0;
            for (int c = 0; c < length; c++)
            {
                var arg = args[c];
                if (arg.isOptional || arg.isParams)
                    return c;
            }
            
            return length;
        }
        
        public ScenarioCommandArgDefinition? GetArg(int index)
        {
            if (args == null)
                return null;

            if (index < args.Length)
                return args[index];
            
            // 最末参数是否是可变参数
            if (args.LastElem().isParams)
                return args.LastElem();

            return null;
        }

        public ScenarioCommandScript(string id) : base(id) { }
    }

    public struct ScenarioCommandArgDefinition
    {
        public ScenarioCommandArgType type;
        public bool isOptional;
        public bool isParams;

        public override string ToString()
        {
            return $"{type}{(isOptional ? "?" : "")}{(isParams ? "..." : "")}";
        }

        public static ScenarioCommandArgDefinition[] ParseArgs(string code)
        {
            var cells = code?.Split(',');
            return cells?
                .Select(x =>
                {
                    x = x.Trim();

                    var def = new ScenarioCommandArgDefinition();
                    // "?" is stripped before "...", so "X...?" sets both flags, while "X?..."
                    // leaves "?" in the type text and fails to parse.
                    if (x.EndsWith("?"))
                    {
                        def.isOptional = true;
                        x = x[..^1];
                    }

                    if (x.EndsWith("..."))
                    {
                        def.isParams = true;
                        x = x[..^3];
                    }

                    if (Enum.TryParse(x, out ScenarioCommandArgType t))
                    {
                        def.type = t;
                    }
                    else
                    {
                        // On an unknown type the definition is still returned, with the default
                        // enum value as its type.
                        Debug.LogError("未知的参数类型: {0}".Localize().TryFormat(x));
                    }

                    return def;
                })
                .ToArray();
        }
    }
}
