/*
 * Raises by one the level of one parametric trait on each target, for buildings or pips,
 * optionally limited to allowedTraits. FilterTargets and Perform both use ExtractTraits, so
 * filtering and leveling follow the same eligibility rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelUpTraitBuildingEventEffect : LevelUpTraitEventEffect<Building> {
    public override GameDefinitionType SelectionType => GameDefinitionType.BuildingDefinition;
}

public abstract class LevelUpTraitEventEffect<T> : EventEffect<T> {
    public TraitDefinition[] allowedTraits;

    public override EffectType EffectType => EffectType.TraitAdd;

    public override List<T> FilterTargets(List<T> targets) {
        return base.FilterTargets(targets).LWhere(b => ExtractTraits(b).NonZero());
    }

    public List<DynamicTraits.TraitPair> ExtractTraits(T target) {
        // Targets are cast to IGameplayElement, so T must implement it; an empty allowedTraits
        // allows every parametric trait.
        var traits = ((IGameplayElement)target).DynamicTraits.Pairs.Where(x => x.ptr.IsParametric).ToList();
        if (allowedTraits.HasElements()) {
            traits.RemoveWhere(x => !allowedTraits.Contains(x.ptr.trait));
        }

        return traits;
    }

    public override IEnumerator Perform(List<T> targets) {
        foreach (var target in targets) {
            var traits = ExtractTraits(target);
            // One eligible trait is picked per target and its UI is refreshed; targets with none
            // are skipped.
            if (traits.Any()) {
                var tp = traits.ChooseOne();
                tp.ptr.Level++;
                var igp = target as IGameplayElement;
                igp.RefreshTraitsUI();
            }
        }
        yield break;
    }

    public override string[] TooltipParams => new[] { allowedTraits.HasElements() ? allowedTraits[0].GetPrettyName() : "ALL" };
}

public class LevelUpTraitPipEventEffect : LevelUpTraitEventEffect<Pipo> {
    public override GameDefinitionType SelectionType => GameDefinitionType.PipDefinition;
}
