/*
 * Bool option stored under tooltip_on that writes OConfig's showTooltip and enables or disables
 * the tooltip pop-up to match.
 */
using UnityEngine;

public class TooltipOptionHolder : OptionsBoolHolder
{
    protected override void InitParameters()
    {
        options_key = "tooltip_on";
        defaultIsOn = OConfig.Instance.showTooltip;
    }

    protected override void ApplyValue(bool b)
    {
        OConfig.Instance.showTooltip = b;
        Game.I.toolTipPopUp.SetEnabled(b);
    }
}
