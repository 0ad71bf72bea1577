/*
 * Ends the scale of the triggering prediction by making its balance UI either ascend or explode.
 */
using System.Collections;
using System.Collections.Generic;

public class EndDomain_EventEffect : VoidEventEffect {
    public bool isForAscension;

    public override EffectType EffectType => EffectType.Mystery;

    public override GameDefinitionType SelectionType => GameDefinitionType.EventDefinition;

    public override bool Check(out string errorStr) {
        return base.Check(out errorStr);
    }

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        var scale = RelatedEventLogic.Prediction.ScaleDef;
        var ui    = Game.I.scalesHandlerGUI.GetUIScaleBalance(scale);
        // Only the chosen scenario's boss scale ascends, and only with trust set in the player's
        // save data; every other scale explodes.
        if (scale == Game.I.scalesHandler.chosenScenario.BossClass.scale && Game.I.playerGameDetails.saveData.DilemmaTrust) {
            ui.Ascend();
        }
        else {
            ui.Explode();
        }

        yield break;
    }
}
