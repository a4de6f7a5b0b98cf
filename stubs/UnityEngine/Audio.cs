// Stand-in for the Unity engine's audio: no sound is made; a source records that it plays its clip.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        /// <summary>How many times this source was played (what the speaker would have sounded).</summary>
        public int PlayCount;
        bool playing;
        float startedAt;
        public bool isPlaying { get { return playing && (loop || clip == null || Time.time - startedAt < clip.length); } }
        public void Play() { playing = true; startedAt = Time.time; PlayCount++; Debug.Log("[sound] " + name + (clip != null ? " plays " + clip.name : "")); }
        public void Stop() { playing = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
