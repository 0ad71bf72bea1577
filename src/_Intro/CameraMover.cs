/*
 * Moves the camera from its position to a goal along GConfig's animation curve, with progress t
 * advanced by speed times frame time, so a move lasts 1 / speed seconds: speed 0.5 gives 2
 * seconds. OnArrivedAtPosition fires once per completed move, while ForcePos jumps and cancels
 * without firing it. Every position goes through SetPos, which also drives stillUI and uses
 * PixelTransform in pixel-perfect mode.
 */
using System;
using UnityEngine;

public class CameraMover : MonoSingleton<CameraMover> {

    private PixelTransform pTransform;
    public static CameraMover Instance;
    public GameUIElement stillUI;

    public Action OnArrivedAtPosition;

    private bool Verbose { get { return DConfig.I.cameraMoverVerbose; } }
    private bool isPixelPerfect { get { return GConfig.I.pixelPerfectCamera; } }
    private float defaultCameraSpeed { get { return GConfig.I.cameraMovementSpeed; } }
    private AnimationCurve animCurve { get { return GConfig.I.cameraMoverCurve; } }

    private float currentSpeed;
    private Vector3 posFrom;
    private Vector3 posTo;
    private bool _isMoving;
    public bool IsMoving { get { return _isMoving; } }
    private float t;

    public void Awake(){
        Instance = this;
        _isMoving = false;
        t = 0f;
    }

    /// <summary>
    /// Speed -1 means the GConfig default; the goal's z is replaced with the current z.
    /// </summary>
    public void GoTo(Vector3 pos, float speed = -1f){
        if (speed == -1f) speed = defaultCameraSpeed;
        currentSpeed = speed;
        posFrom = transform.position;
        posTo = pos;
        posTo.z = posFrom.z;
        StartMoving();
    }
    public void GoToZeroPos(float speed = -1f) {
        // Already at the origin: no move and no arrival event.
        if (transform.position == Vector3.zero) return;
        if (speed == -1f) speed = defaultCameraSpeed;
        currentSpeed = speed;
        posFrom = transform.position;
        posTo = Vector3.zero;
        posTo.z = posFrom.z;
        StartMoving();
    }

    public void ForcePos(Vector3 p) {
        if(Verbose)Debug.Log("Camera mover - forcing pos "+p.ToString());
        p.z = Config.CAMERA_DEPTH;
        SetPos(p);
        StopMoving();
    }

    private void StartMoving() {
        if(Verbose)Debug.Log("Camera mover - moving from "+posFrom.ToString()+" to "+posTo.ToString());
        _isMoving = true;
        t = 0f;
    }
    private void StopMoving(){
        _isMoving = false;
        t = 0f;
    }

    private void LateUpdate(){
        if (!_isMoving) return;
        t += Time.deltaTime * currentSpeed;

        float animV = animCurve.Evaluate(t);
        Vector3 posNow = Vector3.Lerp(posFrom, posTo, animV);

        SetPos(posNow, true);

        // Snaps exactly to posTo in case the curve does not end at 1. StopMoving runs before the
        // event, so a handler can start a new GoTo without it being reset.
        if(t >= 1f){
            t = 1f;
            SetPos(posTo);
            StopMoving();
            if (OnArrivedAtPosition != null) OnArrivedAtPosition();
        }
    }

    void SetPos(Vector3 p, bool moving = false){
        if(pTransform == null) pTransform = GetComponent<PixelTransform>();
        if(stillUI != null)
        {
            Vector3 rawP = p;
            // stillUI gets y negated and divided by this constant; x and z pass through unchanged.
            rawP.y = -rawP.y / 0.015625f;
            stillUI.SetPos(rawP, moving);
        }

        if (isPixelPerfect)
            pTransform.SetPos(p, moving);
        else
            transform.position = p;
    }

}
