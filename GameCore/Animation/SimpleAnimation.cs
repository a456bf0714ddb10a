/*
 * Builds legacy animation clips from serialized curve data and plays them through an Animation
 * component on the same GameObject. ExecuteAlways makes Awake run in the editor as well. Awake
 * calls Deserialize, which turns each AnimClipData into a cached clip and registers it by name.
 * The anim property reuses or adds the Animation component. Play starts a clip and then rewinds
 * it, and destroying this component also destroys that Animation component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore {
    [ExecuteAlways]
    public class SimpleAnimation : MonoBehaviour {
        private Animation m_anim;

        #region Sub Types

        [Serializable]
        public class AnimClipBindingData {
            public string path;
            public string propertyName;
            public string typeName;
            public AnimationCurve curve;

            /// <summary>
            /// typeName must be a full type name such as "UnityEngine.Transform", since it is
            /// looked up in the shared types table.
            /// </summary>
            public Type type => types.TryGetValue(typeName);
        }

        [Serializable]
        public class AnimClipData {
            public AnimationClip clip { get; set; }

            [Delayed]
            public string name = "Show";

            public List<AnimClipBindingData> bindings = new List<AnimClipBindingData>();

            public WrapMode wrapMode;

            /// <summary>
            /// Curves are applied only when the clip is first built. Later calls just refresh name
            /// and wrapMode, so edits to bindings after that have no effect on the cached clip.
            /// </summary>
            public AnimationClip GetOrLoadClip() {
                if (clip != null) {
                    clip.name = name;
                    clip.wrapMode = wrapMode;
                    return clip;
                }

                clip = new AnimationClip();

                // The legacy Animation component only plays clips marked legacy.
                clip.legacy = true;
                clip.ClearCurves();
                clip.name = name;
                clip.wrapMode = wrapMode;

                bindings?.ForEach(binding => { clip.SetCurve(binding.path, binding.type, binding.propertyName, binding.curve); });
                return clip;
            }
        }

        /// <summary>
        /// Maps each type in the assemblies loaded when this class initialises to its full name.
        /// DistinctBy keeps the first type seen for a repeated full name, so ToDictionary gets no
        /// duplicate keys.
        /// </summary>
        static Dictionary<string, Type> types = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(x => x.GetTypes())
            .DistinctBy(x => x.FullName)
            .ToDictionary(x => x.FullName, x => x);

        #endregion

        #region List

        [SerializeField]
        internal List<AnimClipData> clipDatas = new List<AnimClipData>();

        public AnimClipData clipData => clipDatas?.Elem(0);

        #endregion

        void Awake() {
            Deserialize();
        }

        /// <summary>
        /// Caches the component in m_anim and adds one only when none exists on the GameObject.
        /// </summary>
        Animation anim => m_anim ? m_anim : m_anim = gameObject.GetOrAddComponent<Animation>();

        public void Play() {
            if (anim.clip == null) {
                anim.clip = clipData.GetOrLoadClip();
            }

            // The clip plays first and is then rewound, so it restarts from time zero even if it
            // was already playing.
            anim?.Play();
            anim?.Rewind();
        }

        public void Play(string animName) {
            if (anim.clip == null) {
                anim.clip = clipData.GetOrLoadClip();
            }

            anim?.Play(animName);
            anim?.Rewind();
        }

        void OnEnable() {
        }

        void OnDestroy() {
            var anim = GetComponent<Animation>();
            if (anim) {
                DestroyImmediate(anim);
            }
        }

        internal void Serialize() {
        }

        internal void Deserialize() {
            anim.hideFlags = HideFlags.None;
            DeserializeRuntime();
        }

        /// <summary>
        /// Clips that already exist under the same name are not added again. The first non-null
        /// entry becomes the default clip, and Play(string) relies on that default.
        /// </summary>
        void DeserializeRuntime() {
            foreach (var data in clipDatas) {
                if (data == null) {
                    continue;
                }

                var clip = data.GetOrLoadClip();
                if (anim[clip.name] == null) {
                    anim.AddClip(clip, clip.name);
                }

                if (anim.clip == null) {
                    anim.clip = clip;
                }
            }
        }
    }
}
