/*
 * Plays the game automatically for testing. One coroutine loop is started from Start, or toggled
 * with Shift+F7 when debug keys are on, and it answers whatever is on screen by invoking Button
 * onClick handlers or calling game handlers directly. Control goes to the intro, tutorial or play
 * flow according to Phase and the visible UI. The play flow dismisses popups, researches, keeps
 * food and other wanted resources produced, builds, assigns Pips and passes the day. Wanted
 * amounts live in aiResList; they are seeded once, raised each turn from scale threats and current
 * research, and rewritten by TryToBuildFor.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG;
using DG.Util;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class AIController : MonoBehaviour {
	/// <summary>
	/// Static handle assigned in Start; the last instance whose Start runs is the one referenced.
	/// </summary>
	public static AIController I;
	/// <summary>
	/// PlayFlowCO clears TConfig.I.AIEnabled right after passing a day, so AICO keeps running but
	/// idles until the AI is re-enabled.
	/// </summary>
	public bool StepOnlyOneTurn;

	public bool JustPass;
	/// <summary>
	/// Makes the intro delete the first save slot and answer yes to the profile deletion prompt, so
	/// play starts from a new game.
	/// </summary>
	public bool RestartFromNewGame;
	public bool AIPlaysTutorial = false;
	/// <summary>
	/// While set, AICO idles on any frame where a prediction arrives next turn, or arrives this
	/// turn and is not yet passed.
	/// </summary>
	public bool WaitTheDayBeforeAnEvent = false;
	[Header("Cheat")]
	public bool NoFoodRequired = false;
	[Header("UI")]
	public bool VerboseClicks;
	/// <summary>
	/// Compared with == against Game.CurrentDay in AICO, so the run ends only on a frame where that
	/// exact day is current.
	/// </summary>
	public int EndDay = 10;
	/// <summary>
	/// On this day, once per run, the play flow exits to the title screen through the pause menu;
	/// the intro flow then re-enters through the save slot, exercising load.
	/// </summary>
	public int SaveAndReloadDay = 6;

	[Header("Work")]
	public bool FreeAllPipsEachTurn;
	[Header("Timings")]
	public float AITimeScale = 1f;
	/// <summary>
	/// Seconds waited after each worker assignment or building action.
	/// </summary>
	public float AssignmentWait = 0.5f;
	[Header("Growth")]
	public int DesiredPipsNumber = 10;

	[Header("Research")]
	public bool CanResearch = true;
	/// <summary>
	/// When set, research picks any reachable container in the next tab instead of one producing a
	/// wanted resource.
	/// </summary>
	public bool ResaerchRandomly;
	/// <summary>
	/// Bounds for the per-turn random build limit NPipsLeft / 2; e.g. 7 Pips left gives 3, 0 left
	/// gives 0 which is clamped up to 1.
	/// </summary>
	public int MinBuildingsToBuildPerTurn = 1;
	public int MaxBuildingsToBuildPerTurn = 3;

	[Header("Miscellaneous")]
	public bool DoRandomSecondaryActions = false;
	public bool DoBuildRandomBuildings = false;

	/// <summary>
	/// Guards the save-and-reload trip so it happens once per run.
	/// </summary>
	private bool HasSavedAndReloaded;

	/// <summary>
	/// Set to Play by IntroFlowCO once the camera reaches the level, and back to Intro by AICO when
	/// the game returns to its intro phase.
	/// </summary>
	AIPhase Phase;
	/// <summary>
	/// Handle of the running AICO so a restart or toggle can stop the previous loop before starting
	/// another.
	/// </summary>
	Coroutine aiCO;
	/// <summary>
	/// One entry per wanted resource type or trait, with its target amount; looked up by name, type
	/// or trait.
	/// </summary>
	List<AIRes> aiResList = new List<AIRes>();
	/// <summary>
	/// Makes DefineDesiredResources run only on the first RestartAI, so toggling the AI off and on
	/// keeps the wanted amounts.
	/// </summary>
	bool startedAlready;
	/// <summary>
	/// Index of the next research tab to click among the currently active tabs; wraps to 0 and
	/// persists across turns.
	/// </summary>
	int researchSectionSequence;
	
	void Start() {
		I = this;
		if (TConfig.I.AIEnabled) RestartAI();
	}

	void Update() {
		// Shift+F7 flips AIEnabled; enabling restarts the loop, disabling stops it outright rather
		// than letting it idle.
		if (TConfig.I.DebugKeysEnabled && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F7)) {
			TConfig.I.AIEnabled = !TConfig.I.AIEnabled;
			if (TConfig.I.AIEnabled) RestartAI();
			else {
				if (aiCO != null) StopCoroutine(aiCO);
				aiCO = null;
			}
		}
	}

	void RestartAI() {
		if (!startedAlready) {
			DefineDesiredResources();
			startedAlready = true;
		}
		
		// Stopping first prevents two AICO loops from driving the UI at once.
		if (aiCO != null) StopCoroutine(aiCO);
		aiCO = StartCoroutine(AICO());
	}

	/// <summary>
	/// Every iteration yields at least one frame, so the loop never blocks the game; it ends only
	/// through the EndDay break.
	/// </summary>
	IEnumerator AICO() {
		if (TConfig.I.AIEnabled) Debug.Log("[AI] AI is starting...");
		while (true) {
			// Matches a prediction arriving next turn, or one due this turn that has not yet been
			// passed.
			if (WaitTheDayBeforeAnEvent && Game.I.eventController.nextPredictionsList.FirstOrDefault(x => (!x.IsPassed() && x.turnsBeforeArrival == 0) || x.turnsBeforeArrival == 1) != null) {
				yield return null;
				continue;
			}
			// The coroutine stays alive while disabled; this is the state StepOnlyOneTurn leaves
			// it in.
			if (!TConfig.I.AIEnabled) yield return null;
			else {
				Game.I.SetDebugTimeScale(AITimeScale);
				// The tutorial overlay is handled before confirmation dialogs and the phase flows.
				if (Game.I.tutorialController.IsCurrentlyShowing()) yield return TutorialFlowCO();
				else if (Game.I.confirmationMessage.isActiveAndEnabled) {
					// Dialogs are recognised by substrings of their question text; any other
					// dialog is answered yes.
					if (Game.I.confirmationMessage.questionTextUI.Text.Contains("play the tutorial")) {
						if (AIPlaysTutorial) Click(Game.I.confirmationMessage.yesButton);
						else Click(Game.I.confirmationMessage.noButton);
					} else if (Game.I.confirmationMessage.questionTextUI.Text.Contains("delete this profile")) {
						if (AIPlaysTutorial || RestartFromNewGame) Click(Game.I.confirmationMessage.yesButton);
						else Click(Game.I.confirmationMessage.noButton);
					}
					else Click(Game.I.confirmationMessage.yesButton);
				} else if (Phase == AIPhase.Intro) yield return IntroFlowCO();
				else if (Phase == AIPhase.Play) {
					// When the tutorial is being played, the EndDay stop is skipped.
					if (!AIPlaysTutorial && Game.CurrentDay == EndDay) {
						Debug.Log("[AI] Completed automatic testing.");
						// Sends a report titled with the current local time, then leaves the loop
						// for good.
						Singleton<UsageExample>.Instance.SendReport("Automatic Test " + System.DateTime.Now.ToString(), "", "AI");
						break;
					}
					yield return PlayFlowCO();
					// Catches the return to the title screen after the save-and-reload trip so the
					// intro flow takes over.
					if (Game.I.gamePhase == Game.GamePhase.INTRO) Phase = AIPhase.Intro;
				}

				yield return null;
			}
		}
	}

	IEnumerator UIFlowCO() {
		if (CRandom.I.RollCosmetic(0.5f)) {
			switch (CRandom.I.IntCosmetic(4)) {
				case 0:
					Debug.Log("[AI] UI Test: Hints");
					Click("Buttons/HintsButton");
					yield return new WaitForSeconds(2);
					break;
				case 1:
					Debug.Log("[AI] UI Test: Agepedia");
					Click("Buttons/AgepediaButton");
					yield return new WaitForSeconds(2);
					break;
				case 2:
					Debug.Log("[AI] UI Test: Settings/Pause");
					Click("Buttons/PauseButton");
					yield return new WaitForSeconds(2);
					break;
				case 3:
					Debug.Log("[AI] UI Test: Bugs");
					Click("Buttons/SendBugButton");
					yield return new WaitForSeconds(2);
					break;
			}
		}
	}

	/// <summary>
	/// Performs one step for the current intro camera phase, then waits a second; AICO calls it
	/// repeatedly until the LEVEL phase switches Phase to Play.
	/// </summary>
	IEnumerator IntroFlowCO() {
		if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.LOGO))
			Game.I.cameraIntroController.SkipToTitleScreen();
		else if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.TITLE))
			Click(GameObject.Find("PlayLoadUnavailableButtons/PlayButton"));
		else if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.SaveSlots)) {
			// After the deletion, GameObject.Find no longer finds the delete button on a later
			// call, so the slot button is clicked instead.
			if ((AIPlaysTutorial || RestartFromNewGame) && GameObject.Find("SaveSlot (1)/DeleteButton"))
				Click(GameObject.Find("SaveSlot (1)/DeleteButton"));
			else
				Click(GameObject.Find("SaveSlot (1)/SlotButton"));
		} else if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.CurrentGameSlot))
			Click(GameObject.Find("CurrentSlotScreen/FocusGroup/PlayButton"));
		else if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.NEWGAME)) {
			// The tutorial option is selected before Play is clicked in the same step.
			if (AIPlaysTutorial) Click(GameObject.Find("NewGameScreen/FocusGroup/DifficultyAreaUI/TutorialButton"));
			Click(GameObject.Find("NewGameScreen/FocusGroup/PlayButton"));
		} else if (Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.LEVEL))
			Phase = AIPhase.Play;
		yield return new WaitForSeconds(1);
	}

	/// <summary>
	/// Read live from the actions handler, so it shrinks as Pips are assigned during a turn.
	/// </summary>
	int NPipsLeft {
		get {
			return Game.I.actionsHandler.AvailableActions;
		}
	}
	int NAlivePips {
		get {
			return Game.I.pipsHandler.GetAllAlivePips_NoAlloc().Count;
		}
	}
	/// <summary>
	/// Each call handles only the first blocking UI element it finds, in priority order, and
	/// returns; a turn is played only when none of them is showing.
	/// </summary>
	IEnumerator PlayFlowCO() {
		int seq = 0;
		if (Game.I.tutorialController.IsCurrentlyShowing()) {
			var Button = Game.I.tutorialController.message.transform.Find("BackPanel/NextButton");
			if (Button != null && Button.gameObject.activeSelf) {
				Click(Button);
			}
		}
		else if (Game.I.instructionsHandler._currentlyShowing || Game.I.instructionsHandler.tutorialFramePanel.IsShown()) {
			Click(Game.I.instructionsHandler.NextButton);
		}
		else if (Game.I.unlockMessage.IsShown()) {
			Game.I.unlockMessage.CloseMessage();
		} 
		else if (Game.I.EventsTreeMenu.closeButton.isActiveAndEnabled) {
			Click(Game.I.EventsTreeMenu.closeButton);
		}
		else if (Game.I.choiceMessage.IsShown() && Game.I.choiceMessage.uiChoices.Items().Where(x => x.gameObject.activeSelf).Count() > 0) {
			var availableChoices = Game.I.choiceMessage.uiChoices.Items().Where(x => x.gameObject.activeSelf);
			Click((availableChoices.ChooseOne() as UIEventChoice).actionButton);
		}
		else if (Game.I.eventGui.actionButton.isActiveAndEnabled) {
			Click(Game.I.eventGui.actionButton);
		}
		else {
			var pbh = Game.I.PredictionBattleHandler;
			
			// The roll button is clicked only during pass-turn time.
			if (pbh.rollButton != null && pbh.rollButton.isActiveAndEnabled && Game.I.IsAnyPassTurnTime()) {
				// Face a Roll
				Click(pbh.rollButton);
			}
			else if (Game.I.gamePhase == Game.GamePhase.PLAY_TIME) {
				// AlPHA TEST: Save and Reload
				if (!HasSavedAndReloaded && Game.CurrentDay == SaveAndReloadDay) {
					// The flag is set before the clicks so the trip cannot repeat on later calls
					// that same day.
					HasSavedAndReloaded = true;
					Click("Buttons/PauseButton");
					yield return new WaitForSeconds(1);
					Click("ButtonsVertical/ButtonTitleScreen");
					yield return new WaitForSeconds(1);
				}
			
				// #3 Play
				if (JustPass) {
					Debug.Log("[AI] JustPass: Passing the turn.");
					Game.I.ActionGoToNextDay();
				} else if (Game.I.BuildingPlacementHandler.IsCurrentlyBuilding()) {
					// If a placement is already in progress, it is completed with the selected
					// definition instead of playing a normal turn.
					yield return AutoBuild(Game.I.BuildingPlacementHandler.SelectedDefinition);
				} else {
					if (FreeAllPipsEachTurn) {
						foreach (var building in Game.I.buildingsHandler.currentBuildings.Where(x => x.HasWorkers())) {
							if (!building.IsWip) building.ActOn(); // Remove all workers
						}
					}
		
					// Update the desired resources with the current needs
					UpdateDesiredResources();
		
					// 0 Research
					if (CanResearch && !Game.I.researchHandler.HasDiscoveredAllBuildings() && Game.I.researchHandler.IsAvailable() &&
					    !Game.I.researchHandler.IsCurrentlyResearchingSomething()) {
						// When the tree is closed, this call only opens it and ends through the
						// yield break below without passing the day; the next call picks a
						// container.
						if (!Game.I.researchTree.isActiveAndEnabled) {
							Click(Game.I.researchBarGUI.openButton);
							yield return new WaitForSeconds(1);
						} else {
							ResearchTreeInstance_Tree selectedContainer;
							int tabsTried = 0;
							// Each pass clicks the next active tab and waits for it to show before
							// looking at containers.
							while (true) {
								if (ResaerchRandomly) {
									var availableSectionButtons = Game.I.researchTree.sectionsTabGroup.buttons.LWhere(x => x.isActiveAndEnabled);
									var sectionToClick = availableSectionButtons[researchSectionSequence];
									Click(sectionToClick);
									researchSectionSequence++;
									if (researchSectionSequence >= availableSectionButtons.Count) researchSectionSequence = 0;
									yield return new WaitForSeconds(1);
				
									// Pick up a random container in that tree
									selectedContainer = Game.I.researchTree.RTInstances.Where(x => x.IsReachable()).ChooseOne();
									if (selectedContainer != null) {
										Click(selectedContainer);
										yield return new WaitForSeconds(2);
										Game.I.researchTree.CloseMessage();
										yield return new WaitForSeconds(2);
										yield break;
									}
								} else {
									var availableSectionButtons = Game.I.researchTree.sectionsTabGroup.buttons.LWhere(x => x.isActiveAndEnabled);
									var sectionToClick = availableSectionButtons[researchSectionSequence];
									Click(sectionToClick);
									researchSectionSequence++;
									if (researchSectionSequence >= availableSectionButtons.Count) researchSectionSequence = 0;
									yield return new WaitForSeconds(1);

									// Entries flagged by TryToBuildFor as having no buildable
									// producer; all entries are used when none are flagged.
									var resWanted = aiResList.LWhere(x => x.WantedForResearch);
									if (resWanted.Count == 0) resWanted = aiResList.ToList(); // If nothing is wanted, use them all
									Debug.Log("[AI] We would like to build buildings that make " + resWanted.Select(x => x.Name).ToJoinedString(", ") + ".");

									// Pick up the container which rolls the resource we need
									var reachable = Game.I.researchTree.RTInstances.Where(x => x.IsReachable());
									var matchingContainer = new List<ResearchTreeInstance_Tree>();
									foreach (var container in reachable) {
										// A container matches when any output is a ResourceType
										// equal to a wanted entry's ResType; trait-only entries
										// have a null ResType and never match here.
										foreach (var outDef in container.Container.GetAllOutputDefinitions()) {
											if (outDef as ResourceType == null) continue;
											if (resWanted.Any(x => x.ResType == outDef)) {
												matchingContainer.Add(container);
												break;
											}
										}
									}

									if (matchingContainer.Count() > 0) {
										selectedContainer = matchingContainer.ChooseOne();
										if (selectedContainer != null) break;
									}

									// After a full cycle of tabs without a match, take any reachable container
									if (++tabsTried >= availableSectionButtons.Count) {
										selectedContainer = reachable.ChooseOne();
										if (selectedContainer != null) break;
									}
								}
							}

							Debug.Log(string.Format("[AI] We select for research the container {0}.", selectedContainer.Container));
							Click(selectedContainer);
							yield return new WaitForSeconds(2);
							Game.I.researchTree.CloseMessage();
							yield return new WaitForSeconds(2);
						}
						// A research turn never passes the day; once research is running, the next
						// call skips this branch and plays production.
						yield break;
					} 
					else {
						// Food is tracked by trait; the target is village size plus 10, e.g. a
						// village of 6 wants 16.
						var foodTrait = Game.I.traitsHandler.GetTraitByName("FoodBasic") as ResourceTrait;

						int growthShortage = 10;
						int foodDesired = Game.I.pipsHandler.VillageSize + growthShortage;
						DefineAIResFromTrait(foodTrait);
						SetDesired(GetAIRes(foodTrait), foodDesired);
				
						yield return TryToProduce(GetAIRes(foodTrait));
						// Growth is tried only when food meets its target and Pips are below
						// DesiredPipsNumber, on the first dwelling needing it, at most once per
						// turn.
						if (Delta(GetAIRes(foodTrait)) <= 0 && NAlivePips < DesiredPipsNumber) {
							Debug.Log(string.Format("[AI] We want {0} Pips but we have {1}. (We have {2} left to use.)", DesiredPipsNumber, NAlivePips, NPipsLeft));
							seq = 0;
							bool procreated = false;
							var availableDwellings = Game.I.buildingsHandler.GetAllPipDwellings(true);
							while (seq < availableDwellings.Count) {
								var b = availableDwellings[seq++];
								if (b.IsInNeedOfAction_Growth()) {
									Debug.Log("[AI] We try to procreate");
									yield return PerformAction(b, WorkAction.Growth);
									procreated = true;
									break;
								}
							}

							if (!procreated) {
								Debug.Log("[AI] Could not procreate.");
							}
						}

						// Try to produce the rest
						foreach (var r in aiResList.ToArray()) {
							if (r.Desired != 0) yield return TryToProduce(r);
						}

						// Build anything wip as much as possible
						var wipBuildings = Game.I.buildingsHandler.currentBuildings.Where(x => x.IsWip).ToList();
						for (int i = 0; i < wipBuildings.Count; i++) {
							var wipB = wipBuildings[i];
							if (!wipB.definition.IsPlanted) yield return PerformAction(wipB, WorkAction.Build);
						}

						// A, B, ...
						List<Building> availableBuildings;
						{
							// Shared step budget for the random building pass, reused below for
							// the secondary actions and the sign and dwelling passes.
							var limit = Mathf.Clamp(NPipsLeft / 2, MinBuildingsToBuildPerTurn, MaxBuildingsToBuildPerTurn);
							if (DoBuildRandomBuildings) {
								var knownBuildings = Game.I.researchHandler.GetKnownBuildings();
								// The bound NPipsLeft is re-read every iteration, so it drops as
								// AutoBuild consumes Pips.
								for (int i = 0; i < NPipsLeft; i++) {
									// Roll once for the first pip
									if (knownBuildings.Where(b => CanPayCostsFor(b)).Any()) {
										var bDef = knownBuildings.Where(b => CanPayCostsFor(b)).ChooseOne();
										Debug.Log("[AI] Assigning 1 Pip to Build a " + bDef.name);
										yield return AutoBuild(bDef);
										if (--limit == 0) break;
									}
								}
							}

							// Snapshot taken before the random actions and reused for the final
							// worker assignment; only buildings with no action assigned are kept.
							availableBuildings = Game.I.buildingsHandler.ActivableBuildings().LWhere(b => !b.HasActionAssigned);
							if (DoRandomSecondaryActions) {
								// Random Actions: Use, Upgrade
								limit = Mathf.Max(2, NPipsLeft / 2);
								for (int i = 0; i < NPipsLeft && limit > 0; i++) {
									// Roll once for the first pip
									var building = availableBuildings.ChooseOne();
									if (building == null) break;
									// Use and Upgrade are skipped without spending the budget;
									// other actions run only if PerformAction finds logic that
									// supports and can perform them.
									var action = (WorkAction) CRandom.I.IntCosmetic(33);
									switch (action) {
										case WorkAction.Use: break; // Use
										case WorkAction.Upgrade: break; // Upgrade
										default: // Any other action
											yield return PerformAction(building, action);
											--limit;
											break;
									}
								}
							}

							// B, Build some signs to grow
							if (NPipsLeft > 0) {
								Debug.Log("[AI] Build some signs to enlarge the village");
								limit = 1;
								var knownBuildings = Game.I.researchHandler.GetKnownBuildings();
								for (int i = 0; i < NPipsLeft; i++) {
									// Roll once for the first pip
									if (knownBuildings.Where(b => CanPayCostsFor(b)).Any()) {
										var afterBuildings = knownBuildings.Where(b => CanPayCostsFor(b)).Where(b => !b.IsPipDwelling() && b.IsRoadPost);
										if (afterBuildings.Any()) {
											var bDef = afterBuildings.ChooseOne();
											Debug.Log("[AI] Assigning 1 Pip to Build a " + bDef.name);
											yield return AutoBuild(bDef);
											if (--limit == 0) break;
										}
									}
								}
							}

							// B, Build some dwellings to grow
							if (NPipsLeft > 0) {
								Debug.Log("[AI] Build some dwellings to enlarge the village");
								limit = 1;
								var knownBuildings = Game.I.researchHandler.GetKnownBuildings();
								for (int i = 0; i < NPipsLeft; i++) {
									// Roll once for the first pip
									if (knownBuildings.Where(b => CanPayCostsFor(b)).Any()) {
										var afterBuildings = knownBuildings.Where(b => CanPayCostsFor(b)).Where(b => b.IsPipDwelling());
										if (afterBuildings.Any()) {
											var bDef = afterBuildings.ChooseOne();
											Debug.Log("[AI] Assigning 1 Pip to Build a " + bDef.name);
											yield return AutoBuild(bDef);
											if (--limit == 0) break;
										}
									}
								}
							}
						}
					
						// Assign workers to building that can be activated
						seq = 0;
						while (seq < availableBuildings.Count && NPipsLeft > 0) {
							var b = availableBuildings[seq++];
							if (b is BuildingDwelling && b.IsBuilt) continue;
							if (b.CanBeActivated()) {
								Debug.Log(string.Format("[AI] We have {0} more to assign as we want...", NPipsLeft));
								yield return AssignWorkerTo(b);
							}
						}
					}

					// Goto Next Day
					Debug.Log("[AI] Passing the turn.");
					Game.I.ActionGoToNextDay();
					if (StepOnlyOneTurn) TConfig.I.AIEnabled = false;
				
				}
			}	
		}
	}
	
	/// <summary>
	/// Positive means a shortfall; e.g. desired 16 with 12 available gives 4.
	/// </summary>
	int Delta(AIRes aiRes) {
		return Desired(aiRes) - Available(aiRes);
	}

	int Available(ResourceType resType) {
		return Available(GetAIRes(resType));
	}
	
	/// <summary>
	/// A type takes precedence over a trait; an entry with neither counts as 0.
	/// </summary>
	int Available(AIRes aiRes) {
		if (aiRes.ResType != null) return Game.I.resourcesHandler.GetTotalValueFor(aiRes.ResType);
		if (aiRes.ResTrait != null) return Game.I.resourcesHandler.GetTotalValueForTrait(aiRes.ResTrait);
		return 0;
	}

	int Desired(AIRes aiRes) {
		return aiRes.Desired; 
	}

	/// <summary>
	/// Clears all entries and seeds the base targets, then applies threat and research adjustments.
	/// </summary>
	void DefineDesiredResources() {
		aiResList.Clear();
		
		// Resources that we always want to develop
		SetDesiredResType("Science", 1);
		SetDesiredResType("Water", 1);
		SetDesiredResType("Wood", 2);
		
		UpdateDesiredResources();
	}

	/// <summary>
	/// Does nothing if an entry with that name already exists, whether it is a type or a trait.
	/// </summary>
	void DefineAIResFromType(string resName) {
		if (GetAIRes(resName) == null) {
			var resType = Game.I.resourcesHandler.GetResourceTypeByName(resName);
			aiResList.Add(new AIRes() {ResType = resType});
		}
	}

	void DefineAIResFromTrait(string traitName) {
		if (GetAIRes(traitName) == null) {
			var traitType = Game.I.traitsHandler.GetTraitByName(traitName) as ResourceTrait;
			aiResList.Add(new AIRes() {ResTrait = traitType});
		}
	}

	/// <summary>
	/// Matches on the trait reference, so it adds at most one entry per trait.
	/// </summary>
	void DefineAIResFromTrait(ResourceTrait resTrait) {
		if (GetAIRes(resTrait) == null) aiResList.Add(new AIRes() {ResTrait = resTrait});
	}

	/// <summary>
	/// Called at the start of each normal turn as well as from DefineDesiredResources, so targets
	/// track current threats and research.
	/// </summary>
	void UpdateDesiredResources() {
		// Increase the resource desired by the number of scale threats we have
		MatchThreatGems("Serenity", "Serenity_Good_Gem");
		MatchThreatGems("Health", "Health_Good_Gem");
		MatchThreatGems("Nature", "Nature_Good_Gem");
		MatchThreatGems("Heat", "Heat_Good_Gem");
		MatchThreatGems("Cold", "Cold_Good_Gem");

		// Increase the resource desired by an amount depending on the research we are doing
		if (Game.I.researchHandler.IsCurrentlyResearchingSomething()) {
			// E.g. 18 research points with 3 Science available gives 3 + 18 / 4 = 3 + 4 = 7, since
			// integer division floors.
			var researchingPoints = Game.I.researchHandler.GetCurrentResearchingBuilding().tier.points;
			int currScience = Available(GetAIRes("Science"));
			int extraScience = researchingPoints / 4; // The average production of something is +4, so the research points / 4 are the equivalent of other building procuring units
			int sciDesired = currScience + extraScience; 
			SetDesiredResType("Science", sciDesired);
		}
	}
	
	/// <summary>
	/// Returns the first match, comparing trait entries by trait name and type entries by type
	/// name; null when absent.
	/// </summary>
	AIRes GetAIRes(string resName) {
		foreach (var resource in aiResList) {
			if (resource.ResTrait != null) {
				if (resource.ResTrait.name == resName) return resource;
			} else 
			if (resource.ResType != null) {
				if (resource.ResType.name == resName) return resource;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Compared by reference; passing null returns the first trait-only entry, whose ResType is
	/// null.
	/// </summary>
	AIRes GetAIRes(ResourceType resType) {
		foreach (var resource in aiResList) {
			if (resource.ResType == resType) return resource;
		}

		return null;
	}
	
	/// <summary>
	/// Compared by reference; passing null returns the first type-only entry, whose ResTrait is
	/// null.
	/// </summary>
	AIRes GetAIRes(ResourceTrait resTrait) {
		foreach (var resource in aiResList) {
			if (resource.ResTrait == resTrait) return resource;
		}

		return null;
	}

	/// <summary>
	/// Creates the entry if missing, then overwrites its target rather than adding to it.
	/// </summary>
	void SetDesiredResType(string resName, int value) {
		DefineAIResFromType(resName);
		SetDesired(GetAIRes(resName), value);
	}

	/// <summary>
	/// The entry must be non-null, since its Name is read for the log.
	/// </summary>
	void SetDesired(AIRes aiRes, int value) {
		Debug.Log(string.Format("[AI] Set desired {0} to {1}", aiRes.Name, value));
		aiRes.Desired = value;
	}

	/// <summary>
	/// One wanted resource, defined by either a type or a trait, with its target amount.
	/// </summary>
	class AIRes {
		public ResourceType ResType;
		public ResourceTrait ResTrait;
		public int Desired;
		public string Name { get { if (ResType != null) return ResType.Name; if (ResTrait != null) return ResTrait.Name; return "NONE"; } }
		/// <summary>
		/// Only ever set to true, by TryToBuildFor; the flag disappears only when
		/// DefineDesiredResources clears the list.
		/// </summary>
		public bool WantedForResearch;
	}

	/// <summary>
	/// Target = current gem value + (threat + 1) × 10; e.g. gems 5 and threat 2 give 5 + 30 = 35.
	/// With both at 0, an existing target is left unchanged.
	/// </summary>
	void MatchThreatGems(string scaleName, string goodGemName) {
		var extraGemPerThreat = 10;
		var scale = Game.I.scalesHandler.GetScaleByName(scaleName);
		var currentGemValue = (int)Game.I.scalesHandler.GetTotGemValue(scale);
		var threatValue = Game.I.scalesHandler.ThreatWithBoss(scale);
		if (threatValue >= 1 || currentGemValue >= 1) {
			SetDesiredResType(goodGemName, currentGemValue + (threatValue + 1) * extraGemPerThreat);
		}
	}

	/// <summary>
	/// The target is read once at the start. Each loop pass assigns one Pip to the first free
	/// activable building that produces the resource. The loop stops on reaching the target or when
	/// no Pip or candidate is left. Any remaining shortfall sends a Pip to a matching WIP building,
	/// or else starts a new building.
	/// </summary>
	IEnumerator TryToProduce(AIRes aiRes) {
		int desired = aiRes.Desired;
		do {
			bool contLoop = false;
			var curr = Available(aiRes);
			if (desired - curr <= 0) break;
		
			Debug.Log($"[AI] We want {aiRes.Name} (we have {curr}/{desired}). Try to assign to existing ones.");
			var activableBuildings = Game.I.buildingsHandler.ActivableBuildings().LWhere(b => b.CanBeActivated() && CanProduceIn(aiRes, b.definition));
			activableBuildings = activableBuildings.LWhere(b => !b.HasActionAssigned);
			if (activableBuildings.Count > 0) { 
				if (NPipsLeft > 0) {
					// Roll one and remove it from the list
					var b = activableBuildings.First();
					yield return AssignWorkerTo(b);
					contLoop = true;
				}
			}
			
			if (!contLoop) break; // We have what we need
		} while (true);
		
		// Re-read after the assignments, which may have raised the available amount.
		var currected = Available(aiRes);

		var missing = desired - currected;
		if (missing > 0) {
			// Check if there's a WIP building for that purpose
			Debug.Log($"[AI] We still miss {missing}! We need more buildings.");
			var wipBuildings = Game.I.buildingsHandler.currentBuildings.LWhere(x => CanProduceIn(aiRes, x.definition) && x.IsWip);
			if (wipBuildings.Count > 0) {
				Debug.Log("[AI] We need to wait for a WIP one...");
				if (NPipsLeft > 0) {
					var b = wipBuildings.First();
					yield return AssignWorkerTo(b);
				}
			} else {
				yield return TryToBuildFor(aiRes);
			}
		}
	}

	bool CanProduceIn(AIRes aiRes, BuildingDefinition bDef) {
		if (aiRes.ResType != null) return bDef.CanProduceResourceType(aiRes.ResType);
		if (aiRes.ResTrait != null) return bDef.CanProduceResourceTrait(aiRes.ResTrait);
		return false;
	}

	/// <summary>
	/// Considers known buildings that produce the resource; professional ones need a free Pip whose
	/// job matches.
	/// </summary>
	IEnumerator TryToBuildFor(AIRes aiRes) {
		var Buildings = Game.I.researchHandler.GetKnownBuildings().Where(x => CanProduceIn(aiRes, x));

		// Select only buildings that can be built, considering the availability of Pips of the kind needed
		Buildings = Buildings.Where(b => !b.IsProfessional || Game.I.pipsHandler.AllWorkableFreePips.Any(p => p.MatchesJob(b.jobDefinition)));

		if (!Buildings.Any()) {
			Debug.Log("[AI] Cannot build any building that produces " + aiRes.Name);
			// With no buildable producer, the resource is flagged so the research step favours
			// containers that output it.
			aiRes.WantedForResearch = true;
			yield break;
		}
		
		// If we don't have the resources to cover it, research the resouces
		// This loop simply tries to see if we have the resources asked by the first buildings.
		if (!Buildings.Where(b => CanPayCostsFor(b)).Any()) {
			Debug.Log("[AI] Cannot pay costs for any building that produces " + aiRes.Name);
			// Use the first building
			var BuildingToBuild = Buildings.First();
			foreach (var r in BuildingToBuild.buildCost) SetDesiredResType(r.type.name, r.max);
			yield break;
		}
		
		// Roll for an alternative building
		var bDef = Buildings.ChooseOne();
		
		// First, select an empty position on the territory
		
		Debug.Log("[AI] Assigning 1 Pip to Build a " + bDef.name);
		yield return AutoBuild(bDef);
	}

	void RemovePipFromBuilding() {
		var b = Game.I.buildingsHandler.currentBuildings.Where(x => x.HasWorkers()).ChooseOne();
		if (b != null) b.ActOn(); // Deactivate the building to remove the pip
	}

	/// <summary>
	/// Use acts on the building directly; other actions need action logic that supports them and
	/// can perform now. The wait runs in every case.
	/// </summary>
	IEnumerator PerformAction(Building b, WorkAction action, int param = 0) {
		if (action == WorkAction.Use) {
			Debug.Log("[AI] Using building " + b.name);
			b.ActOn();
		}
		else {
			var al = b.ActionLogicFor(action, param);
			if (al != null && al.SupportsAction() && al.CouldPerform()) {
				Debug.Log($"[AI] Assigning Pips to {b.name} for {action.ToString()}");
				b.ActionLogicFor(action, param).TryPerform();
			}
		}
		
		yield return new WaitForSeconds(AssignmentWait);
	}

	/// <summary>
	/// One ActOn per call, followed by the standard wait.
	/// </summary>
	IEnumerator AssignWorkerTo(Building b) {
		Debug.Log("[AI] Assigning 1 Pip to " + b?.name + " for Work");
		b.ActOn();
		yield return new WaitForSeconds(AssignmentWait);
	}

	/// <summary>
	/// True for an empty cost list; false at the first cost that cannot be paid.
	/// </summary>
	bool CanPayCostsFor(BuildingDefinition bDef) {
		foreach (var c in bDef.buildCost) {
			if (!Game.I.resourcesHandler.CanPayFor(c)) return false;
		}

		return true;
	}

	/// <summary>
	/// Keeps inner terrains that accept the building, are road-reachable, and give nonzero output
	/// when the building has outputs. A terrain is also dropped when the support filter returns
	/// true. One survivor is picked at random and confirmed as the building's position.
	/// </summary>
	IEnumerator AutoBuild(BuildingDefinition bDef) {
		List<MapTerrain> availableTerrains = new List<MapTerrain>();
		
		// Find a free spots 
		var terrains = Game.I.mapController.GetAllInnerTerrains();
		
		for (int i = 0; i < terrains.Count; i++) {
			var t = terrains[i];
			if (Game.I.BuildingPlacementHandler.CanBuildBuildingOn(bDef, t, out _, out _, out _, out bool potOut)) {// Find an empty terrain
				if (Game.I.BuildingPlacementHandler.CanBeReachedWithRoad(t)) {// Can be reached with a road
					if (!bDef.HasAnyOutputResources() || bDef.GetOutputResourcesValue(t, out potOut) != 0) { // Produces resouces if it should, or shouldn't or is planted
						if (!TerrainSelectionFilters.FilterSupportingBuilding(string.Empty, new BuildingDefinition[] {bDef}, t)) {
							availableTerrains.Add(t);
						}
					}
				}
			}
		}
		
		// For road posts, drops terrains whose X-pattern neighbours are all already
		// road-reachable, so each new sign extends reach.
		if (bDef.IsRoadPost) {
			availableTerrains.RemoveWhere(x => Game.I.mapController.GetNeighbours(x, SelectionGridTypeEnum.X).Cast<MapTerrain>().All(y => y.CanBeReachedWithRoad()));
		}
		var terrainToBuildOn = availableTerrains.ChooseOne();
		if (terrainToBuildOn == null) {
			Debug.Log("[AI] No terrain found to build " + bDef.name + " on!");
			yield break;
		}
		
		// Placement mode is entered only when it is not already active, as when called to finish a
		// placement in progress.
		if (!Game.I.BuildingPlacementHandler.IsChoosingPosition()) {
			Game.I.BuildingPlacementHandler.EnterPhaseChoosingBuilding();
			Game.I.BuildingPlacementHandler.SelectBuilding(bDef);
			yield return new WaitForSeconds(1);
		}
		
		Debug.Log($"[AI] We want to build {bDef.name} on {terrainToBuildOn}");
		Game.I.BuildingPlacementHandler.SwitchPlanningTerrain(terrainToBuildOn);
		Game.I.BuildingPlacementHandler.TryConfirmPosition(); 
		
		
		
		yield return new WaitForSeconds(1);
	}

	/// <summary>
	/// Clicks advance when the tutorial step asks for it; otherwise performs the action named by
	/// the step's trigger on its target, then waits a second.
	/// </summary>
	IEnumerator TutorialFlowCO() {
		if (Game.I.tutorialController.IsCurrentlyShowing()) {
			// Phase 1: Read or wait for Game to set permission to click
			if (Game.I.tutorialController.CurrentTutorialInstance.RequiresClickToAdvance) {
				Click(Game.I.tutorialController.message.advanceButton);
			} else {
				var t = Game.I.tutorialController.CurrentTutorialInstance;
				
				// Phase 2: TUtorial Checks
				var targetTransform = t.targetTransform;
				switch (t.tutorialTrigger) {
					case TutorialTrigger.Turn_Passing: Click(targetTransform); break;
					
					// Terrain
					case TutorialTrigger.Terrain_Select: targetTransform.GetComponent<MapTerrain>().PrimaryAction(); break;
					
					// Buildings
					case TutorialTrigger.Building_Type_Chosen_Research: Click(targetTransform); break;
					case TutorialTrigger.Building_OpenSideMenu: break;
					case TutorialTrigger.Building_Subtype_Chosen_Research: Click(targetTransform); break;
					case TutorialTrigger.Building_Chosen_Science: Click(targetTransform); break;
					case TutorialTrigger.Building_Placed:
						if (targetTransform != null) {
							var selectedTerrain = targetTransform.GetComponent<MapTerrain>();
							Game.I.BuildingPlacementHandler.SwitchPlanningTerrain(selectedTerrain);
							Game.I.BuildingPlacementHandler.TryConfirmPosition();
						}
						else {
							// Shuffled by random sort keys, then every terrain is tried in turn,
							// one per frame.
							List<MapTerrain> terrainList = Game.I.mapController.EnumerateTerrains.ToList();
							terrainList.SortBy(x => (int)(Random.value * 1000f));
							foreach (var t2 in terrainList) {
								Game.I.BuildingPlacementHandler.SwitchPlanningTerrain(t2);
								Game.I.BuildingPlacementHandler.TryConfirmPosition();
								yield return null;
							}
						}
						break;
					case TutorialTrigger.Building_Activation: 
						if (targetTransform != null) {
							targetTransform.GetComponent<Building>().ActOn(); 
						}
						else {
							foreach (var b in Game.I.buildingsHandler.currentBuildings) {
								b.ActOn();
								yield return null;
							}
						}
						break;
					case TutorialTrigger.Building_Deactivation: 
						if (targetTransform != null) {
							targetTransform.GetComponent<Building>().ActOn(); 
						}
						else {
							foreach (var b in Game.I.buildingsHandler.currentBuildings) {
								b.ActOn();
								yield return null;
							}
						}
						break;
					case TutorialTrigger.Building_GrowthAction: 
						var g = targetTransform.GetComponent<Building>(); 
						yield return PerformAction(g, WorkAction.Growth);
						break;
					case TutorialTrigger.Building_SpecialEffectRemoval: 
						var b2 = targetTransform.GetComponent<Building>(); 
						// Cures the building's first special state, passing that state's
						// definition ID as the action parameter.
						yield return PerformAction(b2, WorkAction.CureBSS, b2.GetSpecialState(0).bssDef.ID);
						break;
					
					// Rolling
					case TutorialTrigger.Pips_Free2:
						foreach (var b in Game.I.buildingsHandler.currentBuildings) {
							b.ActOn();
							yield return null;
						}
						break;
					
					// Research
					case TutorialTrigger.ResearchTree_Open: Click(targetTransform); break;
					case TutorialTrigger.ResearchTree_Choose: Click(targetTransform); break;
					case TutorialTrigger.ResearchTree_Close: Click(targetTransform); break;
					case TutorialTrigger.ResearchTree_Roll: Click(targetTransform); break;
					case TutorialTrigger.ResearchTree_SelectTab: Click(targetTransform); break;
					   
					// UIOW
					case TutorialTrigger.Event_Arrived: Click(targetTransform); break;
					case TutorialTrigger.Event_Acknowledged: Click(targetTransform); break;
					case TutorialTrigger.Agepedia_Open: Click(targetTransform); break;
					case TutorialTrigger.Agepedia_Close: Click(targetTransform); break;
					case TutorialTrigger.Play_Time: break;
					case TutorialTrigger.None: break;
					// Any trigger not listed throws, so each new trigger needs a case here.
					default: throw new System.ArgumentOutOfRangeException();
				}
				
				yield return new WaitForSeconds(1);
			}
		}
	}
	
	/// <summary>
	/// Invokes the Button's onClick listeners directly on the component's own object; a missing
	/// reference is logged and ignored.
	/// </summary>
	void Click(Component c) {
		if (c == null) {
			Debug.LogWarning("Could not find a button to click");
			return;
		}
		
		if (VerboseClicks) Debug.Log("[AI] Clicking on " + c.name);
		c.GetComponent<Button>().onClick.Invoke();
	}

	/// <summary>
	/// GameObject.Find searches only active objects by path, so a hidden button counts as not
	/// found.
	/// </summary>
	void Click(string path) {
		Click(GameObject.Find(path));
	}
	
	void Click(GameObject go) {
		if (go == null) {
			Debug.LogWarning("Could not find a button to click");
			return;
		}

		Debug.Log("[AI] Clicking on " + go.name);
		go.GetComponent<Button>().onClick.Invoke();
	}
}
