/*
 * Removes resources into the void for each target after hiding the resource pool's phase display
 * and waiting two seconds, using either a fixed type or a current type picked at random.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DissipateResourcesEventEffect : VoidEventEffect {
    public ResourceType resourceType;
    public ResourceTrait resourceTrait;
    public bool useRandomResources;

    public int value;

    [Range(0, 1)]
    public float value_percent;

    public override EffectType EffectType => EffectType.ResourceRemove;

    public override GameDefinitionType SelectionType => GameDefinitionType.ResourceType;

    /// <summary>
    /// Only resourceType is checked, also when useRandomResources is set.
    /// </summary>
    public override bool Check(out string errorStr) {
        errorStr = "";
        var has = Game.I.resourcesHandler.Has(resourceType);
        if (!has) errorStr = $"Has zero {resourceType.name}";
        return has;
    }

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        Game.I.resourcesPoolGui.SetPhaseShown(false);
        yield return new WaitForSeconds(2);
        var val = value;
        // A positive value_percent replaces value with a rounded-up share: 0.25 of 10 gives 3. The
        // share is of next turn's total in random mode, otherwise of the current amount of
        // resourceType.
        if (value_percent > 0) {
            if (useRandomResources) {
                val = Mathf.CeilToInt(value_percent * Game.I.resourcesHandler.NextTurnTotalResources);
            }
            else {
                val = Mathf.CeilToInt(value_percent * Game.I.resourcesHandler.GetCurrentResourceValueForType(resourceType));
            }
        }

        for (var i = 0; i < targets.Count; i++) {
            // Random mode picks one current type per target and dissipates it one unit per call.
            if (useRandomResources) {
                var type = Game.I.resourcesHandler.GetRandomResourceTypeFromCurrent();
                for (int j = 0; j < val; j++) {
                    Game.I.floatingManager.DissipateResourceToTheVoid(type, 1);
                }
            }
            else {
                Game.I.floatingManager.DissipateResourceToTheVoid(resourceType, val);
            }
        }
        
        yield return null;
    }
}
