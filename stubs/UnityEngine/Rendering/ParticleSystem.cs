// Stand-in for UnityEngine (particles): ParticleSystem with play state and start values; it plays on activation when playOnAwake,
// its time runs each frame (x playbackSpeed) and a non-looping system stops after its duration; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component, EngineLoop.IAnimated
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        bool m_playing, m_paused;
        int m_lastFrame = -2;

        public bool isPlaying => m_playing && !m_paused;
        public bool isPaused => m_paused;
        public bool isStopped => !m_playing;
        public bool isEmitting => m_playing && !m_paused;
        /// <summary>
        /// Always 0 here, since neither playing nor Emit spawns anything; in Unity it counts the
        /// live particles.
        /// </summary>
        public int particleCount => 0;
        public float time { get; set; }
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float playbackSpeed { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;

        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored by every overload in this stub; in Unity true also drives child
        /// particle systems.
        /// </summary>
        public void Play(bool withChildren) { if (!m_playing) time = 0f; m_playing = true; m_paused = false; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { m_paused = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { m_playing = false; m_paused = false; time = 0f; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren) => m_playing;
        public void Simulate(float t) => Simulate(t, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true);
        public void Simulate(float t, bool withChildren, bool restart) { if (restart) time = 0f; time += t; }
        public void Emit(int count) { }

        // Each frame of an active object: a system just activated plays when playOnAwake; a playing one runs on.
        void EngineLoop.IAnimated.Advance(float deltaTime)
        {
            bool activated = m_lastFrame != Time.frameCount - 1;
            m_lastFrame = Time.frameCount;
            if (activated && playOnAwake) Play();
            else if (!isPlaying) return;
            time += deltaTime * playbackSpeed;
            if (!loop && time >= duration) Stop();
        }
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }
}
