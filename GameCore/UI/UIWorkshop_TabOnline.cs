/*
 * Drives the online tab of the Workshop screen: it pages through published mods, shows a card grid
 * and a detail pane, and runs subscribe, vote-up and open-in-browser actions for the selected mod.
 * Bind builds all widgets once and keeps the tab's working state in locals that its nested
 * functions share. RefreshOnline sends two queries: one for the current page's cards and one for
 * the total count that sizes the page turner. UpdateOnlineDetailView redraws the pane from cached
 * details and rebinds the action buttons each time it runs. After every await, the isStale
 * callback is checked, and a stale result is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

using Steamworks;

using Object = System.Object;

namespace GameCore
{
    public class UIWorkshopOnlineTab
    {
        /// <summary>
        /// Zero-based page index from the page turner; the query adds one because Workshop page
        /// numbers start at 1.
        /// </summary>
        private int onlinePage = 0;
        /// <summary>
        /// Total item count from the count query; it drives the page count shown in the bar.
        /// </summary>
        private uint onlineTotal = 0;
        /// <summary>
        /// Id of the mod shown in the detail pane. Cards, dependency buttons and refreshes all
        /// write it.
        /// </summary>
        private ulong selectedOnlineModId;
        /// <summary>
        /// Current sort order, used by both queries. The sort dropdown changes it.
        /// </summary>
        private WorkshopQueryModsDetailsArgs.QueryType onlineSortType = WorkshopQueryModsDetailsArgs.QueryType.RankedByTrend;
        /// <summary>
        /// Runs SetModEnabled on each nonzero, distinct id in the local asset manager, then saves
        /// settings once. Settings are saved only if at least one id was enabled, so an empty or
        /// all-zero input writes nothing.
        /// </summary>
        private static void SubscribeDependenciesIfAny(IEnumerable<ulong> modIds)
        {
            bool enabledAny = false;
            foreach (var modId in modIds.Where(x => x != 0UL).Distinct())
            {
                Util.assetManager.SetModEnabled(modId.ToString(), true);
                enabledAny = true;
            }
            if (enabledAny)
            {
                Util.app.SaveSettings();
            }
        }

        /// <summary>
        /// Created in Bind and parented under the tab root; it stays null until Bind runs, which is
        /// why SetPageBarVisible checks it.
        /// </summary>
        private UnityEngine.UI.HorizontalLayoutGroup pageTurnerBar;

        public void SetPageBarVisible(bool visible)
        {
            if (pageTurnerBar != null)
            {
                pageTurnerBar.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Converts Workshop seconds-since-epoch to local "yyyy-MM-dd HH:mm" text. Zero means no
        /// timestamp and shows "-", as does any conversion that throws.
        /// </summary>
        private static string FormatUnixTime(uint unixTime)
        {
            if (unixTime == 0)
            {
                return "-";
            }

            try
            {
                var dto = DateTimeOffset.FromUnixTimeSeconds(unixTime);
                dto = dto.ToLocalTime();
                return dto.ToString("yyyy-MM-dd HH:mm");
            }
            catch
            {
                return "-";
            }
        }

        /// <summary>
        /// Builds the tab's widgets under root and onlineRoot and wires their handlers, then starts
        /// the first refresh. isStale tells async callbacks that the screen has moved on.
        /// refreshAll is called after a subscription change so other tabs can rebuild.
        /// </summary>
        public void Bind(Transform root, VerticalLayoutGroup onlineRoot, Func<Sprite> getFallbackIcon, Func<bool> isStale, Action refreshAll)
        {
            var onlineView = UIWorkshopUtil.BuildView(onlineRoot, getFallbackIcon);
            var detailIcon = onlineView.detailIcon;
            var detailTitle = onlineView.detailTitle;
            var detailMeta = onlineView.detailMeta;
            var detailDesc = onlineView.detailDesc;
            var detailDependencyGroup = UIFactory.VerticalLayoutGroup().With(v =>
            {
                v.childAlignment = TextAnchor.UpperLeft;
                v.childControlWidth = true;
                v.childForceExpandWidth = false;
                v.childControlHeight = true;
                v.childForceExpandHeight = false;
                v.spacing = 4;
            });
            // The dependency list goes into the description's parent at the description's own
            // sibling index, so it renders just above the description text.
            detailDependencyGroup.transform.SetParentAndResetTransform(detailDesc.transform.parent);
            detailDependencyGroup.transform.SetSiblingIndex(detailDesc.transform.GetSiblingIndex());
            var detailSubscribeButton = UIWorkshopUtil.CreateActionButton(onlineView, "订阅".Localize(), 145);
            var detailLikeButton = UIWorkshopUtil.CreateActionButton(onlineView, "点赞".Localize(), 140);
            var detailOpenWebButton = UIWorkshopUtil.CreateActionButton(onlineView, "打开网站".Localize(), 140);
            var detailActionButtons = new[] { detailSubscribeButton, detailLikeButton, detailOpenWebButton };
            var pageTurner = UIFactory.PageTurner(1).With(t =>
            {
                t.allowNavigation = false;
                t.allowShortcut = true;
                t.SetPreferredWidth(220f);
            });
            var sortOptions = new[]
            {
                (WorkshopQueryModsDetailsArgs.QueryType.RankedByTrend, "最热门".Localize()),
                (WorkshopQueryModsDetailsArgs.QueryType.RankedBySubscriptions, "最多订阅".Localize()),
                (WorkshopQueryModsDetailsArgs.QueryType.RankedByPublicationDate, "最新".Localize())
            };
            // The initial listener is empty; the real handler that opens the sort dropdown is
            // attached further down, once RefreshOnline exists.
            var sortButton = UIFactory.Button("排序".Localize() + ":" + sortOptions.First(x => x.Item1 == onlineSortType).Item2, () =>
            {
               
            });
            sortButton.SetButtonWidth(190f);
            var openWebButton = UIFactory.Button("打开创意工坊".Localize(), WorkshopUtil.OpenWebWorkshop);
            openWebButton.SetButtonWidth(190f);

            // The flexible spacer pushes the open-workshop button to the right edge, leaving the
            // page turner and sort button on the left.
            pageTurnerBar = UIFactory.HorizontalLayoutGroup(pageTurner, sortButton, UIUtil.CreateFlexibleSpacer(), openWebButton)
                .SetupHorizontalLayoutGroup(0, new RectOffset(10, 10, 0, 0));
            pageTurnerBar.transform.SetParentAndResetTransform(root);

            // The refreshing flag and the pending flag together collapse overlapping refresh
            // requests: a request made during a refresh only marks one more run for after it.
            var isRefreshingOnline = false;
            var onlineRefreshPending = false;
            var currentOnlineMods = Array.Empty<WorkshopModDetails>();
            // Caches dependency lists per mod id. An empty array means the mod was queried and has
            // no dependencies, which differs from a missing key.
            var dependencyDetailsCache = new Dictionary<ulong, WorkshopModDetails[]>();
            var dependencyDetailsLoading = new HashSet<ulong>();
            // Every mod detail seen so far, from pages and from dependency lists, keyed by id.
            // This lets the pane show a dependency that is not on the current page.
            var knownModDetails = new Dictionary<ulong, WorkshopModDetails>();
            var votedUpInSession = new HashSet<ulong>();
            // Vote-ups this session adds to the server's votesUp count for display, because the
            // fetched details are not reloaded after voting.
            var optimisticVoteDelta = new Dictionary<ulong, ulong>();

            // Records entries with a nonzero id; a later entry for the same id replaces the
            // earlier one.
            void RememberModDetails(IEnumerable<WorkshopModDetails> details)
            {
                foreach (var d in details)
                {
                    if (d.publishedId == 0UL)
                    {
                        continue;
                    }
                    knownModDetails[d.publishedId] = d;
                }
            }

            // Fetches a mod's dependencies at most once at a time and caches them. It returns
            // early for id zero, for ids already cached and for ids already loading. The finally
            // block always clears the loading mark, even on a stale return, so a later call can
            // try again. If the mod is still selected when the data arrives, it redraws the pane.
            async Task EnsureDependencyDetailsAsync(ulong modId)
            {
                if (modId == 0UL)
                {
                    return;
                }
                if (dependencyDetailsCache.ContainsKey(modId))
                {
                    return;
                }
                if (!dependencyDetailsLoading.Add(modId))
                {
                    return;
                }
                try
                {
                    var deps = await WorkshopUtil.QueryDependencyDetailsForSubscribeAsync(modId);
                    if (isStale())
                    {
                        return;
                    }
                    var value = deps?.ToArray() ?? Array.Empty<WorkshopModDetails>();
                    dependencyDetailsCache[modId] = value;
                    RememberModDetails(value);
                    if (selectedOnlineModId == modId)
                    {
                        UpdateOnlineDetailView();
                    }
                }
                finally
                {
                    dependencyDetailsLoading.Remove(modId);
                }
            }

            void UpdateOnlineDetailView()
            {
                // If the selected id is unknown or zero, the pane falls back to the first mod on
                // the current page and makes it the selection.
                knownModDetails.TryGetValue(selectedOnlineModId, out var selected);
                if (selected.publishedId == 0UL && currentOnlineMods.Length > 0)
                {
                    selected = currentOnlineMods[0];
                    selectedOnlineModId = selected.publishedId;
                }

                // With nothing to show, for example while a page is loading or when the page came
                // back empty, the pane is blanked and its buttons disabled.
                if (selected.publishedId == 0UL)
                {
                    detailIcon.gameObject.SetActive(false);
                    onlineView.actionRow.gameObject.SetActive(false);
                    detailTitle.SetText(string.Empty);
                    detailMeta.SetText(string.Empty);
                    detailDesc.SetText(string.Empty);
                    detailDependencyGroup.transform.DestroyChildren();
                    UIWorkshopUtil.SetButtonsInteractable(false, detailActionButtons);
                    return;
                }

                detailIcon.gameObject.SetActive(true);
                onlineView.actionRow.gameObject.SetActive(true);

                var selectedModId = selected.publishedId;
                var selectedSubscribed = WorkshopUtil.IsSubscribed(selectedModId);
                // Fire-and-forget: if the dependencies arrive later and this mod is still
                // selected, this method runs again and the list appears.
                _ = EnsureDependencyDetailsAsync(selectedModId);

                detailTitle.SetText(selected.title.IsNotNullOrEmpty() ? selected.title : "未命名MOD".Localize());
                var tags = selected.tags?.Where(x => x.IsNotNullOrEmpty()).JoinStrings(", ");
                // Example: server votesUp 12 plus one successful vote this session shows 13.
                var votesUpDisplay = selected.votesUp + (optimisticVoteDelta.TryGetValue(selectedModId, out var localVoteDelta) ? localVoteDelta : 0UL);
                detailMeta.SetText(
                    $"{"点赞".Localize()}: {votesUpDisplay}" +
                    $"  {"评论".Localize()}: {selected.comments}" +
                    $"\n{"订阅".Localize()}: {selected.subscriptions}" +
                    $"\n{"更新".Localize()}: {FormatUnixTime(selected.updatedAt)}" +
                    (tags.IsNotNullOrEmpty() ? $"\n{"标签".Localize()}: {tags}" : default));
                detailDesc.SetText(selected.description.IsNotNullOrEmpty() ? selected.description : "暂无描述".Localize());

                // The dependency buttons are rebuilt on every redraw, so the list always matches
                // the current selection and cache.
                detailDependencyGroup.transform.DestroyChildren();
                if (dependencyDetailsCache.TryGetValue(selectedModId, out var deps) && deps.Length > 0)
                {
                    UIFactory.Label("依赖项：".Localize()).transform.SetParentAndResetTransform(detailDependencyGroup.transform);
                    deps.Foreach(dep =>
                    {
                        var btn = UIFactory.Button(dep.title.IsNotNullOrEmpty() ? dep.title : dep.publishedId.ToString(), () =>
                        {
                            // Clicking a dependency selects it in place. Its details come from
                            // knownModDetails, which RememberModDetails filled when the dependency
                            // list loaded.
                            selectedOnlineModId = dep.publishedId;
                            _ = EnsureDependencyDetailsAsync(dep.publishedId);
                            UpdateOnlineDetailView();
                        });
                        btn.SetButtonWidth(220f);
                        btn.transform.SetParentAndResetTransform(detailDependencyGroup.transform);
                    });
                }

                UIWorkshopUtil.SetButtonsInteractable(true, detailActionButtons);
                detailSubscribeButton.SetText(selectedSubscribed ? "取消订阅".Localize() : "订阅".Localize());
                detailSubscribeButton.getShortcutInputAction = () => Util.inputManager.func1Action;
                // The handler closes over selectedModId and selectedSubscribed from this redraw.
                // Each redraw replaces the listener, so the captured state matches what the
                // button's label shows.
                detailSubscribeButton.SetListener(async () =>
                {
                    var shouldSubscribe = !selectedSubscribed;
                    if (!shouldSubscribe)
                    {
                        detailSubscribeButton.interactable = false;
                        // Unsubscribing waits with an 8000 argument. It then hands the rebuild to
                        // refreshAll instead of redrawing locally.
                        await WorkshopUtil.SetSubscribedAsync(selectedModId, false, 8000);
                        if (isStale())
                        {
                            return;
                        }
                        refreshAll?.Invoke();
                        return;
                    }

                    detailSubscribeButton.interactable = false;
                    WorkshopModDetails[] dependencyDetails;
                    if (dependencyDetailsCache.TryGetValue(selectedModId, out var cached))
                    {
                        dependencyDetails = cached;
                    }
                    else
                    {
                        var queried = await WorkshopUtil.QueryDependencyDetailsForSubscribeAsync(selectedModId);
                        dependencyDetails = queried?.ToArray() ?? Array.Empty<WorkshopModDetails>();
                    }
                    // Caching here means that a cancelled dialog or a second click skips the
                    // dependency query.
                    dependencyDetailsCache[selectedModId] = dependencyDetails;
                    if (isStale())
                    {
                        return;
                    }

                    // Subscribes the selected mod through Workshop, then locally enables it
                    // together with the given dependency ids and rebuilds every tab. If the screen
                    // went stale after the subscribe, it skips the local enable.
                    async Task SubscribeWithDepsAsync(ulong[] depIds)
                    {
                        await WorkshopUtil.SetSubscribedAsync(selectedModId, true, 8000);
                        if (isStale())
                        {
                            return;
                        }

                        SubscribeDependenciesIfAny(new[] { selectedModId }.Concat(depIds ?? Array.Empty<ulong>()).Where(x => x != 0UL).Distinct().ToArray());
                        refreshAll?.Invoke();
                    }

                    // With no dependencies, the subscribe goes ahead with no confirmation dialog.
                    if (dependencyDetails.Length == 0)
                    {
                        await SubscribeWithDepsAsync(Array.Empty<ulong>());
                        return;
                    }

                    var depNames = dependencyDetails.Select(x => "- " + (x.title.IsNotNullOrEmpty() ? x.title : x.publishedId.ToString())).ToArray().JoinStrings("\n");
                    // The button is re-enabled while the dialog is open. Confirm disables it again
                    // before subscribing; Cancel just leaves it enabled.
                    detailSubscribeButton.interactable = true;
                    Util.OpenUIMessageBox("该MOD依赖以下内容，是否一并订阅？".Localize() + "\n" + depNames, ("确认".Localize(), async () => 
                    {
                        detailSubscribeButton.interactable = false;
                        await SubscribeWithDepsAsync(dependencyDetails.Select(x => x.publishedId).ToArray());
                    }), ("取消".Localize(), () => detailSubscribeButton.interactable = true));
                });
                detailLikeButton.getShortcutInputAction = () => Util.inputManager.func2Action;
                detailLikeButton.SetListener(async () =>
                {
                    // A session-only guard: a second vote on the same mod only shows a short
                    // message and makes no request.
                    if (votedUpInSession.Contains(selectedModId))
                    {
                        Util.OpenUIMessageStrip("已点赞".Localize(), 0.5f);
                        return;
                    }

                    detailLikeButton.interactable = false;
                    var ok = await WorkshopUtil.VoteUpModAsync(selectedModId);
                    if (isStale())
                    {
                        return;
                    }
                    if (ok)
                    {
                        votedUpInSession.Add(selectedModId);
                        // The local delta is raised only after the server confirms the vote. The
                        // redraw then shows the higher count.
                        optimisticVoteDelta[selectedModId] = (optimisticVoteDelta.TryGetValue(selectedModId, out var delta) ? delta : 0UL) + 1UL;
                        UpdateOnlineDetailView();
                        Util.OpenUIMessageStrip("点赞成功".Localize(), 0.5f);
                    }
                    else
                    {
                        Util.OpenUIMessageStrip("点赞失败".Localize(), 0.5f);
                    }
                    detailLikeButton.interactable = true;
                });
                detailOpenWebButton.SetListener(() =>
                {
                    WorkshopUtil.OpenWebWorkshopItem(selectedModId);
                });
                // Uses an already-loaded preview if the WorkshopManager has one; otherwise the
                // fallback icon shows until the card's onIconResolved callback supplies the real
                // sprite.
                if (Singleton<WorkshopManager>.Instance.TryGetModPreviewSprite(selectedModId, out var previewSprite))
                {
                    detailIcon.sprite = previewSprite;
                }
                else
                {
                    detailIcon.sprite = getFallbackIcon();
                }
            }

            void RefreshOnline()
            {
                // A call during a running refresh is not started; it only marks one more refresh
                // to run when the current one finishes.
                if (isRefreshingOnline)
                {
                    onlineRefreshPending = true;
                    return;
                }
                isRefreshingOnline = true;
                // Clearing the grid and the page list first makes the pane blank (or show a cached
                // dependency selection) while the query is in flight.
                onlineView.grid.transform.DestroyChildren();
                currentOnlineMods = Array.Empty<WorkshopModDetails>();
                UpdateOnlineDetailView();
                WorkshopUtil.QueryMods(new WorkshopQueryModsDetailsArgs
                {
                    pageNumber = (uint)(onlinePage + 1),
                    queryType = onlineSortType,
                    returnLongDescription = true,
                    detailsCallback = mods =>
                    {
                        if (isStale())
                        {
                            return;
                        }
                        currentOnlineMods = mods?.ToArray() ?? Array.Empty<WorkshopModDetails>();
                        RememberModDetails(currentOnlineMods);
                        if (currentOnlineMods.Length > 0)
                        {
                            // Keeps the current selection if it is on the new page; otherwise the
                            // first mod on the page becomes selected.
                            if (!currentOnlineMods.Any(x => x.publishedId == selectedOnlineModId))
                            {
                                selectedOnlineModId = currentOnlineMods[0].publishedId;
                            }
                        }
                        UIWorkshopUtil.RefreshCards(
                            onlineView,
                            currentOnlineMods,
                            x => x.publishedId,
                            x => x.title.IsNotNullOrEmpty() ? x.title : "未命名MOD".Localize(),
                            x => x.previewUrl,
                            () => selectedOnlineModId,
                            id => selectedOnlineModId = id,
                            UpdateOnlineDetailView,
                            getFallbackIcon,
                            isStale,
                            onIconResolved: (modId, sprite) =>
                            {
                                // Only the selected mod's icon is copied to the pane; other cards
                                // keep their sprite on the card.
                                if (selectedOnlineModId == modId)
                                {
                                    detailIcon.sprite = sprite;
                                }
                            },
                            onCardReady: (mod, card) =>
                            {
                                // The checkmark goes on the card's icon if it has one, otherwise
                                // on the card itself. FindOrCreateChild reuses an existing
                                // checkmark, so repeated setup does not stack images.
                                var image = card.iconImage != null ? card.iconImage.transform.FindOrCreateChild<Image>("subscribedCheckmark") : card.transform.FindOrCreateChild<Image>("subscribedCheckmark");
                                image.raycastTarget = false;
                                image.preserveAspect = true;
                                image.SetSprite(Util.assetManager.Sprite.Get(BuiltinSpriteIds.ui_toggleCheckmark));
                                var rect = image.transform as RectTransform;
                                // Anchor and pivot at the top-left put a 24x24 mark 8 units in
                                // from the top-left corner.
                                rect.anchorMin = new Vector2(0f, 1f);
                                rect.anchorMax = new Vector2(0f, 1f);
                                rect.pivot = new Vector2(0f, 1f);
                                rect.anchoredPosition = new Vector2(8f, -8f);
                                rect.sizeDelta = new Vector2(24f, 24f);
                                image.color = Color.white;
                                // The checkmark shows only for mods subscribed at the moment the
                                // card is built. A later subscribe goes through refreshAll to
                                // redraw it.
                                image.gameObject.SetActive(WorkshopUtil.IsSubscribed(mod.publishedId));
                            });
                        UpdateOnlineDetailView();
                        // The flag is cleared only after the cards are built. A refresh requested
                        // during that time then runs once, with the latest page and sort values.
                        isRefreshingOnline = false;
                        if (onlineRefreshPending)
                        {
                            onlineRefreshPending = false;
                            RefreshOnline();
                        }
                    },
                    onFailed = err =>
                    {
                        if (isStale())
                        {
                            return;
                        }
                        // The error text appears in the grid where cards would be. The pane is
                        // blanked, and the same pending-refresh handoff runs as on success.
                        UIFactory.Label(err).transform.SetParentAndResetTransform(onlineView.grid.transform);
                        currentOnlineMods = Array.Empty<WorkshopModDetails>();
                        UpdateOnlineDetailView();
                        isRefreshingOnline = false;
                        if (onlineRefreshPending)
                        {
                            onlineRefreshPending = false;
                            RefreshOnline();
                        }
                    },
                });

                // A separate first-page query without long descriptions, used only to get the
                // total count for the page turner.
                WorkshopUtil.QueryMods(new WorkshopQueryModsDetailsArgs
                {
                    pageNumber = 1,
                    queryType = onlineSortType,
                    returnLongDescription = false,
                    countCallback = count =>
                    {
                        if (isStale())
                        {
                            return;
                        }
                        onlineTotal = count;
                        // Example: 120 results give ceil(2.4) = 3 pages. A count of 0 still gives
                        // one page, so the turner never shows zero pages.
                        pageTurner.pageCount = Mathf.Max(1, Mathf.CeilToInt(onlineTotal / 50.0f));
                        pageTurner.Refresh();
                    }
                });
            }

            sortButton.SetListener(() =>
            {
                UIFactory.DropdownWindow(sortOptions.Length, i => sortOptions[i].Item2, i =>
                {
                    // Changing the sort returns to the first page, because page positions differ
                    // between orders.
                    onlineSortType = sortOptions[i].Item1;
                    sortButton.SetText("排序".Localize() + ":" + sortOptions.First(x => x.Item1 == onlineSortType).Item2);
                    onlinePage = 0;
                    pageTurner.selectedIndex = 0;
                    pageTurner.Refresh();
                    RefreshOnline();
                });
            });

            pageTurner.pageCount = 1;
            // Shows a one-based "current/total" label. The total is computed from onlineTotal
            // again, the same way as the count callback, so it agrees with pageCount.
            pageTurner.getText = () =>
            {
                var total = Mathf.Max(1, Mathf.CeilToInt(onlineTotal / 50.0f));
                return $"{pageTurner.selectedIndex + 1}/{total}";
            };
            // The turner's zero-based index is stored directly; RefreshOnline adds one when
            // building the query.
            pageTurner.onSelect = i =>
            {
                onlinePage = i;
                RefreshOnline();
            };
            // The turner starts at one page, and the first refresh runs right away. The count
            // callback then sets the real page count.
            pageTurner.Refresh();
            RefreshOnline();
        }
    }
}
