/*
 * Runs the subscribed-mods tab of the workshop UI. Bind builds a list-and-detail view with four
 * action buttons, starts a query for subscribed mods and defines local functions that share the
 * captured allSubscribed array and this object's fields. When results arrive, RefreshList finds
 * newly subscribed ids, clears the dependency caches and regroups each new mod with its subscribed
 * children in the global mod order. It then redraws the cards and the detail pane. The detail pane
 * loads dependency and dependent lists into caches in the background. The buttons enable,
 * download, disable or unsubscribe a mod together with linked mods, saving settings after each
 * change, and isStale is checked after awaits so outdated work stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GameCore.WorkshopUtil;

namespace GameCore
{
    /// <summary>
    /// Keeps selection, the previous id snapshot and the dependency caches between the callbacks
    /// that Bind wires up.
    /// </summary>
    public class UIWorkshopSubscribedTab
    {
        /// <summary>
        /// Mod id shown in the detail pane; the code treats a publishedId of 0 as "no mod found"
        /// throughout.
        /// </summary>
        private ulong selectedSubscribedId;
        /// <summary>
        /// False until the first RefreshList, so the first load reports no ids as new instead of
        /// treating every subscribed mod as new.
        /// </summary>
        private bool hasSubscribedSnapshot;
        /// <summary>
        /// Ids from the previous RefreshList as decimal strings, diffed against the next result to
        /// find new subscriptions.
        /// </summary>
        private HashSet<string> lastSubscribedIds = new HashSet<string>();
        /// <summary>
        /// A missing key means the dependencies are not loaded yet, and the pane shows a loading
        /// line; an empty array means loaded with none.
        /// </summary>
        private readonly Dictionary<ulong, WorkshopModDetails[]> dependencyDetailsCache = new Dictionary<ulong, WorkshopModDetails[]>();
        /// <summary>
        /// Ids whose dependency query is in flight, so repeated redraws don't start duplicate
        /// queries.
        /// </summary>
        private readonly HashSet<ulong> dependencyDetailsLoading = new HashSet<ulong>();
        /// <summary>
        /// Same as the dependency cache, but for the subscribed mods that depend on a given mod.
        /// </summary>
        private readonly Dictionary<ulong, WorkshopModDetails[]> dependentDetailsCache = new Dictionary<ulong, WorkshopModDetails[]>();
        private readonly HashSet<ulong> dependentDetailsLoading = new HashSet<ulong>();

        /// <summary>
        /// isStale is consulted after awaits and in the updater so work stops once the tab is
        /// outdated; refreshAll is used after an unsubscribe instead of the local list refresh.
        /// </summary>
        public void Bind(VerticalLayoutGroup subscribedRoot, Func<Sprite> getFallbackIcon, Func<bool> isStale, Action refreshAll)
        {
            UIButton enableButton, unsubscribeButton, openFolderButton, openWebButton;
            var view = UIWorkshopUtil.BuildView(subscribedRoot, getFallbackIcon);
            enableButton = UIWorkshopUtil.CreateActionButton(view, "启用".Localize(), 100f);
            unsubscribeButton = UIWorkshopUtil.CreateActionButton(view, "取消订阅".Localize(), 140f);
            openFolderButton = UIWorkshopUtil.CreateActionButton(view, "打开文件夹".Localize(), 150f);
            openWebButton = UIWorkshopUtil.CreateActionButton(view, "打开网站".Localize(), 130f);
            // Replaced by each RefreshList call; every local function reads this captured
            // variable, not a copy.
            var allSubscribed = Array.Empty<WorkshopSubscribedModInfo>();
            // Not awaited; RefreshList receives the results. Local functions may be used before
            // their declaration.
            QuerySubscribedMods(RefreshList).IgnoreResult();

            static bool IsModEnabled(ulong modId)
            {
                // Enabled state is stored under the id's decimal string.
                return Util.assetManager.GetModEnabled(modId.ToString());
            }

            // Label shows the action the button will take: download when not installed, otherwise
            // the toggle of the current enabled state.
            static string GetDownloadButtonText(WorkshopSubscribedModInfo mod)
            {
                if (!mod.isInstalled)
                {
                    if (mod.isDownloading || mod.isDownloadPending)
                    {
                        // Progress is clamped to 0..1 before "P0" formatting, so 0.456 shows about
                        // 46% in the current culture's format, and values above 1 show 100%.
                        var percent = Mathf.Clamp01(mod.downloadProgress).ToString("P0");
                        return "下载".Localize() + $"({percent})";
                    }
                    return "下载".Localize();
                }

                return IsModEnabled(mod.publishedId) ? "禁用".Localize() : "启用".Localize();
            }

            // For each new id, moves that mod and its subscribed children into one block of
            // orderedModIds. The rest of the order keeps its relative positions.
            async Task SyncAccessoryForNewMods(WorkshopSubscribedModInfo[] mods, IReadOnlyCollection<string> newIds)
            {
                var modsById = mods.Where(x => IsSubscribed(x.publishedId))
                    .ToDictionary(x => x.publishedId, x => x);
                // Each subscribed mod's set holds its own id plus those of its children that are
                // also subscribed; keys ignore case.
                var modIdSetById = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var mod in modsById.Values)
                {
                    var id = mod.publishedId.ToString();
                    var mine = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        id,
                    };
                    // Missing children are treated as none; the method returns early if the tab
                    // went stale during the await.
                    var children = await Task.Run(() => mod.details.children ?? Array.Empty<ulong>());
                    if (isStale()) return;
                    foreach (var child in children)
                    {
                        var childId = child.ToString();
                        if (modsById.ContainsKey(child))
                        {
                            mine.Add(childId);
                        }
                    }

                    modIdSetById[id] = mine;
                }

                foreach (var newId in newIds)
                {
                    // Skips ids that are not subscribed or have no subscribed children (a count of
                    // 1 means only the mod itself).
                    if (!modIdSetById.TryGetValue(newId, out var modIds) || modIds.Count <= 1)
                    {
                        continue;
                    }

                    var orderedMods = Util.assetManager.orderedModIds;
                    // Only block members already in the order are moved, kept in their current
                    // relative order.
                    var present = modIds.Where(x => orderedMods.Contains(x))
                        .OrderBy(x => orderedMods.IndexOf(x))
                        .ToList();
                    if (present.Count == 0)
                    {
                        continue;
                    }

                    // The order with the whole block removed; members are reinserted one at a time
                    // below.
                    var merged = orderedMods.Except(modIds)
                        .ToList();
                    foreach (var id in present)
                    {
                        // Without an anchor, a member is appended at the end.
                        var blockPos = merged.Count;
                        foreach (var other in merged)
                        {
                            // Anchor is the first entry whose own set contains newId: a subscribed
                            // mod listing it as a child, or newId itself once inserted, because
                            // each set includes its own id. Example: order [A, N, C], N new with
                            // child C: N lands after A, then C after N, giving [A, N, C].
                            if (!modIdSetById.TryGetValue(other, out var otherModIds) || !otherModIds.Contains(newId)) continue;
                            blockPos = merged.IndexOf(other) + 1;
                            break;
                        }

                        merged.Insert(blockPos, id);
                    }

                    // Written back per new id, so the next iteration starts from the updated
                    // order.
                    Util.assetManager.orderedModIds = merged;
                }
            }

            // Returns with no query for id 0, a cached id or one already loading. A null result is
            // cached as empty. The pane is redrawn only if this mod is still selected.
            async Task EnsureDependentsLoaded(ulong modId)
            {
                if (modId == 0) return;
                if (dependentDetailsCache.ContainsKey(modId)) return;
                if (!dependentDetailsLoading.Add(modId)) return;

                try
                {
                    var list = await QuerySubscribedDependentsDetailsAsync(modId);
                    // Returning on stale leaves the cache unset, so a later call queries again.
                    if (isStale()) return;
                    dependentDetailsCache[modId] = list?.ToArray() ?? Array.Empty<WorkshopModDetails>();

                    if (selectedSubscribedId == modId)
                    {
                        RefreshSubscribedDetail();
                    }
                }
                finally
                {
                    // Runs even when the query throws or the tab went stale, so the id can be
                    // loaded again later.
                    dependentDetailsLoading.Remove(modId);
                }
            }

            // Mirror of EnsureDependentsLoaded for the mods the given mod depends on, with the
            // same guards and redraw rule.
            async Task EnsureDependenciesLoaded(ulong modId)
            {
                if (modId == 0) return;
                if (dependencyDetailsCache.ContainsKey(modId)) return;
                if (!dependencyDetailsLoading.Add(modId)) return;

                try
                {
                    var list = await QueryDependencyDetailsForSubscribeAsync(modId);
                    if (isStale()) return;
                    dependencyDetailsCache[modId] = list?.ToArray() ?? Array.Empty<WorkshopModDetails>();

                    if (selectedSubscribedId == modId)
                    {
                        RefreshSubscribedDetail();
                    }
                }
                finally
                {
                    dependencyDetailsLoading.Remove(modId);
                }
            }

            // Breadth-first walk through children that are currently subscribed. Example: A has
            // children [B, X], B has [C], and X is not subscribed, giving {A, B, C}. The visited
            // set stops cycles.
            ulong[] GetSubscribedClosure(ulong rootModId)
            {
                var subscribed = allSubscribed.Where(x => IsSubscribed(x.publishedId))
                    .ToDictionary(x => x.publishedId, x => x);
                // An unsubscribed root is returned alone, without following children.
                if (!subscribed.ContainsKey(rootModId)) return new[] { rootModId };

                var visited = new HashSet<ulong> { rootModId, };
                var q = new Queue<ulong>();
                q.Enqueue(rootModId);
                while (q.Count > 0)
                {
                    var cur = q.Dequeue();
                    if (!subscribed.TryGetValue(cur, out var info)) continue;
                    foreach (var child in info.details.children ?? Array.Empty<ulong>())
                    {
                        if (!subscribed.ContainsKey(child)) continue;
                        if (!visited.Add(child)) continue;
                        q.Enqueue(child);
                    }
                }

                return visited.ToArray();
            }

            // Sorts subscribed mods by position in the global order; ids missing from it sort
            // last. Ties are broken by reversed query position.
            WorkshopSubscribedModInfo[] GetFiltered()
            {
                var filtered = allSubscribed.Where(x => IsSubscribed(x.publishedId))
                    .ToArray();
                var orderIds = Util.assetManager.orderedModIds;
                var ids = filtered.Select(x => x.publishedId)
                    .Distinct()
                    .Reverse()
                    .ToArray();
                // Example: query [A, B, C] with only B in the order gives [B, C, A], since C comes
                // before A once the query list is reversed.
                var subscribedOrderIndex = ids.Select((id, i) => new
                    {
                        id,
                        i,
                    })
                    .ToDictionary(x => x.id, x => x.i);

                return filtered.OrderBy(x =>
                    {
                        var orderIndex = orderIds.IndexOf(x.publishedId.ToString());
                        return orderIndex >= 0 ? orderIndex : int.MaxValue;
                    })
                    .ThenBy(x => subscribedOrderIndex.TryGetValue(x.publishedId, out var index) ? index : int.MaxValue)
                    .ToArray();
            }

            // Redraws the pane for the selected mod, falling back to the first listed mod and
            // clearing the pane when none exist. Handlers and the updater are set again on every
            // call.
            void RefreshSubscribedDetail()
            {
                var mods = GetFiltered();
                var selected = mods.FirstOrDefault(x => x.publishedId == selectedSubscribedId);
                if (selected.publishedId == 0 && mods.Length > 0)
                {
                    selected = mods[0];
                    selectedSubscribedId = selected.publishedId;
                }

                if (selected.publishedId == 0)
                {
                    // Removed so the progress updater stops rewriting a button that is hidden.
                    AgsUtil.RemoveUpdater(enableButton, "UpdateDownloadProgress");
                    view.detailIcon.gameObject.SetActive(false);
                    view.actionRow.gameObject.SetActive(false);
                    view.detailTitle.SetText(string.Empty);
                    view.detailMeta.SetText(string.Empty);
                    view.detailDesc.SetText(string.Empty);
                    UIWorkshopUtil.SetButtonsInteractable(false, enableButton, unsubscribeButton, openFolderButton, openWebButton);
                    return;
                }

                view.detailIcon.gameObject.SetActive(true);
                view.actionRow.gameObject.SetActive(true);
                // Not awaited; each loader redraws this pane when its data arrives, and the guards
                // stop repeated redraws from querying again.
                EnsureDependentsLoaded(selected.publishedId);
                EnsureDependenciesLoaded(selected.publishedId);
                view.detailTitle.SetText(StringExtension.IsNotNullOrEmpty(selected.title) ? selected.title : "未命名MOD".Localize());
                view.detailMeta.SetText(string.Empty);
                var parts = new List<string>
                {
                    StringExtension.IsNotNullOrEmpty(selected.details.description) ? selected.details.description : "暂无描述".Localize(),
                };
                // Three states per list: loading (no cache entry), none (empty array) or one line
                // per mod, using the id when the title is empty.
                if (!dependencyDetailsCache.TryGetValue(selected.publishedId, out var dependencies))
                {
                    parts.Add("依赖：加载中".Localize());
                }
                else if (dependencies.Length == 0)
                {
                    parts.Add("依赖：无".Localize());
                }
                else
                {
                    var lines = string.Join("\n", dependencies.Select(x => "- " + (StringExtension.IsNotNullOrEmpty(x.title) ? x.title : x.publishedId.ToString())));
                    parts.Add("该MOD依赖以下MOD：".Localize() + "\n" + lines);
                }

                if (!dependentDetailsCache.TryGetValue(selected.publishedId, out var dependents))
                {
                    parts.Add("被依赖：加载中".Localize());
                }
                else if (dependents.Length == 0)
                {
                    parts.Add("被依赖：无".Localize());
                }
                else
                {
                    var lines = string.Join("\n", dependents.Select(x => "- " + (StringExtension.IsNotNullOrEmpty(x.title) ? x.title : x.publishedId.ToString())));
                    parts.Add("该MOD被以下MOD依赖：".Localize() + "\n" + lines);
                }
                view.detailDesc.SetText(string.Join("\n\n", parts));

                // 操作条
                UIWorkshopUtil.SetButtonsInteractable(true, enableButton, unsubscribeButton, openFolderButton, openWebButton);
                // The closures below act on the selected value captured in this call.
                enableButton.SetText(GetDownloadButtonText(selected));
                enableButton.getShortcutInputAction = () => Util.inputManager.func2Action;
                // Keeps the label in step with the matching entry in allSubscribed. It removes
                // itself once that mod is no longer subscribed.
                AgsUtil.SetUpdater(enableButton, "UpdateDownloadProgress", () =>
                {
                    if (isStale()) return;
                    var current = allSubscribed.Where(x => IsSubscribed(x.publishedId))
                        .FirstOrDefault(x => x.publishedId == selected.publishedId);
                    if (current.publishedId == 0)
                    {
                        AgsUtil.RemoveUpdater(enableButton, "UpdateDownloadProgress");
                        return;
                    }
                    
                    enableButton.SetText(GetDownloadButtonText(current));
                });
                // Three branches: not installed, installed but disabled, and enabled. Enabling
                // covers the whole subscribed closure; disabling also covers dependents.
                enableButton.SetListener(async () =>
                {
                    var subscribedNow = allSubscribed.Where(x => IsSubscribed(x.publishedId))
                        .ToArray();
                    var target = subscribedNow.FirstOrDefault(x => x.publishedId == selected.publishedId);
                    if (target.publishedId == 0)
                    {
                        return;
                    }

                    if (!target.isInstalled)
                    {
                        // Flags are set and saved once before downloads start, so every mod in the
                        // closure is already marked enabled.
                        var closure = GetSubscribedClosure(target.publishedId);
                        foreach (var id in closure)
                        {
                            Util.assetManager.SetModEnabled(id.ToString(), true);
                        }
                        Util.app.SaveSettings();
                        foreach (var id in closure)
                        {
                            if (!IsInstalled(id))
                            {
                                DownloadMod(id);
                            }
                        }

                        enableButton.SetText(GetDownloadButtonText(target));
                        return;
                    }

                    if (!IsModEnabled(selected.publishedId))
                    {
                        var closure = GetSubscribedClosure(selected.publishedId);
                        foreach (var id in closure)
                        {
                            Util.assetManager.SetModEnabled(id.ToString(), true);
                        }
                        Util.app.SaveSettings();
                        // Only closure members not yet installed; each one is downloaded using a
                        // fresh GetSubscribedMods list.
                        var needDownload = closure.Where(id => !IsInstalled(id)).ToArray();
                        if (needDownload.Length > 0)
                        {
                            var byId = WorkshopUtil.GetSubscribedMods().ToDictionary(x => x.publishedId, x => x);
                            foreach (var id in needDownload)
                            {
                                if (byId.TryGetValue(id, out var mod) &&!mod.isInstalled)
                                {
                                    mod.Download();
                                }
                            }

                            if (needDownload.Contains(selected.publishedId))
                            {
                                // A notice is shown only when the selected mod itself still needs
                                // downloading.
                                Util.OpenUIMessageStrip("该MOD尚未安装完成，已开始下载。下载完成后重载游戏即可生效。".Localize(), 0.5f);
                            }
                        }

                        RefreshSubscribedList();
                        return;
                    }
                    else
                    {
                        // Button is locked during the dependents query and unlocked before the
                        // dialog opens.
                        enableButton.interactable = false;
                        var dependents = await QuerySubscribedDependentsDetailsAsync(selected.publishedId);
                        if (isStale()) return;
                        var dependentIds = dependents?.Select(x => x.publishedId)
                            .Where(x => x != 0)
                            .Distinct()
                            .ToArray() ?? Array.Empty<ulong>();
                        if (dependentIds.Length == 0)
                        {
                            // With no dependents, this sequence contains only the selected mod.
                            var subscribed = dependentIds.Append(selected.publishedId).Distinct();
                            foreach (var id in subscribed)
                            {
                                Util.assetManager.SetModEnabled(id.ToString(), false);
                            }
                            Util.app.SaveSettings();
                            RefreshSubscribedList();
                            return;
                        }

                        // Dependents is not null here, because dependentIds is empty whenever the
                        // query returned null.
                        var dependentNames = dependents!.Select(x => "- " + (StringExtension.IsNotNullOrEmpty(x.title) ? x.title : x.publishedId.ToString()))
                            .ToArray();
                        var message = "该MOD被以下MOD依赖，禁用后将一起禁用：".Localize() + "\n" + string.Join("\n", dependentNames);
                        // Confirming disables every dependent together with the selected mod;
                        // cancelling changes nothing.
                        var tips = dependentIds.Append(selected.publishedId)
                            .Distinct()
                            .ToArray();
                        enableButton.interactable = true;
                        Util.OpenUIMessageBox(message, ("确认".Localize(), () =>
                        {
                            foreach (var id in tips)
                            {
                                Util.assetManager.SetModEnabled(id.ToString(), false);
                            }
                            Util.app.SaveSettings();
                            RefreshSubscribedList();
                        }), ("取消".Localize(), () =>
                        {
                            enableButton.interactable = true;
                        }));
                    }
                });
                unsubscribeButton.getShortcutInputAction = () => Util.inputManager.func1Action;
                // Uses cached dependents when present; otherwise it queries and stores the result,
                // so the detail pane also sees it.
                unsubscribeButton.SetListener(async () =>
                {
                    unsubscribeButton.interactable = false;
                    var dependents = dependentDetailsCache.TryGetValue(selected.publishedId, out var cached)
                        ? cached
                        : (await QuerySubscribedDependentsDetailsAsync(selected.publishedId))?.ToArray() ?? Array.Empty<WorkshopModDetails>();
                    dependentDetailsCache[selected.publishedId] = dependents;
                    if (isStale()) return;

                    // With no dependents, the unsubscribe runs at once without a confirmation.
                    if (dependents.Length == 0)
                    {
                        // Each id the cascade returns is disabled and the settings are saved
                        // before the stale check, so those changes persist either way.
                        var affected = await SetUnsubscribedCascadeAsync(selected.publishedId);
                        foreach (var id in affected)
                        {
                            Util.assetManager.SetModEnabled(id.ToString(), false);
                        }
                        Util.app.SaveSettings();
                        if (isStale()) return;
                        refreshAll?.Invoke();
                        return;
                    }

                    var names = string.Join("\n", dependents.Select(x => "- " + (StringExtension.IsNotNullOrEmpty(x.title) ? x.title : x.publishedId.ToString())));
                    // Unlocked before the dialog; confirming locks it again while the cascade
                    // runs.
                    unsubscribeButton.interactable = true;
                    Util.OpenUIMessageBox("该MOD被以下MOD依赖，确认后将一起取消订阅：".Localize() + "\n" + names, ("确认".Localize(), async () =>
                    {
                        unsubscribeButton.interactable = false;

                        var affected = await SetUnsubscribedCascadeAsync(selected.publishedId);
                        foreach (var id in affected)
                        {
                            Util.assetManager.SetModEnabled(id.ToString(), false);
                        }
                        Util.app.SaveSettings();
                        if (isStale()) return;
                        refreshAll?.Invoke();
                    }), ("取消".Localize(), () =>
                    {
                        unsubscribeButton.interactable = true;
                    }));
                });
                openFolderButton.SetListener(() =>
                {
                    // Folder path is passed to Application.OpenURL.
                    Application.OpenURL(selected.folderPath);
                });
                openWebButton.SetListener(() =>
                {
                    OpenWebWorkshopItem(selected.publishedId);
                });

                // Uses the cached preview when present, else the fallback icon.
                if (Singleton<WorkshopManager>.Instance.TryGetModPreviewSprite(selected.publishedId, out var preview))
                {
                    view.detailIcon.sprite = preview;
                }
                else
                {
                    view.detailIcon.sprite = getFallbackIcon();
                }
            }

            // Keeps the selection valid, rebuilds the cards with per-mod accessors, then redraws
            // the detail pane.
            void RefreshSubscribedList()
            {
                var mods = GetFiltered();
                if (mods.Length > 0 && mods.All(x => x.publishedId != selectedSubscribedId))
                {
                    selectedSubscribedId = mods[0].publishedId;
                }

                UIWorkshopUtil.RefreshCards(view,
                    mods,
                    x => x.publishedId,
                    x => StringExtension.IsNotNullOrEmpty(x.title) ? x.title : "未命名MOD".Localize(),
                    x => x.details.previewUrl,
                    () => selectedSubscribedId,
                    x => selectedSubscribedId = x,
                    RefreshSubscribedDetail,
                    getFallbackIcon,
                    isStale,
                    isEnabled: x => IsModEnabled(x.publishedId),
                    onMoveOrder: (modId, offset) =>
                    {
                        // Move is applied relative to the currently listed ids; the list redraws
                        // only when the move succeeds.
                        var ids = GetFiltered().Select(x => x.publishedId.ToString())
                            .ToArray();
                        if (!Util.assetManager.MoveOrderedModId(modId.ToString(), offset, ids))
                        {
                            return;
                        }

                        RefreshSubscribedList();
                    });
                RefreshSubscribedDetail();
            }

            // async void callback for the subscription query. Steps run in order: diff the ids,
            // make sure the order lists them, clear caches, regroup new mods, then redraw.
            async void RefreshList(List<WorkshopSubscribedModInfo> mods)
            {
                if (isStale()) return;
                allSubscribed = mods?.ToArray() ?? Array.Empty<WorkshopSubscribedModInfo>();
                var currentIds = allSubscribed.Select(x => x.publishedId.ToString())
                    .ToArray();
                var currentIdSet = currentIds.ToHashSet();
                // Example: last {A, B}, now {A, B, C} gives [C]; removed ids are ignored.
                var newSubscribedIds = hasSubscribedSnapshot ? currentIdSet.Where(id => !lastSubscribedIds.Contains(id)).ToArray() : Array.Empty<string>();
                lastSubscribedIds = currentIdSet;
                hasSubscribedSnapshot = true;
                // Must run before SyncAccessoryForNewMods, which skips ids absent from the order.
                Util.assetManager.EnsureOrderedModIds(currentIds);
                // Cleared so details are queried again against the new subscription state; flags
                // for loads still in flight are cleared too.
                dependencyDetailsCache.Clear();
                dependencyDetailsLoading.Clear();
                dependentDetailsCache.Clear();
                dependentDetailsLoading.Clear();
                await SyncAccessoryForNewMods(allSubscribed, newSubscribedIds);
                if (isStale()) return;
                RefreshSubscribedList();
            }
        }
    }
}
