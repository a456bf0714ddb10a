using GameCore;

namespace GameContent
{
    /// <summary>
    /// A string var bound to an argument of a field's generic list.
    /// </summary>
    public class StringVarbinding : Var<string>
    {
    }

    /// <summary>
    /// A number var bound to an argument of a field's generic list.
    /// </summary>
    public class NumberVarbinding : Var<double>
    {
    }
}
