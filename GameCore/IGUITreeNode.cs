/*
 * Node contract for a foldable tree view: a name, a foldout state, a depth and a read-only list of
 * children.
 */
using System.Collections.Generic;

namespace GameCore
{
    public interface IGUITreeNode
    {
        string name { get; }
        bool foldout { get; set; }
        int depth { get; set; }
        IReadOnlyList<IGUITreeNode> children { get; }
        bool hasChild { get; }
    }
}
