/*
 * Plays one TweenSlot. Enable rewinds every tween and starts a coroutine that enables them,
 * optionally applies percent 0 at once, and waits the slot's delay. Each frame it then advances
 * time by deltaTime times the speed curve at the current percent and feeds percent and time to
 * TweenSlot.ApplyTweens. A last call applies percent 1 with no phase offset. Disabling the
 * component, Rewind or Disable stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class TweenPlayer : MonoBehaviour {
    public bool autoPlay;
    
    public TweenSlot slot;

    private void OnDisable() {
        StopAllCoroutines();
    }

    public void Rewind() {
        foreach (var t in this.slot.tweens) {
            t.enabled = false;
            t.Rewind();
        }
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator PlaySequenceCO() {
        yield return StartCoroutine(PlayCO());
    }

    System.Collections.IEnumerator PlayCO() {
        foreach (var t in this.slot.tweens) {
            t.enabled = true;
        }

        if (slot.startOn) {
            this.slot.ApplyTweens(0, 0, 0);
        }

        yield return new WaitForSeconds(slot.delay);

        float time = 0f;
        float percent = 0f;
        
        while (percent < 1f) {
            
            
            
            // A speed curve value of 2 runs the slot twice as fast; a value of 0 at the current
            // percent stops time from advancing.
            time += Time.deltaTime * this.slot.speedCurve.Evaluate(percent);
                
            
            percent = time / this.slot.duration;
            // With repeat the percent wraps into 0..1, so the loop never ends by itself and only
            // stopping the coroutines ends it.
            if (this.slot.repeat) {
                percent = Mathf.Repeat(percent, 1f);
            }

            
            this.slot.ApplyTweens(percent, time, slot.inPhase);
            yield return null;
        }

        this.slot.ApplyTweens(1f, time, 0);
    }

    private void OnEnable() {
        if (autoPlay) {
            Enable();    
        }
    }

    public void Enable() {
        Rewind();
        this.enabled = true;
        StartCoroutine(PlaySequenceCO());
    }

    public void Disable() {
        this.enabled = false;
        this.StopAllCoroutines();
    }
}
