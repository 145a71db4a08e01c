// Stand-in for the Unity engine: audio surface (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixers).
// Nothing is heard; a source plays its clip for the clip's length on the engine clock.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused;
        private float m_Position, m_StartedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool ignoreListenerPause { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playback position in seconds; a clip that is not looped stops at its end.
        public float time
        {
            get
            {
                if (!m_Playing || clip == null) return m_Position;
                float t = m_Position + Time.time - m_StartedAt;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
        }

        public bool isPlaying => m_Playing && clip != null && (loop || m_Position + Time.time - m_StartedAt < clip.length);

        public void Play()
        {
            if (clip == null) return;
            if (!m_Playing && !m_Paused) m_Position = 0f;
            m_Playing = true; m_Paused = false;
            m_StartedAt = Time.time;
        }
        public void Pause() { if (m_Playing) { m_Position = time; m_Playing = false; m_Paused = true; } }
        public void Stop() { m_Playing = m_Paused = false; m_Position = 0f; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        // Every mixer has its "Master" group, as an engine mixer does.
        private readonly AudioMixerGroup[] m_Groups = { new AudioMixerGroup { name = "Master" } };

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => System.Array.FindAll(m_Groups, g => string.IsNullOrEmpty(subPath) || g.name.Contains(subPath));
    }
}
