// Stand-in for UnityEngine (animation): Animator and AnimatorStateInfo. Each frame (EngineLoop) the animator enters its
// controller's default state, applies the Play/CrossFade asked since, runs the current state's clock (length from its clip,
// else the controller's clip of that name, else one second), takes transitions (exit time, conditions; triggers consumed,
// durations in seconds) and calls the states' StateMachineBehaviours. Parameters are kept as values; no poses are computed.
using System;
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
        /// <summary>
        /// Always 1 here; in Unity it carries the state's speed multiplier parameter.
        /// </summary>
        public float speedMultiplier => 1f;
        public bool loop { get; internal set; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == fullPathHash || h == shortNameHash; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class Animator : Behaviour, EngineLoop.IAnimated
    {
        class State { public AnimatorState def; public int full, shortHash, tag; public float length = 1f, time; public bool loop, entered; }
        class Layer { public State current, next, pending; public float fade, fadeLength, pendingFade; }

        /// <summary>
        /// Any name or hash is stored in these tables; Unity keeps only the parameters the
        /// controller declares and warns on others.
        /// </summary>
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_triggers = new HashSet<int>();
        readonly Dictionary<int, Layer> m_layers = new Dictionary<int, Layer>();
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
            set { m_controller = value; m_layers.Clear(); }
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
        public void SetTrigger(int id) => m_triggers.Add(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => m_triggers.Remove(id);
        public void SetBool(string name, bool v) => m_bools[StringToHash(name)] = v;
        public void SetBool(int id, bool v) => m_bools[id] = v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_triggers.Contains(id) || m_bools.TryGetValue(id, out bool v) && v;
        public void SetFloat(string name, float v) => m_floats[StringToHash(name)] = v;
        public void SetFloat(int id, float v) => m_floats[id] = v;
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once; Unity moves the
        /// parameter toward it over dampTime.
        /// </summary>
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
        public void Play(string stateName, int layer, float normalizedTime) => Ask(stateName, StringToHash(stateName), layer, normalizedTime, 0f);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Ask(null, stateNameHash, layer, normalizedTime, 0f);
        public void CrossFade(string stateName, float transitionDuration) => CrossFade(stateName, transitionDuration, -1, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer) => CrossFade(stateName, transitionDuration, layer, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) => Ask(stateName, StringToHash(stateName), layer, normalizedTime, transitionDuration);
        public void CrossFade(int stateNameHash, float transitionDuration) => CrossFade(stateNameHash, transitionDuration, -1, 0f);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer) => CrossFade(stateNameHash, transitionDuration, layer, 0f);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) => Ask(null, stateNameHash, layer, normalizedTime, transitionDuration);

        // As with the engine, a Play or CrossFade takes effect at the animator's next update; a cross-fade's duration is a
        // part of the current state's length.
        void Ask(string name, int hash, int layer, float normalizedTime, float fade)
        {
            // Layer -1 becomes layer 0 here; Unity looks for the first layer that holds the state.
            if (layer < 0) layer = 0;
            if (!m_layers.TryGetValue(layer, out Layer l)) m_layers[layer] = l = new Layer();
            State s = Find(name, hash, layer, l.current);
            if (float.IsNegativeInfinity(normalizedTime) && l.current != null && l.current.full == s.full && l.next == null) return;
            s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            l.pending = s;
            l.pendingFade = fade * (l.current != null ? l.current.length : 0f);
        }

        RuntimeAnimatorController BaseController
        {
            get
            {
                RuntimeAnimatorController c = m_controller;
                while (c is AnimatorOverrideController o && o.runtimeAnimatorController != null) c = o.runtimeAnimatorController;
                return c;
            }
        }

        // The controller's state of that name or hash; else one made for the name (its clip the controller's clip of that name).
        State Find(string name, int hash, int layer, State old)
        {
            RuntimeAnimatorController c = BaseController;
            if (layer == 0 && c != null)
                foreach (AnimatorState d in c.states)
                    if (name != null ? d.name == name || "Base Layer." + d.name == name : StringToHash(d.name) == hash || StringToHash("Base Layer." + d.name) == hash)
                        return For(d);
            // Unity warns and leaves the animator as it is when no state matches; here a state is
            // made for the name or hash anyway.
            State s = new State { full = hash, shortHash = hash };
            if (name != null)
            {
                int dot = name.LastIndexOf('.');
                if (dot >= 0) s.shortHash = StringToHash(name.Substring(dot + 1));
                else s.full = StringToHash("Base Layer." + name);
                AnimationClip clip = FindClip(dot >= 0 ? name.Substring(dot + 1) : name);
                if (clip != null) s.length = Mathf.Max(clip.length, 0.0001f);
            }
            else if (old != null && (old.full == hash || old.shortHash == hash))
            {
                s.full = old.full; s.shortHash = old.shortHash; s.length = old.length;
            }
            return s;
        }

        State For(AnimatorState d)
        {
            AnimationClip clip = d.motion;
            if (clip != null && m_controller is AnimatorOverrideController o && o[clip.name] != null) clip = o[clip.name];
            return new State
            {
                def = d, full = StringToHash("Base Layer." + d.name), shortHash = StringToHash(d.name), tag = StringToHash(d.tag),
                length = clip != null ? Mathf.Max(clip.length, 0.0001f) : 1f, loop = clip != null && clip.wrapMode == WrapMode.Loop
            };
        }

        AnimationClip FindClip(string name)
        {
            if (m_controller == null || m_controller.animationClips == null) return null;
            foreach (AnimationClip c in m_controller.animationClips) if (c != null && c.name == name) return c;
            return null;
        }

        void EngineLoop.IAnimated.Advance(float deltaTime)
        {
            // AnimatePhysics is advanced with the frame's time like Normal; Unity runs it in the
            // physics step.
            if (m_enabled) Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : deltaTime);
        }

        // One update of every layer: the default state at first, else the asked state, else the clocks run and a
        // transition may start or end; then the states' behaviours hear of it.
        public void Update(float deltaTime)
        {
            RuntimeAnimatorController c = BaseController;
            if (c == null) return;
            float dt = deltaTime * speed;
            if (!m_layers.ContainsKey(0) && c.defaultState != null) m_layers[0] = new Layer { pending = For(c.defaultState) };
            foreach (KeyValuePair<int, Layer> kv in new List<KeyValuePair<int, Layer>>(m_layers))
            {
                int layer = kv.Key;
                Layer l = kv.Value;
                if (l.pending != null)
                {
                    State p = l.pending;
                    l.pending = null;
                    if (l.next != null) { Call(l.current, layer, 2); l.current = l.next; l.next = null; }
                    Begin(layer, l, p, l.pendingFade);
                }
                else if (l.current != null)
                {
                    l.current.time += dt * (l.current.def?.speed ?? 1f) / l.current.length;
                    if (l.next != null)
                    {
                        l.next.time += dt * (l.next.def?.speed ?? 1f) / l.next.length;
                        l.fade += dt;
                        if (l.fade >= l.fadeLength) { Call(l.current, layer, 2); l.current = l.next; l.next = null; }
                    }
                    else if (Taken(c, l.current) is AnimatorStateTransition t) Begin(layer, l, For(t.destinationState), t.duration);
                }
                Call(l.current, layer, 1);
                Call(l.next, layer, 1);
            }
        }

        void Begin(int layer, Layer l, State s, float fadeSeconds)
        {
            if (fadeSeconds > 0f && l.current != null) { l.next = s; l.fade = 0f; l.fadeLength = fadeSeconds; }
            else { Call(l.current, layer, 2); l.current = s; }
            Call(s, layer, 0);
        }

        AnimatorStateTransition Taken(RuntimeAnimatorController c, State s)
        {
            foreach (AnimatorStateTransition t in c.anyStateTransitions) if (Holds(t, s)) return t;
            if (s.def != null) foreach (AnimatorStateTransition t in s.def.transitions) if (Holds(t, s)) return t;
            return null;
        }

        bool Holds(AnimatorStateTransition t, State s)
        {
            if (t.hasExitTime ? s.time < t.exitTime : t.conditions.Count == 0) return false;
            foreach (AnimatorCondition k in t.conditions)
            {
                int id = StringToHash(k.parameter);
                float v = m_ints.TryGetValue(id, out int i) ? i : GetFloat(id);
                bool met = k.mode == AnimatorConditionMode.If ? GetBool(id) : k.mode == AnimatorConditionMode.IfNot ? !GetBool(id)
                    : k.mode == AnimatorConditionMode.Greater ? v > k.threshold : k.mode == AnimatorConditionMode.Less ? v < k.threshold
                    : k.mode == AnimatorConditionMode.Equals ? v == k.threshold : v != k.threshold;
                if (!met) return false;
            }
            foreach (AnimatorCondition k in t.conditions) m_triggers.Remove(StringToHash(k.parameter));
            return true;
        }

        // The state's behaviours: 0 enter, 1 update (from the update after the enter), 2 exit.
        void Call(State s, int layer, int what)
        {
            if (s == null || s.def == null) return;
            if (what == 1 && !s.entered) { s.entered = true; return; }
            AnimatorStateInfo info = Info(s);
            foreach (StateMachineBehaviour b in s.def.behaviours.ToArray())
            {
                try
                {
                    // Only enter, update and exit are raised; OnStateMove, OnStateIK and the state
                    // machine callbacks are never called here, unlike Unity.
                    if (what == 0) b.OnStateEnter(this, info, layer);
                    else if (what == 1) b.OnStateUpdate(this, info, layer);
                    else b.OnStateExit(this, info, layer);
                }
                catch (Exception e) { EngineLoop.Report(e, this); }
            }
        }

        AnimatorStateInfo Info(State s) => new AnimatorStateInfo
        {
            fullPathHash = s.full, shortNameHash = s.shortHash, tagHash = s.tag, length = s.length, normalizedTime = s.time, speed = speed, loop = s.loop
        };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            m_layers.TryGetValue(layer, out Layer l) && l.current != null ? Info(l.current) : new AnimatorStateInfo { length = 1f, speed = 1f };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => m_layers.TryGetValue(layer, out Layer l) && l.next != null ? Info(l.next) : new AnimatorStateInfo();
        public bool IsInTransition(int layer) => m_layers.TryGetValue(layer, out Layer l) && l.next != null;
        public bool HasState(int layer, int stateID) => m_layers.TryGetValue(layer, out Layer l) && l.current != null && (l.current.full == stateID || l.current.shortHash == stateID)
            || layer == 0 && BaseController != null && BaseController.states.Exists(d => StringToHash(d.name) == stateID || StringToHash("Base Layer." + d.name) == stateID);

        public void Rebind() { m_layers.Clear(); m_floats.Clear(); m_ints.Clear(); m_bools.Clear(); m_triggers.Clear(); }
        public T GetBehaviour<T>() where T : StateMachineBehaviour { T[] all = GetBehaviours<T>(); return all.Length > 0 ? all[0] : null; }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            var r = new List<T>();
            // These are the controller's own instances, shared by every Animator using it; Unity
            // gives each Animator its own copies.
            if (BaseController != null) foreach (AnimatorState d in BaseController.states) foreach (StateMachineBehaviour b in d.behaviours) if (b is T t) r.Add(t);
            return r.ToArray();
        }
    }
}
