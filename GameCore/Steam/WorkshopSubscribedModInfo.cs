using Steamworks;

namespace GameCore
{
    /// <summary>
    /// Wrapper structure of workshop subscribed mod info
    /// </summary>
    public struct WorkshopSubscribedModInfo
    {
        /// <summary>
        /// Workshop item details, will be empty if it's subscribed but not downloaded
        /// </summary>
        public WorkshopModDetails details;

        /// <summary>
        /// Workshop item's published file ID (unique workshop id)
        /// </summary>
        public ulong publishedId;

        /// <summary>
        /// Workshop item's local storage path, will be string.Empty if it's subscribed but not downloaded
        /// </summary>
        public string folderPath;

        /// <summary>
        /// Workshop item's publisher title
        /// </summary>
        public string title => details.title;
        /// <summary>
        /// State is fetched from WorkshopUtil on every read, so each is* property makes its own
        /// query, and two checks in a row may see different states.
        /// </summary>
        private EItemState state => WorkshopUtil.GetItemState(publishedId);

        /// <summary>
        /// Is it download and installed
        /// </summary>
        public bool isInstalled => state.HasFlag(EItemState.k_EItemStateInstalled);

        /// <summary>
        /// Is it downloading
        /// </summary>
        public bool isDownloading => state.HasFlag(EItemState.k_EItemStateDownloading);

        /// <summary>
        /// Is it requesting download
        /// </summary>
        public bool isDownloadPending => state.HasFlag(EItemState.k_EItemStateDownloadPending);

        /// <summary>
        /// Is it subscribed
        /// </summary>
        public bool isSubscribed => state.HasFlag(EItemState.k_EItemStateSubscribed);

        /// <summary>
        /// Is it a legacy item
        /// </summary>
        public bool isLegacyItem => state.HasFlag(EItemState.k_EItemStateLegacyItem);

        /// <summary>
        /// Do you need to update it
        /// </summary>
        public bool isNeedsUpdate => state.HasFlag(EItemState.k_EItemStateNeedsUpdate);

        /// <summary>
        /// Retrieves the current downloading progress between 0 and 1.
        /// </summary>
        public float downloadProgress
        {
            get
            {
                SteamUGC.GetItemDownloadInfo(new PublishedFileId_t(publishedId), out var bytesDownloaded,
                    out var bytesTotal);
                // A zero total would make the division give NaN or infinity, so progress reads 0
                // instead. Example: 512 of 2048 bytes downloaded gives 0.25.
                if (bytesTotal != 0)
                {
                    return bytesDownloaded.Ulong2Float() / bytesTotal.Ulong2Float();
                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Download workshop item.
        /// </summary>
        public void Download()
        {
            // Only publishedId is used, so this works even when details is empty for an item that
            // is subscribed but not downloaded.
            WorkshopUtil.DownloadMod(publishedId);
        }
    }
}
