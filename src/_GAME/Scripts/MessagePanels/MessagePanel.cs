/*
 * A UI panel that slides from a screen edge to the centre and back, using coroutines that
 * interpolate its anchored position over the configured appear period along animation curves.
 * Opening through OpenMenu picks top or bottom from appearDirection and pauses the game. One frame
 * later the panel is marked open, which opens its UI input layer and focuses its input group.
 * Closing marks it closed at once and starts an exit slide; when the slide ends the panel is
 * hidden and, unless told otherwise, moved under the hidden canvas. Only the coroutine in
 * movementCo is tracked, and Stop cancels it before each new move.
 */
using System;
using System.Collections;
using Cat;
using UnityEngine;
using Random = UnityEngine.Random;
using Debug = Cat.Debug;

public class MessagePanel : GameUIElement
{
    /// <summary>
    /// Parent captured the first time RefreshOriginalParent runs, while it is still null. Show uses
    /// it to bring the panel back from the hidden canvas.
    /// </summary>
    private Transform originalParent = null;
    /// <summary>
    /// Only N and S are handled by the animated branch of OpenMenu; any other value throws
    /// ArgumentOutOfRangeException there.
    /// </summary>
    public Direction appearDirection = Direction.S;
    public bool startHidden = false;
    /// <summary>
    /// When set, Show pushes onto Pause and Hide pulls from it once the game is ready, so each
    /// shown pausing panel holds one push.
    /// </summary>
    public bool pausesFlow = false;
    public bool doNotReparentOnHidden = false;

    /// <summary>
    /// Becomes true only when a slide into the middle or a wobble finishes, or on an instant open.
    /// Any move off screen or relative push clears it.
    /// </summary>
    protected bool clickable = false;

    private bool _moving = false;
    protected bool _open = false;

    protected bool _opening = false;

    public bool IsOpen
    {
        get { return _open; }
    }

    public Action onOpen;
    public Action onClose;

    /// <summary>
    /// When true, Hide deactivates the GameObject; when false the object stays active and is only
    /// placed above the screen.
    /// </summary>
    public bool disableOnHidden = true;


    /// <summary>
    /// The parent must be recorded before the optional Hide, because Hide can reparent the panel to
    /// the hidden canvas.
    /// </summary>
    public override void Awake()
    {
        RefreshOriginalParent();
        if (startHidden) Hide();

        base.Awake();
    }

    protected void RefreshOriginalParent()
    {
        if (originalParent == null)
        {
            originalParent = transform.parent;
        }
    }



    /// <summary>
    /// Returns early when already hidden, so the Pause pull happens once for each hide. The panel
    /// is placed above the screen, then deactivated if configured, then reparented.
    /// </summary>
    public override void Hide()
    {
        if (IsHidden()) return;

        PlaceOutOfSight();


        if (pausesFlow && Game.Ready)
            Pause.Pull();

        gameObject.SetActiveFast(!disableOnHidden);

        if (!doNotReparentOnHidden && Game.Ready)
            transform.SetParent(Game.I.interfaceRepositioner.hiddenCanvasTr);
    }


    public bool IsClickable()
    {
        return clickable;
    }

    public virtual void Initialise()
    {
        clickable = false;
        _open = false;
    }


    /// <summary>
    /// Holds the single tracked movement coroutine. Movement entry points in this class call Stop
    /// first, so a new slide replaces the previous one instead of competing with it.
    /// </summary>
    private Coroutine movementCo;

    /// <summary>
    /// Also clears isDisappearing, because an interrupted exit coroutine never reaches its own
    /// reset.
    /// </summary>
    private void Stop()
    {
        if (movementCo != null)
        {
            StopCoroutine(movementCo);
            movementCo = null;
        }
        isDisappearing = false;
    }

    /// <summary>
    /// Shifts the panel 200 units from wherever it currently is, for example from (0,0) to (0,200),
    /// over the appear period. clickable is cleared and this move does not restore it.
    /// </summary>
    public void PushUp()
    {
        Stop();
        movementCo =
            StartCoroutine(MoveRelativeCO(Vector3.up * 200f));
    }

    public void PushDown()
    {
        Stop();
        movementCo =
            StartCoroutine(MoveRelativeCO(Vector3.down * 200f));
    }

    public void MoveInTheMiddleLaterFromTop(float dt)
    {
        this.InvokeM(MoveToTheMiddleFromTop, dt);
    }
    public void MoveInTheMiddleLaterFromBot(float dt)
    {
        this.InvokeM(MoveToTheMiddleFromBot, dt);
    }

    /// <summary>
    /// Ignored while already appearing. Unlike the top, left and right entries, it shows and
    /// activates the panel before placing it below the screen and starting the slide.
    /// </summary>
    public void MoveToTheMiddleFromBot()
    {
        if (_isAppearing)
        {
            return;
        }

        Show();
        gameObject.SetActiveFast(true);
        Game.I.SetPaused(true);


        PlaceOutBottom();

        gameObject.SetActiveFast(true);
        Stop();
        _isAppearing = true;
        movementCo = StartCoroutine(MoveToTheMiddleCO());
    }



    /// <summary>
    /// Unlike the other exits, this one has no appearing or active check and never sets
    /// isDisappearing. It unpauses the game immediately rather than when the slide ends.
    /// </summary>
    public void MoveOutOfSightTop()
    {
        Stop();
        movementCo =
            StartCoroutine(MoveOutOfSightTopCO());
        Game.I.SetPaused(false);
    }

    /// <summary>
    /// True from the start of a bottom, left or right exit until that exit finishes or Stop cancels
    /// it.
    /// </summary>
    public bool isDisappearing { get; private set; }

    /// <summary>
    /// Requires _isAppearing, which stays true after the slide into the middle completes, and an
    /// active GameObject; otherwise the call is dropped. The game is unpaused as soon as the slide
    /// starts.
    /// </summary>
    protected void MoveOutOfSightBottom()
    {
        if (!_isAppearing)
        {
            return;
        }

        if (!gameObject.activeSelf)
        {
            return;
        }

        Stop();
        isDisappearing = true;
        movementCo =
            StartCoroutine(MoveOutOfSightBottomCO());
        Game.I.SetPaused(false);
    }

    private void MoveOutOfSightLeft()
    {
        if (!_isAppearing)
        {
            return;
        }
        if (!gameObject.activeSelf)
        {
            return;
        }

        Stop();
        isDisappearing = true;
        movementCo =
            StartCoroutine(MoveOutOfSightLeftCO());
        Game.I.SetPaused(false);
    }

    private void MoveOutOfSightRight()
    {
        if (!_isAppearing)
        {
            return;
        }
        if (!gameObject.activeSelf)
        {
            return;
        }
        Stop();
        isDisappearing = true;
        movementCo =
            StartCoroutine(MoveOutOfSightRightCO());
        Game.I.SetPaused(false);
    }

    /// <summary>
    /// Wobbling in the middle of the screen for a short time.
    /// </summary>
    public void WobbleInTheMiddle()
    {
        Game.I.SetPaused(true);
        Stop();
        movementCo =
            StartCoroutine(WobbleInTheMiddleCO());
    }


    protected void MoveInFromLeft()
    {
        if (_isAppearing)
        {
            return;
        }

        PlaceOutLeft();
        InternalMoveToTheMiddleStart();
    }

    protected void MoveInFromRight()
    {
        if (_isAppearing)
        {
            return;
        }

        PlaceOutRight();
        InternalMoveToTheMiddleStart();
    }

    public void MoveToTheMiddleFromTop()
    {
        if (_isAppearing)
        {
            return;
        }

        PlaceOutTop();
        InternalMoveToTheMiddleStart();
    }


    /// <summary>
    /// Pauses the game and shows the panel before the slide. Show returns at once unless the panel
    /// is hidden, so repeated calls do not push Pause twice.
    /// </summary>
    private void InternalMoveToTheMiddleStart()
    {
        Game.I.SetPaused(true);
        Stop();
        Show();

        if (!gameObject.activeSelf)
        {
            Show();
        }

        InternalMoveToTheMiddle();
    }

    private void InternalMoveToTheMiddle()
    {
        Stop();
        _isAppearing = true;
        movementCo =
            StartCoroutine(MoveToTheMiddleCO());
    }


    /// <summary>
    /// Screen height in pixels is used as the off-screen offset on every axis. For a height of 1080
    /// the panel sits 1080 units left, right or below, and 1.5 × 1080 = 1620 above when placed at
    /// the top.
    /// </summary>
    public static int messagePanelDisappearDistance
    {
        get
        {
            return Screen.height;
        }
    }


    private IEnumerator MoveOutOfSightTopCO()
    {
        yield return MoveToPosCO(new Vector3(0, messagePanelDisappearDistance, 0));
        _open = false;
        Hide();
    }
    private IEnumerator MoveOutOfSightBottomCO()
    {
        yield return MoveToPosCO(new Vector3(0, -messagePanelDisappearDistance, 0));
        _open = false;
        Hide();
        isDisappearing = false;
    }
    private IEnumerator MoveOutOfSightLeftCO()
    {
        yield return MoveToPosCO(new Vector3(-messagePanelDisappearDistance, 0, 0));
        _open = false;
        Hide();
        isDisappearing = false;
    }
    private IEnumerator MoveOutOfSightRightCO()
    {
        yield return MoveToPosCO(new Vector3(messagePanelDisappearDistance, 0, 0));
        _open = false;
        Hide();
        isDisappearing = false;
    }

    /// <summary>
    /// Slides from the current anchored position to the target along messageDisappearCurve. t grows
    /// by deltaTime/period each frame, so a 0.5 s period at 60 fps takes about 30 frames.
    /// LerpUnclamped lets curve values outside 0..1 overshoot. _isAppearing and clickable are
    /// cleared before the motion starts.
    /// </summary>
    private IEnumerator MoveToPosCO(Vector3 to)
    {
        if (verbose) Debug.Log($"Moving {name} to {to}");

        _isAppearing = false;
        clickable = false;

        Vector3 p1 = GetAnchoredPos();
        Vector3 p2 = to;

        float t = 0.0f;
        float period = GConfig.I.messagePanelAppearPeriod;

        _moving = true;

        // With InstantPopups the loop is skipped and the panel jumps straight to the target.
        if (!TConfig.I.InstantPopups)
        {
            while (t <= 1.0) {
                t += Time.deltaTime / period;
                float a = GConfig.I.messageDisappearCurve.Evaluate(t);
                SetPos(Vector3.LerpUnclamped(p1, p2, a));
                yield return null;
            }
        }

        _moving = false;

        // The last loop step evaluates the curve at t just above 1, so this final SetPos lands
        // exactly on the target.
        SetPos(p2, false);

        if (verbose) Debug.Log("Finished moving " + name);
    }

    public bool IsAppearing
    {
        get { return _isAppearing; }
    }

    /// <summary>
    /// Waits one frame before SetOpen, so the input layer opens only after the panel has begun its
    /// appearance. It then slides to (0,0) along messageAppearCurve. The swoosh sound always plays,
    /// while the thump plays once, the first frame t passes 0.6. Under InstantPopups there is no
    /// thump and no slide, only the jump.
    /// </summary>
    private IEnumerator MoveToTheMiddleCO()
    {
        if (verbose) Debug.Log("Moving to middle " + name);

        _isAppearing = true;

        yield return null;

        SetOpen();

        Vector3 p1 = GetAnchoredPos();
        Vector3 p2 = Vector3.zero;

        float t = 0.0f;
        float period = GConfig.I.messagePanelAppearPeriod;

        _moving = true;

        bool playedAudio = false;
        Game.I.audioController.Play("ui_swosh", 0f, 0.1f);

        if (!TConfig.I.InstantPopups)
        {
            while (t <= 1.0) {
                t += Time.deltaTime / period;
                float a = GConfig.I.messageAppearCurve.Evaluate(t);
                SetPos(Vector3.LerpUnclamped(p1, p2, a));
                if (t > 0.6f && playedAudio == false)
                {
                    playedAudio = true;
                    Game.I.audioController.Play("ui_thump_2", 0f, 0.1f);
                }
                yield return null;
            }
        }

        _moving = false;

        SetPos(p2, false);
        // Clicks are allowed only once the panel has settled in the middle.
        clickable = true;
        if (verbose) Debug.Log("Finished to middle " + name);
    }


    /// <summary>
    /// Bounces the panel up by sin(t·π)·50, which peaks at 50 units when t = 0.5 (0.125 s into the
    /// fixed 0.25 s period) and returns to the start. This ignores InstantPopups, and the panel is
    /// marked open only at the end.
    /// </summary>
    protected IEnumerator WobbleInTheMiddleCO()
    {
        _isAppearing = true;

        Vector3 p1 = GetAnchoredPos();

        float t = 0.0f;
        float period = 0.25f;

        _moving = true;

        while (t <= 1.0) {
            t += Time.deltaTime / period;
            float a = Mathf.Sin(t * Mathf.PI);
            SetPos(p1 + (a * Vector3.up * 50));
            yield return null;
        }

        _moving = false;

        SetPos(p1, false);
        clickable = true;
        SetOpen();
    }

    /// <summary>
    /// Like MoveToPosCO but relative to the current position, using the appear curve. It has no
    /// InstantPopups shortcut and does not touch _isAppearing.
    /// </summary>
    private IEnumerator MoveRelativeCO(Vector3 relativePos)
    {
        clickable = false;

        Vector3 p1 = GetAnchoredPos();
        Vector3 p2 = p1 + relativePos;

        float t = 0.0f;
        float period = GConfig.I.messagePanelAppearPeriod;

        _moving = true;

        while (t <= 1.0) {
            t += Time.deltaTime / period;
            float a = GConfig.I.messageAppearCurve.Evaluate(t);
            SetPos(Vector3.LerpUnclamped(p1, p2, a));
            yield return null;
        }

        _moving = false;

        SetPos(p2, false);
    }



    public void PlaceInTheMiddle()
    {
        _open = true; // important that this is set to true before we move.
        SetPos(new Vector3(0, 0, 0), false);
    }
    /// <summary>
    /// Clears _isAppearing so the next appear call is not ignored, then places the panel above the
    /// screen.
    /// </summary>
    public void PlaceOutOfSight()
    {
        _isAppearing = false;
        PlaceOutTop();
    }

    /// <summary>
    /// Sets _open directly without SetClosed, so the input layer and focus stack are not changed
    /// here.
    /// </summary>
    public void PlaceOutTop()
    {
        _isAppearing = false;
        _open = false;
        SetPos(new Vector3(0, messagePanelDisappearDistance*1.5f, 0), false);
    }
    public void PlaceOutBottom()
    {
        _isAppearing = false;
        _open = false;
        SetPos(new Vector3(0, -messagePanelDisappearDistance, 0), false);
    }
    public void PlaceOutRight()
    {
        _isAppearing = false;
        _open = false;
        SetPos(new Vector3(+messagePanelDisappearDistance, 0, 0), false);
    }
    public void PlaceOutLeft()
    {
        _isAppearing = false;
        _open = false;
        SetPos(new Vector3(-messagePanelDisappearDistance, 0, 0), false);
    }


    public void CloseMessageNoClear()
    {
        if (!_open)
            return;

        CloseMessage(false);
    }

    /// <summary>
    /// Only an open panel can be closed.
    /// </summary>
    public bool CanClose(bool forceClear = false)
    {
        if (!_open)
            return false;

        if (IsMoving() && !_open && !forceClear)
            return false;

        return true;
    }
    /// <summary>
    /// Fires onClose through Trigger before the exit starts. The exit always goes downward.
    /// </summary>
    public virtual void CloseMessage(bool forceClear = false)
    {
        if (!CanClose(forceClear))
            return;

        onClose.Trigger();

        CloseMessageDirection(Direction.S, forceClear);

        if (DConfig.I.verboseInput) Debug.LogError("CLOSING PANEL: " + name, gameObject);
    }

    /// <summary>
    /// With forceClear the panel is closed and jumps above the screen with no animation and no
    /// Hide. Otherwise the exit slide for dir starts; Direction.N has no case and starts nothing.
    /// The final SetClosed releases the input layer and focus immediately, before any slide ends.
    /// In the forceClear branch the panel is already closed, so that call returns early.
    /// </summary>
    private void CloseMessageDirection(Direction dir, bool forceClear = false)
    {
        if (!_open) return;

        Game.I.audioController.Play("ui_menu_close", 0f, 0f);

        if (forceClear)
        {
            SetClosed();
            PlaceOutOfSight();
        }
        else
        {
            switch (dir)
            {
                case Direction.S:
                    MoveOutOfSightBottom();
                    break;
                case Direction.E:
                    MoveOutOfSightRight();
                    break;
                case Direction.W:
                    MoveOutOfSightLeft();
                    break;
            }
        }

        SetClosed();
    }


    public bool IsMoving()
    {
        return _moving;
    }


    /// <summary>
    /// Acts only on hidden panels, so each Pause push pairs with a single later Hide pull. The
    /// original parent is restored before the base Show runs.
    /// </summary>
    public override void Show()
    {
        if (!IsHidden()) return;

        if (pausesFlow)
        {
            Pause.Push();
        }

        ReassignOriginalParent();
        base.Show();
    }

    /// <summary>
    /// Moves the panel back under its recorded parent, resets its local scale to one, and makes it
    /// the last sibling so it draws above the others.
    /// </summary>
    private void ReassignOriginalParent()
    {
        if (doNotReparentOnHidden) return;

        Transform messageTr = transform;
        messageTr.SetParent(originalParent);
        messageTr.localScale = Vector3.one;
        messageTr.SetAsLastSibling();
    }

    /// <summary>
    /// Set when a slide in or a wobble starts, and left true while the panel sits in the middle. It
    /// is cleared by any Place call and when an exit slide begins. Appear calls are ignored while
    /// it is true, exit calls while it is false.
    /// </summary>
    protected bool _isAppearing = false;

    /// <summary>
    /// Does nothing if already open. It opens the panel's UI input layer and, unless
    /// SkipAutoFocusOnGroup is set, finds a child InputFocusGroupNonGeneric on first use (inactive
    /// children included) and pushes it as the focus.
    /// </summary>
    private void SetOpen()
    {
        if (_open)
        {
            return;
        }
        _open = true;
        InputEnabler.Instance.OpenLayer(uiInputLayer);

        if (!SkipAutoFocusOnGroup)
        {
            if (FocusGroupRef.isNull)
            {
                var focusGroup = GetComponentInChildren<InputFocusGroupNonGeneric>(true);
                if (focusGroup != null) FocusGroupRef.Set(focusGroup);
            }

            if (FocusGroupRef.isSet)
                StaticInput.AddToStackAndFocus(FocusGroupRef.reference);
        }
    }

    /// <summary>
    /// Reverses SetOpen: closes the input layer and reverts focus to the previous stack entry. If
    /// nothing can be reverted, focus is forced off this group. Here the child lookup skips
    /// inactive children.
    /// </summary>
    private void SetClosed()
    {
        if (!_open) return;
        _open = false;

        InputEnabler.Instance.CloseLayer(uiInputLayer);
        if (!SkipAutoFocusOnGroup)
        {
            if (FocusGroupRef.isNull)
            {
                var focusGroup = GetComponentInChildren<InputFocusGroupNonGeneric>();
                if (focusGroup != null) FocusGroupRef.Set(focusGroup);
            }
            if (FocusGroupRef.isSet)
            {
                if (!StaticInput.RevertToLastInStack())
                {
                    StaticInput.ForceInGameStopFocusOn(FocusGroupRef.reference);
                }
            }
        }
    }

    public bool SkipAutoFocusOnGroup;
    public Ref<InputFocusGroupNonGeneric> FocusGroupRef;

    /// <summary>
    /// Lets a caller yield until IsOpen. On the animated path that is one frame after the slide
    /// starts; if the panel is already open it ends at once.
    /// </summary>
    public IEnumerator OpenMenuCO()
    {
        OpenMenu(false);
        while (!IsOpen)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing if already open. skipAnimation shows, activates, opens and centres the panel in
    /// one step, clickable and without pausing. Otherwise it slides in from the top for N or from
    /// the bottom for S. onOpen fires immediately in both cases, before an animated panel is
    /// actually open.
    /// </summary>
    public virtual void OpenMenu(bool skipAnimation = false)
    {
        if (_open) return;

        ReassignOriginalParent();

        if (skipAnimation)
        {
            Show();
            gameObject.SetActiveFast(true);
            SetOpen();
            _isAppearing = true;
            clickable = true;
            PlaceInTheMiddle();
        }
        else
        {
            switch (appearDirection)
            {
                case Direction.N:
                    MoveToTheMiddleFromTop();
                    break;
                case Direction.S:
                    MoveToTheMiddleFromBot();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        onOpen.Trigger();
    }

}
