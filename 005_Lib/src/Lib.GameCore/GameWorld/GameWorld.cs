namespace GameCore
{
    /// <summary>
    /// The world of the running game, as the field scripts reach it.
    /// </summary>
    public class GameWorld
    {
        public static readonly GameWorld main = new GameWorld();
    }
}
