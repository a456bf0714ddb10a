using System.Collections.Generic;
using System.Globalization;
using GameCore;

namespace GameContent
{
    // a field's generic arguments as named bindings: each argument "name=value,name=value" is an entry whose
    // values are number bindings where they read as numbers, else string bindings
    public class FieldGeneric
    {
        public readonly List<Entry> list = new List<Entry>();

        public class Entry
        {
            public readonly Dictionary<string, VarBase> args = new Dictionary<string, VarBase>();

            public VarBase GetArg(string name) => args.TryGetValue(name, out var v) ? v : null;
        }

        public FieldGeneric(string[] genericArgs)
        {
            foreach (var arg in genericArgs.EmptyIfNull())
            {
                var entry = new Entry();
                foreach (var pair in arg.Split(','))
                {
                    var i = pair.IndexOf('=');
                    if (i < 0) continue;
                    var value = pair.Substring(i + 1).Trim();
                    entry.args[pair.Substring(0, i).Trim()] = double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var number)
                        ? new NumberVarbinding { value = number }
                        : new StringVarbinding { value = value };
                }
                list.Add(entry);
            }
        }
    }

    public static class FieldGenericExtension
    {
        extension(FieldScript script)
        {
            public FieldGeneric generic => new FieldGeneric(script?.genericArgs);
        }
    }
}
