/*
 * Moves its transform to a target world position at a fixed speed given in pixels per second.
 * MoveToCO takes the target from a pivot. MoveCO re-reads CurrentTargetPos every frame, so
 * changing it mid-move redirects the motion.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MoveFloat : GameUIElement {
    public int Speed = 500;
    public AnimationCurve SpeedCurve;
    
    public Vector3 CurrentTargetPos;
    
    public System.Collections.IEnumerator MoveToCO(Transform pivot) {
        CurrentTargetPos = pivot.position;
        yield return StartCoroutine(MoveCO());
    }

    public void ForceTo(Transform pivot) {
        this.transform.position = pivot.position;
    }

    public void Move() {
        StartCoroutine(MoveCO());
    }

    public System.Collections.IEnumerator MoveCO() {
        var fromWorldPos = this.transform.position;
        float t = 0f;
        while (t < 1f) {
            float magnitude = (CurrentTargetPos - fromWorldPos).magnitude;
            float f = ViewGrid.PixelToWorld(this.Speed);
            
            // t advances by speed over distance, so the move lasts distance divided by speed: if
            // PixelToWorld(Speed) were 5 and the distance 2, it would take 0.4 seconds. A zero
            // distance divides to infinity, clamps to 1 and ends the move in one frame.
            t += (Time.deltaTime * f) / magnitude;
            t = Mathf.Clamp01(t);
            // Interpolation is done in Vector2, so z is 0 while moving; the final line restores
            // the target's full position.
            Vector2 pos = Vector2.Lerp(fromWorldPos, CurrentTargetPos, t);
            this.transform.position = pos;
            yield return null;
        }
        this.transform.position = CurrentTargetPos;
    }
}
