/*
 * A central static input layer maps each logical GameInput to a KeyBinding that holds one
 * SharedKey per input system. It reads those keys through Unity's Input key functions or, for
 * SharedKey values of 1000 and above, through named raw axes compared against a sensitivity
 * threshold. Update watches for mouse clicks or controller presses, switches CurrentInputSystem,
 * and then blocks edge queries for ten frames. LateUpdate records which axis keys and
 * controller-bound actions were held, so the next frame can report presses and releases.
 * Initialise must build Bindings before queries return anything. The focus-group section moves
 * controller focus between InputFocusGroups and keeps a stack that the back action unwinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Util;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The instance runs Start, Update and LateUpdate and carries SpecialFocusFlag; every other member
/// is static, so all callers share the same binding table and frame state.
/// </summary>
public class StaticInput : MonoBehaviour
{
    /// <summary>
    /// UIs notified by RefreshButtonGlyphs whenever the input system changes; RegisterUI appends
    /// without checking for duplicates, so a UI registered twice is notified twice.
    /// </summary>
    private static List<IControllerUI> uis = new List<IControllerUI>();

    public static bool ENABLE_NATIVE_CONTROLLER = true;

    // ----------------------------------------------

    public static Dictionary<GameInput, KeyBinding> Bindings;

    // ----------------------------------------------

    public static bool AUTO_SWITCH_SYSTEM = true;
    /// <summary>
    /// The system whose bindings every non-forced query resolves against; only SwitchInputSystem
    /// assigns it in this class.
    /// </summary>
    public static InputSystem CurrentInputSystem = InputSystem.MouseAndKeyboard;

    /// <summary>
    /// Counts down once per Update after an automatic switch; while positive, Update does nothing
    /// else and DetectSharedKey refuses press and release queries.
    /// </summary>
    public static int postSwitchFrameSkip = 0;

    public static ActionSetHandle CustomActionSetHandle;

    /// <summary>
    /// Set by LoadDefaultBindings before its InitBindings calls; InitBindings reads them to decide
    /// which systems' slots get filled, so they must be set first.
    /// </summary>
    private static bool resetDefaultKeyboard;
    private static bool resetDefaultController;

    /// <summary>
    /// Caches, per SharedKey, the axis name built by KeyToAxisValue, so the string replacements run
    /// only once per key.
    /// </summary>
    private static Dictionary<SharedKey, string> keyToAxis = new Dictionary<SharedKey, string>();
    /// <summary>
    /// Indexed by the SharedKey's integer value: lastPressed holds whether an axis key was held at
    /// the end of the previous frame, and checkingThisFrame marks which keys were queried since the
    /// last LateUpdate.
    /// </summary>
    private static bool[] lastPressed = new bool[END_ENUM];
    private static bool[] checkingThisFrame = new bool[END_ENUM];

    /// <summary>
    /// Indexed by GameInput. LateUpdate refreshes these from the controller binding: held state, a
    /// release seen this frame, and a press seen this frame. The controller path of _Input reads
    /// the press and release entries.
    /// </summary>
    private static bool[] lastFramePressedGame = new bool[(int)GameInput.END_ENUM];
    private static bool[] checkingThisFrameGame = new bool[(int)GameInput.END_ENUM];
    private static bool[] lastFrameUpGame = new bool[(int)GameInput.END_ENUM];
    private static bool[] lastFrameDownGame = new bool[(int)GameInput.END_ENUM];
    private static bool lastFrameDownAny = false;

    private static float[] defaultInputDualAxis = new float[2];

    /// <summary>
    /// Stick direction flags refreshed in LateUpdate, with index 0 right, 1 left, 2 up and 3 down.
    /// Keep means past the threshold; Down means it crossed the threshold this frame.
    /// </summary>
    public static bool[] pressedDirKeep = new bool[4];
    public static bool[] pressedDirDown = new bool[4];

    // ----------------------------------------------

    // KEYBOARD CONSTANTS
    public const int AXIS_START = 1000;

    // JOY CONSTANTS
    public const int JOY_BTN_START = 330;
    public const int JOY_BTN_END = 339;
    public const int JOY_AXIS_START = 1000;
    public const int JOY_AXIS_END = 1011;

    // END
    public const int KEYS_END = 319;
    public const int MOUSE_ADDITIONAL_START = 1020;
    /// <summary>
    /// Sizes lastPressed and checkingThisFrame, so any SharedKey that reaches the axis path must
    /// have an integer value below this bound.
    /// </summary>
    public const int END_ENUM = 1022;
    // ----------------------------------------------

    public static Action OnTextInputDismissed;
    private static string latestText = String.Empty;

    // ----------------------------------------------

    public static StaticInput I;
    public enum ActionSetHandle
    {
        GameControls,
        MenuControls,
    }

    public static ControllerType ControllerType
    {
        // Fixed value; nothing here detects the connected pad type.
        get { return ControllerType.Xbox; }
    }

    public static void RegisterUI(IControllerUI ui)
    {
        // No removal exists in this class, so a registered UI stays in the list for the rest of
        // the run.
        uis.Add(ui);
    }

    public static bool ButtonMainDown
    {
        // True if either mainAction or accept fires its press edge, so the two bindings act
        // interchangeably for confirmation.
        get { return InputDown(GameInput.mainAction) || InputDown(GameInput.accept); }
    }

    public static bool ButtonMainUp
    {
        get { return InputUp(GameInput.mainAction) || InputUp(GameInput.accept); }
    }

    public static bool ButtonSecondaryDown
    {
        get { return InputDown(GameInput.secondaryAction); }
    }

    public static bool ButtonAnyDown
    {
        get { return ButtonMainDown || ButtonSecondaryDown; }
    }

    public static bool AnyKeyOrButtonDown
    {
        // lastFrameDownAny comes from LateUpdate's controller-binding scan. The other two terms
        // are live checks, so a controller press can be reported on the frame after it happened.
        get { return lastFrameDownAny || Input.anyKeyDown || ButtonAnyDown; }
    }

    public static bool ActionShortcutJump
    {
        get { return InputDown(GameInput.passTurn) || InputDown(GameInput.pause); }
    }

    public static bool ActionShortcutYes
    {
        get { return ButtonMainDown; }
    }

    public static bool ResetEditorButton
    {
        // Reads Unity directly and skips every guard in DetectSharedKey, including the post-switch
        // block and focus checks.
        get { return Input.GetKeyDown(KeyCode.F3); }
    }


    void Start()
    {
        // Publishes this instance and applies the starting system, so the glyph refresh and the
        // controller focus setup run once at startup.
        I = this;

        SwitchInputSystem(CurrentInputSystem);
    }

    // ----------------------------------------------

    void Update()
    {
        // Returning here also skips the mouse-movement sample, so IsMouseMoving keeps its last
        // value for the ten blocked frames.
        if (postSwitchFrameSkip > 0)
        {
            postSwitchFrameSkip--;
            return;
        }

        // Compares squared pixel distance against GConfig's threshold; for example, a move of 3
        // pixels on each axis gives 18, which counts only if the threshold is below 18.
        isMouseMoving = (Input.mousePosition - lastMousePos).sqrMagnitude > GConfig.I.mouseMovementThreshold;
        lastMousePos = Input.mousePosition;

        if (AUTO_SWITCH_SYSTEM)
        {
            var startedSystem = CurrentInputSystem;
            var endSystem = startedSystem;
            // Only Mouse0 or Mouse1 press edges count toward switching back to mouse and keyboard,
            // and only while the pointer is on screen. ignoreSystem lets the check run while the
            // controller is current.
            var mouseOrKeyboard = (DetectSharedKey(SharedKey.Mouse0, InputSystem.MouseAndKeyboard, true, false, true, true) ||
                                   DetectSharedKey(SharedKey.Mouse1, InputSystem.MouseAndKeyboard, true, false, true, true)) &&
                                  UIUtils.MouseIsOnScreen;
            bool controllerButton = false;
            if (GConfig.I.EnableControllerSupport)
            {
                // Stops at the first GameInput whose controller key is currently held.
                // IsControllerButtonPressed reports held state, not a fresh press.
                for (int i = 0; i < (int)GameInput.END_ENUM; i++)
                {
                    var gameInput = (GameInput)i;
                    var gameInputBool = IsControllerButtonPressed(gameInput);

                    if (gameInputBool)
                    {
                        controllerButton = true;
                        break;
                    }
                }
            }

            // Each condition can fire only when the other system is current, so at most one switch
            // happens per frame. For example, while on the controller, only a mouse click can
            // change endSystem.
            if (startedSystem != InputSystem.Controller && controllerButton)
            {
                endSystem = InputSystem.Controller;
            }

            if (startedSystem != InputSystem.MouseAndKeyboard && mouseOrKeyboard)
            {
                endSystem = InputSystem.MouseAndKeyboard;
            }

            if (startedSystem != endSystem)
            {
                Cat.Debug.Log("Switching system to: " + endSystem);
                
                SwitchInputSystem(endSystem);
                
                // Set after SwitchInputSystem, so the frames that follow the switch ignore presses
                // and releases.
                postSwitchFrameSkip = 10;
            }
        }
    }

    public static bool BlockPostSwitch
    {
        get { return postSwitchFrameSkip > 0; }
    }


    public static void SwitchToActionSetHandle(ActionSetHandle handle)
    {
        
    }

    /// <summary>
    /// Passes checkOnlyPressed and forceControllerCheck to _Input, so it uses the controller
    /// binding whatever the current system is and returns held state; the down flag has no effect
    /// on that path.
    /// </summary>
    bool IsControllerButtonPressed(GameInput gameInput)
    {
        if (OConfig.Instance.enableNativeController && _Input(gameInput, true, false, true, true, true))
        {
            return true;
        }
        
        return false;
    }

    public static string KeyToName(SharedKey actualKey)
    {
        // Looks up a localized label built from the enum name. For SharedKey.Space it tries
        // "key_Space" and falls back to "SPACE" when no text exists.
        var name = Cat.Localization.LocalizationEngine.GetTextOrNone("key_" + string.Format("{0}", actualKey));
        if (name.IsNullOrEmpty())
        {
            name = actualKey.ToString().ToUpper();
        }

        return name;
    }


    public static bool DetectSteamControllerConnected()
    {
        // Returns false in every case, so the controller branch of _Input always goes on to check
        // its bindings.
        return false;
    }

    void LateUpdate()
    {
        // Copies the instance flag into FocusGroupStatics. DetectSharedKey's focus guard reads
        // FocusGroupStatics.InSpecialFocus.
        FocusGroupStatics._actualInSpecialFocus = SpecialFocusFlag;

        // For axis keys queried this frame, stores their current held state for the next frame's
        // edge test. Every unqueried key is reset to false. So a key that was held but not queried
        // last frame reports a press edge the first time it is queried again.
        for (int i = 0; i < StaticInput.END_ENUM; i++)
        {
            if (checkingThisFrame[i])
            {
                lastPressed[i] = DetectSharedKey((SharedKey)i, CurrentInputSystem);
            }
            else
            {
                lastPressed[i] = false;
            }

            checkingThisFrame[i] = false;
        }

        lastFrameDownAny = false;

        // Detects press and release transitions for every GameInput from its controller binding
        // only, ignoring special focus. The edges feed _Input on the following frame, whichever
        // system is current.
        for (int i = 0; i < (int)GameInput.END_ENUM; i++)
        {
            lastFrameDownGame[i] = false;
            lastFrameUpGame[i] = false;
            bool prev = lastFramePressedGame[i];
            // Runs with checkOnlyPressed and forceControllerCheck, so this is the raw held state
            // of the controller key, not itself an edge query.
            lastFramePressedGame[i] = _Input((GameInput)i, false, false, true, true, false);
            if (prev != lastFramePressedGame[i])
            {
                lastFrameDownGame[i] = lastFramePressedGame[i];
                lastFrameUpGame[i] = !lastFramePressedGame[i];

                if (lastFrameDownGame[i])
                {
                    lastFrameDownAny = true;
                }
                
                if (DConfig.I.verboseInput)
                {
                    if (lastFrameDownGame[i])
                    {
                        Cat.Debug.LogError($"Input {(GameInput)i} was DOWN");
                    }
                    else
                    {
                        Cat.Debug.LogError($"Input {(GameInput)i} was UP");
                    }
                }
            }

            checkingThisFrameGame[i] = false;
        }

        // InputDualAxis puts one axis value into both slots under the controller and returns zeros
        // otherwise, so these flags stay false while mouse and keyboard is current.
        float[] axisMove = InputDualAxis(GameInput.AnalogMoveCursor_Joystick);
        float movementBuffer = 0.2f;
        
        // Each direction follows the same pattern with a 0.2 dead zone. For example, a value of
        // 0.5 following 0.1 sets Down and Keep for that direction, a second 0.5 keeps Keep but
        // clears Down, and 0.15 clears both.
        pressedDirDown[0] = false;
        if (axisMove[0] > movementBuffer)
        {
            if (!pressedDirKeep[0])
            {
                pressedDirDown[0] = true;
            }
            pressedDirKeep[0] = true;
        }
        else
        {
            pressedDirKeep[0] = false;
        }
        
        pressedDirDown[1] = false;
        if (axisMove[0] < -movementBuffer)
        {
            if (!pressedDirKeep[1])
            {
                pressedDirDown[1] = true;
            }
            pressedDirKeep[1] = true;
        }
        else
        {
            pressedDirKeep[1] = false;
        }
        
        pressedDirDown[2] = false;
        if (axisMove[1] > movementBuffer)
        {
            if (!pressedDirKeep[2])
            {
                pressedDirDown[2] = true;
            }
            pressedDirKeep[2] = true;
        }
        else
        {
            pressedDirKeep[2] = false;
        }
        
        pressedDirDown[3] = false;
        if (axisMove[1] < -movementBuffer)
        {
            if (!pressedDirKeep[3])
            {
                pressedDirDown[3] = true;
            }
            pressedDirKeep[3] = true;
        }
        else
        {
            pressedDirKeep[3] = false;
        }
    }

    /// <summary>
    /// Assigns first, so the UI glyph refresh and the tooltip refresh see the new system.
    /// </summary>
    public static void SwitchInputSystem(InputSystem inputSystem)
    {
        CurrentInputSystem = inputSystem;

        RefreshButtonGlyphs();
        Game.I.toolTipPopUp.RefreshTooltip();

        if (CurrentInputSystem == InputSystem.Controller)
        {
            // When no group has been focused yet and play is underway, falls back to the building
            // placement focus group so the controller has a starting focus.
            if (lastFocusGroup == null)
            {
                if (Game.I.IsPlayTime())
                {
                    lastFocusGroup = Game.I.BuildingPlacementHandler.focusGroup;
                }
            }

            if (lastFocusGroup != null)
            {
                ForceInGameStartFocusOn(lastFocusGroup);
            }
        }
    }

    public static void RefreshButtonGlyphs()
    {
        // Iterates the shared list directly, so an OnChangeInputSystem that registers another UI
        // during the loop would change the collection while it is being enumerated.
        foreach (var ui in uis)
        {
            ui.OnChangeInputSystem();
        }
    }

    // ----------------------------------------------

    private static bool isMouseMoving;

    public static bool IsMouseMoving()
    {
        return isMouseMoving;
    }

    private static Vector3 lastMousePos = Vector3.zero;


    public static bool IsMouseOnScreen()
    {
        // In exclusive fullscreen outside the editor the pointer cannot leave the window, so focus
        // is used instead of a bounds test.
        if (OConfig.Instance.fullscreenMode == FullScreenMode.ExclusiveFullScreen &&
            !UnityEngine.Application.isEditor)
        {
            return UnityEngine.Application.isFocused;
        }

        var rect = new Rect(0, 0, Screen.width, Screen.height);

        return rect.Contains(Input.mousePosition);
    }

    // ----------------------------------------------

    public static string GameInputToIcon(GameInput input)
    {
        // Indexes Bindings directly, so an input without a binding throws KeyNotFoundException
        // instead of returning an icon.
        return KeyToIcon(Bindings[input].GetKey(CurrentInputSystem));
    }

    /// <summary>
    /// Held state for the current system; InputDown and InputUp below differ only in the edge flags
    /// passed to _Input.
    /// </summary>
    public static bool InputKeep(GameInput input, bool ignoreSpecialFocus = false)
    {
        return _Input(input, false, false, ignoreSpecialFocus);
    }

    public static bool InputDown(GameInput input, bool ignoreSpecialFocus = false)
    {
        return _Input(input, true, false, ignoreSpecialFocus);
    }

    public static bool InputUp(GameInput input, bool ignoreSpecialFocus = false)
    {
        return _Input(input, false, true, ignoreSpecialFocus);
    }

    private static float KeyToAxisValue(SharedKey key)
    {
        // Builds the axis name by swapping direction words. For example, LStickUp and LStickDown
        // both map to "LStickV", and LStickLeft and LStickRight map to "LStickH".
        if (!keyToAxis.ContainsKey(key))
        {
            keyToAxis[key] = key.ToString().Replace("Up", "V").Replace("Down", "V").Replace("Right", "H")
                .Replace("Left", "H");
        }

        string axis = keyToAxis[key];

        float val = 0;
        // Keys below 1000 get a cached name but always read as 0, so axis queries on ordinary
        // buttons return nothing.
        if ((int)key >= 1000)
        {
            val = Input.GetAxisRaw(axis);
        }

        return val;
    }

    private static bool KeyToAxisPress(SharedKey key)
    {
        bool r = false;

        // Paired axis keys share one axis. The odd offset from 1000 reads the negative side: with
        // key 1001, n is 1, a raw value of -0.8 becomes 0.8, and the key counts as pressed if that
        // reaches the sensitivity setting.
        int n = ((int)key) - 1000;
        float val = KeyToAxisValue(key);
        if (n % 2 == 1)
        {
            val = -val;
        }

        if (val >= OConfig.Instance.inputSensitivity)
        {
            r = true;
        }

        return r;
    }

    public static bool DetectSharedKey(SharedKey key, InputSystem inputSystemToCheck, bool down = false, bool up = false,
        bool ignoreSystem = false, bool ignoreSpecialFocus = false)
    {
        // Only edge queries are blocked during the post-switch frames; held state still reports
        // normally.
        if (postSwitchFrameSkip > 0)
        {
            if (down || up)
            {
                return false;
            }
        }

        // All of these guards return false before any key is read, so blocked queries also leave
        // checkingThisFrame unset and the next LateUpdate clears lastPressed for that key.
        if (!Game.Ready)
        {
            return false;
        }

        if (Singleton<DG.BugReportUIManager>.Instance.ToolPanel.IsOpen)
        {
            return false;
        }
        
        // Special focus hides every key from ordinary queries unless the caller opts out.
        if (FocusGroupStatics.InSpecialFocus && !ignoreSpecialFocus)
        {
            return false;
        }

        // With ignoreSystem false, a key that belongs to the other system reads as not pressed.
        // For example, a joystick button queried for mouse and keyboard returns false.
        if (!ignoreSystem)
        {
            if (!IsForSystem(key, inputSystemToCheck))
            {
                return false;
            }
        }

        // Axis keys have no native edge functions, so press and release are derived by comparing
        // against lastPressed, which LateUpdate records.
        if ((int)key >= 1000)
        {
            try
            {
                bool r;
                bool k;

                k = KeyToAxisPress(key);

                // A press means held now but not last frame; a release means the opposite.
                if (down)
                {
                    r = k && !lastPressed[(int)key];
                }
                else if (up)
                {
                    r = !k && lastPressed[(int)key];
                }
                else
                {
                    r = k;
                }

                // Marking the key lets LateUpdate keep its state, so edges work only for keys
                // queried every frame.
                checkingThisFrame[(int)key] = true;

                return r;
            }
            catch (Exception)
            {
                // Problem, continue...
            }
        }

        // Keys below 1000, and axis keys whose axis read threw, are cast straight to Unity KeyCode
        // values.
        try
        {
            if (up) return Input.GetKeyUp((KeyCode)key);
            if (down) return Input.GetKeyDown((KeyCode)key);

            return Input.GetKey((KeyCode)key);
        }
        catch (Exception)
        {
            Cat.Debug.LogError("Something wrong with key " + key.ToString());
            return false;
        }
    }

    public static float InputAxis(GameInput input, bool useY = false)
    {
        if (CurrentInputSystem == InputSystem.Controller)
        {
            // Under the controller a zero axis value falls through to the final return 0, so the
            // result is the same as reading nothing.
            if (OConfig.Instance.enableNativeController && Bindings.TryGetValue(input, out var binding))
            {
                var keyToAxisValue = KeyToAxisValue(binding.GetKey(CurrentInputSystem));
                if (keyToAxisValue != 0)
                {
                    return keyToAxisValue;
                }
            }
        }
        else
        {
            // Mouse and keyboard returns the binding's axis value directly, which is 0 for any key
            // below 1000.
            if (!Bindings.ContainsKey(input))
            {
                return 0;
            }

            return KeyToAxisValue(Bindings[input].GetKey(CurrentInputSystem));
        }

        return 0;
    }
    
    
    public static float[] InputDualAxis(GameInput input)
    {
        if (CurrentInputSystem == InputSystem.Controller)
        {
            if (Bindings.TryGetValue(input, out var binding))
            {
                // Both entries get the same value from the single bound key.
                float withVal = KeyToAxisValue(binding.GetKey(CurrentInputSystem));
                return new float[] { withVal, withVal };
            }
        }

        // Returns the same shared array instance on every call, so a caller that writes into it
        // changes what later callers receive.
        return defaultInputDualAxis;
    }

    private static bool _Input(GameInput input, bool down = false, bool up = false,
        bool ignoreSpecialFocus = false, bool checkOnlyPressed = false, bool forceControllerCheck = false)
    {
        // Before Initialise every query reads as not pressed.
        if (Bindings == null)
        {
            return false;
        }

        InputSystem actualUsedSystem = CurrentInputSystem;
        if (forceControllerCheck)
        {
            actualUsedSystem = InputSystem.Controller;
        }

        // Forcing the controller both swaps the binding slot and enters this branch even while
        // mouse and keyboard is current.
        if (actualUsedSystem == InputSystem.Controller || forceControllerCheck)
        {
            if (!DetectSteamControllerConnected())
            {
                if (!Bindings.ContainsKey(input))
                {
                    return false;
                }

                // When forced, a key that is not a controller key is rejected.
                // IsControllerButtonPressed therefore ignores actions whose controller slot holds
                // a keyboard key.
                var sharedKey = Bindings[input].GetKey(actualUsedSystem);
                if (forceControllerCheck)
                {
                    if (!IsForSystem(sharedKey, InputSystem.Controller))
                    {
                        return false;
                    }
                }

                bool lastState = false;
                bool state = false;

                // Always asks DetectSharedKey for held state; on this path edges never come from
                // Unity or from lastPressed.
                state = DetectSharedKey(sharedKey, actualUsedSystem, false, false, false, ignoreSpecialFocus);

                // The raw mode used by Update and LateUpdate returns here, before the edge arrays
                // are read, so those callers never depend on the arrays they refresh.
                if (checkOnlyPressed)
                {
                    if (DConfig.I.verboseInput)
                    {
                        if (state)
                        {
                            Cat.Debug.LogError($"[Native Controller] Pressed '{input}' (physical key '{sharedKey}')");
                        }
                    }

                    return state;
                }

                // Presses and releases come from the arrays LateUpdate filled for this input, so
                // they are reported one frame after the change. They are also not filtered by
                // special focus or by the post-switch block.
                if (down)
                {
                    lastState = lastFrameDownGame[(int)input];
                }
                else if (up)
                {
                    lastState = lastFrameUpGame[(int)input];
                }
                else
                {
                    lastState = state;
                }

                checkingThisFrameGame[(int)input] = true;

                if (lastState)
                {
                    if (DConfig.I.verboseInput)
                    {
                        Cat.Debug.LogError($"[Native Controller] Triggered input '{input}' (physical key '{sharedKey}')");
                    }

                    return lastState;
                }
            }
        }
        else
        {
            // Mouse and keyboard queries pass the edge flags straight through, so presses come
            // from Unity's GetKeyDown or from the axis lastPressed comparison in the same frame.
            if (!Bindings.ContainsKey(input))
            {
                return false;
            }

            return DetectSharedKey(Bindings[input].GetKey(actualUsedSystem), actualUsedSystem, down, up, false,
                ignoreSpecialFocus);
        }

        return false;
    }

    #region INPUT FOCUS GROUPING
    
    public static void CheckFocusChange(GameInput gameAction, InputFocusGroupNonGeneric group,
        MonoBehaviour btn = null)
    {
        // Acts only once the game has finished post-awake setup and is playing.
        if (!Game.Ready || !Game.I.FinishedPostAwake) return;
        if (!Game.I.GameIsPlaying()) return;

        // The shortcut applies only while the grid's focus group is active, and returns so that
        // the same frame's back press cannot undo the new focus.
        if (Game.I.BuildingPlacementHandler.focusGroup.enabled && InputDown(gameAction))
        {
            if (btn != null)
            {
                ForceInGameStartFocusOn(group, btn);
            }
            else
            {
                ForceInGameStartFocusOn(group);
            }

            return;
        }

        // Back leaves the group only while that group is the enabled one.
        if (group.enabled)
        {
            if (InputDown(GameInput.back))
            {
                ForceInGameStopFocusOn(group);
            }
        }
    }

    public static void CheckFocusChange_EvenOnMenus<T>(GameInput gameAction, InputFocusGroupNonGeneric group, T btn = null) 
        where T : MonoBehaviour
    {
        if (!Game.Ready || !Game.I.FinishedPostAwake) return;

        // Logs the highest open input layer on every press of the action, before deciding whether
        // to act.
        if (InputDown(gameAction))
        {
            Cat.Debug.LogError("CURRENT HIGHEST OPEN: " + InputEnabler.Instance.CurrentOpenHighestLayer());
        }
        
        // The action opens the group when the game layer is interactable or the choice message
        // currently holds focus. The previous group is pushed so that back can return to it.
        if (InputEnabler.Instance.CanInteract(InputEnabler.InputLayer.GAME) ||
            Game.I.choiceMessage.FocusGroupRef.reference == FocusGroupStatics.CurrentlyFocused)
        {
            if (InputDown(gameAction))
            {
                AddToStackAndFocus(group, btn);
                return;
            }
        }

        // Back first pops the focus stack. The group is stopped directly only when the stack is
        // empty.
        if (group.enabled)
        {
            if (InputDown(GameInput.back))
            {
                if (!RevertToLastInStack())
                {
                    ForceInGameStopFocusOn(group);
                }
            }
        }
    }

    #endregion

    public static void ForceInGameStartFocusOn<T>(Component c, T btn = null)
        where T : MonoBehaviour
    {
        // Searches children for a focus group of the matching button type and forwards the
        // optional button to StartFocusing.
        ForceInGameStartFocusOn(c.GetComponentInChildren<InputFocusGroup<T>>(), btn);
    }

    public static void ForceInGameStartFocusOn<T>(InputFocusGroup<T> group, T btn = null)
        where T : MonoBehaviour
    {
        Game.I.cursorGui.hiddenForController = false;
        Game.I.cursorGui.Show();

        if (DConfig.I.verboseInput)
        {
            Cat.Debug.LogError("FORCE IN GAME START FOCUS ON " + group.name, group.gameObject);
        }

        // Outside the intro phase the grid focus group is stopped before the new group starts, so
        // the two are not focused together.
        if (IsInPlayMode)
        {
            Game.I.BuildingPlacementHandler.focusGroup.StopFocusing();
        }

        group.StartFocusing(btn);
    }

    public static void ForceInGameStartFocusOn(InputFocusGroupNonGeneric group)
    {
        Game.I.cursorGui.hiddenForController = false;
        Game.I.cursorGui.Show();

        if (DConfig.I.verboseInput)
        {
            Cat.Debug.LogError("FORCE IN GAME START FOCUS ON " + group.name, group.gameObject);
        }

        if (IsInPlayMode)
        {
            Game.I.BuildingPlacementHandler.focusGroup.StopFocusing();
        }

        group.StartFocusing();
    }

    public static void ForceInGameStopFocusOn(Component c)
    {
        ForceInGameStopFocusOn(c.GetComponent<InputFocusGroupNonGeneric>());
    }

    public static void ForceInGameStopFocusOn(InputFocusGroupNonGeneric group)
    {
        // After stopping, focus falls back to the pause menu's group if that menu is open,
        // otherwise to no grid building. Outside play, it falls back to the base menu's group
        // unless that is the group just stopped.
        group.StopFocusing();

        if (IsInPlayMode)
        {
            if (Game.I.pauseMenu.IsOpen)
            {
                ForceInGameStartFocusOn(Game.I.pauseMenu.FocusGroupRef.reference);
            }
            else
            {
                Game.I.BuildingPlacementHandler.Focus(null);
            }
        }
        else
        {
            var menuOpen = UIManager.BaseMenu;
            if (menuOpen != null)
            {
                var refGr = menuOpen.FocusGroupRef.reference;
                if (refGr != group && refGr != null)
                {
                    ForceInGameStartFocusOn(refGr);
                }
            }
        }
    }

    public static void StopAllFocus()
    {
        // Stops every registered group and then marks the cursor as hidden for the controller;
        // ForceInGameStartFocusOn clears that mark.
        foreach (var group in FocusGroupStatics.AllGroups)
        {
            group.StopFocusing();
        }

        Game.I.cursorGui.hiddenForController = true;
    }


    private static bool IsInPlayMode
    {
        // Any phase other than the intro counts as play mode.
        get { return !(Game.I.IsPhase(Game.GamePhase.INTRO)); }
    }

    public static bool IsFocusingOnGrid
    {
        get
        {
            // Mouse and keyboard always counts as focusing on the grid. The controller counts only
            // when the placement focus group exists and is enabled, and the null checks let this
            // run before the game is ready.
            return CurrentInputSystem == InputSystem.MouseAndKeyboard ||
                   (Game.Ready &&
                    Game.I.BuildingPlacementHandler != null &&
                    Game.I.BuildingPlacementHandler.focusGroup != null &&
                    Game.I.BuildingPlacementHandler.focusGroup.enabled);
        }
    }

    /////////////////////
    // KEYMAP, IMPLEMENTING SCHEME HERE
    /////////////////////

    public static void Initialise()
    {
        // Replaces any previous table with an empty one and then fills it; LoadDefaultBindings
        // needs Bindings to exist before it is called.
        Bindings = new Dictionary<GameInput, KeyBinding>();
        LoadDefaultBindings();
    }

    public static void LoadDefaultBindings(bool keyboard = true, bool controller = true)
    {
        // A false flag leaves that system's bindings untouched. A true flag fills only its zero
        // slots, because InitBinding keeps any non-zero saved value.
        resetDefaultKeyboard = keyboard;
        resetDefaultController = controller;

        /*
         * WHEN CHANGING GAME INPUTS, CHECK OLD DEFAULT KEYS WONT BE THESAVED INSIDE OF PREVIOUS SETTINGS OF OLD VERSIONS!
         */

        InitBindings(GameInput.accept, SharedKey.Return, SharedKey.JoystickButton0);
        InitBindings(GameInput.back, SharedKey.Escape, SharedKey.JoystickButton1);
        InitBindings(GameInput.passTurn, SharedKey.Space, SharedKey.JoystickButton3);
        InitBindings(GameInput.pause, SharedKey.Escape, SharedKey.JoystickButton7);

        // NAVIGATION
        InitBindings(GameInput.focusCommonMenu, SharedKey.None,
            SharedKey.JoystickButton6);

        InitBindings(GameInput.moveUp, SharedKey.None, SharedKey.LStickUp, ActionSetHandle.MenuControls);
        InitBindings(GameInput.moveDown, SharedKey.None, SharedKey.LStickDown, ActionSetHandle.MenuControls);
        InitBindings(GameInput.moveRight, SharedKey.None, SharedKey.LStickRight, ActionSetHandle.MenuControls);
        InitBindings(GameInput.moveLeft, SharedKey.None, SharedKey.LStickLeft, ActionSetHandle.MenuControls);

        InitBindings(GameInput.mainAction, SharedKey.Mouse0,
            SharedKey.JoystickButton0);
        InitBindings(GameInput.secondaryAction, SharedKey.Mouse1,
            SharedKey.JoystickButton2);

        InitBindings(GameInput.focusDomains, SharedKey.None, SharedKey.CrossUp);
        InitBindings(GameInput.focusResources, SharedKey.None, SharedKey.CrossLeft);
        InitBindings(GameInput.focusPips, SharedKey.None, SharedKey.CrossRight);

        InitBindings(GameInput.openResearch, SharedKey.E, SharedKey.JoystickButton5);
        InitBindings(GameInput.openBuildingMenuLast, SharedKey.None, SharedKey.CrossDown);
        InitBindings(GameInput.openProphecy, SharedKey.P, SharedKey.JoystickButton8);
        InitBindings(GameInput.openMemories, SharedKey.M, SharedKey.None); // controller one not used
        InitBindings(GameInput.openBoons, SharedKey.O, SharedKey.JoystickButton9);

        InitBindings(GameInput.cameraZoomIn, SharedKey.ScrollWheelUp, SharedKey.TriggerRUp);
        InitBindings(GameInput.cameraZoomOut, SharedKey.ScrollWheelDown, SharedKey.TriggerLUp);
        InitBindings(GameInput.cameraZoomHold, SharedKey.None, SharedKey.TriggerRUp);

        InitBindings(GameInput.cameraUp, SharedKey.W, SharedKey.RStickUp);
        InitBindings(GameInput.cameraDown, SharedKey.S, SharedKey.RStickDown);
        InitBindings(GameInput.cameraRight, SharedKey.D, SharedKey.RStickRight);
        InitBindings(GameInput.cameraLeft, SharedKey.A, SharedKey.RStickLeft);
        InitBindings(GameInput.cameraPan, SharedKey.Mouse1, SharedKey.None);

        InitBindings(GameInput.shift, SharedKey.LeftShift, SharedKey.None);
        InitBindings(GameInput.ctrl, SharedKey.LeftControl, SharedKey.TriggerRUp);
        InitBindings(GameInput.alt, SharedKey.LeftAlt, SharedKey.TriggerLUp);
        InitBindings(GameInput.shiftToggle, SharedKey.Tab, SharedKey.JoystickButton4);

        // MISC
        InitBindings(GameInput.optionAgepedia, SharedKey.Mouse1, SharedKey.JoystickButton2, ActionSetHandle.MenuControls);
        InitBindings(GameInput.prevTab, SharedKey.None, SharedKey.JoystickButton4, ActionSetHandle.MenuControls);
        InitBindings(GameInput.nextTab, SharedKey.None, SharedKey.JoystickButton5, ActionSetHandle.MenuControls);
        InitBindings(GameInput.specialMenuAction, SharedKey.None, SharedKey.JoystickButton3, ActionSetHandle.MenuControls);
        InitBindings(GameInput.nextInfoList, SharedKey.None, SharedKey.JoystickButton3, ActionSetHandle.MenuControls);
        InitBindings(GameInput.optionHints, SharedKey.Alpha6, SharedKey.None);
        InitBindings(GameInput.scrollAxis, SharedKey.ScrollWheelUp, SharedKey.RStickUp);
    }

    static void InitBindings(GameInput input, SharedKey keyboardKey, SharedKey controllerKey,
        ActionSetHandle actionSetHandle = ActionSetHandle.GameControls)
    {
        // Outside play mode the OConfig instance is prepared first; if it is still missing, no
        // binding is made for either system.
        if (!Application.isPlaying)
        {
            OConfig.PrepareInstance();
        }
        if (OConfig.Instance == null) return;
        if (resetDefaultKeyboard)
        {
            InitBinding(input, keyboardKey, OConfig.Instance.KeyBindings_Keyboard, InputSystem.MouseAndKeyboard);
        }

        if (resetDefaultController)
        {
            InitBinding(input, controllerKey, OConfig.Instance.KeyBindings_Controller, InputSystem.Controller);
        }
    }

    static void InitBinding(GameInput input, SharedKey defaultKey, int[] savedBindings, InputSystem inputSystem)
    {
        // Zero in the saved array means unset. For example, a saved 0 for accept under the
        // keyboard becomes the default Return, while any other saved value overrides the default.
        int k = savedBindings[(int)input];
        if (k == 0)
        {
            k = (int)defaultKey;
        }

        // Writes the chosen key back, so a default becomes the saved value in the OConfig array.
        savedBindings[(int)input] = k;

        if (!Bindings.ContainsKey(input))
        {
            Bindings.Add(input, new KeyBinding());
        }

        Bindings[input].SetKey(inputSystem, (SharedKey)k);

        if (OptionsGenerator.VERBOSE)
        {
            Cat.Debug.LogError($"[Options] Binding for {input} on {inputSystem} is {(SharedKey)k}");
        }
    }
    
    /// <summary>
    /// Maps a key to a short icon identifier. Both scroll directions share one identifier.
    /// </summary>
    public static string KeyToIcon(SharedKey k)
    {
        switch (k)
        {
            case SharedKey.JoystickButton0: return "A";
            case SharedKey.JoystickButton1: return "B";
            case SharedKey.JoystickButton2: return "X";
            case SharedKey.JoystickButton3: return "Y";
            case SharedKey.JoystickButton5: return "rb_sm";
            case SharedKey.JoystickButton4: return "lb_sm";
            case SharedKey.TriggerRUp: return "rt_sm";
            case SharedKey.TriggerLUp: return "lt_sm";
            case SharedKey.JoystickButton6: return "button_select_sm";
            case SharedKey.JoystickButton7: return "button_start_sm";

            case SharedKey.Mouse0: return "M0";
            case SharedKey.Mouse1: return "M1";
            case SharedKey.Mouse2: return "M2";
            case SharedKey.Mouse3: return "M3";
            case SharedKey.Mouse4: return "M4";
            case SharedKey.Mouse5: return "M5";
            case SharedKey.Mouse6: return "M6";

            case SharedKey.ScrollWheelDown: return "Scroll";
            case SharedKey.ScrollWheelUp: return "Scroll";

            case SharedKey.CrossDown: return "arrD";
            case SharedKey.CrossUp: return "arrU";
            case SharedKey.CrossRight: return "arrR";
            case SharedKey.CrossLeft: return "arrL";

            case SharedKey.RStickDown: return "rsD";
            case SharedKey.RStickUp: return "rsU";
            case SharedKey.RStickRight: return "rsR";
            case SharedKey.RStickLeft: return "rsL";
            
            case SharedKey.LStickDown: return "lsD";
            case SharedKey.LStickUp: return "lsU";
            case SharedKey.LStickRight: return "lsR";
            case SharedKey.LStickLeft: return "lsL";
            
            case SharedKey.JoystickButton9: return "rsPress";
            case SharedKey.JoystickButton8: return "lsPress";

            default: return "TODO";
        }
    }

    public static void SetBinding(GameInput input, SharedKey key, InputSystem inputSystem)
    {
        // Changes only the live binding for one system; this method writes nothing to the OConfig
        // arrays that InitBinding reads.
        Bindings.SafeGet(input).SetKey(inputSystem, key);
        if (OptionsGenerator.VERBOSE)
        {
            Cat.Debug.LogError($"[Options] Binding for {input} on {inputSystem} set to  {key}");
        }
        
    }

    public static bool IsForSystem(SharedKey k, InputSystem inputSystem)
    {
        if (inputSystem == InputSystem.Controller)
        {
            // The controller rejects mouse buttons and every value below JOY_BTN_START, so a
            // keyboard key such as Return is never a controller key.
            if ((int)k >= (int)KeyCode.Mouse0 && (int)k <= (int)KeyCode.Mouse6)
            {
                return false;
            }

            if ((int)k < JOY_BTN_START)
            {
                return false;
            }
        }
        else if (inputSystem == InputSystem.MouseAndKeyboard)
        {
            // Mouse and keyboard rejects the range from JOY_BTN_START up to
            // MOUSE_ADDITIONAL_START. Values at or above MOUSE_ADDITIONAL_START pass for both
            // systems.
            if ((int)k >= JOY_BTN_START && (int)k < MOUSE_ADDITIONAL_START)
            {
                return false;
            }
        }

        return true;
    }

    public static bool IsKeyValidForSystem(GameInput gameInput, InputSystem inputSystem)
    {
        switch (inputSystem)
        {
            case InputSystem.MouseAndKeyboard:
                // These eight actions are excluded for mouse and keyboard: focusCommonMenu, the
                // four move directions and the three focus actions. Every action is valid for the
                // controller, and any other system value throws.
                if (gameInput != GameInput.focusCommonMenu &&
                    (
                        gameInput != GameInput.moveUp &&
                        gameInput != GameInput.moveDown &&
                        gameInput != GameInput.moveLeft &&
                        gameInput != GameInput.moveRight
                    ) &&
                    (
                        gameInput != GameInput.focusDomains &&
                        gameInput != GameInput.focusResources &&
                        gameInput != GameInput.focusPips
                    ))
                {
                    return true;
                }

                return false;
            case InputSystem.Controller:
                return true;
            default:
                throw new ArgumentOutOfRangeException(nameof(inputSystem), inputSystem, null);
        }
    }

    public static float ScrollAxisDelta(bool useY = true)
    {
        var v = InputAxis(GameInput.scrollAxis, useY);
        var dual = InputDualAxis(GameInput.AnalogScroll_Joystick);
        // Later sources override earlier ones when non-zero. For example, a scrollAxis value of
        // 0.3, a scroll stick at 0 and a pan stick at -0.6 give -0.6.
        if (useY && dual[1] != 0)
        {
            v = dual[1];
        }
        if (!useY && dual[0] != 0)
        {
            v = dual[0];
        }
        
        var dual2 = InputDualAxis(GameInput.AnalogCameraPan_Joystick);
        if (useY && dual2[1] != 0)
        {
            v = dual2[1];
        }
        if (!useY && dual2[0] != 0)
        {
            v = dual2[0];
        }
        
        return v;
    }
    
    public static void TriggerVibrationExtended(ushort usLeftSpeed = 5, ushort usRightSpeed = 5,
        ushort usLeftTriggerSpeed = 5, ushort usRightTriggerSpeed = 5)
    {
    }

    public static void OpenKeyboard(string existingText, string description)
    {
    }

    public static string GetKeyboardText()
    {
        return latestText;
    }

    /// <summary>
    /// Detects whether a move direction is held, or newly pressed when down is set.
    /// </summary>
    public static bool DetectMove(GameInput moveDirInput, bool ignoreSpecialFocus = false, bool down = false)
    {
        // While grid focus is being stopped, moves are ignored as long as the grid's focus group
        // holds focus.
        if (StoppingGridFocus && FocusGroupStatics.CurrentlyFocused == Game.I.grid.GridFocusGroup) return false;


        // During the tutorial, moves are blocked while the current placement building is animating
        // an action.
        if (Game.I.tutorialController.IsEnabled())
        {
            var b = Game.I.BuildingPlacementHandler.CurrentBuilding;
            if (b!=null && b.isAnimatingAction)
            {
                return false;
            }
        }
        
        if (down)
        {
            if (InputDown(moveDirInput, ignoreSpecialFocus))
            {
                return true;
            }
        }
        else
        {
            if (InputKeep(moveDirInput, ignoreSpecialFocus))
            {
                return true;
            }
        }

        // Falls back to the left-stick direction flags from LateUpdate, so a stick move counts
        // even when the move binding itself did not fire. Any other input returns false.
        if (down)
        {
            switch (moveDirInput)
            {
                case GameInput.moveRight: return pressedDirDown[0];
                case GameInput.moveLeft: return pressedDirDown[1];
                case GameInput.moveUp: return pressedDirDown[2];
                case GameInput.moveDown: return pressedDirDown[3];
            }
        }
        else
        {
            switch (moveDirInput)
            {
                case GameInput.moveRight: return pressedDirKeep[0];
                case GameInput.moveLeft: return pressedDirKeep[1];
                case GameInput.moveUp: return pressedDirKeep[2];
                case GameInput.moveDown: return pressedDirKeep[3];
            }
        }

        return false;
    }

    // Focus groups
    #region FOCUS GROUP
    
    public bool SpecialFocusFlag;
    /// <summary>
    /// Read by SwitchInputSystem and AddToStackAndFocus as the group to restore or to push.
    /// </summary>
    public static InputFocusGroupNonGeneric lastFocusGroup;
    public static Stack<InputFocusGroupNonGeneric> PrevFocusStack = new Stack<InputFocusGroupNonGeneric>();

    public static void AddToStack(InputFocusGroupNonGeneric group)
    {
        PrevFocusStack.Push(group);

        if (DConfig.I.verboseInput)
        {
            Cat.Debug.LogError("ADDING TO STACK " + group.name, group.gameObject);
        }
    }

    public static bool RevertToLastInStack()
    {
        // Pops and refocuses the most recent group. An empty stack returns false, which lets
        // callers stop the group instead.
        if (PrevFocusStack.TryPeek(out InputFocusGroupNonGeneric group))
        {
            PrevFocusStack.Pop();

            if (DConfig.I.verboseInput)
            {
                Cat.Debug.LogError("POPPED FROM STACK " + group.name, group.gameObject);
            }

            ForceInGameStartFocusOn(group);
            return true;
        }

        if (DConfig.I.verboseInput)
        {
            Cat.Debug.LogError("NOTHING IN STACK TO REVERT TO!");
        }

        return false;
    }

    public static void RefreshStoppingGridFocusFlag()
    {
        // Turns the one-shot flag into StoppingGridFocus and clears the flag; this method never
        // clears StoppingGridFocus itself.
        if (StoppingGridFocus_Flag)
        {
            StoppingGridFocus_Flag = false;
            StoppingGridFocus = true;
        }
    }

    public static void AddToStackAndFocus(InputFocusGroupNonGeneric gr)
    {
        // The current group is pushed only when one exists and differs from the target, so
        // refocusing the same group does not stack duplicates.
        if (lastFocusGroup != null&&lastFocusGroup!=gr)
        {
            AddToStack(lastFocusGroup);
        }
        ForceInGameStartFocusOn(gr);
    }
    
    public static void AddToStackAndFocus<T>(InputFocusGroupNonGeneric gr, T btn) 
        where T : MonoBehaviour
    {
        if (lastFocusGroup != null&&lastFocusGroup!=gr)
        {
            AddToStack(lastFocusGroup);
        }
        ForceInGameStartFocusOn(gr,btn);
    }
    
    #endregion
    
    #region FORCE HOLDING STOP FLAG
    
    public static bool StoppingGridFocus;
    public static bool StoppingGridFocus_Flag;

    #endregion
}
