/*
 * Runs the AbstractMiniAnimation components found under a group object as one coroutine, in a mode
 * chosen by Type. Global and AllTogether both trigger each child in order and wait for each to
 * finish. OncePerTarget repeats the whole child list for each current target that passes a chance
 * roll, narrowing the shared SSGAData to that one target during each trigger and restoring it
 * afterwards. During per-target runs waits are shortened, and the current factor is published in
 * the static periodFactor, which is reset to 1 at the start and the end.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class MiniAnimGroup : MonoBehaviour
{
    public MiniAnimGroupType Type;
    public EventTimingType Timing;

    /// <summary>
    /// Static, so one value is shared by every group; it moves away from 1 only during a
    /// OncePerTarget run.
    /// </summary>
    public static float periodFactor = 1;
    bool reduceTimersForEachTarget = true;
    public IEnumerator AnimateCO(SSGAData data, bool isLoading, StartSequenceGeneralAnimation ssga, bool skipAnimations)
    {
        periodFactor = 1;
        // The default lookup skips inactive objects and includes this object itself, so disabling
        // a child object removes its mini from the sequence.
        AbstractMiniAnimation[] minis = GetComponentsInChildren<AbstractMiniAnimation>();
        EventEffect[] effects;
        switch (Type)
        {
            case MiniAnimGroupType.Global:
                for (int iMini = 0; iMini < minis.Length; iMini++)
                {
                    var mini = minis[iMini];
                    // While loading, minis not marked NeedsLoad are skipped.
                    if (isLoading && !mini.NeedsLoad)
                        continue;
                    if (DConfig.I.eventMiniAnimsVerbose)
                        Debug.Log($"MiniAnim - In-GROUP {mini.GetType()}");
                    mini.skipAnimations = skipAnimations;
                    mini.ssga = ssga;
                    yield return mini.TriggerCO(data);
                }
                break;
            case MiniAnimGroupType.AllTogether:
                for (int iMini = 0; iMini < minis.Length; iMini++)
                {
                    var mini = minis[iMini];
                    if (isLoading && !mini.NeedsLoad)
                        continue;
                    if (DConfig.I.eventMiniAnimsVerbose)
                        Debug.Log($"MiniAnim - In-GROUP {mini.GetType()}");
                    mini.skipAnimations = skipAnimations;
                    mini.ssga = ssga;
                    yield return mini.TriggerCO(data);
                }
                break;
            case MiniAnimGroupType.OncePerTarget:
                float timerFactor = 1;
                // Requires at least one child mini whose ssga already refers to a
                // StartSequenceGeneralAnimation carrying an EventLogic; the lowest ChancePerTarget
                // among its effects decides the roll for every target.
                effects = ((StartSequenceGeneralAnimation)minis[0].ssga).GetComponent<EventLogic>().Effects;
                float chance = effects.Min(x => x.ChancePerTarget);
                for (int iTarget = 0; iTarget < data.currentTargets.Count; iTarget++)
                {
                    // A chance of 1 or more skips the roll, so every target plays.
                    if (chance >= 1 || CRandom.I.RollControlled(chance))
                    {
                        var target = data.currentTargets[iTarget];
                        if (reduceTimersForEachTarget)
                        {
                            // For each played target the factor shrinks by 30% down to a floor of
                            // 0.05: 0.7, 0.49, 0.343 and so on; 0.7^9 is about 0.040, so from the
                            // ninth played target on it stays at 0.05.
                            timerFactor *= 0.7f;
                            if (timerFactor < 0.05f)
                                timerFactor = 0.05f;
                            periodFactor = timerFactor;
                        }
                        for (int iMini = 0; iMini < minis.Length; iMini++)
                        {
                            var mini = minis[iMini];
                            if (isLoading && !mini.NeedsLoad)
                                continue;
                            // The factor is multiplied into the wait's own fields, so it compounds
                            // across targets: with a starting period of 1, the first target waits
                            // 0.7, the second 0.7 × 0.49 ≈ 0.343, and the component keeps the
                            // reduced value afterwards.
                            if (mini is JustWaitMiniAnimation)
                            {
                                (mini as JustWaitMiniAnimation).period *= timerFactor;
                                (mini as JustWaitMiniAnimation).globalPeriodMultiplier *= timerFactor;
                            }
                            if (DConfig.I.eventMiniAnimsVerbose)
                                Debug.Log($"MiniAnim - In-GROUP {mini.GetType()}");
                            // A copy of the full target list is taken for each mini so it can be
                            // put back once the mini has run on the single target.
                            var prevTargets = new System.Collections.Generic.List<GameWorldElement>();
                            prevTargets.AddRange(data.currentTargets);
                            if (target is Creature)
                            {
                                var prevSelectedCreatures = new System.Collections.Generic.List<Creature>();
                                if (data.selectedCreatures != null)
                                    prevSelectedCreatures.AddRange(data.selectedCreatures);
                                // For creatures both currentTargets and selectedCreatures are
                                // narrowed to this target; a null selectedCreatures is restored as
                                // an empty list, not null.
                                data.currentTargets = new System.Collections.Generic.List<GameWorldElement>() { target };
                                data.selectedCreatures = new System.Collections.Generic.List<Creature>() { target as Creature };
                                mini.skipAnimations = skipAnimations;
                                mini.ssga = ssga;
                                bool isSuperFastWait = false;
                                // In super-fast pass-turn mode wait minis are not triggered at
                                // all, though their period was still scaled above.
                                if (TConfig.I.SuperFastPassTurn_RemoveWaits && mini is JustWaitMiniAnimation)
                                {
                                    isSuperFastWait = true;
                                }
                                if (!isSuperFastWait)
                                {
                                    yield return mini.TriggerCO(data);
                                }
                                data.currentTargets = prevTargets;
                                data.selectedCreatures = prevSelectedCreatures;
                            }
                            else
                            {
                                // Non-creature targets narrow only currentTargets;
                                // selectedCreatures is left untouched.
                                data.currentTargets = new System.Collections.Generic.List<GameWorldElement>() { target };
                                mini.skipAnimations = skipAnimations;
                                bool isSuperFastWait = false;
                                mini.ssga = ssga;
                                if (TConfig.I.SuperFastPassTurn_RemoveWaits && mini is JustWaitMiniAnimation)
                                {
                                    isSuperFastWait = true;
                                }
                                if (!isSuperFastWait)
                                {
                                    yield return mini.TriggerCO(data);
                                }
                                data.currentTargets = prevTargets;
                            }
                        }
                    }
                }
                break;
        }
        periodFactor = 1;
    }
}
