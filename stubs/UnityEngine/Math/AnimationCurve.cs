// Stand-in for the Unity engine (UnityEngine): AnimationCurve, keys evaluated by cubic Hermite interpolation
// (clamped before the first and after the last key; an infinite tangent makes the segment a step).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>(); // the keys in time order, as Unity serializes them

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set { m_Curve.Clear(); if (value != null) foreach (var key in value) m_Curve.Insert(InsertIndex(key.time), key); }
        }
        public int length => m_Curve.Count;
        public Keyframe this[int index] => m_Curve[index];

        int InsertIndex(float time) { int i = m_Curve.Count; while (i > 0 && m_Curve[i - 1].time > time) i--; return i; }
        int IndexOfTime(float time, int skip = -1) { for (int i = 0; i < m_Curve.Count; i++) if (i != skip && m_Curve[i].time == time) return i; return -1; }

        public int AddKey(Keyframe key)
        {
            if (IndexOfTime(key.time) >= 0) return -1;
            int i = InsertIndex(key.time);
            m_Curve.Insert(i, key);
            return i;
        }
        // Adds a key with a smooth tangent: the slope between its neighbours.
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i < 0) return i;
            Keyframe a = m_Curve[i > 0 ? i - 1 : i], b = m_Curve[i < m_Curve.Count - 1 ? i + 1 : i];
            float slope = b.time != a.time ? (b.value - a.value) / (b.time - a.time) : 0f;
            m_Curve[i] = new Keyframe(time, value, slope, slope);
            return i;
        }
        public int MoveKey(int index, Keyframe key)
        {
            if (IndexOfTime(key.time, index) >= 0) key.time = m_Curve[index].time;
            m_Curve.RemoveAt(index);
            int i = InsertIndex(key.time);
            m_Curve.Insert(i, key);
            return i;
        }
        public void RemoveKey(int index) => m_Curve.RemoveAt(index);

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            if (time <= m_Curve[0].time || n == 1) return m_Curve[0].value;
            // Times past either end always clamp to the end key's value here. Unity's preWrapMode
            // and postWrapMode, which can make a curve loop or ping-pong there, do not exist in
            // this stub.
            if (time >= m_Curve[n - 1].time) return m_Curve[n - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe a = m_Curve[i - 1], b = m_Curve[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => timeStart == timeEnd ? new AnimationCurve(new Keyframe(timeStart, valueStart))
             : new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }
    }
}
