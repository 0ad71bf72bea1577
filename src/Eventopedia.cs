/*
 * Shows a browsable encyclopedia of game definitions, one category at a time, with a detail pane,
 * a back history and a name search. SetListFor gathers the category's eligible definitions into
 * currentDefs and sorts them. It then derives shownDefs, the rows actually drawn, and restores the
 * row remembered in ListStates. ShowInfoFor selects one definition, switching category when
 * needed, highlights and focuses its row, records history and fills the description pane. With a
 * controller, LateUpdate moves focus between the list and the description, and closing depends on
 * that state. Initialise must fill ListStates before any list is built.
 */
using EnumUtils = Cat.EnumUtils;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class Eventopedia : MessagePanel, IScrollElementUpDown
{
    private static Eventopedia _instance;
    public static Eventopedia I { get { return _instance; } }

    public ScrollRect scrollRect; 
    GameElementDefinition currentElement = null;

    public TextUI sectionTitleTextUI;

    public EventopediaDescription description;
    public EventopediaSectionButtons sectionButtons;

    public ValuedIconUI unlockedNumberUI;
    public ValuedIconUI encounteredNumberUI;

    public CloseMessageMenuButton CloseButton;
    public ActionButton BackButton;
    public ActionButton showKnownOnlyToggle;

    public TabButtonsGroup agepediaTabs;

    public RecyclingListView ListView;

    /// <summary>
    /// Remembered row index per category. Initialise creates one entry for each GameDefinitionType,
    /// except Trait, which gets one entry per TraitType instead.
    /// </summary>
    public Dictionary<GameDefSelection, ListState> ListStates = new Dictionary<GameDefSelection, ListState>();

    /// <summary>
    /// The category whose rows are currently built. SetListFor skips rebuilding when asked for this
    /// same selection, so setting it to NONE forces the next call to rebuild.
    /// </summary>
    public GameDefSelection CurrentSelection = GameDefSelection.NONE;

    /// <summary>
    /// Previously shown definitions, used by Back. ShowInfoFor pushes the outgoing element but
    /// never pushes the one already on top.
    /// </summary>
    private Stack<GameElementDefinition> backStack = new Stack<GameElementDefinition>();

    /// <summary>
    /// When true, SetListFor drops unknown definitions from the drawn rows; they still count in the
    /// totals and the row numbering.
    /// </summary>
    bool showKnownOnly = true;

    /// <summary>
    /// Frame countdown run down in LateUpdate. While it is above zero, closing is ignored and
    /// controller focus handling pauses.
    /// </summary>
    public int waitForFrames = 0;

    public SelectableFocusGroup ListFocusGroup;
    public InputFocusGroupNonGeneric DescriptionFocusGroup;
    /// <summary>
    /// True while controller focus is on the list rather than on the description pane.
    /// </summary>
    bool focusingOnList = true;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }


    public void MakeAppear(bool focusingOnSomeElement = false, bool skipFocusStack = false)
    {
        // Saves the focus group that was active before opening, so CloseMessage can restore it.
        // The panel's own two groups are never saved, so reopening from inside the panel does not
        // stack them.
        if (!skipFocusStack && StaticInput.lastFocusGroup != ListFocusGroup && StaticInput.lastFocusGroup != DescriptionFocusGroup)
            StaticInput.AddToStack(StaticInput.lastFocusGroup);
        this.Show();
        OpenMenu();
        Game.I.musicController.SetLounge(true);

        // A first opening with no category falls back to the building list. When a specific
        // element is being shown, the caller picks the list instead.
        if (CurrentSelection.DefType == GameDefinitionType.NONE && !focusingOnSomeElement)
            SetDefaultList();

        if (!focusingOnSomeElement)
            ShowFirst();

        BackButton.action = Back;

        focusingOnList = true;
        CloseButton.enabled = true;

        agepediaTabs.ControllerTabNavigationEnabled = true;

        // correct focus when opening the agepedia
        if (!focusingOnSomeElement)
            StaticInput.ForceInGameStartFocusOn(ListFocusGroup);
    }

    private void SetDefaultList()
    {
        SetListFor(new GameDefSelection(GameDefinitionType.BuildingDefinition), true);
    }

    public override void CloseMessage(bool forceClear = false)
    {
        // Closing is refused during the frame countdown. With a controller it is also refused
        // while focus is inside the description; there, back returns focus to the list through
        // LateUpdate instead.
        if (waitForFrames > 0)
            return;

        if (!focusingOnList && StaticInput.CurrentInputSystem == InputSystem.Controller)
            return;

        base.CloseMessage(forceClear);
        // Reset so the next opening rebuilds the list instead of hitting SetListFor's early
        // return.
        CurrentSelection = GameDefSelection.NONE;
        Game.I.musicController.SetLounge(false);

        agepediaTabs.ControllerTabNavigationEnabled = false;

        // Restores the focus group saved on opening; if there is none, focus is simply released
        // from the list.
        if (!StaticInput.RevertToLastInStack())
            StaticInput.ForceInGameStopFocusOn(ListFocusGroup);
        focusingOnList = false;
    }

    /// <summary>
    /// Every selection needs a key before SetListFor runs, because SetListFor and its row callback
    /// read ListStates with the indexer.
    /// </summary>
    public override void Initialise()
    {
        ListStates.Clear();
        foreach (GameDefinitionType gameDefType in EnumUtils.Iterate<GameDefinitionType>())
        {
            if (gameDefType == GameDefinitionType.Trait)
            {
                foreach (TraitType traitType in EnumUtils.Iterate<TraitType>())
                {
                    ListStates[new GameDefSelection(gameDefType, traitType)] = new ListState();
                }
                continue;
            }

            ListStates[new GameDefSelection(gameDefType, TraitType.NONE)] = new ListState();
        }

        RefreshOriginalParent();
        Hide();
        base.Initialise();

        showKnownOnlyToggle.action = () =>
        {
            showKnownOnly = !showKnownOnly;
            // Clearing the selection defeats SetListFor's early return, so the list is rebuilt
            // under the new known-only rule while the same element stays shown.
            CurrentSelection = GameDefSelection.NONE; // to update
            ShowInfoFor(currentElement, false, true);
        };
    }

    public void UpdateSeenState(GameElementDefinition def)
    {
    }

    /// <summary>
    /// Controller-only focus switching. The main button moves focus from the list into the
    /// description and disables the close button. Back returns focus to the current row, or to the
    /// list's default when no row is current.
    /// </summary>
    public void LateUpdate()
    {
        if (waitForFrames > 0)
        {
            waitForFrames--;
            return;
        }

        if (StaticInput.CurrentInputSystem == InputSystem.Keyboard)
            return;

        if (!IsOpen)
            return;
        
        if (focusingOnList && StaticInput.ButtonMainDown)
        {
            focusingOnList = false;
            CloseButton.enabled = false;
            StaticInput.ForceInGameStopFocusOn(ListFocusGroup);
            StaticInput.ForceInGameStartFocusOn(DescriptionFocusGroup);
        }
        else if (!focusingOnList && StaticInput.InputDown(GameInput.back))
        {
            focusingOnList = true;
            CloseButton.enabled = true;
            StaticInput.ForceInGameStopFocusOn(DescriptionFocusGroup);
            if (currentInstance != null)
                StaticInput.ForceInGameStartFocusOn(ListFocusGroup, currentInstance.GetComponent<Selectable>());
            else
                StaticInput.ForceInGameStartFocusOn(ListFocusGroup);
            // This three-frame pause also makes CloseMessage return without closing during those
            // frames.
            waitForFrames = 3;
        }
    }

    /// <summary>
    /// Builds the rows for one category. currentDefs keeps definitions of that type marked
    /// shownInAgepedia, minus merged events; for traits it also drops other trait types and traits
    /// merged into another. The list is then refreshed, scrolled to the remembered row and titled,
    /// and the encountered and unlocked counters are recomputed.
    /// </summary>
    public void SetListFor(GameDefSelection selection, bool showFirst, bool forceRefresh = false)
    {
        // Early out if we're already showing the desired selection
        if (!forceRefresh && selection.Equals(CurrentSelection))
            return;

        ListView.ItemCallback = (RecyclingListViewItem item, int index) =>
        {
            EventopediaListInstance instance = item.GetComponent<EventopediaListInstance>();
            // The displayed number is the position in currentDefs, not in shownDefs, so numbers
            // stay fixed when rows are hidden. With currentDefs [A, B, C] and B hidden, C is drawn
            // as row 1 but numbered 3.
            int number = currentDefs.IndexOf(shownDefs[index]) + 1;
            instance.Initialise(this, number);
            instance.SetDefinition(shownDefs[index]);
            item.name = string.Format("Inst_{0}_{1}", index, shownDefs[index].name);
            // The row at the remembered index is kept pressed and takes controller focus whenever
            // it is drawn.
            bool pressed = index == ListStates[CurrentSelection].CurrentIndex;
            instance.KeepPressed(pressed);
            if (pressed)
            {
                StaticInput.ForceInGameStartFocusOn(ListFocusGroup, instance.GetComponent<Selectable>());
            }
        };

        currentDefs = DefinitionsHelper.GetAllGameDefinitions(selection.DefType, false, true);
        // Remove elements not supposed to be shown in the Eventopedia
        IEnumerable<GameElementDefinition> temp = currentDefs.Where(x => x.shownInAgepedia);
        if (selection.DefType == GameDefinitionType.EventDefinition)
            temp = temp.Where(x => !(x as EventDefinition).IsMergedInAgepedia);
        if (selection.TraitType != TraitType.NONE)
        {
            temp = temp.Where(x => (x as TraitDefinition).TraitType == selection.TraitType);
            temp = temp.Where(x => (x as TraitDefinition).mergedWithDef == null);
        }
        currentDefs = temp.ToList();

        // Base ordering by ID; categories without a case below keep this order.
        currentDefs.Sort((d1, d2) => d1.ID - d2.ID);
        switch (selection.DefType)
        {
            case GameDefinitionType.ResourceType:
                currentDefs.SortBy(d =>
                {
                    // Resources that are themselves a trait or class all share key 20000. Other
                    // resources are keyed by their class trait and then their own ID: class trait
                    // ID 3 with resource ID 12 gives 3012.
                    return (d as ResourceType).IsTraitOrClass ? 20000 : (d as ResourceType).GetClassTrait().ID * 1000 + d.ID;
                });
                break;
            case GameDefinitionType.BuildingDefinition:
                currentDefs.Sort((d1, d2) =>
                {
                    BuildingDefinition b1 = d1 as BuildingDefinition;
                    BuildingDefinition b2 = d2 as BuildingDefinition;
                    // The key packs primary type, secondary type and tier: type 2, secondary type
                    // 1 and tier 3 give 20103.
                    int v1 = GetBuildingType(b1) * 10000 + GetBuildingType2(b1) * 100 + b1.tierIndex;
                    int v2 = GetBuildingType(b2) * 10000 + GetBuildingType2(b2) * 100 + b2.tierIndex;
                    return v1 - v2;
                });
                break;
            case GameDefinitionType.JobDefinition:
                currentDefs.Sort((d1, d2) =>
                {
                    JobDefinition j1 = d1 as JobDefinition;
                    JobDefinition j2 = d2 as JobDefinition;

                    int v1 = GetJobOrder(j1);
                    int v2 = GetJobOrder(j2);

                    return v1 - v2;
                });
                break;
            case GameDefinitionType.LabelDefinition:
                currentDefs.Sort((d1, d2) =>
                {
                    LabelDefinition l1 = d1 as LabelDefinition;
                    LabelDefinition l2 = d2 as LabelDefinition;

                    int v1 = GetLabelOrder(l1);
                    int v2 = GetLabelOrder(l2);

                    return v1 - v2;
                });
                break;
            case GameDefinitionType.EventDefinition:
                currentDefs.Sort((d1, d2) =>
                {
                    EventDefinition e1 = d1 as EventDefinition;
                    EventDefinition e2 = d2 as EventDefinition;
                    // Events sort by their EvaluateOrder group first, then by ID within a group.
                    int v1 = EvaluateOrder(e1) * 10000 + d1.ID;
                    int v2 = EvaluateOrder(e2) * 10000 + d2.ID;

                    return v1 - v2;
                });
                break;
        }

        // shownDefs is a separate list, so hiding rows leaves the numbering and counters, which
        // read currentDefs, unchanged.
        shownDefs = new List<GameElementDefinition>(currentDefs);
        if (showKnownOnly)
            shownDefs.RemoveWhere(x => x.IsUnknown());
        // FilterSearch sets filtered on each definition.
        shownDefs.RemoveWhere(x => x.filtered);

        ListView.RowCount = shownDefs.Count;
        // Assigned before Refresh, because the row callback looks up ListStates[CurrentSelection]
        // while rows are drawn.
        CurrentSelection = selection;

        ListState state = ListStates[selection];

        ListView.Refresh();
        ListView.ScrollToRow(state.CurrentIndex, true);

        // title
        if (selection.DefType == GameDefinitionType.Trait)
        {
            // The localization key is "section_trait_" plus the trait type's enum name; other
            // categories use "section_" plus the definition type's name.
            sectionTitleTextUI.Text = LocalizationEngine.GetText("section_trait_" + selection.TraitType);
        }
        else
        {
            sectionTitleTextUI.Text = LocalizationEngine.GetText("section_" + selection.DefType);
        }

        if (showFirst)
            ShowFirst();

        // The counters use currentDefs, so unknown and search-filtered definitions still count
        // toward the totals.
        encounteredNumberUI.SetPercentage(GetEncounteredNumber(), GetTotalNumber(), 1);
        unlockedNumberUI.SetFactor(GetUnlockedNumber(), GetTotalNumber());

        // Notifies listeners of the new selection once the list is ready.
        onListChange.Trigger(selection);
    }
    int GetUnlockedNumber()
    {
        int num = 0;
        for (int i = 0; i < currentDefs.Count; ++i)
            if (currentDefs[i].IsUnlocked())
                num += 1;
        return num;
    }
    int GetEncounteredNumber()
    {
        int num = 0;
        for (int i = 0; i < currentDefs.Count; ++i)
            if (currentDefs[i].IsEncountered())
                num += 1;
        return num;
    }
    int GetTotalNumber()
    {
        return currentDefs.Count;
    }

    /// <summary>
    /// Shows the first definition in currentDefs order that is not unknown. An empty category
    /// switches to the building list first. If every definition is unknown, nothing is shown.
    /// </summary>
    private void ShowFirst()
    {
        if (!currentDefs.HasElements())
            SetDefaultList();

        GameElementDefinition selected = null;
        foreach (GameElementDefinition def in currentDefs)
        {
            if (def.IsUnknown())
                continue;
            selected = def;
            break;
        }

        if (selected == null)
            return;

        ShowInfoFor(selected, true, true);
    }

    /// <summary>
    /// Opens the panel on a given definition. A merged event is swapped for the event it merges
    /// into, looked up by ID, and a merged trait for its merge target, because SetListFor leaves
    /// merged entries out of the lists.
    /// </summary>
    public void MakeAppearAndShowInfoFor(GameElementDefinition element, bool addToQueue = true, bool skipFocusStack = false)
    {
        EventDefinition eventDef = element as EventDefinition;
        if (eventDef != null && eventDef.IsMergedInAgepedia)
            element = DefinitionsHelper.GetDefinitionByID<EventDefinition>(eventDef.mergedWithEventID);
        TraitDefinition traitDef = element as TraitDefinition;
        if (traitDef != null && traitDef.mergedWithDef != null)
        {
            element = traitDef.mergedWithDef;
        }

        // Passing true stops MakeAppear from loading the default list and first entry, since
        // ShowInfoFor picks the list here.
        MakeAppear(true, skipFocusStack);
        ShowInfoFor(element, true, addToQueue);
    }

    /// <summary>
    /// Steps back through the history. If the top entry is the element already on screen and older
    /// entries exist, that entry is discarded so Back actually moves. The final call passes
    /// addToQueue false, so going back pushes nothing.
    /// </summary>
    public void Back()
    {
        if (backStack.Count == 0)
            return;
        GameElementDefinition def = backStack.Pop();
        if (def == currentElement && !backStack.IsEmpty())
        {
            def = backStack.Pop();
        }
        ShowInfoFor(def, false, false);
    }
    /// <summary>
    /// Selects a definition. Showing it while the panel is closed clears the history. The list
    /// changes only when the definition's category differs, since SetListFor returns early
    /// otherwise. Its row is then scrolled to and highlighted, and the description pane is filled.
    /// </summary>
    public void ShowInfoFor(GameElementDefinition element, bool immediate = false, bool addToQueue = true)
    {
        sectionButtons.OnOpenAgepedia();

        if (!IsOpen)
        {
            backStack.Clear();
            addToQueue = false;
        }

        // Viewing an encountered definition marks it examined; rows read that flag to decide
        // whether to show their new marker.
        if (element.IsEncountered())
            element.SetAlreadyExamined();

        TraitType traitType = TraitType.NONE;
        if (element.DefType == GameDefinitionType.Trait)
            traitType = (element as TraitDefinition).TraitType;

        SetListFor(new GameDefSelection(element.DefType, traitType), false);

        ForceToDefinition(element, immediate);
        // This is the index in shownDefs, and it is -1 when the definition is hidden from the
        // rows.
        ListStates[CurrentSelection].CurrentIndex = IndexOfElement(element);

        // remove other highlighted elements
        foreach (var instance in ListView.GetComponentsInChildren<EventopediaListInstance>(true))
        {
            instance.KeepPressed(false);
        }

        EventopediaListInstance inst = GetInstance(element);
        if (inst)
            inst.Highlight();

        // The outgoing element is pushed only if it is not already on top, so reselecting the same
        // element adds no duplicates.
        if (addToQueue && currentElement != null)
        {
            if (backStack.IsEmpty() || backStack.Peek() != currentElement)
                backStack.Push(currentElement);
        }

        description.ShowInfoFor(element);
        currentElement = element;

        // Back is usable only while the history has entries.
        BackButton.SetInteractable(backStack.Count > 0);

        // The row exists only while the recycling list has it created; otherwise focus is left
        // unchanged.
        if (inst != null)
        {
            ListFocusGroup.StartFocusing(inst.GetComponent<Selectable>());
            focusingOnList = true;
            CloseButton.enabled = true;
        }
        // Kept so LateUpdate can refocus this row when focus leaves the description.
        currentInstance = inst;
    }

    private void PrintCurrentStack()
    {
        Debug.LogError("CURRENT STACK: " + backStack.ToJoinedString("", "", " -- "));
    }

    void ForceToDefinition(GameElementDefinition element, bool immediate)
    {
        // A definition outside the current category's list is logged and replaced by the list's
        // first entry for scrolling.
        if (currentDefs != null && !currentDefs.Contains(element))
        {
            Debug.LogError("Trying to show in Eventopedia " + element.name + " but no instance was found");
            element = currentDefs[0];
        }

        ListView.ScrollToRow(IndexOfElement(element), immediate);
    }

    /// <summary>
    /// currentDefs holds every eligible definition of the current category in display order.
    /// shownDefs is the subset drawn as rows, so its indices are row indices.
    /// </summary>
    private List<GameElementDefinition> currentDefs;
    private List<GameElementDefinition> shownDefs;

    private int IndexOfElement(GameElementDefinition element)
    {
        return shownDefs.IndexOf(element);
    }

    public System.Action<GameDefSelection> onListChange;

    EventopediaListInstance currentInstance;
    /// <summary>
    /// Returns null when the recycling list has no created row for the definition.
    /// </summary>
    private EventopediaListInstance GetInstance(GameElementDefinition element)
    {
        int index = IndexOfElement(element);
        RecyclingListViewItem item = ListView.GetRowItem(index);

        if (item == null)
            return null;

        return item.GetComponentInChildren<EventopediaListInstance>();        
    }

    /// <summary>
    /// Moves to the nearest earlier row whose definition is encountered; when there is none, the
    /// selection stays.
    /// </summary>
    public void OnNext()
    {
        int index = ListStates[CurrentSelection].CurrentIndex;
        int indexPrevIdea = index;

        for (int i = indexPrevIdea - 1; i >= 0; i--)
        {
            if (!shownDefs[i].IsEncountered())
                continue;

            indexPrevIdea = i;
            break;
        }

        if (indexPrevIdea != ListStates[CurrentSelection].CurrentIndex)
            ShowInfoFor(shownDefs[indexPrevIdea], false, true);
    }

    /// <summary>
    /// Moves to the nearest later row whose definition is encountered; when there is none, the
    /// selection stays.
    /// </summary>
    public void OnPrevious()
    {
        int index = ListStates[CurrentSelection].CurrentIndex;
        int indexNextIdea = index;

        for (int i = indexNextIdea + 1; i < shownDefs.Count; i++)
        {
            if (!shownDefs[i].IsEncountered())
                continue;

            indexNextIdea = i;
            break;
        }

        if (indexNextIdea != ListStates[CurrentSelection].CurrentIndex)
            ShowInfoFor(shownDefs[indexNextIdea], false, true);
    }

    private string prevText;
    /// <summary>
    /// Filters the current category by name. The raw text is compared case-insensitively with the
    /// previous call to skip repeats, then trimmed, stripped of underscores and lowercased. A
    /// definition matches when any single space-separated word of its pretty name contains the
    /// query, so "iron" matches "Iron Mine" but "iron mine" does not.
    /// </summary>
    public void FilterSearch(string searchText)
    {
        if (string.Equals(prevText, searchText, StringComparison.OrdinalIgnoreCase))
            return;

        prevText = searchText;

        searchText = searchText.Trim();
        searchText = searchText.Replace("_", "");
        searchText = searchText.ToLower();
        bool showEverything = string.IsNullOrEmpty(searchText);

        Ref<GameElementDefinition> firstFound = new Ref<GameElementDefinition>();

        foreach (var def in currentDefs)
        {
            bool flag = showEverything;
            if (!flag)
            {
                string fullName = def.GetPrettyName(true);
                foreach (string str in fullName.Split(' '))
                {
                    if (str.Contains(searchText, StringComparison.CurrentCultureIgnoreCase))
                    {
                        flag = true;
                        break;
                    }
                }
            }

            // Locked definitions are hidden whatever the query, including an empty one.
            if (def.IsLocked())
                flag = false;

            def.filtered = !flag;

            if (flag && !firstFound.isSet)
                firstFound.Set(def);
        }

        // Auto navigation
        if (firstFound.isSet)
        {
            GameElementDefinition d = firstFound.reference;
            TraitType traitType = TraitType.NONE;
            if (d.DefType == GameDefinitionType.Trait)
                traitType = (d as TraitDefinition).TraitType;
            SetListFor(new GameDefSelection(d.DefType, traitType), true, true);
        }
    }

    internal static int GetBuildingType(BuildingDefinition building)
    {
        return (int)building.buildingType1;
    }

    internal static int GetBuildingType2(BuildingDefinition building)
    {
        return (int)building.buildingType2;
    }

    /// <summary>
    /// Job key: job type, then class definition ID, then job ID. Type 1, class 2 and job 5 give
    /// 12005; a job without a class gets no class term.
    /// </summary>
    internal static int GetJobOrder(JobDefinition def)
    {
        return (int)def.jobDefType * 10000 + (def.ClassDefinition != null ? def.ClassDefinition.ID * 1000 : 0) + def.ID;
    }

    /// <summary>
    /// Colony labels get 10000 added to their ID, so they come after other labels with IDs below
    /// 10000.
    /// </summary>
    internal static int GetLabelOrder(LabelDefinition def)
    {
        return (def.TagLinkType == TagLinkType.Colony ? 10000 : 0) + def.ID;
    }

    /// <summary>
    /// Group rank for sorting events. The checks run in this order, so seasons always rank 1, and
    /// Choice or Boss in AgepediaNature is tested before the Nature checks. Ascending: season 1,
    /// ScaleFlow 2, Risk 3, non-boon Lucky 4, Choice 6, Minor 7, boon Lucky 8, Boss 9, Deadly 10,
    /// Apocalyptic 11, ApocalypticLucky 12, anything else 0.
    /// </summary>
    internal static int EvaluateOrder(EventDefinition e)
    {
        if (e.IsSeason())
            return 1;
        if (e.AgepediaNature == EventNature.Choice)
            return 6;
        if (e.AgepediaNature == EventNature.Boss)
            return 9;
        if (e.Nature == EventNature.Apocalyptic) 
            return 11;
        if (e.AgepediaNature == EventNature.Deadly)
            return 10;
        if (e.Nature == EventNature.ScaleFlow)
            return 2;
        if (e.Nature == EventNature.Risk)
            return 3;
        if (e.Nature == EventNature.Lucky && !e.IsBoon)
            return 4;
        if (e.Nature == EventNature.Minor)
            return 7;
        if (e.Nature == EventNature.Lucky && e.IsBoon)
            return 8;
        if (e.Nature == EventNature.ApocalypticLucky)
            return 12;

        return 0;
    }
}
