/*
 * A special state lives as a component on its target's game object. Initialize must run first: it
 * stores the target and the owning SpecialStateComponent, sets the turns, starts the effect and
 * refreshes the target's effects. Each turn the owning component calls Perform and then Step. When
 * Step or CheckEventReaction returns true, the component removes the state and calls Clear. Clear
 * ends the effect, destroys this component and refreshes the target again.
 */
using UnityEngine;

// A special state lasting on a building or a terrain (the ISSTarget whose gameObject carries this component).
public class BuildingSpecialStateLogic : MonoBehaviour
{
    public BuildingSpecialStateDefinition bssDef;

    protected ISSTarget target;
    protected SpecialStateComponent component;

    private int lastingTurns;

    private SpecialFX animationFX;

    /// <summary>
    /// The definition's default duration adjusted by GameSpeedHandler. Initialize and
    /// RefreshDuration use it as the starting value of lastingTurns.
    /// </summary>
    public int TotalLastingTurns => MonoSingleton<GameSpeedHandler>.II.Adjust(bssDef.defaultTurnsDuration, 1f);

    // The turns left before the state ends by itself
    public int LastingTurns => lastingTurns;

    public void ForceRemainingTurns(int turns)
    {
        if (DConfig.I.cssVerbose)
            Debug.Log($"Force remaining turns {turns} of {bssDef.name}");
        lastingTurns = turns;
    }

    public void Initialize(ISSTarget target, SpecialStateComponent component)
    {
        this.target = target;
        this.component = component;
        lastingTurns = TotalLastingTurns;
        if (Game.I.IsShowingEvents())
        {
            // When Initialize runs while events are showing, the state gets one turn more than
            // TotalLastingTurns. A later RefreshDuration sets back only the plain total.
            lastingTurns++;
        }
        if (Game.I.GameIsStarted())
        {
            bssDef.SetEncountered();
        }
        StartAnimation();
        target.RefreshSSEffects();
    }

    // Returns true when the state is over
    public bool Step()
    {
        if (bssDef.lastsForever)
        {
            return false;
        }
        // For example, with lastingTurns 3, Step returns false, false and then true. If
        // ForceRemainingTurns set a value of 0 or less, the next Step ends the state.
        lastingTurns--;
        return lastingTurns <= 0;
    }

    public void Perform()
    {
        if (bssDef.damagePerTurn > 0)
        {
            target.Damage(bssDef.damagePerTurn, bssDef.damageType);
        }
    }

    public void Clear()
    {
        EndAnimation();
        // Destroy(this) removes only this component, not the target's game object.
        Destroy(this);
        target.RefreshSSEffects();
    }

    private void StartAnimation()
    {
        animationFX = DataLoader.LoadBuildingSpecialStateFX(bssDef.name);
        if (animationFX)
        {
            GetComponent<GameWorldElement>().PlaceHere(animationFX.gameObject, true);
        }
    }

    private void EndAnimation()
    {
        if (animationFX)
        {
            SpecialFXHandler.CleanDestroyFX(animationFX, false);
        }
    }

    // Returns true if the event clears this state
    public bool CheckEventReaction(EventDefinition eventDef)
    {
        // A definition with no clearing trait, or an event with no traits set, never clears the
        // state.
        if (bssDef.clearedByEventTrait == null || !eventDef.AllTraits.isSet)
        {
            return false;
        }
        foreach (ParameterizedTrait param_trait in eventDef.AllTraits.r)
        {
            // The first trait that matches decides. The clear effect, if the definition has one,
            // is spawned at the element before the method returns true.
            if (bssDef.clearedByEventTrait == param_trait.trait)
            {
                if (bssDef.eventClearFX != null)
                {
                    SpecialFX fx = Game.I.specialFXHandler.SpawnFX(bssDef.eventClearFX);
                    GetComponent<GameWorldElement>().PlaceHere(fx.gameObject, false);
                }
                return true;
            }
        }
        return false;
    }
}
