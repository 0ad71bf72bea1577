/*
 * Drives a building's production and actions through the turn phases. Initialise binds feedback
 * and UI, builds per-building copies of the input and output resources, and subscribes
 * StartPhaseGathering and StartNewDay to game events. Each turn StartPhasePreDay picks exchanges
 * and runs trait logic, StartPhaseAutomaticSpending re-activates the building and reassigns
 * workers and resources, and StartPhaseMorning advances construction and the production stage
 * through coroutines. Player actions (PerformAction, PerformBasicAction, ConfirmPlacementAction)
 * first book workers, then play an animation and apply the action in a callback.
 * CurrentProductionStage, currentExchangeId, workerPips and isAnimatingAction are shared by these
 * steps.
 */
using Cat;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BuildingDefinition;
using static Resource;
using Debug = UnityEngine.Debug;

public partial class Building : GameWorldElement, IGameplayElement, ISSTarget {
	/// <summary>
	/// Returns true at once under the traits cheat. Otherwise each output resource must pass the
	/// definition's terrain filter and then the dynamic-trait filter, and the first failure returns
	/// false. A building with no outputs passes. With verbose, the reason for a failure is logged.
	/// </summary>
	public bool FulfillsRequirementsForProduction(bool ignorePavements = false, bool verbose = false) {

		if (TConfig.I.CheatTraitsFulfilled) {
			return true;
		}
		for (int a = 0; a < outputResources.Length; a++) {
			if (verbose) Debug.Log($"Output of {outputResources[a].type} by default: {outputResources[a].max}");
			bool filterBoolTerrain;
			// Only the out flag decides the result here; ignorePavements is passed through so a
			// terrain check can skip pavement requirements.
			definition.GetOutputResourcesValue(terrain, out filterBoolTerrain, currentExchangeId, a, false, false, ignorePavements, this);
			if (!filterBoolTerrain) {
				if (verbose) Debug.LogError($"{nameof(FulfillsRequirementsForProduction)} {this.name} does not fulfill TERRAIN requirement for {outputResources[a].type.name}");
				return false;
			}

			// updateValue is false, so the dynamic-trait filter leaves this at 0 and is used only
			// for its pass or fail result.
			float dummyOutValue = 0;
			if(!this.FilterByAllDynamicTraits(outputResources[a], ref dummyOutValue, updateValue: false)) {
				if (verbose) Debug.LogError($"{nameof(FulfillsRequirementsForProduction)} {this.name} does not fulfill RESOURCE requirement for {outputResources[a].type.name}");
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Virtual: the base sets every output to its maximum, and subclasses can compute a different
	/// value.
	/// </summary>
	protected virtual void ComputeCurrentOutputResourceValue() {
		for (int a = 0; a < outputResources.Length; a++) {
			outputResources[a].SetToMaximum();
		}
	}

	/// <summary>
	/// Inputs start at their maximum. When the definition counts creatures inside, every input is
	/// then forced to NPlacedInside, so with 3 placed inside each input becomes 3.
	/// </summary>
	private void ComputeCurrentInputResourceValue() {
		for (int a = 0; a < inputResources.Length; a++) {
			inputResources[a].SetToMaximum();
		}
		if (this.definition.HasCreaturesInsideAsX) {
			for (int n = 0; n < this.inputResources.Length; n++) {
				this.inputResources[n].ForceTo((int) this.NPlacedInside);
			}
		}
	}

	/// <summary>
	/// Runs only for definitions with several exchanges whose current exchange gives no positive
	/// output. It steps currentExchangeId by 1 within 0..NAvailableResourceExchanges-1 and applies
	/// each exchange in turn. It stops at the first exchange with positive output, or when the id
	/// comes back to the one it started from.
	/// </summary>
	public void SelectBestExchangeWhilePlanning() {
		if (!this.definition.HasMultipleExchanges()) return;

		if (ProducedOutputIsPositive()) return;

		int originalId = currentExchangeId;
		int step = 1;
		do {
			IntHelper.Loop(ref currentExchangeId, step, 0, definition.NAvailableResourceExchanges - 1);
			ApplyCurrentProductionExchange(false, 0);
		} while (!ProducedOutputIsPositive() && currentExchangeId != originalId);
	}

	/// <summary>
	/// Runs the shared trait-list filter over this building's own DynamicTraits.
	/// </summary>
	private bool FilterByAllDynamicTraits(Resource res, ref float value, bool updateValue = true) {

		if (!this.FilterByDynamicTraitsList(res, this.DynamicTraits, ref value, updateValue)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Chains the value through the traits in order, so each trait receives the previous trait's
	/// result. For example, 10 becomes 12 after trait A and 6 after trait B, giving 6. A trait
	/// marked RequiredForAnyOutputAtAll_CheckOutputs that rejects the resource stops the loop and
	/// returns false, setting value to 0 when updating. The final value is written back only when
	/// updateValue is true.
	/// </summary>
	private bool FilterByDynamicTraitsList(Resource res, DynamicTraits  dTraits, ref float value, bool updateValue = true) {
		float prevValue = value;

		foreach(var trait in dTraits.Pairs) { 
			bool filterBool;
			float prevInternalValue = prevValue;
			prevValue = trait.ptr.GetOutputResourcesValue(res.type, prevValue, this.definition, this.terrain, out filterBool);

			if (trait.ptr.RequiredForAnyOutputAtAll_CheckOutputs && !filterBool) {
				if (updateValue) {
					value = 0;
				}
				return false;
			}
			// Logs only while updating with the composition debug flag on, and only when this
			// trait changed the value.
			if (updateValue && BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION && prevInternalValue != prevValue) {
				Cat.Debug.Log($"{this.name} out from {prevInternalValue} to {prevValue} due to trait {trait.ptr.trait.name} lvl {trait.ptr.Level}");
			}
		}
		if (updateValue) {
			value = prevValue;
		}

		return true;
	}

	/// <summary>
	/// Read from the definition for the current exchange, not from the building's own
	/// outputResources array.
	/// </summary>
	public Resource[] DefaultOutputResources => this.definition.OutputResources(currentExchangeId);

	/// <summary>
	/// Lets each static parametric trait of the terrain adjust the value in place, in array order,
	/// so later traits see earlier changes.
	/// </summary>
	private void FilterByTerrainTraits(Resource res, ref float value) {
		// Terrain does not interfeere with dwellings
		if (definition.IsDwelling()) return;
		for (int i = 0; i < terrain.StaticParTraits.Length; i++) {
			var pTrait = this.terrain.StaticParTraits[i];
			float prevValue = value;
			pTrait.FilterResourceDelta(res.type, ref value);
			float newValue = value;
			if (BuildingDefinition.DEBUG_OUT_RESOURCE_COMPOSITION && prevValue != newValue) {
				Cat.Debug.Log($"{this.name} out from {prevValue} to {newValue} due to terrain trait {pTrait.trait.name}");
			}
		}
	}

	/// <summary>
	/// Fetches the feedback object for the current terrain and rebuilds the resource arrays, which
	/// also regenerates that feedback's maxima, before binding it to this building. firstTime skips
	/// UpdateOutputResources; Initialise passes true.
	/// </summary>
	public void ReassignFeedback(bool firstTime = false) {
		feedback = Game.I.buildingsHandler.GetBuildingFeedbackForTerrain(terrain);
		InitialiseInOutResources();
		feedback.SetBuilding(this);
		if (!firstTime) {
			UpdateOutputResources();
		}
	}

	/// <summary>
	/// RegisterUID runs before the GameObject is renamed because the new name embeds the UID. An
	/// existing infoUI is reused and only positioned, hidden and refreshed again.
	/// </summary>
	private void Initialise() {
		ResetState();

		RegisterUID();
		gameObject.name = string.Format("B_{0}_{1}", definition.name, UID);

		ReassignFeedback(true);

		if (!infoUI) {
			infoUI = Game.I.buildingsHandler.GetBuildingInfoUIForTerrain(terrain);
		}
		// The info UI follows this transform, offset upward by an amount scaled by GConfig
		// buildingInfoUIOffset.
		infoUI.SetFollowing(transform, Vector3.up * (0.03125f/2 * GConfig.I.buildingInfoUIOffset));
		infoUI.Hide();
		RefreshTraitsUI();

		infoUI.SetName(definition.GetPrettyName());

		// When we initalize he building we always want modifiers reseted
		// Mostly to prevent bugs because of switch of the terrains
		ResetModifiers();

		// From here the game's gathering phase and new-day events call this building's handlers.
		Game.I.onStartPhaseGathering += StartPhaseGathering;
		Game.I.onStartNewDay += StartNewDay;
	}

	public void ConfirmBuildingPresence() {
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	/// <summary>
	/// Each source resource goes through Resource.Copy and is set to its maximum. If the definition
	/// gives a null list, the existing array is left as it was. RegenerateMax runs after both
	/// arrays are rebuilt.
	/// </summary>
	private void InitialiseInOutResources() {

		var outRes = GetCurrentOutputResourcesFromDefinition();
		if (outRes != null) {
			outputResources = new Resource[outRes.Length];
			for (int i = 0; i < outRes.Length; i++) {
				outputResources[i] = Resource.Copy(outRes[i]);
				outputResources[i].SetToMaximum();
			}
		}

		var inRes = GetCurrentInputResources();
		if (inRes != null) {
			inputResources = new Resource[inRes.Count];
			for (int i = 0; i < inRes.Count; i++) {
				inputResources[i] = Resource.Copy(inRes[i]);
				inputResources[i].SetToMaximum();
			}
		}
		feedback.RegenerateMax();
	}

	/// <summary>
	/// With FIX_EXCHANGES_INIT_AT_START_TURN set, only dwellings choose their exchange here, and
	/// other buildings do so in StartPhaseAutomaticSpending. Without it, dwellings and buildings at
	/// stage 0 choose here. Output values, special states and the per-turn logic of static traits,
	/// then dynamic traits, follow.
	/// </summary>
	public virtual void StartPhasePreDay() {
		if (FIX_EXCHANGES_INIT_AT_START_TURN) {
			if (this is BuildingDwelling) {
				// Do this for dwellings but do it before the other buildings, this ensures dependant buildings work well
				//   Effectively this makes dependency only be derived from production on the turn before ONLY
				InitialiseCorrectProductionExchange();
			}
		} else {
			if (CurrentProductionStage == 0 || this is BuildingDwelling) {
				InitialiseCorrectProductionExchange();
			}
		}
		UpdateOutputResources();

		UpdateSpecialStates();

		for (int i = 0; i < this.definition.AllTraits.r.Count; i++) {
			var trait = this.definition.AllTraits.r[i];
			trait.SpecificPerTurnLogic();
		}

		for (int i = 0; i < this.DynamicTraits.Pairs.Count; i++) {
			var pairs = this.DynamicTraits.Pairs[i];
			pairs.ptr.SpecificPerTurnLogic();
		}
	}

	/// <summary>
	/// Only refreshes the production display from the feedback.
	/// </summary>
	public void HandleNewDay() {
		feedback.RefreshProduction();
	}

	/// <summary>
	/// Zeroes the three building-level modifiers and empties the per-resource and per-tag modifier
	/// tables; Initialise calls this so a building placed again starts with no modifiers.
	/// </summary>
	public void ResetModifiers() {
		modifiersDict[ModifierType.Damage_Resistance] = 0;
		modifiersDict[ModifierType.Road_Mod] = 0;
		modifiersDict[ModifierType.Storage_Mod] = 0;
		resModifiersDict.Clear();
		resTagModifiersDict.Clear();
	}

	/// <summary>
	/// Applies nothing unless traits are active. It then applies only when the building is
	/// activated or in Planning, or when the game unique version is 104 or lower. Static definition
	/// traits apply before dynamic traits, each against the current terrain.
	/// </summary>
	public void ApplyTraitModifiers() {
		if (!TraitsAreActive()) {
			return;
		}

		if (this.Activated || this.state == BuildingState.Planning || VersionChecker.GameUniqueVersion <= 104) {
			for (int i = 0; i < this.definition.AllTraits.r.Count; i++) {
				var trait = this.definition.AllTraits.r[i];
				trait.ApplyModifiers(this.terrain);
			}
			for (int i = 0; i < this.DynamicTraits.Pairs.Count; i++) {
				var pairs = this.DynamicTraits.Pairs[i];
				pairs.ptr.ApplyModifiers(this.terrain);
			}
		}
	}

	/// <summary>
	/// Built buildings always count; a planning one counts only if its terrain allows building it.
	/// </summary>
	public bool TraitsAreActive() {
		return IsBuilt || (this.IsState(BuildingState.Planning) && this.CanBuildOnCurrentTerrain());
	}

	/// <summary>
	/// Empties the elder-generated resource list at each gathering phase, before any first-turn
	/// production check.
	/// </summary>
	protected virtual void StartPhaseGathering() {
		SpecialElderGeneratedResources.Clear();
		if (Config.PRODUCTION_DURING_PASS_TURN) {
			ShouldWeProduceAtFirstTurn();
		}
	}

	/// <summary>
	/// The parametric-action branch re-assigns every worker to the saved action and returns,
	/// skipping the rest. A worker that is not workable clears the whole action, except a
	/// TrainProfession worker blocked only by CannotWorkDueToPicky. Otherwise the building is
	/// deactivated and activated again only when wanted, permitted and possible.
	/// </summary>
	public virtual void StartPhaseAutomaticSpending() {
		if (FIX_EXCHANGES_INIT_AT_START_TURN && CurrentProductionStage == 0 && !(this is BuildingDwelling)) {
			// operate after because some start producing to become dwellings 
			InitialiseCorrectProductionExchange();
		}
		
		if (this.ActionChoice.HasParametricAction()) {
			for (int i = 0; i < workerPips.Count; i++) {
				Worker worker = workerPips[i];

				if (!worker.IsWorkable()) {
					bool keepGoing = false; 

					if (worker.workAction == WorkAction.TrainProfession && (worker as Pipo).CannotWorkDueToPicky()) {
						UnityEngine.Debug.Log($"Keep doing {worker.workAction} for hungry bourgeoises");
						keepGoing = true;
					}
					
					if (!keepGoing) {
						Debug.LogError("Wanted worker " + worker.name + " cannot work anymore in " + this.name + "! Clear action and return!", worker.gameObject);
						this.ClearAction(false);
						return;
					}
				}

				if (this.saveData.actionChoice.action == WorkAction.Task) {
					this.CheckTaskCompletion(true, this.actionBuildingDef);
				}
				TakeWorker(new ActionAssignment(saveData.actionChoice.action, saveData.actionChoice.param), worker, true);
			}
			return;
		}

		bool wasActivatedLastTurn = _wasActivatedLastTurn;
		if (DEBUG_CONSTRUCTION) Print($"Was this activated before? {wasActivatedLastTurn}");
		if (DEBUG_CONSTRUCTION) Print($"Do we want this to be active? {_weWantThisActivated}");
		//If the building was active, we deactivate and reset all resources. If we want the building to be active, it will be activated.
		//As in background mode it wont (we want it just here for potentitial jump, not necessairily to work and produce).
		Deactivate();
		
		bool autoassignFood = OConfig.Instance.AutoassignFood;
		// For buildings needing workers, the food auto-assign option is replaced. Auto-assign then
		// holds only mid multi-stage production, when nolockWorker is unset, or with
		// AlwaysAutoLockPips. For example, at stage 0 with nolockWorker set and AlwaysAutoLockPips
		// off, it is false and all workers are removed below.
		if (NeedsWorkers()) autoassignFood = IsInMiddleOfMultiStageProduction || LockRepeatProduction() || OConfig.Instance.AlwaysAutoLockPips;
		bool canActivate = autoassignFood && _weWantThisActivated && CouldWeAutomaticallyActivate();
		//We autoassign food if we want the building to be active and if we have all the resource for the auto-activation.		
		if (canActivate && CanBeActivated()) {
			Activate();
		}

		if (DEBUG_CONSTRUCTION) Print($"Have we auto-activated and assigned the building (i.e. we wanted this to be active and now we have everything to activate again)? {canActivate}");
		if (DEBUG_CONSTRUCTION) Print($"Can it be activated?? {CanBeActivated()}");

		// If activation was wanted but CanBeActivated now fails, the assignment is auto-removed
		// instead of assigning workers.
		if (canActivate) {
			if (DEBUG_CONSTRUCTION) Debug.Log($"{definition.name}:  Can this building be auto-activated? {CanBeActivated()}");
			if (CanBeActivated()) {
				if (definition.IsTask()) {
					FastTryPerform(WorkAction.Task);
				} else {
					AutoAssignResources();
					if (DEBUG_CONSTRUCTION) Debug.Log($"{definition.name}: Auto-assigned resources!");
					AutoAssignWorkers();
				}
			} else {
				AutoRemoveAssignment(true);
			}
		} else {
			RemoveAllWorkers(false, false);
		}

		// Autonomous WIP buildings get their build action reassigned every turn, whether or not
		// they have workers.
		if (IsWip && definition.BuildsAutonomously) {
			ActionChoice.AssignAction(definition.BuildAction, 0, null, 0);
		}
		feedback.UpdateActivationFeedback();
		UpdateOutputResources();
	}

	/// <summary>
	/// True unless the saved nolockWorker flag is set.
	/// </summary>
	private bool LockRepeatProduction() {
		return !saveData.nolockWorker;
	}
	private bool LockRepeatReplant() {
		// Only planted definitions can lock replanting; all others return false.
		if (!definition.IsPlanted) return false; // only planteds
		return !saveData.nolockWorker;
	}

	/// <summary>
	/// Clears the per-day preference and auto-removal flags, so each day starts without them.
	/// </summary>
	private void StartNewDay() {
		_wePreferredItActivatedThisTurn = false;
		_weAutoRemovedWorker = false;
		infoUI.StartNewDayTriggerPendingNotifications();
	}

	/// <summary>
	/// A regular (non-bonus) morning: the just-built notice is cleared before actions advance.
	/// </summary>
	public virtual IEnumerator StartPhaseMorning() {
		Print("StartPhaseMorning");
		_notifyJustBuilt = false;

		yield return TryAdvanceActions(false);
	}

	/// <summary>
	/// With no workers the answer is 1, so autonomous work still advances one step. Otherwise each
	/// Pipo adds its skill level at this building and any other worker adds 1. Two Pipos at skill 2
	/// and 1 plus one other worker give 4.
	/// </summary>
	public int NActionSteps {
		get {
			if (!HasWorkers()) {
				return 1;
			} 
			int nSteps = 0;
			for (int i = 0; i < workerPips.Count; i++) {
				Worker worker = workerPips[i];
				if (worker is Pipo) {
					nSteps += (worker as Pipo).SkillLevel(this);
				} else {
					nSteps += 1;
				}
			}
			return nSteps;
		}
	}

	public IEnumerator TryAdvanceActions(bool bonusAction) {

		// Steps are captured before the state changes below; the WIP advance further down computes
		// NActionSteps again.
		int nSteps = NActionSteps;
		prevExchangeId = -1;

		// && binds tighter than ||: a Planned building with workers, or Ruins whose chosen action
		// is a build action, enters WIP and waits for its enter animation.
		if (this.IsState(BuildingState.Planned) && HasWorkers() || this.IsState(BuildingState.Ruins) && this.saveData.actionChoice.action.IsBuildAction()) {
			SetState(BuildingState.WIP);
			yield return feedback.EnterWipCO(definition);
		}

		if (VERBOSE_ANIM) if (this != null) Debug.Log("Pre-action " + this.name); else Debug.LogError("Pre-action on NULL building");
		switch (this.ActionChoice.action) {
			case WorkAction.Repair:
				// A bonus repair waits for the animation to finish, while a regular one runs it
				// alongside and marks isWipAdvancing.
				if (bonusAction) {
					yield return AnimateWipAdvancingCO(WipStagePeriod, true);
				} else {
					isWipAdvancing = true;
					StartCoroutine(AnimateWipAdvancingCO(WipStagePeriod, true));
				}
				break;
			case WorkAction.ClearRuins:
				AnimateFullClearingStage(false);
				break;
			case WorkAction.Dismantle:
				AnimateFullClearingStage(true);
				break;
		}

		if (IsState(BuildingState.WIP)) {
			if (definition.BuildsAutonomously || HasWorkers()) {
				bool doAnimation = true;
				// A special action that is not a build action blocks the WIP advance and its
				// animation this turn.
				if (this.ActionChoice.HasSpecialAction() && !this.ActionChoice.action.IsBuildAction()) {
					Debug.LogError($"No WIP for {this.name} as it is performing special action {this.ActionChoice.action}");
					doAnimation = false;
				}
				if (doAnimation) {
					AdvanceTargetBuildingStage(NActionSteps);
					isWipAdvancing = true;
					StartCoroutine(AnimateWipAdvancingCO(WipStagePeriod));
				}
			}
		}

		// Bonus actions leave the daytime feedback and _wasActivatedLastTurn untouched, so that
		// memory reflects the regular morning only.
		if (!bonusAction) {
			feedback.StartPhaseDayTime();
			_wasActivatedLastTurn = Activated;
		}
		if (VERBOSE_ANIM) Debug.Log("TryToAdvanceProductionCO");
		yield return TryToAdvanceProductionCO(nSteps);

		AdvancingActionsAtMorning = false;
	}

	/// <summary>
	/// Completion is tried before advancing, and the advance runs as a bonus.
	/// </summary>
	public IEnumerator TryBonusAction() {
		Debug.LogError("Trying bonus for "  + this.ActionChoice?.ToString());
		yield return TryAdvanceActionCompletion();
		yield return TryAdvanceActions(bonusAction: true);
	}

	/// <summary>
	/// Workers are removed when none are needed or the building is neither WIP nor built. Existing
	/// workers are re-added with the build action during WIP and with Use when built. Without
	/// workers, Use adds neededWorkersMin workers and a build action adds 1, after the production
	/// check.
	/// </summary>
	private void AutoAssignWorkers() {
		if (!NeedsWorkers() || (!IsWip && !IsBuilt)) {
			RemoveAllWorkers(false, false);
			return;
		}

		//Have enough workers for bulding or repairing a building
		WorkAction workAction = IsWip ? definition.BuildAction : WorkAction.Use;
		if (HasWorkers()) {
			for (int i = 0; i < workerPips.Count; i++) {
				Worker worker = workerPips[i];
				DirectAddWorker(new ActionAssignment(workAction, 0), worker);
			}
		} else {
			if (!CanAddWorkerForProduction(false)) {
				feedback.Feedback_RemoveOneWorker();
				return;
			}
			DirectAddWorkers(new ActionAssignment(workAction, 0), (workAction == WorkAction.Use) ? definition.neededWorkersMin : 1);
		}
	}

	/// <summary>
	/// Task completion is checked first; inputs are spent only by a built, activated building.
	/// </summary>
	private void AutoAssignResources() {
		if (saveData.actionChoice.action == WorkAction.Task) {
			CheckTaskCompletion(true, this.actionBuildingDef);
		}
		if (IsBuilt && Activated) {
			SpendAllInputsAndCheckReservingProduction();
		}
	}

	/// <summary>
	/// Reserved food is cleaned globally before the work terrain is retrieved, inputs are spent and
	/// production reservation is checked.
	/// </summary>
	public void SpendAllInputsAndCheckReservingProduction() {
		Game.I.buildingsHandler.CleanReservedFood();
		RetrieveWorkTerrain();
		SpendInputResources();
		CheckReservingProduction();
	}

	/// <summary>
	/// Blocked pips refuse at once; otherwise availability decides, and pop shows the no-worker
	/// popup.
	/// </summary>
	public bool CanAddWorkers(WorkAction workAction, bool pop = false) {
		if (allPipsBlocked) {
			return false;
		}
		if (!CheckWorkersAreAvailable(workAction, 0, pop)) {
			return false;
		}
		return true;
	}

	public bool CheckWorkersAreAvailable(WorkAction action, int param = 0, bool pop = false) {
		bool needOutside, needElder;
		// Only the boolean result is used; the two out flags are not read here.
		if (!MonoSingleton<PipsHandler>.I.HasWorkableFreeFor(this, action, param, out needOutside, out needElder)) {
			if (pop) {
				EH.I.Pop_NoWorker(action, this);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// The first special state that blocks production returns true and, with pop, shows a popup
	/// naming that state.
	/// </summary>
	public bool HasProductionBlocked(bool pop) {
		for (int i = 0; i < SSComponent.SpecialStates.Count; i++) {
			BuildingSpecialStateLogic bLogic = SSComponent.SpecialStates[i];
			if (bLogic.bssDef.productionBlocked) {
				if (pop) EH.I.Pop("bss_blocking", new string[] { bLogic.bssDef.GetPrettyName() });
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A special-state block shows only its own popup. The blockedProduction field or a worker
	/// shortage shows the no-worker popup with neededWorkersMin.
	/// </summary>
	public bool CanAddWorkerForProduction(bool pop) {
		if (HasProductionBlocked(pop)) return false;
		if (blockedProduction || !CanAddWorkers(WorkAction.Use)) {
			if (pop) {
				EH.I.Pop_NoWorker(WorkAction.Use, this, definition.neededWorkersMin);
			}

			return false;
		}
		return true;
	}

	/// <summary>
	/// In this class every path returns true; for a built building needing workers without any,
	/// CanBeActivated is called with all flags false before returning.
	/// </summary>
	public virtual bool CouldWeAutomaticallyActivate() {
		if (IsWip) {
			return true;
		}
		if (definition.NeedsWorkers()) {
			if (HasWorkers()) {
				return true;
			} else if (IsBuilt) {
				CanBeActivated(false, false, false);
				return true;
			}
		}
		return true;
	}

	public bool WillProduceNextTurn()
	{
		// Dwellings produce whenever they can advance; other buildings only when the next turn
		// reaches the final stage.
		return CanAdvanceProduction() && (WillReachMaxProductionStageNextTurn() || this is BuildingDwelling);
	}

	/// <summary>
	/// Does nothing unless built. Advancing calls AdvanceCurrentProductionStage nSteps times, which
	/// stops at the maximum: stage 1, maximum 3 and 4 steps end at 3. After the commit, reaching
	/// the maximum resets single-type production to 0, spawns a machine or gives a trait to the
	/// first worker. A building that cannot advance loses one stage if its production is dynamic.
	/// </summary>
	private IEnumerator TryToAdvanceProductionCO(int nSteps) {
		if (!IsBuilt) {
			yield break;
		}
		if (CanAdvanceProduction()) {
			for (int i = 0; i < nSteps; i++) {
				AdvanceCurrentProductionStage();
			}
			if (VERBOSE_ANIM) Debug.Log("WaitForActionReadyAndCommit");
			yield return WaitForActionReadyAndCommit();

			if (VERBOSE_ANIM) Debug.Log("AnimateProductionStage");
			feedback.AnimateProductionStage();
			if (VERBOSE_ANIM) Debug.Log("productionStageAnimationPeriod");

			// The fast pass-turn setting skips the stage animation wait but not the commit that
			// follows.
			if (!TConfig.I.FastPassTurn_PassTurnSpeed) {
				yield return new WaitForSeconds(FlowConfig.I.productionStageAnimationPeriod);
			}
			CommitResLists_SendPopups();

			if (HasReachedMaxProductionStage() && !this.definition.IsDwelling()) {
				StopWorkAnimation();
				if (IsProductionSingle()) {
					CurrentProductionStage = 0;
				}
				if (IsOfProductionType(ProductionType.Machines)) {
					var machine = Game.I.creaturesHandler.SpawnCreature(definition.producedMachineDef, false);
					AddMachine(machine);
				}

				if(IsOfProductionType(ProductionType.ElderTraits)) {
					// The trait goes to the first entry of workerPips, lasting
					// ProducedTraitDuration.
					this.workerPips[0].AddDynamicTrait(
						new ParameterizedTrait(this.ProducedTraitDef()), this.ProducedTraitDuration()
					);
				}
			}
			else {
				StopWorkAnimation();
			}
		} else {
			if (!IsProductionSingle() && IsProductionDynamic()) {

				DecreaseCurrentProductionStage();
				feedback.AnimateProductionStage();
			}
		}

		if (VERBOSE_ANIM) Debug.Log("PostWorkHideProductionDelay");
		if (!TConfig.I.SuperFastPassTurn_RemoveWaits) {
			yield return new WaitForSeconds(Game.I.passTurnController.PostWorkHideProductionDelay);
		}
		feedback.ShowProduction(false, true);
	}

	private TraitDefinition ProducedTraitDef() {
		// Taken from the first output resource of the current exchange.
		return this.CurrentExchange.outputResources[0].type.TraitDef;
	}

	private int ProducedTraitDuration() {
		// Sets that first output to its maximum and returns its current value as the duration.
		var dup = this.CurrentExchange.outputResources[0];
		dup.SetToMaximum();
		return dup.current;
	}

	public bool IsOfProductionType(ProductionType type) {
		return definition.productionType == type;
	}
	/// <summary>
	/// Scales counts as single only when scalesLikeProducts is set.
	/// </summary>
	public bool IsProductionSingle() {
		return IsOfProductionType(ProductionType.Products)
			|| IsOfProductionType(ProductionType.ElderTraits)
			|| IsOfProductionType(ProductionType.Machines)
			|| IsOfProductionType(ProductionType.Task)
			|| GConfig.I.scalesLikeProducts && IsOfProductionType(ProductionType.Scales);
	}
	/// <summary>
	/// Only Scales, and only with neither scalesLikeProducts nor easierScalesMechanics; Scales with
	/// easierScalesMechanics is neither single nor dynamic, so its stage neither resets at the
	/// maximum nor drops when idle.
	/// </summary>
	public bool IsProductionDynamic() {
		if (GConfig.I.scalesLikeProducts) return false;
		return IsOfProductionType(ProductionType.Scales) && !GConfig.I.easierScalesMechanics;
	}

	public bool HasReachedMaxProductionStage() {
		// Equality suffices because AdvanceCurrentProductionStage never moves past the maximum.
		return CurrentProductionStage == MaxProdStage();
	}

	public bool HasReachedFirstProductionStage() {
		return CurrentProductionStage == 1;
	}

	public bool WillReachMaxProductionStageNextTurn() {
		return FutureProductionStage == MaxProdStage();
	}

	/// <summary>
	/// Current stage plus action steps, capped at the maximum: stage 1 with 3 steps and maximum 3
	/// gives 3. A building that cannot advance keeps its current stage.
	/// </summary>
	public int FutureProductionStage {
		get {
			if (!CanAdvanceProduction()) return CurrentProductionStage;
			return Mathf.Min(CurrentProductionStage + NActionSteps, MaxProdStage());
		}
	}

	/// <summary>
	/// Depends on currentExchangeId, so switching exchange can change the maximum and every check
	/// built on it.
	/// </summary>
	public int MaxProdStage() {
		return definition.MaxProductionStages(currentExchangeId);
	}

	public bool IsMultiStageProduction {
		get {
			return MaxProdStage() > 1;
		}
	}

	/// <summary>
	/// Any stage above 0 counts, including a stage held at the maximum by non-single production.
	/// </summary>
	public bool IsInMiddleOfMultiStageProduction {
		get {
			return CurrentProductionStage > 0;
		}
	}

	public int ProductionStagesLeft {
		get {
			return MaxProdStage() - CurrentProductionStage;
		}
	}

	/// <summary>
	/// Also refreshes the production display, unlike a direct assignment.
	/// </summary>
	private void ResetCurrentProductionStage() {
		CurrentProductionStage = 0;
		feedback.RefreshProduction();
	}

	private void AdvanceCurrentProductionStage() {
		if (HasReachedMaxProductionStage()) return;
		CurrentProductionStage++;
	}

	/// <summary>
	/// Floors at 0.
	/// </summary>
	private void DecreaseCurrentProductionStage() {
		if (CurrentProductionStage == 0) return;
		CurrentProductionStage--;
	}

	/// <summary>
	/// The terrain is assigned before the building enters Planning.
	/// </summary>
	public void StartConstructionOn(MapTerrain _terrain) {

		SetTerrain(_terrain);
		SetState(BuildingState.Planning);
	}

	/// <summary>
	/// Walks the states in order Planned, WIP and Built, forcing the building stage to its maximum
	/// between them, with hitpoints full and the activation wish cleared. When loading, it skips
	/// exchange setup, statistics, feedback, the pavement cheat, the terrain change and the popup
	/// refresh; ClearAction always runs.
	/// </summary>
	public void InstantConstruction(bool loading = false) {
		definition.SetEncountered();
		CurrentHitpoints = MaxHitpoints;
		SetState(BuildingState.Planned);
		_weWantThisActivated = false;
		SetState(BuildingState.WIP);
		ForceBuildingStage(MaxBuildingStage);
		SetState(BuildingState.Built);
		// the cheat for instant construction is triggered already in the first turn without invoking a first layer, thus not giving a correct product to this initial exchange
		//    which means no production
		if (!loading) { 
			InitialiseCorrectProductionExchange();
		}
		if (!loading) Game.I.statisticsHandler.Increment(StatisticType.N_BUILDINGS_BUILT);
		if (!loading) feedback.UpdateActivationFeedback();

		ClearAction();

		if (!loading && TConfig.I.CheatBuildAnywhere) {
			AutoCreatePavement(this.definition, this.terrain);
		}

		if (!loading && ObjectUtils.NotNull(definition.autoChangeTerrain)) {
			terrain.SetTerrainDefinition(definition.autoChangeTerrain);
		}

		if (!loading) Game.I.resourcesPoolGui.RefreshShownKnownPopUps();
	}

	/// <summary>
	/// Does nothing while loading. Tasks return early unless their effect changes terrain. When the
	/// buildable trait cannot build on the terrain even ignoring pavements and has a Task, that
	/// task's effect is applied to the terrain.
	/// </summary>
	public static void AutoCreatePavement(BuildingDefinition definition, MapTerrain terrain) {
		if (Game.I.IsCurrentlyLoading) {
			return;
		}

		var trait = definition.buildableTrait;

		if (definition.IsTask() && definition.taskEffectType != TaskEffectType.ChangeTerrain) {
			return; // tasks do not care about prior pavements or not
		}

		if (!trait.CanBuildOn_IgnorePavements(terrain) && trait.Task != null) {
			BuildingTask.ApplyTaskEffect(trait.Task, terrain.Building, terrain);
		}
	}

	/// <summary>
	/// Clears the just-built notice and restores presence from IsBuilt before refreshing the
	/// feedback.
	/// </summary>
	public void RefreshPostLoad() {
		_notifyJustBuilt = false;
		SetPresenceState(IsBuilt, false);
		feedback.RefreshPostLoad();
		RefreshFeedback();
	}

	/// <summary>
	/// Instant construction also changes the terrain definition when one is set, so on that path
	/// the change is applied twice, the second time with false.
	/// </summary>
	public void ConfirmPlanned() {
		SetState(BuildingState.Planned, false);
		ConfirmBuildingPresence();
		if (isInstantBonus || TConfig.I.CheatInstantConstruction) {
			InstantConstruction(false);
		}

		if (ObjectUtils.NotNull(definition.autoChangeTerrain)) {
			terrain.SetTerrainDefinition(definition.autoChangeTerrain, false);
		}
	}

	/// <summary>
	/// Rebuilds a running action from CurrentActionLogic. It books the needed workers, rebinds the
	/// logic to this building, adds the booked workers, resumes the choice and registers the
	/// special action, with the task check for tasks.
	/// </summary>
	public void ReassignCurrentAction() {
		ActionLogic actionLogic = CurrentActionLogic;
		BookWorkers(actionLogic.ActionAssignment, actionLogic.Definition.NeededWorkers_Actual(this), false);
		actionLogic.building = this;
		AddBookedWorkers(false);
		FeedbackGetWorkers(actionLogic.Action, actionLogic.Param, true);
		UpdateActivationFeedback();
		feedback.UnsetForcedData();
		ActionChoice.ResumeAction();
		Game.I.specialCreatureActionLibrary.AssignToSpecialAction(this, actionLogic.Action, actionLogic.WorkerAndTargetCreatures.ToArray(), null, actionLogic.UseGenericActionKey);
		if (ActionChoice.action == WorkAction.Task) CheckTaskCompletion(true, this.actionBuildingDef);
		Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
	}

	public static bool PERFORM_ACTION_VERBOSE => VERBOSE_FORCE_REMOVAL;

	/// <summary>
	/// Deactivates an active building that needs workers, then books nWorkers. Actions needing
	/// player input wait for it, then play the enter animation, then apply. Actions with a special
	/// animation play it and then apply, and the rest apply at once. Animated paths set
	/// isAnimatingAction, which FinalActionPostAnimation clears.
	/// </summary>
	public void PerformAction(WorkAction action, int param, Action actionFunc, int nWorkers = 1) {
		if (PERFORM_ACTION_VERBOSE || Action_CureCSS.VERBOSE) Print($"[Action] PerformAction FOR SPECIAL ACTION {action} on {name}");

		feedback.UnsetForcedData();
		if (NeedsWorkers() && Activated) {
			ActOnWhileBuiltLogic_DeactivateLogic();
		}

		ActionAssignment assignment = new ActionAssignment(action, param);
		BookWorkers(assignment, nWorkers);

		if (ActionLogicFor(action, param).RequiresPlayerInput) {
			isAnimatingAction = true;
			if (PERFORM_ACTION_VERBOSE) Debug.LogError($"[Action] AnimateActionCO_WithActionLogic {action} {name}");
			StartCoroutine(AnimateActionCO_WithActionLogic(action, () => MoveInputCO(action, param), ()=> ApplyActionCO(action, param, actionFunc)));
		} else if (feedback.HasSpecialActionAnim(action)) {
			isAnimatingAction = true;
			if (PERFORM_ACTION_VERBOSE) Debug.LogError($"[Action] AnimateActionCO {action} {name}");
			StartCoroutine(AnimateActionCO(() => feedback.EnterSpecialActionCO(action), () => ApplyActionCO(action, param, actionFunc)));
		} else {
			ApplyActionCO(action, param, actionFunc);
		}
	}
	// After the player's input (PlayerInputCO), the building shows the action starting
	private IEnumerator MoveInputCO(WorkAction action, int param) {
		if (feedback.HasSpecialActionAnim(action)) yield return feedback.EnterSpecialActionCO(action);
	}

	// The booked workers take the action: its choice is kept, actionFunc starts it (pays), the workers go there
	private void ApplyActionCO(WorkAction action, int param, Action actionFunc) {
		ActionLogic actionLogic = ActionLogicFor(action, param);
		actionLogic.Assign(ActionChoice);
		AddBookedWorkers();
		actionFunc();
		FeedbackGetWorkers(action, param);
		UpdateActivationFeedback();
		Game.I.specialCreatureActionLibrary.AssignToSpecialAction(this, action, actionLogic.WorkerAndTargetCreatures.ToArray(), null, actionLogic.UseGenericActionKey);
		Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(this, false);
	}

	/// <summary>
	/// Plant takes its production turns from the action cost and others use 0. The choice is
	/// assigned before booking; if booking fails, no animation runs and false is returned.
	/// </summary>
	protected bool PerformBasicAction(WorkAction action, int param, Action actionFunc, int nWorkers = 1) {
		int prodTurns = action == WorkAction.Plant ? ActionLogicFor(action, param).Cost().Turns : 0;
		ActionAssignment assignment = new ActionAssignment(action, param);
		ActionChoice.AssignAction(action, param, null, prodTurns);
		bool success = BookWorkers(assignment, nWorkers);
		if (success) {
			isAnimatingAction = true;
			StartCoroutine(AnimateActionCO(null, delegate {
				AddBookedWorkers();
				actionFunc();
				FeedbackGetWorkers(action, param);
			}));
		}
		return success;
	}

	/// <summary>
	/// Booking needs single placement and a free workable pip. When planning is allowed without
	/// resources, a non-instant placement whose cost cannot be paid books nothing. With
	/// PLAN_SEPARATE_FROM_WORKER false, workers are booked regardless. The &amp; and | operators
	/// evaluate every operand but give the same boolean results as &amp;&amp; and ||.
	/// </summary>
	public void ConfirmPlacementAction(bool instantMode, bool multiMode) {
		WorkAction buildAction = definition.BuildAction;
		bool hasWorkableFree = Game.I.pipsHandler.HasWorkableFreeFor(this, buildAction, 0, out bool needOutsidePipoFree, out bool needElderPipoFree);
		bool doBookWorker = !multiMode & hasWorkableFree;
		if (!instantMode & doBookWorker && GConfig.I.canPlanWithoutResources && !Game.I.resourcesHandler.CheckCanPayCost(BuildCost)) {
			doBookWorker = false;
		}

		if (!PLAN_SEPARATE_FROM_WORKER | doBookWorker) {
			BookWorkers(new ActionAssignment(buildAction), 1, instantMode);
		}
		// The instant-construction cheat confirms without the planned animation.
		if (TConfig.I.CheatInstantConstruction) {
			_ConfirmPlacementAction(instantMode, doBookWorker, multiMode);
			return;
		}
		isAnimatingAction = true;
		if (PERFORM_ACTION_VERBOSE) Debug.LogError($"[Action] AnimateAction EnterPlannedCO {buildAction} {name}");
		StartCoroutine(AnimateActionCO(() => feedback.EnterPlannedCO(multiMode, definition), () => _ConfirmPlacementAction(instantMode, doBookWorker, multiMode)));
	}

	/// <summary>
	/// Workers of a hidden building on the terrain are removed first. The same booking condition
	/// adds the booked workers and activates, and for non-instant placement it also assigns the
	/// build action and pays. Planted definitions use BuildCost turns. Distances and reachable
	/// borders are recomputed last.
	/// </summary>
	private void _ConfirmPlacementAction(bool instantMode, bool doBookWorker, bool multiMode) {
		if (terrain.HasHiddenBuilding) {
			terrain.HiddenBuilding.RemoveAllWorkers();
		}
		terrain.Building.isInstantBonus = instantMode;
		if (!PLAN_SEPARATE_FROM_WORKER | doBookWorker) {
			AddBookedWorkers(instantMode);
			terrain.Building.Activate();
		}
		WorkAction buildAction = definition.BuildAction;
		terrain.ActionConfirmHouse();
		if (!multiMode) {
			Game.I.mapController.ClearSelections();
		}
		Game.I.elder.ConfirmBuildingPosition(transform.position);
		Game.I.audioController.Play("b_placement");
		if (!instantMode & (!PLAN_SEPARATE_FROM_WORKER | doBookWorker)) {
			FeedbackGetWorkers(buildAction);
			int prodTurns = definition.IsPlanted ? definition.BuildCost.Turns : 0;
			ActionChoice.AssignAction(buildAction, 0, null, prodTurns);
			PayForPlanned();
		}
		if (!instantMode & definition.IsPlanted) {
			Game.I.instructionsHandler.UnlockHint("Build_plants");
		}
		Game.I.BuildingPlacementHandler.RecomputeDistances(false, showNotReachable: false);
		Game.I.mapController.RefreshReachableBorders(false, false, true);
	}

	/// <summary>
	/// Waits for the action logic's player input before the animation and callback run.
	/// </summary>
	public IEnumerator AnimateActionCO_WithActionLogic(WorkAction workAction, Func<IEnumerator> animCoroutine, Action action) {
		isAnimatingAction = true;
		yield return ActionLogicFor(workAction).PlayerInputCO();
		yield return AnimateActionCO(animCoroutine, action);
	}


	/// <summary>
	/// The action runs before isAnimatingAction is cleared, so activation feedback and grid focus
	/// refresh after its effects.
	/// </summary>
	public void FinalActionPostAnimation(Action action) {
		action();

		isAnimatingAction = false;
		UpdateActivationFeedback();
		StaticInput.RefreshStoppingGridFocusFlag();
	}

}
