/*
 * Each frame while enabled, checks this object's world position against an x threshold and a y
 * threshold. When the object is within 0.5 of one, it shifts the referenced Move's local position
 * by that axis's jump.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportAtThreshold : MonoBehaviour {
    public Move moveReference;

    public float xThreshold;
    public bool xEnabled;
    public float xJump = 100f;

    public float yThreshold;
    public bool yEnabled;
    public float yJump = 100f;

    public const float closeThreshold = 0.5f;

    private Coroutine movementCo;
    


    private void OnEnable() {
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

        while (true) {
            if (xEnabled) {
                // Example: xThreshold -10 and xJump 20 move the Move 20 units right while this
                // object's x is between -10.5 and -9.5. If the jump leaves the object inside that
                // band, it jumps again on the next frame.
                if (Mathf.Abs(transform.position.x - xThreshold) < 0.5f) {
                    // The shift starts from the Move's transform local position, not from any
                    // smooth position.
                    moveReference.SetLocalPos(moveReference.transform.localPosition + (Vector3.right*xJump), false);
                }
            }
            if (yEnabled) {
                if (Mathf.Abs(transform.position.y - yThreshold) < 0.5f) {
                    moveReference.SetLocalPos(moveReference.transform.localPosition + (Vector3.up*yJump), false);
                }
            }
            yield return null;
        }
    }
}
