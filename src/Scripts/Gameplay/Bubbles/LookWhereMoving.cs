/*
 * Mirrors the object horizontally whenever its world x movement reverses, by flipping the sign of
 * localScale.x. It starts out assuming it faces right, so the first leftward move flips it; a
 * frame with no change in x flips nothing.
 */
using UnityEngine;

public class LookWhereMoving : MonoBehaviour {
    bool isRight = true;
    float last_x;

    private void Start() {
        last_x = transform.position.x;
    }

    void Update() {
        if (isRight) {
            if (last_x > transform.position.x) {
                var s = transform.localScale;
                s.x *= -1;
                transform.localScale = s;
                isRight = !isRight;
            }
        } else {
            if (last_x < transform.position.x) {
                var s = transform.localScale;
                s.x *= -1;
                transform.localScale = s;
                isRight = !isRight;
            }
        }
        last_x = transform.position.x;
    }
}
