/*
 * Arguments for a workshop mod-details query: a page number, tag and search-text filters, explicit
 * IDs, a list type and a sort type, and callbacks for a failure message, the returned details and
 * a uint count.
 */
using System;
using System.Collections.Generic;

namespace GameCore
{
    public struct WorkshopQueryModsDetailsArgs
    {
        public uint pageNumber;
        public List<string> tags;
        public ListType listType;
        public QueryType queryType;
        public bool returnLongDescription;
        public string searchText;
        public ulong[] queryIds;
        public Action<string> onFailed;
        public Action<List<WorkshopModDetails>> detailsCallback;
        public Action<uint> countCallback;

        /// <summary>
        /// All is 0, so a listType left unset queries all mods rather than subscribed ones.
        /// </summary>
        public enum ListType
        {
            All = 0,
            Subscribed = 1,
        }

        /// <summary>
        /// Values are set explicitly and do not follow declaration order; RankedByVote is 0, the
        /// value of a queryType left unset.
        /// </summary>
        public enum QueryType
        {
            RankedByTrend = 3,
            RankedByVote = 0,
            RankedByPublicationDate = 1,
            RankedBySubscriptions = 12,
        }
    }
}
