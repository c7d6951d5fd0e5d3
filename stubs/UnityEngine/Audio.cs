// Stand-in for UnityEngine.AudioSource/AudioClip: what was set and played is kept; no sound.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Length is 1 second unless set here; Unity's is read-only, taken from the clip's audio.
        /// </summary>
        float _length = 1f;
        public float length { get { return _length; } set { _length = value; } }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        float _start;
        bool _playing;

        public bool isPlaying
        {
            get { return _playing && (loop || clip == null || Time.time - _start < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch))); }
        }
        public void Play() { _start = Time.time; _playing = true; }
        public void Stop() { _playing = false; }
    }
}
