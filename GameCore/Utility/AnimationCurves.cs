/*
 * Shared ready-made easing curves from 0 to 1; each is a single static instance, so editing one
 * affects every user.
 */
using UnityEngine;

namespace GameCore {
public static class AnimationCurves {
    public static readonly AnimationCurve linear = AnimationCurve.Linear(0f, 0f, 1f, 1f); 
    public static readonly AnimationCurve easeInOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public static readonly AnimationCurve easeInOutPingPong = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f).SetWrapMode(WrapMode.PingPong);
    /// <summary>
    /// Holds at 0 until halfway, then climbs to 1 and arrives with slope 4.
    /// </summary>
    public static readonly AnimationCurve easeInCirc = new AnimationCurve() {
		keys = new Keyframe[] {
			new Keyframe(0f, 0f, 0f, 0f),
			new Keyframe(0.5f, 0f, 0f, 0f),
			new Keyframe(1f, 1f, 4f, 0f)
		}
	};
}
}//end namespace
