/*
 * Drives an object's local x and y from per-axis float tweens each time Apply gets a percent, and
 * can multiply both by a rise factor that depends on elapsed time. Awake records the starting
 * local position, and Rewind restores it. Every position change goes through SetSmoothPos, which
 * stores the value on pixelTransform before passing it to SetLocalPos.
 */
using UnityEngine;

public class LocPosTween : TweenBehaviour {
    [Header("Base")]
    public bool lerpX = true;
    public bool lerpY = true;
    public FloatTweenParameters xParams;
    public FloatTweenParameters yParams;

    /// <summary>
    /// Only x and y are ever written, and only by Apply, so z and any axis that is not lerped stay
    /// at zero rather than at startPos.
    /// </summary>
    private Vector3 smoothPos;
    private Vector3 startPos;

    [Header("Rise")]
    public bool rise;
    public float risePeriod = 1f;
    public bool riseRepeat;
    public FloatTweenParameters riseTweenParameters;
    public FloatTweenParameters riseTweenRepeat;
    private float risePercent;

    public void Awake() {
        startPos = this.transform.localPosition;
        SetSmoothPos(this.transform.localPosition);
    }

    public override void Apply(float percent, float time) {
        gameObject.SetActiveFast(true);

        if (this.lerpX) {
            this.smoothPos.x = this.xParams.Eval(percent);
        }
        if (this.lerpY) {
            this.smoothPos.y = this.yParams.Eval(percent);
        }

        if (rise) {
            // Example: risePeriod 2 and time 3 give 1.5. Without riseRepeat this clamps to 1; with
            // riseRepeat, riseTweenRepeat gets Mathf.Repeat(1.5, 1) = 0.5.
            risePercent = time / risePeriod;
            float riseValue = 0f;
            if (risePercent < 1f || (this.riseRepeat == false)) {
                risePercent = Mathf.Clamp01(risePercent);
                riseValue = this.riseTweenParameters.Eval(risePercent);
            } else {
                riseValue = this.riseTweenRepeat.Eval(Mathf.Repeat(risePercent, 1f));
            }
            

            // The rise value scales the axis value already evaluated, so a riseValue of 0 puts a
            // lerped axis at 0 and a riseValue of 1 leaves it unchanged.
            if (this.lerpX) {
                this.smoothPos.x *= riseValue;
            }
            if (this.lerpY) {
                this.smoothPos.y *= riseValue;
            }
        }
        
        
        SetSmoothPos(this.smoothPos);
    }

    public override void Rewind() {
        this.risePercent = 0f;
        SetSmoothPos(this.startPos);
    }

    private void SetSmoothPos(Vector3 localPosition) {
        this.pixelTransform.smoothLocalPos = localPosition;
        SetLocalPos(this.pixelTransform.smoothLocalPos, true);
    }
}
