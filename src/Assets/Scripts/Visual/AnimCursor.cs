/*
 * Play finds the animation whose name matches the choice in the blueprint's array, shows its first
 * frame (or a held frame), and registers the cursor with SyncAnimationsHandler under that
 * animation's speed when it has more than one frame. The handler then calls TickNextFrame, which
 * turns the time or shared tick into an index; ShowFrame wraps it, writes the sprite to whichever
 * target is set and calls each swap listener. Registration is keyed by speed, so Unregister must
 * run while current is still the registered animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Plays the animations of a SpriteSwapAnimator blueprint on a SpriteRenderer or a UI Image without a copy of the
// animator: a cursor on the blueprint's frames, ticked by SyncAnimationsHandler at the rate of the playing animation.
public class AnimCursor : IAnimation {
    /// <summary>
    /// When true, Play logs a warning for a choice that has no animation in the blueprint.
    /// </summary>
    public static bool VERBOSE = false;

    /// <summary>
    /// Multiplies the step count in TickNextFrame: with shared tick 5, speedUp 2 and tickSpeed 1
    /// the index is 10, which is frame 2 of a 4-frame animation.
    /// </summary>
    public float speedUp = 1f;
    // The first swap after each Play
    public Action onFirstAnimSwitch;
    // The details drawn over the creature, told of each swap
    public List<PipDetailAnimation> onAnimationSwapList = new List<PipDetailAnimation>();

    private SpriteRenderer renderer;
    private Image image;
    private SpriteSwapAnimation[] animations = new SpriteSwapAnimation[0];
    private SpriteSwapAnimation current;
    private AnimChoice currentChoice;
    /// <summary>
    /// -1 means nothing shown yet, so the first ShowFrame after a Play always draws and notifies.
    /// </summary>
    private int frameIndex = -1;
    private float startTime;
    private bool registered;
    /// <summary>
    /// Set by Play and cleared by the first ShowFrame that changes the frame, so onFirstAnimSwitch
    /// fires once per Play.
    /// </summary>
    private bool firstSwitchPending;

    /// <summary>
    /// The shared Initialise clears both targets, so the target must be set after it.
    /// </summary>
    public void Initialise(SpriteRenderer target, SpriteSwapAnimator blueprint) {
        Initialise(blueprint);
        renderer = target;
    }

    public void Initialise(Image target, SpriteSwapAnimator blueprint) {
        Initialise(blueprint);
        image = target;
    }

    /// <summary>
    /// Stops and unregisters first, so a reused cursor stops ticking its old animation; the
    /// blueprint's own array wins over its child animations when filled.
    /// </summary>
    private void Initialise(SpriteSwapAnimator blueprint) {
        StopAllAnimations();
        renderer = null;
        image = null;
        if (blueprint == null) return;
        animations = blueprint.animations != null && blueprint.animations.Length > 0
            ? blueprint.animations
            : blueprint.GetComponentsInChildren<SpriteSwapAnimation>(true);
    }

    public void Play(AnimChoice choice, bool stopFrame = false, int stopFrameIndex = 0, bool restart = true, bool forced = false) {
        SpriteSwapAnimation anim = animations.FirstOrDefault(a => a != null && a.animationName == choice.ToString());
        if (anim == null) {
            if (VERBOSE) Debug.LogWarning($"No animation {choice} for the cursor on {(renderer != null ? renderer.name : image != null ? image.name : "nothing")}");
            return;
        }
        // The same animation keeps running unless restart or forced is set.
        if (anim == current && !restart && !forced) return;
        // Must come before current changes, because unregistering uses current.animSpeed.
        Unregister();
        current = anim;
        currentChoice = choice;
        frameIndex = -1;
        firstSwitchPending = true;
        // A held frame is never registered, so it does not advance.
        if (stopFrame) {
            ShowFrame(stopFrameIndex);
            return;
        }
        startTime = Time.time;
        ShowFrame(0);
        if (anim.frames != null && anim.frames.Length > 1 && SyncAnimationsHandler.I != null) {
            SyncAnimationsHandler.I.RegisterAnim(this, anim.animSpeed);
            registered = true;
        }
    }

    public void StopAllAnimations() {
        Unregister();
        current = null;
        frameIndex = -1;
    }

    // The current frame is swapped again (what is drawn over it changed)
    public void RefreshSwap() {
        if (current != null && frameIndex >= 0) NotifySwap();
    }

    public float GetTimer(float time) {
        return current != null && current.usePlayTime ? time - startTime : time;
    }

    public void TickNextFrame(float time, int sharedFrameIndex) {
        if (current == null) return;
        float steps = current.usePlayTime ? time * current.framesPerSecond : sharedFrameIndex;
        ShowFrame(Mathf.FloorToInt(steps * speedUp * current.tickSpeed));
    }

    private void ShowFrame(int index) {
        Sprite[] frames = current.frames;
        if (frames == null || frames.Length == 0) return;
        // Keeps the index in range: -5 with 4 frames becomes 1.
        index = Mathf.Abs(index) % frames.Length;
        if (index == frameIndex) return;
        frameIndex = index;
        if (renderer != null) renderer.sprite = frames[index];
        if (image != null) image.sprite = frames[index];
        NotifySwap();
        if (firstSwitchPending) {
            firstSwitchPending = false;
            onFirstAnimSwitch?.Invoke();
        }
    }

    private void NotifySwap() {
        // Null entries are removed first, going backwards so a removal does not skip the next
        // entry.
        for (int i = onAnimationSwapList.Count - 1; i >= 0; i--) {
            if (onAnimationSwapList[i] == null) onAnimationSwapList.RemoveAt(i);
        }
        for (int i = 0; i < onAnimationSwapList.Count; i++) {
            onAnimationSwapList[i].HandleSpriteSwap(currentChoice, frameIndex);
        }
    }

    private void Unregister() {
        if (!registered || current == null) return;
        registered = false;
        if (SyncAnimationsHandler.I != null) SyncAnimationsHandler.I.UnregisterAnim(this, current.animSpeed);
    }
}
