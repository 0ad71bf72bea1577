/*
 * Slides a RectTransform between anchored positions derived from idlePosition plus offsets, either
 * snapping or animating through a coroutine. The SetPhase… methods apply their guards (lock,
 * auto-block, enabled, pin) and then call SetPhase, which records the phase at once, cancels any
 * running move and starts MoveCO. The reached phase is reported through onPhaseCompleted. Pointer
 * Enter and Exit swap hinted and shown while manual control is on.
 */
using System;
using System.Collections;
using UnityEngine;

// A menu that slides between three places around its idle (design) position: hidden (out of the screen),
// hinted (peeking) and shown. Hovering a hinted menu shows it while manual control is on; locking keeps it
// hidden; an auto-block (set when the game hides it) keeps it hidden until reset.
public class HidingMenuHandler : InteractableUIElement
{
    public enum HidingMenuPhase
    {
        HIDDEN,
        HINTED,
        SHOWN,
        Hide = HIDDEN
    }

    /// <summary>
    /// When positive, the move lasts 1/customSpeed seconds (2 gives 0.5 s); otherwise it lasts
    /// GConfig's hidingMenuAppearPeriod.
    /// </summary>
    public float customSpeed;
    /// <summary>
    /// Fires at the end of MoveCO, or at once on a snap; a move cut short by another SetPhase never
    /// fires it.
    /// </summary>
    public Action<HidingMenuPhase> onPhaseCompleted;

    protected bool _isEnabled = true;
    protected bool shownPinned;
    protected bool autoControlIsBlockingAnimation;
    /// <summary>Whether the pointer is over the menu.</summary>
    protected bool entered;

    /// <summary>
    /// Set at the start of SetPhase, so IsPhase already reports the target phase during a move.
    /// </summary>
    private HidingMenuPhase currentPhase = HidingMenuPhase.HINTED;
    private bool manualControl = true;
    private bool manualControlDisabledForever;
    private bool locked;
    private bool autoBlocked;

    /// <summary>
    /// Hidden uses only hiddenDelta; hinted and shown both add hintedDelta and differ along
    /// shownDirection by hintedAmount (default 0) and shownAmount (default 1).
    /// </summary>
    private Vector3 hiddenDelta;
    private Vector3 hintedDelta;
    private Vector3 shownDirection;
    private float hintedAmount;
    private float shownAmount = 1f;

    private Coroutine moveCO;

    public virtual void Initialise()
    {
        if (uiRectTr == null) uiRectTr = GetComponent<RectTransform>();
        if (idlePosition == Vector3.zero) SetIdlePosition(GetAnchoredPos());
        RefreshPosDeltas();
    }

    #region Positions
    public void SetPositionDeltas(Vector3 hidden, Vector3 hinted, Vector3 shownDir)
    {
        hiddenDelta = hidden;
        hintedDelta = hinted;
        shownDirection = shownDir;
    }

    public void SetHidingDirection(Direction direction, int hidingPixels = 150)
    {
        switch (direction)
        {
            // down * -hidingPixels points up, so N with 150 hides at idle + (0,150,0) and shows
            // downward. Nothing moves until the next phase change or RefreshPosDeltas.
            case Direction.N: SetPositionDeltas(Vector3.down * -hidingPixels, Vector3.zero, Vector3.down); break;
            case Direction.E: SetPositionDeltas(Vector3.left * -hidingPixels, Vector3.zero, Vector3.left); break;
            case Direction.S: SetPositionDeltas(Vector3.up * -hidingPixels, Vector3.zero, Vector3.up); break;
            case Direction.W: SetPositionDeltas(Vector3.right * -hidingPixels, Vector3.zero, Vector3.right); break;
        }
    }

    public void SetHintedDelta(float delta)
    {
        hintedAmount = delta;
        RefreshPosDeltas();
    }

    public void SetShownDelta(float delta)
    {
        shownAmount = delta;
        RefreshPosDeltas();
    }

    /// <summary>Puts a menu that isn't moving back on the place of its phase (after the deltas or the idle position changed).</summary>
    public void RefreshPosDeltas()
    {
        if (moveCO == null) SetPos(PhasePosition(currentPhase), false);
    }

    private Vector3 PhasePosition(HidingMenuPhase phase)
    {
        switch (phase)
        {
            case HidingMenuPhase.HIDDEN: return idlePosition + hiddenDelta;
            case HidingMenuPhase.HINTED: return idlePosition + hintedDelta + shownDirection * hintedAmount;
            default: return idlePosition + hintedDelta + shownDirection * shownAmount;
        }
    }
    #endregion

    public bool IsMoving => moveCO != null;

    #region Phases
    public bool IsPhase(HidingMenuPhase phase)
    {
        return currentPhase == phase;
    }

    public void SetPhaseHinted(bool resetAutoBlock = false, bool testing = false)
    {
        // Clearing the auto-block before the guard lets this call through; a refused call changes
        // nothing and fires no callback.
        if (resetAutoBlock) ResetAutoBlock();
        if (locked || autoBlocked || !_isEnabled) return;
        SetPhase(HidingMenuPhase.HINTED, true, testing);
    }

    public virtual void SetPhaseShown(bool testing = false, bool resetAutoBlock = false)
    {
        if (resetAutoBlock) ResetAutoBlock();
        if (locked || autoBlocked || !_isEnabled) return;
        SetPhase(HidingMenuPhase.SHOWN, true, testing);
    }

    public void SetPhaseHidden(bool forceHidden = false, bool performAnimation = true, bool testing = false, bool autoBlock = false)
    {
        // Hiding ignores the lock and the enabled state; only a pin stops it, unless forced. A
        // recorded auto-block refuses later hinted or shown requests.
        if (shownPinned && !forceHidden) return;
        if (autoBlock) autoBlocked = true;
        SetPhase(HidingMenuPhase.HIDDEN, performAnimation, testing);
    }

    public void SetShownPinned(bool choice)
    {
        shownPinned = choice;
        // Unpinning returns to hinted only when the pointer is away, so a hovered menu stays
        // shown.
        if (choice) SetPhaseShown();
        else if (!IsMouseHovering()) SetPhaseHinted();
    }

    public void ToggleVisibility()
    {
        // A shown menu is hidden even if pinned; any other phase is shown with the auto-block
        // cleared, unless the menu is locked or disabled.
        if (IsPhase(HidingMenuPhase.SHOWN)) SetPhaseHidden(true);
        else SetPhaseShown(false, true);
    }

    private void SetPhase(HidingMenuPhase phase, bool animate, bool testing)
    {
        if (verbose || testing) Debug.Log($"{name} phase {currentPhase} -> {phase}");
        currentPhase = phase;
        // Only one coroutine drives the position, and the new move starts from wherever the old
        // one stopped.
        if (moveCO != null)
        {
            StopCoroutine(moveCO);
            moveCO = null;
        }
        // Coroutines can't run on an inactive object, so the menu snaps instead.
        if (animate && !autoControlIsBlockingAnimation && gameObject.activeInHierarchy)
        {
            moveCO = StartCoroutine(MoveCO(phase));
        }
        else
        {
            SetPos(PhasePosition(phase), false);
            onPhaseCompleted?.Invoke(phase);
        }
    }

    private IEnumerator MoveCO(HidingMenuPhase phase)
    {
        Vector3 start = GetAnchoredPos();
        Vector3 target = PhasePosition(phase);
        float speed = customSpeed > 0 ? customSpeed : 1f / GConfig.I.hidingMenuAppearPeriod;
        // With a period of 0.25 s, speed is 4, and at 60 fps t grows about 0.067 per frame; the
        // last drawn t is below 1, hence the exact SetPos after the loop.
        for (float t = 0; t < 1f; t += Time.deltaTime * speed)
        {
            SetPos(Vector3.Lerp(start, target, GConfig.I.messageAppearCurve.Evaluate(t)), true);
            yield return null;
        }
        SetPos(target, false);
        moveCO = null;
        onPhaseCompleted?.Invoke(phase);
    }
    #endregion

    #region Control
    /// <summary>
    /// The menu stays where Disable left it until a phase is requested.
    /// </summary>
    public void Enable()
    {
        _isEnabled = true;
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        // Hides at once without animation, overriding any pin.
        SetPhaseHidden(true, false);
        _isEnabled = false;
    }

    public bool IsEnabled()
    {
        return _isEnabled;
    }

    public void Lock()
    {
        // Doesn't move the menu; it only refuses later hinted and shown requests.
        locked = true;
    }

    public void Unlock()
    {
        locked = false;
    }

    public void ResetAutoBlock()
    {
        autoBlocked = false;
    }

    public void EnableManualControl()
    {
        if (!manualControlDisabledForever) manualControl = true;
    }

    public void DisableManualControl()
    {
        manualControl = false;
    }

    public void DisableManualControlForever()
    {
        manualControlDisabledForever = true;
        manualControl = false;
    }

    public override void Enter()
    {
        base.Enter();
        entered = true;
        if (manualControl && IsPhase(HidingMenuPhase.HINTED)) SetPhaseShown();
    }

    public override void Exit()
    {
        base.Exit();
        entered = false;
        if (manualControl && !shownPinned && IsPhase(HidingMenuPhase.SHOWN)) SetPhaseHinted();
    }
    #endregion
}
