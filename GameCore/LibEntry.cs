/*
 * Abstract mod entry point whose hooks do nothing by default, so subclasses override only what
 * they need.
 */
namespace GameCore
{
    /// <summary>
    /// 模组入口
    /// </summary>
    public abstract class LibEntry
    {
        /// <summary>
        /// 模组信息
        /// </summary>
        public ModInfo modInfo { get; internal set; }

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }

        public virtual ConfigScript[] GetConfigScripts()
        {
            // The default returns null rather than an empty array when there are no config
            // scripts.
            return null;
        }
    }
}
