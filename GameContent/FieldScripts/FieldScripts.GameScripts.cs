/*
 * Item field scripts that attach behaviour to characters. Each nested class's Register first runs
 * base.Register, then registers a handler with g under a key from ItemScripts, resolved through
 * config.GetIdOrName. When that key fires, the handler gets a context with the character, a typed
 * variable and generic string arguments. It subscribes closures either to the character's events
 * (damage, attack arguments, death, equip, buffs, shop, pickups) or to the variable's onChanged.
 * The closures keep the variable object and read its value each time they run, so later changes
 * apply to later events; the equip scripts turn item counts, stars or prices into a number for
 * PowerupAll or BoostAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;

namespace GameContent
{
    using GameCore;
    public static partial class FieldScripts
    {
        /// <summary>
        /// Scales outgoing damage by how many items with the id in generic argument 0 the target
        /// holds.
        /// </summary>
        [Serializable]
        class blessingRcurUniqueItem_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.blessingRcurUniqueItem_onInit), (ctx) =>
                {
                    // The closure reads va on each damage event, not once here, so a later change
                    // to the number applies to the next hit.
                    var self = ctx.character;
                    var va = ctx.numberVar;
                    var arg0 = ctx.GetGenericArgString(0);

                    VarUtil.Listen(va, self.onProcessApplyDamage, (args =>
                    {
                        // Example: target holds 3 of the item and va is 0.1, so ratio is 1 + 3 ×
                        // 0.1 = 1.3 and 100 damage becomes 130; with no items the ratio is 1.
                        var ratio = 1 + args.target?.GetItemCount(arg0) * (double)va;
                        // A null target makes ratio a null double?, and the ?? turns that into 0,
                        // so damage is multiplied by 0 in that case.
                        args.damage *= ratio ?? 0;
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// Replaces the projectile id of every new attack with the string held in va.
        /// </summary>
        [Serializable]
        class damageToProjectile_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.damageToProjectile_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.stringVar;

                    VarUtil.Listen(va, self.onProcessNewAttackArgs, (args =>
                    {
                        // The implicit string conversion of va happens per attack, so the current
                        // string is used each time.
                        string projectileId = va;
                        args.projectileId = projectileId;
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// On death, drops the amount of money held in va.
        /// </summary>
        [Serializable]
        class enemyDropMoney_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.enemyDropMoney_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onDie, () =>
                    {
                        // Characters with a master are skipped, so only characters without one
                        // drop money.
                        if (self.master != null) return;
                        // The cast truncates toward zero, so a value of 2.9 drops 2.
                        self.DropMoney((int)va);
                    });
                });
            }
        }

        /// <summary>
        /// On death, drops the grouped item list held in va, again only for characters without a
        /// master.
        /// </summary>
        [Serializable]
        class enemyDropItems_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.enemyDropItems_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.groupedStringListVar;

                    VarUtil.Listen(va, self.onDie, () =>
                    {
                        if (self.master != null) return;
                        self.DropItems(va);
                    });
                });
            }
        }

        /// <summary>
        /// Drives the "poisoned" marker on the character's HP bar and hides the models of buffs
        /// added to it.
        /// </summary>
        [Serializable]
        class setPoisonedStatus_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.setPoisonedStatus_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onInjectSpawnHpBarEffect, () =>
                    {
                        // The marker is shown only while va is above zero; it blinks right after
                        // being set, so the blink uses the new state.
                        self.hpBar.gameObjectStatusBoard.SetActive("poisoned", va > 0);
                        self.hpBar.BlinkStatusBoard("poisoned");
                        // The handler's return value goes back to onInjectSpawnHpBarEffect; this
                        // one always returns false.
                        return false;
                    });
                    VarUtil.Listen(va, self.onAddedBuff, (Buff buff, double count) =>
                    {
                        // Every buff added while this listener is active has its model hidden; a
                        // null buff or model is skipped.
                        buff?.model?.SetActive(false);
                    });
                    VarUtil.Listen(va, self.onBuffsChanged, () =>
                    {
                        self.hpBar.BlinkStatusBoard("poisoned");
                    });
                    // Death clears the marker whatever va holds, so a dead character never keeps
                    // showing it.
                    VarUtil.Listen(va, self.onDie, () =>
                    {
                        self.hpBar.gameObjectStatusBoard.SetActive("poisoned", false);
                    });
                });
            }
        }

        /// <summary>
        /// Turns on rotating projectiles and sets the spread for the next attack stage when va is
        /// non-zero after truncation.
        /// </summary>
        [Serializable]
        class setRotateProjectileMode_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.setRotateProjectileMode_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onProcessNewAttackArgs, (args =>
                    {
                        // The value is truncated before the test, so 0.5 counts as off and 1.5
                        // counts as on.
                        args.IsRotate = (int)(double)(double)va != 0;
                        return args;
                    }));
                    VarUtil.Listen(va, self.onProcessAttack, (args =>
                    {
                        // The same truncated test clears similar projectiles before shooting
                        // whenever rotation is on.
                        args.clearSimilarProjectilesBeforeShoot = (int)(double)(double)va != 0;
                        // The callback is queued on the attack's next map, so the spread applies
                        // to the follow-up attack arguments and not to this attack's own.
                        args.InjectAttackNextMap(
                            c0 => c0.OnProcessNewAttackArgs(args1 =>
                            {
                                args1.rotateNextRange = 45;
                                // Example: va of 4 gives 360 / 4 = 90 degrees between shots; the
                                // step of 45 is fixed and does not depend on va.
                                args1.shootNormailizedDir = 360d / (double)va;
                                return args1;
                            }));
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// Sizes a light around the character to the number in va.
        /// </summary>
        [Serializable]
        class visionCircle_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.visionCircle_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    // Listens on va.onChanged directly, so the light updates only when the value
                    // changes; the new and old values passed in are not used, va is read instead.
                    va.onChanged.AddListener((v, prefV) =>
                    {
                        var lit = self.litOrCreate;
                        // litOrCreate can return null, and then the change is ignored.
                        if (lit == null) return;
                        lit.SetRadius((float)(double)va);
                        // The light sits at the character's centre height with z at -0.01 relative
                        // to the character.
                        lit.transform.localPosition = new Vector3(0, self.center.y, -0.01f);
                    });
                });
            }
        }

        /// <summary>
        /// Rebuilds the character's lights from the keys of a grouped string list each time that
        /// list changes.
        /// </summary>
        [Serializable]
        class visionLights_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.visionLights_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.groupedStringListVar;

                    va.onChanged.AddListener(() =>
                    {
                        var lits = self.selfLights;
                        // Every existing light is destroyed and the list emptied first, so the
                        // rebuild never keeps lights from the previous value.
                        lits.Foreach(c => c.DestroyGameObject());
                        lits.Clear();
                        va.value.Select(x => x.key).Foreach(strOrCfgTemplate =>
                        {
                            // Empty keys are skipped and add no light.
                            if (string.IsNullOrEmpty(strOrCfgTemplate)) return;
                            Light2D lit = null;
                            // A numeric key picks a prefab by index modulo the prefab count; for
                            // example key 7 with 5 prefabs spawns prefab 2.
                            if (int.TryParse(strOrCfgTemplate, out var lightId))
                            {
                                lit = g.world.prefabStocks.lights[lightId % g.world.prefabStocks.lights.Length]
                                    .Spawn(
                                        parent: self.transform);
                                lit.transform.localPosition = new Vector3(0, self.center.y, -0.01f);
                            }
                            else
                            {
                                // Any other key is treated as an item template; only a generated
                                // item whose config is a LightConfig becomes a light, all others
                                // are ignored.
                                var generatedItem =
                                    g.world.randomizer.GenerateItemWithFieldsAndLevel(strOrCfgTemplate);
                                if (generatedItem?.config is LightConfig cfg)
                                {
                                    // The light keeps a link to the generated item and its id, so
                                    // the item data stays reachable from the light.
                                    lit = generatedItem.CreateModelAndSetAsMaster<Light2D>(self.transform);
                                    lit.item = generatedItem;
                                    lit.itemId = generatedItem.id;
                                    // When the item's bool field is true, the light moves to 0.55
                                    // above the character's origin instead of keeping its spawned
                                    // position.
                                    if (generatedItem.TryGetFieldBool(out var isLocalLight) && isLocalLight)
                                        lit.transform.localPosition = Vector3.up * 0.55f;
                                }
                            }

                            // Only lights that were actually created are tracked, so the next
                            // rebuild destroys exactly these.
                            if (lit != null) lits.Add(lit);
                        });
                    });
                });
            }
        }

        /// <summary>
        /// Copies the number in va into the character's bodyRatio as a float each time va changes.
        /// </summary>
        [Serializable]
        class setBodyRatioToValue_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.setBodyRatioToValue_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    va.onChanged.AddListener((v, lastV) =>
                    {
                        self.bodyRatio = (float)(double)(double)va;
                    });
                });
            }
        }

        /// <summary>
        /// Adds va to the projectile radius of every new attack; a negative va shrinks it.
        /// </summary>
        [Serializable]
        class AddProjectileRadius_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.AddProjectileRadius_onInit), (ctx) =>
                {
                    var c = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, c.onProcessNewAttackArgs, (args =>
                    {
                        args.projectileRadius += va;
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// On equip, halves all values once for each nearby item in the pool named by the equip
        /// field.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            /// <summary>
            /// Example: 3 matching nearby items give 0.5³ = 0.125; with none, or no selfItem, the
            /// factor is 0.5⁰ = 1 and nothing changes.
            /// </summary>
            private static void noAlling(ItemPostEquipContext args, string itemId)
            {
                var count = args.selfItem?.GetNearbyItems(x => x?.IsInPool(itemId) ?? false)?.Count() ?? 0;
                args.MultiplyAll(Math.Pow(0.5, count), null, true);
            }

            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        // The field value is read on each equip, so changing it affects the next
                        // equip.
                        var itemId = field.valueString;
                        noAlling(args, itemId);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the inventory's sell count for the item id in the equip field;
        /// this gives the same value as ItemOnEquipSellPowerupByItem_onActiveCounts.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByNextItemFieldValue_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByNextItemFieldValue_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        // A missing selfItem, inventory or dictionary ends the null-conditional
                        // chain and gives 0.
                        var val = args.selfItem?.ownerPlayerInventory?.itemSellCountDict?.TryGetValue(itemId) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by the inventory's sell count for the item id in the equip field, or 0
        /// when anything on the path is missing.
        /// </summary>
        [Serializable]
        class ItemOnEquipBoostByNextItemFieldValue_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBoostByNextItemFieldValue_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.ownerPlayerInventory?.itemSellCountDict?.TryGetValue(itemId) ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the total stars of nearby items in the pool named by the equip
        /// field.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByItem_onActiveCounts1 : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByItem_onActiveCounts1), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        // Example: two matching nearby items with 2 and 3 stars give 5; no matches
                        // give 0.
                        var val = args.selfItem?.GetNearbyItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.star) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the total stars of parent items in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByItem_onActiveCounts2 : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByItem_onActiveCounts2), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.star) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by the total stars of parent items in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipBoostByItem_onActiveCounts2 : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBoostByItem_onActiveCounts2), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.star) ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the total price of parent items in the named pool;
        /// ItemOnEquipPowerupByTotalPriceOfParentItems_onActiveCounts computes the same value.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupBySomeItemPrice_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupBySomeItemPrice_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.price) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the total price of surrounding items in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupBySurroundingItemPrice_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupBySurroundingItemPrice_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetSurroundingItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.price) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by how many surrounding items are in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByCountOfSurroundingItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByCountOfSurroundingItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetSurroundingItems(x => x?.IsInPool(itemId) ?? false)?.Count() ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by how many surrounding items are in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipBoostByCountOfSurroundingItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBoostByCountOfSurroundingItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetSurroundingItems(x => x?.IsInPool(itemId) ?? false)?.Count() ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the total price of parent items in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByTotalPriceOfParentItems_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByTotalPriceOfParentItems_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.price) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by the total price of parent items in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipBoostByTotalPriceOfParentItems_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBoostByTotalPriceOfParentItems_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Sum(x=>x.price) ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by how many parent items are in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipPowerupByTotalCountOfParentItems_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipPowerupByTotalCountOfParentItems_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Count() ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by how many parent items are in the named pool.
        /// </summary>
        [Serializable]
        class ItemOnEquipBoostByTotalCountOfParentItems_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBoostByTotalCountOfParentItems_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.GetParentItems(x => x?.IsInPool(itemId) ?? false)?.Count() ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by how many times the item id in the equip field was bought, or 0
        /// when the count is missing.
        /// </summary>
        [Serializable]
        class ItemOnEquipBuyPowerupByItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBuyPowerupByItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.ownerPlayerInventory?.itemBuyCountDict?.TryGetValue(itemId) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by the buy count of the item id in the equip field.
        /// </summary>
        [Serializable]
        class ItemOnEquipBuyBoostByItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipBuyBoostByItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.ownerPlayerInventory?.itemBuyCountDict?.TryGetValue(itemId) ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, powers up by the sell count of the item id in the equip field.
        /// </summary>
        [Serializable]
        class ItemOnEquipSellPowerupByItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipSellPowerupByItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.ownerPlayerInventory?.itemSellCountDict?.TryGetValue(itemId) ?? 0;
                        args.PowerupAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// On equip, boosts by the sell count of the item id in the equip field.
        /// </summary>
        [Serializable]
        class ItemOnEquipSellBoostByItem_onActiveCounts : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ItemOnEquipSellBoostByItem_onActiveCounts), (ctx) =>
                {
                    var c = ctx.character;
                    var field = ctx.itemEquipField;
                    var field_k = ctx.key;

                    c.onPostEquip.AddListener(args =>
                    {
                        var itemId = field.valueString;
                        var val = args.selfItem?.ownerPlayerInventory?.itemSellCountDict?.TryGetValue(itemId) ?? 0;
                        args.BoostAll(val);
                    });
                });
            }
        }

        /// <summary>
        /// Moves the character's state machine into the state named by va whenever va changes.
        /// </summary>
        [Serializable]
        class setCharacterState_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.setCharacterState_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.stringVar;

                    va.onChanged.AddListener((v, lastV) =>
                    {
                        // Dead characters keep their current state; a null new value falls back to
                        // the idle state id.
                        if (self.isDied) return;
                        self.stateMachine?.EnterState(v ?? CharacterStateScripts.chaState_idle.id);
                    });
                });
            }
        }

        /// <summary>
        /// Tops up sub-characters to the number in va, using random pool items other than the
        /// owning container item.
        /// </summary>
        [Serializable]
        class RespawnSubCharacterIfCountLessThenN_onUpdate : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.RespawnSubCharacterIfCountLessThenN_onUpdate), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    // The work waits one frame, and the death check is made at that later moment.
                    g.WaitForFrames(1, () =>
                    {
                        if (self.isDied) return;
                        var containerItemId = self.selfItemOrMasterItem?.containerItem?.id;
                        // Without a container item the pool stays null, so the loop below stops on
                        // its first pass and nothing spawns.
                        var pool = containerItemId == null
                            ? null
                            : g.world.playerInventoryProxy.GetPoolItems(itemId => itemId != containerItemId);
                        var allCount = self.subCharacterList?.Count ?? 0;
                        // Example: va of 5 with 3 sub-characters gives 2 spawns; when the count
                        // already reaches va the length is zero or less and the loop does not run.
                        var length = (int)(double)(double)va - allCount;
                        for (var i = 0; i < length; i++)
                        {
                            var itemCfg = pool?.GetRandomElement();
                            // An empty pool yields null and ends the loop early, even if fewer
                            // than length were created.
                            if (itemCfg == null) break; 
                            self.CreateSubCharacter(itemCfg.id, self.isEnemyOfPlayer);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Recreates each sub-character with the same id 1/va seconds after it is destroyed.
        /// </summary>
        [Serializable]
        class RespawnSubCharacterTimeByRcur_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.RespawnSubCharacterTimeByRcur_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;
                    var arg0 = ctx.GetGenericArgString(0);

                    Action<Character> recur = null;
                    // recur hooks a destroy listener onto one sub-character; it is declared first
                    // as null so it can be named by the listener and the loop below.
                    recur = s =>
                    {
                        s.onDestroy?.AddListener(() =>
                        {
                            // Example: va of 2 gives a 0.5 second delay; va is read when the
                            // destroy fires, so the delay follows its current value.
                            self.StartWaitForSeconds(1f / (float)(double)(double)va, () =>
                            {
                                self.CreateSubCharacter(s.id, self.isEnemyOfPlayer);
                            });
                        });
                    };
                    // Sub-characters spawned later are hooked through onSpawnSubCharacter and
                    // those that already exist through the loop, so both sets get the respawn.
                    VarUtil.Listen(va, self.onSpawnSubCharacter, recur);
                    self.subCharacterList?.Foreach(recur);
                });
            }
        }

        /// <summary>
        /// Same respawn loop as RespawnSubCharacterTimeByRcur_onInit, registered under its own
        /// script key.
        /// </summary>
        [Serializable]
        class RespawnDamageSubCharacterTimeByRcur_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.RespawnDamageSubCharacterTimeByRcur_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    Action<Character> recur = null;
                    recur = s =>
                    {
                        s.onDestroy?.AddListener(() =>
                        {
                            self.StartWaitForSeconds(1f / (float)(double)(double)va, () =>
                            {
                                self.CreateSubCharacter(s.id, self.isEnemyOfPlayer);
                            });
                        });
                    };
                    // Future sub-characters are hooked through the spawn event, current ones by
                    // the loop that follows.
                    VarUtil.Listen(va, self.onSpawnSubCharacter, recur);
                    self.subCharacterList?.Foreach(recur);
                });
            }
        }

        /// <summary>
        /// On death, generates one item per id in the string list and drops them, for characters
        /// without a master only.
        /// </summary>
        [Serializable]
        class EnemyDropItemsByIds_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.EnemyDropItemsByIds_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.stringListVar;

                    VarUtil.Listen(va, self.onDie, () =>
                    {
                        if (self.master != null) return;
                        // A null list leaves sharedItems null, and that null is what DropItems
                        // receives.
                        var sharedItems = va?.ConvertAll(x => Item.Generate(g.world, x));
                        self.DropItems(sharedItems);
                    });
                });
            }
        }

        /// <summary>
        /// When the attack's data names a pool and the character has a sub-character in it, injects
        /// a processor into the attack map that yields 1 for every entity.
        /// </summary>
        [Serializable]
        class JudgeDealDamageByCharacterHasItem_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.JudgeDealDamageByCharacterHasItem_onInit), (ctx) =>
                {
                    var c = ctx.character;
                    var va = ctx.numberVar;
                    var arg0 = ctx.GetGenericArgString(0);

                    VarUtil.Listen(va, c.onProcessAttack, (args =>
                    {
                        // The attack data is looked up by the equip field; if that field is absent
                        // the condition is false without checking any sub-characters.
                        var subCh_cond = args._data.TryGetFieldString(ctx.itemEquipField, out var arg0_val) 
                            ? c.subCharacterList?.Where(x => x?.IsInPool(arg0_val) ?? false).Any()
                            : false;
                        // A null sub-character list makes the condition null, which also fails
                        // this check, so the attack goes through unchanged.
                        if (subCh_cond != true) return args;
                        args.InjectAttackMap(x=>x.OnProcess(observableEntity => 1));
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// Sets the projectile count of new attacks to va times the number of sub-characters.
        /// </summary>
        [Serializable]
        class SetCharacterCountByItem_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.SetCharacterCountByItem_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onProcessNewAttackArgs, (args =>
                    {
                        // Example: va of 1.5 with 3 sub-characters gives 4.5, truncated to 4; a
                        // null list makes the product null and the count 0.
                        args.Count = (int)(va * self.subCharacterList?.Count ?? 0);
                        return args;
                    }));
                });
            }
        }

        /// <summary>
        /// Lengthens each debuff added to the character by its configured duration times va.
        /// </summary>
        [Serializable]
        class ExtendRepaytimeByScalar_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ExtendRepaytimeByScalar_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onAddedBuff, (Buff buff, double count) =>
                    {
                        // Only buffs whose config marks them as a debuff change; example: a 4
                        // second debuff with va 0.5 gains 2 seconds on top of its current
                        // duration.
                        if (buff?.config?.isDebuff == true)
                            buff.buffDuration.value += buff.buffDurationInConfig * (double)va;
                    });
                });
            }
        }

        /// <summary>
        /// On death, if at least va sub-characters belong to the pool in argument 0, kills all of
        /// them and creates the item from argument 1.
        /// </summary>
        [Serializable]
        class SpawnDamageSubCharByItemWhenListenerTriggered_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.SpawnDamageSubCharByItemWhenListenerTriggered_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var arg0 = ctx.GetGenericArgString(0);
                    var arg1 = ctx.GetGenericArgString(1);
                    var va = ctx.numberVar;

                    VarUtil.Listen(va, self.onDie, () =>
                    {
                        // The pooled list is returned when the handler's scope ends, so no list
                        // outlives one death event.
                        using var _1 = CollectionPool<List<Character>, Character>.Get(out var list);
                        for (int i = 0; i < (self.subCharacterList?.Count ?? 0); i++)
                        {
                            var cur = self.subCharacterList[i];
                            // Null sub-characters and those outside the pool are skipped by the ??
                            // true.
                            if (!cur?.IsInPool(arg0) ?? true) continue;
                            list.Add(cur);
                        }
                        // Example: va of 3 with 4 matching sub-characters passes, and all 4 are
                        // asked to die, not just 3.
                        var res = list.Count >= (double)va;
                        if (!res) return;

                        list.Foreach(x=>x.TryDie());

                        // The item comes from the owner item's world randomizer; with no owner
                        // item or world nothing is created.
                        var generatedItem = ctx.ownerItemOrNull?.world?.randomizer.GenerateItemWithFieldsAndLevel(arg1);
                        generatedItem?.CreateModelAndSetAsMaster();
                    });
                });
            }
        }

        /// <summary>
        /// Registers its script key with a handler that does nothing.
        /// </summary>
        [Serializable]
        class Others_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.Others_onInit), (ctx) =>
                {

                });
            }
        }

        /// <summary>
        /// Once per stage, adds clones of the player's lowest-star upgradable common items to the
        /// shop, at most va of them.
        /// </summary>
        [Serializable]
        class ShopAppearPerWaveFor_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.ShopAppearPerWaveFor_onInit), (ctx) =>
                {
                    // NotifyEnsureCreated runs before the shop listener is attached.
                    var self = ctx.character as PlayerCharacter;
                    self.NotifyEnsureCreated();
                    var va = ctx.numberVar;
                    // Starts at -1, so the first shop opening always counts as a new stage.
                    var appearedStageNumber = -1;

                    VarUtil.Listen(va, self.onShopAppeared, (UIShop shop, bool isInitial) =>
                    {
                        if (appearedStageNumber != shop.currentStageNumber)
                        {
                            // Slots are filtered to shop-valid, star-upgradable common items,
                            // sorted by ascending star, and truncated to va; for example va 2 with
                            // stars 3, 1 and 2 adds the 1 and 2 star items.
                            self.inventory?.GetSlots()
                                .Where(x => x?.item != null && Util.IsValidItemForShop(x.item?.config)
                                                            && x.item?.canUpgradeStar == true
                                                            && x.item?.rarityId == ConfigIds.rarity_Common)
                                .OrderBy(x => x.item.star)
                                .Take((int)(double)(double)va)
                                .Foreach(x =>
                                {
                                    shop.AddItem(x.item.Clone());
                                    // The stage is marked only when at least one item is added, so
                                    // a stage where none qualify is checked again the next time
                                    // the shop appears in it.
                                    appearedStageNumber = shop.currentStageNumber;
                                });
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Rewards extra money for every reqCount money picked up, with the reward size set by va.
        /// </summary>
        [Serializable]
        class CountOfItemReward_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.CountOfItemReward_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var va = ctx.numberVar;
                    var arg0 = ctx.GetGenericArgString(0);
                    // A failed parse leaves reqCount at 0, which the next line replaces.
                    double.TryParse(arg0, out var reqCount);
                    if (reqCount <= 0) reqCount = 100; // the field's name: per 100 chips, where no Arg0 gives the count
                    
                    double counter = 0;
                    // Set while the reward is being added, so any pick event raised during AddItem
                    // is ignored and does not count toward the next reward.
                    var muteEvent = false;
                    SetCharacterRelevantUpdateOptions.StartIfNeed(self);
                    VarUtil.Listen(va, self.onPickDroppedItem, (DroppedItem droppedItem) =>
                    {
                        if (muteEvent) return;
                        var item = droppedItem?.item;
                        var num = droppedItem?.itemCount ?? 0;
                        if (item?.id != ConfigIds.item_moneyItem) return;
                        // Negative counts are ignored and never lower the counter.
                        if (num < 0) return;
                        counter += num;
                        // Example: counter 250 with reqCount 100 gives div 2; with va 5 the reward
                        // is 10 and the counter keeps the remaining 50.
                        var div = Math.Floor(counter / reqCount);
                        if (div > 0)
                        {
                            // Rounding makes fractional rewards whole; va 0.3 with div 1 rounds to
                            // 0.
                            var reward = Math.Round(div * (double)va);
                            self.ShowWorldTextEffect(LocalizationUtil.Localize("额外获得筹码x{0}").TryFormat(reward));
                            muteEvent = true;
                            self.inventoryOrCreate?.AddItem(ConfigIds.item_moneyItem, reward);
                            muteEvent = false;
                            // Only whole blocks are removed, so a leftover below reqCount carries
                            // over to later pickups.
                            counter -= div * reqCount;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Every frame, spawns a damage sub-character of the argument 0 type while at least va
        /// sub-characters are in that pool.
        /// </summary>
        [Serializable]
        class spawnDamageSubCharacterLoop_onInit : GameScript<GameId<ItemFieldScriptConfig>>
        {
            public override void Register()
            {
                base.Register();
                
                g.RegisterListener(config.GetIdOrName(ItemScripts.spawnDamageSubCharacterLoop_onInit), (ctx) =>
                {
                    var self = ctx.character;
                    var arg0 = ctx.GetGenericArgString(0);
                    var va = ctx.numberVar;

                    // The loop runs each frame, so while the threshold holds a spawn is attempted
                    // on every frame.
                    ctx.StartWaitForFramesLoop(1, () =>
                    {
                        // The pooled list is released at the end of each frame's pass, and the
                        // count is rebuilt from scratch each time.
                        using var _1 = CollectionPool<List<Character>, Character>.Get(out var list);
                        for (int i = 0; i < (self.subCharacterList?.Count ?? 0); i++)
                        {
                            var cur = self.subCharacterList[i];
                            if (!cur?.IsInPool(arg0) ?? true) continue;
                            list.Add(cur);
                        }
                        // Example: va of 3 spawns only once at least 3 matching sub-characters
                        // exist; null entries and entries outside the pool do not count.
                        var res = list.Count >= (double)va;
                        if (!res) return;
                        self.SpawnAndSetDamageSubCharacter(arg0);
                    });
                });
            }
        }
    }
}
