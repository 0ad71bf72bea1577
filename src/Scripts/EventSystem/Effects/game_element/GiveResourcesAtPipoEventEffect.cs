/*
 * Gives a random set of resources and animates them into the resource pool from a target's
 * position. Check needs at least one filtered resource type already unlocked. When
 * ignoreIfCannotConsume is set, it also needs one known building able to consume such a type
 * before it defers to the base check. GenerateAvailableResTypes keeps the unlocked filtered types,
 * and GenerateActualChosenResources draws DefineValue units from them, optionally only producible
 * ones. Perform shows the pool GUI, registers the count as the event's N value, animates the
 * transfer and unlocks a hint when no science resource was given.
 */
using System.Collections;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;

public class GiveResourcesAtPipoEventEffect : ResourceAtPipoEffect
{
    [Tooltip("If true, this effect won't even get applied if we cannot actually consume any of the given resources. It is the 'full ai cat' condition")]
    public bool ignoreIfCannotConsume = false;
    // If true, we only select resources we can make
    public bool onlyResourcesWeCanProduce = false;

    public override EffectType EffectType => EffectType.ResourceAdd;
    /// <summary>
    /// Static, so one switch serves all instances; while true, FilterTools maps tool resources onto
    /// the two generic tool resources.
    /// </summary>
    public static bool FORCE_SINGLE_TOOLS = true;

    public override bool Check(out string errorStr)
    {
        // Filters are applied to every resource type in the game, and a single unlocked match is
        // enough to continue.
        var allRTs = resourceFilters.ApplyFilters(Game.I.resourcesHandler.GetAllResourceTypes());
        bool atLeastOneUnlocked = false;
        for (int i = 0; i < allRTs.Count; i++)
        {
            if (allRTs[i].IsUnlocked())
            {
                atLeastOneUnlocked = true;
                break;
            }
        }

        if (!atLeastOneUnlocked)
        {
            errorStr = "no output resources unlocked yet";
            return false;
        }

        if (ignoreIfCannotConsume)
        {
            // Look for at least one output RT we could consume, or return false
            bool someResCouldBeConsumed = false;
            for (int i = 0; i < allRTs.Count; i++)
            {
                ResourceType rt = allRTs[i];
                // Known buildings are fetched again for each resource type; the outer loop stops
                // at the first type any known building could consume.
                var known = Game.I.researchHandler.GetKnownBuildings();
                for (int j = 0; j < known.Count; j++)
                {
                    if (known[j].CouldConsume(rt))
                    {
                        someResCouldBeConsumed = true;
                        break;
                    }
                }
                if (someResCouldBeConsumed)
                {
                    break;
                }
            }
            if (!someResCouldBeConsumed)
            {
                errorStr = "could not consume any of the given resources";
                return false;
            }
        }

        // Reached only after both local tests pass; from here the base check decides the result
        // and sets errorStr itself.
        return base.Check(out errorStr);
    }

    protected override void GenerateAvailableResTypes()
    {
        _AvailableResTypes = resourceFilters.GetFromAll();
        // Filtered types that are still locked are dropped, so only unlocked types can be chosen.
        _AvailableResTypes.RemoveWhere(x => !x.IsUnlocked());
    }

    protected override void GenerateActualChosenResources()
    {
        var effectiveAvailable = AvailableResTypes;

        if (onlyResourcesWeCanProduce)
        {
            // Remove all the effective available that we cannot produce. Fallback to the first one in case we'd remove them all 
            ResourceType firstInAv = effectiveAvailable[0];
            // Iterates backwards so RemoveAt does not shift indices still to visit. For example,
            // [A, B, C] with only B producible leaves [B]. With none producible it leaves [], and
            // A is added back below.
            for (int i = effectiveAvailable.Count - 1; i >= 0; i--)
            {
                ResourceType resT = effectiveAvailable[i];
                if (!Game.I.resourcesHandler.CouldProduce(resT))
                {
                    // Remove
                    effectiveAvailable.RemoveAt(i);
                }
            }

            if (effectiveAvailable.Count == 0)
            {
                Debug.LogError("Removed all resources from this GiveResources, as none could be produced! Fallback to the first one");
                effectiveAvailable.Add(firstInAv);
            }
        }

        // Trading narrows the pool to one random type, so every unit drawn below is that same
        // type.
        if (tradingResources) {
            effectiveAvailable = new List<ResourceType>{ RandomUtilities.ChooseOne(effectiveAvailable)};
            Debug.LogError("CHOSEN: " + effectiveAvailable[0].name);
        }

        // DefineValue sets how many units are drawn, each picked separately with repeats allowed.
        // For example, value 3 over [Wood, Stone] may give Wood, Wood, Stone. Null picks are
        // logged and skipped, so the list can end shorter than value.
        value = DefineValue(effectiveAvailable);
        _ActualChosenResources = new List<ResourceType>();
        for (int i = 0; i < value; i++)
        {
            var chosen = RandomUtilities.ChooseOne(effectiveAvailable);

            if (chosen == null)
            {
                Debug.LogError("Null resource type during give resources at pipo effect");
            }
            else
            {
                chosen = FilterTools(chosen);
                _ActualChosenResources.Add(chosen);
            }
        }
    }

    /// <summary>
    /// With FORCE_SINGLE_TOOLS on, the two tool class resources, and any tool whose class trait is
    /// one of them, become ToolsBasicRes or ToolsAdvancedRes. Non-tool resources and other tools
    /// pass through unchanged.
    /// </summary>
    public static ResourceType FilterTools(ResourceType res)
    {
        if (!FORCE_SINGLE_TOOLS)
        {
            return res;
        }

        if (res.name == "ToolsBasic")
        {
            return Game.I.resourcesHandler.GetResourceTypeByName("ToolsBasicRes");
        }
        else if (res.name == "ToolsAdvanced")
        {
            return Game.I.resourcesHandler.GetResourceTypeByName("ToolsAdvancedRes");
        }

        if (!res.IsTool)
        {
            return res;
        }

        if (res.GetClassTrait().name == "ToolsBasic")
        {
            res = Game.I.resourcesHandler.GetResourceTypeByName("ToolsBasicRes");
        }
        if (res.GetClassTrait().name == "ToolsAdvanced")
        {
            res = Game.I.resourcesHandler.GetResourceTypeByName("ToolsAdvancedRes");
        }
        return res;
    }

    public override IEnumerator Perform(List<GameElement> targets)
    {
        // Forces the pool GUI visible if it is not already shown, then waits one second for it
        // unless the fast pass-turn setting removes waits.
        if (!Game.I.resourcesPoolGui.IsPhase(HidingMenuHandler.HidingMenuPhase.SHOWN))
        {
            Game.I.resourcesPoolGui.SetPhaseShown(false);
            // When all the ad sources are unlocked the resources pool (with all the res icons) will appear on screen at 1st turn
            if (!TConfig.I.SuperFastPassTurn_RemoveWaits)
            {
                yield return new WaitForSeconds(1f);
            }
        }

        // The N value is the real number of chosen resources, which can be below value when null
        // picks were skipped.
        tmp_NValue = ActualChosenResources.Count;
        EventController.RegisterNValue(tmp_NValue);

        // With no targets the GiveResourcesToPool call is skipped entirely, but the hint check
        // below still runs.
        if (targets.Count > 0)
        {
            var p = targets[0];
            Transform tr = null;
            // A null or destroyed target tests false and the elder becomes the source; a Pipo
            // source uses the transform of its first transported-resources entry.
            if (p)
            {
                tr = p.transform;
                if (p is Pipo)
                {
                    tr = (p as Pipo).transportedResourcesSRS[0].transform;
                }
            }
            else
            {
                tr = Game.I.elder.transform;
            }

            yield return Game.I.floatingManager.GiveResourcesToPool(ActualChosenResources, tr);
        }

        bool hasScience = false;
        foreach (var r in ActualChosenResources)
        {
            if (r.IsScience)
            {
                hasScience = true;
                break;
            }
        }
        // The Resources_Found hint unlocks only when no chosen resource is science, which includes
        // an empty selection.
        if (!hasScience)
        {
            Game.I.instructionsHandler.UnlockHint("Resources_Found");
        }
    }

    // Remember to use AvailableResTypes
    public override void ComputeActionValue(List<GameElement> targets)
    {
        // Averages over available types the action value of value units of each type. For example,
        // two types worth 4 and 6 at the current value add 5 to the shared total.
        var totAV = 0f;
        for (int i = 0; i < AvailableResTypes.Count; i++)
        {
            var resT = AvailableResTypes[i];
            totAV += MonoSingleton<BalanceHelper>.I.ActionValueOf(new Resource(resT, value));
        }
        EventEffect.TotActionValue += totAV / _AvailableResTypes.Count;
    }

    public override float EstimatedActionValue(int nTargets)
    {
        // Resets the shared static total, computes into it and returns it, so anything accumulated
        // there before the call is discarded.
        EventEffect.TotActionValue = 0f;
        ComputeActionValue(null);
        return EventEffect.TotActionValue;
    }
}
