// Stand-in for the Unity engine (UnityEngine): AudioSource. Nothing is heard: it keeps its settings, and a clip
// played (or played as a one-shot) counts as playing, its time advancing with unscaled Time, until Stop/Pause or
// until the clip's length has passed, for ever when it loops.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed partial class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_AudioClip;
        [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;
        [SerializeField] float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_PanStereo, m_MinDistance = 1f, m_MaxDistance = 500f;
        [SerializeField] bool m_Loop, m_PlayOnAwake = true, m_Mute, m_IgnoreListenerPause, m_IgnoreListenerVolume, m_BypassEffects;
        [SerializeField] int m_Priority = 128;
        [SerializeField] AudioRolloffMode m_RolloffMode;

        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_StartTime, m_PausedAt, m_OneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get { return m_AudioClip; } set { m_AudioClip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float panStereo { get { return m_PanStereo; } set { m_PanStereo = Mathf.Clamp(value, -1f, 1f); } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        /// <summary>
        /// Stored only: nothing here starts the clip when the source wakes or is enabled, as Unity
        /// does when this is set.
        /// </summary>
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool ignoreListenerPause { get { return m_IgnoreListenerPause; } set { m_IgnoreListenerPause = value; } }
        public bool ignoreListenerVolume { get { return m_IgnoreListenerVolume; } set { m_IgnoreListenerVolume = value; } }
        public bool bypassEffects { get { return m_BypassEffects; } set { m_BypassEffects = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }

        float Now { get { return Time.unscaledTime; } }
        float Length { get { return m_AudioClip != null ? m_AudioClip.length : 0f; } }
        float Elapsed { get { return ((m_Paused ? m_PausedAt : Now) - m_StartTime) * Math.Abs(m_Pitch); } }

        public bool isPlaying
        {
            get { return Now < m_OneShotEnd || m_Playing && !m_Paused && m_AudioClip != null && Now >= m_StartTime && (m_Loop || Elapsed < Length); }
        }

        /// <summary>The play position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (!m_Playing || Length <= 0f) return 0f;
                float e = Math.Max(0f, Elapsed);
                return m_Loop ? e % Length : Math.Min(e, Length);
            }
            set
            {
                float p = m_Pitch == 0f ? 1f : Math.Abs(m_Pitch);
                m_StartTime = (m_Paused ? m_PausedAt : Now) - Mathf.Clamp(value, 0f, Length) / p;
            }
        }

        public int timeSamples
        {
            get { return m_AudioClip == null ? 0 : (int)(time * m_AudioClip.frequency); }
            set { if (m_AudioClip != null) time = (float)value / m_AudioClip.frequency; }
        }

        public void Play() { PlayDelayed(0f); }
        public void Play(ulong delay) { PlayDelayed(m_AudioClip == null ? 0f : (float)delay / 44100f); }
        public void PlayDelayed(float delay)
        {
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Now + Math.Max(0f, delay);
        }
        /// <summary>
        /// The scheduled time is ignored and the clip starts at once, unlike Unity, which starts it
        /// at the given AudioSettings.dspTime.
        /// </summary>
        public void PlayScheduled(double time) { PlayDelayed(0f); }

        /// <summary>A one-shot sound plays alongside the clip; the source counts as playing until it ends.</summary>
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_OneShotEnd = Math.Max(m_OneShotEnd, Now + clip.length / Math.Max(0.01f, Math.Abs(m_Pitch)));
        }
        /// <summary>
        /// Does nothing here; Unity creates a temporary object at the position that plays the clip
        /// and is destroyed after it.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

        public void Pause() { if (m_Playing && !m_Paused) { m_Paused = true; m_PausedAt = Now; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_StartTime += Now - m_PausedAt; } }
        public void Stop() { m_Playing = false; m_Paused = false; m_OneShotEnd = float.NegativeInfinity; }
    }
}
