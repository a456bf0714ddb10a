using System;
using System.Collections.Generic;

namespace GameCore
{
    public class UITabBar : AgsBehaviour
    {
        public IList<string> tabNames { get; set; }
        public Action<int> onSelect { get; set; }
        public int selectedIndex { get; private set; }

        public void Refresh() { }
    }
}
