/*
 * Makes an object drift randomly around a target point in local space. Each frame a coroutine
 * nudges a velocity by a random vector, caps its speed, steers it back when the object is farther
 * than radius from the target, and moves both object and target by addedVelocity. OnEnable
 * re-anchors the target at the current position, and AddToSmoothPos shifts position and target
 * together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConstrainedWander : MonoBehaviour {
    public float radius = 1f;
    public float maxSpeed = 0.1f;
    public Vector3 addedVelocity = Vector3.zero;

    private Vector3 targetPos;

    private Ref<Transform> trRef;
    private Coroutine movementCo;
    private Vector3 smoothPos;

    /// <summary>
    /// Start and OnEnable both call StartIt; the null check on movementCo keeps only one loop
    /// running.
    /// </summary>
    public void Start() {
        if (trRef.isNull) {
            trRef.Set(this.transform);
        }
        StartIt();
    }

    private void OnEnable() {
        if (trRef.isNull) {
            trRef.Set(this.transform);
        }
        targetPos = trRef.r.localPosition;
        StartIt();
    }

    private void OnDisable() {
        StopIt();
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

    IEnumerator UpdateCO() {
        Vector3 v = Vector3.zero;
        smoothPos = trRef.r.localPosition;

        while (true) {
            var pos = smoothPos;


            Vector2 circle = UnityEngine.Random.insideUnitCircle;
            Vector3 dWander = new Vector3(circle.x, circle.y);
            v += dWander * Time.deltaTime;
            // The move uses the velocity from before this frame's speed cap, so one frame can
            // travel slightly faster than maxSpeed.
            pos += Vector3.ClampMagnitude(v * Time.deltaTime, 10f);


            if (v.sqrMagnitude > (maxSpeed * maxSpeed)) {
                v = v.normalized * maxSpeed;
            }

            // The pull is added to velocity, not to position, so the object can overshoot the
            // radius before it comes back. Example: with the target at the origin, the object at
            // (2,0), radius 1 and deltaTime 0.02, v.x drops by 0.04.
            if ((pos - targetPos).sqrMagnitude > (radius * radius)) {
                v += Time.deltaTime * (targetPos - pos);
            }


            Vector3 d = addedVelocity * Time.deltaTime;
            d = Vector3.ClampMagnitude(d, 10f);

            targetPos += d;
            pos += d;


            smoothPos = pos;
            trRef.r.localPosition = smoothPos;
            yield return null;
        }
    }

    public void AddToSmoothPos(Vector3 v) {
        smoothPos += v;
        targetPos += v;
        // The loop writes the raw position, but this method writes through ViewGrid.AlignWorld;
        // the loop picks up the shifted smoothPos on the next frame.
        trRef.r.localPosition = ViewGrid.AlignWorld(smoothPos);
    }
}
