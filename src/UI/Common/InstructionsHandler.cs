/*
 * Manages the game's hint messages. It instantiates them, sorts and renumbers them, and keeps
 * per-UUID shown, warned and unlocked records. Once checking has started, Update scans each frame
 * for messages that should be shown. A new message either bumps a warning counter or is queued for
 * a tutorial panel, which pauses the game and steps through the queue with Next and Prev. A
 * separate manual browser lists the whole sequence in a recycling list view and navigates it.
 * Unlocking, daily hints and ShowCurrentHintsCO depend on InitialiseInstructionsCO having set
 * initialised, and that runs from PostAwakeCO or BackgroundTasksLoadingCO depending on
 * LAZY_INSTRUCTIONS_LOAD.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cat;
using Cat.Localization;
using UnityEngine.Events;


public class InstructionsHandler : MonoSingleton<InstructionsHandler>, IClearable, IScrollElementUpDown
{
    /// <summary>
    /// Static switches read by the loading coroutines: when lazy, BackgroundTasksLoadingCO
    /// initialises instead of PostAwakeCO; SKIP makes both of them, and ShowCurrentHintsCO, exit at
    /// once.
    /// </summary>
    public static bool LAZY_INSTRUCTIONS_LOAD = true;
    public static bool SKIP_INSTRUCTIONS_LOAD = false;
    /// <summary>
    /// In testing mode Awake and Start initialise and open the manual browser themselves, the
    /// prefab load is skipped in favour of existing children, and CanShowInNavigation lets every
    /// entry through.
    /// </summary>
    public bool TESTING = false;
    /// <summary>
    /// Makes already-warned messages still count as new in DoWeHaveNewInstructions and queues
    /// should-show messages directly for the flow instead of only warning about them.
    /// </summary>
    public bool ALWAYS_AUTO_SHOW_INSTRUCTIONS = false;
    public bool VERBOSE = false;
    /// <summary>
    /// When set, and no cheat config overrides it, manual navigation skips entries that were never
    /// warned.
    /// </summary>
    public bool SHOW_IN_AGEPEDIA_ONLY_SEEN_INSTRUCTIONS = false;
    public int NInstructions => instructionsSequence.Count;
    public List<InstructionMessage> InstructionsSequence => instructionsSequence;

    /// <summary>
    /// Sorted by number with disabled entries dropped during initialisation; manual navigation
    /// indexes straight into this list.
    /// </summary>
    [SerializeField] private List<InstructionMessage> instructionsSequence = new List<InstructionMessage>();
    public MessagePanel tutorialFramePanel;
    public MessagePanel manualFramePanel;
    
    public Scrollbar scrollbar;
    public Sprite mainBg;
    public Sprite textBg;
    public Sprite boxBg;
    private InstructionsWarning warning;
    public RecyclingListView ListView;

    public TextUI tutorialNumberTextUI;
    public TextUI tutorialTitleTextUI;
    public ActionButton NextButton;
    public ActionButton PrevButton;

    /// <summary>
    /// _startedChecking gates the per-frame check, _currentlyShowing blocks new checks while a
    /// panel is open, and _alreadyShownAllInstructions stops checking until Clear resets it.
    /// </summary>
    public bool _alreadyShownAllInstructions = false;
    public bool _currentlyShowing = false;
    public bool _startedChecking = false;

    /// <summary>
    /// Recounted on every PrepareNewInstructions; when it reaches the sequence size,
    /// ActualShowCurrentInstructions marks everything as shown.
    /// </summary>
    public int _nAlreadyShown = 0;
    /// <summary>
    /// Position in currentInstructionsToShow for the tutorial flow; ActualShowCurrentInstructions
    /// sets it to -1 so the forced advance lands on 0.
    /// </summary>
    private int currentInstructionIndex = 0;
    /// <summary>
    /// currentInstructionsToShow is the queue the flow steps through; warnedInstructions holds
    /// messages announced by the warning counter but not yet opened, and shrinks as the flow
    /// displays them.
    /// </summary>
    private List<InstructionMessage> currentInstructionsToShow = new List<InstructionMessage>();
    private List<InstructionMessage> warnedInstructions = new List<InstructionMessage>();

    /// <summary>
    /// Index of the manual browser's current entry; lastNavigableInstruction is the entry currently
    /// displayed there, kept so it can be hidden on the next move.
    /// </summary>
    private int currentNavigableInstructionIndex = 0;
    private InstructionMessage lastNavigableInstruction;
    public TextUI manualNumberTextUI;
    public TextUI manualTitleTextUI;
    /// <summary>
    /// When on, ActualShowCurrentInstructions pulls every warned message into the flow, so warnings
    /// open at once; StartCheckingForInstructions turns it on in dedicated tutorial mode.
    /// </summary>
    bool forcedAutoShow = false;

    /// <summary>
    /// Keyed by message UUID; ResetInstructionsData fills it with one all-false record per sequence
    /// entry.
    /// </summary>
    private Dictionary<int, InstructionData> instructionsData = new Dictionary<int, InstructionData>();
    /// <summary>
    /// Copy of the sequence that backs the list view's rows; row indices refer to this list.
    /// </summary>
    List<InstructionMessage> shownInstrs;
    bool initialised = false;
    public InputFocusGroupNonGeneric FocusGroup;
    /// <summary>
    /// hintsToUUID maps GetInstructionName() to UUID and numbersToHint maps UUID to message; a
    /// duplicate key overwrites the earlier entry.
    /// </summary>
    Dictionary<string, int> hintsToUUID;
    Dictionary<int, InstructionMessage> numbersToHint;

    private void Awake()
    {
        // With TESTING the coroutine below contains no yield, so it completes inside this
        // StartCoroutine call and the tables are ready before Start opens the browser.
        if (TESTING) StartCoroutine(InitialiseInstructionsCO());
    }

    private void Start()
    {
        if (TESTING)
        {
            manualFramePanel.Initialise();
            manualFramePanel.gameObject.SetActive(true);
            manualFramePanel.OpenMenu(true);
            ShowAllInstructionsNavigable();
        }
    }

    /// <summary>
    /// Outside testing, loads the message prefabs through DataLoader into a Pointer and clones each
    /// under this object. It then rebuilds the sequence and every lookup from the children, so
    /// anything already parented here is included too.
    /// </summary>
    public IEnumerator InitialiseInstructionsCO()
    {
        if (!TESTING)
        {
            Cat.Debug.LogError("Initialising Instruction Handler and loading all prefabs...");
            // 2) instantiate them as children
            var instructionsPtr = new Pointer<List<InstructionMessage>>();
            yield return DataLoader.LoadAllInstructionsCO(instructionsPtr, false, false);
            List<InstructionMessage> loadedInstructions = instructionsPtr.reference;

            foreach (var template in loadedInstructions)
            {
                var instructionClone = Instantiate(template, transform);
                instructionClone.name = template.name;

                // Yields a frame whenever the map controller reports the frame's time used up,
                // which spreads cloning over several frames.
                if (Game.I.mapController.CheckFrameElapsed()) yield return null;
            }
        }
        


        // 3) collect and sort once
        instructionsSequence = gameObject.GetComponentsInChildren<InstructionMessage>().ToList();

        // Hiding runs before disabled entries are removed, so disabled children are hidden as
        // well.
        HideAllInstructions();
        instructionsSequence.SortBy(x => x.number);
        instructionsSequence.RemoveAll(x => x.disabled);

        if (!GConfig.I.demoEnabled)
        {
            // The entry with UUID 135 is kept only when the demo config is enabled.
            instructionsSequence.RemoveWhere(x => x.UUID == 135);
        }

        // Numbers are 1-based positions after filtering, so in a list of 40 the third entry gets
        // SetNumber(3, 40), whatever gaps disabled or removed entries left.
        int counter = 0;
        int max = instructionsSequence.Count;
        foreach (var instruction in instructionsSequence)
        {
            counter++;
            instruction.Initialise();

            // write the correct numbers
            instruction.SetNumber(counter, max);
        }

        // Tables are rebuilt from scratch, and ResetInstructionsData then gives every UUID a fresh
        // all-false record, so saved profile data has to be loaded after this coroutine finishes.
        instructionsData = new Dictionary<int, InstructionData>();
        hintsToUUID = new Dictionary<string, int>();
        numbersToHint = new Dictionary<int, InstructionMessage>();
        foreach (var entry in instructionsSequence)
        {
            hintsToUUID[entry.GetInstructionName()] = entry.UUID;
            numbersToHint[entry.UUID] = entry;
        }

        ResetInstructionsData();

        // The recycling list calls this whenever it binds a row. It maps the row's entry back to
        // its sequence index and re-applies the highlight to the current row, so the highlight
        // follows the data rather than the reused item.
        ListView.ItemCallback = (RecyclingListViewItem item, int index) =>
        {
            var iter = item.GetComponent<HintsListInstance>();
            int iSequence = instructionsSequence.IndexOf(shownInstrs[index]);
            iter.Initialise(this, iSequence);
            iter.SetInstruction(shownInstrs[index]);
            iter.KeepPressed(index == currentNavigableInstructionIndex);
        };

        _alreadyShownAllInstructions = false;
        _currentlyShowing = false;
        _startedChecking = false;

        // Looked up in the scene each time this runs; HideWarning, ShowWarning and the SHOW_HINTS
        // check below all use it.
        warning = FindObjectOfType<InstructionsWarning>();

        currentInstructionsToShow = new List<InstructionMessage>();
        warnedInstructions = new List<InstructionMessage>();

        // With hints disabled the warning object is deactivated.
        if (!Config.SHOW_HINTS) warning.gameObject.SetActive(false);

        // The buttons use the parameterless advance, which cannot start a flow from index -1.
        NextButton.action = TutorialFlowAdvanceToNext;
        PrevButton.action = TutorialFlowPrevious;

        // Set last, so the methods that check initialised wait until every table above exists.
        initialised = true;
    }

    /// <summary>
    /// Resets instructions for a new game!
    /// </summary>
    public void Clear()
    {
        // Only the handler's flow state is reset; per-message flags and instructionsData are left
        // as they are.
        if(!initialised) return;
        
        _alreadyShownAllInstructions = false;
        _currentlyShowing = false;
        _startedChecking = false;
        
        _nAlreadyShown = 0;
        currentInstructionIndex = 0;
        currentInstructionsToShow.Clear();
        warnedInstructions.Clear();
    }

    private void OnDestroy()
    {
        scrollbar.onValueChanged.RemoveListener(HandleManualScrollbar);
    }

    private void HideAllInstructions()
    {
        foreach (var instruction in instructionsSequence)
        {
            instruction.Hide();
        }
    }

    void Update()
    {
        CheckPrepareNewInstructions();
    }

    public void CheckPrepareNewInstructions(bool newAutoFlow=false)
    {        
        // Guards run cheapest-first. Checking must have started and not finished, no dedicated
        // tutorial may be on screen, and something new must be pending.
        if (!_startedChecking) return;
        if (_alreadyShownAllInstructions) return;
        if (IsWaitingForTutorial()) return;
        if (!DoWeHaveNewInstructions(newAutoFlow)) return;
        
        if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS]: we have new!");
        
        // Preparing may only raise warnings, so the flow opens here only if something was actually
        // queued.
        PrepareNewInstructions();
        ActualShowCurrentInstructions();
    }
    
    public void StartCheckingForInstructions()
    {
        if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] start checking");
            
        // Only the first call switches on forced auto-show in dedicated tutorial mode and hides
        // the warning; later calls just keep checking enabled.
        if (!_startedChecking)
        {
            if(Config.IN_TUTORIAL_DEDICATED)
                SetForceAutoShowOn();
            HideWarning();
        }

        _startedChecking = true;
    }
    
    /// <summary>
    /// Counts messages that should be shown and, unless ALWAYS_AUTO_SHOW_INSTRUCTIONS, have not
    /// been warned yet. newAutoFlow skips the busy, game-phase and input checks. Finding any also
    /// starts checking, so a call from WeNeedToWaitForInstructions can switch on the per-frame
    /// loop.
    /// </summary>
    bool DoWeHaveNewInstructions(bool newAutoFlow=false)
    {
        if (!Config.SHOW_HINTS || _alreadyShownAllInstructions)
        {
            if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] ALL SHOWN!");
            return false;
        }
        
        if (!newAutoFlow)
        {
            if (_currentlyShowing) return false;
            if (!IsGamePhaseGoodForShowingInstructions()) return false;
            if (!InputEnabler.Instance.CanInteractInGame) return false;
        }

        var newCount = 0;
        foreach (var instr in instructionsSequence)
        {
            if(instr.ShouldBeShown())
            {
                if(ALWAYS_AUTO_SHOW_INSTRUCTIONS || !instr.WasAlreadyWarned())
                    newCount++;
            }
        }
        
        if (newCount > 0) StartCheckingForInstructions();
        return newCount > 0;
    }
    
    bool IsGamePhaseGoodForShowingInstructions()
    {
        return Game.I.gamePhase == Game.GamePhase.PLAY_TIME ||
               Game.I.gamePhase == Game.GamePhase.GATHERING_RESOURCES ||
               Game.I.gamePhase == Game.GamePhase.AUTOMATIC_SPENDING_RESOURCES ||
               Game.I.gamePhase == Game.GamePhase.STARTING_DAY ||
               Game.I.gamePhase == Game.GamePhase.END;
    }

    bool IsWaitingForTutorial()
    {
        return Config.IN_TUTORIAL_DEDICATED && Game.I.tutorialController.IsCurrentlyShowing();
    }

    /// <summary>
    /// Returns false while the dedicated tutorial is showing, so callers do not wait on hints
    /// during it; otherwise waits while a panel is open or new messages are pending.
    /// </summary>
    public bool WeNeedToWaitForInstructions()
    {
        if (IsWaitingForTutorial()) return false;
        if (_currentlyShowing) return true;
        return DoWeHaveNewInstructions();
    }

    void PrepareNewInstructions()
    {
        if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] We prepare the new instructions.");
        
        // The queue is rebuilt and _nAlreadyShown recounted on every pass over the whole sequence.
        currentInstructionsToShow.Clear();

        _nAlreadyShown = 0;
        foreach (InstructionMessage instructionMessage in instructionsSequence)
        {
            if (instructionMessage.ShouldBeShown())
            {
                // Should-show messages are only warned about unless ALWAYS_AUTO_SHOW_INSTRUCTIONS
                // is set; PrepareToShow still queues those with forceAppearanceWithoutInteraction
                // directly.
                PrepareToShow(instructionMessage, !ALWAYS_AUTO_SHOW_INSTRUCTIONS);    
            }

            if (instructionMessage.WasAlreadyShown()) _nAlreadyShown++;
        }
    }

    void PrepareToShow(InstructionMessage im, bool warnOnly = false)
    {
        if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] ADD warn to show " + im.name + " (tot " + (warnedInstructions.Count + 1) + ")");
        
        // Messages flagged forceAppearanceWithoutInteraction skip the warning and go straight into
        // the queue even when warnOnly is true.
        if (warnOnly && !im.forceAppearanceWithoutInteraction)
        {
            AddToWarnedInstructions(im);
        }
        else
        {
            FlagInstructionForShowing(im);
        }
    }

    void AddToWarnedInstructions(InstructionMessage im)
    {
        // Both checks prevent double counting, first against the message's own warned state, then
        // against the pending list; the warning then shows the new total.
        if (im.WasAlreadyWarned()) return;
        if(warnedInstructions.Contains(im)) return;
        
        im.SetWarned();
        warnedInstructions.Add(im);
        ShowWarning(warnedInstructions.Count);
    }
    
    public void ActualShowCurrentInstructions()
    {
        // With forced auto-show, pending warnings join the queue so they open now rather than
        // waiting for the player.
        if (forcedAutoShow)
        {
            FlagWarnedInstructionsForShowing();
        }
            
        if (currentInstructionsToShow.Count > 0)
        {
            // for safety close all before showing the flow
            var instructions = tutorialFramePanel.transform.Find("InstructionsPivot").GetComponentsInChildren<InstructionMessage>(true);
            foreach (var item in instructions)
            {
                item.Hide();
            }
            
            _currentlyShowing = true;
            
            if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] Opening with tutorial flow");
            // Starting from -1 with the forced flag moves the flow onto the first queued message
            // and opens the panel.
            currentInstructionIndex = -1;
            TutorialFlowAdvanceToNext(true);
            if (_nAlreadyShown == instructionsSequence.Count) _alreadyShownAllInstructions = true;
        }
    }

    public void ActualShowWarnedInstructions()
    {
        if(VERBOSE) UnityEngine.Debug.Log("Instruction: Showing warned instructions");
        
        FlagWarnedInstructionsForShowing();
        ActualShowCurrentInstructions();
    }
    
    private void FlagWarnedInstructionsForShowing()
    {
        for (int i = 0; i < warnedInstructions.Count; i++)
        {
            var warnedOne = warnedInstructions[i];
            FlagInstructionForShowing(warnedOne);
        }
    }

    /// <summary>
    /// Show instruction by name
    /// Careful! Will also flag all the warned to show together
    /// </summary>
    /// <param name="targetInstructionName"></param>
    public void Show(string targetInstructionName)
    {
        // Matches the GameObject name rather than GetInstructionName(), takes only the first
        // match, queues it directly because warnOnly defaults to false, and does nothing when no
        // name matches.
        foreach (InstructionMessage instructionMessage in instructionsSequence)
        {
            if (instructionMessage.name == targetInstructionName)
            {
                PrepareToShow(instructionMessage);
                return;
            }
        }
    }

    void FlagInstructionForShowing(InstructionMessage im)
    {
        // Queuing twice is ignored; the message is marked shown when queued, not when it is
        // actually displayed.
        if(currentInstructionsToShow.Contains(im)) return;
        
        if(VERBOSE) UnityEngine.Debug.Log("Instruction: setting instruction for showing " + im.name);
        currentInstructionsToShow.Add(im);
        im.SetShown();
    }

    public void TutorialFlowAdvanceToNext()
    {
        TutorialFlowAdvanceToNext(false);
    }
    
    public void TutorialFlowAdvanceToNext(bool forcePassNegative)
    {
        TutorialFlowChangeTo(1, forcePassNegative);
    }

    public void TutorialFlowPrevious()
    {
        TutorialFlowChangeTo(-1);
    }

    /// <summary>
    /// From -1 only a forced step may move, and from 0 there is no going back. With 3 queued and
    /// the index at 2, delta +1 closes the panel through TutorialFlowCloseCurrent, moves to 3, then
    /// finishes the flow.
    /// </summary>
    private void TutorialFlowChangeTo(int delta, bool forcePassNegative = false)
    {
        if (currentInstructionIndex == -1 && !forcePassNegative) return;
        if (currentInstructionIndex == 0 && delta < 0) return;

        if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] Advance instruction by delta " + delta + " (current is at the moment " + currentInstructionIndex + ")");
          
        HideWarning();

        TutorialFlowCloseCurrent(delta);
        
        currentInstructionIndex += delta;
        
        if (currentInstructionIndex >= 0 && currentInstructionIndex < currentInstructionsToShow.Count)
        {
            var instrToShow = currentInstructionsToShow[currentInstructionIndex];
            
            _currentlyShowing = true;
            if(VERBOSE) UnityEngine.Debug.Log("[INSTRUCTIONS] Opening with the flow the new one: " + instrToShow.name);
            // The game stays paused for the whole flow; TutorialFlowFinished unpauses it.
            Game.I.SetPaused(true);

            instrToShow.ShowInstruction(0f, true);
            PrevButton.SetActive(currentInstructionIndex > 0);
            
            StaticInput.ForceInGameStartFocusOn(FocusGroup);
            
            tutorialNumberTextUI.Text = $"{(currentInstructionIndex + 1)}/{currentInstructionsToShow.Count}";
            tutorialTitleTextUI.Text = instrToShow.GetPrettyName();
            var t = instrToShow.transform;
            // The message object is moved under the tutorial panel's pivot and stretched to fill
            // it; the manual browser moves the same objects under its own pivot.
            t.SetParent(tutorialFramePanel.transform.Find("InstructionsPivot"));
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
            UIUtils.SetStretch(instrToShow.transform.GetComponent<RectTransform>());
            // The panel opens only when the flow first lands on 0 moving forward; stepping back to
            // 0 leaves it open.
            if (delta > 0 && currentInstructionIndex == 0)
            {
                tutorialFramePanel.OpenMenu();    
            }
            
            // Once displayed, a message stops counting as a pending warning.
            if (warnedInstructions.Contains(instrToShow)) warnedInstructions.Remove(instrToShow);
        }
        else if (currentInstructionIndex >= currentInstructionsToShow.Count)
        {
            // Past the end the panel is closed and the flow finished; going below 0 is prevented
            // by the guard above.
            tutorialFramePanel.CloseMessage();
            TutorialFlowFinished();
        }
    }
    
    public void TutorialNext()
    {
        // Passes the step to the current message itself; expects a flow to be on a valid index.
        currentInstructionsToShow[currentInstructionIndex].AdvanceInstruction();
    }
    
    /// <summary>
    /// Returns false when no message is current. Leaving the last message forward closes the whole
    /// panel instead of just hiding the message.
    /// </summary>
    public bool TutorialFlowCloseCurrent(int delta)
    {
        if (currentInstructionIndex < 0 || currentInstructionIndex >= currentInstructionsToShow.Count) return false;
        if (delta > 0 && currentInstructionIndex == currentInstructionsToShow.Count - 1)
        {
            tutorialFramePanel.CloseMessage();   
        }
        else
        {
            currentInstructionsToShow[currentInstructionIndex].Hide();
        }
        _currentlyShowing = false;
        return true;
    }

    public void TutorialFlowCloseAll()
    {
        tutorialFramePanel.CloseMessage();
        _currentlyShowing = false;
    }

    /// <summary>
    /// Unpauses the game and releases input focus unless the choice message currently holds it. It
    /// then empties the queue and re-shows the warning with the number of warned messages not yet
    /// displayed.
    /// </summary>
    void TutorialFlowFinished()
    {
        Game.I.SetPaused(false);
        
        // If we are not showing choice message, allow focusgroup stop
        if (Game.I.choiceMessage.FocusGroupRef.isSet && Game.I.choiceMessage.FocusGroupRef.reference == FocusGroupStatics.CurrentlyFocused)
            UnityEngine.Debug.LogError("TutorialFlowFinished cannot force stop focus as it is on CHOICE message or it breaks!");
        else
            StaticInput.ForceInGameStopFocusOn(FocusGroup);
        currentInstructionsToShow.Clear();
        ShowWarning(warnedInstructions.Count);
    }

    void HideWarning()
    {
        // Both warning methods do nothing while the static hints-warning switch is off.
        if(!VariousWarningsHandler.SHOW_HINTS_WARNING) return;
        warning.SetNumber(0);
        warning.SetPhaseHidden(true, true, false, false);
    }
    
    void ShowWarning(int number)
    {
        if(!VariousWarningsHandler.SHOW_HINTS_WARNING) return;
        // A count of 0 leaves the warning as it is rather than hiding it.
        if(number == 0) return;
        warning.SetNumber(number);
        warning.SetPhaseShown(false, false);   
    }

    /// <summary>
    /// Per-UUID record; all flags start false.
    /// </summary>
    [Serializable]
    public class InstructionData
    {
        public bool shown;
        public bool warned;
        public bool unlocked;
    }

    /// <summary>
    /// These accessors use the dictionary indexer, so an unknown id throws KeyNotFoundException.
    /// </summary>
    public bool GetInstructionShown(int id)
    {
        return instructionsData[id].shown;
    }

    public void SetInstructionShown(int id, bool choice)
    {
        instructionsData[id].shown = choice;
    }

    public bool GetInstructionWarned(int id)
    {
        return instructionsData[id].warned;
    }

    public void SetInstructionWarned(int id, bool choice)
    {
        instructionsData[id].warned = choice;
    }

    void HandleManualScrollbar(float v)
    {
        // Maps the scrollbar value onto a sequence position relative to the current one; for
        // example, v = 0.5 with 20 entries while at index 4 gives 10 - 4 = 6, so navigation
        // advances six steps.
        var moveTo = Mathf.RoundToInt(v * instructionsSequence.Count) - currentNavigableInstructionIndex;

        if (moveTo > 0)
        {
            AdvanceManualNavigation(moveTo);
        }
        else if(moveTo < 0)
        {
            BackManualNavigation(-moveTo);
        }
    }

    #region MANUAL NAVIGATION

    /// <summary>
    /// Rebinds the list to a copy of the sequence, opens the front-cover input layer once the game
    /// is ready, and opens the manual panel. It starts on the first entry, or on the entry whose
    /// UUID equals forcedHintUUID when positive. Expects a non-empty sequence.
    /// </summary>
    public void ShowAllInstructionsNavigable(int forcedHintUUID = 0)
    {
        int instrShows = 0;
        shownInstrs = new List<InstructionMessage>(instructionsSequence);
        if (instrShows != 0)
            shownInstrs.RemoveWhere(x=>!x.WasAlreadyShown());
        
        ListView.RowCount = shownInstrs.Count;
        ListView.Refresh();
        
        gameObject.SetActive(true);
        if (Game.Ready) InputEnabler.Instance.OpenLayer(InputEnabler.InputLayer.FRONT_COVER);

        manualFramePanel.OpenMenu();
        currentNavigableInstructionIndex = 0;
        lastNavigableInstruction = instructionsSequence[currentNavigableInstructionIndex];
        
        if (forcedHintUUID > 0)
        {
            InstructionMessage targetHint = null;
            foreach (var instructionMessage in instructionsSequence)
            {
                if (instructionMessage.UUID == forcedHintUUID)
                {
                    targetHint = instructionMessage;
                    break;
                }
            }
            lastNavigableInstruction = targetHint;
            currentNavigableInstructionIndex = IndexOfElement(lastNavigableInstruction);
        }

        // The chosen entry is displayed and focus moved 0.1 s later by FirstShow, with immediate
        // scrolling.
        this.InvokeM(FirstShow, .1f);
    }

    private void FirstShow()
    {
        InternalManualShowInstruction(lastNavigableInstruction, true);
        
        StaticInput.ForceInGameStartFocusOn<Selectable>(
            manualFramePanel.GetComponentInChildren<SelectableFocusGroup>());
    }

    /// <summary>
    /// Moves the shared message object under the manual panel's pivot and re-triggers its
    /// localization components. It then updates the number and title and scrolls and highlights the
    /// list row.
    /// </summary>
    void InternalManualShowInstruction(InstructionMessage im, bool immediate = false)
    {
        im.ShowInstruction(0f, true);
        var t = im.transform;
        t.SetParent(manualFramePanel.transform.Find("InstructionsPivot"));
        t.localPosition = Vector3.zero;
        t.localScale = Vector3.one;
        UIUtils.SetStretch(t as RectTransform);

        im.GetComponentsInChildren<uGUILocalization>().ForEach(x=>x.Trigger());
        
        manualNumberTextUI.Text = im.number.ToString();
        manualTitleTextUI.Text = im.GetPrettyName();
        
        OnChangedInstance(immediate);
    }
    
    void OnDeselectAllInstances()
    {
        foreach (var listItem in ListView.GetComponentsInChildren<HintsListInstance>(true))
        {
            listItem.KeepPressed(false);
        }
    }
    
    /// <summary>
    /// Scrolls to the current row, clears every highlight including inactive items, then highlights
    /// the current row only if it is bound; rows bound later are highlighted by ItemCallback.
    /// </summary>
    void OnChangedInstance(bool immediate)
    {
        ListView.ScrollToRow(currentNavigableInstructionIndex, immediate);
        OnDeselectAllInstances();

        // change focus instance!
        var listItem = GetInstance(shownInstrs[currentNavigableInstructionIndex]);
        if(listItem)
            listItem.KeepPressed(true);
    }
    
    HintsListInstance GetInstance(InstructionMessage element)
    {
        int rowIndex = IndexOfElement(element);
        // A row that the recycling list has not bound yields no item, and the caller then skips
        // the highlight.
        RecyclingListViewItem rowItem = ListView.GetRowItem(rowIndex);
        if (rowItem == null)
            return null;

        return rowItem.GetComponentInChildren<HintsListInstance>();
    }
    
    int IndexOfElement(InstructionMessage element)
    {
        return shownInstrs.IndexOf(element);
    }

    /// <summary>
    /// Starts at the element's index and scans forward to the first entry CanShowInNavigation
    /// allows, hiding the previously displayed one before showing it.
    /// </summary>
    public void JumpManualTo(InstructionMessage instructionMessage)
    {
        currentNavigableInstructionIndex = IndexOfElement(instructionMessage);
        
        while (currentNavigableInstructionIndex < instructionsSequence.Count)
        {
            if (CanShowInNavigation(currentNavigableInstructionIndex))
            {
                lastNavigableInstruction.Hide();
                lastNavigableInstruction = instructionsSequence[currentNavigableInstructionIndex];

                InternalManualShowInstruction(lastNavigableInstruction);
                return;   
            }

            currentNavigableInstructionIndex++;
        }
    }
    
    /// <summary>
    /// Advance forward in the navigation so next instruction
    /// </summary>
    public void AdvanceManualNavigationStep()
    {
        AdvanceManualNavigation(1);
    }
    
    /// <summary>
    /// Does nothing at the last entry. Otherwise it searches forward from current + steps for an
    /// allowed entry; with the index at 2, steps 3, 5 hidden and 6 allowed, it lands on 6. If
    /// nothing qualifies, the index and display stay unchanged.
    /// </summary>
    void AdvanceManualNavigation(int steps)
    {
        if (currentNavigableInstructionIndex == instructionsSequence.Count - 1) return;

        for (int i = currentNavigableInstructionIndex + steps; i < instructionsSequence.Count; i++)
        {
            if (CanShowInNavigation(i))
            {
                lastNavigableInstruction.Hide();
                currentNavigableInstructionIndex = i;
                lastNavigableInstruction = instructionsSequence[currentNavigableInstructionIndex];

                InternalManualShowInstruction(lastNavigableInstruction);
                return;
            }            
        }
    }
    
    public void BackManualNavigationStep()
    {
        BackManualNavigation(1);
    }
    
    /// <summary>
    /// Mirror of the forward search: does nothing at 0, searches down from current - steps, and
    /// stays put if no allowed entry is found.
    /// </summary>
    void BackManualNavigation(int steps)
    {
        if (currentNavigableInstructionIndex == 0) return;
        
        for (int i = currentNavigableInstructionIndex - steps; i >= 0; i--)
        {
            if (CanShowInNavigation(i))
            {
                lastNavigableInstruction.Hide();
                currentNavigableInstructionIndex = i;
                lastNavigableInstruction = instructionsSequence[currentNavigableInstructionIndex];

                InternalManualShowInstruction(lastNavigableInstruction);
                return;
            }
        }
    }
    
    bool CanShowInNavigation(int index)
    {
        // Testing mode and either cheat config show every entry.
        if (TESTING) return true;
        if (TConfig.I.unlockEverything) return true;
        if (TConfig.I.CheatForLocalization) return true;
        
        return !SHOW_IN_AGEPEDIA_ONLY_SEEN_INSTRUCTIONS || instructionsSequence[index].WasAlreadyWarned();
    }

    /// <summary>
    /// Hides the displayed entry, closes the panel and the front-cover input layer, clears
    /// _currentlyShowing, and releases the panel's focus group.
    /// </summary>
    public void CloseManualNavigation()
    {
        OnDeselectAllInstances();
        if (lastNavigableInstruction != null) lastNavigableInstruction.Hide();

        manualFramePanel.CloseMessage();
        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.FRONT_COVER);
        
        _currentlyShowing = false;
        
        StaticInput.ForceInGameStopFocusOn(manualFramePanel.GetComponentInChildren<SelectableFocusGroup>());
    }

    #endregion

    public void SetForceAutoShowOn()
    {
        forcedAutoShow = true;
    }
    
    public void SetForceAutoShowOff()
    {
        forcedAutoShow = false;
    }

    public bool IsUnlocked(int id)
    {
        // The unlock-everything config answers true even before initialisation; otherwise an
        // uninitialised handler logs and answers false.
        if (TConfig.I.UnlockEverything) return true;
        if (!initialised)
        {
            UnityEngine.Debug.LogError("Cannot check IsUnlocked - hints not loaded yet!");
            return false;
        }
        return instructionsData[id].unlocked;
    }

    public void SetUnlocked(int id, bool v)
    {
        instructionsData[id].unlocked = v;
    }

    public void ForceLocked(string hintName)
    {
        // An unknown name throws from the dictionary lookup.
        instructionsData[hintsToUUID[hintName]].unlocked = false;
    }

    public void ResetInstructionsData()
    {
        // Existing keys get a new all-false record; keys for UUIDs not in the sequence are left
        // untouched.
        foreach (var instructionMessage in instructionsSequence)
        {
            instructionsData[instructionMessage.UUID] = new InstructionData();
        }
    }

    public void UnlockHint(InstructionMessage instr)
    {
        UnlockHint(instr.UUID);
    }

    /// <summary>
    /// Returns null, with a log, before initialisation or for an unknown name; otherwise defers to
    /// the UUID overload.
    /// </summary>
    public InstructionMessage UnlockHint(string hintName, bool silentUnlock = false)
    {
        if (!initialised)
        {
            Cat.Debug.LogWarning("Instructions not initialised yet!");
            return null;
        }
        
        if (!hintsToUUID.ContainsKey(hintName))
        {
            UnityEngine.Debug.LogError("No hint found named " + hintName);
            return null;
        }
        return UnlockHint(hintsToUUID.SafeGet(hintName), silentUnlock);
    }
    
    public InstructionMessage GetHint(string hintName)
    {
        return GetHint(hintsToUUID[hintName]);
    }

    public bool HasHint(int id)
    {
        return numbersToHint.ContainsKey(id);
    }
    
    public InstructionMessage GetHint(int id)
    {
        return numbersToHint[id];
    }

    /// <summary>
    /// Returns the message only when this call unlocks it. It returns null before initialisation,
    /// when already unlocked, or when the message is already triggered, and marks it triggered and
    /// unlocked otherwise.
    /// </summary>
    public InstructionMessage UnlockHint(int id, bool silentUnlock = false)
    {
        if (!initialised)
        {
            UnityEngine.Debug.LogError("Cannot unlock - hints not loaded yet!");
            return null;
        }
        // Because IsUnlocked answers true under the unlock-everything config, nothing is triggered
        // or unlocked through here while it is on.
        if (IsUnlocked(id)) return null;
        
        var instr = GetHint(id);
        if (instr.triggered) return null;
        
        UnityEngine.Debug.Log(instr.name + " UNLOCKED");
        instr.triggered = true;
        
        instructionsData[id].unlocked = true;
        
        // A silent unlock also records the message as warned and shown, so it neither raises a
        // warning nor joins a flow.
        if(silentUnlock)
        {
            Game.I.instructionsHandler.SetInstructionWarned(id, true);
            Game.I.instructionsHandler.SetInstructionShown(id, true);    
        }

        return instr;
    }

    /// <summary>
    /// Runs only while no flow is queued. It unlocks at most one message per call: the first in
    /// sequence order that was never warned and has AutoAtTurn 0 or more, with day at least that
    /// value. For example, AutoAtTurn 3 matches from day 3 on. The first match ends the scan even
    /// if UnlockHint returns null for it.
    /// </summary>
    public void CheckForDailyHints(int day)
    {
        if (!GConfig.I.enableHints) return;

        if (!initialised)
        {
            Cat.Debug.LogError("NOT INITIALISED INSTRUCTIONS YET!");
            return;
        }
        
        if (currentInstructionsToShow.Count == 0)
        {
            int turn = day;
            
            foreach (var instructionMessage in instructionsSequence)
            {
                if (!instructionMessage.WasAlreadyWarned() && instructionMessage.AutoAtTurn >= 0 &&
                    turn >= instructionMessage.AutoAtTurn)
                {
                    UnlockHint(instructionMessage);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Waits for the optional delay, for any tutorial to close, and for initialisation, in that
    /// order. It then unlocks the day's hint for CurrentDay + 1 and checks with the busy and phase
    /// guards skipped. If warnings remain pending, it opens them and waits until the flow closes.
    /// </summary>
    public IEnumerator ShowCurrentHintsCO(float delay = 0)
    {
        if (SKIP_INSTRUCTIONS_LOAD) yield break;
        
        if (delay > 0) yield return new WaitForSeconds(delay);
        
        while (Game.I.tutorialController.IsCurrentlyShowing()) yield return null;

        if (!initialised)
            Cat.Debug.Log("Instructions check initialising... still not initialised, waiting for them to be");
        while (!initialised) yield return null;

        CheckForDailyHints(Game.CurrentDay + 1);
        CheckPrepareNewInstructions(true);
        
        if (warnedInstructions.Count > 0)
        {
            ActualShowWarnedInstructions();
            while (_currentlyShowing) yield return null;
        }
    }

    public void OnPrevious()
    {
        AdvanceManualNavigation(1);
    }

    public void OnNext()
    {
        BackManualNavigation(1);
    }

    public void TriggerPlayHints()
    {
        // Same sequence as ShowCurrentHintsCO, run after a 2 s delay.
        StartCoroutine(ShowCurrentHintsCO(2f));
    }

    /// <summary>
    /// Initialises here only when lazy loading is off; BackgroundTasksLoadingCO covers the lazy
    /// case. Profile instruction data is initialised and loaded only after the handler's tables
    /// exist.
    /// </summary>
    public IEnumerator PostAwakeCO()
    {
        if (SKIP_INSTRUCTIONS_LOAD) yield break;
        
        if (!LAZY_INSTRUCTIONS_LOAD)
        {
            yield return InitialiseInstructionsCO();
            Game.I.PlayerProfileData.InitialiseInstructionsData();
            Game.I.PlayerProfileData.LoadInstructionsData();
        }
    }
    
    public IEnumerator BackgroundTasksLoadingCO()
    {
        if (SKIP_INSTRUCTIONS_LOAD) yield break;
        
        // Mirror of PostAwakeCO for lazy loading, with the same order: tables first, then profile
        // data.
        if(LAZY_INSTRUCTIONS_LOAD)
        {
            yield return InitialiseInstructionsCO();
            Game.I.PlayerProfileData.InitialiseInstructionsData();
            Game.I.PlayerProfileData.LoadInstructionsData();
        }
    }
}
