// Stand-in for the Unity engine (UnityEngine): the legacy Animation component. Nothing moves: it keeps its clips,
// and a clip played counts as playing until its length has passed in Time (for ever when it loops).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationState
    {
        internal float m_Start;
        internal bool m_Playing;

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get { return m_Playing; } set { m_Playing = value; } }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time { get { return m_Playing ? (Time.time - m_Start) * speed : 0f; } set { m_Start = Time.time - (speed == 0f ? 0f : value / speed); } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }

        internal bool Looping { get { var w = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default; return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever; } }
        internal bool IsPlaying { get { return m_Playing && (Looping || speed == 0f || time < length); } }
    }

    public sealed partial class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] bool m_PlayAutomatically = true;
        [SerializeField] WrapMode m_WrapMode;
        [NonSerialized] List<AnimationState> m_States;

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        List<AnimationState> States
        {
            get
            {
                if (m_States != null) return m_States;
                m_States = new List<AnimationState>();
                foreach (var c in m_Animations.Concat(new[] { m_Animation }))
                    if (c != null && !m_States.Any(s => s.name == c.name)) m_States.Add(new AnimationState { clip = c, name = c.name, wrapMode = m_WrapMode });
                return m_States;
            }
        }

        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }
        public int GetClipCount() { return States.Count; }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }
        public IEnumerator GetEnumerator() { return States.ToList().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            States.RemoveAll(s => s.name == newName);
            States.Add(new AnimationState { clip = clip, name = newName, wrapMode = m_WrapMode });
        }
        public void RemoveClip(string clipName) { States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { States.RemoveAll(s => s.clip == clip); }

        public bool isPlaying { get { return States.Any(s => s.IsPlaying); } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.IsPlaying; }

        public bool Play() { return m_Animation != null && Play(m_Animation.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            var state = this[animation];
            if (state == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (var s in States) s.m_Playing = false;
            state.m_Playing = true;
            state.m_Start = Time.time;
            return true;
        }
        /// <summary>
        /// Unity queues the clip to start when the playing clips end; this stub starts it at once,
        /// stopping every other state just as Play does.
        /// </summary>
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// Unity blends into the clip over fadeLength; this stub ignores the fade and switches at
        /// once through Play.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public void Stop() { foreach (var s in States) s.m_Playing = false; }
        public void Stop(string name) { var s = this[name]; if (s != null) s.m_Playing = false; }
        public void Rewind() { foreach (var s in States) s.m_Start = Time.time; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.m_Start = Time.time; }
        /// <summary>
        /// Unity writes the current animation pose onto the object here; this stub does nothing,
        /// since it poses nothing.
        /// </summary>
        public void Sample() { }
    }
}
