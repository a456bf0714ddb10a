/*
 * Exposes effect identifiers whose string value is the property's own name, supplied by the
 * compiler.
 */
using System.Runtime.CompilerServices;

namespace GameCore
{
    public static class BuiltinEffectIds
    {
        public static string explosion => Get();

        static string Get([CallerMemberName] string name = null) => name;
    }
}
