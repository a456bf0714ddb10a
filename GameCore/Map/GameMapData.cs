/*
 * Generates and tracks a staged node map from a seeded Random. Each stage is a row of nodes whose
 * types are fixed by the stage's position in a chapter or drawn by weight from nodeTypes, with
 * appearance counts lowering the weight of types already used. The first access to nodesOrCreate
 * generates the nodes and then links each stage to the next, from the back to the front, adding a
 * few extra edges that do not cross. Exploration is the list of visited instance ids, and its last
 * entry is the current node. After deserialization, each node's map reference is set back to this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace GameCore {
    [Serializable]
    public class GameMapData {
        public int startStageNumber;
        public int seed;
        public int stageCount;
        public int stageCountPerChapter;
        /// <summary>
        /// Order matters: the last entry is the current node.
        /// </summary>
        public List<string> exploredNodeInstanceIds = new List<string>();
        public float appearTotalCount;
        public Dictionary<string, int> appearCountDict = new Dictionary<string, int>();
        public Dictionary<string, int> lastAppearStageNumberDict = new Dictionary<string, int>();

        /// <summary>
        /// Null until first read through nodesOrCreate, which generates and stores the nodes.
        /// </summary>
        public Dictionary<string, GameMapNodeData> nodes;

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context) {
            nodes?.Foreach(kv => kv.Value.map = this);
        }
        public Dictionary<string, GameMapNodeData> nodesOrCreate => nodes ?? (nodes = CreateNodes());

        /// <summary>
        /// Candidates for stages without a fixed type. A setting's weight is multiplied by one
        /// minus that type's share of all appearances so far. Interval 0 and min 0 leave a type
        /// with no stage or spacing restriction.
        /// </summary>
        static List<NodeSetting> nodeTypes = new List<NodeSetting>() {
            new NodeSetting { nodeTypeId = ConfigIds.type_MobStage, randomWeight = 0.6f },
            // 精英节点
            new NodeSetting { nodeTypeId = ConfigIds.type_EliteStage, randomWeight = 0.1f, minStageNumber = 11, intervalStageCount = 2 },
            new NodeSetting { nodeTypeId = ConfigIds.type_ScenarioStage, randomWeight = 0.2f, intervalStageCount = 2},
            // 圣坛节点
            new NodeSetting { nodeTypeId = ConfigIds.type_AltarStage, randomWeight = 0.01f, minStageNumber = 1, intervalStageCount = 5},
            // 道具箱节点
            new NodeSetting { nodeTypeId = ConfigIds.type_ItemBoxStage, randomWeight = 0.3f, minStageNumber = 2, intervalStageCount = 2},
        };

        private Random _random;
        public Random random {
            // Created from seed on first use; the setter replaces it, and both node generation and
            // the extra-edge rolls draw from it.
            get => _random ?? (_random = new Random(seed));
            set => _random = value;
        }


        public string currentNodeInstanceId => exploredNodeInstanceIds?.LastOrDefault();
        /// <summary>
        /// Looks up the last explored id; if that fails, falls back to the first node whose
        /// stageNumber equals the number of explored entries.
        /// </summary>
        public GameMapNodeData currentNode => nodesOrCreate.TryGetValue(currentNodeInstanceId) 
                ?? nodesOrCreate.Values.FirstOrDefault(x => x.stageNumber == exploredNodeInstanceIds.Count);

        public void ExploreNode(string instanceId) {
            exploredNodeInstanceIds.Add(instanceId);
        }
        /// <summary>
        /// Records one or more appearances of a type or item: the per-id count, the total, and the
        /// latest stage it appeared in.
        /// </summary>
        public void Appear(int stageNumber, string itemId, int count = 1) {
            appearCountDict[itemId] = appearCountDict.TryGetValue(itemId) + count;
            appearTotalCount += count;
            lastAppearStageNumberDict[itemId] = stageNumber;
        }
        public float GetAppearWeight(string id) {
            // Share of all recorded appearances: 6 of 10 gives 0.6. Returns 0 before anything is
            // recorded.
            return appearTotalCount == 0 ? 0 : appearCountDict.TryGetValue(id) / appearTotalCount;
        }
        /// <summary>
        /// True if the id never appeared, if enough stages have passed, or if it already appeared
        /// in this same stage, so one stage can hold several of it. With interval 2 and last stage
        /// 5, stage 6 fails and stages 5 and 7 pass.
        /// </summary>
        public bool CheckAppearInterval(string itemId, int intervalStageCount, int stageNumber) {
            if (!lastAppearStageNumberDict.TryGetValue(itemId, out var lastStageNumber)) {
                return true;
            }
            return stageNumber - lastStageNumber >= intervalStageCount || lastStageNumber == stageNumber;
        }
        /// <summary>
        /// Both stage bounds are inclusive, and the id's config must exist and be unlocked.
        /// </summary>
        public bool CheckAppear(int minStageNumber, int maxStageNumber, int intervalStageCount, string itemId, int stageNumber) {
            if (stageNumber < minStageNumber) {
                return false;
            }
            if (stageNumber > maxStageNumber) {
                return false;
            }
            if (!CheckAppearInterval(itemId, intervalStageCount, stageNumber)) {
                return false;
            }
            if (itemId.GetConfig(false)?.isUnlocked != true) {
                return false;
            }
            return true;
        }

        class NodeSetting {
            public string nodeTypeId;
            public float randomWeight;
            public int minStageNumber;
            public int maxStageNumber = int.MaxValue;
            public int intervalStageCount;
        }


        /// <summary>
        /// Registers every generated node by instance id, then wires edges stage by stage.
        /// </summary>
        private Dictionary<string, GameMapNodeData> CreateNodes() {
            var nodeDict = new Dictionary<string, GameMapNodeData>();
            var allStageNodes = GenerateAllStageNodes(random, stageCount, startStageNumber, stageCountPerChapter);
            allStageNodes.Foreach(stage => {
                stage.Foreach(node => nodeDict.Add(node.instanceId, node)); 
            });


            // Goes from the second-to-last stage down to 0, always linking stage to stage + 1. A
            // single-stage map gets no edges.
            for (int stage = stageCount - 2; stage >= 0; stage--) {
                var nowStageNodes = allStageNodes[stage];
                var nextStageNodes = allStageNodes[stage + 1];
                var reachedInstanceIds = new HashSet<string>();
                // 先遍历下一个阶段，保证下一个阶段的每个节点都能被当前阶段的至少一个节点连接，不出现悬空节点
                foreach (var nextNode in nextStageNodes) {
                    // Each next-stage node gets an incoming edge from the current node nearest in
                    // x. OrderBy is stable, so on ties the earlier node in the list wins.
                    var nearestNowNode = nowStageNodes
                        .OrderBy(n => Math.Abs(n.uiCoord.x - nextNode.uiCoord.x))
                        .First();
                    nearestNowNode.nextNodeInstanceIds.Add(nextNode.instanceId);
                    reachedInstanceIds.Add(nearestNowNode.instanceId);
                }
                // 没有指向下一个节点的节点，手动连到最近的节点
                foreach (var t in nowStageNodes) {
                    if (!reachedInstanceIds.Contains(t.instanceId)) {
                        var nearestNextNode = nextStageNodes
                            .OrderBy(n => Math.Abs(n.uiCoord.x - t.uiCoord.x))
                            .First();
                        t.nextNodeInstanceIds.Add(nearestNextNode.instanceId);
                    }
                }

                // 加连线
                foreach (var node in nowStageNodes) {
                    // 选一定概率的节点来增加连接
                    foreach (var other in nextStageNodes
                        .Where(n => !WillCreateCrossing(node, n, nodeDict) && Math.Abs(n.uiCoord.x - node.uiCoord.x) < 1.5f && !node.nextNodeInstanceIds.Contains(n.instanceId))
                        .OrderBy(n => Math.Abs(n.uiCoord.x - node.uiCoord.x))
                        .Take(2)) {
                        // The candidate filter is evaluated once per node before its own
                        // additions, so it sees edges added for earlier nodes. Each of up to two
                        // candidates then gets a 30% roll.
                        if (random.NextDouble() < 0.3) {
                            node.nextNodeInstanceIds.Add(other.instanceId);
                        }
                    }
                }
            }

            return nodeDict;
        }

        /// <summary>
        /// The list index is the stage offset from startStageNumber.
        /// </summary>
        List<List<GameMapNodeData>> GenerateAllStageNodes(Random random, int stageCount, int startStageNumber, int stageCountPerChapter) {

            return Enumerable.Range(0, stageCount).Select(stage => {
                var stageNumber = startStageNumber + stage;
                return GenerateStageNodes(stageNumber);
            }).ToList();
            List<GameMapNodeData> GenerateStageNodes(int stageNumber) {
                // Position within the chapter fixes the layout. Remainder 0 gives one entry node
                // (stage 0) or a new-chapter node, 1 gives 2 to 3 mob nodes, 8 and 18 give 1 to 2
                // altars, 9 gives one elite node, 19 gives one boss node, and any other remainder
                // gives 2 to 5 weighted-random nodes. Random.Next excludes its upper bound. With
                // 20 stages per chapter, stage 29 has remainder 9 and becomes elite.
                var stageMod = stageNumber % stageCountPerChapter;
                if (stageMod == 0) {
                    return CreateStageNodes(stageNumber, 1, stageNumber == 0 ? ConfigIds.type_EntryStage : ConfigIds.type_NewChapterStage);
                } else if (stageMod == 1) {
                    return CreateStageNodes(stageNumber, random.Next(2, 4), ConfigIds.type_MobStage);
                } else if (stageMod == 8) {
                    return CreateStageNodes(stageNumber, random.Next(1, 3), ConfigIds.type_AltarStage);
                } else if (stageMod == 9) {
                    return CreateStageNodes(stageNumber, 1, ConfigIds.type_EliteStage);
                } else if (stageMod == 18) {
                    return CreateStageNodes(stageNumber, random.Next(1, 3), ConfigIds.type_AltarStage);
                } else if (stageMod == 19) {
                    return CreateStageNodes(stageNumber, 1, ConfigIds.type_BossStage);
                } else {
                    return CreateStageNodes(stageNumber, random.Next(2, 6));
                }
            }
            List<GameMapNodeData> CreateStageNodes(int stageNumber, int nodeCount, string specifiedConfigId = null) {
                var stageNodes = new List<GameMapNodeData>();
                for (int siblingIndex = 0; siblingIndex < nodeCount; siblingIndex++) {
                    // Weighted pick among the settings whose stage, spacing and unlock checks
                    // pass.
                    var typeConfigId = specifiedConfigId ?? nodeTypes
                        .Where(x => CheckAppear(x.minStageNumber, x.maxStageNumber, x.intervalStageCount, x.nodeTypeId, stageNumber))
                        .GetRandomElementByWeight(t => t.randomWeight * (1 - GetAppearWeight(t.nodeTypeId)), random)
                        .nodeTypeId;
                    typeConfigId.GetConfig();
                    stageNodes.Add(
                        new GameMapNodeData() {
                            map = this,
                            instanceId = $"{stageNumber}_{siblingIndex}",
                            stageNumber = stageNumber,
                            siblingIndex = siblingIndex,
                            configId = typeConfigId,
                            uiCoord = new Vector2(((siblingIndex - (nodeCount - 1) * 0.5f) * 1.2f), stageNumber - startStageNumber)
                        }
                    );
                    // Fixed-type nodes are recorded too, so they count toward shares and spacing
                    // for later random picks.
                    Appear(stageNumber, typeConfigId);
                }
                return stageNodes;
            }

        }

        public static GameMapData CreateMap(int seed, int stageCount, int startStageNumber, int stageCountPerChapter) {
            var map = new GameMapData() {
                startStageNumber = startStageNumber,
                stageCountPerChapter = stageCountPerChapter,
                stageCount = stageCount,
                seed = seed
            };

            // Reading nodesOrCreate here triggers generation, and exploration starts at the first
            // node in the dictionary's values.
            map.exploredNodeInstanceIds = new List<string>() { map.nodesOrCreate.Values.FirstOrDefault()?.instanceId };
            return map;
        }

        /// <summary>
        /// Parametric segment intersection. Near-parallel segments (|det| &lt; 0.0001) and contact
        /// exactly at an endpoint do not count. For (0,0)-(1,1) against (0,1)-(1,0), det is -2 and
        /// t1 = t2 = 0.5, so they cross.
        /// </summary>
        static bool IsPathsCrossing(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2) {
            float det = (end2.y - start2.y) * (end1.x - start1.x) - (end2.x - start2.x) * (end1.y - start1.y);
            if (Math.Abs(det) < 0.0001f) {
                return false;
            }
            float t1 = ((end2.x - start2.x) * (start1.y - start2.y) - (end2.y - start2.y) * (start1.x - start2.x)) / det;
            float t2 = ((end1.x - start1.x) * (start1.y - start2.y) - (end1.y - start1.y) * (start1.x - start2.x)) / det;
            return t1 > 0 && t1 < 1 && t2 > 0 && t2 < 1;
        }

        /// <summary>
        /// Checks the candidate edge against every existing edge on the map, skipping edges that
        /// share an endpoint node with it, since those meet at a node rather than cross.
        /// </summary>
        private static bool WillCreateCrossing(GameMapNodeData startNode, GameMapNodeData endNode, Dictionary<string, GameMapNodeData> nodes) {
            foreach (var node in nodes.Values) {
                foreach (var connectedNodeInstanceId in node.nextNodeInstanceIds) {
                    var connectedNode = nodes[connectedNodeInstanceId];
                    if (node.instanceId == startNode.instanceId || node.instanceId == endNode.instanceId || connectedNode.instanceId == startNode.instanceId || connectedNode.instanceId == endNode.instanceId) {
                        continue;
                    }
                    if (IsPathsCrossing(startNode.uiCoord, endNode.uiCoord, node.uiCoord, connectedNode.uiCoord)) {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
