using System;

namespace GameCore
{
    // Inspector hints of the game's own editor tooling; at run time they only mark members.

    public class ShowMembersInInspectorAttribute : Attribute
    {
        public bool foldout = true;
        public bool ignoreDefaults;
    }

    public class ShowInInspectorAttribute : Attribute
    {
    }

    public class ShowInEditorAttribute : Attribute
    {
    }

    public class ButtonAttribute : Attribute
    {
    }

    public class DebugInfoAttribute : Attribute
    {
    }

    public class UIEffectAttribute : Attribute
    {
    }

    public class OrderAttribute : Attribute
    {
        public readonly int order;
        public OrderAttribute(int order = 0) => this.order = order;
    }

    public class CategoryAttribute : Attribute
    {
        public readonly string category;
        public CategoryAttribute(string category) => this.category = category;
    }
}
