using System.Collections.Generic;
using System.Linq;
using Aseprite;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// Plays SpriteAnimation clips frame by frame on the SpriteRenderer (or the UI Image) of its object.
    /// </summary>
    public class SpriteAnimator : MonoBehaviour
    {
        public List<SpriteAnimation> animations = new List<SpriteAnimation>();

        /// <summary>
        /// The animator whose clips CopyAnimationsFromSource takes (a UI image showing a world model).
        /// </summary>
        public SpriteAnimator sourceAnimator;

        /// <summary>
        /// Start the playing (else the first) clip over whenever the object is enabled.
        /// </summary>
        public bool playbackOnEnable = true;

        public bool useUnscaledTime;

        public SpriteAnimation playingAnimation { get; private set; }

        public float normalizedTime
        {
            get => playingAnimation?.normalizedTime ?? 0;
            set
            {
                if (playingAnimation == null) return;
                playingAnimation.SetTime(value * playingAnimation.duration);
                ShowFrame();
            }
        }

        SpriteRenderer _spriteRenderer;
        Image _image;

        public SpriteAnimation GetAnimation(string name) => animations?.Find(x => x?.name == name);

        public bool HasAnimation(string name) => GetAnimation(name) != null;

        /// <summary>
        /// Goes on with the clip if it plays already, else plays it from its start.
        /// </summary>
        public void Play(string name)
        {
            if (playingAnimation != null && playingAnimation.name == name) return;
            Playback(name);
        }

        /// <summary>
        /// Plays the clip from its start; an unknown name leaves the playing clip on.
        /// </summary>
        public void Playback(string name) => Playback(GetAnimation(name));

        public void PlaybackByIndex(int index) => Playback(animations?.ElementAtOrDefault(index));

        void Playback(SpriteAnimation animation)
        {
            if (animation == null) return;
            playingAnimation = animation;
            animation.Reset();
            animation.SetTime(0);
            ShowFrame();
        }

        /// <summary>
        /// Takes copies of the source animator's clips, so that each plays on its own time.
        /// </summary>
        public void CopyAnimationsFromSource()
        {
            playingAnimation = null;
            animations = sourceAnimator ? sourceAnimator.animations?.Select(x => x?.Clone()).ToList() : new List<SpriteAnimation>();
        }

        /// <summary>
        /// One clip per tag of the Aseprite file (one clip of all frames when it has no tag), a sprite per frame.
        /// </summary>
        public void LoadAse(byte[] bytes, LoadAseSettings settings)
        {
            var file = ASEParser.Parse(bytes);
            var sprites = AtlasGenerator.GenerateFrameSprites(file, settings);
            var frames = file.frames.Select((x, i) => new SpriteAnimationFrame { sprite = sprites[i], duration = x.duration / 1000f }).ToList();
            SpriteAnimation CreateAnimation(string name, IList<SpriteAnimationFrame> animFrames)
            {
                var anim = new SpriteAnimation();
                anim.name = name ?? anim.name;
                anim.SetFrames(animFrames);
                return anim;
            }
            animations = file.tags.Count == 0
                ? new List<SpriteAnimation> { CreateAnimation(null, frames) }
                : file.tags.Select(t => CreateAnimation(t.name, frames.Skip(t.from).Take(t.to - t.from + 1).ToList())).ToList();
            if (!GetComponent<SpriteRenderer>() && !GetComponent<Image>()) gameObject.AddComponent<SpriteRenderer>();
            playingAnimation = null;
            PlaybackByIndex(0);
        }

        void OnEnable()
        {
            if (playbackOnEnable) Playback(playingAnimation ?? animations?.FirstOrDefault());
        }

        void Update()
        {
            if (playingAnimation == null) return;
            playingAnimation.Update(useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            ShowFrame();
        }

        void ShowFrame()
        {
            var sprite = playingAnimation?.currentFrameSprite;
            if (sprite == null) return;
            if (this.GetComponent(ref _spriteRenderer)) _spriteRenderer.sprite = sprite;
            else if (this.GetComponent(ref _image)) _image.sprite = sprite;
        }
    }
}
