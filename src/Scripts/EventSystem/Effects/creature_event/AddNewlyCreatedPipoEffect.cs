/*
 * Creature event effect that houses each target creature. It takes the first building selected in
 * the sibling start-sequence animation's latest data, or otherwise a random animal dwelling for
 * the creature's definition. It then posts a localized arrival message, re-applies the creature's
 * current position, assigns the home when a dwelling was found, and adds the creature's action
 * value to the shared running total. Check passes only when an animal dwelling exists for the
 * sibling selector's creature definition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

public class AddNewlyCreatedCreaturesEffect : CreatureEventEffect
{
    public bool useSelectedBuilding = true;

    public override EffectType EffectType => EffectType.CreatureAdd;

    public override IEnumerator Perform(List<Creature> targets)
    {
        BuildingDwelling targetBuilding = null;
        StartSequenceGeneralAnimation stsa = GetComponent<StartSequenceGeneralAnimation>();
        for (int i = 0; i < targets.Count; i++)
        {
            var tt = targets[i];
            // A selected building that is not a BuildingDwelling casts to null, so that creature
            // gets no home.
            if (useSelectedBuilding && stsa.LatestData.selectedBuildings[0])
            {
                targetBuilding = stsa.LatestData.selectedBuildings[0] as BuildingDwelling;
            }
            else
            {
                targetBuilding = RandomUtilities.ChooseOne(
                    Game.I.buildingsHandler.GetAnimalDwellings(true, tt.definition));
            }
            var def = tt.definition;
            ShortMessageGUI.AddMessage(
                LocalizationEngine.GetText("msg_pip_add", tt.definition.GetPrettyName(true))
                , def);
            tt.SetPos(tt.transform.position, false);
            if (targetBuilding != null)
            {
                targetBuilding.SetAsHomeFor(tt, true, true, true);
            }
            EventEffect.TotActionValue += tt.ActionValue;
        }
        yield return null;
    }

    public override bool Check(out string errorStr)
    {
        errorStr = "";
        var def = GetComponent<NewCreatureEventSelector>().creatureDefinition;
        return Game.I.buildingsHandler.GetAnimalDwellings(true, def).Any();
    }
}
