// Stand-in for the Unity engine (UnityEngine): Gradient with colour and alpha keys, GradientColorKey, GradientAlphaKey, GradientMode.
// Blend interpolates between keys; Fixed gives each key's value to the stretch up to that key.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_Color.Clone(); set => m_Color = Sorted(value, c => c.time); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_Alpha.Clone(); set => m_Alpha = Sorted(value, a => a.time); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var r = keys == null ? new T[0] : (T[])keys.Clone();
            Array.Sort(r, (p, q) => time(p).CompareTo(time(q)));
            return r;
        }

        // Index of the key after time t (or the last), and the blend weight from the key before it.
        int Find<T>(T[] keys, Func<T, float> time, float t, out float w)
        {
            w = 1f;
            int i = 0;
            while (i < keys.Length - 1 && time(keys[i]) < t) i++;
            if (i > 0 && mode != GradientMode.Fixed)
            {
                float t0 = time(keys[i - 1]), t1 = time(keys[i]);
                w = t1 > t0 ? Mathf.Clamp01((t - t0) / (t1 - t0)) : 1f;
            }
            return i;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white; float a = 1f;
            if (m_Color.Length > 0)
            {
                int i = Find(m_Color, k => k.time, time, out float w);
                // PerceptualBlend is blended here like Blend, straight in RGB, while Unity blends
                // that mode in a perceptual colour space.
                c = w < 1f ? Color.LerpUnclamped(m_Color[i - 1].color, m_Color[i].color, w) : m_Color[i].color;
            }
            if (m_Alpha.Length > 0)
            {
                int i = Find(m_Alpha, k => k.time, time, out float w);
                a = w < 1f ? Mathf.LerpUnclamped(m_Alpha[i - 1].alpha, m_Alpha[i].alpha, w) : m_Alpha[i].alpha;
            }
            c.a = a;
            return c;
        }
    }
}
