// Stand-in for UnityEngine (animation): controllers with the states, transitions and behaviours a scene builder gives them,
// clips, legacy Animation (its time runs each frame; a clip that does not loop ends), StateMachineBehaviour, Avatar.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    // A controller as the editor builds it, here set up by a scene builder: the base layer's states (the first added is the
    // default state), each with its clip (its length is the state's), transitions and StateMachineBehaviours.
    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public int layerCount { get; set; } = 1;
        public readonly List<AnimatorState> states = new List<AnimatorState>();
        public readonly List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();
        public AnimatorState defaultState { get; set; }

        public AnimatorState AddState(string name, AnimationClip motion)
        {
            var s = new AnimatorState { name = name, motion = motion };
            states.Add(s);
            if (defaultState == null) defaultState = s;
            if (motion != null && System.Array.IndexOf(animationClips, motion) < 0) animationClips = new List<AnimationClip>(animationClips) { motion }.ToArray();
            return s;
        }
        public AnimatorState AddState(string name, float clipLength) => AddState(name, new AnimationClip { name = name, length = clipLength });
        public AnimatorStateTransition AddAnyStateTransition(AnimatorState destinationState)
        {
            var t = new AnimatorStateTransition { destinationState = destinationState };
            anyStateTransitions.Add(t);
            return t;
        }
    }

    public enum AnimatorConditionMode { If = 1, IfNot = 2, Greater = 3, Less = 4, Equals = 6, NotEqual = 7 }

    public sealed class AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public float threshold;
        public string parameter;
    }

    public sealed class AnimatorState
    {
        public string name;
        public string tag = "";
        public AnimationClip motion;
        public float speed = 1f;
        public readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        // With exit time: taken once the state has run its length (normalized time 1), after its conditions, if any, hold.
        public AnimatorStateTransition AddTransition(AnimatorState destinationState, bool defaultExitTime = false)
        {
            var t = new AnimatorStateTransition { destinationState = destinationState, hasExitTime = defaultExitTime };
            transitions.Add(t);
            return t;
        }
        public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour
        {
            T b = ScriptableObject.CreateInstance<T>();
            behaviours.Add(b);
            return b;
        }
    }

    // duration in seconds; a trigger that a taken transition's condition names is consumed.
    public sealed class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        public bool hasExitTime;
        public float exitTime = 1f;
        public float duration;
        public readonly List<AnimatorCondition> conditions = new List<AnimatorCondition>();

        public AnimatorStateTransition AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
            return this;
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get => m_overrides.TryGetValue(name, out AnimationClip c) ? c : null;
            set => m_overrides[name] = value;
        }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }
        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] src = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
                AnimationClip[] r = new AnimationClip[src.Length];
                for (int i = 0; i < src.Length; i++) r[i] = src[i] != null && m_overrides.TryGetValue(src[i].name, out AnimationClip o) && o != null ? o : src[i];
                return r;
            }
        }
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 30f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) { var l = new List<AnimationEvent>(events) { evt }; events = l.ToArray(); }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    public sealed class Avatar : Object
    {
        /// <summary>
        /// Always true here; in Unity it reports whether the avatar's data is valid.
        /// </summary>
        public bool isValid => true;
        public bool isHuman { get; set; }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        public WrapMode wrapMode { get; set; }
    }

    // Legacy animation component: clips by name; a playing state's time runs each frame and, unless it loops, it stops at its length.
    public sealed class Animation : Behaviour, IEnumerable, EngineLoop.IAnimated
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => m_states.Exists(s => s.enabled);

        public AnimationState this[string name]
        {
            get
            {
                if (clip != null && clip.name == name && !m_states.Exists(s => s.name == name)) AddClip(clip, name);
                return m_states.Find(s => s.name == name);
            }
        }
        public void AddClip(AnimationClip c, string newName) { if (!m_states.Exists(s => s.name == newName)) m_states.Add(new AnimationState { clip = c, name = newName }); }
        public int GetClipCount() => m_states.Count;
        public bool IsPlaying(string name) => this[name]?.enabled == true;
        public bool Play() => clip != null ? Play(clip.name) : false;
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState o in m_states) o.enabled = false;
            s.enabled = true; s.time = 0f;
            return true;
        }
        /// <summary>
        /// Switches at once with no blend; Unity fades the clip in over fadeLength, 0.3 seconds by
        /// default, and fades the others out.
        /// </summary>
        public void CrossFade(string name) => Play(name);
        /// <summary>
        /// fadeLength is ignored and the switch happens at once, rather than as Unity's blend over
        /// that time.
        /// </summary>
        public void CrossFade(string name, float fadeLength) => Play(name);
        public void Stop() { foreach (AnimationState s in m_states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in m_states) s.time = 0f; }
        /// <summary>
        /// Does nothing here; Unity samples the playing states into the animated objects at once.
        /// </summary>
        public void Sample() { }
        public IEnumerator GetEnumerator() => m_states.GetEnumerator();

        void EngineLoop.IAnimated.Advance(float deltaTime)
        {
            if (!m_enabled) return;
            foreach (AnimationState s in m_states)
            {
                if (!s.enabled) continue;
                s.time += deltaTime * s.speed;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip != null && s.clip.wrapMode != WrapMode.Default ? s.clip.wrapMode : wrapMode;
                if (s.time >= s.length && (mode == WrapMode.Once || mode == WrapMode.Default)) { s.enabled = false; s.time = 0f; }
            }
        }
    }

    // Script attached to a state of an animator controller; the engine calls these as states change.
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}
