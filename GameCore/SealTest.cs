using System;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// ExecuteAlways makes OnEnable and gizmo drawing run in the editor too, so the results show
    /// without entering play mode.
    /// </summary>
    [ExecuteAlways]
    public class SealTest : AgsBehaviour
    {
        [ShowMembersInInspector]
        public SealMapLibrary lib;

        public SealMap inventoryMap;
        public SealMapLibrary.PatternMatch[] matches;
        public Rect testRect;

        public Vector3 testOffset;

        private void OnEnable()
        {
            // Patterns are every seal asset named with the "seal_" prefix except seal_40, which is
            // loaded below as the map being searched, so it never matches itself.
            lib = new SealMapLibrary(Util.assetManager.Seal.GetAll().Where(x => x.name.StartsWith("seal_") && x.name != "seal_40"));
            inventoryMap = Util.assetManager.Seal.Get("seal_40", true);

            matches = lib.FindMatchPatterns(inventoryMap, null).ToArray();
        }

        private void OnDrawGizmos()
        {
            // Draws nothing until all three fields are set.
            if (lib == null)
                return;

            if (inventoryMap == null)
                return;

            if (matches == null)
                return;


            int gap = 14;
            lib.DrawGizmos(transform.position, gap);

            var checkerPos = transform.position + new Vector3(0, -gap);
            inventoryMap.DrawGizmos((Vector2)checkerPos);
            
            for (int i = 0; i < matches.Length; i++)
            {
                var match = matches[i];
                // Each match is drawn over the inventory map, shifted by its start coordinate;
                // with zero testOffset, startCoord (3, 2) lands at position + (3, -12).
                var offsetPos = transform.position + testOffset + new Vector3(0, -gap) + new Vector3(match.startCoord.x, match.startCoord.y);
                
                match.map.DrawGizmos((Vector2)offsetPos);
            }
        }

        private static void DrawLabel(Vector3 pos, string text)
        {
        }
    }
}
