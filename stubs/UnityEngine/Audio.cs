// Stand-in for the engine's audio (UnityEngine): clips have a length, a source keeps its settings
// and reports isPlaying until its clip's length has passed in game time, or while it loops.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, spatialBlend;
        public bool loop;
        float m_startedAt = float.NaN;
        public void Play() { m_startedAt = Time.time; }
        public void Stop() { m_startedAt = float.NaN; }
        public bool isPlaying
        {
            get
            {
                if (float.IsNaN(m_startedAt) || clip == null || !gameObject.activeInHierarchy) return false;
                return loop || Time.time - m_startedAt < clip.length;
            }
        }
    }
}
