// Stand-in for UnityEngine (animation): Animator and AnimatorStateInfo. Parameters are kept as values; the current
// state per layer is the one last played, and its clock runs on Time.time (length from the controller's clip of that
// name, else one second). No poses are computed.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public int nameHash => fullPathHash;
        public int tagHash { get; internal set; }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier => 1f;
        public bool loop { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == fullPathHash || h == shortNameHash; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class Animator : Behaviour
    {
        class State { public int full, shortHash; public float length = 1f, start, offset; public string name; }

        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        readonly Dictionary<int, State> m_states = new Dictionary<int, State>();
        readonly Dictionary<int, float> m_layerWeights = new Dictionary<int, float>();
        RuntimeAnimatorController m_controller;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public Avatar avatar { get; set; }
        public bool isInitialized => m_controller != null;
        public bool hasBoundPlayables => m_controller != null;
        public int layerCount => m_controller != null ? System.Math.Max(1, m_controller.layerCount) : 0;
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set { m_controller = value; m_states.Clear(); }
        }

        // The engine's hash is the CRC-32 of the name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => m_bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_bools[id] = false;
        public void SetBool(string name, bool v) => m_bools[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => m_bools[id] = v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_bools.TryGetValue(id, out bool v) && v;
        public void SetFloat(string name, float v) => m_floats[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => m_floats[id] = v;
        public void SetFloat(string name, float v, float dampTime, float deltaTime) => SetFloat(name, v);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int v) => m_ints[StringToHash(name)] = v;
        public void SetInteger(int id, int v) => m_ints[id] = v;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_ints.TryGetValue(id, out int v) ? v : 0;

        public void SetLayerWeight(int layer, float w) => m_layerWeights[layer] = w;
        public float GetLayerWeight(int layer) => m_layerWeights.TryGetValue(layer, out float w) ? w : (layer == 0 ? 1f : 0f);

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Enter(stateName, StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Enter(null, stateNameHash, layer, normalizedTime);
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName, -1, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateNameHash, float transitionDuration) => Play(stateNameHash, -1, 0f);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer) => Play(stateNameHash, layer, 0f);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) => Play(stateNameHash, layer, normalizedTime);

        void Enter(string name, int hash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            State s = new State { name = name, full = hash, shortHash = hash, start = Time.time };
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                if (dot >= 0) s.shortHash = StringToHash(name.Substring(dot + 1));
                else s.full = StringToHash("Base Layer." + name);
                AnimationClip clip = FindClip(dot >= 0 ? name.Substring(dot + 1) : name);
                if (clip != null && clip.length > 0f) s.length = clip.length;
            }
            else if (m_states.TryGetValue(layer, out State old) && (old.full == hash || old.shortHash == hash))
            {
                s.full = old.full; s.shortHash = old.shortHash; s.name = old.name; s.length = old.length;
            }
            s.offset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            m_states[layer] = s;
        }

        AnimationClip FindClip(string name)
        {
            if (m_controller == null || m_controller.animationClips == null) return null;
            foreach (AnimationClip c in m_controller.animationClips) if (c != null && c.name == name) return c;
            return null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            if (!m_states.TryGetValue(layer, out State s)) return new AnimatorStateInfo { length = 1f, speed = 1f };
            float t = s.offset + (Time.time - s.start) * speed / s.length;
            return new AnimatorStateInfo { fullPathHash = s.full, shortNameHash = s.shortHash, length = s.length, normalizedTime = t, speed = speed };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => new AnimatorStateInfo();
        public bool IsInTransition(int layer) => false;
        public bool HasState(int layer, int stateID) => m_states.TryGetValue(layer, out State s) && (s.full == stateID || s.shortHash == stateID);

        public void Rebind() { m_states.Clear(); m_floats.Clear(); m_ints.Clear(); m_bools.Clear(); }
        public void Update(float deltaTime) { }
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];
    }
}
