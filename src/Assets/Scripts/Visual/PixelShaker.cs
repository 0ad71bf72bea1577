/*
 * Shifts its object sideways between its rest position and range steps of 0.015625, driven by the
 * time SyncAnimationsHandler passes while registered. StopShaking unregisters and restores the
 * rest position.
 */
using UnityEngine;

public class PixelShaker : MonoBehaviour, IAnimation {
    public float frequency = 1;
    public int range = 1;
    Vector3 startPos;

    bool isShaking;

    public void StartShaking () {
        if (isShaking) {
            return;
        }

        isShaking = true;
        startPos = transform.localPosition;
        SyncAnimationsHandler.I.RegisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
    }

    public void StopShaking () {
        if (!isShaking) {
            return;
        }

        isShaking = false;
        SyncAnimationsHandler.I.UnregisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
        transform.localPosition = startPos;
    }

    public void OnDestroy () {
        if (isShaking) {
            SyncAnimationsHandler.I.UnregisterAnim(this, SpriteSwapAnimation.AnimSpeed.basic);
        }
    }

    public float GetTimer(float time) {
        return time;
    }

    void SetPixelDelta (int delta) {
        transform.localPosition = startPos + Vector3.right * 0.015625f * delta;
    }

    public void TickNextFrame (float time, int sharedFrameIndex) {
        // Adding the world x offsets the phase, so shakers at different positions do not move
        // together.
        time += transform.position.x;
        float delta = ((time*frequency)%2);
        // The cast applies to delta before range is multiplied. Time 1.3 with frequency 1 gives
        // delta 1.3, cast to 1 step times range; times between 0 and 1 give 0.
        SetPixelDelta((int)delta * range);
    }
}
