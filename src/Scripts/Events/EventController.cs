/*
 * Builds the game's whole prediction schedule at start, checks it, and offers small lookup helpers
 * over the pending predictions. GenerateDestinyVisions first collects anchor days into
 * turnsOfFirsts. It then walks those anchors and, for each, places a boss, the bootstrap event, an
 * omen or a random ToBe event. When SEPARATE_OMENS is set, it also fills the days up to the next
 * anchor with omens and follow-up risks drawn from per-scale tick lists. Three pieces of state
 * carry between steps: the seeded map of classes allowed for random picks, the scaleTicks lists
 * that shrink as omens are placed, and nextPredictionsList, which every collision check reads as
 * it stands at that moment. Because of that, the order in which predictions are queued changes
 * what later steps accept.
 */
using Cat;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class EventController : MonoBehaviour, IClearable, ISaveable
{
    /// <summary>
    /// Runs in three phases: it collects anchor days, places one prediction per anchor (with
    /// optional omen and risk filling between anchors), then compares omen counts with scale
    /// targets and appends the apocalypse predictions. Every accepted prediction gets InitDestiny
    /// before it goes to AddToPredictionQueue.
    /// </summary>
    private void GenerateDestinyVisions()
    {
        // Local functions (we didn't use lambdas because of GC alloc on delegate)
        int ToTurnsBeforeArrival(int day)
        {
            return day - (TConfig.I.StartDay + 1);
        }

        // Inverse of ToTurnsBeforeArrival. With StartDay 0, 39 turns maps back to day 40. The
        // boss-window checks use it to turn prediction offsets back into days for IsBossDay.
        int ToDay(int turnsBeforeArrival)
        {
            return turnsBeforeArrival + (TConfig.I.StartDay + 1);
        }

        // Holds the classes that random picks may choose from. Every gameplay class starts at
        // false. The scenario's bootstrap class, Heat and Cold are enabled straight away, and
        // other classes become true once a prediction of theirs has been placed.
        Dictionary<EventClass, bool> seeded = new Dictionary<EventClass, bool>();
        for (int i = 0; i < gameplayClassesList.Count; i++)
        {
            EventClass evenClass = this.gameplayClassesList[i];
            seeded[evenClass] = false;
        }
        seeded[Game.I.scalesHandler.chosenScenario.BootstrapClass] = true; //bootstrap
        seeded[HeatClass] = true;
        seeded[ColdClass] = true;

        // Counts the regular anchor slots as the span from the start offset to the apocalypse day,
        // divided by the interval, plus one for slot 0. Example: apocalypse day 200, offset 20 and
        // interval 30 give 180 / 30 = 6, so 7 slots at days 20, 50, …, 200. Integer division drops
        // any remainder.
        var turnsBetweenFirstAllRisks = GConfig.I.DaysBetweenFirstDestinyEvents;
        // Every time the slot index reaches a positive multiple of this count, infraEventIndex
        // goes up by one. That counter unlocks more extra infra anchors as the game goes on.
        int panicSeasonsCount = 8;

        var initOffset = GConfig.I.DestinyStartOffset;
        var mediumTurns = (YearController.I.DayApocalypseStarts - initOffset) / turnsBetweenFirstAllRisks;
        mediumTurns++;

        // Holds, for each scale, a list of days. The code treats the first element as the next due
        // tick and removes it with RemoveAt(0) whenever it places an omen for that scale.
        Dictionary<ScaleDefinition, List<int>> scaleTicks = Game.I.scalesHandler.GetScaleThreatScenarioTicks();

        var riskTurnCounter = 0;
        var infraEventIndex = 0;
        var turnsOfFirsts = new List<int>();
        // When the first event is kept apart from the prophecy, the bootstrap anchor comes before
        // the regular slots, after TurnsBeforeApocalypseVision plus extra turns. It gets one more
        // turn unless START_GAME_SPEEDUP is set, and the Santa elder adds 6 more.
        if (GameCutscenesHandler.SEPARATE_FIRST_EVENT_FROM_PROPHECY)
        {
            var extraTurns = GConfig.I.TurnsOfFirstBootstrapAfterProphecy;
            if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa))
            {
                extraTurns += 6;
            }

            if (START_GAME_SPEEDUP)
            {
                turnsOfFirsts.Add(GConfig.I.TurnsBeforeApocalypseVision + extraTurns);
            }
            else
            {
                turnsOfFirsts.Add(GConfig.I.TurnsBeforeApocalypseVision + 1 + extraTurns);
            }
        }
        for (int n = 0; n < mediumTurns; n++)
        {
            // Demo code
            if (GConfig.I.demoEnabled)
            {

                if (n == 0)
                {
                    Cat.Debug.Log("Vision " + n + " in demo forced at turn " + GConfig.I.demoTurnsEventRisk);
                    turnsOfFirsts.Add(GConfig.I.demoTurnsEventRisk);
                    continue;
                }
                else if (n == 1)
                {
                    Cat.Debug.Log("Vision " + n + " in demo SKIPPED");
                    continue;
                }
                else if (n == 2)
                {
                    Cat.Debug.Log("Vision " + n + " in demo forced at turn " + GConfig.I.demoTurnsEventBoss);
                    turnsOfFirsts.Add(GConfig.I.demoTurnsEventBoss);
                    continue;
                }
            }

            // Places the regular slot n at the offset plus n intervals. Example: offset 20,
            // interval 30 and n = 3 give day 110.
            var turnsToFirst = initOffset + turnsBetweenFirstAllRisks * n;

            if (n == 0 && START_GAME_SPEEDUP)
            {
                // With the start speed-up on, slot 0 ignores the formula and takes the
                // speed-adjusted value of 25 instead.
                turnsToFirst = GameSpeedHandler.II.Adjust(25);
            }

            turnsOfFirsts.Add(turnsToFirst);

            if (LOG_START_VISIONS) Cat.Debug.LogWarning("Added event day " + turnsToFirst + " for vision " + n);

            // Additional infra events for Omens
            if (!GConfig.I.demoEnabled)
            {
                // Adds an extra anchor one third of an interval after the slot just added; with
                // interval 30 that is slot + 10. The slot index mod 4 is tested against a growing
                // threshold. Because the counter is only bumped at the end of each iteration, slot
                // 8 still sees 0. So the first extra comes at slot 12 (index 0), then slot 18
                // (index 2, counter 2), 25 (index 1, counter 3) and 35 (index 3, counter 4).
                if (INFRA_EVENTS_AT_HIGHER_TURNS)
                {
                    var index = n % 4;
                    var infraTurn = turnsOfFirsts[turnsOfFirsts.Count - 1] + turnsBetweenFirstAllRisks / 3;
                    if ((index == 0 && infraEventIndex > 0) ||
                        (index == 2 && infraEventIndex > 1) ||
                        (index == 1 && infraEventIndex > 2) ||
                        (index == 3 && infraEventIndex > 3))
                    {
                        turnsOfFirsts.Add(infraTurn);
                        if (LOG_START_VISIONS)
                            Cat.Debug.LogWarning("Added infra-event day " + infraTurn + " for vision " + n);
                    }
                }

                if (MULTIPLE_EVENTS_AT_HIGHER_TURNS)
                {
                    // From slot 10 on, every fourth slot (10, 14, 18, …) gets a second anchor one
                    // day after it. Example: offset 20, interval 30 and n = 10 give day 321.
                    var higherMultiTurn = initOffset + turnsBetweenFirstAllRisks * n;
                    if (n > 8 && ((n + 2) % 4 == 0))
                    {
                        var multiTurn = higherMultiTurn + 1;
                        turnsOfFirsts.Add(multiTurn);
                        if (LOG_START_VISIONS) Cat.Debug.LogWarning("Added higher multi event day " + multiTurn + " for vision " + n);
                    }
                }
            }

            if (n > 0 && (n % panicSeasonsCount == 0))
                infraEventIndex++;
        }
        // The apocalypse boss day is always the final anchor. The omen filling between anchors
        // stops at the entry before it.
        turnsOfFirsts.Add(tmp_apocBossEventDay);

        // Becomes true on the first anchor that gets past the negative-turn filter, but only when
        // the first event is kept apart from the prophecy. The check for a boss 1–3 days earlier
        // applies only after that point.
        bool firstBootstrap = false;
        for (int n = 0; n < turnsOfFirsts.Count; n++)
        {
            var day = turnsOfFirsts[n];
            int turnsBeforeArrival = ToTurnsBeforeArrival(day);

            // An anchor before StartDay + 1 is dropped completely. This `continue` also skips the
            // omen filling that would start from it.
            if (turnsBeforeArrival < 0) continue;

            bool isRisk = false;
            EventPrediction prediction = null;

            bool skipEvent = false;
            bool bossPassingBy;
            // Skips this anchor's own prediction if any of the three days before it is a boss day.
            // Omen filling after this anchor still runs, because it only depends on the loop
            // index.
            if (firstBootstrap)
            {
                bossPassingBy = false;
                for (int i = 1; i <= 3; i++)
                {
                    if (YearController.I.IsBossDay(day - i))
                    {
                        bossPassingBy = true;
                    }
                }
                if (bossPassingBy)
                {
                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"No risk at {day} as a Boss just passed by");
                    skipEvent = true;
                }
            }

            if (!skipEvent)
            {
                // Close seasons? Move events
                bool seasonNextToUs = this.nextPredictionsList.Any((EventPrediction pr) => pr.turnsBeforeArrival == turnsBeforeArrival);
                if (seasonNextToUs)
                {
                    turnsBeforeArrival += 5;
                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"Moving at day {day}+5 as we have a Season at {day}");
                    day += 5;
                }

                // Boss check 
                for (int possibleBossDay = day; possibleBossDay < day + 30; possibleBossDay++)
                {
                    if (YearController.I.IsBossDay(possibleBossDay))
                    {
                        //Determine which events are available
                        List<EventClass> possibleClasses = gameplayClassesList.ToList();
                        possibleClasses.RemoveWhere((x) =>
                        {
                            return !seeded[x];
                        });

                        // Boss checks
                        bossPassingBy = false;
                        // The boss's omen window covers BossPredictionTurns days up to the boss
                        // day, in turn units. Only the first prediction found in that window has
                        // its class removed from the candidates, so the boss avoids matching that
                        // one prediction's class.
                        int bossOmenDay = ToTurnsBeforeArrival(possibleBossDay - GConfig.BossPredictionTurns);
                        EventPrediction bossOmen = nextPredictionsList.FirstOrDefault((pr) => {
                            return pr.turnsBeforeArrival >=
                                    bossOmenDay &&
                                    pr.turnsBeforeArrival <= ToTurnsBeforeArrival(possibleBossDay);
                        });
                        if (bossOmen != null)
                        {
                            possibleClasses.Remove(bossOmen.eventClass);
                        }

                        var eventClass = possibleClasses.ChooseOne();
                        // A temperature pick becomes Heat or Cold depending on the season at the
                        // boss day. Inside the APOCALYPSE season it is always Cold.
                        if (eventClass.isTemperature)
                        {
                            eventClass = Game.I.yearController.IsHotSeasonAt(possibleBossDay) ? HeatClass : ColdClass;
                            if (YearController.SeasonFromAbsDay(possibleBossDay) == Season.APOCALYPSE)
                            {
                                eventClass = ColdClass;
                            }
                        }

                        if (GConfig.I.demoEnabled)
                        {
                            eventClass = SerenityClass;
                        }

                        // Finds the boss's period index in SeasonSequence.Periods; it is -1 if the
                        // period is missing. The overrides that follow run in order and the last
                        // one applies. So index 6 replaces even the demo Serenity choice with the
                        // bootstrap class, and indexes 1 and 2 in temperature scenarios force a
                        // non-temperature class.
                        SeasonPeriod bossSeasonPeriod = YearController.I.SeasonSequence.PeriodAt(possibleBossDay);
                        int currentAge = Array.IndexOf(YearController.I.SeasonSequence.Periods, bossSeasonPeriod);
                        if (currentAge == 6)
                        {
                            eventClass = Game.I.scalesHandler.chosenScenario.BootstrapClass;
                            if (eventClass.isTemperature)
                            {
                                eventClass = Game.I.yearController.IsHotSeasonAt(possibleBossDay) ? HeatClass : ColdClass;
                            }
                        }

                        if (Game.I.scalesHandler.chosenScenario.TemperatureScenario && currentAge == 1)
                        {
                            Cat.Debug.LogWarning("Doom at Page 1 in scenario " + Game.I.scalesHandler.chosenScenario.name + " must not be temperature");
                            eventClass = Game.I.scalesHandler.chosenScenario.SecondClass;
                        }

                        if (Game.I.scalesHandler.chosenScenario.TemperatureScenario && currentAge == 2)
                        {
                            Cat.Debug.LogWarning("Doom at Page 2 in scenario " + Game.I.scalesHandler.chosenScenario.name + " must not be temperature");
                            // For index 2, the class is picked from any seeded non-temperature
                            // class, not from the candidates that had the omen class removed.
                            eventClass = gameplayClassesList.Where(x => seeded[x] && !x.isTemperature).ChooseOne();
                        }

                        int bossTurnsBeforeArrival = ToTurnsBeforeArrival(possibleBossDay);
                        prediction = new EventPrediction(bossTurnsBeforeArrival, eventClass, EventNature.Risk, PredictionType.Boss);

                        // In case the Boss is gonna be assigned to a day where some event is already coming
                        if (this.nextPredictionsList.Any((pr) => pr.turnsBeforeArrival == bossTurnsBeforeArrival))
                        {
                            break;
                        }

                        int bossStrengthMod = GConfig.I.BossStrengthMod;
                        prediction.saveData.StrengthMod = bossStrengthMod;

                        // The anchor counts as handled only if the boss lands on the anchor day
                        // itself. A boss found later in the window still leaves the anchor free
                        // for its own prediction.
                        isRisk = (day == possibleBossDay);

                        // Just here for a debug
                        int bossTotalValue = Game.I.scalesHandler.GetScaleTargetValue(prediction.ScaleDef, prediction.PredictedArrivalTurn) +
                                                        prediction.saveData.StrengthMod;

                        if (LOG_START_VISIONS)
                            Cat.Debug.LogWarning($"Added BOSS at day {possibleBossDay} (in {bossTurnsBeforeArrival} turns) of nature {eventClass.name} with strength mod {prediction.saveData.StrengthMod} and total threat {bossTotalValue}");

                        riskTurnCounter++;

                        //YEAH !
                        prediction.InitDestiny();
                        AddToPredictionQueue(prediction);
                        break;
                    }
                }

                // Adding first Bootstrap as Omen AND first Risk
                if (GameCutscenesHandler.SEPARATE_FIRST_EVENT_FROM_PROPHECY && !firstBootstrap)
                {
                    firstBootstrap = true;
                    EventClass bootstrapEventClass = Game.I.scalesHandler.chosenScenario.BootstrapClass;
                    prediction = new EventPrediction(turnsBeforeArrival, bootstrapEventClass, EventNature.ScaleFlow, PredictionType.Destiny);
                    prediction.cannotChain = true;
                    seeded[bootstrapEventClass] = true;

                    isRisk = true;

                    if (LOG_START_VISIONS)
                        Cat.Debug.LogWarning($"Added BOOTSTRAP at {day} (in {turnsBeforeArrival} turns) of nature {bootstrapEventClass.name}");
                }

                // If this is the first event we are generating
                if (GameCutscenesHandler.SEPARATE_FIRST_EVENT_FROM_PROPHECY ? (n == 1) : (n == 0))
                {
                    EventClass imperiumClass = Game.I.scalesHandler.chosenScenario.BootstrapClass; //special forced event bootstrap
                    prediction = new EventPrediction(turnsBeforeArrival, imperiumClass, EventNature.ToBe, PredictionType.Destiny);
                    seeded[imperiumClass] = true;

                    isRisk = true;

                    if (LOG_START_VISIONS)
                        Cat.Debug.LogWarning($"Added FIRST RISK at day {day} (in {turnsBeforeArrival} turns) of nature {imperiumClass.name}");
                }

                // When omens aren't scheduled separately, an anchor without a prediction yet
                // becomes an omen for the first class, in list order, whose next tick is due by
                // this day. That tick is used up, so the class's next omen moves to its following
                // tick.
                if (!SEPARATE_OMENS)
                {
                    if (!isRisk)
                    {
                        // We still didn't find the prediction at this point, maybe the scale is getting full, transform it to Omen
                        for (int i = 0; i < this.gameplayClassesList.Count; i++)
                        {
                            EventClass eClass = this.gameplayClassesList[i];
                            List<int> ticks = scaleTicks[scalesHandler.GetBalance(eClass.scale).scale];
                            if (ticks.HasElements() && ticks.First() <= day)
                            {
                                EventClass eventClass = eClass;

                                // Mettere neutral severity del calore
                                if (eventClass.isTemperature)
                                {
                                    eventClass = Game.I.yearController.IsHotSeasonAt(day) ? HeatClass : ColdClass;
                                }

                                prediction = new EventPrediction(turnsBeforeArrival, eventClass, EventNature.ScaleFlow, PredictionType.Destiny);
                                if (LOG_START_VISIONS) Cat.Debug.LogWarning($"Added OMEN at day {day} of nature {eventClass.name}");
                                isRisk = true;
                                seeded[eventClass] = true;

                                //skip to next Vision and remove this class
                                ticks.RemoveAt(0);
                                break;
                            }
                        }
                    }
                }

                // LAST CHOICE, NO Scale to be selected, CHOOSE RANDOM
                if (!isRisk)
                {
                    var closeTurns = GameSpeedHandler.II.Adjust(10);
                    var closePrevEvents = nextPredictionsList.LWhere(pr => pr.turnsBeforeArrival >= turnsBeforeArrival - closeTurns &&
                                                                           pr.turnsBeforeArrival <= turnsBeforeArrival);
                    EventClass eventClass = gameplayClassesList
                        .Where((ec) => seeded[ec] && !closePrevEvents.Any((ev) => ev.ScaleDef.ID == ec.scale.ID ||
                                                                                          (ev.ScaleDef.eventClass.isTemperature && ec.isTemperature)))
                        .ChooseOne();
                    if (eventClass == null)
                    {
                        Cat.Debug.LogWarning($"Could not find a good ToDo class at {turnsBeforeArrival} due to others being too close ({closeTurns})! WE SKIP THIS ONE!");
                        skipEvent = true;
                    }
                    else
                    {
                        // To be calore
                        if (eventClass.isTemperature)
                        {
                            eventClass = Game.I.yearController.IsHotSeasonAt(day) ? HeatClass : ColdClass;
                        }

                        if (LOG_START_VISIONS) Cat.Debug.LogWarning("Chosen from seeded a ToBe: " + eventClass.name);
                        prediction = new EventPrediction(turnsBeforeArrival, eventClass, EventNature.ToBe, PredictionType.Destiny);
                    }
                }

                // A non-boss prediction is dropped if a boss day falls on its arrival day or
                // within BossPredictionTurns days after it.
                if (!skipEvent && !prediction.Boss)
                {
                    bossPassingBy = false;
                    for (int bossDoubleCheckTurns = 0; bossDoubleCheckTurns <= GConfig.BossPredictionTurns; bossDoubleCheckTurns++)
                    {
                        if (YearController.I.IsBossDay(ToDay(prediction.turnsBeforeArrival + bossDoubleCheckTurns)))
                        {
                            bossPassingBy = true;
                            break;
                        }
                    }
                    if (bossPassingBy)
                    {
                        Cat.Debug.LogWarning("Skip adding event just before a boss");
                        skipEvent = true;
                    }
                }

                // Any anchor on or after the day the apocalypse starts is dropped here. The
                // apocalypse predictions are added separately at the end.
                if (day >= YearController.I.DayApocalypseStarts)
                {
                    skipEvent = true;
                }

                // Bosses are skipped here because the boss branch already called InitDestiny and
                // queued them itself.
                if (!skipEvent && !prediction.Boss)
                {
                    prediction.InitDestiny();

                    if (LOG_START_VISIONS)
                    {
                        var threat = Game.I.scalesHandler.GetScaleTargetValue(prediction.ScaleDef, prediction.PredictedArrivalTurn) + prediction.saveData.StrengthMod;
                        Cat.Debug.LogWarning("Adding pred: " + prediction + " with threat " + threat);
                    }

                    AddToPredictionQueue(prediction);
                }
            }

            // Scans every day from this anchor up to, but not including, the next entry. If the
            // next entry is not later than this one, the range is empty and no omens are placed.
            // The last anchor never fills.
            if (SEPARATE_OMENS && (n < turnsOfFirsts.Count - 1))
            {
                // Now insert all Omens
                for (int omenDay = turnsOfFirsts[n]; omenDay < turnsOfFirsts[n + 1]; omenDay++)
                {
                    // Omens are not placed before the speed-adjusted day 30, nor during winter of
                    // year 0. In non-temperature scenarios they also wait until the speed-adjusted
                    // day 50.
                    if (omenDay >= GameSpeedHandler.I.Adjust(30))
                    {
                        // Not on the first Winter
                        SeasonPeriod omenPeriod = YearController.I.SeasonSequence.PeriodAt(omenDay);
                        if (omenPeriod.Season == Season.WINTER && omenPeriod.Year == 0)
                        {
                            if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} skipped as it is the first WINTER");
                        }
                        else if (!Game.I.scalesHandler.chosenScenario.TemperatureScenario && omenDay < GameSpeedHandler.I.Adjust(50))
                        {
                            if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} skipped as it is the first PAGE");
                        }
                        else
                        {
                            // Collects the classes whose next tick is due by this day and orders
                            // them by that tick, so the most overdue scale is tried first.
                            List<EventClass> inTimeEventClasses = new List<EventClass>();
                            for (int i = 0; i < this.gameplayClassesList.Count; i++)
                            {
                                EventClass eClass = this.gameplayClassesList[i];
                                List<int> ticks = scaleTicks[eClass.scale];
                                if (ticks.HasElements() && ticks.First() <= omenDay)
                                {
                                    inTimeEventClasses.Add(eClass);
                                }
                            }

                            inTimeEventClasses.SortBy(x => scaleTicks[x.scale].First());

                            // Each candidate either fails a check and moves on with `continue`, or
                            // is placed. Once one is placed, the loop ends at the `break`s below,
                            // so at most one omen is placed per day.
                            foreach (EventClass toAdd in inTimeEventClasses)
                            {
                                EventClass eClass = toAdd;
                                List<int> ticks = scaleTicks[eClass.scale];

                                EventClass eventClass = eClass;

                                // Mettere neutral severity del calore
                                if (eventClass.isTemperature)
                                {
                                    eventClass = Game.I.yearController.IsHotSeasonAt(omenDay) ? HeatClass : ColdClass;
                                }

                                EventPrediction omenPred = new EventPrediction(omenDay, eventClass, EventNature.ScaleFlow, PredictionType.Destiny);

                                //TN 3.1.3 (final check)
                                //TN 3.1.5.2
                                int emptyTurnsAfterOmen = VersionChecker.HasDifficultyChangeVersion
                                    ? GameSpeedHandler.II.Adjust(6)
                                    : 10;

                                int emptyTurnsBeforeOmen = VersionChecker.HasDifficultyChangeVersion
                                    ? GameSpeedHandler.II.Adjust(4)
                                    : 5;

                                int tooCloseSameDomain = VersionChecker.HasDifficultyChangeVersion
                                    ? GameSpeedHandler.II.Adjust(4)
                                    : 5;

                                int noBossTurns = VersionChecker.HasDifficultyChangeVersion
                                    ? GConfig.BossPredictionTurns - 4
                                    : 5;

                                // CRITERI X SPOSTARE OMEN:
                                //a.Ha almeno 1 annuncio ad un turno troppo vicino di stesso scale?
                                bool sameDomainTooClose = this.nextPredictionsList.Any((pr) =>
                                {
                                    return IsSameScale(pr, omenPred) &&
                                    pr.turnsBeforeArrival >= omenPred.turnsBeforeArrival - emptyTurnsBeforeOmen &&
                                    pr.turnsBeforeArrival <= omenPred.turnsBeforeArrival + emptyTurnsAfterOmen;
                                });
                                if (sameDomainTooClose)
                                {
                                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as there are other events close of the same domain (delta -{emptyTurnsBeforeOmen} +{emptyTurnsAfterOmen})");
                                    continue;
                                }

                                //b.Può sfalciare qualcosa?
                                //TN 3.1.3 e 3.1.4
                                var overridesEvent = this.nextPredictionsList.Any((pr) =>
                                {
                                    return pr.turnsBeforeArrival == omenPred.turnsBeforeArrival && pr != omenPred;
                                });
                                if (overridesEvent)
                                {
                                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as it overrides another event");
                                    continue;
                                }

                                //TN 3.2.1
                                int tooCloseOmensDeltaAdjusted = GameSpeedHandler.II.Adjust(TooCloseOmensDelta);
                                // Rejects the omen if any other ScaleFlow prediction, of any
                                // scale, lies within ±tooCloseOmensDeltaAdjusted turns of it.
                                var omenTooClose = this.nextPredictionsList.Any((pr) =>
                                    {
                                        return pr.IncomingNature == EventNature.ScaleFlow &&
                                        pr.turnsBeforeArrival >= omenPred.turnsBeforeArrival - tooCloseOmensDeltaAdjusted &&
                                        pr.turnsBeforeArrival <= omenPred.turnsBeforeArrival + tooCloseOmensDeltaAdjusted &&
                                        pr != omenPred;
                                    });
                                if (omenTooClose)
                                {
                                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as another Omen is too close (delta -{tooCloseOmensDeltaAdjusted} +{tooCloseOmensDeltaAdjusted})");
                                    continue;
                                }

                                //d.Is there a boss coming few days next?
                                bossPassingBy = false;
                                // Rejects the omen if a boss day falls on the omen's day or within
                                // noBossTurns days after it.
                                for (int bossHitGems = 0; bossHitGems <= noBossTurns; bossHitGems++)
                                {
                                    int deltaDay = ToDay(omenPred.turnsBeforeArrival + bossHitGems);
                                    if (YearController.I.IsBossDay(deltaDay))
                                    {
                                        bossPassingBy = true;
                                        break;
                                    }
                                }
                                if (bossPassingBy)
                                {
                                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as a boss is coming in {noBossTurns}");
                                    continue;
                                }

                                //e. Is there a boss passed few days before?
                                bossPassingBy = false;
                                // Rejects the omen if a boss day falls on the omen's day or within
                                // tooCloseSameDomain days before it.
                                for (int bossPassed = 0; bossPassed <= tooCloseSameDomain; bossPassed++)
                                {
                                    if (YearController.I.IsBossDay(ToDay(omenPred.turnsBeforeArrival - bossPassed)))
                                    {
                                        bossPassingBy = true;
                                        break;
                                    }
                                }
                                if (bossPassingBy)
                                {
                                    if (LOG_START_VISIONS) Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as a boss was found in {tooCloseSameDomain} days before");
                                    continue;
                                }

                                if (LOG_START_VISIONS)
                                {
                                    int omenTotalValue = Game.I.scalesHandler.GetScaleTargetValue(omenPred.ScaleDef, omenPred.PredictedArrivalTurn + 1) +
                                             omenPred.saveData.StrengthMod;
                                    Cat.Debug.LogWarning($"OMEN at day {omenDay} ({omenPred.PredictedArrivalTurn}) of nature {eventClass.name}." +
                                        $" Sending threat to {omenTotalValue}. ({ticks.Count - 1} remaining)");
                                }

                                omenPred.InitDestiny();

                                if (LOG_START_VISIONS)
                                {
                                    var threat = Game.I.scalesHandler.GetScaleTargetValue(omenPred.ScaleDef, omenPred.PredictedArrivalTurn + 1) + omenPred.saveData.StrengthMod;
                                    Cat.Debug.LogWarning("Adding pred: " + omenPred + " with threat " + threat);
                                }

                                // Once accepted, the omen is queued, its class is seeded, and the
                                // class's front tick is removed. The list is the same object
                                // stored in scaleTicks, so the next day's candidate check sees the
                                // shorter list.
                                AddToPredictionQueue(omenPred);
                                seeded[eventClass] = true;
                                ticks.RemoveAt(0);

                                // We want to add after each insertion a Risk asap if possible.
                                // We'll try it with all available slots from 5 to 0, one after each other.
                                bool addedRisk = false;

                                for (int trick = 0; trick < 1; trick++)
                                {
                                    if (ADD_RISK_AFTER_OMENS)
                                    {
                                        // Tries risk offsets of 10 down to 5 days after the omen
                                        // and keeps the first that passes every check. Example: an
                                        // omen on day 120 tries 130, 129, … down to 125.
                                        for (int deltaTurns = 0; deltaTurns <= 5; deltaTurns++)
                                        {
                                            var decLimit = 10 - deltaTurns;
                                            // Passed as the extra argument of AddToPredictionQueue
                                            // for this follow-up risk only. Other predictions are
                                            // queued without it.
                                            var riskDelay = GConfig.PredictionTurns;

                                            EventPrediction addedRiskPred = null;

                                            addedRiskPred = new EventPrediction(omenDay + decLimit, eventClass, EventNature.Risk, PredictionType.Risk);

                                            // Boss will pass by early?
                                            bossPassingBy = false;
                                            // Rejects this offset if a boss day lies within
                                            // BossPredictionTurns days after the risk, or within
                                            // tooCloseSameDomain days before it.
                                            for (int bossHitGems = 0; bossHitGems <= GConfig.BossPredictionTurns; bossHitGems++)
                                            {
                                                int deltaDay = ToDay(addedRiskPred.turnsBeforeArrival + bossHitGems);
                                                if (YearController.I.IsBossDay(deltaDay))
                                                {
                                                    bossPassingBy = true;
                                                    break;
                                                }
                                            }
                                            if (bossPassingBy)
                                            {
                                                continue;
                                            }

                                            // Boss passed by early?
                                            bossPassingBy = false;
                                            for (int bossPassed = 0; bossPassed <= tooCloseSameDomain; bossPassed++)
                                            {
                                                if (YearController.I.IsBossDay(ToDay(addedRiskPred.turnsBeforeArrival - bossPassed)))
                                                {
                                                    bossPassingBy = true;
                                                    break;
                                                }
                                            }
                                            if (bossPassingBy)
                                            {
                                                continue;
                                            }

                                            // Another prediction?
                                            if (this.nextPredictionsList.Any((pr) => pr.turnsBeforeArrival == addedRiskPred.turnsBeforeArrival && pr != omenPred))
                                            {
                                                continue;
                                            }

                                            // Similar scale predictions between the omen and the risk?
                                            if (this.nextPredictionsList.Any((pr) => IsSameScale(pr, addedRiskPred) &&
                                                                                     pr.turnsBeforeArrival >= omenDay &&
                                                                                     pr.turnsBeforeArrival <= addedRiskPred.turnsBeforeArrival && pr != omenPred))
                                            {
                                                continue;
                                            }

                                            var tooCloseSameDomainAdjusted = GameSpeedHandler.II.Adjust(5);
                                            if (this.nextPredictionsList.Any((pr) => IsSameScale(pr, addedRiskPred) &&
                                                                                     pr.turnsBeforeArrival >= addedRiskPred.turnsBeforeArrival - tooCloseSameDomainAdjusted &&
                                                                                     pr.turnsBeforeArrival <= addedRiskPred.turnsBeforeArrival + tooCloseSameDomainAdjusted &&
                                                                                     pr != omenPred))
                                            {
                                                Cat.Debug.LogWarning($"OMEN at day {omenDay} of nature {eventClass.name} cannot be placed as there are other events close (+ or - {tooCloseSameDomainAdjusted})");
                                                continue;
                                            }

                                            // YEAH
                                            addedRiskPred.InitDestiny();
                                            AddToPredictionQueue(addedRiskPred, false, false, riskDelay);
                                            addedRisk = true;
                                            break;
                                        }
                                    }
                                }

                                // Whether or not a risk was added, the candidate loop ends here.
                                // This keeps the one-omen-per-day rule.
                                if (addedRisk) break;
                                if (LOG_START_VISIONS)
                                {
                                    Cat.Debug.LogWarning($"No risk could be added after omen {omenPred}");
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Final consistency check. For each scale that isn't cold, it counts the queued ScaleFlow
        // predictions, with Heat and Cold merged, and compares that with the scale target five
        // days before the apocalypse. A mismatch is only logged, and only with logging on. Nothing
        // is changed.
        for (int n = 0; n < gameplayClassesList.Count; n++)
        {
            EventClass eClass = gameplayClassesList[n];
            List<int> ticks = scaleTicks[eClass.scale];
            if (!eClass.scale.IsCold)
            {
                var remotePreds = AllPredictions.Count((x) => x.IncomingNature == EventNature.ScaleFlow && (x.eventClass == eClass || (x.eventClass.isTemperature && eClass.isTemperature)));
                var ticksLeft = Game.I.scalesHandler.GetScaleTargetValue(eClass.scale, YearController.I.DayApocalypseStarts - 5);
                if (LOG_START_VISIONS) Cat.Debug.Log($"At the end of the game, the threat for {eClass.scale.name} should be {ticksLeft}" +
                                                                                                          $", we placed {remotePreds} Omens.");
                if (remotePreds != ticksLeft)
                {
                    if (LOG_START_VISIONS) Cat.Debug.LogError($"At the end... Could not place all Omens for scale {eClass.scale.name}: {ticksLeft - remotePreds} value left, {ticks.Count} ticks remaining");
                }
            }
        }

        if (LOG_START_VISIONS)
        {
            Cat.Debug.LogWarning("Total risks: " + AllPredictions.Count(x => x.IncomingNature == EventNature.ScaleFlow || x.IncomingNature == EventNature.Risk));
            Cat.Debug.LogWarning("Total omens: " + AllPredictions.Count(x => x.IncomingNature == EventNature.ScaleFlow));
            Cat.Debug.LogWarning("Total bosses: " + AllPredictions.Count(x => x.Boss));
        }

        //apocalypse challenges heers
        foreach (EventPrediction p in apocalypseController.RollEventPredictions())
        {
            int apocDay = Game.I.yearController.DayApocalypseStarts;
            p.turnsBeforeArrival = apocDay + p.turnsBeforeArrival;
            p.apocaliptic = true;
            p.saveData.StrengthMod = 1;
            p.InitDestiny();
            p.saveData.predType = PredictionType.Apocalyptic;
            p.DefineDestiny();
            if (LOG_START_VISIONS) Cat.Debug.LogWarning("Adding apocalypse: " + p);
            AddToPredictionQueue(p);
        }
    }

    /// <summary>
    /// Two predictions count as the same domain when their scale IDs match or when both scales are
    /// temperature ones. So Heat and Cold block each other in every spacing check that uses this.
    /// </summary>
    private bool IsSameScale(EventPrediction p1, EventPrediction p2)
    {
        return p1.ScaleDef.ID == p2.ScaleDef.ID ||
                (p1.ScaleDef.eventClass.isTemperature && p2.ScaleDef.eventClass.isTemperature);
    }

    /// <summary>
    /// Reports whether any pending prediction other than ignorePred arrives within the inclusive
    /// range fromTurn to toTurn. A null ignorePred means any prediction in range counts.
    /// </summary>
    private bool PredIsComing(int fromTurn, int toTurn, EventPrediction ignorePred)
    {
        foreach (EventPrediction eventPrediction in this.nextPredictionsList)
        {
            if (eventPrediction.turnsBeforeArrival >= fromTurn && eventPrediction.turnsBeforeArrival <= toTurn)
            {
                if (ignorePred == null || eventPrediction != ignorePred)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the turn count of the first undefined-destiny prediction for the scale, in list
    /// order. A result of 0 is returned both when none exists and when such a prediction arrives at
    /// turn 0.
    /// </summary>
    public int DaysToNextDestiny(ScaleDefinition scaleDef)
    {
        for (int i = 0; i < this.nextPredictionsList.Count; i++)
        {
            EventPrediction eventPrediction = this.nextPredictionsList[i];
            if (eventPrediction.IsUndefinedDestiny && eventPrediction.ScaleDef == scaleDef)
            {
                return eventPrediction.turnsBeforeArrival;
            }
        }
        return 0;
    }

    /// <summary>
    /// Does nothing when events are disabled. If a forced debug prediction with a class is set, it
    /// is tested first, and logging starts afterwards.
    /// </summary>
    public void StartGame()
    {
        if (!GConfig.I.EnabledEvents)
            return;

        if (this.nextForcedDebugPrediction != null && nextForcedDebugPrediction.eventClass.NotNull())
        {
            this.TestForNewPredictions();
        }

        this.StartLogging();
    }
}
