using UnityEngine;

// Base of the menu buttons: a click (or its key) runs PerformLogic, unless the button is disabled,
// the game is paused and the button doesn't work during pauses, or a one-shot button was already used.
public abstract class AbstractMenuButton : InteractableUIElement
{
    public bool isEnabledDuringPause;
    public bool isOneShot;
    public TextUI textUINew;
    /// <summary>The state a toggle button starts from (set by the buttons that toggle).</summary>
    protected bool isOn;
    /// <summary>Set while the menu of the button sets itself up: presses then are not the player's.</summary>
    public bool isInitialising;

    protected bool _isEnabled = true;
    private bool oneShotUsed;

    /// <summary>The button's own logic; buttons whose click is wired on their Button's listeners have none.</summary>
    public virtual void PerformLogic(bool isOn)
    {
    }

    public override void Activate()
    {
        if (!CanInteract()) return;
        if (isOneShot)
        {
            if (oneShotUsed) return;
            oneShotUsed = true;
        }
        if (verbose) Debug.Log("Menu button " + name + " activated");
        PerformLogic(IsKeptPressed());
    }

    public override bool CanInteract()
    {
        if (!_isEnabled) return false;
        if (!isEnabledDuringPause && Game.Ready && Pause.On) return false;
        return base.CanInteract();
    }

    public void ResetOneShot()
    {
        oneShotUsed = false;
    }

    public void Enable()
    {
        _isEnabled = true;
        SetInteractable(true);
    }

    public void Disable()
    {
        _isEnabled = false;
        SetInteractable(false);
    }

    public bool IsEnabled()
    {
        return _isEnabled;
    }
}
