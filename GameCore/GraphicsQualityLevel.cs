/*
 * Three quality levels whose underlying values are High 0, Low 1 and Middle 2, so their numeric
 * order does not follow rank.
 */
namespace GameCore
{
    public enum GraphicsQualityLevel
    {
        High,
        Low,
        Middle,
    }
}
