/*
 * Tracks the apocalypse state (arrived, finished, day of arrival), which lives in the event
 * controller's save data, and decides when the apocalypse starts and when it ends. It also rolls
 * the scheduled apocalypse and mini-apocalypse event predictions and plays the incoming and ending
 * cutscenes as coroutines. Start is triggered either by reaching the configured forced turn or by
 * a built building whose definition ID is callApocDefID. Finishing needs the apocalypse to have
 * arrived, no apocalyptic predictions left, and TotalDuration turns to have elapsed since arrival.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cat.Localization;

public class ApocalypseController : MonoBehaviour
{
    [Header("Parameters")]
    public int phase1EventsNumber = 2;
    public int phase2EventsNumber = 2;
    public int phase3EventsNumber = 2;

    /// <summary>
    /// One turn before the first apocalypse event when GameUniqueVersion is 103 or higher, six
    /// otherwise; RollEventPredictions and TotalDuration both build on this value.
    /// </summary>
    public int turnsBeforeApocEvents => VersionChecker.GameUniqueVersion >= 103 ? 1 : 6;
    public int turnsBetweenEvents => 6;

    public int turnsBeforeMiniApocEvents => 2;
    public int turnsBetweenMiniApocEvents => turnsBetweenEvents;

    public int TotalEvents =>
        this.phase1EventsNumber +
        this.phase2EventsNumber +
        this.phase3EventsNumber;

    /// <summary>
    /// With the defaults and version 103 or higher: 1 + 6 events * 6 turns = 37 turns; on older
    /// versions 6 + 36 = 42; endNextTurn shortcuts it to 1.
    /// </summary>
    public int TotalDuration
    {
        get
        {
            if (endNextTurn)
                return 1;
            else
                return this.turnsBeforeApocEvents + this.TotalEvents * this.turnsBetweenEvents;
        }
    }


    [Header("Debug")]
    public bool skipAnimation;
    public bool endNextTurn = false;

    public EventPrediction[] ApocalypseEventPredictions;

    public GodAnimation godAnimation => MonoSingleton<GodAnimation>.I;

    /// <summary>
    /// Arrived, Finished and DayOfArrival hold no state on this component; they read and write the
    /// event controller's save data, so they persist with that save.
    /// </summary>
    public bool Arrived
    {
        get => Game.I.eventController.saveData.apocalypseArrived;
        set => Game.I.eventController.saveData.apocalypseArrived = value;
    }

    public bool Finished
    {
        get => Game.I.eventController.saveData.apocalypseFinished;
        set => Game.I.eventController.saveData.apocalypseFinished = value;
    }

    public int DayOfArrival
    {
        get => Game.I.eventController.saveData.apocalypseDayStart;
        set => Game.I.eventController.saveData.apocalypseDayStart = value;
    }


    public void Initialise()
    {
        Clear();
    }

    public void Clear()
    {
        Arrived = false;
        DayOfArrival = 0;
        Finished = false;
    }


    public EventPrediction[] RollEventPredictions()
    {
        // Under the Santa elder no apocalypse events are scheduled at all.
        if (Game.ElderH.IsCurrent(ElderID.Santa))
            return System.Array.Empty<EventPrediction>();

        List<EventDefinition> apocEventList = new List<EventDefinition>();
        List<EventDefinition> allApocEvents = Game.I.eventController.GetAllEventDefinitions().LWhere(x => x.IsApocalypse());

        EventClass thirdPhaseClass = Game.I.scalesHandler.chosenScenario.BossClass;

        // Phase 1 candidates are every gameplay scale except the boss class's and cold ones.
        List<ScaleDefinition> firstPhaseScales = Game.I.scalesHandler.GameplayScales.Where(x => x.eventClass != thirdPhaseClass && !x.IsCold).ToList();
        // Sorting by a random key from 0 to 100 shuffles the list, so which scales feed phase 1
        // varies per roll.
        firstPhaseScales.SortBy(x => (int)(Random.value * 100));

        for (int iPhase1Event = 0; iPhase1Event < this.phase1EventsNumber; iPhase1Event++)
        {
            // Each phase 1 slot draws one event whose main class matches the i-th shuffled scale;
            // the list must hold at least phase1EventsNumber scales or the indexing throws.
            var event1 = RandomUtilities.RouletteSelectNonRepeating(1, allApocEvents.LWhere(x => x.apocalypsePhase == ApocalypsePhase.Phase1_ApocalypseFirstEvent && x.HasMainClass(firstPhaseScales[iPhase1Event].eventClass)), true, false);
            apocEventList.AddRange(event1);
        }

        if (this.phase2EventsNumber > 0)
        {
            var event2 = RandomUtilities.RouletteSelectNonRepeating(this.phase2EventsNumber, allApocEvents.LWhere(x => x.apocalypsePhase == ApocalypsePhase.Phase2), true, false);
            apocEventList.AddRange(event2);
        }

        // The final judgement is always appended last, after phases 1 and 2.
        EventDefinition finalJudgement = Game.I.eventController.GetEventByName("Apocalypse_FinalJudgement");
        apocEventList.Add(finalJudgement);


        EventPrediction[] eventList = new EventPrediction[apocEventList.Count];

        for (int i = 0; i < apocEventList.Count; i++)
        {
            // Event i lands on turnsBeforeApocEvents + 6*(i+1); with a 1-turn lead and five events
            // that gives turns 7, 13, 19, 25, 31.
            eventList[i] = new EventPrediction(this.turnsBeforeApocEvents + this.turnsBetweenEvents * (1 + i), apocEventList[i], PredictionType.Destiny);
            if (i == apocEventList.Count - 1)
            {
                // The last entry, the final judgement, is tagged with the boss class rather than
                // its own.
                eventList[i].eventClass = thirdPhaseClass;
            }
        }


        return eventList;
    }

    public EventPrediction[] RollMiniApocalypses()
    {
        // Candidates are the currently predicted events flagged apocalyptic; at least one is
        // needed, since an empty array makes the index below -1.
        EventPrediction[] apocCandidatesPredictions = Game.I.eventController.nextPredictionsList.Where(x => x.apocaliptic).ToArray();

        int nEvents = 4;

        EventPrediction[] eventList = new EventPrediction[nEvents];

        for (int i = 0; i < nEvents; i++)
        {
            // Mathf.Min reuses the last candidate's scale when fewer than four exist, e.g. with
            // two candidates events 2 and 3 both use candidate 1.
            ScaleDefinition scaleDef = apocCandidatesPredictions[Mathf.Min(i, apocCandidatesPredictions.Length - 1)].ScaleDef;

            // Turns are 2, 8, 14 and 20 with the current spacing.
            int turn = this.turnsBeforeMiniApocEvents + i * this.turnsBetweenMiniApocEvents;
            eventList[i] = new EventPrediction(turn, scaleDef.eventClass, EventNature.ScaleFlow, PredictionType.ApocalypticMini);
            int maxRes = -2;

            // incomingPrediction is pointed at each mini prediction before its event is chosen,
            // and is left on the last one afterwards.
            Game.I.eventController.incomingPrediction = eventList[i];
            var eventsChosen = Game.I.eventController.ChooseNewEvents(scaleDef.eventClass, EventNature.ScaleFlow, false, false, false, null, true, 1, "", null, maxRes, 0, PredictionType.ApocalypticMini, false, eventList[i]);

            eventList[i].Event = eventsChosen[0];
        }


        return eventList;
    }

    public ScaleDefinition scale1 => Game.I.scalesHandler.chosenScenario.BossClass.scale;
    /// <summary>
    /// scale2 to scale4 are the first three gameplay scales other than the boss scale, so at least
    /// three such scales must exist.
    /// </summary>
    public ScaleDefinition scale2 => Game.I.scalesHandler.GameplayScales.LWhere(x => x != scale1)[0];
    public ScaleDefinition scale3 => Game.I.scalesHandler.GameplayScales.LWhere(x => x != scale1)[1];
    public ScaleDefinition scale4 => Game.I.scalesHandler.GameplayScales.LWhere(x => x != scale1)[2];

    public IEnumerator AnimateIncomingCO()
    {
        // Set before any animation, so it holds even when the cutscene is skipped.
        Game.I.playerGameDetails.saveData.sentientDomains = true;
        // The sky, flash and floating-class sequence runs only when neither the local
        // skipAnimation flag nor the global SkipCutscenes config is set.
        if (!this.skipAnimation && !TConfig.I.SkipCutscenes)
        {
            Game.I.cameraIntroController.MoveToSky(false);
            yield return new WaitForSeconds(2.2f);

            Game.I.screenFlashGui.ResetGameColor();
            yield return new WaitForSeconds(0.3f);
            Game.I.screenFlashGui.ForceGameColor(ColorHelper.Mandy);
            yield return new WaitForSeconds(0.15f);
            Game.I.screenFlashGui.ForceGameColor(Color.white);
            yield return new WaitForSeconds(0.15f);
            Game.I.screenFlashGui.ForceGameColor(ColorHelper.Loulou);
            yield return new WaitForSeconds(0.15f);
            Game.I.screenFlashGui.ForceGameColor(ColorHelper.Mandy);
            yield return new WaitForSeconds(0.15f);
            Game.I.screenFlashGui.ForceGameColor(Color.white);
            yield return new WaitForSeconds(0.15f);
            Game.I.screenFlashGui.ResetGameColor();


            //show class 1
            FloatingClassUI class1UI = Game.I.tutorialController.message.FloatingClassUI1;
            class1UI.classUI.AssignScale(this.scale1);
            class1UI.Show();
            class1UI.GoTo(new Vector2(000, 0));
            class1UI.classUI.PlayEyeAnimation("Alert");

            Game.I.skyScreen.ShowGod();

            this.godAnimation.ShowGodClosed();

            yield return new WaitForSeconds(2f);

            FloatingClassUI class2UI = Game.I.tutorialController.message.FloatingClassUI2;
            class2UI.classUI.AssignScale(this.scale2);
            class2UI.Show();
            class2UI.GoTo(new Vector2(100, 100));
            class2UI.classUI.PlayEyeAnimation("Alert");

            FloatingClassUI class3UI = Game.I.tutorialController.message.FloatingClassUI3;
            class3UI.classUI.AssignScale(this.scale3);
            class3UI.Show();
            class3UI.GoTo(new Vector2(-100, 100));
            class3UI.classUI.PlayEyeAnimation("Alert");

            FloatingClassUI class4UI = Game.I.tutorialController.message.FloatingClassUI4;
            class4UI.classUI.AssignScale(this.scale4);
            class4UI.Show();
            class4UI.GoTo(new Vector2(0, -100));
            class4UI.classUI.PlayEyeAnimation("Alert");


            Game.I.screenFlashGui.ForceGameColor(ColorHelper.Mandy);
            yield return new WaitForSeconds(0.1f);
            Game.I.screenFlashGui.ResetGameColor();

            class1UI.classUI.PlayEyeAnimation("Doom");

            this.godAnimation.ShowGodOpen();

            yield return new WaitForSeconds(2f);

            Game.I.screenFlashGui.ForceGameColor(ColorHelper.Mandy);
            yield return new WaitForSeconds(0.1f);
            Game.I.screenFlashGui.ResetGameColor();

            this.godAnimation.ShowGodAngry();
            Game.I.cameraShaker.StartShaking();

            yield return new WaitForSeconds(3f);
        }

        // Time, auto-block and manual control are restored on both the animated and the skipped
        // path.
        Game.I.ResumeTime(); //necessary for the cut scene
        Game.I.ResetAutoBlock();
        Game.I.ResetManualControl();

        if (!this.skipAnimation && !TConfig.I.SkipCutscenes)
        {
            Game.I.cameraShaker.StopShaking();
            Game.I.screenFlashGui.ResetGameColor();
            Game.I.cameraIntroController.MoveToLevel(false);
            this.godAnimation.ShowGodClosed();
        }

        // Runs on every path, before the follow-up cutscene and predictions.
        Game.I.yearController.ForceCurrentSeason(false, false);

        if (!this.skipAnimation && !TConfig.I.SkipCutscenes)
        {
            yield return new WaitForSeconds(1f);
        }

        Game.I.skyScreen.HideAll();
        Game.I.musicController.Play();
        Game.I.ShowFrontMenus(true);


        // The incoming cutscene must finish before the apocalypse events are predicted.
        yield return Game.I.GameCutscenesHandler.CutsceneApocalypseIncomingCO();

        yield return this.StartCoroutine(Game.I.eventController.PredictApocalypseEventsCO());
    }

    public IEnumerator AnimateEndingCO()
    {
        Game.I.yearController.ForceCurrentSeason(false, false);

        // Only skipAnimation gates this block; SkipCutscenes is not checked here.
        if (!this.skipAnimation)
        {
            yield return new WaitForSeconds(1f);

            Game.I.skyScreen.HideAll();
            Game.I.musicController.Pause();

            Game.I.audioController.Play("apocalypse_epilogue", 0f, 0f, false, false, 1f, false, SfxType.Jingle, false);


            Game.I.ShowFrontMenus(true);
        }


        yield return Game.I.GameCutscenesHandler.CutsceneWinningGameCO();
    }


    public bool ApocalypseShouldStart()
    {
        // Starts one turn early: with a forced-start turn of 30, it returns true from day 29 on.
        if (
            Game.CurrentDay >= GConfig.I.TurnApocalypseForcefullyStarts - 1
            ||
            this.DoomsdayIsCalled()
            )
        {
            return true;
        }

        return false;
    }

    public bool DoomsdayIsCalled()
    {
        // Scans every current building for one with definition ID callApocDefID that is built; it
        // is enough if any single one matches.
        for (int i = 0; i < Game.I.buildingsHandler.currentBuildings.Count; i++)
        {
            var building = Game.I.buildingsHandler.currentBuildings[i];

            //WARNING hardcoded
            if (building.definition.ID == callApocDefID && building.IsBuilt)
            {
                return true;
            }
        }

        return false;
    }

    public const int callApocDefID = 498;

    public bool ShouldFinishNow()
    {
        // Nothing can finish before arrival, nor while any apocalyptic prediction is still
        // pending.
        if (!this.Arrived) return false;
        if (Game.I.eventController.nextPredictionsList.Count(x => x.apocaliptic) != 0)
            return false;

        // A stored arrival day of 0 is treated as the forced-start turn.
        int dayOfArrival = DayOfArrival;
        if (dayOfArrival == 0)
            dayOfArrival = GConfig.I.TurnApocalypseForcefullyStarts;

        // Arriving on day 20 with a duration of 37 finishes from day 56; with endNextTurn, 20 + 1
        // - 1 finishes on the arrival day itself.
        return dayOfArrival + this.TotalDuration - 1 <= Game.CurrentDay;
    }
}
