// Stand-in for the Unity engine's video, audio-mixer and particle types (stubs/UnityEngine): plain data holders; loopPointReached is raised by the host or a test.
using UnityEngine.Video;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public sealed class VideoClip : Object
    {
        public double length { get; internal set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }
        readonly System.Collections.Generic.Dictionary<ushort, float> volumes = new System.Collections.Generic.Dictionary<ushort, float>();
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => volumes[trackIndex] = volume;
        /// <summary>
        /// Prepare marks the player prepared at once and raises no event, whereas Unity prepares
        /// asynchronously and signals prepareCompleted when done.
        /// </summary>
        public void Prepare() => isPrepared = true;
        public void Play() { isPrepared = true; isPlaying = true; }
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
