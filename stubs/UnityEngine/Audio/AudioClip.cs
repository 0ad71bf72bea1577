// Stand-in for the Unity engine (UnityEngine): AudioClip (a length in samples at a frequency, its sample data kept
// when set) and AudioListener (the global volume and pause).
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public sealed partial class AudioClip : Object
    {
        [NonSerialized] float[] m_Data;

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        /// <summary>
        /// These give fixed answers, so every clip counts as decompressed and loaded, whereas in
        /// Unity they follow the clip's import settings and loading.
        /// </summary>
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0) throw new ArgumentException("Invalid clip parameters");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++) { int k = offsetSamples * channels + i; data[i] = k < m_Data.Length ? m_Data[k] : 0f; }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length && offsetSamples * channels + i < m_Data.Length; i++) m_Data[offsetSamples * channels + i] = data[i];
            return true;
        }
    }

    public sealed partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
