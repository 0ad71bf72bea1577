/*
 * Keeps a static instance that drives every registered SineMove with one shared sine value each
 * frame, and offers small static helpers for angles, 2D distance and rounding.
 */
using System.Collections.Generic;
using UnityEngine;

public class MathController : MonoBehaviour {
    public static MathController Instance;
    public List<SineMove> registeredSineMoves = new List<SineMove>();
    public float frequency = 0.5f;

    private float t;

    private void Awake() {
        Instance = this;
    }

    void Update() {
        t += Time.deltaTime;
        foreach (var m in registeredSineMoves) {
            // Example: frequency 0.5 gives a period of 4π, about 12.6 seconds. A registered
            // SineMove's own frequency and phase are not used on this path.
            m.SetValue(Mathf.Sin(t*frequency));
        }
    }
    
    public static float Rads2Degrees(float rads) {
        return (rads / Mathf.PI) * 180f;
    }

    public static float Degrees2Rads(float degrees) {
        return (degrees / 180f) * Mathf.PI;
    }

    /// <summary>
    /// z is zeroed on the by-value copies, so the caller's vectors are unchanged.
    /// </summary>
    public static float DistanceSquared2D(Vector3 p1, Vector3 p2) {
        p1.z = 0f;
        p2.z = 0f;

        return Vector3.SqrMagnitude(p1 - p2);
    }

    /// <summary>
    /// Example: v 0.37 with 4 steps gives RoundToInt(1.48) = 1, so 0.25. Halves round to even, so
    /// 0.625 gives 2.5, which rounds to 2, giving 0.5.
    /// </summary>
    public static float DiscretizeValue(float v, int nDiscretizations) {
        return Mathf.RoundToInt(v * nDiscretizations) / (1f * nDiscretizations);
    }
}
