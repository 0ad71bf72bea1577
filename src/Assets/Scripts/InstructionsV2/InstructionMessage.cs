/*
 * A hint panel that decides whether it should appear and how it animates in. The shown and warned
 * flags live in the instructions handler, keyed by UUID, so the panel itself holds only the
 * per-session triggered flag, which Awake resets. ShouldBeShown gates display on the disabled,
 * triggered, hint-mode, already-shown and tutorial rules. ShowInstruction picks the entrance
 * animation, and AdvanceInstruction hands control back to the tutorial flow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InstructionMessage : MessagePanel
{
    public static bool SHOW_PAGE_NUMBER;

    public bool appearsAsGameHint = true;
    public bool UnlockedAtStart
    {
        get { return AutoAtTurn == 0; }
    }
    public bool disabledDuringTutorial;
    public bool forceAppearanceWithoutInteraction;
    public bool disabled;
    /// <summary>
    /// The default AutoAtTurn of -1 is not unlocked at start; only 0 makes UnlockedAtStart true.
    /// </summary>
    [Header("Auto-Triggers")]
    public int AutoAtTurn = -1;

    public bool triggersTutorial;
    public TutorialInstance tutorialInstance;

    [Header("References")]
    public int number;
    public int UUID;
    public string GetPrettyName()
    {
        // The title key is "hint_title_" followed by the name segment from GetInstructionName.
        return Cat.Localization.LocalizationEngine.GetText("hint_title_" + GetInstructionName());
    }
    public void SetNumber(int number, int max)
    {
        this.number = number;
    }

    public bool triggered;

    public bool WasAlreadyWarned()
    {
        // Panels unlocked at start count as warned without asking the handler.
        if (UnlockedAtStart)
        {
            return true;
        }
        return Game.I.instructionsHandler.GetInstructionWarned(UUID);
    }

    public void SetWarned(bool choice = true)
    {
        Game.I.instructionsHandler.SetInstructionWarned(UUID, choice);
    }

    public bool WasAlreadyShown()
    {
        return Game.I.instructionsHandler.GetInstructionShown(UUID);
    }

    public void SetShown(bool choice = true)
    {
        Game.I.instructionsHandler.SetInstructionShown(UUID, choice);
    }


    public override void Awake()
    {
        triggered = false;
        base.Awake();
    }

    public bool ShouldBeShown()
    {
        if (disabled)
        {
            return false;
        }
        // A panel is never shown until something sets triggered, even if it has not been shown
        // before.
        if (!triggered)
        {
            return false;
        }
        if (!appearsAsGameHint)
        {
            return false;
        }
        if (WasAlreadyShown())
        {
            return false;
        }
        if (Config.IN_TUTORIAL_SCENE && disabledDuringTutorial)
        {
            return false;
        }
        return true;
    }

    public void AdvanceInstruction()
    {
        // Both conditions must hold to close the current flow step and force the linked tutorial;
        // otherwise the flow moves to the next instruction.
        if (triggersTutorial && Config.IN_TUTORIAL_ANY)
        {
            Game.I.instructionsHandler.TutorialFlowCloseCurrent(1);
            tutorialInstance.ForceShow();
        }
        else
        {
            Game.I.instructionsHandler.TutorialFlowAdvanceToNext();
        }
    }

    public void ShowInstruction(float pauseTime, bool noAnims = false, bool fromLeft = false, bool fromRight = false)
    {
        // A side entrance takes precedence and ignores pauseTime and noAnims.
        if (fromLeft)
        {
            MoveInFromLeft();
            return;
        }
        if (fromRight)
        {
            MoveInFromRight();
            return;
        }
        if (noAnims)
        {
            Show();
            PlaceInTheMiddle();
        }
        else
        {
            MoveInTheMiddleLaterFromTop(pauseTime);
        }
    }

    public string GetInstructionName()
    {
        // Takes the text after the first '-' in the object name; e.g. "Hint-Oracle" yields
        // "Oracle". A name with no '-' throws IndexOutOfRangeException.
        return name.Split('-')[1];
    }

}
