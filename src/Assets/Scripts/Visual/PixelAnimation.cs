/*
 * Moves its transform between a rest position and a fixed offset in step with the shared animation
 * frame index. StartIt captures the transform and rest position and registers with
 * SyncAnimationsHandler, which then calls TickNextFrame. StopIt unregisters and restores the rest
 * position.
 */
using System;
using UnityEngine;

public class PixelAnimation : MonoBehaviour, IAnimation {
    public int period = 1;
    public Vector2Int magnitudo = new Vector2Int(0, 0);
    Ref<Transform> tr;
    Vector3 startPos;

    bool isOn;
    public bool isUI;

    public void StartIt() {
        if (isOn) {
            return;
        }

        isOn = true;
        tr.Set(transform);
        startPos = tr.reference.localPosition;
        SyncAnimationsHandler.I.RegisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
    }

    public void StopIt () {
        if (!isOn) {
            return;
        }

        isOn = false;
        SyncAnimationsHandler.I.UnregisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
        tr.reference.localPosition = startPos;
    }

    public void OnDestroy () {
        SyncAnimationsHandler.I.UnregisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
    }

    public float GetTimer(float time) {
        return time;
    }

    void SetPixelDelta (int dx, int dy) {
        try {
            // UI elements move by raw units; other objects convert pixels to world units through
            // ViewGrid.
            Vector3 newDelta = isUI
            ? new Vector3(dx, dy, 0)
            : new Vector3(ViewGrid.PixelToWorld(dx), ViewGrid.PixelToWorld(dy), 0);
            tr.reference.localPosition = startPos + newDelta;
        } catch (Exception e) {
            SyncAnimationsHandler.I.UnregisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
            Debug.LogError("CANNOT FIND TR FOR PIXEL ANIMATION (removing this)!");
            Debug.LogError(e.ToString());
        }
    }

    public void TickNextFrame (float time, int sharedFrameIndex) {
        // Guards the integer division below, then pauses the editor so the bad setup is noticed.
        if (period == 0) {
            Debug.LogError("CANNOT HAVE 0 AS PERIOD", gameObject);
            Debug.Break();
            return;
        }
        // Alternates every period frames. With period 2, frame indices 0 and 1 give f = 0 and 2
        // and 3 give f = 1, so the offset is either magnitudo or nothing.
        int f = (sharedFrameIndex / period) % 2;
        SetPixelDelta(f * magnitudo.x, f * magnitudo.y);
    }
}
