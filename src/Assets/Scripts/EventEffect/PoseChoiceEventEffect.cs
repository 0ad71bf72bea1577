/*
 * Runs a player choice inside an event. Perform marks the controller as choosing, hands the
 * gathered paths to the choice UI, or picks one at random when auto-advance is on, then waits
 * through two flags. The callback PerformForChoice picks a weighted choice and starts
 * AnimSequenceCO, which sets choiceIsMade after one second and choiceHasFinished after the
 * animation. TriggerChoiceEffects later runs the chosen choice's effects. SteerChoiceEventEffect
 * binds its paths to the static PossibleEvents list, and ChooseEvent_EventEffect writes the picked
 * event back into ChosenEvent.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Cat;

public class PoseChoiceEventEffect : VoidEventEffect
{
	public override GameDefinitionType SelectionType
	{
		get
		{
			return GameDefinitionType.NONE;
		}
	}

	public override EffectType EffectType
	{
		get
		{
			return EffectType.Choice;
		}
	}

	public string choiceTextKey
	{
		get
		{
			// The key comes from the event definition's name in lower case, with "choice_" added
			// in front if missing. For example, "Rain" gives "choice_rain".
			string textKey = base.GetComponent<EventLogic>().GetEventDefinition().name.ToLower();
			if (!textKey.StartsWith("choice_"))
			{
				textKey = "choice_" + textKey;
			}
			return textKey;
		}
	}

	protected virtual string questionTextKey
	{
		get
		{
			return this.choiceTextKey + "_question";
		}
	}

	public override bool RequiresPlayerAction
	{
		get
		{
			return true;
		}
	}

	public override IEnumerator Perform(List<VoidGameElement> targets)
	{
		Game.I.eventController.IsChoosing = true;
		// The flags are reset so a second run of the same component waits again, not on values
		// left from the last choice.
		this.choiceIsMade = false;
		this.choiceHasFinished = false;
		if (!this.RelatedEventLogic.eventDefinition.IsBoon)
		{
			Game.I.instructionsHandler.UnlockHint("ChoiceEvents", false);
			yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
		}
		if (DConfig.I.autoAdvanceChoice)
		{
			// Range with integer arguments leaves out the upper bound, so the index runs from 0 to
			// the path count minus one.
			this.PerformForChoice(UnityEngine.Random.Range(0, this.GatherPaths().Count));
		}
		else
		{
			List<List<EventChoice>> paths = this.GatherPaths();
			string question = Cat.Localization.LocalizationEngine.GetText(this.questionTextKey, new string[0]);
			Game.I.choiceMessage.PoseChoice(paths, question, this.PerformForChoice);
		}
		UnityEngine.Vector3 lastZoomPos = CameraZoomer.I.CurrentZoomPos;
		// The camera moves 1 unit down while the choice is open and goes back once choiceIsMade is
		// set. It does not wait for the animation.
		yield return CameraZoomer.I.ZoomToCO(lastZoomPos + UnityEngine.Vector3.down * 1f, false);
		while (!this.choiceIsMade)
		{
			yield return null;
		}
		yield return CameraZoomer.I.ZoomToCO(lastZoomPos, false);
		while (!this.choiceHasFinished)
		{
			yield return null;
		}
		yield break;
	}

	public virtual List<List<EventChoice>> GatherPaths()
	{
		int maxPaths = 3;
		List<List<EventChoice>> paths = new List<List<EventChoice>>();
		for (int i = 0; i < maxPaths; i++)
		{
			// Only path indices 0, 1 and 2 are read. LWhere runs at once inside the iteration, so
			// the lambda sees the current value of i. Empty indices are skipped, so a list
			// position can differ from its pathIndex.
			List<EventChoice> path = ListUtilities.LWhere(base.GetComponentsInChildren<EventChoice>(), (EventChoice c) => c.pathIndex == i);
			if (path != null && path.Count > 0)
			{
				paths.Add(path);
			}
		}
		return paths;
	}

	public bool HasChosen
	{
		get
		{
			return this.chosenChoice != null;
		}
	}

	public void PerformForChoice(int pathIndex)
	{
		List<EventChoice> pathChoices = ListUtilities.LWhere(base.GetComponentsInChildren<EventChoice>(), (EventChoice c) => c.pathIndex == pathIndex);
		// Picks one choice of the path by weight. For example, weights 1 and 3 give a 25% and a
		// 75% chance.
		this.chosenChoice = RandomUtilities.WeightedSelect(pathChoices.ToArray(), pathChoices.ConvertAll((EventChoice x) => x.weight).ToArray(), true);
		EventLogic component = base.GetComponent<EventLogic>();
		// Saves the choice's name in the event prediction, the same name that GetChoice matches.
		component.Prediction.saveData.choicePath = this.chosenChoice.ChoicePath;
		base.StartCoroutine(this.AnimSequenceCO());
		AnalyticsHelper.Send("choice_chosen", new Dictionary<string, object>
		{
			{
				"eventDef",
				component.eventDefinition.name
			},
			{
				"choiceMade",
				this.chosenChoice.OutcomeLocKey
			}
		}, true);
	}

	public EventChoice GetChoice(string choicePath)
	{
		return Enumerable.FirstOrDefault(base.GetComponentsInChildren<EventChoice>(), (EventChoice c) => c.name == choicePath);
	}

	public void ForceChoice(string choicePath)
	{
		this.chosenChoice = this.GetChoice(choicePath);
	}

	/// <summary>
	/// Needs chosenChoice to be set, either by PerformForChoice or by ForceChoice. It runs the
	/// EventEffect components on that choice object, optionally only one effect type, then applies
	/// the choice's duration to the event.
	/// </summary>
	public IEnumerator TriggerChoiceEffects(EffectType onlyForEffect = EffectType.NONE)
	{
		EventLogic eLogic = base.GetComponent<EventLogic>();
		yield return eLogic.PerformAdditionalEffects(this.chosenChoice.GetComponents<EventEffect>(), onlyForEffect);
		eLogic.SetDuration(this.chosenChoice.LastingTurns, this.chosenChoice.Duration);
		yield break;
	}

	public IEnumerator AnimSequenceCO()
	{
		StartSequenceGeneralAnimation seq = this.chosenChoice.GetComponent<StartSequenceGeneralAnimation>();
		StartSequenceGeneralAnimation ssga = base.GetComponent<StartSequenceGeneralAnimation>();
		// Targets and creatures come from this object's latest sequence data, so the choice's
		// animation reuses the event's targets.
		List<GameWorldElement> targets = ssga.LatestData.currentTargets;
		List<Creature> creatures = ssga.LatestData.selectedCreatures;
		foreach (ExecEffectMiniAnimation eeMiniAnim in base.GetComponentsInChildren<ExecEffectMiniAnimation>())
		{
			eeMiniAnim.areChoiceEffects = true;
		}
		yield return new UnityEngine.WaitForSeconds(1f);
		// Releases the first wait in Perform and ends the choosing state before the choice's
		// animation plays.
		this.choiceIsMade = true;
		Game.I.eventController.IsChoosing = false;
		SSGAData latestData = new SSGAData
		{
			selectedCreatures = creatures,
			currentTargets = targets
		};
		yield return seq.AnimateAllGeneralCO(latestData, false, false);
		this.choiceHasFinished = true;
		yield break;
	}

	private bool choiceIsMade;
	private bool choiceHasFinished;

	public EventChoice chosenChoice;
}

public class SteerChoiceEventEffect : PoseChoiceEventEffect
{
	protected override string questionTextKey
	{
		get
		{
			// The question key depends on the index of the current season period. Index 6 or 7
			// gives the choice key plus "_" and the index, such as "choice_steer_6". Without
			// sentient domains the key ends in "_question_presentience"; otherwise the base
			// "_question" key is used.
			SeasonPeriod seasonPeriod = MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(Game.CurrentDay);
			int periodIndex = Array.IndexOf(MonoSingleton<YearController>.I.SeasonSequence.Periods, seasonPeriod);
			if (periodIndex == 6)
			{
				return string.Format("{0}_{1}", this.choiceTextKey, periodIndex);
			}
			if (periodIndex == 7)
			{
				return string.Format("{0}_{1}", this.choiceTextKey, periodIndex);
			}
			if (!Game.I.playerGameDetails.saveData.sentientDomains)
			{
				return this.choiceTextKey + "_question_presentience";
			}
			return base.questionTextKey;
		}
	}

	public override List<List<EventChoice>> GatherPaths()
	{
		List<List<EventChoice>> paths = base.GatherPaths();
		// PossibleEvents has to be set first. With 2 events and 3 paths, pathCount is 2: the first
		// choice of each of the first two paths is bound to an event and turned on.
		int pathCount = UnityEngine.Mathf.Min(SteerChoiceEventEffect.PossibleEvents.Count, paths.Count);
		for (int i = 0; i < pathCount; i++)
		{
			EventChoice eventChoice = paths[i][0];
			eventChoice.forcedLocKey = SteerChoiceEventEffect.PossibleEvents[i].LocKey;
			eventChoice.relatedEventDef = SteerChoiceEventEffect.PossibleEvents[i];
			UnityEngine.GameObject gameObject = eventChoice.gameObject;
			// Each bound first choice needs a ChooseEvent_EventEffect component, which receives
			// the event to store when it runs.
			gameObject.GetComponent<ChooseEvent_EventEffect>().ChosenEventDef = SteerChoiceEventEffect.PossibleEvents[i];
			gameObject.SetActive(true);
		}
		// First choices of paths beyond the event count are turned off, and only the bound paths
		// are returned.
		for (int j = pathCount; j < paths.Count; j++)
		{
			paths[j][0].gameObject.SetActive(false);
		}
		return paths.GetRange(0, pathCount);
	}

	public static List<EventDefinition> PossibleEvents;

	public static EventDefinition ChosenEvent;
}
