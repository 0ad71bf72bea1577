/*
 * Pins a UI element to a target transform plus a game-space offset from LateUpdate, either every
 * frame or only on frames when CameraZoomer reports a move. FollowStep switches the component off
 * as soon as the target is null.
 */
using UnityEngine;

public class FollowTransformUI : AbstractVisualKeeper {
    private Transform targetTr;
    RectTransform rectTr;
    public bool followOnlyOnCameraMovement;
    public bool keepInsideScreen = true; 

    Coroutine followCO;
    Vector3 gameOffset;

    private void Awake() {
        rectTr = GetComponent<RectTransform>();
    }

    public void SetFollowing(Transform _targetTr, Vector3 _gameOffset=new Vector3(), bool noStep = false) {
        enabled = true;
        targetTr = _targetTr;
        gameOffset = _gameOffset;

        if (!noStep) {
            // If enabling above triggered OnEnable, it ran before targetTr was assigned, so a new
            // target's first placement comes from this call unless noStep is set.
            if (isActiveAndEnabled) {
                FollowStep();
            }
        }
    }

    public void StopFollowing() {
        enabled = false;
        targetTr = null;
    }

    private void OnEnable() {
        if (targetTr != null) {
            FollowStep();
        }
    }

    private void LateUpdate() {
        if (!followOnlyOnCameraMovement || CameraZoomer.JustMoved) {
            FollowStep();
        }
    }

    void FollowStep() {
        if (targetTr == null) {
            enabled = false;
            return;
        }
        bool isUITarget = targetTr is RectTransform;
        UIUtils.FollowPosFromUI(rectTr, targetTr.position + gameOffset, keepInsideScreen, isUITarget);
    }
}
