/*
 * Extends Unity's Animator with guarded parameter and state calls, and the legacy Animation
 * component with state queries and playback. Parameter names are hashed once through idLookup.
 * Each Animator's set of parameter hashes is cached in parameterIdLookup, and controllerLookup
 * records the controller that set was read from, so the set is rebuilt when the controller is
 * swapped. The SetXIfExists and PlayIfHasState paths act only after confirming that the parameter
 * or state exists, so unknown names are ignored instead of reaching the Animator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameCore {
public static class AnimatorExtension {

	/// <summary>
	/// Per-animator cache of parameter name hashes; an entry is used only while controllerLookup
	/// still holds the same controller reference.
	/// </summary>
	static Dictionary<Animator, HashSet<int>> parameterIdLookup = new Dictionary<Animator, HashSet<int>>();
	/// <summary>
	/// Name-to-hash cache shared by all animators; entries are never removed.
	/// </summary>
	static Dictionary<string, int> idLookup = new Dictionary<string, int>();
	static Dictionary<Animator, RuntimeAnimatorController> controllerLookup = new Dictionary<Animator, RuntimeAnimatorController>();

	private static void RemoveDestroyedAnimators() {
		// Unity's overloaded null check is true for destroyed animators, which finds stale keys;
		// both dictionaries are purged together, as they are filled together below.
		var dead = parameterIdLookup.Keys.Where(a => a == null).ToList();
		foreach (var a in dead) {
			parameterIdLookup.Remove(a);
			controllerLookup.Remove(a);
		}
	}

	static HashSet<int> GetParameterIDs(this Animator anim) {
		var controller = anim.runtimeAnimatorController;
		// A cache hit needs an entry and the same controller instance; assigning a new or override
		// controller changes the reference and forces a rebuild.
		if (parameterIdLookup.TryGetValue(anim, out var s) && controllerLookup.TryGetValue(anim, out var c) && ReferenceEquals(c, controller)) {
			return s;
		}
		// Purging runs only on a rebuild, so destroyed animators stay cached until some animator
		// misses the cache.
		RemoveDestroyedAnimators();
		s = new HashSet<int>(anim.parameters.Select(x => x.nameHash));
		parameterIdLookup[anim] = s;
		controllerLookup[anim] = controller;
		return s;
	}

	static int GetID(string name) {
		if (name == null) {
			// A null name maps to 0 instead of throwing, so the string overloads then look up hash
			// 0.
			return 0;
		}
		if (idLookup.TryGetValue(name, out var id)) {
			return id;
		}
		id = Animator.StringToHash(name);
		idLookup.Add(name, id);
		return id;
	}

	public static bool HasParameter(this Animator anim, string name) {
		return anim.HasParameter(GetID(name));
	}

	public static bool HasState(this Animator anim, string name) {
		if (anim == null || name == null) {
			return false;
		}
		for (int i = 0; i < anim.layerCount; i++) {
			if (anim.HasState(i, GetID(name))) {
				return true;
			}
		}
		return false;
	}
	public static void PlayIfHasState(this Animator anim, string name) {
		_PlayIfHasState(anim, name, 0);
	}

	public static void CrossFadeIfHasState(this Animator anim, string name, float normalizedTransitionDuration) {
		_PlayIfHasState(anim, name, normalizedTransitionDuration);
	}

	private static void _PlayIfHasState(this Animator anim, string name, float normalizedTransitionDuration) {
		int id = GetID(name);
		// Acts on the lowest-index layer that holds the state and stops there; a duration of zero
		// or less uses Play, while a positive one such as 0.25 cross-fades.
		for (int i = 0; i < anim.layerCount; i++) {
			if (anim.HasState(i, id)) {
				if (normalizedTransitionDuration > 0) {
					anim.CrossFade(id, normalizedTransitionDuration, i);
				} else {
					anim.Play(id, i);
				}
				break;
			}
		}
	}

	public static bool HasParameter(this Animator anim, int id) {
		if (anim == null) {
			return false;
		}
		// Reads the cached hash set, building it on first use or after a controller change.
		return anim.GetParameterIDs().Contains(id);
	}

	public static AnimationClip GetCilp(this Animator anim, string clipName) {
		if (anim == null || clipName == null || anim.runtimeAnimatorController == null) {
			return null;
		}
		// Matches the exact clip name across the controller's clips and returns the first hit.
		foreach (var clip in anim.runtimeAnimatorController.animationClips) {
			if (clip != null && clip.name == clipName) {
				return clip;
			}
		}
		return null;
	}

	public static float GetClipDuration(this Animator anim, string clipName) {
		var clip = anim.GetCilp(clipName);
		// A missing animator, controller or clip gives a duration of 0.
		if (!clip) {
			return 0;
		}
		return clip.length;
	}

	public static void SetFloatIfExists(this Animator anim, string name, float value) {
		int id = GetID(name);
		if (anim.HasParameter(id)) {
			anim.SetFloat(id, value);
		}
	}
	public static void SetBoolIfExists(this Animator anim, string name, bool value) {
		int id = GetID(name);
		if (anim.HasParameter(id)) {
			anim.SetBool(id, value);
		}
	}
	public static void SetTriggerIfExists(this Animator anim, string name) {
		int id = GetID(name);
		if (anim.HasParameter(id)) {
			anim.SetTrigger(id);
		}
	}
	public static void SetFloatIfExists(this Animator anim, int id, float value) {
		if (anim.HasParameter(id)) {
			anim.SetFloat(id, value);
		}
	}
	public static void SetBoolIfExists(this Animator anim, int id, bool value) {
		if (anim.HasParameter(id)) {
			anim.SetBool(id, value);
		}
	}
	public static void SetTriggerIfExists(this Animator anim, int id) {
		if (anim.HasParameter(id)) {
			anim.SetTrigger(id);
		}
	}

	public static bool IsStatePlaying(this Animator anim, string shortName) {
		// Only each layer's current state is tested, not the next state of a running transition.
		int c = anim.layerCount;
		for (int i = 0; i < c; i++) {
			if (anim.GetCurrentAnimatorStateInfo(i).IsName(shortName)) {
				return true;
			}
		}
		return false;
	}

	public static bool IsStatePlaying(this Animator anim, int shortNameHash) {
		int c = anim.layerCount;
		for (int i = 0; i < c; i++) {
			if (anim.GetCurrentAnimatorStateInfo(i).shortNameHash == shortNameHash) {
				return true;
			}
		}
		return false;
	}

	public static void SetOverrideClip(this Animator anim, string orginalClipName, AnimationClip clip) {
		if (!anim) {
			return;
		}
		var oc = anim.runtimeAnimatorController as AnimatorOverrideController;
		if (!oc) {
			return;
		}
		// Takes effect only when the controller is an AnimatorOverrideController, and assigns only
		// when the clip differs from the current override.
		if (oc[orginalClipName] != clip) {
			oc[orginalClipName] = clip;
		}
	}

	/// <summary>
	/// 取得目前正在撥放中的動畫
	/// </summary>
	public static IEnumerable<AnimationState> GetCurrentPlayingStates(this Animation anim) {
		// The legacy Animation component enumerates its AnimationStates; enabled ones are treated
		// as playing.
		foreach (AnimationState state in anim) {
			if (state.enabled) {
				yield return state;
			}
		}
	}
	/// <summary>
	/// 取得目前正在撥放中的第一個動畫
	/// </summary>
	public static AnimationState GetCurrentPlayingState(this Animation anim) {
		foreach (AnimationState state in anim) {
			if (state.enabled) {
				return state;
			}
		}
		return null;
	}

	/// <summary>
	/// 取得所有動畫
	/// </summary>
	public static IEnumerable<AnimationState> GetStates(this Animation anim) {
		foreach (AnimationState state in anim) {
			yield return state;
		}
	}

	public static void Playback(this Animation anim, string animId) {
		if (anim.GetClip(animId) == null) {
			return;
		}
		// StopAll halts the other states, then time is reset to 0 so a state that is already
		// playing restarts from its beginning.
		anim.Play(animId, PlayMode.StopAll);
		anim[animId].time = 0;
	}
}
}//end namespace
