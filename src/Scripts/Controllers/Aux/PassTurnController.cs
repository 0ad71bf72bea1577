/*
 * Runs the end-of-turn sequence as one Unity coroutine that moves the day-night cycle from work
 * time through afternoon, night and midnight to the next morning, pausing and resuming the cycle
 * around each stage. PassTurn clears temporary warnings and starts SafePassTurnCO, which wraps
 * PassTurnCO so an exception reaches ShipError; ShipError completes the turn and cleans up today's
 * prediction. Initialise subscribes HandleChangeDayPhase, which sets the phase flags that WaitFor
 * polls, while PauseCounter and isShowingEvents hold back the WaitCO timers. PerformEventCO runs
 * the day's event during the day or at night depending on its arrival choice, and the tutorial,
 * unlock-gauge and boon coroutines feed unlocks and hints into the flow. CompletePassTurn resets
 * the pass-turn state and starts the new day.
 */
using Age.Exploration;

using Cat.Localization;


using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


/// <summary>
/// This is the controller for the logics of "Pass Turn"
/// </summary>
public class PassTurnController : MonoBehaviour, IClearable
{
    /// <summary>
    /// When true, PassTurnCO forces the cycle straight to the night threshold after the day event
    /// and does not wait for the evening flag. The field is static, so every instance shares it.
    /// </summary>
    public static bool SKIP_LEISURE_TIME = true;

    /// <summary>
    /// Each of these getters reads FlowConfig.I on every access, so a changed config value applies
    /// the next time it is read, even while a turn is running.
    /// </summary>
    public float postWorkWaitTime
    {
        get
        {
            return FlowConfig.I.postWorkWaitTime;
        }
    }
    public float afternoonWaitTime
    {
        get
        {
            return FlowConfig.I.afternoonWaitTime;
        }
    }
    public float midNightWaitTime
    {
        get
        {
            return FlowConfig.I.midNightWaitTime;
        }
    }
    public float minimumWorkTime
    {
        get
        {
            return FlowConfig.I.minimumWorkTime;
        }
    }

    public float perBuildingWorkTime
    {
        get
        {
            return FlowConfig.I.perBuildingWorkTime;
        }
    }

    /// <summary>
    /// Multiplier applied to frame time by DeltaTime, so a higher value makes the pass-turn waits
    /// finish sooner in real time.
    /// </summary>
    float PassTurnSpeed
    {
        get
        {
            return FlowConfig.I.PassTurnSpeed;
        }
    }

    /// <summary>
    /// Scaled frame time used by WaitCO and WaitForActionsCO. For example, at 60 fps with
    /// PassTurnSpeed 2 each frame adds about 0.033, so a 1-second wait takes about half a real
    /// second. WaitForSleepCO uses the unscaled Time.deltaTime instead.
    /// </summary>
    float DeltaTime
    {
        get
        {
            return Time.deltaTime * PassTurnSpeed;
        }
    }

    public float PostWorkHideProductionDelay
    {
        get
        {
            return FlowConfig.I.PostWorkHideProductionDelay;
        }
    }

    /// <summary>
    /// Set in Initialise and used for the phase transitions (afternoon, night, pre-day, new day),
    /// so Initialise must run before PassTurn.
    /// </summary>
    Game gameController;
    EventController eventController;
    /// <summary>
    /// Cached from Game.I during the work phase of PassTurnCO. PerformEventCO reads it, and it is
    /// only reached after that assignment.
    /// </summary>
    IUIPredictionsList uiPredictionList;
    /// <summary>
    /// time0 marks the start of the current pass turn and time1 the last LogTime checkpoint.
    /// LogTime reports the gap from each of them.
    /// </summary>
    DateTime time0, time1;

    /// <summary>
    /// True while PerformEventCO is showing an event with doStopTimeDuringEvent enabled. While it
    /// is set, WaitCO calls without skipPause stop advancing their timer.
    /// </summary>
    bool isShowingEvents;
    /// <summary>
    /// Re-entrancy guard. PassTurn sets it, and it is cleared by CompletePassTurn (including the
    /// call from ShipError) and by Clear.
    /// </summary>
    bool isInPassTurnState;

    /// <summary>
    /// Holds the running pass-turn coroutine. PassTurn starts it and Clear stops it.
    /// </summary>
    CoroutineWrapper passTurnCO;

    public UnlockGaugeUI unlockGaugeUI;


    /// <summary>
    /// Set by HandleChangeDayPhase as the cycle reaches each phase. ClearPassTurnFlags resets them
    /// at the start of each turn so that a phase reached on an earlier day cannot satisfy the
    /// current turn's waits.
    /// </summary>
    bool afternoonReached;
    bool eveningReached;
    bool midnightReached;

    /// <summary>
    /// Set when PerformEventCO fades out the music for a major event. PassTurnCO checks it in the
    /// night step to fade the music back in, then clears it.
    /// </summary>
    bool hasStoppedMusic;

    /// <summary>
    /// While On, WaitCO and the night and midnight loops of PassTurnCO stall frame by frame. Clear
    /// resets it.
    /// </summary>
    public BoolCounter PauseCounter;

    /// <summary>
    /// wantsToSkip is set by Skip. eventCanBeSkipped is set only when today's prepared event was
    /// already seen in this game. PerformEventCO resets both at its start, and IsSkipping needs
    /// both to be true.
    /// </summary>
    bool wantsToSkip;
    bool eventCanBeSkipped;

    // PUBLIC METHODS
    public void Initialise( Game gameController, EventController eventController )
    {
        // The subscribed handler only sets flags, so phase changes outside a pass turn are
        // harmless; ClearPassTurnFlags resets them when the next turn begins.
        this.gameController = gameController;
        this.eventController = eventController;
        Game.I.dayNightCycle.onChangeDayPhase += HandleChangeDayPhase;



        // The unlock gauge stays hidden until UnlockMemoryUnlocks or UpdateUnlockGemsCO shows it.
        unlockGaugeUI.SetActive( false );
    }

    /// <summary>
    /// Latest progress message, written by DLog and by the waiting loops to name whatever is
    /// currently holding the turn back, such as a worker still walking or a pip not yet asleep.
    /// </summary>
    public string StatusText
    {
        get;
        private set;
    }

    /// <summary>
    /// Collects every DLog line of the current turn. PassTurnCO empties it at the start, and
    /// CompletePassTurn prints it with a header when the recap flag is on.
    /// </summary>
    public string TotalPassTurnText
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns the same minimum that WaitForActionsCO holds the work phase to, not a cap on how
    /// long work can last.
    /// </summary>
    public float WorkTimeMax
    {
        get
        {
            return minimumWorkTime;
        }
    }

    public void PassTurn()
    {
        // A second call while a turn is running is ignored. The flag is only released by
        // CompletePassTurn or Clear.
        if ( isInPassTurnState )
            return;

        isInPassTurnState = true;

        // On pass turn before fullfilment: remove the warnings from the left column
        var innerTerrains = Game.I.mapController.GetAllInnerTerrains();
        // Runs synchronously inside this call, before the coroutine starts, so the left-column
        // warnings and the building warning pop-ups are gone on the same frame the player passes
        // the turn.
        for ( int iMapTerrain = 0; iMapTerrain < innerTerrains.Count; iMapTerrain++ )
        {
            var mapTerrain = innerTerrains[ iMapTerrain ];
            mapTerrain.infoUI.TemporaryStateIcon.Unset();
            mapTerrain.infoUI.RefreshTempWarning();
        }
        var buildings = Game.I.buildingsHandler.currentBuildings;
        for ( int iBuilding = 0; iBuilding < buildings.Count; iBuilding++ )
        {
            var building = buildings[ iBuilding ];
            building.TemporaryStateIcon = null;
            building.feedback.tempWarningPopUp.enabled = false;
            building.feedback.tempWarningPopUp.Hide();
        }

        // Runs the flow through the exception-catching wrapper rather than starting PassTurnCO
        // directly, so a failure still ends the turn.
        passTurnCO.Start( this, SafePassTurnCO() );
    }

    public void Clear()
    {
        isInPassTurnState = false;
        isShowingEvents = false;
        PauseCounter.Clear();
        passTurnCO.Stop();
    }

    /// <summary>
    /// Runs the pass turn, handling any exception thrown while it runs
    /// </summary>
    /// <returns></returns>
    IEnumerator SafePassTurnCO()
    {
        // PassTurnCO runs under CoroutineUtils.StartThrowingCoroutine with ShipError as the
        // callback. The throwException argument is the inverse of DConfig's
        // skipThrowingSafeCoroutines setting.
        yield return CoroutineUtils.StartThrowingCoroutine(
            throwException: !DConfig.I.skipThrowingSafeCoroutines,
            parent: this, 
            PassTurnCO(),
            ShipError
        );
    }

    /// <summary>
    /// Acts only on a non-null exception. It ends the broken turn, shows a message, sends a report
    /// and settles today's prediction so the game can go on to the next day.
    /// </summary>
    void ShipError( Exception ex )
    {
        if ( ex != null )
        {
            Debug.LogError( string.Format("SafePassTurnCO exception:\n:{0}", ex) );
            
            // Checked because the failure may come after CompletePassTurn has already run.
            // Completing again would start a second new day.
            if ( isInPassTurnState )
                CompletePassTurn();

            // We'll ship a message and a report
            ShortMessageGUI.AddMessage("ERROR DETECTED - TURN SKIPPED", "destroy", null, true );
            // The report title carries the current timestamp, so each failure is sent as its own
            // report.
            DG.Util.Singleton<DG.UsageExample>.Instance.SendReport("Pass Turn Exception! " + DateTime.Now.ToString(), string.Empty, "Exceptions");

            // We'll clear any incoming UI prediction
            Game.I.uiPredictionList.RetrieveTodayUIPrediction();
            // Marks today's prediction as fulfilled today and forces it to appear and reveal.
            // Without this, a prediction whose arrival was cut short by the exception would be
            // left pending.
            IUIPrediction todayUIPrediction = Game.I.uiPredictionList.TodayUIPrediction;
            if ( todayUIPrediction != null )
            {
                Cat.Debug.Log("Cleaning up current today UI pred due to the error");
                todayUIPrediction.EventPrediction.SetFulfilled();
                todayUIPrediction.EventPrediction.dayOfArrival = Game.CurrentDay;
                todayUIPrediction.ForceAppear();
                todayUIPrediction.UpdateStatus();
                todayUIPrediction.ForceHasRevealed();
            }
        }
    }


    /// <summary>
    /// The whole pass turn flow, from work time to the new day
    /// </summary>
    IEnumerator PassTurnCO()
    {
        // Reset some flags for skipping prophecy during pass turn
        Game.I.PredictionBattleHandler.SkipUpdatingEventChances = false;
        // Clears the test-threat override and the event-chance skip at the start of every turn, so
        // a value set during an earlier turn does not carry over.
        EventDefinition.USE_TEST_THREAT = false;
        // Pause
        PauseTime();

        // Resets the timing log. time1 starts equal to time0, so the first LogTime reports the
        // same value for both the step and the total.
        TotalPassTurnText = "";
        time0 = DateTime.Now;
        time1 = time0;

        ClearPassTurnFlags();

        DebugUtils.ErrC( $"Pass turn {Game.CurrentDay}", DConfig.I.betaGameplayMoments );

        if ( DConfig.I.passTurnControllerRecap )
            Debug.Log("Pips assignment recap: \n" + Game.I.bugReportHandler.GetPipAssignmentDetails());

        if ( DConfig.I.gameplayFlowRecap )
            BalanceHelper.II.PrintTurnRecap();

        // ============= WORK TIME =============

        // SHOW PREPARE MESSAGE
        Game.I.dayTimeAnimation.phaseTextPivot.SetActiveFast( true );
        Game.I.dayTimeAnimation.phaseText.Text = "phase_prepare".Loc();

        // Waits for buildings still animating a previous action before any work starts, unless the
        // ultra-fast test flag is set.
        if ( !TConfig.I.UltraFastPassTurn )
            yield return WaitForEndTurnRemainingAnimations();
        LogTime("Wait for end turn remaining anims");

        // Analytics: send daily info before terrains and buildings change
        if ( GConfig.I.sendAnalytics )
        {
            BuildingDefinition s_buildingDef = Game.I.researchHandler.GetCurrentResearchingBuilding();
            // Although the variable is named homeLevel, it holds the total for the FoodBasic trait
            // and is sent as food_current.
            int homeLevel = Game.I.resourcesHandler.GetTotalValueForTrait(Game.I.resourcesHandler.GetTraitByName("FoodBasic"));
            int s_wood = Game.I.resourcesHandler.GetTotalValueFor(Game.I.resourcesHandler.GetResourceTypeByName("Wood"));

            Dictionary<string, object> param = new Dictionary<string, object>() {
                    { "pips_current", Game.I.pipsHandler.NAliveAdultPips },
                    { "buildings_current", Game.I.buildingsHandler.currentBuildings.Count },
                    { "buildingDef", s_buildingDef != null ? s_buildingDef.name : "NONE" },
                    { "research_current", Game.I.researchHandler.CurrentPoints },
                    { "wood_current", s_wood },
                    { "food_current", homeLevel },
            };

            // Adds three keys per balance built from the lowercased scale name. For example, a
            // scale named Fire adds gems_fire_good, gems_fire_bad and threat_fire. Dictionary.Add
            // throws if two balances lowercase to the same name.
            foreach ( var bal in Game.I.scalesHandler.AllBalances )
            {
                int s_currentGemGood = Game.I.resourcesHandler.GetTotalValueFor( bal.scale.GetGemForLowering() );
                int s_currentGemBad = Game.I.resourcesHandler.GetTotalValueFor( bal.scale.GetGemForRising() );
                param.Add( "gems_" + bal.scale.name.ToLower() + "_good", s_currentGemGood );
                param.Add( "gems_" + bal.scale.name.ToLower() + "_bad", s_currentGemBad );
                param.Add( "threat_" + bal.scale.name.ToLower(), Game.I.scalesHandler.ThreatWithBoss(bal.scale) );
            }

            AnalyticsHelper.Send( "turn_completed", param );
        }

        // ------- EVENTS --------
        LogTime("Prophecy Steering");

        // START PHASE: MORNING
        Game.I.StartPhaseMorning();
        // Work starts in the morning phase; the buildings coroutine below must finish before any
        // gems are generated.
        PlayMorningSound();

        // WORK IN BUILDINGS
        uiPredictionList = Game.I.uiPredictionList;

        Game.I.dayTimeAnimation.phaseText.Text = "phase_work".Loc();

        Game.I.NextTurnWarningUI.SetPhaseIcon("build");
        // Yielded so the whole building work animation finishes before the scales generate their
        // gems.
        yield return Game.I.buildingsHandler.StartPhaseMorningCO();
        LogTime("Start Phase Morning (Work)");

        // WORK IN SCALES
        Game.I.dayTimeAnimation.phaseText.Text = "phase_domains".Loc();

        // The generators are stepped by hand with MoveNext, so each step costs exactly one frame.
        // Whatever they yield, such as a WaitForSeconds or a nested coroutine, is thrown away
        // rather than awaited.
        IEnumerator generationCO = Game.I.resourcesHandler.GenerateBonusResources();
        while ( generationCO.MoveNext() )
            yield return null;
        generationCO = Game.I.scalesHandler.GenerateAddedGems();
        while ( generationCO.MoveNext() )
            yield return null;
        LogTime("Generated added gems");

        // Update added gems on today events
        eventController.CheckForNewEvents();

        // Cache some information
        bool eventsAreIncoming = eventController.HasPreparedEvent() || eventController.HasContinuousExecutionEvents();
        bool newEventIsIncoming = eventController.HasPreparedEvent();

        if ( newEventIsIncoming )
        {
            string msg = "Events incoming: " + string.Join(", ", eventController.todayEvents.Select( x => x.name ));
            DebugUtils.ErrC( msg, DConfig.I.betaGameplayMoments );
            LogTime( msg );
        }

        // Let's set where the events might arrive
        EventArrivalChoice eventArrivalTime = EventArrivalChoice.Any;
        if ( newEventIsIncoming )
        {
            eventArrivalTime = eventController.GetTodayEvent().arrivalChoice;
        }

        // Any, Minimum and Work map to Day, and Maximum maps to Night. Any other value is kept as
        // is, and neither event block below runs for it.
        if ( eventArrivalTime == EventArrivalChoice.Any || eventArrivalTime == EventArrivalChoice.Minimum || eventArrivalTime == EventArrivalChoice.Work )
        {
            eventArrivalTime = EventArrivalChoice.Day;
        }
        else if ( eventArrivalTime == EventArrivalChoice.Maximum )
        {
            eventArrivalTime = EventArrivalChoice.Night;
        }

        if ( GConfig.I.autoRecordGifAtPassTurn )
        {
            Game.I.mediaHandler.StartRecordingGif();
        }

        // ============= DAY TIME =============

        // Show message
        Game.I.dayTimeAnimation.phaseText.Text = "phase_actions".Loc();

        // Wait for the timer
        yield return WaitForActionsCO();
        LogTime("Wait for actions");

        // Skipped in fast test mode or when the configured wait is zero or less.
        if ( !TConfig.I.FastPassTurn_PassTurnSpeed && postWorkWaitTime > 0 )
            yield return WaitCO( postWorkWaitTime );
        LogTime("Post-work wait time");

        yield return HandlePostWorkTurnHappeningsCO();
        LogTime("Post-work happenings");


        // ---------------------
        // Forcing opening the time machine (to signify the day time is gone now)
        ForceTime( GConfig.I.afternoonTimeThreshold );
        ResumeTime();
        // ---------------------

        // Wait for the day time to visually be the full day
        if ( !TConfig.I.SuperFastPassTurn_PrepareAnims )
            yield return WaitFor( () => afternoonReached );

        // START AFTERNOON!!! :D
        gameController.StartAfternoon( eventsAreIncoming );
        LogTime("Afternoon reached");

        // The cycle is frozen during the afternoon wait, so the sky does not move on while the
        // afternoon pause plays.
        PauseTime();


        if ( !TConfig.I.SuperFastPassTurn_PrepareAnims && afternoonWaitTime > 0 )
            yield return WaitCO( afternoonWaitTime );

        ResumeTime();

        // EXECUTE EVENT
        LogTime( string.Format( "Afternoon wait [wait time {0}]", afternoonWaitTime ) );
        
        // Day events run with the cycle paused, and it is resumed only after the event has fully
        // played out.
        if ( eventsAreIncoming && eventArrivalTime == EventArrivalChoice.Day )
        {
            Game.I.dayTimeAnimation.phaseText.Text = "phase_event".Loc();

            PauseTime();

            yield return PerformEventCO();

            ResumeTime();

            LogTime("Performed event");
        }

        // Do the night time
        Game.I.dayTimeAnimation.phaseText.Text = "phase_night".Loc();

        // Jumps straight to the night threshold, skipping the leisure part of the evening.
        if ( SKIP_LEISURE_TIME )
        {
            ForceTime(GConfig.I.nightTimeThreshold);
        }

        // The evening flag is only awaited when leisure time is kept; otherwise the forced time
        // above has already moved past it.
        if ( !SKIP_LEISURE_TIME && !TConfig.I.SuperFastPassTurn_RemoveWaits )
            yield return WaitFor( () => eveningReached );

        LogTime("Evening reached");

        gameController.StartPhaseNightTime();

        PlayNightSound();

        // The night phase and the night sound come before this status refresh.
        Game.I.buildingsHandler.HandleBuildingStatusChange( false, false, false );

        // Resume music
        if ( hasStoppedMusic )
        {
            // Brings back music that PerformEventCO faded out for a major day event.
            Game.I.musicController.PlayThenFadeIn();
            hasStoppedMusic = false;
        }

        // The cycle is frozen while end-of-day refills run and while anything holds PauseCounter,
        // then resumed to let it reach midnight.
        PauseTime();

        yield return HandleEndDaylightTurnHappeningsCO();

        while ( PauseCounter.On )
            yield return null;

        LogTime("End daylight happenings");


        ResumeTime();

        // Wait for midnight
        if ( !TConfig.I.SuperFastPassTurn_PrepareAnims )
            yield return WaitFor( () => midnightReached );

        // Checked again after each wait because PauseCounter can be raised by any other code while
        // the wait is in progress.
        while ( PauseCounter.On )
            yield return null;

        PauseTime();

        LogTime("Midnight reached");

        // Wait for the Pips to go to sleep
        if ( !TConfig.I.SuperFastPassTurn_PrepareAnims )
            yield return WaitForSleepCO();

        while ( PauseCounter.On )
            yield return null;

        LogTime("Wait for sleep");

        // EXECUTE EVENT
        if ( eventsAreIncoming && eventArrivalTime == EventArrivalChoice.Night )
        {
            // Event in the middle of the night
            PauseTime();

            yield return PerformEventCO();

            ResumeTime();

            LogTime("Night event");
        }

        // Skipped in fast test mode or when the configured wait is zero or less.
        if ( !TConfig.I.FastPassTurn_PassTurnSpeed && midNightWaitTime > 0 )
            yield return WaitCO( midNightWaitTime );

        LogTime( string.Format( "At midnight wait [wait time {0}]", midNightWaitTime ) );

        ResumeTime();


        // Resumes the cycle and waits for the cycle's own morning check rather than a phase flag.
        if ( !TConfig.I.SuperFastPassTurn_PrepareAnims )
            yield return WaitFor( () => Game.I.dayNightCycle.IsMorningTime() );

        PauseTime();

        LogTime( "Morning reached" );

        // Only a new prepared event has an appearance animation to stop; continuous events alone
        // skip this step.
        if ( newEventIsIncoming )
        {
            yield return eventController.StopLastEventAppearanceAnimationCO();

            LogTime( "Stopping & clearing events" );
        }

        DLog( "Game Phase: Pre-Day" );

        gameController.StartPhasePreDay();

        // Exploration, creature deaths, cutscenes and visions play out before the new day is
        // started.
        yield return HandlePreTurnHappeningsCO();
        LogTime("Pre-turn happenings");


        if ( GConfig.I.autoRecordGifAtPassTurn )
        {
            Game.I.mediaHandler.StopRecordingGif();
        }

        // Hides the phase label that has been showing the current stage of the turn since the
        // prepare step.
        Game.I.dayTimeAnimation.phaseTextPivot.SetActiveFast( false );

        // BEFORE NEW DAY

        if ( Game.I.scalesHandler.IsBossIncoming() )
        {
            Game.I.onBossOn.Trigger();
        }
        else
        {
            Game.I.onBossOff.Trigger();
        }

        // CHECK DAILY NARRATIONS AND CUTSCENES
        yield return CheckDailyNarration();


        // UPDATE UNLOCKABLE GEMS
        CheckUnlockDailyMechanics();


        yield return Game.I.CheckGameUIToBeEnabledCO();
        // Shows unlocks queued by the narration and UI checks before research completion can queue
        // more.
        yield return ShowPendingUnlocksAndInstructionsCO();


        // Check for research completions
        yield return Game.I.researchHandler.CheckDailyCompletionCO();

        // Update the paths when needed
        Game.I.buildingsHandler.HandleBuildingStatusChange( false, true, false );


        // The new day starts here. The second unlock queue and the tutorial and demo checks that
        // follow all run after StartNewDay and after isInPassTurnState is cleared.
        CompletePassTurn();
        yield return ShowPendingUnlocksAndInstructionsCO();


        // <<<< Daily Contextual Tutorials flow
        yield return DailyContextualTutorialFlow();

        // END DEMO
        yield return CheckEndDemo();

        //END MENU
        Game.I.cursorGui.hiddenForController = false;
        // The cursor is shown again only at the very end of the flow, after tutorials and the demo
        // check.
        Game.I.cursorGui.Show();

        // Forces a full garbage collection once per turn, at the end of the flow.
        GC.Collect();
    }

    public IEnumerator CheckEndDemo()
    {
        // Ends the demo once the current day reaches the target day. Days before the target return
        // at once.
        if ( GConfig.I.demoEnabled && Game.CurrentDay >= GConfig.I.targetEndDemoDays )
        {
            // The past events list and the choice status are written as errors, so they show up in
            // the error log.
            Debug.LogError("DEMO ENDED");
            Debug.LogError( eventController.GetPastEventsListString() );
            Debug.LogError( eventController.CompleteChoiceStatus );
            yield return Game.I.GameCutscenesHandler.CutsceneEndDemoCO();
            // The Demo hint is force-locked and then unlocked again, so it is queued anew and
            // shown by the call that follows.
            Game.I.instructionsHandler.ForceLocked("Demo");
            Game.I.instructionsHandler.UnlockHint( "Demo", false );
            yield return ShowPendingUnlocksAndInstructionsCO();
            // The demo ends as a won game after the cutscene and hint.
            yield return Game.I.EndGameCO( Game.GameResultType.won );
        }
    }

    public IEnumerator MemoriesContextualTutorialFlow()
    {
        // Returns at once when contextual tutorials are off, without unlocking Memories.
        if ( !TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME )
            yield break;

        // A skipped tutorial only suppresses the panel. The Memories mechanic and hint below are
        // unlocked either way.
        if ( !Game.I.PlayerProfileData.saveData.tutorialSkipped )
        {
            TutorialController tutorialController = Game.I.tutorialController;
            tutorialController.ForceShow( tutorialController.GetInstance( "tutorial_memories_pre" ), false );
            // Polls once per frame until the player closes the tutorial.
            while ( tutorialController.IsEnabled() )
                yield return null;
        }

        MonoSingleton<MechanicsHandler>.I.Unlock( "Memories" );
        Game.I.instructionsHandler.UnlockHint( "Memories", false );
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    public IEnumerator DailyContextualTutorialFlow()
    {
        // Each section runs only while not yet completed and marks itself completed, so a
        // section's tutorial shows at most once, after the turn whose conditions first hold.
        if ( !TutorialController.CONTEXTUAL_TUTORIAL_IN_GAME )
            yield break;

        // Build domain

        if ( Game.CurrentTurn == 1 && !Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.Build ) )
        {
            // First: memories
            yield return MemoriesContextualTutorialFlow();

            // Unlock mechanics and their unlocking builder menu
            MonoSingleton<MechanicsHandler>.I.Unlock( "Action_Build" );


            // Unlock hint to make tutorial
            Game.I.instructionsHandler.UnlockHint( "Build_placing", false );
            // Unlock hint to build ranch
            Game.I.instructionsHandler.UnlockHint( "Build_stages", false );


            yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();


            // Unlocks are shown before the tutorial panel, so the player sees the mechanic before
            // its explanation.
            if ( !Game.I.PlayerProfileData.saveData.tutorialSkipped )
            {
                // Show tutorial (eclipsed if PROLOGUE)
                TutorialController tutorialController = Game.I.tutorialController;
                tutorialController.ForceShow( tutorialController.GetInstance( "tutorial_build_type" ), false );
                while ( tutorialController.IsEnabled() )
                    yield return null;
            }

            // Complete the tutorial
            Game.I.tutorialController.SetSectionCompleted( TutorialController.TutorialSection.Build );
        }

        // Child-making

        if ( !Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.Growth ) )
        {
            // Check if ranch completed
            bool ranchCompleted = false;
            // Any built basic dwelling counts; the loop stops at the first match.
            foreach ( var b in Game.I.buildingsHandler.AllBuildings() )
            {
                if ( b.definition.buildingType2 == BuildingType2.Dwelling_PipsBasic && b.IsBuilt )
                {
                    ranchCompleted = true;
                    break;
                }
            }

            // Make child-making tutorial
            if ( ranchCompleted )
            {
                // Unlock
                MonoSingleton<MechanicsHandler>.I.Unlock( "Action_Procreate" );
                Game.I.instructionsHandler.UnlockHint( "ChildMaking", false );

                yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();

                // Show tutorial (eclipsed if PROLOGUE)
                if ( !Game.I.PlayerProfileData.saveData.tutorialSkipped )
                {
                    TutorialController tutorialController = Game.I.tutorialController;

                    tutorialController.ForceShow( tutorialController.GetInstance( "tutorial_growth_intro1" ), false );
                    while ( tutorialController.IsEnabled() )
                        yield return null;
                }

                // Complete the tutorial
                Game.I.tutorialController.SetSectionCompleted( TutorialController.TutorialSection.Growth );
            }
        }

        // Research

        if ( Game.I.researchHandler.IsAvailable() && !Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.Research ) )
        {
            // Unlock
            MonoSingleton<MechanicsHandler>.I.Unlock( "Research" );
            Game.I.instructionsHandler.UnlockHint( "Research", false );
            Game.I.instructionsHandler.UnlockHint( "ResearchTree", true );
            Game.I.GameCutscenesHandler.AppendNarration( "research" );

            yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();

            // Show tutorial (eclipsed if PROLOGUE)
            if ( !Game.I.PlayerProfileData.saveData.tutorialSkipped )
            {
                TutorialController tutorialController = Game.I.tutorialController;
                tutorialController.ForceShow( tutorialController.GetInstance( "tutorial_research_building" ), false );
                while ( tutorialController.IsEnabled() )
                    yield return null;
            }

            // Unlock instructions for hints to be given on next cutscenes
            Game.I.tutorialController.SetSectionCompleted( TutorialController.TutorialSection.Research );
        }

        // Re-unlocks the ResearchTree hint every day once the research section is done; unlike the
        // others, this call passes true.
        if ( Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.Research ) )
        {
            Game.I.instructionsHandler.UnlockHint( "ResearchTree", true );
        }

        // Runs every day on which any prediction lies in the past; no section flag limits it here.
        if ( Game.I.uiPredictionList.UIPredictions.Any( x => x.IsInThePast() ) )
        {
            yield return GameCutscenesHandler.UnlockFirstOmenArrivedHints();

            yield return GameCutscenesHandler.UnlockBalancingHintsAndMechanics();
        }

        if ( !Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.RiskArrival ) )
        {
            // Starts the risk section when any prediction is of the Risk or ToBe nature. The hint
            // and the fighting hints are unlocked even when the tutorial itself is skipped.
            if ( Game.I.uiPredictionList.UIPredictions.Any( x => x.EventPrediction.IncomingNature == EventNature.Risk || x.EventPrediction.IncomingNature == EventNature.ToBe ) )
            {
                if ( !Game.I.PlayerProfileData.saveData.tutorialSkipped )
                {
                    TutorialController tutorialController = Game.I.tutorialController;
                    tutorialController.ForceShow( tutorialController.GetInstance( "tutorial_evRisk_appears" ), false );
                    while ( tutorialController.IsEnabled() )
                        yield return null;
                }

                Game.I.instructionsHandler.UnlockHint( "RiskEvents", false );

                yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();

                yield return GameCutscenesHandler.UnlockHowToFightEventsHints();

                Game.I.tutorialController.SetSectionCompleted( TutorialController.TutorialSection.RiskArrival );
            }
        }
    }

    public void UnlockMemoryUnlocks()
    {
        // The mechanic and its hint are unlocked only once. The gauge handling below runs on every
        // call.
        if ( !MonoSingleton<MechanicsHandler>.I.HasUnlocked( "MemoryUnlock" ) )
        {
            MonoSingleton<MechanicsHandler>.I.Unlock( "MemoryUnlock" );
            Game.I.instructionsHandler.UnlockHint( "Unlockables", false );
        }

        HidingMenuHandler parentHidingHandler = unlockGaugeUI.GetComponentInParent<HidingMenuHandler>();
        // Forces the gauge's parent menu open whenever it is disabled, hidden or not fully in the
        // shown phase. A menu that is already shown is left as it is.
        if ( !parentHidingHandler.IsEnabled() || !parentHidingHandler.IsShown() || !parentHidingHandler.IsPhase( HidingMenuHandler.HidingMenuPhase.SHOWN ) )
        {
            parentHidingHandler.Unlock();
            parentHidingHandler.Enable();
            parentHidingHandler.SetPhaseShown( false );
            unlockGaugeUI.UpdateWithCurrent();

            unlockGaugeUI.SetActive( true );
        }
    }

    private void CheckUnlockDailyMechanics()
    {
        // Checked every turn. The IsUnlocked test keeps the hint from being unlocked again once
        // the village has reached 20.
        if ( Game.I.pipsHandler.VillageSize >= 20 && !Game.I.instructionsHandler.IsUnlocked( 15 ) )
        // Hint: "Expansion"
        {
            Game.I.instructionsHandler.UnlockHint( 15, false );
        }

        // Borders are refreshed every turn whether or not the hint was unlocked.
        Game.I.BuildingPlacementHandler.RefreshBorders();
    }

    public void LogTime( string msg )
    {
        // Writes the time since the last checkpoint and since the start of the turn. For example,
        // with the turn started 4.5 s ago and the last checkpoint 3.0 s in, it logs "msg: 1.5 [tot
        // 4.5]" and then moves the checkpoint to now.
        DLog( string.Format( "{0}: {1} [tot {2}]", msg, (DateTime.Now - time1).TotalSeconds, (DateTime.Now - time0).TotalSeconds ) );
        time1 = DateTime.Now;
    }


    // PRIVATE METHODS

    /// <summary>
    /// Sends the generated unlock gems to the unlock gauge, unlocking the next mechanic when the target is reached
    /// </summary>
    public IEnumerator UpdateUnlockGemsCO( int generatedUnlockGems, ScaleDefinition scaleDefinition, bool forced = false )
    {
        // GetComponentInParent also searches the gauge's own object.
        var parentHidingHandler = unlockGaugeUI.GetComponentInParent<HidingMenuHandler>();

        // Check whether we should show this magic
        // This is WIP, so we will assume that if the batteries menu is disabled, we won't do any magic at all
        if ( !forced )
        {
            if ( !GConfig.I.enableDailyUnlock || !MonoSingleton<MechanicsHandler>.I.HasUnlocked( "MemoryUnlock" ) )
            {
                unlockGaugeUI.SetActive( false );
                parentHidingHandler.Disable();
                yield break;
            }
        }
        unlockGaugeUI.EnableIt();

        // Advance the tweening process
        var playerProfile = Game.I.PlayerProfileData;

        // Counts forward from the saved progression. The saved counter is only written as each
        // flying gem arrives or when the threshold resets it.
        int currentProgression = playerProfile.CurrentProgressionCounter;

        int mergeAfter = 10;
        int mergeEvery = 10;
        // Each generated gem flies from its scale's balance UI to the gauge. When it arrives, its
        // callback sets the gauge to count divided by target, for example 3 of 10 gives 0.3, and
        // saves that count.
        for ( int iGem = 0; iGem < generatedUnlockGems; iGem++ )
        {
            currentProgression++;

            // Per-iteration copy for the callback. The loop variable keeps changing and is reset
            // to 0 at a threshold, so capturing it directly would show the wrong count when the
            // gem lands.
            int _currentProgression = currentProgression;
            Game.I.floatingManager.SendGemsFromTo( scaleDefinition.lowerGem, 1,
                Game.I.scalesHandlerGUI.GetUIScaleBalance( scaleDefinition ).transform,
                unlockGaugeUI.transform,
                delegate ( GameElementDefinition definition, int count )
                {
                    int _currentProgressionTarget = playerProfile.ProgressionTargetPerNextUnlock;
                    unlockGaugeUI.gaugeUI.SetValue( _currentProgression * 1.0f / _currentProgressionTarget );
                    playerProfile.ForceProgressionCounter( _currentProgression, false );
                }
            );

            // The first ten gems wait 0.25/(i+1) seconds, that is 0.25, 0.125, 0.083 and so on.
            // After that only every tenth gem waits, for example about 0.012 s at i = 20, so large
            // batches do not drag on. WaitForSeconds uses game time, not PassTurnSpeed.
            if ( !TConfig.I.UltraFastPassTurn && ( iGem < mergeAfter || iGem % mergeEvery == 0 ) )
                yield return new WaitForSeconds( 0.25f / ( iGem + 1 ) );

            // Reaching threshold per Unlock: Store the unlock! :)
            if ( !GConfig.I.enableManualUnlocks && currentProgression >= playerProfile.ProgressionTargetPerNextUnlock )
            {
                // Wait for all basic-res messages to arrive
                yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();

                // Start a new unlock challenge
                currentProgression = 0;
                playerProfile.ForceProgressionCounter( currentProgression, false );

                // Push to back the predictions and pickup of a mechanic
                unlockGaugeUI.UpdateWithCurrent();
                Game.I.unlocksHandler.UnlockNext();
                RefreshNextUnlock();
            }
        }

        // Wait for all basic-res messages to arrive
        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();

        // Refreshes the icon once all gems have landed, even if no unlock happened.
        RefreshNextUnlock();
    }

    public void RefreshNextUnlock()
    {
        // Only mechanic definitions are considered, and the first one is taken as the next unlock.
        var defs = Game.I.unlocksHandler.GetNextUnlockableDefs( GameDefinitionType.MechanicDefinition );
        // With nothing left to unlock, the gauge is pinned full at 100% and the highlight image is
        // hidden.
        if ( defs.Count == 0 )
        {
            Debug.LogWarning( "Nothing else to unlock." );
            unlockGaugeUI.iconUI.SetText( "100%" );
            unlockGaugeUI.gaugeUI.SetValue( 1f );
            unlockGaugeUI.ImportantImage.enabled = false;
            return;
        }
        unlockGaugeUI.UpdateWithCurrent();
        unlockGaugeUI.iconUI.SetIcon( SpritesHandler.Instance.GetGameDefinitionSprite( ( defs[ 0 ] as MechanicDefinition ).UnlockingIconType ) );
        unlockGaugeUI.ImportantImage.enabled = true;
    }

    public IEnumerator ShowPendingUnlocksAndInstructionsCO()
    {
        // The test flag skips the whole queue, leaving any pending unlocks and hints unshown.
        if ( TConfig.I.SkipUnlockMessages )
            yield break;

        // Unlock messages come first and hints second. The message panel is then closed and
        // awaited, so the caller resumes only when nothing is on screen.
        yield return Game.I.unlockMessage.ShowQueueCO();
        yield return Game.I.instructionsHandler.ShowCurrentHintsCO();
        Game.I.unlockMessage.CloseMessage();
        while ( Game.I.unlockMessage.IsShown() )
            yield return null;
    }

    void CompletePassTurn()
    {
        // Resumes the cycle, which PassTurnCO leaves paused at morning, before the new day starts.
        ResumeTime();


        Game.I.dayColorHandler.RefreshColorsFromScales();
        // Returns every creature from event control before the new day, so no creature stays
        // scripted after an event.
        CreaturesUtils.SetEventControlled( Game.I.creaturesHandler.GetAllCreatures(), false );

        Game.I.PredictionBattleHandler.SkipUpdatingEventChances = false;

        DLog( "Game Phase: New Day" );
        gameController.StartNewDay();

        LogTime( "Total real-time pass turn seconds" );

        // Cleared after StartNewDay, so a PassTurn call made from within the new-day start is
        // still rejected.
        isInPassTurnState = false;


        if ( DConfig.I.passTurnControllerRecap )
        {
            TotalPassTurnText = "======== TOTAL PASS TURN TIMINGS ========\n" + TotalPassTurnText;
            Debug.Log( TotalPassTurnText );
        }
    }

    IEnumerator CheckDailyNarration()
    {
        // Check specific narration texts and sounds
        string s_currentElderDefinition = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().name.ToLower();
        // Builds the narration key from the lowercased elder name and the day. For example, an
        // elder named Sage on day 5 gives sage_day_5, shown only if the key tutorial_sage_day_5
        // exists and the game is outside the tutorial scene with narrations enabled.
        string s_cutsceneMessageKey = string.Format( "{0}_day_{1}", s_currentElderDefinition, Game.CurrentDay );
        if ( !Config.IN_TUTORIAL_SCENE && GConfig.I.enableNarrations && LocalizationEngine.HasKey( "tutorial_" + s_cutsceneMessageKey ) )
        {
            yield return Game.I.GameCutscenesHandler.ShowCutMessage( GameCutscenesHandler.CutTarget.None, s_cutsceneMessageKey );
        }
        // Appended narrations, such as the research narration queued by the tutorial flow, are
        // checked every day whether or not a day-specific message was shown.
        yield return Game.I.GameCutscenesHandler.CheckAppendedNarrations();
    }

    /// <summary>
    /// Waits until no building is animating an action
    /// </summary>
    private IEnumerator WaitForEndTurnRemainingAnimations()
    {
        while ( true )
        {
            // While the global pause is on, the buildings are not checked at all, so pausing the
            // game stretches this wait.
            if ( Pause.On )
            {
                yield return null;
                continue;
            }

            // Leaves as soon as no building is animating an action; the check happens before the
            // first yield, so it costs no frame when nothing is animating.
            if ( !Game.I.buildingsHandler.AllBuildings().Any( b => b.isAnimatingAction ) )
                break;

            DLog( "Wait Animations: Buildings Animating" );
            yield return null;
        }
    }


    private void ClearPassTurnFlags()
    {
        afternoonReached = false;
        eveningReached = false;
        midnightReached = false;
    }

    /// <summary>
    /// Only three phases matter here. Night sets the evening flag and PostMidNight the midnight
    /// flag, and any other phase is ignored.
    /// </summary>
    private void HandleChangeDayPhase( DayCyclePhase dayPhase )
    {
        DLog( string.Format( "Day phase reached: {0}", dayPhase ) );
        switch ( dayPhase )
        {
            case ( DayCyclePhase.Afternoon ):
                {
                    afternoonReached = true;
                    break;
                }
            case ( DayCyclePhase.Night ):
                {
                    eveningReached = true;
                    break;
                }
            case ( DayCyclePhase.PostMidNight ):
                {
                    midnightReached = true;
                    break;
                }
        }
    }

    /// <summary>
    /// The predicate is tested before the first yield, so a condition that is already true costs no
    /// frame. Otherwise it is tested once per frame with no timeout.
    /// </summary>
    private IEnumerator WaitFor( Func<bool> func )
    {
        while ( true )
        {
            if ( func() )
                break;

            yield return null;
        }
    }

    /// <summary>
    /// Waits until no building is advancing its WIP
    /// </summary>
    public IEnumerator WaitForWIPs()
    {
        // The building list is fetched once and then polled every frame. A waiting message is
        // logged each frame while any building is still advancing its WIP.
        var allBuildings = Game.I.buildingsHandler.AllBuildings();

        while ( true )
        {
            bool stillWork = false;
            foreach ( var building in allBuildings )
            {
                if ( building.isWipAdvancing )
                {
                    Debug.Log( "Waiting for " + building.name + " to finish WIP..." );
                    stillWork = true;
                    break;
                }
            }

            if ( !stillWork ) break;

            yield return null;
        }
    }

    /// <summary>
    /// Marked buildings play their CSS-addition animations one after another, each awaited in turn,
    /// before the automatic pip actions.
    /// </summary>
    private IEnumerator HandlePostWorkTurnHappeningsCO()
    {
        var allBuildings = Game.I.buildingsHandler.AllBuildings();
        for ( int iBuilding = 0; iBuilding < allBuildings.Count; iBuilding++ )
        {
            var building = allBuildings[ iBuilding ];
            if ( building.IsMarkedForCSSAddition )
            {
                Debug.LogError( "MARKED FOR CSS ADDITION " + building );
                yield return building.AnimateMarkedCSSAdditionCO();
            }
        }


        // Handle auto pip actions after work phase
        yield return AutoPipActionsCO();
    }

    private IEnumerator HandleEndDaylightTurnHappeningsCO()
    {
        // Runs the auto-refill check on every inner terrain in a single frame.
        var terrains = Game.I.mapController.GetAllInnerTerrains();
        for ( int iTerrain = 0; iTerrain < terrains.Count; iTerrain++ )
        {
            var terrain = terrains[ iTerrain ];
            terrain.CheckAutoRefills();
        }

        // Makes this a coroutine that finishes at once, so it can be yielded like the other
        // happening steps.
        yield break;
    }

    private IEnumerator HandlePreTurnHappeningsCO()
    {
        // EXPLORATION
        var explorationHandler = Game.I.ExplorationHandler;
        // Exploration moves forward one step every turn. Result panels are shown only when an
        // exploration has completed, and the flow waits until the player closes them.
        explorationHandler.StepTurn();
        if ( explorationHandler.HasCompletedExploration() )
        {
            if ( DConfig.I.passTurnControllerVerbose )
            {
                Debug.Log( "PassTurn: exploration completed" );
            }
            yield return explorationHandler.ExplorationFinishCO();
            if ( DConfig.I.passTurnControllerVerbose )
            {
                Debug.Log( "PassTurn: exploration results" );
            }
            yield return Game.I.ExplorationResultPanelUI.AnimateResultsCO();
            if ( DConfig.I.passTurnControllerVerbose )
            {
                Debug.Log( "PassTurn: waiting for results to be closed" );
            }
            while ( Game.I.ExplorationResultPanelUI.IsShown() )
                yield return null;
        }


        // Animate killing of creatures
        var creaturesHandler = Game.I.creaturesHandler;
        var creatures = creaturesHandler.GetAllAliveCreatures();

        // Animations speed up creature by creature. The factor is multiplied by 0.7 after every
        // creature, marked or not, and floored at 0.05: 1, 0.7, 0.49, 0.343 and so on, reaching
        // the floor at the tenth creature.
        float periodFactor = 1f;
        for ( int iCreature = 0; iCreature < creatures.Count; iCreature++ )
        {
            var creature = creatures[ iCreature ];

            if ( creature.IsMarkedForAnimatedKilling )
            {
                if ( DConfig.I.passTurnControllerVerbose )
                {
                    Debug.Log( "PassTurn: marked creature " + creature.name );
                }
                yield return creature.AnimateMarkedKillCO( periodFactor );
            }
            else
            if ( creature.IsMarkedForCSS )
            {
                if ( DConfig.I.passTurnControllerVerbose )
                {
                    Debug.Log( "PassTurn: marked for CSS " + creature.name );
                }
                yield return creature.AnimateMarkedCSSCO( periodFactor );
            }
            // A DeadOnArrival special state plays the kill animation, and the break limits this
            // loop to one such animation per creature.
            foreach ( var cssLogic in creature.specialStates )
            {
                if ( cssLogic.cssDef.DeadOnArrival )
                {
                    yield return creature.AnimateMarkedKillCO( periodFactor );
                    break;
                }
            }


            periodFactor = periodFactor * 0.7f;
            if ( periodFactor <= 0.05f )
                periodFactor = 0.05f;
        }

        // Stops following the creatures with the camera after the death animations; the zoom
        // itself is reset further down.
        CameraZoomer.I.StopZoomFollow();

        // Cutscenes, apocalypse screens, circumstantial predictions and visions are all skipped on
        // a turn where the lose condition holds.
        if ( !Game.I.LoseCondition() )
        {
            yield return Game.I.GameCutscenesHandler.CheckCutscenesTriggeringCO();

            // Show Apocalypse UI if needed
            yield return eventController.HandleApocalypseIncomingCO();
            yield return eventController.HandleApocalypseEndingCO();



            // Check if we can pop-up a circumstantial (not-seen-yet) prediction
            Game.I.eventController.CheckCircumstantialPredictions();


            // Visions are withheld from the day before the demo's target day onward. For example,
            // with target 10 they are skipped from day 9.
            if ( !( GConfig.I.demoEnabled && Game.CurrentDay >= GConfig.I.targetEndDemoDays - 1 ) )
                yield return eventController.ShowPendingVisionsCO();
        }

        yield return CameraZoomer.I.ResetZoomCO();
        // Clears leftover pause logic on the elder and on every creature, alive or not, once the
        // pre-turn animations are done.
        Game.I.elder.ClearPauseLogic();
        foreach ( var c in Game.I.creaturesHandler.GetAllCreatures() )
        {
            c.ClearPauseLogic();
        }


    }

    private IEnumerator AutoPipActionsCO()
    {
        var pips = Game.I.pipsHandler.GetAllAliveAdultPips();
        for ( int iPip = 0; iPip < pips.Count; iPip++ )
        {
            var pip = pips[ iPip ];
            List<ParameterizedTrait> pTraits;

            // Pips that skip bad effects run none of their trait actions. For the others, each
            // parameterizable trait that asks for it runs its actions, and each is awaited in
            // turn.
            if ( !pip.SkipsBadEffects )
            {
                pTraits = pip.GetAllTraits();
                for ( int iPTrait = 0; iPTrait < pTraits.Count; iPTrait++ )
                {
                    var pTrait = pTraits[ iPTrait ];
                    var parameterizableTrait = pTrait.trait as ParameterizableTraitDefinition;
                    if ( parameterizableTrait != null && parameterizableTrait.ShouldExecuteActions )
                    {
                        yield return parameterizableTrait.ExecuteActions( pip, pTrait );
                    }
                }
            }
        }
    }


    // EVENTS
    private IEnumerator PerformEventCO()
    {
        // Only a prepared event can be major. Continuous events alone never turn on the scales
        // GUI, the music fade or the tension jingle.
        bool isMajorIncoming = eventController.HasPreparedEvent() && eventController.GetTodayEvent().IsMajor;
        if ( isMajorIncoming )
        {
            Game.I.scalesHandlerGUI.CheckEnabling( true );
        }

        wantsToSkip = false;
        eventCanBeSkipped = false;
        // Skipping is offered only for an event already seen in this game. Skip requests made
        // before this point are discarded by the reset above.
        if ( eventController.HasPreparedEvent() && eventController.GetTodayEvent().IsSeenThisGame() )
        {
            eventCanBeSkipped = true;
        }

        // Appearance-induced pause
        if ( isMajorIncoming )
        {
            DLog( "Event incoming!" );
        }

        if ( GConfig.I.doStopTimeDuringEvent )
        {
            // skipPause is true because this wait must keep counting even while events are shown.
            yield return WaitCO( GConfig.I.eventStartAfterNightTime, true );
            DLog( "Pausing incoming!" );
            // From here on, ordinary WaitCO calls stall until the realization step clears this
            // flag.
            isShowingEvents = true;
            Game.I.HideFrontMenus( false, true, false, false, true );
            Game.I.buildingsHandler.RefreshAllBuildingsFeedback();

            if ( isMajorIncoming )
            {
                // The flag is set only if music was actually playing, so PassTurnCO does not
                // restart music that was already silent.
                if ( Game.I.musicController.IsPlayingMusic() )
                {
                    hasStoppedMusic = true;
                    Game.I.musicController.FadeOutThenPause();
                }

                Game.I.audioController.Play( "event_tension", 0f, 0f, false, true, 1f, false, SfxType.Jingle, false );
            }
        }

        DLog( "Execute continuous events" );
        yield return eventController.AnimateContinuousEventsCO();
        DLog( "Finished continuous events" );

        // The ordinal of the coming boss: past boss predictions plus one. For example, with two
        // bosses already passed it is 3.
        int numBossesOccurredSofar = Game.I.eventController.pastPredictionsList.Count( x => x.Boss ) + 1;

        // EVENT EXECUTION SHOW
        if ( eventController.HasPreparedEvent() )
        {
            // Trigger narration for elder background boss
            uiPredictionList.RetrieveTodayUIPrediction();
            IUIPrediction todayUIPrediction = uiPredictionList.TodayUIPrediction;
            if ( todayUIPrediction != null && todayUIPrediction.EventPrediction.Boss )
            {
                yield return Game.I.GameCutscenesHandler.PreBoss_NarrativeStepCO( numBossesOccurredSofar, Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID );
            }

            // The prediction battle plays only for a major event that can show predictions and has
            // a prediction arriving today, and only when no debug events are forced. In every
            // other case the event is fulfilled directly.
            if ( isMajorIncoming && eventController.WeCanShowPredictions() && uiPredictionList.HasPredictionArrivingToday() )
            {
                DLog( "Prediction arrival" );
                if ( eventController.HasSomeForcedDebugEvents() )
                {
                    eventController.ForceEventFulfilling();
                }
                else
                {
                    yield return Game.I.PredictionBattleHandler.PredictionArrivalCO();
                }
            }
            else
            {
                eventController.ForceEventFulfilling();
            }

            if ( eventController.LatestPredictionHasSuccessfullyArrived() )
            {
                if ( isMajorIncoming )
                {
                    Game.I.audioController.FadeOut( "event_tension", SfxType.Jingle );
                    Game.I.audioController.FadeIn( "music_event_arrival", SfxType.Jingle );
                }


                // Turns the arrival into a boon when the test flag forces it, or when boss good
                // choices are enabled and the incoming boss prediction is lucky.
                if ( TConfig.I.forcedBossChoice || ( GConfig.I.enableBossGoodChoice && eventController.incomingPrediction.Boss && eventController.incomingPrediction.IsLucky() ) )
                {
                    Game.I.achievementsHandler.TriggerAchievementCompletion( AchievementCheckLogic.FindBoon );

                    MonoSingleton<MechanicsHandler>.I.Unlock( "Boons" );
                    Game.I.instructionsHandler.UnlockHint( "BoonEvents", false );
                    yield return ShowPendingUnlocksAndInstructionsCO();

                    FloatingClassUI floatingClassUI = null;


                    // Extra gimmick: The bigger the boon, the more it improves their initial reaction
                    SeasonPeriod currentSeasonPeriod = YearController.I.SeasonSequence.PeriodAt( Game.CurrentDay );
                    int pageNum = Array.IndexOf( YearController.I.SeasonSequence.Periods, currentSeasonPeriod );
                    // The floating class portrait appears only with sentient domains on, and not
                    // when the current season period sits at index 7 of the sequence.
                    if ( Game.I.playerGameDetails.saveData.sentientDomains && pageNum != 7 )
                    {
                        floatingClassUI = Game.I.tutorialController.message.FloatingClassUI1;
                        floatingClassUI.classUI.AssignScale( eventController.incomingPrediction.ScaleDef );
                        floatingClassUI.Show();
                        floatingClassUI.GoTo( new Vector2( 0f, 100f ) );
                        floatingClassUI.classUI.PlayEyeAnimation( "Happy" );
                    }

                    int nBoons = GConfig.I.NBoons;
                    yield return TriggerBoon( nBoons, eventController.incomingPrediction, floatingClassUI );
                }


                // Event execution starts only after any boon choice, since TriggerBoon may replace
                // the current event.
                yield return eventController.StartEventExecutionCO();

                if ( GConfig.I.autoRecordGifAtPassTurn )
                {
                    Game.I.mediaHandler.StopRecordingGif();
                }

                DLog( "Event arrival UI" );

                if ( isMajorIncoming )
                {
                    Game.I.audioController.FadeOut( "music_event_arrival", SfxType.Jingle );
                }

                // Without a successful arrival, only the GIF recording stops. Neither execution
                // nor the arrival UI runs, but the prediction reveal below still happens.
                yield return eventController.AnimateArrivedEventUICO();
            }
            else
            {
                if ( GConfig.I.autoRecordGifAtPassTurn )
                {
                    Game.I.mediaHandler.StopRecordingGif();
                }
            }

            DLog( "Prediction reveal" );
            yield return Game.I.PredictionBattleHandler.PredictionRevealCO();
        }

        if ( GConfig.I.doStopTimeDuringEvent )
        {
            //Wait sometime before resuming time

            DLog( "Event arrival realization" );
            // skipPause must be true here. isShowingEvents is still set, so an ordinary WaitCO
            // would never advance and the turn would never continue.
            yield return WaitCO( FlowConfig.I.eventArrivalRealizationTime, true );
            DLog( "Resuming time" );
            isShowingEvents = false;
        }

        //Making cutscenes after the event happenings

        // Show if a new event occurred
        if ( eventController.HasPreparedEvent() )
        {
            var currentEvent = eventController.GetTodayEvent();

            if ( currentEvent.IsLucky() )
            {
                Game.I.instructionsHandler.UnlockHint( "GoodEvents", false );
                Game.I.achievementsHandler.TriggerAchievementCompletion( AchievementCheckLogic.GoodEvent );
            }


            // The achievement uses the prediction that just passed to check for a mortal loss; the
            // current event's own luck is checked first.
            if ( !currentEvent.IsLucky() && eventController.justPassedPrediction.Mortal )
            {
                Game.I.achievementsHandler.TriggerAchievementCompletion( AchievementCheckLogic.LoseDeadlyEvent );
            }

            switch ( currentEvent.Nature )
            {
                case ( EventNature.Risk ):
                {
                    // Only a non-lucky, non-minor risk outcome counts as a lost event and sets the
                    // save flag.
                    if ( !eventController.justPassedPrediction.IsLucky() && !eventController.justPassedPrediction.IsMinor )
                    {
                        Game.I.instructionsHandler.UnlockHint( "LosingEvents", false );
                            Game.I.saveData.lostAtLeastOneEvent = true;
                    }
                    break;
                }
                case ( EventNature.Minor ):
                {
                    Game.I.instructionsHandler.UnlockHint( "MinorEvents", false );
                    break;
                }
                case ( EventNature.Season ):
                {
                    Game.I.instructionsHandler.UnlockHint( "SeasonEvents", false );
                    if ( currentEvent.name == "Season_Summer" )
                    {
                        Game.I.instructionsHandler.UnlockHint( "Summer", false );
                    }
                    if ( currentEvent.name == "Season_Autumn" )
                    {
                        Game.I.instructionsHandler.UnlockHint( "Autumn", false );
                    }
                    if ( currentEvent.name == "Season_Winter" )
                    {
                        Game.I.achievementsHandler.TriggerAchievementCompletion( AchievementCheckLogic.ReachWinter );
                        Game.I.instructionsHandler.UnlockHint( "Winter", false );
                    }
                    break;
                }
            }

            if ( currentEvent.IsWeather() )
            {
                Game.I.instructionsHandler.UnlockHint( "WeatherEvents", false );
            }

            // The chaining hint needs a non-minor, non-lucky event that can chain, a completed
            // protection tutorial, and a prediction that is not marked as unable to chain.
            if ( !currentEvent.IsMinor && !currentEvent.IsLucky() && currentEvent.CanNextChain && Game.I.tutorialController.IsSectionCompleted( TutorialController.TutorialSection.Protection ) && !eventController.justPassedPrediction.cannotChain )
            {
                Game.I.instructionsHandler.UnlockHint( "EventChaining", false );
            }
        }

        // Both yields are needed as the event is stopped by the Pass Turn, and we need to wait for the event unlocks too! :3
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    public IEnumerator TriggerBoon( int nBoons, EventPrediction eventPrediction, FloatingClassUI floatingClassUI = null )
    {
        // The scales GUI is hidden during the choice and shown again at the end, including when no
        // event was chosen.
        Game.I.scalesHandlerGUI.SetPhaseHidden( false );

        // Boons are good news!
        eventPrediction.nature = EventNature.Lucky;

        // Findding candidate events for the Boon event
        var boonResultingEvents = Game.I.eventController.ChooseNewEvents( eventPrediction.eventClass, EventNature.Lucky,
            ignoreConstraints: false, ignoreDelta: false, ignoreExcluded: false,
            previousEvent: null, mustFindIt: true, nEvents: nBoons,
            predictionType: eventPrediction.PredictionType, customPred: eventPrediction );

        // Targets of trait-adding effects are fixed before the choice is shown, so the offered
        // option matches what is later applied.
        foreach ( var boonEvent in boonResultingEvents )
            foreach ( var boonEffect in boonEvent.EventLogicPrefab.GetComponentsInChildren<AddDefinitionTraitEventEffect>() )
                boonEffect.PreDefineTarget();
        // Candidates are handed over through a static field on SteerChoiceEventEffect, and the
        // result is read back the same way from ChosenEvent.
        SteerChoiceEventEffect.PossibleEvents = boonResultingEvents;

        // Preparing this one
        var chooseBonusEvent = eventController.PrepareEvent( eventController.GetEventByName( "ChooseBonus" ) );
        // Runs the ChooseBonus event and waits for the player's choice before reading ChosenEvent.
        yield return eventController.StartExecutionEventCO( chooseBonusEvent, true );

        // When nothing was chosen, the current event is left in place and no recap or analytics
        // entry is made.
        if ( SteerChoiceEventEffect.ChosenEvent != null )
        {
            // In case the Player sees the event, and chooses the other one... just replace it!
            eventController.ReplaceCurrentEventWith( SteerChoiceEventEffect.ChosenEvent );

            // Store it on the recap
            Game.I.BoonsRecapMenu.AddEvent( SteerChoiceEventEffect.ChosenEvent );

            SeasonPeriod currentSeasonPeriod = YearController.I.SeasonSequence.PeriodAt( Game.CurrentDay );
            // The page sent to analytics is the index of the current season period in the
            // sequence, or -1 if it is not found.
            int pageNum = Array.IndexOf( YearController.I.SeasonSequence.Periods, currentSeasonPeriod );
            AnalyticsHelper.Send( "boon_chosen", new Dictionary<string, object>
            {
                {  "page", pageNum },
                { "eventDef", SteerChoiceEventEffect.ChosenEvent.name }
            }, true );
        }

        if ( floatingClassUI != null )
        {
            // Sends the portrait off-screen upward rather than hiding it.
            floatingClassUI.GoTo( new Vector3( 0, 1000f ) );
        }

        Game.I.scalesHandlerGUI.SetPhaseShown( false );
    }

    /// <summary>
    /// Waits the for seconds, ignoring pauses in the DayNightCycle.
    /// </summary>
    private IEnumerator WaitCO( float seconds, bool skipPause = false )
    {
        // A zero or negative wait still waits out PauseCounter and then one extra frame, so
        // callers always yield at least once.
        if ( seconds <= 0 )
        {
            while ( PauseCounter.On ) yield return null;
            yield return null;
        }
        else
        {
            float t = 0;
            // Time is counted only on frames where PauseCounter is off and either no event is
            // showing or skipPause is set. For example, a 1-second wait at speed 2 and 60 fps
            // takes about 30 counted frames.
            while ( t < seconds )
            {
                while ( PauseCounter.On ) yield return null;

                if ( isShowingEvents && !skipPause )
                {
                    yield return null;
                    continue;
                }

                t += DeltaTime;
                yield return null;
            }
        }

    }

    /// <summary>
    /// Pauses execution until all buildings and pips have completed the actions. Includes Buildings timer.
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForActionsCO()
    {
        // Each frame the first building with a worker still walking to it, or with work still
        // animating, sets StatusText and keeps the loop going.
        var allBuildings = Game.I.buildingsHandler.AllBuildings();
        float timeElapsed = 0;
        while ( true )
        {
            bool stillWork = false;
            foreach ( var building in allBuildings )
            {
                if ( building.HasWorkers() && building.GetWorkers().Any( w => w.IsReachingTarget ) )
                {
                    var worker = building.GetWorkers().FirstOrDefault( w => w.IsReachingTarget );
                    StatusText = worker.name + " needs to get to their working building in " + building.name;
                    stillWork = true;
                    break;
                }

                if ( building.IsAnimatingWork )
                {
                    StatusText = "Someone is still working in " + building.name;
                    stillWork = true;
                    break;
                }
            }

            // We have to wait for the minimum time
            if ( !TConfig.I.FastPassTurn_Animations && timeElapsed < minimumWorkTime )
            {
                StatusText = "Minimum work time not reached...";
                stillWork = true;
            }

            if ( !stillWork ) break;

            yield return null;
            timeElapsed += DeltaTime;
        }

        // Resources still flying to their counters must arrive before the day moves on.
        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();

        LogTime( "Wait for all resources to arrive" );
    }

    /// <summary>
    /// These helpers pass straight to the day-night cycle. PassTurnCO pairs each PauseTime with a
    /// later ResumeTime.
    /// </summary>
    private void ForceTime( float t )
    {
        Game.I.dayNightCycle.ForceTime( t );
    }

    void PauseTime()
    {
        Game.I.dayNightCycle.PauseTime();
    }

    void ResumeTime()
    {
        Game.I.dayNightCycle.ResumeTime();
    }

    /// <summary>
    /// Waits until all the Pips are asleep
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForSleepCO()
    {
        // The pip list is fetched once. t grows by the unscaled frame time only on frames where
        // some pip is not ready, so warnings begin after about 6 seconds and the wait gives up at
        // 10.
        var allPips = Game.I.pipsHandler.GetAllAlivePips_NoAlloc();
        float t = 0;
        while ( true )
        {
            bool stillWork = false;
            foreach ( var pip in allPips )
            {
                if ( !pip.IsReadyForNightSleep() )
                {
                    t += Time.deltaTime;
                    if ( t >= 6 )
                    {
                        Debug.LogWarning( "Still not sleeping... " + pip.name, pip.gameObject );
                    }

                    if ( t >= 10 )
                    {
                        Debug.LogError( "FORCING PASSING THROUGH SLEEP! " + pip.name + " could not go to sleep!", pip.gameObject );
                        // Giving up ends the wait, and the night continues even though a pip is
                        // still awake.
                        yield break;
                    }
                    StatusText = pip.name + " needs to get ready for sleep..";
                    stillWork = true;
                    break;
                }
            }

            if ( !stillWork ) break;

            yield return null;
        }
    }

    void DLog( string msg )
    {
        // Each message also becomes the current status and is appended to the per-turn log, which
        // grows until the next turn resets it.
        StatusText = msg;

        DebugUtils.LogC( "Pass Turn: " + msg, DConfig.I.passTurnControllerVerbose );

        TotalPassTurnText = TotalPassTurnText + "\n" + msg;
    }

    /// <summary>
    /// Plays the sound of the start of the day
    /// </summary>
    private void PlayMorningSound()
    {
        // Played at the start of the work phase, just after the morning phase begins.
        Game.I.audioController.Play( "flow_turn_end", 0f, 0f, false, false, 1f, false, SfxType.Sfx, false );
    }

    /// <summary>
    /// Plays the sound of the end of the day
    /// </summary>
    private void PlayNightSound()
    {
        // Played when the night phase starts.
        Game.I.audioController.Play( "flow_night", 0f, 0f, false, false, 0.7f, false, SfxType.Sfx, false );
    }



    public bool IsShowingEvents()
    {
        // Lets other code check whether an event is on screen, when ordinary WaitCO timers are
        // held.
        return isShowingEvents;
    }

    public void Skip()
    {
        // The request only takes effect for an event flagged as skippable in PerformEventCO, and
        // it is discarded when the next event starts.
        wantsToSkip = true;
    }

    public bool IsSkipping
    {
        get
        {
            // False whenever the current event cannot be skipped, no matter how often Skip was
            // called.
            if ( !eventCanBeSkipped ) return false;
            return wantsToSkip;
        }
    }
}
