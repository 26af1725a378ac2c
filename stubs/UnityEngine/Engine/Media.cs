// Stand-in for the Unity engine's video, audio-mixer and particle types (stubs/UnityEngine): plain data holders; loopPointReached is raised by the host or a test.
using UnityEngine.Video;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public sealed class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        public void Prepare() { isPrepared = true; prepareCompleted?.Invoke(this); }
        public void Play() { isPrepared = true; isPlaying = true; }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }
        public void RaiseLoopPointReached() => loopPointReached?.Invoke(this);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
