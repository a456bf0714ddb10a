using System;
using System.Collections.Generic;

namespace GameCore
{
    public class UIStatItemGroup : AgsBehaviour
    {
        public void Refresh<T>(IReadOnlyList<T> items, Func<T, ConfigAccessor> getConfig, Func<T, double> getCount, Func<T, float> getFill) { }
    }
}
