/*
 * Base for one step of a scripted sequence that acts on a set of creatures and world targets.
 * Callers enter through TriggerCO, which wraps a creature or a list into an SSGAData and records
 * it on the owning StartSequenceGeneralAnimation. It then narrows the creatures and targets
 * through PrepareMainTargets and runs the subclass's AnimateAllCO inside an exception-logging
 * wrapper. After that it can wait a configured period, and it finishes with CustomReset, which
 * subclasses override to undo what they set. The filtering rules come from the inspector fields:
 * targetType picks a preset, while Custom falls back to index lists with an include or exclude
 * mode.
 */
using Cat;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class AbstractMiniAnimation : GameElement
{
    /// <summary>
    /// When set, TriggerCO returns before doing anything unless IsExecution is true, and WaitCO
    /// returns at once.
    /// </summary>
    [HideInInspector]
    public bool skipAnimations;

    [Header("Wait")]
    public bool waitRealization;

    [Header("Targets")]
    public MiniTargetType targetType;


    /// <summary>
    /// Preset creature filters used by FilterCreatures; only Custom uses the creature index list
    /// below.
    /// </summary>
    public enum MiniTargetType
    {
        Custom = 0,
        Elder = 1,
        Targets = 2,
        NonTargets = 3,
        All = 4,
        AllButElder = 5,
        NonTargetsNoElder = 6,
        FirstTarget = 7,
        FirstNonTarget = 8,
        AllVillage = 9,
    }

    /// <summary>
    /// Indices into the incoming creature list, used only when targetType is Custom; data saved
    /// under the old field name is still read into it.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("onlyIndices")]
    public int[] onlyIndicesCreatures;

    /// <summary>
    /// Indices into the incoming target list; FilterTargets applies these whatever targetType is.
    /// </summary>
    public int[] onlyIndicesTargets;

    /// <summary>
    /// Switches both index lists from keeping the listed entries to dropping them.
    /// </summary>
    public bool excludeIndices;

    /// <summary>
    /// Fraction of the preset-filtered creatures to keep, chosen at random without repeats; ignored
    /// for Custom. Example: 4 creatures at 0.6 gives RoundToInt(2.4) = 2 creatures.
    /// </summary>
    public float percentOfTargets = 1f;

    /// <summary>
    /// Owning sequence; when it is set, each trigger writes its data there and on the static field.
    /// </summary>
    [HideInInspector]
    public StartSequenceGeneralAnimation ssga;

    /// <summary>
    /// Subclasses do the actual work here, receiving the filtered creatures and targets plus the
    /// shared data object.
    /// </summary>
    protected abstract IEnumerator AnimateAllCO(List<Creature> creatures, List<GameWorldElement> targets, SSGAData data);

    /// <summary>
    /// Subclasses that return true still run when skipAnimations is set.
    /// </summary>
    public virtual bool IsExecution => false;
    public virtual bool NeedsLoad => false;

    /// <summary>
    /// Convenience overloads: a single creature becomes a one-item list, and a list becomes both
    /// the selected creatures and the current targets.
    /// </summary>
    public IEnumerator TriggerCO(Creature creature)
    {
        yield return TriggerCO(new List<Creature> { creature });
    }

    public IEnumerator TriggerCO(List<Creature> creatures)
    {
        SSGAData SSGAData = new SSGAData
        {
            selectedCreatures = creatures,
            currentTargets = creatures.CastList<Creature, GameWorldElement>()
        };
        yield return TriggerCO(SSGAData);
    }

    /// <summary>
    /// Main entry. The data object is shared with the owner and filled in place, so later steps can
    /// read fields written by earlier ones.
    /// </summary>
    public IEnumerator TriggerCO(SSGAData data)
    {
        if (ssga != null)
        {
            ssga.LatestData = data;
            StartSequenceGeneralAnimation.StaticLatestData = data;
        }

        // Null lists are replaced so the filters below never see null; targets default to the
        // selected creatures.
        if (data.selectedCreatures is null)
        {
            data.selectedCreatures = new List<Creature>();
        }

        if (data.currentTargets is null)
        {
            data.currentTargets = data.selectedCreatures.CastList<Creature, GameWorldElement>();
        }

        // Returning here also skips filtering, the wait and CustomReset.
        if (skipAnimations && !IsExecution)
        {
            yield break;
        }

        PrepareMainTargets(data);

        while (Pause.On) yield return null;

        // The first argument is the negation of DConfig's skipThrowingSafeCoroutines flag. The
        // callback logs any exception with this object's name, its type and the name of the parent
        // EventLogic, or NONE when there is none.
        yield return CoroutineUtils.StartThrowingCoroutine(
            !DConfig.I.skipThrowingSafeCoroutines,
            this,
            AnimateAllCO(data.actualCreatures, data.actualTargets, data),
            ex =>
            {
                if (ex != null)
                {
                    var _event = GetComponentInParent<EventLogic>();
                    string eventID = _event != null ? _event.name : "NONE";
                    Cat.Debug.LogError($"EXCEPTION {name}-{GetType().Name}" +
                        $"  - Event {eventID} MiniAnim\n: {ex}");
                }
            });

        // The extra wait is dropped while the TConfig fast-pass flag is on.
        if (waitRealization && !TConfig.I.SuperFastPassTurn_RemoveWaits)
        {
            yield return WaitCO();
        }

        // Reset receives the unfiltered selected creatures, not the filtered ones.
        CustomReset(data.selectedCreatures);
    }

    protected virtual void CustomReset(List<Creature> creatures)
    {

    }

    /// <summary>
    /// Returns the input list itself when no indices are set. Otherwise it builds a new list:
    /// include mode keeps targets at the listed positions in the listed order, duplicates included,
    /// and exclude mode copies all targets and removes the listed ones. Out-of-range indices are
    /// logged and skipped. Example: 3 targets with indices {2, 0} give [t2, t0], or [t1] in exclude
    /// mode.
    /// </summary>
    private List<GameWorldElement> FilterTargets(List<GameWorldElement> targets)
    {
        if (onlyIndicesTargets == null || onlyIndicesTargets.Length == 0)
        {
            return targets;
        }

        var list = new List<GameWorldElement>();


        if (!excludeIndices)
        {
            for (int i = 0; i < onlyIndicesTargets.Length; i++)
            {
                int index = onlyIndicesTargets[i];
                if (index < 0 || index >= targets.Count)
                {
                    Cat.Debug.LogError($"{name}: Wrong index for mini anim " +
                        $"({index} but max target is {targets.Count - 1})");
                    continue;
                }
                else
                {
                    list.Add(targets[index]);
                }
            }
        }
        else //exclude
        {
            list.AddRange(targets);
            for (int i = 0; i < onlyIndicesTargets.Length; i++)
            {
                int index = onlyIndicesTargets[i];
                if (index < 0 || index >= targets.Count)
                {
                    Cat.Debug.LogError($"{name}: Wrong index for mini anim " +
                        $"({index} but max target is {targets.Count - 1})");
                    continue;
                }
                else
                {
                    list.Remove(targets[index]);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Non-Custom types choose by kind or by membership in targets, and percentOfTargets can then
    /// thin the result. Custom uses onlyIndicesCreatures the same way FilterTargets uses its
    /// indices, and returns the input list itself when no indices are set.
    /// </summary>
    private List<Creature> FilterCreatures(
        List<Creature> creatures, List<GameWorldElement> targets)
    {
        if (targetType != MiniTargetType.Custom)
        {
            List<Creature> list = creatures;
            switch (targetType)
            {
                case MiniTargetType.All:
                    list = creatures;
                    break;
                case MiniTargetType.Elder:
                    list = creatures.LWhere(c => c is Elder);
                    break;
                case MiniTargetType.AllButElder:
                    list = creatures.LWhere(c => !(c is Elder));
                    break;
                case MiniTargetType.Targets:
                    list = creatures.LWhere(c => targets.Contains(c));
                    break;
                case MiniTargetType.NonTargets:
                    list = creatures.LWhere(c => !targets.Contains(c));
                    break;
                case MiniTargetType.NonTargetsNoElder:
                    list = creatures.LWhere(c => !targets.Contains(c) && !(c is Elder));
                    break;
                // The First types take only the first match in list order, and FirstNonTarget also
                // skips the Elder; when nothing matches they log an error and use every creature
                // instead.
                case MiniTargetType.FirstTarget:
                    var getFirst = creatures.LWhere(c => targets.Contains(c));
                    if (getFirst.Count > 0)
                    {
                        list = getFirst.GetRange(0, 1);
                    }
                    else
                    {
                        Cat.Debug.LogError($"Could not find Pips for target type {targetType}! " +
                            $"Reverting to creatures");
                        list = creatures;
                    }
                    break;
                case MiniTargetType.FirstNonTarget:
                    var getFirstNon = creatures.LWhere(c => !targets.Contains(c) && !(c is Elder));
                    if (getFirstNon.Count > 0)
                    {
                        list = getFirstNon.GetRange(0, 1);
                    }
                    else
                    {
                        Cat.Debug.LogError($"Could not find Pips for target type {targetType}! " +
                            $"Reverting to creatures");
                        list = creatures;
                    }
                    break;
                // Ignores the incoming list and takes every living pip from the pips handler.
                case MiniTargetType.AllVillage:
                    list = Game.I.pipsHandler.GetAllAlivePips_NoAlloc().CastAll<Creature>().ToList();
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            if (percentOfTargets < 1)
            {
                list = RandomUtilities.RouletteSelectNonRepeating<Creature>(
                    Mathf.RoundToInt(list.Count * percentOfTargets),
                    list, false, false);
            }
            return list;
        }

        if (onlyIndicesCreatures == null || onlyIndicesCreatures.Length == 0)
        {
            return creatures;
        }

        var toUse = new List<Creature>();

        if (!excludeIndices)
        {
            for (int i = 0; i < onlyIndicesCreatures.Length; i++)
            {
                int index = onlyIndicesCreatures[i];
                if (index < 0 || index >= creatures.Count)
                {
                    Cat.Debug.LogError($"{name}: Wrong index for mini anim " +
                        $"({index} but max creature is {creatures.Count - 1})");
                    continue;
                }
                else
                {
                    toUse.Add(creatures[index]);
                }
            }
        }
        else //exclude
        {
            toUse.AddRange(creatures);
            for (int i = 0; i < onlyIndicesCreatures.Length; i++)
            {
                int index = onlyIndicesCreatures[i];
                if (index < 0 || index >= creatures.Count)
                {
                    Cat.Debug.LogError($"{name}: Wrong index for mini anim " +
                        $"({index} but max creature is {creatures.Count - 1})");
                    continue;
                }
                else
                {
                    toUse.Remove(creatures[index]);
                }
            }
        }
        return toUse;
    }

    /// <summary>
    /// Waits miniAnimationWaitTime scaled by MiniAnimGroup.periodFactor, and also by
    /// skipEventPeriodMultiplier while turns are being skipped. Example: 1 s with factor 0.5 and
    /// multiplier 0.2 gives 0.1 s. Pause is checked only before the wait starts.
    /// </summary>
    protected IEnumerator WaitCO()
    {
        if (skipAnimations)
        {
            yield break;
        }
        float period = FlowConfig.I.miniAnimationWaitTime;
        period *= MiniAnimGroup.periodFactor;

        if (Game.I.passTurnController.IsSkipping)
        {
            period *= FlowConfig.I.skipEventPeriodMultiplier;
        }

        while (Pause.On)
        {
            yield return null;
        }

        yield return new WaitForSeconds(period);
    }

    /// <summary>
    /// allCreatures keeps the unfiltered list, while actualCreatures and actualTargets hold the
    /// filtered lists passed to AnimateAllCO; creatures are filtered against the unfiltered current
    /// targets.
    /// </summary>
    protected void PrepareMainTargets(SSGAData data)
    {
        data.allCreatures = data.selectedCreatures;
        data.actualCreatures = FilterCreatures(data.selectedCreatures, data.currentTargets);
        data.actualTargets = FilterTargets(data.currentTargets);
    }

}
