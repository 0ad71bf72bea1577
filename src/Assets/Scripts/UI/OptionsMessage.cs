/*
 * Runs the options panel: it tracks unapplied edits across every child OptionUI, applies them
 * through the OptionsGenerator behind a confirmation question, and captures new key bindings.
 * Initialise wires the buttons, initialises value holders and option UIs, and applies the stored
 * options once, saving to disk if anyWasFallback was raised. Each frame Update recomputes whether
 * Apply is enabled and, while a capture is running, polls input for the key to bind. StartBinding
 * and StopBinding bracket that capture, switching the waiting panel and
 * FocusGroupStatics.InSpecialFocus on and off together.
 */
using Cat.Localization;

using System.Collections.Generic;

using UnityEngine;

public class OptionsMessage : MessagePanel
{
    /// <summary>
    /// Filled only in Initialise from all child OptionUI components, inactive ones included, so the
    /// loops in OpenMenu and Update do nothing before Initialise has run.
    /// </summary>
    private List<OptionUI> optionUIs = new List<OptionUI>();
    private static OptionsMessage _instance;

    /// <summary>
    /// Set in Awake, so this returns null until some instance has woken.
    /// </summary>
    public static OptionsMessage I
    {
        get
        {
            return _instance;
        }
    }

    public OptionsGenerator generator;

    public ActionButton ApplyButton;
    public ActionButton BackButton;


    public TabButtonsGroup SectionsGroup;
    public TabButton BaseSectionButton;

    public TabButton ControllerButton;
    public TabButton KeyboardButton;

    public ActionButton ResetControllerKeybindingsButton;
    public ActionButton ResetKeyboardKeybindingsButton;

    public List<BindingOptionUI> controllerBindingUIs = new List<BindingOptionUI>();
    public List<BindingOptionUI> keyboardBindingUIs = new List<BindingOptionUI>();

    public GameObject waitingForKeyPanel;

    public TabButtonsGroup titleTabGroup;

    /// <summary>
    /// Checked right after generator.ApplyOptions in Initialise; when true the options are written
    /// to disk once and the flag is cleared.
    /// </summary>
    public bool anyWasFallback = false;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    /// <summary>
    /// Reopening discards any pending marks, returns to the base section with bindings closed and
    /// ends any key capture that was left running.
    /// </summary>
    public override void OpenMenu(bool skipAnimation = false)
    {
        base.OpenMenu(skipAnimation);

        foreach (var o in optionUIs)
        {
            o.HasPendingModifications = false;
            o.UpdateDraw();
        }

        generator.CloseBindings();
        StopBinding();

        SectionsGroup.HandleTabVisualSelected(BaseSectionButton);
    }

    public override void Initialise()
    {
        base.Initialise();

        BackButton.action = HandleClose;

        // Apply is ignored while special focus is on, which StartBinding sets for the length of a
        // key capture.
        ApplyButton.action += () =>
        {
            if (FocusGroupStatics.InSpecialFocus)
            {
                return;
            }
            ApplyOptions();
            StopBinding();
        };
        // Starts disabled; Update turns it back on in any frame where some option has pending
        // modifications.
        ApplyButton.Disable();


        // Replaces any generator assigned in the inspector with the component on this same object.
        generator = GetComponent<OptionsGenerator>();

        SectionsGroup.Initialise();
		// The title tabs exist only for the new settings screen; choosing one shows the generator
		// group with the same index as the tab.
		if (OptionsGenerator.NEW_SETTINGS_SCREEN)
		{
			titleTabGroup.Initialise();
			titleTabGroup.onTabSelection = (button) =>
			{
				var buttonTabGroupIndex = button.tabGroupIndex;
				generator.ShowGroup(buttonTabGroupIndex);
			};
		}
		BaseSectionButton.action += () =>
        {
            generator.CloseBindings();
            StopBinding();
        };

        ControllerButton.action += () =>
        {
            generator.OpenControllerBindings();
            StopBinding();
        };

        KeyboardButton.action += () =>
        {
            generator.OpenKeyboardBindings();
            StopBinding();
        };

        ResetKeyboardKeybindingsButton.action += () =>
        {
            // The deny callback is empty, so declining leaves every keyboard binding as it was.
            Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("reset_keys_confirm_keyboard"), () =>
            {
                ConfirmBindingsReset(OConfig.Instance.KeyBindings_Keyboard, true, false, keyboardBindingUIs);
            }, () =>
            {
            }, title: LocalizationEngine.GetText("reset_keys_title"), doNotShowConfirmButton: false, secondsToWaitBeforePosingDeny: 0, formatURLS: false);
        };

        ResetControllerKeybindingsButton.action += () =>
        {
            Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("reset_keys_confirm_controller"), () =>
            {
                ConfirmBindingsReset(OConfig.Instance.KeyBindings_Controller, false, true, controllerBindingUIs);
            }, () =>
            {
            }, title: LocalizationEngine.GetText("reset_keys_title"), doNotShowConfirmButton: false, secondsToWaitBeforePosingDeny: 0, formatURLS: false);
        };

        // Value holders, inactive ones included, are initialised before the generator applies
        // options and before the OptionUIs initialise.
        var allValueHolders = GetComponentsInChildren<OptionsValueHolder>(true);
        foreach (var holder in allValueHolders)
        {
            holder.Initialise();
        }


        generator.ApplyOptions();
		if (anyWasFallback)
		{
			SaveToDisk();
			anyWasFallback = false;
		}

		optionUIs.Clear();
        optionUIs.AddRange(GetComponentsInChildren<OptionUI>(true));

        foreach (var b in optionUIs)
        {
            b.Initialise();
        }

        // Whatever pending state initialisation left behind is discarded, so the panel opens with
        // Apply disabled.
        foreach (var o in optionUIs)
        {
            o.HasPendingModifications = false;
        }

        // Content fitters are triggered last, after all option UIs have been initialised.
        foreach (var expander in GetComponentsInChildren<ActualContentFitter>(true))
        {
            expander.Trigger();
        }
    }

    private void SaveToDisk()
    {
        Game.I.saveSystemLocal.Save();
        Game.I.saveSystemOptions.Save();
    }

    /// <summary>
    /// Zeroes the given binding array in place, so the OConfig array passed in changes, then loads
    /// the defaults for the chosen device and redraws each UI from StaticInput.Bindings for its
    /// assigned game input. The keyboard flag picks MouseAndKeyboard as the device to read keys
    /// for; otherwise Controller is used.
    /// </summary>
    private void ConfirmBindingsReset(int[] bindings, bool keyboard, bool controller, List<BindingOptionUI> uis)
    {
        for (int i = 0; i < bindings.Length; i++)
        {
            bindings[i] = 0;
        }

        StaticInput.LoadDefaultBindings(keyboard, controller);

        var currInputSystem = keyboard ? InputSystem.MouseAndKeyboard : InputSystem.Controller;
        StopBinding();
        for (int i = 0; i < uis.Count; i++)
        {
            var gameInput = uis[i].AssignedGameInput;
            uis[i].Assign((int)StaticInput.Bindings[gameInput].GetKey(currInputSystem), true);
        }
    }

    /// <summary>
    /// Options take effect at once, before the question is answered, and pending marks are cleared
    /// immediately, so Apply greys out while the question is open. The answer then leads to
    /// OnConfirmOptions or OnDenyOptions.
    /// </summary>
    private void ApplyOptions()
    {
        generator.ApplyOptions();
        Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_confirm_options"), OnConfirmOptions, OnDenyOptions, title: LocalizationEngine.GetText("title_confirm_options"), secondsToWaitBeforePosingDeny: 10);

        foreach (var o in optionUIs)
        {
            o.HasPendingModifications = false;
            o.UpdateDraw();
        }
    }

    /// <summary>
    /// Reloads options through the generator to discard what was applied; OnConfirmClose also uses
    /// it to drop unapplied edits before closing.
    /// </summary>
    private void OnDenyOptions()
    {
        generator.ReloadOptions();
        foreach (var o in optionUIs)
        {
            o.HasPendingModifications = false;
            o.UpdateDraw();
        }
	}

    /// <summary>
    /// Commits through the generator, then saves both the local and the options save systems.
    /// </summary>
    private void OnConfirmOptions()
    {
        generator.ConfirmOptions();
        SaveToDisk();
        foreach (var o in optionUIs)
        {
            o.HasPendingModifications = false;
        }
    }

    /// <summary>
    /// With a controller, closing is ignored while the generator is inside inner settings. When any
    /// option still has pending changes a question is posed: confirming discards the edits and
    /// closes, ignoring leaves the panel open as it is.
    /// </summary>
    public void HandleClose()
    {
        if (StaticInput.CurrentInputSystem == InputSystem.Controller)
        {
            if (generator.insideInnerSettings)
            {
                return;
            }
        }

        var anyPending = false;
        foreach (var ui in optionUIs)
        {
            if (ui.HasPendingModifications)
            {
                anyPending = true;
                break;
            }
        }

        if (anyPending)
        {
            Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_unapplied_settings"), OnConfirmClose, OnIgnoreClose, title: LocalizationEngine.GetText("title_unapplied_settings"));
        }
        else
        {
            StopBinding();
            CloseMessage();
        }
    }

    private void OnConfirmClose()
    {
        OnDenyOptions();

        StopBinding();
        CloseMessage();
    }

    private void OnIgnoreClose()
    {
    }

    /// <summary>
    /// Apply is disabled first and then re-enabled on the first pending option, so its state is
    /// rebuilt from scratch each frame.
    /// </summary>
    private void Update()
    {
        ApplyButton.Disable();
        foreach (var ui in optionUIs)
        {
            if (ui.HasPendingModifications)
            {
                ApplyButton.Enable();
                break;
            }
        }

        CheckForKeyBinding();

        // The section tabs are shown only while mouse and keyboard is the current input system.
        SectionsGroup.SetActive(StaticInput.CurrentInputSystem == InputSystem.MouseAndKeyboard);
    }

    private BindingOptionUI currentBindingUI;
    private bool waitingForKey = false;

    public void StartBinding(BindingOptionUI bindingOptionUI)
    {
        currentBindingUI = bindingOptionUI;
        waitingForKey = true;

        waitingForKeyPanel.SetActiveFast(true);
        FocusGroupStatics.InSpecialFocus = true;
    }

    /// <summary>
    /// Walks allSharedKeys in order, skips keys that do not belong to the binding UI's input
    /// system, and acts on the first key detected on the current input system. Detection is told to
    /// ignore special focus, which StartBinding has just turned on.
    /// </summary>
    private void CheckForKeyBinding()
    {
        if (!waitingForKey)
            return;

        for (int i = 0; i < BindingOptionUI.allSharedKeys.Length; i++)
        {
            var kc = (SharedKey)BindingOptionUI.allSharedKeys[i];

            if (!StaticInput.IsForSystem(kc, currentBindingUI.InputSystem))
                continue;

            if (!StaticInput.DetectSharedKey(kc, StaticInput.CurrentInputSystem, ignoreSpecialFocus: true))
                continue;

            Debug.LogError($"Detected key {kc}");
            // With AskOnOverride false the detected key is bound at once; otherwise a key already
            // present in that device's bindings leads to a question first.
            if (!AskOnOverride)
            {
                ConfirmBinding((int)kc);
                return;
            }

            var bindings = OConfig.Instance.KeyBindingsOf(currentBindingUI.InputSystem);

            for (int j = 0; j < bindings.Length; j++)
            {
                if (bindings[j] == (int)kc)
                {
                    // Polling stops while the question is open. Confirming clears the matched slot
                    // to default and binds the key; denying resumes waiting. The return right
                    // after keeps j at the matched index for the lambda.
                    waitingForKey = false;
                    Game.I.confirmationMessage.PoseQuestion("That key is already bound to another action, do you really want to override it?", () =>
                    {
                        bindings[j] = default;
                        ConfirmBinding((int)kc);
                    }, () =>
                    {
                        waitingForKey = true;
                    }, title: "Override Binding");
                    return;
                }
            }

            ConfirmBinding((int)kc);
            return;
        }
    }

    private void ConfirmBinding(int kc)
    {
        currentBindingUI.Assign(kc, true);

        StopBinding();
    }

    public void StopBinding()
    {
        currentBindingUI = null;
        waitingForKey = false;

        waitingForKeyPanel.SetActiveFast(false);
        FocusGroupStatics.InSpecialFocus = false;
    }

    /// <summary>
    /// Private and false; nothing in this class assigns it.
    /// </summary>
    private static bool AskOnOverride = false;
}
