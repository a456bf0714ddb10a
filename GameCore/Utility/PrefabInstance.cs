/*
 * Builds a copy of a prefab from this placeholder and copies the placeholder's MonoBehaviour data
 * onto it by JSON. In the editor the copy is a stretched, unsaved, uneditable child, rebuilt on
 * Awake or when the prefab field changes; when playing in the active scene it takes the
 * placeholder's place, layout, sibling index and name, and the placeholder is destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore
{
	[ExecuteAlways]
	public class PrefabInstance : MonoBehaviour
	{
		public Transform prefab = default;
		[SerializeField]
		public Transform instance = default;

		private Transform lastPrefab = default;

		void Awake()
		{
			Refresh();
		}

		void OnDrawGizmos()
		{
			// lastPrefab is not serialized, so it starts null and the first gizmo draw rebuilds as
			// well.
			if (lastPrefab != prefab)
			{
				Refresh();
				lastPrefab = prefab;
			}
		}

		[ContextMenu(nameof(Refresh))]
		public void Refresh()
		{
			Refresh(null);
		}
		private void Refresh(bool? _isRuntime)
		{
			if (prefab == null) return; 
			if (instance != null)
			{
				instance.DestroyImmediateGameObject();
			}

			// Null means decide here: runtime only when playing and this object's scene has the
			// active scene's build index.
			bool isRuntime = _isRuntime == null ? this.gameObject.scene.buildIndex == SceneManager.GetActiveScene().buildIndex && Application.isPlaying : _isRuntime.Value;
			var components = this.gameObject.GetComponents<Component>();
			instance = Clone(prefab, isRuntime ? this.transform.parent : this.transform);

			foreach (var c in components)
			{
				if (c is RectTransform t1)
				{
					if (instance is RectTransform t2)
					{
						if (isRuntime)
						{
							t2.anchorMin = t1.anchorMin;
							t2.anchorMax = t1.anchorMax;
							t2.pivot = t1.pivot;
							t2.anchoredPosition3D = t1.anchoredPosition3D;
							t2.sizeDelta = t1.sizeDelta;
							continue;
						}
						else
						{
							t2.SetAnchorToStretchAll();
						}
						continue;
					}
				}
				if (c == null) continue;
				if (!(c is MonoBehaviour)) continue;
				if (c is PrefabInstance) continue;
				if (instance == null) continue;
				var c2 = instance.GetOrAddComponent(c.GetType());
				// Serializes the source component and overwrites the matching one on the copy, so
				// their serialized fields match.
				JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(c), c2);
			}

			if (isRuntime)
			{
				var siblingIndex = this.transform.GetSiblingIndex();
				instance.SetSiblingIndex(siblingIndex);
				instance.name = this.gameObject.name;
				DestroyImmediate(this.gameObject);
			}
			else
			{
				instance.GetComponentsInChildren<Transform>(true).Foreach(x =>
				{
					x.gameObject.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
				});
			}
		}

		private static T Clone<T>(T prefab, Transform parent) where T : Component
		{
			return Instantiate(prefab, parent);
		}
	}
}
