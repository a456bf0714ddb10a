/*
 * Keeps a named tree in which each node records its depth below the root. Child lists are created
 * on first use. Lookup is a depth-first name search, and enumeration is pre-order.
 */
using System.Collections.Generic;

namespace GameCore {
	public class TreeNode : IGUITreeNode {
		IReadOnlyList<IGUITreeNode> IGUITreeNode.children => children;
		public string name { get; set; }
		public int depth { get; set; }
		List<TreeNode> _children;
		/// <summary>
		/// Created on first access, so Find and Traverse give each leaf they visit an empty list.
		/// </summary>
		public List<TreeNode> children => _children ?? (_children = new List<TreeNode>());
		public bool hasChild => _children?.Count > 0;
		public bool foldout { get; set; } = true;
		public TreeNode() : this("") { }
		public TreeNode(string name) => this.name = name;
		public void AddChild(TreeNode node) {
			// Only the added node's depth is set; depths already stored in its own subtree stay
			// unchanged.
			node.depth = depth + 1;
			children.Add(node);
		}
		/// <summary>
		/// Returns the first match in depth-first order, checking descendants but never this node,
		/// or null.
		/// </summary>
		public TreeNode Find(string name) {
			foreach (var c in children) {
				if (c.name == name) {
					return c;
				}
				var r = c.Find(name);
				if (r != null)
					return r;
			}
			return null;
		}
		public IEnumerable<TreeNode> Traverse() {
			yield return this;
			foreach (var item in children) {
				foreach (var node in item.Traverse()) {
					yield return node;
				}
			}
		}
	}
}
