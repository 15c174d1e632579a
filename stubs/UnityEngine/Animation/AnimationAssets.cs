// Stand-in for UnityEngine (animation): controllers, clips, legacy Animation, StateMachineBehaviour, Avatar; plain holders.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class RuntimeAnimatorController : Object
    {
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        public int layerCount { get; set; } = 1;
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

    // Legacy animation component: clips by name; playing marks the state enabled, nothing moves.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool isPlaying => m_states.Exists(s => s.enabled);

        public AnimationState this[string name] => m_states.Find(s => s.name == name);
        public void AddClip(AnimationClip c, string newName) { if (this[newName] == null) m_states.Add(new AnimationState { clip = c, name = newName }); }
        public int GetClipCount() => m_states.Count;
        public bool IsPlaying(string name) => this[name]?.enabled == true;
        public bool Play() => clip != null ? Play(clip.name) : false;
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null && clip != null && clip.name == name) { AddClip(clip, name); s = this[name]; }
            if (s == null) return false;
            foreach (AnimationState o in m_states) o.enabled = false;
            s.enabled = true; s.time = 0f;
            return true;
        }
        public void CrossFade(string name) => Play(name);
        public void CrossFade(string name, float fadeLength) => Play(name);
        public void Stop() { foreach (AnimationState s in m_states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in m_states) s.time = 0f; }
        public void Sample() { }
        public IEnumerator GetEnumerator() => m_states.GetEnumerator();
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
