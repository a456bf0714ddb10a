using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Ports

        /// <summary>
        /// 接口的8个方向，从右开始逆时针
        /// </summary>
        public static readonly Vector3Int[] allPortDirections =
        {
            new Vector3Int(1, 0, 0), new Vector3Int(1, 1, 0), new Vector3Int(0, 1, 0), new Vector3Int(-1, 1, 0),
            new Vector3Int(-1, 0, 0), new Vector3Int(-1, -1, 0), new Vector3Int(0, -1, 0), new Vector3Int(1, -1, 0),
        };

        List<ItemPortData> ports = new List<ItemPortData>();

        /// <summary>
        /// 接口整体旋转的步数
        /// </summary>
        int connectionDirectionOffset;

        public float efficiency { get; set; } = 1;

        public bool allowPorts => config?.allowPorts == true && !flags.HasFlag(ItemFlags.DisallowPorts);

        /// <summary>
        /// 接口可以朝向的方向（按配置关闭斜向或侧向）
        /// </summary>
        Vector3Int[] portRing
        {
            get
            {
                var closeDiagonal = config?.GetFieldBool(ConfigIds.field_closeDiagonalPorts) == true;
                var closeSide = config?.GetFieldBool(ConfigIds.field_closeSidePorts) == true;
                var ring = allPortDirections.Where(d => (d.x == 0 || d.y == 0) ? !closeSide : !closeDiagonal).ToArray();
                return ring.Length > 0 ? ring : allPortDirections;
            }
        }

        Vector3Int RotateDirection(Vector3Int dir, int delta)
        {
            var ring = portRing;
            var index = Array.IndexOf(ring, dir);
            if (index < 0)
            {
                ring = allPortDirections;
                index = Array.IndexOf(ring, dir);
                if (index < 0) return dir;
            }
            var n = ring.Length;
            return ring[((index + delta) % n + n) % n];
        }

        void ResetPortsFromConfig()
        {
            ports.Clear();
            connectionDirectionOffset = 0;
            var ring = portRing;
            var count = Math.Min(config?.openedPortCount ?? 0, ring.Length);
            for (var i = 0; i < count; i++)
            {
                ports.Add(new ItemPortData { direction = ring[i * ring.Length / count], efficiency = 1 });
            }
        }

        public void ResetPorts(List<(Vector3Int localCoord, float angle)> newPorts)
        {
            ports = newPorts?.Select(x => new ItemPortData { direction = x.localCoord, efficiency = x.angle }).ToList()
                    ?? new List<ItemPortData>();
            connectionDirectionOffset = 0;
        }

        public IEnumerable<ItemPortData> GetOpenedPortEfficiencies()
        {
            if (!allowPorts) return Enumerable.Empty<ItemPortData>();
            return ports.Select(x => new ItemPortData
            {
                direction = RotateDirection(x.direction.ToVector3Int(), connectionDirectionOffset),
                efficiency = x.efficiency
            });
        }

        public IEnumerable<Vector3Int> GetOpenedPorts()
        {
            return GetOpenedPortEfficiencies().Select(x => x.direction.ToVector3Int());
        }

        public bool GetPortClosed(Vector3Int dir)
        {
            return !GetOpenedPorts().Contains(dir);
        }

        public float GetPortEfficiency(Vector3Int dir)
        {
            return GetOpenedPortEfficiencies().FirstOrDefault(x => x.direction.ToVector3Int() == dir)?.efficiency ?? 1;
        }

        public void RotatePorts(int delta)
        {
            connectionDirectionOffset += delta;
        }

        public void ClonePortsFrom(Item other)
        {
            if (other == null) return;
            ports = other.ports.Select(x => x.Clone()).ToList();
            connectionDirectionOffset = other.connectionDirectionOffset;
        }

        /// <summary>
        /// 从快照的接口开始，只把第一个接口旋转i步（跳过和其他接口重合的方向）
        /// </summary>
        public void RotateFirstPort(List<ItemPortData> snapshotPorts, ref int i)
        {
            if (snapshotPorts == null || snapshotPorts.Count == 0) return;
            ports = snapshotPorts.Select(x => x.Clone()).ToList();
            connectionDirectionOffset = 0;
            var first = ports[0];
            var start = first.direction.ToVector3Int();
            for (var tries = 0; tries < allPortDirections.Length; tries++, i++)
            {
                var dir = RotateDirection(start, i);
                if (ports.Skip(1).All(x => x.direction.ToVector3Int() != dir))
                {
                    first.direction = dir;
                    return;
                }
            }
        }

        /// <summary>
        /// 旋转接口，使其尽可能多地连到已接到根的相邻道具上
        /// </summary>
        public void RotateToConnect()
        {
            var inv = ownerInventory;
            if (inv == null || !allowPorts) return;
            var origin = connectionDirectionOffset;
            var bestDelta = 0;
            var bestCount = 0;
            for (var delta = 0; delta < portRing.Length; delta++)
            {
                connectionDirectionOffset = origin + delta;
                var count = GetOpenedPorts().Count(dir =>
                {
                    var other = inv.GetItem(coord + dir);
                    return other != null && other.IsConnectedToRoot() && !other.GetPortClosed(-dir);
                });
                if (count > bestCount)
                {
                    bestCount = count;
                    bestDelta = delta;
                }
            }
            connectionDirectionOffset = origin;
            if (bestDelta != 0)
            {
                inv.RotatePorts(this, bestDelta);
            }
        }

        #endregion

        #region Connection Tree

        public Item parent { get; private set; }

        public List<Item> children { get; } = new List<Item>();

        public Item containerItem => parent;

        /// <summary>
        /// 连接树的根（角色、武器等），没有连接时为null
        /// </summary>
        public Item connectionRoot { get; set; }

        /// <summary>
        /// 连向父级道具的方向
        /// </summary>
        public Vector3Int? connectedDirection { get; private set; }

        public bool isConnectionRoot => config?.isConnectionRoot == true;

        public Item root => parent != null ? parent.root :
            connectionRoot != null && connectionRoot != this ? connectionRoot.root : this;

        public IEnumerable<Item> parents
        {
            get
            {
                for (var p = parent; p != null; p = p.parent)
                {
                    yield return p;
                }
            }
        }

        public List<Item> selfAndParents => parents.Prepend(this).ToList();

        public bool IsConnectedToRoot() => root?.isConnectionRoot == true;

        public bool isEffective => IsConnectedToRoot();

        public IEnumerable<Item> GetParentItems(Func<Item, bool> filter)
        {
            return parents.Where(x => filter == null || filter(x));
        }

        public int GetParentCountByPool(string poolId) => parents.Count(x => x.IsInPool(poolId));

        public int GetChildCountByPool(string poolId) => children.Count(x => x.IsInPool(poolId));

        public IEnumerable<Item> GetWeapons() => children.Where(x => x.IsType(ConfigIds.type_Weapon));

        public IEnumerable<Item> peers => children.Where(x => x.IsType(ConfigIds.type_Peer));

        public void AddChild(Item child)
        {
            if (child == null || child == this || children.Contains(child)) return;
            child.parent?.children.Remove(child);
            child.parent = this;
            child.connectionRoot = isConnectionRoot ? this : connectionRoot ?? this;
            children.Add(child);
        }

        public void ClearConnections()
        {
            parent = null;
            children.Clear();
            connectionRoot = null;
            connectedDirection = null;
            seal = null;
            itemsOnSeal.Clear();
            activeSealPorts = null;
            enchantFromItems.Clear();
            enchantToItems.Clear();
            resonanceItems.Clear();
            resonanceId = config?.resonanceId;
            equipInfo = null;
        }

        /// <summary>
        /// 是否可以连接到目标（目标类型受allowConnectToId限制）
        /// </summary>
        public bool CheckTypeForConnection(Item target)
        {
            if (target == null || target == this) return false;
            var allowIds = config?.allowConnectToIds;
            return allowIds == null || allowIds.Length == 0 || allowIds.Any(target.IsInPool);
        }

        bool CanConnect(Item other, Vector3Int dir)
        {
            return other != null && other != this
                   && other.coord.z == coord.z
                   && !GetPortClosed(dir) && !other.GetPortClosed(-dir);
        }

        /// <summary>
        /// 从自己开始，沿着相邻且接口相对的道具建立连接树；其他的连接根（如武器）建立自己的树
        /// </summary>
        public void BuildConnectionTree()
        {
            var inv = ownerInventory;
            if (inv == null) return;
            if (connectionRoot == null)
            {
                connectionRoot = this;
            }
            var treeRoot = isConnectionRoot ? this : connectionRoot;
            var queue = new Queue<Item>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                foreach (var dir in current.GetOpenedPorts())
                {
                    var other = inv.GetItem(current.coord + dir);
                    if (!current.CanConnect(other, dir)) continue;
                    if (other.parent != null || other.connectionRoot != null || other == treeRoot) continue;
                    if (!other.CheckTypeForConnection(current)) continue;
                    current.AddChild(other);
                    other.connectionRoot = treeRoot;
                    other.connectedDirection = -dir;
                    if (!other.isConnectionRoot)
                    {
                        queue.Enqueue(other);
                    }
                }
            }
        }

        public void BuildConnections()
        {
            if (parent != null && connectedDirection == null)
            {
                var dir = parent.coord - coord;
                if (allPortDirections.Contains(dir))
                {
                    connectedDirection = dir;
                }
            }
        }

        public bool HasConnectionTo(Item item, Vector3Int dir)
        {
            return item != null && item.coord == coord + dir && (item.parent == this || parent == item);
        }

        public static Vector3Int GetReverseDirConnection(Vector3Int dir) => -dir;

        #endregion

        #region Nearby

        public bool NearbyIsInPool(Vector3Int dir, string poolId)
        {
            return ownerInventory?.GetItem(coord + dir)?.IsInPool(poolId) == true;
        }

        public IEnumerable<Item> GetNearbyItems(Func<Item, bool> filter = null)
        {
            return ownerInventory?.GetNearbyItems(coord).Where(x => x != null && (filter == null || filter(x)))
                   ?? Enumerable.Empty<Item>();
        }

        /// <summary>
        /// 和自己相连的道具（父级和子级）
        /// </summary>
        public IEnumerable<Item> GetSurroundingItems(Func<Item, bool> filter)
        {
            return children.Prepend(parent).Where(x => x != null && (filter == null || filter(x)));
        }

        /// <summary>
        /// 与最近的池中道具的格子距离
        /// </summary>
        public bool TryGetDistanceFromItem(string poolId, out int dist)
        {
            dist = 0;
            var others = ownerInventory?.GetSlots()
                .Where(x => x.item != null && x.item != this && x.coord.z == coord.z && x.item.IsInPool(poolId))
                .Select(x => GetGridDistance(x.coord, coord))
                .ToList();
            if (others == null || others.Count == 0) return false;
            dist = others.Min();
            return true;
        }

        static int GetGridDistance(Vector3Int a, Vector3Int b) => Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));

        /// <summary>
        /// 连接根接收祭品的范围
        /// </summary>
        public double equipRange => GetEquippedFieldNumber(ConfigIds.field_equipRange);

        /// <summary>
        /// 祭品超出了连接根的接收范围
        /// </summary>
        public bool isOutOfSacrificeRange
        {
            get
            {
                if (!IsType(ConfigIds.type_Sacrifice)) return false;
                var r = root;
                if (r == null || r == this || !r.isConnectionRoot || r.ownerInventory != ownerInventory) return false;
                var range = r.equipRange;
                return range > 0 && GetGridDistance(r.coord, coord) > range;
            }
        }

        #endregion

        #region Seal

        public Item seal { get; set; }

        public List<Item> itemsOnSeal { get; } = new List<Item>();

        public HashSet<Vector3Int> activeSealPorts { get; set; }

        #endregion

        #region Resonance

        string _resonanceId;
        bool _resonanceIdSet;

        public string resonanceId
        {
            get => _resonanceIdSet ? _resonanceId : config?.resonanceId;
            private set
            {
                _resonanceId = value;
                _resonanceIdSet = value != config?.resonanceId;
            }
        }

        public ConfigAccessor resonanceConfig => Util.GetConfig(resonanceId, false);

        public void SetResonanceId(string id)
        {
            resonanceId = id;
        }

        /// <summary>
        /// 与自己相连且共鸣相同的道具
        /// </summary>
        public List<Item> resonanceItems { get; } = new List<Item>();

        public readonly AgsAction onBuildConnectionResonance = new AgsAction();

        public void BuildConnectionResonance()
        {
            onBuildConnectionResonance.Invoke();
        }

        public void BuildConnectionResonanceEnchant()
        {
            resonanceItems.Clear();
            if (resonanceId == null) return;
            resonanceItems.AddRange(GetSurroundingItems(x => x.resonanceId == resonanceId));
            var fields = resonanceConfig?.resonanceEnchant.children;
            if (resonanceItems.Count == 0 || fields == null) return;
            var byStar = resonanceConfig.disallowResonanceItemEfficiencyByStar ? 1 : 1 + star;
            EnchantTo(this, fields, null, resonanceConfig.finalIconId, byStar);
        }

        #endregion

        #region Enchant

        public List<ItemEnchantment> enchantFromItems { get; } = new List<ItemEnchantment>();

        public List<ItemEnchantment> enchantToItems { get; } = new List<ItemEnchantment>();

        public readonly AgsAction onBuildConnectionEnchant = new AgsAction();

        public void BuildConnectionEnchant()
        {
            onBuildConnectionEnchant.Invoke();
        }

        /// <summary>
        /// 把字段附魔到目标道具上，在目标道具计算装备信息时生效
        /// </summary>
        public void EnchantTo(Item target, OrderedDictionary<string, ConfigFieldValue> fieldDict,
            Func<EquippedField, bool> fieldFilter = null, string sourceIconId = null, float? efficiency = null)
        {
            if (target == null || fieldDict == null) return;
            if (target.config?.disallowEnchant == true) return;
            var enchantment = new ItemEnchantment
            {
                sourceItem = this,
                targetItem = target,
                fieldDict = fieldDict,
                fieldFilter = fieldFilter,
                sourceIconId = sourceIconId ?? config?.finalIconId,
                efficiency = efficiency ?? 1,
            };
            enchantToItems.Add(enchantment);
            target.enchantFromItems.Add(enchantment);
            target.equipInfo = null;
        }

        /// <summary>
        /// 附魔的字段对目标的影响：目标已有的正面字段+1，负面字段-1
        /// </summary>
        public int GetEnchantingFriendliness(EquippedFieldGroup targetEquipInfo)
        {
            if (targetEquipInfo == null) return 0;
            var fieldIds = enchantToItems.SelectManyOrEmpty(x => x.fieldDict?.Keys).Distinct();
            var result = 0;
            foreach (var fieldId in fieldIds)
            {
                var field = targetEquipInfo.FindField(fieldId);
                if (field == null) continue;
                result += field.fieldConfig?.fieldIsNegative == true ? -1 : 1;
            }
            return result;
        }

        public void BuildConnectionFinal()
        {
            equipInfo = null;
        }

        #endregion
    }
}
