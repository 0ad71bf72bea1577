/*
 * Picks one or more event definitions for a prediction and returns them as a list. A series of
 * early exits comes first: test override, unfinished tutorial, demo boss, season, an elder
 * forced-boss trait, a queued forced event, and uniform random mode. Otherwise it builds
 * candidates, either chained from previousEvent ("next") or matched by class ("fated"). Each
 * candidate runs through a long filter chain that rejects it, parks it as a fallback or
 * recoverable possibility, or adds it to the scale-passing pool with a scale weight. Merge groups
 * are collapsed, strength is derived from incomingPrediction, and weights are scaled by traits,
 * weather, nature, rarity, hotness and history before a weighted draw that re-checks execution.
 * The method reads and writes shared fields such as statusDict, weightDict, fallbackEvents,
 * latestRolledThreatDelta, forcedStrength, forcedNextEvent, incomingPrediction and the per-ID
 * hotness data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Cat.Debug;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
	/// <summary>
	/// Uses <see cref="latestRolledThreatDelta" />, <see cref="forcedStrength" />
	/// </summary>
	public List<EventDefinition> ChooseNewEvents(EventClass chosenClass, EventNature nature, bool ignoreConstraints = false, bool ignoreDelta = false, bool ignoreExcluded = false, EventDefinition previousEvent = null, bool mustFindIt = true, int nEvents = 1, string chosenChoicePath = "", List<EventDefinition> eventsToAvoid = null, int bonusThreat = 0, int chainDepth = 0, PredictionType predictionType = PredictionType.Risk, bool forcedFated = false, EventPrediction customPred = null)
	{
		// The test override returns before any counter, hotness or threat delta is touched, so
		// nothing about the normal choice state changes.
		if (TConfig.I.forceAlwaysTestEvent)
		{
			return new List<EventDefinition> { TConfig.I.testEvent };
		}
		
		// Until the Protection tutorial section is completed, every request except a season
		// request gets the bootstrap event.
		if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Protection) && nature != EventNature.Season)
		{
			return new List<EventDefinition>{ Game.I.GameCutscenesHandler.BootstrapEventDef };
		}

		// Demo boss shortcut. If the demo event it would use is null, control falls through to
		// normal selection.
		if (GConfig.I.demoEnabled && predictionType == PredictionType.Boss)
		{
			if (nature == EventNature.Lucky)
			{
				if (GConfig.I.DemoGoodBossEvent != null)
				{
					return new List<EventDefinition>{ GConfig.I.DemoGoodBossEvent };
				}
			}
			else
			{
				if (GConfig.I.DemoBadBossEventManyPips != null)
				{
					// Six or more alive adult pips pick the many-pips event. Five pips, for
					// example, return the few-pips event. Only the many-pips field is null-checked
					// before either is returned.
					if (Game.I.pipsHandler.NAliveAdultPips >= 6)
					{
						return new List<EventDefinition>{ GConfig.I.DemoBadBossEventManyPips };
					}

					return new List<EventDefinition>{ GConfig.I.DemoBadBossEventFewPips };
				}
			}
		}

		if (nature == EventNature.Season)
		{
			// Seasons are delegated to the year controller with customPred.turnsBeforeArrival, so
			// a season request must pass a non-null customPred.
			return new List<EventDefinition> { Game.I.yearController.ChooseNextSeasonEvent(customPred.turnsBeforeArrival) };
		}

		// The global filter flag overrides the ignoreConstraints argument for the whole call.
		if (EventChoiceFilters.ignoreConstraints)
		{
			ignoreConstraints = true;
		}
		
		// A choice is fated when there is no previous event, the previous event fate-chains, fate
		// is forced, or ALWAYS_FATED_ONLY is set. Otherwise it is a "next" choice that chains from
		// previousEvent, which must then be non-null.
		var isFated = previousEvent == null || previousEvent.WillFateChain || forcedFated || ALWAYS_FATED_ONLY;
		var isNext = !isFated;
		
		// A boss choice is implied by any positive bonusThreat or by a Boss prediction type.
		var forcingBossChoice = (bonusThreat > 0) || predictionType == PredictionType.Boss;

		if (TConfig.I.forcedBossChoice)
		{
			forcingBossChoice = true;
			predictionType = PredictionType.Boss;
			// The test config also forces bonusThreat to 2, which later feeds
			// CheckScaleConditionsWeight and the zero-threat fizzle check.
			bonusThreat = 2;
		}

		if (forcingBossChoice)
		{
			// Returns from the first ForcedBossEventElderTrait found. It keeps that trait's events
			// whose main condition minValue equals the index of the current season period, so
			// index 2 keeps events with minValue 2. IndexOf gives -1 if the period is not in
			// Periods.
			foreach (var t in Game.I.elderDefinitionHandler.GetTraitsFast<ForcedBossEventElderTrait>())
			{
				var seasonPeriod = MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(Game.CurrentDay);
				var seasonIndex = Array.IndexOf(MonoSingleton<YearController>.I.SeasonSequence.Periods, seasonPeriod);
				var forcedThreat = seasonIndex;

				Debug.Log($"Converting BOSS event to PAGE: {forcedThreat}");
	
				return (t as ForcedBossEventElderTrait)?.Events.Where(x => x.MainCondition.minValue == forcedThreat).ToList();
			}
		}

		// These collections are shared fields reused by every call, so they are emptied before
		// this call fills them.
		statusDict.Clear();
		fallbackEvents.Clear();

		List<ParameterizedTrait> chanceAffectingTraits = RetrieveChanceAffectingTraits();

		// The rolled delta is stored in a field rather than a local, so it is read outside this
		// method. Zero means no delta.
		if (ignoreDelta)
		{
			latestRolledThreatDelta = 0;
		}
		else
		{
			latestRolledThreatDelta = RollThreatDelta();
		}

		string chainDepthStr = $"[Depth {chainDepth}]";

		if (isFated)
		{
			DLog($"Choosing for FATE {nEvents} new events of class {chosenClass.name} {chainDepthStr} Nature {nature} Prediction {predictionType}");
		}
		else
		{
			DLog($"Choosing NEXT event following {previousEvent.name} {chainDepthStr} Nature {nature} Prediction {predictionType}");
		}

		List<EventDefinition> result = new List<EventDefinition>();

		// A queued forced event is consumed once and cleared before returning, so the following
		// call selects normally. The threat delta has already been rolled by this point.
		if (forcedNextEvent != null)
		{
			DLog($"EventController: We use the forced next event: {forcedNextEvent}");

			var def = forcedNextEvent;
			forcedNextEvent = null;
			
			result.Add(def);
			return result;
		}

		// Uniform random selection ignores every filter and weight, but never applies to Minor
		// requests.
		if (nature != EventNature.Minor)
		{
			if (PConfig.I.EventsRandom.Get() || TConfig.I.eventsUniformlyRandom)
			{
				int index = cRandom.Int(0, allEventDefinitions.Count, true);
				var definition = allEventDefinitions[index];

				DLog($"We use an uniform random event: {definition}");
				result.Add(definition);
				return result;
			}
		}

		bool verboseWeights = DConfig.I.eventVerboseWeights;
		// cull is fixed to true, so the rejection branches that check it remove the event's status
		// entry and the printed status omits those events.
		bool cull = true;
		bool verboseChoices = DConfig.I.eventVerboseChoiceStatus;
		bool printStatuses = true;

		string log = "";

		// Create the list of possible candidates
		List<EventDefinition> candidateDefinitions = null;
		
		// Tags that can attract a next event: the previous event's current tags plus "always". The
		// list stays empty for fated choices.
		List<string> availablePrevTags = new List<string>();

		if (!isFated)
		{
			availablePrevTags = previousEvent.CurrentTags.ToList();
			availablePrevTags.Add("always");
			if (isFated)
			{
				availablePrevTags.Add("fallback");
			}
		}
		
		// Choose candidates depending on the condition
		if (isNext)
		{
			// Next candidates are events explicitly listed in previousEvent.nextEvents, or events
			// with PrevTags that share any tag with availablePrevTags.
			candidateDefinitions = allEventDefinitions.LWhere(ev => previousEvent.nextEvents.Contains(ev) || ev.PrevTags.HasElements() && ev.PrevTags.Any(t => availablePrevTags.Contains(t)));

			if (chosenClass != null)
			{
				// Keeps an event when its main or secondary class is the chosen class, or when its
				// main class is isAny.
				candidateDefinitions.RemoveAll(ev => ev.GetMainClass() != chosenClass && ev.GetSecondaryClass() != chosenClass && !ev.GetMainClass().isAny);
			}

			// For a temperature class, events whose main class is the opposite temperature are
			// removed. Any non-heat temperature class removes heat events.
			if (chosenClass != null && chosenClass.isTemperature)
			{
				if (chosenClass == HeatClass)
				{
					candidateDefinitions.RemoveAll(x => x.HasMainClass(ColdClass));
				}
				else
				{
					candidateDefinitions.RemoveAll(x => x.HasMainClass(HeatClass));
				}
			}

			if (DConfig.I.eventChainVerbose)
			{
				Debug.Log("[Nexts] COULD SELECT: \n" + candidateDefinitions.ToJoinedString("", "", "\n"));
			}
		}
		else
		{
			if (chosenClass != null)
			{
				// Fated candidates: events with an isAny main class always pass. Minor events on a
				// Minor request pass when forced threat and danger are in use, or when their main
				// scale's balance is enabled. Any other event needs the chosen class as its main
				// class.
				candidateDefinitions = allEventDefinitions.LWhere(ev =>
				{
					if (ev.GetMainClass().isAny)
						return true;
				
					if (nature == EventNature.Minor && ev.Nature == EventNature.Minor)
					{
						if (UseForcedThreatAndDanger)
						{
							return true;
						}
						else
						{
							return Game.I.scalesHandler.GetBalance(ev.GetMainClass().scale).saveData.Enabled;
						}
					}

					if (ev.HasMainClass(chosenClass))
					{
						return true;
					}
				
					return false;
				});
			}
			else
			{
				// A fated call without a class returns null rather than a list, so callers must
				// handle null.
				Debug.LogError("No event class selected!");
				return null;
			}
		}

		// Fake events are never selectable on any path below.
		candidateDefinitions.RemoveAll(ev => ev.isFake);

		// The statuses
		if (verboseChoices)
		{
			// In verbose mode each candidate gets a padded name entry, and its weight is reset so
			// stale weights from earlier calls do not show.
			for (var i = 0; i < candidateDefinitions.Count; i++)
			{
				var evaluatedEvent = candidateDefinitions[i];
				statusDict.Add(evaluatedEvent, evaluatedEvent.name.PadLeft(40));
				evaluatedEvent.weight = 0.0f;
			}
		}

		// Test flag that simulates an empty pool through the same abort-and-stub path used at the
		// end.
		if (DConfig.I.testNoEventAvailable)
		{
			Debug.LogError("TEST forced no event available");
			AbortChooseEvent(chosenClass, nature, null, mustFindIt);
			result.Add(stubEvent);
			return result;

		}

		// Weather candidates are allowed in fated choices, or in next choices when neither any
		// queued prediction nor the previous event is weather. ApocalypticMini always blocks them.
		var considerAllOthers = isFated || nextPredictionsList.All(nextEvent => !nextEvent.IsWeather()) && !previousEvent.IsWeather();

		if (predictionType == PredictionType.ApocalypticMini)
		{
			considerAllOthers = false;
		}

		// The forced prediction overwrites the incomingPrediction field itself, so it persists
		// beyond this call.
		if (forcedIncomingPrediction != null)
		{
			incomingPrediction = forcedIncomingPrediction;
		}

		// scalePasses holds events that passed every filter with a scale weight. possibilities is
		// the recoverable pool that the selection loop switches to once scalePasses is empty.
		var scalePasses = new List<EventDefinition>();
		var possibilities = new List<EventDefinition>();

		for (int evi = 0; evi < candidateDefinitions.Count; evi++)
		{
			EventDefinition _evaluatedEvent = candidateDefinitions[evi];

			// Simulated future choices count into separate counters so real statistics are not
			// inflated.
			if (!SimulatingFutureEvent)
			{
				_evaluatedEvent.NConsidered++;
			}
			else
			{
				_evaluatedEvent.NConsideredFake++;
			}

			#region Skip because of Nature

			// Lucky requests accept only Lucky events.
			if (nature == EventNature.Lucky && _evaluatedEvent.Nature != nature)
			{
				if (verboseChoices)
				{
					statusDict[_evaluatedEvent] += " [NOT LUCKY]";
				}
				if (cull)
				{
					statusDict.Remove(_evaluatedEvent);
				}
				continue;
			}
			
			#endregion

			#region Skip if current is FLOW and element is MINOR is FLOW

			// overriddenMinor marks a Risk event accepted in place of a Minor one. It later forces
			// weight 1 and skips the scale-condition result.
			bool overriddenMinor = false;

			if (nature == EventNature.Minor)
			{
				// Non-minor events can stand in for Minor ones. Good-severity events are rejected
				// outright, since overriddenMinor is still false here.
				if (GConfig.I.AllowMinorBadEventsBasedOnStrength && _evaluatedEvent.Nature != nature)
				{
					if (_evaluatedEvent.Severity == EventSeverity.good)
					{
						if (!overriddenMinor)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [GOOD NOT MINOR]";
							}
							if (cull)
							{
								statusDict.Remove(_evaluatedEvent);
							}
							continue;
						}
					}

					var minorStrength = _evaluatedEvent.MinStrength;
					// Requires incomingPrediction to be non-null on this path.
					var currentStrengthThreat =  scalesHandler.StrengthMeasuredFromDangerOrThreat(incomingPrediction.ScaleDef, incomingPrediction, false, false);
					var maxAllowedStrengthRelativeToCurrent = 2;
					var maxAbsoluteMinorStrength = 2;

					bool isRiskAndCanBeMinor = _evaluatedEvent.Nature == EventNature.Risk && _evaluatedEvent.CanBeMinor;
					bool mrLessOrEqualToMax = minorStrength <= maxAbsoluteMinorStrength;
					bool mrLessOrEqualToCurrentMinusDelta = minorStrength <= currentStrengthThreat - maxAllowedStrengthRelativeToCurrent;
					// Example: current strength 4 gives a limit of 2, so MinStrength 2 passes.
					// Current strength 3 gives a limit of 1, so MinStrength 2 fails. Flow-duration
					// events are then never overridden.
					overriddenMinor = isRiskAndCanBeMinor && mrLessOrEqualToMax && mrLessOrEqualToCurrentMinusDelta;

					if (_evaluatedEvent.Duration == EventDuration.Flow)
					{
						overriddenMinor = false;
					}
				
					if (overriddenMinor == false)
					{
						if (verboseChoices)
						{
							if (!isRiskAndCanBeMinor)
							{
								statusDict[_evaluatedEvent] += " [RISK NOT MINOR, CANNOT BE]";
							}
							else if (!mrLessOrEqualToMax)
							{
								statusDict[_evaluatedEvent] += $" [RISK-MINOR, BUT TOO HIGH STRENGTH {minorStrength}]";
							}
							else if (!mrLessOrEqualToCurrentMinusDelta)
							{
								statusDict[_evaluatedEvent] += $" [RISK-MINOR, BUT CURRENT STRENGTH TOO HIGH {currentStrengthThreat} (max {currentStrengthThreat - maxAllowedStrengthRelativeToCurrent})]";
							}
						}

						if (cull)
						{
							statusDict.Remove(_evaluatedEvent);
						}

						continue;
					}
				}
				else if (_evaluatedEvent.Nature != nature)
				{
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [NOT MINOR]";
					}
					if (cull)
					{
						statusDict.Remove(_evaluatedEvent);
					}
					continue;
				}
			}

			#endregion

			#region Skip if trying risk but NOT-FLOW is LUCKY

			// This if/else-if chain is exclusive. A branch without continue still rejects the
			// event, because only the final else can reach scalePasses or possibilities.
			if (isNext && nature == EventNature.Risk && _evaluatedEvent.Nature == EventNature.Lucky)
			{
				if (verboseChoices)
				{
					statusDict[_evaluatedEvent] += " [LUCKY, WE WANT RISK]";
				}
				if (cull)
				{
					statusDict.Remove(_evaluatedEvent);
				}
			}

			#endregion

			#region Skip if trying risk but NOT-FLOW is MINOR

			else if (isNext && nature == EventNature.Risk && _evaluatedEvent.Nature == EventNature.Minor)
			{
				if (verboseChoices)
				{
					statusDict[_evaluatedEvent] += " [MINOR, WE WANT RISK]";
				}
				if (cull)
				{
					statusDict.Remove(_evaluatedEvent);
				}
			}

			#endregion

			#region nature and weather conditions

			else
			{
				// In fated choices, unless the minor override rule applies, the nature must match
				// exactly. A ToBe request instead accepts any nature except ScaleFlow, Lucky and
				// Minor.
				if (isFated)
				{
					if (!GConfig.I.AllowMinorBadEventsBasedOnStrength || nature != EventNature.Minor)
					{
						#region force wrong nature

						if (nature != EventNature.ToBe && _evaluatedEvent.Nature != nature)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [WRONG NATURE]";
							}
							if (cull)
							{
								statusDict.Remove(_evaluatedEvent);
							}
							continue;
						}
						else if (nature == EventNature.ToBe)
						{
							if (_evaluatedEvent.Nature == EventNature.ScaleFlow)
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [SCALE_FLOW, NOT AS TO_BE]";
								}
								if (cull)
								{
									statusDict.Remove(_evaluatedEvent);
								}
								continue;
							}

							#endregion

							#region force minor/lucky

							else if (_evaluatedEvent.Nature == EventNature.Lucky)
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [LUCKY, NOT AS TO_BE]";
								}
								if (cull)
								{
									statusDict.Remove(_evaluatedEvent);
								}

								continue;
							}
							else if (_evaluatedEvent.Nature == EventNature.Minor)
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [MINOR, NOT AS TO_BE]";
								}
								if (cull)
								{
									statusDict.Remove(_evaluatedEvent);
								}

								continue;
							}

							#endregion
						}
					}
				}

				#region current flow not to be chained
				
				// A next choice never chains into a ScaleFlow event. Like the following branches,
				// it only annotates the status and leaves the entry in place.
				if (isNext && _evaluatedEvent.Nature == EventNature.ScaleFlow)
				{
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [NEXT? NOT FLOW]";
					}
				}
				#endregion

				#region skip weather if one already went away
				else if (!considerAllOthers && _evaluatedEvent.IsWeather())
				{
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [WEATHER ALREADY]";
					}
				}
				#endregion

				#region avoid apocalypse if not taken by chance
				else if (nature != EventNature.Apocalyptic && nature != EventNature.ApocalypticLucky && _evaluatedEvent.IsApocalypse() && !EventChoiceFilters.ignoreApocalypse)
				{
					// Apocalypse events are only taken for Apocalyptic or ApocalypticLucky
					// natures, unless the global filter ignores apocalypse.
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [APOCALYPSE]";
					}
					
					if (cull)
					{
						statusDict.Remove(_evaluatedEvent);
					}
				}
				#endregion

				#region avoid luckyApocalypse if not taken by chance
				else if (nature == EventNature.Lucky && predictionType != PredictionType.Apocalyptic && _evaluatedEvent.luckyApocalypse)
				{
					// For Lucky requests, lucky-apocalypse events are taken only when the
					// prediction type is Apocalyptic, and an Apocalyptic prediction takes only
					// those.
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [IS APOC]";
					}
				}
				else if (nature == EventNature.Lucky && predictionType == PredictionType.Apocalyptic && !_evaluatedEvent.luckyApocalypse)
				{
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [IS NOT APOC]";
					}
				}
				#endregion

				#region skip if event is a chain with a different choice path
				else if  (chosenChoicePath.Exists() && _evaluatedEvent.chainChoicePath.Exists() && _evaluatedEvent.chainChoicePath != chosenChoicePath)
				{
					// Applies only when both the requested path and the event's chain path are
					// set, and they differ.
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [WRONG CHOICE PATH]";
					}
				}
				#endregion

				#region boss event cannot be boss
				else if (forcingBossChoice && !_evaluatedEvent.CanBeBoss)
				{
					// Boss choices need events that can be bosses.
					if (verboseChoices)
					{
						statusDict[_evaluatedEvent] += " [NOT BOSS]";
					}

					if (cull)
					{
						statusDict.Remove(_evaluatedEvent);
					}
				}
				#endregion

				else
				{
					#region boss needs to be boss exclusive if it can be boss and non-boss at the same time.
					// With BossAlwaysExclusive, boss choices also require BossExclusive events
					// that are not ForcedMortal.
					if (forcingBossChoice && BossAlwaysExclusive)
					{
						if (!_evaluatedEvent.BossExclusive || _evaluatedEvent.ForcedMortal)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [NOT BOSS EXLUSIVE OR MORTAL]";
							}
							if (cull)
							{
								statusDict.Remove(_evaluatedEvent);
							}
							continue;
						}
					}
					#endregion

					#region non lucky event must be mortal
					// When the prediction is mortal, non-lucky choices need ForcedMortal events.
					// This reads incomingPrediction without a null check.
					if (nature != EventNature.Lucky && incomingPrediction.Mortal && !_evaluatedEvent.ForcedMortal)
					{
						if (verboseChoices)
						{
							statusDict[_evaluatedEvent] += " [NOT MORTAL]";
						}
						if (cull)
						{
							statusDict.Remove(_evaluatedEvent);
						}
					}
					#endregion

					#region non-boss cannot be boss exclusive
					else if (!forcingBossChoice && _evaluatedEvent.BossExclusive)
					{
						// Outside boss choices, boss-exclusive events are excluded.
						if (verboseChoices)
						{
							statusDict[_evaluatedEvent] += " [BOSS ONLY]";
						}
						if (cull)
						{
							statusDict.Remove(_evaluatedEvent);
						}
					}
					#endregion

					#region skip weather is arriving soon and we are not testing well
					else if (_evaluatedEvent.IsWeather() && !TEST_WEATHERS && IsInWeatherCooldown())
					{
						// Weather events are held back during the weather cooldown unless
						// TEST_WEATHERS is set.
						if (verboseChoices)
						{
							statusDict[_evaluatedEvent] += " [WEATHER ON ALREADY]";
						}
					}
					#endregion

					else
					{
						#region skip direct-chained - should become fated by #20484
						// Only for natures other than Minor and Lucky: fated choices skip
						// direct-chained events and events that are not FateSeeded, unless the
						// direct-chain filter is ignored.
						if (!(nature == EventNature.Minor || nature == EventNature.Lucky))
						{
							if (isFated && _evaluatedEvent.IsDirectChained && !EventChoiceFilters.ignoreDirectChain)
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [DIRECT CANNOT BE FATED *WRONG!!!!*]";
								}
								continue;
							}
							if (isFated && !_evaluatedEvent.FateSeeded && !EventChoiceFilters.ignoreDirectChain)
							{
								Debug.LogError("I GOT A FATED! SHOULD NEVER HAPPEN");
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [THIS CANNOT BE FATED *WRONG!!!!*]";
								}
								continue;
							}
						}
						#endregion

						#region skip for daily unlocks
						
						// With daily unlocks, every mechanic of the event must be unlocked. The
						// first missing mechanic is named in the status.
						if (GConfig.I.enableDailyUnlock)
						{
							var allowed = true;
							
							foreach (var requiredMech in _evaluatedEvent.Mechanics)
							{
								if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked(requiredMech))
								{
									if (verboseChoices)
									{
										statusDict[_evaluatedEvent] += " [" + requiredMech.name.ToUpper() + "]";
									}
									allowed = false;
									break;
								}
							}
							
							if (!allowed)
								continue;
						}
						
						#endregion
						
						#region skip for locks

						// Creates the per-ID save data on first sight, because later steps and the
						// weighting loop index additionalEventDefData directly.
						if (!additionalEventDefData.ContainsKey(_evaluatedEvent.ID))
						{
							additionalEventDefData.Add(_evaluatedEvent.ID, new EventDefinition.SaveData());
						}

						// && binds tighter than ||. An event is chain-locked either when it
						// requires previous tags and none is in saveData.pastTags, or when its
						// saved data reports a chain lock.
						if (_evaluatedEvent.PrevTagRequired && _evaluatedEvent.PrevTags.Length > 0 && !saveData.pastTags.Any(tag => _evaluatedEvent.PrevTags.Contains(tag)) || additionalEventDefData[_evaluatedEvent.ID].IsChainLocked())
						{
							if (!EventChoiceFilters.ignoreChainLocked)
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [CHAIN-LOCKED by tags: " + _evaluatedEvent.PrevTags.ToJoinedString("", "", ", ") + "]";
								}
								continue;
							}
						}

						if (_evaluatedEvent.disableInDemo && GConfig.I.demoEnabled)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [DISABLED IN DEMO]";
							}
						}
						else if (_evaluatedEvent.unique && additionalEventDefData[_evaluatedEvent.ID].HasArrivedOnce)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [UNIQUE ALREADY PASSED]";
							}
						}
						else if (_evaluatedEvent.IsLocked() && !EventChoiceFilters.ignoreLocked)
						{
							if (verboseChoices)
							{
								statusDict[_evaluatedEvent] += " [LOCKED]";
							}
						}
						else
						#endregion
						{
							#region don't allow the chain to route voluntarily to an exclusive path
							// An event is excluded when any pair in exclusiveTagsList or the saved
							// hidden list has the same path root but a different branch. For
							// example, root R with branch A recorded excludes an event at R/B.
							if (!(ignoreExcluded || EventChoiceFilters.ignoreChainExcluded))
							{
								bool exclusive = false;

								for (int i = 0; i < exclusiveTagsList.Count; i++)
								{
									var tagPair = exclusiveTagsList[i];
									if (tagPair.root == _evaluatedEvent.PathRoot && tagPair.branch != _evaluatedEvent.PathBranch)
									{
										exclusive = true;
										break;
									}
								}

								for (var i = 0; i < saveData.hiddenExclTagsList.Count; i++)
								{
									var tagPair = saveData.hiddenExclTagsList[i];
									if (tagPair.root == _evaluatedEvent.PathRoot && tagPair.branch != _evaluatedEvent.PathBranch)
									{
										exclusive = true;
										break;
									}
								}

								if (exclusive)
								{
									if (verboseChoices)
									{
										statusDict[_evaluatedEvent] += " [CH-EXCLUDED]";
									}
									continue;
								}
							}
							#endregion

							#region active event logics
							// Events currently active are not chosen again.
							if (IsInActiveEvents(_evaluatedEvent))
							{
								if (verboseChoices)
								{
									statusDict[_evaluatedEvent] += " [ACTIVE]";
								}
							}
							#endregion

							#region already assigned predictions
							else
							{
								var alreadyPredictedThis = false;
								
								// Skips events already assigned to a queued prediction that also
								// predicted the event itself.
								foreach (var predictedEvent in GetAllPredictionsInQueue())
								{
									if (predictedEvent.PredictedAlsoTheEvent() && predictedEvent.Event == _evaluatedEvent)
									{
										alreadyPredictedThis = true;
										break;
									}
								}

								if (EventChoiceFilters.ignoreAlreadyPredicted || !alreadyPredictedThis)
								{
									#region fallback events to be removed
									// The avoid list is optional. A null or empty list skips this
									// check.
									if (eventsToAvoid.HasElements() && eventsToAvoid.Contains(_evaluatedEvent))
									{
										if (verboseChoices)
										{
											statusDict[_evaluatedEvent] += " [IN TO-AVOID LIST]";
										}
									}
									#endregion

									else
									{
										#region event conditions

										if (!ignoreConstraints)
										{
											string statusString = "";
											// met is true when CheckConstraints fails; the event
											// is then skipped and its status string is appended.
											bool met = !CheckConstraints(_evaluatedEvent, ref statusString);
											if (met)
											{
												if (verboseChoices)
												{
													statusDict[_evaluatedEvent] += "  " + statusString;
												}
												continue;
											}
										}

										// A negative hotness is a cooldown distance. Beyond the
										// configured threshold the event is skipped, except for
										// Apocalyptic predictions. Its hotness advances only on
										// real runs.
										var hotnessDistance = -additionalEventDefData[_evaluatedEvent.ID].hotness;

										if (predictionType != PredictionType.Apocalyptic && hotnessDistance > GConfig.I.eventCooldownZeroThreshold)
										{
											if (verboseChoices)
											{
												statusDict[_evaluatedEvent] +=
													" [ON COOLDOWN]";
											}

											if (!SimulatingFutureEvent)
											{
												additionalEventDefData[_evaluatedEvent.ID].UpdateHotness();
											}
										}
										else
										{
											#endregion

											#region conditions on scales

											var scaleWeight = 0.0f;
											var conditionStatusString = "";

											// A custom prediction replaces incomingPrediction for
											// the scale check and the snowball rule below.
											EventPrediction considered = incomingPrediction;
											if (customPred != null)
												considered = customPred;

											var everythingChecksOut = CheckScaleConditionsWeight(considered, _evaluatedEvent, bonusThreat, ref scaleWeight, ref conditionStatusString, nature);

											_evaluatedEvent.weight = scaleWeight;

											if (overriddenMinor)
											{
												_evaluatedEvent.weight = 1.0f;
												everythingChecksOut = true;
											}

											// Risk events fizzle when their main scale's threat,
											// boss included, is zero and there is no bonus threat.
											// Events with an isAny main class are exempt.
											if (FIZZLE_AT_ZERO_THREAT)
											{
												if (everythingChecksOut)
												{
													if (_evaluatedEvent.Nature == EventNature.Risk)
													{
														if (!_evaluatedEvent.GetMainClass().isAny && ScalesHandler.I.ThreatWithBoss(_evaluatedEvent.MainCondition.scale, false) == 0 && bonusThreat == 0)
														{
															conditionStatusString = "Risk with scales at zero";
															everythingChecksOut = false;
														}
													}
												}
											}

											// A failed scale check drops the event entirely. It
											// goes to neither scalePasses nor possibilities.
											if (!everythingChecksOut)
											{
												if (verboseChoices)
												{
													statusDict[_evaluatedEvent] += " [SCALES - " + conditionStatusString + "]";
													weightDict[_evaluatedEvent] = 0.0f;
												}
											}
											else if (GConfig.I.PreferEventsThatChainAtLowDepth && !forcingBossChoice && nature != EventNature.Lucky && nature != EventNature.Minor && chainDepth <= 1 && !_evaluatedEvent.CanNextChain && !EventChoiceFilters.ignoreDirectChain)
											{
												if (verboseChoices)
												{
													statusDict[_evaluatedEvent] += $" [PREFER EVENTS THAT CHAIN (depth is {chainDepth}) (fallback)]";
													weightDict[_evaluatedEvent] = 0.0f;
												}
												fallbackEvents.Add(_evaluatedEvent);
												possibilities.Add(_evaluatedEvent);
											}
											else
											{
												#endregion

												// At depth 0, Risk Flow events are dropped unless
												// snowballing is allowed for a circumstantial
												// prediction or a boss prediction.
												if (chainDepth == 0)
												{
													if (_evaluatedEvent.Nature == EventNature.Risk && _evaluatedEvent.Duration == EventDuration.Flow)
													{
														if (!CircumstantialCanSnowball || considered.PredictionType != PredictionType.Circumstantial)
														{
															if (!BossCanSnowball || !considered.Boss)
															{
																if (verboseChoices)
																{
																	statusDict[_evaluatedEvent] += $" [NO SNOWBALL AT DEPTH 0]";
																	weightDict[_evaluatedEvent] = 0.0f;
																}
										
																_evaluatedEvent.weight = 0.0f;
																continue;
															}
														}
													}
												}

												// Fallback-only events never enter scalePasses
												// directly. They are used only when the main pool is
												// empty.
												if (_evaluatedEvent.IsFallback)
												{
													fallbackEvents.Add(_evaluatedEvent);

													possibilities.Add(_evaluatedEvent);
													
													if (verboseChoices)
													{
														statusDict[_evaluatedEvent] += " [ONLY FALLBACK (fallback)]";
														weightDict[_evaluatedEvent] = 0.0f;
													}
												}
												else
												{
													scalePasses.Add(_evaluatedEvent);
												}
											}
										}
									}
								}
								else
								{
									if (verboseChoices)
									{
										statusDict[_evaluatedEvent] += " [ALREADY PREDICTED]";
									}
								}
							}
							#endregion
						}
					}
				}
			}
			#endregion
		}

		// Avoid merging if none of the weakest
		var evaList = new List<EventDefinition>();
		// Merge groups hold events that share an ID, share a non-zero mergedWithEventID, or point
		// to each other's ID. Only one random member of each group survives.
		var mergeList = new List<EventDefinition>();
		var noMergeList = new List<EventDefinition>();

		foreach (var ev in scalePasses)
		{
			if (evaList.Contains(ev))
				continue;

			if (noMergeList.Contains(ev))
				continue;

			mergeList.Clear();

			foreach (var otherEv in scalePasses)
			{
				if (otherEv.ID == ev.ID || (otherEv.mergedWithEventID == ev.mergedWithEventID && otherEv.mergedWithEventID != 0) ||
				    otherEv.mergedWithEventID == ev.ID || ev.mergedWithEventID == otherEv.ID)
				{
					mergeList.Add(otherEv);
				}
			}

			// A group is skipped when its first member is already kept. Otherwise one member is
			// picked at random and the rest are zero-weighted and recorded in evaList, so the
			// outer loop skips them.
			if (mergeList.Count > 1 && !noMergeList.Contains(mergeList[0]))
			{
				var selected = RandomUtilities.ChooseOne(mergeList, true);

				if (!noMergeList.Contains(selected))
					noMergeList.Add(selected);

				foreach (var otherEv in mergeList)
				{
					if (otherEv.ID != selected.ID)
					{
						evaList.Add(otherEv);

						otherEv.weight = 0.0f;

						if (verboseChoices)
						{
							statusDict[otherEv] += " [MERGED]";
							weightDict[otherEv] = 0.0f;
						}
					}
				}
			}
			else
			{
				// No other events to merge. Just add this single one
				if (!noMergeList.Contains(ev))
				{
					noMergeList.Add(ev);
				}
			}
		}

		// From here on the pool is only the kept events: one per merge group plus singletons.
		scalePasses = noMergeList;

		// Revert to fallback events and empty passes 
		if (scalePasses.Count == 0)
		{
			if (DConfig.I.eventChoiceVerbose)
			{
				Debug.LogWarning("Filtered events list is EMPTY!");
			}
			
			// Uses the fallback events with the highest threat midpoint. Ranges (1,3) and (2,4)
			// have midpoints 2 and 3, so only the second is kept, with weight 1.
			if (GConfig.I.RevertToLowerScaleThreats && fallbackEvents.Count > 0)
			{
				
				float highestThreat = fallbackEvents.Max(x => (x.MainCondition.MinThreat + x.MainCondition.MaxThreat) / 2f);
				Debug.LogWarning($"Using fallback events instead, with highest avg threat being {highestThreat}");
				
				var possiblePasses = fallbackEvents.Where(x => Math.Abs((x.MainCondition.MinThreat + x.MainCondition.MaxThreat) / 2f - highestThreat) < 0.0001f);				
				scalePasses.AddRange(possiblePasses);
				
				Debug.LogWarning($"We found {scalePasses.Count} available maximum threat events");
				
				for (int i = 0; i < scalePasses.Count; i++)
				{
					scalePasses[i].weight = 1.0f;
				}

				Debug.LogError(
					"We are reverting to FALLBACK events (in-threat, or with weak-filters). May not be ideal for UX!\nNote that it is OK if this is to avoid depth-chaining blocks.");
			}

			// An empty next pool retries the whole call as fated, with the same arguments and
			// forcedFated set to true.
			if (isNext && scalePasses.Count == 0)
			{
				DLog("NEXT event unavailable. Revert to FATED");
				return ChooseNewEvents(chosenClass, nature, ignoreConstraints, ignoreDelta, ignoreExcluded, previousEvent, mustFindIt, nEvents, chosenChoicePath, eventsToAvoid, bonusThreat, chainDepth, predictionType, true);
			}
			
			// With nothing left, the choice is aborted and the stub event is returned instead of
			// an empty list.
			if (scalePasses.Count == 0)
			{
				AbortChooseEvent(chosenClass, nature, null, mustFindIt);
				if (verboseChoices)
				{
					PrintStatus(log, statusDict);
				}

				result.Add(stubEvent);
				return result;
			}
		}

		// Danger or protection, and strength, come from incomingPrediction. Both are 0 when there
		// is no prediction.
		float currentStrength = incomingPrediction != null ? scalesHandler.GetDangerOrProtectionValue(incomingPrediction.ScaleDef, incomingPrediction, nature == EventNature.Lucky) : 0.0f;
		int forcedCurrentThreat = incomingPrediction != null ? scalesHandler.StrengthMeasuredFromDangerOrThreat(incomingPrediction.ScaleDef, incomingPrediction, nature == EventNature.Lucky, true) : 0;
		forcedStrength = 0;

		// A lucky boss prediction takes the current season period index as its strength.
		if (incomingPrediction != null && incomingPrediction.Boss && nature == EventNature.Lucky)
		{
			var seasonPeriod = MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(Game.CurrentDay);
			var seasonIndex = Array.IndexOf(MonoSingleton<YearController>.I.SeasonSequence.Periods, seasonPeriod);
			var forcedThreat = seasonIndex;

			Debug.Log($"Converting BOON event to CURRENT PAGE: {forcedThreat}");

			forcedCurrentThreat = forcedThreat;
			forcedStrength = forcedCurrentThreat;
		}

		if (TConfig.I.forcedBossChoice)
		{
			forcedCurrentThreat = TConfig.I.ForcedEventStrength;
			forcedStrength = forcedCurrentThreat;
		}

		// Apocalyptic natures use the maximum scale value. forcedStrength keeps this value because
		// the cap below changes only forcedCurrentThreat.
		if (nature == EventNature.Apocalyptic || nature == EventNature.ApocalypticLucky)
		{
			forcedCurrentThreat = Config.MAX_SCALE_VALUE;
			forcedStrength = forcedCurrentThreat;
		}

		if (incomingPrediction != null)
		{
			// Only mortal predictions reach MAX_THREAT_FOR_STRENGTH. Every other value is capped
			// one below it.
			if (incomingPrediction.Mortal)
			{
				Debug.Log("Converting MORTAL event to MAX STRENGTH");
				forcedCurrentThreat = Config.MAX_THREAT_FOR_STRENGTH;
			}
			else
			{
				forcedCurrentThreat = Mathf.Min(forcedCurrentThreat, Config.MAX_THREAT_FOR_STRENGTH - 1);
			}
		}

		// With chaotic events the strength is rolled at random. The exception is a lucky boss at
		// season index 6, and a lucky boss roll of 6 drops to 5. incomingPrediction is
		// dereferenced without a null check here.
		if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChaoticEvents))
		{
			var always = true;
			
			if (incomingPrediction.Boss && nature == EventNature.Lucky)
			{
				var seasonPeriod = MonoSingleton<YearController>.I.SeasonSequence.PeriodAt(Game.CurrentDay);
				var seasonIndex = Array.IndexOf(MonoSingleton<YearController>.I.SeasonSequence.Periods, seasonPeriod);

				if (seasonIndex == 6)
				{
					always = false;
				}
			}

			if (always)
			{
				forcedCurrentThreat = CRandom.I.IntControlled(1, Config.MAX_THREAT_FOR_STRENGTH);
				if (incomingPrediction.Boss && nature == EventNature.Lucky)
				{
					if (forcedCurrentThreat == 6)
					{
						forcedCurrentThreat--;
					}
				}
			}
		}

		string natureChainStrengthStr = $" [Day {Game.CurrentDay} {chosenClass?.name}, Nature: {nature}, PredType: {predictionType}, Strength: {forcedCurrentThreat}, Danger/Prot {currentStrength} - {(isFated ? "fated" : "after " + previousEvent.name)}]\n";

		log += natureChainStrengthStr;

		float sumWeights = 0.0f;

		// Each passing event's scale weight is turned into its final selection weight by the steps
		// below.
		for (int i = scalePasses.Count - 1; i >= 0; i--)
		{
			var current = scalePasses[i];
			float currentWeight = 0.0f;

			currentWeight = current.weight;
			if (verboseChoices & verboseWeights)
			{
				statusDict[current] += $" W scales: {currentWeight:F2}";
			}

			#region Block circumstantial events based on traits on the element
			// Each attracting, repelling or immune trait adds 0.1 × ProbabilityBonus. Weather
			// chance effects and elder pairs add their values for matching traits. The weight is
			// then scaled by 1 + sum and clamped at 0. Weight 2 with two traits of bonus 3 gives 2
			// × 1.6 = 3.2.
			if (currentWeight > 0.0f)
			{
				var chanceToTraitMultiplier = 0.0f;

				foreach (var trait in chanceAffectingTraits)
				{
					if (trait.AttractsEvent(current))
					{
						chanceToTraitMultiplier += 0.1f * trait.trait.ProbabilityBonus;
					}
					else if (trait.RepelsEvent(current) || trait.ImmuneToEvent(current))
					{
						chanceToTraitMultiplier += 0.1f * trait.trait.ProbabilityBonus;
					}
				}

				if (currentWeatherEventLogic != null)
				{
					foreach (var effect in currentWeatherEventLogic.Effects)
					{
						if (effect is ChangeEventChanceEventEffect ChangeEventChanceEventEffect)
						{
							if (current.traits.Any(tr => tr.ID == ChangeEventChanceEventEffect.Trait.ID))
							{
								chanceToTraitMultiplier += ChangeEventChanceEventEffect.Chance;
							}
						}
					}
				}

				var traits = Game.I.elderDefinitionHandler.GetTraitsFast<EventsChanceElderTrait>();

				foreach (var t in traits)
				{
					foreach (var pair in (t as EventsChanceElderTrait).Pairs)
					{
						if (current.traits.Any(tr => tr.ID == pair.Trait.ID))
						{
							chanceToTraitMultiplier += pair.Value;
						}
					}
				}
				
				currentWeight *= (1.0f + chanceToTraitMultiplier);
				currentWeight = Mathf.Max(currentWeight, 0.0F);

				if (verboseChoices & verboseWeights)
				{
					statusDict[current] += $" W attracts: +{chanceToTraitMultiplier:F2} ({currentWeight:F2})";
				}
			}
			#endregion

			#region Next Nature Reactions
			// Next choices scale Risk events by EventNatureWeight_Risk. Weight 2 with a factor of
			// 1.5 gains 1, giving 3.
			if (currentWeight > 0.0f)
			{
				if (isNext)
				{
					float natureBonus = 0.0f;
					if (current.Nature == global::EventNature.Risk)
					{
						natureBonus = currentWeight * (GConfig.I.EventNatureWeight_Risk - 1.0f);
					}
					else
					{
						natureBonus = 0.0f;
					}

					currentWeight += natureBonus;

					if (verboseChoices & verboseWeights)
					{
						statusDict[current] += $" W nature: +{natureBonus:F2} ({currentWeight:F2})";
					}
				}
			}
			#endregion

			#region Final Rarity Reaction

			var finalCurrentRarityMultiplier = current.RarityMultiplier;

			// Boss choices cap the rarity multiplier of non-exclusive events at that of rarity 4.
			// Chaotic events neutralize rarity entirely.
			if (forcingBossChoice && !current.BossExclusive)
			{
				finalCurrentRarityMultiplier = Mathf.Min(finalCurrentRarityMultiplier, EventDefinition.RarityToMultiplier(4));
			}

			if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChaoticEvents))
			{
				finalCurrentRarityMultiplier = 1.0f;
			}

			{
				var lastWeight = currentWeight;
				currentWeight *= finalCurrentRarityMultiplier;
				var current_current_sum = currentWeight - lastWeight;
				currentWeight = Mathf.Max(currentWeight, 0.0F);

				if (verboseChoices & verboseWeights)
				{
					statusDict[current] += $"  W rarity({current.rarity}): {current_current_sum:F2} ({currentWeight:F2})";
				}
			}
			#endregion

			#region Calculate cooldown based weight and update hotness

			// Cooldown: past the threshold the weight becomes 0, and a positive distance divides
			// it by distance + 1, so hotness -2 divides by 3. A positive hotness multiplies the
			// weight instead.
			if (currentWeight > 0.0f)
			{
				var lastChosenOf = additionalEventDefData[current.ID].hotness;
				var hotnessDistance = -lastChosenOf;
				var lastWeight = currentWeight;

				if (hotnessDistance > GConfig.I.eventCooldownZeroThreshold)
				{
					currentWeight = 0.0f;
				}
				else if (hotnessDistance > 0)
				{
					currentWeight /= (hotnessDistance + 1);
				}
				else if (lastChosenOf > 0)
				{
					currentWeight *= lastChosenOf;
				}

				var current_current_sum = currentWeight - lastWeight;

				if (verboseChoices & verboseWeights)
				{
					statusDict[current] += $" W hot({lastChosenOf}) {current_current_sum:F2} ({currentWeight:F2})";
				}
			}

			// Hotness advances for every pool event, whatever its weight. Unlike the cooldown
			// branch above, this call is not guarded by SimulatingFutureEvent.
			additionalEventDefData[current.ID].UpdateHotness();
			#endregion

			#region Check No-Pass History
			// Events that have already arrived keep 20% of their weight, so 5 becomes 1.
			if (additionalEventDefData[current.ID].HasArrivedOnce)
			{
				var lastWeight = currentWeight;
				currentWeight *= 0.2f;
				var current_current_sum = currentWeight - lastWeight;

				if (verboseChoices & verboseWeights)
				{
					statusDict[current] += $" seen {current_current_sum:F2} ({currentWeight:F2})";
				}
			}
			#endregion

			// Zero-weight events are kept as recoverable possibilities for the selection loop.
			if (currentWeight == 0.0f)
			{
				possibilities.Add(current);
			}
			
			sumWeights += currentWeight;

			if (verboseChoices)
			{
				statusDict[current] += $"  W TOT: {currentWeight:F2}".PadLeft(10);
				weightDict[current] = currentWeight;
			}

			if (verboseChoices && printStatuses)
			{
				// Only for status printing. It instantiates nothing and reads the estimated action
				// value from the prefab's EventLogic.
				var eventLogic = current.EventLogicPrefab.GetComponent<EventLogic>();
				var instanceThreat = current.CurrentThreatForParametric;
				statusDict[current] +=
					$" \tEAV: {eventLogic.EstimatedActionValue(instanceThreat, 0, true, false)}";
			}

			// The weight is stored on the shared definition because the weighted selection reads
			// ev.weight.
			current.weight = currentWeight;
		}

		// Zero-weight events are already in possibilities, so the main draw sees only positive
		// weights.
		scalePasses.RemoveAll(x => x.weight == 0);

		// Do Selection
		var found = true;
		var attempted = false;
		result.Clear();

		// Draws nEvents by weight. When the pool empties, it switches once to possibilities,
		// giving each weight 1. Events that fail the lazy execution check are removed from both
		// the result and the pool. The loop ends on a non-empty result or a second empty pool.
		do
		{
			if (scalePasses.Count == 0)
			{
				if (attempted)
				{
					break;
				}

				attempted = true;
				if (DConfig.I.eventChoiceVerbose)
				{
					Debug.LogWarning("Resorting to recuperable events: " + possibilities.Count);
				}
				
				scalePasses = possibilities;

				for (int i = 0; i < scalePasses.Count; i++)
				{
					scalePasses[i].weight = 1.0f;
				}

				sumWeights = scalePasses.Count;
			}

			result = RandomUtilities.WeightedSelectN<EventDefinition>(scalePasses.ToArray(), ev => ev.weight, true, nEvents);
			found = true;

			if (!ignoreConstraints)
			{
				for (int i = result.Count - 1; i >= 0; i--)
				{
					string m_StatusString;

					if (!CreateEventLogicPrefab(result[i]).JustCheckExecution(out m_StatusString, false))
					{
						// Conditions not met
						if (verboseChoices)
						{
							statusDict[result[i]] += " LAZY EXEC CHECK (" + m_StatusString + ")";
						}

						// Try another event
						sumWeights -= result[i].weight;
						scalePasses.Remove(result[i]);
						result.RemoveAt(i);
					}
				}
			}

			// Verify selection
			if (!result.HasElements())
			{
				found = false;
			}
		}
		while (!found);

		// A next choice that found nothing retries as fated, just like the empty-pool case above.
		if (isNext && !found)
		{
			DLog("NEXT event unavailable. Revert to FATED");
			return ChooseNewEvents(chosenClass, nature, ignoreConstraints, ignoreDelta, ignoreExcluded, previousEvent, mustFindIt, nEvents, chosenChoicePath, eventsToAvoid, bonusThreat, chainDepth, predictionType, true);
		}

		// With no result, the choice is aborted and the stub event is returned.
		if (!result.HasElements())
		{
			if (verboseChoices)
			{
				log = "No event found at the end!\n" + log;
			}
			AbortChooseEvent(chosenClass, nature, null, mustFindIt);

			if (verboseChoices)
			{
				PrintStatus(log, statusDict);
			}

			result.Add(stubEvent);
			return result;
		}

		if (verboseChoices)
		{
			log = "(N: " + result.Count + ": " + result.ToJoinedString("", "", ", ") + ") " + log;
		}

		if (verboseChoices)
		{
			PrintStatus(log, statusDict);
		}

		// Selection counters are split between real and simulated runs, like the consideration
		// counters.
		foreach (var element in result)
		{
			if (!SimulatingFutureEvent)
			{
				element.NSelected++;
			}
			else
			{
				element.NSelectedFake++;
			}
		}

		// The prediction records the danger truncated to an int (3.7 becomes 3) and the final
		// strength used for the event.
		if (incomingPrediction != null)
		{
			incomingPrediction.saveData.ArrivalDanger = (int) currentStrength;
			incomingPrediction.saveData.ArrivalStrength = forcedCurrentThreat;
			
			Debug.Log($"THREAT assigned for prediction {incomingPrediction}: {forcedCurrentThreat}");
		}

		return result;
	}
}
