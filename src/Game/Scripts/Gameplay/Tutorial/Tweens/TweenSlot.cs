/*
 * Groups tweens that share a duration, speed curve, delay and repeat flag, and applies one percent
 * to all of them, delaying each later tween by inPhase.
 */
using System;
using UnityEngine;

[Serializable]
public class TweenSlot {
    [Reorderable]
    public TweenBehaviour[] tweens;
    public float duration;
    public AnimationCurve speedCurve;
    public float delay;
    public bool repeat;
    public float inPhase = 0f;
    public bool startOn;
    public bool tClamp = true;

    public void ApplyTweens(float percent, float t, float inPhase) {
        for (var i = 0; i < this.tweens.Length; i++) {
            var tween = this.tweens[i];
            // Example: percent 0.6 and inPhase 0.2 give 0.6, 0.4, 0.2 and 0 to the first four
            // tweens. A fifth would get -0.2, clamped to 0 when tClamp is set.
            float tApplied = percent - (inPhase * i);
            if (tClamp) {
                tApplied = Mathf.Clamp01(tApplied);
            }
            tween.Apply(tApplied, t);
        }    
    }
}
