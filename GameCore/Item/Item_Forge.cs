using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Star

        public int star { get; private set; }

        public int maxStar => config?.maxStar ?? 0;

        public bool isStarMax => star >= maxStar;

        public bool canUpgradeStar => config != null && !isStarMax;

        public readonly AgsAction onUpgradeStar = new AgsAction();

        public bool UpgradeStar() => UpgradeStar(out int _);

        public bool UpgradeStar(out int fromStar)
        {
            fromStar = star;
            if (!canUpgradeStar) return false;
            star++;
            equipInfo = null;
            onUpgradeStar.Invoke();
            ownerCharacter?.onItemUpgradeStar?.Invoke(this);
            ownerInventory?.Refresh();
            return true;
        }

        /// <summary>
        /// 升星，并把升星的说明加到message上
        /// </summary>
        public bool UpgradeStar(ref string message)
        {
            if (!UpgradeStar(out int fromStar)) return false;
            var text = Util.FormatSettleInfo_UpgradeStar(fromStar, star, maxStar);
            message = message.IsNullOrEmpty() ? text : message + "\n" + text;
            return true;
        }

        public static string GetStarIconId(int star, int maxStar)
        {
            if (star <= 0) return null;
            return star >= maxStar ? BuiltinSpriteIds.ui_starMax : "ui_star" + star;
        }

        public static string GetStarIconRichText(int star, int maxStar) => GetStarIconId(star, maxStar)?.AddRichTagSpriteName();

        public string starIconId => GetStarIconId(star, maxStar);

        public string starIconRichText => GetStarIconRichText(star, maxStar);

        public string nextStarIconRichText => GetStarIconRichText(Math.Min(star + 1, maxStar), maxStar);

        /// <summary>
        /// 用道具source升级自己：播放升级效果后执行action
        /// </summary>
        public void DoUpgradeActionWithEffect(Item source, Action action)
        {
            ShowUpgradeFromItemEffect(source);
            action?.Invoke();
            ownerInventory?.Refresh();
        }

        public void ShowUpgradeFromItemEffect(Item source)
        {
            Util.PlaySound(SoundIds.upgradeStar);
            ownerSlot?.ui?.PlayShowAnim(0);
        }

        #endregion

        #region Price

        public readonly ProcessValueEvent<double> onProcessPrice = new ProcessValueEvent<double>();

        public Func<string> priceRichTextOverrider;

        public double price => onProcessPrice.Invoke(config?.GetFinalPrice(Util.currentStageNumber) ?? 0);

        static string moneyIconRichText => Util.GetConfig(ConfigIds.item_moneyItem, false)?.iconRichText;

        public string basePriceRichText => moneyIconRichText + price.FormatCount(2);

        public string priceRichText => priceRichTextOverrider?.Invoke() ?? basePriceRichText;

        /// <summary>
        /// 卖出价格：售价的一半
        /// </summary>
        public double sellingPrice => Math.Floor(price / 2);

        public string sellingPriceRichText => moneyIconRichText + sellingPrice.FormatCount(2);

        public (int starCount, double price) spawnParam => (star, price);

        #endregion

        #region Forge

        bool allowForge => !flags.HasFlag(ItemFlags.DisallowForge) && config?.GetFieldBool(ConfigIds.field_disallowForge) != true;

        bool CanUpgradeStarBy(Item other) => other.id == id && canUpgradeStar;

        /// <summary>
        /// 能否和other合成：同样的道具用来升星，或者两者正好组成一个配方
        /// </summary>
        public bool CanForge(Item other)
        {
            if (other == null || other == this || !allowForge || !other.allowForge) return false;
            return CanUpgradeStarBy(other) || FindRecipe(new[] { this, other }) != null;
        }

        /// <summary>
        /// 找到一个配方，它的材料正好由items组成（每个材料对应一个道具）
        /// </summary>
        static ConfigAccessor FindRecipe(IList<Item> items)
        {
            var dict = Util.configManager?.ingredientToRecipeDict;
            if (dict == null) return null;
            return items.SelectManyOrEmpty(x => x.config?.inheritChain?.Keys)
                .SelectManyOrEmpty(dict.Get)
                .Distinct()
                .FirstOrDefault(recipe => MatchRecipe(recipe, items));
        }

        static bool MatchRecipe(ConfigAccessor recipe, IList<Item> items)
        {
            var ingredients = recipe?.recipeIngredientIds;
            if (ingredients == null || ingredients.Length != items.Count || recipe.recipeResultId == null) return false;
            var rest = items.ToList();
            foreach (var ingredient in ingredients)
            {
                var match = rest.FirstOrDefault(x => x.IsInPool(ingredient));
                if (match == null) return false;
                rest.Remove(match);
            }
            return true;
        }

        public IEnumerable<Item> GetNearbyItemsForForge()
        {
            return GetNearbyItems().Prepend(this);
        }

        public Item FindItemToForge()
        {
            return ownerInventory?.GetSlots()
                .Where(x => x.coord.z == Inventory.mainDepth || x.coord.z == Inventory.backpackInventoryDepth || x.coord.z == Inventory.sealDepth)
                .Select(x => x.item)
                .FirstOrDefault(CanForge);
        }

        /// <summary>
        /// 合成：用materials升星或按配方变成新道具。没有给材料时，用周围的道具或者库存里能合成的道具
        /// </summary>
        public bool TryForgeWithEffect(HashSet<Item> materials = null)
        {
            if (!allowForge) return false;
            var others = materials?.Where(x => x != null && x != this).ToList();
            if (others == null)
            {
                others = GetNearbyItems().ToList();
                if (FindRecipe(others.Prepend(this).ToList()) == null)
                {
                    var single = FindItemToForge();
                    others = single != null ? new List<Item> { single } : new List<Item>();
                }
            }
            if (others.Count == 0) return false;

            if (others.Count == 1 && CanUpgradeStarBy(others[0]))
            {
                var before = Clone();
                RemoveForgeMaterial(others[0]);
                UpgradeStar(out int _);
                Util.OpenUIForgeEffect(before, others[0], this, null);
                return true;
            }

            var recipe = FindRecipe(others.Prepend(this).ToList());
            var inv = ownerInventory;
            if (recipe == null || inv == null) return false;
            var result = Create(recipe.recipeResultId);
            var resultCoord = coord;
            others.Foreach(RemoveForgeMaterial);
            inv.ForceSetItem(resultCoord, result);
            Util.OpenUIForgeEffect(this, others[0], result, null);
            return true;
        }

        static void RemoveForgeMaterial(Item material)
        {
            material.ownerInventory?.RemoveItem(material.coord, 1);
        }

        #endregion
    }
}
