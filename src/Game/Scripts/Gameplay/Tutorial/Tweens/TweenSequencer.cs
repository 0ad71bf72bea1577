/*
 * Plays all of its TweenSlots at once, each in its own coroutine on this component, stepping each
 * frame the same way TweenPlayer does. Unlike TweenPlayer, Enable does not rewind, so callers call
 * Rewind first, and a zero delay skips the wait entirely.
 */
using UnityEngine;

public class TweenSequencer : MonoBehaviour {
    [Reorderable]
    public TweenSlot[] slots;

    private void OnDisable() {
        StopAllCoroutines();
    }

    public void Rewind() {
        foreach (var slot in this.slots) {
            foreach (var tween in slot.tweens) {
                tween.enabled = false;
                tween.Rewind();
            }        
        }
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator PlaySequenceCO() {
        // PlaySequenceCO ends one frame after starting the slots; the slots keep running because
        // they are started on this component.
        foreach (TweenSlot slot in this.slots) {
            StartCoroutine(PlayCO(slot));
        }

        yield return null;
    }

    System.Collections.IEnumerator PlayCO(TweenSlot slot) {
        foreach (var t in slot.tweens) {
            t.enabled = true;
        }

        if (slot.startOn) {
            slot.ApplyTweens(0, 0, 0);
        }


        if (slot.delay > 0f) {
            yield return new WaitForSeconds(slot.delay);
        }

        float time = 0f;
        float percent = 0f;
        // The run is extended by inPhase times the tween count, in seconds. Example: duration 2,
        // inPhase 0.25 and 3 tweens run until time reaches 2.75.
        var actualDuration = (slot.duration + (slot.inPhase * slot.tweens.Length));
        while (time < actualDuration || slot.repeat) {

            time += Time.deltaTime * slot.speedCurve.Evaluate(percent);
            
            percent = time/slot.duration;
            
            if (slot.repeat) {
                percent = Mathf.Repeat(percent, 1f);
            }

            slot.ApplyTweens(percent, time, slot.inPhase);
            yield return null;
        }

        // The last call gives every tween percent 1 with no phase offset, however far the
        // staggered tweens got.
        slot.ApplyTweens(1f, time, 0);
    }

    public void Enable() {
        this.enabled = true;
        StartCoroutine(PlaySequenceCO());
    }

    public void Disable() {
        this.enabled = false;
        this.StopAllCoroutines();
    }
}
