/*
 * Defines a special state that can be put on buildings or terrains, such as damage, blocked
 * production or worker limits, along with how long it lasts and what cures it. CanAffect decides
 * eligibility through a chain of checks: built state, clearing events, susceptibility, then
 * dwelling versus production targets. ActionValue turns the blocking, alignment, gem and damage
 * settings into one signed score.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class BuildingSpecialStateDefinition : GameElementDefinition
{
    [Header("Targets")]
    public bool affectsOnlySusceptibles;
    public bool affectsProductions = true;
    public bool affectsDwellings = true;
    public bool affectsTerrains;
    public bool ignoreNonproducingBuildings;

    [Header("Duration")]
    public bool lastsForever;
    public int defaultTurnsDuration = 3;

    [Header("Cure")]
    public ActionCost RemovalCost;
    public JobDefinition jobForRemoval;
    public int testCureTier;
    public string testCure;

    [Header("UX")]
    public bool skipNotification;
    public bool gameplayBased;

    [Header("Data")]
    public Alignment alignment;
    public bool Unblockable;

    [Header("Effects - Damage")]
    public int damagePerTurn;
    public DamageType damageType;

    [Header("Effects - Pips Assignment")]
    [Tooltip("If true, production output is zeroed (also no worker can be added for production)")]
    public bool productionBlocked;
    public bool showBlockingTraitOnError;
    [Tooltip("If true, no Pip can be assigned to repair / ruin / product (only to cure)")]
    public bool allPipsBlocked;
    [Tooltip("If true, no Pip can be assigned for growth (only to cure)")]
    public bool growthBlocked;
    [Tooltip("If true, no Pip can inhabit this dwelling")]
    public bool dwellingBlocked;
    public CreatureSpecialStateDefinition assignedCSS;

    [Header("Effects - Production Value")]
    public bool productionHalved;
    public float productionBonus;
    public Resource producedScaleGem;

    [Header("Event Reaction")]
    public EventTrait clearedByEventTrait;
    public SpecialFX eventClearFX;
    public bool cannotBeImmunized;

    [Header("Expansion")]
    public bool expandsToNeighs;
    public bool movesToNeighs;

    [Header("Override")]
    public int visualPriority;
    public string traitTag;
    public string overridenByTag;

    /// <summary>
    /// While this stays true, the affectsOnlySusceptibles check in CanAffect(Building) is skipped
    /// for every state.
    /// </summary>
    public static bool ALWAYS_SUSCEPTIBLE = true;


    public override GameDefinitionType DefType
    {
        get
        {
            return GameDefinitionType.BSSDefinition;
        }
    }

    public override bool EncounteredWhenUnlocked
    {
        get
        {
            return false;
        }
    }
    public override bool KnownWhenUnlocked
    {
        get
        {
            return false;
        }
    }

    public Sprite Icon
    {
        get
        {
            // The icon is looked up by the asset name with the BSS_ prefix removed.
            return SpritesHandler.Instance.GetSpecialStateIcon(name.Replace("BSS_", ""));
        }
    }



    public override Sprite SpecificIcon
    {
        get
        {
            return Icon;
        }
    }

    public bool CanBeCured
    {
        get
        {
            // A state counts as curable only if its removal cost lists at least one resource.
            return RemovalCost.Resources.HasElements();
        }
    }

    public string TurnsString
    {
        get
        {
            // "n" stands in for the turn count of a permanent state.
            if (lastsForever)
            {
                return "n";
            }
            return defaultTurnsDuration.ToString();
        }
    }

    public bool CanAffect(Building building)
    {
        // The checks run in order, and the first one that decides wins. A dwelling, meaning a
        // building producing Creatures, is accepted only through affectsDwellings. If a dwelling
        // fails that test it can never pass the later production test, because that test excludes
        // creature buildings.
        if (!building.IsBuilt)
        {
            return false;
        }
        if (clearedByEventTrait != null && Game.I.eventController.TraitIsInActiveContinuousEvents(clearedByEventTrait))
        {
            return false;
        }
        if (!ALWAYS_SUSCEPTIBLE && affectsOnlySusceptibles && !building.IsSusceptibleToSS(this))
        {
            return false;
        }
        if (affectsDwellings && building.IsOfProductionType(ProductionType.Creatures))
        {
            return true;
        }
        if (ignoreNonproducingBuildings && !building.HasOutputResources())
        {
            return false;
        }
        if (affectsProductions && !building.IsOfProductionType(ProductionType.Creatures))
        {
            return true;
        }
        return false;
    }

    public bool CanAffect(MapTerrain terrain)
    {
        // Terrains need the affectsTerrains flag and the terrain's own consent, and they are
        // refused while a clearing event trait is active.
        if (!affectsTerrains)
        {
            return false;
        }
        if (!terrain.CanBeAffectedBySS(this))
        {
            return false;
        }
        if (clearedByEventTrait != null && Game.I.eventController.TraitIsInActiveContinuousEvents(clearedByEventTrait))
        {
            return false;
        }
        return true;
    }

    public bool IsProducingScaleGems()
    {
        // Both the gem resource and its type must be set. Unlike the creature version, no positive
        // max is required.
        return producedScaleGem != null && producedScaleGem.type != null;
    }

    public float ActionValue
    {
        get
        {
            // Worked example: productionBlocked, not permanent, 3 turns, Bad alignment gives -3.
            // The gem value is then added, and damagePerTurn times DamageAV is subtracted. Only
            // the blocking part is flipped by alignment.
            float num = 0f;
            if (this.productionBlocked)
            {
                if (this.lastsForever)
                {
                    num += 10f;
                }
                else
                {
                    num += (float)this.defaultTurnsDuration;
                }
            }

            if (this.alignment == Alignment.Bad)
            {
                num = -num;
            }
            if (this.producedScaleGem != null)
            {
                num += this.producedScaleGem.GemActionValue;
            }

            num -= (float)this.damagePerTurn * BalanceHelper.DamageAV;
            return num;
        }
    }
}
