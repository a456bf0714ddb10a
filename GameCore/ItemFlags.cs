/*
 * Item flags on distinct bits from 2 to 64, so any set can be combined with bitwise OR, and 0
 * means no flag is set.
 */
using System;

namespace GameCore
{
    [Flags]
    public enum ItemFlags
    {
        DisallowSwap = 2,
        DisallowRemove = 4,
        AllowUIName = 8,
        DisallowForge = 16,
        TempItem = 32,
        DisallowPorts = 64,
    }
}
