/*
 * Plays a worker's on-screen work loop at its assigned building as a coroutine movement behaviour.
 * IN_PlayCO sends unbuilt buildings and non-Use work to WorkAtWIPOffsets. Otherwise it picks a
 * routine from the definition's work positioning, seating the worker on the input creature first
 * if the building has a machine. Each routine mostly loops while Phase is Continue, walking to
 * offsets or terrain, playing work animations and showing carried resources. Outside callers move
 * the shared Phase forward through TriggerFirstAction, TriggerContinue and SwitchAndWaitForEnd,
 * then wait for the routine to catch up. waitInterrupt makes the loops skip their walking and
 * working steps and just yield frames.
 */
#nullable disable
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class WorkAtBuildingMovement : MovementBehaviour
{
    /// <summary>
    /// Progress shared between the running routine and the trigger coroutines. All checks compare
    /// enum order, so the order of WorkAtBuildingPhase values matters; SetPhase refuses to move it
    /// backward.
    /// </summary>
    public WorkAtBuildingPhase Phase;

    /// <summary>
    /// Voice set handed to StartSpeaking when WorkABitCO rolls a random work chatter.
    /// </summary>
    private static readonly SpeakBalloonType[] workABitWorkVoices = new[]
    {
        SpeakBalloonType.sing,
        SpeakBalloonType.babble,
        SpeakBalloonType.happy,
        SpeakBalloonType.yes
    };

    /// <summary>
    /// Animation set handed to SetAnimationAmong for each work segment when the building defines no
    /// override animations.
    /// </summary>
    private static readonly AnimChoice[] workABitWorkAnims = new[]
    {
        AnimChoice.Work,
        AnimChoice.Idle,
        AnimChoice.Think,
        AnimChoice.Work_FrontWave
    };


    /// <summary>
    /// Neither talking nor movement requests may interrupt this behaviour; the worker walks between
    /// work spots.
    /// </summary>
    public override void LoadDefaults()
    {
        canInterruptTalk = false;
        canInterruptMove = false;
        animChoice = AnimChoice.Work;
        speedChoice = PipSpeedChoice.Walk;
    }

    /// <summary>
    /// Undoes what the routines may have left on the worker: speech, carried resource icons and
    /// being hidden inside the building.
    /// </summary>
    protected override void Cleanup(MovementBehaviourContext _context)
    {
        _context.creature.StopSpeaking();
        _context.creature.ClearTransportedResources();
        _context.creature.ExitBuilding();
    }

    /// <summary>
    /// Equal phases are accepted, so repeating the current phase is a no-op; a lower one is logged
    /// and ignored.
    /// </summary>
    public void SetPhase(WorkAtBuildingPhase phase)
    {
        if (phase < Phase)
        {
            Debug.LogError(
                $"CANNOT SET A LOWER PHASE OR IT BREAKS! trying to set {phase} while we are at {Phase}",
                gameObject);
            return;
        }

        Phase = phase;
    }

    protected override IEnumerator IN_PlayCO(MovementBehaviourContext _context)
    {
        // Clears any interrupt left from an earlier run so the loops animate normally from the
        // start.
        waitInterrupt = false;
        SetPhase(WorkAtBuildingPhase.Start);

        // Brings the worker out in case an earlier behaviour left it inside a building.
        _context.creature.ExitBuilding();

        _context.creature.TestSpeakShortRandom();
        // Assumes the creature is a Worker; every routine below depends on WorkingBuilding.
        var pip = _context.creature as Worker;
        var workingBuilding = pip.WorkingBuilding;
        var def = workingBuilding.definition;

        // Unbuilt buildings, or any work action other than Use, only get the generic
        // construction-site loop.
        if (!workingBuilding.IsBuilt || pip.workAction != WorkAction.Use)
        {
            yield return WorkAtWIPOffsets(_context);
        }
        else
        {
            if (workingBuilding.HasMachine())
            {
                // A machine building seats the worker as driver on its input creature before the
                // positioning routine runs.
                var creature = workingBuilding.InputCreature;
                pip.SetDriving(creature);
                pip.SetRidingOn(creature, -1, Creature.RidingType.Sitting);
            }

            switch (def.workPositioning)
            {
                case BuildingDefinition.WorkPositioning.AtTerrain:
                    yield return WorkAtTerrainCO(_context);
                    break;
                case BuildingDefinition.WorkPositioning.Hunting:
                    yield return WorkHuntingCO(_context);
                    break;
                case BuildingDefinition.WorkPositioning.InOutFlow:
                    yield return WorkInOutFlowCO(_context);
                    break;
                case BuildingDefinition.WorkPositioning.Inside:
                    yield return WorkInsideCO(_context);
                    break;
                case BuildingDefinition.WorkPositioning.Herding:
                    yield return WorkHerdingCO(_context);
                    break;
                default:
                    // A positioning value without a routine throws rather than leaving the worker
                    // idle.
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Completed releases SwitchAndWaitForEnd; the behaviour then stays put until it is
        // replaced.
        SetPhase(WorkAtBuildingPhase.Completed);
        yield return In_WaitForeverCO();
    }

    /// <summary>
    /// Sets waitInterrupt so loops stop animating, then waits until the routine reaches Continue.
    /// In the hunting routine this happens after the strike; in other routines Phase is already
    /// Continue, so SetPhase logs and the wait ends at once.
    /// </summary>
    public IEnumerator TriggerFirstAction()
    {
        SetPhase(WorkAtBuildingPhase.FirstAction);
        waitInterrupt = true;
        while (Phase < WorkAtBuildingPhase.Continue)
        {
            // A destroyed Unity object compares equal to null, so this stops the wait instead of
            // polling a dead component.
            if (this == null)
            {
                Debug.LogError("This WorkAtBuildingMovement was actually destroyed and a new one is around. Skip.");
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// waitInterrupt is only set under fast-pass animations. SetPhase either sets Continue or finds
    /// Phase already past it, so the wait loop normally exits without yielding.
    /// </summary>
    public IEnumerator TriggerContinue()
    {
        SetPhase(WorkAtBuildingPhase.Continue);
        if (TConfig.I.FastPassTurn_Animations)
            waitInterrupt = true;
        while (Phase < WorkAtBuildingPhase.Continue)
        {
            if (this == null)
            {
                Debug.LogError("This WorkAtBuildingMovement was actually destroyed and a new one is around. Skip.");
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// End makes every Continue loop exit; the wait lasts until the routine or IN_PlayCO sets
    /// Completed.
    /// </summary>
    public IEnumerator SwitchAndWaitForEnd()
    {
        SetPhase(WorkAtBuildingPhase.End);
        if (TConfig.I.FastPassTurn_Animations)
            waitInterrupt = true;
        while (Phase < WorkAtBuildingPhase.Completed)
        {
            if (this == null)
            {
                Debug.LogError("This WorkAtBuildingMovement was actually destroyed and a new one is around. Skip.");
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Each pass walks from the building to the edge of a nearby terrain, works three seconds, then
    /// carries the output resource back.
    /// </summary>
    private IEnumerator WorkAtTerrainCO(MovementBehaviourContext _context)
    {
        var pip = _context.creature as Worker;
        var workingBuilding = pip.WorkingBuilding;
        pip.SetAnimation(AnimChoice.Walk);
        // The terrain is chosen once; a null result still lets the loop work in place.
        var closebyTerrain = GetClosebyTerrain(workingBuilding);
        SetPhase(WorkAtBuildingPhase.Continue);
        while (Phase == WorkAtBuildingPhase.Continue)
        {
            if (closebyTerrain != null)
            {
                yield return IN_TravelToTerrainEdgeCO(_context, workingBuilding.transform.position, closebyTerrain);
            }
            else
            {
                Debug.LogError("Cannot find terrain for work! Stop moving instead!");
            }

            // Each step is skipped once interrupted, so only the frame yield below remains and the
            // loop cannot spin within one frame.
            if (!waitInterrupt)
                yield return WorkABitCO(pip, 3f);
            if (!waitInterrupt)
                yield return HoldResourceCO(pip, OutResType(workingBuilding));

            if (!waitInterrupt)
                yield return GetToBuildingWithResourceCO(_context, pip, workingBuilding, OutResType(workingBuilding));

            if (waitInterrupt)
                yield return null;
        }

        // After End, unless animations are fast-passed, the worker makes one last carry trip with
        // the output.
        if (!TConfig.I.FastPassTurn_Animations)
            yield return HoldResourceCO(pip, OutResType(workingBuilding));

        if (!TConfig.I.FastPassTurn_Animations)
            yield return GetToBuildingWithResourceCO(_context, pip, workingBuilding, OutResType(workingBuilding));

        SetPhase(WorkAtBuildingPhase.Completed);
    }

    /// <summary>
    /// Read again on every call rather than cached, so each check sees whatever creature the
    /// building holds at that moment.
    /// </summary>
    private Creature getHuntedCreature(MovementBehaviourContext _context)
    {
        return (_context.creature as Worker).WorkingBuilding.InputCreature;
    }

    private IEnumerator WorkHuntingCO(MovementBehaviourContext _context)
    {
        var pip = _context.creature as Worker;
        var workingBuilding = pip.WorkingBuilding;
        pip.SetAnimation(AnimChoice.Walk);
        // A Pipo as prey is treated as an error: the routine logs the UID duplicates and building,
        // then stops.
        if (getHuntedCreature(_context) is Pipo)
        {
            Cat.Debug.LogError(
                $"PIP {getHuntedCreature(_context).name} (UID {getHuntedCreature(_context).UID} being hunted! Wrong!",
                getHuntedCreature(_context));

            var samecreatures = Game.I.creaturesHandler.GetAllCreatures()
                .LWhere(x => x.UID == getHuntedCreature(_context).UID);
            Cat.Debug.LogError($"Creatures with same UID: {samecreatures.ToJoinedString()}");
            Cat.Debug.LogError(
                $"Happening at working building {pip.WorkingBuilding.name} by pip {pip.name}",
                pip.WorkingBuilding.gameObject);

            yield break;
        }

        if (getHuntedCreature(_context) == null)
        {
            Cat.Debug.LogError(
                $"STEP 1: No creature being hunted by {_context.creature.name}! Wrong!", gameObject);
            SetPhase(WorkAtBuildingPhase.Completed);
            yield break;
        }

        // The worker goes to the edge of the prey's home terrain and sits there.
        if (workingBuilding != null)
            if (workingBuilding.definition.IsHuntingBuilding)
            {
                var tr = getHuntedCreature(_context).CurrentHomeTerrain;
                if (tr != null)
                {
                    yield return IN_TravelToTerrainEdgeCO(_context, workingBuilding.transform.position, tr);
                    pip.SetAnimation(AnimChoice.Sit);
                }
            }

        if (getHuntedCreature(_context) == null)
        {
            Cat.Debug.LogError(
                $"STEP 2: No creature being hunted by {_context.creature.name}! Wrong!", gameObject);
            SetPhase(WorkAtBuildingPhase.Completed);
            yield break;
        }

        // Dead prey skips straight to Continue, so no strike is played below.
        if (getHuntedCreature(_context) != null)
        {
            if (getHuntedCreature(_context).IsDead())
            {
                SetPhase(WorkAtBuildingPhase.Continue);
            }
        }

        // Waits here until TriggerFirstAction (or a later phase) arrives.
        while (Phase == WorkAtBuildingPhase.Start)
            yield return null;

        // Approaches to within 10 pixels of the prey's transform.
        yield return In_TravelTowardsTransformCO(_context, getHuntedCreature(_context).transform,
            ViewGrid.PixelToWorld(10));

        if (Phase == WorkAtBuildingPhase.FirstAction)
        {
            // The kill happens inside the hit animation callback, so the prey dies when the blow
            // lands.
            yield return AnimUtils.Hit(pip, getHuntedCreature(_context),
                delegate
                {
                    getHuntedCreature(_context).Kill(true, NotificationType.NONE, true, true, DeathType.Death);
                });
        }

        // Setting Continue releases TriggerFirstAction; the worker then works in one-second bits
        // until End.
        SetPhase(WorkAtBuildingPhase.Continue);
        while (Phase == WorkAtBuildingPhase.Continue) yield return WorkABitCO(pip, 1f);
        if (getHuntedCreature(_context) == null)
        {
            Cat.Debug.LogError(
                $"STEP 3: No creature being hunted by {_context.creature.name}! Wrong!", gameObject);
            SetPhase(WorkAtBuildingPhase.Completed);
            workingBuilding.ClearInputCreature();
            yield break;
        }

        // Kept before clearing the building's reference, since getHuntedCreature would return the
        // cleared value afterwards.
        var huntedCreature = getHuntedCreature(_context);
        workingBuilding.ClearInputCreature();

        huntedCreature.FinalDestroy();

        // Shows the output resource, then carries it back into the building.
        yield return HoldResourceCO(pip, OutResType(workingBuilding));
        yield return GetToBuildingWithResourceCO(_context, pip, workingBuilding, OutResType(workingBuilding));

        SetPhase(WorkAtBuildingPhase.Completed);
    }

    /// <summary>
    /// Construction loop: walks between random global WIP offsets at double animation speed,
    /// working half a second at each.
    /// </summary>
    private IEnumerator WorkAtWIPOffsets(MovementBehaviourContext _context)
    {
        var pip = _context.creature as Worker;
        var workOffsets = GConfig.I.wipWorkOffsets;
        var workingBuilding = pip.WorkingBuilding;
        Vector2 latestWorkOffset = Vector2.zero;
        SetPhase(WorkAtBuildingPhase.Continue);
        while (Phase == WorkAtBuildingPhase.Continue)
        {
            // Ends the loop if the building object is gone.
            if (ObjectUtils.IsNull(workingBuilding)) break;
            var workOffset = workOffsets.ChooseOne();
            // With several offsets the same one is never picked twice in a row. For example, with
            // offsets A, B, C and A last, a repeat pick of A is redrawn until B or C comes up.
            if (workOffsets.Length > 1)
                while (latestWorkOffset == workOffset)
                    workOffset = workOffsets.ChooseOne();
            latestWorkOffset = workOffset;
            yield return GoTowardsPointCO(_context, pip, workingBuilding.ApplyWorkOffset(workOffset), 2f);
            yield return WorkABitCO(pip, 0.5f);
        }

        SetPhase(WorkAtBuildingPhase.Completed);
    }

    /// <summary>
    /// Per pass the worker goes to offset 0, optionally brings the first input resource to offset
    /// 1, then works facing the building. isProducing is read once, so a building finished mid-loop
    /// keeps the non-producing path.
    /// </summary>
    private IEnumerator WorkInOutFlowCO(MovementBehaviourContext _context)
    {
        var worker = _context.creature as Worker;
        var workingBuilding = worker.WorkingBuilding;
        var workingBuildingDef = workingBuilding.definition;
        var isProducing = workingBuilding.IsBuilt;
        SetPhase(WorkAtBuildingPhase.Continue);
        while (Phase == WorkAtBuildingPhase.Continue)
        {
            if (!waitInterrupt)
                yield return GoTowardsPointCO(_context, worker, workingBuilding.GetWorkOffsetPos(0));
            if (!waitInterrupt)
                if (isProducing && workingBuilding.RequiresInputResources())
                    yield return GoToWithResourceCO_GoTowardsPoint1(_context, worker,
                        workingBuilding.GetInputResource(0).type);
            worker.LookTowards(workingBuilding.transform.position);
            // Buildings that work hidden inside take the worker in during the work animation.
            if (workingBuildingDef.worksHiddenInside) worker.EnterBuilding(workingBuilding);
            if (!waitInterrupt)
                yield return WorkABitCO(worker);
            if (waitInterrupt)
                yield return null;
        }

        // Unless fast-passed, the exit shows the output for two seconds, leaves the building and
        // carries the output to offset 2.
        if (!TConfig.I.FastPassTurn_Animations)
            yield return HoldResourceCO(worker, OutResType(workingBuilding), 2);
        if (workingBuildingDef.worksHiddenInside) worker.ExitBuilding();
        if (isProducing && workingBuilding.HasOutputResources() && !TConfig.I.FastPassTurn_Animations)
            yield return GoToWithResourceCO_GoTowardsPoint2(_context, worker,
                workingBuilding.GetOutputResourceType());
    }

    /// <summary>
    /// Works at the worker's own building offsets. With a single offset the worker walks there only
    /// on the first pass and then stays; with more it moves to a different one each pass.
    /// </summary>
    private IEnumerator WorkInsideCO(MovementBehaviourContext _context)
    {
        var worker = _context.creature as Worker;
        var workingBuilding = worker.WorkingBuilding;
        var workOffsets = workingBuilding.GetWorkOffsets(worker);
        Vector2 latestWorkOffset = Vector2.zero;
        var reachedOnce = false;
        SetPhase(WorkAtBuildingPhase.Continue);
        while (Phase == WorkAtBuildingPhase.Continue)
        {
            var workOffset = workOffsets.ChooseOne();
            if (workOffsets.Length > 1)
                while (latestWorkOffset == workOffset)
                    workOffset = workOffsets.ChooseOne();
            latestWorkOffset = workOffset;
            if (!waitInterrupt)
                if (!reachedOnce || workOffsets.Length > 1)
                    yield return GoTowardsPointCO(_context, worker,
                        workingBuilding.ApplyWorkOffset(workOffset));

            worker.LookTowards(workingBuilding.transform.position);
            if (!waitInterrupt)
                yield return WorkABitCO(worker);
            reachedOnce = true;
            if (waitInterrupt)
                yield return null;
        }
    }

    /// <summary>
    /// Herding needs at least two offsets to move between; with fewer, this logs an error and works
    /// in place in a loop that never checks Phase.
    /// </summary>
    private IEnumerator WorkHerdingCO(MovementBehaviourContext _context)
    {
        var worker = _context.creature as Worker;
        var workingBuilding = worker.WorkingBuilding;
        var workOffsets = workingBuilding.GetWorkOffsets(worker);
        if (workOffsets.Length <= 1)
        {
            Debug.LogError($"Work offsets for building {workingBuilding.name} must be 2 or more!");
            while (true)
            {
                if (!waitInterrupt)
                    yield return WorkABitCO(worker);
                if (waitInterrupt)
                    yield return null;
            }
        }

        Vector2 prevWorkOffset = Vector2.zero;
        var workOffset = prevWorkOffset;
        SetPhase(WorkAtBuildingPhase.Continue);

        // Offsets equal to offset 0 are nudged one unit in y so the do-while below can find a
        // different one. For example, two offsets both at (2,0) become (2,0) and (2,1).
        if (workOffsets.Length >= 2)
            if (workOffsets[1] == workOffsets[0])
                workOffsets[1].y++;

        if (workOffsets.Length >= 3)
            if (workOffsets[2] == workOffsets[0])
                workOffsets[2].y--;


        while (Phase == WorkAtBuildingPhase.Continue)
        {
            // The new offset must differ from the previous one; the previous starts at zero, so a
            // zero offset cannot be chosen first.
            do
            {
                workOffset = workOffsets.ChooseOne();
            } while (workOffset == prevWorkOffset);

            prevWorkOffset = workOffset;


            // Half the time, the first input resource is shown for a second, then dropped before
            // walking.
            if (workingBuilding.RequiresInputResources() && CRandom.I.RollCosmetic(0.5f))
            {
                var inResType = InResType(workingBuilding);
                yield return HoldResourceCO(worker, inResType);
                worker.ClearTransportedResources();
            }

            if (!waitInterrupt)
                yield return GoTowardsPointCO(_context, worker, workingBuilding.ApplyWorkOffset(workOffset));

            worker.LookTowards(workingBuilding.transform.position);
            if (!waitInterrupt)
                yield return WorkABitCO(worker);
            if (waitInterrupt)
                yield return null;
        }
    }

    /// <summary>
    /// Shows the resource (or plain walking when it is null), then holds the pose for period
    /// seconds.
    /// </summary>
    private IEnumerator HoldResourceCO(Worker worker, ResourceType resType, float period = 1)
    {
        HoldResource(worker, resType);
        yield return new WaitForSeconds(period);
    }

    /// <summary>
    /// Null means no input, which HoldResource turns into a plain walk.
    /// </summary>
    private ResourceType InResType(Building building)
    {
        if (building.RequiresInputResources())
            return building.GetInputResource(0).type;
        return null;
    }

    /// <summary>
    /// Null means no output; callers pass this straight to HoldResource.
    /// </summary>
    private ResourceType OutResType(Building building)
    {
        if (building.HasOutputResources())
            return building.GetOutputResourceType();
        return null;
    }

    /// <summary>
    /// animSpeed scales the walk animation; WorkAtWIPOffsets passes 2.
    /// </summary>
    private IEnumerator GoTowardsPointCO(MovementBehaviourContext _context, Worker pip, Vector3 worldPos,
        float animSpeed = 1f)
    {
        pip.SetAnimation(AnimChoice.Walk);
        pip.ChangeAnimSpeed(animSpeed);
        yield return IN_FinalGoTowardsPointCO(_context, worldPos);
    }

    /// <summary>
    /// Chatter starts only when the global work-voice cooldown has run out and a 20% roll succeeds.
    /// </summary>
    private IEnumerator WorkABitCO(Worker pip, float duration = 1.5f)
    {
        if (Game.I.audioController.WorkVoiceCooldown <= 0f && CRandom.I.RollCosmetic(0.2f))
            pip.StartSpeaking(workABitWorkVoices);

        var overridenWorkWorkAnim = false;
        // Only checks whether the override list has any element.
        foreach (var anim in pip.WorkingBuilding.definition.overridenWorkAnims)
        {
            overridenWorkWorkAnim = true;
            break;
        }

        if (overridenWorkWorkAnim)
        {
            // With overrides, one random override animation plays for the whole duration.
            pip.SetAnimation(pip.WorkingBuilding.definition.overridenWorkAnims.ChooseOne());
            yield return In_WaitCO(duration);
        }
        else
        {
            // Otherwise the duration is split into floor(duration) equal segments, at least one,
            // each with a random work animation. For example, 3 gives three one-second segments,
            // 1.5 one segment of 1.5, and 0.5 one segment of 0.5.
            var nInstances = Mathf.Max(1, Mathf.FloorToInt(duration));
            var perDuration = duration / nInstances;
            for (var i = 0; i < nInstances; i++)
            {
                pip.SetAnimationAmong(workABitWorkAnims);
                yield return In_WaitCO(perDuration);
            }
        }


        pip.StopSpeaking();
    }

    /// <summary>
    /// Walks to the building carrying the resource icon, then drops it; with waitThere the worker
    /// waits at the building first.
    /// </summary>
    private IEnumerator GetToBuildingWithResourceCO(MovementBehaviourContext _context, Worker pip, Building building,
        ResourceType resType, bool waitThere = false)
    {
        HoldResource(pip, resType);
        yield return IN_GoTowardsBuilding(_context, building, 0, false);
        if (waitThere)
            yield return In_WaitForeverCO();
        pip.ClearTransportedResources();
    }

    /// <summary>
    /// Stops speech first. A null resource means plain walking and nothing is added to the carried
    /// list.
    /// </summary>
    private void HoldResource(Worker worker, ResourceType resType)
    {
        worker.StopSpeaking();
        if (resType != null)
        {
            worker.SetAnimation(AnimChoice.Transport);
            worker.AddTransportedResource(resType);
        }
        else
        {
            worker.SetAnimation(AnimChoice.Walk);
        }
    }

    /// <summary>
    /// Same carry as GoToWithResourceCO_GoTowardsPoint1 but to work offset 2, the output spot in
    /// WorkInOutFlowCO.
    /// </summary>
    private IEnumerator GoToWithResourceCO_GoTowardsPoint2(MovementBehaviourContext _context, Worker worker,
        ResourceType resType, bool waitThere = false)
    {
        HoldResource(worker, resType);
        yield return GoTowardsPointCO(_context, worker, worker.WorkingBuilding.GetWorkOffsetPos(2));
        if (waitThere)
            yield return In_WaitForeverCO();
        worker.ClearTransportedResources();
    }

    /// <summary>
    /// Carries the resource to work offset 1, the input spot in WorkInOutFlowCO, and drops it on
    /// arrival.
    /// </summary>
    private IEnumerator GoToWithResourceCO_GoTowardsPoint1(MovementBehaviourContext _context, Worker worker,
        ResourceType resType, bool waitThere = false)
    {
        HoldResource(worker, resType);
        yield return GoTowardsPointCO(_context, worker, worker.WorkingBuilding.GetWorkOffsetPos(1));
        if (waitThere)
            yield return In_WaitForeverCO();
        worker.ClearTransportedResources();
    }

    /// <summary>
    /// A terrain selected on the building wins. Otherwise it searches neighbours on the building's
    /// affinity grid, returning null when nothing matches.
    /// </summary>
    private ITerrainSelectable GetClosebyTerrain(Building building)
    {
        if (building.selectedWorkTerrain != null) return building.selectedWorkTerrain;

        var gridType = building.GetAffinityTerrainTrait().conditionGridType;
        var relevantTerrains = Game.I.mapController.GetNeighboursForTraits(building.Terrain, gridType);
        ITerrainSelectable selectedTerrain = null;
        // First looks for a neighbour holding a non-task building whose outputs include the
        // required resource type.
        if (building.definition.worksOnBuildingProducing != null)
        {
            var inputResType = building.definition.worksOnBuildingProducing;
            selectedTerrain = relevantTerrains.FirstOrDefault(t =>
            {
                var mapTerrain = t as MapTerrain;
                if (!mapTerrain.HasNonTaskBuilding())
                    return false;

                foreach (var resource in mapTerrain.Building.outputResources)
                    if (resource.type == inputResType)
                        return true;

                return false;
            });
        }

        // A worksOnTerrain or worksOnTerrainWithTrait search runs afterwards and replaces the
        // result above, even with null.
        if (building.definition.worksOnTerrain != null)
            selectedTerrain = relevantTerrains.FirstOrDefault(t =>
                t.HasDefinition(building.definition.worksOnTerrain));
        else if (building.definition.worksOnTerrainWithTrait != null)
            selectedTerrain =
                relevantTerrains.FirstOrDefault(t =>
                    t.HasTrait(building.definition.worksOnTerrainWithTrait));
        return selectedTerrain;
    }
}
