/*
 * Manages a dwelling building's residents and the daily cycle by which they grow in number or
 * starve. The live roster sits in `creatures`, with at most one tracked child in `childCreature`
 * unless a global trait lifts that limit. `_currentTotalGenerationStep` counts growth progress,
 * and `saveData.makeChildCooldown` paces auto-spawned children. Each morning clears
 * `newCreaturesToday`. At pre-day, an activated dwelling feeds its older residents and advances
 * spawning, while an unfed one starves them and retracts growth. Creatures enter through
 * `SetAsHomeFor` and leave through `RemoveFromHome` or `KillCreature`, and each of these refreshes
 * output resources so the creature count stays in step with the roster.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingDwelling : Building {
	/// <summary>
	/// Returns the live roster list itself, not a copy, so changes made through it alter this
	/// dwelling's residents.
	/// </summary>
	public List<Creature> DwellingCreatures => creatures;
	public int NDwellers => creatures?.Count ?? 0;

	/// <summary>
	/// Keeps the building animated while anyone lives here or while a growth or lure action is
	/// chosen, even if the dwelling is empty.
	/// </summary>
	public override bool ShouldAnimate => HasDwellers()
		|| ActionChoice.action == WorkAction.Growth
		|| ActionChoice.action == WorkAction.LureCreature;

	/// <summary>
	/// Static, so it applies to every animal dwelling at once; see `AutoSpawnNextChildren`.
	/// </summary>
	public static bool ANIMALS_AUTO_PROCREATE = true;
	public bool _growthBlocked;
	public bool _dwellingBlocked;
	public int _hungerTurnsCount;
	public int _currentTotalGenerationStep;
	/// <summary>
	/// Residents housed or born since the last morning; `OldCreatures` leaves them out of the
	/// pre-day food changes.
	/// </summary>
	public List<Creature> newCreaturesToday = new List<Creature>();

	private List<Creature> creatures;
	private Creature childCreature;
	private bool _isCreatureSpawningEnabled;
	private bool _shouldCheckForDynamicsFlag;

	/// <summary>
	/// Null when the dwelling is empty or its first resident is not a `Pipo`; otherwise the first
	/// resident's race decides which pips `CanHaveAsDweller` accepts.
	/// </summary>
	public RaceDefinition DwellingRace =>
		!creatures.HasElements() ? null : (creatures[0] as Pipo)?.RaceDefinition;

	protected override void ResetState() {
		base.ResetState();
		creatures = new List<Creature>();
		childCreature = null;

		_hungerTurnsCount = 0;
		_isCreatureSpawningEnabled = false;
		_shouldCheckForDynamicsFlag = false;
		_growthBlocked = false;
		// A cooldown of 1 means an auto-spawning dwelling spends its first advancing day lowering
		// this to 0 and spawns a child on the second.
		saveData.makeChildCooldown = 1;
		SetCurrentGenerationStep(0);
	}

	public override void FinalDestroy(bool forceClear = false, bool wasHidden = false, bool triggerRefresh = true,
		bool clearForReset = false) {
		base.FinalDestroy(forceClear, wasHidden, triggerRefresh, clearForReset);

		DisableCreatureSpawning();
		// A reset-only clear keeps residents attached; a real destroy evicts them and starts a
		// homeless search.
		if (!clearForReset) {
			RemoveAllFromHome();
		}
	}

	private Resource GetCreatureResource() {
		foreach (Resource r in outputResources) {
			if (r.IsCreature()) {
				return r;
			}
		}

		return null;
	}

	private int GetCreatureResourceIndex() {
		for (int i = 0; i < outputResources.Length; i++) {
			if (outputResources[i].IsCreature()) {
				return i;
			}
		}

		return -1;
	}

	protected override void ComputeCurrentOutputResourceValue() {
		int nAlive = 0;
		for (int i = 0; i < creatures.Count; i++) {
			if (creatures[i].IsAlive) {
				nAlive++;
			}
		}

		// Counts only living residents, so a dead creature still on the roster does not add to the
		// creature resource.
		GetCreatureResource().SetCurrent(nAlive);
	}

	private bool CreatureIsAdultFarmAnimal(Creature c) {
		return c.HasTrait(Game.I.creaturesHandler.farmAnimalTrait) &&
		       !c.HasTrait(Game.I.creaturesHandler.childTrait);
	}

	private void CheckAdditionOfDynamicsLater() {
		_shouldCheckForDynamicsFlag = true;
	}

	private void CheckAdditionOfDynamics() {
		_shouldCheckForDynamicsFlag = false;
		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
	}

	/// <summary>
	/// Decides pip versus other creatures from the type of the first creature-output resource, not
	/// from any definition flag.
	/// </summary>
	private bool IsPipDwelling() {
		return GetCreatureResource().type == Game.I.resourcesHandler.pipResourceType;
	}

	public bool IsLifeDwelling() {
		return definition.IsLifeDwelling();
	}

	public override bool CanAdvanceProduction() {
		return _isCreatureSpawningEnabled && HasDwellers();
	}

	public override bool CouldWeAutomaticallyActivate() {
		// An empty dwelling that still needs its first growth action is never auto-activated, so
		// it does not take food before it has anyone to feed.
		if (NeedsFirstGrowth()) {
			return false;
		}

		return base.CouldWeAutomaticallyActivate() || IsBuilt && CanBeActivated();
	}

	private bool CanHaveMoreChildren() {
		if (GTH.HasGlobalTrait(ParametericLogicID.NoLimitOfChildrenPerHouse)) {
			return true;
		}
		return childCreature == null;
	}

	public void ForceChildCreature(Creature c) {
		childCreature = c;
	}

	public Creature Child => childCreature;

	protected override void EnterStateBuilt() {
		base.EnterStateBuilt();
		// During a cutscene spawning stays disabled, so the pre-day cycle neither advances nor
		// retracts for this building.
		if (Game.I.IsInCutscene()) {
			return;
		}

		EnableCreatureSpawning();
		// The procreate mechanic unlocks only when a pip dwelling other than the centre is built
		// during live play, not while loading or testing visuals.
		if (!Game.I.IsCurrentlyLoading && !TConfig.I.testBuildingVisuals && IsPipDwelling() &&
		    definition.buildingType2 != BuildingType2.Dwelling_Center) {
			MonoSingleton<MechanicsHandler>.I.Unlock("Action_Procreate");
		}
	}

	protected override void ExitStateBuilt() {
		base.ExitStateBuilt();
		DisableCreatureSpawning();
	}

	protected override void EnterStateRuins() {
		// Residents are evicted before the base state change runs.
		RemoveAllFromHome();
		base.EnterStateRuins();
	}

	public override IEnumerator StartPhaseMorning() {
		newCreaturesToday.Clear();
		yield return base.StartPhaseMorning();
	}

	public override void StartPhasePreDay() {
		base.StartPhasePreDay();
		if (Game.I.WeJustStartedNewGame()) {
			return;
		}

		// Advances only when the building is activated, meaning fed, or on the first turn when
		// `Config.ADD_RESOURCES_AT_FIRST_TURN` is set; any other day counts as a hunger turn.
		if (CanAdvanceStep()) {
			_hungerTurnsCount = 0;
			if (!GConfig.I.foodSeparatedFromBuildings) {
				OldCreatures.ForEach(c => c.FoodUp());
			}

			AdvanceCreatureSpawning();
		} else {
			_hungerTurnsCount++;
			if (!GConfig.I.foodSeparatedFromBuildings) {
				OldCreatures.ForEach(c => c.FoodDown());
			}

			RetractCreatureSpawning();
		}
	}

	private IEnumerable<Creature> OldCreatures {
		get {
			for (int iCreature = 0; iCreature < creatures.Count; iCreature++) {
				Creature c = creatures[iCreature];
				if (newCreaturesToday.Contains(c)) {
					continue;
				}

				yield return c;
			}
		}
	}

	protected override void StartPhaseGathering() {
		base.StartPhaseGathering();
		// Runs the resource refresh that `TransformChildToAdult` deferred, once per gathering
		// phase, and clears the flag.
		if (_shouldCheckForDynamicsFlag) {
			CheckAdditionOfDynamics();
		}
	}

	public override void StartPhaseAutomaticSpending()
	{
		base.StartPhaseAutomaticSpending();
		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
	}

	private void EnableCreatureSpawning() {
		_isCreatureSpawningEnabled = true;
	}

	private void DisableCreatureSpawning() {
		_isCreatureSpawningEnabled = false;
	}

	/// <summary>
	/// Returns without moving the generation step when spawning is disabled or growth is blocked.
	/// </summary>
	private void AdvanceCreatureSpawning() {
		if (!_isCreatureSpawningEnabled) {
			return;
		}

		if (_growthBlocked) {
			return;
		}

		// A non-auto dwelling with room that could procreate and has no growth action chosen waits
		// for the player's growth action and does not count the day as progress.
		if (!AutoSpawnNextChildren && HasSpaceAndCouldProcreate() &&
		    DwellersCount < PotentialCreaturesCount &&
		    !ActionChoice.HasAsCurrentAction(WorkAction.Growth)) {
			DLog("Pip dwelling cannot procreate");
			return;
		}

		SetCurrentGenerationStep(_currentTotalGenerationStep + 1);
		// Example with `StepsPerCreature` = 2: after a spawn the cooldown is 2. The next advancing
		// days take it to 1 and then 0, each time returning early, and the third advancing day
		// spawns the next child.
		if (AutoSpawnNextChildren && DwellersCount < PotentialCreaturesCount) {
			if (saveData.makeChildCooldown > 0) {
				saveData.makeChildCooldown--;
				DLog("Reducing child cooldown to " + saveData.makeChildCooldown);
				return;
			}

			DLog("Auto- spawning a child");
			childCreature = SpawnChildCreature();
		}
	}

	public static int NAnimalsToAutoProcreate => 1;

	public bool AutoSpawnNextChildren {
		get {
			if (definition.autoSpawnsChildren) {
				return true;
			}
			// An empty animal dwelling never auto-procreates, because it needs at least
			// `NAnimalsToAutoProcreate` (1) resident.
			if (ANIMALS_AUTO_PROCREATE && definition.IsAnimalDwelling() && NDwellers >= NAnimalsToAutoProcreate) {
				return true;
			}

			return false;
		}
	}

	public bool LastCreatureIsChild() {
		if (creatures.Count == 0) {
			return false;
		}

		return creatures.Last().definition.HasTrait(Game.I.creaturesHandler.childTrait);
	}

	private void RetractCreatureSpawning() {
		if (!_isCreatureSpawningEnabled) {
			return;
		}

		if (creatures.Count > 0) {
			Creature lastCreature = creatures.Last();
			// A child at the end of the roster is marked hungry even when the step is already
			// zero.
			if (LastCreatureIsChild()) {
				DLog("Stunning child");
				SetCreatureHungry(lastCreature);
			}
		}

		if (IsAtZeroStep()) {
			DLog("Zero step.");
			return;
		}

		// One step is lost per unfed day. When the dwelling is full, its last resident is also
		// killed, but the generation step is not lowered a second time.
		SetCurrentGenerationStep(_currentTotalGenerationStep - 1);
		if (creatures.Count > 0) {
			SetLastCreatureHungry();
		}

		if (DwellersCount == PotentialCreaturesCount) {
			DLog("Kill the last pip");
			KillLastCreatureWithoutRetractingGeneration(NotificationType.death_nofood);
		}
	}

	private void SpawnAllCreatures() {
		Resource creature = GetCreatureResource();
		// Tries `max` times, but `SpawnAdultCreature` returns null once the dwelling is full, so
		// extra passes do nothing.
		for (int i = 0; i < creature.max; i++) {
			SpawnAdultCreature();
		}
	}

	private void SpawnAllCreaturesForCurrentGenerationStep() {
		DLog(string.Format("Spawning creatures: {0}", PotentialCreaturesCount));
		for (int i = 0; i < PotentialCreaturesCount; i++) {
			SpawnAdultCreature();
		}
	}

	private Creature SpawnChildCreature(RaceDefinition raceDef = null, int colorIndex = -1) {
		if (raceDef == null) {
			// Without a given race, the current elder's forced race is used.
			raceDef = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().forcedRace;
		}

		Creature c = SpawnCreature(definition.spawnedCreatureDefinition, raceDef, true);
		// A non-negative `colorIndex` copies a parent's colour; -1 makes the pip roll a fresh
		// colour.
		if (c is Pipo p) {
			if (colorIndex >= 0) {
				p.ForceColor(colorIndex);
			} else {
				p.ForceColor(p.RollNewPipColorIndex());
			}
		}

		c.Do_WanderAroundHome();

		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
		// Restarts the auto-spawn cooldown at one full creature's worth of steps.
		saveData.makeChildCooldown = StepsPerCreature;
		return c;
	}

	private Creature SpawnAdultCreature() {
		// Returns null, spawning nothing, when the dwelling is blocked or full.
		if (!HasSpaceForAdditionalCreatures()) {
			return null;
		}

		RaceDefinition raceDef = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().forcedRace;
		Creature c = SpawnCreature(definition.spawnedCreatureDefinition, raceDef,false);
		c.Do_Wander();

		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
		return c;
	}

	private Creature SpawnCreature(CreatureDefinition creatureDefinition, RaceDefinition raceDef,bool child) {
		Creature c;
		if (IsPipDwelling()) {
			c = Game.I.pipsHandler.SpawnNewPip(raceDef, child);
			(c as Pipo).ApplyFilters(definition.SpecificPipFilters);
		} else {
			CreatureDefinition def = child ? creatureDefinition.childDefinition : creatureDefinition;
			c = Game.I.creaturesHandler.SpawnCreature(def);
		}

		// Passing true raises the generation step by `StepsPerCreature` for the newcomer, and the
		// home change is made without notifications.
		SetAsHomeAndSpawnHere(c, true);
		Game.I.CreaturesResourcesHandler.UpdateResourceValues();

		return c;
	}

	public void TransformChildToAdult(Creature childCr) {
		if (ObjectUtils.IsNull(childCr)) {
			return;
		}

		// Only the creature in this dwelling's child slot can be promoted; anything else is logged
		// and ignored.
		if (childCr != childCreature) {
			Debug.LogError("Trying to transform wrong child!");
			return;
		}

		childCreature = null;

		// Frees the child slot for a new birth and defers the creature-resource refresh to the
		// next gathering phase.
		CheckAdditionOfDynamicsLater();
		UpdateOutputResources();
	}

	public void SetAsHomeAndSpawnHere(Creature c, bool addToGenSteps = false) {
		SetAsHomeFor(c, addToGenSteps, true,false);
		SpawnHere(c);
	}

	public void SetAsHomeFor(Creature c, bool addToGenStep = false, bool handleStatusChange = true, bool notify = true) {
		// Marks the creature as part of the village even when the checks below stop it from being
		// housed.
		c.InVillage = true;
		bool shouldBeConsidered = true;
		Pipo p = c as Pipo;
		// Pips that report no need for housing are never added to the roster.
		if (p != null && !p.NeedsHousing()) {
			shouldBeConsidered = false;
		}

		if (!shouldBeConsidered) {
			return;
		}

		// Elders get this building as their home but are not added to the roster, the generation
		// step or the new-today list.
		if (!c.IsElder) {
			newCreaturesToday.Add(c);
		}
		c.AssignHome(this);
		if (!c.IsElder) {
			creatures.Add(c);
			int step = StepsPerCreature;
			if (addToGenStep) {
				SetCurrentGenerationStep(_currentTotalGenerationStep + step);
			}

			c.RemoveSpecialState(Game.I.specialStatesHandler.HomelessCSS, notify);
			c.RemoveSpecialState(Game.I.specialStatesHandler.SettlingCSS, notify);
			UpdateOutputResources();
		}

		// Any child assigned here takes the child slot, replacing an earlier occupant of it.
		if (c.IsChild) {
			if (BuildingsHandler.VERBOSE_HOME_ASSIGNMENT) {
				Cat.Debug.LogError("[Home] Child creature " + c.name + " assigned to " + name, c.gameObject);
			}

			childCreature = c;
		}

		if (handleStatusChange) {
			Game.I.buildingsHandler.HandleBuildingStatusChange();
		}
	}

	public void RemoveFromHome(Creature c, bool checkHomeless = true,bool notify = true) {
		// Removes the creature only if this dwelling is its home; the homeless search still runs
		// either way when `checkHomeless` is set.
		if (c.homeBuilding == this) {
			c.RemoveHome(notify);
			creatures.Remove(c);
			UpdateOutputResources();
		}

		if (checkHomeless) {
			Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes();
		}
	}

	public void DirectlyMoveHome(Creature c, BuildingDwelling newHome) {
		// Skips the homeless search on the way out, so the creature is not rehoused elsewhere
		// before the new home claims it; the new home also gains its generation steps.
		RemoveFromHome(c, false);
		newHome.SetAsHomeFor(c, true);
	}

	public Creature GetCreature(int i) {
		return creatures[i];
	}

	public List<Creature> GetCreatures() {
		return creatures;
	}

	public List<Creature> GetUsableCreatures() {
		return creatures.LWhere(c => c.Usable);
	}

	public void RemoveAllFromHome(bool notify = true, bool checkForHomeless = true) {
		// Walks backwards because `RemoveFromHome` shrinks the list during the loop, and runs one
		// homeless search at the end instead of one per creature.
		for (int i = creatures.Count - 1; i >= 0; i--) {
			if (creatures[i] == childCreature) {
				childCreature = null;
			}

			RemoveFromHome(creatures[i], false, notify);
		}

		if (checkForHomeless) {
			Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes(this, notify);
		}
	}

	public void KillAllCreatures(NotificationType notificationType, bool keepInside, bool bloody) {
		// Walks backwards because `KillCreature` removes each entry. Each body is placed at a
		// random offset of up to 20 pixels on each axis around the building first.
		for (int i = creatures.Count - 1; i >= 0; i--) {
			const int scatter = 20;
			creatures[i].SetPos(SmoothPos + new Vector3(ViewGrid.PixelToWorld(CRandom.I.IntCosmetic(-scatter, scatter))
					, ViewGrid.PixelToWorld(CRandom.I.IntCosmetic(-scatter, scatter))));
			KillCreature(creatures[i], notificationType, true, false, DeathType.Death, keepInside,bloody);
		}
	}

	public void KillLastCreature(NotificationType notificationType) {
		// The roster must be non-empty here; with zero residents the index becomes -1.
		Creature creature = creatures[creatures.Count - 1];
		KillCreature(creature, notificationType);
	}

	private void KillLastCreatureWithoutRetractingGeneration(NotificationType notificationType) {
		// Under the new food mechanics, starvation never kills from this path.
		if (GConfig.I.newFoodMechanics) {
			return;
		}
		Creature creature = creatures[creatures.Count - 1];
		KillCreature(creature, notificationType, false, true);
	}

	public void RemoveSpawnedCreature(Creature c) {
		if (creatures.Contains(c)) {
			creatures.Remove(c);
		}
	}

	public void KillCreature(Creature c, NotificationType notificationType,
	                         bool retractGeneration = true, bool markForAnimatedKilling = false, DeathType deathType = DeathType.Death,
	                         bool keepInside = false,bool bloody = false) {
		// Does nothing for a creature that is not on this dwelling's roster.
		if (creatures.Contains(c)) {
			creatures.Remove(c);
			if (c == childCreature) {
				childCreature = null;
			}

			// Picks one of three death presentations: an animated hunger death, a death shown
			// inside the building, or a death after walking out into the open.
			if (markForAnimatedKilling) {
				KillParams kp = new KillParams() {
					bloody = bloody,
					deathAnim = AnimChoice.Pain, notificationType = notificationType,
					deathFXPrefab = Game.I.specialFXHandler.hungerFX,
					deathType = deathType
				};
				c.MarkForAnimatedKilling(kp);
			} else if (keepInside) {
				c.Show();
				c.Kill(bloody,notificationType, true);
			} else {
				c.GetInTheOpenThenKill(notificationType, bloody);
			}

			if (retractGeneration) {
				// Removes one creature's worth of steps, clamped at 0. Example: step 3 with
				// `StepsPerCreature` 4 becomes 0, not -1.
				SetCurrentGenerationStep(Mathf.Max(_currentTotalGenerationStep - StepsPerCreature, 0));
			}

			UpdateOutputResources();
			Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes();
			Game.I.CreaturesResourcesHandler.UpdateResourceValues();
		}
	}

	private void SetLastCreatureHungry() {
		if (Config.IN_TUTORIAL_SCENE) {
			return;
		}

		SetCreatureHungry(creatures.Last());
	}

	private void SetCreatureHungry(Creature c) {
		// Marking creatures hungry is skipped under the new food mechanics and in the tutorial
		// scene.
		if(GConfig.I.newFoodMechanics) {
			return;
		}
		if (Config.IN_TUTORIAL_SCENE) {
			return;
		}

		CreatureSpecialStateDefinition cssHungry = Game.I.specialStatesHandler.GetHungryCSS();
		c.MarkForCSS(cssHungry);
	}

	public bool IsGrowthBlocked => _growthBlocked;

	public void SetGrowthBlocked(bool choice) {
		_growthBlocked = choice;
	}

	public void SetDwellingBlocked(bool choice) {
		_dwellingBlocked = choice;
		// Blocking deactivates the building, restores its inputs and evicts everyone; unblocking
		// only clears the flag and brings nobody back.
		if (choice) {
			DeactivateAndRestoreInputResources();
			RemoveAllFromHome();
		}
	}

	public bool HasSpaceOnly(bool pop = false) {
		if (EH.If(!HasSpaceForAdditionalCreatures(), "no_growth_space_left", pop)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Each failing check goes through `EH.If` with a message key and the `pop` flag before
	/// returning false.
	/// </summary>
	public bool HasSpaceAndCouldProcreate(bool pop = false) {
		if (EH.If(!HasSpaceForAdditionalCreatures(), "no_growth_space_left", pop)) {
			return false;
		}

		if (EH.If(!CheckGenerationStep_CouldProcreate(), "already_growing", pop)) {
			return false;
		}

		return true;
	}

	public bool IsInNeedOfAction_Growth(bool pop = false) {
		if (!IsLifeDwelling()) {
			return false;
		}

		if (!IsBuilt) {
			return false;
		}

		if (EH.If(!HasSpaceForAdditionalCreatures(), "no_space", pop)) {
			return false;
		}

		if (!HasSpaceAndCouldProcreate(pop)) {
			return false;
		}

		// Dwellings that auto-spawn children never ask for a growth action, and neither do
		// dwellings that already have pips assigned to one.
		if (definition.autoSpawnsChildren) {
			return false;
		}

		if (HasAssignedPipsForProcreation()) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// True only for an empty life dwelling that still wants a growth action; this stops automatic
	/// activation, the base built logic and the food prompt.
	/// </summary>
	public bool NeedsFirstGrowth() {
		return IsInNeedOfAction_Growth() && !HasDwellers();
	}

	public bool CanPerform_Growth(bool pop = false) {
		if (EH.If(_growthBlocked, "growth_blocked", pop)) {
			return false;
		}

		if (EH.If(IsPipDwelling() &&
		          !PConfig.I.PipsCanGrow.Get(), "pips_cannot_grow", pop)) {
			return false;
		}

		// Pip growth also needs `GConfig.I.pipsNeededForGrowth` free pips able to procreate here;
		// with `pop` set, the message lists all living adult pips.
		if (IsPipDwelling() && !CanGetEnoughWorkersFor_Growth()) {
			if (pop) {
				EH.I.Pop("not_enough_free_pips", GConfig.I.pipsNeededForGrowth.ToString());
				EH.I.Pop_Pips(Game.I.pipsHandler.GetAllAliveAdultPips());
			}

			return false;
		}

		return true;
	}

	public const int LureDistance = 4;
	public Creature CurrentLureTarget;
	public Creature GetLureTarget() {
		float distance = float.MaxValue;
		List<Creature> allCreatures = Game.I.creaturesHandler.GetAllCreatures();
		// A previous target that has entered the village or died is dropped.
		if (CurrentLureTarget != null && (CurrentLureTarget.InVillage || CurrentLureTarget.IsDead())) CurrentLureTarget = null;
		for (int i = 0; i < allCreatures.Count; i++) {
			Creature rescued = allCreatures[i];
			if (!rescued.InVillage && rescued.Free && !rescued.IsDead()) {
				if(!definition.spawnedCreatureDefinition.MatchesAnimalSubtype(rescued.definition)) {
					continue;
				}
				float thisDistance = Vector3.Distance(rescued.transform.position, transform.position);
				// The distance starts at `float.MaxValue`, so the first matching free wild
				// creature outside the village replaces any kept target. The nearest match wins,
				// and the old target survives only when nothing matches.
				if (thisDistance < distance) {
					distance = thisDistance;
					CurrentLureTarget = rescued;
				}
			}
		}
		// With no candidate at all, a wild creature is spawned on a randomly chosen inner terrain
		// and becomes the target.
		if (CurrentLureTarget == null) {
			Cat.Debug.Log("Spawning a new lure target!");
			MapTerrain terrain = RandomUtilities.ChooseOne(Game.I.mapController.GetAllInnerTerrains(), false);
			CurrentLureTarget = Game.I.creaturesHandler.SpawnCreature(definition.spawnedCreatureDefinition.wildDefinition,
				terrain.transform.position, wanders: true);
		}

		return CurrentLureTarget;
	}

	public void Complete_Growth() {
		if (IsPipDwelling()) {
			// Pip growth needs at least two worker pips, who act as the parents.
			Pipo p1 = (Pipo)workerPips[0];
			Pipo p2 = (Pipo)workerPips[1];
			RaceDefinition r1 = p1.RaceDefinition;
			RaceDefinition r2 = p2.RaceDefinition;
			// Race and colour are each taken 50/50 from the two parents, and 5% of the time the
			// colour is discarded so the child rolls a new one.
			RaceDefinition childRace = CRandom.I.RollControlled(0.5f) ? r1 : r2;
			int childColor = CRandom.I.RollControlled(0.5f) ? p1.pipColorIndex : p2.pipColorIndex;
			if(CRandom.I.RollControlled(0.05f)) {
				childColor = -1;
			}
			childCreature = SpawnChildCreature(childRace, childColor);
			// The child appears halfway between the two parents' village positions.
			Vector3 posBetween = (workerPips[0].GetVillagePos() + workerPips[1].GetVillagePos()) / 2f;
			childCreature.SetVillagePos(posBetween);
			childCreature.Do_Idle();
			childCreature.SpeakShort(
				CRandom.I.RollCosmetic(0.5f) ? SpeakBalloonType.happy : SpeakBalloonType.angry);
			childCreature.AssignHome(this);
		} else {
			childCreature = SpawnChildCreature();
		}

		newCreaturesToday.Add(childCreature);
		// Asks for the building to be activated after the birth.
		_weWantThisActivated = true;
	}

	public bool CanGetEnoughWorkersFor_Growth() {
		return Game.I.pipsHandler.AllWorkableFreePips.Count(x => x.CanProcreateInside(this)) >= GConfig.I.pipsNeededForGrowth;
	}

	public bool HasAssignedPipsForProcreation() {
		return ActionChoice.HasAsCurrentAction(WorkAction.Growth);
	}

	protected override void ActOnWhileBuiltLogic() {
		if (TConfig.I.CheatInstantGrowth) {
			SpawnAdultCreature();
		}

		if (!NeedsFirstGrowth()) {
			base.ActOnWhileBuiltLogic();
		}
	}

	public int DwellersMaxCount => GetCreatureResource().max;

	private int DwellersCount => creatures.Count;
	private float PotentialCreaturesCount => DwellersMaxCount;

	public bool HasSpaceForAdditionalCreatures() {
		if (_dwellingBlocked) {
			return false;
		}

		int effectiveCount = DwellersCount;
		// A running growth action counts as one more resident. Example: with max 3, 2 residents
		// and growth in progress, the count is 3, so there is no space.
		if (CurrentActionLogic != null) {
			if (CurrentActionLogic.Definition.Action == WorkAction.Growth ||
			    CurrentActionLogic.Definition.Action == WorkAction.GrowthAnimals) {
				effectiveCount++;
			}
		}

		return effectiveCount < DwellersMaxCount;
	}

	public bool HasDwellers() {
		return DwellersCount > 0;
	}

	protected override bool CanBeActivated_Internal(bool allowUnruly = false,
		bool pop = false, bool allowForceRemoval = false) {
		if (_dwellingBlocked) {
			return false;
		}
		return base.CanBeActivated_Internal(allowUnruly, pop, allowForceRemoval);
	}

	public int StepsPerCreature =>
		GConfig.I.foodTurns - GameElementDefinition.ValueFromGlobalTraits<FasterAnimalGrowth_BuildingTrait>();

	public void RefreshChildCooldown() {
		saveData.makeChildCooldown = StepsPerCreature;
	}

	public int CurrentTotalGenerationStep => _currentTotalGenerationStep;

	private bool CanAdvanceStep() {
		return Activated || (Config.ADD_RESOURCES_AT_FIRST_TURN && !Game.I.FirstTurnPassed());
	}

	/// <summary>
	/// Example: 4 places × 2 steps gives a maximum step of 8.
	/// </summary>
	private int MaxPossibleStep => DwellersMaxCount * StepsPerCreature;
	private int TargetStepForCurrentCreatures => DwellersCount * StepsPerCreature;

	private bool CheckGenerationStep_CouldProcreate() {
		if (IsPipDwelling() && !PConfig.I.PipsCanGrow.Get()) {
			return false;
		}

		// Under the new food mechanics, readiness means room plus a free child slot; otherwise it
		// means the cooldown has reached zero.
		if (GConfig.I.newFoodMechanics) {
			return HasSpaceForAdditionalCreatures() && CanHaveMoreChildren();
		}

		return saveData.makeChildCooldown == 0;
	}

	public void SetCurrentGenerationStep(int step) {
		_currentTotalGenerationStep = step;
		// Feedback may be absent, for instance during `ResetState`, so the refresh runs only when
		// it exists.
		if (feedback != null) {
			feedback.RefreshProduction();
		}
	}

	public bool IsAtMaxStep() {
		return _currentTotalGenerationStep == MaxPossibleStep;
	}

	public bool IsAtZeroStep() {
		return _currentTotalGenerationStep == 0;
	}

	private void DLog(string s) {
		if (DConfig.I.dwellingVerbose) {
			Debug.Log("Dwelling " + name + ": " + s);
		}
	}

	public bool IsInNeedOfAction_Food() {
		if (!IsLifeDwelling()) {
			return false;
		}

		if (!IsBuilt) {
			return false;
		}

		if (NeedsFirstGrowth()) {
			return false;
		}

		if (_dwellingBlocked) {
			return false;
		}

		if (!HasDwellers()) {
			return false;
		}

		// Prompts for food only for a built, unblocked, populated life dwelling that is past its
		// first growth and not yet activated.
		return !Activated;
	}

	public override void OnHover() {
		if (ObjectUtils.IsNull(gameObject)) {
			return;
		}
		// Outside the tutorial, hovering a pip dwelling sends its walkable free residents to wait
		// in front of it.
		if(!Game.I.tutorialController.IsEnabled() && IsPipDwelling()) {
			List<Creature> others = creatures.LWhere(x => x.CanWalk && x.Free);
			Game.I.creaturesHandler.DoTravelTo(others, GetWaitFrontPosition());
		}

		base.OnHover();
	}

	protected override void HighlightRelatedCreatures(bool choice) {
		HiglightFor(choice, "home", creatures);
	}

	protected override void StopHover() {
		// Only undoes the gathering if the hover was actually handled, by sending each walkable
		// free resident on a new free course.
		if (calledHover) {
			if(IsPipDwelling()) {
				for(int i = 0; i < creatures.Count; i++) {
					Creature c = creatures[i];
					if(c.CanWalk && c.Free) {
						c.PerformNewFreeCourse();
					}
				}
			}
		}
		base.StopHover();
	}

	public override void Exit() {
		for (int i = 0; i < creatures.Count; i++) {
			creatures[i].infoUI.ShowHoverInfo(false);
		}

		base.Exit();
	}

	public override Resource[] GetCurrentInputResourcesOLD() {
		List<Resource> resCache = new List<Resource>();
		// Copies each base input, then zeroes it, so callers get the same resource types with no
		// amounts.
		foreach (Resource t in base.GetCurrentInputResourcesOLD()) {
			resCache.Add(new Resource(t.type, t.current));
		}

		for (int i = 0; i < resCache.Count; i++) {
			resCache[i].ForceTo(0);
		}

		return resCache.ToArray();
	}

	public override List<Resource> GetCurrentInputResources() {
		base.GetCurrentInputResources(); 
		// With food kept separate from buildings, no food is asked for; otherwise, when
		// `foodNeededEqualsPipsInside` is set, each input asks for one unit per resident with a
		// minimum of 1. Example: 0 residents give 1 and 4 residents give 4.
		if (GConfig.I.foodSeparatedFromBuildings) {
			var nDesired = 0;
			for (int j = 0; j < currentInResCache.Count; j++) {
				currentInResCache[j].ForceTo(nDesired);
			}
		} else if (GConfig.I.foodNeededEqualsPipsInside) {
			// This includes children.
			int nDesired = Mathf.Max(1, NDwellers); 
			for (int j = 0; j < currentInResCache.Count; j++) {
				currentInResCache[j].ForceTo(nDesired);
			}
		}

		return currentInResCache;
	}

	public override void UpdateActivationFeedback() {
		base.UpdateActivationFeedback();
		for (int i = 0; i < creatures.Count; i++) {
			creatures[i].RefreshFoodFeedback();
		}
	}

	public bool CanHaveAsDweller(Creature creature) {
		// Non-pips are always accepted here. Pips must match the race of the first resident, fit
		// the definition, and, if they are children, find the child slot free.
		if (!creature.definition.isPip) {
			return true;
		}

		Pipo p = creature as Pipo;
		if (ObjectUtils.NotNull(DwellingRace) && DwellingRace != p.RaceDefinition) {
			return false;
		}

		if (!definition.SupportsDweller(p)) {
			return false;
		}

		if (creature.IsChild && !CanBeDwellingForChild(creature)) {
			return false;
		}

		return true;
	}

	public bool CanBeDwellingForChild(Creature c) {
		return CanHaveMoreChildren();
	}

	public void FreeAllCreaturesOccupiedWith(WorkAction action) {
		for (int i = 0; i < creatures.Count; i++) {
			Creature c = creatures[i];
			if (c.saveData.occupyAction == action) {
				Game.I.creaturesHandler.FreeCreature(c);
			}
		}
	}
}
