/*
 * Sets up the event system once on start, filters the event definitions, and shows each remaining
 * definition as a branch of a UI tree. It then re-parents branches under predecessor events by
 * several linking rules, colouring each link. Context-menu commands recolour the tree by
 * selectability, unlock state, luck, rarity, scale conditions, class, nature or exclusive path.
 * The S and G keys run a simulated day or a whole game of event choices and mark the results on
 * the tree. Start must finish before any command runs, because the commands index branchesDict
 * directly for every entry of allEventDefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class TestEventTree : MonoBehaviour
{
	// private core
	private EventController eventController;
	/// <summary>
	/// Fetched from this same GameObject in Start, so a ScalesHandler component must sit next to
	/// this one.
	/// </summary>
	private ScalesHandler scalesHandler;

	// authoring
	[Header("References")]
	public ElderDefinition elderDefinition;
	/// <summary>
	/// Every cloned branch is first appended here; linking passes in Draw may later move it under
	/// another event's branch.
	/// </summary>
	public ETreeBranch rootTreeBranch;
	/// <summary>
	/// Cloned once per event, then deactivated after all clones exist.
	/// </summary>
	public ETreeBranch treeBranchPrefab;
	public TextMeshProUGUI textPastEventList;

	// forced values
	[Header("Forced Values")]
	public int nDaysPlayed;

	// options
	[Header("Options")]
	public bool chainDirect;
	public bool chainRelative;
	public bool chainLogical;
	public bool chainConstraints;
	public bool chainExclusive;
	private bool chainScales = false; // these don't really fit the pattern and don't work well, disable for now

	[Header("Types")]
	public bool showApocalyptic;
	public bool showInformational;
	public bool showLucky;

	// work data
	Dictionary<EventDefinition, ETreeBranch> branchesDict = new();
	/// <summary>
	/// Holds only events whose logic prefab loaded, so constraint and scale links skip events
	/// without one.
	/// </summary>
	Dictionary<EventDefinition, EventLogic> logicsDict = new();
	List<EventDefinition> allEventDefs;
	List<EventDefinition> appearedEvents = new();
	/// <summary>
	/// Every chosen event in order of choice; shown as text and highlighted blue.
	/// </summary>
	List<EventDefinition> previousSelections = new();
	/// <summary>
	/// Grows with every simulated choice and is never cleared, so exclusions from earlier days stay
	/// marked.
	/// </summary>
	HashSet<EventDefinition> excludedEvents = new();
	/// <summary>
	/// May be null after a step whose event choice came back empty.
	/// </summary>
	private EventDefinition latestSelectedEvent;
	/// <summary>
	/// Distinct, sorted exclusive path tags set by LogExclusivityBranches; HighlightExclusive gives
	/// each one a colour.
	/// </summary>
	List<String> allExclusiveTags = new();
	/// <summary>
	/// Created lazily by SetupUnlockState and reused on later calls.
	/// </summary>
	private PlayerProfileData PlayerProfileData;

	void Start()
	{
		// Difficulty, elder traits and the random source are set up first, because the scales
		// handler and event controller are initialised after them and receive the same random
		// instance.
		DifficultyHandler.I.SetDifficultyChoice(DifficultyChoice.NORMAL);
		PConfig.I.SetElderTraits(elderDefinition.elderTraits);
		var crnd = CRandom.I;
		crnd.Initialize();
		scalesHandler = gameObject.GetComponent<ScalesHandler>();
		scalesHandler.Initialise();
		scalesHandler.InitialiseScaleScenario();

		eventController = FindObjectOfType<EventController>();
		eventController.Initialise(crnd, scalesHandler);
		// Called only after Initialise has given the controller its random source and scales
		// handler.
		eventController.NewGameReinit();

		// Internal events are always dropped; apocalyptic, informational and lucky ones are
		// dropped unless their Show flag is set in the Inspector.
		allEventDefs = eventController.GetAllEventDefinitions_FixedToo().ToList();
		allEventDefs.RemoveWhere(x => x.isInternal);
		if (!showApocalyptic)
		{
			allEventDefs.RemoveWhere(x => x.IsApocalypse());                                             
		}

		if (!showInformational)
		{
			allEventDefs.RemoveWhere(x => x.GetMainClass().isInformational);
		}

		if (!showLucky)
		{
			allEventDefs.RemoveWhere(x => x.IsLucky());
		}

		Debug.Log("\nALL EVENTS: \n" + eventController.PrintStats(allEventDefs));
		// Runs before any highlight command, so allExclusiveTags is ready for HighlightExclusive.
		LogExclusivityBranches();

		Draw();

		// additional graphs
		FindObjectOfType<CircularEventTree>().Draw(allEventDefs);
	}





	/// <summary>
	/// Works in two phases: one branch per event under the root, then linking passes in a fixed
	/// order (direct, relative, logical, constraints, exclusive, scales). Each pass considers only
	/// events from EventsDefToChain whose branch is not flagged assigned. A final step colours
	/// events with an exclusive path red.
	/// </summary>
	public void Draw()
	{
		// instantiate
		foreach (var eventDef in allEventDefs)
		{
			var graph = treeBranchPrefab.Clone();
			graph.uiEvent.SetEvent(eventDef);
			rootTreeBranch.Append(graph, false);
			branchesDict.Add(eventDef, graph);

			// Null when the event has no logic prefab; such events get no entry in logicsDict.
			var logic = EventController.LoadEventLogicPrefab(eventDef);
			if (logic != null)
			{
				logicsDict[eventDef] = logic.GetComponent<EventLogic>();
			}
		}

		// Deactivated only after the loop, so every clone is made from the still-active template.
		treeBranchPrefab.gameObject.SetActive(false);

		// assign
		if (chainDirect)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				if (eventDef.chainType == EventChainType.Direct)
				{
					// chainFrom may be null or a filtered-out event; AssignBranch then leaves the
					// branch under the root.
					AssignBranch(eventDef, eventDef.chainFrom, Color.cyan);
				}
			}
		}

		if (chainRelative)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				// Relative, None and Constraint chains are all linked through chainFrom and share
				// the blue colour.
				if (eventDef.chainType == EventChainType.Relative || eventDef.chainType == EventChainType.None || eventDef.chainType == EventChainType.Constraint)
				{
					AssignBranch(eventDef, eventDef.chainFrom, Color.blue);
				}
			}
		}

		if (chainLogical)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				if (eventDef.chainType == EventChainType.Logical || eventDef.chainType == EventChainType.Organization)
				{
					AssignBranch(eventDef, eventDef.chainFrom, new Color(0.6f, 0.0f, 0.6f));
				}
			}
		}

		if (chainConstraints)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				if (logicsDict.ContainsKey(eventDef))
				{
					var logic = logicsDict[eventDef];
					var constraints = logic.GetComponents<EventConstraint>();
					if (constraints.Any(ec => ec is HasPipsEventConstraint && (ec as HasPipsEventConstraint).pipFilters.vipDefinition != null))
					{
						// Uses the first pip constraint that names a VIP. The parent is the first
						// other event whose NewPipoEventSelector targets the same VIP; break keeps
						// it to one parent.
						var vipDef = (constraints.FirstOrDefault(ec => ec is HasPipsEventConstraint && (ec as HasPipsEventConstraint).pipFilters.vipDefinition != null) as HasPipsEventConstraint).pipFilters.vipDefinition;
						foreach (var otherEventDef in OtherEventDefs(eventDef))
						{
							if (logicsDict.ContainsKey(otherEventDef))
							{
								var otherLogic = logicsDict[otherEventDef];
								var otherSelectionLogic = otherLogic.GetComponent<NewPipoEventSelector>();
								if (otherSelectionLogic != null && otherSelectionLogic.pipSelectionFilters.vipDefinition == vipDef)
								{

									AssignBranch(eventDef, otherEventDef, Color.yellow);
									break;
								}
							}
						}
					}

					if (constraints.Any(ec => ec is HasPipsEventConstraint && (ec as HasPipsEventConstraint).pipFilters.withCSS != null))
					{
						// The special state is matched against another event's
						// SpecialStatePipoEffect.cssDef, and the first event that matches becomes
						// the parent, drawn in orange.
						var cssDef = (constraints.FirstOrDefault(ec => ec is HasPipsEventConstraint) as HasPipsEventConstraint).pipFilters.withCSS;
						foreach (var otherEventDef in OtherEventDefs(eventDef))
						{
							if (logicsDict.ContainsKey(otherEventDef))
							{
								var otherLogic = logicsDict[otherEventDef];
								var otherEffectLogic = otherLogic.GetComponent<SpecialStatePipoEffect>();
								if (otherEffectLogic != null && otherEffectLogic.cssDef == cssDef)
								{
									AssignBranch(eventDef, otherEventDef, new Color(1.0f, 0.6f, 0.0f));
									break;
								}
							}
						}
					}

					if (constraints.Any(ec => ec is HasBuildingEventConstraint && (ec as HasBuildingEventConstraint).buildingFilters.onlyWithBSS != null))
					{
						// Same pattern for buildings: the first other event whose
						// SpecialStateBuildingEffect applies this BSS becomes the parent, also in
						// orange.
						var bssDef = (constraints.FirstOrDefault(ec => ec is HasBuildingEventConstraint) as HasBuildingEventConstraint).buildingFilters.onlyWithBSS;
						foreach (var otherEventDef in OtherEventDefs(eventDef))
						{
							if (logicsDict.ContainsKey(otherEventDef))
							{
								var otherLogic = logicsDict[otherEventDef];
								var bssEffectLogic = otherLogic.GetComponent<SpecialStateBuildingEffect>();
								if (bssEffectLogic != null && bssEffectLogic.bssDef == bssDef)
								{
									AssignBranch(eventDef, otherEventDef, new Color(1.0f, 0.6f, 0.0f));
									break;
								}
							}
						}
					}
				}
			}
		}

		if (chainExclusive)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				if (eventDef.HasExclusivePath)
				{
					foreach (var otherEventDef in OtherEventDefs(eventDef))
					{
						// An exclusive event hangs under the first other event whose path root
						// equals this event's path branch.
						if (otherEventDef.PathRoot == eventDef.PathBranch)
						{
							AssignBranch(eventDef, otherEventDef, Color.green);
							break;
						}
					}
				}
			}
		}

		if (chainScales)
		{
			foreach (var eventDef in EventsDefToChain)
			{
				// Events with non-zero scale conditions look for a parent that raises their main
				// class's scale. The rest look for a same-class risk event with zero scale
				// conditions.
				if (eventDef.HasSomeScaleConditions() && !eventDef.ScaleConditionsAreZero())
				{
					foreach (var otherEventDef in OtherEventDefs(eventDef))
					{
						if (logicsDict.ContainsKey(otherEventDef))
						{
							// find predecessor based on effect
							var otherLogic = logicsDict[otherEventDef];
							var otherScaleLogic = otherLogic.GetComponent<IRiseScaleEffect>();
							if (
								otherEventDef.HasSomeScaleConditions() &&
								otherScaleLogic != null &&
								otherScaleLogic.ScaleDef == eventDef.GetMainClass().scale &&
								(!otherEventDef.HasSomeScaleConditions() || otherEventDef.scaleConditions[0].ActualMinValue <= eventDef.scaleConditions[0].ActualMinValue)
							)
							{
								// Reached when the other event raises this event's main scale and
								// its first condition's actual minimum is not above this one's.
								// For example, 2 against 4 links, and 5 against 4 does not.
								AssignBranch(eventDef, otherEventDef, Color.red);
								break;
							}
						}
					}
				}
				else
				{
					// else, find predecessor based on class
					foreach (var otherEventDef in OtherEventDefs(eventDef))
					{
						if (otherEventDef.GetMainClass() == eventDef.GetMainClass() && otherEventDef.IsRisk() && otherEventDef.ScaleConditionsAreZero())
						{
							AssignBranch(eventDef, otherEventDef, Color.magenta);
							break;
						}
					}
				}
			}
		}


		// highlight
		foreach (var eventDef in allEventDefs)
		{
			if (eventDef.HasExclusivePath)
			{
				// Overrides any link colour, so exclusive-path events always read red after Draw.
				branchesDict[eventDef].uiEvent.tm.color = Color.red;
			}
		}

		// Forces layout and text to refresh now instead of at the end of the frame; every
		// recolouring method ends the same way.
		Canvas.ForceUpdateCanvases();
	}


	/// <summary>
	/// Lazily yields every event in allEventDefs except the given one, in list order, so "first
	/// match" in Draw means earliest in that order.
	/// </summary>
	private IEnumerable<EventDefinition> OtherEventDefs(EventDefinition eDef)
	{
		foreach (var otherEventDef in allEventDefs)
		{
			if (otherEventDef != eDef)
			{
				yield return otherEventDef;
			}
		}
	}

	/// <summary>
	/// Re-evaluated on each enumeration and per item. Branches flagged assigned during a pass are
	/// already skipped later in the same loop.
	/// </summary>
	public IEnumerable<EventDefinition> EventsDefToChain
	{
		get
		{
			foreach (var eventDef in allEventDefs)
			{
				if (!branchesDict[eventDef].assigned)
				{
					yield return eventDef;
				}
			}
		}
	}


	/// <summary>
	/// Moves the child's branch under the parent's branch and tints the child's text. Skips the
	/// move when the parent is null, when the parent was filtered out of the tree, or when the
	/// parent already sits directly under this child. For example, with A under B, a later request
	/// to put B under A does nothing.
	/// </summary>
	private void AssignBranch(EventDefinition childDef, EventDefinition parentDef, Color c)
	{
		if(parentDef == null) 
			return;
		
		if(!branchesDict.ContainsKey(parentDef)) 
			return;
		
		if(branchesDict[parentDef].currentParent == branchesDict[childDef])
			return;
		
		branchesDict[parentDef].Append(branchesDict[childDef], true);
		branchesDict[childDef].uiEvent.tm.color = c;
	}

	[ContextMenu("Highlight Selectable")]
	public void HighlightSelectable()
	{
		// The verbose flag is turned on before the checks and is left on afterwards.
		DConfig.I.eventChoiceVerbose = true;

		// set all to grey
		foreach (var eventDef in allEventDefs)
		{
			branchesDict[eventDef].uiEvent.tm.color = Color.grey;
		}

		// color to selectable
		int nEvents = 0;
		foreach (var eventDef in allEventDefs)
		{
			if (!eventDef.isFake)
			{
				Debug.Log("Checking event " + eventDef.name);
				branchesDict[eventDef].uiEvent.tm.color = eventController.CanChooseNext(eventDef) ? Color.green : Color.red;
				// statusDict is indexed directly, so every non-fake event must have an entry once
				// CanChooseNext returns.
				branchesDict[eventDef].uiEvent.tm.text = eventController.statusDict[eventDef];
				nEvents++;
			}
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Unlocked")]
	public void HighlightUnlocked()
	{
		// Loads the test profile first, since IsUnlocked is read right after.
		SetupUnlockState();
		foreach (var eventDef in allEventDefs)
		{
			if (eventDef.isFake)
			{
				branchesDict[eventDef].uiEvent.tm.color = Color.grey;
			}
			else
			{
				branchesDict[eventDef].uiEvent.tm.color = eventDef.IsUnlocked() ? Color.green : Color.red;
				if (eventDef.IsUnlockedFromTheStart())
				{
					// Applied after the unlock colour, so events unlocked from the start show as a
					// dimmer green.
					branchesDict[eventDef].uiEvent.tm.color = Color.green * 0.7f;
				}
			}
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Lucky")]
	public void HighlightLucky()
	{
		foreach (var eventDef in allEventDefs)
		{
			branchesDict[eventDef].uiEvent.tm.color = eventDef.IsLucky() ? Color.green : Color.red;
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Rarity")]
	public void HighlightRarity()
	{
		foreach (var eventDef in allEventDefs)
		{
			// Rarity is mapped onto 0..6; rarity 3 gives t = 0.5, halfway to red. Color.Lerp
			// clamps t, so anything above 6 is full red.
			branchesDict[eventDef].uiEvent.tm.color = Color.Lerp(Color.white, Color.red, eventDef.rarity / 6.0f);
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Scale Conditions")]
	public void HighlightScaleConditions()
	{
		foreach (var eventDef in allEventDefs)
		{
			if (!eventDef.HasSomeScaleConditions())
			{
				branchesDict[eventDef].uiEvent.tm.color = Color.white;
				continue;
			}

			// Only the first condition counts: a minValue of -7 or 7 gives full red, and 3.5 gives
			// halfway.
			branchesDict[eventDef].uiEvent.tm.color = Color.Lerp(Color.white, Color.red, Mathf.Abs((float)eventDef.scaleConditions[0].minValue) / 7.0f);
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Event Class")]
	public void HighlightEventClass()
	{
		foreach (var eventDef in allEventDefs)
		{
			branchesDict[eventDef].uiEvent.tm.color = Color.white;
			// Classes are matched by exact name; any class not listed stays white.
			if (eventDef.GetMainClass().name == "Heat") branchesDict[eventDef].uiEvent.tm.color = Color.red;
			if (eventDef.GetMainClass().name == "Cold") branchesDict[eventDef].uiEvent.tm.color = Color.grey;
			if (eventDef.GetMainClass().name == "Health") branchesDict[eventDef].uiEvent.tm.color = Color.green;
			if (eventDef.GetMainClass().name == "Serenity") branchesDict[eventDef].uiEvent.tm.color = Color.blue;
			if (eventDef.GetMainClass().name == "Nature") branchesDict[eventDef].uiEvent.tm.color = new Color(0.7f, 0.5f, 0.3f);
		}
	
		Canvas.ForceUpdateCanvases();
	}


	[ContextMenu("Highlight Event Nature")]
	public void HighlightEventNature()
	{
		foreach (var eventDef in allEventDefs)
		{
			switch (eventDef.Nature)
			{
				case EventNature.ScaleFlow:
					branchesDict[eventDef].uiEvent.tm.color = new Color(0.5f, 0.0f, 0.5f);
					break;
				case EventNature.Season:
					branchesDict[eventDef].uiEvent.tm.color = Color.red;
					break;
				case EventNature.Risk:
					branchesDict[eventDef].uiEvent.tm.color = Color.green;
					break;
				case EventNature.Apocalyptic:
					branchesDict[eventDef].uiEvent.tm.color = Color.blue;
					break;
				case EventNature.Lucky:
					branchesDict[eventDef].uiEvent.tm.color = Color.cyan;
					break;
				case EventNature.Minor:
					branchesDict[eventDef].uiEvent.tm.color = Color.cyan * .5f;
					break;
				default:
					// An unhandled nature throws and stops the recolouring partway through the
					// list.
					throw new ArgumentOutOfRangeException();
			}
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Highlight Exclusive")]
	public void HighlightExclusive()
	{
		Dictionary<String, Color> colorDict = new Dictionary<string, Color>();
		foreach (var exClusiveTag in allExclusiveTags)
		{
			// Hues are random on every call, so tag colours change each time the command runs.
			colorDict.Add(exClusiveTag, Color.HSVToRGB(UnityEngine.Random.value, 1, 1));
		}

		foreach (var eventDef in allEventDefs)
		{
			// An event gets a colour only when its tag is one of the collected exclusive tags; all
			// others are grey.
			var tag = eventDef.PathRootAndBranch;
			if (!colorDict.ContainsKey(tag))
			{
				branchesDict[eventDef].uiEvent.tm.color = Color.grey;
			}
			else
			{
				branchesDict[eventDef].uiEvent.tm.color = colorDict[tag];
			}
		}

		Canvas.ForceUpdateCanvases();
	}

	[ContextMenu("Simulate 1 Step")]
	public void Simulate1Step()
	{
		SimulateStep();
	}
	
	[ContextMenu("Simulate 1 Year")]
	public void Simulate1Year()
	{
	}
	
	[ContextMenu("Simulate 1 Game")]
	public void Simulate1Game()
	{
		// Runs one step per target day with forcePredicted false, so days without a predicted
		// class produce no event. ComputeStatistics then runs over the whole run.
		for (int i = 0; i < GConfig.I.TargetEndGameDays_BeforeApocalypse; ++i)
		{
			SimulateStep(false);
		}

		eventController.ComputeStatistics();
	}
	
	[ContextMenu("Force Unlock State")]
	public void ForceUnlockState()
	{
		ForceUnlockState(nDaysPlayed);
	}

	// ---- AUX


	// update
	public void Update()
	{
		// debug
		if (Input.GetKeyDown(KeyCode.S)) Simulate1Step();
		// Polled every frame; each key press runs its command once.
		if (Input.GetKeyDown(KeyCode.Y)) Simulate1Year();
		if (Input.GetKeyDown(KeyCode.G)) Simulate1Game();
	}

	private void SimulateStep(bool forcePredicted = true)
	{
		// effectively advance game day
		Game.CurrentDay += 1;

		// random equal choice between risk events
		ChooseNewEvent(forcePredicted);

		// highlight colors
		HighlightResults();
	}

	/// <summary>
	/// Picks a class, a nature and then a definition through the event controller. It records the
	/// choice and its exclusions, then applies the scale effects from its logic prefab.
	/// </summary>
	private void ChooseNewEvent(bool forcePredicted = false, bool applyScales = true)
	{
		// choose class
		EventClass chosenEventClass = null;
		bool success = false;
		bool isRefusedObvious;
		// With forcePredicted false, the first failure returns before latestSelectedEvent is
		// touched, so the previous yellow mark stays. With true, a failure falls back to a random
		// non-informational class and sets success, so the loop ends after one pass.
		while (!success)
		{
			eventController.ChooseRndPredictionEventClass(out success, out chosenEventClass, out isRefusedObvious);
			if (!forcePredicted && !success)
			{
				return; // stat for obvious, or chain predictions
			}
			if (forcePredicted && !success)
			{
				Debug.LogWarning("No class predicted, fallback to a random one");
				
				// fallback to random
				chosenEventClass = eventController.GetAllEventClasses().Where(x => !x.isInformational).ChooseOne(false);
				Debug.Log("random " + chosenEventClass.name);
				success = true;
			}
		}

		// choose def
		foreach (var curEventDef in eventController.GetAllEventDefinitions())
		{
			// Every definition's weight is reset to zero before the new choice.
			curEventDef.weight = 0;
		}

		var chosenEventNature = eventController.ChooseRndPredictionEventNature(chosenEventClass);
		// Only the first result is used, and it may be null.
		var chosenEventDef = eventController.ChooseNewEvents(chosenEventClass, chosenEventNature)[0];

		// Set before the null check, so an empty choice clears the yellow highlight.
		latestSelectedEvent = chosenEventDef;
		if (chosenEventDef == null)
		{
			// pardon acceptable, no predictions or chains
			return;
		}

		previousSelections.Add(chosenEventDef);

		var excludedAfter = eventController.GetExcludedEventsAfter(chosenEventDef);
		foreach (var eventDef in excludedAfter)
		{
			excludedEvents.Add(eventDef);
		}

		appearedEvents.Add(chosenEventDef);

		// apply
		if (applyScales)
		{
			EventLogic logic = EventController.LoadEventLogicPrefab(chosenEventDef);
			// Unity's bool conversion is false for a null or destroyed object, so events without
			// logic change no scales.
			if ((bool)logic)
			{
				// instantiate new scales
				FlowType flow_type = chosenEventDef.Duration == EventDuration.Temporary ? FlowType.Temp : FlowType.Flow;
				foreach (var scale in logic.GetComponentsInChildren<RaiseScaleVoidEventEffect>())
				{
					scalesHandler.Increase(scale.ScaleDef, scale.ScaleValue, flow_type);
				}
				foreach (var scale in logic.GetComponentsInChildren<RaiseScaleGameElementEventEffect>())
				{
					scalesHandler.Increase(scale.ScaleDef, scale.ScaleValue, flow_type);
				}
			}
		}
	}

	private void SetupUnlockState()
	{
		// Built only once; later calls reuse the loaded profile.
		if (this.PlayerProfileData == null)
		{
			var saveSystem = new JSONSaveSystem();
			saveSystem.Initialise(
				"profile_test", 0, 
				true, true);
			
			// retrieve from save
			PlayerProfileData = new PlayerProfileData();
			PlayerProfileData.Initialise(saveSystem);
			PlayerProfileData.RetrievePlayerData(false);
		}
	}

	private void ForceUnlockState(int nDays)
	{
		SetupUnlockState();

		// unlock
		foreach (var eventDef in allEventDefs)
		{
			bool describesLock = false;
			// Only the first statistic target is checked. With nDays 5, a N_DAYS_PASSED target of
			// 10 locks the event, and a target of 5 unlocks it, as does any other target type.
			var targets = eventDef.unlockTrigger.statisticTargets;
			if (targets != null && targets.Count > 0)
			{
				var target = targets.First();
				if (target.type == StatisticType.N_DAYS_PASSED && nDays < target.targetValue)
				{
					describesLock = true;
				}
			}

			if (describesLock)
			{
				PlayerProfileData.SetSeenStateLocked(eventDef);
			}
			else
			{
				PlayerProfileData.AdvanceSeenStateTo(eventDef, GEDSeenState.Unlocked);
			}
		}

		// Recolours the tree so the forced state shows at once.
		HighlightUnlocked();
	}

	private void HighlightResults()
	{
		// Colours go on in a fixed order: black base, blue for past choices, red for exclusions,
		// cyan for the controller's last candidate list, yellow for the latest choice. Each later
		// layer is applied after the earlier ones.
		foreach (var eventDef in allEventDefs)
		{
			branchesDict[eventDef].Highlight(Color.black);
		}

		foreach (var eventDef in previousSelections)
		{
			// Guarded because simulated choices can include events filtered out of the tree.
			if (branchesDict.ContainsKey(eventDef))
			{
				branchesDict[eventDef].Highlight(Color.blue);
			}
		}

		foreach (var eventDef in excludedEvents)
		{
			if (branchesDict.ContainsKey(eventDef))
			{
				branchesDict[eventDef].Highlight(Color.red);
			}
		}

		foreach (var eventDef in eventController.lastPapableEvents)
		{
			if (branchesDict.ContainsKey(eventDef))
			{
				branchesDict[eventDef].Highlight(Color.cyan);
			}
		}

		if (latestSelectedEvent != null && branchesDict.ContainsKey(latestSelectedEvent))
		{
			branchesDict[latestSelectedEvent].Highlight(Color.yellow);
		}

		textPastEventList.text = ListUtilities.ToJoinedString(previousSelections);
	}

	/// <summary>
	/// Collects the distinct path root-and-branch tags of exclusive events and sorts them. It
	/// stores them for HighlightExclusive and logs one per line.
	/// </summary>
	private void LogExclusivityBranches()
	{
		HashSet<string> valuesSet = new HashSet<string>(); 
		foreach (var eDef in allEventDefs)
		{
			if (eDef.HasExclusivePath)
			{
				valuesSet.Add(eDef.PathRootAndBranch);
			}
		}

		var valuesList = valuesSet.ToList();
		valuesList.Sort();
		allExclusiveTags = valuesList;
		string toLog = "";
		foreach (var eDef in valuesList)
		{
			toLog += eDef + "\n";
		}
		Debug.Log(toLog);
	}
}
