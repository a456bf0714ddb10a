using System.Collections.Generic;

namespace GameCore
{
    public interface IUpdate
    {
        void OnUpdate();
    }

    public interface IFixedUpdate
    {
        void OnFixedUpdate();
    }

    public class FastList<T> : List<T>
    {
    }
}
