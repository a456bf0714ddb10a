/*
 * Base for mod preload hooks; default Preload does nothing.
 */
using UnityEngine;

namespace GameCore
{
    public class PreloadLibEntry
    {
        public ModInfo modInfo { get; internal set; }

        public virtual void Preload()
        {
            // default nop
        }
    }
}
