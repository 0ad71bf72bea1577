// Stand-in for the Unity engine (UnityEngine): Animator and its controller and clips. Nothing is animated: the
// animator keeps its parameters (by name and by StringToHash id), its speed and the state last played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object { }

    public sealed partial class AnimationClip : Motion
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) { var e = new List<AnimationEvent>(events) { evt }; events = e.ToArray(); }
    }

    public sealed class AnimationEvent
    {
        public string functionName = "", stringParameter = "";
        public float floatParameter, time;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public partial class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path;
        internal float m_Length, m_NormalizedTime, m_Speed;
        internal bool m_Loop;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Path; }
        public int shortNameHash { get { return m_Name; } }
        public int fullPathHash { get { return m_Path; } }
        public int nameHash { get { return m_Path; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
        public int tagHash { get { return 0; } }
        /// <summary>
        /// Unity reads the tag set on the state; this stub has no tags, so the check is always
        /// false and tagHash is always 0.
        /// </summary>
        public bool IsTag(string tag) { return false; }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public partial class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] AnimatorCullingMode m_CullingMode;
        [SerializeField] AnimatorUpdateMode m_UpdateMode;
        [NonSerialized] Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        [NonSerialized] int m_State;
        [NonSerialized] string m_StateName;
        [NonSerialized] float m_StateStart, m_StateOffset;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized { get { return m_Controller != null; } }
        /// <summary>
        /// Unity counts the layers of the controller; this stub always gives 1, and every layer
        /// argument is ignored.
        /// </summary>
        public int layerCount { get { return 1; } }

        /// <summary>A stable hash per name (FNV-1a), as Unity's ids are per name.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        // ---- States ----------------------------------------------------------------------------------------------

        AnimationClip ClipOf(string state)
        {
            if (m_Controller == null || state == null) return null;
            foreach (var c in m_Controller.animationClips) if (c != null && c.name == state) return c;
            return null;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_StateName = stateName;
            Enter(StringToHash(stateName), normalizedTime);
        }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash != m_State) m_StateName = null;
            Enter(stateNameHash, normalizedTime);
        }
        /// <summary>
        /// Unity blends over the transition duration and reports the transition; this stub enters
        /// the state at once, and IsInTransition stays false.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) { Play(stateName); }

        void Enter(int hash, float normalizedTime)
        {
            bool same = hash == m_State;
            m_State = hash;
            if (!float.IsNegativeInfinity(normalizedTime) || !same)
            {
                m_StateStart = Time.time;
                m_StateOffset = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimationClip clip = ClipOf(m_StateName);
            float length = clip != null ? clip.length : 0f;
            float elapsed = (Time.time - m_StateStart) * m_Speed;
            float t = m_StateOffset + (length > 0f ? elapsed / length : (elapsed > 0f ? 1f : 0f));
            return new AnimatorStateInfo { m_Name = m_State, m_Path = m_State, m_Length = length, m_NormalizedTime = t, m_Speed = 1f, m_Loop = clip != null && clip.isLooping };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>
        /// Unity answers false for an id that is not a state on that layer; this stub answers true
        /// for any id.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) { return true; }

        public void Rebind() { m_State = 0; m_StateName = null; m_StateStart = Time.time; m_StateOffset = 0f; }
        public void Update(float deltaTime) { m_StateStart -= deltaTime; }
        public void StopPlayback() { }

        // ---- Parameters ----------------------------------------------------------------------------------------------

        T Get<T>(int id) { return m_Parameters.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        /// <summary>
        /// Unity clears a trigger when a transition consumes it; this stub has no transitions, so
        /// the trigger stays true until ResetTrigger.
        /// </summary>
        public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Parameters[id] = true; }
        public void ResetTrigger(string name) { m_Parameters[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_Parameters[id] = false; }
        public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Parameters[id] = value; }
        /// <summary>
        /// Unity moves the value toward the target over dampTime; this stub ignores dampTime and
        /// deltaTime and sets the target at once.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { m_Parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
    }
}
