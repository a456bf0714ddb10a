/*
 * Selects what a sprite material flicker changes: the emission color, the color, or the alpha
 * alone.
 */
namespace GameCore
{
    public enum SpriteMaterialFlickerMode
    {
        EmissionColor,
        Color,
        Alpha,
    }
}
