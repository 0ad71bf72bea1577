/*
 * ActivateSelectors records whether this is an each-turn run and fills targets from the main
 * selector, which is the first EventSelector<T>; with no main selector, targets stay empty.
 * Execution walks the effects and skips those ruled out by effect type or by timing. For each
 * remaining effect it builds a list of targets typed to that effect's own generic argument, so one
 * event can drive effects on T and on wider kinds. Timing depends on the flag set during
 * selection, so selection must run before execution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/* An event whose main selector picks targets of one kind; its effects are performed on them
 * (effects on a wider kind, e.g. GameElement, get them too; void effects run once, without targets). */
public abstract class EventLogic<T> : EventLogic where T : GameElement
{
    [NonSerialized]
    public List<T> targets = new List<T>();
    [NonSerialized]
    protected bool continuousExecution;

    public EventSelector<T> MainSelector => Selectors.OfType<EventSelector<T>>().FirstOrDefault();

    protected override void ActivateSelectors(bool continuousState, bool checkOnly)
    {
        continuousExecution = continuousState;
        EventSelector<T> selector = MainSelector;
        // With no main selector, targets become an empty list rather than null, so counts and
        // loops still work.
        targets = selector != null ? selector.Select(checkOnly) : new List<T>();
    }

    protected override bool CheckExecution(out string errorStr, bool continuousState, bool estimateSelectors = false)
    {
        // Constraints are checked before the selector, and the first failure returns with the
        // error text it produced.
        if (constraints != null && !ConstraintsAllValid(out errorStr)) return false;
        EventSelector<T> selector = MainSelector;
        if (selector != null && !selector.CheckSelectionAvailable(out errorStr)) return false;
        // Reached only when both checks pass, so the error text is cleared.
        errorStr = "";
        return true;
    }

    public override bool HasContinuousExecutionEvents()
    {
        // True only if the event is Continuous and at least one of its effects runs each turn.
        return Continuous && Effects.Any(e => e.ShouldExecuteAtEachTurn());
    }

    public override IEnumerable<IGameplayElement> GameElements => targets.OfType<IGameplayElement>();
    public override int TargetsCount => targets.Count;
    public override string SelectionNumberText => MainSelector != null ? MainSelector.NumberText : "";
    public override SelectionResult PotentialSelectionResult => MainSelector != null ? MainSelector.PotentialSelectionResult : new SelectionResult();
    public override bool CanLimitChainDepth => MainSelector != null;

    // Keeps the targets that every effect on this kind of target accepts
    public List<T> FilterTargetsOnEffects(List<T> possibleTargets, out string cannotActivateReason)
    {
        cannotActivateReason = string.Empty;
        foreach (EventEffect<T> effect in Effects.OfType<EventEffect<T>>())
        {
            // Each effect filters what the earlier ones left. Once nothing remains, the reason
            // names that effect and later effects are not asked.
            possibleTargets = effect.FilterTargets(possibleTargets);
            if (possibleTargets.Count == 0)
            {
                cannotActivateReason = "No target left for effect " + effect.GetType().Name;
                break;
            }
        }
        return possibleTargets;
    }

    // The logic's animations play on its targets, at its appearance and each turn it lasts; their execution
    // mini-animation (ExecEffectMiniAnimation) performs the effects
    public override IEnumerator StartAppearanceAnimationCO(bool skipAnimations)
    {
        yield return AnimateCO(EventTimingType.Appearance, skipAnimations);
    }

    public override IEnumerator ContinuousEachTurnAnimationCO()
    {
        yield return AnimateCO(EventTimingType.Continuous, false);
    }

    IEnumerator AnimateCO(EventTimingType timing, bool skipAnimations)
    {
        foreach (EventAnimation animation in animations)
        {
            animation.CurrentTiming = timing;
            // Each animation gets the current timing and a fresh list of only those targets that
            // are world elements.
            yield return animation.AnimateAllGeneralCO(new SSGAData { currentTargets = targets.OfType<GameWorldElement>().ToList() }, false, skipAnimations);
        }
    }

    public override IEnumerator InternalExecutionCO(EffectType onlyForEffect)
    {
        // Performs only the effects whose timing fits this run (appearance or each turn), on all
        // targets.
        yield return PerformEffectsCO(Effects, targets, onlyForEffect, true);
    }

    public IEnumerator InternalExecutionPerTargetCO(T target, EffectType onlyForEffect = EffectType.NONE)
    {
        // Same timing rules, applied to a single target.
        yield return PerformEffectsCO(Effects, new List<T> { target }, onlyForEffect, true);
    }

    public override IEnumerator PerformAdditionalEffects(EventEffect[] newEffects, EffectType onlyForEffect = EffectType.NONE)
    {
        // Additional effects skip the timing check, so they run whatever the current phase.
        yield return PerformEffectsCO(newEffects, targets, onlyForEffect, false);
    }

    public override void ShowFXOnAllTargets()
    {
        foreach (T target in targets)
        {
            if (target is GameWorldElement worldElement) ShowAnimationFX(worldElement);
        }
    }

    IEnumerator PerformEffectsCO(EventEffect[] effectsToPerform, List<T> on, EffectType onlyForEffect, bool checkTiming)
    {
        foreach (EventEffect effect in effectsToPerform)
        {
            // EffectType.NONE means no filter on effect type.
            if (onlyForEffect != EffectType.NONE && effect.EffectType != onlyForEffect) continue;
            // continuousExecution comes from the last ActivateSelectors call.
            if (checkTiming && !(continuousExecution ? effect.ShouldExecuteAtEachTurn() : effect.ShouldExecuteAtAppearance())) continue;
            effect.RelatedEventLogic = this;
            yield return PerformOn(effect, on);
        }
    }

    // Calls PerformN of the effect's EventEffect<X> with the targets that are X (none for void effects), each kept by its chance
    static IEnumerator PerformOn(EventEffect effect, List<T> on)
    {
        Type effectBase = effect.GetType();
        while (!(effectBase.IsGenericType && effectBase.GetGenericTypeDefinition() == typeof(EventEffect<>))) effectBase = effectBase.BaseType;
        Type targetType = effectBase.GetGenericArguments()[0];
        // A List<X> is built by reflection so that PerformN receives the list type it declares.
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(targetType));
        foreach (T target in on)
        {
            // Targets that are not X are dropped.
            if (!targetType.IsInstanceOfType(target)) continue;
            // A chance below 1 rolls once per target and keeps the target only on success; a
            // chance of 1 or more keeps every target without rolling.
            if (effect.ChancePerTarget < 1f && !CRandom.I.RollControlled(effect.ChancePerTarget)) continue;
            list.Add(target);
        }
        // PerformN is looked up on the closed base type, and the enumerator it returns is yielded
        // by the caller.
        return (IEnumerator)effectBase.GetMethod("PerformN").Invoke(effect, new object[] { list });
    }
}
