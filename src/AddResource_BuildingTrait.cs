/*
 * Turns the trait's parameters into a one-stage resource exchange. The target reference gives the
 * input, at amount 1, and the condition reference gives the output, at an amount equal to Level.
 * ActualExchange builds that single exchange, and GetCustomLocParameters reads it to name the
 * input and output. ActualExchangesExploded builds one exchange for each concrete type when the
 * target is a resource trait or class. The trait is not drawn on terrain, and its condition
 * accepts every tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddedExchange_BuildingTrait : BuildingTrait
{
    /// <summary>
    /// Shows the target resource's icon, or the shared empty sprite when the target reference has
    /// no definition.
    /// </summary>
    public override Sprite Sprite1(int[] pars) {
        GameDefRef res = TargetDefRef(pars);
        if (res.GED == null) return SpritesHandler.Instance.emptySprite;
        return res.GED.SpecificIcon;
    }
    /// <summary>
    /// Shows the condition resource's icon, which is the output of the exchange, with the same
    /// empty-sprite fallback.
    /// </summary>
    public override Sprite Sprite2(int[] pars) {
        GameDefRef res = ConditionDefRef(pars);
        if (res.GED == null) return SpritesHandler.Instance.emptySprite;
        return res.GED.SpecificIcon;
    }

    public ResourceExchange ActualExchange(int[] parameters)
    {
        // Starts with no input and no output, so a missing or undefined reference leaves that side
        // as an empty array.
        ResourceExchange ex = new ResourceExchange();
        ex.nProductionStages = 1;
        ex.inputResources = new Resource[0];
        ex.outputResources = new Resource[0];

        // The `as ResourceType` cast gives null when the definition is not a ResourceType, which
        // leaves a Resource with a null type that GetCustomLocParameters reports as "NONE".
        if (TargetDefRef(parameters).GED != null && TargetDefRef(parameters).GED.IsUndefined == false)
            ex.inputResources = new Resource[1] { new Resource(TargetDefRef(parameters).GED as ResourceType, 1) };

        // The output amount is the trait level, so at Level 3 the exchange turns 1 target resource
        // into 3 condition resources.
        if (ConditionDefRef(parameters).GED != null && ConditionDefRef(parameters).GED.IsUndefined == false)
            ex.outputResources = new Resource[1] { new Resource(ConditionDefRef(parameters).GED as ResourceType, Level(parameters)) };

        return ex;
    }

    public List<ResourceExchange> ActualExchangesExploded(int[] parameters)
    {
        List<ResourceExchange> exes = new List<ResourceExchange>();
        var resDef = TargetDefRef(parameters).GED;
        List<ResourceType> types = new List<ResourceType>();

        if (resDef != null && resDef.IsUndefined == false)
        {
            // A trait or class target is expanded into its concrete member types, so each member
            // gets its own exchange.
            if ((resDef.GDef as ResourceType).IsTraitOrClass)
            {
                types = ResourceType.ExpandTypeIntoCache((resDef.GDef as ResourceType));
            }
            else
            {
                types.Add(resDef.GDef as ResourceType);
            }
        }

        // With no usable target, one null entry makes the loop run once, so the list always holds
        // at least one exchange, and that exchange has no input.
        if(types.IsEmpty())
        {
            types.Add(null);
        }

        foreach (var subResDef in types)
        {
            ResourceExchange ex = new ResourceExchange();
            ex.nProductionStages = 1;
            ex.inputResources = new Resource[0];
            ex.outputResources = new Resource[0];

            if (subResDef != null)
                ex.inputResources = new Resource[1] { new Resource(subResDef, 1) };

            // Every exploded exchange gets the same output, taken from the condition reference and
            // the level.
            if (ConditionDefRef(parameters).GED != null && ConditionDefRef(parameters).GED.IsUndefined == false)
                ex.outputResources = new Resource[1] { new Resource(ConditionDefRef(parameters).GED as ResourceType, Level(parameters)) };
            exes.Add(ex);
        }

        return exes;
    }

    public override int Value { get { return 1; } }

    public override bool VisualizedOnTerrain { get { return false; } }

    /// <summary>
    /// Accepts any tile, but VisualizedOnTerrain is false, so the base ShowTraitOnMap returns
    /// before it is called.
    /// </summary>
    protected override bool MatchesCondition(MapTerrain terrain)
    {
        return true;
    }


    public override string EffectName => "bonusExchange";
    protected override string TargetName(int[] pars)
    {
        return "";
    }

    public override string[] GetCustomLocParameters(int[] pars)
    {
        ResourceExchange resExch = ActualExchange(pars);
        // "NONE" is used when the side is empty or its resource type is null; otherwise the pretty
        // name is used.
        string inputResName = resExch.inputResources.Length == 0 || resExch.inputResources[0].type == null ? "NONE" : resExch.inputResources[0].type.GetPrettyName();
        string outputResName = resExch.outputResources.Length == 0 || resExch.outputResources[0].type == null ? "NONE" : resExch.outputResources[0].type.GetPrettyName();

        return new string[] { inputResName, outputResName };
    }

}
