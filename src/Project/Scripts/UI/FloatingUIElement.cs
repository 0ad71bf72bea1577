/*
 * Positions a UI element relative to game-world points and animates it between UI positions. Every
 * setter funnels into SetPosFromUI, which calls the inherited SetPos and then records the
 * resulting world position, so RefreshPosUI can later project that stored point back into UI space
 * once the view has changed. Both coroutines advance a normalised time each frame, optionally
 * reshape it with a curve, and finish with a non-moving set to the end point.
 */
using System.Collections;

using UnityEngine;

public class FloatingUIElement : GameUIElement {
    Vector3 latestWorldPos;

    #region SETTERS
    public void SetPosFromUI(Vector3 pUI, bool moving) {
        SetPos(pUI, moving);
        latestWorldPos = transform.position;
    }
    public void SetPosFromWorld(Vector3 pWorld, bool moving = true) {
        SetPosFromUI(GetUIPosFromWorldPos(pWorld), moving);
    }
    public void SetPosFromTransform(Transform tr, bool moving) {
        Vector3 pWorld = GetWorldPosFromTransform(tr);
        SetPosFromWorld(pWorld, moving);
    }
    #endregion

    #region ASSIGNERS
    public void AssignFromTransform() {

    }
    #endregion

    #region GETTERS
    /// <summary>
    /// RectTransform sources live in UI world space, so their position is converted into game-world
    /// space first; other transforms are used as they are.
    /// </summary>
    public static Vector3 GetWorldPosFromTransform(Transform tr) {
        Vector3 worldPos = tr.position;
        if (tr.GetComponent<RectTransform>()) {
            worldPos = UIUtils.UIWorldToGameWorld(tr.position);
        }
        return worldPos;
    }
    public static Vector2 GetUIPosFromTransform(Transform tr) {
        return GetUIPosFromWorldPos(GetWorldPosFromTransform(tr));
    }
    public static Vector2 GetUIPosFromWorldPos(Vector3 pWorld) {
        return UIUtils.WorldToUIPoint(pWorld);
    }
    protected Vector2 LatestUIPos { get { return GetUIPosFromWorldPos(latestWorldPos); } }

    /// <summary>
    /// Re-projects the last stored world point with moving false, so a camera change that alters
    /// the world-to-UI mapping also moves the element.
    /// </summary>
    protected void RefreshPosUI() { SetPos(LatestUIPos, false); }

    protected Vector2 CurrentUISpacePos { get { return GetUIPosFromWorldPos(CurrentWorldPos); } }
    protected Vector3 CurrentWorldPos { get { return UIUtils.RectToWorldPos(uiRectTr); } }
    #endregion

    #region COROUTINES
    public IEnumerator MoveFloatWorldCO(PixelTransform targetTr, float period = 0, Transform fromTr=null, Vector2 deltaMovement= new Vector2(), AnimationCurve curve = null) {
        // A zero period falls back to the configured pulse period; t grows by deltaTime/period, so
        // a period of 0.5 at 60 fps adds about 0.033 per frame, roughly 30 frames.
        if (period == 0) { period = GConfig.I.floatPopPulsePeriod; }
        float t = 0;
        Vector2 startUI = Vector2.zero;
        Vector2 originUI = CurrentUISpacePos;
        Vector2 endUI = Vector2.zero;

        while (t < 1) {
            // With fromTr set, the start is recomputed every frame so the float tracks a moving
            // source, and endUI stays deltaMovement away from it.
            startUI = fromTr != null ? GetUIPosFromTransform(fromTr) : originUI;
            endUI = startUI + deltaMovement;
            t += Time.deltaTime /period;

            // Move actually with a curve
            float time = t;
            if (curve != null) {
                time = curve.Evaluate(t);
            }
            if (targetTr == null) {
                Cat.Debug.LogWarning("Trying to MoveFloatWorldCO a null object!");
            } else {
                SetPosFromUI(Vector3.Lerp(startUI, endUI, time), true);
            }
            yield return null;
        }
        // t usually overshoots 1 on the last frame and a curve may end anywhere, so the element is
        // snapped to endUI with moving false.
        SetPosFromUI(endUI, false);
    }
    public IEnumerator MoveFloatUICO(PixelTransform targetTr, float period = 0, Vector3 fromUIPos = default, Vector3 toUIPos = default, AnimationCurve curve = null) {
        if (period == 0) { period = GConfig.I.floatPopPulsePeriod; }
        float t = 0;
        Vector2 startUI = fromUIPos;
        Vector2 endUI = toUIPos;

        while (t < 1) {
            t += Time.deltaTime /period;

            // Move actually with a curve
            float time = t;
            if (curve != null) {
                time = curve.Evaluate(t);
            }
            if (targetTr == null) {
                Cat.Debug.LogWarning("Trying to MoveFloatWorldCO a null object!");
            } else {
                SetPosFromUI(Vector3.Lerp(startUI, endUI, time), true);
            }
            yield return null;
        }
        SetPosFromUI(endUI, false);
    }
    #endregion
}
