/*
 * Adds a parameterized trait to every resource the filters return, and Revert removes it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AddResourceTraitEventEffect : VoidEventEffect {
    public ResourceSelectionFilters resFilters;
    public ResourceTrait trait;
    public int[] parameters;

    public override string[] TooltipParams =>
        new[] { resFilters.GetPrettyName(false), trait.GetPrettyName() };

    public override EffectType EffectType => EffectType.NONE;

    public override GameDefinitionType SelectionType => GameDefinitionType.ResourceType;

    public override IEnumerator Perform(List<VoidGameElement> targets) {
        foreach (var res in resFilters.GetFromAll()) {
            res.AddDynamicTrait(new ParameterizedTrait(trait, parameters));
        }
        yield return null;
    }

    /// <summary>
    /// Builds a new trait from the same trait and parameters and removes it from the resources the
    /// filters return at revert time, which may differ from those at perform time.
    /// </summary>
    public override void Revert(List<VoidGameElement> targets) {
        foreach (var res in resFilters.GetFromAll()) {
            res.RemoveDynamicTrait(new ParameterizedTrait(trait, parameters));
        }    
    }
}
