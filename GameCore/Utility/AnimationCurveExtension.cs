/*
 * Fluent setters that assign an AnimationCurve's pre, post or both wrap modes in place and return
 * the same curve, so calls can chain after construction.
 */
using UnityEngine;

namespace GameCore {
internal static class AnimationCurveExtension {
	public static AnimationCurve SetPostWrapMode(this AnimationCurve curve, WrapMode mode) {
		curve.postWrapMode = mode;
		return curve;
	}
	public static AnimationCurve SetPreWrapMode(this AnimationCurve curve, WrapMode mode) {
		curve.preWrapMode = mode;
		return curve;
	}
	public static AnimationCurve SetWrapMode(this AnimationCurve curve, WrapMode mode) {
		curve.postWrapMode = mode;
		curve.preWrapMode = mode;
		return curve;
	}
}
}//end namespace
