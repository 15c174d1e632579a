// Stand-in for UnityEngine (audio): AudioSource, AudioListener, AudioClip; values kept, no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 2;
        public int frequency { get; set; } = 44100;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; }
        public void Play() { isPlaying = clip != null; time = 0f; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        /// <summary>
        /// Only records the clip in lastOneShot, a member Unity lacks; volumeScale is ignored and
        /// no sound plays.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
