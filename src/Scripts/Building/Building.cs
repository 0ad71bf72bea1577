/*
 * Tracks a building's seasonal capacity, the resources it reserves for spending and gaining, the
 * creature it occupies as input, its work animation and its choice of production exchange.
 * Reservations are kept in SpendingResLists and GainingResLists with at most one entry per
 * WorkAction, and each change to them ends with a refresh of the resource pool GUI. When
 * GConfig.I.spendOnCommit is off, the reserve and unreserve helpers skip the lists and run the
 * caller's callback instead. DeactivateAndRestoreInputResources undoes SpendInputResources and
 * CheckReservingProduction. The production exchange methods step currentExchangeId until
 * IsProductionExchangeOK accepts one, then rebuild the input and output resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Building : GameWorldElement, IGameplayElement, ISSTarget
{
    /// <summary>
    /// Reports whether any static or dynamic AffinitySeason or Refills trait exists, and how its
    /// selector matches now. The flags are only ever set to true, so two traits that disagree (one
    /// matching, one not) leave both isInCorrectSeason and isInWrongSeason true.
    /// </summary>
    public void CheckSeasonalState(out bool isSeasonal, out bool isInCorrectSeason, out bool isInWrongSeason)
    {
        isSeasonal = false;
        isInCorrectSeason = false;
        isInWrongSeason = false;

        for (int i = 0; i < definition.AllTraits.r.Count; i++)
        {
            ParameterizedTrait p = definition.AllTraits.r[i];

            if (p.trait is AffinitySeason_BuildingTrait trt)
            {
                if (trt.Selector.MatchesCondition())
                {
                    isInCorrectSeason = true;
                    isSeasonal = true;
                }
                else
                {
                    isInWrongSeason = true;
                    isSeasonal = true;
                }
            }
            else if (p.trait is Refills_BuildingTrait trt2)
            {
                if (trt2.Selector.MatchesCondition())
                {
                    isInCorrectSeason = true;
                    isSeasonal = true;
                }
                else
                {
                    isInWrongSeason = true;
                    isSeasonal = true;
                }
            }
        }

        // Dynamic traits get the same test as the definition's traits, so a trait added at runtime
        // can make a building seasonal.
        for (int i = 0; i < DynamicTraits.Pairs.Count; i++)
        {
            DynamicTraits.TraitPair p = DynamicTraits.Pairs[i];

            if (p.ptr.trait is AffinitySeason_BuildingTrait trt)
            {
                if (trt.Selector.MatchesCondition())
                {
                    isInCorrectSeason = true;
                    isSeasonal = true;
                }
                else
                {
                    isInWrongSeason = true;
                    isSeasonal = true;
                }
            }
            else if (p.ptr.trait is Refills_BuildingTrait trt2)
            {
                if (trt2.Selector.MatchesCondition())
                {
                    isInCorrectSeason = true;
                    isSeasonal = true;
                }
                else
                {
                    isInWrongSeason = true;
                    isSeasonal = true;
                }
            }
        }
    }

    /// <summary>
    /// Being in the correct season wins over being in the wrong one: with one matching and one
    /// non-matching trait the cap is refilled, not depleted. A seasonal building in the wrong
    /// season is depleted on every call, not only the first.
    /// </summary>
    public void CheckCapRefilling(bool firstTime = false)
    {
        CheckSeasonalState(out bool isSeasonal, out bool isInCorrectSeason, out bool isInWrongSeason);

        if (isSeasonal)
        {
            if (isInCorrectSeason)
            {
                RefillCapCompletely(firstTime);
            }
            else if (isInWrongSeason && firstTime)
            {
                DepleteCapCompletely();
            }
            else if (isInWrongSeason)
            {
                DepleteCapCompletely();
            }

        }
        else
        {
            // A building with no seasonal trait has its cap filled only on the first call; later
            // calls leave it alone.
            if (firstTime)
            {
                RefillCapCompletely(true);
            }
        }
    }

    /// <summary>
    /// With completely set, v is replaced by the whole cap, so the cap always reaches zero.
    /// Otherwise a cap of 3 depleted by 5 goes to -2 and is clamped to 0. Reaching zero can ruin or
    /// clear the building, as the definition flags allow, and both can run.
    /// </summary>
    private void DepleteCap(int v, bool completely = false)
    {
        if (completely) v = saveData.Cap;
        saveData.Cap -= v;
        // The clamp keeps the cap from going negative on this path, which HasDepletedCap relies on
        // through its == 0 test.
        if (saveData.Cap <= 0)
        {
            saveData.Cap = 0;
            if (definition.AutoRuinsOnDepletion)
            {
                terrain.RuinBuilding();
            }
            if (definition.AutoDestroysOnDepletion)
            {
                terrain.ClearBuilding(false, false);
            }
        }
    }

    /// <summary>
    /// True only when the cap is exactly zero.
    /// </summary>
    public bool HasDepletedCap { get { return saveData.Cap == 0; } }

    /// <summary>
    /// Undoes ReserveSpending for one action. Only the first entry with that action is used, and a
    /// missing entry just logs a warning. Each resource goes back through UnreserveOrAdd, and the
    /// GUI is refreshed afterwards.
    /// </summary>
    public void UnreserveSpending(WorkAction action)
    {
        bool found = false;
        WorkResList resList = default;
        for (int i = 0; i < SpendingResLists.Count; i++)
        {
            WorkResList workResList = SpendingResLists[i];
            if (workResList.WorkAction == action)
            {
                resList = workResList;
                found = true;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarning($"Trying to unreserve for action {action} but we do not have it in the spending res list");
            return;
        }

        List<Resource> list = resList.Resources;

        // The entry leaves the list before its resources are given back.
        // RegisterPendingModifications receives the removed entry and the GUI's pending types.
        SpendingResLists.Remove(resList);
        RegisterPendingModifications(resList, Game.I.resourcesPoolGui.PendingTypes);

        for (int i = 0; i < list.Count; i++)
        {
            Resource r = list[i];
            Game.I.resourcesHandler.UnreserveOrAdd(r);
        }

        Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this);
    }

    /// <summary>
    /// Undoes ReserveGaining for one action. The resources that ReserveGaining added to the pool
    /// are removed again, so a gain that never came true is taken back out.
    /// </summary>
    public void UnreserveGaining(WorkAction action)
    {
        bool found = false;
        WorkResList resList = default;
        for (int i = 0; i < GainingResLists.Count; i++)
        {
            WorkResList workResList = GainingResLists[i];
            if (workResList.WorkAction == action)
            {
                resList = workResList;
                found = true;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarning($"Trying to unreserve for action {action} but we do not have it in the gaining res list");
            return;
        }

        List<Resource> list = resList.Resources;

        GainingResLists.Remove(resList);
        RegisterPendingModifications(resList, Game.I.resourcesPoolGui.PendingTypes);
        for (int i = 0; i < list.Count; i++)
        {
            Resource r = list[i];
            // Remove is the reverse of the Add in ReserveGaining.
            Game.I.resourcesHandler.Remove(r);
        }

        Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this);
    }

    /// <summary>
    /// The undo partner of ReserveOrSpendForAction. With spend-on-commit the reservation is
    /// released; otherwise the callback restores whatever was spent straight away.
    /// </summary>
    public void UnreserveOrRestoreForAction(WorkAction workAction, Action action)
    {
        if (GConfig.I.spendOnCommit)
        {
            UnreserveSpending(workAction);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Adds one reservation entry per action. A second call for the same action is ignored with no
    /// log. The entry stores the caller's list object itself, which UnreserveSpending later reads
    /// back.
    /// </summary>
    public void ReserveSpending(WorkAction action, List<Resource> resources)
    {
        bool found = false;

        for (int i = 0; i < SpendingResLists.Count; i++)
        {
            if (SpendingResLists[i].WorkAction == action)
            {
                found = true;
                break;
            }
        }

        if (found) return;

        SpendingResLists.Add(new WorkResList()
        {
            Resources = resources,
            WorkAction = action
        });

        for (int i = 0; i < resources.Count; i++)
        {
            Resource r = resources[i];
            // A failed reservation is logged, but the entry stays in the list and the loop goes on
            // with the rest.
            if (!Game.I.resourcesHandler.Reserve(r))
            {
                Cat.Debug.LogError($"ERROR: could not reserve resource {r} in {name} but we should have!", gameObject);
            }
        }

        Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this);
    }

    /// <summary>
    /// Adds the expected output to the pool ahead of time, under its action, so the pool already
    /// shows it. Nothing is reserved while the output for this action is paused. A duplicate action
    /// is logged and skipped.
    /// </summary>
    public void ReserveGaining(WorkAction action, List<Resource> resources)
    {
        if (BuildingsHandler.IsOutputPaused(this, action)) return;

        bool found = false;
        for (int i = 0; i < GainingResLists.Count; i++)
        {
            if (GainingResLists[i].WorkAction == action)
            {
                found = true;
                break;
            }
        }

        if (found)
        {
            Debug.LogError($"Trying to reserve gain for action already added: {action.ToString()}. Skipping.");
            return;
        }

        GainingResLists.Add(new WorkResList()
        {
            Resources = resources,
            WorkAction = action,
        });

        for (int i = 0; i < resources.Count; i++)
        {
            Resource r = resources[i];
            // The gain is added to the pool now; UnreserveGaining removes it if production does
            // not go ahead.
            Game.I.resourcesHandler.Add(r);
        }

        Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this);
    }

    /// <summary>
    /// The _action argument keys the reservation; the Action callback is the immediate spend used
    /// when spend-on-commit is off.
    /// </summary>
    public void ReserveOrSpendForAction(WorkAction _action, List<Resource> resources, Action action)
    {
        if (GConfig.I.spendOnCommit)
        {
            ReserveSpending(_action, resources);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Takes the building's inputs for a Use action and uses the same two guards as
    /// RestoreInputResources, so the two stay paired. Spending is either reserved or done at once
    /// through feedback, one call per input index.
    /// </summary>
    private void SpendInputResources()
    {
        if (!ShouldConsumeInputResources()) return;
        if (!RequiresInputResources()) return;

        Resource[] inResources = inputResources;
        ReserveOrSpendForAction(WorkAction.Use, inResources.ToList(), () =>
        {
            for (int i = 0; i < inResources.Length; i++)
            {
                feedback.SpendResource(i, inResources[i], true);
            }
        });

        // Runs after the reserve or spend call, whichever path was taken. Each input is set to its
        // maximum, informational inputs skip the creature handling, and creature or machine inputs
        // occupy a creature.
        for (int i = 0; i < inResources.Length; i++)
        {
            Resource q = inResources[i];
            q.SetToMaximum();
            if (q.type.IsInformational) continue;

            if (q.IsCreature())
            {
                // Hunting buildings look only for creatures in range of their depleting terrain
                // trait; see CanOccupyCreature.
                InputCreature = OccupyCreature(q.GetRelatedCreatureDefinition(), definition.IsHuntingBuilding);
            }

            // A machine input takes the first free creature of the related definition and has the
            // building's first worker drag it here as a coroutine.
            if (q.IsMachine())
            {
                CreatureDefinition cDef = q.GetRelatedCreatureDefinition();
                Worker dragger = workerPips.First();
                Creature foundCreature = Game.I.creaturesHandler.GetCreaturesOfDefinition(cDef).FirstOrDefault(x => x.Free);
                foundCreature.SetOccupied(WorkAction.Use);
                InputCreature = foundCreature;
                StartCoroutine(DragCreatureHere(dragger, foundCreature, WorkAction.Use));
            }
        }
    }

    /// <summary>
    /// Runs only when the first input is a terrain trait. It takes the first neighbour cell, by the
    /// affinity trait's grid type, that carries that trait. selectedWorkTerrain becomes null when
    /// none matches or the match is not a MapTerrain.
    /// </summary>
    private void RetrieveWorkTerrain()
    {
        if (!inputResources.HasElements() || !inputResources[0].IsTerrainTrait()) return;

        Resource res = inputResources[0];
        AffinityTerrain_BuildingTrait conditionTrait = GetAffinityTerrainTrait();

        var n = Game.I.mapController.GetNeighboursForTraits(Terrain, conditionTrait.conditionGridType);

        var n2 = n.FirstOrDefault(x => x.HasTrait(res.type.TraitDef as TerrainTrait));

        selectedWorkTerrain = n2 as MapTerrain;
    }

    /// <summary>
    /// Builds one movement course for the dragger. It walks to the dragged creature, idles 0.5,
    /// starts dragging, carries it to the first wait-front position, then stops dragging. The
    /// coroutine ends only when the dragger has finished the whole course.
    /// </summary>
    public IEnumerator DragCreatureHere(Creature dragger, Creature dragged, WorkAction workAction)
    {
        List<MovementBehaviour> courseElements = new List<MovementBehaviour>();
        TravelTowardsTransformMovement ttMovement = dragger.AddNewMovementToCourse<TravelTowardsTransformMovement>(courseElements);
        ttMovement.targetTransform = dragged.transform;
        dragger.AddNewMovementToCourse<IdleMovement>(courseElements, 0.5f);
        dragger.AddNewMovementToCourse<CustomActionMovement>(courseElements, 0.5f).customAction = () =>
        {
            dragger.StartDragging(dragged);
        };

        // This target is replaced below for burying and imprisoning, but the transport animation
        // stays.
        TravelToPointMovement tpMovement = dragger.AddNewMovementToCourse<TravelToPointMovement>(courseElements);
        tpMovement.animChoice = AnimChoice.Transport;
        tpMovement.worldPos = GetWaitFrontPosition(0);

        // Corpse burying and imprisoning end at an inner pivot of the building instead of its front.
        if (workAction == WorkAction.CorpseBury || workAction == WorkAction.Imprison)
        {
            // The occupied inner slot is clamped to the last pivot. With 2 pivots, slot 3 becomes
            // index 1. The pivot is in pixels, so it is converted to world units and offset from
            // the building's position.
            if (definition.InnerGraphicsPivots.HasElements() && definition.InnerGraphicsPivots.Length > 0)
            {
                int innerParticleSlot = OccupyPosSlot(OccupySlotType.Inner);
                if (innerParticleSlot >= definition.InnerGraphicsPivots.Length)
                {
                    innerParticleSlot = definition.InnerGraphicsPivots.Length - 1;
                }
                Vector3 innerPoint = this.transform.position + (Vector3)ViewGrid.PixelToWorld(definition.InnerGraphicsPivots[innerParticleSlot]);

                tpMovement.worldPos = innerPoint;
            }

        }
        dragger.AddNewMovementToCourse<CustomActionMovement>(courseElements, 0.5f).customAction = () =>
        {
            dragger.StopDragging(dragged);
        };

        dragger.PerformCourse(courseElements);

        // Polls once per frame so that callers yielding on this coroutine wait for the drag to
        // finish.
        while (dragger.IsInMiddleOfCourse)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Reserves the output ahead of time under Use, but only if the building will produce next
    /// turn. Dwellings never reserve output here.
    /// </summary>
    public void CheckReservingProduction()
    {
        if (!WillProduceNextTurn()) return;
        if (definition.IsDwelling()) return;

        ReserveGaining(WorkAction.Use, outputResources.ToList());
    }

    /// <summary>
    /// Task completion is checked before the dwelling and stage guards, so it runs for every
    /// building. The Use gain is released only when the building would reach its max production
    /// stage next turn.
    /// </summary>
    private void CheckRestoringProduction()
    {
        CheckTaskCompletion(false, actionBuildingDef);
        if (definition.IsDwelling()) return;
        if (!WillReachMaxProductionStageNextTurn()) return;

        UnreserveGaining(WorkAction.Use);
    }
    //If getInRange is true, the creature to return should be found at the building range (allows for performance gains)
    private bool CanOccupyCreature(CreatureDefinition cDef, bool getInRange, out Creature foundCreature)
    {
        // occupyCreatures_Cache is a shared field that is refilled on each call, so its content is
        // valid only until the next call.
        Game.I.creaturesHandler.GetUsableCreatures(cDef, occupyCreatures_Cache);

        if (getInRange)
        {
            ParameterizedTrait correctAffTerrTrait = null;
            List<ParameterizedTrait> allTs = GatherAllBuildingTraits();
            for (int i = 0; i < allTs.Count; i++)
            {
                ParameterizedTrait c = allTs[i];
                // The range and walk-distance rule come from the first depleting terrain-affinity
                // trait, static or dynamic.
                if (c.trait is AffinityTerrain_BuildingTrait trt && trt.effectChoice == AffinityEffectChoice.Depleting)
                {
                    correctAffTerrTrait = c;
                    break;
                }
            }

            if (correctAffTerrTrait != null)
            {
                AffinityTerrain_BuildingTrait trait = (AffinityTerrain_BuildingTrait)correctAffTerrTrait.trait;
                for (int i = occupyCreatures_Cache.Count - 1; i >= 0; i--)
                {
                    Creature c = occupyCreatures_Cache[i];
                    // Creatures with no current home terrain are kept, because there is nothing to
                    // measure.
                    if (c.CurrentHomeTerrain == null) continue;

                    // Walks the list backwards so that RemoveAt does not skip the element after a
                    // removed one.
                    if (!Game.I.grid.WalkDistanceIn(terrain.cell, c.CurrentHomeTerrain.cell, trait.Range, true, Grid.TRAITS_WORK_ON_WATER))
                    {
                        occupyCreatures_Cache.RemoveAt(i);
                    }
                }
            }
            else
            {
                // Without a depleting trait the range filter is skipped and all usable creatures
                // stay candidates.
                Debug.LogError("We require wild but there was no depletion trait in " + name);
            }
        }

        // An empty candidate list, whether from the start or after the range filter, returns false
        // with a null creature.
        if (occupyCreatures_Cache.Count == 0)
        {
            foundCreature = null;
            return false;
        }

        filteredCreatures_cache.Clear();
        //Prefer creatures whose home still has more than one free creature, so that the last ones are not depleted
        foreach (Creature c in occupyCreatures_Cache)
        {
            BuildingDwelling cHome = c.homeBuilding;
            if (cHome != null)
            {
                // A home building is checked before a home terrain. A creature counts as preferred
                // only if its home has at least 2 free creatures, so a home with 2 free qualifies
                // and one with a single free creature does not.
                int f = cHome.DwellingCreatures.Count(x => x._isFree);
                if (f > 1)
                {
                    filteredCreatures_cache.Add(c);
                }
            }
            else
            {
                MapTerrain cTerrain = c.homeTerrain;
                if (cTerrain != null)
                {
                    int f = cTerrain.CurrentSpawnedCreatures.Count(x => x._isFree);
                    if (f > 1)
                    {
                        filteredCreatures_cache.Add(c);
                    }
                }
            }
        }

        // The nearest preferred creature wins by 2D distance. When none is preferred, the nearest
        // candidate of all is used, so the last free creature of a home can still be taken.
        if (filteredCreatures_cache.Any())
        {
            foundCreature = filteredCreatures_cache.MinBy(x => Vector2.Distance(this.transform.position, x.transform.position));
        }
        else
        {
            foundCreature = occupyCreatures_Cache.MinBy(x => Vector2.Distance(this.transform.position, x.transform.position));
        }

        return foundCreature;
    }

    /// <summary>
    /// Re-runs the search for the first input's creature. When none can be found, the assignment is
    /// removed instead.
    /// </summary>
    public void RefreshOccupiedCreature()
    {
        if (!inputResources[0].IsCreature()) return;

        var b = CanOccupyCreature(inputResources[0].GetRelatedCreatureDefinition(), definition.IsHuntingBuilding, out var _);
        if (!b)
        {
            AutoRemoveAssignment(false);
            return;
        }
        InputCreature = OccupyCreature(inputResources[0].GetRelatedCreatureDefinition(), definition.IsHuntingBuilding);
    }

    private Creature OccupyCreature(CreatureDefinition cDef, bool inRange)
    {
        Creature foundCreature;
        // While a save is loading, the creature restored into InputCreature is kept rather than
        // searched for. A missing one is logged and null is returned.
        if (Game.I.SaveGameData.CurrentlyLoading)
        {
            foundCreature = InputCreature;
            if (foundCreature == null)
            {
                Debug.LogError("Could not restore input creature to building " + name, gameObject);
                return null;
            }
        }
        else if (!CanOccupyCreature(cDef, inRange, out foundCreature))
        {

            // The error is logged only when a definition was given; a null definition fails
            // silently.
            if (cDef != null)
            {
                Debug.LogError("Could not find Input creature with cDef " + (cDef != null ? cDef.name : "NULL"));
            }
            return null;
        }

        Game.I.creaturesHandler.OccupyCreature(foundCreature, WorkAction.Use);

        // Creatures found without the range filter walk to a point 0.35 below the building.
        // Creatures found by range stay where they are.
        if (!inRange)
        {
            foundCreature.Do_TravelToPoint(this.transform.position + Vector3.left * 0f + Vector3.down * 0.35f, false, 0f, 0f);
        }
        Game.I.CreaturesResourcesHandler.UpdateResourceValues();

        // With this elder trait, each occupation queues an Execution entry of 5 dead serenity
        // gems. FreeCreature removes these entries again.
        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.MalusOnAnimalDeath))
        {
            Resource r = new Resource(Creature.deadSerenityGem.type, 5);
            SpecialElderGeneratedResources.Add(new WorkResList()
            {
                WorkAction = WorkAction.Execution,
                Resources = new List<Resource>() { r },
            });
        }

        return foundCreature;
    }

    /// <summary>
    /// The handler frees InputCreature, while the kill-at-night mark and the new free course apply
    /// to c. The callers shown pass InputCreature as c.
    /// </summary>
    public void FreeCreature(Creature c)
    {
        c.MarkForKillingAtNight(false);
        Game.I.creaturesHandler.FreeCreature(InputCreature);
        Game.I.CreaturesResourcesHandler.UpdateResourceValues();
        c.PerformNewFreeCourse(false);

        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.MalusOnAnimalDeath))
        {
            // Removes every queued elder entry whose first resource has the gem's type ID, not
            // only one.
            SpecialElderGeneratedResources.RemoveWhere(x => x.Resources[0].type.ID == Creature.deadSerenityGem.type.ID);
        }
    }

    /// <summary>
    /// The order is: give the inputs back, undo the reserved output gain, then deactivate.
    /// </summary>
    protected void DeactivateAndRestoreInputResources()
    {
        RestoreInputResources();
        CheckRestoringProduction();
        Deactivate();
    }

    /// <summary>
    /// The same guards as SpendInputResources, so nothing is restored that was never taken.
    /// </summary>
    private void RestoreInputResources()
    {
        if (!ShouldConsumeInputResources()) return;
        if (!RequiresInputResources()) return;

        Resource[] inResources = inputResources;

        //Restore the creature, if we assigned one
        if (InputCreature != null)
        {
            FreeCreature(InputCreature);
            InputCreature = null;
        }


        // The choice must match the one made in SpendInputResources: release the reservation, or
        // give each input back through feedback by index.
        if (GConfig.I.spendOnCommit)
        {
            UnreserveSpending(WorkAction.Use);
        }
        else
        {
            for (int i = 0; i < inResources.Length; i++)
            {
                Resource q = inResources[i];
                feedback.RestoreInputResource(i, q);
            }
        }


    }

    public bool IsAnimatingWork { get; set; }

    /// <summary>
    /// False when there are no workers; otherwise true as soon as any worker is still on its way.
    /// </summary>
    public bool AreWorkersReachingBuilding
    {
        get
        {
            if (workerPips.Count == 0) return false;
            bool areWorkersReachingBuilding = false;
            for (int i = 0; i < workerPips.Count; i++)
            {
                Worker wp = workerPips[i];
                if (wp.IsReachingTarget)
                {
                    areWorkersReachingBuilding = true;
                    break;
                }
            }
            return areWorkersReachingBuilding;
        }
    }

    /// <summary>
    /// Plays the work animation, then commits the reserved lists and shows their popups unless
    /// triggerResourcesLater defers that. A building with no workers commits at once with no
    /// waiting.
    /// </summary>
    public IEnumerator WaitForActionReadyAndCommit(bool triggerResourcesLater = false, bool skipSetAnimatingWork = false)
    {
        if (HasWorkers())
        {
            if (VERBOSE_ANIM) { Debug.LogError("IsAnimatingWork SET for WaitForActionReadyAndCommit building " + this.name, this.gameObject); }

            if (!skipSetAnimatingWork) IsAnimatingWork = true;
            if (VERBOSE_ANIM) { Debug.Log("AreWorkersReachingBuilding"); }
            // One frame is yielded before polling, then it waits until no worker is still walking
            // to the building.
            yield return null;
            while (AreWorkersReachingBuilding) yield return null;

            float startTime = 0f;
            float lastHitTime = WorkTimeMax;

            // A cosmetic random delay between 0 and WorkTimeMax. It is skipped under the fast
            // pass-turn setting.
            float randomPadding = CRandom.I.FloatCosmetic(startTime, lastHitTime);

            if (VERBOSE_ANIM) { Debug.Log("startTime: " + randomPadding); }

            if (!TConfig.I.FastPassTurn_PassTurnSpeed)
                yield return new WaitForSeconds(randomPadding);

            // Both flags need a Use action. The first-stage check is tested first, so it wins when
            // both stages are reached; the continue animation covers every other case.
            bool tryFirstAction = this.ActionChoice.action == WorkAction.Use && HasReachedFirstProductionStage();
            bool doFlurry = this.ActionChoice.action == WorkAction.Use && HasReachedMaxProductionStage();

            if (tryFirstAction)
            {
                if (VERBOSE_ANIM) { Debug.LogError("TriggerFirstAction " + this.name); }
                for (int i = 0; i < workerPips.Count; i++)
                {
                    Worker wp = workerPips[i];
                    // Null workers or missing work movements are logged and skipped. The remaining
                    // workers are still awaited one after another.
                    if (wp == null) { Debug.LogError("We have a NULL Working Pip! Must skip this. " + this.name, this.gameObject); continue; }

                    var work = wp.GetComponentInChildren<WorkAtBuildingMovement>();

                    if (work == null) { Debug.LogError("We have a NULL Working movement! Must skip this. " + this.name, this.gameObject); continue; }
                    yield return work.TriggerFirstAction();
                }
            }
            else if (doFlurry)
            {
                if (VERBOSE_ANIM) { Debug.LogError("SwitchAndWaitForEnd " + this.name); }
                for (int i = 0; i < workerPips.Count; i++)
                {
                    Worker wp = workerPips[i];
                    if (wp == null) { Debug.LogError("We have a NULL Working Pip! Must skip this. " + this.name, this.gameObject); continue; }

                    var work = wp.GetComponentInChildren<WorkAtBuildingMovement>();

                    if (work == null) { Debug.LogError("We have a NULL Working movement! Must skip this. " + this.name, this.gameObject); continue; }
                    yield return work.SwitchAndWaitForEnd();
                }
            }
            else
            {
                if (VERBOSE_ANIM) { Debug.Log("TriggerContinue " + this.name); }
                for (int i = 0; i < workerPips.Count; i++)
                {
                    Worker wp = workerPips[i];

                    if (wp == null) { Debug.LogError("We have a NULL Working Pip! Must skip this. " + this.name, this.gameObject); continue; }

                    var work = wp.GetComponentInChildren<WorkAtBuildingMovement>();

                    if (work == null) { Debug.LogWarning("We have a NULL Working movement! Must skip this. " + this.name, this.gameObject); continue; }

                    yield return work.TriggerContinue();
                }
            }
        }

        if (!triggerResourcesLater)
        {
            CommitResLists_SendPopups();
        }
    }

    /// <summary>
    /// Clears the free-course state of each worker, without touching IsAnimatingWork or the chosen
    /// action.
    /// </summary>
    public void ForceStopWorkAnimations()
    {
        for (int i = 0; i < workerPips.Count; i++)
        {
            Worker wp = workerPips[i];
            wp.ClearFreeCourseState();
        }
    }

    /// <summary>
    /// Ends the animation flag, clears a non-parametric action and sends each worker on a new free
    /// course.
    /// </summary>
    public void StopWorkAnimation()
    {
        IsAnimatingWork = false;

        if (!ActionChoice.HasParametricAction())
        {
            ActionChoice.ClearAction();
        }
        for (int i = 0; i < workerPips.Count; i++)
        {
            Worker wp = workerPips[i];
            wp.PerformNewFreeCourse(true);
        }
    }

    /// <summary>
    /// forcedStages above zero overrides the stage that ApplyCurrentProductionExchange would
    /// otherwise restore or reset.
    /// </summary>
    public void ForceProductionExchange(int exchangeId, int forcedStages = 0)
    {
        currentExchangeId = exchangeId;
        ApplyCurrentProductionExchange(true, forcedStages);
    }

    public void InitialiseCorrectProductionExchange(bool resetToZero = false)
    {
        if (resetToZero)
        {
            currentExchangeId = 0;
        }
        // A single exchange is applied without the multi-switch path, so the current production
        // stage is kept. Otherwise the current exchange is tried first, with resources checked
        // now.
        if (definition.NAvailableResourceExchanges == 1)
        {
            currentExchangeId = 0;
            ApplyCurrentProductionExchange(false, 0);
            return;
        }

        AdvanceToNextAvailableProductionExchange(true, true, 1);
    }

    public void AdvanceToNextAvailableProductionExchange(bool checkCurrentToo = false, bool checkResourcesNow = false, int direction = 1)
    {
        // The previous stage and exchange are saved only when the stage is non-zero. This lets
        // ApplyCurrentProductionExchange restore the stage when the same exchange is picked again.
        if (CurrentProductionStage != 0)
        {
            prevProdStage = CurrentProductionStage;
            prevExchangeId = currentExchangeId;
        }

        startExchangeId = currentExchangeId;
        if (checkCurrentToo)
        {
            bool validForCurrent = IsProductionExchangeOK(currentExchangeId, checkResourcesNow);
            if (validForCurrent)
            {
                ApplyCurrentProductionExchange(true);
                return;
            }
        }

        // Steps the id by direction within 0 and N-1 and stops on the first exchange that passes,
        // or when it returns to startExchangeId. For example, with 3 exchanges, start 1 and
        // direction 1, it tries 2, then 0, then stops at 1. After 100 steps it throws.
        int safeCountBreak = 100;
        do
        {
            IntHelper.Loop(ref currentExchangeId, direction, 0, definition.NAvailableResourceExchanges - 1);
            if (currentExchangeId == startExchangeId)
                break; // we don't have any more possible exchanges

            safeCountBreak--;
            if (safeCountBreak == 0) throw new Exception("BROKEN SAFE COUNT PRODUCTION EXCHANGE!");
        } while (!IsProductionExchangeOK(currentExchangeId, checkResourcesNow));

        // Returning to the start means no other exchange passed the full check.
        bool restoreCurrent = currentExchangeId == startExchangeId;
        if (restoreCurrent)
        {
            if (checkResourcesNow)
            {
                // the first choice was not OK on resources; so it's also not OK on the rest
                bool okOnResources = IsProductionExchangeOK(currentExchangeId, false);
                if (!okOnResources)
                {
                    // Searches for another exchange that passes without the stock check. If the
                    // start itself passes that check, the id stays on the start and nothing is
                    // reapplied.
                    do
                    {
                        IntHelper.Loop(ref currentExchangeId, direction, 0, definition.NAvailableResourceExchanges - 1);

                    } while (currentExchangeId != startExchangeId && IsProductionExchangeOK(currentExchangeId, false) == false);
                }

                // does setting OK on regular resources; but this is not fool proof
                if (currentExchangeId != startExchangeId)
                {
                    ApplyCurrentProductionExchange(true);
                }
            }
            else
            {
                // if we told it to not check current resources, set the one we started in
                currentExchangeId = startExchangeId;
            }
        }
        else
        {
            ApplyCurrentProductionExchange(true);
        }
    }

    /// <summary>
    /// A dwelling also needs its race to be able to eat at least one input of that exchange. With
    /// no race, or nothing edible, the answer is false before the payment check.
    /// </summary>
    public bool IsProductionExchangeOK(int exchangeId, bool checkResourcesNow)
    {
        if (definition.IsDwelling())
        {
            BuildingDwelling dwell = (BuildingDwelling)this;
            Resource[] es = definition.InputResources(exchangeId, false);

            bool canEat = false;
            foreach (Resource r in es)
            {
                if (ObjectUtils.NotNull(dwell.DwellingRace) && dwell.DwellingRace.CanEat(r.type))
                {
                    canEat = true;
                    break;
                }
            }
            if (!canEat)
            {
                return false;
            }
        }

        // The final say lies with the definition's payment check; checkResourcesNow decides
        // whether current stock counts.
        return definition.CanWePayInputs(exchangeId, checkResourcesNow, this);
    }

    /// <summary>
    /// On a switch the stage goes back to prevProdStage if the exchange equals prevExchangeId, and
    /// otherwise to 0. For example, stage 2 on exchange 1, a switch to 0, then back to 1 gives
    /// stage 2 again.
    /// </summary>
    private void ApplyCurrentProductionExchange(bool fromMultiSwitch = false, int forcedStages = 0)
    {
        if (fromMultiSwitch)
        {
            CurrentProductionStage = (currentExchangeId == prevExchangeId) ? prevProdStage : 0;

            if (forcedStages > 0)
            {
                CurrentProductionStage = forcedStages;
            }
        }

        // Any exchange other than the first is reported to the buildings handler as seen.
        if (currentExchangeId > 0)
        {
            Game.I.buildingsHandler.SetAnExchangeWasSeen();
        }

        // Inputs and outputs are rebuilt from the new exchange before the outputs are updated and
        // the popup refreshed.
        InitialiseInOutResources();
        UpdateOutputResources();
        feedback.RefreshDynamicProductionPopUp();
    }

    /// <summary>
    /// Tags are plain traits, so this is the same as HasTrait on both trait sets.
    /// </summary>
    public bool HasTag(TraitDefinition _tagTrait)
    {
        return HasTrait(_tagTrait);
    }

    /// <summary>
    /// Tags are added as dynamic traits, which HasTrait and CheckSeasonalState also read.
    /// </summary>
    public void AddTag(TraitDefinition tagTrait)
    {
        AddDynamicTrait(tagTrait.DefaultParameterized);
    }

    public void AddTag(TraitDefinition tagTrait, int level, GameElementDefinition gedTarget, GameElementDefinition gedCondition, LabelDefinition labelDef = null)
    {
        ParameterizedTrait pt = new ParameterizedTrait(tagTrait, level, gedTarget, gedCondition, labelDef);
        AddDynamicTrait(pt);
    }

    public string OwnName(bool forceNoColor = false)
    {
        return definition.GetPrettyName();
    }

    /// <summary>
    /// Matches by trait ID, first in the definition's traits unless checkDynamicTraitsOnly is set,
    /// then in the dynamic traits.
    /// </summary>
    public bool HasTrait(TraitDefinition trait, bool checkDynamicTraitsOnly = false)
    {
        if (!checkDynamicTraitsOnly)
        {
            for (int i = 0; i < definition.AllTraits.r.Count; i++)
            {
                if (definition.AllTraits.r[i].trait.ID == trait.ID)
                {
                    return true;
                }
            }
        }

        for (int i = 0; i < DynamicTraits.Pairs.Count; i++)
        {
            if (DynamicTraits.Pairs[i].ptr.trait.ID == trait.ID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares the resource type itself, not its amount.
    /// </summary>
    public bool HasOutputResource(ResourceType resourceType)
    {
        for (int i = 0; i < outputResources.Length; i++)
        {
            if (outputResources[i].type == resourceType)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Machine-type production cannot advance while a machine is present, and a self-depleting
    /// building cannot advance at zero cap. Beyond that it must have outputs, be built and
    /// unblocked, and be either activated or in the first-turn gathering case.
    /// </summary>
    public virtual bool CanAdvanceProduction()
    {
        if (IsOfProductionType(ProductionType.Machines))
        {
            if (HasMachine())
            {
                return false;
            }
        }
        if (definition.IsSelfDepleting && saveData.Cap == 0)
        {
            return false;
        }
        if (HasOutputResources() && (Activated || ShouldWeProduceAtFirstTurn()) && IsBuilt && !blockedProduction)
        {
            return CanActuallyProduceSomeOutput(true, false);
        }
        return false;
    }

    public bool IsBuilt { get { return IsState(BuildingState.Built); } }

    public bool IsWip { get { return IsState(BuildingState.WIP); } }

    /// <summary>
    /// We use this to identify which buildings to produce
    /// once we have filtered by Selection
    /// </summary>
    public bool MayProduceForSelectionFilter
    {
        get
        {
            if (!IsBuilt) return false;
            if (definition.IsSelfDepleting && HasDepletedCap) return false;
            // A dwelling with no dwellers is left out, as are unbuilt buildings and self-depleting
            // ones whose cap is used up.
            if (definition.IsDwelling() && ((BuildingDwelling)this).NDwellers == 0) return false;

            return true;
        }
    }

    /// <summary>
    /// Both the config flag and the first gathering turn are required.
    /// </summary>
    public bool ShouldWeProduceAtFirstTurn()
    {
        return Config.ADD_RESOURCES_AT_FIRST_TURN && Game.I.ThisIsFirstTurnAtGathering();
    }

    public bool Activated => activated;

    public bool Deactivated => !activated;

    /// <summary>
    /// Refuses first if undoing the reserved gains would push the pool below zero. After that, a
    /// life dwelling is refused only when it will produce next turn and food is separated from
    /// buildings; every other case returns true.
    /// </summary>
    public bool CanBeDeactivated(bool pop)
    {
        if (!CanRemoveCurrentActionBasedOnSpending(pop))
        {
            return false;
        }

        if (!WillProduceNextTurn()) return true;

        if (GConfig.I.foodSeparatedFromBuildings && definition.IsLifeDwelling()) return false;
        if (definition.IsDwelling()) return true;

        return true;
    }

    /// <summary>
    /// Deactivating would subtract each reserved gain from the pool. For example, a pool holding 3
    /// of a type with 5 reserved gives 3 &lt; 5, which refuses. Paused outputs and
    /// depletion-reserve types are not checked.
    /// </summary>
    public bool CanRemoveCurrentActionBasedOnSpending(bool pop = false)
    {
        foreach (WorkResList item in GainingResLists)
        {
            List<Resource> reses = item.Resources;

            if (!BuildingsHandler.IsOutputPaused(this, item.WorkAction))
            {
                for (int i = 0; i < reses.Count; i++)
                {
                    Resource r = reses[i];

                    if (r.type.IsDepletionReserve) continue; // we don't care

                    int currentCloseCount = Game.I.resourcesHandler.GetCurrentResourceValueForType(r.type);
                    if (currentCloseCount < r.current) // if after the reverse operation (subtract) it's still below 0
                    {
                        // Only with pop set does a refusal log details, pop a cursor text and warn
                        // through feedback; the result is the same either way.
                        if (pop)
                        {
                            Cat.Debug.LogError($"Popping no deactivate for {name} as resource {r.name} for work res list {item.WorkAction} is {currentCloseCount} but {r.current} is required");
                            Cat.Debug.LogError("Container: " + Game.I.resourcesHandler.GetResourceContainer(r.type));

                            Game.I.cursorGui.PopText("nodeactivate_output");
                            feedback.Warn_MissingOutputResources();
                        }

                        return false;
                    }
                }
            }
        }

        return true;
    }
}
