// Stand-in for UnityEngine (engine values): AnimationCurve and Keyframe (cubic Hermite between keys, clamped ends).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] m_keys;

        public AnimationCurve() { m_keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_keys.Clone();
            set { m_keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length => m_keys.Length;
        public Keyframe this[int i] => m_keys[i];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            foreach (Keyframe k in m_keys) if (k.time == key.time) return -1;
            List<Keyframe> l = new List<Keyframe>(m_keys) { key };
            keys = l.ToArray();
            return Array.FindIndex(m_keys, k => k.time == key.time);
        }

        /// <summary>
        /// Outside the first and last key this always returns the end key's value, because the stub
        /// has no preWrapMode or postWrapMode. Unity can also loop or ping-pong there. Keyframe
        /// weights are not modelled either, so each segment is a plain unweighted cubic Hermite
        /// curve, unlike Unity with weighted tangents.
        /// </summary>
        public float Evaluate(float t)
        {
            Keyframe[] k = m_keys;
            if (k.Length == 0) return 0f;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < t) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float tan = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0f;
            return new AnimationCurve(new Keyframe(t0, v0, 0f, tan), new Keyframe(t1, v1, tan, 0f));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) =>
            new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) =>
            new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));
    }
}
