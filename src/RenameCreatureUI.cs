/*
 * Lets the player rename a creature in place. On activation it opens either the platform text
 * keyboard (for controller input, or when forced) or an EnterText component for typed input, and
 * Update mirrors the text as it changes. On finish, a non-empty name is written to the creature
 * and its info UI; an empty one restores the old name. SetCreature must run first, because both
 * paths read the stored creature.
 */
using System;
using UnityEngine;

public class RenameCreatureUI : InteractableUIElement
{
    public override void Activate()
    {
        base.Activate();
        this.StartInput();
    }

    private void StartInput()
    {
        // Prevents a second keyboard from opening while one is still pending.
        if (this.isWaitingForKeyboard)
        {
            return;
        }
        if (StaticInput.CurrentInputSystem == InputSystem.Controller || RenameCreatureUI.FORCE_USE_DIGITAL_KEYBOARD)
        {
            // On the keyboard path, renaming only starts when the element was focused by the
            // controller.
            if (!this.focusedByController)
            {
                return;
            }
            this.isWaitingForKeyboard = true;
            StaticInput.OnTextInputDismissed = new Action(this.HandleFinalizeText);
            StaticInput.OpenKeyboard(this.creature.ownName, "Edit Pip Name");
        }
        else
        {
            // The mouse path adds a new EnterText component on each activation and listens for its
            // finalize event.
            this.enterText = base.gameObject.AddComponent<EnterText>();
            this.enterText.Initialise("", true);
            this.enterText.onFinalizeText += this.HandleFinalizeText;
            this.initialised = true;
        }
    }

    public override void Update()
    {
        base.Update();
        if (this.isWaitingForKeyboard)
        {
            this.textUi.Text = StaticInput.GetKeyboardText();
        }
        if (this.initialised)
        {
            this.textUi.Text = this.enterText.GetCurrentText();
            if (this.enterText == null)
            {
                this.initialised = false;
            }
        }
    }

    private void HandleFinalizeText()
    {
        string newName = string.Empty;
        // The keyboard path reads the name back from textUi, which Update has kept equal to the
        // keyboard text.
        if (this.isWaitingForKeyboard)
        {
            newName = this.textUi.Text;
            this.isWaitingForKeyboard = false;
        }
        else
        {
            newName = this.enterText.GetCurrentText();
        }
        // An empty name leaves the creature unchanged and only restores the displayed name.
        if (string.IsNullOrEmpty(newName))
        {
            this.textUi.Text = this.creature.ownName;
        }
        else
        {
            this.textUi.Text = newName;
            this.creature.ownName = newName;
            this.creature.infoUI.SetName(this.creature.ownName);
        }
        this.initialised = false;
    }

    public void SetCreature(Creature creature)
    {
        this.creature = creature;
        this.textUi.Text = creature.ownName;
    }

    public TextUI textUi;

    private EnterText enterText;

    private bool initialised;

    private Creature creature;

    public static bool FORCE_USE_DIGITAL_KEYBOARD;

    private bool isWaitingForKeyboard;

    public bool focusedByController;
}
