/*
 * Defines a special state that can be put on creatures. It sets how the state spreads, how long it
 * lasts, how it is cured, which visuals it forces, and what happens when it ends. Global traits
 * can override the stored cannotWork and skipsEating flags through the CannotWork and SkipsEating
 * properties. ActionValue scores the state from its work blocking, killing, alignment and gem
 * output. ActualProducedGemValue gives the gem amount, doubled by one trait.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class CreatureSpecialStateDefinition : GameElementDefinition
{
    [Header("Expansion")]
    public float expansionChance = 1f;
    public bool expandsToOthers;

    [Header("Duration")]
    public Moddable<Duration_CSSTrait> DefaultTurnsDuration;
    public bool lastsForever;

    [Header("Curing")]
    public bool Incurable;
    public int testCureTier;
    public string testCure;

    [Header("Event Reaction")]
    public EventTrait clearedByEventTrait;
    public SpecialFX eventClearFX;

    [Header("Override")]
    public int visualPriority;
    public string traitTag;
    public string overridenByTag;

    [Header("Visuals - Always")]
    public CreatureSpecialStateDefinition copyFXFrom;
    public bool visualsKeptWhenDead;
    public bool forcedAnimationSingleFrame;
    public bool forcedAnimationReallyForced;
    public int bodyColorIndex;
    public MorphDefinition forcedMorph;
    public JobDefinition forcedTool;

    [Header("Visuals - Prioritized")]
    public AnimChoice forcedAnimation = AnimChoice.NONE;
    public AnimChoice forcedIdle = AnimChoice.NONE;
    public AnimChoice forcedWalk = AnimChoice.NONE;

    [Header("UX")]
    public bool skipNotification;

    [Header("Effect")]
    public Alignment alignment;
    public KillParams killParams;
    public bool willKillAtEnd;
    public bool freesAtEnd;
    public CreatureSpecialStateDefinition toOtherSSAtEnd;
    public bool toHomeless;
    public bool toAdult;
    public bool cannotWork;
    public bool cannotMove;
    public bool cannotParticipateInEvents;
    public bool unruly;
    public bool insane;
    public bool skipsBadEffects;
    public float chanceToStun;
    public Resource producedScaleGem;
    public bool affectsOnlySusceptibles;
    public bool cannotBeImmunized;
    public bool cannotSelfCure;
    public bool skipsEating;


    public override GameDefinitionType DefType
    {
        get
        {
            return GameDefinitionType.CSSDefinition;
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
            // The icon is looked up by the asset name with the CSS_ prefix removed.
            return SpritesHandler.Instance.GetSpecialStateIcon(name.Replace("CSS_", ""));
        }
    }

    public override Sprite SpecificIcon
    {
        get
        {
            return Icon;
        }
    }

    public string TurnsString
    {
        get
        {
            if (lastsForever)
            {
                return "n";
            }
            // A non-permanent state shows the string form of its moddable duration.
            return DefaultTurnsDuration.ToString();
        }
    }

    public string FXName
    {
        get
        {
            // Lets one state reuse another state's effect by name.
            if (copyFXFrom != null)
            {
                return copyFXFrom.name;
            }
            return name;
        }
    }

    public bool CannotWork
    {
        get
        {
            // The CSSCanWork trait takes precedence and lets the creature work even when the
            // cannotWork field is set.
            if (HasTrait(Game.I.traitsHandler.CSSCanWork))
            {
                return false;
            }
            return this.cannotWork;
        }
    }

    public bool SkipsEating
    {
        get
        {
            // The CSSNoFood trait forces skipping meals whatever the skipsEating field says.
            if (HasTrait(Game.I.traitsHandler.CSSNoFood))
            {
                return true;
            }
            return skipsEating;
        }
    }

    public bool DeadOnArrival
    {
        get
        {
            return this.HasTraitAlsoGlobal<DeadlyOnArrival_CSSTrait>();
        }
    }

    public bool CanAffect(Creature c)
    {
        // A creature is refused if it is not susceptible when susceptibility is required, or while
        // a clearing event trait is active.
        if (affectsOnlySusceptibles && !c.IsSusceptibleToSS(this))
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
        // All three conditions must hold: a gem resource, a non-null type and a max above 0.
        return producedScaleGem != null && ObjectUtils.NotNull(producedScaleGem.type) && producedScaleGem.max > 0;
    }



    public float ActionValue
    {
        get
        {
            // This reads the raw cannotWork field, not the trait-aware property. Worked example:
            // cannotWork, 4 turns and willKillAtEnd with Bad alignment gives -(4 + PipAV), before
            // any gem value is added.
            float num = 0f;
            if (cannotWork)
            {
                if (lastsForever)
                {
                    num += 10f;
                }
                else
                {
                    num += (int)DefaultTurnsDuration;
                }
            }
            if (willKillAtEnd)
            {
                num += BalanceHelper.PipAV;
            }
            if (alignment == Alignment.Bad)
            {
                num = -num;
            }

            if (producedScaleGem != null)
            {
                num += producedScaleGem.GemActionValue;
            }
            return num;
        }
    }

    /// <summary>
    /// Expects producedScaleGem to be set. With the CSSDoubleMalus trait a max of 3 becomes 6.
    /// </summary>
    public int ActualProducedGemValue()
	{
        int ret = producedScaleGem.max;
        if(HasTrait(Game.I.traitsHandler.CSSDoubleMalus))
		{
            ret *= 2;
		}
        return ret;
	}
}
