/*
 * Kinds of argument a scenario command can take, from plain strings and numbers to IDs, commands
 * and number ranges.
 */
namespace GameCore
{
    public enum ScenarioCommandArgType
    {
        String,
        Number,
        ConfigId,
        Command,
        SectionId,
        AssetId,
        NumberRange,
    }
}
