/*
 * Runs a sequence of tutorial steps taken from this object's children. It moves through them by
 * index, shows and hides each step, and ends the sequence when it reaches a lone step or the end
 * of the list. Initialise collects and filters the steps, Clear resets the runtime state, and
 * InitTutorialStuff seeds the game with buildings, resources, pips and a shifted prediction
 * sequence. A completion flag for each section is stored in the player's profile save data and
 * padded on demand. Skipping and finishing both go through CloseTutorial, which hides the skip
 * button, the message and the arrows and releases the tutorial input layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TutorialController : MonoBehaviour, IClearable
{
    /// <summary>
    /// A building definition and a grid position; InitTutorialStuff adds DeltaPlacements to i and j
    /// before building there.
    /// </summary>
    [Serializable]
    public struct InitialBuildingPair
    {
        public BuildingDefinition bDef;
        public int i;
        public int j;
    }

    public List<InitialBuildingPair> BuildingPairs = new List<InitialBuildingPair>();
    public List<Resource> BonusResources = new List<Resource>();

    [Header("Custom Parameters")] public int randomSeed;

    public int turnsBeforePredictionsStart;
    public int turnsBetweenPredictions;

    public EventDefinition LuckyEvent;
    /// <summary>
    /// Offset added to every pair's position, e.g. a pair at (3, 4) with a delta of (10, 2) builds
    /// on terrain (13, 6).
    /// </summary>
    public Vector2Int DeltaPlacements;

    public List<EventController.InitialPrediction> InitialPredictionsSequence = new List<EventController.InitialPrediction>();

    /// <summary>
    /// Rebuilt by Clear from the instances whose autoAppears is set.
    /// </summary>
    List<TutorialInstance> startingInstances;

    [UnityEngine.Header("References")] public GameObject globalSkipButtonGO;

    public GameObject skipButtonGO;
    public TutorialInstance hintsInstance;

    /// <summary>
    /// Order follows GetComponentsInChildren, and that index order is the order in which Advance
    /// and GoToPrevious walk the steps.
    /// </summary>
    [System.NonSerialized] public TutorialInstance[] instances;

    public TutorialMessage message;
    /// <summary>
    /// Index into instances of the step now shown; -1 means none, so the first
    /// AdvanceToNextTutorial shows index 0.
    /// </summary>
    public int currentTutorialIndex;

    public int BonusPips;
    /// <summary>
    /// Added to each initial prediction's turn delta when InitTutorialStuff copies it.
    /// </summary>
    public int EventAppearingTurnsDelta;

    public bool TutorialCanSeeEvents
    {
        // False until the current day reaches turnsBeforePredictionsStart, e.g. with a value of 3
        // any day below 3 gives false, and false whenever the tutorial is disabled.
        get { return Game.I.tutorialController.IsEnabled() && Game.CurrentDay >= turnsBeforePredictionsStart; }
    }

    [HideInInspector] private bool isEnabled;
    private bool isShowing;

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public void EnableTutorial()
    {
        this.isEnabled = true;
    }

    public void Initialise()
    {
        globalSkipButtonGO.SetActive(false);
        if (!GConfig.I.enableHints)
        {
            this.hintsInstance.SetActive(false);
        }

        this.isEnabled = false;
        this.instances = GetComponentsInChildren<TutorialInstance>();
        // With the in-game contextual tutorial on, steps flagged skipCompletelyIfInGame are
        // dropped, which shifts the indices of every later step.
        if (CONTEXTUAL_TUTORIAL_IN_GAME)
        {
            //Skip all tutorials that you have to skip if you're not making the tutorial
            instances = instances.Where(x => !x.skipCompletelyIfInGame).ToArray();
        }
        
        // The single message object found here is handed to every step, so all steps share it.
        this.message = FindObjectOfType<TutorialMessage>();
        foreach (TutorialInstance t in this.instances)
        {
            t.Initialise(this, this.message);
        }

        this.currentTutorialIndex = -1;
    }

    public void InitTutorialStuff()
    {
        foreach (InitialBuildingPair bPair in BuildingPairs)
        {
            MapTerrain t = Game.I.mapController.GetTerrain(bPair.i + DeltaPlacements.x, bPair.j + DeltaPlacements.y);
            Game.I.buildingsHandler.InstantBuildBuilding(t, bPair.bDef, 1, forceBuild: true);
        }

        Game.I.resourcesHandler.AddCheatResources(BonusResources);
        for (int i = 0; i < BonusPips; ++i)
        {
            Game.I.pipsHandler.SpawnNewPip(true);
        }

        // Runs after the buildings and pips are created, so the check sees both.
        Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes();

        // Emptied first so calling this more than once does not stack duplicate predictions.
        Game.I.eventController.initialPredictionsSequence.Clear();

        foreach (var p in InitialPredictionsSequence)
        {
            // The delta is added to the new object rather than to p, so the controller's own list
            // keeps its values.
            EventController.InitialPrediction newP = new EventController.InitialPrediction(p);
            newP.predictionTurnDelta += EventAppearingTurnsDelta;
            Game.I.eventController.initialPredictionsSequence.Add(newP);
        }
    }
    
    public void Prepare()
    {
    }

    public void Clear()
    {
        isShowing = false;
        this.isEnabled = false;
        currentTutorialIndex = 0;
        hasEnteredPause = false;
        startingInstances = new List<TutorialInstance>();
        foreach (TutorialInstance t in this.instances)
        {
            if (t.autoAppears)
            {
                startingInstances.Add(t);
            }
        }
    }

    public void ManualCompleteCurrentTutorial()
    {
        // Input is ignored while paused or disabled. If the text is still typing, a press only
        // finishes the text. Only once the text is complete and the step requires a click does the
        // step complete.
        if (hasEnteredPause)
        {
            return;
        }

        if (!Game.I.tutorialController.isEnabled)
        {
            return;
        }
        
        if (message.textUI.IsCompleted() == false)
        {
            this.instances[this.currentTutorialIndex].AutoCompleteText();
            return;
        }

        //Needs a manual complete
        if (CurrentTutorialInstance.RequiresClickToAdvance == false)
        {
            return;
        }

        this.instances[this.currentTutorialIndex].Complete();
    }

    public TutorialInstance CurrentTutorialInstance
    {
        get
        {
            // Returns null when HasElements reports no instances; otherwise it indexes directly
            // with currentTutorialIndex.
            if (instances.HasElements() == false)
            {
                return null;
            }

            return this.instances[this.currentTutorialIndex];
        }
    }

    public void GoToPreviousTutorial()
    {
        // Hides the current step if one is shown, then steps back one index and shows that step.
        if (this.currentTutorialIndex >= 0)
        {
            this.instances[this.currentTutorialIndex].Hide();
        }

        this.currentTutorialIndex -= 1;
        this.instances[this.currentTutorialIndex].Show();
    }

    public void AdvanceToNextTutorial()
    {
        // A lone step closes the whole tutorial instead of moving on. Otherwise the next index is
        // shown, unless it is past the end or is itself lone, in which case the tutorial finishes;
        // e.g. with 5 steps at index 4 the index becomes 5 and FinishTutorial runs.
        if (this.currentTutorialIndex >= 0 && this.instances[this.currentTutorialIndex].loneTutorial)
        {
            CloseTutorial();
            return;
        }

        if (this.currentTutorialIndex >= 0)
        {
            this.instances[this.currentTutorialIndex].Hide();
        }

        this.currentTutorialIndex += 1;
        if (this.currentTutorialIndex < this.instances.Length &&
            !this.instances[this.currentTutorialIndex].loneTutorial)
        {
            this.instances[this.currentTutorialIndex].Show();
        }
        else
        {
            FinishTutorial(false, false);
        }
    }

    public void CloseTutorial()
    {
        // Leaves currentTutorialIndex unchanged; the message, the arrows and the tutorial input
        // layer are switched off for every step.
        EndShowing();
        this.isEnabled = false;
        this.message.SetActive(false);
        
        foreach (TutorialInstance t in this.instances)
        {
            if (t.Arrow != null)
            {
                t.RemoveArrow();
            }
        }
        
        InputEnabler.Instance.ForceCloseLayer(InputEnabler.InputLayer.TUTORIAL);
    }

    void FinishTutorial(bool skipping, bool endSection)
    {
        CloseTutorial();
        this.message.Clear();

        //In this scenario only, we assume the top instance has been shown already
        if (this.currentTutorialIndex >= 0 && this.currentTutorialIndex < this.instances.Length)
        {
            this.instances[this.currentTutorialIndex].Clear();
        }

        Game.I.instructionsHandler.SetForceAutoShowOff();

        // When skipping, the UI of each step from the current one onward is unlocked up to the
        // first step marked pause; e.g. at index 2 with a pause on step 4, only steps 2 and 3
        // unlock.
        if (skipping)
        {
            for (int i = Math.Max(0, this.currentTutorialIndex); i < this.instances.Count(); ++i)
            {
                if (this.instances[i].pause)
                {
                    break;
                }

                this.instances[i].UnlockSpecificUI();
            }
        }

        Game.I.cameraZoomer.ResetZoom(false);
        OConfig.Instance.showTutorial = false;

        // When the contextual tutorial is off, finishing the tutorial ends the game.
        if (!CONTEXTUAL_TUTORIAL_IN_GAME)
        { 
            Game.I.GratitiousEndGame();
        }
    }

    public bool IsSectionCompleted(TutorialSection index)
    {
        return IsSectionCompleted((int) index);
    }
    
    public bool IsSectionCompleted(int index)
    {
        // Gives false when the game or profile is not ready. It gives true, treating the section
        // as done, for profiles older than the current version or when Matus is not the current
        // elder. Otherwise it pads the list with false up to the index; e.g. index 5 with 3 stored
        // entries appends three entries, making 6.
        if (!Game.Ready || Game.I.PlayerProfileData == null)
        {
            return false; 
        }

        if (Game.I.PlayerProfileData.saveData.profileVersion < PlayerProfileSaveData.CURRENT_PROFILE_VERSION)
        {
            return true;
        }

        if (!Game.I.elderDefinitionHandler.IsCurrent(ElderID.Matus))
        {
            return true;
        }

        while (index >= Game.I.PlayerProfileData.saveData.tutorialsCompleted.Count)
        {
            //Ensure save file is filled with sections in case of mismatch
            Game.I.PlayerProfileData.saveData.tutorialsCompleted.Add(false);
        }
        
        return Game.I.PlayerProfileData.saveData.tutorialsCompleted[index];
    }

    public void SetSectionCompleted(TutorialSection index)
    {
        SetSectionCompleted((int) index);
    }
    
    public void SetSectionCompleted(int index)
    {
        // Unlike IsSectionCompleted, this has no readiness checks, so profile data must already
        // exist.
        while (index >= Game.I.PlayerProfileData.saveData.tutorialsCompleted.Count)
        {
            //Ensure save file is filled with sections in case of mismatch
            Game.I.PlayerProfileData.saveData.tutorialsCompleted.Add(false);
        }

        Game.I.PlayerProfileData.saveData.tutorialsCompleted[index] = true;
    }

    public void ForceShow(TutorialInstance ti, bool withCross = false)
    {
        // Does nothing if ti is not among the filtered instances.
        for (int i = 0; i < this.instances.Length; ++i)
        {
            if (ti == this.instances[i])
            {
                currentTutorialIndex = i;
                ti.Show();
                StartShowing();
                return;
            }
        }
    }

    public void StartShowing()
    {
        globalSkipButtonGO.SetActive(true);
        isShowing = true;
    }

    public void EndShowing()
    {
        globalSkipButtonGO.SetActive(false);
        isShowing = false;
        Game.I.cursorGui.SetActive(true);
    }

    public bool IsCurrentlyShowing()
    {
        return isShowing;
    }

    public static bool CONTEXTUAL_TUTORIAL_IN_GAME => GConfig.I.enableTutorialInGame;

    private void SkipCutscene()
    {
        if (Game.I.GameCutscenesHandler.IsPlaying)
        {
            Game.I.GameCutscenesHandler.SkipCurrentCutscene = true;
        }
    }

    public void ActionSkipTutorial()
    {
        // True while a cutscene plays or while the tutorial is enabled and showing.
        bool cutscenePlaying = Game.I.GameCutscenesHandler.IsPlaying ||
                               (Game.I.tutorialController.IsEnabled() && Game.I.tutorialController.IsCurrentlyShowing());

        if (!isEnabled)
        {
            return;
        }

        if (!cutscenePlaying)
        {
            return;
        }

        // A showing tutorial asks to skip the whole tutorial; otherwise the question offers to
        // skip only the cutscene.
        if (Game.I.tutorialController.IsEnabled() && Game.I.tutorialController.IsCurrentlyShowing())
        {
            Game.I.confirmationMessage.PoseQuestion(Cat.Localization.LocalizationEngine.GetText("tutorial_complete_skip_confirmation"), () => StartCoroutine(TutorialSkip(true)));
        }
        else
        {
            Game.I.confirmationMessage.PoseQuestion(Cat.Localization.LocalizationEngine.GetText("tutorial_skip_confirmation"), SkipCutscene);
        }
    }

    private System.Collections.IEnumerator TutorialSkip(bool total)
    {
        SetTutorialSkipped(total);

        if (total)
        {
            Game.I.unlockMessage.ClearQueue();
            Game.I.UnlockFrontMenus();
            yield return null;
        }
    }

    public void SetTutorialSkipped(bool total)
    {
        // The cutscene and the tutorial are skipped in every case. Only a total skip also marks
        // every section complete, passes the first game and unlocks "Memories".
        SkipCutscene();
        SkipTutorial(true);
        if (total)
        {
            foreach (TutorialSection section in (TutorialSection[]) Enum.GetValues(typeof(TutorialSection)))
            {
                SetSectionCompleted(section);
            }

            Game.I.PlayerProfileData.SetFirstGamePassed();
            MechanicsHandler.I.Unlock("Memories");
        }
    }

    void SkipHints()
    {
        Game.I.instructionsHandler.TutorialFlowCloseAll();
        OConfig.Instance.showHints = false;
    }

    public void SkipTutorial(bool endSection)
    {
        // Hides the current step first, because FinishTutorial only clears it.
        if (this.currentTutorialIndex >= 0)
        {
            this.instances[this.currentTutorialIndex].Hide();
        }
        OConfig.Instance.showTutorial = false;
        FinishTutorial(true, endSection);
    }

    public bool CanShowGameUI()
    {
        if (!OConfig.Instance.showTutorial)
        {
            return true;
        }

        // While showing, the game UI is allowed only if the current step sets unlockAllUI.
        return !IsCurrentlyShowing() || instances[currentTutorialIndex].unlockAllUI;
    }

    public bool IsPaused => hasEnteredPause;

    private bool hasEnteredPause;
    private bool reactivateMsg;

    public void PauseTutorial()
    {
        // Repeated calls are ignored. The message's visibility is remembered so that
        // ResumeTutorial restores it as it was instead of always showing it.
        if (hasEnteredPause)
        {
            return;
        }

        hasEnteredPause = true;

        reactivateMsg = message.isActiveAndEnabled;
        Debug.LogError("Pausing tutorial (inactive) with reactivate: " + reactivateMsg);
        message.SetActive(false);

        if (CurrentTutorialInstance != null && CurrentTutorialInstance.Arrow != null)
        {
            MonoExtensions.SetActive(CurrentTutorialInstance.Arrow, false);
        }
    }

    public void ResumeTutorial()
    {
        if (!hasEnteredPause)
        {
            return;
        }

        Debug.LogError("Resuming tutorial (inactive) with reactivate: " + reactivateMsg);
        hasEnteredPause = false;

        message.SetActive(reactivateMsg);

        if (CurrentTutorialInstance != null && CurrentTutorialInstance.Arrow != null)
        {
            MonoExtensions.SetActive(CurrentTutorialInstance.Arrow, true);
        }
    }

    public TutorialInstance GetInstance(string _name)
    {
        // Searches the children again, so it can also return steps filtered out by Initialise; it
        // gives null when no name matches.
        return gameObject.GetComponentsInChildren<TutorialInstance>().FirstOrDefault((TutorialInstance x) => x.name == _name);
    }

    /// <summary>
    /// Each value's integer is its index in tutorialsCompleted, so reordering the values changes
    /// which saved flag each section reads.
    /// </summary>
    public enum TutorialSection
    {
        Start1,
        Start2,
        Build,
        Research,
        Growth,
        Prophecy,
        RiskArrival,
        Protection,
        FirstEventPredicted
    }

}
