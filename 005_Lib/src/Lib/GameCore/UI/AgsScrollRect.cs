using UnityEngine.UI;

namespace GameCore
{
    public class AgsScrollRect : ScrollRect
    {
    }
}
