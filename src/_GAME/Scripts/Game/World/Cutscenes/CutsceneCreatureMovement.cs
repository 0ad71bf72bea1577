/*
 * Moves a CutsceneCreature along a direction at a pixel-based speed. It can start after a delay,
 * reverse every few seconds with a pause at each reversal, and stop after a set time.
 */
using UnityEngine;
using System.Collections;

public class CutsceneCreatureMovement : MonoBehaviour {
    [Header("Parameters")]
    public Vector3 direction;
    public int pixelSpeed;
    public float invertEvery;
    public float startAfterTime;
    public float stopAfterTime;
    public float pauseAtInversion = 1f;
    private CutsceneCreature creature;
    private Vector3 targetPosition;
    private float t = 0f;

    /// <summary>
    /// targetPosition starts at the object's position and accumulates every offset from then on.
    /// </summary>
    void Awake() {
        creature = GetComponent<CutsceneCreature>();
        targetPosition = transform.position;
        creature.SetPos(transform.position, false);
        if (startAfterTime > 0)
            Invoke("StartIt", startAfterTime);
        else
            StartIt();
    }

    void StartIt() {
        StartCoroutine(MoveCO());
    }

    IEnumerator MoveCO()
    {
        float elapsed = 0f;
        while (true)
        {
            t += Time.deltaTime;
            elapsed += Time.deltaTime;
            bool inverting = false;
            if (invertEvery > 0 && t > invertEvery)
            {
                // Subtracting invertEvery rather than resetting keeps the leftover time, so later
                // reversals stay on schedule.
                t -= invertEvery;
                direction = -direction;
                inverting = true;
            }

            // pixelSpeed is scaled by 1/64, so a speed of 64 moves one unit per second along
            // direction.
            var offset = pixelSpeed * 0.015625f * direction * Time.deltaTime;
            targetPosition += offset;

            creature.SetPos(targetPosition);

            yield return null;

            // The pause comes after the frame's yield, and its length is never added to elapsed,
            // so pauses extend the total run time beyond stopAfterTime.
            if (pauseAtInversion > 0 && inverting)
                yield return new WaitForSeconds(pauseAtInversion);

            if (stopAfterTime > 0 && elapsed > stopAfterTime)
            {
                yield break;
            }

            // Facing is taken from the object's position plus direction, after any reversal.
            creature.LookTowards(this.transform.position + direction);
        }
    }
}
