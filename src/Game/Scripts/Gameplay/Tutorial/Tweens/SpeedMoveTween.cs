/*
 * Moves an object at a velocity scaled by a curve of the tween percent: each Apply adds direction
 * times deltaTime times the curve value to the smooth local position. With awayFromCenter,
 * OnEnable points the direction from the screen centre's world point towards the object and keeps
 * the original length.
 */
using System;
using UnityEngine;

public class SpeedMoveTween : TweenBehaviour {
    public Vector2 direction;
    public bool awayFromCenter;
    public AnimationCurve curve;

    private float dirMagnitudo;
    

    public void OnEnable() {
        // The first direction length that is not near zero is cached once, so later enables that
        // overwrite direction keep the same speed.
        if (Math.Abs(dirMagnitudo) < 0.001f) {
            dirMagnitudo = this.direction.magnitude;
        }
        var localPos = this.transform.localPosition;
        
        SetLocalPos(localPos, false);
        
        if (awayFromCenter) {
            direction = (this.transform.position - 
                         Game.I.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0)))
                .normalized * dirMagnitudo;
        }
    }

    public override void Apply(float percent, float time) {
        gameObject.SetActiveFast(true);
        var curveT = this.curve.Evaluate(percent);
        pixelTransform.smoothLocalPos += (Vector3)direction * Time.deltaTime * curveT;
        SetLocalPos(pixelTransform.smoothLocalPos, true);
    }

    public override void Rewind() {
    }
}
