/*
 * Provides a coroutine that slides a transform linearly by a local offset over a period. It is
 * reached through a static instance set in Awake, so the last TweenEngine to wake is the reachable
 * one.
 */
using System.Collections;
using UnityEngine;

public class TweenEngine : MonoBehaviour {
    public static TweenEngine Instance;

    private void Awake() {
        Instance = this;
    }

    public System.Collections.IEnumerator AnimateLocalPositionCO(Transform targetTr, Vector3 toLocalPos, float period = 0.5f) {
        Vector3 startPos = targetTr.localPosition;
        // toLocalPos is an offset added to the current local position, not a target.
        Vector3 endPos = startPos + toLocalPos;
        float t = 0f;
        while (t < 1f) {
            t += Time.deltaTime / period;
            float v = t;

            // t can pass 1 on the last frame; Vector3.Lerp clamps it, and the line after the loop
            // snaps to endPos exactly.
            targetTr.localPosition = Vector3.Lerp(startPos, endPos, v);
            yield return null;
        }

        targetTr.localPosition = endPos;
    }
}
