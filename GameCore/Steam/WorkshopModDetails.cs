using System;
using Steamworks;

namespace GameCore
{
    /// <summary>
    /// Wrapper structure of workshop mod details
    /// </summary>
    public struct WorkshopModDetails
    {
        /// <summary>
        /// Raw Steam details. The properties below read from it on each access, so tags splits the
        /// comma list again every time. An empty tag string gives a one-element array holding an
        /// empty string.
        /// </summary>
        public SteamUGCDetails_t handle;

        /// <summary>
        /// Workshop item's published file ID (unique workshop id)
        /// </summary>
        public ulong publishedId => handle.m_nPublishedFileId.m_PublishedFileId;

        /// <summary>
        /// Workshop item publisher's title
        /// </summary>
        public string title => handle.m_rgchTitle;

        /// <summary>
        /// Workshop item publisher's description
        /// </summary>
        public string description => handle.m_rgchDescription;

        /// <summary>
        /// Workshop item tags
        /// </summary>
        public string[] tags => handle.m_rgchTags.Split(',');

        /// <summary>
        /// Number of votes up
        /// </summary>
        public uint votesUp => handle.m_unVotesUp;

        /// <summary>
        /// Number of votes down
        /// </summary>
        public uint votesDown => handle.m_unVotesDown;

        /// <summary>
        /// Workshop item popularity score
        /// </summary>
        public float score => handle.m_flScore;

        /// <summary>
        /// Timestamp of workshop item's creation
        /// </summary>
        public uint createdAt => handle.m_rtimeCreated;

        /// <summary>
        /// Timestamp of workshop item's last update
        /// </summary>
        public uint updatedAt => handle.m_rtimeUpdated;

        /// <summary>
        /// Number of subscriptions received in the last 90 days
        /// </summary>
        public ulong subscriptions;

        /// <summary>
        /// Number of comments on the workshop item
        /// </summary>
        public ulong comments;

        /// <summary>
        /// Workshop item's related children's (Dependencies) unique workshop ids (In GameCore, we call them dependencies)
        /// </summary>
        public ulong[] children;

        /// <summary>
        /// The preferred download URL of the item's preview image
        /// </summary>
        public string previewUrl;

        /// <summary>
        /// Only handle is set here. subscriptions, comments, children and previewUrl stay zero or
        /// null until the caller fills them in.
        /// </summary>
        public static implicit operator WorkshopModDetails(SteamUGCDetails_t handle)
        {
            return new WorkshopModDetails()
            {
                handle = handle
            };
        }
    }
}
