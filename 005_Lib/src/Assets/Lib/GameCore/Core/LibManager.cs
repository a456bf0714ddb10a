using System;
using System.Collections.Generic;

namespace GameCore
{
    public static class LibManager
    {
        public static Dictionary<string, Type> allTypes => null;
    }
}
