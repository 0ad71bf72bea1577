/*
 * Runs the animation for an event sequence. AnimateAllGeneralCO sends control either to a loading
 * path or to a full path. Both paths first resolve the copier, substitutor and parameter
 * components (ReplaceLogics), then build the list of selected creatures (FilterSelectedCreatures),
 * then play the child mini animations. Only the full path marks the selected creatures as
 * event-controlled while they animate, unpauses them afterwards and frees everything tracked in
 * the SSGAData. RevertAnimation undoes the revert-tracked items instead. The static
 * latestSelectedCreatures carries one selection across instances, so a sequence that has an
 * EventChoice reuses the selection built by an earlier one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public partial class StartSequenceGeneralAnimation : EventAnimation
{
    /// <summary>
    /// True whenever an EventChoice sits on the same GameObject. In that case
    /// FilterSelectedCreatures reuses the static latestSelectedCreatures instead of building a new
    /// list.
    /// </summary>
    public bool useParentSelectedCreatures
    {
        get { 
            return GetComponent<EventChoice>() != null;
        }
    }
    /// <summary>
    /// These flags are read only when a fresh selection is built. GetBuildingDwellers and
    /// GetBuildingWorkers expect currentTargets[0] to be a BuildingDwelling or a Building, because
    /// they read that first target directly.
    /// </summary>
    public bool getTheTargets = true;
    public bool getTheElder;
    public bool getAllPips;
    public bool GetDefenders;
    public bool GetBuildingWorkers;
    public bool GetBuildingDwellers;
    public PipSelectionFilters otherPipsFilters = new PipSelectionFilters();
    public CreatureDefinition spawnedCreatureDef;
    /// <summary>
    /// Used only when there are no MiniAnimGroup children. If set, the flat list of mini animations
    /// is taken from under this object instead of from this component's own children.
    /// </summary>
    public GameObject minisGo;

    /// <summary>
    /// At Continuous timing this skips the rebuild, so data.selectedCreatures keeps whatever an
    /// earlier run left in it.
    /// </summary>
    public bool keepTheSameSelectionForContinuous;
    public bool IsActualEvent;
    

    /// <summary>
    /// Created during selection from spawnedCreatureDef. It is destroyed only at the end of
    /// AnimateCO, never on the loading path.
    /// </summary>
    private Creature spawnedCreature;
    protected List<MiniAnimGroup> miniAnimGroups;
    [Header("READ ONLY")]
    public SSGAData LatestData;
    public OutStructure sharedOutStructure;
    public static SSGAData StaticLatestData;
    /// <summary>
    /// Holds the same list reference as the data that built it, not a copy. It is shared by all
    /// instances, so the most recent fresh selection is the one reused.
    /// </summary>
    public static List<Creature> latestSelectedCreatures;
    public bool fastSharedAnimations;
    private static bool DEBUG_PIP_MOVEMENTS;

    /// <summary>
    /// IsActualEvent is set before either path runs. The loading path receives neither
    /// skipAnimations nor the cleanup that follows AnimateCO.
    /// </summary>
    public override IEnumerator AnimateAllGeneralCO(SSGAData data, bool _fastSharedAnimations = false, bool skipAnimations = false)
    {
        IsActualEvent = true;
        this.fastSharedAnimations = _fastSharedAnimations;
        if (IsLoading) yield return LoadAnimateCO(data, this);
        else yield return AnimateCO(data, skipAnimations);
    }
    /// <summary>
    /// ReplaceLogics must run before selection and playback, so the copied or substituted minis are
    /// in place when they trigger.
    /// </summary>
    IEnumerator AnimateCO(SSGAData data, bool skipAnimations)
    {
        ReplaceLogics();
        FilterSelectedCreatures(data);

        if (DEBUG_PIP_MOVEMENTS)
            data.selectedCreatures.ForEach(c => { c.DEBUG_MOVEMENT = true; });

        if (DConfig.I.animSequencesVerbose) Debug.Log("[AnimSeq] PERFORM: Sequence animation named " + name);
        // The event-controlled flag spans exactly the mini-animation playback and is cleared as
        // soon as it finishes.
        CreaturesUtils.SetEventControlled(data.selectedCreatures, true);
        yield return TriggerMiniAnimsCO(data, this, skipAnimations);
        CreaturesUtils.SetEventControlled(data.selectedCreatures, false);

        if (DEBUG_PIP_MOVEMENTS)
            data.selectedCreatures.ForEach(c => { c.DEBUG_MOVEMENT = false; });

        // Start Calls only selected creatures
        for (int i = 0; i < data.selectedCreatures.Count; i++)
        {
            Creature cr = data.selectedCreatures[i];
            cr.StopSpeaking();
            cr.UnpauseAllLogic();
        }

        // Then unpause all other pips just in case they have been left hanging due to a gcname mismatch
        List<Pipo> allPips = Game.I.pipsHandler.GetAllPips();
        // Every pip is unpaused, not only the selected ones. This also covers selected creatures a
        // second time.
        for (int i = 0; i < allPips.Count; i++)
        {
            allPips[i].UnpauseAllLogic();
        }

        if (spawnedCreature != null)
            spawnedCreature.FinalDestroy();
        ClearPostAnimation(data);
        if (DConfig.I.animSequencesVerbose)
            Debug.LogError("ENDED: Sequence animation");
    }
    /// <summary>
    /// Prepares and plays the minis like AnimateCO, but without event control, unpausing or
    /// ClearPostAnimation.
    /// </summary>
    public IEnumerator LoadAnimateCO(SSGAData data, StartSequenceGeneralAnimation ssga)
    {
        ReplaceLogics();
        FilterSelectedCreatures(data);
        yield return TriggerMiniAnimsCO(data, ssga);
    }

    /// <summary>
    /// Each child mini gets this component as its ssga before anything plays. Each yield waits for
    /// one group or mini to finish before the next starts, so playback is strictly sequential.
    /// </summary>
    IEnumerator TriggerMiniAnimsCO(SSGAData data, StartSequenceGeneralAnimation ssga, bool skipAnimations = false)
    {
        var ams = GetComponentsInChildren<AbstractMiniAnimation>();
        foreach(var am in ams)
        {
            am.ssga = this;
        }
        miniAnimGroups = new List<MiniAnimGroup>(GetComponentsInChildren<MiniAnimGroup>());
        // Groups take precedence. When at least one exists, the flat list is ignored at every
        // timing. For example, with groups timed Appearance, Continuous, Appearance at Appearance
        // timing, the first and third run in that order.
        if (miniAnimGroups != null && miniAnimGroups.Count > 0)
        {
            for (int iGroup = 0; iGroup < miniAnimGroups.Count; iGroup++)
            {
                MiniAnimGroup group = miniAnimGroups[iGroup];
                if (group.Timing == CurrentTiming)
                {
                    Cat.Debug.LogIf(DConfig.I.eventMiniAnimsVerbose, "MiniAnim - group " + group.name);
                    yield return group.AnimateCO(data, IsLoading, ssga, skipAnimations);
                }
            }
        }
        else
        {
            var minis = minisGo != null ? minisGo.GetComponentsInChildren<AbstractMiniAnimation>() : GetComponentsInChildren<AbstractMiniAnimation>();
            // Without groups, nothing plays at any timing other than Appearance. While loading,
            // only minis with NeedsLoad run.
            if (CurrentTiming == EventTimingType.Appearance)
            {
                for (int i = 0; i < minis.Length; i++)
                {
                    if (!IsLoading || minis[i].NeedsLoad)
                    {
                        Cat.Debug.LogIf(DConfig.I.eventMiniAnimsVerbose, string.Format("MiniAnim - {0} to {1} targets", minis[i].GetType(), data.currentTargets.Count));
                        minis[i].ssga = this;
                        minis[i].skipAnimations = skipAnimations;
                        yield return minis[i].TriggerCO(data);
                    }
                }
            }
        }
    }
    /// <summary>
    /// The copier loop repeats as long as any copier is not AlreadySet, and each pass calls
    /// CopyOtherEventLogic on every copier. A copier can therefore copy a mini that another copier
    /// filled in an earlier pass. Substitution runs only after all copying, and parameter copying
    /// runs last, with this component as the argument.
    /// </summary>
    private void ReplaceLogics()
    {
        while (true)
        {
            // Repeat until everything is fine (allows Mini2 to copy Mini1)
            var copiers = GetComponentsInChildren<MiniAnimCopier>().ToList();
            if (copiers.Count(x => !x.AlreadySet) == 0)
                break;

            for (int iCopier = 0; iCopier < copiers.Count; iCopier++)
                copiers[iCopier].CopyOtherEventLogic();
        }
        // Do substituting
        var subs = GetComponentsInChildren<MiniAnimSubstitutor>();
        for (int iSub = 0; iSub < subs.Length; iSub++)
        {
            subs[iSub].Substitute();
        }
        // Do parameter copying
        var pars = GetComponentsInChildren<CopiedPars>();
        for (int iPars = 0; iPars < pars.Length; iPars++)
        {
            pars[iPars].Apply(this);
        }
    }

    /// <summary>
    /// Each tracked list is emptied after its items are handled, so a second call does nothing for
    /// them. The restorations then run with isAtRevert false.
    /// </summary>
    public void ClearPostAnimation(SSGAData data)
    {
        // Destroying all spawned creatures AFTER the mini animations have ran
        for (int iSpawned = 0; iSpawned < data.spawnedCreaturesToDeleteAtEnd.Count; iSpawned++)
            data.spawnedCreaturesToDeleteAtEnd[iSpawned].FinalDestroy();
        data.spawnedCreaturesToDeleteAtEnd.Clear();

        for (int iFX = 0; iFX < data.spawnedFXsToDeleteAtEndOfAppearance.Count; iFX++)
        {
            SpecialFXHandler.CleanDestroyFX(data.spawnedFXsToDeleteAtEndOfAppearance[iFX]);
        }
        data.spawnedFXsToDeleteAtEndOfAppearance.Clear();
        
        for (int iSFX = 0; iSFX < data.playedSFXToStop.Count; iSFX++)
        {
            AudioClip clip = data.playedSFXToStop[iSFX];
            // Sounds are stopped by clip name on the Sfx type, not by a handle to the played
            // instance.
            Game.I.audioController.Stop(clip.name, type: SfxType.Sfx);
        }
        data.playedSFXToStop.Clear();

        for (int i = 0; i < data.targetResources.Count; i++)
        {
            VisualResource vr = data.targetResources[i];
            Game.I.itemsHandler.Resources.Free(vr);
        }
        data.targetResources.Clear();

        DayColorRestoration(false);
        SideMistsRestoration(false);
        PipsRestoration();
    }
    /// <summary>
    /// Fresh selections are appended in this order: Creature targets, the spawned creature,
    /// dwellers, workers, defenders, all workable pips or GetOtherPips, then the elder. No
    /// duplicates are removed, so a target that is also a defender appears twice.
    /// </summary>
    private void FilterSelectedCreatures(SSGAData data)
    {
        if (CurrentTiming == EventTimingType.Continuous && keepTheSameSelectionForContinuous) return;

        // With a parent selection, data.selectedCreatures becomes the shared static list itself.
        // Changes to it therefore affect every holder.
        if (useParentSelectedCreatures)
        {
            // this means we got a reference to the original events selected creatures, so to a List<Creature> here in old events
            // now with the new System they are List<Pipo> or List<Bereaved> so here too we have to do some magic
            
            data.selectedCreatures = latestSelectedCreatures;
        }
        else
        {
            data.selectedCreatures = new List<Creature>();
            if (getTheTargets)
            {
                for (int iTarget = 0; iTarget < data.currentTargets.Count; iTarget++)
                {
                    if (data.currentTargets[iTarget] is Creature cr)
                    {
                        data.selectedCreatures.Add(cr);
                    }
                }
            }
            if (ObjectUtils.NotNull(spawnedCreatureDef))
            {
                spawnedCreature = Game.I.creaturesHandler.SpawnCreature(spawnedCreatureDef, SpawnPosition.LEFT, SpawnLevel.OUTSIDE);
                spawnedCreature.SetCanPassOnUnwalkableTerrain();
                data.selectedCreatures.Add(spawnedCreature);
            }
            if (GetBuildingDwellers)
                data.selectedCreatures.AddRange((data.currentTargets[0] as BuildingDwelling).GetCreatures());

            if (GetBuildingWorkers)
                data.selectedCreatures.AddRange((data.currentTargets[0] as Building).GetWorkers());

            if (GetDefenders)
            {
                // Defenders are taken only from alive adult pips with IsDefender set.
                var novices = Game.I.pipsHandler.GetAllAliveAdultPips().LWhere(x => x.IsDefender).ConvertAll<Creature>(x => x);
                data.selectedCreatures.AddRange(novices);
            }
            // When getAllPips is false, GetOtherPips is always called with the current targets.
            if (getAllPips)
            {
                data.selectedCreatures.AddRange(Game.I.pipsHandler.GetAllWorkablePips().ConvertAll<Creature>(x => x));
            }
            else
            {
                var randomPips = GetOtherPips(data.currentTargets);
                for (int iRandomPip = 0; iRandomPip < randomPips.Count; iRandomPip++)
                {
                    var rPip = randomPips[iRandomPip];
                    data.selectedCreatures.Add(rPip);
                }
            }
            // The static list is written only on this branch, so a reusing instance never replaces
            // it.
            if (getTheElder) data.selectedCreatures.Add(Game.I.elder);
            // Finally save the data for possible animations that require to repeat the same actions on the same exact creatures on other events
            latestSelectedCreatures = data.selectedCreatures;
        }

    }
    /// <summary>
    /// Every revert list may be null and is then skipped, and null entries are skipped too. Spawned
    /// creatures call Disappear(false) rather than FinalDestroy. The method finishes in one step
    /// through yield break.
    /// </summary>
    public override IEnumerator RevertAnimation(SSGAData data)
    {
        if (data != null)
        {
            if (data.playedSFXToStopAtRevert != null)
            {
                for (int iSFX = 0; iSFX < data.playedSFXToStopAtRevert.Count; iSFX++)
                {
                    AudioClip clip = data.playedSFXToStopAtRevert[iSFX];
                    Game.I.audioController.Stop(clip.name, type: SfxType.Sfx);
                }
                data.playedSFXToStopAtRevert.Clear();
            }

            if (data.spawnedFXToDeleteAtRevert != null)
            {
                for (int iFX = 0; iFX < data.spawnedFXToDeleteAtRevert.Count; iFX++)
                {
                    GameObject go = data.spawnedFXToDeleteAtRevert[iFX];
                    if (go != null)
                        SpecialFXHandler.CleanDestroyFX(go);
                }
                data.spawnedFXToDeleteAtRevert.Clear();
            }

            if (data.spawnedCreatureToDeleteAtRevert != null)
            {
                for (int i = 0; i < data.spawnedCreatureToDeleteAtRevert.Count; i++)
                {
                    Creature cr = data.spawnedCreatureToDeleteAtRevert[i];
                    if (cr != null) cr.Disappear(false);
                }
                data.spawnedCreatureToDeleteAtRevert.Clear();

            }
        }
        DayColorRestoration(true);
        SideMistsRestoration(true);
        PipsRestoration();
        yield break;
    }

    /// <summary>
    /// Returns false as soon as any selected creature is null or dead. An empty selection returns
    /// true. LatestData must already be set.
    /// </summary>
    public bool StillHasCorrectSelections()
    {
        for (int i = 0; i < LatestData.selectedCreatures.Count; i++)
        {
            Creature cr = LatestData.selectedCreatures[i];
            if (cr == null || cr.IsDead()) return false;
        }

        return true;
    }
    /// <summary>
    /// Any mini with forever blocks restoring here at all. Otherwise, any keepUntilRevert limits
    /// restoring to reverts. For example, [keepUntilRevert] restores on revert but not on
    /// completion, and [keepUntilRevert, forever] never restores here. The restore is started as a
    /// coroutine and not awaited.
    /// </summary>
    private void DayColorRestoration(bool isAtRevert)
    {
        // if there was no mini anim trying to change the sky color then this restores the default one when the animation is completed (or reverted)
        // if there is, and it has the restore at revert flag active, either the animation has been reverted and then it gets restored now, or it 
        // has been completed without needing being reverted, so then it is restored when the event card disappears in EventCardAnimator
        ChangeDayColorMiniAnimation[] dayColorMinis = GetComponentsInChildren<ChangeDayColorMiniAnimation>();
        if (dayColorMinis.Length == 0) return;

        bool restoreOnlyOnCardComplete = false;
        bool restoreOnlyOnRevert = false;
        for (int i = 0; i < dayColorMinis.Length; i++)
        {
            ChangeDayColorMiniAnimation m = dayColorMinis[i];
            if (m.forever)
            {
                restoreOnlyOnCardComplete = true;
            }else if (m.keepUntilRevert)
            {
                restoreOnlyOnRevert = true;
            }
        }
        if (!restoreOnlyOnCardComplete)
        {
            if (isAtRevert || !restoreOnlyOnRevert)
                StartCoroutine(Game.I.dayColorHandler.RestoreDefaultColorsCO());
        }
    }
    /// <summary>
    /// Follows the same decision as DayColorRestoration, with keepForever in place of forever. The
    /// reset is called directly and not as a coroutine.
    /// </summary>
    private void SideMistsRestoration(bool isAtRevert)
    {
        // if there was no mini anim trying to change the mist then this restores the default configuration when the animation is completed (or reverted, not the case for now)
        // if there is, and it has the restore at revert flag active, either the animation has been reverted and then it gets restored now, or it
        // has been completed without needing being reverted, so then it is restored when the event card disappears in EventCardAnimator
        SideMistsMiniAnimation[] sideMistsMinis = GetComponentsInChildren<SideMistsMiniAnimation>();
        if (sideMistsMinis.Length == 0) return;

        bool restoreOnlyOnCardComplete = false;
        bool restoreOnlyOnRevert = false;
        for (int i = 0; i < sideMistsMinis.Length; i++)
        {
            SideMistsMiniAnimation m = sideMistsMinis[i];
            if (m.keepForever)
            {
                restoreOnlyOnCardComplete = true;
            }
            else if (m.keepUntilRevert)
            {
                restoreOnlyOnRevert = true;
            }
        }
        if (!restoreOnlyOnCardComplete)
        {
            if (isAtRevert || !restoreOnlyOnRevert)
                Game.I.SideMistsController.ResetGameState();
        }
    }
    /// <summary>
    /// RestoreAfterEvent runs on every pip, whether or not it was selected.
    /// </summary>
    private void PipsRestoration()
    {
        var allPips = Game.I.pipsHandler.GetAllPips();
        for (int i = 0; i < allPips.Count; i++)
        {
            allPips[i].RestoreAfterEvent();
        }
    }
}



/// <summary>
/// Adds no members. This type, and the two below, differ from the base only by type.
/// </summary>
public class StartSequencePipsAnimation : StartSequenceGeneralAnimation
{
}

public class StartSequenceTerrainAnimation : StartSequenceGeneralAnimation
{

}

public class StartSequenceVoidAnimation : StartSequenceGeneralAnimation
{
}
