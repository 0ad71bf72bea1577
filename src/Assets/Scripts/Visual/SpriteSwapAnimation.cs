using System;
using UnityEngine;
using UnityEngine.UI;

// A looping animation made of sprites swapped in turn, ticked by SyncAnimationsHandler at the shared rate of its speed.
// It draws on its own SpriteRenderer (or Image), or on its SpriteSwapAnimator's when played by one.
public class SpriteSwapAnimation : MonoBehaviour, IAnimation {
    public enum AnimSpeed { basic, fast, fastest }

    public string animationName;
    public Sprite[] frames;
    public AnimSpeed animSpeed = AnimSpeed.basic;
    // Counts its frames from the time it was enabled, framesPerSecond of them per second, instead of the shared ticks
    public bool usePlayTime;
    public int framesPerSecond = 4;
    public bool automaticallyStart;
    public float speedUp = 1f;
    public float tickSpeed = 1f;

    [NonSerialized] public Action<AnimChoice, int> onAnimationSwap;

    [NonSerialized] private SpriteSwapAnimator animator;
    [NonSerialized] private bool isOn;
    [NonSerialized] private float startTime;
    [NonSerialized] private int frameIndex = -1;

    public bool IsOn => isOn;
    public int FrameIndex => frameIndex;
    public AnimChoice Choice => Enum.TryParse(animationName, true, out AnimChoice c) ? c : AnimChoice.NONE;

    void Start() {
        if (automaticallyStart) EnableAnimation();
    }

    void OnDestroy() {
        DisableAnimation();
    }

    public void EnableAnim(bool choice) {
        if (choice) EnableAnimation();
        else DisableAnimation();
    }

    public void EnableAnimation() {
        startTime = Time.time;
        frameIndex = -1;
        ShowFrame(0);
        if (isOn || frames == null || frames.Length < 2) return;
        isOn = true;
        SyncAnimationsHandler.I.RegisterAnim(this, animSpeed);
    }

    public void DisableAnimation() {
        if (!isOn) return;
        isOn = false;
        if (SyncAnimationsHandler.I != null) SyncAnimationsHandler.I.UnregisterAnim(this, animSpeed);
    }

    // Played by an animator, on its renderer: looping, or held on one frame (stopFrameIndex >= 0)
    public void PlayOn(SpriteSwapAnimator owner, int stopFrameIndex) {
        animator = owner;
        if (stopFrameIndex >= 0) {
            DisableAnimation();
            frameIndex = -1;
            ShowFrame(stopFrameIndex);
        } else {
            DisableAnimation();
            EnableAnimation();
        }
    }

    public float GetTimer(float time) {
        return usePlayTime ? time - startTime : time;
    }

    public void TickNextFrame(float time, int sharedFrameIndex) {
        float steps = usePlayTime ? time * framesPerSecond : sharedFrameIndex;
        ShowFrame(Mathf.FloorToInt(steps * speedUp * tickSpeed));
    }

    public void ShowFrame(int index) {
        if (frames == null || frames.Length == 0) return;
        index = Mathf.Abs(index) % frames.Length;
        if (index == frameIndex) return;
        frameIndex = index;
        Sprite sprite = frames[index];
        if (animator != null) {
            animator.Draw(sprite);
        } else if (TryGetComponent(out SpriteRenderer sr)) {
            sr.sprite = sprite;
        } else if (TryGetComponent(out Image image)) {
            image.sprite = sprite;
        }
        onAnimationSwap?.Invoke(Choice, index);
        if (animator != null) animator.Swapped(this, index);
    }
}
