/*
 * Runs the game's scripted cutscenes and narrative beats as Unity coroutines. Every cutscene
 * follows the same frame: InitCutscene pauses the game, hides the front menus and fills the shared
 * fields allPips, elder, elderList and animGameElements. The cutscene then chains MiniAnim_
 * helpers, which add a mini-animation component to this GameObject and await it, and
 * ShowCutMessage dialogue steps, which wait until the tutorial controller closes the message.
 * EndCutscene then unpauses, restores the menus, clears the skip flag and hides any floating scale
 * panels. CheckCutscenesTriggeringCO picks cutscenes from the day and boss predictions,
 * NarrativeStepData builds the ordered localization keys for the numbered narrative pages, and a
 * small queue of one-shot narration keys is kept in save data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;

/// <summary>
/// Coordinates the cutscenes. All shared creature fields are only valid after InitCutscene has run
/// for the current cutscene.
/// </summary>
public class GameCutscenesHandler : MonoBehaviour, IClearable
{

    /// <summary>
    /// True from InitCutscene until EndCutscene. Cutscenes that exit early through their guard
    /// checks never touch it.
    /// </summary>
    public bool IsPlaying;

    /// <summary>
    /// When true, the apocalyptic vision uses the "new" narration key and FirstEventCO does not
    /// start the bootstrap event itself.
    /// </summary>
    public static bool SEPARATE_FIRST_EVENT_FROM_PROPHECY = true;
    /// <summary>
    /// Gates the narrative dispatchers and several Narrative_Post_ steps. When false they stop
    /// right after their guards and logging.
    /// </summary>
    public static bool ENABLE_NEW_NARRATIVE = true;
    /// <summary>
    /// Pause in seconds after most MiniAnim_ helpers and after some intro steps. It is 0.25 s, so
    /// four awaited helpers add one second.
    /// </summary>
    private static float CUTSCENE_STEP_WAIT = 0.25f;

    /// <summary>
    /// Backing field for SkipCurrentCutscene. It is reset to false by EndCutscene.
    /// </summary>
    private bool _SkipCurrentCutscene = false;

    /// <summary>
    /// Upper bound passed to the random draw of the game intro phrase set. The chosen index then
    /// selects "_N" suffixed keys for every intro line.
    /// </summary>
    public int nGameIntroPhrases = 5;

    [Header("Apocalyptic Vision")]
    public int nApocalypticVisionPhrases = 1;

    /// <summary>
    /// Controls both spawning the apocalypse effect in ApocalypseEnter and destroying it in
    /// ApocalypseExit, so both must see the same value.
    /// </summary>
    private bool ENABLE_APOC_FX = true;

    /// <summary>
    /// Pips taking part in the current cutscene, as returned by PrepareCreatures. This can be fewer
    /// than all pips in the village.
    /// </summary>
    private List<Pipo> allPips;
    /// <summary>
    /// The elder captured by InitCutscene. CreditsRoll refreshes it directly from the game.
    /// </summary>
    private Elder elder;
    /// <summary>
    /// A one-element list holding the elder, so elder-only mini animations can use the same
    /// list-based helpers as group ones.
    /// </summary>
    private List<Creature> elderList;
    /// <summary>
    /// The cutscene pips plus the elder as world elements. MiniAnim_ResetZoom passes them as
    /// targets.
    /// </summary>
    private List<GameWorldElement> animGameElements;

    [Header("Game Intro")]
    public TutorialInstance gameIntroTutorialInstance;
    /// <summary>
    /// Message slot for elder lines. Using it makes ShowCutMessage stop the elder's speech and set
    /// its talking animation.
    /// </summary>
    public TutorialInstance elderTalkingTutorialInstance;
    /// <summary>
    /// Message slot for pip lines. Using it makes ShowCutMessage pick a pip by talkingSeq and
    /// animate it.
    /// </summary>
    public TutorialInstance pipTalkingTutorialInstance;
    /// <summary>
    /// Message slot for lines spoken by the floating scale panels. No creature is animated for it.
    /// </summary>
    public TutorialInstance scaleTalkingTutorialInstance;

    /// <summary>
    /// Effect object spawned in ApocalypseEnter and kept so ApocalypseExit can destroy that same
    /// instance.
    /// </summary>
    private GameObject apocalypseFX;


    /// <summary>
    /// Runs one mini animation inside the normal cutscene frame, for checking an animation in
    /// isolation.
    /// </summary>
    public void TestMiniAnim(AbstractMiniAnimation miniAnim)
    {
        StartCoroutine(TestMiniAnimCO(miniAnim));
    }

    /// <summary>
    /// Wraps the animation in InitCutscene and EndCutscene so the game is paused and the shared
    /// fields are filled while it plays.
    /// </summary>
    private IEnumerator TestMiniAnimCO(AbstractMiniAnimation miniAnim)
    {
        List<Creature> animCreatures = InitCutscene();

        SSGAData data = new SSGAData { selectedCreatures = animCreatures };

        yield return miniAnim.TriggerCO(data);

        EndCutscene(animCreatures);
    }

    public void Initialise()
    {
        
    }
    
    public void Clear()
    {
        
    }
    
    /// <summary>
    /// Reports whether the player has reached the apocalyptic vision. The vision fires when
    /// CurrentDay + 1 equals TurnsBeforeApocalypseVision. For example, with a threshold of 10 it
    /// plays on day 9, where 10 &gt; 10 is false, so during that cutscene only isInsideApocCutscene
    /// makes this true. From day 10 on, 11 &gt; 10 holds permanently.
    /// </summary>
    public bool SawApocalypseCutscene
    {
        get
        {
            if (isInsideApocCutscene)
            {
                return true;
            }

            if (Game.CurrentDay + 1 > GConfig.I.TurnsBeforeApocalypseVision)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Setting this to true also asks the tutorial controller to complete the current tutorial.
    /// From then on ShowCutMessage and the skip-aware MiniAnim_ helpers return immediately until
    /// EndCutscene sets it back to false. Setting false does not touch the tutorial controller.
    /// </summary>
    public bool SkipCurrentCutscene
    {
        get { return _SkipCurrentCutscene; }
        set
        {
            _SkipCurrentCutscene = value;
            if (_SkipCurrentCutscene)
            {
                Game.I.tutorialController.ManualCompleteCurrentTutorial();
            }
        }
    }

    /// <summary>
    /// Called once per turn to decide which day-driven cutscene to play. Comparisons use the coming
    /// day, CurrentDay + 1.
    /// </summary>
    public IEnumerator CheckCutscenesTriggeringCO()
    {
        int nextDay = Game.CurrentDay + 1;

        // The vision plays only on the exact day before the threshold, so jumping past that day
        // never triggers it here.
        if (nextDay == GConfig.I.TurnsBeforeApocalypseVision)
        {
            yield return CutsceneApocalypticVisionIntroCO();
        }

        // In case we manage to jump after a prediction turn
        EventPrediction pred = Game.I.eventController.justPassedPrediction;
        // A just-passed prediction only matters if it was a boss. Otherwise the check falls back
        // to the next upcoming boss.
        if (pred != null && pred.PredictionType != PredictionType.Boss)
        {
            // We just skipped a non-boss event
            pred = null;
        }
        if (pred == null)
        {
            pred = Game.I.eventController.NextBossPred;
        }

        if (pred != null)
        {
            // Boss steps are numbered from 1 by counting past boss predictions. With two bosses
            // already in the list, bossIndex is 3.
            int bossIndex = 1 + Game.I.eventController.pastPredictionsList.Count(x => x.Boss);
            EventPrediction upcomingBoss = Game.I.eventController.NextBossPred;
            // After the final boss there is no next boss, so the just-passed one is used for the
            // day arithmetic.
            if(upcomingBoss == null)
            {
                // We just passed the last boss
                upcomingBoss = pred;
            }

            // The mid-boss beat plays ten days before the upcoming boss arrives. For an arrival on
            // turn 40, it runs when nextDay is 30.
            if (nextDay == (upcomingBoss.PredictedArrivalTurn - 10))
            {
                yield return Game.I.GameCutscenesHandler.MidBoss_NarrativeStepCO(bossIndex, Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID);
            }
            else if(nextDay > 0 &&
                    nextDay == pred.PredictedArrivalTurn &&
                    pred.IsPassed() && 
                    !GConfig.I.demoEnabled)
            {
                yield return PostBoss_NarrativeStepCO(bossIndex, Game.I.elderDefinitionHandler.GetCurrentElderDefinition().ID);
            }
        }
    }


    /// <summary>
    /// Plays the opening scene. It gathers the creatures under a forest tree, shows the intro
    /// dialogue, walks everyone into a circle around the world position, and resets the camera.
    /// </summary>
    public IEnumerator CutsceneGameIntroCO()
    {
        // The three early exits leave IsPlaying and the pause state untouched, because
        // InitCutscene has not run yet.
        if (Config.IN_TUTORIAL_SCENE)
        {
            // No game intro in tutorial scene
            yield break;
        }

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        if (!GConfig.I.showIntroCutscene || TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        // A forced narrative path always uses phrase set 0. Otherwise a random set is drawn, and
        // the same index is reused for every "_N" key below so all lines come from one consistent
        // variant.
        int introPhraseIndex = (GConfig.I.UsedForcedNarrativePath) ? 0 : CRandom.I.Int(nGameIntroPhrases);

        List<Creature> animCreatures = InitCutscene();

        // Init all pips under a random tree
        Vector3 rndPos = Game.I.mapController.GetAllInnerTerrains()[0].tr.position;

        IEnumerable<MapTerrain> forestTerrains = Game.I.mapController.GetAllInnerTerrains().Where(x => x.definition.reference.name == "Forest");
        if (forestTerrains.Count() > 0)
        {
            rndPos = RandomUtilities.ChooseOne(forestTerrains).tr.position;
        }
        // Every creature, elder included, starts stacked on the same position before the walk-in.
        animCreatures.ForEach(c => c.TeleportPos(rndPos));

        // The opening pause is skipped along with the cutscene. Dialogue steps handle skipping
        // themselves inside ShowCutMessage.
        if (!SkipCurrentCutscene)
        {
            yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
        }

        yield return ShowCutMessage(gameIntroTutorialInstance, "intro_PRE", eldered: true, phraseIndex: introPhraseIndex, audioType: AudioID.mumble);

        yield return MiniAnim_ZoomFollow(elderList);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "intro_A", eldered: true, phraseIndex: introPhraseIndex,
                                        talkingAnim: AnimChoice.Walk, talkingSeq: 0, audioType: AudioID.babble);

        yield return ShowCutMessage(pipTalkingTutorialInstance, "intro_AA", eldered: true, phraseIndex: introPhraseIndex, 
                                        talkingAnim: AnimChoice.Walk_Pain, talkingSeq: 0, audioType: AudioID.no);

        // Creatures are shown only after the first three lines, right before they walk into place.
        animCreatures.ForEach(x => x.Show());

        // Walk-in settings: every creature gets a slot on a circle centred on the game's world
        // position and waits for arrival, and each starts 0.25 s after the previous one.
        MoveToWaypointMiniAnimation miniAnim = gameObject.AddComponent<MoveToWaypointMiniAnimation>();
        miniAnim.waitForArrival = true;
        miniAnim.useCustomPosition = true;
        miniAnim.waypointSlotPosition = WaypointSlotPosition.Circle;
        miniAnim.customWorldPos = Game.I.WorldPos;
        miniAnim.perTargetDelay = 0.25f;
        var data = new SSGAData { selectedCreatures = animCreatures };

        // Only the walk is skipped here. The component above is added either way.
        if (!SkipCurrentCutscene)
        {
            yield return miniAnim.TriggerCO(data);
        }

        // MiniAnim_Animation has no skip check, so these reactions still play after a skip.
        yield return MiniAnim_Animation(allPips.ConvertAll(x => x as Creature), AnimChoice.Yeah, SpeakBalloonType.happy, 0.5f);
        yield return MiniAnim_Animation(elderList, AnimChoice.Idle);

        if (!SkipCurrentCutscene)
        {
            yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
        }

        yield return ShowCutMessage(gameIntroTutorialInstance, "intro_narrator_B", eldered: true, audioType: AudioID.mumble);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "intro_B", eldered: true, phraseIndex: introPhraseIndex, 
                                        talkingAnim: AnimChoice.Idle, talkingSeq: 0, audioType: AudioID.surprise);

        yield return ShowCutMessage(pipTalkingTutorialInstance, "intro_C", eldered: true, phraseIndex: introPhraseIndex,
                                        talkingAnim: AnimChoice.Noh, talkingSeq: 0, audioType: AudioID.no);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "intro_D", eldered: true, phraseIndex: introPhraseIndex,
                                        talkingAnim: AnimChoice.Yell, talkingSeq: 0, audioType: AudioID.angry);

        yield return ShowCutMessage(gameIntroTutorialInstance, "intro_Narrator_D", eldered: true, audioType: AudioID.mumble);

        // canSkip is false, so the camera zoom is always reset even when the cutscene was skipped.
        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Looks the bootstrap event up by name on every access. Callers use its main class scale to
    /// enable the matching scale balance UI.
    /// </summary>
    public EventDefinition BootstrapEventDef => Game.I.eventController.GetEventByName("Scale_Fear_CrowAppear");

    /// <summary>
    /// Starts the bootstrap event as a destiny prediction and enables its scale balance UI.
    /// </summary>
    private IEnumerator Bootstrap(bool withAnim)
    {
        var eventDef = BootstrapEventDef;

        // Triggering our all-bootstrap event!
        StartCoroutine(Game.I.eventController.AddAndForceEventCO(eventDef, addPredictionToo: true, withAnim: withAnim, predType: PredictionType.Destiny));
        Game.I.scalesHandlerGUI.GetUIScaleBalance(eventDef.GetMainClass().scale).CheckVisibleEnabling(true);

        yield break;
    }


    /// <summary>
    /// Fire-and-forget wrapper that starts the vision coroutine through CallCO.
    /// </summary>
    private void CutsceneApocalypticVisionIntro()
    {
        this.CallCO(CutsceneApocalypticVisionIntroCO);
    }

    /// <summary>
    /// First apocalyptic vision. It introduces the event prophecy menu, unlocks the event mechanics
    /// and hints, and marks the prophecy tutorial sections as completed.
    /// </summary>
    private IEnumerator CutsceneApocalypticVisionIntroCO()
    {
        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        // With the cutscene disabled or skipped by config, the same unlocks and section
        // completions happen without any visuals, so gameplay reaches the same state.
        if (!GConfig.I.showApocalypticVisionCutscene || TConfig.I.SkipCutscenes)
        {
            // No intro cutscene found, soft unlocks
            if (GConfig.I.bootstrapAtApocalypse)
            {
                yield return Bootstrap(false);
            }

            yield return UnlockEventsAndProphecyMechanicsCO();
            yield return UIScaleBalance.UnlockScaleHintsAndMechanics(BootstrapEventDef.GetMainClass().scale);
            yield return UnlockHowToFightEventsHints();
            yield return UnlockBalancingHintsAndMechanics();
            yield return UnlockPredictedEventHint();

            Game.I.tutorialController.SetSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted);
            Game.I.tutorialController.SetSectionCompleted(TutorialController.TutorialSection.Prophecy);

            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - ApocalypticVisionIntro");
        // Raised before any yield, so SawApocalypseCutscene reports true for the whole cutscene.
        // It is cleared only on the last line.
        isInsideApocCutscene = true;

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_ZoomFollow(elderList);

        yield return elder.PrepareForAnimationCO();
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);

        yield return new WaitForSeconds(1f);

        // ApocalypseEnter must run before ApocalypseExit, because Exit destroys the effect object
        // Enter stored.
        yield return ApocalypseEnter();

        // Tremors run in parallel with the zoom reset and the five-second hold that follows.
        StartCoroutine(MiniAnim_Tremors(elderList));

        // This reset may be skipped, unlike the final one further down.
        yield return MiniAnim_ResetZoom(elderList, true);

        // The fixed waits in this method have no skip check, so a skipped vision still takes these
        // seconds.
        yield return new WaitForSeconds(5f);

        yield return ApocalypseExit();

        // Fades out the arrival music that ApocalypseEnter started.
        Game.I.audioController.FadeOut("music_event_arrival", SfxType.Jingle);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);

        // The flag only changes which narration key is shown.
        yield return ShowCutMessage(gameIntroTutorialInstance, SEPARATE_FIRST_EVENT_FROM_PROPHECY ? "apocalypticVision_narration_new_B" : "apocalypticVision_narration_B",
                                    eldered: true, talkingSeq: 0, audioType: AudioID.babble);

        // Unlocks happen after the first narration, so their instruction popups appear inside the
        // cutscene.
        yield return UnlockEventsAndProphecyMechanicsCO();

        // The vision has a single phrase set, so every line uses suffix 0.
        int visionPhraseIndex = 0;

        yield return MiniAnim_MoveToWaypoint(animCreatures);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.babble);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_A", eldered: true, phraseIndex: visionPhraseIndex,
                                    talkingAnim: AnimChoice.Oracle, talkingSeq: 0);

        yield return ShowCutMessage(pipTalkingTutorialInstance, "apocalypticVision_A_pip", eldered: true, phraseIndex: visionPhraseIndex, 
                                        talkingAnim: AnimChoice.Scared, talkingSeq: 0);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_A2", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Idle, talkingSeq: 0);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_prophecy", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Work, talkingSeq: 0);

        yield return Game.I.EventsTreeMenu.AnimateEntranceCO();

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_B", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Work);

        // The three prophecy tutorial popups show only until the Prophecy section is marked
        // completed near the end of this method.
        if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Prophecy))
        {
            yield return ShowCutMessage(Game.I.tutorialController.GetInstance("tutorial_prophecy_day"), "prophecy_day", eldered: true);
        }

        yield return Game.I.EventsTreeMenu.AnimatePopStuffIn();

        if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Prophecy))
        {
            yield return ShowCutMessage(Game.I.tutorialController.GetInstance("tutorial_prophecy_event"), "prophecy_event", eldered: true);
        }

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_C", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Work);

        yield return Game.I.EventsTreeMenu.AnimateUpCO();

        if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Prophecy))
        {
            yield return ShowCutMessage(Game.I.tutorialController.GetInstance("tutorial_prophecy_doom"), "prophecy_doom", eldered: true);
        }

        // From here the player controls the events menu. The cutscene resumes only once the menu
        // is no longer active and enabled.
        Game.I.EventsTreeMenu.AllowExit();
        
        // With a controller, special focus is released so the menu can take input, then restored
        // for the rest of the dialogue.
        if (StaticInput.CurrentInputSystem == InputSystem.Controller)
        {
            FocusGroupStatics.InSpecialFocus = false;
        }
        while (Game.I.EventsTreeMenu.isActiveAndEnabled)
        {
            yield return null;
        }
        if(StaticInput.CurrentInputSystem == InputSystem.Controller)
        {
            FocusGroupStatics.InSpecialFocus = true;
        }

        yield return ShowCutMessage(pipTalkingTutorialInstance, "apocalypticVision_C_pip", 
                                    eldered: true, phraseIndex: visionPhraseIndex,
                                    talkingAnim: AnimChoice.Angry);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_D", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Yell);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_prophecy_end", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Oracle);

        // Enables the scale balance UI for the bootstrap event's main class scale, as Bootstrap
        // does.
        Game.I.scalesHandlerGUI.GetUIScaleBalance(BootstrapEventDef.GetMainClass().scale).CheckVisibleEnabling(true);

        Game.I.ShowFrontMenus(false);
        Game.I.UnlockFrontMenus();
        // Menus are brought back before the game unpauses, so pending visions can be shown on top
        // of the village.
        Game.I.scalesHandlerGUI.SetPhaseShown(false, true);

        yield return new WaitForSeconds(3f);

        yield return Game.I.eventController.ShowPendingVisionsCO(true);

        yield return UnlockPredictedEventHint();
        yield return UIScaleBalance.UnlockScaleHintsAndMechanics(BootstrapEventDef.GetMainClass().scale);

        // Marking the section only now lets the three prophecy popups above appear on the first
        // run.
        Game.I.tutorialController.SetSectionCompleted(TutorialController.TutorialSection.Prophecy);

        
        yield return MiniAnim_ResetZoom(animCreatures, false);

        // Creatures are set to idle after EndCutscene has cleared their pause logic.
        EndCutscene(animCreatures);

        foreach (Creature creature in animCreatures)
        {
            creature.Do_Idle();
        }

        Game.I.musicController.PlayThenFadeIn();

        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.ApocalypseSeen);
        isInsideApocCutscene = false;
    }

    /// <summary>
    /// Switches the scene into the apocalypse look. The two fast flashes are awaited in turn.
    /// Season, side mists and sea colour then start in parallel, and the final slow flash is
    /// awaited while they run.
    /// </summary>
    IEnumerator ApocalypseEnter()
    {
        // Background music is paused here. The vision later fades the arrival music out and
        // resumes music at its end.
        Game.I.musicController.FadeOutThenPause();
        Game.I.audioController.Play("music_event_arrival");
        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Black, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        StartCoroutine(MiniAnim_ShowSeason(elderList, Season.APOCALYPSE, false, false));
        if (ENABLE_APOC_FX)
        {
            // Keeps the spawned effect so ApocalypseExit can clean up exactly this instance.
            apocalypseFX = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.apocalypseFX);
        }
        StartCoroutine(MiniAnim_SideMists(elderList, SideMistsPosition.Forward, SideMistsController.SideMistsType.Apocalypse));
        StartCoroutine(MiniAnim_ColorSea(elderList, ColorHelper.Mandy, ColorHelper.Plum, false));
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Mandy, FlashColorMiniAnimation.FlashSpeed.Slow, FlashColorMiniAnimation.FlashType.All);
    }

    /// <summary>
    /// Reverts ApocalypseEnter: re-zooms on the elder, flashes white, and starts the season, side
    /// mists and sea reset in parallel.
    /// </summary>
    IEnumerator ApocalypseExit()
    {
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        // Restores the season of the current absolute day rather than a fixed season.
        StartCoroutine(MiniAnim_ShowSeason(elderList, YearController.SeasonFromAbsDay(Game.CurrentDay), false, true));
        StartCoroutine(MiniAnim_SideMists(elderList, SideMistsPosition.Back, SideMistsController.SideMistsType.Default));
        StartCoroutine(MiniAnim_ColorSea(elderList, ColorHelper.Mandy, ColorHelper.Plum, true));

        if (ENABLE_APOC_FX)
        {
            apocalypseFX.GetComponent<SpecialFX>().CleanDestroy(true);
        }
    }




    /// <summary>
    /// Replays the vision dialogue without the apocalypse effects or prophecy menu, then runs the
    /// first-event step.
    /// </summary>
    public IEnumerator CutsceneFirstDoomEventCO()
    {
        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        // Uses the same config switch as the apocalyptic vision.
        if (!GConfig.I.showApocalypticVisionCutscene || TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - CutsceneFirstDoomEventCO");

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.babble);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);

        int visionPhraseIndex = 0;
        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_A", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Oracle, talkingSeq: 0);
        yield return ShowCutMessage(pipTalkingTutorialInstance, "apocalypticVision_A_pip", eldered: true, phraseIndex: visionPhraseIndex, 
                                        talkingAnim: AnimChoice.Scared, talkingSeq: 0);
        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_A2", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Idle, talkingSeq: 0);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);
        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_prophecy", eldered: true, phraseIndex: visionPhraseIndex,
                                        talkingAnim: AnimChoice.Work, talkingSeq: 0);

        yield return ShowCutMessage(pipTalkingTutorialInstance, "apocalypticVision_C_pip", eldered: true, phraseIndex: visionPhraseIndex, talkingAnim: AnimChoice.Angry);
        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_D", eldered: true, phraseIndex: visionPhraseIndex, talkingAnim: AnimChoice.Yell);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypticVision_prophecy_end", eldered: true, phraseIndex: visionPhraseIndex, talkingAnim: AnimChoice.Oracle);

        yield return FirstEventCO(animCreatures);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);

        foreach (Creature creature in animCreatures)
        {
            creature.Do_Idle();
        }
    }

    /// <summary>
    /// Only acts when the bootstrap is configured to happen at the apocalypse.
    /// </summary>
    IEnumerator FirstEventCO(List<Creature> animCreatures)
    {
        if (GConfig.I.bootstrapAtApocalypse)
        {
            // Triggering our all-bootstrap event!
            
            List<Creature> pips = ListUtilities.LWhere(animCreatures, x => !x.IsElder);
            yield return MiniAnim_Animation(pips, AnimChoice.Scared, SpeakBalloonType.surprise);

            Game.I.ShowFrontMenus(false);
            Game.I.UnlockFrontMenus();
            Game.I.scalesHandlerGUI.SetPhaseShown(false, true);

            yield return new WaitForSeconds(1f);

            // With the flag set to true, the bootstrap event is left to other code and only the
            // scale hints are unlocked here.
            if (!SEPARATE_FIRST_EVENT_FROM_PROPHECY)
            {
                yield return Bootstrap(true);
                yield return new WaitForSeconds(4);
            }

            yield return UIScaleBalance.UnlockScaleHintsAndMechanics(BootstrapEventDef.GetMainClass().scale);
        }
    }

    /// <summary>
    /// Queues the events mechanic and its hints, then waits while the pass-turn controller shows
    /// the pending unlocks and instructions.
    /// </summary>
    public IEnumerator UnlockEventsAndProphecyMechanicsCO()
    {
        MonoSingleton<MechanicsHandler>.I.Unlock("Events");
        Game.I.instructionsHandler.UnlockHint("Events");
        Game.I.instructionsHandler.UnlockHint("Oracle", true);
        Game.I.instructionsHandler.UnlockHint("Prophecy", true);
        Game.I.instructionsHandler.UnlockHint("EventDomains", true);
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    /// <summary>
    /// Shows the prediction UI tutorial at most once. The section is marked completed even when the
    /// player profile skipped tutorials and nothing was shown.
    /// </summary>
    public static IEnumerator UnlockPredictedEventHint()
    {
        TutorialController tutorialController = Game.I.tutorialController;

        if (!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted))
        {
            if(!Game.I.PlayerProfileData.saveData.tutorialSkipped)
            {
                tutorialController.ForceShow(tutorialController.GetInstance("tutorial_evPrediction_predictionUI"), false);
                while (tutorialController.IsEnabled()) yield return null;
            }

            tutorialController.SetSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted);
        }
    }

    /// <summary>
    /// One-time hints for the first omen arrival.
    /// </summary>
    public static IEnumerator UnlockFirstOmenArrivedHints()
    {
        if (Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Protection)) yield break;

        TutorialController tutorialController = Game.I.tutorialController;
        // The section is marked completed before the first yield, so a second call made while this
        // one is still waiting exits at the check above.
        tutorialController.SetSectionCompleted(TutorialController.TutorialSection.Protection);
        if (!Game.I.PlayerProfileData.saveData.tutorialSkipped)
        {
            tutorialController.ForceShow(tutorialController.GetInstance("tutorial_evFirstOmen_arrival"), false);
            while (tutorialController.IsEnabled()) yield return null;
        }
        // The balancing unlocks sit between the two tutorials, so the research tutorial appears
        // after the new mechanic's popups.
        yield return GameCutscenesHandler.UnlockBalancingHintsAndMechanics();
        if (!Game.I.PlayerProfileData.saveData.tutorialSkipped)
        {
            tutorialController.ForceShow(tutorialController.GetInstance("tutorial_evPrediction_openResearch"), false);
            while (tutorialController.IsEnabled()) yield return null;
        }
    }

    /// <summary>
    /// Queues the two defense hints and shows pending unlocks.
    /// </summary>
    public static IEnumerator UnlockHowToFightEventsHints()
    {
        Game.I.instructionsHandler.UnlockHint("BalanceDefense");
        Game.I.instructionsHandler.UnlockHint("BalanceDefenseBis");
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    /// <summary>
    /// Unlocks the community research tree and two hints, then shows pending unlocks.
    /// </summary>
    public static IEnumerator UnlockBalancingHintsAndMechanics()
    {
        MonoSingleton<MechanicsHandler>.I.Unlock("ResearchTree_Community");
        Game.I.instructionsHandler.UnlockHint("AccumulatedPower");
        Game.I.instructionsHandler.UnlockHint("BalanceBuildings");
        yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
    }

    /// <summary>
    /// Short vision effect on the elder. It only checks the config skip switch, not whether a
    /// tutorial is showing.
    /// </summary>
    public IEnumerator CutsceneVisionCO()
    {
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - Vision");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Mandy, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);

        EndCutscene(animCreatures);

        foreach (Creature creature in animCreatures)
        {
            creature.Do_Idle();
        }
    }

    /// <summary>
    /// Generic warning before a miniboss. MidBoss_NarrativeStepCO falls back to it for steps
    /// without their own scene.
    /// </summary>
    public IEnumerator PreMinibossCutsceneCO()
    {
        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        if (!GConfig.I.showPreMinibossCutscene || TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - Pre Miniboss");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Yell, SpeakBalloonType.death);
        yield return MiniAnim_Animation(animCreatures, AnimChoice.Scared, SpeakBalloonType.surprise, 0.5f);

        yield return ShowCutMessage(elderTalkingTutorialInstance, "firstMiniboss", eldered: true);

        yield return MiniAnim_ResetZoom(elderList, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Announces an incoming prophecy vision. It skips minor predictions and anything before the
    /// first prediction tutorial is done.
    /// </summary>
    public IEnumerator ProphecyVisionIncomingCO(EventPrediction prediction)
    {
        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        if(prediction.PredictionType == PredictionType.Minor)
        {
            yield break;
        }

        if(!Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted))
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - ProphecyVisionIncoming for prediction " + prediction);
        List<Creature> animCreatures = InitCutscene();

        yield return elder.PrepareForAnimationCO();
        
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Yell, SpeakBalloonType.death);
        yield return MiniAnim_Animation(animCreatures, AnimChoice.Scared, SpeakBalloonType.surprise, 0.5f);

        // The key is lower-cased as a whole. For a type name "Plague" it becomes
        // "incomingprediction_plague", and since phraseIndex defaults to -1, ShowCutMessage looks
        // up "tutorial_incomingprediction_plague" or its elder-prefixed form.
        yield return ShowCutMessage(elderTalkingTutorialInstance, $"incomingprediction_{prediction.IncomingVisionTypeNameNoMortal}".ToLower(), eldered: true);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Game-over scene: the elder collapses, dies and the loading panel closes over it. It does not
    /// check whether a tutorial is showing.
    /// </summary>
    public IEnumerator CutsceneLosingGameCO()
    {

        if (!GConfig.I.showLosingGameCutscene || TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - LosingGame");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);

        // Tutorial scenes keep the death animations but leave out both lines of dialogue.
        if (!Config.IN_TUTORIAL_SCENE)
        {
            yield return ShowCutMessage(elderTalkingTutorialInstance, "losingGame", eldered: true);
        }

        yield return MiniAnim_Animation(elderList, AnimChoice.Dying, SpeakBalloonType.surprise);
        yield return new WaitForSeconds(1f);
        StartCoroutine(MiniAnim_Tremors(elderList));
        yield return MiniAnim_Animation(elderList, AnimChoice.DyingAngry, SpeakBalloonType.angry);
        yield return new WaitForSeconds(1f);

        // The fall effect is loaded from Resources by path and placed at the elder's position.
        SpecialFX fx = Game.I.specialFXHandler.SpawnFX(Resources.Load<SpecialFX>("EventAssets/Parametrized/Pips/PAR_FXGroundFallSmall"));
        elder.PlaceHere(fx.gameObject);

        yield return MiniAnim_Animation(elderList, AnimChoice.Dead, SpeakBalloonType.speechless);
        // The second Dead pass forces no speech balloon, leaving the body silent before Kill.
        yield return MiniAnim_Animation(elderList, AnimChoice.Dead, SpeakBalloonType.none, 1f, true);
        // Killed without a notification so nothing pops up over the cutscene.
        elder.Kill(notificationType: NotificationType.NONE,
                   deathType: DeathType.Death);

        if (!Config.IN_TUTORIAL_SCENE)
        {
            yield return ShowCutMessage(gameIntroTutorialInstance, "intro_narrator_LOSE_A", eldered: true);
        }

        yield return CloseSiparioOn(elder.tr);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Targets the loading-layer panel on a transform and shows it. It yields nothing, so callers
    /// continue immediately.
    /// </summary>
    public IEnumerator CloseSiparioOn(Transform targetTr)
    {
        SiparioPanelController siparioLoading = InputEnabler.Instance.hideBelowPanelDict[InputEnabler.InputLayer.LOADING];

        siparioLoading.SetTarget(targetTr);
        siparioLoading.Show();

        yield break;
    }

    /// <summary>
    /// Targets the loading-layer panel, closes the loading input layer, then waits two seconds for
    /// the panel to clear.
    /// </summary>
    public IEnumerator OpenSiparioOn(Transform targetTr)
    {
        SiparioPanelController siparioLoading = InputEnabler.Instance.hideBelowPanelDict[InputEnabler.InputLayer.LOADING];

        siparioLoading.SetTarget(targetTr);

        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);

        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Scene after the game has been won. The whole village is made scared.
    /// </summary>
    public IEnumerator PostEndGameCO()
    {
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - PostEndGame");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);
        yield return MiniAnim_Animation(elderList, AnimChoice.Yell, SpeakBalloonType.angry);

        Game.I.WholeVillage_Scared();

        yield return ShowCutMessage(elderTalkingTutorialInstance, "winningPost", eldered: true);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Demo end: two narrator lines, then the loading panel closes on the elder.
    /// </summary>
    public IEnumerator CutsceneEndDemoCO()
    {
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - EndDemo");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return ShowCutMessage(gameIntroTutorialInstance, "endDemo_A", eldered: true);

        yield return ShowCutMessage(gameIntroTutorialInstance, "endDemo_B", eldered: true);

        yield return CloseSiparioOn(elder.tr);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Fire-and-forget wrapper for the apocalypse incoming coroutine.
    /// </summary>
    void CutsceneApocalypseIncoming()
    {
        this.CallCO(CutsceneApocalypseIncomingCO);
    }

    /// <summary>
    /// Set by both apocalypse cutscenes while they run. SawApocalypseCutscene reads it.
    /// </summary>
    bool isInsideApocCutscene = false;

    /// <summary>
    /// Shows the four apocalypse scales, then starts the apocalypse season.
    /// </summary>
    public IEnumerator CutsceneApocalypseIncomingCO()
    {
        // The season is gameplay state, so it is triggered even when the cutscene is skipped.
        if (!GConfig.I.showApocalypseIncomingCutscene || TConfig.I.SkipCutscenes)
        {
            yield return TriggerApocSeason();
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - Apocalypse Incoming");
        isInsideApocCutscene = true;

        List<Creature> animCreatures = InitCutscene();

        // Apocalypse incoming scales show

        NarrativeStepData data = CreateStepData("post", 7);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        FloatingClassUI floatingScaleUI2 = Game.I.tutorialController.message.FloatingClassUI2;
        FloatingClassUI floatingScaleUI3 = Game.I.tutorialController.message.FloatingClassUI3;
        FloatingClassUI floatingScaleUI4 = Game.I.tutorialController.message.FloatingClassUI4;

        floatingScaleUI1.classUI.AssignScale(Game.I.eventController.apocalypseController.scale1);
        floatingScaleUI2.classUI.AssignScale(Game.I.eventController.apocalypseController.scale2);
        floatingScaleUI3.classUI.AssignScale(Game.I.eventController.apocalypseController.scale3);
        floatingScaleUI4.classUI.AssignScale(Game.I.eventController.apocalypseController.scale4);

        floatingScaleUI1.Show();
        floatingScaleUI2.Show();
        floatingScaleUI3.Show();
        floatingScaleUI4.Show();
        floatingScaleUI2.classUI.PlayEyeAnimation("Alert");
        floatingScaleUI3.classUI.PlayEyeAnimation("Alert");
        floatingScaleUI4.classUI.PlayEyeAnimation("Alert");

        // Scales 2 to 4 line up at y 100 (x -70, 0, 70) before scale 1 moves to the centre below
        // them.
        floatingScaleUI2.GoTo(new Vector3(-70, 100));
        floatingScaleUI3.GoTo(new Vector3(0, 100));
        floatingScaleUI4.GoTo(new Vector3(70, 100));

        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI1.GoTo(new Vector3(0, 0));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(""), eldered: true);

        floatingScaleUI3.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI3.GoTo(new Vector3(0, 70));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(""), eldered: true);

        floatingScaleUI2.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI4.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI2.GoTo(new Vector3(-100, 50));
        floatingScaleUI4.GoTo(new Vector3(100, 50));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(""), eldered: true);

        // All four panels are sent to y 1000 when the dialogue ends. EndCutscene hides any still
        // shown.
        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI2.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI3.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI4.GoTo(new Vector2(0f, 1000f));

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);

        StartCoroutine(MiniAnim_ShowSeason(elderList, Season.APOCALYPSE, false, false));

        yield return MiniAnim_Animation(animCreatures, AnimChoice.Pray, SpeakBalloonType.god, 0.5f);

        // The season starts after the prayer animation and before the elder's line.
        yield return TriggerApocSeason();

        yield return ShowCutMessage(elderTalkingTutorialInstance, "apocalypseIncoming", eldered: true,
                                    talkingSeq: 0, phraseIndex: Game.I.playerGameDetails.saveData.apocalypseReasonIndex);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);

        isInsideApocCutscene = false;
    }

    /// <summary>
    /// Grants the apocalypse-reached achievement, then forces the apocalypse season event on the
    /// current day without creating a prediction.
    /// </summary>
    private IEnumerator TriggerApocSeason()
    {
        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.ApocalypseReached);

        int style = 0; // NOTE: only one apocal version

        EventDefinition apocSeason = Game.I.eventController.GetEventByName("Season_Apocalypse");
        if (style != 0)
        {
            apocSeason = Game.I.eventController.GetEventByName("Season_Apocalypse_Cold");
        }

        Game.I.eventController.ForceSeasonEventWIthoutPrediction(apocSeason, Game.CurrentDay);
        yield break;
    }

    /// <summary>
    /// Victory scene, ending in the credits.
    /// </summary>
    public IEnumerator CutsceneWinningGameCO()
    {
        // The achievement is granted before the skip check, so players who skip the cutscene still
        // get it.
        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.ApocalypseCompleted);
        if (!GConfig.I.showWinningGameCutscene || TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - WinningGame");
        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);
        yield return MiniAnim_Animation(animCreatures, AnimChoice.Dance, SpeakBalloonType.god, 0.5f);

        // index++ gives each line its own phrase number. The four shared "winningGame" lines use 0
        // to 3, and the branch continues from 4, so the bad ending reads winningGame_bad_4 to _7
        // and the good ending winningGame_good_4 and _5.
        int index = 0;
        yield return ShowCutMessage(pipTalkingTutorialInstance, "winningGame", eldered: true, talkingAnim: AnimChoice.Scared, talkingSeq: 0, phraseIndex: index++);
        yield return ShowCutMessage(elderTalkingTutorialInstance, "winningGame", eldered: true, talkingAnim: AnimChoice.Oracle, talkingSeq: 0, phraseIndex: index++);
        yield return ShowCutMessage(pipTalkingTutorialInstance, "winningGame", eldered: true, talkingAnim: AnimChoice.Yeah, talkingSeq: 1, phraseIndex: index++);
        yield return ShowCutMessage(elderTalkingTutorialInstance, "winningGame", eldered: true, talkingAnim: AnimChoice.Yeah, talkingSeq: 0, phraseIndex: index++);

        // The bad ending plays when trust is forced by config, or when the dilemma was met and the
        // player trusted.
        if (TConfig.I.ForceTrust || 
            (Game.I.playerGameDetails.saveData.dilemmaEncountered && Game.I.playerGameDetails.saveData.DilemmaTrust))
        {
            yield return ShowCutMessage(scaleTalkingTutorialInstance, "winningGame_bad", eldered: true, talkingAnim: AnimChoice.NONE, talkingSeq: 0, phraseIndex: index++);

            yield return ShowCutMessage(elderTalkingTutorialInstance, "winningGame_bad", eldered: true, talkingAnim: AnimChoice.Yeah, talkingSeq: 0, phraseIndex: index++);

            yield return ShowCutMessage(gameIntroTutorialInstance, "winningGame_bad", eldered: true, talkingAnim: AnimChoice.NONE, talkingSeq: 0, phraseIndex: index++);
            yield return ShowCutMessage(scaleTalkingTutorialInstance, "winningGame_bad", eldered: true, talkingAnim: AnimChoice.NONE, talkingSeq: 0, phraseIndex: index++);

        }
        else
        {
            yield return ShowCutMessage(elderTalkingTutorialInstance, "winningGame_good", eldered: true, talkingAnim: AnimChoice.Yeah, talkingSeq: 0, phraseIndex: index++);

            yield return ShowCutMessage(gameIntroTutorialInstance, "winningGame_good", eldered: true, talkingAnim: AnimChoice.NONE, talkingSeq: 0, phraseIndex: index++);
        }

        Game.I.WholeVillage_Dance();

        yield return new WaitForSeconds(5);

        // EndCutscene runs only after the credits animation completes.
        yield return CreditsRoll();

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Refreshes the elder from the game, closes the loading panel on it, waits seven seconds, then
    /// opens the credits screen found in the scene and awaits its animation.
    /// </summary>
    IEnumerator CreditsRoll()
    {
        elder = Game.I.elder;

        yield return CloseSiparioOn(elder.tr);

        yield return new WaitForSeconds(7);

        EndCreditsScreen finalScreen = UnityEngine.Object.FindObjectOfType<EndCreditsScreen>();
        finalScreen.OpenMenu();
        yield return finalScreen.Animate();
    }

    /// <summary>
    /// Short elder reaction at the start of the apocalypse.
    /// </summary>
    public IEnumerator CutsceneApocalypseStart()
    {
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log("CUTSCENE - Apocalypse Start");
        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Dispatches the beat played ten days before a boss. Steps 5 to 7 have their own scenes and
    /// every other step falls back to PreMinibossCutsceneCO.
    /// </summary>
    public IEnumerator MidBoss_NarrativeStepCO(int step, int elderDefID)
    {
        // Guard for beats scheduled after the game has ended.
        if (Game.I.saveData.gameEnded) yield break; // safeguard
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log($"CUTSCENE - MidBoss Step {step} for elder {elderDefID}");

        if (!ENABLE_NEW_NARRATIVE)
        {
            yield break;
        }

        switch(step)
        {
            case 5:
                yield return Narrative_MidBoss_5_WeirdBoon();
            break;
            case 6:
                yield return Narrative_MidBoss_6_TheDilemma();
            break;
            case 7:
                yield return Narrative_MidBoss_7_Apocalypse();
            break;
            default:
                yield return PreMinibossCutsceneCO();
            break;
        }
    }

    /// <summary>
    /// Dispatches pre-boss beats by step. The Santa elder always gets its own scene, and steps
    /// outside 1 to 7 play nothing.
    /// </summary>
    public IEnumerator PreBoss_NarrativeStepCO(int step, int elderDefID)
    {
        if (Game.I.saveData.gameEnded) yield break; // safeguard

        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log($"CUTSCENE - PreBoss Step {step} for elder {elderDefID}");

        if (!ENABLE_NEW_NARRATIVE)
        {
            yield break;
        }

        if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa))
        {
            yield return Narrative_Pre_Santa(step);
            yield break;
        }

        switch (step)
        {
            case 1:
                yield return Narrative_PreBoss_1_FirstBossPassed();
            break;
            case 2:
                yield return Narrative_PreBoss_2_Clarity();
            break;
            case 3:
                yield return Narrative_PreBoss_3_SpeaksOfPast();
            break;
            case 4:
                yield return Narrative_PreBoss_4_DomainsTalk();
            break;
            case 5:
                yield return Narrative_PreBoss_5_WeirdBoon();
            break;
            case 6:
                yield return Narrative_PreBoss_6_TheDilemma();
            break;
            case 7:
                yield return Narrative_PreBoss_7_Apocalypse();
            break;
        }
    }

    /// <summary>
    /// Dispatches beats after a boss has passed. The Santa elder gets its own variant, and steps
    /// outside 1 to 6 play nothing.
    /// </summary>
    public IEnumerator PostBoss_NarrativeStepCO(int step, int elderDefID)
    {
        if (Game.I.saveData.gameEnded) yield break; // safeguard
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }

        UnityEngine.Debug.Log($"CUTSCENE - NewPage Step {step} for elder {elderDefID}");

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa))
        {
            yield return Narrative_Post_Santa(step);
            yield break;
        }

        switch (step)
        {
            case 1:
                yield return Narrative_Post_1_FirstBossPassed();
            break;
            case 2:
                yield return Narrative_Post_2_Clarity();
            break;
            case 3:
                yield return Narrative_Post_3_SpeaksOfPast();
            break;
            case 4:
                yield return Narrative_Post_4_DomainsTalk();
            break;
            case 5:
                yield return Narrative_Post_5_WeirdBoon();
            break;
            case 6:
                yield return Narrative_Post_6_TheDilemma();
            break;
        }
    }

    /// <summary>
    /// Builds the ordered localization keys for one narrative page and records whether the passed
    /// prediction went well.
    /// </summary>
    public class NarrativeStepData
    {
        public EventPrediction passedPred;
        public bool good;
        public int page;
        public string prefix;

        /// <summary>
        /// Incremented by every Page call, whatever its prefix. Lines must therefore be requested
        /// in the order the keys are numbered.
        /// </summary>
        private int narrativeIndex = 0;

        /// <summary>
        /// Used as the middle segment by PageGood.
        /// </summary>
        public string goodKey => good ? "good" : "bad";
        /// <summary>
        /// Built from the prefix field. For "post" it yields "_post".
        /// </summary>
        public string preKey => "_" + prefix;
        

        /// <summary>
        /// The passed prediction's scale, or the chosen scenario's boss class scale when nothing
        /// has passed yet.
        /// </summary>
        public ScaleDefinition MainScale
        {
            get
            {
                if (passedPred == null)
                {
                    return Game.I.scalesHandler.chosenScenario.BossClass.scale;
                }
                return passedPred.ScaleDef;
            }
        }
        /// <summary>
        /// The first gameplay scale that differs from the passed prediction's. With no passed
        /// prediction it returns the same boss scale as MainScale.
        /// </summary>
        public ScaleDefinition OtherScale1
        {
            get
            {
                if (passedPred == null)
                {
                    return Game.I.scalesHandler.chosenScenario.BossClass.scale;
                }
                return Game.I.scalesHandler.GameplayScales.First(x => x != passedPred.ScaleDef);
            }
        }
        /// <summary>
        /// First gameplay scale that is neither MainScale nor OtherScale1. LINQ First throws if no
        /// such scale exists.
        /// </summary>
        public ScaleDefinition OtherScale2
        {
            get
            {
                return Game.I.scalesHandler.GameplayScales.First(x => x != MainScale && x != OtherScale1);
            }
        }

        /// <summary>
        /// Like OtherScale2, with one more exclusion. It is recomputed on every access.
        /// </summary>
        public ScaleDefinition OtherScale3
        {
            get
            {
                return Game.I.scalesHandler.GameplayScales.First(x => x != MainScale && x != OtherScale1 && x != OtherScale2);
            }
        }

        /// <summary>
        /// The parameter prefix shadows the field of the same name. It is an optional middle
        /// segment, while the field goes in through preKey. With page 6 and field "post": Page()
        /// gives "page_post6_0", and then Page("trust") gives "page_post6_trust_1".
        /// </summary>
        public string Page(string prefix = "")
        {
            if (!prefix.IsNullOrEmpty())
            {
                return $"page{preKey}{page}_{prefix}_{narrativeIndex++}";
            }

            return $"page{preKey}{page}_{narrativeIndex++}";
        }

        /// <summary>
        /// For a good outcome on page 1 as the first call, this gives "page_post1_good_0". A bad
        /// one gives "page_post1_bad_0".
        /// </summary>
        public string PageGood()
        {
            return Page(goodKey);
        }
    }

    /// <summary>
    /// The outcome counts as good only if a prediction has just passed and it is lucky. With none
    /// passed, the step plays its bad variant.
    /// </summary>
    NarrativeStepData CreateStepData(string prefix, int page)
    {
        var passedPred = Game.I.eventController.justPassedPrediction;
        bool good = (passedPred != null && passedPred.IsLucky());

        return new NarrativeStepData()
        {
            passedPred = passedPred,
            good = good,
            page = page,
            prefix = prefix
        };
    }

    /// <summary>
    /// Shared vision effect: re-zoom on the elder, white and black flashes, then four oracle poses
    /// with different balloons.
    /// </summary>
    IEnumerator NextVisionAnimation()
    {
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Black, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.babble);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.surprise);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.death);
    }

    /// <summary>
    /// The step number is not used. The Santa pre-boss beat always plays page 1 of "pre_xmas".
    /// </summary>
    public IEnumerator Narrative_Pre_Santa(int step)
    {
        NarrativeStepData data = CreateStepData("pre_xmas", 1);

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.yes);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);
        EndCutscene(animCreatures);
    }
    /// <summary>
    /// Steps 1 to 3 show the next prophecy page with its two lines ("page_post_xmas1_0" and "_1").
    /// Later steps play page 4 as two elder lines.
    /// </summary>
    public IEnumerator Narrative_Post_Santa(int step)
    {
        List<Creature> animCreatures = InitCutscene();

        if (step < 4)
        {
            NarrativeStepData data = CreateStepData("post_xmas", 1);
            yield return ProphecyNextPageShow(data, true);
        }
        else
        {
            NarrativeStepData data = CreateStepData("post_xmas", 4);

            yield return MiniAnim_MoveToWaypoint(animCreatures);
            yield return MiniAnim_ZoomFollow(elderList);
            yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.yes);
            yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true);
            yield return MiniAnim_Animation(elderList, AnimChoice.Angry, SpeakBalloonType.god);
            yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Angry);

        }

        yield return MiniAnim_ResetZoom(animCreatures, false);
        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Empty on purpose, as its comment says. The dispatcher still calls it for step 1.
    /// </summary>
    public IEnumerator Narrative_PreBoss_1_FirstBossPassed()
    {
        // Nothing to do yet
        yield break;
    }

    /// <summary>
    /// First post-boss beat: a good or bad reaction, a vision, then the next prophecy page.
    /// </summary>
    public IEnumerator Narrative_Post_1_FirstBossPassed()
    {
        NarrativeStepData data = CreateStepData("post", 1);

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        // Vision

        if (data.good)
        {
            yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.yes);
            yield return MiniAnim_Animation(animCreatures, AnimChoice.Yeah, SpeakBalloonType.happy, 0.5f);
        }
        else
        {
            yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.no);
            yield return MiniAnim_Animation(animCreatures, AnimChoice.Pain, SpeakBalloonType.sad, 0.5f);
        }

        // The first key takes index 0 ("page_post1_good_0" or "page_post1_bad_0"). The next Page()
        // is "page_post1_1", and ProphecyNextPageShow then uses "_2" and "_3".
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.PageGood(), eldered: true);

        yield return NextVisionAnimation();

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);
        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.god);

        yield return ProphecyNextPageShow(data, true);

        yield return MiniAnim_ResetZoom(animCreatures, false);
        EndCutscene(animCreatures);

        // Achievement is granted after EndCutscene, once the scene has fully closed.
        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Page1);
    }

    /// <summary>
    /// Opens the prophecy menu on its next page, pops its content in, holds two seconds, then
    /// closes it. With text, it uses the next two Page keys, one before and one after the pop-in.
    /// </summary>
    IEnumerator ProphecyNextPageShow(NarrativeStepData data, bool withText = false)
    {
        // Set before the entrance animation, which reads it to open on the next page.
        Game.I.EventsTreeMenu.ShowNextPage = true;
        yield return Game.I.EventsTreeMenu.AnimateEntranceCO(true, false, true);
        if (withText)
        {
            yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Idle);
        }
        yield return Game.I.EventsTreeMenu.AnimatePopStuffIn();
        if (withText)
        {
            yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);
        }
        yield return new WaitForSeconds(2f);
        yield return Game.I.EventsTreeMenu.AnimateExitCO();
    }


    IEnumerator Narrative_PreBoss_2_Clarity()
    {
        yield break;
    }

    /// <summary>
    /// Second post-boss beat. It includes an apocalypse flash-forward around one elder line and
    /// introduces the prophecy menu tabs.
    /// </summary>
    public IEnumerator Narrative_Post_2_Clarity()
    {
        NarrativeStepData data = CreateStepData("post", 2);

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        // Vision

        if (data.good)
        {
            yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.yes);
            yield return MiniAnim_Animation(animCreatures, AnimChoice.Yeah, SpeakBalloonType.happy, 0.5f);
        }
        else
        {
            yield return MiniAnim_Animation(elderList, AnimChoice.Idle, SpeakBalloonType.no);
            yield return MiniAnim_Animation(animCreatures, AnimChoice.Pain, SpeakBalloonType.sad, 0.5f);
        }

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.PageGood(), eldered: true);

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(),
            eldered: true, talkingAnim: AnimChoice.Dance, talkingSeq: 0);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);

        yield return MiniAnim_Animation(elderList, AnimChoice.Oracle, SpeakBalloonType.speechless);

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.NONE, talkingSeq: 1);

        // Enter and Exit wrap a single message, so the apocalypse look lasts exactly as long as
        // that line is read.
        yield return ApocalypseEnter();

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);

        yield return ApocalypseExit();

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yeah, talkingSeq: 0);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);
        yield return Game.I.EventsTreeMenu.AnimateEntranceCO(true);
        yield return Game.I.EventsTreeMenu.AnimatePopStuffIn();

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);

        yield return Game.I.EventsTreeMenu.AnimateTabsAppearing();

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return Game.I.EventsTreeMenu.AnimateExitCO();

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Noh, talkingSeq: 0);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);

        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Page2);
    }

    IEnumerator Narrative_PreBoss_3_SpeaksOfPast()
    {
        yield break;
    }

    /// <summary>
    /// Third post-boss beat: a long exchange between the elder and three pips, chosen by talkingSeq
    /// 0, 1 and 2, ending on the next prophecy page without text.
    /// </summary>
    public IEnumerator Narrative_Post_3_SpeaksOfPast()
    {
        if (!ENABLE_NEW_NARRATIVE) yield break;

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        List<Creature> animCreatures = InitCutscene();

        // Data is created after InitCutscene here, unlike most steps, but the keys are the same
        // because creation reads only the event controller.
        NarrativeStepData data = CreateStepData("post", 3);

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        // Only the first line varies with the outcome. All later lines share numbered keys.
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.PageGood(), eldered: true, talkingAnim: AnimChoice.Idle);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Idle);

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think, talkingSeq: 0);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Scared, talkingSeq: 1);

        yield return MiniAnim_Animation(animCreatures, AnimChoice.Scared, SpeakBalloonType.death, 0.5f);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Seizure, talkingSeq: 0);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Scared, talkingSeq: 1);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Trembling, talkingSeq: 2);

        yield return MiniAnim_Animation(animCreatures, AnimChoice.Yeah, SpeakBalloonType.happy, 0.5f);

        yield return new WaitForSeconds(2f);

        yield return ProphecyNextPageShow(data);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        // A three-second hold before the scene closes.
        yield return EndCutsceneWait();

        EndCutscene(animCreatures);

        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Page3);
    }



    IEnumerator Narrative_PreBoss_4_DomainsTalk()
    {
        yield break;
    }

    /// <summary>
    /// Fourth post-boss beat. The domains speak through floating scale panels that move and change
    /// expression between lines.
    /// </summary>
    public IEnumerator Narrative_Post_4_DomainsTalk()
    {
        if (!ENABLE_NEW_NARRATIVE) yield break;

        // Set before the tutorial check, so the save flag is stored even when the scene itself is
        // skipped for a showing tutorial.
        Game.I.playerGameDetails.saveData.sentientDomains = true;

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        List<Creature> animCreatures = InitCutscene();

        NarrativeStepData data = CreateStepData("post", 4);

        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        // Vision
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.PageGood(), eldered: true, talkingAnim: AnimChoice.Idle);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Idle);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Mandy, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        FloatingClassUI floatingScaleUI2 = Game.I.tutorialController.message.FloatingClassUI2;
        FloatingClassUI floatingScaleUI3 = Game.I.tutorialController.message.FloatingClassUI3;
        // The three panels show the passed prediction's scale and two others. With no passed
        // prediction, the first two show the same boss scale.
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI2.classUI.AssignScale(data.OtherScale1);
        floatingScaleUI3.classUI.AssignScale(data.OtherScale2);
        floatingScaleUI1.Show();
        floatingScaleUI2.Show();
        floatingScaleUI3.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think, talkingSeq: 1);

        // Panel positions are in the floating panels' own coordinates, with y 1000 used to move
        // them out of view.
        floatingScaleUI2.GoTo(new Vector3(-100, 0));
        floatingScaleUI2.classUI.PlayEyeAnimation("Alert");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return new WaitForSeconds(1);

        floatingScaleUI2.GoTo(new Vector3(100, 0));
        floatingScaleUI2.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI1.GoTo(new Vector3(-100, 0));
        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");

        yield return new WaitForSeconds(1);

        floatingScaleUI2.GoTo(new Vector3(0, 70));
        floatingScaleUI2.classUI.PlayEyeAnimation("Alert");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI2.classUI.PlayEyeAnimation("Happy");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);

        floatingScaleUI1.GoTo(new Vector3(0, 70));

        floatingScaleUI2.GoTo(new Vector3(100, 0));
        floatingScaleUI2.classUI.PlayEyeAnimation("Happy");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI2.classUI.PlayEyeAnimation("Alert");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yeah);

        yield return new WaitForSeconds(1);

        floatingScaleUI2.GoTo(new Vector3(100, 0));
        floatingScaleUI2.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI1.GoTo(new Vector3(-100, 0));
        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");
        floatingScaleUI3.GoTo(new Vector3(0, 70));
        floatingScaleUI3.classUI.PlayEyeAnimation("Alert");
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI2.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI3.GoTo(new Vector2(0f, 1000f));

        // A three-second pause after the panels leave, before the pips and elder close the scene.
        yield return EndCutsceneWait();

        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true,
            talkingAnim: AnimChoice.Think, talkingSeq: 2);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return ProphecyNextPageShow(data);

        yield return MiniAnim_ResetZoom(animCreatures, false);
        EndCutscene(animCreatures);

        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Page4);
    }

    /// <summary>
    /// Mid-boss step 5: one scale panel talks with the elder and the narrator.
    /// </summary>
    IEnumerator Narrative_MidBoss_5_WeirdBoon()
    {
        NarrativeStepData data = CreateStepData("mid", 5);

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector3(0, 150));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return ShowCutMessage(gameIntroTutorialInstance, data.Page(), eldered: true);

        // repeat
        yield return ShowCutMessage(gameIntroTutorialInstance, data.Page(), eldered: true);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));

        EndCutscene(animCreatures);

    }

    /// <summary>
    /// Pre-boss step 5, a shorter version of the mid-boss scene with "pre" keys.
    /// </summary>
    IEnumerator Narrative_PreBoss_5_WeirdBoon()
    {
        NarrativeStepData data = CreateStepData("pre", 5);

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 100));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return MiniAnim_ResetZoom(animCreatures, false);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Fifth post-boss beat. It starts with the elder alone, shows the next prophecy page, then
    /// gathers all creatures for the pip exchange.
    /// </summary>
    public IEnumerator Narrative_Post_5_WeirdBoon()
    {
        if (!ENABLE_NEW_NARRATIVE) yield break;

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        NarrativeStepData data = CreateStepData("post", 5);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.Mandy, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        // The panel leaves before the prophecy page opens, so it does not cover the menu.
        floatingScaleUI1.GoTo(new Vector3(0, 1000));

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);

        yield return ProphecyNextPageShow(data);

        // The second walk and zoom bring in the pips, who were not moved at the start.
        yield return MiniAnim_MoveToWaypoint(animCreatures);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true,
            talkingAnim: AnimChoice.Idle, talkingSeq: 0);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Think);
        yield return ShowCutMessage(pipTalkingTutorialInstance, data.Page(), eldered: true,
            talkingAnim: AnimChoice.Scared, talkingSeq: 1);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        yield return MiniAnim_Animation(animCreatures, AnimChoice.Yeah, SpeakBalloonType.happy, 0.5f);

        yield return EndCutsceneWait();

        yield return MiniAnim_ResetZoom(animCreatures, false);
        EndCutscene(animCreatures);

        Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Page5);
    }

    /// <summary>
    /// Fixed three-second pause used before several narrative scenes close.
    /// </summary>
    IEnumerator EndCutsceneWait()
    {
        yield return new WaitForSeconds(3);
    }

    /// <summary>
    /// Mid-boss step 6: the scale panel moves left and right as it alternates lines with the elder.
    /// </summary>
    IEnumerator Narrative_MidBoss_6_TheDilemma()
    {
        NarrativeStepData data = CreateStepData("mid", 6);

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);
        floatingScaleUI1.GoTo(new Vector3(50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        floatingScaleUI1.GoTo(new Vector3(-50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Oracle);
        floatingScaleUI1.GoTo(new Vector3(50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        floatingScaleUI1.GoTo(new Vector3(-50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }


    /// <summary>
    /// Pre-boss step 6, the same layout with "pre" keys and fewer lines.
    /// </summary>
    IEnumerator Narrative_PreBoss_6_TheDilemma()
    {
        NarrativeStepData data = CreateStepData("pre", 6);

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);
        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(0, 100));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI1.GoTo(new Vector3(50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        floatingScaleUI1.GoTo(new Vector3(-50, 80));
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));
        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Sixth post-boss beat. Its branch depends on the outcome and the saved trust choice, and keys
    /// use the trust, doubt or bad segments.
    /// </summary>
    public IEnumerator Narrative_Post_6_TheDilemma()
    {
        if (!ENABLE_NEW_NARRATIVE) yield break;

        if (Game.I.tutorialController.IsCurrentlyShowing())
        {
            yield break;
        }

        List<Creature> animCreatures = InitCutscene();
        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        NarrativeStepData data = CreateStepData("post", 6);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        floatingScaleUI1.classUI.AssignScale(data.MainScale);
        floatingScaleUI1.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 200));
        floatingScaleUI1.classUI.PlayEyeAnimation("Alert");

        // The dilemma is recorded as met only after a good outcome. The winning scene reads this
        // flag together with DilemmaTrust.
        if (data.good)
        {
            Game.I.playerGameDetails.saveData.dilemmaEncountered = true;
            if (Game.I.playerGameDetails.saveData.DilemmaTrust)
            {
                floatingScaleUI1.classUI.PlayEyeAnimation("Happy");
                // Trust keys take indices 0 and 1 ("page_post6_trust_0", "page_post6_trust_1").
                // Doubt uses 0 to 2, and bad uses 0 and 1.
                yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page("trust"), eldered: true);
                yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page("trust"), eldered: true, talkingAnim: AnimChoice.Yell);
                Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Dilemma_Trust);
            }
            else
            {
                floatingScaleUI1.classUI.PlayEyeAnimation("Doom");
                yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page("doubt"), eldered: true);
                yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page("doubt"), eldered: true, talkingAnim: AnimChoice.Yell);
                yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page("doubt"), eldered: true);
                Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.Dilemma_Doubt);
            }
        }
        else
        {
            // Don't learn that much
            floatingScaleUI1.classUI.PlayEyeAnimation("Doom");
            yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page("bad"), eldered: true);
            yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page("bad"), eldered: true);
        }

        floatingScaleUI1.GoTo(new Vector3(0, 1000));

        // Opens the next prophecy page without text, so no further keys are used.
        yield return ProphecyNextPageShow(data);

        EndCutscene(animCreatures);
    }


    /// <summary>
    /// Mid-boss step 7: the four apocalypse scales appear one by one, and a last line follows only
    /// when the player trusted in the dilemma.
    /// </summary>
    IEnumerator Narrative_MidBoss_7_Apocalypse()
    {
        // Set before any yield, so the flag is saved even if the scene is cut short.
        Game.I.playerGameDetails.saveData.sentientDomains = true;

        NarrativeStepData data = CreateStepData("mid", 7);

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        FloatingClassUI floatingScaleUI2 = Game.I.tutorialController.message.FloatingClassUI2;
        FloatingClassUI floatingScaleUI3 = Game.I.tutorialController.message.FloatingClassUI3;
        FloatingClassUI floatingScaleUI4 = Game.I.tutorialController.message.FloatingClassUI4;

        floatingScaleUI1.classUI.AssignScale(Game.I.eventController.apocalypseController.scale1);
        floatingScaleUI2.classUI.AssignScale(Game.I.eventController.apocalypseController.scale2);
        floatingScaleUI3.classUI.AssignScale(Game.I.eventController.apocalypseController.scale3);
        floatingScaleUI4.classUI.AssignScale(Game.I.eventController.apocalypseController.scale4);

        floatingScaleUI1.Show();
        floatingScaleUI2.Show();
        floatingScaleUI3.Show();
        floatingScaleUI4.Show();
        floatingScaleUI1.GoTo(new Vector3(0, 100));
        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI2.GoTo(new Vector3(50, 50));
        floatingScaleUI2.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI3.GoTo(new Vector3(-50, 50));
        floatingScaleUI3.classUI.PlayEyeAnimation("Happy");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        yield return ShowCutMessage(elderTalkingTutorialInstance, data.Page(), eldered: true, talkingAnim: AnimChoice.Yell);

        floatingScaleUI4.GoTo(new Vector3(0, -60));
        floatingScaleUI4.classUI.PlayEyeAnimation("Happy");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        // Scale 1 stays on screen for the trust line. EndCutscene hides it otherwise.
        floatingScaleUI2.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI3.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI4.GoTo(new Vector2(0f, 1000f));

        if (Game.I.playerGameDetails.saveData.DilemmaTrust)
        {
            floatingScaleUI1.GoTo(new Vector2(0f, 0f));
            floatingScaleUI1.classUI.PlayEyeAnimation("Happy");

            yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);
        }

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }

    /// <summary>
    /// Pre-boss step 7: the four apocalypse scales line up above and the first one ends in the
    /// centre.
    /// </summary>
    private IEnumerator Narrative_PreBoss_7_Apocalypse()
    {
        Game.I.playerGameDetails.saveData.sentientDomains = true;

        NarrativeStepData data = CreateStepData("pre", 7);

        List<Creature> animCreatures = InitCutscene();

        yield return MiniAnim_MoveToWaypoint(elderList);
        yield return MiniAnim_ZoomFollow(elderList);

        yield return MiniAnim_FlashColor(elderList, ColorHelper.White, FlashColorMiniAnimation.FlashSpeed.Fast, FlashColorMiniAnimation.FlashType.All);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        FloatingClassUI floatingScaleUI2 = Game.I.tutorialController.message.FloatingClassUI2;
        FloatingClassUI floatingScaleUI3 = Game.I.tutorialController.message.FloatingClassUI3;
        FloatingClassUI floatingScaleUI4 = Game.I.tutorialController.message.FloatingClassUI4;

        floatingScaleUI1.classUI.AssignScale(Game.I.eventController.apocalypseController.scale1);
        floatingScaleUI2.classUI.AssignScale(Game.I.eventController.apocalypseController.scale2);
        floatingScaleUI3.classUI.AssignScale(Game.I.eventController.apocalypseController.scale3);
        floatingScaleUI4.classUI.AssignScale(Game.I.eventController.apocalypseController.scale4);

        floatingScaleUI1.Show();
        floatingScaleUI2.Show();
        floatingScaleUI3.Show();
        floatingScaleUI4.Show();
        floatingScaleUI2.GoTo(new Vector3(0, 70));
        floatingScaleUI2.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI3.GoTo(new Vector3(-70, 70));
        floatingScaleUI3.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI4.GoTo(new Vector3(70, 70));
        floatingScaleUI4.classUI.PlayEyeAnimation("Doom");

        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector3(0, 0));
        floatingScaleUI1.classUI.PlayEyeAnimation("Doom");
        
        yield return ShowCutMessage(scaleTalkingTutorialInstance, data.Page(), eldered: true);

        floatingScaleUI1.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI2.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI3.GoTo(new Vector2(0f, 1000f));
        floatingScaleUI4.GoTo(new Vector2(0f, 1000f));

        yield return MiniAnim_ResetZoom(animCreatures, false);

        EndCutscene(animCreatures);
    }


    /// <summary>
    /// Opens every cutscene. It shows the skip button, hides the front menus, refreshes building
    /// feedback, pauses the game and fills the shared creature fields. The returned list holds the
    /// cutscene pips followed by the elder.
    /// </summary>
    private List<Creature> InitCutscene()
    {
        MonoExtensions.SetActiveFast(Game.I.tutorialController.globalSkipButtonGO, true);

        IsPlaying = true;
        Game.I.HideFrontMenus();
        Game.I.buildingsHandler.RefreshAllBuildingsFeedback();
        Game.I.SetPaused(true);
        return PrepareCreatures(out allPips, out elder, out animGameElements, out elderList);
    }

    /// <summary>
    /// Closes every cutscene. It clears each creature's pause logic, unpauses, restores menus and
    /// skip state, and hides any floating scale panel still shown, so narrative scenes can leave
    /// panels up without extra cleanup.
    /// </summary>
    private void EndCutscene(List<Creature> animCreatures)
    {
        foreach (Creature creature in animCreatures) creature.ClearPauseLogic();

        Game.I.SetPaused(false);
        Game.I.ResetAutoBlock();
        Game.I.ShowFrontMenus(false);

        IsPlaying = false;
        // Going through the setter with false clears the skip state without touching the tutorial
        // controller.
        SkipCurrentCutscene = false;

        MonoExtensions.SetActiveFast(Game.I.tutorialController.globalSkipButtonGO, false);

        FloatingClassUI floatingScaleUI1 = Game.I.tutorialController.message.FloatingClassUI1;
        if (floatingScaleUI1.IsShown())
        {
            floatingScaleUI1.GoTo(new Vector3(1000, 0));
            floatingScaleUI1.Hide();
        }

        FloatingClassUI floatingScaleUI2 = Game.I.tutorialController.message.FloatingClassUI2;
        if (floatingScaleUI2.IsShown())
        {
            floatingScaleUI2.GoTo(new Vector3(1000, 0));
            floatingScaleUI2.Hide();
        }

        FloatingClassUI floatingScaleUI3 = Game.I.tutorialController.message.FloatingClassUI3;
        if (floatingScaleUI3.IsShown())
        {
            floatingScaleUI3.GoTo(new Vector3(1000, 0));
            floatingScaleUI3.Hide();
        }

        FloatingClassUI floatingScaleUI4 = Game.I.tutorialController.message.FloatingClassUI4;
        if (floatingScaleUI4.IsShown())
        {
            floatingScaleUI4.GoTo(new Vector3(1000, 0));
            floatingScaleUI4.Hide();
        }

        // Always released, including for controller input, even where the vision cutscene had set
        // it back to true.
        FocusGroupStatics.InSpecialFocus = false;
    }

    /// <summary>
    /// Overload for callers holding only a speaker kind. It maps each kind to the matching message
    /// slot and always uses babble audio. Its defaults differ from the main overload: eldered is
    /// false and phraseIndex is 0.
    /// </summary>
    public IEnumerator ShowCutMessage(CutTarget cutTarget, string tutorialKey, bool eldered = false, int phraseIndex = 0,
                                         AnimChoice talkingAnim = AnimChoice.NONE, int talkingSeq = 0)
    {
        if (TConfig.I.UltraFastPassTurn || TConfig.I.SkipDialogues)
        {
            yield break;
        }

        TutorialInstance instance;
        switch (cutTarget)
        {
            case CutTarget.None:
                instance = gameIntroTutorialInstance;
                break;
            case CutTarget.Elder:
                instance = elderTalkingTutorialInstance;
                break;
            case CutTarget.Pip:
                instance = pipTalkingTutorialInstance;
                break;
            case CutTarget.Scale:
                instance = scaleTalkingTutorialInstance;
                break;
            default:
                // CutTarget has exactly four values, so this is reached only with an out-of-range
                // cast value.
                throw new ArgumentOutOfRangeException(nameof(cutTarget), cutTarget, null);
        }
        yield return ShowCutMessage(instance, tutorialKey, eldered, phraseIndex, talkingAnim, talkingSeq, AudioID.babble);
    }

    /// <summary>
    /// Shows one dialogue message and waits until it closes. The final key is "tutorial_" + key,
    /// with "_" + phraseIndex appended unless phraseIndex is -1.
    /// </summary>
    public IEnumerator ShowCutMessage(TutorialInstance tutorialInstance, string tutorialKey, bool eldered = true, int phraseIndex = -1,
                                         AnimChoice talkingAnim = AnimChoice.NONE, int talkingSeq = 0, AudioID audioType = AudioID.babble)
    {
        if (TConfig.I.SkipCutscenes)
        {
            yield break;
        }


        if (OConfig.Instance.SkipDialogues)
        {
            yield break;
        }

        // Once a cutscene is being skipped, every later line is dropped without being shown.
        if(SkipCurrentCutscene)
        {
            yield break;
        }
        // Elder override: if the localization has the key with the current elder's lower-cased
        // name inserted, that version is used. For an elder named "Oak", key "intro_A" and phrase
        // 2, "tutorial_oak_intro_A_2" wins over "tutorial_intro_A_2".
        if (eldered)
        {
            string elderName = Game.I.elderDefinitionHandler.GetCurrentElderDefinition().name.ToLower();

            // First we test the elder override
            if (LocalizationEngine.HasKey("tutorial_" + elderName + "_" + tutorialKey) ||
                LocalizationEngine.HasKey($"tutorial_{elderName}_{tutorialKey}_{phraseIndex}"))
            {
                tutorialKey = elderName + "_" + tutorialKey;
            }
        }

        if (tutorialInstance == this.elderTalkingTutorialInstance)
        {
            Game.I.elder.StopSpeaking();
            Game.I.elder.SetAnimation(talkingAnim);
        }
        else if (tutorialInstance == this.pipTalkingTutorialInstance)
        {
            // A failure to get or animate the cutscene pip is logged, and the message is still
            // shown.
            try
            {
                Pipo pip = Game.I.pipsHandler.GetPipForCutscene(talkingSeq);
                pip.StopSpeaking();
                pip.SetAnimation(talkingAnim);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // These are written onto the shared slot for every message, so each call must pass its own
        // animation, pip index and audio.
        tutorialInstance.TalkingAnim = talkingAnim;
        tutorialInstance.TalkingSequentialIndex = talkingSeq;
        tutorialInstance.AudioType = audioType;
        if (phraseIndex == -1)
        {
            tutorialInstance.key = "tutorial_" + tutorialKey;
        }
        else
        {
            tutorialInstance.key = $"tutorial_{tutorialKey}_{phraseIndex}";
        }

        // Waits frame by frame until the tutorial controller is no longer enabled, which is when
        // the player has closed the message.
        Game.I.tutorialController.ForceShow(tutorialInstance, false);
        while (Game.I.tutorialController.IsEnabled())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Camera move to the special scene, then the standard step pause.
    /// </summary>
    public IEnumerator MiniAnim_GoToSpecialScene(List<Creature> animCreatures)
    {
        if (SkipCurrentCutscene) yield break;

        CameraToSpecialSceneMiniAnim miniAnim = gameObject.AddComponent<CameraToSpecialSceneMiniAnim>();
        yield return miniAnim.TriggerCO(animCreatures);

        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }

    /// <summary>
    /// Camera move back to the main game, then the standard step pause.
    /// </summary>
    public IEnumerator MiniAnim_GoToMainGame(List<Creature> animCreatures)
    {
        if (SkipCurrentCutscene) yield break;

        CameraToGameMiniAnimation miniAnim = gameObject.AddComponent<CameraToGameMiniAnimation>();
        yield return miniAnim.TriggerCO(animCreatures);

        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }

    /// <summary>
    /// Walks the given creatures to waypoint slots and waits for their arrival. It does nothing
    /// while skipping.
    /// </summary>
    public IEnumerator MiniAnim_MoveToWaypoint(List<Creature> animCreatures)
    {
        if (SkipCurrentCutscene) yield break;
        MoveToWaypointMiniAnimation miniAnim = gameObject.AddComponent<MoveToWaypointMiniAnimation>();
        // Force the creatures to have a vision on the bonfire
        miniAnim.unobstructedVision = true;
        miniAnim.waitForArrival = true;
        yield return miniAnim.TriggerCO(animCreatures);
        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }

    /// <summary>
    /// Zooms the camera onto the given creatures and waits for the zoom. It does nothing while
    /// skipping.
    /// </summary>
    public IEnumerator MiniAnim_ZoomFollow(List<Creature> animCreatures)
    {
        if (SkipCurrentCutscene) yield break;
        ZoomFollowMiniAnimation miniAnim = gameObject.AddComponent<ZoomFollowMiniAnimation>();
        miniAnim.waitForZoom = true;
        yield return miniAnim.TriggerCO(animCreatures);

        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }

    /// <summary>
    /// The targets come from animGameElements, so InitCutscene must have run for the current
    /// cutscene. Passing canSkip false guarantees the camera returns even after a skip.
    /// </summary>
    public IEnumerator MiniAnim_ResetZoom(List<Creature> animCreatures, bool canSkip)
    {
        if (canSkip && SkipCurrentCutscene) yield break;
        ZoomResetMiniAnimation miniAnim = gameObject.AddComponent<ZoomResetMiniAnimation>();
        miniAnim.waitForZoom = true;

        SSGAData data = new SSGAData { selectedCreatures = animCreatures, currentTargets = animGameElements };
        yield return miniAnim.TriggerCO(data);
    }

    /// <summary>
    /// Plays one animation with an optional speech balloon. Each creature speaks with the given
    /// probability, for example 0.5 for about half the pips. There is no skip check, so it plays
    /// during a skip.
    /// </summary>
    public IEnumerator MiniAnim_Animation(List<Creature> animCreatures, AnimChoice animChoice,
                                   SpeakBalloonType balloonType = SpeakBalloonType.none, float speakProbability = 1f,
                                   bool forceSpeakNone = false)
    {
        AnimMiniAnimation miniAnim = gameObject.AddComponent<AnimMiniAnimation>();
        miniAnim.animChoice = animChoice;
        miniAnim.bubbleType = balloonType;
        miniAnim.percent = speakProbability;
        miniAnim.forceSpeakNone = forceSpeakNone;
        yield return miniAnim.TriggerCO(animCreatures);

        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }

    /// <summary>
    /// Flashes a colour over the scene, waiting only for the flash, with no extra pause and no skip
    /// check.
    /// </summary>
    public IEnumerator MiniAnim_FlashColor(List<Creature> animCreatures, Color color, FlashColorMiniAnimation.FlashSpeed flashSpeed, 
                                    FlashColorMiniAnimation.FlashType flashType)
    {
        FlashColorMiniAnimation miniAnim = gameObject.AddComponent<FlashColorMiniAnimation>();
        miniAnim.flashSpeed = flashSpeed;
        miniAnim.flashType = flashType;
        miniAnim.color = color;
        yield return miniAnim.TriggerCO(animCreatures);
    }

    /// <summary>
    /// Switches the displayed season. With resetToCurrentSeason set, it is used to return to the
    /// day's real season.
    /// </summary>
    public IEnumerator MiniAnim_ShowSeason(List<Creature> animCreatures, Season season, bool burningForest, bool resetToCurrentSeason)
    {
        ShowSeasonMiniAnimation miniAnim = gameObject.AddComponent<ShowSeasonMiniAnimation>();
        miniAnim.resetToCurrentSeason = resetToCurrentSeason;
        miniAnim.season = season;
        miniAnim.burningForest = burningForest;
        yield return miniAnim.TriggerCO(animCreatures);
    }

    /// <summary>
    /// Moves the side mists to a position and style. The apocalypse uses Forward with the
    /// Apocalypse type, and the exit uses Back with Default.
    /// </summary>
    public IEnumerator MiniAnim_SideMists(List<Creature> animCreatures, SideMistsPosition position, SideMistsController.SideMistsType sideMistsType)
    {
        SideMistsMiniAnimation miniAnim = gameObject.AddComponent<SideMistsMiniAnimation>();
        miniAnim.toPosition = position;
        miniAnim.sideMistsType = sideMistsType;
        yield return miniAnim.TriggerCO(animCreatures);
    }

    /// <summary>
    /// Recolours the sea with base and wave colours. resetSea returns it to normal.
    /// </summary>
    public IEnumerator MiniAnim_ColorSea(List<Creature> animCreatures, Color baseColor, Color waveColor, bool resetSea)
    {
        ColorSeaMiniAnimation miniAnim = gameObject.AddComponent<ColorSeaMiniAnimation>();
        miniAnim.resetSea = resetSea;
        miniAnim.baseColor = baseColor;
        miniAnim.waveColor = waveColor;
        yield return miniAnim.TriggerCO(animCreatures);
    }

    /// <summary>
    /// Plays a given effect prefab through the parameterized FX mini animation.
    /// </summary>
    public IEnumerator MiniAnim_ParFX(List<Creature> animCreatures, GameObject fxPrefab)
    {
        ParameterizedFXMiniAnimation miniAnim = gameObject.AddComponent<ParameterizedFXMiniAnimation>();
        miniAnim.specificFXPrefab = fxPrefab;
        yield return miniAnim.TriggerCO(animCreatures);
    }

    /// <summary>
    /// Shakes the scene, then the standard step pause. Callers usually start it in parallel.
    /// </summary>
    public IEnumerator MiniAnim_Tremors(List<Creature> animCreatures)
    {
        TremorsEventMiniAnimation miniAnim = gameObject.AddComponent<TremorsEventMiniAnimation>();
        yield return miniAnim.TriggerCO(animCreatures);

        yield return new WaitForSeconds(CUTSCENE_STEP_WAIT);
    }



    /// <summary>
    /// Builds the creature sets for a cutscene. Every pip in the village is unpaused, but only the
    /// subset returned by PipsForCutscene takes part. The elder is appended last to both output
    /// lists.
    /// </summary>
    private static List<Creature> PrepareCreatures(out List<Pipo> allPips, out Elder elder, out List<GameWorldElement> animGameElements, out List<Creature> elderList)
    {
        allPips = Game.I.pipsHandler.GetAllPips();
        foreach (Pipo pip in allPips) pip.UnpauseAllLogic();
        allPips = Game.I.pipsHandler.PipsForCutscene();
        elder = Game.I.elder;
        elderList = new List<Creature>() { elder };
        List<Creature> animCreatures = allPips.CastList<Pipo, Creature>();
        animCreatures.Add(elder);
        animGameElements = allPips.CastList<Pipo, GameWorldElement>();
        animGameElements.Add(elder);
        return animCreatures;
    }



    #region Game Narration Keys

    /// <summary>
    /// Narration keys already shown in this save, restored from and written back to the save data.
    /// </summary>
    HashSet<string> passedNarrationKeys = new HashSet<string>();
    /// <summary>
    /// Keys queued this turn and waiting for CheckAppendedNarrations.
    /// </summary>
    HashSet<string> currentNarrationKeys = new HashSet<string>();

    /// <summary>
    /// Must run after a save is loaded, so keys seen in earlier sessions are not shown again.
    /// </summary>
    public void InitialisePostLoad()
    {
        currentNarrationKeys.Clear();
        passedNarrationKeys.Clear();
        passedNarrationKeys.UnionWith(Game.I.saveData.encounteredNarrationKeys);
    }

    /// <summary>
    /// Queues a narration key once. It is ignored when narrations are disabled, already shown in
    /// this save, or already queued.
    /// </summary>
    public void AppendNarration(string key)
    {
        if(!GConfig.I.enableNarrations)
        {
            return;
        }

        if (passedNarrationKeys.Contains(key))
        {
            return;
        }

        if (currentNarrationKeys.Contains(key))
        {
            return;
        }

        currentNarrationKeys.Add(key);
    }

    /// <summary>
    /// Shows each queued key as a narrator line. With phraseIndex -1, key "k" reads "tutorial_k" or
    /// its elder override. Only after all have been shown are they recorded as passed, written to
    /// the save data and cleared. HashSet does not define enumeration order, so queued lines need
    /// not appear in the order they were appended.
    /// </summary>
    public IEnumerator CheckAppendedNarrations()
    {
        if (currentNarrationKeys.Count > 0)
        {
            foreach(string k in currentNarrationKeys)
            {
                yield return ShowCutMessage(CutTarget.None, k ?? "", eldered: true, phraseIndex: -1);
            }
            passedNarrationKeys.UnionWith(currentNarrationKeys);
            Game.I.saveData.encounteredNarrationKeys = passedNarrationKeys.ToArray();
            currentNarrationKeys.Clear();
        }
    }

    /// <summary>
    /// Speaker kinds for the ShowCutMessage overload: None is the narrator slot, and the others map
    /// to the elder, pip and scale slots.
    /// </summary>
    public enum CutTarget { None, Elder, Pip, Scale }

    #endregion

}
