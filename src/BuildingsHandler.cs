/*
 * Manages every placed building and the shared list of building definitions, and drives the
 * buildings' part of each turn. Definitions are loaded into a static list that all lookups read,
 * while currentBuildings holds placed buildings and activableBuildings the built subset, which
 * RebuildActivableBuildings recomputes. Turn events subscribed in Initialise run pre-day,
 * automatic-spending and new-day passes, and StartPhaseMorningCO runs buildings in supply-ordered
 * groups, then assigns and consumes food and dissipates over-cap resources. Food for creatures is
 * reserved in RefreshFood and tracked in SpendingFood and FoodAssignment until ConsumeAllFoodCO
 * clears them. A table keyed by (action, param) maps work actions to shared ActionLogic instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Cat;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Initialise must run before most members, since it loads definitions, fills the action table,
/// sets type colours and subscribes to the game's turn events; OnDestroy removes those
/// subscriptions.
/// </summary>
public class BuildingsHandler : MonoBehaviour, IClearable
{
	/// <summary>
	/// Cleared only while StartPhaseAutomaticSpending moves workers and set back before it
	/// refreshes, so other code reading it can hold off refreshing mid-pass.
	/// </summary>
	public bool EnableRefreshing = true;

	/// <summary>
	/// Lazy iterator over the shared static definitions list: the index is compared to Count on
	/// each step, so definitions are tested for IsUnlocked only as the caller enumerates, and a
	/// list replaced mid-enumeration is read from the new one.
	/// </summary>
	public IEnumerable<BuildingDefinition> GetAllUnlockedDefinitions()
	{
		int buildingDefinitionsIndex = 0;
		while (buildingDefinitionsIndex < BuildingsHandler.allBuildingDefinitions.Count)
		{
			BuildingDefinition building = BuildingsHandler.allBuildingDefinitions[buildingDefinitionsIndex];
			if (building.IsUnlocked())
			{
				yield return building;
			}
			buildingDefinitionsIndex++;
		}
		yield break;
	}

	/// <summary>
	/// With noAlloc the caller gets the shared static list itself, so adding or removing through it
	/// changes the definitions every lookup sees; otherwise a shallow copy is returned, whose
	/// definition objects are still the shared ones. Before any load both return a new empty list.
	/// </summary>
	public List<BuildingDefinition> GetAllDefinitions(bool noAlloc = false)
	{
		if (noAlloc)
		{
			return this.GetAllDefinitions_NoAlloc();
		}
		if (BuildingsHandler.allBuildingDefinitions != null)
		{
			return new List<BuildingDefinition>(BuildingsHandler.allBuildingDefinitions);
		}
		return new List<BuildingDefinition>();
	}

	/// <summary>
	/// Returns the live static list, not a copy; a fresh empty list is returned only while nothing
	/// has been loaded yet.
	/// </summary>
	public List<BuildingDefinition> GetAllDefinitions_NoAlloc()
	{
		if (BuildingsHandler.allBuildingDefinitions != null)
		{
			return BuildingsHandler.allBuildingDefinitions;
		}
		return new List<BuildingDefinition>();
	}

	/// <summary>
	/// Only reloads definitions; the per-definition setup done in Initialise (InitialiseData, save
	/// data) is not repeated here.
	/// </summary>
	public void ResetDynamicDefs()
	{
		this.LoadDefinitions();
	}

	/// <summary>
	/// Reloads all definitions and replaces the static list. When RESET_FROM_ORIGINALS is set, the
	/// first load also keeps a clone of each definition with its own build-cost list, and later
	/// loads during play copy those kept costs back onto the fresh definitions.
	/// </summary>
	public void LoadDefinitions()
	{
		List<BuildingDefinition> allBuildingDefinitions = DataLoader.LoadAllBuildingDefinitions(false, false);
		// The snapshot is taken only once per instance (while originalBuildingDefinitions is
		// null), so later reloads are compared against the costs from that first load.
		if (BuildingsHandler.RESET_FROM_ORIGINALS && this.originalBuildingDefinitions == null)
		{
			this.originalBuildingDefinitions = new List<BuildingDefinition>();
			for (int i = 0; i < allBuildingDefinitions.Count; i++)
			{
				this.originalBuildingDefinitions.Add(allBuildingDefinitions[i].Clone<BuildingDefinition>());
				// The clone gets a new cost list so that editing the loaded definition's costs
				// cannot change the kept snapshot.
				this.originalBuildingDefinitions[i].buildCost = new List<Resource>();
				for (int j = 0; j < allBuildingDefinitions[i].buildCost.Count; j++)
				{
					Resource cost = allBuildingDefinitions[i].buildCost[j];
					bool alreadyCopied = false;
					// Only the first cost entry per resource type ID is kept: with costs Wood 3,
					// Stone 2, Wood 5 the snapshot holds Wood 3 and Stone 2.
					foreach (Resource copiedCost in this.originalBuildingDefinitions[i].buildCost)
					{
						if (copiedCost.type.ID == cost.type.ID)
						{
							alreadyCopied = true;
							break;
						}
					}
					if (!alreadyCopied)
					{
						this.originalBuildingDefinitions[i].buildCost.Add(new Resource(cost.type, cost.max));
					}
				}
			}
		}
		BuildingsHandler.allBuildingDefinitions = allBuildingDefinitions;
		// Costs are restored only when the game is ready and in play mode, so editor and start-up
		// loads keep the freshly loaded values.
		if (BuildingsHandler.RESET_FROM_ORIGINALS && Game.Ready && Application.isPlaying)
		{
			int iBDef = 0;
			while (iBDef < allBuildingDefinitions.Count)
			{
				for (int k = 0; k < BuildingsHandler.allBuildingDefinitions[iBDef].buildCost.Count; k++)
				{
					Resource cost = BuildingsHandler.allBuildingDefinitions[iBDef].buildCost[k];
					// The snapshot is matched by definition ID, and its cost entries by position
					// k; this relies on the kept list lining up with the loaded list index by
					// index, which the de-duplication above only keeps when no type repeats.
					BuildingDefinition ob = this.originalBuildingDefinitions.FirstOrDefault((BuildingDefinition x) => x.ID == BuildingsHandler.allBuildingDefinitions[iBDef].ID);
					if (!(ob == null))
					{
						cost.type = ob.buildCost[k].type;
						cost.current = ob.buildCost[k].current;
						cost.max = ob.buildCost[k].max;
					}
				}
				iBDef++;
			}
		}
	}

	/// <summary>
	/// Static coroutine for start-up loading: each DataLoader coroutine fills a Pointer, whose
	/// reference is read only after that coroutine has finished, first for building definitions and
	/// then for action definitions.
	/// </summary>
	public static IEnumerator LoadDataCO()
	{
		Pointer<List<BuildingDefinition>> ptrBuildings = new Pointer<List<BuildingDefinition>>();
		yield return DataLoader.LoadAllBuildingDefinitionsCO(ptrBuildings, false, false);
		BuildingsHandler.allBuildingDefinitions = ptrBuildings.reference;
		Pointer<List<ActionDefinition>> ptrActions = new Pointer<List<ActionDefinition>>();
		yield return DataLoader.LoadAllActionDefinitionsCO(ptrActions, false, false);
		BuildingsHandler.allActionDefinitions = ptrActions.reference;
		yield break;
	}

	/// <summary>
	/// Clears the seen/damaged flags, then loads definitions before anything that reads them:
	/// InitialiseData on each, one empty SaveData per definition ID (a repeated ID keeps the last
	/// one), event subscriptions and the action table.
	/// </summary>
	public void Initialise()
	{
		this.EnableRefreshing = true;
		this._aBuildingWasDamaged = false;
		this._aBuildingWasRuined = false;
		this._anExchangeWasSeen = false;
		this._aSpecialStateWasSeen = false;
		this.LoadDefinitions();
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingsHandler.allBuildingDefinitions[i].InitialiseData();
		}
		this.additionalBuildingDefData = new Dictionary<int, BuildingDefinition.SaveData>();
		for (int j = 0; j < BuildingsHandler.allBuildingDefinitions.Count; j++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[j];
			this.additionalBuildingDefData[buildingDefinition.ID] = new BuildingDefinition.SaveData();
		}
		Game.I.onStartPhasePreDay += this.StartPhasePreDay;
		Game.I.onStartPhaseAutomaticSpending += this.StartPhaseAutomaticSpending;
		Game.I.onStartNewDay += this.StartNewDay;
		// Built here because BuildActionsDict reads the special-state definitions, which must
		// already exist when Initialise runs.
		this.BuildActionsDict();
		this.TypeColors = new Dictionary<BuildingType, Color>();
		this.TypeColors[BuildingType.Food] = ColorHelper.Atlantis;
		this.TypeColors[BuildingType.Raw] = ColorHelper.TahitiGold;
		this.TypeColors[BuildingType.Crafts] = ColorHelper.Mandy;
		this.TypeColors[BuildingType.Dwelling] = ColorHelper.Plum;
		this.TypeColors[BuildingType.Scale] = ColorHelper.LightSteelBlue;
		this.TypeColors[BuildingType.Special] = ColorHelper.RoyalBlue;
		this.TypeColors[BuildingType.Culture] = ColorHelper.GoldenFizz;
		// Tasks shares Culture's colour.
		this.TypeColors[BuildingType.Tasks] = ColorHelper.GoldenFizz;
	}

	public void InitLoadedData()
	{
	}

	/// <summary>
	/// Unlocking goes through the unlocks handler; the second argument is passed as true.
	/// </summary>
	public void UnlockBuilding(BuildingDefinition def)
	{
		Game.I.unlocksHandler.DirectUnlock(def, true);
	}

	/// <summary>
	/// Unlocks the building, and only if research did not know it yet, grants that knowledge; the
	/// unlock message is queued only in that case and only when the instant-research cheat is off.
	/// </summary>
	public void UnlockSpecialBuilding(BuildingDefinition toUnlock)
	{
		this.UnlockBuilding(toUnlock);
		if (!Game.I.researchHandler.HasKnowledgeOf(toUnlock))
		{
			Game.I.researchHandler.EnableKnowledgeOfBuilding(toUnlock, true);
			if (!TConfig.I.CheatInstantResearch)
			{
				Game.I.unlockMessage.EnqueueAndShowUnlock(toUnlock, UnlockMessageType.Research);
			}
		}
	}

	/// <summary>
	/// Undoes the three subscriptions added in Initialise so the game no longer calls into a
	/// destroyed handler.
	/// </summary>
	private void OnDestroy()
	{
		Game.I.onStartPhasePreDay -= this.StartPhasePreDay;
		Game.I.onStartPhaseAutomaticSpending -= this.StartPhaseAutomaticSpending;
		Game.I.onStartNewDay -= this.StartNewDay;
	}

	/// <summary>
	/// Buildings get their pre-day step before the inner map terrains get theirs.
	/// </summary>
	private void StartPhasePreDay()
	{
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			this.currentBuildings[i].StartPhasePreDay();
		}
		List<MapTerrain> allInnerTerrains = Game.I.mapController.GetAllInnerTerrains();
		for (int j = 0; j < allInnerTerrains.Count; j++)
		{
			allInnerTerrains[j].StartPhasePreDay();
		}
	}

	private void StartNewDay()
	{
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			this.currentBuildings[i].HandleNewDay();
		}
	}

	/// <summary>
	/// Runs every building's automatic spending in supply order (producers before their consumers),
	/// then lets each free workable pip go back to the job it had last turn, and finally refreshes
	/// actions, outputs and building status.
	/// </summary>
	private void StartPhaseAutomaticSpending()
	{
		this.EnableRefreshing = false;
		// The group order from GetSortedBuildings makes a supplier spend before the buildings that
		// consume what it makes.
		List<List<Building>> sortedBuildings = this.GetSortedBuildings();
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			List<Building> group = sortedBuildings[i];
			for (int j = 0; j < group.Count; j++)
			{
				group[j].StartPhaseAutomaticSpending();
			}
		}
		// Rebuilt after spending so the lookup below sees buildings that became built during the
		// pass.
		this.RebuildActivableBuildings();
		foreach (Pipo pipo in Game.I.pipsHandler.AllWorkableFreePips)
		{
			if (pipo.LastJob != null)
			{
				// Finds an idle, activable building of the pip's last job definition with the
				// largest first output; a pip is placed only if that building still accepts it for
				// Use.
				Building b = Game.I.buildingsHandler.GetActivableAndWorkableBuildingByDefinition(pipo.LastJob);
				if (b != null && b.CanWorkHere(pipo, WorkAction.Use, 0))
				{
					// A planted job puts the pip back with a Use action and a task job with a Task
					// action, each gated by its own config switch.
					if (GConfig.I.autoSwitchPlants && pipo.LastJob.IsPlanted)
					{
						b.DirectAddWorkerAndActivate(new ActionAssignment(WorkAction.Use, 0), pipo, false);
					}
					if (GConfig.I.autoSwitchTask && pipo.LastJob.IsTask())
					{
						b.DirectAddWorkerAndActivate(new ActionAssignment(WorkAction.Task, 0), pipo, false);
					}
				}
				// LastJob is cleared for every pip that had one, whether or not it was placed
				// again, so the memory lasts one turn.
				pipo.LastJob = null;
			}
		}
		this.EnableRefreshing = true;
		Game.I.actionsHandler.UpdateCurrentAvailableActions(false);
		this.RefreshAfterBuildingChange(false);
		// Passed forceRefreshFood as true so food is reassigned after workers moved.
		this.HandleBuildingStatusChange(true, false, false);
	}

	/// <summary>
	/// Updates the resource pool GUI, recomputes every building's outputs, then runs the status
	/// change pass; forceRefreshFood is passed through.
	/// </summary>
	public void RefreshAfterBuildingChange(bool forceRefreshFood = false)
	{
		Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(null, false);
		this.RefreshAllBuildingsOutputs();
		this.HandleBuildingStatusChange(forceRefreshFood, false, false);
	}

	/// <summary>
	/// Morning sequence, run as a coroutine: special creature actions (first pass), waiting for
	/// camera zoom to settle, buildings by supply group, pop-ups, special actions (second pass),
	/// production pause, food phase, consumption of food and dissipation of over-cap resources.
	/// </summary>
	public IEnumerator StartPhaseMorningCO()
	{
		Game.I.passTurnController.LogTime("StartPhaseMorningCO - PRE - START SPECIAL ACTIONS - FIRST PASS");
		yield return Game.I.specialCreatureActionLibrary.ExecuteAllSpecialActionsCO(true);
		Game.I.passTurnController.LogTime("StartPhaseMorningCO - START SPECIAL ACTIONS - FIRST PASS");
		// Waits frame by frame until any zoom-follow ends, so buildings do not start animating
		// while the camera is still moving.
		while (Game.I.cameraZoomer.IsZoomFollowing)
		{
			UnityEngine.Debug.Log("Waiting for zoom follow to end...");
			yield return null;
		}
		if (OConfig.Instance.NewZoomOutOnPassTurn)
		{
			yield return Game.I.cameraZoomer.ResetZoomCO();
		}
		// Groups come from GetSortedBuildings; each group is started and fully awaited before the
		// next, so consumers act after their suppliers' morning has finished.
		List<List<Building>> sortedBuildings = this.GetSortedBuildings();
		int iGroup = 0;
		while (iGroup < sortedBuildings.Count)
		{
			List<Building> group = sortedBuildings[iGroup];
			Game.I.passTurnController.LogTime("Start Wait for group of " + this.NameOfGroup(group));
			int num;
			for (int i = 0; i < group.Count; i = num + 1)
			{
				Building building = group[i];
				// A building takes part if it is under construction, not deactivated, or has a
				// chosen action; others are skipped but still counted in the group.
				if (building.IsState(BuildingState.WIP) || !building.Deactivated || building.ActionChoice.HasAction())
				{
					// The flag is set before the coroutine starts, so WaitForGroup sees the
					// building as busy from its first check.
					building.AdvancingActionsAtMorning = true;
					base.StartCoroutine(building.StartPhaseMorning());
				}
				num = i;
			}
			yield return this.WaitForGroup(group);
			Game.I.passTurnController.LogTime("End Wait for group of " + this.NameOfGroup(group));
			num = iGroup;
			iGroup = num + 1;
		}
		IEnumerator co;
		if (!TConfig.I.FastPassTurn_PassTurnSpeed)
		{
			// This inner enumerator is stepped by hand once per frame and its own yielded values
			// are ignored, so any timed waits inside it are not honoured as waits here.
			co = Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
			while (co.MoveNext())
			{
				yield return null;
			}
		}
		Game.I.passTurnController.LogTime("Wait for resources to end");
		Game.I.passTurnController.LogTime("StartPhaseMorningCO - PRE - START SPECIAL ACTIONS - SECOND PASS");
		yield return Game.I.specialCreatureActionLibrary.ExecuteAllSpecialActionsCO(false);
		Game.I.passTurnController.LogTime("StartPhaseMorningCO - START SPECIAL ACTIONS - SECOND PASS");
		if (!TConfig.I.FastPassTurn_PassTurnSpeed)
		{
			yield return CoroutineUtils.WaitForSeconds(FlowConfig.I.productionRealization);
		}
		Game.I.passTurnController.LogTime("Production realization");
		if (DConfig.I.animSequencesVerbose)
		{
			UnityEngine.Debug.Log("[AnimSeq - SpecialActions] START wait for all special actions to be completed");
		}
		// Polls each frame until no special creature action is still playing before moving to the
		// food phase.
		while (SpecialCreatureActionLibrary.IsPerformingAnySpecialAction)
		{
			yield return null;
		}
		if (DConfig.I.animSequencesVerbose)
		{
			UnityEngine.Debug.Log("[AnimSeq - SpecialActions] STOP wait for all special actions to be completed");
		}
		if (OConfig.Instance.NewZoomOutOnPassTurn)
		{
			yield return Game.I.cameraZoomer.ResetZoomCO();
		}
		Game.I.NextTurnWarningUI.SetPhaseIcon("food");
		Game.I.dayTimeAnimation.phaseText.Text = Cat.Localization.LocalizationEngine.GetText("phase_food", new string[0]);
		// Unlike the pop-up wait, this loop yields co.Current, so the WaitForSeconds pauses inside
		// ConsumeAllFoodCO are honoured.
		co = this.ConsumeAllFoodCO();
		while (co.MoveNext())
		{
			yield return co.Current;
		}
		Game.I.passTurnController.LogTime("Consume food");
		if (!TConfig.I.FastPassTurn_PassTurnSpeed)
		{
			yield return CoroutineUtils.WaitForSeconds(FlowConfig.I.foodRealization);
		}
		Game.I.passTurnController.LogTime("Food realization");
		yield return Game.I.resourcesHandler.DissipateOverCapCO();
		yield break;
	}

	/// <summary>
	/// Used only for timing logs; the first building's definition name stands for the whole group.
	/// Unity's == makes a destroyed building read as null here.
	/// </summary>
	private string NameOfGroup(List<Building> group)
	{
		if (group.Count == 0)
		{
			return "EMPTY";
		}
		Building building = group.First();
		if (!(building != null))
		{
			return "NULL";
		}
		return building.definition.name;
	}

	/// <summary>
	/// Splits current buildings into ordered groups so suppliers come before consumers. Each round
	/// looks at buildings producing next turn, takes those whose output is an input of another
	/// producing building, drops any of them that itself consumes such an output, and emits what is
	/// left as one group. Example: Farm (makes Wheat), Mill (Wheat to Flour), Bakery (Flour to
	/// Bread) gives Farm, then Mill, then Bakery, then a last group of non-producing buildings. The
	/// returned list and its groups are reused caches, so they must be read before the next call.
	/// </summary>
	private List<List<Building>> GetSortedBuildings()
	{
		this.buildingGroups_cache.Clear();
		this.consideredBuildings_cache.Clear();
		this.consideredBuildings_cache.AddRange(this.currentBuildings);
		// Counts down only on supplier-based rounds; reaching zero after 100 such rounds throws
		// instead of looping forever.
		int safeCount = 100;
		while (this.consideredBuildings_cache.Count > 0)
		{
			if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
			{
				Cat.Debug.LogError(string.Format("[SORT] Step {0} remaining: {1}", this.buildingGroups_cache.Count, this.consideredBuildings_cache.Count), null);
			}
			this.producingBuildings_cache.Clear();
			foreach (Building building in this.consideredBuildings_cache)
			{
				if (building.WillProduceNextTurn())
				{
					this.producingBuildings_cache.Add(building);
				}
			}
			if (!this.producingBuildings_cache.Any())
			{
				if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
				{
					Cat.Debug.LogError("[SORT] End! Only non-producing remain: " + this.consideredBuildings_cache.ToJoinedString(), null);
				}
				// The final group is the consideredBuildings_cache list itself, holding every
				// building that will not produce, and the loop stops here.
				this.buildingGroups_cache.Add(this.consideredBuildings_cache);
				break;
			}
			List<Building> group = new List<Building>();
			this.resourcesOutput_cache.Clear();
			this.resourcesInput_cache.Clear();
			foreach (Building producingBuilding in this.producingBuildings_cache)
			{
				foreach (Resource output in producingBuilding.outputResources)
				{
					if (!this.resourcesOutput_cache.Contains(output.type))
					{
						this.resourcesOutput_cache.Add(output.type);
					}
				}
				foreach (Resource input in producingBuilding.inputResources)
				{
					if (!this.resourcesInput_cache.Contains(input.type))
					{
						this.resourcesInput_cache.Add(input.type);
					}
				}
			}
			List<Building> suppliers = new List<Building>();
			// A building enters suppliers once for each input type it outputs, so the list is
			// de-duplicated below.
			for (int i = 0; i < this.resourcesInput_cache.Count; i++)
			{
				ResourceType resourceType = this.resourcesInput_cache[i];
				if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
				{
					Cat.Debug.LogError("[SORT] Checking input resource " + resourceType.name, null);
				}
				foreach (Building producingBuilding in this.producingBuildings_cache)
				{
					if (producingBuilding.HasOutputResource(resourceType))
					{
						if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
						{
							Cat.Debug.LogError(string.Concat(new string[]
							{
								"[SORT] Adding ",
								producingBuilding.name,
								" as it produces ",
								resourceType.name,
								" required by another building"
							}), null);
						}
						suppliers.Add(producingBuilding);
					}
				}
			}
			suppliers = suppliers.Distinct().ToList();
			// No producing building feeds another, so all producing buildings are independent and
			// go together as one group.
			if (!suppliers.Any())
			{
				if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
				{
					Cat.Debug.LogError("[SORT] End! Only non-related remain: " + this.producingBuildings_cache.ToJoinedString(), null);
				}
				group.AddRange(this.producingBuildings_cache);
				this.buildingGroups_cache.Add(group);
				foreach (Building building in group)
				{
					if (this.consideredBuildings_cache.Contains(building))
					{
						this.consideredBuildings_cache.Remove(building);
					}
				}
			}
			else
			{
				// group keeps a copy of all suppliers in case the filtering below removes every
				// one of them.
				group.AddRange(suppliers);
				for (int j = 0; j < this.resourcesOutput_cache.Count; j++)
				{
					ResourceType outputResource = this.resourcesOutput_cache[j];
					// A supplier that also consumes something produced in this round is taken out,
					// so that only the head of a chain (like Farm over Mill) goes first.
					foreach (Building consumer in from b in this.producingBuildings_cache
					where b.inputResources.Any((Resource x) => x.type.ID == outputResource.ID)
					select b)
					{
						if (suppliers.Contains(consumer))
						{
							if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
							{
								UnityEngine.Debug.LogError(string.Format("[SORT] Removing {0} as it consumes {1} produced by another building here", consumer.name, outputResource));
							}
							suppliers.Remove(consumer);
						}
					}
				}
				// If every supplier was also a consumer (for example two buildings feeding each
				// other), group stays as the unfiltered supplier list so the round still removes
				// buildings and makes progress.
				if (suppliers.Count > 0)
				{
					group.Clear();
					group.AddRange(suppliers);
				}
				if (BuildingsHandler.VERBOSE_SORTING_BUILDINGS)
				{
					UnityEngine.Debug.LogError(string.Format("[SORT] Group {0} added: {1}", this.buildingGroups_cache.Count, group.ToJoinedString()));
				}
				this.buildingGroups_cache.Add(group);
				foreach (Building building in group)
				{
					if (this.consideredBuildings_cache.Contains(building))
					{
						this.consideredBuildings_cache.Remove(building);
					}
				}
				safeCount--;
				if (safeCount == 0)
				{
					throw new Exception("SAFE COUNT REACHED");
				}
			}
		}
		return this.buildingGroups_cache;
	}

	/// <summary>
	/// Builds a sort key from fixed decimal fields: (10 - state) in the millions, 100000 for
	/// dwellings, tierIndex times 10000, 1000 for exchange inputs, plus ID. Example: state 2, not a
	/// dwelling, tier 1, with exchange inputs, ID 42 gives 8000000 + 10000 + 1000 + 42 = 8011042.
	/// Fields stay apart only while tierIndex is below 10 and ID below 1000.
	/// </summary>
	private int SortFunc(Building b)
	{
		return (10 - (int)b.state) * 1000000 + (b.definition.IsDwelling() ? 100000 : 0) + b.definition.tierIndex * 10000 + (b.definition.HasInputResources_AnyExchange() ? 1000 : 0) + b.definition.ID;
	}

	/// <summary>
	/// Yields each frame until no non-null building in the group is animating work, advancing
	/// construction or advancing its morning actions, and while the shared special-action lock is
	/// set. Then it adds a fixed pause if something was busy at the start.
	/// </summary>
	private IEnumerator WaitForGroup(List<Building> group)
	{
		float t = 0f;
		// Checked once before waiting; it decides only whether the extra per-group pause is
		// applied at the end.
		bool anyNeedsToWait = false;
		for (int i = 0; i < group.Count; i++)
		{
			Building building = group[i];
			if (building.IsAnimatingWork || SpecialCreatureActionLibrary.actionAnimationLock || building.isWipAdvancing || building.AdvancingActionsAtMorning)
			{
				anyNeedsToWait = true;
				break;
			}
		}
		bool logged = false;
		bool loggedNullBuilding = false;
		// The special-action lock is global, so while it is set every group waits, whichever
		// buildings it holds.
		while (group.Any((Building x) => x != null && (x.IsAnimatingWork || SpecialCreatureActionLibrary.actionAnimationLock || x.isWipAdvancing || x.AdvancingActionsAtMorning)))
		{
			// A group whose buildings have all been destroyed would otherwise never end while the
			// global lock is held, so the wait stops here.
			if (group.All((Building x) => x == null))
			{
				UnityEngine.Debug.LogError("GROUP must end as all buildings are null");
				break;
			}
			// A null entry is reported only once per wait; destroyed buildings count as null
			// through Unity's ==.
			if (!loggedNullBuilding)
			{
				foreach (Building building in group)
				{
					if (building == null)
					{
						UnityEngine.Debug.LogError("We have a null building in group " + (from x in @group
						where x != null
						select x).ToJoinedString() + "! (Prolly upgraded)");
						loggedNullBuilding = true;
					}
				}
			}
			t += Time.deltaTime;
			// After 20 seconds of waiting, one diagnostic listing the stuck buildings by cause is
			// logged; waiting continues afterwards.
			if (t >= 20f && !logged)
			{
				logged = true;
				int nullCount = group.Count((Building x) => x == null);
				IEnumerable<Building> stillAnimatingWork = from x in @group
				where x != null && x.IsAnimatingWork
				select x;
				IEnumerable<Building> stillAdvancingActions = from x in @group
				where x != null && x.AdvancingActionsAtMorning
				select x;
				IEnumerable<Building> stillWipAdvancing = from x in @group
				where x != null && x.isWipAdvancing
				select x;
				if (nullCount > 0)
				{
					UnityEngine.Debug.LogError(string.Format("SOFT LOCK - Buildings nulls: {0} after {1} seconds!", nullCount, t));
				}
				if (stillAnimatingWork.Any())
				{
					UnityEngine.Debug.LogError(string.Format("SOFT LOCK - Buildings {0} is still IsAnimatingWork after {1} seconds!", stillAnimatingWork.ToJoinedString(), t));
				}
				if (stillAdvancingActions.Any())
				{
					UnityEngine.Debug.LogError(string.Format("SOFT LOCK - Buildings {0} is still AdvancingActionsAtMorning after {1} seconds!", stillAdvancingActions.ToJoinedString(), t));
				}
				if (stillWipAdvancing.Any())
				{
					UnityEngine.Debug.LogError(string.Format("SOFT LOCK - Buildings {0} is still isWipAdvancing after {1} seconds!", stillWipAdvancing.ToJoinedString(), t));
				}
			}
			yield return null;
		}
		if (group.All((Building x) => x == null))
		{
			UnityEngine.Debug.LogError(string.Format("Group completed with ALL buildings null! It was {0} buildings", group.Count));
		}
		// Reports how long a group that had been flagged as stuck actually took.
		if (logged)
		{
			UnityEngine.Debug.LogError(string.Format("Buildings {0} actually ended, instead, after {1} seconds", group.ToJoinedString(), t));
		}
		if (!TConfig.I.FastPassTurn_PassTurnSpeed && anyNeedsToWait)
		{
			yield return new WaitForSeconds(FlowConfig.I.PerBuildingGroupWaitTime);
		}
		yield break;
	}

	/// <summary>
	/// Takes a feedback object from the pool, resets its scale and reparents it under the shared
	/// feedback container before returning its component.
	/// </summary>
	private BuildingFeedback GetNewBuildingFeedback()
	{
		GameObject gameObject = Game.I.gameElementsInfosController.pool_buildingFeedbacks.Take().gameObject;
		Transform transform = gameObject.transform;
		transform.localScale = Vector3.one;
		transform.SetParent(MonoSingleton<BuildingsFeedbackContainer>.I.transform);
		return gameObject.GetComponent<BuildingFeedback>();
	}

	/// <summary>
	/// Creates at most one feedback per terrain, on first request, and calls Initialise only on
	/// that creation; later calls return the same object.
	/// </summary>
	public BuildingFeedback GetBuildingFeedbackForTerrain(MapTerrain terrain)
	{
		if (!this.terrainsToBuildingFeedbacks.ContainsKey(terrain))
		{
			this.terrainsToBuildingFeedbacks[terrain] = this.GetNewBuildingFeedback();
			this.terrainsToBuildingFeedbacks[terrain].Initialise();
		}
		return this.terrainsToBuildingFeedbacks[terrain];
	}

	/// <summary>
	/// Same one-per-terrain lazy creation as the feedback lookup, using the info controller to
	/// build the UI.
	/// </summary>
	public GameElementInfoUI GetBuildingInfoUIForTerrain(MapTerrain terrain)
	{
		if (!this.terrainsToBuildingInfoUI.ContainsKey(terrain))
		{
			this.terrainsToBuildingInfoUI[terrain] = Game.I.gameElementsInfosController.CreateNewInfoUI_Building(true);
			this.terrainsToBuildingInfoUI[terrain].Initialise();
		}
		return this.terrainsToBuildingInfoUI[terrain];
	}

	/// <summary>
	/// Linear search by exact name; unlike the ID lookups, a miss is logged as an error before
	/// returning null.
	/// </summary>
	public BuildingDefinition GetDefinitionByName(string name)
	{
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.name == name)
			{
				return buildingDefinition;
			}
		}
		UnityEngine.Debug.LogError("No building definition of name " + name + " exists!");
		return null;
	}

	/// <summary>
	/// Linear search of the static list; returns the first definition with this ID or null.
	/// </summary>
	public BuildingDefinition GetDefinitionByID(int ID)
	{
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.ID == ID)
			{
				return buildingDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// Converts the UEID string to an int ID and searches like GetDefinitionByID; null if none
	/// matches.
	/// </summary>
	public BuildingDefinition GetDefinitionByUEID(string ueid)
	{
		int id = GameElementDefinition.IdFromUEID(ueid);
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.ID == id)
			{
				return buildingDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as the string overload, converting the UEID value to an ID first.
	/// </summary>
	public BuildingDefinition GetDefinitionByUEID(UEID ueid)
	{
		int id = GameElementDefinition.IdFromUEID(ueid);
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.ID == id)
			{
				return buildingDefinition;
			}
		}
		return null;
	}

	/// <summary>
	/// Only unlocked definitions are considered, and the result is a reused list emptied on each
	/// call, so callers must not keep it across calls.
	/// </summary>
	public List<BuildingDefinition> GetDefinitionsOfType1(BuildingType _type)
	{
		this.GetDefinitionsOfType1_Cache.Clear();
		foreach (BuildingDefinition buildingDefinition in this.GetAllUnlockedDefinitions())
		{
			if (buildingDefinition.buildingType1 == _type)
			{
				this.GetDefinitionsOfType1_Cache.Add(buildingDefinition);
			}
		}
		return this.GetDefinitionsOfType1_Cache;
	}

	/// <summary>
	/// Searches all definitions, locked or not, and returns a new list each call.
	/// </summary>
	public List<BuildingDefinition> GetDefinitionsOfType2(BuildingType2 _type)
	{
		List<BuildingDefinition> definitions = new List<BuildingDefinition>();
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.buildingType2 == _type)
			{
				definitions.Add(buildingDefinition);
			}
		}
		return definitions;
	}

	/// <summary>
	/// An empty or null tag returns an empty list without scanning; otherwise every definition
	/// whose tag list contains the tag is returned in a new list.
	/// </summary>
	public List<BuildingDefinition> GetDefinitionsOfTag(string btag)
	{
		List<BuildingDefinition> definitions = new List<BuildingDefinition>();
		if (btag.IsNullOrEmpty())
		{
			return definitions;
		}
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.buildingTags.Contains(btag))
			{
				definitions.Add(buildingDefinition);
			}
		}
		return definitions;
	}

	/// <summary>
	/// An empty or null tagFilter or groupFilter matches any value, so with both empty only the
	/// research usage must match.
	/// </summary>
	public List<BuildingDefinition> GetDefinitionsByResearchUsage(BuildingDefinition.ResearchUsage usage, string tagFilter = "", string groupFilter = "")
	{
		List<BuildingDefinition> definitions = new List<BuildingDefinition>();
		for (int i = 0; i < BuildingsHandler.allBuildingDefinitions.Count; i++)
		{
			BuildingDefinition buildingDefinition = BuildingsHandler.allBuildingDefinitions[i];
			if (buildingDefinition.researchUsage == usage)
			{
				if (tagFilter.IsNullOrEmpty() || tagFilter == buildingDefinition.researchUsageTag)
				{
					if (groupFilter.IsNullOrEmpty() || groupFilter == buildingDefinition.researchUsageGroupId)
					{
						definitions.Add(buildingDefinition);
					}
				}
			}
		}
		return definitions;
	}

	/// <summary>
	/// Returns the live list; adding or removing buildings while a caller iterates it changes what
	/// that caller sees.
	/// </summary>
	public List<Building> AllBuildings()
	{
		return this.currentBuildings;
	}

	/// <summary>
	/// Shallow copy, safe to iterate while buildings are added or removed.
	/// </summary>
	public List<Building> AllBuildings_Copy()
	{
		return new List<Building>(this.currentBuildings);
	}

	/// <summary>
	/// Lazy query over the live list: a building counts only if its definition is an animal
	/// dwelling and it is a BuildingDwelling; withSpace requires room, and a non-null
	/// forCreatureDef must match the spawned creature definition.
	/// </summary>
	public IEnumerable<BuildingDwelling> GetAnimalDwellings(bool withSpace, CreatureDefinition forCreatureDef)
	{
		return this.currentBuildings.Where(delegate(Building b)
		{
			if (b.definition.buildingType2 != BuildingType2.Dwelling_Animal)
			{
				return false;
			}
			BuildingDwelling dwelling = b as BuildingDwelling;
			if (ObjectUtils.IsNull(dwelling))
			{
				return false;
			}
			if (withSpace && !dwelling.HasSpaceForAdditionalCreatures())
			{
				return false;
			}
			if (ObjectUtils.NotNull(forCreatureDef) && dwelling.definition.spawnedCreatureDefinition != forCreatureDef)
			{
				return false;
			}
			return true;
		}).Cast<BuildingDwelling>();
	}

	/// <summary>
	/// Counts non-ruined buildings with the same definition ID; number 0 or less always returns
	/// true.
	/// </summary>
	public bool HasPlacedBuildingOfDefinition(BuildingDefinition def, int number = 1)
	{
		int placedCount = 0;
		foreach (Building building in this.currentBuildings)
		{
			if (!building.IsRuined && building.definition.ID == def.ID)
			{
				placedCount++;
			}
		}
		return placedCount >= number;
	}

	/// <summary>
	/// A null building is logged but still added to the list.
	/// </summary>
	public void AddBuilding(Building b)
	{
		if (BuildingsHandler.DEBUG_ADD_REMOVE)
		{
			UnityEngine.Debug.Log(string.Format("ADDED {0}", b));
		}
		if (b == null)
		{
			UnityEngine.Debug.LogError("Adding a NULL building to current buildings!");
		}
		this.currentBuildings.Add(b);
	}

	/// <summary>
	/// List.Remove drops only the first matching entry and does nothing if the building is absent.
	/// </summary>
	public void RemoveBuilding(Building b)
	{
		if (BuildingsHandler.DEBUG_ADD_REMOVE)
		{
			UnityEngine.Debug.Log(string.Format("REMOVED {0}", b));
		}
		this.currentBuildings.Remove(b);
	}

	public int NExistingBuildings
	{
		get
		{
			return this.currentBuildings.Count;
		}
	}

	public Building GetExistingBuilding(int i)
	{
		return this.currentBuildings[i];
	}

	/// <summary>
	/// Raises the built event with the definition, then lets homeless creatures look for space that
	/// the new building may provide.
	/// </summary>
	public void HandleBuiltBuilding(Building b)
	{
		if (BuildingsHandler.DEBUG_ADD_REMOVE)
		{
			UnityEngine.Debug.Log(string.Format("ADDED BUILT {0}", b));
		}
		this.onBuildingBuilt.Trigger(b.definition);
		Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes(null, true);
	}

	/// <summary>
	/// Built buildings only, as last recomputed by RebuildActivableBuildings; the live list is
	/// returned.
	/// </summary>
	public List<Building> ActivableBuildings()
	{
		return this.activableBuildings;
	}

	/// <summary>
	/// Compares definitions with ==, not by ID as HasPlacedBuildingOfDefinition does.
	/// </summary>
	public bool HasActivableBuildingOfDefinition(BuildingDefinition def, int number = 1)
	{
		return this.ActivableBuildings().Count((Building x) => x.definition == def) >= number;
	}

	public Building GetActivableBuildingByDefinition(BuildingDefinition def)
	{
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			if (!(building.definition != def))
			{
				return building;
			}
		}
		return null;
	}

	/// <summary>
	/// Picks among built buildings of this definition ID that are not activated, have no chosen
	/// action and can be activated. Among them the one with the largest first output max wins,
	/// strictly greater, so first outputs of 2, 4 and 4 choose the second; with no positive output
	/// the first candidate is returned.
	/// </summary>
	public Building GetActivableAndWorkableBuildingByDefinition(BuildingDefinition def)
	{
		this.activableAndWorkableBuildingsCache.Clear();
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			if (building.definition.ID == def.ID && !building.Activated && !building.ActionChoice.HasAction() && building.CanBeActivated(false, false, false))
			{
				this.activableAndWorkableBuildingsCache.Add(building);
			}
		}
		if (this.activableAndWorkableBuildingsCache.Count == 0)
		{
			return null;
		}
		int bestOutput = 0;
		Building best = this.activableAndWorkableBuildingsCache[0];
		for (int j = 0; j < this.activableAndWorkableBuildingsCache.Count; j++)
		{
			Building candidate = this.activableAndWorkableBuildingsCache[j];
			if (candidate.HasOutputResources() && candidate.outputResources[0].max > bestOutput)
			{
				bestOutput = candidate.outputResources[0].max;
				best = candidate;
			}
		}
		return best;
	}

	/// <summary>
	/// Filters built buildings by trait and lets ChooseOne pick among them.
	/// </summary>
	public Building GetActivableBuildingByTrait(BuildingTrait trait)
	{
		return this.ActivableBuildings().Where((Building x) => x.HasTrait(trait, false)).ChooseOne(true);
	}

	/// <summary>
	/// Vector2.Distance drops z from both positions, so the distance is measured on the x–y plane
	/// only; returns null for an empty list.
	/// </summary>
	public Building GetClosestBuilding(Vector3 pos, List<Building> list)
	{
		float closestDistance = float.MaxValue;
		Building result = null;
		for (int i = 0; i < list.Count; i++)
		{
			Building building = list[i];
			float distance = Vector2.Distance(pos, building.transform.position);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				result = building;
			}
		}
		return result;
	}

	/// <summary>
	/// Lazy filter over built buildings whose definition has the enterable flag.
	/// </summary>
	public IEnumerable<Building> EnterableBuildings()
	{
		return from x in this.ActivableBuildings()
		where x.definition.flagEnterable
		select x;
	}

	/// <summary>
	/// Lazy filter over built buildings whose definition has the walkable flag.
	/// </summary>
	public IEnumerable<Building> WalkableBuildings()
	{
		return from x in this.ActivableBuildings()
		where x.definition.flagWalkable
		select x;
	}

	public void HoldCurrentProduction()
	{
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			this.currentBuildings[i].HoldCurrentProduction();
		}
	}

	public void ReleaseCurrentProduction()
	{
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			this.currentBuildings[i].ReleaseCurrentProduction();
		}
	}

	/// <summary>
	/// Recomputes modifiers, outputs and constraints for buildings. When OPTIMIZE_BUILDING_REFERSH
	/// is on, a call without commit only raises HandleBuildingStatusChange_Flagged and returns, so
	/// the real work runs on a later committed call. With
	/// UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS only buildings marked NeedsRefresh are
	/// processed, and every mark is cleared at the end.
	/// </summary>
	public void HandleBuildingStatusChange(bool forceRefreshFood = false, bool forceSSChecksToo = false, bool commit = false)
	{
		if (ResourcesPoolGui.VERBOSE_BUILDING_REFERSH)
		{
			UnityEngine.Debug.LogError("B " + (commit ? "COMMIT " : "FLAGGED ") + " HandleBuildingStatusChange");
		}
		if (ResourcesPoolGui.OPTIMIZE_BUILDING_REFERSH && !commit)
		{
			this.HandleBuildingStatusChange_Flagged = true;
			return;
		}
		if (BuildingsHandler.IGNORE_STATUS_CHANGES)
		{
			return;
		}
		// Held true while definitions and buildings recompute, and set back to false before the
		// NeedsRefresh marks are cleared.
		BuildingsHandler.SHARED_STATUS_CHANGE = true;
		foreach (BuildingDefinition buildingDefinition in BuildingsHandler.allBuildingDefinitions)
		{
			buildingDefinition.StartSharedStatusChange();
		}
		// Reset, trait application and output update are three full passes, so every building is
		// reset before any applies traits and all traits are applied before any output is
		// recomputed.
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			Building building = this.currentBuildings[i];
			if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
			{
				building.ResetModifiers();
			}
		}
		for (int j = 0; j < this.currentBuildings.Count; j++)
		{
			Building building = this.currentBuildings[j];
			if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
			{
				building.ApplyTraitModifiers();
			}
		}
		for (int k = 0; k < this.currentBuildings.Count; k++)
		{
			Building building = this.currentBuildings[k];
			if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
			{
				building.UpdateOutputResources();
			}
		}
		// Constraint checks are skipped during pass-turn phases unless forceSSChecksToo is given.
		if (forceSSChecksToo || !Game.I.IsAnyPassTurnTime())
		{
			for (int l = 0; l < this.currentBuildings.Count; l++)
			{
				Building building = this.currentBuildings[l];
				if (building == null)
				{
					UnityEngine.Debug.LogError("INSIDE CheckSSConstraints: had NULL BUILDINGS inside CURRENT BUILDINGS! Skipping!");
				}
				else if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
				{
					building.CheckSSConstraints();
				}
			}
		}
		// The non-short-circuit | evaluates IsPlayTime in all cases; food is refreshed in play
		// time or when forced.
		if (Game.I.IsPlayTime() | forceRefreshFood)
		{
			this.RefreshFood();
		}
		Game.I.mapController.roadController.CheckRoadModifications();
		this.onBuildingsStatusUpdate();
		Game.I.resourcesPoolGui.UpdateModificationsDueToBuilding(null, commit);
		Game.I.actionsHandler.UpdateCurrentAvailableActions(false);
		BuildingsHandler.SHARED_STATUS_CHANGE = false;
		// Every building's mark is cleared, including ones the filter skipped.
		for (int m = 0; m < this.currentBuildings.Count; m++)
		{
			this.currentBuildings[m].NeedsRefresh = false;
		}
	}

	/// <summary>
	/// Gives back all food reserved by the last assignment, per type through UnreserveOrAdd, sets
	/// each count to zero and forgets every creature's assignment. Does nothing unless food is
	/// separated from buildings.
	/// </summary>
	public void CleanReservedFood()
	{
		if (!GConfig.I.foodSeparatedFromBuildings)
		{
			return;
		}
		// Creates SpendingFood on first use; FindFoodFor depends on it existing, which RefreshFood
		// ensures by calling this first.
		if (this.SpendingFood == null)
		{
			this.SpendingFood = new Dictionary<ResourceType, int>();
		}
		if (this.SpendingFood.Count > 0)
		{
			// Keys are copied first because the loop writes values back into the same dictionary.
			this.SpendingFood_CACHE.Clear();
			this.SpendingFood_CACHE.AddRange(this.SpendingFood.Keys);
			for (int i = 0; i < this.SpendingFood_CACHE.Count; i++)
			{
				ResourceType resourceType = this.SpendingFood_CACHE[i];
				Game.I.resourcesHandler.UnreserveOrAdd(resourceType, this.SpendingFood[resourceType]);
				this.SpendingFood[resourceType] = 0;
			}
		}
		this.FoodAssignment.Clear();
	}

	/// <summary>
	/// Rebuilds the food plan: activates idle built life dwellings, releases the previous
	/// reservations, then reserves food creature by creature. Creatures that find none get the
	/// no-food type and the hungry state.
	/// </summary>
	public void RefreshFood()
	{
		if (!GConfig.I.foodSeparatedFromBuildings)
		{
			return;
		}
		if (BuildingsHandler.DEBUG_FOOD)
		{
			UnityEngine.Debug.LogError("!!! START RefreshFood");
		}
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			Building building = this.currentBuildings[i];
			if (building.definition.IsLifeDwelling() && building.IsBuilt && !building.Activated && building.CanBeActivated(false, false, false))
			{
				building.Activate();
			}
		}
		this.CleanReservedFood();
		List<Creature> allCreatures = Game.I.creaturesHandler.GetAllCreatures();
		// Sort order: trainable pips get key 0, other pips 1 and non-pip creatures 2, so trainable
		// pips reserve food first when stock is short.
		allCreatures.SortBy((Creature x) => (x is Pipo pipo) ? ((!pipo.ClassDefinition.Trainable) ? 1 : 0) : 2);
		for (int j = 0; j < allCreatures.Count; j++)
		{
			Creature creature = allCreatures[j];
			if (creature.MustEat)
			{
				// Foods of the creature's own tier are tried first; higher tiers are allowed only
				// if that fails.
				bool foundFood = this.FindFoodFor(creature, false);
				if (!foundFood)
				{
					foundFood = this.FindFoodFor(creature, true);
				}
				if (!foundFood)
				{
					this.FoodAssignment[creature] = Game.I.resourcesHandler.noFoodResourceType;
					// The hungry state is added only if not already present and the hunger cheat
					// is off; the no-food assignment is recorded in either case.
					if (!TConfig.I.CheatCureHunger && !creature.HasSpecialState(Game.I.specialStatesHandler.HungryCSS))
					{
						creature.AddSpecialState(Game.I.specialStatesHandler.HungryCSS, -1, false, true, false);
					}
					creature.RefreshFoodFeedback();
				}
			}
		}
		if (BuildingsHandler.DEBUG_FOOD)
		{
			UnityEngine.Debug.LogError("!!! END RefreshFood");
			UnityEngine.Debug.LogError("FOOD SETUP: " + this.SpendingFood.Values.ToJoinedString());
		}
		this.justRefreshedFood = true;
	}

	/// <summary>
	/// Chooses, among the foods the creature eats, the one with the most stock available, then
	/// reserves eatenAmount of it and records the choice. The food must be in stock for that
	/// amount, be under its MaxAsFood cap and not be disabled for this kind of creature.
	/// </summary>
	private bool FindFoodFor(Creature c, bool allowHigherTiers)
	{
		List<ResourceType> eatenFoods = c.GetEatenFoods(allowHigherTiers);
		int mostAvailable = 0;
		int index = -1;
		// Each EatsMore trait value adds to a base of one unit; a value of 2 makes the creature
		// need 3 units.
		int eatenAmount = 1 + c.definition.ValueFromTraits<EatsMore_CreatureTrait>();
		for (int i = 0; i < eatenFoods.Count; i++)
		{
			ResourceType food = eatenFoods[i];
			if (Game.I.resourcesHandler.Has(food, eatenAmount))
			{
				this.SpendingFood.TryAdd(food, 0);
				// A cap of zero or less means no cap. The cap is checked before adding, so with
				// MaxAsFood 3 and eatenAmount 2 the count goes 0, 2, 4 and then the food is
				// refused.
				if (food.MaxAsFood <= 0 || this.SpendingFood[food] < food.MaxAsFood)
				{
					if (!c.definition.isPip || !food.DisabledAsFood_Pips)
					{
						if (c.definition.isPip || !food.DisabledAsFood_Creatures)
						{
							int available = Game.I.resourcesHandler.resourceContainers[food.ID].Available;
							// Strict > keeps the earlier food on a tie and, since mostAvailable
							// starts at 0, never picks a food with no available stock. Berries at
							// 5 and Fish at 8 choose Fish.
							if (available > mostAvailable)
							{
								mostAvailable = available;
								index = i;
							}
						}
					}
				}
			}
		}
		if (index >= 0)
		{
			ResourceType chosenFood = eatenFoods[index];
			if (BuildingsHandler.DEBUG_FOOD)
			{
				Cat.Debug.LogError(string.Format("Reserving food {0} for {1} with value {2}", chosenFood.name, c.name, eatenAmount), null);
			}
			Game.I.resourcesHandler.Reserve(chosenFood, eatenAmount);
			this.FoodAssignment[c] = chosenFood;
			// Tracks per-type totals so FoodCostFor and CleanReservedFood know how much is
			// reserved.
			this.SpendingFood[chosenFood] += eatenAmount;
			c.RemoveSpecialState(Game.I.specialStatesHandler.HungryCSS, true);
			c.RefreshFoodFeedback();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null for a creature with no entry; a hungry creature has the no-food type instead,
	/// not null.
	/// </summary>
	public ResourceType FoodFor(Creature c)
	{
		if (!this.FoodAssignment.ContainsKey(c))
		{
			return null;
		}
		return this.FoodAssignment[c];
	}

	/// <summary>
	/// Indexes the dictionary directly, so a creature with no entry throws KeyNotFoundException;
	/// use only after RefreshFood has covered it.
	/// </summary>
	public ResourceType FoodFor_Fast(Creature c)
	{
		return this.FoodAssignment[c];
	}

	/// <summary>
	/// For the no-food type the cost is the number of creatures of any kind without food; otherwise
	/// the units reserved of that type, or 0 when unknown.
	/// </summary>
	public int FoodCostFor(ResourceType type)
	{
		if (type == Game.I.resourcesHandler.noFoodResourceType)
		{
			return this.GetNWithoutFood(true, true);
		}
		if (this.SpendingFood == null)
		{
			return 0;
		}
		if (!this.SpendingFood.ContainsKey(type))
		{
			return 0;
		}
		return this.SpendingFood[type];
	}

	public bool HasFoodAssigned(Creature c)
	{
		return this.FoodAssignment.ContainsKey(c) && this.FoodAssignment[c] != Game.I.resourcesHandler.noFoodResourceType;
	}

	/// <summary>
	/// With all set every no-food entry counts; otherwise pips true counts only Pipo creatures and
	/// pips false only non-Pipo ones.
	/// </summary>
	public int GetNWithoutFood(bool pips = true, bool all = false)
	{
		int withoutFoodCount = 0;
		foreach (KeyValuePair<Creature, ResourceType> keyValuePair in this.FoodAssignment)
		{
			if (all || ((!pips || keyValuePair.Key is Pipo) && (pips || !(keyValuePair.Key is Pipo))))
			{
				if (keyValuePair.Value == Game.I.resourcesHandler.noFoodResourceType)
				{
					withoutFoodCount++;
				}
			}
		}
		return withoutFoodCount;
	}

	/// <summary>
	/// Plays the eating feedback for every creature that must eat and has an entry, waiting 0.2 s
	/// per such creature unless fast pass-turn is on. Afterwards it zeroes every food count, clears
	/// all assignments and waits for the food pop-ups.
	/// </summary>
	public IEnumerator ConsumeAllFoodCO()
	{
		if (!GConfig.I.foodSeparatedFromBuildings)
		{
			yield break;
		}
		// An array copy is taken so that changes to the creature list during the yields do not
		// break this loop.
		foreach (Creature creature in Game.I.creaturesHandler.GetAllCreatures().ToArray<Creature>())
		{
			if (creature.MustEat && this.FoodAssignment.ContainsKey(creature))
			{
				// A hungry creature shows nothing but still takes its 0.2 s slot below.
				if (this.FoodAssignment[creature] != Game.I.resourcesHandler.noFoodResourceType)
				{
					Resource resource = new Resource(this.FoodAssignment[creature], 1);
					resource.SetToMaximum();
					Game.I.floatingManager.GetResourceFromPool(creature.transform, resource, false);
					creature.Do_Idle();
					creature.SetAnimation(AnimChoice.Eat, false, 0, false, null, false);
					creature.PlayVoiceSFX(AudioID.eat, true);
				}
				if (!TConfig.I.FastPassTurn_Resources)
				{
					yield return new WaitForSeconds(0.2f);
				}
			}
		}
		// Keys are copied because the dictionary is written in the loop; types stay in the
		// dictionary with a zero count.
		foreach (ResourceType resourceType in this.SpendingFood.Keys.ToArray())
		{
			this.SpendingFood[resourceType] = 0;
		}
		this.FoodAssignment.Clear();
		IEnumerator co = Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
		while (co.MoveNext())
		{
			yield return null;
		}
		Game.I.passTurnController.LogTime("End wait food");
		yield break;
	}

	/// <summary>
	/// Converts the grid coordinates to a map ID and builds as a non-loading placement.
	/// </summary>
	public Building InstantBuildBuilding(int terrainI, int terrainJ, BuildingDefinition def, int min_value = 1, bool forceBuild = false, bool autoCreatePavement = false)
	{
		return this.InstantBuildBuilding(MapController.MapId(terrainI, terrainJ), def, min_value, forceBuild, false, autoCreatePavement);
	}

	/// <summary>
	/// Used by save loading: an unknown definition ID returns null instead of building.
	/// </summary>
	public Building InstantBuildBuildingForLoading(int terrainId, int definitionID, int min_value = 1, bool forceBuild = false, bool autoCreatePavement = false)
	{
		BuildingDefinition definitionByID = this.GetDefinitionByID(definitionID);
		if (definitionByID == null)
		{
			return null;
		}
		return this.InstantBuildBuilding(terrainId, definitionByID, min_value, forceBuild, true, autoCreatePavement);
	}

	/// <summary>
	/// Resolves the terrain and builds with forceActive false and forceFullDwelling true.
	/// </summary>
	private Building InstantBuildBuilding(int terrainId, BuildingDefinition def, int min_value = 1, bool forceBuild = false, bool loading = false, bool autoCreatePavement = false)
	{
		MapTerrain terrain = Game.I.mapController.GetTerrain(terrainId);
		return this.InstantBuildBuilding(terrain, def, min_value, forceBuild, false, true, loading, autoCreatePavement, false);
	}

	/// <summary>
	/// Places a finished building on the terrain at once. Without forceBuild the terrain must allow
	/// the definition and its output value must reach min_value, otherwise the building is cleared
	/// again and null returned. Roads and repositioning are skipped when loading.
	/// </summary>
	public Building InstantBuildBuilding(MapTerrain t, BuildingDefinition def, int min_value = 1, bool forceBuild = false, bool forceActive = false, bool forceFullDwelling = true, bool loading = false, bool autoCreatePavement = false, bool manualBuilding = false)
	{
		if (autoCreatePavement)
		{
			// Creating pavement also skips the CanBuildHere check below, since autoCreatePavement
			// alone bypasses it.
			Building.AutoCreatePavement(def, t);
		}
		if (!forceBuild && !autoCreatePavement && !t.CanBuildHere(def))
		{
			return null;
		}
		// A forced placement during play, not loading or manual, is refused on terrain that
		// already has additional definitions.
		if (!loading && !manualBuilding && forceBuild && t.additionalDefinitions.HasElements())
		{
			return null;
		}
		Building building = t.BuildBuilding(def);
		building.isInstantBonus = true;
		bool fulfillsRequirements;
		// min_value 1 rejects a building whose computed output would be 0 on this terrain.
		if (!forceBuild && def.GetOutputResourcesValue(t, out fulfillsRequirements, 0, 0, false, false, false, null) < min_value)
		{
			t.ClearBuilding(false, false);
			return null;
		}
		if (this._hideAllGui)
		{
			building.HideGUI();
		}
		building.ConfirmBuildingPresence();
		if (!loading)
		{
			t.RepositionBuilding(building, building.definition, 0, 0, !loading, false);
		}
		// The loading flag is passed on so construction completes without the effects of a fresh
		// placement.
		building.InstantConstruction(loading);
		if (forceActive)
		{
			building.SetActivated(true);
		}
		if (!loading)
		{
			Game.I.mapController.BuildNewRoadTo(building.transform.position, building);
		}
		building.terrain.DisperseCreatureTraits();
		// The instant-bonus mark stays on for placements made during play and is removed for
		// buildings restored from a save.
		if (loading)
		{
			building.isInstantBonus = false;
		}
		return building;
	}

	/// <summary>
	/// Resets every definition's traits and then its prerequisites, as after definitions are read
	/// again.
	/// </summary>
	public void ClearPostReRead()
	{
		this.ClearToDefaultTraits();
		foreach (BuildingDefinition buildingDefinition in BuildingsHandler.allBuildingDefinitions)
		{
			buildingDefinition.ClearPrerequisites();
		}
	}

	public void ClearToDefaultTraits()
	{
		foreach (BuildingDefinition buildingDefinition in BuildingsHandler.allBuildingDefinitions)
		{
			buildingDefinition.ClearToDefaultTraits();
		}
	}

	/// <summary>
	/// Resets the handler for a new session: reloads definitions, resets their traits, removes
	/// every placed building from its terrain, then empties the building lists, flags and food
	/// tracking.
	/// </summary>
	public void Clear()
	{
		this.LoadDefinitions();
		this.ClearToDefaultTraits();
		this.ClearAllBuildings();
		this.currentBuildings.Clear();
		this.activableBuildings.Clear();
		this._aBuildingWasDamaged = false;
		this._aBuildingWasRuined = false;
		this._anExchangeWasSeen = false;
		this._aSpecialStateWasSeen = false;
		this._hideAllGui = false;
		this.FoodAssignment.Clear();
		if (this.SpendingFood != null)
		{
			this.SpendingFood.Clear();
		}
	}

	/// <summary>
	/// Works on a copy, from the end, so the loop is not affected if clearing a terrain also
	/// removes the building from currentBuildings.
	/// </summary>
	private void ClearAllBuildings()
	{
		List<Building> allBuildings = this.AllBuildings_Copy();
		for (int i = allBuildings.Count - 1; i >= 0; i--)
		{
			allBuildings[i].GetTerrain().ClearBuilding(false, false);
		}
	}

	/// <summary>
	/// Filters pip dwellings further by CanHaveAsDweller when a creature is given, which makes a
	/// new list; returns null when nothing remains, else ChooseOne picks one.
	/// </summary>
	public BuildingDwelling GetRandomPipDwelling(bool withSpaceAvailable = false, Building noBuilding = null, bool builtOnly = true, Creature canSupportCreature = null)
	{
		List<BuildingDwelling> allPipDwellings = this.GetAllPipDwellings(withSpaceAvailable, noBuilding, builtOnly);
		if (canSupportCreature != null)
		{
			allPipDwellings = (from x in allPipDwellings
			where x.CanHaveAsDweller(canSupportCreature)
			select x).ToList();
		}
		if (allPipDwellings.Count == 0)
		{
			return null;
		}
		return allPipDwellings.ChooseOne(true);
	}

	public List<BuildingDwelling> GetAllPipDwellings(bool withSpaceAvailable = false, Building noBuilding = null, bool builtOnly = true)
	{
		return this.GetAllDwellings(Game.I.creaturesHandler.PipDefinition, withSpaceAvailable, noBuilding, false, builtOnly);
	}

	/// <summary>
	/// Returns a reused list, emptied on each call, of dwellings whose first output resource is the
	/// creature definition's resource. A null definition falls back to the pip definition, and one
	/// without a resource yields an empty list. With allCreatureTypes the resource match is
	/// skipped. Buildings are scanned from the end, so results come in reverse list order.
	/// </summary>
	public List<BuildingDwelling> GetAllDwellings(CreatureDefinition cDef, bool withSpaceAvailable = false, Building noBuilding = null, bool allCreatureTypes = false, bool builtOnly = true)
	{
		this.allDwellingsCached.Clear();
		if (!allCreatureTypes)
		{
			if (ObjectUtils.IsNull(cDef))
			{
				cDef = Game.I.creaturesHandler.PipDefinition;
			}
			if (ObjectUtils.IsNull(cDef.resourceDef))
			{
				return this.allDwellingsCached;
			}
		}
		List<Building> allBuildings = this.AllBuildings();
		bool hasExcludedBuilding = noBuilding != null;
		for (int i = allBuildings.Count - 1; i >= 0; i--)
		{
			// noBuilding is excluded by UID, not by reference.
			if (!hasExcludedBuilding || allBuildings[i].UID != noBuilding.UID)
			{
				if (!builtOnly || allBuildings[i].IsBuilt)
				{
					if (allBuildings[i].definition.IsDwelling())
					{
						if (allCreatureTypes || allBuildings[i].GetOutputResourceType(0) == cDef.resourceDef)
						{
							if (!withSpaceAvailable || (allBuildings[i] as BuildingDwelling).HasSpaceForAdditionalCreatures())
							{
								this.allDwellingsCached.Add(allBuildings[i] as BuildingDwelling);
							}
						}
					}
				}
			}
		}
		return this.allDwellingsCached;
	}

	/// <summary>
	/// True if any built building with outputs currently lists this resource type among its
	/// outputs.
	/// </summary>
	public bool HasOutputResourceAvailable(ResourceType resourceType)
	{
		foreach (Building building in this.ActivableBuildings())
		{
			if (building.definition.HasAnyOutputResources())
			{
				foreach (Resource resource in building.outputResources)
				{
					if (resource.type == resourceType)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Lazy iterator over built buildings that are currently activated.
	/// </summary>
	public IEnumerable<Building> GetAllActiveBuildings()
	{
		List<Building> activables = this.ActivableBuildings();
		int iBuilding = 0;
		while (iBuilding < activables.Count)
		{
			Building building = activables[iBuilding];
			if (building.Activated)
			{
				yield return building;
			}
			iBuilding++;
		}
		yield break;
	}

	/// <summary>
	/// Also remembered in _hideAllGui so InstantBuildBuilding hides the GUI of buildings placed
	/// later.
	/// </summary>
	public void HideAllGUI()
	{
		this._hideAllGui = true;
		List<Building> allBuildings = this.AllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			allBuildings[i].HideGUI();
		}
	}

	public void SetAnExchangeWasSeen()
	{
		this._anExchangeWasSeen = true;
	}

	public void SetASpecialStateWasSeen()
	{
		this._aSpecialStateWasSeen = true;
	}

	/// <summary>
	/// Sums gems for the scale over built buildings only, while GetElderGems sums over all
	/// buildings.
	/// </summary>
	public int GetTotGems(ScaleDefinition scale, bool forLowering, GemSourceType gemSourceType, GameElementDefinition parameterDef)
	{
		int totGems = 0;
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			totGems += building.GetTotGemsForScale(scale, forLowering, gemSourceType, parameterDef);
		}
		return totGems;
	}

	public int GetElderGems(ScaleDefinition scale, bool forLowering, GemSourceType gemSourceType, GameElementDefinition parameterDef)
	{
		int elderGems = 0;
		List<Building> allBuildings = this.AllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			Building building = allBuildings[i];
			elderGems += building.GetTotGemsForScale_ForElder(scale, forLowering, gemSourceType, parameterDef);
		}
		return elderGems;
	}

	/// <summary>
	/// Spawns gems at each built building that yields a positive amount for the scale, using the
	/// gem for raising or lowering.
	/// </summary>
	public void GenerateGems(ScaleDefinition scale, bool forLowering)
	{
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			int totGemsForScale = building.GetTotGemsForScale(scale, forLowering, GemSourceType.ALL, null);
			if (totGemsForScale > 0)
			{
				ScalesHandler.I.GenerateGems(totGemsForScale, scale.GetGemFor(forLowering), building.transform, false);
			}
		}
	}

	/// <summary>
	/// Sums the max of every gained resource matching the scale across all gaining lists of built
	/// buildings, skipping task output whose action is paused.
	/// </summary>
	public int GetTotProductionOfGems(ScaleDefinition scale, bool forLowering)
	{
		int totProduction = 0;
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			for (int j = 0; j < building.GainingResLists.Count; j++)
			{
				Building.WorkResList workResList = building.GainingResLists[j];
				if (!BuildingsHandler.IsOutputPaused(building, workResList.WorkAction))
				{
					for (int k = 0; k < workResList.Resources.Count; k++)
					{
						Resource resource = workResList.Resources[k];
						if (resource.MatchesScale(scale, forLowering))
						{
							totProduction += resource.max;
						}
					}
				}
			}
		}
		return totProduction;
	}

	/// <summary>
	/// Only task output can be paused; any other action returns false here.
	/// </summary>
	public static bool IsOutputPaused(Building b, WorkAction action)
	{
		return action == WorkAction.Task && b.ActionChoice.IsPaused();
	}

	/// <summary>
	/// Unlike GetTotProductionOfGems this counts only activated buildings that will produce next
	/// turn, and reads their current outputResources instead of the gaining lists.
	/// </summary>
	public int GetTotProductionOfGems_FromActiveOutput(ScaleDefinition scale, bool forLowering)
	{
		int totProduction = 0;
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			if (building.Activated && building.WillProduceNextTurn())
			{
				for (int j = 0; j < building.outputResources.Length; j++)
				{
					Resource resource = building.outputResources[j];
					if (resource.MatchesScale(scale, forLowering))
					{
						totProduction += resource.max;
					}
				}
			}
		}
		return totProduction;
	}

	/// <summary>
	/// Lazy iterator that flattens the active traits produced by each built building.
	/// </summary>
	public IEnumerable<TraitDefinition> EnumerateActiveProducedTraits()
	{
		List<Building> activables = this.ActivableBuildings();
		int iActivableBuilding = 0;
		while (iActivableBuilding < activables.Count)
		{
			Building b = activables[iActivableBuilding];
			foreach (TraitDefinition item in b.EnumerateProducedActiveTraits())
			{
				yield return item;
			}
			iActivableBuilding++;
		}
		yield break;
	}

	/// <summary>
	/// Order after loading: feedback first, then outputs and status with food forced, then the
	/// activable list, then homes for homeless creatures, which reads the built list.
	/// </summary>
	public void InitialisePostLoad()
	{
		this.RefreshAllBuildingsFeedback();
		this.RefreshAfterBuildingChange(true);
		this.RebuildActivableBuildings();
		this.CheckForHomelessCreaturesFindingHomes(null, true);
	}

	public void RefreshAllBuildingsFeedback()
	{
		List<Building> allBuildings = this.AllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			Building building = allBuildings[i];
			// With the close-by option on, only buildings marked NeedsRefresh are refreshed.
			if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
			{
				building.RefreshFeedback();
			}
		}
	}

	/// <summary>
	/// Recomputes outputs for every building, or only marked ones when the close-by option is on.
	/// </summary>
	public void RefreshAllBuildingsOutputs()
	{
		if (ResourcesPoolGui.VERBOSE_BUILDING_REFERSH)
		{
			UnityEngine.Debug.LogError("RefreshAllBuildingsOutputs");
		}
		List<Building> allBuildings = this.AllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			Building building = allBuildings[i];
			if (!BuildingsHandler.UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS || building.NeedsRefresh)
			{
				building.UpdateOutputResources();
			}
		}
	}

	/// <summary>
	/// For each creature definition, moves homeless, alive, in-village creatures into dwellings of
	/// that kind with room. Pips and free creatures may move in, others stay homeless. Leftover
	/// homeless creatures of definitions that are neither pip nor elder disappear. A building
	/// status pass runs if anyone moved, then a homeless elder gets any built pip dwelling.
	/// </summary>
	public void CheckForHomelessCreaturesFindingHomes(BuildingDwelling ignoreHome = null, bool notify = true)
	{
		if (BuildingsHandler.IGNORE_HOMELESS)
		{
			return;
		}
		List<CreatureDefinition> allDefinitions = Game.I.creaturesHandler.GetAllDefinitions();
		bool foundHome = false;
		for (int i = 0; i < allDefinitions.Count; i++)
		{
			CreatureDefinition definition = allDefinitions[i];
			this.homelessCreaturesCache.Clear();
			List<Creature> allCreatures = Game.I.creaturesHandler.GetAllCreatures();
			for (int j = 0; j < allCreatures.Count; j++)
			{
				Creature creature = allCreatures[j];
				if (creature.definition.ID == definition.ID && creature.InVillage && creature.IsAlive && creature.IsHomeless())
				{
					this.homelessCreaturesCache.Add(creature);
					if (BuildingsHandler.VERBOSE_HOME_ASSIGNMENT)
					{
						Cat.Debug.LogError("[Home] " + creature.name + " is homeless", creature.gameObject);
					}
				}
			}
			// Fetched once per definition; HasSpaceForAdditionalCreatures is checked again for
			// each creature because earlier placements fill the same dwellings.
			List<BuildingDwelling> allDwellings = this.GetAllDwellings(definition, true, null, false, true);
			// Walked from the end so RemoveAt(k) does not shift creatures not yet visited.
			for (int k = this.homelessCreaturesCache.Count - 1; k >= 0; k--)
			{
				Creature homelessCreature = this.homelessCreaturesCache[k];
				for (int l = 0; l < allDwellings.Count; l++)
				{
					BuildingDwelling buildingDwelling = allDwellings[l];
					if (buildingDwelling is null)
					{
						throw new ArgumentNullException("dwellingsWithSpace[iDwelling]");
					}
					if (!(buildingDwelling == ignoreHome) && buildingDwelling.HasSpaceForAdditionalCreatures() && buildingDwelling.CanHaveAsDweller(homelessCreature))
					{
						// A creature that is neither a pip nor free is left homeless, and for
						// non-pip definitions it then disappears below.
						if (homelessCreature.definition.isPip || homelessCreature._isFree)
						{
							buildingDwelling.SetAsHomeFor(homelessCreature, true, false, notify);
							foundHome = true;
							if (BuildingsHandler.VERBOSE_HOME_ASSIGNMENT)
							{
								Cat.Debug.LogError("[Home] " + homelessCreature.name + " has found home in " + buildingDwelling.name, buildingDwelling.gameObject);
							}
							this.homelessCreaturesCache.RemoveAt(k);
							break;
						}
					}
				}
			}
			if (!definition.isPip && !definition.isElder)
			{
				for (int m = this.homelessCreaturesCache.Count - 1; m >= 0; m--)
				{
					this.homelessCreaturesCache[m].Disappear(false);
				}
			}
		}
		if (foundHome)
		{
			Game.I.buildingsHandler.HandleBuildingStatusChange(false, false, false);
		}
		// The elder is placed without requiring space, since GetRandomPipDwelling is called with
		// withSpaceAvailable false.
		if (Game.I.elder != null && Game.I.elder.IsHomeless())
		{
			BuildingDwelling randomPipDwelling = this.GetRandomPipDwelling(false, null, true, null);
			if (randomPipDwelling != null)
			{
				randomPipDwelling.SetAsHomeFor(Game.I.elder, false, true, true);
			}
		}
	}

	/// <summary>
	/// Skipped in the tutorial scene; tries to activate every built building that has no chosen
	/// action.
	/// </summary>
	public void DebugActivateAllBuildings()
	{
		if (Config.IN_TUTORIAL_SCENE)
		{
			return;
		}
		foreach (Building building in this.ActivableBuildings())
		{
			if (!building.ActionChoice.HasAction())
			{
				building.Debug_TryToActivate();
			}
		}
	}

	/// <summary>
	/// Starts food tracking empty, regenerates each definition's available exchanges and then lets
	/// each built building pick its production exchange, so the exchanges exist before buildings
	/// choose.
	/// </summary>
	public void InitialiseNewGameStart()
	{
		if (this.SpendingFood == null)
		{
			this.SpendingFood = new Dictionary<ResourceType, int>();
		}
		this.SpendingFood.Clear();
		foreach (BuildingDefinition buildingDefinition in BuildingsHandler.allBuildingDefinitions)
		{
			buildingDefinition.RegenerateAvailableExchanges();
		}
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			activables[i].InitialiseCorrectProductionExchange(true);
		}
	}

	/// <summary>
	/// Forces each built building back onto its current exchange and production stage.
	/// </summary>
	public void ReapplyAllBuildingExchanges()
	{
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			Building building = activables[i];
			building.ForceProductionExchange(building.currentExchangeId, building.CurrentProductionStage);
		}
	}

	/// <summary>
	/// Clears the info pulse on all built buildings first, so only the given buildings show it
	/// afterwards.
	/// </summary>
	public void Pulse<T>(IEnumerable<T> buildings, bool infoToo = false, PulseType pulseType = PulseType.Neutral) where T : Building
	{
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			activables[i].PulseInfoReset();
		}
		foreach (Building building in buildings)
		{
			building.Pulse(pulseType);
			if (infoToo)
			{
				building.PulseInfo();
			}
		}
	}

	/// <summary>
	/// Same reset as Pulse, but accepts any game element; the info pulse is applied only to those
	/// that are buildings or creatures.
	/// </summary>
	public void PulseGameElements<T>(IEnumerable<T> ges, bool infoToo = false, PulseType pulseType = PulseType.Neutral) where T : GameElement
	{
		List<Building> activables = this.ActivableBuildings();
		for (int i = 0; i < activables.Count; i++)
		{
			activables[i].PulseInfoReset();
		}
		foreach (T t in ges)
		{
			(t as GameWorldElement).Pulse(pulseType);
			if (infoToo)
			{
				Building building = t as Building;
				if (building != null)
				{
					building.PulseInfo();
				}
				Creature creature = t as Creature;
				if (creature != null)
				{
					creature.PulseInfo();
				}
			}
		}
	}

	/// <summary>
	/// Fills the action table with one shared logic per action, using param 0 for fixed actions.
	/// Cure actions get one entry per special state, keyed by that state's ID, so the same
	/// WorkAction maps to different logic by param.
	/// </summary>
	private void BuildActionsDict()
	{
		this.ActionLogicsDict.Clear();
		this.CreateAction(WorkAction.TrainProfession, new Action_TrainProfession(), 0);
		this.CreateAction(WorkAction.PromoteClass, new Action_PromoteClass(), 0);
		this.CreateAction(WorkAction.UntrainProfession, new Action_UntrainProfession(), 0);
		this.CreateAction(WorkAction.DemoteClass, new Action_DemoteClass(), 0);
		this.CreateAction(WorkAction.Dismantle, new Action_Dismantle(), 0);
		this.CreateAction(WorkAction.Repair, new Action_Repair(), 0);
		this.CreateAction(WorkAction.ClearRuins, new Action_ClearRuins(), 0);
		this.CreateAction(WorkAction.ChangeHome, new Action_ChangeHome(), 0);
		this.CreateAction(WorkAction.Growth, new Action_Growth(), 0);
		this.CreateAction(WorkAction.GrowthAnimals, new Action_GrowthAnimals(), 0);
		this.CreateAction(WorkAction.RemovePlanned, new Action_RemovePlanned(), 0);
		this.CreateAction(WorkAction.LureCreature, new Action_LureCreature(), 0);
		this.CreateAction(WorkAction.Pet, new Action_Pet(), 0);
		this.CreateAction(WorkAction.Upgrade, new Action_Upgrade(), 0);
		this.CreateAction(WorkAction.Build, new Action_Build(), 0);
		this.CreateAction(WorkAction.Plant, new Action_Plant(), 0);
		this.CreateAction(WorkAction.Rebuild, new Action_Rebuild(), 0);
		this.CreateAction(WorkAction.Exile, new Action_Exile(), 0);
		this.CreateAction(WorkAction.Pyre, new Action_Pyre(), 0);
		this.CreateAction(WorkAction.CorpseBury, new Action_CorpseBury(), 0);
		this.CreateAction(WorkAction.Execution, new Action_Execution(), 0);
		this.CreateAction(WorkAction.Task, new Action_Task(), 0);
		this.CreateAction(WorkAction.MoveBuilding, new Action_MoveBuilding(), 0);
		this.CreateAction(WorkAction.UnassignFromCurrent_Creature, new Action_UnassignFromCurrent_Creature(), 0);
		this.CreateAction(WorkAction.UntrainProfession_Creature, new Action_UntrainProfession_Creature(), 0);
		this.CreateAction(WorkAction.DemoteClass_Creature, new Action_DemoteClass_Creature(), 0);
		this.CreateAction(WorkAction.Imprison, new Action_Imprison(), 0);
		List<CreatureSpecialStateDefinition> allCSSDefinitions = Game.I.specialStatesHandler.GetAllCSSDefinitions();
		for (int i = 0; i < allCSSDefinitions.Count; i++)
		{
			CreatureSpecialStateDefinition cssDef = allCSSDefinitions[i];
			this.CreateAction(WorkAction.CureCSS, new Action_CureCSS(), cssDef.ID);
		}
		List<BuildingSpecialStateDefinition> allBSSDefinitions = Game.I.specialStatesHandler.GetAllBSSDefinitions();
		for (int j = 0; j < allBSSDefinitions.Count; j++)
		{
			BuildingSpecialStateDefinition bssDef = allBSSDefinitions[j];
			this.CreateAction(WorkAction.CureBSS, new Action_CureBSS(bssDef), bssDef.ID);
		}
	}

	/// <summary>
	/// Lookup by the (action, param) pair; a cure action is found only with the ID of an existing
	/// special state.
	/// </summary>
	public bool HasAction(WorkAction action, int param)
	{
		BuildingsHandler.ActionPair key = new BuildingsHandler.ActionPair(action, param);
		return this.ActionLogicsDict.ContainsKey(key);
	}

	/// <summary>
	/// Also writes the action and param into the logic, and a later call with the same pair
	/// replaces the earlier entry.
	/// </summary>
	private void CreateAction(WorkAction action, ActionLogic logic, int param = 0)
	{
		BuildingsHandler.ActionPair actionPair = new BuildingsHandler.ActionPair(action, param);
		this.ActionLogicsDict[actionPair] = logic;
		logic.Action = action;
		logic.Param = param;
	}

	/// <summary>
	/// Returns the single shared logic for the pair after setting its building, so each call
	/// overwrites the building seen by every holder of that logic. Unknown pairs return null.
	/// </summary>
	public ActionLogic GetActionLogic(WorkAction action, int param, Building building)
	{
		BuildingsHandler.ActionPair key = new BuildingsHandler.ActionPair(action, param);
		ActionLogic actionLogic;
		if (!this.ActionLogicsDict.TryGetValue(key, out actionLogic))
		{
			return null;
		}
		actionLogic.building = building;
		return actionLogic;
	}

	public ActionLogic GetActionLogicWithoutBuilding(WorkAction action, int param)
	{
		BuildingsHandler.ActionPair key = new BuildingsHandler.ActionPair(action, param);
		ActionLogic result;
		this.ActionLogicsDict.TryGetValue(key, out result);
		return result;
	}

	/// <summary>
	/// With known logic the choice is filled by it and keeps the building's paused state; otherwise
	/// only the bare action is assigned with param 0.
	/// </summary>
	public ActionChoice ExtractActionChoice(WorkAction workAction, int param, Building building)
	{
		ActionChoice actionChoice = new ActionChoice();
		ActionLogic actionLogic = this.GetActionLogic(workAction, param, building);
		if (actionLogic != null)
		{
			actionLogic.Assign(actionChoice);
			actionChoice.paused = building.ActionChoice.paused;
		}
		else
		{
			actionChoice.AssignAction(workAction, 0, null, 0);
		}
		return actionChoice;
	}

	/// <summary>
	/// Loads action definitions the first time they are asked for if the start-up coroutine has not
	/// set them.
	/// </summary>
	public List<ActionDefinition> GetAllActionDefinitions()
	{
		List<ActionDefinition> result;
		if ((result = BuildingsHandler.allActionDefinitions) == null)
		{
			result = (BuildingsHandler.allActionDefinitions = DataLoader.LoadAllActionDefinitions(false, false));
		}
		return result;
	}

	/// <summary>
	/// Both arguments are ignored; any state change rebuilds the whole activable list.
	/// </summary>
	public void HandleBuildingChangedState(Building building, BuildingState state)
	{
		this.RebuildActivableBuildings();
	}

	/// <summary>
	/// Activable here means built: every built building in currentBuildings is copied in order.
	/// </summary>
	public void RebuildActivableBuildings()
	{
		this.activableBuildings.Clear();
		for (int i = 0; i < this.currentBuildings.Count; i++)
		{
			Building building = this.currentBuildings[i];
			if (building.IsBuilt)
			{
				this.activableBuildings.Add(building);
			}
		}
	}

	/// <summary>
	/// Returns a reused list, emptied per call, of built buildings that list the resource in any
	/// exchange. A building is added once per matching output, so it can appear more than once.
	/// </summary>
	public List<Building> BuildingsThatCanProduce(ResourceType resourceType)
	{
		if (this.buildingsThatCanProduceCache.isNull)
		{
			this.buildingsThatCanProduceCache.Set(new List<Building>());
		}
		this.buildingsThatCanProduceCache.reference.Clear();
		for (int i = 0; i < this.activableBuildings.Count; i++)
		{
			Building building = this.activableBuildings[i];
			if (building.definition.HasAnyOutputResources())
			{
				List<Resource> outputsFromAllExchanges = building.definition.GetOutputsFromAllExchanges();
				for (int j = 0; j < outputsFromAllExchanges.Count; j++)
				{
					if (outputsFromAllExchanges[j].type.ID == resourceType.ID)
					{
						this.buildingsThatCanProduceCache.reference.Add(building);
					}
				}
			}
		}
		return this.buildingsThatCanProduceCache.reference;
	}

	/// <summary>
	/// Returns a reused list of built buildings requiring input that list the resource; one
	/// building is added once per matching input entry.
	/// </summary>
	public List<Building> BuildingsThatAreConsuming(ResourceType resourceType)
	{
		if (this.buildingsThatAreConsumingCache.isNull)
		{
			this.buildingsThatAreConsumingCache.Set(new List<Building>());
		}
		this.buildingsThatAreConsumingCache.reference.Clear();
		for (int i = 0; i < this.activableBuildings.Count; i++)
		{
			Building building = this.activableBuildings[i];
			if (building.RequiresInputResources(-1))
			{
				foreach (Resource resource in building.inputResources)
				{
					if (resource.type.ID == resourceType.ID)
					{
						this.buildingsThatAreConsumingCache.reference.Add(building);
					}
				}
			}
		}
		return this.buildingsThatAreConsumingCache.reference;
	}

	/// <summary>
	/// Each building reloads its assigned creatures before its outputs are recomputed, since
	/// outputs are updated right after.
	/// </summary>
	public void LoadCorrectlyAssignedCreatures()
	{
		List<Building> allBuildings = this.AllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			Building building = allBuildings[i];
			building.LoadAssignedCreatures();
			building.UpdateOutputResources();
		}
	}

	/// <summary>
	/// Two passes in supply order: all gaining reserves are loaded before any spending reserve.
	/// </summary>
	public void LoadReserves()
	{
		List<List<Building>> sortedBuildings = this.GetSortedBuildings();
		for (int i = 0; i < sortedBuildings.Count; i++)
		{
			List<Building> group = sortedBuildings[i];
			for (int j = 0; j < group.Count; j++)
			{
				group[j].LoadGainingReserves();
			}
		}
		for (int k = 0; k < sortedBuildings.Count; k++)
		{
			List<Building> group = sortedBuildings[k];
			for (int l = 0; l < group.Count; l++)
			{
				group[l].LoadSpendingReserves();
			}
		}
	}

	/// <summary>
	/// Walks up the upgrade chain from bDef and returns false as soon as a placed, non-ruined
	/// building of any step is found, true when the top of the chain is passed. Example: with Hut,
	/// House and Manor and a House placed, asking for Hut returns false.
	/// </summary>
	public bool CanChooseUniqueBuilding(BuildingDefinition bDef)
	{
		HashSet<BuildingDefinition> completeUpgradeChainFrom = this.GetCompleteUpgradeChainFrom(bDef);
		BuildingDefinition currentDef = bDef;
		for (;;)
		{
			if (this.HasPlacedBuildingOfDefinition(currentDef, 1))
			{
				break;
			}
			BuildingDefinition upgradeDef = null;
			foreach (BuildingDefinition candidateDef in completeUpgradeChainFrom)
			{
				if (candidateDef.IsUpgradeOf(currentDef))
				{
					upgradeDef = candidateDef;
					break;
				}
			}
			if (upgradeDef == null)
			{
				return true;
			}
			currentDef = upgradeDef;
		}
		return false;
	}

	/// <summary>
	/// Recurses through every definition that upgrades into bDef and their own predecessors; bDef
	/// itself is not checked.
	/// </summary>
	public bool HasPrevUpgradeBuiltFor(BuildingDefinition bDef)
	{
		List<BuildingDefinition> upgradingFromDefs = bDef.GetUpgradingFromDefs();
		foreach (BuildingDefinition buildingDefinition in upgradingFromDefs)
		{
			if (this.HasPrevUpgradeBuiltFor(buildingDefinition))
			{
				return true;
			}
			if (this.HasPlacedBuildingOfDefinition(buildingDefinition, 1))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Climbs from bDef to the last definition that upgrades it, taking the first match at each
	/// step. RecursiveGetWholeUpgradeChain then collects the whole chain from that top.
	/// </summary>
	public HashSet<BuildingDefinition> GetCompleteUpgradeChainFrom(BuildingDefinition bDef)
	{
		BuildingDefinition currentDef = bDef;
		bool foundUpgrade = true;
		while (foundUpgrade)
		{
			foundUpgrade = false;
			foreach (BuildingDefinition candidateDef in BuildingsHandler.allBuildingDefinitions)
			{
				if (candidateDef.IsUpgradeOf(currentDef))
				{
					currentDef = candidateDef;
					foundUpgrade = true;
					break;
				}
			}
		}
		HashSet<BuildingDefinition> result = new HashSet<BuildingDefinition>();
		currentDef.RecursiveGetWholeUpgradeChain(result);
		return result;
	}

	/// <summary>
	/// Logs every add, remove and built notification when set.
	/// </summary>
	public static bool DEBUG_ADD_REMOVE;

	public Dictionary<BuildingType, Color> TypeColors;

	public GameObject buildingFeedbackPrefab;

	public BuildingDefinition TerrainTaskBDef;

	private List<BuildingDefinition> originalBuildingDefinitions;

	/// <summary>
	/// Static, so every instance and the static loader share one definitions list.
	/// </summary>
	private static List<BuildingDefinition> allBuildingDefinitions;

	/// <summary>
	/// Reused by GetSortedBuildings and returned from it, so its groups change on the next sort.
	/// </summary>
	private List<List<Building>> buildingGroups_cache = new List<List<Building>>();

	private List<Building> consideredBuildings_cache = new List<Building>();

	private List<Building> producingBuildings_cache = new List<Building>();

	private List<ResourceType> resourcesOutput_cache = new List<ResourceType>();

	private List<ResourceType> resourcesInput_cache = new List<ResourceType>();

	private Dictionary<MapTerrain, BuildingFeedback> terrainsToBuildingFeedbacks = new Dictionary<MapTerrain, BuildingFeedback>();

	private Dictionary<MapTerrain, GameElementInfoUI> terrainsToBuildingInfoUI = new Dictionary<MapTerrain, GameElementInfoUI>();

	private List<BuildingDefinition> GetDefinitionsOfType1_Cache = new List<BuildingDefinition>();

	/// <summary>
	/// Raised with the definition of each building reported as built.
	/// </summary>
	public System.Action<BuildingDefinition> onBuildingBuilt;

	/// <summary>
	/// Invoked at the end of every committed status change pass.
	/// </summary>
	public System.Action onBuildingsStatusUpdate;

	public List<Building> currentBuildings;

	private List<Building> activableBuildings = new List<Building>();

	private List<Building> activableAndWorkableBuildingsCache = new List<Building>();

	public bool _aBuildingWasDamaged;

	public bool _aBuildingWasRuined;

	public bool _anExchangeWasSeen;

	public bool _aSpecialStateWasSeen;

	private bool _hideAllGui;

	/// <summary>
	/// Keyed by definition ID and recreated with empty entries in Initialise.
	/// </summary>
	public Dictionary<int, BuildingDefinition.SaveData> additionalBuildingDefData;

	/// <summary>
	/// Enables the build-cost snapshot and restore in LoadDefinitions.
	/// </summary>
	private static bool RESET_FROM_ORIGINALS;

	public static bool VERBOSE_SORTING_BUILDINGS;

	/// <summary>
	/// When set, committed status change passes return without doing anything.
	/// </summary>
	public static bool IGNORE_STATUS_CHANGES = false;

	public static bool SHARED_STATUS_CHANGE = false;

	public static bool UPDATE_STATUS_CHANGE_ONLY_TO_CLOSEBY_BUILDINGS;

	/// <summary>
	/// Raised by a deferred status change call so a later committed call can run it.
	/// </summary>
	public bool HandleBuildingStatusChange_Flagged;

	public static bool DEBUG_FOOD = false;

	public bool justRefreshedFood;

	/// <summary>
	/// Units of each food type reserved by the current plan; zeroed, not removed, after eating.
	/// </summary>
	public Dictionary<ResourceType, int> SpendingFood;

	private List<ResourceType> SpendingFood_CACHE = new List<ResourceType>();

	/// <summary>
	/// The food type each creature was assigned in the last refresh, or the no-food type when none
	/// was found.
	/// </summary>
	private Dictionary<Creature, ResourceType> FoodAssignment = new Dictionary<Creature, ResourceType>();

	public static bool VERBOSE_HOME_ASSIGNMENT = false;

	public static bool IGNORE_HOMELESS = false;

	private List<BuildingDwelling> allDwellingsCached = new List<BuildingDwelling>();

	private List<Creature> homelessCreaturesCache = new List<Creature>();

	/// <summary>
	/// Holds one shared logic per (action, param) pair, filled by BuildActionsDict.
	/// </summary>
	public Dictionary<BuildingsHandler.ActionPair, ActionLogic> ActionLogicsDict = new Dictionary<BuildingsHandler.ActionPair, ActionLogic>();

	private static List<ActionDefinition> allActionDefinitions;

	/// <summary>
	/// Created on first use by BuildingsThatCanProduce and reused afterwards.
	/// </summary>
	private Ref<List<Building>> buildingsThatCanProduceCache;

	private Ref<List<Building>> buildingsThatAreConsumingCache;

	/// <summary>
	/// Dictionary key pairing a work action with its parameter; equality needs both to match.
	/// </summary>
	public struct ActionPair : IEquatable<BuildingsHandler.ActionPair>
	{
		public ActionPair(WorkAction action, int param)
		{
			this.action = action;
			this.param = param;
		}

		public bool Equals(BuildingsHandler.ActionPair other)
		{
			return this.action == other.action && this.param == other.param;
		}

		public override bool Equals(object obj)
		{
			if (obj is BuildingsHandler.ActionPair other)
			{
				return this.Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Mixes the action's underlying value times 397 with the param by XOR: an action of
			// value 3 with param 5 hashes to 1191 ^ 5 = 1186.
			return (int)this.action * 397 ^ this.param;
		}

		public WorkAction action;

		public int param;
	}
}
