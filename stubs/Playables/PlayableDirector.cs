// Stand-in for UnityEngine.Playables / UnityEngine.Timeline (Unity's timeline): a director that plays for its
// duration on the frame loop and then stops; no tracks are evaluated.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : MonoBehaviour
    {
        public bool playOnAwake = true;
        public double duration;
        double time;
        bool playing;
        public event Action<PlayableDirector> stopped;

        void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            time = 0;
            playing = true;
        }

        public void Stop()
        {
            if (!playing) return;
            playing = false;
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }
}
