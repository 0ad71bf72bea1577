/*
 * Runs the arrival of today's prediction as one coroutine chain: crisis and invasion animations, a
 * measured arrival strength, an optional battle in which the scale's attack and defense gem totals
 * decide whether the event is fulfilled, then the prediction UI's prevented, lucky or fulfilled
 * path, the crisis revert, analytics and the failed-in-a-row counter. PredictionArrivalCO drives
 * the sequence and yields to ReusingScaleBattleCO. That coroutine writes totAttack, totDefense,
 * normalizedRoll, eventFulfilled and currentEventFulfilled, which the arrival coroutine reads
 * afterwards. ChanceBetweenAttackAndDefense turns the two totals into the attack's ratio under the
 * static mode flags, and CheckIfEventFulfilled rolls against it. The gem-collection coroutines fly
 * gems into pop-ups reached through predictionBattleUI, which PredictionArrivalCO assigns only
 * when UseLargeBattlePredictionUI is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Scale is passed in from prediction
/// IN: if you win, it's prevented
/// OUT: If you win, it means you won and it still arrives
/// </summary>
public class PredictionBattleHandler : MonoBehaviour, IPredictionBattleHandler {
    /// <summary>
    /// Read from DConfig on every CLog call, so verbose logging can be toggled while the game runs.
    /// </summary>
    public bool VERBOSE => DConfig.I.predictionBattleVerbose;

    [Header("Options")]
    public bool UseLargeBattlePredictionUI;
    /// <summary>
    /// The battle only runs when this is set. Otherwise currentEventFulfilled keeps the false it
    /// gets at the start of the arrival, so a preventable event with a shown battle counts as
    /// prevented.
    /// </summary>
    public bool ReuseScaleForBattleUI;
    /// <summary>
    /// In CheckIfEventFulfilled this selects the roll against ChanceBetweenAttackAndDefense instead
    /// of the defense/attack ratio. It also removes the automatic prevention when defense is at
    /// least attack.
    /// </summary>
    public bool AttackAndDefenseWeighTheSame;

    // STATIC PARAMETERS:
    // Some settings are static for the whole run (so that SETTINGS can change them),
    // These could also be used to help reconstruct savedata, in case something changed
    public static bool CHANCE_OF_PREVENTION = true;
    public static bool TIERED_STRENGTH_EVENTS = true; // #THREAT - I.e. from threat we compute a "quantized arrival strength"
    public static bool BOSS_IS_DETERMINISTIC = true;
    public static bool ALL_EVENTS_DETERMINISTIC = true;
    /// <summary>
    /// Only consulted when LINEAR_CHANCE is false, because the linear branch returns first.
    /// </summary>
    public static bool LOGARITHMIC_CHANCE = false;
    /// <summary>
    /// Checked first in ChanceBetweenAttackAndDefense; while true, the logarithmic and quadratic
    /// formulas are never reached.
    /// </summary>
    public static bool LINEAR_CHANCE = true;
    /// <summary>
    /// For deterministic predictions, attack ratios within this distance of 0 or 1 resolve without
    /// a roll. At 0.0 only a ratio of exactly 0 (prevented) or 1 (fulfilled) auto-resolves.
    /// </summary>
    public static float AUTOWIN_RATIO = 0.0f; // #LINEARCHANCE

    /// <summary>
    /// When true, GemsFromPoolCO ignores its upTo cap and collects the whole current resource
    /// count.
    /// </summary>
    public static bool DEPLETE_ALL_DEFENSES_ON_ARRIVAL = false;
    public static bool DEPLETE_DEFENSES_ONLY_IF_PREVENTING = false;

    [Header("Debug")]
    public bool DebugKeys;
    /// <summary>
    /// forcePrevented is applied before forceFulfilled, so forceFulfilled wins when both are set;
    /// the tutorial event check after them overrides both.
    /// </summary>
    public bool forcePrevented;
    public bool forceFulfilled;
    /// <summary>
    /// Passed as the isLucky argument to EventIsFulfilledCO on every path that isn't a prevention.
    /// </summary>
    public bool forceLuckyEvent;
    public bool forceBattleItOut;
    /// <summary>
    /// forceUnpreventable is applied after forcePreventable, so it wins when both are set.
    /// </summary>
    public bool forcePreventable;
    public bool forceUnpreventable;
    public EventDefinition debugEvent;

    [Header("Debug - Prediction")]
    public EventNature eNature;
    public EventClass eClass;


    [Header("Timing")]
    public float showScaleBeforePreventionDelay = 1f;
    public float beforeSumAttackDelay = 0.5f;
    public float beforeSumDefensesDelay = 0.5f;
    public float beforeBattleRealizationSeconds = 1.5f;
    public bool waitForHidingMenuBeforeAttack = true;

    [Header("References")]
    private SmallPredictionBattleUI predictionBattleUI;

    /// <summary>
    /// Used as predictionBattleUI only when UseLargeBattlePredictionUI is set.
    /// </summary>
    public SmallPredictionBattleUI largePredictionBattleUI;

    /// <summary>
    /// Resolved through predictionBattleUI on every access, so it follows whichever UI was assigned
    /// last.
    /// </summary>
    private ValuedFloatingPopUp popUpAttack { get => predictionBattleUI.popUpAttack; }
    private ValuedFloatingPopUp popUpDefense { get => predictionBattleUI.popUpDefense; }
    /// <summary>
    /// Public copy of the battle result, written by ReusingScaleBattleCO and read by
    /// PredictionArrivalCO to decide prevention.
    /// </summary>
    public bool currentEventFulfilled;
    /// <summary>
    /// Written only in the AttackAndDefenseWeighTheSame branch of CheckIfEventFulfilled.
    /// </summary>
    public float currentAttackRatio;
    public float currentNormalizedRoll;

    /// <summary>
    /// True from the point the battle's gem resources are zeroed until the battle UI is restored,
    /// then reset to false.
    /// </summary>
    public bool SkipUpdatingEventChances;

    /// <summary>
    /// Target screen position and scale of the scale UI while it is in battle form. The X and scale
    /// curves are evaluated forward on the way out and on the way back; the Y curve is mirrored on
    /// return.
    /// </summary>
    public Vector3 battleUIPosition;
    public float battleUIScale;
    public float battleUIAnimPeriod;
    public AnimationCurve battleUiPosXCurve;
    public AnimationCurve battleUiPosYCurve;
    public AnimationCurve battleUiScaleCurve;
    /// <summary>
    /// Set only by the roll button's action; the battle waits frame by frame until it turns true.
    /// </summary>
    private bool rollConfirm;
    public ActionButton rollButton;

    /// <summary>
    /// Per-arrival battle state, reset at the start of PredictionArrivalCO, filled by
    /// ReusingScaleBattleCO and sent with the analytics event. The values stay at their resets when
    /// no battle runs.
    /// </summary>
    private float normalizedRoll;
    private int totDefense;
    private int totAttack;
    private bool eventFulfilled;

    /// <summary>
    /// True only while ReusingScaleBattleCO runs, from its first step to the restore at its end.
    /// </summary>
    public bool IsCurrentlyBattling;
    /// <summary>
    /// Overwritten with the scale UI's own chance bar at the start of each battle.
    /// </summary>
    public ChanceBarUI chanceBarUI;
    /// <summary>
    /// Shapes the pointer's final sweep; it is multiplied by the roll, so its value at t = 1 sets
    /// where the pointer stops.
    /// </summary>
    public AnimationCurve chanceResultAnimCurve;

    public void Initialise() {
    }

    /// <summary>
    /// Requires a non-null TodayUIPrediction. The battle (when shown) must finish before the
    /// prevent/fulfil decision, because that decision reads currentEventFulfilled.
    /// </summary>
    public IEnumerator PredictionArrivalCO() {
        // Cleared first so a result from an earlier arrival cannot decide this one.
        currentEventFulfilled = false;
        var uiPredictionList = Game.I.uiPredictionList;
        var uiScalesHandler = Game.I.scalesHandlerGUI;
        var uiPrediction = uiPredictionList.TodayUIPrediction;
        CLog($"Arrival of prediction {uiPrediction}");
        // Manual scale control stays off for the whole arrival and is re-enabled after the crisis
        // is stopped.
        uiScalesHandler.DisableManualControl();
        uiScalesHandler.SetPhaseShown(false);
        var eventPrediction = uiPrediction.EventPrediction;
        bool eventIsPreventable = eventPrediction.IsPreventable();
        if (forcePreventable) eventIsPreventable = true;
        if (forceUnpreventable) eventIsPreventable = false;
        // Independent of preventability: a battle can run for an unpreventable event, but its
        // outcome then does not change the arrival.
        bool showBattle = eventPrediction.ShouldBattle();
        if (forceBattleItOut) showBattle = true;
        // This scale UI is moved into battle form, has its ticks turned off afterwards and
        // supplies the scale name for analytics.
        var uiScaleBalance = uiScalesHandler.GetUIScaleBalance(uiPrediction);

        // Plot twist! It's the big prediction battle UI time!
        if (UseLargeBattlePredictionUI) {
            predictionBattleUI = largePredictionBattleUI;
        }

        // Wait (scale is shown by UIPredictionsList)
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
            yield return new WaitForSeconds(showScaleBeforePreventionDelay);

        // Crisis (aka STORM)
        var sEvDef = uiPrediction.EventScale;
        // The animation key is "crisis_" plus the lowercased scale name; StopTheCrisis rebuilds
        // the same key to revert it.
        var scaleDef = Game.I.scalesHandler.GetBalance(sEvDef).Scale;
        var sAnim = "crisis_" + scaleDef.name.ToLower();
        // Shared holder that the custom animations fill in, so StopTheCrisis can later revert the
        // crisis with the same data.
        Pointer<SSGAData> ssgaDataRef = new Pointer<SSGAData>();

        // The crisis plays only for preventable events, matching the revert condition further
        // down.
        if (eventIsPreventable) {
            CLog("Crisis animation");
            yield return Game.I.CustomEventAnimationsHandler.PerformCustomAnimationCO(sAnim, dataRef: ssgaDataRef);
        }

        // Class flavourness:
        if (uiPrediction.EventPrediction.eventClass.name == "Warfare") {
            CLog("War Invasion animation");

            // Set the invasion data so it's animated correctly
            Game.I.CustomEventAnimationsHandler.GetAnimation("war_invasion").GetComponentInChildren<Age.Combat.InvasionMiniAnimation>().invasionData = eventPrediction.Event.invasionData;

            // Perform the animation
            yield return Game.I.CustomEventAnimationsHandler.PerformCustomAnimationCO("war_invasion", dataRef: ssgaDataRef);
        }

        // Measure arrival strength 3d:
        eventPrediction.saveData.ArrivalStrength = Game.I.scalesHandler.StrengthMeasuredFromDangerOrThreat(eventPrediction.ScaleDef, eventPrediction);
        if (EventController.DEBUG_STRENGTH) Debug.Log("[STRENGTH] Incoming event with arrival strength " + (eventPrediction.saveData.ArrivalStrength).ToString());


        // Battle preparation:
        CLog("Prepare battle UI");
        // Reset so the analytics below report zeros when no battle runs.
        normalizedRoll = 0f;
        totAttack = 0;
        totDefense = 0;
        eventFulfilled = false;

        if (showBattle) {
            // Reuse scale for battle if option activated
            if (ReuseScaleForBattleUI) {
                CLog("ReusingScaleBattleCO");
                // Completes before the decision below, which depends on the currentEventFulfilled
                // value it writes.
                yield return ReusingScaleBattleCO(uiScaleBalance, eventPrediction, eventIsPreventable);
            }

            CLog("Determine what happens");
            if (eventIsPreventable) {
                // Prevention is simply the negation of the battle result; with
                // ReuseScaleForBattleUI off this is always true.
                bool eventWasPrevented = !currentEventFulfilled;
                if (forcePrevented) eventWasPrevented = true;
                if (forceFulfilled) eventWasPrevented = false;

                // This tutorial event is always prevented, overriding the debug flags above.
                if (eventPrediction.Event.name == "Tutorial_BSS_Burning2") eventWasPrevented = true; // #hardcoded

                if (eventWasPrevented) {
                    CLog("You won! Prevented!");
                    // A prevention becomes a lucky event only when the config allows it and the
                    // prediction is not one that is preventable without a good outcome; both paths
                    // count a prevention in statistics.
                    if (GConfig.I.PreventedBecomesLucky && !eventPrediction.IsPreventableWithoutGoodOutcome()
                       ) {
                        var todayEvent = Game.I.eventController.GetTodayEvent();
                        EventDefinition evDef;
                        // In the tutorial scene the lucky event comes from the tutorial
                        // controller; otherwise the first event returned by ChooseNewEvents for
                        // today's main class with the Lucky nature is used.
                        if (Config.IN_TUTORIAL_SCENE) {
                            evDef = Game.I.tutorialController.LuckyEvent;
                        } else {
                            evDef = Game.I.eventController.ChooseNewEvents(todayEvent.GetMainClass(), EventNature.Lucky, false, false,
                                    false, null, true, 1,"",null,0,0, eventPrediction.PredictionType)[0];
                        }
                        // The current event is swapped before EventIsFulfilledCO, so the
                        // fulfilment that plays is the lucky replacement.
                        Game.I.eventController.ReplaceCurrentEventWith(evDef);
                        var isLucky = true;
                        Game.I.statisticsHandler.Increment(StatisticType.N_EVENTS_PREVENTED);
                        yield return uiPrediction.EventIsFulfilledCO(isLucky);
                    } else {
                        Game.I.statisticsHandler.Increment(StatisticType.N_EVENTS_PREVENTED);
                        yield return uiPrediction.EventIsPreventedCO();
                    }
                } else {
                    CLog("You lost! Fulfilled!");
                    yield return uiPrediction.EventIsFulfilledCO(forceLuckyEvent);
                }
            } else {
                CLog("No scale conditions: always arrives");
                yield return uiPrediction.EventIsFulfilledCO(forceLuckyEvent);
            }
        } else {
            CLog("Not showing battle: always arrives");
            yield return uiPrediction.EventIsFulfilledCO(forceLuckyEvent);
        }

        // End crisis
        if (eventIsPreventable) {
            CLog("Crisis end");
            yield return StopTheCrisis(ssgaDataRef.reference);
        }

        uiScalesHandler.EnableManualControl();
        // Clears the scale's ticks once manual control is back.
        uiScaleBalance.TurnAllTicksOff();

        // Analytics
        AnalyticsHelper.Send("event_arrived", new System.Collections.Generic.Dictionary<string, object>() {
                    { "scaleDef", uiScaleBalance.Scale.name},
                    {"eventDef", eventPrediction.GetAvailableName() },
                    {"totAttack", totAttack},
                    {"totDefense", totDefense },
                    {"normalizedRoll", normalizedRoll},
                    {"eventFulfilled", eventFulfilled }
                }, true);

        // Update snowballing risk for Normal/Boss
        if (eventIsPreventable) {
            // Snowball rule for preventable events: the counter rises only when the event was
            // fulfilled and the scale's threat (boss included) is at least
            // DeadlySkullsRiseAtThreat. Any other outcome resets it to 0, including arrivals where
            // no battle ran and eventFulfilled stayed false.
            var scaleBalance = Game.I.scalesHandler.GetBalance(uiScaleBalance.Scale);
            if (eventFulfilled && Game.I.scalesHandler.ThreatWithBoss(uiScaleBalance.Scale) >= EventController.DeadlySkullsRiseAtThreat) {
                scaleBalance.saveData.nFailedEventsInARow++;
                Debug.LogError($"[SNOWBALL] Failed {scaleBalance.saveData.nFailedEventsInARow} in a row for {uiScaleBalance.Scale.name}");
            } else {
                scaleBalance.saveData.nFailedEventsInARow = 0;
                Debug.LogError($"[SNOWBALL] Reset failing to zero for {uiScaleBalance.Scale.name}");
            }
        }

    }

    /// <summary>
    /// Moves the scale UI into battle form, computes attack and defense, decides the outcome (by
    /// auto-resolve or roll), animates the chance bar pointer to the roll, applies resource, unlock
    /// and visual consequences, then animates the UI back and restores layout and input focus. The
    /// outcome is decided before any animation, so the pointer only shows a result already fixed.
    /// </summary>
    private IEnumerator ReusingScaleBattleCO(UIScaleBalance uiScaleBalance,EventPrediction eventPrediction, bool eventIsPreventable) {
        IsCurrentlyBattling = true;
        chanceBarUI = uiScaleBalance.chanceBarUI;
        rollButton = uiScaleBalance.rollButton;
        var battleUI = uiScaleBalance.BattleUI;
        // This focus group is given input focus for the roll button and released at the end.
        var focusGroup = uiScaleBalance.GetComponent<InputFocusGroupNonGeneric>();
        // Transform UI into battle UI
        var startPos = uiScaleBalance.transform.position;
        var startScale = uiScaleBalance.transform.localScale.x;
        var scaleUIsParent = uiScaleBalance.transform.parent;
        // The parent's layout components would keep repositioning the scale UI during the move, so
        // they are disabled here and re-enabled after the UI is back.
        scaleUIsParent.GetComponent<ContentSizeFitter>().enabled = false;
        scaleUIsParent.GetComponent<HorizontalLayoutGroup>().enabled = false;
        uiScaleBalance.PrepareForNewBattle(true);
        float t = 0;
        Game.I.audioController.Play("ui_swosh");
        // Fast mode shortens the move to a fifth of its period.
        var battleUIAnimPeriod_actual = battleUIAnimPeriod;
        if (TConfig.I.SuperFastPassTurn_RemoveWaits) battleUIAnimPeriod_actual /= 5f;
        // t advances by deltaTime/period, so the move lasts about one period. t can pass 1 on the
        // last frame; positions use LerpUnclamped so curves may overshoot, while scale uses the
        // clamped Lerp.
        while (t < 1f) {
            t += Time.deltaTime / battleUIAnimPeriod_actual;
            uiScaleBalance.transform.position = new Vector3(
                Mathf.LerpUnclamped(startPos.x, battleUIPosition.x, battleUiPosXCurve.Evaluate(t)),
                Mathf.LerpUnclamped(startPos.y, battleUIPosition.y, battleUiPosYCurve.Evaluate(t)), 0f);
            uiScaleBalance.transform.localScale =
                Vector3.one * Mathf.Lerp(startScale, battleUIScale, battleUiScaleCurve.Evaluate(t));
            yield return null;
        }

        // Determine total attack and defense:
        totAttack = ScalesHandler.I.GetGemValue(GemType.Resources, uiScaleBalance.Scale, false, 0, false, GemSourceType.ALL);
        totDefense = ScalesHandler.I.GetGemValue(GemType.Resources, uiScaleBalance.Scale, true, 0, false, GemSourceType.ALL);
        eventFulfilled = false;
        normalizedRoll = 0f;
        bool autoResolved = false;
        // Deterministic predictions skip the roll at the extremes. For example, with AUTOWIN_RATIO
        // 0 and a ratio of 0, the event is prevented with no roll and normalizedRoll stays 0; any
        // ratio in between still rolls.
        if (eventPrediction.IsDeterministic) {
            float winRatio = ChanceBetweenAttackAndDefense(totAttack, totDefense, uiScaleBalance.Scale, out _, out _,
                fixUseBossValue: true);
            if (winRatio <= AUTOWIN_RATIO) {
                autoResolved = true;
            } else if (winRatio >= 1f - AUTOWIN_RATIO) {
                eventFulfilled = true;
                autoResolved = true;
            } else {
                eventFulfilled = CheckIfEventFulfilled(totAttack, totDefense, uiScaleBalance.Scale,
                    out normalizedRoll);
            }
        } else {
            eventFulfilled = CheckIfEventFulfilled(totAttack, totDefense, uiScaleBalance.Scale,
                out normalizedRoll);
        }

        // Published for PredictionArrivalCO, which reads it after this coroutine finishes.
        currentEventFulfilled = eventFulfilled;

        currentNormalizedRoll = normalizedRoll;
        // Save the "Arrival power"
        if (GConfig.I.EventStrengthUsesOnlyBadGems)
            eventPrediction.saveData.ArrivalDanger = totAttack;
        else
            eventPrediction.saveData.ArrivalDanger = eventFulfilled ? totAttack : totDefense;

        battleUI.SetActive(true);
        chanceBarUI.SetActive(true);
        chanceBarUI.GetComponent<Animation>().Play("ChanceBar_Enter");
        Game.I.audioController.Play("ui_swosh", -0.05f);
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
            yield return new WaitForSeconds(0.5f);

        // Set bar initial position
        float barRatio = 0f;
        // The bar shows the defense's share, one minus the attack ratio; for example, an attack
        // ratio of 0.25 sets the bar to 0.75.
        barRatio = 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(totAttack, totDefense, eventPrediction.ScaleDef, out _, out _,
            fixUseBossValue: true);
        // These bar transforms are kept so both halves can be reset to half width after the
        // battle.
        var lft = chanceBarUI.BadBar.transform;
        var rgt = chanceBarUI.GoodBar.transform;
        chanceBarUI.SetRatio(barRatio);
        chanceBarUI.SetNextTurnRatio(barRatio);
        // The pointer starts at the bar's left edge and stays hidden until the roll is confirmed.
        chanceBarUI.Pointer.transform.localPosition = Vector3.zero;
        chanceBarUI.Pointer.SetActive(false);
        var eyeAnimator = uiScaleBalance.classImageUI.Eye.GetComponent<SpriteSwapAnimator>();

        // Pre-pointer-animation pause
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims) {
            yield return new WaitForSeconds(chanceBarUI.preRollTime);
        }
        // Auto-resolved battles skip the button and every pointer animation and go straight to the
        // consequences.
        if (!autoResolved) {
            chanceBarUI.GetComponent<Animation>().Play("ChanceBar_ButtonIn");
            Game.I.audioController.Play("ui_swosh", 0.05f);
            if (!TConfig.I.SuperFastPassTurn_PrepareAnims) {
                yield return new WaitForSeconds(0.5f);
            }

            StaticInput.ForceInGameStartFocusOn(focusGroup);

            rollConfirm = false;
            rollButton.SetActive(true);
            // The closure only raises the flag. The loop below has no timeout, so the battle waits
            // as long as the player does.
            rollButton.action = () => {
                rollConfirm = true;
            };
            while (!rollConfirm) {
                yield return null;
            }

            rollButton.SetActive(false);
            Game.I.audioController.FadeOut("event_tension", SfxType.Jingle);

            // Pointer animation
            chanceBarUI.Pointer.SetActive(true);
            // Each kick sweeps the full bar width, even kicks left to right and odd kicks right to
            // left. Kick k lasts 1/(maxKick-k) seconds, so the pointer slows down: with 20 kicks,
            // the first takes 0.05 s and the last takes 1 s.
            float pointerAnimPeriod = 0f;
            var pointerTr = chanceBarUI.Pointer.transform;
            // The kick count picks the edge the final sweep starts from. 19 kicks end on the right
            // edge, and 20 kicks end on the left edge; either way the sweep starts from the side
            // opposite where the pointer will stop.
            int maxKick = (normalizedRoll < .5f ? 19 : 20);
            for (int kick = 0; kick < maxKick; kick++) {
                pointerAnimPeriod = 1f / (maxKick - kick);
                if (TConfig.I.SuperFastPassTurn_RemoveWaits) pointerAnimPeriod /= 5f;
                t = 0f;
                bool playedAudio = false;
                while (t < 1f) {
                    t += Time.deltaTime / pointerAnimPeriod;
                    // Clamped because t overshoots 1 on the last frame of a kick.
                    var ratio = (kick % 2 == 1 ? 1 - t : t);
                    ratio = Mathf.Clamp01(ratio);
                    pointerTr.localPosition = Vector3.right *
                                              (ratio * pointerTr.parent.GetComponent<RectTransform>().rect.width);
                    // The eye's Alert frame is chosen by which band of the bar the pointer is in,
                    // split at 0.4 and 0.6.
                    if (Game.I.playerGameDetails.saveData.sentientDomains) {
                        if (ratio > .6f) {
                            eyeAnimator.Play("Alert", true, 5); // in the arena area that belongs to the other player
                        } else if (ratio < .4f) {
                            eyeAnimator.Play("Alert", true, 3); // in the arena area that belongs to Dom
                        } else {
                            eyeAnimator.Play("Alert", true, 0);
                        }
                    }

                    // The tick sound plays once per kick, near the end of the sweep.
                    if (t > .95f) {
                        if (!playedAudio) {
                            playedAudio = true;
                            Game.I.audioController.Play("ui_wood_hover", 0f, 0.05f);
                        }
                    }

                    yield return null;
                }
            }

            t = 0;
            pointerAnimPeriod = 1f;
            if (TConfig.I.SuperFastPassTurn_RemoveWaits) pointerAnimPeriod /= 5f;
            // The width is read once here instead of every frame as in the kicks.
            var cbW = pointerTr.parent.GetComponent<RectTransform>().rect.width;
            bool playedAudio2 = false;
            while (t < 1f) {
                t += Time.deltaTime / pointerAnimPeriod;
                var ratio = chanceResultAnimCurve.Evaluate(t) * (1 - normalizedRoll);
                // Either formula ends at 1 - normalizedRoll when the curve ends at 1. For example,
                // roll 0.3 gives 19 kicks and a sweep from 1 down to 0.7; roll 0.7 gives 20 kicks
                // and a sweep from 0 up to 0.3.
                if (maxKick % 2 == 1) ratio = 1f - chanceResultAnimCurve.Evaluate(t) * normalizedRoll;
                pointerTr.localPosition = Vector3.right * (ratio * cbW);
                if (Game.I.playerGameDetails.saveData.sentientDomains) {
                    if (ratio > .6f) {
                        eyeAnimator.Play("Alert", true, 5); // in the arena area that belongs to the other player
                    } else if (ratio < .4f) {
                        eyeAnimator.Play("Alert", true, 3); // in the arena area that belongs to Dom
                    } else {
                        eyeAnimator.Play("Alert", true, 0);
                    }
                }

                if (t > .95f) {
                    if (!playedAudio2) {
                        playedAudio2 = true;
                        Game.I.audioController.Play("ui_wood_hover", 0f, 0.05f);
                    }
                }

                yield return null;
            }
        }

        // After a non-fulfilled outcome the arrival strength is measured again, replacing the
        // value taken before the battle.
        if (!eventFulfilled) {
            eventPrediction.saveData.ArrivalStrength = Game.I.scalesHandler.StrengthMeasuredFromDangerOrThreat(eventPrediction.ScaleDef, eventPrediction);
            if (EventController.DEBUG_STRENGTH) Debug.Log($"[STRENGTH] Recomputed Good event with arrival strength {eventPrediction.saveData.ArrivalStrength}");
        }

        if (eventIsPreventable) {
            // For preventable events both gem resources of the scale are set to 0, so attack and
            // defense are spent by the battle.
            Game.I.resourcesHandler.ForceTo(eventPrediction.ScaleDef.GetGemForLowering(),0);
            Game.I.resourcesHandler.ForceTo(eventPrediction.ScaleDef.GetGemForRising(),0);
        }

        SkipUpdatingEventChances = true;

        // Update Pass Turn menu
        int firstBossDayIsNow = Game.I.yearController.FirstBossDay;
        if (GConfig.I.demoEnabled) firstBossDayIsNow = 22;
        // Memory unlocks and their instructions are shown only for preventable events from the
        // first boss day on, followed by a 2 s pause outside fast mode.
        if (eventIsPreventable && Game.CurrentDay >= firstBossDayIsNow) {
            Game.I.passTurnController.UnlockMemoryUnlocks();
            yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
            if (!TConfig.I.SuperFastPassTurn_RemoveWaits)
                yield return new WaitForSeconds(2f);
        }

        // Update the unlock gems
        if(GConfig.I.unlockPointsTiedToEvents)
        {
            if (eventFulfilled)
            {
                yield return Game.I.passTurnController.UpdateUnlockGemsCO(GConfig.I.unlockPointsPerEvent, uiScaleBalance.Scale);
            } else
            {
                yield return Game.I.passTurnController.UpdateUnlockGemsCO(GConfig.I.unlockPointsPerEvent + GConfig.I.unlockPointsPerLucky, uiScaleBalance.Scale);
            }
        } 
        else if(GConfig.I.unlockPointsTiedToBalance && totDefense > 0)
        {
            yield return Game.I.passTurnController.UpdateUnlockGemsCO(totDefense, uiScaleBalance.Scale);
        }
        

        // The button-out animation runs only when there was some defense.
        if (totDefense > 0) {
            chanceBarUI.GetComponent<Animation>().Play("ChanceBar_ButtonOut");
        }


        uiScaleBalance.scaleArrivedParticles.SetActive(true);
        var emission = uiScaleBalance.scaleArrivedParticles.emission;
        // The arrival particles are tinted with the scale's colour before emission starts.
        uiScaleBalance.Scale.ApplyColor(uiScaleBalance.scaleArrivedParticles);
        emission.enabled = true;
        Game.I.audioController.Play("ui_magic_appear");
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
            yield return new WaitForSeconds(chanceBarUI.postRollTimePreParticles);

        // Turn eyes red (not for top game)
        uiScaleBalance.classImageUI.SetCutoff(eventFulfilled ? 0f : 1f);
        if (Game.I.playerGameDetails.saveData.sentientDomains) {
            if (eventFulfilled) {
                eyeAnimator.Play("Angry");
            } else {
                eyeAnimator.Play("Happy");
            }
        }

        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
            yield return new WaitForSeconds(chanceBarUI.postRollTimePostParticles);

        // Emission stops here, but the particle object is only deactivated during the restore
        // below.
        emission.enabled = false;

        // Transform battle UI BACK INTO UI
        chanceBarUI.GetComponent<Animation>().Play("ChanceBar_Exit");
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
            yield return new WaitForSeconds(0.5f);
        t = 0f;
        battleUIAnimPeriod_actual = battleUIAnimPeriod;
        if (TConfig.I.SuperFastPassTurn_RemoveWaits) battleUIAnimPeriod_actual /= 5f;
        // The return trip reuses the same curves. X and scale are evaluated with t as before,
        // while Y uses 1 - curve(1 - t) so its shape is mirrored.
        while (t < 1f) {
            t += Time.deltaTime / battleUIAnimPeriod_actual;
            uiScaleBalance.transform.position = new Vector3(
                Mathf.LerpUnclamped(battleUIPosition.x, startPos.x, battleUiPosXCurve.Evaluate(t)),
                Mathf.LerpUnclamped(battleUIPosition.y, startPos.y, 1f - battleUiPosYCurve.Evaluate(1f - t)),
                0);
            uiScaleBalance.transform.localScale =
                Vector3.one * Mathf.Lerp(battleUIScale, startScale, battleUiScaleCurve.Evaluate(t));
            yield return null;
        }

        // The layout is restored only after the UI is back at its start position, so the group
        // takes over from there.
        scaleUIsParent.GetComponent<ContentSizeFitter>().enabled = true;
        scaleUIsParent.GetComponent<HorizontalLayoutGroup>().enabled = true;
        battleUI.SetActive(false);
        lft.localScale = new Vector3(.5f, 1, 1);
        rgt.localScale = new Vector3(.5f, 1, 1);
        uiScaleBalance.defenseLoweringIconUI.SetNumber(0);
        uiScaleBalance.defenseRisingIconUI.SetNumber(0);
        uiScaleBalance.PrepareForNewBattle(false);
        chanceBarUI.Pointer.SetActive(false);
        uiScaleBalance.scaleArrivedParticles.SetActive(false);
        IsCurrentlyBattling = false;
        StaticInput.ForceInGameStopFocusOn(focusGroup);


        // Cleared last, after every visual of the battle has been restored.
        SkipUpdatingEventChances = false;
    }

    /// <summary>
    /// Returns true when the event is fulfilled and writes the roll used. Without
    /// CHANCE_OF_PREVENTION, the event is fulfilled only when attack exceeds defense and the roll
    /// is 0. Without equal weighting, defense at least attack prevents with roll 0, including when
    /// both totals are 0.
    /// </summary>
    private bool CheckIfEventFulfilled(int attack, int defense,ScaleDefinition scale, out float normalizedRoll) {
        if (CHANCE_OF_PREVENTION) {
            if (!AttackAndDefenseWeighTheSame && defense >= attack) {
                // You win!
                normalizedRoll = 0;
                return false;
            } else {
                // Without equal weighting, the event is prevented when the roll is below
                // defense/attack. For example, attack 10 and defense 5 give 0.5, so roll 0.3
                // prevents and roll 0.7 fulfils.
                normalizedRoll = CRandom.I.Float();
                Debug.LogWarning("Rolled: " + normalizedRoll);
                bool attackWon;
                if (AttackAndDefenseWeighTheSame) {

                    var attackThreshold = ChanceBetweenAttackAndDefense(attack, defense, scale, out _, out _,true);
                    float chanceToWin = 1f - attackThreshold;
                    Debug.LogWarning("Attack threshold: " + attackThreshold + "   Win chance: " + (chanceToWin*100)+"%");
                    currentAttackRatio = attackThreshold;
                    // With equal weighting, the event is fulfilled when the roll falls below the
                    // attack ratio.
                    bool wins = normalizedRoll < attackThreshold;

                    // "Post-transformation":FORCED WINNING AND LOSING
                    if (wins && chanceToWin >= .9f) {
                        if (normalizedRoll >= .01f) {
                            normalizedRoll += .1f;
                        }
                    } else if(wins && attackThreshold > .1f && Mathf.Abs(attackThreshold - normalizedRoll) <= .02f) {
                        normalizedRoll += .02f;
                    } 

                    normalizedRoll = Mathf.Clamp01(normalizedRoll);

                    attackWon = normalizedRoll >= attackThreshold;
                } else {
                    var d = ((defense * 1f) / (attack));
                    attackWon = normalizedRoll < d;
                }
                return !attackWon;
            }

        } else {
            var diff = attack - defense;
            normalizedRoll = 0;
            return (diff > 0);
        }
    }

    /// <summary>
    /// Re-evaluated on every access. MoreRandom doubles the config value, and NoRandom, checked
    /// last, forces 0 even when both traits are present.
    /// </summary>
    public static int THREAT_DIFF_MULTIPLIER {
        get {
            var result = GConfig.I.ThreatDiffMultiplier;
            if (GTH.HasGlobalTrait(ParametericLogicID.MoreRandom)) result *= 2;
            if (GTH.HasGlobalTrait(ParametericLogicID.NoRandom)) result = 0;
            return result;
        }
    }
    /// <summary>
    /// Used as the floor for the linear formula's difference scale.
    /// </summary>
    public static int THREAT_DIFF_MINIMUM => THREAT_DIFF_MULTIPLIER;

    /// <summary>
    /// Returns the attack's ratio in [0, 1], where 0.5 means even. The out values report how much
    /// more defense is needed to reach a ratio of 0 and how far defense is past that point; both
    /// are non-zero only in the linear branch.
    /// </summary>
    public  float ChanceBetweenAttackAndDefense(float attack, float defense, ScaleDefinition scale,out int actualDiffTo100, out int valueAbove100, bool fixUseBossValue = false) {
        actualDiffTo100 = 0;
        valueAbove100 = 0;
        float total = attack + defense;
        
        // Threat is floored at 1 before being converted to an attack value.
        int threat = Mathf.Max(1,Game.I.scalesHandler.ThreatWithBoss(scale,fixUseBossValue: fixUseBossValue));
        var att = Game.I.scalesHandler.ThreatToAttackValue_Normal(threat);
        // diffOf100 is the defense lead that moves the ratio all the way from 0.5 to 0.
        int diffOf100 = att * THREAT_DIFF_MULTIPLIER;

        // With no attack and no defense the result is an even 0.5, whatever mode is active.
        if (total == 0) {
            actualDiffTo100 = Mathf.Max(0, diffOf100);
            valueAbove100 = 0;
            return 0.5f;
        }


        // If statement composition:
        // - Value is computed (for BMG/analytics/GD)
        // - If statement is activated depending on what we want to use

        // #LINEARCHANCE
        if (LINEAR_CHANCE) {
            // "difference as percentage"
            var diffOpposite = defense - attack;
            // When the multiplier is 0 (NoRandom), diffOf100 is 0. The float division below then
            // yields infinity, so any non-zero difference snaps the result to 0 or 1.
            diffOf100 = Mathf.Max(THREAT_DIFF_MINIMUM, diffOf100);

            // For example, with diffOf100 100 and a defense lead of 120, actualDiffTo100 is 0 and
            // valueAbove100 is 20. With a lead of 50, actualDiffTo100 is 50.
            actualDiffTo100 = Mathf.Max(0, diffOf100 - (int)diffOpposite);
            if (actualDiffTo100 == 0) valueAbove100 = (int)diffOpposite - diffOf100;

            // Worked example: diffOf100 100, defense 80 and attack 30 give a lead of 50, so the
            // difference is 0.25 and the function returns 1 - 0.75 = 0.25. A lead of 100 or more
            // returns 0, and a deficit of 100 or more returns 1.
            var difference = diffOpposite == 0 ? 0f : (diffOpposite) * ((50f) / (diffOf100 )) / 100f;
            float center = 0.5f;
            float clamp = 0f;
            return 1f - Mathf.Clamp(center + difference, clamp, 1f - clamp);
        }

        // #LOGARITHMIC
        if (LOGARITHMIC_CHANCE) {
            // Simple logarithmic interpolation, with "breaking point"
            // I.e. from a -1000 to a +50, we ignore 950
            var diff = defense - attack;
            // Uses log base 5000 of |diff| + 1, signed by the lead. Since 0.5 plus the value is
            // clamped to [0.01, 0.99], any difference of about 64 or more already saturates.
            float value = Mathf.Log(Mathf.Abs(diff) + 1, 5000);
            value = Mathf.Sign(diff) * Mathf.Clamp01(value);
            float center = 0.5f;
            float clamp = 0.01f;
            return 1f - Mathf.Clamp(center + value, clamp, 1f - clamp);
        }

        // Legacy, quadratic:
        int pow = 2;
        // For example, attack 3 and defense 4 give 9 / (9 + 16) = 0.36.
        var aP = Mathf.Pow(attack, pow);
        var dP = Mathf.Pow(defense, pow);
        return aP / (aP + dP);
    }

    /// <summary>
    /// A just-passed minor prediction is made active before today's prediction is read. With no
    /// prediction for today, it warns and ends without a reveal.
    /// </summary>
    public IEnumerator PredictionRevealCO() {
        CLog("Prediction Reveal CO");
        var uiPredictionList = Game.I.uiPredictionList;
        if (Game.I.eventController.justPassedPrediction.IsMinor) {
            Game.I.uiPredictionList.SetActiveMinor(Game.I.eventController.justPassedPrediction);
        }

        var uiPrediction = uiPredictionList.TodayUIPrediction;
        if (uiPrediction == null) {
            Debug.LogWarning("Null UIPrediction!");
            yield break;
        }
        yield return uiPrediction.PredictionRevealCO();
    }

    /// <summary>
    /// Rebuilds the same "crisis_" key used at arrival and reverts it with the data captured then;
    /// does nothing when there is no prediction for today.
    /// </summary>
    public IEnumerator StopTheCrisis(SSGAData data) {
        var uiPrediction = Game.I.uiPredictionList.TodayUIPrediction;
        if (uiPrediction == null) yield break;
        CLog("Stop Crisis animation");
        var sEvDef = uiPrediction.EventScale;
        var scaleDef = Game.I.scalesHandler.GetBalance(sEvDef).Scale;
        var sAnim = "crisis_" + scaleDef.name.ToLower();
        yield return Game.I.CustomEventAnimationsHandler.RevertCustomAnimationCO(sAnim, data);
    }


    private void CLog(string s) {
        if (VERBOSE)
            Debug.Log("[Pred Battle] " + s);
    }

    /// <summary>
    /// Each unit of n bumps the attack pop-up's value and shows it.
    /// </summary>
    private void AddToAttackStrength(ScaleDefinition scale, int n) {
        for (int i = 0; i < n; i++) {
            popUpAttack.IncreaseValue();
            popUpAttack.ShowValue();
        }
    }
    /// <summary>
    /// Each unit bumps the defense pop-up; the chance display is refreshed once after all n.
    /// </summary>
    private void AddToDefenseStrength(ScaleDefinition scale, int n) {
        for (int i = 0; i < n; i++) {
            popUpDefense.IncreaseValue();
            popUpDefense.SetActive(true);
        }
        RefreshChanceUI();
    }
    
    /// <summary>
    /// Defense is capped at attack, so the display never shows more defense than attack; for
    /// example, attack 5 and defense 8 display as 5 against 5.
    /// </summary>
    private void RefreshChanceUI() {
        var attack = popUpAttack.GetValue();
        var defense = Mathf.Min(attack, popUpDefense.GetValue());
        predictionBattleUI.chanceUI.SetActive(true);
        predictionBattleUI.chanceUI.Pulse(PulseType.Correct);
        predictionBattleUI.chanceUI.SetPercentage(defense, attack);
    }

    /// <summary>
    /// Returns the attack value that one extra threat step adds. For threat T, it is the value at T
    /// minus the value at T - 1.
    /// </summary>
    private int DeltaAttackValue(int attackThreat) {
        return Game.I.scalesHandler.ThreatToAttackValue(attackThreat) -
               Game.I.scalesHandler.ThreatToAttackValue(attackThreat - 1);
    }

    /// <summary>
    /// The pool is always collected first. When ScalesHandler.ATTACK_GEMS_PRODUCED_BY_THREAT is
    /// set, buildings and creatures are skipped.
    /// </summary>
    private IEnumerator GemsFromGameElementsCO(EventPrediction eventPrediction, bool addsToDefense, int upTo) {
        yield return GemsFromPoolCO(eventPrediction, addsToDefense, upTo);
        if (ScalesHandler.ATTACK_GEMS_PRODUCED_BY_THREAT) yield break;
        yield return GemsFromBuildingsCO(eventPrediction, addsToDefense);
        yield return GemsFromCreaturesCO(eventPrediction, addsToDefense);
    }
    /// <summary>
    /// A scale raw value of 0 yields nothing. Otherwise its sign and the target side pick the gem
    /// kind: positive scale plus defense, or negative scale plus attack, uses lowering gems. Each
    /// gem gets its own flight, started without waiting and spaced by the spawn delay, and the
    /// coroutine then waits until every pop-up has landed.
    /// </summary>
    private IEnumerator GemsFromCreaturesCO(EventPrediction eventPrediction, bool addsToDefense) {
        var scale = eventPrediction.ScaleDef;
        var totScale = Game.I.scalesHandler.GetRawValue(scale);
        if (totScale == 0) yield break;

        var isPositiveScaleValue = (totScale > 0);
        var getForLowering = (isPositiveScaleValue == addsToDefense);
        var creatures = Game.I.creaturesHandler.GetAllCreatures();

        foreach (var creature in creatures) {
            var number = creature.GetTotGemsForScale(scale, getForLowering);
            var tr = creature.transform;
            var sprite = scale.GetGemSpriteFromPositive(!getForLowering);
            for (int i = 0; i < number; i++) {
                var toTr = (addsToDefense) ?
                    popUpDefense.imageUI.transform : popUpAttack.imageUI.transform;
                if (addsToDefense) {
                    StartCoroutine(CollectOneDefenseRoutine(tr, toTr, sprite, scale));
                } else {
                    StartCoroutine(CollectOneAttackRoutine(tr, toTr, sprite, scale));
                }
                yield return new WaitForSeconds(GConfig.I.manyFloatsSpawnDelay_attackScales);
            }
        }

        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
    }
    /// <summary>
    /// Sends a single flight that carries the whole count, so the pop-up grows by n at once when it
    /// lands. The count is capped at upTo only when upTo is positive and
    /// DEPLETE_ALL_DEFENSES_ON_ARRIVAL is off.
    /// </summary>
    private IEnumerator GemsFromPoolCO(EventPrediction eventPrediction, bool addsToDefense, int upTo) {
        var scale = eventPrediction.ScaleDef;
        var totScale = Game.I.scalesHandler.GetRawValue(scale);
        if (totScale == 0) yield break;

        var isPositiveScaleValue = (totScale > 0);
        var equalsAddsToDefense = (isPositiveScaleValue == addsToDefense);
        var resType = (equalsAddsToDefense) ? scale.lowerGem : scale.riseGem;
        var number = Game.I.resourcesHandler.GetCurrentResourceValueForType(resType); // how many current;
        if (upTo > 0 && !DEPLETE_ALL_DEFENSES_ON_ARRIVAL)
            number = Mathf.Min(number, upTo);
        var tr = Game.I.scalesHandlerGUI.GetScaleTransform(resType);
        var sprite = scale.GetGemSpriteFromPositive(!equalsAddsToDefense);
        var toTr = (addsToDefense) ?
            popUpDefense.imageUI.transform : popUpAttack.imageUI.transform;
        if (addsToDefense) {
            StartCoroutine(CollectOneDefenseRoutine(tr, toTr, sprite, scale, number));
        } else {
            StartCoroutine(CollectOneAttackRoutine(tr, toTr, sprite, scale, number));
        }
        yield return new WaitForSeconds(GConfig.I.manyFloatsSpawnDelay_attackScales);

        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
    }
    /// <summary>
    /// Uses the same sign rule as the creatures. Null building entries are logged and skipped so
    /// one bad entry does not stop the collection.
    /// </summary>
    private IEnumerator GemsFromBuildingsCO(EventPrediction eventPrediction, bool addsToDefense) {
        var scale = eventPrediction.ScaleDef;
        var totScale = Game.I.scalesHandler.GetRawValue(scale);
        if (totScale == 0) yield break;

        var isPositiveScaleValue = (totScale > 0);
        var buildings = Game.I.buildingsHandler.AllBuildings();
        foreach (var building in buildings) {
            if (building == null) {
                Debug.LogError("Trying to get scales from a null building. Maybe after an upgrade?");
                continue;
            }
            var getForLowering =(addsToDefense == isPositiveScaleValue);
            var number = building.GetTotGemsForScale(scale, getForLowering);
            var tr = building.transform;
            if (number > 0) {
                Debug.Log($"building {building.name} produces {number}");
            }
            
            var sprite = scale.GetGemSpriteFromPositive(!getForLowering);
            for (int i = 0; i < number; i++) {
                var toTr = ((addsToDefense) ?
                    popUpDefense.imageUI.transform : popUpAttack.imageUI.transform);
                if (addsToDefense) {
                    StartCoroutine(CollectOneDefenseRoutine(tr, toTr, sprite, scale));
                } else {
                    StartCoroutine(CollectOneAttackRoutine(tr, toTr, sprite, scale));
                }
                yield return new WaitForSeconds(GConfig.I.manyFloatsSpawnDelay_attackScales);

            }
        }

        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
    }
    

    /// <summary>
    /// The value is added only after the flight lands, so the pop-up's count trails the visuals.
    /// The burst effect is placed at the pop-up's target position.
    /// </summary>
    private IEnumerator CollectOneAttackRoutine(Transform fromTr, Transform toTr, Sprite condSprite, ScaleDefinition condScale, int n = 1) {
        FloatParams fp = new FloatParams(fromTr.position, toTr, condSprite);
        fp.popSpawnIt = false;
        fp.doPopPubbleFXs = true;
        yield return Game.I.floatingManager.SendOneCO(fp);
        AddToAttackStrength(condScale, n);
        ExplodeFX(popUpAttack);
    }
    /// <summary>
    /// Same as the attack routine, but landing also refreshes the chance display through
    /// AddToDefenseStrength.
    /// </summary>
    private IEnumerator CollectOneDefenseRoutine(Transform fromTr, Transform toTr, Sprite condSprite, ScaleDefinition condScale, int n = 1) {
        FloatParams fp = new FloatParams(fromTr.position, toTr, condSprite);
        fp.popSpawnIt = false;
        fp.doPopPubbleFXs = true;
        yield return Game.I.floatingManager.SendOneCO(fp);
        AddToDefenseStrength(condScale, n);
        ExplodeFX(popUpDefense);
    }

    /// <summary>
    /// A null pop-up simply skips the effect.
    /// </summary>
    private void ExplodeFX(ValuedFloatingPopUp popUp) {
        if (popUp == null) return;
        var fx = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.popsBubbleFX).transform;
        fx.transform.position = popUp.CurrentTargetPos;
    }
    


    /// <summary>
    /// Returns the defense's chance for the scale as it will stand next turn. Next-turn rise gains
    /// are added to the total passed as attack and lowering gains to the total passed as defense.
    /// Unlike the battle, it calls ChanceBetweenAttackAndDefense with the default fixUseBossValue
    /// of false.
    /// </summary>
    public float CurrentChanceBetweenAttackAndDefense(ScaleDefinition scale) {
        // Calculate event prediction success ratio, including next turn gains
        var totCondPos = ScalesHandler.I.GetGemValue(GemType.Resources, scale, false,0);
        var totCondNeg = ScalesHandler.I.GetGemValue(GemType.Resources, scale, true, 0);
        int gainRise = (int)Game.I.resourcesHandler.GetNextTurnGain(scale.GetGemForRising());
        int gainLower = (int)Game.I.resourcesHandler.GetNextTurnGain(scale.GetGemForLowering());
        totCondNeg += gainLower;
        totCondPos += gainRise;

        return 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(totCondPos, totCondNeg,scale, out _, out _);
    }
}
