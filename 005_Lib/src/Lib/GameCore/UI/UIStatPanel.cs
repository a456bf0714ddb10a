using System;

namespace GameCore
{
    public class UIStatPanel : AgsBehaviour
    {
        UIStatItemGroup _buffGroup;
        public UIStatItemGroup buffGroup => FindChildOrAddComponent(ref _buffGroup, "buffGroup");

        public bool allowText { get; set; }
        public bool allowNavigation { get; set; } = true;
        public UIInventoryItemDetail overrideUIItemDetail { get; set; }
        public Func<bool> checkCanShowUIItemDetail { get; set; }

        public void Setup(Character character) { }

        public void RefreshItems() { }

        public void RefreshBuffs() { }
    }
}
