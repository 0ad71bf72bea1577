/*
 * Void effect that changes which scales are active. It switches scaleToEnable on and then
 * scaleToDisable off, each only when set, and refreshes the GUI threat values even if neither was
 * set. The tooltip lists both names, with an empty string for a missing one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChangeScaleDefEventEffect : VoidEventEffect
{
    public ScaleDefinition scaleToEnable;
    public ScaleDefinition scaleToDisable;

    public override EffectType EffectType => EffectType.ScaleChange;
    public override GameDefinitionType SelectionType => GameDefinitionType.ScaleDefinition;

    public override IEnumerator Perform(List<VoidGameElement> targets)
    {
        if (scaleToEnable != null)
        {
            Game.I.scalesHandler.SwitchScale(scaleToEnable, true);
        }
        if (scaleToDisable != null)
        {
            Game.I.scalesHandler.SwitchScale(scaleToDisable, false);
        }
        Game.I.scalesHandlerGUI.RefreshThreatValues();

        yield break;
    }

    public override string[] TooltipParams => new string[] { scaleToEnable != null ? scaleToEnable.GetPrettyName() : string.Empty, scaleToDisable != null ? scaleToDisable.GetPrettyName() : string.Empty };
}
