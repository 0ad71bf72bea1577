/*
 * Toggles a bool on activation, passes the new value to actionToggle, then redraws. Redraw either
 * swaps the on/off sprites or, with toggleWithGray, picks a red or gray UI material. ToggleState
 * is a separate small struct wrapping one bool.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleActionButton : InteractableUIElement
{
    public Action<bool> actionToggle;
    public Image toggleImage;
    public Sprite onSprite;
    public Sprite offSprite;
    public bool startsOff;
    private bool toggleOn;

    public bool toggleWithGray = false;

    public override void Awake()
    {
        base.Awake();
        // toggleOn is already false by default; this branch only draws the initial off state.
        if (startsOff == true)
        {
            toggleOn = false;
            Redraw();
        }
    }

    /// <summary>
    /// Sets the state and redraws without calling actionToggle.
    /// </summary>
    public void OverrideStatus(bool choice)
    {
        toggleOn = choice;
        Redraw();
    }

    public override void Activate()
    {
        toggleOn = !toggleOn;
        // actionToggle must be assigned before the first activation; it receives the new value
        // before the redraw.
        actionToggle(toggleOn);

        Redraw();

    }

    private void Redraw()
    {
        if (toggleWithGray)
        {
            toggleImage.material = Game.I.materialHelper.GetUIMaterial(toggleOn ? PulseColor.RED : PulseColor.GRAY);
        }
        else
        {
            toggleImage.sprite = toggleOn ? onSprite : offSprite;
        }
    }
}

/// <summary>
/// As a struct, each copy holds its own state, so On or Off on a copy leaves the original
/// unchanged.
/// </summary>
public struct ToggleState
{
    private bool _stateOn;
    public void On()
    {
        _stateOn = true;
    }

    public void Off()
    {
        _stateOn = false;
    }

    public bool IsOn => _stateOn;
}
