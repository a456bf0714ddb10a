/*
 * Nudges a ScrollRect by a normalized offset when the Button on this GameObject is clicked, easing
 * toward a target fixed at click time over about 0.1 seconds of unscaled time, so it also runs
 * while Time.timeScale is zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

namespace GameCore
{
    public class OffsetScrollViewOnButtonClick : MonoBehaviour
    {
        public ScrollRect scrollRect = default;
        public float offset = 0.1f;
        public bool isVertical = default;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(async () =>
            {
                
                var destPos = scrollRect.normalizedPosition;
                if (isVertical)
                {
                    destPos.y += offset;
                }
                else
                {
                    destPos.x += offset;
                }
                var t = 0.1f;
                while(t > 0)
                {
                    t -= Time.unscaledDeltaTime;
                    // Each frame closes dt*8 of the remaining gap; at 60 fps about six steps of
                    // 0.13 cover roughly 57% of the offset.
                    scrollRect.normalizedPosition = Vector2.Lerp(scrollRect.normalizedPosition, destPos, Time.unscaledDeltaTime * 8);
                    await Task.Yield();
                }
            });
        }
    }
}
