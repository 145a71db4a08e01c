// Stand-in for the Unity engine: ParticleSystem and its renderer. No particle is emitted or drawn; the system holds its
// settings and its play state, and its time runs on the engine clock while playing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private float m_Time, m_ClockBase;

        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startRotation { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        /// <summary>
        /// Always 0 here, as nothing is emitted; in Unity it counts the live particles.
        /// </summary>
        public int particleCount => 0;
        public bool isPlaying => m_Playing;
        public float time { get => m_Playing ? m_Time + Time.time - m_ClockBase : m_Time; set { m_Time = value; m_ClockBase = Time.time; } }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            if (!m_Playing) { m_ClockBase = Time.time; m_Playing = true; }
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
        }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            m_Time = time; m_Playing = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false);
        }
        public void Clear() { }
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            m_Time = restart ? t : time + t; m_Playing = false;
            if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Simulate(t, false, restart);
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        private MinMaxCurve m_EmissionRate = new MinMaxCurve(10f);

        /// <summary>
        /// Only a constant is held here; Unity's MinMaxCurve can also hold curves or random ranges,
        /// chosen by its mode.
        /// </summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve startLifetime { get => new MinMaxCurve(m_System.startLifetime); set => m_System.startLifetime = value.constant; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve rate { get => m_System.m_EmissionRate; set => m_System.m_EmissionRate = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
