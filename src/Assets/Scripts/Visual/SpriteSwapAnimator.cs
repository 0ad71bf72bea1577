using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Plays one of its SpriteSwapAnimations at a time, by name (an AnimChoice), on a SpriteRenderer or a UI Image.
public class SpriteSwapAnimator : MonoBehaviour {
    public SpriteSwapAnimation[] animations;
    public new SpriteRenderer renderer;
    public Image imageUI;

    // Each swap of a frame of the current animation
    [NonSerialized] public Action<AnimChoice, int> onAnimationSwap;
    // The first swap after a new animation is played (then cleared)
    [NonSerialized] public Action onFirstAnimSwitch;

    public SpriteSwapAnimation Current { get; private set; }

    // canChangeSkins: the animations get frames of their own, so that changing them leaves the shared ones alone
    public void Initialise(bool canChangeSkins = true) {
        if (animations == null || animations.Length == 0) {
            animations = GetComponentsInChildren<SpriteSwapAnimation>(true);
        }
        if (canChangeSkins) {
            foreach (SpriteSwapAnimation anim in animations) {
                if (anim.frames != null) anim.frames = (Sprite[])anim.frames.Clone();
            }
        }
    }

    public bool IsPlaying(string animationName) {
        return Current != null && Current.animationName == animationName;
    }

    public void Play(AnimChoice choice, bool stopFrame = false, int stopFrameIndex = 0, bool restart = true, bool forced = false) {
        Play(choice.ToString(), stopFrame, stopFrameIndex, restart, forced);
    }

    public void Play(string animationName, bool stopFrame = false, int stopFrameIndex = 0, bool restart = true, bool forced = false) {
        if (animations == null || animations.Length == 0) Initialise(false);
        SpriteSwapAnimation anim = animations.FirstOrDefault(a => a.animationName == animationName);
        if (anim == null) {
            Debug.LogWarning($"No animation {animationName} in {name}");
            return;
        }
        if (anim == Current && !restart && !forced) return;
        if (Current != null && Current != anim) Current.DisableAnimation();
        Current = anim;
        anim.PlayOn(this, stopFrame ? stopFrameIndex : -1);
    }

    public void StopAllAnimations() {
        if (animations != null) {
            foreach (SpriteSwapAnimation anim in animations) anim.DisableAnimation();
        }
        Current = null;
    }

    // The current frame is swapped again (what is drawn over it changed)
    public void RefreshSwap() {
        if (Current != null && Current.FrameIndex >= 0) onAnimationSwap?.Invoke(Current.Choice, Current.FrameIndex);
    }

    public void Draw(Sprite sprite) {
        if (renderer != null) renderer.sprite = sprite;
        if (imageUI != null) imageUI.sprite = sprite;
    }

    public void Swapped(SpriteSwapAnimation anim, int frameIndex) {
        if (anim != Current) return;
        onAnimationSwap?.Invoke(anim.Choice, frameIndex);
        Action first = onFirstAnimSwitch;
        onFirstAnimSwitch = null;
        first?.Invoke();
    }
}
