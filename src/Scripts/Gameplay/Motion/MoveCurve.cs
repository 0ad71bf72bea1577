/*
 * Plays a one-shot movement from a start point along direction, scaled by a curve sampled over
 * period seconds, and writes each position through ViewGrid.Align. Awake captures start and the
 * original direction and starts the move. Show starts the move again only when none is running,
 * and Hide stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveCurve : MonoBehaviour {
    public Vector3 direction;
    public AnimationCurve curve;
    public float period;

    private Vector3 start;
    private Vector3 startDirection;
    private Transform tr;
    private Coroutine movementCo;
    private Vector3 smoothLocalPosition;

    public void Awake() {
        tr = this.transform;
        startDirection = this.direction;
        start = this.transform.localPosition;
        ResetPosition();
        Show();
    }

    public void ResetPosition() {
        SetLocalPos(start);
        direction = startDirection;
    }




    public void Hide() {
        this.gameObject.SetActiveFast(false);
        StopIt();
    }

    public void Show() {
        this.gameObject.SetActiveFast(true);
        StartIt();
    }



    IEnumerator UpdateCO() {

        float t = 0f;
        while (t < 1f) {
            // t can pass 1 on the last frame, so the last sample may fall past the curve's end; no
            // final snap follows.
            t += Time.deltaTime / period;
            SetLocalPos(start + direction * curve.Evaluate(t));
            yield return null;
        }
        // Clearing the handle at the end lets the next StartIt replay the move from start.
        movementCo = null;
    }

    private void OnDisable() {
        // The handle is dropped whenever the component is disabled, so the next StartIt always
        // starts a new coroutine.
        movementCo = null;
    }


    public void StartIt() {
        if (movementCo == null) {
            movementCo = StartCoroutine(UpdateCO());
        }
    }

    public void StopIt() {
        if (movementCo != null) {
            StopCoroutine(movementCo);
            movementCo = null;
        }
    }

    public void SetLocalPos(Vector3 p) {
        smoothLocalPosition = p;
        tr.localPosition = ViewGrid.Align(smoothLocalPosition, true);
    }
}
