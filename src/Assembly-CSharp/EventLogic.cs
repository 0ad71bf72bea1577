/*
 * Holds the runtime state of one event, namely its definition, its duration and the effect,
 * selector, animation and constraint components on its own GameObject, while subclasses supply the
 * target selection and the execution coroutines. BuildEventLogic is the expected first call: it
 * stores the definition, sets the duration and the remaining turns, then links effects and
 * selectors back to this instance and caches animations and constraints. Execution runs as
 * prepare, then activate selectors, then check, after which the execution and animation coroutines
 * run. FX prefabs are loaded from Resources by name, placed on a target or at the origin, and
 * destroyed when the event ends. The AI calls EstimatedActionValue, which combines the main
 * selector's target count with each effect's own estimate.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

/* A generic event, whose gameplay effects and choices get filled by its variation sources. */
[Serializable]
public abstract class EventLogic : MonoBehaviour
{
    /// <summary>
    /// Written only by SetDuration; Continuous derives its answer from this value.
    /// </summary>
    EventDuration eventDuration;

    /// <summary>
    /// The remaining-turns property reads and writes Prediction.saveData, so Prediction must be
    /// assigned before SetDuration or any turn method runs.
    /// </summary>
    public EventPrediction Prediction;
    public EventDefinition eventDefinition = null;
    /// <summary>
    /// Set by EndAnimationCO so that a later call on the same instance returns at once without
    /// removing the continuous FX again.
    /// </summary>
    protected bool alreadyEndedAnimation = false;
    
    // List of all the effects of the event
    protected EventEffect[] effects = null;
    /// <summary>
    /// Kept out of Unity serialization, so a copied or reloaded instance starts false and looks up
    /// its own components on first access.
    /// </summary>
    [NonSerialized]
    bool initEffects = false;

    // List of all the selectors of the event
    protected EventSelector[] selectors = null;
    [NonSerialized]
    bool initSelectors = false;

    // List of animations to play
    protected EventAnimation[] animations = null;

    // List of constraints to check if event is possible
    protected EventConstraint[] constraints = null;

    // Particle effect played on appearance
    public GameObject appearanceAnimationFxGo = null;

    // Particle effect if continuous
    public GameObject continuousAnimationFxGo = null;

    // Will be added to the action value calculated in the effects
    public float AddedActionValue = 0;

    /// <summary>
    /// Filled lazily by the SSGA property.
    /// </summary>
    Ref<StartSequenceGeneralAnimation> ssgaRef;

    // Triggers the selectors' Activate() method
    protected abstract void ActivateSelectors(bool continuousState, bool checkOnly);

    // To specify in every implementation if there are any continuous effects
    public abstract bool HasContinuousExecutionEvents();

    public abstract IEnumerable<IGameplayElement> GameElements { get; }
    public abstract int TargetsCount { get; }
    public abstract string SelectionNumberText { get; }
    public abstract SelectionResult PotentialSelectionResult { get; }
    public abstract bool CanLimitChainDepth { get; }

    /// <summary>
    /// The count lives in the prediction's save data rather than on this component.
    /// </summary>
    int remainingTurns {
        set { Prediction.saveData.remainingTurns = value; }
        get { return Prediction.saveData.remainingTurns; }
    }

    /// <summary>
    /// Only selectors flagged isMain are kept, and the array is built once, so selector components
    /// added after the first read are not seen.
    /// </summary>
    public EventSelector[] Selectors {
        get {
            if (!initSelectors) {
                selectors = 
                    GetComponents<EventSelector>()
                    .Where(x => x.isMain)
                    .ToArray();
                initSelectors = true;
            }
            return selectors;
        }
    }

    /// <summary>
    /// Built once on first read; effects added later are not picked up.
    /// </summary>
    public EventEffect[] Effects {
        get {
            if (!initEffects) {
                effects = GetComponents<EventEffect>();
                initEffects = true;
            }
            return effects;
        }
    }

    /// <summary>
    /// The definition must be stored before SetupComponents, because estimates and FX lookups read
    /// it later.
    /// </summary>
    public void BuildEventLogic(EventDefinition _event)
    {
        eventDefinition = _event;
        SetDuration(_event.LastingTurns, _event.Duration);

        SetupComponents();
    }

    void SetupComponents() {
        // Adds a DataDrivenEventEffect if none exists, so it is among the components gathered when
        // Effects first builds its cache.
        gameObject.GetOrAddComponent<DataDrivenEventEffect>();

        // Reading Effects fills the cache, after which the effects field is used directly.
        for (int i = 0; i < Effects.Length; i++) {
            effects[i]._relatedEventLogic = this;
        }

        for (int i = 0; i < Selectors.Length; i++) {
            selectors[i]._relatedEventLogic = this;
        }

        // Unlike effects and selectors, these two arrays are fetched again on every call.
        animations = GetComponents<EventAnimation>();
        constraints = GetComponents<EventConstraint>();
    }

    // Every effect gives its chance for continuous execution,
    // then the lowest of these chances is rolled
    public bool CheckContinuousExecution() {
        // Takes the lowest chance over all effects, e.g. 0.8 and 0.5 roll at 0.5; with no effects,
        // or all chances at least 1, it returns true without rolling.
        float calcChance = 1;
        for (int i = 0; i < effects.Length; i++) {
            EventEffect ef = effects[i];
            if (ef.ChanceGlobalEffect < calcChance) {
                calcChance = ef.ChanceGlobalEffect;
            }
        }

        if (calcChance >= 1) {
            return true;
        }
        return CRandom.I.RollControlled(calcChance);
    }

    // Prepares execution, an activates the selectors. Then performs the checks.
    // Both the Prepare of the event and the Activation of the selector changes the internal state.
    public bool PrepareAndCheckExecution(out string errorStr, bool continuousState = false) {
        // Preparing and activating with checkOnly false changes state before the check reads it,
        // so this order must be kept.
        PrepareExecution();
        ActivateSelectors(continuousState, false);
        return CheckExecution(out errorStr, continuousState);
    }

    /// <summary>
    /// Activates selectors in check-only mode unless estimating; when estimating, no selectors are
    /// activated and CheckExecution is asked to estimate instead; any exception is logged and
    /// turned into a false result.
    /// </summary>
    public bool JustCheckExecution(out string errorStr, bool estimateSelectors = false) {
        try {
            if (!estimateSelectors) ActivateSelectors(false, true);
            return CheckExecution(out errorStr, false, estimateSelectors);
        } catch (System.Exception e) {
            UnityEngine.Debug.LogError("WHILE CHECKING EXECUTION OF " + base.name + ": " + e.Message);
            errorStr = "EXCEPTION " + e.Message;
            return false;
        }
    }

    // Check if the preconditions are met. If not, returns false and error description
    protected virtual bool CheckExecution(out string errorStr, bool continuousState, bool estimateSelectors = false) {
        // The base version accepts every event; subclasses override it to add their conditions.
        errorStr = "";
        return true;
    }

    public bool Continuous {
        get { return EventDefinition.IsContinuous(eventDuration); }
    }

    /// <summary>
    /// Empty hooks for subclasses; most base coroutines yield null once, so a caller waits one
    /// frame, while PerformAdditionalEffects ends at once.
    /// </summary>
    public virtual void PrepareExecution() { }
    public virtual IEnumerator PerformAdditionalEffects(EventEffect[] newEffects, EffectType onlyForEffect = EffectType.NONE) { yield break; }
    public virtual IEnumerator InternalExecutionCO(EffectType onlyForEffect) { yield return null; }
    public virtual IEnumerator InternalExecutionOnlyOnceCO() { yield return null; }
    public virtual IEnumerator EndExecutionCO() { yield return null; }
    public virtual void PrepareAnimation() { }
    public virtual IEnumerator StartAppearanceAnimationCO(bool skipAnimations) { yield return null; }
    public virtual IEnumerator ContinuousEachTurnAnimationCO() { yield return null; }
    /// <summary>
    /// Base behaviour only destroys the appearance FX.
    /// </summary>
    public virtual void EndAppearanceAnimation() { 
        RemoveAppearanceFX();
    }
    public virtual IEnumerator EndAnimationCO() {
        if (alreadyEndedAnimation) {
            yield break;
        }

        alreadyEndedAnimation = true;
        yield return RemoveContinuousFXCO();
    }

    public virtual IEnumerator LoadEventAnimationsCO() {
        yield return null;
    }
    
    public virtual void ShowFXOnAllTargets() { }
    public virtual void ShowGlobalFX() {}

    // Instantiate a particle effect
    public void ShowAnimationFX(GameWorldElement t = null, string fxName = "", List<GameObject> inList = null) {
        // An empty name falls back to the definition's name; the appearance prefab uses the suffix
        // "_FX" and the continuous one "_FXC".
        if (fxName == "") fxName = eventDefinition.name;
        DLog("Show FX of name " + fxName);
        appearanceAnimationFxGo = LoadFX(fxName, "_FX");
        continuousAnimationFxGo = LoadFX(fxName, "_FXC");

        // Only the appearance FX is added to the caller's list.
        if (inList != null && appearanceAnimationFxGo != null) inList.Add(appearanceAnimationFxGo);

        PlaceAnimationFX(t);
    }

    /// <summary>
    /// Loads "EventAssets/" plus name and suffix and instantiates it at the origin; returns null
    /// when no prefab exists at that path.
    /// </summary>
    public GameObject LoadFX(string assetName, string suffix) {
        GameObject loadedFX = null;

        GameObject fxPrefab = Resources.Load<GameObject>("EventAssets/" + assetName + suffix);
        if (fxPrefab != null) {
            loadedFX = Instantiate(fxPrefab, Vector3.zero, Quaternion.identity);
            continuousAnimationFxGo = loadedFX;
        }
        return loadedFX;
    }

    // Place the FX where they should be
    protected void PlaceAnimationFX(GameWorldElement t) {
        // Without a target both FX go to the world origin; otherwise the target's PlaceHere
        // positions each one present.
        if (t == null) {
            if (appearanceAnimationFxGo != null) appearanceAnimationFxGo.transform.position = Vector3.zero;
            if (continuousAnimationFxGo != null) continuousAnimationFxGo.transform.position = Vector3.zero;
        }
        else {
            if (appearanceAnimationFxGo != null) t.PlaceHere(appearanceAnimationFxGo);
            if (continuousAnimationFxGo != null) t.PlaceHere(continuousAnimationFxGo);
        }
    }

    public void RemoveAppearanceFX() {
        SpecialFXHandler.CleanDestroyFX(appearanceAnimationFxGo);
    }

    /// <summary>
    /// Waits the configured delay after destroying, so a caller that yields on this coroutine
    /// resumes only after that pause.
    /// </summary>
    IEnumerator RemoveContinuousFXCO() {
        SpecialFXHandler.CleanDestroyFX(continuousAnimationFxGo);
        yield return new WaitForSeconds(FlowConfig.I.removeEventFxDelay);
    }

    /// <summary>
    /// No lower bound is applied; HasFinishedRemainingTurns tests for zero or below.
    /// </summary>
    public void DecreaseRemainingTurns() {
        remainingTurns--;
    }

    public void ForceRemainingTurns(int v) {
        remainingTurns = v;
    }

    public void SetDuration(int v, EventDuration duration) {
        eventDuration = duration;
        ForceRemainingTurns(v);
    }

    public int GetRemainingTurns() {
        return remainingTurns;
    }

    public string GetRemainingTurnsString() {
        // Events lasting until canceled show "n" instead of a count.
        if (eventDefinition.LastingUntilCanceled) return "n";
        return remainingTurns + "";
    }

    public bool HasFinishedRemainingTurns() {
        // Events lasting until canceled never finish, whatever the counter holds.
        if (eventDefinition.LastingUntilCanceled) return false;
        return remainingTurns <= 0;
    }

    public EventDefinition GetEventDefinition() {
        return eventDefinition;
    }

    void DLog(string s) {
        if (DConfig.I.eventLogicVerbose) UnityEngine.Debug.Log("EventLogic: " + s);
    }

    /// <summary>
    /// Waits for the end animation to complete before the GameObject is destroyed.
    /// </summary>
    public IEnumerator DestroyEventLogicCO() {
        yield return StartCoroutine(EndAnimationCO());
        FinalDestroy();
    }

    /// <summary>
    /// Uses the array cached by SetupComponents and stops at the first failing constraint,
    /// returning that constraint's error text.
    /// </summary>
    public bool ConstraintsAllValid(out string errorStr) {
        for (int i = 0; i < constraints.Length; i++) {
            if (!constraints[i].CheckValidity(false, out errorStr)) return false;
        }
        errorStr = "";
        return true;
    }

    /* Destroy this event after all animations and effects have been performed */
    public void FinalDestroy() {
        Destroy(gameObject);
    }

    public EventChoice GetChoice(string choicePath) {
        // Choices are looked up through the PoseChoiceEventEffect on the same GameObject.
        return GetComponent<PoseChoiceEventEffect>().GetChoice(choicePath);
    }

    public virtual IEnumerable<int> GetTargetUIDS() {
        yield break;
    }

    public StartSequenceGeneralAnimation SSGA {
        get {
            // The component is fetched whenever the stored reference reports null.
            if (ssgaRef.isNull) {
                ssgaRef.Set(GetComponent<StartSequenceGeneralAnimation>());
            }
            return ssgaRef.reference;
        }
    }
    public float TotalActionValue {
        get {
            // Reading consumes the totals: with 3 accumulated across effects and 2 added, it
            // returns 5 and resets both to 0, so a second read returns 0. The effect total is
            // static and therefore shared by every event.
            float _ = EventEffect.TotActionValue + AddedActionValue;
            AddedActionValue = 0;
            EventEffect.TotActionValue = 0;
            return _;
        }
    }

    /* Estimate the action value of the event with the set parameters (used by the AI) */
    public float EstimatedActionValue(int threat, int maxTargets=0, bool maxFromGame=false, bool printSelection=false)
    {
        // Links components here so an estimate works even when BuildEventLogic has not run, though
        // eventDefinition must still be set.
        SetupComponents();

        // Estimate the number of targeted sections
        EventSelector selector = Selectors.FirstOrDefault();
        int targetInstances = 0;
        if (selector != null) {
            // For the four known selector types, the live count of possible targets replaces the
            // passed maxTargets; any other type keeps the caller's value.
            if (maxFromGame) {
                if (selector is BuildingEventSelector bs) maxTargets = bs.GetPossibleTargets().Count;
                if (selector is PipoEventSelector ps) maxTargets = ps.GetPossibleTargets().Count;
                if (selector is CreatureEventSelector cs) maxTargets = cs.GetPossibleTargets().Count;
                if (selector is TerrainEventSelector ts) maxTargets = ts.GetPossibleTargets().Count;
            }

            // Example: with 12 possible targets, a 25% selector gives 3; a fixed selection of 3
            // out of 10 gives 3; a minimum of 5 then raises either result to 5.
            if (selector.select_all) {
                targetInstances = maxTargets;
            } else {
                if (selector.IsPercentBased) {
                    targetInstances = Mathf.RoundToInt(maxTargets * selector.ActualSelectionPercent(threat, eventDefinition.AffectedByVillageSize));
                } else {
                    targetInstances = Mathf.Clamp(maxTargets, 0, selector.ActualSelectionN(threat));
                }
            }
            targetInstances = Mathf.Max(selector.ActualMinimumTargets(threat), targetInstances);

            if (printSelection) {
                string selectionText = !selector.IsPercentBased ? selector.ActualSelectionN(threat).ToString() : ((selector.ActualSelectionPercent(threat, eventDefinition.AffectedByVillageSize) * 100f) + "%");
                if (selector.select_all) selectionText = "All";
                if (selector.threatBased) selectionText += "  (T)";
                Cat.Debug.LogError($"Actual Targets: {targetInstances} Selection: {selectionText}  Min {selector.ActualMinimumTargets(threat)}");
            }
        }

        float eventActionValue = 0;

        // For choice events the estimates of every choice are summed, each using the same target
        // count; GetComponentsInChildren also includes a choice on this object itself.
        if (eventDefinition.IsChoice()) {
            EventChoice[] choices = GetComponentsInChildren<EventChoice>();
            foreach (EventChoice c in choices) {
                EventEffect[] effects = c.GetComponents<EventEffect>();
                float choiceActionValue = 0;

                for (int j = 0; j < effects.Length; j++) {
                    EventEffect ef = effects[j];
                    choiceActionValue += ef.EstimatedActionValue(targetInstances);
                }
                eventActionValue += choiceActionValue;
            }
        } else {
            // Non-choice events use the effects array filled by SetupComponents above.
            for (int i = 0; i < effects.Length; i++) {
                EventEffect ef = effects[i];
                eventActionValue += ef.EstimatedActionValue(targetInstances);
            }
        }
        return eventActionValue;
    }
}
