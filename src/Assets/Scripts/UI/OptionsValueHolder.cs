using System.Collections.Generic;
using UnityEngine;

// Holds one option of the options menu: its value as chosen in the menu (currentValue), as applied to the game,
// and as last confirmed. The value is kept under "options_<key>" in the options save (or the local save for the
// settings of this machine); an option without key is not kept. Options applied manually wait for the Apply button.
public abstract class OptionsValueHolder : MonoBehaviour
{
    public string options_key;
    public string loc_key;
    public bool applyManually = true;
    public bool localSetting;

    protected ISaveSystem SaveSystem => localSetting ? Game.I.saveSystemLocal : Game.I.saveSystemOptions;
    protected string SaveKey => "options_" + options_key;
    protected bool IsKept => !string.IsNullOrEmpty(options_key) && Game.Ready && SaveSystem != null;

    public abstract void Initialise();
    public abstract void CheckPendingApply();
    public abstract void ReloadPreviousValue();
    public abstract void ConfirmPreviousValue();
    protected abstract void InitParameters();
}

public abstract class OptionsValueHolder<T> : OptionsValueHolder
{
    public T defaultValue;
    public T currentValue;
    private T appliedValue;
    private T previousValue;

    protected abstract void ApplyValue(T value);
    protected abstract T Read(T fallback);
    protected abstract void Write(T value);

    public override void Initialise()
    {
        InitParameters();
        currentValue = IsKept ? Read(defaultValue) : defaultValue;
        previousValue = currentValue;
        Apply();
    }

    /// <summary>The value chosen in the menu. An option without key holds none of its own: it reads the game's again
    /// (InitParameters), unless a choice made in the menu waits for the Apply button.</summary>
    public T Value
    {
        get
        {
            if (string.IsNullOrEmpty(options_key) && (!applyManually || EqualityComparer<T>.Default.Equals(currentValue, appliedValue)))
            {
                InitParameters();
                currentValue = appliedValue = defaultValue;
            }
            return currentValue;
        }
    }

    /// <summary>The value chosen in the menu: applied now unless the option waits for the Apply button.</summary>
    public void SetValue(T value)
    {
        currentValue = value;
        if (IsKept) Write(value);
        if (!applyManually) Apply();
    }

    public override void CheckPendingApply()
    {
        if (!EqualityComparer<T>.Default.Equals(currentValue, appliedValue)) Apply();
    }

    public override void ReloadPreviousValue()
    {
        currentValue = previousValue;
        if (IsKept) Write(currentValue);
        CheckPendingApply();
    }

    public override void ConfirmPreviousValue()
    {
        previousValue = currentValue;
        if (IsKept) Write(currentValue);
    }

    private void Apply()
    {
        appliedValue = currentValue;
        ApplyValue(currentValue);
    }
}
