/*
 * Drives one node of the research tree UI for a building research container. AssignContainer links
 * the container. After that, UpdateState and the Set* state methods reset flags with CleanState,
 * set sprites, tints, button interactivity and upgrade icons, then push the flags to child widgets
 * through ApplyState. Clicking a reachable node either makes its building the current research or,
 * when the container still needs a choice, runs a coroutine that picks a valid option, plays a
 * cycling animation and commits it. An optional upgrade instance sits at a fixed offset and is
 * shown or hidden according to this node's state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ResearchTreeInstance_Tree : BaseResearchTreeInstance
{
    /// <summary>
    /// Written only by the Set* methods; PerformLogic, CanShowInfo, ShouldAutoShowChoice and the
    /// Is* queries read it.
    /// </summary>
    public ResearchTreeInstanceState state = ResearchTreeInstanceState.None;

    public int slotIndex;
    /// <summary>
    /// Set by AssignContainer; UpdateState, the state methods and CurrentDefinition dereference it,
    /// so it must be assigned before they run.
    /// </summary>
    private BuildingResearchContainer researchContainer;

    /// <summary>
    /// Optional second node for the same container, kept at ResearchTree.UpgradedBuildingOffset by
    /// RefreshInstancePosition and shown or hidden by this node's state methods.
    /// </summary>
    private ResearchTreeInstance_Tree upgradeInstance;
    public BuildingResearchContainer Container => researchContainer;
    public ResearchTier Tier => CurrentDefinition.tier;

    [Header("References")]
    public Image unknownImage;
    public HiddenPathUI hiddenPathUI;
    public ToggledIcon upgradeIcon;
    public GameDefListUI possibleProductionList;
    public GameDefListUI requiredJobUIs;
    public GameDefListUI jobCostUI;
    public GameObject WIPDemo;
    public GameObject pointsIndicatorPrefab;
    public Transform pointsIndicatorPivotTr;
    public ResearchTreePoints_Indicator pointsIndicator;
    public ResearchRequirementsIcon RequirementsIcon;

    /// <summary>
    /// Follows the container, so it changes once the container's choice is selected.
    /// </summary>
    public override BuildingDefinition CurrentDefinition => researchContainer.CurrentDefinition;

    public ResearchTreeInstance_Tree UpgradeInstance => upgradeInstance;

    public bool isAtHalf;
    
    /// <summary>
    /// When true, ShowChoiceCO opens the choice message for the player instead of running the
    /// random choice.
    /// </summary>
    private static bool USE_MANUAL_CHOICE_WITH_SELECTION = false;
    // Try to have it at 'true' by default. It is awesome and reduces a click.
    private static bool AUTO_CHOOSE_WHEN_REACHED = true;
    
    /// <summary>
    /// False while no container is assigned.
    /// </summary>
    public bool IsChoiceToBeChosen => researchContainer != null && researchContainer.IsChoiceToBeChosen();

    public bool IsChoiceChosen => researchContainer != null && researchContainer.AlreadyChosen;
    
    /// <summary>
    /// Creates the points indicator under its pivot with unit scale and zero local offset, then
    /// applies the cleared state so the preview, job lists and cost list start hidden.
    /// </summary>
    public override void Initialise(ResearchTree researchTree)
    {
        base.Initialise(researchTree);
        
        upgradeIcon.Hide();
        hiddenPathUI.Hide();
        
        pointsIndicator = Instantiate(pointsIndicatorPrefab).GetComponent<ResearchTreePoints_Indicator>();
        Transform TR = pointsIndicator.transform;
        TR.SetParent(pointsIndicatorPivotTr);
        TR.localScale = Vector3.one;
        TR.localPosition = Vector3.zero;
        
        CleanState();
        ApplyState();
    }
    /// <summary>
    /// The container is assigned before UpdateState because UpdateState reads it. Passing 0 points
    /// still adds overflow points if this building is being researched.
    /// </summary>
    public void AssignContainer(BuildingResearchContainer rc)
    {
        researchContainer = rc;
        UpdateState();
        hiddenPathUI.AssignContainer(researchContainer);
        SetCurrentPoints(0);
    }

    // Store the next index of the container, if there are two options being the same container
    public void AssignUpgradeInstance(ResearchTreeInstance_Tree upgradeInstance)
    {
        this.upgradeInstance = upgradeInstance;
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(true);
        }
    }

    private bool HasNextUpgradeInstance()
    {
        // An upgrade instance whose definition is still locked counts as absent.
        return ObjectUtils.NotNull(upgradeInstance) && !upgradeInstance.CurrentDefinition.IsLocked();
    }

    /// <summary>
    /// A click that just opened info does nothing more. A reachable node with a pending choice
    /// starts the choice; a reachable node without one becomes the current research, except during
    /// pass-turn time. Other states are ignored.
    /// </summary>
    public override void PerformLogic(bool isOn)
    {
        base.PerformLogic(isOn);
        if (justShownInfo)
        {
            return;
        }

        if (IsChoiceToBeChosen)
        {
            if (state == ResearchTreeInstanceState.REACHABLE)
            {
                PerformShowChoice();
            }
        }
        else
        {
            if (state == ResearchTreeInstanceState.REACHABLE && !Game.I.IsAnyPassTurnTime())
            {
                researchTree.SetCurrentResearchingBuilding(CurrentDefinition);
            }
        }
    }

    /// <summary>
    /// isShowingChoice stops a second choice coroutine from starting while one runs; it is cleared
    /// when the coroutine ends or in OnDisable.
    /// </summary>
    private void PerformShowChoice()
    {
        if (isShowingChoice)
        {
            return;
        }

        isShowingChoice = true;
        StartCoroutine(ShowChoiceCO());
    }

    private bool isShowingChoice;
    private Coroutine swapCo;

    /// <summary>
    /// The manual path only opens the message and finishes at once; the automatic path waits for
    /// the whole random choice and its animation.
    /// </summary>
    public IEnumerator ShowChoiceCO()
    {
        if (USE_MANUAL_CHOICE_WITH_SELECTION)
        {
            Game.I.researchChoiceMessage.ShowChoices();
        }
        else
        {
            // Automatic choice
            yield return PerformRandomChoiceCO();
        }

        isShowingChoice = false;
    }

    /// <summary>
    /// Picks the final option before any animation, so the pulses are only visual. The node stays
    /// non-interactable from the start until the choice is committed.
    /// </summary>
    private IEnumerator PerformRandomChoiceCO()
    {
        // Logic
        SetInteractable(false, false);

        // Random starting index into the container's options; in the tutorial scene it is replaced
        // by the index of the HunterHut option.
        var finalChoiceIndex = CRandom.I.Int(0, researchContainer.NChoices, true);

        if (DConfig.I.researchRandomizerVerbose)
        {
            Debug.Log($"ResearchRandomizer: Performing random choice for " +
                      $"{researchContainer.GetAllUnlockedDefinitions().ToJoinedString()}: {finalChoiceIndex}");
        }

        if (Config.IN_TUTORIAL_SCENE)
        {
            finalChoiceIndex = researchContainer.GetAllUnlockedDefinitions().FindIndex(x => x.name == "HunterHut");
        }

        // Make sure the choice is valid
        var defs = this.Container.GetAllUnlockedDefinitions();
        try
        {
            // Repeats the Loop step over the range 0 to NChoices-1 while the research handler
            // would reject defs at the current index as a container choice; 100 is passed as the
            // cap.
            Code.SafeDoWhile(() =>
            {
                finalChoiceIndex.Loop(1, 0, researchContainer.NChoices - 1);
            }, () => !Game.I.researchHandler.CouldSelectAsContainerChoice(defs[finalChoiceIndex], true), 100);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"EXCEPTION: {ex}");
            Debug.LogError($"ERROR while trying to choose for container {Container}: safe cycle reached? Fallback to the first one for now");
            // fallback for now, just set whatever choice of the container and enable it regardless of the reqs
            var obj = researchContainer.GetAllUnlockedDefinitions().FirstOrDefault();
            if (obj != null)
            {
                finalChoiceIndex = researchContainer.GetAllUnlockedDefinitions().IndexOf(obj);
            }
        }

        // Force choices depending on elders (ctpType wants to override a choice on a position.)
        foreach (ChangeBuildingElderTrait elderTrait in Game.I.elderDefinitionHandler.GetTraitsFast<ChangeBuildingElderTrait>())
        {
            foreach (var traitPair in elderTrait.List)
            {
                if (string.Equals(Container.GetFirstDefinition().researchUsageTag, traitPair.ResearchTagOverride,
                        StringComparison.OrdinalIgnoreCase))
                {
                    var overrideIndex = researchContainer.GetAllUnlockedDefinitions().IndexOf(traitPair.ChosenBuilding);
                    if (overrideIndex >= 0)
                    {
                        finalChoiceIndex = overrideIndex;
                    }
                    else
                    {
                        Debug.LogError($"Set wrong final choice as {traitPair.ChosenBuilding.name} " +
                                       $"could not be found in the {traitPair.ResearchTagOverride} research section");
                    }
                }
            }
        }

        // With the fast pass-turn flag set, the whole cycling animation is skipped and only the
        // confirmation pulse plays.
        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
        {
            var currentIndex = 0;
            // Each pulse waits 10% longer than the last, e.g. a 0.1 s start gives 0.1, 0.11, 0.121
            // s.
            var waitTime = GConfig.I.ResearchChoiceWait;
            // First we need to pulsate x times just for looks
            for (int i = 0; i < GConfig.I.ResearchChoicePulses; i++)
            {
                yield return new WaitForSeconds(waitTime);

                waitTime *= 1.100f;
                // currentIndex wraps to 0 at NChoices, so the squash walks the options in a ring.
                currentIndex++;
                if (currentIndex >= researchContainer.NChoices)
                {
                    currentIndex = 0;
                }

                if (unknownImage != null && buttonImage != null)
                {
                    SquashIt(unknownImage, buttonImage);
                }
            }

            // Animation
            while (finalChoiceIndex != currentIndex)
            {
                yield return new WaitForSeconds(waitTime);
                currentIndex++;
                if (currentIndex >= researchContainer.NChoices)
                {
                    currentIndex = 0;
                }

                if (unknownImage != null && buttonImage != null)
                {
                    SquashIt(unknownImage, buttonImage);
                }
            }

            yield return new WaitForSeconds(waitTime);
        }
        
        // Hidden here so the committed definition's preview can show after the instances update.
        unknownImage.enabled = false;
        
        // As feedback of a confirmed choice, pulse material is performed!
        StartCoroutine(PulseMaterialCO(backgroundImage, PulseColor.WHITE,  PulseColor.NONE, 0, 1,true));
        yield return PulseMaterialCO(buttonImage, PulseColor.WHITE,  PulseColor.NONE, 0, 1,true);

        // One-based value, as in the choice message. All instances refresh before this node
        // re-reads its Agepedia and requirements state.
        researchContainer.SelectChoice(finalChoiceIndex + 1, false);
        Game.I.researchTree.UpdateInstances();
        UpdateState();
        
        SetInteractable(true, false);
    }

    /// <summary>
    /// While a choice is pending, the hidden-path overlay and the unknown image stand in for the
    /// preview. Otherwise the current definition's preview is shown, and previewActive records that
    /// for ApplyState.
    /// </summary>
    private void SetSpriteForDefinition()
    {
        hiddenPathUI.Show(IsChoiceToBeChosen);
        
        if (IsChoiceToBeChosen)
        {
            unknownImage.enabled = true;
        }
        else
        {
            unknownImage.enabled = false;
            
            // Preview
            previewActive = true;
            preview.SetPreview(CurrentDefinition, false, true);
        }
    }
    
    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so the flag is reset here to let a later
    /// click start the choice again.
    /// </summary>
    private void OnDisable()
    {
        if (isShowingChoice)
        {
            isShowingChoice = false;
        }
    }

    /// <summary>
    /// Caches the child Agepedia activator, including inactive children, on first use. The Agepedia
    /// link is off while a choice is pending. The requirements icon shows only for an unknown
    /// building with no pending choice and missing requirements, but it is assigned whenever the
    /// building is unknown.
    /// </summary>
    public void UpdateState()
    {
        if (agep.isNull)
        {
            agep.Set(GetComponentInChildren<ActivateAgepedia>(true));
        }

        agep.reference.enabled = !researchContainer.IsChoiceToBeChosen();
        agep.reference.def = CurrentDefinition;
        var showSmallRequirementsIcon = !Game.I.researchHandler.HasKnowledgeOf(CurrentDefinition);
        RequirementsIcon.SetActive(showSmallRequirementsIcon 
                                   && !researchContainer.IsChoiceToBeChosen()
                                   && CurrentDefinition.HasMissingRequirements());
        if (showSmallRequirementsIcon)
        {
            RequirementsIcon.Assign(CurrentDefinition);
        }
    }

    /// <summary>
    /// Lazily filled cache of the child ActivateAgepedia.
    /// </summary>
    private Ref<ActivateAgepedia> agep;
    private bool previewActive;

    /// <summary>
    /// Resets the visibility flags and the unknown-image and button tints (SetLockedButVisible
    /// lowers their alpha), so each state method starts from the same baseline.
    /// </summary>
    private void CleanState()
    {
        previewActive = false;
        possibleProductionlistActive = false;
        bType2IconActive = false;
        requiredJobUIsActive = false;
        jobCostUIActive = false;
        unknownImage.color = ColorHelper.Rope;
        buttonImage.color = Color.white;
    }

    /// <summary>
    /// Pushes the flags to the widgets; either debug flag forces the production list on regardless
    /// of its flag.
    /// </summary>
    private void ApplyState()
    {
        preview.SetActive(previewActive);
        possibleProductionList.SetActive(possibleProductionlistActive || DConfig.I.testResearchRequirements || DConfig.I.testSSCuring);
        requiredJobUIs.SetActive(requiredJobUIsActive);
        jobCostUI.SetActive(jobCostUIActive);
    }

    private bool possibleProductionlistActive = false;
    private bool bType2IconActive = false;
    private bool requiredJobUIsActive = false;
    private bool jobCostUIActive = false;
    
    /// <summary>
    /// Set after the first ShowDefinitionDetails call. Lists are filled only before that, so later
    /// calls only toggle visibility and keep the first contents.
    /// </summary>
    private bool assignedOnce = false;

    /// <summary>
    /// Skipped while a choice is pending. Non-dwelling buildings list their outputs. One worker
    /// icon is added per minimum worker, e.g. neededWorkersMin 3 gives three icons. Class buildings
    /// also add the class icon and list the resource types of its training cost.
    /// </summary>
    private void ShowDefinitionDetails()
    {
        if (IsChoiceToBeChosen)
        {
            return;
        }

        if (CurrentDefinition.IsPipDwelling() == false)
        {
            possibleProductionlistActive = true;
            if (!assignedOnce)
            {
                possibleProductionList.AssignList(CurrentDefinition.AllOutputDefinitions);
            }
        }
        else
        {
            possibleProductionlistActive = false;
        }
       

        requiredJobUIsActive = CurrentDefinition.neededWorkersMin > 0;

        if (!assignedOnce)
        {
            requiredJobUIs.Clear();
            for (var i = 0; i < CurrentDefinition.neededWorkersMin; i++)
            {
                requiredJobUIs.Add(CurrentDefinition.WorkerDefinition, true);
            }
        }

        if (CurrentDefinition.IsClassBuilding())
        {
            if (!assignedOnce)
            {
                requiredJobUIs.Add(CurrentDefinition.Class, true);
            }

            jobCostUIActive = true;
            if (!assignedOnce)
            {
                jobCostUI.AssignList(CurrentDefinition.Class.trainingCost.Resources.ConvertAll(x => x.type));
            }
        }

        assignedOnce = true;
    }

    public void SetDiscovered()
    {
        CleanState();
        
        // With all buildings unlocked by test config, a pending choice is resolved to the first
        // option (value 1) so the node has a definition to show.
        if (TConfig.I.allBuildingsUnlocked && IsChoiceToBeChosen)
        {
            // small hack to make sure the container is 'visually discovered' since its choice also not appear
            researchContainer.SelectChoice(1, false);
        }

        state = ResearchTreeInstanceState.DISCOVERED;
        ShowButton();
        SetSpriteForDefinition();
        SetColor(Color.white);
        backgroundImage.sprite = researchTree.spriteDiscovered;
        backgroundImage.SetActive(true);
        buttonImage.overrideSprite = researchTree.borderDiscovered;
        SetButtonEnabled(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderDiscovered;
        // This is the only state that shows the upgrade icon switched on and reveals the upgrade
        // instance; the reachable, researching, future-reachable and hidden states switch it off
        // and hide the instance.
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(true);
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Show();
            }
        }
        ShowDefinitionDetails();
        ApplyState();
    }

    /// <summary>
    /// Reachable is the state in which PerformLogic acts; the button is enabled and the tooltip key
    /// set by other states is cleared.
    /// </summary>
    public void SetReachable()
    {
        CleanState();
        state = ResearchTreeInstanceState.REACHABLE;
        ShowButton();
        SetSpriteForDefinition();
        SetColor(Color.white);
        backgroundImage.sprite = researchTree.spriteReachable;
        backgroundImage.SetActive(true);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderReachable;
        SetButtonEnabled(true);
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(false);
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }

        ShowDefinitionDetails();
        autoTooltipKey = string.Empty;
        ApplyState();
    }

    /// <summary>
    /// True only when auto-choose is on, the tree is open (unless skipOpen), a choice is pending
    /// and not yet chosen, the node is reachable, active and enabled, and its fifth ancestor is its
    /// parent's last child.
    /// </summary>
    public bool ShouldAutoShowChoice(bool skipOpen = false)
    {
        if (!AUTO_CHOOSE_WHEN_REACHED)
        {
            return false;
        }

        // Is the options window open?
        if (!skipOpen && Game.I.researchTree.IsOpen == false)
        {
            return false;
        }

        if (!IsChoiceToBeChosen || !isActiveAndEnabled)
        {
            return false;
        }

        if (IsChoiceChosen)
        {
            return false;
        }
        
        if (!IsReachable())
        {
            return false;
        }

        // Any sibling position of the fifth ancestor other than last returns false.
        var tr = gameObject.transform.parent.parent.parent.parent.parent;
        var siblingIndex = tr.GetSiblingIndex();
        if (siblingIndex != tr.parent.childCount - 1)
        {
            return false;
        }

        if (gameObject.activeInHierarchy == false)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Same visuals as discovered but with researching sprites, the button disabled and the upgrade
    /// icon off.
    /// </summary>
    public void SetResearching()
    {
        CleanState();
        state = ResearchTreeInstanceState.RESEARCHING;
        ShowButton();
        SetSpriteForDefinition();
        SetColor(Color.white);
        backgroundImage.sprite = researchTree.spriteResearching;
        backgroundImage.SetActive(true);
        SetButtonEnabled(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderResearching;
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(false);
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }
        ShowDefinitionDetails();
        ApplyState();
    }

    public void SetFutureReachable()
    {
        // An unreachable container has its chosen index reset to 0, with a warning, before the
        // visuals are set.
        if (Container.ChosenIndex > 0)
        {
            Debug.LogWarning($"Forcing chosen index to 0 for {Container} as it is unreachable!");
            Container.ChosenIndex = 0;
        }
        CleanState();
        state = ResearchTreeInstanceState.FUTURE_REACHABLE;
        ShowButton();
        // RESEARCHES_ARE_HIDDEN picks the generic unknown sprite over the real preview and skips
        // the tooltip key.
        if (RESEARCHES_ARE_HIDDEN)
        {
            SetSprite(Game.I.researchTree.unknownSprite);
            SetColor(Color.white);
        }
        else
        {
            autoTooltipKey = "research_tree_instance_futurereachable";
            SetSpriteForDefinition();
            SetColor(Color.white);
        }

        SetButtonEnabled(IsChoiceToBeChosen && IsReachable());
        backgroundImage.sprite = researchTree.spriteUndiscovered;
        backgroundImage.SetActive(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderUndiscovered;
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(false);
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }
        ApplyState();
    }

    /// <summary>
    /// Like SetFutureReachable, but it hides the button and leaves the container's chosen index and
    /// the tooltip key untouched.
    /// </summary>
    public void SetHidden()
    {
        CleanState();
        state = ResearchTreeInstanceState.HIDDEN;
        HideButton();
        if (RESEARCHES_ARE_HIDDEN)
        {
            SetSprite(Game.I.researchTree.unknownSprite);
            SetColor(Color.white);
        }
        else
        {
            SetSpriteForDefinition();
            SetColor(Color.white);
        }
        SetButtonEnabled(IsChoiceToBeChosen && IsReachable());
        backgroundImage.sprite = researchTree.spriteUndiscovered;
        backgroundImage.SetActive(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderUndiscovered;
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Show();
            upgradeIcon.SetOn(false);
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }
        ApplyState();
    }

    private Button btn;

    /// <summary>
    /// Sets both interactable and enabled on the Button, fetched and cached on first use.
    /// </summary>
    private void SetButtonEnabled(bool choice)
    {
        if (btn == null)
        {
            btn = GetComponent<Button>();
        }

        btn.interactable = choice;
        btn.enabled = choice;
    }
    
    /// <summary>
    /// Black tint over the unknown sprite, no upgrade icon; of the state methods, only this one
    /// hides the points indicator.
    /// </summary>
    public void SetLocked()
    {
        CleanState();
        HideButton();
        state = ResearchTreeInstanceState.LOCKED;
        SetSprite(Game.I.researchTree.unknownSprite);
        SetColor(Color.black);
        backgroundImage.sprite = researchTree.spriteUndiscovered;
        backgroundImage.SetActive(false);
        SetButtonEnabled(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderUndiscovered;
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Hide();
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }
        pointsIndicator.Hide();
        ApplyState();
    }
    
    // This is a different visual of being locked. This one shows actual sprites.
    
    private UnityEngine.Sprite unlockIcon;
    public bool completelyHidden;

    /// <summary>
    /// Shares the LOCKED state but shows the button and the real preview in black, with an Unlock
    /// icon (cached after the first lookup) in the unknown image; the WIP demo marker follows the
    /// demo config.
    /// </summary>
    public void SetLockedButVisible()
    {
        CleanState();
        ShowButton();
        state = ResearchTreeInstanceState.LOCKED;
        autoTooltipKey = "research_tree_instance_locked";
        SetSpriteForDefinition();
        SetColor(Color.black);
        backgroundImage.sprite = researchTree.spriteUndiscovered;
        backgroundImage.SetActive(false);
        SetButtonEnabled(false);
        buttonImage.overrideSprite = null;
        buttonImage.sprite = researchTree.borderUndiscovered;
        if (unlockIcon == null) unlockIcon = SpritesHandler.Instance.GetBuildingUnlockIcon("Unlock");
        unknownImage.sprite = unlockIcon;
        
        // The 0.6 alpha applies to both the rope-coloured unlock icon and the white border;
        // CleanState restores both on the next state change.
        var tempRatio = 0.6f;
        var iconCol = ColorHelper.Rope;
        iconCol.a = tempRatio;
        unknownImage.color = iconCol;
        buttonImage.color = new Color(1, 1, 1, tempRatio);
        
        if (HasNextUpgradeInstance() || Container.IsAnUpgrade())
        {
            upgradeIcon.Hide();
            if (HasNextUpgradeInstance())
            {
                upgradeInstance.Hide();
            }
        }
        
        WIPDemo.SetActive(GConfig.I.demoEnabled);
        ApplyState();
        
    }

    public bool IsStateHidden()
    {
        return state == ResearchTreeInstanceState.HIDDEN;
    }

    public bool IsResearching()
    {
        return state == ResearchTreeInstanceState.RESEARCHING;
    }

    public bool IsReachable()
    {
        return state == ResearchTreeInstanceState.REACHABLE;
    }

    public bool IsDiscovered()
    {
        return state == ResearchTreeInstanceState.DISCOVERED;
    }

    /// <summary>
    /// Reachable nodes get the research cursor. With an upgrade instance, this node takes the
    /// upgrade's sibling index; for adjacent siblings that swaps their draw order, and Exit swaps
    /// them back.
    /// </summary>
    public override void Enter()
    {
        if (state == ResearchTreeInstanceState.REACHABLE)
        {
            Game.I.cursorGui.EnterCursor(this, CursorType.DEFAULT, SpritesHandler.Instance.researchIcon);
        }

        if (CanBeUpgraded)
        {
            MoveInFront(transform, upgradeInstance.transform);
        }
        base.Enter();
    }

    // t1 = Base; t2 = Upgrade
    private void MoveInFront(Transform t1, Transform t2)
    {
        t1.SetSiblingIndex(t2.GetSiblingIndex());
    }
    
    private void MoveBelow(Transform t1, Transform t2)
    {
        t1.SetSiblingIndex(t2.GetSiblingIndex());
    }

    public override void Exit()
    {
        Game.I.cursorGui.ExitCursor(this);

        if (CanBeUpgraded)
        {
            MoveBelow(transform, upgradeInstance.transform);
        }
        base.Exit();
    }

    /// <summary>
    /// Info is refused while a choice is pending or in the future-reachable, locked or hidden
    /// states; any other state allows it.
    /// </summary>
    protected override bool CanShowInfo()
    {
        if (IsChoiceToBeChosen)
        {
            return false;
        }   
        if (state == ResearchTreeInstanceState.FUTURE_REACHABLE)
        {
            return false;
        }
        if (state == ResearchTreeInstanceState.LOCKED)
        {
            return false;
        }
        if (state == ResearchTreeInstanceState.HIDDEN)
        {
            return false;
        }
        return true;
    }

    private bool CanBeUpgraded => UpgradeInstance != null;

    /// <summary>
    /// Adds the handler's overflow points when this building is being researched, e.g. 5 plus 3
    /// overflow shows 8 against the needed points. A known building hides the indicator; zero
    /// points shows only the maximum.
    /// </summary>
    public void SetCurrentPoints(int current)
    {
        if (Game.I.researchHandler.IsCurrentlyResearching(CurrentDefinition))
        {
            current += Game.I.researchHandler.overflowPoints;
        }
        var max = CurrentDefinition.GetNeededResearchPoints();
        
        // the only issue we had with this squashing is when overflow point indicates 'it has the knowledge'
        if (Game.I.researchHandler.HasKnowledgeOf(CurrentDefinition))
        {
            pointsIndicator.Hide();
            return;
        }
        
        if (current == 0)
        {
            pointsIndicator.SetMaxOnly(max);
        }
        else
        {
            pointsIndicator.SetPoints(current, max);
        }
    }

    /// <summary>
    /// Keeps the upgrade node at a fixed offset from this node, so it needs calling again after
    /// this node moves.
    /// </summary>
    public void RefreshInstancePosition()
    {
        if (CanBeUpgraded)
        {
            upgradeInstance.transform.localPosition = 
                transform.localPosition + ResearchTree.UpgradedBuildingOffset;
        }
    }

    private void ShowButton()
    {
        buttonImage.SetActive(true);
    }
    
    private void HideButton()
    {
        buttonImage.SetActive(false);
    }

    /// <summary>
    /// Reads activeSelf, so it reflects ShowButton and HideButton even when a parent is inactive.
    /// </summary>
    public bool IsButtonVisible()
    {
        return buttonImage.gameObject.activeSelf;
    }
}
