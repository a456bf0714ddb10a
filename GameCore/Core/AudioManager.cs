using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Music on two sources (one fades in while the other fades out) and sounds on a pool of sources,
    /// at the volumes of the app's settings. Fades and the distortion transition run on unscaled time.
    /// </summary>
    public class AudioManager : Singleton<AudioManager>
    {
        const float distortionLevel = 0.5f;

        class MusicChannel
        {
            public AudioSource source;
            public AudioDistortionFilter filter;
            public float fade = 1;
            public float target = 1;
            public float speed = float.PositiveInfinity;
            public Action onFaded;

            public void Start(AudioClip clip, bool isLoop, float fade)
            {
                source.clip = clip;
                source.loop = isLoop;
                this.fade = fade;
                FadeTo(1, 0);
                if (clip != null) source.Play();
                else source.Stop();
            }

            public void FadeTo(float target, float duration, Action onFaded = null)
            {
                this.target = target;
                speed = duration > 0 ? Mathf.Abs(target - fade) / duration : float.PositiveInfinity;
                this.onFaded = onFaded;
            }

            public void Stop()
            {
                source.Stop();
                FadeTo(1, 0);
            }

            public void Update(float volume, float pitch, float distortion)
            {
                fade = Mathf.MoveTowards(fade, target, speed * Time.unscaledDeltaTime);
                source.volume = volume * fade;
                source.pitch = pitch;
                filter.distortionLevel = distortion;
                if (fade != target || onFaded == null) return;
                var action = onFaded;
                onFaded = null;
                action();
            }
        }

        MusicChannel music, fadingMusic;
        readonly List<AudioSource> soundSources = new();
        float distortion, distortionTarget, distortionSpeed = float.PositiveInfinity;

        public float pitch { get; set; } = 1;

        /// <summary>
        /// The source of the music that plays (or fades in).
        /// </summary>
        public AudioSource musicSource => music.source;

        static float musicVolume => Util.app?.settings?.musicVolume ?? 1;
        static float soundVolume => Util.app?.settings?.soundVolume ?? 1;

        void Awake()
        {
            music = CreateMusicChannel();
            fadingMusic = CreateMusicChannel();
        }

        MusicChannel CreateMusicChannel()
        {
            var source = this.CreateChild<AudioSource>("music");
            var filter = source.AddComponent<AudioDistortionFilter>();
            filter.distortionLevel = 0;
            return new MusicChannel { source = source, filter = filter };
        }

        void Update()
        {
            distortion = Mathf.MoveTowards(distortion, distortionTarget, distortionSpeed * Time.unscaledDeltaTime);
            music.Update(musicVolume, pitch, distortion);
            fadingMusic.Update(musicVolume, pitch, distortion);
        }

        bool IsPlayingMusic(AudioClip clip) => clip != null && music.source.clip == clip && music.source.isPlaying;

        /// <summary>
        /// Plays the clip from its start, stopping the music that played.
        /// </summary>
        public void PlaybackMusic(AudioClip clip, bool isLoop)
        {
            fadingMusic.Stop();
            music.Start(clip, isLoop, 1);
        }

        /// <summary>
        /// Goes on with the clip if it plays already, else plays it from its start.
        /// </summary>
        public void PlayMusic(AudioClip clip, bool isLoop)
        {
            if (IsPlayingMusic(clip))
                music.FadeTo(1, 0);
            else
                PlaybackMusic(clip, isLoop);
        }

        /// <summary>
        /// Fades the music that plays out and the clip in, both over duration.
        /// </summary>
        public void CrossFadeMusic(AudioClip clip, float duration, bool isLoop)
        {
            if (IsPlayingMusic(clip))
            {
                music.FadeTo(1, duration);
                return;
            }
            (music, fadingMusic) = (fadingMusic, music);
            var old = fadingMusic;
            old.FadeTo(0, duration, old.Stop);
            music.Start(clip, isLoop, 0);
            music.FadeTo(1, duration);
        }

        public void StopMusic()
        {
            music.Stop();
            fadingMusic.Stop();
        }

        public void PauseMusic()
        {
            fadingMusic.Stop();
            music.FadeTo(music.fade, 0);
            music.source.Pause();
        }

        public void PauseMusicWithFade(float duration)
        {
            fadingMusic.Stop();
            music.FadeTo(0, duration, music.source.Pause);
        }

        public void UnpauseMusic()
        {
            music.source.UnPause();
            music.fade = 1;
            music.FadeTo(1, 0);
        }

        public void PlaySound(AudioClip clip, Vector3? position = null) => PlaySound(clip, 1, position);

        public void PlaySoundWithRandomPitch(AudioClip clip, float pitch) => PlaySound(clip, pitch, null);

        void PlaySound(AudioClip clip, float soundPitch, Vector3? position)
        {
            if (clip == null) return;
            var source = soundSources.Find(x => x && !x.isPlaying);
            if (source == null)
            {
                source = this.CreateChild<AudioSource>("sound");
                soundSources.Add(source);
            }
            source.transform.position = position ?? transform.position;
            source.clip = clip;
            source.loop = false;
            source.volume = soundVolume;
            source.pitch = pitch * soundPitch;
            source.Play();
        }

        public void StopSound(AudioClip clip)
        {
            foreach (var source in soundSources)
                if (source && clip != null && source.clip == clip)
                    source.Stop();
        }

        public void TransitionToDistortion(float duration) => TransitionDistortion(distortionLevel, duration);

        public void TransitionToDefault(float duration) => TransitionDistortion(0, duration);

        void TransitionDistortion(float target, float duration)
        {
            distortionTarget = target;
            distortionSpeed = duration > 0 ? Mathf.Abs(target - distortion) / duration : float.PositiveInfinity;
        }
    }
}
