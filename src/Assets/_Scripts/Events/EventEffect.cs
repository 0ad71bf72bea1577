/*
 * Event effects are Unity components that sit on or under an EventLogic and carry a timing, chance
 * values, an effect type, localization keys and tooltip parameters for the UI. The generic
 * EventEffect<T> runs them: PerformSingle wraps one target in a list, and PerformN adds the batch
 * size to a running hit counter and reports it. PerformN then runs the subclass Perform,
 * accumulates action value, and lets building and creature targets react to the event. UI
 * selection results come from saved hit results in a prediction or, for resource choices, from the
 * effect itself. Static helpers turn threat percentages into vague localized text, and the typed
 * subclasses at the end fix SelectionType per target kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is the base for all events effects.
/// </summary>
public abstract class EventEffect : MonoBehaviour
{
    /// <summary>
    /// START and ALL_TURNS make ShouldExecuteAtAppearance true, and NEXT_TURNS and ALL_TURNS make
    /// ShouldExecuteAtEachTurn true, so ALL_TURNS fires both at appearance and on each later turn.
    /// </summary>
    public EventEffectTiming Timing;

    /// <summary>
    /// Defaults to 1; the damage and special-state tooltips print it times 100 with no decimals, so
    /// 0.35 shows as "35".
    /// </summary>
    public float ChancePerTarget = 1f;

    public float ChanceGlobalEffect = 1f;


    // OTHERS
    public bool IsOptional;

    /// <summary>
    /// Serialized cache behind RelatedEventLogic, which fills it lazily whenever it is null.
    /// </summary>
    public EventLogic _relatedEventLogic;

    public abstract EffectType EffectType { get; }

    public abstract GameDefinitionType SelectionType { get;}

    public virtual bool RequiresPlayerAction { get { return false; } }

    /// <summary>
    /// True for only the four rise/lower scale types; ScaleChange is not counted as a scale effect
    /// here.
    /// </summary>
    public bool IsScaleEffect { get { return EffectType == EffectType.ScaleRise || EffectType == EffectType.ScaleRiseTemp || EffectType == EffectType.ScaleLower || EffectType == EffectType.ScaleLowerTemp; } }

    public virtual int EffectValue
    {
        get { return 0; }
    }

    public virtual int GetEffectValueUI(bool result)
    {
        return 0;
    }

    public virtual bool HasValue
    {
        get { return false; }
    }


    /// <summary>
    /// Shared with subclasses; PerformN only ever adds to tmp_NTargetsHit, so the count grows
    /// across successive calls on the same component.
    /// </summary>
    protected int tmp_NTargetsHit,tmp_NValue;

    // [System.NonSerialized] for Assign() method params
    // For events instantiated at runtime, assigned by AddExchangeEventEffect by default
    [System.NonSerialized]
    public ParameterizedTrait SpecificAssignedTrait;

    /// <summary>
    /// Lookup order is the cached field, then a component on the same GameObject, then the first
    /// EventLogic among parents, inactive ones included. If none exists, indexing the empty array
    /// from GetComponentsInParent throws.
    /// </summary>
    public EventLogic RelatedEventLogic
    {
        get
        {
            if(ObjectUtils.IsNull(_relatedEventLogic))
            {
                _relatedEventLogic = GetComponent<EventLogic>();
            }
            if(ObjectUtils.IsNull(_relatedEventLogic))
            {
                _relatedEventLogic = GetComponentsInParent<EventLogic>(true) [0];
            }
            return _relatedEventLogic;
        }
        set
        {
            _relatedEventLogic = value;
        }
    }

    /// <summary>
    /// Not cached: each read looks the component up again on the related EventLogic's GameObject.
    /// </summary>
    public StartSequenceGeneralAnimation ssga { get { return RelatedEventLogic.GetComponent<StartSequenceGeneralAnimation>(); } }


    /// <summary>
    /// Every EffectType must appear in one of the two groups; a value in neither falls to default
    /// and throws, so a new EffectType needs a case here.
    /// </summary>
    public bool IsStrongEffecting
    {
        get
        {
            switch (EffectType)
            {
                case EffectType.ResourceAdd:
                case EffectType.ResourceRemove:
                case EffectType.CreatureAdd:
                case EffectType.CreatureDeath:
                case EffectType.CreatureSS:
                case EffectType.PipAdd:
                case EffectType.PipDeath:
                case EffectType.PipExile:
                case EffectType.PipSS:
                case EffectType.PipSSCure:
                case EffectType.PipMorph:
                case EffectType.VipAdd:
                case EffectType.TerrainUnbuildable:
                case EffectType.TerrainMorph:
                case EffectType.TerrainBonusBuilding:
                case EffectType.TerrainTrait:
                case EffectType.TerrainRemove:
                case EffectType.BuildingDamage:
                case EffectType.BuildingDamageCure:
                case EffectType.BuildingDeath:
                case EffectType.BuildingSS:
                case EffectType.BuildingSSCure:
                case EffectType.BonusTurn:
                case EffectType.ResearchKnowledge:
                case EffectType.BuildingUnlock:
                case EffectType.EventBlock:
                case EffectType.Choice:
                case EffectType.TraitAdd:

                    return true;

                case EffectType.PipSSPlus:
                case EffectType.PipSSMinus:
                case EffectType.TagRemoval:
                case EffectType.TerrainRefill:
                case EffectType.ScaleRise:
                case EffectType.ScaleLower:
                case EffectType.EventUnlock:
                case EffectType.Nothing:
                case EffectType.Mystery:
                case EffectType.ScaleRiseTemp:
                case EffectType.ScaleLowerTemp:
                case EffectType.ScaleChange:
                case EffectType.TagAdd:
                case EffectType.NONE:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Test en editeur
    /// </summary>
    public virtual bool Check(out string errorStr)
    {
        // Base check always passes with an empty message; overrides such as the exchange effect
        // set errorStr and return false on bad configuration.
        errorStr = "";
        return true;
    }

    public bool ShouldExecuteAtAppearance()
    {
        return Timing == EventEffectTiming.START || Timing == EventEffectTiming.ALL_TURNS;
    }

    public bool ShouldExecuteAtEachTurn()
    {
        return Timing == EventEffectTiming.NEXT_TURNS || Timing == EventEffectTiming.ALL_TURNS;
    }


    /// <summary>
    /// Base returns false; overrides can prepare the game state so the effect has something to act
    /// on and then report true.
    /// </summary>
    public virtual bool TestAddConstraints()
    {
        return false;
    }




    /*******************/
    /* Tooltip & texts */
    /*******************/
    public virtual string[] TooltipParams { get; set; }

    public virtual string[] MergedTooltipParams { get; }

    public bool IsMergeSource { get { return RelatedEventLogic.eventDefinition.IsMergeSource; } }
    public bool IsMergedInSelectionOnly { get { return RelatedEventLogic.eventDefinition.IsMergedInSelectionOnly; } }


    /// <summary>
    /// Built from the runtime class name, so DamageBuildingEffect gives
    /// "event_effect_damagebuildingeffect".
    /// </summary>
    public virtual string Key { get { return "event_effect_" + GetType().Name.ToLower(); } }

    /// <summary>
    /// Uses the prefixed variant only when the localization table has it, otherwise falls back to
    /// Key. The tooltip and result keys below follow the same pattern.
    /// </summary>
    public string TargetedKey { get { return (LocalizationEngine.HasKey("targeted_" + Key)) ? ("targeted_" + Key) : Key; } }

    public string TooltipKey { get { return (LocalizationEngine.HasKey("tp_" + Key)) ? ("tp_" + Key) : Key; } }

    public string ResultKey { get { return (LocalizationEngine.HasKey("result_" + Key)) ? ("result_" + Key) : Key; } }

    // Not for Mystery effects and such, because they are not displayed in UI once set on mystery
    public virtual bool ShowOnlyIfHitTargets { get { return true; } }



    /// <summary>
    /// Reads the saved hit result at iEffect: the amount (NValue) for resource add/remove, the hit
    /// target count otherwise. It returns an empty SelectionResult when hit results are not ready,
    /// and 0 for a null prediction.
    /// </summary>
    public SelectionResult ActualSelectionResultFromPrediction(EventPrediction prediction, int iEffect)
    {
        // Avoid any problem when the hit results are not ready in the save data
        if (!Game.I.eventController.CheckHitResultsReady(prediction))
            return new SelectionResult();

        if (EffectType == EffectType.ResourceAdd || EffectType == EffectType.ResourceRemove)
        {
            int nValue = 0;
            if (prediction != null)
                nValue = prediction.saveData.HitResults[iEffect].NValue;
            
            
            if (EffectRecapUI.VERBOSE_SELECTION_RESULT)
                UnityEngine.Debug.LogError("SELECTION RESULT *from pred* (res ActualSelectionResult) TargetsText: " + nValue);
            
            // IsPlural needs more than one, so 0 and 1 are singular; for example, NValue 3 gives
            // Number 3, TargetsText "3" and IsPlural true.
            return new SelectionResult { Number = nValue, TargetsText = nValue.ToString(), IsPlural = nValue > 1 };
        }
        else
        {
            int nTargetsHit = 0;
            if (prediction != null)
                nTargetsHit = prediction.saveData.HitResults[iEffect].NTargetsHit;
            
            
            if (EffectRecapUI.VERBOSE_SELECTION_RESULT)
                UnityEngine.Debug.LogError("SELECTION RESULT *from pred* (other ActualSelectionResult) TargetsText: " + nTargetsHit);
            
            return new SelectionResult { Number = nTargetsHit, TargetsText = nTargetsHit.ToString(), IsPlural = nTargetsHit > 1 };
        }
    }

    /// <summary>
    /// Unlike the prediction variant, no readiness check is made. For resource effects the value
    /// comes from the effect itself, via DefineValue when it is a ResourceAtPipoEffect and 0 for
    /// any other resource effect. Other types read NTargetsHit at seqIndex.
    /// </summary>
    public SelectionResult ChoiceSelectionResult(EventPrediction prediction, int seqIndex)
    {
        // (This object represents the choice---> vue coté joueurs)

        if (EffectType == EffectType.ResourceAdd || EffectType == EffectType.ResourceRemove)
        {
            // Pour les effets de ressource a des pipos, on verifie le nombre de ressource possible pour chaque pipo
            int nValue = 0;
            var resAtPipoEff = this as ResourceAtPipoEffect;
            if (resAtPipoEff != null)
                nValue = resAtPipoEff.DefineValue(resAtPipoEff.AvailableResTypes);

            if (EffectRecapUI.VERBOSE_SELECTION_RESULT)
                UnityEngine.Debug.LogError("SELECTION RESULT (res Choice) TargetsText: " + nValue);

            return new SelectionResult { Number = nValue, TargetsText = nValue.ToString(), IsPlural = nValue > 1 };
        }
        else
        {
            int nTargetsHit = 0;
            if (prediction != null)
                nTargetsHit = prediction.saveData.HitResults[seqIndex].NTargetsHit;
            if (EffectRecapUI.VERBOSE_SELECTION_RESULT)
                UnityEngine.Debug.LogError("SELECTION RESULT (other Choice) TargetsText: " + nTargetsHit);

            return new SelectionResult { Number = nTargetsHit, TargetsText = nTargetsHit.ToString(), IsPlural = nTargetsHit > 1 };
        }
    }


    /// <summary>
    /// Static, so every effect adds into one total; subclasses add to it during Perform or
    /// ComputeActionValue, and nothing in these files resets it.
    /// </summary>
    public static float TotActionValue { get; set; }
    /// <summary>
    /// Base estimate is 0 whatever the target count; overrides scale it by nTargets.
    /// </summary>
    public virtual float EstimatedActionValue(int nTargets) { return 0; }


    /// <summary>
    /// With VagueThreatValues set, a positive percent becomes a colored word from PercentToText,
    /// and zero or less gives the uncolored lowest word. Otherwise exact text is colored, such as
    /// "30% x Level" for percent 30, or "5 x Level" for percent 0 and value 5.
    /// </summary>
    public static string TextForVagueThreat(float percent, int value)
    {
        Color color = new Color(1f, 0.5f, 0.6f, 1f);

        if (OConfig.Instance.VagueThreatValues)
        {
            return (percent > 0) ? (PercentToText(percent)).Colorize(color) : PercentToText(0);
        }

        return ((percent > 0) ? (percent + "% x Level") : (value + " x Level")).Colorize(color);
    }

    /// <summary>
    /// Fraction thresholds: up to 0.25 is "some", up to 0.5 "several", up to 0.75 "many", below 1
    /// "most", and 1 or more "all"; for example, 0.6 gives "many". Every comparison fails only for
    /// NaN, which reaches "ERROR".
    /// </summary>
    public static string PercentToText(float percent)
    {
        if (percent <= 0.25f)
            return LocalizationEngine.GetText("percent_some");

        if (percent <= 0.5f)
            return LocalizationEngine.GetText("percent_several");

        if (percent <= 0.75f)
            return LocalizationEngine.GetText("percent_many");

        if (percent < 1f)
            return LocalizationEngine.GetText("percent_most");

        if (percent >= 1f)
            return LocalizationEngine.GetText("percent_all");

        return "ERROR";
    }

}

/// <summary>
/// This class is the base for all events effects.
/// Effects inheriting from this class can only handle one target type.
/// </summary>
public abstract class EventEffect<T> : EventEffect
{
    /// <summary>
    /// When customKey.Exists() holds, it replaces the class-name key, so the targeted, tooltip and
    /// result lookups use it as their base too.
    /// </summary>
    public string customKey;
    public override string Key
    {
        get
        {
            return customKey.Exists() ? customKey : base.Key;
        }
    }

    /// <summary>
    /// Perform effect on more than one target
    /// </summary>
    public virtual IEnumerator Perform(List<T> targets)
    {
        // Default does nothing for one frame; typed effects override it with the actual change.
        yield return null;
    }

    /// <summary>
    /// The order is count, Perform, action value, then reactions. A null list skips counting and
    /// reactions, but Perform is still called with null.
    /// </summary>
    public IEnumerator PerformN(List<T> targets)
    {
        // Count the number of target we have hit
        if (targets != null)
        {
            tmp_NTargetsHit += targets.Count;
            EventController.RegisterNTargetsHit(tmp_NTargetsHit);
        }


        // When run as a Unity coroutine, the nested enumerator finishes before ComputeActionValue
        // and the reactions run.
        yield return Perform(targets);

        ComputeActionValue(targets);

        // Reaction to event
        if (targets != null)
        {
            // Reactions come after Perform, so targets react to the changed state. Each target is
            // tried both as a Building and as a Creature.
            for (int i=0;i<targets.Count;i++)
            {
                T target = targets[i];
                var building = target as Building;
                if (building != null)
                    building.CheckEventReaction(RelatedEventLogic.eventDefinition);

                var creature = target as Creature;
                if (creature != null)
                    creature.CheckEventReaction(RelatedEventLogic.eventDefinition);
            }
        }
    }


    /// <summary>
    /// One-element list so a single target goes through the same counting and reaction steps as a
    /// batch.
    /// </summary>
    public IEnumerator PerformSingle(T target)
    {
        var targets = new List<T>();
        targets.Add(target);
        yield return PerformN(targets);
    }

    /// <summary>
    /// Revert effect for all targets
    /// </summary>
    public virtual void Revert(List<T> targets)
    {

    }


    /// <summary>
    /// Base returns the same list unchanged; subclasses narrow it, often starting from this result.
    /// </summary>
    public virtual List<T> FilterTargets(List<T> targets)
    {
        return targets;
    }


    /// <summary>
    /// Base adds nothing to the shared total.
    /// </summary>
    public virtual void ComputeActionValue(List<T> targets)
    {
        TotActionValue += 0;
    }
}

/// <summary>
/// Void effects have no concrete targets, so ShowOnlyIfHitTargets is false and they are shown even
/// with zero hits.
/// </summary>
public abstract class VoidEventEffect : EventEffect<VoidGameElement>
{
    /// <summary>
    /// Revert effect for all targets
    /// </summary>
    public virtual void RevertVoid()
    {

    }

    public override bool ShowOnlyIfHitTargets
    {
        get { return false; }
    }
}

public abstract class GameElementEventEffect : EventEffect<GameElement>
{ }

/// <summary>
/// Each typed base pins SelectionType to the definition type of its target kind.
/// </summary>
public abstract class TerrainEventEffect : EventEffect<MapTerrain>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.TerrainDefinition; } }
}

public abstract class PipoEventEffect : EventEffect<Pipo>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.PipDefinition; } }
}

public abstract class CreatureEventEffect : EventEffect<Creature>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.CreatureDefinition; } }
}

public abstract class BuildingEventEffect : EventEffect<Building>
{
    public override GameDefinitionType SelectionType { get { return  GameDefinitionType.BuildingDefinition; } }
}

public abstract class ElderEventEffect : EventEffect<Elder>
{
    public override GameDefinitionType SelectionType { get { return GameDefinitionType.ElderDefinition; } }
}
