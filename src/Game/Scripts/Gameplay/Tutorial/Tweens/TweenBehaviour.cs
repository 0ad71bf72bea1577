/*
 * Holds the serializable from/to/curve tween settings and the abstract base that TweenSlot drives.
 * TweenSlot calls Apply on each tween with a percent and the elapsed time, and a player or
 * sequencer calls Rewind when it resets.
 */
using System;
using UnityEngine;

[Serializable]
public class TweenParameters<T> {
    public T from;
    public T to;
    public AnimationCurve curve;

    public TweenParameters() {
    }
}

[Serializable]
public class FloatTweenParameters : TweenParameters<float> {
    private bool tRepeat = true;

    /// <summary>
    /// With tRepeat, a percent just outside 0..1 is shifted once: -0.25 becomes 0.75 and 1.5
    /// becomes 0.5, but 2.5 only becomes 1.5.
    /// </summary>
    public float Eval(float t) {
        if (this.tRepeat) {
            if (t < 0) {
                t++;
            }
            if (t > 1) {
                t--;
            }
        }
        
        
        // The curve output is not clamped, so a curve value of 1.2 with from 0 and to 10 gives 12.
        return this.LerpUnclamped(this.from, this.to, this.curve.Evaluate(t));
    }

    private float LerpUnclamped(float a, float b, float t) {
        return t * b + (1 - t) * a;
    }
}

public abstract class TweenBehaviour : GameVisualElement {
    public abstract void Apply(float percent, float time);
    public abstract void Rewind();
}
