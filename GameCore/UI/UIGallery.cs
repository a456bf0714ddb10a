/*
 * Builds a gallery screen that shows every visible item, monster and skill config, together with
 * discovery counts and three filter dropdowns. The overlay binds its close button and sets the
 * panel background. The panel's Awake calls GetInfo, which takes the category list and the ordered
 * id list from the asset manager cache and counts discovered entries against the app's discovered
 * ids. Those ids fill a fresh Inventory that the inventory panel shows. InitFilterDropdowns then
 * wires the tab bar: each tab opens a dropdown, and picking a choice rebuilds the tab labels, the
 * title count and the slot filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIGalleryOverlay : UIOverlay
    {
        Button _closeButton;
        UIGalleryPanel _uiGalleryPanel;

        public Button closeButton => FindChild(ref _closeButton, "closeButton");
        public UIGalleryPanel uiGalleryPanel => FindChildOrAddComponent(ref _uiGalleryPanel, "uiGalleryPanel");

        protected override void Start()
        {
            base.Start();

            // The overlay closes either from this button or from the input manager's UI cancel
            // action, and both go through CloseWithTransition.
            closeButton.Bind("关闭".Localize(), Util.inputManager.uiCancelAction, () => CloseWithTransition());

            uiGalleryPanel.enabled = true;

            // The background style is set from the overlay, and the panel does not set it itself.
            uiGalleryPanel.uiInventoryPanel.bgStyle = UIInventoryPanel.BgStyle.Reward;
        }
    }

    public class UIGalleryPanel : AgsBehaviour
    {
        UIInventoryPanel _uiInventoryPanel;
        UIInventoryItemDetail _uiItemDetail;
        UIPageTurner _uiPageTurner;
        UITabBar _uiTabBar;

        public UIInventoryPanel uiInventoryPanel => FindChildOrAddComponent(ref _uiInventoryPanel, "uiInventoryPanel");
        public UIInventoryItemDetail uiItemDetail => FindChildOrAddComponent(ref _uiItemDetail, "uiItemDetail");
        public UIPageTurner uiPageTurner => FindChildOrAddComponent(ref _uiPageTurner, "uiPageTurner");
        public UITabBar uiTabBar => FindChildOrAddComponent(ref _uiTabBar, "uiTabBar");

        /// <summary>
        /// Static, so callers can read the counts without a panel instance. The two arrays are
        /// built once per cache key, but the discovered counts are recomputed on each call because
        /// they depend on the app's current discovered ids.
        /// </summary>
        public static GalleryInfo GetInfo()
        {
            var info = new GalleryInfo();
            // The order of this array matters: GetCategory returns the first category whose type
            // an item matches, so an item matching two types is counted under the earlier one.
            info.categories = Util.assetManager.GetOrSetCache("galleryCategories", () => new[] {
                    ConfigIds.type_Weapon,
                    ConfigIds.type_Sacrifice,
                    ConfigIds.type_Artifact,
                    ConfigIds.type_Seal,
                    ConfigIds.type_Monster,
                    ConfigIds.type_Skill
            }.Select(x => x.GetConfig()).ToArray());

            var totalDiscoveredCount = 0;
            var categoryDiscoveredCountDict = new Dictionary<ConfigAccessor, int>();
            var allItemCount = 0;
            var itemIdCounts = Util.assetManager.GetOrSetCache("galleryItemIds", () =>
            {
                // Hidden, system and work-in-progress configs are dropped. Sorting is by order,
                // and within equal order, entries whose isUnlockInReleaseVersion is true come
                // after the rest (they key as 1, the others as 0).
                IEnumerable<ConfigAccessor> itemConfigsEnumerable = Util.GetConfigs(ConfigIds.type_Item)
                    .Concat(Util.GetConfigs(ConfigIds.type_Monster))
                    .Concat(Util.GetConfigs(ConfigIds.type_Skill))
                    .Where(x => !x.hideInUI && !x.isSystemItem && !x.wipGameContent).OrderBy(x => x.order).ThenBy(x => x.isUnlockInReleaseVersion == true ? 1 : 0);

                // Each id is paired with a count of 1, so the inventory holds exactly one of each
                // entry.
                return itemConfigsEnumerable.Select(x => (x.id, 1d)).ToArray();
            });

            // allItemCount counts every entry, discovered or not. For example, 10 entries with 3
            // discovered give totalDiscoveredCount 3 and allItemCount 10.
            itemIdCounts.Foreach(kv =>
            {
                var itemCfg = kv.Item1.GetConfig();
                if (Util.app.discoveredItemIds.Contains(itemCfg.id))
                {
                    var category = info.GetCategory(itemCfg);
                    // The category key is given 0 before the increment, so only categories with at
                    // least one discovered entry appear in the dictionary.
                    categoryDiscoveredCountDict.GetOrSet(category, 0);
                    categoryDiscoveredCountDict[category]++;
                    totalDiscoveredCount++;
                }
                allItemCount++;
            });

            info.allItemCount = allItemCount;
            info.itemIdCounts = itemIdCounts;
            info.totalDiscoveredCount = totalDiscoveredCount;
            info.categoryDiscoveredCountDict = categoryDiscoveredCountDict;

            return info;
        }

        public struct GalleryInfo
        {
            public ConfigAccessor[] categories;
            public (string itemId, double count)[] itemIdCounts;
            public int totalDiscoveredCount;
            public Dictionary<ConfigAccessor, int> categoryDiscoveredCountDict;
            public int allItemCount;

            /// <summary>
            /// Returns null for a null config. Otherwise it returns the first listed category that
            /// the config is a type of, and falls back to the generic item type config when none
            /// match.
            /// </summary>
            public ConfigAccessor GetCategory(ConfigAccessor itemCfg)
            {
                if (itemCfg == null) return null;
                foreach (var c in categories)
                {
                    if (itemCfg.IsType(c.id))
                    {
                        return c;
                    }
                }
                return Util.GetConfig(ConfigIds.type_Item);
            }
        }

        void Awake()
        {
            // A new inventory is built on each Awake and filled without notifications, one of each
            // gallery entry.
            var inventory = new Inventory();
            var info = GetInfo();
            inventory.ForceAddItemsMute(info.itemIdCounts);
            // This unfiltered title is replaced almost at once, because InitFilterDropdowns ends
            // by recounting in both of its branches.
            uiInventoryPanel.titleText?.SetText("图鉴({0}/{1})".Localize().TryFormat(info.totalDiscoveredCount, info.allItemCount));

            uiItemDetail.allowShortcutSelect = true;

            var g = uiInventoryPanel.uiInventoryItemGroup;
            g.ignoreDepthCheck = true;
            g.uiItemDetail = uiItemDetail;
            g.uiPageTurner = uiPageTurner;
            // Without this, undiscovered or locked entries would not get slots, and the gallery
            // could not show what is still missing.
            g.allowLockedAndUndiscovered = true;
            // The slot group's own tabs and grouping are cleared, because the panel's tab bar is
            // reused for the filter dropdowns.
            g.uiTabBar = null;
            g.getGroups = null;
            InitFilterDropdowns(g, info);
            g.useGridLayoutGroup = true;

            uiPageTurner.allowShortcut = true;
            uiPageTurner.allowNavigation = false;
            // The inventory is assigned only after the slot group is fully configured.
            uiInventoryPanel.inventory = inventory;
            g.PlayUISlotsShowAnim();
        }

        class GalleryFilterChoice
        {
            public string label;
            public Func<ConfigAccessor, bool> match;
        }

        class GalleryFilter
        {
            public string label;
            public GalleryFilterChoice[] choices;
            public int selectedIndex;

            /// <summary>
            /// selectedIndex starts at 0, which in every filter is the choice that accepts
            /// everything. A null choice makes MatchesFilters reject the config.
            /// </summary>
            public GalleryFilterChoice selectedChoice => choices.Elem(selectedIndex);
        }

        void InitFilterDropdowns(UIInventorySlotGroup g, GalleryInfo info)
        {
            // The filters are combined with AND. Tab index N opens filter N, because the tab names
            // are built from this array in the same order.
            var filters = new GalleryFilter[]
            {
                new GalleryFilter
                {
                    label = "分类".Localize(),
                    choices = new[]
                    {
                        new GalleryFilterChoice
                        {
                            label = "全部分类".Localize(),
                            match = (ConfigAccessor _) => true,
                        },
                    }.Concat(info.categories.Select(category => new GalleryFilterChoice
                    {
                        label = category?.iconRichTextAndDisplayName,
                        match = (cfg) => cfg?.IsType(category.id) ?? false,
                    })).ToArray()
                },
                new GalleryFilter
                {
                    label = "发现".Localize(),
                    choices = new[]
                    {
                        new GalleryFilterChoice
                        {
                            label = "全部发现状态".Localize(),
                            match = (ConfigAccessor _) => true,
                        },
                        new GalleryFilterChoice
                        {
                            label = "仅已发现".Localize(),
                            match = (cfg) => cfg?.isUnlockedAndDiscovered ?? false,
                        },
                        new GalleryFilterChoice()
                        {
                            label = "仅未发现".Localize(),
                            match = (cfg) => cfg?.isUnlockedAndDiscovered == false,
                        },
                    },
                },
                new GalleryFilter
                {
                    label = "来源".Localize(),
                    choices = new[]
                    {
                        new GalleryFilterChoice
                        {
                            // Configs with no doc file path count as base content, and configs
                            // with one count as mod content.
                            label = "全部来源".Localize(),
                            match = (ConfigAccessor _) => true,
                        },
                        new GalleryFilterChoice
                        {
                            label = "仅原版".Localize(),
                            match = (cfg) => string.IsNullOrEmpty(cfg?.configDocFilePath),
                        },
                        new GalleryFilterChoice
                        {
                            label = "仅Mod".Localize(),
                            match = (cfg) => !string.IsNullOrEmpty(cfg?.configDocFilePath),
                        },
                    },
                },
            };

            // A null config never matches, and every filter's selected choice must return true.
            bool MatchesFilters(ConfigAccessor cfg) =>
                cfg != null &&
                filters.All(x => x.selectedChoice?.match.Invoke(cfg) == true);

            // A recount counts only the entries that pass the filters. For example, with
            // "discovered only" picked and 3 of 10 entries discovered, the title shows 3/3.
            void ApplyFilters(bool recountTotalDiscoveredCount = false)
            {
                if (recountTotalDiscoveredCount)
                {
                    var discoveredTotalCount = 0;
                    var totalCount = 0;
                    foreach (var i in info.itemIdCounts)
                    {
                        var itemCfg = i.itemId.GetConfig();
                        if (MatchesFilters(itemCfg))
                        {
                            totalCount++;
                            if (Util.app.discoveredItemIds.Contains(itemCfg.id))
                            {
                                discoveredTotalCount++;
                            }
                        }
                    }
                    uiInventoryPanel.titleText?.SetText("图鉴({0}/{1})".Localize().TryFormat(discoveredTotalCount, totalCount));
                }

                // The lambda reads the filters array on each call, so later changes to a selection
                // take effect on the next Refresh without reassigning it.
                g.filterSlot = slot =>
                {
                    var slotCfg = slot?.item?.config;
                    return MatchesFilters(slotCfg);
                };

                // The page is reset to the first one, since the filtered list may now have fewer
                // pages than the current index.
                if (uiPageTurner != null) uiPageTurner.selectedIndex = 0;
                g.Refresh();
                g.PlayUISlotsShowAnim();
            }

            void ApplyFiltersAndRefreshTabBar(bool refreshTotalDiscoveredCount = false)
            {
                // Each tab reads "filter label: chosen label", so the bar always shows the current
                // selections.
                uiTabBar.tabNames = filters.Select(x => $"{x.label}: {x.selectedChoice?.label}").ToArray();
                uiTabBar.Refresh();
                // Tabs act as buttons that open dropdowns, so none should stay highlighted after a
                // refresh.
                UnselectAllTabs();

                ApplyFilters(refreshTotalDiscoveredCount);
            }

            void UnselectAllTabs()
            {
                foreach (var b in uiTabBar.GetComponentsInChildren<UIButton>(true))
                {
                    b.isOn = false;
                }
            }

            // Without a tab bar, the default all-accepting choices apply once and can't be
            // changed.
            if (uiTabBar == null)
            {
                ApplyFilters(true);
                return;
            }
            uiTabBar.SetActive(true);

            uiTabBar.onSelect = (int filterIndex) =>
            {
                UnselectAllTabs();

                var filter = filters.Elem(filterIndex);
                if (filter == null) return;

                // The dropdown lists each choice's label. Picking one stores its index, then
                // rebuilds the tabs and recounts the title.
                UIFactory.DropdownWindow(filter.choices.Length, (i) => filter.choices.Elem(i)?.label, (i) =>
                {
                    filter.selectedIndex = i;
                    ApplyFiltersAndRefreshTabBar(true);
                });
            };

            ApplyFiltersAndRefreshTabBar(true);
        }

        void OnEnable()
        {
            // Refreshes when the panel is re-enabled, so slots reflect anything discovered since
            // it was last shown.
            uiInventoryPanel?.uiInventoryItemGroup?.Refresh();
        }
    }
}
