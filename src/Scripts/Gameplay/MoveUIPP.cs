/*
 * Slides a UI element's anchored position in a constant direction per second, tracked in the
 * element's smooth position. Awake seeds that smooth position from the current anchored position
 * and stores it and the direction as the start state. ResetPosition restores that state, and so
 * does every OnEnable when resetOnEnable is set.
 */
using UnityEngine;

public class MoveUIPP : GameUIElement {

    public bool resetOnEnable = true;
    public Vector2 direction;
    private Vector2 start;
    private Vector2 startDirection;

    public override void Awake() {
        base.Awake();
        
        this.startDirection = this.direction;
        this.SetPos(uiRectTr.anchoredPosition, false);
        this.start = this.SmoothPos;
        ResetPosition();
    }

    private void OnEnable() {
        if (resetOnEnable) {
            ResetPosition();
        }
    }

    public void ResetPosition() {
        SetPos(start, false);
        direction = startDirection;
    }

    private void Update() {
        
        var p = (Vector2)this.SmoothPos + (direction * Time.deltaTime);
        
        
        
        
        SetPos(p, true);
    }
}
