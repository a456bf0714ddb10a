using UnityEngine;

namespace GameCore
{
    public class AudioManager : Singleton<AudioManager>
    {
        public float pitch { get; set; } = 1;

        public void PlaybackMusic(AudioClip clip, bool isLoop) { }
        public void PlayMusic(AudioClip clip, bool isLoop) { }
        public void CrossFadeMusic(AudioClip clip, float duration, bool isLoop) { }
        public void StopMusic() { }
        public void PauseMusic() { }
        public void PauseMusicWithFade(float duration) { }
        public void UnpauseMusic() { }
        public void PlaySound(AudioClip clip, Vector3? position = null) { }
        public void PlaySoundWithRandomPitch(AudioClip clip, float pitch) { }
        public void StopSound(AudioClip clip) { }
        public void TransitionToDistortion(float duration) { }
        public void TransitionToDefault(float duration) { }
    }
}
