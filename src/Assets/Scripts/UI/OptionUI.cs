using Cat.Localization;

// One row of the options menu: the label of its option and the control that changes it. The value lives in the
// OptionsValueHolder on the same object; a change made here stays a pending modification until the menu applies
// or reverts it.
public abstract class OptionUI : InteractableUIElement
{
    public TextUI label;

    public bool HasPendingModifications { get; set; }

    protected abstract OptionsValueHolder Holder { get; }

    public virtual void Initialise()
    {
        UpdateDraw();
    }

    /// <summary>Shows the option's name and its current value.</summary>
    public virtual void UpdateDraw()
    {
        var holder = Holder;
        if (label != null && holder != null && !string.IsNullOrEmpty(holder.loc_key))
        {
            label.Text = LocalizationEngine.GetText(holder.loc_key);
        }
    }

    protected void ChangedByPlayer()
    {
        HasPendingModifications = true;
        UpdateDraw();
    }
}
