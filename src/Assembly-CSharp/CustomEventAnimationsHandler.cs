/*
 * Plays named StartSequenceGeneralAnimation children on creatures and buildings. Initialise must
 * run before any lookup; it keys each child by its lower-cased GameObject name, and GetAnimation
 * lower-cases the requested key, so lookups ignore case. PerformCustomAnimationCO builds an
 * SSGAData and hands it back through the pointer, marks the creatures event controlled and runs
 * the animation. RevertCustomAnimationCO later undoes that animation using the same data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomEventAnimationsHandler : MonoBehaviour
{
    private Dictionary<string, StartSequenceGeneralAnimation> allAnimations;

    public StartSequenceGeneralAnimation GetAnimation(string k)
    {
        k = k.ToLower();
        return allAnimations.SafeGet(k);
    }

    public void Initialise()
    {
        allAnimations = new Dictionary<string, StartSequenceGeneralAnimation>();
        StartSequenceGeneralAnimation[] componentsInChildren = GetComponentsInChildren<StartSequenceGeneralAnimation>();
        foreach (StartSequenceGeneralAnimation startSequenceGeneralAnimation in componentsInChildren)
        {
            string key = startSequenceGeneralAnimation.gameObject.name.ToLower();
            // If two children share a name, they collapse to one entry, and the last one found
            // wins.
            allAnimations[key] = startSequenceGeneralAnimation;
        }
    }

    public IEnumerator PerformCustomAnimationCO(string key, Pointer<SSGAData> dataRef, List<Creature> creatures = null, List<Building> buildings = null, global::System.Action action = null, bool fastSharedAnimations = false)
    {
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log("[AnimSeq] PERFORM: Perform custom animation " + key);
        }
        StartSequenceGeneralAnimation anim = GetAnimation(key);
        SSGAData data = new SSGAData
        {
            selectedBuildings = buildings
        };
        // The data is handed back before the missing-key check, so the caller receives data with
        // the selected buildings even when no animation runs.
        dataRef.Set(data);
        if (anim == null)
        {
            Cat.Debug.LogWarning("No custom action for key " + key);
            yield break;
        }
        if (creatures == null)
        {
            // A null creature list means every pip takes part.
            creatures = Game.I.pipsHandler.GetAllPips().ConvertAll<Creature>((Pipo x) => x);
        }
        // This method never clears the flag, so the creatures stay event controlled after the
        // animation ends.
        creatures.SetEventControlled(true);
        List<GameWorldElement> selectedCreatures = creatures.ConvertAll<GameWorldElement>((Creature x) => x);
        data.currentTargets = selectedCreatures;
        ExecActionMiniAnimation actionExec = null;
        if (action != null)
        {
            actionExec = anim.GetComponentInChildren<ExecActionMiniAnimation>();
            // The handler unsubscribes itself before it calls action, so action runs at most once
            // even if the mini animation fires several times.
            global::System.Action onAction = null;
            onAction = delegate
            {
                actionExec.action -= onAction;
                action();
            };
            actionExec.action += onAction;
        }
        yield return anim.AnimateAllGeneralCO(data, fastSharedAnimations);
        if (DConfig.I.animSequencesVerbose)
        {
            Debug.Log("[AnimSeq] ENDED: Perform custom animation " + key);
        }
    }

    public IEnumerator RevertCustomAnimationCO(string key, SSGAData data)
    {
        StartSequenceGeneralAnimation animation = GetAnimation(key);
        yield return animation.RevertAnimation(data);
    }
}
