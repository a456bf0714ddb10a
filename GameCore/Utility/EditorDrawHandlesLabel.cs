/*
 * Component holding a text string; its OnDrawGizmos callback does nothing.
 */
using UnityEngine;

namespace GameCore {
public class EditorDrawHandlesLabel : MonoBehaviour {
	public string text;

	void OnDrawGizmos() {
	}
}
}//end namespace
