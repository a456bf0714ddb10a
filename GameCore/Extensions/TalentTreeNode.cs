using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class TalentTreeNode
    {
        public Item item;
        List<TalentTreeNode> _children;
        Vector3 _coord;

        public List<TalentTreeNode> children => _children ??= new List<TalentTreeNode>();
        public TalentTreeNode parent { get; private set; }

        public TalentTreeNode root
        {
            get => parent?.root ?? this;
        }

        public Vector3 coord
        {
            get => _coord;
            private set => _coord = value;
        }

        public float x
        {
            get => _coord.x;
            private set => _coord.x = value;
        }

        public int y
        {
            get => (int)_coord.y;
            private set => _coord.y = value;
        }

        static int nodeSize = 1;
        static float siblingDistance = 0f;
        static float treeDistance = 0f;

        private float mod { get; set; }
        private float width { get; set; }
        private int height { get; set; }

        public bool isRoot => parent == null;

        public void AddChild(TalentTreeNode child)
        {
            child?.parent?.children?.Remove(child);
            children.Add(child);
            child.parent = this;
        }

        /// <summary>
        /// Returns this node and all of it's descendants in a sequence.
        /// </summary>
        public IEnumerable<TalentTreeNode> GetChildrenDeep()
        {
            yield return this;
            foreach (var c in _children.EmptyIfNull())
                foreach (var c1 in c.GetChildrenDeep())
                    yield return c1;
        }

        /// <summary>
        /// Returns a string that represents the current node.
        /// </summary>
        public override string ToString()
        {
            return item?.ToString();
        }

        /// <summary>
        /// Calculates the position of this node and all of it's children
        /// </summary>
        public void Layout()
        {
            CalculateNodePositions(this);
        }

        /// <summary>
        /// Rotate around the root
        /// </summary>
        public void Rotate(float angle)
        {
            float radians = -angle * Mathf.Deg2Rad;
            Vector3 center = root._coord;
            RotateNodeAndChildren(this, center, radians);
        }

        void RotateNodeAndChildren(TalentTreeNode node, Vector3 center, float radians)
        {
            // Translate point to origin and rotate, then translate back
            Vector3 translatedPosition = node._coord - center;
            float newX = translatedPosition.x * Mathf.Cos(radians) - translatedPosition.y * Mathf.Sin(radians);
            float newY = translatedPosition.x * Mathf.Sin(radians) + translatedPosition.y * Mathf.Cos(radians);
            node._coord = new Vector3(newX, newY, node._coord.z) + center;
            foreach (var child in node.children)
            {
                RotateNodeAndChildren(child, center, radians);
            }
        }

        public bool IsLeaf()
        {
            return children.Count == 0;
        }

        public bool IsLeftMost()
        {
            if (parent == null)
                return true;
            return parent.children[0] == this;
        }

        public bool IsRightMost()
        {
            if (parent == null)
                return true;
            return parent.children[parent.children.Count - 1] == this;
        }

        public TalentTreeNode GetPreviousSibling()
        {
            if (parent == null || IsLeftMost())
                return null;
            return parent.children[parent.children.IndexOf(this) - 1];
        }

        public TalentTreeNode GetNextSibling()
        {
            if (parent == null || IsRightMost())
                return null;
            return parent.children[parent.children.IndexOf(this) + 1];
        }

        public TalentTreeNode GetLeftMostSibling()
        {
            if (parent == null)
                return null;
            if (IsLeftMost())
                return this;
            return parent.children[0];
        }

        public TalentTreeNode GetLeftMostChild()
        {
            if (children.Count == 0)
                return null;
            return children[0];
        }

        public TalentTreeNode GetRightMostChild()
        {
            if (children.Count == 0)
                return null;
            return children[children.Count - 1];
        }

        //--------------
        // Static Stuff - Call this to analyse a tree
        //--------------

        /// <summary>
        /// Calculates the positions for all descendants of a given node.
        /// </summary>
        public static void CalculateNodePositions(TalentTreeNode rootNode)
        {
            // Move children that have no children of their own to the right so that they form a column
            // to the right of the tree
            var leafChildren = rootNode.children.Where(n => n.IsLeaf()).ToList();
            if (leafChildren.Count > 0)
            {
                rootNode._children = rootNode.children.Where(n => !n.IsLeaf()).ToList();
            }

            InitializeNodes(rootNode, 0);

            CalculateInitialX(rootNode); // This shifts all the subsequent nodes
            CheckAllChildrenOnScreen(rootNode);

            CalculateFinalPositions(rootNode, 0);

            if (leafChildren.Count > 0)
            {
                float maxTreeX = GetMaxTreeX(rootNode);
                var xPos = rootNode._children.Count > 0 ? maxTreeX + nodeSize + treeDistance : 0;
                int yPos = 1;
                for (var i = 0; i < leafChildren.Count; i++)
                {
                    var leaf = leafChildren[i];
                    leaf.x = xPos;
                    leaf.y = yPos + i;
                    leaf.mod = 0;
                    leaf.width = leaf.x;
                    leaf.height = leaf.y;
                }

                rootNode._children.AddRange(leafChildren);
                rootNode.width = Mathf.Max(rootNode.width, xPos);
                rootNode.height = Mathf.Max(rootNode.height, yPos + leafChildren.Count - 1);
            }
        }

        static float GetMaxTreeX(TalentTreeNode node)
        {
            float retVal = node.x;

            foreach (TalentTreeNode subNode in node.children)
                retVal = Mathf.Max(retVal, GetMaxTreeX(subNode));

            return retVal;
        }

        /// <summary>
        /// First step of the layout algorithm: resets X and the modifier and assigns the depth as Y
        /// for all nodes in a subtree
        /// </summary>
        static void InitializeNodes(TalentTreeNode node, int depth)
        {
            node.x = -1;
            node.y = depth;
            node.mod = 0;
            foreach (TalentTreeNode subNode in node.children)
                InitializeNodes(subNode, depth + 1);
        }

        /// <summary>
        /// Last step: calculates final X positions for each node by summing the X coordinate with
        /// the modifier from each parent, and records the extent of each subtree.
        /// </summary>
        static void CalculateFinalPositions(TalentTreeNode node, float modSum)
        {
            node.x += modSum;
            modSum += node.mod;
            foreach (TalentTreeNode subNode in node.children)
                CalculateFinalPositions(subNode, modSum);

            if (node.children.Count == 0)
            {
                node.width = node.x;
                node.height = node.y;
            }
            else
            {
                node.width = node.children.OrderByDescending(p => p.width).First().width;
                node.height = node.children.OrderByDescending(p => p.height).First().height;
            }
        }

        /// <summary>
        /// Second step: Calculate initial X values.
        /// By convention the X value of a leaf node is 0 if it is a leftmost node, otherwise nodeSize plus siblingDistance
        /// is added to the X value of the node to the immediate left.
        /// If a node has only one child it is placed above this child, otherwise it is centered between it's children.
        /// </summary>
        static void CalculateInitialX(TalentTreeNode node)
        {
            // First recursively position subnodes
            foreach (TalentTreeNode subNode in node.children)
            {
                CalculateInitialX(subNode);
            }

            if (node.IsLeaf())
            {
                if (!node.IsLeftMost())
                {
                    node.x = node.GetPreviousSibling().x + nodeSize + siblingDistance;
                }
                else
                {
                    node.x = 0;
                }
            }
            else
            {
                if (node.children.Count == 1)
                {
                    // Determine the X position by simply taking the position of the single child. 
                    // If the node is the leftmost node it is placed directly above it's single child.
                    if (node.IsLeftMost())
                    {
                        node.x = node.children[0].x;
                    }
                    else
                    {
                        // If it is not the leftmost node the X position is calculated as the position of the previous node
                        // plus nodeSize plus siblingDistance.
                        // Additionally the modifier is set to the difference between the two to make sure the whole subtree is placed properly.
                        node.x = node.GetPreviousSibling().x + nodeSize + siblingDistance;
                        node.mod = node.x - node.children[0].x;
                    }
                }
                else
                {
                    // If there are multiple children the X position is calculated as the mean of the X positions of it's children
                    // If the node is also the leftmost node this value is used as-is, otherwise the modifier is also calculated.
                    var leftChild = node.GetLeftMostChild();
                    var rightChild = node.GetRightMostChild();
                    var mid = (leftChild.x + rightChild.x) / 2;
                    if (node.IsLeftMost())
                    {
                        node.x = mid;
                    }
                    else
                    {
                        node.x = node.GetPreviousSibling().x + nodeSize + siblingDistance;
                        node.mod = node.x - mid;
                    }
                }
            }

            if (node.children.Count > 0 && !node.IsLeftMost())
            {
                // Since subtrees are moved as soon as they are processed we need to check every new subtree against all the
                // previously placed trees to avoid overlapping nodes.
                CheckForConflicts(node);
            }
        }

        static void CheckForConflicts(TalentTreeNode node)
        {
            var minDistance = treeDistance + nodeSize;
            var shiftValue = 0.0f;

            var nodeContour = new Dictionary<int, float>();
            GetLeftContour(node, 0, ref nodeContour);

            // Iterate through every subtree to the left of this node and compare its
            // right contours against this nodes left contours. If any X values are too close
            // the tree is moved to the right.
            var sibling = node.GetLeftMostSibling();
            while (sibling != null && sibling != node)
            {
                var siblingContour = new Dictionary<int, float>();
                GetRightContour(sibling, 0, ref siblingContour);

                for (int level = node.y + 1;
                     level <= Math.Min(siblingContour.Keys.Max(), nodeContour.Keys.Max());
                     level++)
                {
                    var distance = nodeContour[level] - siblingContour[level];
                    if (distance + shiftValue < minDistance)
                    {
                        shiftValue = minDistance - distance;
                    }
                }

                if (shiftValue > 0)
                {
                    node.x += shiftValue;
                    node.mod += shiftValue;
                    CenterNodesBetween(node, sibling);

                    shiftValue = 0;
                }

                sibling = sibling.GetNextSibling();
            }
        }

        static void CenterNodesBetween(TalentTreeNode leftNode, TalentTreeNode rightNode)
        {
            var parent = leftNode.parent;
            var leftIndex = parent.children.IndexOf(rightNode);
            var rightIndex = parent.children.IndexOf(leftNode);

            var numNodesBetween = (rightIndex - leftIndex) - 1;

            if (numNodesBetween > 0)
            {
                // The extra distance that needs to be added to each subsequent node 
                var distanceOffset = ((float)leftNode.x - (float)rightNode.x) / (numNodesBetween + 1);

                int count = 1;
                for (int i = leftIndex + 1; i < rightIndex; i++)
                {
                    var middleNode = leftNode.parent.children[i];
                    var desiredX = rightNode.x + (distanceOffset * count);
                    var offset = desiredX - middleNode.x;

                    middleNode.x += offset;
                    middleNode.mod += offset;

                    count++;
                }

                CheckForConflicts(leftNode);
            }
        }

        static void CheckAllChildrenOnScreen(TalentTreeNode node)
        {
            var nodeContour = new Dictionary<int, float>();
            GetLeftContour(node, 0, ref nodeContour);

            float shiftAmount = 0F;
            foreach (var y in nodeContour.Keys)
            {
                if (nodeContour[y] + shiftAmount < 0)
                {
                    shiftAmount = (nodeContour[y] * -1);
                }
            }

            if (shiftAmount > 0)
            {
                node.x += shiftAmount;
                node.mod += shiftAmount;
            }
        }

        /// <summary>
        /// Get the left contour of the current node
        /// </summary>
        static void GetLeftContour(TalentTreeNode node, float modSum, ref Dictionary<int, float> values)
        {
            if (!values.ContainsKey(node.y))
            {
                values.Add(node.y, node.x + modSum);
            }
            else
            {
                values[node.y] = Mathf.Min(values[node.y], node.x + modSum);
            }

            modSum += node.mod;
            foreach (TalentTreeNode subNode in node.children)
                GetLeftContour(subNode, modSum, ref values);
        }

        /// <summary>
        /// Get the right contour of the current node
        /// </summary>
        static void GetRightContour(TalentTreeNode node, float modSum, ref Dictionary<int, float> values)
        {
            if (!values.ContainsKey(node.y))
            {
                values.Add(node.y, node.x + modSum);
            }
            else
            {
                values[node.y] = Mathf.Max(values[node.y], node.x + modSum);
            }

            modSum += node.mod;
            foreach (TalentTreeNode subNode in node.children)
                GetRightContour(subNode, modSum, ref values);
        }
    }
}
