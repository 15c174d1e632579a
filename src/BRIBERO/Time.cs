using System.Collections.Generic;

namespace BRIBERO
{
    /// <summary>
    /// Frame times with extra clocks kept per channel id. An adaptive channel follows the engine's
    /// time scale, an autonomous one ignores it; each channel then applies its own scale. For
    /// example with the engine at half speed, an adaptive channel at scale 2 runs at normal speed
    /// and an autonomous channel at scale 2 runs twice as fast.
    /// </summary>
    public class Time : Singleton<Time>
    {
        private class Channel
        {
            public bool m_adaptive;
            public float m_scale = 1.0f;
        }

        private Dictionary<int, Channel> m_channels = new Dictionary<int, Channel>();

        public float DeltaTime
        {
            get { return UnityEngine.Time.deltaTime; }
        }

        public float UnscaledDeltaTime
        {
            get { return UnityEngine.Time.unscaledDeltaTime; }
        }

        /// <summary>
        /// False, and the channel unchanged, when the id is already in use.
        /// </summary>
        public bool AddAdaptiveTime(int id)
        {
            return AddChannel(id, true);
        }

        public bool AddAutonomousTime(int id)
        {
            return AddChannel(id, false);
        }

        /// <summary>
        /// An id that was never added gives the engine's scaled delta time.
        /// </summary>
        public float GetDeltaTime(int id)
        {
            Channel channel;
            if (!m_channels.TryGetValue(id, out channel))
            {
                return DeltaTime;
            }

            return (channel.m_adaptive ? DeltaTime : UnscaledDeltaTime) * channel.m_scale;
        }

        /// <summary>
        /// False when the id was never added.
        /// </summary>
        public bool SetTimeScale(int id, float scale)
        {
            Channel channel;
            if (!m_channels.TryGetValue(id, out channel))
            {
                return false;
            }

            channel.m_scale = scale;
            return true;
        }

        private bool AddChannel(int id, bool adaptive)
        {
            if (m_channels.ContainsKey(id))
            {
                return false;
            }

            m_channels.Add(id, new Channel { m_adaptive = adaptive });
            return true;
        }
    }
}
