/*
 * Slides a UI panel between a shown and a hidden anchored position, either instantly or with a
 * curve-eased coroutine. Initialise derives both positions from the design-time anchored position
 * plus an offset set by hidingDirection, then snaps to startPhase. ToShown, ToHidden and
 * TogglePhase all go through SetPhase, which obeys the keepCurrentPhase lock, stops any running
 * move and then either snaps or restarts MoveCO. StopMove ends every move and, with
 * disableOnHidden, also hides or shows the element to match the phase.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIPanel : GameUIElement
{
	public enum Phase
	{
		Hidden,
		Shown
	}
	
	/// <summary>
	/// When true, the element is hidden whenever a snap, or a move that ends or is stopped, leaves
	/// it in the Hidden phase.
	/// </summary>
	public bool disableOnHidden = false;
    public Phase startPhase;
    private Phase currentPhase;

    public Direction hidingDirection = Direction.NONE;

    private Vector3 hiddenPos;
    private Vector3 shownPos;
    /// <summary>
    /// While set through KeepCurrentPhase, SetPhase logs each request and then ignores it.
    /// </summary>
    private bool keepCurrentPhase;

    private Coroutine moveCO;

    public override void Awake()
    {
        base.Awake();
        Initialise();
    }

    public void Initialise()
    {
        uiRectTr = GetComponent<RectTransform>();

        if (hidingDirection != Direction.NONE)
        {
            // The idle position is stored first because SetPositionDeltas adds its offsets to it.
            SetIdlePosition((Vector3) GetAnchoredPos()); //baked at design
            SetHidingDirection(hidingDirection, 150);
        }

        currentPhase = startPhase;
        ForceCurrentPhase();
    }

    protected void SetPositionDeltas(Vector3 dp0, Vector3 dp1)
    {
        hiddenPos = idlePosition + dp0;
        shownPos = idlePosition + dp1;
    }

    /// <summary>
    /// The hidden position is the idle one moved hidingPixels towards the chosen edge, and the
    /// shown position is the idle one; N with 150 gives an offset of (0, 150, 0), and W gives
    /// (-150, 0, 0).
    /// </summary>
    public void SetHidingDirection(Direction direction, int hidingPixels = 150)
    {
        switch (direction)
        {
            case Direction.N:
                SetPositionDeltas(Vector3.down * (-hidingPixels), Vector3.zero);
                break;

            case Direction.E:
                SetPositionDeltas(Vector3.left * (-hidingPixels), Vector3.zero);
                break;

            case Direction.S:
                SetPositionDeltas(Vector3.up * (-hidingPixels), Vector3.zero);
                break;

            case Direction.W:
                SetPositionDeltas(Vector3.right * (-hidingPixels), Vector3.zero);
                break;

            // NONE leaves both stored positions as they were.
            case Direction.NONE:
                break;

            default:
                throw new ArgumentOutOfRangeException("direction", direction, null);
        }
    }

    public void KeepCurrentPhase(bool choice)
    {
        keepCurrentPhase = choice;
    }

    public void TogglePhase()
    {
        if (currentPhase == Phase.Hidden)
            ToShown();
        else
            ToHidden();
    }

    public void ToHidden(bool instant = false)
    {
        SetPhase(Phase.Hidden, instant);
    }

    public void ToShown(bool instant = false)
    {
        // Show runs before the phase checks, so it happens even when the phase is locked or
        // already Shown.
        Show();
        SetPhase(Phase.Shown, instant);
    }

    private void SetPhase(Phase toPhase, bool instant)
    {        
        if (verbose)
        {
	        Debug.Log($"{name} request {toPhase}");
        }

        if (keepCurrentPhase) return;
        
        if (verbose)
        {
            Debug.Log($"{name} CONFIRM {toPhase}");
        }

        // Asking for the current phase does nothing, so a move in progress is not restarted.
        if (currentPhase == toPhase) return;

        currentPhase = toPhase;
        StopMove();

        if (instant)
        {
            ForceCurrentPhase();
            return;
        }

        RestartMove();
    }

    private void ForceCurrentPhase()
    {
        var targetPos = InitializePhase();
        SetPos(targetPos, false);
        StopMove();

        if (disableOnHidden && IsPhase(Phase.Hidden))
        {
            Hide();
        }
    }

    private Vector3 InitializePhase()
    {
        var targetPos = Vector3.zero;

        switch (currentPhase)
        {
            case Phase.Hidden:
                targetPos = hiddenPos;
                break;
            case Phase.Shown:
                targetPos = shownPos;
                break;
        }

        return targetPos;
    }

    public bool IsPhase(Phase p)
    {
        return currentPhase == p;
    }

    private void RestartMove()
    {
        // On an inactive object no move starts, so the phase changes but the position stays where
        // it is.
        if (gameObject.activeSelf)
        {
            StopMove();
            StartMove();
        }
    }

    public bool IsMoving { get; private set; }

    private void StartMove()
    {
        gameObject.SetActiveFast(true);
        IsMoving = true;
        moveCO = StartCoroutine(MoveCO());
    }

    private void StopMove()
    {
        // This only acts while a move coroutine is stored, so calling it with nothing running has
        // no effect.
        if (moveCO != null)
        {
            StopCoroutine(moveCO);
            moveCO = null;
            IsMoving = false;

            if (disableOnHidden)
            {
                if (IsPhase(Phase.Hidden))
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }
    }

    private IEnumerator MoveCO()
    {
        // Starting from the current anchored position lets a move interrupted halfway continue
        // from where it stopped.
        var startingPosition = (Vector3) uiRectTr.anchoredPosition;
        var targetPosition = idlePosition;

        targetPosition = InitializePhase();

        float t = 0;
        // t rises by deltaTime/period each frame; with a period of 0.5 seconds the speed is 2 and
        // the move takes about half a second.
        var speed = 1f / GConfig.I.hidingMenuAppearPeriod;
        while (t <= 1f)
        {
            t += Time.deltaTime * speed;
            var pct = GConfig.I.messageAppearCurve.Evaluate(t);
            SetPos(Vector3.Lerp(startingPosition, targetPosition, pct), true);
            yield return null;
        }

        // t can pass 1 on the last frame, so the final position is set exactly; StopMove then
        // clears the coroutine and applies disableOnHidden.
        SetPos(targetPosition, false);
        StopMove();
    }
}
