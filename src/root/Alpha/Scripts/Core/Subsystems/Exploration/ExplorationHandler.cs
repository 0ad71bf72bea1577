/*
 * Runs the expedition lifecycle. A pack is paid for, free workable pips are picked as explorers
 * and animated off the map, and the countdown ticks once per StepTurn. When the countdown reaches
 * zero, the outcome is rolled and applied. StartExploration, StepTurn and CompleteExploration move
 * the state flags and fire onStartExploration, onStepExploration and onCompleteExploration, which
 * ExplorationPanelUI listens to. On success, RollResults draws one result per explorer and
 * EvaluateResults records them in the returned* fields before applying them;
 * ExplorationResultPanelUI reads those fields and ExplorationFinishCO plays the homecoming. On
 * failure, every explorer is permanently destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Age.Exploration {
    public class ExplorationHandler : MonoBehaviour, IClearable {
        /// <summary>
        /// Pips sent on the current expedition, filled by PayCosts. On a successful return,
        /// ExplorationFinishCO replaces them with the surviving and newly joined pips.
        /// </summary>
        List<Pipo> explorerPips = new List<Pipo>();
        public List<Pipo> ExplorerPips => explorerPips;

        /// <summary>
        /// Pack definitions: whatever is assigned in the inspector plus those Initialise loads from
        /// Resources.
        /// </summary>
        public List<ExplorationPack> packs;

        bool explorationInProgress;
        public bool ExplorationInProgress => explorationInProgress;
        /// <summary>
        /// True only from the StepTurn that finishes an expedition until the next StepTurn resets
        /// it; read through HasCompletedExploration.
        /// </summary>
        bool explorationCompleted;

        /// <summary>
        /// Results of the last successful roll. It is set to null on failure, which is why
        /// StartExploration and Clear use null-conditional Clear calls.
        /// </summary>
        List<PackResult> lastRolledResults = new List<PackResult>();
        public List<PackResult> LastRolledResults => lastRolledResults;

        /// <summary>
        /// Days still to go, counting down from the pack's durationDays. DaysElapsed is duration
        /// minus this, e.g. a 5-day pack with 3 left gives 2.
        /// </summary>
        int turnsCountdown;
        ExplorationPack currentExplorationPack;
        public ExplorationPack CurrentPack => currentExplorationPack;
        public int DaysLeft => turnsCountdown;
        public int DaysElapsed => currentExplorationPack.durationDays - turnsCountdown;

        /// <summary>
        /// Outcome of the last RollSuccess, read by ExplorationFinishCO and
        /// ExplorationResultPanelUI to pick the success or failure presentation.
        /// </summary>
        public bool lastRolledSuccess;

        /// <summary>
        /// Result records rebuilt by EvaluateResults on each successful return and read by
        /// ExplorationResultPanelUI; value is the amount carried by the rolled PackResult.
        /// </summary>
        public class ReturnedResource {
            public ResourceType def;
            public int value;
        }
        public class ReturnedScale {
            public ScaleDefinition def;
            public int value;
        }
        public class ReturnedCreature {
            public CreatureDefinition def;
            public int value;
        }
        /// <summary>
        /// One returning slot: either an explorer, whose index matches explorerPips, or, when
        /// isNew, a pip that joins, whose pip stays null until EvaluateResults spawns it. isDead
        /// and ss record a PipDeath or PipSS result.
        /// </summary>
        public class PipPair {
            public Pipo pip;
            public bool isDead;
            public CreatureSpecialStateDefinition ss;
            public bool isNew;
        }
        /// <summary>
        /// returned marks that a research result was rolled; def is the building chosen when it was
        /// applied.
        /// </summary>
        public class BuildingPair {
            public bool returned;
            public BuildingDefinition def;
        }
        /// <summary>
        /// returned marks an EventUnlock result; def is the event forced as the next prediction.
        /// </summary>
        public class EventPair {
            public bool returned;
            public EventDefinition def;
        }
        public List<PipPair> returnedPips = new List<PipPair>();
        public List<ReturnedResource> returnedResources = new List<ReturnedResource>();
        public List<ReturnedScale> returnedScales = new List<ReturnedScale>();
        public List<ReturnedCreature> returnedCreatures = new List<ReturnedCreature>();
        public BuildingPair returnedKnowledge = new BuildingPair();
        public EventPair returnedEvent = new EventPair();

        /// <summary>
        /// Appends rather than replaces, so packs already assigned in the inspector stay, and a
        /// second call would list each loaded pack twice.
        /// </summary>
        public void Initialise() {
            ExplorationPack[] explorationPackDefinitions = Resources.LoadAll<ExplorationPack>("Subsystems/ExplorationPacks");
            packs.AddRange(explorationPackDefinitions);
        }
        /// <summary>
        /// Resets the expedition state. The returned* records and the countdown are left as they
        /// are, because StartExploration resets the countdown and EvaluateResults resets the
        /// records before they are used.
        /// </summary>
        public void Clear() {
            currentExplorationPack = null;
            explorationInProgress = false;
            lastRolledSuccess = false;
            lastRolledResults?.Clear();

            explorerPips.Clear();
        }

        #region turn
        public void StepTurn() {
            // With expeditions disabled in the config, the countdown does not advance.
            if (!GConfig.I.EnabledExpeditions)
                return;

            // Reset every turn so that HasCompletedExploration reports only the turn in which the
            // expedition ended.
            explorationCompleted = false;
            if (explorationInProgress) {
                turnsCountdown--;
                // Completion fires only when the decrement lands exactly on zero: a 3-day pack
                // completes on the third StepTurn after starting, so durationDays needs to be at
                // least 1.
                if (turnsCountdown == 0) {
                    CompleteExploration();
                }

                // Also fires on the completing turn, after onCompleteExploration, so listeners
                // then see DaysElapsed equal to the full duration.
                onStepExploration.Trigger();
            }
        }
        /// <summary>
        /// Rolls success once. On success, results are drawn, applied and kept; on failure, all
        /// explorers are destroyed and no results are kept. The in-progress flag is cleared before
        /// the completion event so listeners see the expedition as finished.
        /// </summary>
        void CompleteExploration() {
            bool success = RollSuccess(currentExplorationPack);
            lastRolledSuccess = success;

            if (success) {
                var results = RollResults(currentExplorationPack);
                EvaluateResults(currentExplorationPack, results);
                lastRolledResults = results;
            } else {
                lastRolledResults = null;
                foreach (var pip in explorerPips) {
                    pip.FinalDestroy();
                }
            }

            explorationCompleted = true;
            explorationInProgress = false;

            onCompleteExploration.Trigger();
        }
        public bool HasCompletedExploration() {
            return explorationCompleted;
        }

        /// <summary>
        /// Subscribed by ExplorationPanelUI.Initialise to switch between selection and in-progress
        /// phases and to advance the day counter.
        /// </summary>
        public System.Action onStartExploration;
        public System.Action onStepExploration;
        public System.Action onCompleteExploration;
        #endregion

        /// <summary>
        /// Order matters here. PayCosts fills explorerPips, which the start coroutine reads when it
        /// builds its animation targets, and currentExplorationPack must be set before
        /// GetExpeditionBuildingDef runs there. This method does not check affordability; callers
        /// check CanPayCost first.
        /// </summary>
        public void StartExploration(ExplorationPack pack) {
            explorerPips.Clear();
            lastRolledResults?.Clear();

            currentExplorationPack = pack;
            explorationInProgress = true;
            turnsCountdown = pack.durationDays;

            PayCosts(pack);

            onStartExploration.Trigger();

            StartCoroutine(ExplorationStartCO());
        }
        /// <summary>
        /// Returns the first building definition whose expeditionTerrain matches the current pack's
        /// terrain, or null if none does. ExplorationPackUI enables a pack only when an activable
        /// building of that terrain exists.
        /// </summary>
        BuildingDefinition GetExpeditionBuildingDef() {
            return Game.I.buildingsHandler.GetAllDefinitions_NoAlloc().FirstOrDefault(x => x.expeditionTerrain ==  currentExplorationPack.targetTerrain);
        }
        /// <summary>
        /// Departure sequence, with each step awaited before the next. The explorers are zoomed on,
        /// walked to the expedition building, given that building's job tool and hat for good, and
        /// play the work animation. After a two-second pause they walk off past the left edge, are
        /// removed from the game world, and the zoom resets. Each mini-animation is added as a
        /// component on this object and shares the same SSGAData targets.
        /// </summary>
        IEnumerator ExplorationStartCO() {
            Game.I.ExplorationPanelUI.CloseMessage();

            var ssgaData = new SSGAData() {
                selectedCreatures = explorerPips.CastList<Pipo, Creature>(),
                currentTargets = explorerPips.CastList<Pipo, GameWorldElement>()
            };
            var expeditionBuildingDef = GetExpeditionBuildingDef();

            var zoom = gameObject.AddComponent<ZoomFollowMiniAnimation>();
            zoom.waitForZoom = true;
            yield return StartCoroutine(zoom.TriggerCO(ssgaData));

            var moveToBuilding = gameObject.AddComponent<MoveToBuildingMiniAnimation>();
            moveToBuilding.waitForEnd = true;
            moveToBuilding.moveChoice = MoveToBuildingMiniAnimation.MoveChoice.WithDefinition;
            moveToBuilding.bDef = expeditionBuildingDef;
            yield return StartCoroutine(moveToBuilding.TriggerCO(ssgaData));

            var setToolHat = gameObject.AddComponent<SetToolHatMiniAnimation>();
            setToolHat.changeHat = true;
            setToolHat.changeTool = true;
            setToolHat.keepForever = true;
            setToolHat.jobDefinition = expeditionBuildingDef.jobDefinition;
            yield return StartCoroutine(setToolHat.TriggerCO(ssgaData));

            var anim = gameObject.AddComponent<AnimMiniAnimation>();
            anim.animChoice = AnimChoice.Work;
            yield return StartCoroutine(anim.TriggerCO(ssgaData));

            yield return new WaitForSeconds(2.0f);

            var move = gameObject.AddComponent<MoveToWaypointMiniAnimation>();
            move.useEdgePosition = true;
            move.edgeLevel = SpawnLevel.OUTSIDE;
            move.ignoreWalkability = true;
            move.keepSameY = true;
            move.targetEdge = SpawnPosition.LEFT;
            move.waitForArrival = true;
            yield return StartCoroutine(move.TriggerCO(ssgaData));

            // Explorers are hidden rather than destroyed so they can reappear in
            // ExplorationFinishCO.
            explorerPips.ForEach(p => p.SetGamePresence(false));

            var reset = gameObject.AddComponent<ZoomResetMiniAnimation>();
            reset.waitForZoom = true;
            yield return StartCoroutine(reset.TriggerCO(ssgaData));

            // The explorers are no longer free, so the available actions are recomputed.
            Game.I.actionsHandler.UpdateCurrentAvailableActions();
        }
        /// <summary>
        /// Homecoming sequence. On success, the living returned pips (new ones included) become
        /// explorerPips again, are shown, gather in a circle around the expedition building half a
        /// second apart, lose the expedition tool and hat, and cheer. On failure, only the elder is
        /// animated: it walks to the left inner border and yells.
        /// </summary>
        public IEnumerator ExplorationFinishCO() {
            Debug.Log($"Finish exploration anim: Success? {lastRolledSuccess} with pips: {returnedPips.Count(p => !p.isDead)}");

            if (lastRolledSuccess) {
                // Rebuilt from returnedPips, so dead explorers drop out and a pip that joined is
                // added.
                explorerPips.Clear();

                foreach(var pair in returnedPips) {
                    if(!pair.isDead) {
                        pair.pip.SetGamePresence(true);
                        explorerPips.Add(pair.pip);
                    }
                }

                var expeditionBuildingDef = GetExpeditionBuildingDef();

                var ssgaData = new SSGAData() {
                    selectedCreatures = explorerPips.CastList<Pipo, Creature>(),
                    currentTargets = explorerPips.CastList<Pipo, GameWorldElement>()
                };

                var zoom = gameObject.AddComponent<ZoomFollowMiniAnimation>();
                zoom.waitForZoom = true;
                yield return StartCoroutine(zoom.TriggerCO(ssgaData));

                var move = gameObject.AddComponent<MoveToWaypointMiniAnimation>();
                move.waitForArrival = true;
                move.ignoreWalkability = true;
                move.goToBuildingDef = expeditionBuildingDef;
                move.waypointSlotPosition = WaypointSlotPosition.Circle;
                move.perTargetDelay = 0.5f;
                yield return StartCoroutine(move.TriggerCO(ssgaData));

                var setToolHat = gameObject.AddComponent<SetToolHatMiniAnimation>();
                setToolHat.changeHat = true;
                setToolHat.changeTool = true;
                setToolHat.removeThem = true;
                yield return StartCoroutine(setToolHat.TriggerCO(ssgaData));

                var anim = gameObject.AddComponent<AnimMiniAnimation>();
                anim.animChoice = AnimChoice.Yeah;
                yield return StartCoroutine(anim.TriggerCO(ssgaData));

                yield return new WaitForSeconds(2.0f);

                var reset = gameObject.AddComponent<ZoomResetMiniAnimation>();
                reset.waitForZoom = true;
                yield return StartCoroutine(reset.TriggerCO(ssgaData));

            }
            else {
                List<GameWorldElement> gweTargets = new List<GameWorldElement>();
                gweTargets.Add(Game.I.elder);

                List<Creature> creatures = new List<Creature>();
                creatures.Add(Game.I.elder);

                var ssgaData = new SSGAData() {
                    selectedCreatures = creatures,
                    currentTargets = gweTargets
                };

                var zoom = gameObject.AddComponent<ZoomFollowMiniAnimation>();
                zoom.waitForZoom = true;
                yield return StartCoroutine(zoom.TriggerCO(ssgaData));


                var move = gameObject.AddComponent<MoveToWaypointMiniAnimation>();
                move.useEdgePosition = true;
                move.edgeLevel = SpawnLevel.INNER_BORDER;
                move.ignoreWalkability = true;
                move.keepSameY = true;
                move.targetEdge = SpawnPosition.LEFT;
                move.waitForArrival = true;
                yield return StartCoroutine(move.TriggerCO(ssgaData));


                var anim = gameObject.AddComponent<AnimMiniAnimation>();
                anim.animChoice = AnimChoice.Yell;
                yield return StartCoroutine(anim.TriggerCO(ssgaData));

                yield return new WaitForSeconds(2.0f);

                var reset = gameObject.AddComponent<ZoomResetMiniAnimation>();
                reset.waitForZoom = true;
                yield return StartCoroutine(reset.TriggerCO(ssgaData));
            }

        }
    
        #region cost
        /// <summary>
        /// Affordable only with at least nPips free workable pips and every listed cost payable; a
        /// pack with no costs needs only the pips.
        /// </summary>
        public bool CanPayCost(ExplorationPack pack) {
            if (Game.I.pipsHandler.NWorkableFreePips < pack.nPips) return false;

            foreach (var cost in pack.costs) {
                if (!CanPayCost(cost)) {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Resource costs ask the resources handler, and creature costs need at least that many
        /// existing creatures of the definition. Any other definition type counts as payable.
        /// </summary>
        public bool CanPayCost(PackCost cost) {
            var def = cost.def;
            var n = cost.number;
            if (def is ResourceType) {
                if (!Game.I.resourcesHandler.CanPayFor(def as ResourceType, n))
                    return false;
            }
            else if (def is CreatureDefinition) {
                var desired = Game.I.creaturesHandler.GetCreaturesOfDefinition(def as CreatureDefinition).Count;
                if (desired < n)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Picks nPips distinct explorers from the free workable pips by roulette selection, then
        /// removes only resource costs; creature costs are checked by CanPayCost, but nothing is
        /// taken for them.
        /// </summary>
        void PayCosts(ExplorationPack pack) {
            var workingPip = Game.I.pipsHandler.AllWorkableFreePips;
            explorerPips.AddRange(RandomUtilities.RouletteSelectNonRepeating(pack.nPips, workingPip, true));

            foreach (var cost in pack.costs) {
                var def = cost.def;
                if (def is ResourceType) {
                    Game.I.resourcesHandler.Remove((def as ResourceType), cost.number);
                }
            }
        }
        #endregion

        #region result
        bool RollSuccess(ExplorationPack explorationPack) {
            // Succeeds when the random float is at or below successRatio: with a ratio of 0.7, a
            // roll of 0.65 succeeds and a roll of 0.72 fails.
            bool success = CRandom.I.Float() <= explorationPack.successRatio;
            return success;
        }

        /// <summary>
        /// Draws one result per explorer from possibleResults. When a draw is a second
        /// ResearchKnowledge, a second PipAdd, or any ResearchKnowledge once all buildings are
        /// discovered, the loop step is undone and it redraws. With 3 pips, draws of Resource,
        /// Knowledge, Knowledge, PipAdd give Resource, Knowledge, PipAdd. Returns a new list and
        /// leaves this handler's fields untouched.
        /// </summary>
        public List<PackResult> RollResults(ExplorationPack pack) {
            var numberResultsNeeded = pack.nPips;
            bool knowledgeRolled = false, pipRolled = false;
            List<PackResult> results = new List<PackResult>();
            for (int i = 0; i < numberResultsNeeded; i++) {
                var result = pack.possibleResults.ChooseOne();
                if (result.type == EffectType.ResearchKnowledge) {
                    if(knowledgeRolled) {
                        i--;
                        continue;
                    } else {
                        // Set even when all buildings are already known, so later knowledge draws
                        // are rejected by the first check.
                        knowledgeRolled = true;
                        if (Game.I.researchHandler.HasDiscoveredAllBuildings()) {
                            i--;
                            continue;
                        }
                    }
                }

                if (result.type == EffectType.PipAdd) {
                    if(pipRolled) {
                        i--;
                        continue;
                    } else {
                        pipRolled = true;
                    }
                }

                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Records the results into the returned* fields, then applies them. Expects explorerPips
        /// to hold at least nPips pips, with one PipPair created per explorer in the same order.
        /// </summary>
        void EvaluateResults(ExplorationPack pack, List<PackResult> results) {
            returnedPips.Clear();
            returnedResources.Clear();
            returnedScales.Clear();
            returnedCreatures.Clear();

            returnedKnowledge.returned = false;
            returnedEvent.returned = false;

            for (int i = 0; i < pack.nPips; i++) {
                var pair = new PipPair();
                pair.pip = ExplorerPips[i];
                returnedPips.Add(pair);
            }

            // PipDeath and PipSS each consume the next explorer in order, e.g. results PipSS then
            // PipDeath give explorer 0 the special state and kill explorer 1.
            int nextPipIndex = 0;
            foreach (var packResult in results) {
                Debug.Log($"Result: {packResult}");

                switch (packResult.type) {
                    case EffectType.ResourceAdd:
                        returnedResources.Add(new ReturnedResource() {
                            def = packResult.def as ResourceType,
                            value = packResult.value
                        });
                        break;
                    case EffectType.ScaleRise:
                    // Both scale result types are applied the same way, through IncreaseFlow.
                    case EffectType.ScaleRiseTemp:
                        returnedScales.Add(new ReturnedScale() {
                            def = packResult.def as ScaleDefinition,
                            value = packResult.value
                        });
                        break;
                    case EffectType.CreatureAdd:
                        returnedCreatures.Add(new ReturnedCreature() {
                            def = packResult.def as CreatureDefinition,
                            value = packResult.value
                        });
                        break;
                    case EffectType.ResearchKnowledge:
                        returnedKnowledge.returned = true;
                        break;
                    case EffectType.EventUnlock:
                        returnedEvent.returned = true;
                        returnedEvent.def = packResult.def as EventDefinition;
                        break;
                    // Appended after the explorer pairs with no pip yet; RollResults lets at most
                    // one through.
                    case EffectType.PipAdd:
                        var pair = new PipPair();
                        pair.isNew = true;
                        returnedPips.Add(pair);
                        break;
                    case EffectType.PipDeath:
                        returnedPips[nextPipIndex].isDead = true;
                        nextPipIndex++;
                        break;
                    case EffectType.PipSS:
                        returnedPips[nextPipIndex].ss = packResult.def as CreatureSpecialStateDefinition;
                        nextPipIndex++;
                        break;
                }
            }

            //apply positive effects
            foreach (var res in returnedResources) {
                Game.I.resourcesHandler.Add(res.def, res.value, false);
            }

            foreach (var scaled in returnedScales) {
                Game.I.scalesHandler.IncreaseFlow(scaled.def, scaled.value);
            }

            // value is the number of creatures to spawn, one SpawnCreature call each.
            foreach (var creature in returnedCreatures) {
                for (int n = 0; n < creature.value; n++) {
                    Game.I.creaturesHandler.SpawnCreature(creature.def);
                }
            }

            // Relies on returnedPips and explorerPips sharing indices. A new pip is appended to
            // explorerPips in the same step and placed at the first explorer's position.
            for (int i = 0; i < returnedPips.Count; i++) {
                var pipPair = returnedPips[i];
                if (pipPair.isNew) {
                    var newPip = Game.I.pipsHandler.SpawnNewPip();
                    explorerPips.Add(newPip);
                    pipPair.pip = newPip;
                    newPip.SetPos(explorerPips[0].transform.position);
                }
                if (pipPair.isDead) {
                    explorerPips[i].FinalDestroy();
                }
                if (pipPair.ss != null) {
                    explorerPips[i].AddSpecialState(pipPair.ss);
                }
            }

            //apply the rare events
            if (returnedKnowledge.returned) {
                // Picks a random, not-yet-known building from the research tiers, unlocks it and
                // stores it for the result panel. RollResults only lets this result through while
                // some building remains undiscovered.
                var rndAvBdef = Game.I.researchHandler.GetAllBuildingDefinitionInTiers().LWhere(bDef => !Game.I.researchHandler.HasKnowledgeOf(bDef)).ChooseOne();
                Game.I.researchHandler.EnableKnowledgeOfBuilding(rndAvBdef, true);
                returnedKnowledge.def = rndAvBdef;
            }
            if (returnedEvent.returned) {
                Game.I.eventController.ForceAsNextPrediction(returnedEvent.def);
            }
        }

        #endregion
    }
}
