/*
 * Base component for clickable UI that turns pointer events, key bindings and hold timing into
 * virtual hooks for subclasses: Enter, EnterSlow, Exit, Activate, ActivateSide and ActivateHold.
 * Awake wires an attached Button's click to Activate unless it is already wired persistently, and
 * it records the button's sprite so KeepPressed can swap between that sprite and the pressed one.
 * Update advances the hold and hover timers that the pointer handlers start, and it polls the
 * configured inputs. Pointer enter and exit also drive the shared tooltip popup and cursor, and
 * the Agepedia and tooltip helper components are added lazily on first connect.
 */
using Cat.Localization;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractableUIElement : GameUIElement, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler

{

    [Header("Interactable")]
    public bool yesKeyActivatesThis;
    /// <summary>
    /// When set, main action or accept presses call Activate, but only under the controller input
    /// system.
    /// </summary>
    public bool mainActionKeyActivatesThis;
    /// <summary>
    /// When set, a back input press calls Activate if CanInteract allows.
    /// </summary>
    public bool noKeyActivatesThis;
    /// <summary>
    /// When set, the jump shortcut calls Activate if CanInteract allows.
    /// </summary>
    public bool skipKeyActivatesThis;

    /// <summary>
    /// A specific binding: any value other than NONE is polled in Update when it is valid for the
    /// current input system.
    /// </summary>
    public GameInput GameInput;
    /// <summary>
    /// Localization key for the primary tooltip; on hover it also yields the secondary tp2_ key.
    /// </summary>
    public string autoTooltipKey;
    public string autoTooltipText { get; set; }
    /// <summary>
    /// Toggleable buttons stay enabled while kept pressed; others are disabled unless the press is
    /// visual only.
    /// </summary>
    public bool isToggleable;
    /// <summary>
    /// Seconds of continuous hover before EnterSlow fires.
    /// </summary>
    static float TIME_FOR_SLOW_HOVER = 0.2f;

    public UISfxType uiSfx;
    private float timeHovering;
    private bool isHovering;
    private bool isHoveringSlow;

    /// <summary>
    /// The sprite restored on release by KeepPressed; captured once from the button image.
    /// </summary>
    private Sprite originalSprite;

    /// <summary>
    /// Filled in Awake from a Button on the same GameObject; null when there is none, and every use
    /// checks for that.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    UnityEngine.UI.Button button = null;

    /// <summary>
    /// Seconds held since ActivateDown; triggeredBaseHoldAction limits ActivateHold to once per
    /// press.
    /// </summary>
    private float baseHoldTime;
    private bool triggeredBaseHoldAction;

    private bool _isKeptPressed;

    protected bool isHolding;

    /// <summary>
    /// Filled lazily by the connect methods through GetOrAddComponent, then reused.
    /// </summary>
    private Ref<ActivateAgepedia> ActivateAgepedia;
    private Ref<OhTooltip> HoverTooltip;

    public override void Awake()
    {
        base.Awake();
        button = GetComponent<UnityEngine.UI.Button>();
        if (button != null)
        {
            bool found = false;
            // Scans the persistent listeners so a Button already wired to Activate in the
            // inspector does not get a second runtime listener, which would make one click run
            // Activate twice.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                if (button.onClick.GetPersistentTarget(i) != null && button.onClick.GetPersistentMethodName(i) == "Activate")
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                button.onClick.AddListener(Activate);
            }
            // Captured before any KeepPressed call swaps the sprite, so a release can restore it.
            if (originalSprite == null)
            {
                originalSprite = button.image != null ? button.image.sprite : null;
            }
        }
    }

    public virtual void Update()
    {
        if (isHolding)
        {
            // E.g. with a uiHoldTime of 0.5, ActivateHold fires on the first frame the total
            // reaches 0.5, then not again until ActivateDown resets the timer.
            baseHoldTime += Time.deltaTime;
            if (!triggeredBaseHoldAction && baseHoldTime >= OConfig.Instance.uiHoldTime)
            {
                triggeredBaseHoldAction = true;
                ActivateHold();
            }
        }
        // Input is polled only when some binding is configured; the hover steps below run either
        // way.
        if (mainActionKeyActivatesThis || skipKeyActivatesThis || noKeyActivatesThis || GameInput != GameInput.NONE)
        {
            // During a special focus, elements that do not ignore input blocking return here. They
            // also skip the hover timing and the side action below for that frame.
            if (FocusGroupStatics.InSpecialFocus && !ignoreInputBlocking)
            {
                return;
            }
            if (GameInput != GameInput.NONE && StaticInput.IsKeyValidForSystem(GameInput, StaticInput.CurrentInputSystem))
            {
                if (CanInteract())
                {
                    if (StaticInput.InputDown(GameInput))
                    {
                        Activate();
                    }
                }
            }
            // Main action and accept count only under the controller input system.
            if (StaticInput.CurrentInputSystem == InputSystem.Controller)
            {
                if (mainActionKeyActivatesThis && (StaticInput.InputDown(GameInput.mainAction) || StaticInput.InputDown(GameInput.accept)))
                {
                    if (CanInteract())
                    {
                        Activate();
                    }
                }
            }

            if (skipKeyActivatesThis && StaticInput.ActionShortcutJump && CanInteract())
            {
                Activate();
            }
            if (noKeyActivatesThis && StaticInput.InputDown(GameInput.back) && CanInteract())
            {
                Activate();
            }
        }
        // Hover time grows only until the slow threshold is passed, so EnterSlow fires once per
        // hover; ActionExit clears the flag for the next hover.
        if (isHovering && !isHoveringSlow)
        {
            timeHovering += Time.deltaTime;
            if (!isHoveringSlow && timeHovering > TIME_FOR_SLOW_HOVER)
            {
                isHoveringSlow = true;
                EnterSlow();
            }
        }
        // The secondary action while hovering calls ActivateSide with no CanInteract check.
        if (isHovering && StaticInput.InputDown(GameInput.secondaryAction))
        {
            ActivateSide();
        }
    }

    public override bool CanInteract()
    {
        // A non-interactable Button blocks interaction before the base checks run.
        if (ObjectUtils.NotNull(button) && !button.interactable)
        {
            if (verbose)
            {
                Debug.Log("BUTTON FOR " + name + " is not interactable");
            }
            return false;
        }
        return base.CanInteract();
    }

    public void SetInteractable(bool choice, bool changeEnabledToo = false)
    {
        if (ObjectUtils.NotNull(button))
        {
            button.interactable = choice;
            // Disabling the component as well stops the Button's visuals and events, not just its
            // interactable state.
            if (changeEnabledToo)
            {
                button.enabled = choice;
            }
        }
    }

    public void TogglePressed()
    {
        // Forces toggle mode so KeepPressed keeps the button enabled, then flips the current
        // state.
        isToggleable = true;
        KeepPressed(!_isKeptPressed);
    }

    public bool IsKeptPressed()
    {
        return _isKeptPressed;
    }

    public void KeepPressed(bool choice, bool forced = false, bool visualOnly = false)
    {
        // An element already kept pressed may always change state, so it can be released after it
        // stops being interactable; forced bypasses CanInteract.
        if (forced || CanInteract() || _isKeptPressed)
        {
            _isKeptPressed = choice;
            if (ObjectUtils.NotNull(button) && ObjectUtils.IsNull(originalSprite))
            {
                originalSprite = ObjectUtils.NotNull(button.image) ? button.image.sprite : null;
            }
            if (verbose)
            {
                Debug.Log(string.Format("Set as kept pressed {0}: {1}", name, choice), gameObject);
            }
            if (_isKeptPressed)
            {
                if (ObjectUtils.NotNull(button))
                {
                    // overrideSprite takes precedence over sprite in an Image, so setting both
                    // makes the pressed sprite show.
                    if (isToggleable)
                    {
                        if (!button.enabled)
                        {
                            button.enabled = true;
                        }
                        button.image.sprite = button.spriteState.pressedSprite;
                        button.image.overrideSprite = button.spriteState.pressedSprite;
                    }
                    else
                    {
                        // A non-toggleable pressed button is disabled so it stops reacting, unless
                        // visualOnly asks for the look alone.
                        if (button.enabled && !visualOnly)
                        {
                            button.enabled = false;
                        }
                        button.image.sprite = button.spriteState.pressedSprite;
                        button.image.overrideSprite = button.spriteState.pressedSprite;
                    }
                }
            }
            else
            {
                if (ObjectUtils.NotNull(button))
                {
                    if (isToggleable)
                    {
                        if (!button.enabled)
                        {
                            button.enabled = true;
                        }
                        button.image.sprite = originalSprite;
                        // Clearing overrideSprite lets the restored original sprite display again.
                        button.image.overrideSprite = null;
                    }
                    else
                    {
                        if (!button.enabled)
                        {
                            button.enabled = true;
                        }
                        button.image.sprite = originalSprite;
                        button.image.overrideSprite = null;
                    }
                }
            }

            if (verbose && ObjectUtils.NotNull(button))
            {
                Debug.Log(string.Format("INTERACTABLE: {0}", button.interactable));
            }
            if (verbose && ObjectUtils.NotNull(button))
            {
                Debug.Log(string.Format("OVERRIDE SPRITE: {0}", button.image.overrideSprite));
            }
        }
    }

    public virtual void Enter()
    {
    }

    public virtual void EnterSlow()
    {
    }

    public virtual void Exit()
    {
    }

    public virtual void Activate()
    {
    }

    public virtual void ActivateSide()
    {
    }

    public void ActivateDown()
    {
        isHolding = true;
        triggeredBaseHoldAction = false;
        baseHoldTime = 0;
    }

    public virtual void ActivateUp()
    {
        isHolding = false;
        triggeredBaseHoldAction = false;
        baseHoldTime = 0;
    }

    public virtual void ActivateHold()
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Under controller input, only events that InputFocusGroupNonGeneric recognises as
        // controller events are handled, so mouse events are ignored.
        if (StaticInput.CurrentInputSystem == InputSystem.Controller && !InputFocusGroupNonGeneric.IsEventDataController(eventData))
        {
            return;
        }
        ActionEnter();

        string tooltipStr = string.Empty;
        string tooltipStr2 = string.Empty;
        // The secondary key replaces "tp_" with "tp2_", or prepends "tp2_"; e.g. "tp_farm" and
        // "farm" both become "tp2_farm".
        if (!string.IsNullOrEmpty(autoTooltipKey))
        {
            tooltipStr2 = LocalizationEngine.GetTextOrNone(autoTooltipKey.Contains("tp_") ? autoTooltipKey.Replace("tp_", "tp2_") : "tp2_" + autoTooltipKey);
        }

        // The primary text comes from LogicTooltipText first, then autoTooltipKey, then
        // autoTooltipText. A logic text of "NONE" blanks both lines.
        if (!string.IsNullOrEmpty(LogicTooltipText))
        {
            tooltipStr = LogicTooltipText;
            if (tooltipStr == "NONE")
            {
                tooltipStr = string.Empty;
            }
            if (StringExtensions.IsNullOrEmpty(tooltipStr))
            {
                tooltipStr2 = string.Empty;
            }
        }
        else if (!string.IsNullOrEmpty(autoTooltipKey))
        {
            tooltipStr = LocalizationEngine.GetText(autoTooltipKey);
        }
        else if(!string.IsNullOrEmpty(autoTooltipText))
        {
            tooltipStr = autoTooltipText;

        }
        // A non-empty LogicTooltipText2 overrides the secondary text taken from the key.
        if (!string.IsNullOrEmpty(LogicTooltipText2))
        {
            tooltipStr2 = LogicTooltipText2;
        }

        if (ObjectUtils.NotNull(Game.I) && ObjectUtils.NotNull(Game.I.toolTipPopUp))
        {
            Game.I.toolTipPopUp.StartHover(this, tooltipStr, tooltipStr2);
        }
        // Forwarded so the Button's own highlight state follows the pointer.
        if (button != null)
        {
            button.OnPointerEnter(eventData);
        }
        if (ObjectUtils.NotNull(Game.I) && ObjectUtils.NotNull(Game.I.cursorGui))
        {
            Game.I.cursorGui.EnterCursor(this, CursorType.ACTIVATE);
        }
    }

    protected virtual void OnDisable()
    {
        // Runs the exit path with null event data so the hover state, tooltip and cursor are
        // cleared when the object is disabled during play.
        if (Application.isPlaying)
        {
            OnPointerExit(null);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {

        if (StaticInput.CurrentInputSystem == InputSystem.Controller && !InputFocusGroupNonGeneric.IsEventDataController(eventData))
        {
            return;
        }
        // ActionExit runs before the Game checks, so the hover state resets even with no Game or
        // in a test scene.
        ActionExit();
        if (Game.I == null)
        {
            return;
        }
        if (Game.I.TEST_SCENE)
        {
            return;
        }

        Game.I.toolTipPopUp.StopHover_OnElement(this);

        // Null event data, as sent from OnDisable, is not forwarded to the Button.
        if (button != null && eventData != null)
        {
            button.OnPointerExit(eventData);
        }
        if (Game.I.cursorGui != null)
        {
            Game.I.cursorGui.ExitCursor(this);
        }
    }

    /// <summary>
    /// Subclasses override this to supply dynamic tooltip text; an empty string falls back to the
    /// key or the auto text.
    /// </summary>
    public virtual string LogicTooltipText
    {
        get
        {
            return "";
        }
    }

    public virtual string LogicTooltipText2
    {
        get
        {
            return "";
        }
    }

    public bool IsMouseHovering()
    {
        return isHovering;
    }
    public bool IsMouseHoveringSlow()
    {
        return isHoveringSlow;
    }

    /// <summary>
    /// The guard calls Enter once per hover and restarts the slow-hover timer only on a fresh
    /// enter.
    /// </summary>
    private void ActionEnter()
    {
        if (!isHovering)
        {
            Enter();
            isHovering = true;
            timeHovering = 0;
        }
    }

    private void ActionExit()
    {
        if (isHovering)
        {
            Exit();
            isHovering = false;
            isHoveringSlow = false;
        }
    }

    public void ConnectToAgepedia(IGEDFeedback ged, InfoType infoType)
    {

        // Helper components are created on first use and reused afterwards.
        if (ActivateAgepedia.isNull)
        {
            ActivateAgepedia.Set(this.GetOrAddComponent<ActivateAgepedia>());
        }
        if (HoverTooltip.isNull)
        {
            HoverTooltip.Set(this.GetOrAddComponent<OhTooltip>());
        }

        ActivateAgepedia.reference.def = ged.GDef;
        // Clears any key left by ConnectTooltip before setting the element feedback and info type.
        HoverTooltip.reference.key = string.Empty;
        HoverTooltip.reference.Fed = ged;
        HoverTooltip.reference.Info = infoType;
        HoverTooltip.reference.enabled = true;
    }
    public void ConnectTooltip(string key)
    {
        if (HoverTooltip.isNull)
        {
            HoverTooltip.Set(this.GetOrAddComponent<OhTooltip>());
        }
        HoverTooltip.reference.key = key;
        HoverTooltip.reference.enabled = true;

    }
    public void SetUnknownTooltip(IGEDFeedback ged, InfoType infoType)
    {
        if (HoverTooltip.isNull)
        {
            HoverTooltip.Set(this.GetOrAddComponent<OhTooltip>());
        }
        // Sets a fixed key and the info type; any earlier Fed value is left in place.
        HoverTooltip.reference.key = "unknown_game_element";
        HoverTooltip.reference.Info = infoType;
        HoverTooltip.reference.enabled = true;
    }
    public void DisconnectAgepedia()
    {
        // Only components that already exist are touched; the tooltip is disabled, not removed.
        if (ActivateAgepedia.isSet)
        {
            ActivateAgepedia.reference.def = null;
        }
        if (HoverTooltip.isSet)
        {
            HoverTooltip.reference.Fed = null;
            HoverTooltip.reference.enabled = false;
        }
    }

    #region Interfaces
    /// <summary>
    /// Pointer down and up bracket the hold timer that Update advances.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        ActivateDown();
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        ActivateUp();
    }
    #endregion
}
