/*
 * Unlocks one building the player doesn't yet know, drawn from unknown definitions that aren't
 * locked and pass every configured filter. Check refuses when none remain. Perform picks one,
 * keeps it in performedChoice and unlocks it, after which the tooltip names that building and the
 * key loses its jolly suffix.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

public class UnlockBuildingEventEffect : VoidEventEffect {
    public BuildingSelectionFilters buildingSelectionFilters;
    public bool JollyBoon;
    public bool JollyUnknownable;

    Ref<BuildingDefinition> performedChoice;

    /// <summary>
    /// Names the performed pick once it is set, otherwise describes the filters.
    /// </summary>
    public override string[] TooltipParams =>
        new[] { performedChoice.isSet ? performedChoice.reference.GetPrettyName() : buildingSelectionFilters.GetPrettyName() };

    public override string Key {
        get {
            var r = base.Key;
            if (JollyBoon && !performedChoice.isSet) r += "_jolly"; //if you haven't yet choosen a BD 
            return r;
        }
    }

    public override GameDefinitionType SelectionType => GameDefinitionType.NONE;

    public override EffectType EffectType => EffectType.BuildingUnlock;

    /// <summary>
    /// Each non-empty filter narrows the list further, so filters combine as AND; within one filter
    /// any listed entry is enough, so a building with one of two listed traits passes.
    /// </summary>
    List<BuildingDefinition> GatherUnlockableDefs() {
        var all = Game.I.researchHandler.GetUnknownBDefs();
        all.RemoveWhere(x => x.IsLocked());
        if (buildingSelectionFilters.onlyOfDefinitions.HasElements()) {
            all.RemoveWhere(x => !buildingSelectionFilters.onlyOfDefinitions.Contains(x));
        }

        if (buildingSelectionFilters.onlyWithTraits.HasElements()) {
            all.RemoveWhere(x => !buildingSelectionFilters.onlyWithTraits.Any(x.HasTrait));
        }

        if (buildingSelectionFilters.onlyProducingDef.HasElements()) {
            all.RemoveWhere(x => !buildingSelectionFilters.onlyProducingDef.Any(x.CanProduceResourceType));
        }

        if (buildingSelectionFilters.onlyWithTypes.HasElements()) {
            all.RemoveWhere(x => !buildingSelectionFilters.onlyWithTypes.Any(t => x.buildingType1 == t));
        }

        if (buildingSelectionFilters.onlyWithType2s.HasElements()) {
            all.RemoveWhere(x => !buildingSelectionFilters.onlyWithType2s.Any(t => x.buildingType2 == t));
        }

        return all;
    }

    public override bool Check(out string errorStr) {
        if (GatherUnlockableDefs().Count == 0) {
            errorStr = "No defs to unlock";
            return false;
        }else    return base.Check(out errorStr);
    }

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        BuildingDefinition target = null;
        target = GatherUnlockableDefs().ChooseOne();

        // The pick is stored before unlocking, so TooltipParams and Key switch to it.
        performedChoice.Set(target);
        Game.I.buildingsHandler.UnlockSpecialBuilding(target);
        yield return null;
    }
}
