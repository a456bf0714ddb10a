// Stand-in for UnityEngine.Video (Unity's video module): a player whose time runs through its clip's length on the
// frame loop; no picture or sound.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
    }

    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public VideoClip clip;
        public double time;
        public bool isPlaying { get; private set; }
        public event EventHandler started;

        public void Play()
        {
            if (clip == null || isPlaying) return;
            isPlaying = true;
            started?.Invoke(this);
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time >= clip.length)
                isPlaying = false;
        }
    }
}
