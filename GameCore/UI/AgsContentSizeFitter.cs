using UnityEngine.UI;

namespace GameCore
{
    public class AgsContentSizeFitter : ContentSizeFitter
    {
    }
}
