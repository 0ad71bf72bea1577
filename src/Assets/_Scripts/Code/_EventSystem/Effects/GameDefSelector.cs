/*
 * Picks the definition an event effect targets, either from a fixed list or from the building held
 * by the effect's shared target object, optionally narrowed to one of that building's outputs.
 * Select stores its pick in the non-serialized ActualTarget. GetPrettyName prefers that pick and,
 * before any selection, describes the configured filters instead.
 */
using System;
using System.Linq;
using Cat.Localization;
using UnityEngine;

[Serializable]
public class GameDefSelector {
    public GameElementDefinition[] TargetDefinitions;
    public BuildingSelectionFilters BuildingSelectionFilters;

    /// <summary>
    /// Whether selection is either stored in buildingSelectionFilters, or from defString 
    /// </summary>
    public bool TargetFromBuildingSelection;
    /// <summary>
    /// Whether selection returns could return (normally) resource-def or (specially) BD.
    /// </summary>
    public bool TargetIsResOutput;

    [NonSerialized]
    public GameElementDefinition ActualTarget;

    public GameElementDefinition Select(EventEffect effect, bool forceDefinition = false) {
        GameElementDefinition result;
        if (TargetFromBuildingSelection) {
            // The shared target object must carry a Building component; its definition is the
            // result unless an output replaces it below.
            result = effect.ssga.LatestData.sharedTargetGO.GetComponent<Building>().definition;

            // Outputs are matched by onlyProducingDef, else by any trait in onlyProducingTrait,
            // else with no filter; the first match wins, and with no match the building definition
            // stays the result.
            if (TargetIsResOutput) {
                var resteam = ((BuildingDefinition) result).AllOutputDefinitions;
                if (BuildingSelectionFilters.onlyProducingDef.HasElements()) {
                    foreach (var x in resteam.Where(x => {
                        return x is ResourceType def 
                               && BuildingSelectionFilters.onlyProducingDef.Contains(def);
                    })) {
                        result = x;
                        break;
                    }
                }
                else if (BuildingSelectionFilters.onlyProducingTrait.HasElements()) {
                    foreach (var x in resteam.Where(x => {
                        if (x is not ResourceType def) return false;
                        for (var iTrait = 0; iTrait < BuildingSelectionFilters.onlyProducingTrait.Length; iTrait++) {
                            var resourceTrait = BuildingSelectionFilters.onlyProducingTrait[iTrait];
                            if (def.HasTrait(resourceTrait)) {
                                return true;
                            }
                        }
                        return false;
                    })) {
                        result = x;
                        break;
                    }
                }
                else {
                    foreach (var x in resteam.Where(x => true)) {
                        result = x;
                        break;
                    }
                }
                
                
            }
        }
        else {
            // Without building selection, the pick comes from TargetDefinitions through ChooseOne.
            result = TargetDefinitions.ChooseOne();
        }

        ActualTarget = result;

        return result;
    }

    public string GetPrettyName(bool forceNoColor = false) {
        if (ActualTarget != null) {
            return ActualTarget.GetPrettyName(forceNoColor);
        }

        // Before a selection, trait filters are described ahead of definition filters, the reverse
        // of the order Select applies them; only the first trait or definition is named.
        if (TargetIsResOutput) {
            if (BuildingSelectionFilters.onlyProducingTrait.HasElements()) {
                var art = LocalizationEngine.GetText("article");
                var bui = LocalizationEngine.GetText("random_building");
                return art + " " + bui + " " + BuildingSelectionFilters.onlyProducingTrait[0].GetPrettyName(forceNoColor);
            }   

            if (BuildingSelectionFilters.onlyProducingDef.HasElements()) {
                return BuildingSelectionFilters.onlyProducingDef[0].GetPrettyName(forceNoColor);
            }
        }
        
        if (TargetFromBuildingSelection) {
            return BuildingSelectionFilters.GetPrettyName(forceNoColor, true, true);
        }

        // Reached only when no pick or filter applies, so TargetDefinitions needs at least one
        // entry here.
        return TargetDefinitions[0].GetPrettyName(forceNoColor);
    }
}
