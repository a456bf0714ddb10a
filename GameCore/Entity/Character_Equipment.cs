/*
 * Rebuilds a character's stats from its inventory. ReEquip resets every var, clears buff deltas,
 * and equips the slots whose item matches this character, or the config when there is no
 * inventory. It then syncs weapons and peers to that item's children, re-applies buffs and fires
 * onReEquip. Weapons and peers are matched by item and kept, missing ones are created, and any
 * left unmatched are destroyed. Peers are made only for player characters, and destroying one
 * schedules the host's ReEquip at end of frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Profiling;
using static GameCore.Inventory;

namespace GameCore
{
    partial class Character
    {
        #region Equipment
        void InitEquipments()
        {
        }

        public virtual void ReEquip()
        {
            ReEquip(inventory);
        }
        void ReEquip(Inventory inv)
        {
            // Unity's overloaded == makes a destroyed object equal null, so a deferred call after
            // destruction returns here.
            if (this == null) return;
            varDict.SetValuesToInitial();
            buffs?.Foreach(x => x.ClearDeltaDict());
            if (inv != null)
            {
                // Only slots with a positive count whose item id equals this character's id are
                // equipped.
                foreach (var i in inv.GetSlots().EmptyIfNull())
                {
                    var iItem = i?.item;
                    if (iItem == null) continue;
                    if (i != null && i.itemCount <= 0) continue;
                    if (iItem.id != id) continue;
                    iItem.EquipTo(varDict);
                }
            }
            else
            {
                // The config sets the vars only when there is no inventory.
                config.SetTo(varDict);
            }
            RefreshSubCharacters(inv);
            EquipBuffs();
            onReEquip?.Invoke();
        }
        /// <summary>
        /// Current weapons and peers are snapshotted, and each one matched below is struck off the
        /// snapshot. Whatever remains is destroyed at the end, so with no inventory every weapon
        /// and peer is destroyed.
        /// </summary>
        void RefreshSubCharacters(Inventory inv)
        {
            // refresh weapons and peers
            var existingWeapons = weaponList?.ToList();
            var existingPeers = peerList?.ToList();
            if (inv != null)
            {
                foreach (var i in inv.GetSlots().EmptyIfNull())
                {
                    var iItem = i?.item;
                    if (iItem == null) continue;
                    if (i != null && i.itemCount <= 0) continue;
                    if (iItem.id != id) continue;

                    var weaponItems = GetChildWeaponItems(iItem).ToArray();
                    for (var i1 = 0; i1 < weaponItems.Length; i1++)
                    {
                        var weaponItem = weaponItems[i1];
                        var weapon = FindWeaponByItem(weaponItem);
                        if (weapon == null)
                        {
                            weapon = Weapon.CreateWeapon(weaponItem, this);
                            (_weapons ?? (_weapons = new List<Weapon>())).Add(weapon);
                        }
                        else
                        {
                            weapon.SetSelfItem(weaponItem);
                            existingWeapons.Remove(weapon);
                        }
                        // Each weapon's angleOffset comes from its index among the weapon items,
                        // spread by 30.
                        weapon.angleOffset = GetShotgunBulletDirection(Vector3.right, weaponItems.Length, 30, i1);
                    }

                    if (isPlayerCharacter)
                    {
                        foreach (var p in iItem.peers.EmptyIfNull())
                        {
                            var peer = FindPeerByItem(p);
                            if (peer == null)
                            {
                                peer = CreatePeer(p);
                                if (peer != null)
                                {
                                    onCreatedPeer?.Invoke(peer);
                                    peer.onPeerCreatedByHost?.Invoke(this);
                                    (_peerList ?? (_peerList = new List<Character>())).Add(peer);
                                    _peerList?.RemoveAll(x => x == null);
                                }
                            }
                            else
                            {
                                // An existing peer gets its item reassigned and is re-equipped
                                // from the host's inventory.
                                peer.selfItem = p;
                                peer.ReEquip(inv);
                                existingPeers.Remove(peer);
                            }
                        }
                    }
                }
            }

            // remove unused weapons and peers
            for (var i = weaponCount - 1; i >= 0; i--)
            {
                // The loop runs backward so RemoveAt keeps lower indices valid.
                var weapon = _weapons[i];
                if (existingWeapons?.Contains(weapon) == true)
                {
                    _weapons.RemoveAt(i);
                    weapon.DestroySelf();
                }
            }

            for (var i = peerCount - 1; i >= 0; i--)
            {
                var peer = _peerList[i];
                if (existingPeers?.Contains(peer) == true)
                {
                    _peerList.RemoveAt(i);
                    peer.DestroySelf();
                }
            }
        }

        /// <summary>
        /// The sub-character's setup callback assigns the item and re-equips from the item's owner
        /// inventory. On death the peer shows a localized message strip. On destroy it defers the
        /// host's ReEquip to end of frame, which drops it from the list.
        /// </summary>
        Character CreatePeer(Item peerItem)
        {
            if (peerItem?.id == null) return null;
            var peer = CreateSubCharacter(peerItem.id, false, a =>
            {
                a.selfItem = peerItem;
                a.ReEquip(peerItem.ownerInventory);
            });
            if (peer == null) return null;
            peer.onDie.AddListener(() => Util.OpenUIMessageStrip(LocalizationUtil.Localize("{0}死亡了").TryFormat(peer.iconRichTextAndDisplayName), .5f));
            peer.onDestroy.AddListener(() =>
            {
                this.StartWaitForEndOfFrame(() => ReEquip());
            });
            return peer;
        }

        public AgsAction onReEquip { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onReEquip)); } }
        #endregion

        #region Weapon
        Item _selfItem;
        List<Weapon> _weapons;

        /// <summary>
        /// The stored item is returned only while its id matches this character's id; otherwise,
        /// including when nothing is stored, the first inventory slot with that id supplies it.
        /// </summary>
        [ShowMembersInInspector(foldout = false)]
        public virtual Item selfItem { get { return _selfItem?.id != id ? inventory?.GetSlots()?.FirstOrDefault(x => x.itemId == id)?.item : _selfItem; } protected set { _selfItem = value; } }

        public IEnumerable<Item> GetChildWeaponItems()
        {
            return GetChildWeaponItems(selfItem);
        }
        public static IEnumerable<Item> GetChildWeaponItems(Item selfItem)
        {
            return selfItem?.children?.Where(x => x?.IsType(ConfigIds.type_Weapon) == true);
        }

        /// <summary>
        /// Returns the first weapon whose selfItem equals item, or null.
        /// </summary>
        public Weapon FindWeaponByItem(Item item)
        {
            for (var i = 0; i < weaponCount; i++)
            {
                var weapon = _weapons[i];
                if (weapon.selfItem == item) return weapon;
            }
            return null;
        }
        public List<Weapon> weaponList { get { return _weapons; } }
        [HideInInspector]
        public int weaponCount { get { return weaponList?.Count ?? 0; } }

        public Weapon weapon
        {
            get
            {
                if (weaponList == null) return null;
                return weaponList.FirstElem();
            }
        }

        /// <summary>
        /// The first non-null weapon is always taken. A later one replaces it only with a strictly
        /// greater range, so ties keep the earlier weapon, and a null range counts as 0.
        /// </summary>
        public Weapon GetMaxAttackRangeWeapon()
        {
            Weapon maxWeapon = null;
            var maxRange = double.MinValue;
            foreach (var w in weaponList?.EmptyIfNull() ?? new List<Weapon>())
            {
                if (w == null) continue;
                var attackRange = w.attackRange?.value ?? 0;
                if (maxWeapon == null || attackRange > maxRange)
                {
                    maxWeapon = w;
                    maxRange = attackRange;
                }
            }
            return maxWeapon;
        }
        #endregion

        #region Peer
        List<Character> _peerList;

        public Character FindPeerByItem(Item item)
        {
            for (var i = 0; i < peerCount; i++)
            {
                var peer = _peerList[i];
                if (peer.selfItem == item) return peer;
            }
            return null;
        }
        public List<Character> peerList { get { return _peerList; } }
        [HideInInspector]
        public int peerCount { get { return peerList?.Count ?? 0; } }
        /// <summary>
        /// Iterates over a copy, so changes to peerList during destruction do not affect the loop.
        /// </summary>
        public void DestroyPeers()
        {
            peerList?.ToArray()?.Foreach(s => s.DestroySelf());
        }

        public AgsAction<Character> onCreatedPeer { get { return (AgsAction<Character>)this.GetOrCreateEvent<AgsAction<Character>>(nameof(onCreatedPeer)); } }
        public AgsAction<Character> onPeerCreatedByHost { get { return (AgsAction<Character>)this.GetOrCreateEvent<AgsAction<Character>>(nameof(onPeerCreatedByHost)); } }
        #endregion
    }
}
