/*
 * Builds, per character, one inventory for each of four talent kinds, each filled with that
 * character's dedicated items arranged as a tree. Items are grouped by their slash-separated
 * branch path and chained within a branch. Each chain is hung under its parent branch's tail or
 * under a virtual root made from the character's item, then the tree is laid out and the items are
 * stored in layout order. The shared TalentData holds points, item levels and the selected item
 * per kind, which the query methods read back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace GameCore
{
    public class Talent
    {
        private static string[] talentTypeIds = new[] { ConfigIds.type_Skill, ConfigIds.type_DifficultyItem, ConfigIds.type_Weapon, ConfigIds.type_Armor };
        public string characterId { get; private set; }
        public TalentData data { get; private set; }
        private Dictionary<string, Inventory> talentInventories;

        public Talent(string characterId, TalentData talentData)
        {
            this.characterId = characterId;
            this.data = talentData;
            this.talentInventories = CreateTalentInventories();
        }

        private Dictionary<string, Inventory> CreateTalentInventories()
        {
            // Built once in the constructor; a kind whose build returns null still gets a key,
            // mapped to null.
            return talentTypeIds.ToDictionary(x => x, x => CreateTalentInventory(data, characterId, x));
        }

        public Inventory GetTalentInventory(string talentTypeId)
        {
            // Yields null both for an unknown kind id and for a kind that could not be built.
            talentInventories.TryGetValue(talentTypeId, out var inv);
            return inv;
        }

        public void AddTalentPoint(int v)
        {
            this.data.talentPoint += v;
        }

        private static Inventory CreateTalentInventory(TalentData talentData, string chaId, string talentTypeId)
        {
            if (talentData == null)
                return null;

            var chaCfg = Util.GetConfig(chaId);

            if (chaCfg == null)
                return null;

            var inv = new Inventory();

            // Every refresh recomputes each held item's talent efficiency; empty slots are passed
            // over by the null checks.
            inv.onRefresh.AddListener(() =>
            {
                inv.GetSlots().Foreach(x => x?.item?.RefreshEfficiencyForTalent());
            });

            // Create TalentTreeNode for each Item
            var itemToNode = new Dictionary<ConfigAccessor, TalentTreeNode>();
            var branchToNodes = new Dictionary<string, List<TalentTreeNode>>();

            // Keeps only configs that are not work in progress and are dedicated to this
            // character, sorted by order then unlock level, so each branch list is already in
            // chain order.
            foreach (var itemCfg in Util.GetConfigs(talentTypeId).Where(c => c?.IsDedicatedForCharacter(chaCfg) == true && c?.wipGameContent == false).ToList().OrderBy(x => x.order).ThenBy(x => x.unlockLevel))
            {
                var node = new TalentTreeNode
                {
                    item = Item.Create(itemCfg.id)
                };
                itemToNode[itemCfg] = node;

                var branch = itemCfg.branch;
                if (branch.IsNotNullOrEmpty())
                {
                    branchToNodes.GetOrSetNew(branch).Add(node);
                }
            }

            // Link nodes in same branch sequentially (order by `order` then unlockLevel)
            TalentTreeNode virtualRoot = new TalentTreeNode { item = Item.Create(chaId) };
            foreach (var kv in branchToNodes)
            {
                var nodes = kv.Value;
                if (nodes.Count > 1)
                {
                    // Example: order 1, 2, 2 with unlock levels 5, 3, 9 gives the chain (1,5) →
                    // (2,3) → (2,9), each node the single child of the one before it.
                    var ordered = nodes.OrderBy(n => n.item.config?.order ?? 0).ThenBy(n => n.item.config?.unlockLevel ?? 0).ToList();
                    for (int i = 1; i < ordered.Count; i++)
                    {
                        ordered[i - 1].AddChild(ordered[i]);
                    }
                }
            }

            var branchToParentBranch = new Dictionary<string, string>();
            var topLevelBranches = new HashSet<string>();
            foreach (var branch in branchToNodes.Keys)
            {
                // A branch such as "a/b/c" gets parent "a/b" from its last slash; only branches
                // with no slash count as top level.
                if (branch.Contains("/"))
                {
                    var lastSlash = branch.LastIndexOf('/');
                    var parent = branch.Substring(0, lastSlash);
                    branchToParentBranch[branch] = parent;
                }
                else
                {
                    topLevelBranches.Add(branch);
                }
            }

            foreach (var kv in branchToParentBranch)
            {
                var childBranch = kv.Key;
                var parentBranch = kv.Value;

                // A child branch whose parent path has no items is linked to nothing here, and
                // since its branch is set it is not hung on the root below either, so its items
                // stay out of the tree.
                if (branchToNodes.TryGetValue(childBranch, out var childNodes) &&
                    branchToNodes.TryGetValue(parentBranch, out var parentNodes))
                {
                    var childFirst = childNodes.FirstOrDefault(n => n.parent == null);
                    // The head is the branch's only node without a parent. The tail is the
                    // childless node, falling back to the last listed node once another branch
                    // already hangs there, so sibling branches share one parent node.
                    var parentLast = parentNodes.LastOrDefault(n => n.children.Count == 0) ?? parentNodes.LastOrDefault();
                    if (childFirst != null && parentLast != null)
                    {
                        parentLast.AddChild(childFirst);
                    }
                }
            }

            foreach (var branch in topLevelBranches)
            {
                if (branchToNodes.TryGetValue(branch, out var nodes) && nodes.Count > 0)
                {
                    var first = nodes.FirstOrDefault(n => n.parent == null);
                    if (first != null)
                    {
                        virtualRoot.AddChild(first);
                    }
                }
            }

            foreach (var kv in itemToNode)
            {
                var cfg = kv.Key;
                var node = kv.Value;
                // Branchless items have no chain or parent branch, so they hang straight on the
                // root.
                if (cfg.branch.IsNullOrEmpty() && node.parent == null)
                {
                    virtualRoot.AddChild(node);
                }
            }

            // Layout and rotate the tree to get coordinates, then collect nodes in layout order
            TalentTreeNode root = virtualRoot;
            root?.Layout();
            root?.Rotate(90);
            var nodesLayouted = root?.GetChildrenDeep().ToList() ?? new List<TalentTreeNode>();
            for (int i = 0; i < nodesLayouted.Count; i++)
            {
                var node = nodesLayouted[i];

                // The root only stands for the character and gets no slot.
                if (node == root)
                    continue;

                var item = node.item;
                // Top-level nodes get no prerequisite item, because their parent is the virtual
                // root.
                item.SetAsTalent(talentData, node.coord, node.parent != root ? node.parent?.item : null);

                // Slot x is the node's index in layout order; change events are held back and
                // raised once after the loop.
                inv.DoActionWithoutChangedEvent(() => inv.ForceSetItem(new Vector3Int(i, 0, 0), item));
            }

            inv.NotifyChangedEvent();

            if (!talentData.slotTypeIdToSelectedItemIdDict.TryGetValue(talentTypeId, out var selectedItemId))
            {
                // Runs only when the kind has no entry yet: the default is the first selectable
                // slot item, or null if none is selectable, which still records the key.
                talentData.slotTypeIdToSelectedItemIdDict[talentTypeId] = inv.GetSlots().FirstOrDefault(x => x.item?.CanSelectTalent(out var _) == true)?.item?.id;
            }

            return inv;
        }

        public string GetSelectedItemId(string inventoryTypeId)
        {
            return data.slotTypeIdToSelectedItemIdDict.TryGetValue(inventoryTypeId);
        }

        public IEnumerable<string> GetSelectedTalentItemIds()
        {
            foreach (var kv in data.slotTypeIdToSelectedItemIdDict)
            {
                // Kinds with an empty selection are skipped, so each kind yields at most one id.
                if (kv.Value.IsNullOrEmpty())
                    continue;

                yield return kv.Value;
            }
        }

        public IEnumerable<(string skillId, double level)> GetSkillIdLevels()
        {
            foreach (var kv in data.itemIdToLevelDict)
            {
                var level = kv.Value;

                // Only items with a positive level whose config exists and is a skill are yielded.
                if (level <= 0)
                    continue;

                var cfg = Util.GetConfig(kv.Key, false);

                if (cfg?.IsType(ConfigIds.type_Skill) != true)
                    continue;

                yield return (cfg.id, level);
            }
        }
    }
}
