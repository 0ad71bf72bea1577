/*
 * Runs the default outcome of a data-driven event: after an optional narration, it unlocks the
 * event's relative chains and, unless a guard stops it, schedules follow-up "next" predictions.
 * Perform drives UnlockChainsCO, which decides how many follow-ups to make, and
 * NextEventPredictionCO, which first counts the free future slots and then creates that many
 * predictions while an elder vision plays. Each created prediction links back to its source and is
 * kept in ChainedToPredictions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#region

using UnityEngine;

#endregion

public class DataDrivenEventEffect : VoidEventEffect {
    public override EffectType EffectType => EffectType.NONE;

    public override GameDefinitionType SelectionType => GameDefinitionType.NONE;

    /// <summary>
    /// Appended to in NextEventPredictionCO and never cleared in this class.
    /// </summary>
    public List<EventPrediction> ChainedToPredictions = new List<EventPrediction>();

    /// <summary>
    /// Natures counted when checking whether an event of the same class is already coming up on a
    /// candidate day; a match stops further follow-ups.
    /// </summary>
    private static EventNature[] naturesToConsiderForNext = new[] {
        EventNature.Risk, EventNature.ToBe, EventNature.Boss, EventNature.Season, EventNature.ScaleFlow,
        EventNature.Apocalyptic, EventNature.Deadly
    };

    /// <summary>
    ///     Normal effect behaviour: unlocks link chains and generates the following events according to the specific event
    ///     chain, if it's a choice
    /// </summary>
    public override IEnumerator Perform(List<VoidGameElement> targets) {
        // The definition comes from the EventLogic component on the same object, so this effect
        // must sit beside one.
        var eLogic    = GetComponent<EventLogic>();
        var eDef      = eLogic.GetEventDefinition();
        var eventName = eDef.name;

        // The narration plays only when narrations are enabled and a localization key of tutorial_
        // plus the event's asset name exists.
        if (GConfig.I.enableNarrations && Cat.Localization.LocalizationEngine.HasKey($"tutorial_{eventName}")) {
            yield return Game.I.GameCutscenesHandler.ShowCutMessage(GameCutscenesHandler.CutTarget.None, eventName);
        }

        // Target UIDs are saved before chaining, so they are stored even when a guard below ends
        // chaining early.
        eLogic.Prediction.saveData.targetUIDs = eLogic.GetTargetUIDS().ToArray();
        if (eDef.isChoice) {
            var choiceEffect = eLogic.GetComponent<PoseChoiceEventEffect>();
            // Choice events unlock only the chosen path's chains; if no choice was made, the error
            // is logged and all relative chains are unlocked instead.
            if (choiceEffect.HasChosen) {
                yield return UnlockChainsCO(choiceEffect.chosenChoice);
            } else {
                Debug.LogError("ERROR - CHOICE HAS NOT BEEN MADE YET, SHOULD ALWAYS BE MADE BEFORE THIS!");
                yield return UnlockChainsCO();
            }
        } else {
            yield return UnlockChainsCO();
        }

        Game.I.eventController.AddExclusiveBranching(eDef, false);
    }

    /// <summary>
    ///     This will unlock all relative chains items
    ///     Then will generate NEXT EVENTS if it is not a boss already
    /// </summary>
    IEnumerator UnlockChainsCO(EventChoice chosenChoice = null) {
        // Relative chains are unlocked first and unconditionally; the guards after that decide
        // only whether follow-up predictions are generated.
        var eLogic   = GetComponent<EventLogic>();
        var eDef     = eLogic.GetEventDefinition();
        var ePred    = eLogic.Prediction;
        var allIndep = eDef.GetChainedEventsBy(EventChainType.Relative);

        // With a choice, only chains whose non-empty chainChoicePath equals the choice's path
        // stay; chains with an empty path are dropped.
        if (chosenChoice != null) {
            allIndep = allIndep.LWhere(x => {
                return !string.IsNullOrEmpty(x.chainChoicePath) && x.chainChoicePath == chosenChoice.ChoicePath;
            });
        }

        foreach (var chainDef in allIndep) {
            if (DConfig.I.eventChainVerbose) {
                Debug.Log($"[DataDriven] Relative-chain event {chainDef.name}");
            }

            Game.I.eventController.SetRelativeChainUnlocked(chainDef);
        }

        if (TConfig.I.IsTestingEvents) {
            yield break;
        }

        if (Game.I.WeJustStartedNewGame()) {
            yield break;
        } //the chains are handled elsewhere at the beginning of the game

        if (eDef.IsApocalypse()) {
            yield break;
        } //apocalypses cannot pass a seed

        if (ePred.Boss) {
            yield break;
        } //bosses cannot pass a seed

        if (eDef.IsMinor) {
            yield break;
        } //minors can never generate NEXTs

        // Example: with MaxChainDepth 3 and the limit enabled, a prediction at depth 3 stops here;
        // in year 0 on prophecy page 0 with ReduceChainDepthAtFirstYear set, depth 1 already
        // stops.
        var maxChainDepth  = GConfig.I.MaxChainDepth;
        var isYear0PageOne = YearController.YearFromAbsDay(Game.CurrentDay) == 0 && EventsTreeMenu.CurrentProphecyPage == 0;
        if (EventController.ReduceChainDepthAtFirstYear && isYear0PageOne) {
            maxChainDepth = 1;
        }

        if (GConfig.I.LimitChainDepth && eLogic.Prediction.saveData.ChainDepth >= maxChainDepth && eLogic.CanLimitChainDepth) {
            if (DConfig.I.eventChainVerbose) {
                Debug.Log($"[NEXT] No more events generated. Reached chain depth {eLogic.Prediction.saveData.ChainDepth}");
            }

            yield break;
        }

        // Fake and internal events get 0; a NextNumber of 0 becomes 1 when AlwaysFateChainEvents
        // is set; otherwise NextNumber is the default, replaced by the first matching branch
        // below.
        var nNexts = 0;
        if (!eDef.isFake && !eDef.isInternal) {
            if (eDef.NextNumber == 0 && GConfig.I.AlwaysFateChainEvents) {
                nNexts = 1;
            }
            else {
                nNexts = eDef.NextNumber;
                // Branch order matters: a lucky weather takes NextNumber_WeatherGood ahead of the
                // short and plain weather branches, and the Lucky branch giving 0 is reached only
                // by events that are neither weather nor season.
                if (eDef.Nature == default(EventNature)) {
                    nNexts = EventController.OMENS_CAN_CHAIN ? GConfig.I.NextNumber_DoomFlow : 0;
                }
                else if (eDef.Duration == EventDuration.Flow && eDef.IsRisk()) {
                    nNexts = GConfig.I.NextNumber_SnowballFlow;
                }
                else if (eDef.IsWeather() && eDef.IsLucky()) {
                    nNexts = GConfig.I.NextNumber_WeatherGood;
                }
                else if (eDef.Duration == EventDuration.WeatherShort) {
                    nNexts = GConfig.I.NextNumber_WeatherShorts;
                }
                else if (eDef.IsWeather()) {
                    nNexts = GConfig.I.NextNumber_Weathers;
                }
                else if (eDef.IsSeason()) {
                    if (eDef.season == Season.APOCALYPSE) {
                        nNexts = 0;
                    }
                    else {
                        nNexts = GConfig.I.NextNumber_Seasons;
                    }
                }
                else if (eDef.Nature == EventNature.Lucky) {
                    nNexts = 0;
                }
            }
        }

        // These prediction-level flags override every count computed above.
        if (ePred.IsMinor) {
            nNexts = 0;
        }

        if (ePred.cannotChain) {
            if (DConfig.I.eventChainVerbose) {
                Debug.Log("[NEXT] No CHAIN for this prediction (probably the start)");
            }

            nNexts = 0;
        }

        if (DConfig.I.eventChainVerbose) {
            Debug.Log($"[NEXT] Event {ePred.GetAvailableName()} Chaining with {nNexts} events");
        }

        yield return NextEventPredictionCO(nNexts, ePred, chosenChoice);
    }

    /// <summary>
    /// Works in two passes: the first finds how many consecutive follow-up slots are free, and the
    /// second creates that many predictions, stopping early if no next event is found.
    /// </summary>
    IEnumerator NextEventPredictionCO(int nNexts, EventPrediction ePrediction, EventChoice chosenChoice = null) {
        if (nNexts == 0) {
            yield break;
        }

        if (DConfig.I.eventChainVerbose) {
            Debug.Log($"[NEXT] trying to generate {nNexts} next events");
        }

        var chosenChoicePath = chosenChoice.NotNull() ? chosenChoice.ChoicePath : "";

        var generateUpTo = 0;
        for (var iNext = 0; iNext < nNexts; iNext++) {
            // Slot i lies (1 + i) times the turn gap from today: a gap of 4 on day 10 gives days
            // 14, 18 and 22. For ScaleFlow the first slot uses Flows and later slots use Flows2,
            // so gaps of 3 and 5 give days 13 and 20.
            var turns    = (1 + iNext) * ChainPredictionTurns(ePrediction.Event, iNext);
            var nextDays = Game.CurrentDay + turns;
            // The day adjusted here is used only for the blocking checks; checking stops at the
            // first blocked slot.
            nextDays = Game.I.eventController.FixDayAvoidingOtherEvents(nextDays);

            if (Game.I.eventController.EventComingUpFor(ePrediction.eventClass, naturesToConsiderForNext, nextDays)) {
                Debug.LogWarning($"[NEXT] No NEXT generated at turn {nextDays}, as we already have events coming up. Stop generating.");
                break;
            }

            // A boss of the same scale blocks slots from BossPredictionTurns days before its
            // arrival; any boss blocks slots on or after its arrival day.
            var bossPrediction = Game.I.eventController.NextBossPred;
            if (bossPrediction != null
             && bossPrediction.ScaleDef == ePrediction.Event.GetMainClass().scale
             && nextDays >= bossPrediction.PredictedArrivalTurn - GConfig.BossPredictionTurns) {
                Debug.LogWarning($"[NEXT] No NEXT generated at turn {nextDays}, as there is a Boss event at {bossPrediction.PredictedArrivalTurn}. Stop generating.");
                break;
            }

            if (bossPrediction != null && nextDays >= bossPrediction.PredictedArrivalTurn) {
                Debug.LogWarning($"[NEXT] No NEXT generated at turn {nextDays}, as there is a change of page after {bossPrediction.PredictedArrivalTurn}. Stop generating.");
                break;
            }

            generateUpTo++;
        }

        if (generateUpTo == 0) {
            yield break;
        }

        // The vision is skipped in fast-pass and skip-cutscene modes, but StopVision below still
        // runs, including after a break in the creation loop.
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims && !TConfig.I.SkipCutscenes) {
            yield return Game.I.elder.StartVision();
        }

        var chosenEventsList = new List<EventDefinition>();
        for (var iNext = 0; iNext < generateUpTo; iNext++) {
            // Turns are rebuilt with the first pass's formula, and the prediction receives this
            // offset relative to today.
            var turns    = (1 + iNext) * ChainPredictionTurns(ePrediction.Event, iNext);
            var nextDays = Game.CurrentDay + turns;
            Debug.LogWarning($"[NEXT] Generated at turn {nextDays}");
            var ptype = PredictionType.Risk;

            EventDefinition chosen = null;
            EventPrediction pred;
            if (!GConfig.I.DangerDefinesEventStrength) {
                // Definitions already picked in this batch are passed to ChooseNextEvent along
                // with the chain depth and nature.
                chosen = Game.I.eventController.ChooseNextEvent(ePrediction, ePrediction.Event, chosenChoicePath,
                        chosenEventsList, ePrediction.saveData.ChainDepth, ePrediction.nature);
                // A fake definition means nothing fit; the remaining slots are abandoned, and the
                // predictions already added stay.
                if (chosen.isFake) {
                    if (DConfig.I.eventChainVerbose) {
                        Debug.Log($"[NEXT] Prophecy NEXT found NOTHING");
                    }

                    break;
                }

                if (DConfig.I.eventChainVerbose) {
                    Debug.Log($"[NEXT] Prophecy NEXT chosen {chosen.name}");
                }

                chosenEventsList.Add(chosen);

                pred = new EventPrediction(turns, chosen, ptype);
            }
            else {
                // When danger defines strength, no concrete event is chosen, and the prediction
                // keeps the source's event class with nature ToBe.
                pred = new EventPrediction(turns, ePrediction.eventClass, EventNature.ToBe, ptype);
                pred.CheckConversionToMortal();
            }

            pred.ChainedFromPrediction = ePrediction;
            ChainedToPredictions.Add(pred);
            // Predictions are added one at a time, each waiting for the controller's coroutine.
            yield return Game.I.eventController.DirectAddNewPredictionCO(pred);
        }

        yield return Game.I.elder.StopVision();
    }

    /// <summary>
    /// The weather gap applies to any weather whatever its nature; natures not listed, such as
    /// Boss, ToBe or Deadly, throw.
    /// </summary>
    int ChainPredictionTurns(EventDefinition ev, int iNext) {
        if (ev.IsWeather()) {
            return GConfig.I.ChainPredictionTurns_Weathers;
        }

        switch (ev.Nature) {
            case EventNature.ScaleFlow:
                if (iNext == 0) {
                    return GConfig.I.ChainPredictionTurns_Flows;
                }

                return GConfig.I.ChainPredictionTurns_Flows2;

            case EventNature.Risk:
            case EventNature.Apocalyptic:
            case EventNature.Lucky:
            case EventNature.Minor:
            case EventNature.ApocalypticLucky: return GConfig.I.ChainPredictionTurns_Risks;
            case EventNature.Season:           return GConfig.I.ChainPredictionTurns_Seasons;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
