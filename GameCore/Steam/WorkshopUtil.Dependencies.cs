using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    public static partial class WorkshopUtil
    {
        /// <summary>
        /// Reverse dependency map over the subscribed mods: mod => the subscribed mods that list it as a child (dependency).
        /// </summary>
        private static Dictionary<ulong, List<ulong>> BuildReverseDependencyMap(IEnumerable<WorkshopModDetails> details, ulong[] subscribedIds)
        {
            var subscribed = subscribedIds.ToHashSet();
            var reverseMap = new Dictionary<ulong, List<ulong>>();
            foreach (var mod in details)
            {
                if (!subscribed.Contains(mod.publishedId))
                    continue;

                foreach (var childId in mod.children ?? Array.Empty<ulong>())
                {
                    if (childId == 0 || childId == mod.publishedId)
                        continue;
                    if (!reverseMap.TryGetValue(childId, out var dependents))
                        reverseMap[childId] = dependents = new List<ulong>();
                    if (!dependents.Contains(mod.publishedId))
                        dependents.Add(mod.publishedId);
                }
            }

            return reverseMap;
        }
    }
}
