using System.Collections.Generic;
using Aseprite;
using UnityEngine;

namespace GameCore
{
    public class SpriteAnimator : MonoBehaviour
    {
        public List<SpriteAnimation> animations = new List<SpriteAnimation>();

        public SpriteAnimator sourceAnimator;

        public bool playbackOnEnable = true;

        public bool useUnscaledTime;

        public SpriteAnimation playingAnimation { get; private set; }

        public float normalizedTime { get; set; }

        public SpriteAnimation GetAnimation(string name) => null;

        public bool HasAnimation(string name) => false;

        public void Play(string name) { }

        public void Playback(string name) { }

        public void PlaybackByIndex(int index) { }

        public void CopyAnimationsFromSource() { }

        public void LoadAse(byte[] bytes, LoadAseSettings settings) { }
    }
}
