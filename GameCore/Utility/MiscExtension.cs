/*
 * Picks a random float between a MinMaxRange's min and max using Unity's Random.Range.
 */
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine;

namespace GameCore {
public static class MinMaxRangeExtension {
	public static float GetRandom(this MinMaxRange range) {
		return Random.Range(range.min, range.max);
	}
}
}//end namespace
