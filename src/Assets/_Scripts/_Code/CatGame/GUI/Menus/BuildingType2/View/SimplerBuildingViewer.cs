/*
 * Drives a three-level build menu: type-1 category buttons open a row of type-2 subtype buttons,
 * which open columns of building buttons, and picking a building hands it to the placement handler
 * and closes both lists. Buttons and columns are pooled by index through GetOrAdd and trimmed with
 * Show, so rebuilding a level reuses objects instead of recreating them. Which entries appear
 * depends on what the research handler knows and, for non-controller input, on research containers
 * that have already chosen a definition. Initialise with the three handlers must run before any
 * Select call, and SelectBuildingType must come before SelectBuildingType2, which reads the type-1
 * it stored. Each frame, Update refreshes the missing-worker warning and turns back, up and down
 * presses into moves between the menu levels and their focus groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SimplerBuildingViewer : HidingMenuHandler, IBuildingViewer{

    [Header("Parameters")]
    public bool AllowClickOnUnavailableTypes = true;
    /// <summary>
    /// When true, a type-1 or type-2 button appears only if the research handler knows at least one
    /// of its definitions.
    /// </summary>
    public bool HideUnavailableTypes = true;

    /// <summary>
    /// Shown whenever the pips handler reports no workable free handyman, and re-evaluated every
    /// frame in HandleActionPerformed.
    /// </summary>
    public GameObject missingWorkerWarning;

    private BuildingsHandler buildingsHandler;
    private ResearchHandler researchHandler;
    private BuildingPlacementHandler buildingPlacementHandler;

    //prefabs
    [Header("Prefabs")]
    public GameObject buildingButtonPrefab;
    public GameObject buildingColumnPrefab;
    
    public GameObject buildingType1ButtonPrefab;
    public GameObject buildingType2ButtonPrefab;

    //hiding menus
    [Header("Hiding Menus")]
    public HidingMenuHandler mainHidingMenu;
    public HidingMenuHandler type2HidingMenu;
    public HidingMenuHandler buildingsHidingMenu;
    public HidingMenuHandler removalAreaHidingMenu;

    //pivots
    [Header("Button Containers")]
    public Transform buildingButtonsPivot;
    public Transform buildingType1ButtonsPivot;
    public Transform buildingType2ButtonsPivot;

    [Header("FocusGroups")]
    public SelectableFocusGroup type1Focus;
    public SelectableFocusGroup type2Focus;
    public SelectableFocusGroup buildingsFocus;
    public SelectableFocusGroup belowButtonsFocus;

    //lists
    private List<BuildingViewer_BuildingColumn> buildingsColumns = new List<BuildingViewer_BuildingColumn>();
    private List<BuildingViewer_BuildingButton> buildingsButtons = new List<BuildingViewer_BuildingButton>();

    /// <summary>
    /// The type-1 pool starts from the buttons already placed under its pivot (see
    /// ClearBuildingType1Buttons).
    /// </summary>
    private List<BuildingViewer_BuildingType1Button> buildingType1Buttons = new List<BuildingViewer_BuildingType1Button>();
    private List<BuildingViewer_BuildingType2Button> buildingType2Buttons = new List<BuildingViewer_BuildingType2Button>();


    //current state
    private BuildingType currentBuildingType1;
    public BuildingType SelectedType1;
    public BuildingType2 SelectedType2;

    /// <summary>
    /// Both flags make SelectBuildingType auto-open the first known type-2, the first when
    /// switching type-1 and the second on first opening; controller input overrides both.
    /// </summary>
    bool SELECT_DEFAULT_ON_CHANGE = true;
    bool SELECT_DEFAULT_AT_FIRST_OPENING = true;

    /// <summary>
    /// True from picking a type-2 until a building is picked, the building list is hidden or the
    /// menu closes; IsPhaseBuildings exposes it.
    /// </summary>
    bool canChooseBuildings = false;

    public bool IsPhaseBuildings() {
        return canChooseBuildings;
    }

    /// <summary>
    /// The handlers are stored before CreateBuildingType1Buttons because that method queries them.
    /// The pools are emptied first so new buttons start at index 0, and the method ends closed,
    /// with the sub-menus driven only from code.
    /// </summary>
    public void Initialise(
        BuildingsHandler buildingsHandler, 
        ResearchHandler _researchHandler,
        BuildingPlacementHandler _buildingPlacementHandler) 
    {
        Initialise();

        this.buildingsHandler = buildingsHandler;
        researchHandler = _researchHandler;
        buildingPlacementHandler = _buildingPlacementHandler;
        
        ClearBuildingButtons();
        ClearBuildingType1Buttons();
        ClearBuildingType2Buttons();
        
        CreateBuildingType1Buttons();

        type2HidingMenu.Initialise();
        type2HidingMenu.DisableManualControlForever();

        buildingsHidingMenu.Initialise();
        buildingsHidingMenu.DisableManualControlForever();
        
        removalAreaHidingMenu.Initialise();
        removalAreaHidingMenu.DisableManualControlForever();

        Close();
    }

    private void Update() {
        RefreshPosDeltas();

        HandleActionPerformed();
        DetectActions();
    }

    private void HandleActionPerformed() {
        // Reading the state before SetActive lets the squash play only on the frame the warning
        // goes from hidden to shown, not on every frame it stays up.
        bool previouslyShown = missingWorkerWarning.gameObject.activeInHierarchy;
        bool show = !MonoSingleton<PipsHandler>.I.HasWorkableFreeHandyman();
        missingWorkerWarning.SetActive(show);

        //just became active
        if (!previouslyShown && show) {
            missingWorkerWarning.GetComponent<SquashPP>().Trigger();
        }
    }

    private void ClearBuildingButtons() {
        // Destroys every child under the building pivot, meaning the columns and the buttons
        // inside them, and empties both pools so GetOrAdd instantiates fresh ones.
        foreach (Transform a in buildingButtonsPivot.transform) {
            UnityEngine.Object.Destroy(a.gameObject);
        }
        buildingsButtons.Clear();
        buildingsColumns.Clear();
    }
    
    private void ClearBuildingType1Buttons() {
        // Type-1 buttons are not destroyed: the ones already under the pivot become the pool, so
        // GetOrAdd reuses scene-placed buttons.
        buildingType1Buttons = buildingType1ButtonsPivot.GetComponentsInChildren<BuildingViewer_BuildingType1Button>().ToList();
    }

    private void ClearBuildingType2Buttons() {
        foreach(Transform t in buildingType2ButtonsPivot.transform) {
            var layoutEle = t.GetComponent<LayoutElement>();
            // Children flagged to ignore layout are kept; only the laid-out type-2 buttons are
            // destroyed.
            if (layoutEle!=null && layoutEle.ignoreLayout) {
                continue;
            }
            UnityEngine.Object.Destroy(t.gameObject);
        }
        buildingType2Buttons.Clear();
    }

    public override void Initialise() {
        // Captures the current anchored position as the idle spot before the base setup, then
        // hides by sliding 300 toward the south.
        InitIdlePosition(GetAnchoredPos());
        SetHidingDirection(Direction.S, 300);
        base.Initialise();
    }

    public void RefreshButtons() {
        CreateBuildingType1Buttons();
    }

    private void CreateBuildingType1Buttons() {
        int i = 0;
        // Scans enum values 0 through 8, skipping UNDEFINED and Special. i counts only the buttons
        // kept, so buttons stay packed from index 0 and Show hides leftover pool entries.
        for (int j = 0; j < 9; j++) {
            BuildingType buildingType = (BuildingType)j;
            if (buildingType != BuildingType.UNDEFINED && buildingType != BuildingType.Special) {
                if (HideUnavailableTypes == false || (buildingsHandler.GetDefinitionsOfType1(buildingType).Count((BuildingDefinition def) => researchHandler.HasKnowledgeOf(def)) > 0)) {
                    BuildingViewer_BuildingType1Button buildingViewer_BuildingType1Button = GetOrAdd(i++, buildingType1Buttons, buildingType1ButtonPrefab, buildingType1ButtonsPivot);
                    buildingViewer_BuildingType1Button.name = string.Format("BuildingType1_Button_{0}", buildingType);
                    buildingViewer_BuildingType1Button.SetBuildingType(buildingType);
                    buildingViewer_BuildingType1Button.viewer = this;
                }
            }
        }
        Show(buildingType1Buttons, i);
    }

    private void CreateBuildingType2Buttons(BuildingType buildingType1) {
        var subTypes = BuildingTypesHelper.GetBuildingType2ListFor(buildingType1);
        int j = 0;
        for (int k = 0; k < subTypes.Count; k++) {
            // Subtypes with no definitions at all are skipped even when HideUnavailableTypes is
            // false.
            if (buildingsHandler.GetDefinitionsOfType2(subTypes[k]).Count == 0) {
                continue;
            }
            if (HideUnavailableTypes == false || (buildingsHandler.GetDefinitionsOfType2(subTypes[k]).Count((BuildingDefinition def) => researchHandler.HasKnowledgeOf(def)) > 0)) {
                BuildingViewer_BuildingType2Button buildingType2Button = GetOrAdd(j++, buildingType2Buttons, buildingType2ButtonPrefab, buildingType2ButtonsPivot);
                buildingType2Button.name = string.Format("BuildingType2_Button_{0}", subTypes[k]);
                buildingType2Button.SetBuildingType(subTypes[k]);
                buildingType2Button.viewer = this;
            }
        }
        Show(buildingType2Buttons, j);
    }
    /// <summary>
    /// Orders definitions ascending by SortingOrder, which ranks by tier first and by slot within a
    /// tier.
    /// </summary>
    public static void SortBuildingDefs(List<BuildingDefinition> buildingDefinitions) {
        buildingDefinitions.Sort(delegate (BuildingDefinition def1, BuildingDefinition def2) {
            int sortingOrder2 = SortingOrder(def1);
            int sortingOrder3 = SortingOrder(def2);
            return sortingOrder2 - sortingOrder3;
        });
    }

    private void CreateBuildingButtons(BuildingType buildingType1, BuildingType2 buildingType2) {

        // Every pooled button is detached first, so each one can be reparented into whichever
        // column its definition lands in this time.
        foreach(var b in buildingsButtons) {
            TransformUtils.AssignParent(b.transform, null);
        }

        var buildingDefinitions = buildingsHandler.GetDefinitionsOfType2(buildingType2);

        // Sorting before the loop means base definitions claim columns in tier order and each
        // column's buttons stack in the same order.
        SortBuildingDefs(buildingDefinitions);


        // Fetched once for the loop; an unknown definition is still listed if one of these
        // containers has already chosen its ID.
        IEnumerable<BuildingResearchContainer> preAllContainers = researchHandler.GetAllBuildingContainersInTiers(true);
        int buttonI = 0;
        int columnI = 0;
        for (int i = 0; i < buildingDefinitions.Count; i++) {
            var def = buildingDefinitions[i];
            // Locked definitions and fake action-only definitions never get a button.
            if (def.IsLocked() || def.isFakeForAction) {
                continue;
            }
            var knowledgeOf = researchHandler.HasKnowledgeOf(def);
            // With a controller, only known definitions are listed; with other input, an unknown
            // one is listed only when a research container has already chosen it.
            if (
                StaticInput.CurrentInputSystem == InputSystem.Controller
                && !knowledgeOf
            ) {
                continue;
            }

            if(!knowledgeOf) {
                bool someOtherContainerContainsIt = 
                    preAllContainers.Any(
                        (container) => 
                            container.AlreadyChosen
                            &&
                            container.ChosenDefID == def.ID
                    );
                if (!someOtherContainerContainsIt) {
                    continue;
                }
            }

            BuildingViewer_BuildingColumn column;
            // A base definition takes the next column. An upgrade joins the column whose base
            // definition appears anywhere in its upgrade chain, falling back to the first column
            // with a warning when none matches.
            if (!def.IsAnUpgrade()) {
                column = GetOrAdd(columnI++, buildingsColumns, buildingColumnPrefab, buildingButtonsPivot);
                column.name = "Building_Column_" + def.name;
                column.ContainedBaseDef = def;
            }
            else {
                var set = new HashSet<BuildingDefinition>();
                def.RecursiveGetWholeUpgradeChain(set);
                column = buildingsColumns.FirstOrDefault<BuildingViewer_BuildingColumn>(col => set.Any(bDef => col.ContainedBaseDef == bDef));
                if (column == null) {
                    Cat.Debug.LogWarning("Building column could not be found for bdef "+def.name+". Prolly no upgrade prior?");
                    column = buildingsColumns[0];
                }
            }


            var buildingButton = GetOrAdd(buttonI++, buildingsButtons, buildingButtonPrefab, column.BuildingsPivot);
            var buildingTr = buildingButton.transform;
            TransformUtils.AssignParent(buildingTr, column.BuildingsPivot);
            // Buttons stack by 72 per sibling slot from a 36 offset: sibling index 0 sits at y 36
            // and index 2 at y 180.
            buildingTr.localPosition = new Vector3(0, 36 + buildingTr.GetSiblingIndex()*72, 0);
            buildingButton.name = "Building_Button_" + def.name;
            buildingButton.SetBuildingDefinition(def);
            buildingButton.viewer = this;
        }
        // buttonI and columnI are the counts actually used, so Show hides pooled buttons and
        // columns left over from a longer previous list.
        Show(buildingsButtons, buttonI);
        Show(buildingsColumns, columnI);
    }
    /// <summary>
    /// SortBy(tierSlotIndex, tierIndex) computes 100×(1+slot) + 10000×(1+tier). Tier 0 slot 2 gives
    /// 300 + 10000 = 10300, and tier 1 slot 0 gives 100 + 20000 = 20100, so tier decides while slot
    /// indexes stay below 100.
    /// </summary>
    private static int SortingOrder(BuildingDefinition def) {
        int tierIndex = def.tierIndex;
        int tierSlotIndex = def.tierSlotIndex;
        return SortBy(new int[] { tierSlotIndex, tierIndex });
    }
    /// <summary>
    /// Argument i is shifted by one and scaled by 100 to the power i+1; the sum is built as a float
    /// and truncated to int.
    /// </summary>
    private static int SortBy(params int[] pars) {
        float num = 0f;
        for (int i = 0; i < pars.Length; i++) {
            num += Mathf.Pow(100, i + 1) * (1 + pars[i]);
        }
        return (int)num;
    }

    /// <summary>
    /// Returns pool entry i, instantiating one prefab copy when i equals the pool size. Callers
    /// must pass consecutive indexes, since only one entry is added per call.
    /// </summary>
    private T GetOrAdd<T>(int i, List<T> list, GameObject prefab, Transform pivot) where T : Component {
        if (i >= list.Count) {
            // Instantiating while keeping world position can alter local scale under a scaled
            // parent, so scale is reset to one.
            var instance = UnityEngine.Object.Instantiate(prefab, pivot, true);
            instance.transform.localScale = Vector3.one;
            list.Add(instance.GetComponent<T>());
        }
        return list[i];
    }

    /// <summary>
    /// Activates the first n entries and deactivates the rest; n must not exceed the pool size.
    /// </summary>
    private void Show<T>(List<T> list, int n) where T: MonoBehaviour {
        for (int i = 0; i < n; i++) {
            list[i].SetActive(true);
        }
        for (int i = n; i < list.Count; i++) {
            list[i].SetActive(false);
        }
    }
    
    /// <summary>
    /// Stores the type-1 and rebuilds its type-2 row before any default type-2 opens, because
    /// SelectBuildingType2 builds its list from currentBuildingType1.
    /// </summary>
    public void SelectBuildingType(BuildingType buildingType1) {
        currentBuildingType1 = buildingType1;
        CreateBuildingType2Buttons(buildingType1);

        SelectedType1 = buildingType1;

        // Sampled before entering the choosing phase, to tell a type-1 switch (true) from a first
        // opening (false).
        bool wasChoosing = buildingPlacementHandler.IsChoosingBuilding();
        buildingPlacementHandler.EnterPhaseChoosingBuilding();

        foreach (var button in buildingType1Buttons) {
            button.KeepPressed(button.buildingType1 == buildingType1);
        }
        
        bool selectDefault = false;
        if (wasChoosing && SELECT_DEFAULT_ON_CHANGE) {
            selectDefault = true;
        }
        if (!wasChoosing && SELECT_DEFAULT_AT_FIRST_OPENING) {
            selectDefault = true;
        }
        if (StaticInput.CurrentInputSystem == InputSystem.Controller) {
            selectDefault = false;
        }
        // The default is the first subtype in the helper's list with a known definition; if none
        // is known, nothing opens.
        if (selectDefault) {
            var list = BuildingTypesHelper.GetBuildingType2ListFor(buildingType1);
            foreach (var item in list) {
                var defs = buildingsHandler.GetDefinitionsOfType2(item);
                bool knowledge = defs.Count((BuildingDefinition def) => researchHandler.HasKnowledgeOf(def)) > 0;
                if (knowledge) {
                    SelectBuildingType2(item);
                    break;
                }
            }
        }



        // The type-2 row is shown and focused whether or not a default was opened.
        type2HidingMenu.SetPhaseShown();
        StaticInput.ForceInGameStartFocusOn(type2Focus);
    }

    public void SelectBuildingType2(BuildingType2 buildingType2) {
        canChooseBuildings = true;

        // Relies on SelectBuildingType having already set currentBuildingType1.
        CreateBuildingButtons(currentBuildingType1, buildingType2);
        SelectedType2 = buildingType2;
        
        foreach (var button in buildingType2Buttons) {
            button.KeepPressed(button.buildingType2 == buildingType2);
        }
        
        buildingsHidingMenu.SetPhaseShown();
        StaticInput.ForceInGameStartFocusOn(buildingsFocus);
    }

    /// <summary>
    /// Hides both selection lists, shows the removal area, marks only the chosen button as pressed
    /// and passes the definition to the placement handler.
    /// </summary>
    public void SelectBuilding(BuildingDefinition buildingDefinition) {
        canChooseBuildings = false;
        
        type2HidingMenu.SetPhaseHidden();
        buildingsHidingMenu.SetPhaseHidden();
        removalAreaHidingMenu.SetPhaseShown();

        foreach (var button in buildingsButtons) {
            button.KeepPressed(button.buildingDefinition == buildingDefinition);
        }

        buildingPlacementHandler.SelectBuilding(buildingDefinition,false);
        buildingDefinition.SetIsNovelOption(false);
        RefreshButtons();

        BuildingPlacementHandler.SkipFrameDuringInteractions = 3;

        StaticInput.ForceInGameStopFocusOn(buildingsFocus);
        if (StaticInput.CurrentInputSystem == InputSystem.Controller) {
            buildingPlacementHandler.RefreshPostBuildingChoice();
        }
    }

    /// <summary>
    /// Accepts every terrain; ShowOnTerrain ignores the terrain as well.
    /// </summary>
    public bool CanShowAt(MapTerrain selectedTerrain) {
        return true;
    }

    /// <summary>
    /// Opens the menu preset to type-1 Dwelling and type-2 Dwelling_PipsBasic, then rebuilds the
    /// type-1 buttons.
    /// </summary>
    public void ShowOnTerrain(MapTerrain selectedTerrain) {
        
        SetPhaseShown(false);

        type2HidingMenu.SetPhaseHidden();
        buildingsHidingMenu.SetPhaseHidden();

        SelectBuildingType(BuildingType.Dwelling);
        SelectBuildingType2(BuildingType2.Dwelling_PipsBasic);

        CreateBuildingType1Buttons();
    }

    /// <summary>
    /// Hides the menu itself only during play time, but always clears every pressed state and hides
    /// all three sub-menus.
    /// </summary>
    public void Close() {
        if (Game.I.IsPlayTime()) {
            SetPhaseShown(false);
        }

        canChooseBuildings = false;

        foreach(var button in buildingType1Buttons) {
            button.KeepPressed(false);
        }

        foreach (var button in buildingType2Buttons) {
            button.KeepPressed(false);
        }

        foreach (var button in buildingsButtons) {
            button.KeepPressed(false);
        }
        
        type2HidingMenu.SetPhaseHidden();
        buildingsHidingMenu.SetPhaseHidden();
        removalAreaHidingMenu.SetPhaseHidden();
    }

    /// <summary>
    /// Steps back from the building list to the type-2 row: buildings are hidden and type-2 presses
    /// cleared, while the row itself stays shown.
    /// </summary>
    public void HideBuildings() {
        canChooseBuildings = false;

        foreach (var button in buildingType2Buttons) {
            button.KeepPressed(false);
        }

        buildingsHidingMenu.SetPhaseHidden();
    }

    private void DetectActions() {
        // Back climbs one level per press, checked deepest first: from the building list to the
        // type-2 row, or from the type-2 row to the type-1 buttons. Each branch returns so the
        // same press is not handled again below.
        if (StaticInput.InputDown(GameInput.back)) {

            if (
                !mainHidingMenu.IsPhase(HidingMenuPhase.HIDDEN)
                &&
                buildingsHidingMenu.IsPhase(HidingMenuPhase.SHOWN)
                &&
                StaticInput.lastFocusGroup == buildingsFocus
            ) {
                //we have buildings shown
                HideBuildings();
                StaticInput.ForceInGameStartFocusOn(type2Focus);

                Game.I.buildingInfo.HideAndDeselect();

                return;
            }
            else if (
                !mainHidingMenu.IsPhase(HidingMenuPhase.HIDDEN) &&
                type2HidingMenu.IsPhase(HidingMenuPhase.SHOWN) &&
                StaticInput.lastFocusGroup == type2Focus
            ) {
                //we have type2 shown

                type2HidingMenu.SetPhaseHidden();

                foreach (var button in buildingType1Buttons) {
                    button.KeepPressed(false);
                }

                StaticInput.ForceInGameStartFocusOn(type1Focus);

                return;
            }

        }


        if (StaticInput.CurrentInputSystem == InputSystem.Controller) {
            type2HidingMenu.customSpeed = 10f;
            buildingsHidingMenu.customSpeed = 10f;
        }

        // Back or up from the below-buttons group collapses the game log, unpresses both log
        // toggles and returns focus to the previous group on the stack; down from the type-1 row
        // pushes the below-buttons group.
        if (belowButtonsFocus.enabled && !StaticInput.BlockPostSwitch) {
            if (StaticInput.InputDown(GameInput.back) || StaticInput.InputDown(GameInput.moveUp)) {
                Game.I.gameLogGUI.toggleActionButton.OverrideStatus(false);
                Game.I.gameLogGUI.toggleActionButton_Controller.OverrideStatus(false);
                Game.I.gameLogGUI.ShowWholeLog(false);
                StaticInput.RevertToLastInStack();
            }
        }
        if (type1Focus.enabled && !StaticInput.BlockPostSwitch) {
            if (StaticInput.InputDown(GameInput.moveDown)) {
                StaticInput.AddToStackAndFocus(belowButtonsFocus);
            }
        }
        // showing decides whether the open-building-menu shortcut is checked. It is off while the
        // placement handler is choosing a building or a position, or while a tutorial other than
        // Building_Type_Chosen_Research is up, but forced on whenever the type-1 focus group is
        // active.
        bool showing = !mainHidingMenu.IsHidden() && !mainHidingMenu.IsPhase(HidingMenuPhase.HIDDEN);
        if (Game.I.BuildingPlacementHandler.IsChoosingBuilding()) {
            showing = false;
        }
        if (Game.I.BuildingPlacementHandler.IsChoosingPosition()) {
            showing = false;
        }
        if (Game.I.tutorialController.IsCurrentlyShowing() && Game.I.tutorialController.CurrentTutorialInstance.tutorialTrigger != TutorialTrigger.Building_Type_Chosen_Research) {
            showing = false;
        }
        if (type1Focus.enabled) {
            showing = true;
        }
        if (showing) {
            StaticInput.CheckFocusChange(GameInput.openBuildingMenuLast, type1Focus);
        }
    }

    private void PrevType() {
        SelectBuildingType(CycleType(currentBuildingType1, -1));
    }
    private void NextType() {
        SelectBuildingType(CycleType(currentBuildingType1, 1));
    }
    /// <summary>
    /// Steps through enum values by delta, wrapping from the button count to Food and from below
    /// zero to the last button, and skips buttons that cannot be interacted with; enum values are
    /// used as indexes into buildingType1Buttons. If the walk reaches fromType and that button is
    /// not interactable either, it logs an error and returns fromType.
    /// </summary>
    private BuildingType CycleType(BuildingType fromType, int delta) {
        BuildingType buildingType = fromType;
        while (true) {
            buildingType = (BuildingType)((int)buildingType + delta);
            if ((int)buildingType == buildingType1Buttons.Count) {
                buildingType = BuildingType.Food;
            }
            if ((int)buildingType < 0) {
                buildingType = (BuildingType)(buildingType1Buttons.Count - 1);
            }
            if (!buildingType1Buttons[(int)buildingType].CanInteract()) {
                if (buildingType != fromType) {
                    continue;
                }
                Cat.Debug.LogError("NOTHING WAS INTERACTABLE during CycleType, revert to the previous");
            }
            break;
        }
        return buildingType;
    }

    /// <summary>
    /// Leaves only the Scale type-1 button interactable; the others stay disabled until
    /// SetAllAvailable.
    /// </summary>
    public void SetOnlyScienceAvailable() {
        for (int i = 0; i < buildingType1Buttons.Count; i++) {
            var button = buildingType1Buttons[i];
            if (button.buildingType1 != BuildingType.Scale) {
                button.SetInteractable(false);
            }
        }
    }

    public void SetAllAvailable() {
        for (int i = 0; i < buildingType1Buttons.Count; i++) {
            var button = buildingType1Buttons[i];
            button.SetInteractable(true);
        }
    }
}
