/*
 * Moves an object each frame, either at a constant velocity or along an elastic curve outward from
 * a start point. Unless forced, Initialise runs once per lifetime: it captures the start position,
 * resets working copies of direction and pixel speed, and shows the element. Show and Hide turn
 * the per-frame Update on and off by enabling or disabling the component.
 */
using System;
using UnityEngine;

public class Move : GameVisualElement {
    public Vector3 direction;
    public int pixelsSpeed = 1;
    public bool usePixels;
    public bool elastic;
    public AnimationCurve elasticCurve;
    public float elasticPeriod;
    public float elasticReach;

    /// <summary>
    /// These are working copies; ResetPosition resets them from direction and pixelsSpeed.
    /// </summary>
    protected Vector3 currentDirection;
    protected int currentPixelSpeed;
    private Vector3 start;
    private bool _initialised;
    private float t;

    public void OnEnable() {
        Initialise();
    }

    /// <summary>
    /// Unlike OnEnable, this re-captures start even after Initialise has already run.
    /// </summary>
    public void ReinitialisePosition() {
        start = this.transform.localPosition;
        ResetPosition();
    }

    public void Initialise(bool force = false) {
        if (!force) {
            if (_initialised) {
                return;
            }
        }

        _initialised = true;
        start = this.transform.localPosition;
        ResetPosition();
        this.Show();
    }

    public void ResetPosition() {
        t = 0f;
        SetLocalPos(start, false);
        currentDirection = direction;
        currentPixelSpeed = pixelsSpeed;
        
    }




    public override void Hide() {
        base.Hide();
        this.enabled = false;
        StopIt();
    }

    public override void Show() {
        base.Show();
        StartIt();
    }

    private void Update() {


        var d = currentDirection;
        Vector3 p;
        if (elastic) {

            t += Time.deltaTime / elasticPeriod;
            // Purely vertical directions use 25/32 of elasticReach and all others use 1.0625 of
            // it; with elasticReach 32 that gives 25 and 34.
            float reach = Math.Abs(currentDirection.x) < 0.0001f ? elasticReach * 25f / 32f : elasticReach * 1.0625f;
            // t is not wrapped, so after one elasticPeriod the curve's own wrap mode decides the
            // offset.
            p = start + (currentDirection.normalized * (elasticCurve.Evaluate(t) * reach));

        } else {
            // In pixel mode only the direction is kept, and the speed per second becomes
            // currentPixelSpeed converted by ViewGrid.PixelToWorld.
            if (usePixels) {
                d = d.normalized * ViewGrid.PixelToWorld(currentPixelSpeed);
            }

            p = pixelTransform.smoothLocalPos + d * Time.deltaTime;
        }


        SetLocalPos(p, true);
    }

    void StartIt() {
        this.enabled = true;
    }

    void StopIt() {
        this.enabled = false;
    }
}
