using System;

namespace GameContent
{
    public static partial class FieldScripts
    {
        private sealed partial class FieldScriptHandlers
        {
            // the error of a field whose arguments don't fit its handler
            static Exception Err(string message) => new ArgumentException(message);
        }
    }
}
