namespace GameCore
{
    /// <summary>
    /// A script that a LibEntry gives for a config id (field, item, npc, scenario command, ...).
    /// </summary>
    public class ConfigScript
    {
        public string id;

        public ConfigScript(string id)
        {
            this.id = id;
        }

        public override string ToString() => id;
    }
}
