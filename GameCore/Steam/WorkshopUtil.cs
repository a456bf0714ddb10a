/*
 * Wraps the Steamworks UGC API for the game's workshop mods: reading local subscription and
 * install state, subscribing, unsubscribing and downloading, running paged workshop queries,
 * creating and updating items, voting, and working out dependency trees from the child ids Steam
 * returns for each item. Query methods funnel into QueryMods(WorkshopQueryModsDetailsArgs), which
 * builds a query handle, awaits its call result through SendQuery and passes the items parsed by
 * GetQueryModsResult to the caller's callbacks. The dependency helpers walk those child lists
 * breadth-first, either down from a mod to everything it needs or up through a reverse map to
 * every subscribed mod that needs it, each with a cap on how many ids it collects. The subscribe
 * and unsubscribe helpers then poll GetItemState every 50 ms until Steam reports the expected
 * state or the timeout runs out. Uploading creates an item when no published id is set yet and
 * then submits an update for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Steamworks;

namespace GameCore
{
    public static partial class WorkshopUtil
    {
        /// <summary>
        /// Both app ids read the same value, so every query, creation and update uses one app as
        /// both the creator and the consumer of workshop items.
        /// </summary>
        public static AppId_t workshopCreatorAppId => AgsSteamManager.appId;
        public static AppId_t workshopConsumerAppId => AgsSteamManager.appId;

        /// <summary>
        /// Steam returns the item state as a uint bitmask; casting it to EItemState lets the
        /// callers below test single bits with HasFlag.
        /// </summary>
        public static EItemState GetItemState(ulong publishedId)
        {
            var publishedFileId = new PublishedFileId_t(publishedId);
            var state = SteamUGC.GetItemState(publishedFileId);
            return (EItemState)state;
        }

        public static bool IsSubscribed(ulong publishedId)
        {
            var state = GetItemState(publishedId);
            return state.HasFlag(EItemState.k_EItemStateSubscribed);
        }

        public static bool IsInstalled(ulong publishedId)
        {
            var state = GetItemState(publishedId);
            return state.HasFlag(EItemState.k_EItemStateInstalled);
        }

        /// <summary>
        /// Counts an item as downloading while it is still queued, not only while bytes are moving,
        /// so a queued item also reads as busy.
        /// </summary>
        public static bool IsDownloading(ulong publishedId)
        {
            var state = GetItemState(publishedId);
            return state.HasFlag(EItemState.k_EItemStateDownloading) || state.HasFlag(EItemState.k_EItemStateDownloadPending);
        }

        public static void DownloadMod(ulong publishedId)
        {
            var publishedFileId = new PublishedFileId_t(publishedId);

            // https://partner.steamgames.com/doc/api/ISteamUGC#DownloadItem
            // DownloadItem is used to initiate a download of a piece of subscribed workshop content. 
            // In addition to Subscribing to a UGC item via user interaction, your game must call DownloadItem to initiate the download
            // and installation of the item onto the user's computer. If high_priority is set to true, the existing downloads of other items will be
            // paused while this item is downloaded. If high_priority is set to false, the item will be downloaded after any existing high priority
            // downloads are finished and other non-high priority items are downloaded in FIFO order.
            //
            // It is required that you listen to callback steam_api.h::DownloadItemResult_t which is posted when the download is completed.
            // Once DownloadItemResult_t.m_unAppId matches your AppId, you are guaranteed that the content is now installed.
            SteamUGC.DownloadItem(publishedFileId, bHighPriority: true);
        }

        /// <summary>
        /// Subscribing does not install anything by itself here; SetSubscribedAsync follows each
        /// SubscribeMod with DownloadMod for the same ids.
        /// </summary>
        public static void SubscribeMod(ulong publishedId)
        {
            var publishedFileId = new PublishedFileId_t(publishedId);
            // https://partner.steamgames.com/doc/api/ISteamUGC#SubscribeItem
            // Subscribes to a workshop item. This can be used to force a download of any workshop item.
            // It is required that you check for the DownloadItemResult_t which will be called to indicate
            // if the file was downloaded or if it failed. This call doesn't trigger the normal DLC purchase
            // workflow, it's better to use RequestAppProofOfPurchaseKey if that int you're looking for.
            SteamUGC.SubscribeItem(publishedFileId);
        }

        public static void UnsubscribeMod(ulong publishedId)
        {
            var publishedFileId = new PublishedFileId_t(publishedId);
            // https://partner.steamgames.com/doc/api/ISteamUGC#UnsubscribeItem
            // Unsubscribe from an item. This will result in the content being deleted the next time the game restarts if the cache is over its limit.
            SteamUGC.UnsubscribeItem(publishedFileId);
        }

        /// <summary>
        /// 获取所有已订阅的创意工坊Mod信息
        /// </summary>
        public static IEnumerable<WorkshopSubscribedModInfo> GetSubscribedMods()
        {
            // The body only runs when the sequence is enumerated, so the subscription count is
            // read at the first MoveNext and not when the method is called.
            var itemsCount = SteamUGC.GetNumSubscribedItems();
            var itemIds = new PublishedFileId_t[itemsCount];
            SteamUGC.GetSubscribedItems(itemIds, itemsCount);
            foreach (var fileId in itemIds)
            {
                UInt64 sizeOnDisk;
                string folder;
                const int maxFolderLength = 1024;
                UInt32 timestamp;

                // The bool result is not looked at, and details is never set in this loop;
                // GetSubscribedModInfo is the variant that attaches details.
                SteamUGC.GetItemInstallInfo(fileId, out sizeOnDisk, out folder, maxFolderLength, out timestamp);

                yield return new WorkshopSubscribedModInfo
                {
                    folderPath = folder,
                    publishedId = fileId.m_PublishedFileId,
                };
            }
        }

        /// <summary>
        /// 获取已订阅Mod的安装信息（包括安装路径）
        /// </summary>
        /// <param name="publishedId">Mod的发布ID</param>
        /// <param name="details">Mod的详细信息</param>
        /// <returns>已订阅Mod的信息</returns>
        public static WorkshopSubscribedModInfo GetSubscribedModInfo(ulong publishedId, WorkshopModDetails details)
        {
            // Same install lookup as GetSubscribedMods but for one id, and it keeps the details
            // the caller passes in so the folder and the queried metadata travel together.
            string folder;
            UInt64 sizeOnDisk;
            const int maxFolderLength = 1024;
            UInt32 timestamp;
            SteamUGC.GetItemInstallInfo(new PublishedFileId_t(publishedId), out sizeOnDisk, out folder, maxFolderLength, out timestamp);

            return new WorkshopSubscribedModInfo
            {
                folderPath = folder,
                publishedId = publishedId,
                details = details,
            };
        }

        /// <summary>
        /// 打开浏览器查看法律协议
        /// </summary>
        /// <param name="publishedId"></param>
        public static void OpenWebWorkshopLegalAgreement(ulong publishedId)
        {
            // steam://url/CommunityFilePage/{id}
            SteamFriends.ActivateGameOverlayToWebPage($"steam://url/CommunityFilePage/{publishedId}");
        }

        /// <summary>
        /// Opens the workshop front page of the consumer app inside the overlay, while the two item
        /// methods open one item's community page by its published id.
        /// </summary>
        public static void OpenWebWorkshop()
        {
            // steam://url/SteamWorkshopPage/{id}
            SteamFriends.ActivateGameOverlayToWebPage($"steam://url/SteamWorkshopPage/{workshopConsumerAppId}");
        }

        public static void OpenWebWorkshopItem(ulong publishedId)
        {
            // steam://url/CommunityFilePage/{id}
            SteamFriends.ActivateGameOverlayToWebPage($"steam://url/CommunityFilePage/{publishedId}");
        }

        #region 创意工坊：查询

        /// <summary>
        /// Sends a one-id details query and passes only the first item of the result list to
        /// resultCallback.
        /// </summary>
        public static async Task QueryMod(ulong modId, Action<WorkshopModDetails> resultCallback, Action<string> onFailed = null)
        {
            await QueryMods(new WorkshopQueryModsDetailsArgs()
            {
                queryIds = new[] { modId },
                detailsCallback = r => resultCallback(r[0]),
                onFailed = onFailed,
            });
        }

        /// <summary>
        /// Thin adapter that puts the id array and callbacks into a WorkshopQueryModsDetailsArgs so
        /// the general QueryMods decides which kind of query to build.
        /// </summary>
        public static async Task QueryMods(ulong[] modIds, Action<List<WorkshopModDetails>> resultCallback, Action<string> onFailed = null)
        {
            await QueryMods(new WorkshopQueryModsDetailsArgs()
            {
                queryIds = modIds,
                detailsCallback = resultCallback,
                onFailed = onFailed,
            });
        }

        /// <summary>
        /// Turns the callback-style query into a returned list: a failed query and a null or empty
        /// id array both give an empty list instead of null.
        /// </summary>
        public static async Task<List<WorkshopModDetails>> QueryModsDetailsAsync(ulong[] modIds)
        {
            if (modIds.IsNullOrEmpty()) return new List<WorkshopModDetails>();

            List<WorkshopModDetails> details = null;
            await QueryMods(modIds,
                r => details = r,
                _ => details = new List<WorkshopModDetails>());

            // Falls back to an empty list when neither callback ran and details is still null.
            return details ?? new List<WorkshopModDetails>();
        }

        /// <summary>
        /// Pages through the user's subscribed items, queries their details a second time by id,
        /// and reports one WorkshopSubscribedModInfo per item with its install folder.
        /// </summary>
        public static async Task QuerySubscribedMods(Action<List<WorkshopSubscribedModInfo>> resultCallback, Action<string> onFailed = null)
        {
            // The detail callback starts an async lambda that cannot be awaited through the
            // callback itself, so its task is stored here and awaited after the first page query
            // returns.
            Task pending = null;
            await QueryMods(new WorkshopQueryModsDetailsArgs()
            {
                listType = WorkshopQueryModsDetailsArgs.ListType.Subscribed,
                detailsCallback = list => pending = ((Func<List<WorkshopModDetails>, Task>)(async mods =>
                {
                    // Steam returns subscribed items one page at a time. With a page size of 50, a
                    // first page of 50 items means page 2 is fetched; if page 2 adds 20 the count
                    // is 70, which is not 100, so the loop ends. A first page with fewer items
                    // than a full page stops at once.
                    var baseMods = mods ?? new List<WorkshopModDetails>();
                    // 订阅列表按页返回，每页最多 kNumUGCResultsPerPage 个：满页时取下一页
                    for (uint page = 2; baseMods.Count == (page - 1) * Constants.kNumUGCResultsPerPage; page++)
                    {
                        var failed = false;
                        await QueryMods(new WorkshopQueryModsDetailsArgs()
                        {
                            listType = WorkshopQueryModsDetailsArgs.ListType.Subscribed,
                            pageNumber = page,
                            detailsCallback = baseMods.AddRange,
                            onFailed = error =>
                            {
                                failed = true;
                                onFailed?.Invoke(error);
                            },
                        });
                        // A failed later page has already reported through onFailed, so
                        // resultCallback is not called and nothing partial is returned.
                        if (failed) return;
                    }
                    // Ids of zero and repeated ids are removed before the second query, so each
                    // item is asked for at most once.
                    var queryIds = baseMods
                        .Select(x => x.publishedId)
                        .Where(x => x != 0)
                        .Distinct()
                        .ToArray();

                    if (queryIds.Length == 0)
                    {
                        resultCallback(new List<WorkshopSubscribedModInfo>());
                        return;
                    }

                    // 优先使用带 children 的详情结果，避免 subscribed 基础结果中无法获取依赖关系。
                    var enrichedDetails = await QueryModsDetailsAsync(queryIds);
                    // The second query goes by id, which is the query whose results
                    // QueryModsDetailsAsync returns, so the map holds those results keyed by
                    // published id.
                    var enrichedMap = enrichedDetails.ToDictionary(x => x.publishedId, x => x);

                    // Keeps the order of the subscribed list and swaps in the by-id result where
                    // one exists; items missing from it keep their first-page data.
                    var mergedDetails = baseMods
                        .Select(x => enrichedMap.TryGetValue(x.publishedId, out var enriched) ? enriched : x)
                        .ToList();

                    var infos = mergedDetails
                        .Select(details => GetSubscribedModInfo(details.publishedId, details))
                        .ToList();

                    resultCallback(infos);
                }))(list),
                onFailed = onFailed,
            });
            // pending is only set when the first page query succeeded, so on failure nothing is
            // awaited here and only onFailed has run.
            if (pending != null) await pending;
        }

        /// <summary>
        /// Builds one of three query kinds: a details query when queryIds is set, a subscribed-list
        /// query for the current user, or an all-items query with optional tags. Then it adds
        /// options, waits for the call result and routes it to countCallback, detailsCallback or
        /// onFailed. Note that it writes back into args, setting pageNumber and tags.
        /// </summary>
        public static async Task QueryMods(WorkshopQueryModsDetailsArgs args)
        {
            // https://partner.steamgames.com/doc/api/ISteamUGC#SendQueryUGCRequest
            if (args.pageNumber == 0) args.pageNumber = 1;
            // Page numbers start at 1 for Steam's paged queries, so a zero page is bumped to the
            // first page.
            if (args.tags == null) args.tags = new List<string>();

            var queryHandle = new UGCQueryHandle_t();

            // queryIds wins over listType, so a caller that sets both gets a details query and the
            // list type and page are not used for it.
            if (args.queryIds != null)
            {
                queryHandle = SteamUGC.CreateQueryUGCDetailsRequest(
                    args.queryIds.Select(x => new PublishedFileId_t(x)).ToArray(),
                    (uint)args.queryIds.Length);
            }
            else if (args.listType == WorkshopQueryModsDetailsArgs.ListType.Subscribed)
            {
                // Sorts by newest subscription first; pageNumber picks which page of that ordering
                // comes back.
                queryHandle = SteamUGC.CreateQueryUserUGCRequest(
                    SteamUser.GetSteamID().GetAccountID(),
                    EUserUGCList.k_EUserUGCList_Subscribed,
                    EUGCMatchingUGCType.k_EUGCMatchingUGCType_All,
                    EUserUGCListSortOrder.k_EUserUGCListSortOrder_SubscriptionDateDesc,
                    workshopCreatorAppId,
                    workshopConsumerAppId,
                    args.pageNumber);
            }
            else
            {
                // Null entries are dropped before tags are handed to Steam; if none remain the
                // query matches any tag.
                args.tags.RemoveAll(x => x == null);

                queryHandle = SteamUGC.CreateQueryAllUGCRequest(
                    (EUGCQuery)args.queryType, EUGCMatchingUGCType.k_EUGCMatchingUGCType_All,
                    workshopCreatorAppId,
                    workshopConsumerAppId,
                    args.pageNumber);

                if (args.tags.IsNullOrEmpty())
                {
                    SteamUGC.SetMatchAnyTag(queryHandle, true);
                }
                else
                {
                    // Each tag is added as required, so an item has to carry all the given tags to
                    // match.
                    args.tags.Foreach(x => SteamUGC.AddRequiredTag(queryHandle, x));
                }
            }

            SteamUGC.SetReturnLongDescription(queryHandle, args.returnLongDescription);
            // Children are always requested so that GetQueryModsResult can fill the children
            // arrays that the dependency walks rely on.
            SteamUGC.SetReturnChildren(queryHandle, true);
            if (!string.IsNullOrWhiteSpace(args.searchText))
            {
                SteamUGC.SetSearchText(queryHandle, args.searchText);
            }

            // A countCallback turns the query into a count-only one: Steam returns just the total,
            // and detailsCallback is not called.
            var total = args.countCallback != null;
            if (total)
            {
                SteamUGC.SetReturnTotalOnly(queryHandle, true);
            }

            // SendQuery awaits the SteamUGCQueryCompleted_t call result for this handle.
            SteamUGCQueryCompleted_t result = await queryHandle.SendQuery<SteamUGCQueryCompleted_t>();
            if (result.m_eResult != EResult.k_EResultOK)
            {
                // The error passed to onFailed is the localized text of the EResult, not the enum
                // value.
                args.onFailed?.Invoke(result.m_eResult.Localize());
                return;
            }

            if (total)
            {
                args.countCallback?.Invoke(result.m_unTotalMatchingResults);
            }
            else
            {
                // m_unNumResultsReturned is the number of items on this page, so
                // GetQueryModsResult reads indices 0 up to that count minus one.
                var mods = GetQueryModsResult(result.m_unNumResultsReturned, queryHandle).ToList();
                args.detailsCallback?.Invoke(mods);
            }

            SteamUGC.ReleaseQueryUGCRequest(queryHandle);
        }
        #endregion

        /// <summary>
        /// Applies the fields that are set in args to an existing item and submits the update,
        /// reporting progress while it runs. Throws ArgumentNullException when folderPath is null;
        /// a null name, description or tag list leaves the value on Steam unchanged.
        /// </summary>
        private static async Task UpdateMod(WorkshopUploadModArgs args)
        {
            if (args.folderPath == null) throw new ArgumentNullException(nameof(args.folderPath));

            var updateHandle = SteamUGC.StartItemUpdate(workshopConsumerAppId, new PublishedFileId_t(args.publishedId));

            // Set contents of workshop item
            // The Content folder of the mod you want to upload (the whole folder
            // content, so including all subfolders).
            // 
            // Steam will upload this to the Workshop along a copy of your preview
            // file for the workshop item and you will have a Workshop item BBcode link
            // to insert this workshop item generated as well
            // 
            // If you don't include a preview.png a default image will be assigned and
            // you'll receive an E_FileNotFound_t Result through SteamAPI as a
            // SubmitItemResult_t Callback_t.
            SteamUGC.SetItemContent(updateHandle, args.folderPath);

            // Set item title
            if (args.name != null)
            {
                // Title, description and tags are only sent when given, so an update that only
                // carries new content keeps the existing text.
                SteamUGC.SetItemTitle(updateHandle, args.name);
            }

            // Set item description
            if (args.description != null)
            {
                SteamUGC.SetItemDescription(updateHandle, args.description);
            }

            // Set item tags
            if (args.publishedTags != null)
            {
                SteamUGC.SetItemTags(updateHandle, args.publishedTags);
            }

            // Set preview image
            if (System.IO.File.Exists(args.iconFilePath))
            {
                // File.Exists gives false for a missing or null path, so the preview is only
                // replaced when a real file is there.
                SteamUGC.SetItemPreview(updateHandle, args.iconFilePath);
            }

            // Set visibility of workshop item
            SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);

            // Upload local mod'folder to server

            float lastProgress = 0;

            // Creates a call result.
            // call result can be directly “awaited”, while Steam await help us wait here without stopping the program executing
            SubmitItemUpdateResult_t result = await AgsSteamUtil.CreateCallResultAndWait<SubmitItemUpdateResult_t>(
                SteamUGC.SubmitItemUpdate(updateHandle, args.changeNote),
                () =>
                {
                    // Gets the current status of the update item.
                    EItemUpdateStatus status = SteamUGC.GetItemUpdateProgress(updateHandle, out ulong progress, out ulong total);
                    // Progress is uploaded bytes over total bytes, from 0 to 1; a total of 0 gives
                    // 0 so there is no division by zero. For example 25 of 100 gives 0.25.
                    float progressF = total == 0 ? 0 : progress.Ulong2Float() / total.Ulong2Float();
                    args.progressCallback?.Invoke(status.Localize(), progressF);
                    // Returns whether the value moved since the last call, storing the new value
                    // so the next call compares against it.
                    bool changed = progressF != lastProgress;
                    lastProgress = progressF;
                    return changed;
                }
            );

            // Stored before onSucceed or onFailed runs, so either callback can read the flag and
            // prompt the user, for example through OpenWebWorkshopLegalAgreement.
            args.userNeedsToAcceptWorkshopLegalAgreement = result.m_bUserNeedsToAcceptWorkshopLegalAgreement;
            if (result.m_eResult == EResult.k_EResultOK)
            {
                args.onSucceed?.Invoke();
            }
            else
            {
                args.onFailed?.Invoke(result.m_eResult.Localize());
            }
        }

        /// <summary>
        /// Chooses between update and create by the published id: any id other than the invalid one
        /// goes straight to UpdateMod.
        /// </summary>
        public static async Task UploadMod(WorkshopUploadModArgs args)
        {
            if (args.publishedId != PublishedFileId_t.Invalid.m_PublishedFileId)
            {
                // Uploaded, just update
                await UpdateMod(args);
                return;
            }

            // Creates a call result.
            // call result can be directly “awaited”, while Steam await help us wait here without stopping the program executing
            CreateItemResult_t itemResult = await AgsSteamUtil.CreateCallResultAndWait<CreateItemResult_t>(SteamUGC.CreateItem(workshopConsumerAppId, EWorkshopFileType.k_EWorkshopFileTypeFirst));
            // A failed creation reports through onFailed and stops; no update is attempted and
            // args.publishedId stays invalid.
            if (itemResult.m_eResult != EResult.k_EResultOK)
            {
                args.onFailed?.Invoke(itemResult.m_eResult.Localize());
                return;
            }

            args.userNeedsToAcceptWorkshopLegalAgreement = itemResult.m_bUserNeedsToAcceptWorkshopLegalAgreement;
            // The new id is written into args before onCreateMod and UpdateMod run, so the
            // callback can store it and the update targets the item just created.
            args.publishedId = itemResult.m_nPublishedFileId.m_PublishedFileId;
            args.onCreateMod?.Invoke();
            await UpdateMod(args);
        }

        /// <summary>
        /// Casts an up vote for the current user; true only when Steam returns k_EResultOK.
        /// </summary>
        public static async Task<bool> VoteUpModAsync(ulong publishedId)
        {
            var result = await AgsSteamUtil.CreateCallResultAndWait<SetUserItemVoteResult_t>(
                SteamUGC.SetUserItemVote(new PublishedFileId_t(publishedId), true));
            return result.m_eResult == EResult.k_EResultOK;
        }

        /// <summary>
        /// Bridges QueryMod's callbacks into a task that yields the item's child ids; a failed
        /// query or an item without children gives an empty array, so the dependency walk treats it
        /// as a leaf.
        /// </summary>
        private static async Task<ulong[]> QueryModChildrenAsync(ulong publishedId)
        {
            var tcs = new TaskCompletionSource<ulong[]>();
            await QueryMod(publishedId,
                details => tcs.TrySetResult(details.children ?? Array.Empty<ulong>()),
                _ => tcs.TrySetResult(Array.Empty<ulong>()));

            return await tcs.Task;
        }

        /// <summary>
        /// Breadth-first walk down the children lists from the root, with one awaited Steam query
        /// per dequeued id. The result holds the root itself, skips zero ids, and the HashSet stops
        /// cycles and shared children from being visited twice.
        /// </summary>
        private static async Task<ulong[]> CollectDependencyIdsAsync(ulong rootPublishedId, int maxCount = 128)
        {
            var result = new HashSet<ulong>();
            var queue = new Queue<ulong>();

            result.Add(rootPublishedId);
            queue.Enqueue(rootPublishedId);

            // Stops when no ids are left or the cap is reached. With maxCount 2 and root A with
            // child B: adding B makes the count 2, the loop breaks before B is queued, and the
            // result is A and B.
            while (queue.Count > 0 && result.Count < maxCount)
            {
                var currentId = queue.Dequeue();
                var children = await QueryModChildrenAsync(currentId);
                foreach (var childId in children)
                {
                    if (childId == 0)
                    {
                        continue;
                    }

                    if (!result.Add(childId))
                    {
                        continue;
                    }

                    if (result.Count >= maxCount)
                    {
                        break;
                    }

                    queue.Enqueue(childId);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// 查询“已订阅且直接或间接依赖了 targetPublishedId”的 Mod 列表。
        /// </summary>
        public static async Task<ulong[]> QuerySubscribedDependentsAsync(ulong targetPublishedId, int maxCount = 128)
        {
            // Starts from Steam's local subscription list, so only mods the user is subscribed to
            // can show up as dependents.
            var subscribedIds = GetSubscribedMods()
                .Select(x => x.publishedId)
                .Where(x => x != 0)
                .Distinct()
                .ToArray();
            if (subscribedIds.IsNullOrEmpty())
            {
                return Array.Empty<ulong>();
            }

            var details = await QueryModsDetailsAsync(subscribedIds);
            // BuildReverseDependencyMap is given the details and the subscribed ids; its map is
            // read by CollectDependentsBfs with keys as depended-on ids and values as their direct
            // dependents.
            var reverseMap = BuildReverseDependencyMap(details, subscribedIds);
            var dependentIds = CollectDependentsBfs(targetPublishedId, reverseMap, maxCount);
            return dependentIds.ToArray();
        }

        /// <summary>
        /// 查询“已订阅且直接或间接依赖了 targetPublishedId”的 Mod 详情列表。
        /// </summary>
        public static async Task<List<WorkshopModDetails>> QuerySubscribedDependentsDetailsAsync(ulong targetPublishedId, int maxCount = 128)
        {
            // Resolves the ids first and then fetches their details in one query, skipping that
            // query when nobody depends on the target.
            var dependentIds = await QuerySubscribedDependentsAsync(targetPublishedId, maxCount);
            if (dependentIds.IsNullOrEmpty())
            {
                return new List<WorkshopModDetails>();
            }

            return await QueryModsDetailsAsync(dependentIds);
        }

        /// <summary>
        /// 查询某个 Mod 在订阅时需要覆盖的 Mod 列表。
        /// 返回值为其依赖树中的所有子 Mod（不含目标 Mod 自身）。
        /// </summary>
        public static async Task<ulong[]> QueryDependencyIdsForSubscribeAsync(ulong publishedId, int maxCount = 128)
        {
            // The walk always includes the root, so it is filtered out here to leave only the
            // items the root needs, directly or indirectly.
            var dependencies = await CollectDependencyIdsAsync(publishedId, maxCount);
            return dependencies
                .Where(x => x != publishedId)
                .ToArray();
        }

        /// <summary>
        /// 查询某个 Mod 在订阅时需要覆盖的 Mod 详情列表。
        /// </summary>
        public static async Task<List<WorkshopModDetails>> QueryDependencyDetailsForSubscribeAsync(ulong publishedId, int maxCount = 128)
        {
            var dependencyIds = await QueryDependencyIdsForSubscribeAsync(publishedId, maxCount);
            if (dependencyIds.IsNullOrEmpty())
            {
                return new List<WorkshopModDetails>();
            }

            return await QueryModsDetailsAsync(dependencyIds);
        }

        /// <summary>
        /// 设置订阅状态。
        /// shouldSubscribe=true: 目标 Mod 及子 Mod 订阅+下载
        /// shouldSubscribe=false: 仅目标 Mod 取消订阅（历史业务语义）
        /// </summary>
        public static async Task SetSubscribedAsync(ulong publishedId, bool shouldSubscribe, int timeoutMs = 8000)
        {
            // On subscribe the target set is the mod plus its whole dependency tree; on
            // unsubscribe it is only the mod itself.
            ulong[] targetIds;
            if (shouldSubscribe)
            {
                targetIds = await CollectDependencyIdsAsync(publishedId);
                // All ids are subscribed before any download is started, and each download asks
                // for high priority.
                targetIds.Foreach(SubscribeMod);
                targetIds.Foreach(DownloadMod);
            }
            else
            {
                // Steam 取消订阅是非级联操作：父 Mod 取消后，子 Mod 仍保持订阅。
                targetIds = new[] { publishedId };
                UnsubscribeMod(publishedId);
            }

            // Polls every 50 ms, so 8000 ms gives 160 checks; a timeout under 50 ms still gives
            // one check. When time runs out the method just returns, without an error.
            var maxTicks = timeoutMs / 50;
            if (maxTicks < 1)
            {
                maxTicks = 1;
            }

            for (var i = 0; i < maxTicks; i++)
            {
                // Done only once every target id reports the wanted subscribed state.
                var allMatched = targetIds.All(id => IsSubscribed(id) == shouldSubscribe);
                if (allMatched)
                {
                    return;
                }

                await Task.Delay(50);
            }
        }

        /// <summary>
        /// 级联取消订阅：
        /// 1) 找出已订阅且依赖当前 Mod 的其他 Mod（依赖者）
        /// 2) 取消这些 Mod 的订阅
        /// 3) 同时取消当前 Mod 订阅
        /// 返回被取消订阅的 Mod 列表（含当前 Mod）。
        /// </summary>
        public static async Task<ulong[]> SetUnsubscribedCascadeAsync(ulong publishedId, int timeoutMs = 8000)
        {
            var dependentIds = await QuerySubscribedDependentsAsync(publishedId); // 依赖当前 Mod（被影响）
            // The dependents come from QuerySubscribedDependentsAsync with its default cap of 128;
            // the mod itself is added, and zero and repeated ids are dropped so each is
            // unsubscribed once.
            var targetIds = dependentIds.Append(publishedId)
                .Where(x => x != 0)
                .Distinct()
                .ToArray();

            targetIds.Foreach(UnsubscribeMod);

            var maxTicks = timeoutMs / 50;
            if (maxTicks < 1)
            {
                maxTicks = 1;
            }

            for (var i = 0; i < maxTicks; i++)
            {
                var allUnsubscribed = targetIds.All(id => !IsSubscribed(id));
                if (allUnsubscribed)
                {
                    break;
                }

                await Task.Delay(50);
            }

            return targetIds;
        }

        /// <summary>
        /// 按依赖关系对Mod进行拓扑排序
        /// </summary>
        /// <param name="modIds">待排序的ModId列表</param>
        /// <param name="dependencyMap">Mod依赖关系映射表（键=Mod，值=该Mod所依赖的Mod集合）</param>
        /// <returns>排序后的ModId列表</returns>
        public static List<string> SortModsByDependency(
            IEnumerable<string> modIds,
            IReadOnlyDictionary<string, System.Collections.Generic.HashSet<string>> dependencyMap)
        {
            if (modIds == null || dependencyMap == null)
            {
                return new List<string>();
            }

            // Repeated ids collapse in the HashSet, and ids rejected by IsNotNullOrEmpty are
            // dropped.
            var uniqueIds = modIds.Where(id => id.IsNotNullOrEmpty()).ToHashSet();
            if (uniqueIds.Count == 0)
            {
                return new List<string>();
            }

            // inDegree counts how many in-set dependencies an id still waits for; dependents is
            // the reverse edge list used to release ids once a dependency has been placed.
            var inDegree = uniqueIds.ToDictionary(x => x, _ => 0);
            var dependents = uniqueIds.ToDictionary(x => x, _ => new List<string>());

            foreach (var id in uniqueIds)
            {
                if (!dependencyMap.TryGetValue(id, out var requiredIds))
                {
                    continue;
                }

                // Dependencies outside the given set are ignored, so a mod whose only requirement
                // is absent from the set counts as ready at once.
                var usefulDependencies = requiredIds.Where(uniqueIds.Contains);
                foreach (var dependencyId in usefulDependencies)
                {
                    dependents[dependencyId].Add(id);
                    inDegree[id]++;
                }
            }

            // Ids with no in-set dependencies start the queue. Example: A depends on B and B
            // depends on nothing, so A starts at 1 and B at 0; B is output first, which drops A to
            // 0, and then A is output.
            var queue = new List<string>(inDegree.Where(x => x.Value == 0).Select(x => x.Key));
            var sortedIds = new List<string>(uniqueIds.Count);

            while (queue.Count > 0)
            {
                var current = queue[0];
                // Taking from the front keeps first-in first-out order among ready ids.
                queue.RemoveAt(0);
                sortedIds.Add(current);

                foreach (var nextId in dependents[current])
                {
                    inDegree[nextId]--;
                    if (inDegree[nextId] == 0)
                    {
                        queue.Add(nextId);
                    }
                }
            }

            // 异常兜底：保留未被排序的节点（通常是环依赖）
            if (sortedIds.Count < uniqueIds.Count)
            {
                // Ids that never reach zero, such as members of a cycle or an id listing itself,
                // are appended at the end in HashSet order so no input id goes missing.
                var remaining = uniqueIds.Where(x => !sortedIds.Contains(x));
                sortedIds.AddRange(remaining);
            }

            return sortedIds;
        }

        /// <summary>
        /// Reads each result on the query page into a WorkshopModDetails, adding the preview URL,
        /// subscriber and comment counts and child ids when Steam has them. An index for which
        /// GetQueryUGCResult fails is skipped, so the list can be shorter than count.
        /// </summary>
        public static List<WorkshopModDetails> GetQueryModsResult(uint count, UGCQueryHandle_t queryHandle)
        {
            List<WorkshopModDetails> mods = new List<WorkshopModDetails>();
            for (uint i = 0; i < count; i++)
            {
                if (SteamUGC.GetQueryUGCResult(queryHandle, i, out SteamUGCDetails_t details))
                {
                    // The Steam details struct is assigned straight to WorkshopModDetails; the
                    // fields set below are filled from separate per-item calls on the same handle
                    // and index.
                    WorkshopModDetails mod = details;
                    // Get preview image
                    if(SteamUGC.GetQueryUGCPreviewURL(queryHandle, i, out string url, 1024) && url.IsNotNullOrEmpty())
                    {
                        mod.previewUrl = url;
                    }
                    if (SteamUGC.GetQueryUGCStatistic(queryHandle, i, EItemStatistic.k_EItemStatistic_NumSubscriptions, out ulong subscribers))
                    {
                        mod.subscriptions = subscribers;
                    }
                    if (SteamUGC.GetQueryUGCStatistic(queryHandle, i, EItemStatistic.k_EItemStatistic_NumComments, out ulong comments))
                    {
                        mod.comments = comments;
                    }
                    // Children are only fetched when Steam reports some, so mod.children keeps
                    // whatever value the conversion gave it for items without children.
                    if (details.m_unNumChildren > 0)
                    {
                        var childIds = new PublishedFileId_t[details.m_unNumChildren];
                        if (SteamUGC.GetQueryUGCChildren(queryHandle, i, childIds, details.m_unNumChildren))
                        {
                            mod.children = childIds
                                .Select(x => x.m_PublishedFileId)
                                .ToArray();
                        }
                    }

                    mods.Add(mod);
                }
            }

            return mods;
        }

        /// <summary>
        /// Maps the upload stages to localized labels for the progress callback; any other value
        /// falls back to the enum name.
        /// </summary>
        public static string LocalizeItemUpdateStatus(this EItemUpdateStatus status)
        {
            switch (status)
            {
                case EItemUpdateStatus.k_EItemUpdateStatusPreparingConfig: return LocalizationUtil.Localize("Preparing config");
                case EItemUpdateStatus.k_EItemUpdateStatusPreparingContent: return LocalizationUtil.Localize("Preparing content");
                case EItemUpdateStatus.k_EItemUpdateStatusUploadingContent: return LocalizationUtil.Localize("Uploading content");
                case EItemUpdateStatus.k_EItemUpdateStatusUploadingPreviewFile: return LocalizationUtil.Localize("Uploading preview");
                case EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges: return LocalizationUtil.Localize("Committing changes");
                case EItemUpdateStatus.k_EItemUpdateStatusInvalid: return LocalizationUtil.Localize("Invalid");
                default: return status.ToString();
            }
        }

        /// <summary>
        /// Localizes a few common results; any other EResult falls back to its enum name, so the
        /// caller still gets readable text.
        /// </summary>
        public static string LocalizeResult(this EResult ret)
        {
            switch (ret)
            {
                case EResult.k_EResultOK: return LocalizationUtil.Localize("Success");
                case EResult.k_EResultFail: return LocalizationUtil.Localize("Failed");
                case EResult.k_EResultInvalidParam: return LocalizationUtil.Localize("Invalid parameter");
                case EResult.k_EResultAccessDenied: return LocalizationUtil.Localize("Access denied");
                case EResult.k_EResultFileNotFound: return LocalizationUtil.Localize("File not found");
                default: return ret.ToString();
            }
        }

        /// <summary>
        /// 广度优先搜索收集依赖ID。
        /// getChildren 由调用方提供，这是一个类似于回调设计。
        /// </summary>
        public static HashSet<ulong> CollectDependencyIdsBfs(ulong startId, Func<ulong, ulong[]> getChildren, int maxCount = 128)
        {
            var result = new HashSet<ulong>();
            var queue = new Queue<ulong>();

            result.Add(startId);
            queue.Enqueue(startId);

            while (queue.Count > 0 && result.Count < maxCount)
            {
                var currentId = queue.Dequeue();
                var children = getChildren(currentId);

                foreach (var childId in children)
                {
                    if (childId == 0)
                    {
                        continue;
                    }

                    if (!result.Add(childId))
                    {
                        continue;
                    }

                    if (result.Count >= maxCount)
                    {
                        break;
                    }

                    queue.Enqueue(childId);
                }
            }

            return result;
        }

        /// <summary>
        /// 基于反向依赖图执行 BFS，收集直接/间接依赖当前 Mod 的 Mod 列表。
        /// targetId: 被依赖的 Mod
        /// reverseMap: 依赖 key => 与它直接关联的 Mods
        /// </summary>
        public static HashSet<ulong> CollectDependentsBfs(ulong targetId, Dictionary<ulong, List<ulong>> reverseMap, int maxCount = 128)
        {
            var result = new HashSet<ulong>();
            var queue = new Queue<ulong>();

            queue.Enqueue(targetId);

            while (queue.Count > 0 && result.Count < maxCount)
            {
                var currentId = queue.Dequeue();
                if (!reverseMap.TryGetValue(currentId, out var edges))
                {
                    continue;
                }

                foreach (var dependentId in edges)
                {
                    if (!result.Add(dependentId))
                    {
                        continue;
                    }

                    // When the cap is reached the id that hit it stays in the result but is not
                    // queued, so its own dependents are not explored.
                    if (result.Count >= maxCount)
                    {
                        break;
                    }

                    queue.Enqueue(dependentId);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the query and waits for the call result of type T; QueryMods uses it with
        /// SteamUGCQueryCompleted_t.
        /// </summary>
        public static async Task<T> SendQuery<T>(this UGCQueryHandle_t query) => await AgsSteamUtil.CreateCallResultAndWait<T>(SteamUGC.SendQueryUGCRequest(query));

        /// <summary>
        /// Short aliases for the two localizers, used as status.Localize() and result.Localize() in
        /// the progress and failure callbacks.
        /// </summary>
        public static string Localize(this EItemUpdateStatus status) => LocalizeItemUpdateStatus(status);
        public static string Localize(this EResult ret) => LocalizeResult(ret);
    }
}
