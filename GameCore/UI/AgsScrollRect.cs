using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// A ScrollRect that makes its viewport and content children when they are not set.
    /// </summary>
    public class AgsScrollRect : ScrollRect
    {
        void Awake()
        {
            if (!viewport) viewport = this.FindOrCreateChild<RectTransform>("viewport");
            if (!content) content = viewport.FindOrCreateChild<RectTransform>("content");
        }
    }
}
