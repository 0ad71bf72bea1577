/*
 * Three event effects that each strip one configured definition from every element of one kind
 * across the game, ignoring the targets list passed to Perform. One removes a building special
 * state from every current building, one a creature special state from every creature, and one a
 * terrain definition or terrain trait from every inner terrain. Each reports its definition's
 * pretty name as the single tooltip parameter and finishes in one coroutine step without yielding
 * a value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RemoveAllBSSEventEffect : VoidEventEffect
{
    public BuildingSpecialStateDefinition def;

    public override string[] TooltipParams
    {
        get { return new string[] { PrettyName }; }
    }

    string PrettyName
    {
        get { return def.GetPrettyName(); }
    }
    public override EffectType EffectType => EffectType.BuildingSSCure;

    public override GameDefinitionType SelectionType => GameDefinitionType.BSSDefinition;
    
    public override IEnumerator Perform(List<VoidGameElement> targets) {
        // Walks the handler's live list of current buildings and asks each one to clear the same
        // state.
        var all = Game.I.buildingsHandler.currentBuildings;
        for (int i = 0; i < all.Count; i++)
        {
            all[i].ClearSpecialState(def);
        }
        yield break;
    }
}

public class RemoveAllCSSEventEffect : VoidEventEffect
{
    public CreatureSpecialStateDefinition def;

    public override string[] TooltipParams
    {
        get { return new string[] { PrettyName }; }
    }

    string PrettyName
    {
        get { return def.GetPrettyName(); }
    }
    public override EffectType EffectType => EffectType.PipSSCure;

    public override GameDefinitionType SelectionType => GameDefinitionType.CSSDefinition;
    
    public override IEnumerator Perform(List<VoidGameElement> targets) {
        // Every creature the handler returns is visited, not only the effect's targets.
        var all = Game.I.creaturesHandler.GetAllCreatures();
        for (int i = 0; i < all.Count; i++)
        {
            all[i].RemoveSpecialState(def);
        }
        yield break;
    }
}

public class RemoveAllTerrainsEventEffect : VoidEventEffect
{
    public TerrainDefinition def;
    public TerrainTrait trait;

    public override string[] TooltipParams
    {
        get { return new string[] { PrettyName }; }
    }

    string PrettyName
    {
        // The terrain definition takes priority for the tooltip name; the trait is named only when
        // no definition is set.
        get { return def ? def.GetPrettyName() : trait.GetPrettyName(); }
    }
    public override EffectType EffectType => EffectType.TerrainRemove;

    public override GameDefinitionType SelectionType => GameDefinitionType.TerrainDefinition;
    
    public override IEnumerator Perform(List<VoidGameElement> targets) {
        var all = Game.I.mapController.GetAllInnerTerrains();
        for (int i = 0; i < all.Count; i++)
        {
            var t = all[i];
            // When both def and trait are set only def is removed, and with neither set every
            // terrain is skipped.
            if (def)
            {
                t.RemoveAdditionalDef(def);
            }
            else if (trait)
            {
                t.RemoveAdditionalDef(trait);
            }
        }
        yield break;
    }
}
