/*
 * Runs one special state that has been attached to a creature as a component. Initialize stores
 * the creature, applies effects and visuals, and sets the turn counter. Step or ShiftTurns counts
 * the turns down and calls Finalise once the counter reaches zero, which runs the end effects.
 * Perform does the per-turn spreading and stun rolls. Clear removes effects and visuals and
 * destroys the component. CheckEventReaction clears the state early when an event carries its
 * clearing trait.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreatureSpecialStateLogic : MonoBehaviour
{
    public CreatureSpecialStateDefinition cssDef;

    protected Creature creature;

    private int remainingTurns;

    private SpecialFX animationFX;



    public int TotalLastingTurns
    {
        get
        {
            // The definition's duration is passed through the game speed handler with a factor of
            // 1.
            return MonoSingleton<GameSpeedHandler>.II.Adjust(cssDef.DefaultTurnsDuration, 1f);
        }
    }

    public int RemainingTurns
    {
        get
        {
            return remainingTurns;
        }
    }

    public int VisibleRemainingTurns
    {
        get
        {
            // -1 signals a permanent state to whoever displays the count.
            if (cssDef.lastsForever)
            {
                return -1;
            }
            return remainingTurns;
        }
    }

    public void ForceRamainingTurns(int turns)
    {
        if (DConfig.I.cssVerbose)
            UnityEngine.Debug.Log(string.Format("Force remaining turns {0}", turns));
        remainingTurns = turns;
    }

    public void Initialize(Creature creature)
    {
        if (DConfig.I.cssVerbose)
            UnityEngine.Debug.Log("Initialising SS " + cssDef.name);

        // The creature must be stored before StartEffect and StartAnimation, because both act on
        // it.
        this.creature = creature;
        StartEffect();
        StartAnimation();
        remainingTurns = TotalLastingTurns;
        if (Game.I.IsShowingEvents())
        {
            // One extra turn is added while events are being shown.
            remainingTurns++;
        }
        if (Game.I.GameIsStarted())
        {
            cssDef.SetEncountered();
        }
        // Threat values are refreshed both when a state is added and when it is cleared.
        Game.I.scalesHandlerGUI.RefreshThreatValues(false, false);
    }

    private void Finalise()
    {
        if (DConfig.I.cssVerbose)
            UnityEngine.Debug.Log("Finalizing SS " + cssDef.name);
        EndEffect();
    }

    public void Clear()
    {
        if (DConfig.I.cssVerbose)
            UnityEngine.Debug.Log("Clearing SS " + cssDef.name);
        ClearEffect();
        EndAnimation();
        // The component is destroyed after its effects and visuals are removed, so no later step
        // runs on it.
        Destroy(this);
        Game.I.scalesHandlerGUI.RefreshThreatValues(false, false);
    }

    public bool Step()
    {
        // Permanent states never count down, so Step always returns false for them.
        if (cssDef.lastsForever)
        {
            return false;
        }
        return ShiftTurns(-1);
    }

    public bool ShiftTurns(int turns)
    {
        // A positive argument extends the state. At zero or below the end effects run. The result
        // is true only when the state has expired and the creature was not marked for an animated
        // kill by those effects, for example through willKillAtEnd.
        remainingTurns += turns;
        if (remainingTurns <= 0)
        {
            Finalise();
            if (creature.IsMarkedForAnimatedKilling)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public void Perform()
    {
        if (cssDef.expandsToOthers)
        {
            ExpandToOtherPips();
        }
        // A successful stun roll swaps the plain hungry state for the stunned one.
        if (cssDef.chanceToStun > 0f && CRandom.I.RollControlled(cssDef.chanceToStun))
        {
            creature.AddSpecialState(Game.I.specialStatesHandler.HungryStunnedCSS, -1, false, true, false);
            creature.RemoveSpecialState(Game.I.specialStatesHandler.HungryCSS, true);
        }
    }

    public void LatePerform()
    {
    }

    public void StartAnimation()
    {
        creature.RefreshSSVisuals();
        // The effect is loaded by FXName, so copyFXFrom can supply another state's visuals. It is
        // parented to the creature and tracked in addedSSs so that EndAnimation can remove it.
        animationFX = DataLoader.LoadCreatureSpecialStateFX(cssDef.FXName);
        if (animationFX)
        {
            creature.AppendAsChild(animationFX.gameObject);
            creature.addedSSs.Add(animationFX.gameObject);
        }
        // A scale gem is shown only if the state makes gems and the creature can produce them from
        // states.
        if (cssDef.IsProducingScaleGems() && creature.CanProduceScaleGemsFromSS())
        {
            creature.infoUI.AddScaleGem(cssDef.producedScaleGem);
        }
    }

    public void EndAnimation()
    {
        if (animationFX)
        {
            creature.addedSSs.Remove(animationFX.gameObject);
            SpecialFXHandler.CleanDestroyFX(animationFX, false);
        }
        creature.RefreshSSVisuals();
        if (cssDef.IsProducingScaleGems())
        {
            creature.infoUI.RemoveScaleGem(cssDef.producedScaleGem);
        }
    }

    public void StartEffect()
    {
        creature.RefreshSSEffects();
    }

    public void EndEffect()
    {
        // The end effects run in order: grow up, lose home, leave the building, then either be
        // marked for killing or have effects refreshed.
        if (cssDef.toAdult)
        {
            creature.TransformToAdult();
        }
        if (cssDef.toHomeless)
        {
            creature.RemoveHome(true);
        }
        if (cssDef.freesAtEnd && creature.placedInsideBuilding.isSet)
        {
            creature.placedInsideBuilding.r.RemovePlacedInside(creature);
        }
        if (cssDef.willKillAtEnd)
        {
            // The kill notification uses this state's pretty name.
            cssDef.killParams.notificationText = cssDef.GetPrettyName(true);
            creature.MarkForAnimatedKilling(cssDef.killParams);
        }
        else
        {
            creature.RefreshSSEffects();
        }
        creature.ClearModificationCaches();
    }

    public void ClearEffect()
    {
        creature.RefreshSSEffects();
    }

    private void ExpandToOtherPips()
    {
        // One roll against expansionChance. If it succeeds, a random pip that can take this state
        // receives it. Nothing happens when no pip qualifies.
        float chance = cssDef.expansionChance;
        if (CRandom.I.RollControlled(chance))
        {
            List<Pipo> possibleTargets = Game.I.pipsHandler.GetAllPips().LWhere(p => p.CanAddSpecialState(cssDef));
            if (possibleTargets.Count == 0)
            {
                return;
            }
            Pipo target = possibleTargets.ChooseOne(true);
            target.AddSpecialState(cssDef, -1, false, true, false);
        }
    }

    public void CheckEventReaction(EventDefinition eventDef)
    {
        bool cleared = false;
        // Any trait in the event that matches clearedByEventTrait clears the state, after the
        // clear effect is spawned at the creature.
        if (eventDef.AllTraits.isSet)
        {
            foreach (ParameterizedTrait param_trait in eventDef.AllTraits.r)
            {
                if (cssDef.clearedByEventTrait == param_trait.trait)
                {
                    cleared = true;
                }
            }
        }
        if (cleared)
        {
            SpecialFX fx = Game.I.specialFXHandler.SpawnFX(cssDef.eventClearFX);
            creature.PlaceHere(fx.gameObject, false);
            creature.ClearSpecialState(cssDef, true);
        }
    }
}
