/*
 * Concrete event effects act on buildings and creatures, each overriding Perform, its keys, its
 * tooltip parameters and often FilterTargets. Trait-adding effects drop targets that already carry
 * the trait. The exchange effect either adds a parameterized trait to a whole building upgrade
 * chain or unlocks a stored exchange by index. Damage, cure, destroy, special-state and bonus-turn
 * effects act per target, and several add to the shared static action-value total. Creature
 * effects kill or remove creatures, while two deprecated ones throw as soon as Perform is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using UnityEngine.UI;
using Debug = Cat.Debug;






/// <summary>
/// Only sets the selection type; the trait behavior comes from the parent class.
/// </summary>
public class AddBuildingDefTraitEventEffect : AddDefinitionTraitEventEffect
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.BuildingDefinition;  } }
}

public class AddBuildingTraitEventEffect : AddGameTraitEventEffect<Building>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.BuildingDefinition; } }

    /// <summary>
    /// Applies the base filter first, then removes buildings already holding the assigned trait
    /// cast to BuildingTrait.
    /// </summary>
    public override List<Building> FilterTargets(List<Building> targets)
    {
        return base.FilterTargets(targets).LWhere(b => !b.HasTrait(TagAssignment.Trait as BuildingTrait));
    }
}

public class AddCreatureTraitEventEffect : AddGameTraitEventEffect<Creature>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.CreatureDefinition; } }

    public override List<Creature> FilterTargets(List<Creature> targets)
    {
        return base.FilterTargets(targets).LWhere(c => !c.HasTrait(TagAssignment.Trait as CreatureTrait));
    }
}

public class AddExchangeEventEffect : BuildingEventEffect, ITagAssignmentEffect
{
    /// <summary>
    /// Index into the selected definition's stored exchanges, used only on the path where no
    /// SpecificAssignedTrait can be set.
    /// </summary>
    public int ExchangeSequentialID;

    // Parameters
    [Header("Parameters")]
    public GameDefSelector Selector = new GameDefSelector();
    /// <summary>
    /// Source the exchange trait is drawn from; Exchange and Perform call
    /// SelectAndGetParameterizedTrait on it when SpecificAssignedTrait is still null.
    /// </summary>
    public TagAssignment TagAssignment;

    public override EffectType EffectType
    {
        get { return EffectType.BuildingUnlock; }
    }

    public override GameDefinitionType SelectionType { get { return GameDefinitionType.BuildingDefinition; } }

    /// <summary>
    /// Draws a trait from TagAssignment and computes its exchange, then checks only the first input
    /// and the first output resource type. If both are locked, the output message overwrites the
    /// input one. Only when neither fails does it defer to the base check.
    /// </summary>
    public override bool Check(out string errorStr)
    {
        errorStr = "";
        ParameterizedTrait trait = TagAssignment.SelectAndGetParameterizedTrait();
        ResourceExchange exchange = (trait.trait as AddedExchange_BuildingTrait).ActualExchange(trait.parameters);
        if (exchange.inputResources.HasElements() && exchange.inputResources[0].type != null && !exchange.inputResources[0].type.IsUnlocked()) errorStr = "Resource " + exchange.inputResources[0].type.name + " not unlocked";
        if (exchange.outputResources.HasElements() && exchange.outputResources[0].type != null && !exchange.outputResources[0].type.IsUnlocked()) errorStr = "Resource " + exchange.outputResources[0].type.name + " not unlocked";
        if (errorStr.Length > 0) return false;
        return base.Check(out errorStr);
    }

    /// <summary>
    /// Adds "_noinput" when the exchange takes no input, for example
    /// "event_effect_addexchangeeventeffect_noinput" when no customKey is set.
    /// </summary>
    public override string Key
    {
        get
        {
            if (!Exchange.inputResources.HasElements()) return base.Key +"_noinput";
            else return base.Key;
        }
    }

    /// <summary>
    /// Reading this can assign SpecificAssignedTrait as a side effect, so Key or TooltipParams may
    /// fix the trait before Perform runs. The stored-exchange path is taken only if selection still
    /// returns null, and it uses the first selector target definition.
    /// </summary>
    private ResourceExchange Exchange
    {
        get
        {
            if (SpecificAssignedTrait == null)
            {
                Debug.LogWarning("Defining SpecificAssignedTrait for exchange effect");
                // It can be different from the one in TagAssignment
                SpecificAssignedTrait = TagAssignment.SelectAndGetParameterizedTrait();
            }

            // In the regular case
            if (SpecificAssignedTrait != null)
            {
                return (SpecificAssignedTrait.trait as AddedExchange_BuildingTrait).ActualExchange(SpecificAssignedTrait.parameters);
            }
            else // Legacy
            {
                return (Selector.TargetDefinitions[0] as BuildingDefinition).resourceExchanges[ExchangeSequentialID];
            }
        }
    }

    /// <summary>
    /// The parameter order is input name, output name, trait name, selector name, with empty
    /// strings where a resource list or trait is missing.
    /// </summary>
    public override string[] TooltipParams
    {
        get
        {
            string parameterName = (SpecificAssignedTrait != null ? SpecificAssignedTrait.GetPrettyName() : "");

            ResourceExchange exch = Exchange;
            string resourceInput = (exch.inputResources.HasElements() ? exch.inputResources[0].type.GetPrettyName() : string.Empty);
            string resourceOutput = (exch.outputResources.HasElements() ? exch.outputResources[0].type.GetPrettyName() : string.Empty);

            return new string[] { resourceInput, resourceOutput, parameterName, Selector.GetPrettyName() };
        }
    }

    /// <summary>
    /// Skips buildings whose definition already has dynamic traits.
    /// </summary>
    public override List<Building> FilterTargets(List<Building> targets)
    {
        return base.FilterTargets(targets).LWhere(x => !x.definition.HasDynTraits);
    }

    public override IEnumerator Perform(List<Building> targets)
    {
        if (SpecificAssignedTrait == null)
        {
            Debug.LogWarning("Defining SpecificAssignedTrait for exchange effect");
            SpecificAssignedTrait = TagAssignment.SelectAndGetParameterizedTrait();
        }

        // The root definition comes from the selector, and both branches below act on it.
        BuildingDefinition rootTarget = Selector.Select(this) as BuildingDefinition;

        // If an exchange was defined at EventUI creation, add the exchange to all buildings of the same tree
        if (SpecificAssignedTrait != null)
        {
            // The trait goes to every definition in the upgrade chain from the root, and each
            // regenerates its exchanges so the new one is available at every upgrade level.
            var buildingDefs = Game.I.buildingsHandler.GetCompleteUpgradeChainFrom(rootTarget);

            foreach (BuildingDefinition bDef in buildingDefs)
            {
                bDef.AddDynamicTrait(SpecificAssignedTrait);
                bDef.RegenerateAvailableExchanges();
            }
        }
        else // Unlock an exchange in the XML data
        {
            // Reached only when no trait could be selected; unlocks the stored exchange at
            // ExchangeSequentialID on the root alone.
            rootTarget.UnlockExchange(ExchangeSequentialID);
        }
        yield return null;
    }


    /// <summary>
    /// stupid legacy behaviour...
    /// </summary>
    public void FixSelector()
    {
        // Copies the filters from a BuildingEventSelector on the same GameObject, which must exist
        // when TargetFromBuildingSelection is set.
        if (Selector.TargetFromBuildingSelection)
            Selector.BuildingSelectionFilters = GetComponent<BuildingEventSelector>().buildingSelectionFilters;
    }
    /// <summary>
    /// Replaces only TagAssignment; an already assigned SpecificAssignedTrait is kept and still
    /// takes priority.
    /// </summary>
    public void Assign(TagAssignment TagAssignment)
    {
        this.TagAssignment = TagAssignment;
    }
}

public class AddPipoTraitEventEffect : AddGameTraitEventEffect<Pipo>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.PipDefinition; } }

    public override List<Pipo> FilterTargets(List<Pipo> targets)
    {
        return base.FilterTargets(targets).LWhere(c => !c.HasTrait(TagAssignment.Trait));
    }
}



public class BonusTurnsBuildingEffect : BuildingEventEffect
{
    /// <summary>
    /// Bonus actions per building, also used as EffectValue and the single tooltip parameter.
    /// </summary>
    public int turns;

    public override string[] TooltipParams { get { return new string[] { turns.ToString() }; } }

    public override EffectType EffectType
    {
        get { return EffectType.BonusTurn; }
    }

    public override bool HasValue
    {
        get { return true; }
    }

    public override int EffectValue
    {
        get { return turns; }
    }

    public override IEnumerator Perform(List<Building> targets)
    {
        // Sequential: each building runs all its bonus actions before the next starts, so 2
        // buildings with turns 3 give 6 TryBonusAction calls.
        foreach (Building building in targets)
        {
            for (int iTurn = 0; iTurn < turns; iTurn++)
                yield return building.TryBonusAction();
        }
    }
}

public class CureBSSBuildingEffect : BuildingEventEffect
{
    /// <summary>
    /// A nonzero alignment switches to curing every special state of that alignment; zero cures
    /// only curedBSSDef.
    /// </summary>
    public Alignment anySS;
    public BuildingSpecialStateDefinition curedBSSDef;

    public override EffectType EffectType
    {
        get { return EffectType.BuildingSSCure; }
    }

    public override string[] TooltipParams { get { return new string[] { curedBSSDef.GetPrettyName() }; } }

    /// <summary>
    /// Picks the state to seed, the first BSS of the alignment when anySS is set, and adds it to
    /// one random activable building so the cure has a target. First throws if no definition has
    /// that alignment.
    /// </summary>
    public override bool TestAddConstraints()
    {
        BuildingSpecialStateDefinition def = curedBSSDef;

        if (anySS != 0)
        {
            var defList = DefinitionsHelper.GetAllDefinitions<BuildingSpecialStateDefinition>(GameDefinitionType.BSSDefinition, false);

            def = defList.First(x => x.alignment == anySS); // Select the first BSS of that alignment
        }


        // At generation, add the state to a building
        Game.I.buildingsHandler.ActivableBuildings().ChooseOne().AddSpecialState(def);

        return true;
    }



    public override IEnumerator Perform(List<Building> targets)
    {
        for (int iTarget = 0; iTarget < targets.Count; iTarget++)
        {
            var building = targets[iTarget];

            if (anySS != 0) //YES FOR BSS GENERIC CURE
            {
                if (building.HasAnySpecialState(anySS))
                {
                    building.ClearSpecialStates(anySS);
                }
            }
            else
            {
                if (building.HasSpecialState(curedBSSDef))
                {
                    building.ClearSpecialState(curedBSSDef);
                }
            }

        }

        yield break;
    }
}

public class DamageBuildingEffect : BuildingEventEffect
{
    public int damage;
    /// <summary>
    /// 0 hits only the building's own terrain, 1 adds the Cross neighbour pattern, and any larger
    /// value adds the X pattern.
    /// </summary>
    public int area = 0;

    public override string[] TooltipParams { get { return new string[] { damage.ToString(), (ChancePerTarget * 100).ToString("0") }; } }

    public override EffectType EffectType
    {
        get { return EffectType.BuildingDamage; }
    }

    public override bool HasValue
    {
        get { return true; }
    }

    public override int EffectValue
    {
        get { return damage; }
    }

    public override IEnumerator Perform(List<Building> targets)
    {

        foreach (Building building in targets)
        {
            if (area > 0) { // Takes the building and the part of the neighbors

                var neighbours = Game.I.mapController.GetNeighbours(building.terrain, area == 1 ? SelectionGridTypeEnum.Cross : SelectionGridTypeEnum.X, false, false);

                foreach (var neighbour in neighbours)
                {
                    neighbourHit(neighbour as MapTerrain);
                }
            }

            // The building's own terrain is always hit, and damage goes through the terrain rather
            // than straight to the building.
            neighbourHit(building.terrain);
        }

        yield break;
    }

    public override float EstimatedActionValue(int nTargets)
    {
        // Counts one hit per target, so 2 targets with damage 5 give 10 times DamageAV; area hits
        // in Perform add more to the real total.
        return nTargets * damage * BalanceHelper.DamageAV;
    }

    private void neighbourHit(MapTerrain hitTerrain)
    {
        hitTerrain.Damage(damage, DamageType.Physical);
        // Each terrain hit, neighbours included, adds damage times DamageAV to the shared total.
        TotActionValue += damage * BalanceHelper.DamageAV;
    }
}

public class DamageCureBuildingEffect : BuildingEventEffect
{
    public int damage;

    public override string[] TooltipParams { get { return new string[] { damage.ToString() }; } }

    public override EffectType EffectType
    {
        get { return EffectType.BuildingDamageCure; }
    }

    public override bool HasValue
    {
        get { return true; }
    }

    public override int EffectValue
    {
        get { return damage; }
    }

    public override IEnumerator Perform(List<Building> targets)
    {
        foreach (Building building in targets)
        {
            building.CureDamage(damage);
        }

        yield break;
    }
}

public class DestroyBuildingEffect : BuildingEventEffect
{
    public bool killWorkers;
    public bool killDwellers;
    /// <summary>
    /// killEverybody implies killing dwellers and also kills homeless pips once after all buildings
    /// are destroyed.
    /// </summary>
    public bool killEverybody;

    public override EffectType EffectType
    {
        get { return EffectType.BuildingDeath; }
    }

    public override IEnumerator Perform(List<Building> targets)
    {
        for (int iTarget = 0; iTarget < targets.Count; iTarget++)
        {
            var building = targets[iTarget];

            if ((killEverybody || killDwellers))
            {
                var buildingDwelling = building as BuildingDwelling;

                if (buildingDwelling != null)
                {
                    var notificationType = NotificationType.death_ruins;
                    buildingDwelling.KillAllCreatures(notificationType, true, true);
                }
            }
            if (killWorkers)
            {
                // Iterates over a copy so the loop does not depend on the building's own
                // collection while workers are killed.
                List<Worker> workers = new List<Worker>(building.GetWorkers());

                for (int iWorker = 0; iWorker < workers.Count; iWorker++)
                {
                    workers[iWorker].Kill(true, NotificationType.death_ruins);
                }
            }

            // Subtracts the building's value before destroying it, while the definition is still
            // reachable.
            TotActionValue += -building.definition.ActionValue;
            building.DamageDestroy(DamageType.Physical);
        }

        if (killEverybody)
        {
            // Runs once after all targets and kills any alive pip without a home, including pips
            // unrelated to the target buildings.
            foreach (Pipo pipo in Game.I.pipsHandler.GetAllAlivePips())
            {
                if (!pipo.HasHome()) pipo.Kill(true, NotificationType.death_ruins);
            }
        }

        yield break;
    }

    public override float EstimatedActionValue(int nTargets)
    {
        // Negative per building: 3 targets give minus three times BuildingAV.
        return nTargets * -BalanceHelper.BuildingAV;
    }

}



public class SpecialStateBuildingEffect : BuildingEventEffect
{
    /// <summary>
    /// If true, one wait follows the whole batch; if false, a wait follows each building.
    /// </summary>
    public bool allTogether;

    public BuildingSpecialStateDefinition bssDef;

    public override string[] TooltipParams
    {
        get { return new string[] { bssDef.GetPrettyName(), bssDef.defaultTurnsDuration.ToString(), (ChancePerTarget * 100).ToString("0") }; }
    }

    public const float REALIZATION_TIME = 1f;

    public override string Key
    {
        get
        {
            string key = base.Key ?? "";

            // Permanent states use the plain key; timed ones add "_duration" so the text can show
            // defaultTurnsDuration.
            if (bssDef.lastsForever)
                return (key);

            return key + "_duration";
        }
    }

    public override EffectType EffectType
    {
        get { return EffectType.BuildingSS; }
    }

    public override List<Building> FilterTargets(List<Building> targets)
    {
        // Does not call the base filter; it keeps buildings that lack the state and that the
        // definition can affect.
        return targets.LWhere(delegate (Building b)
        {
            return !b.HasSpecialState(bssDef) && bssDef.CanAffect(b);
        });
    }

    public override IEnumerator Perform(List<Building> targets)
    {
        for (int iTarget = 0; iTarget < targets.Count; iTarget++)
        {
            var building = targets[iTarget];

            building.AddSpecialState(bssDef);

            TotActionValue += bssDef.ActionValue; // AV computed here to support chance effects

            // With merged animations off, 3 targets wait 3 seconds one by one, or 1 second at the
            // end when allTogether is set.
            if (TConfig.I.SuperFastPassTurn_MergeAnims == false && allTogether == false)
                yield return new WaitForSeconds(REALIZATION_TIME);
        }

        if (TConfig.I.SuperFastPassTurn_MergeAnims == false && allTogether)
            yield return new WaitForSeconds(REALIZATION_TIME);

        yield break;
    }

    public override float EstimatedActionValue(int nTargets)
    {
        return nTargets * bssDef.ActionValue;
    }

}

public class BlockGrowthCreatureEffect : CreatureEventEffect
{
    public override EffectType EffectType
    {
        get { return EffectType.NONE; }
    }

    public override IEnumerator Perform(List<Creature> targets)
    {
        // Perform has no yield, so it is not an iterator and throws as soon as PerformN calls it.
        throw new Exception("DEPRECATED EFFECT " + GetType().Name);
    }


}

public class DisappearCreatureEffect : CreatureEventEffect
{
    public override EffectType EffectType
    {
        get { return EffectType.CreatureDeath; }
    }

    public override IEnumerator Perform(List<Creature> targets)
    {
        foreach (Creature creature in targets)
        {
            // The creature vanishes and is destroyed without Kill, and nothing is added to the
            // action-value total.
            creature.Disappear(false);
            creature.FinalDestroy();
        }

        yield break;
    }
}

public class KillCreatureEffect : CreatureEventEffect
{
    public KillParams killParams;

    public override EffectType EffectType
    {
        get { return EffectType.CreatureDeath; }
    }

    public override IEnumerator Perform(List<Creature> targets)
    {
        // Overwrites the serialized field on each run, so any notification type set in the
        // inspector is replaced.
        killParams.notificationType = NotificationType.death_event;

        for (int iTarget = 0; iTarget < targets.Count; iTarget++)
        {
            var creature = targets[iTarget];
            creature.Kill(killParams);

            // Subtracts each killed creature's own value from the shared total.
            TotActionValue += -creature.ActionValue;
        }

        yield break;
    }

    public override float EstimatedActionValue(int nTargets)
    {
        return nTargets * BalanceHelper.CreatureAV;
    }
}

public class SetLeavingCountdownCreatureEffect : CreatureEventEffect
{
    public override EffectType EffectType
    {
        get { return EffectType.NONE; }
    }

    public override IEnumerator Perform(List<Creature> targets)
    {
        // Deprecated like BlockGrowthCreatureEffect: with no yield, calling Perform throws at
        // once.
        throw new Exception("DEPRECATED EFFECT " + GetType().Name);
    }
}
