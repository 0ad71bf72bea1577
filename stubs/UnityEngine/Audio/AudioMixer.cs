// Stand-in for the Unity engine (UnityEngine.Audio): AudioMixer, its groups and snapshots. Nothing is mixed; the
// exposed parameters set on a mixer are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public enum AudioMixerUpdateMode { Normal = 0, UnscaledTime = 1 }

    public partial class AudioMixer : Object
    {
        [NonSerialized] readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerUpdateMode updateMode { get; set; }

        /// <summary>
        /// Any name is kept and true returned, unlike Unity, whose SetFloat returns false for a
        /// name the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return m_Floats.Remove(name); }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach) { }
    }

    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public partial class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { }
    }
}
