/*
 * Fills a detail panel for the selected building, map terrain or creature, and marks that
 * selection in the world. Each AssignFrom overload moves the matching selection marker onto the
 * target and shows the panel. It then sets the title and fills or hides the sections for assigned
 * definitions, special states, dynamic traits, terrain, terrain bonuses and labels, and calls Fit
 * last to resize the layout. Deassign hides the markers and the panel, and first ends input focus
 * if it was held. FocusHere, Update and StopFocus share isFocused and the cached focus group, so
 * the back input or Deassign returns focus to the previous group on the input stack.
 */
using System.Linq;
using Cat.Localization;
using UnityEngine;

public class UIDynamicDefsAssigned : HidingMenuHandler
{
    /// <summary>
    /// Activated in Awake before the base class runs, so the layout object is live whatever state
    /// it was saved in.
    /// </summary>
    public GameObject LayoutGO;

    private static UIDynamicDefsAssigned _instance;

    public static UIDynamicDefsAssigned I => _instance;

    public ValuedIconUI TitleUI;
    public InfoContainerUI AssignedDefsInfo;

    public InfoContainerUI TerrainInfo;
    public InfoContainerUI TerrainBonusesInfo;
    public InfoContainerUI StatesInfo;

    public InfoContainerUI LabelsInfo;
    public InfoContainerUI DynTraitsInfo;
    public Hoverer Hoverer;
    /// <summary>
    /// Game object of the creature last shown; within this class only the creature overload of
    /// AssignFrom writes it.
    /// </summary>
    public GameObject current;

    public override void Awake()
    {
        _instance = this;
        LayoutGO.SetActiveFast(true);
        base.Awake();
    }

    private void Start()
    {
        // When the config flag is off the panel deactivates itself, but the rest of Start still
        // runs and configures the sections.
        gameObject.SetActive(GConfig.I.enableDynamicDetailsUI);
        Game.I.dynInfo.Pin(true);
        Initialise();
        AssignedDefsInfo.feedbackListUI.InfoType = InfoType.Description;
        TerrainInfo.feedbackListUI.InfoType = InfoType.Description;
        TerrainBonusesInfo.feedbackListUI.InfoType = InfoType.Description;
        StatesInfo.feedbackListUI.InfoType = InfoType.Description;
        LabelsInfo.feedbackListUI.InfoType = InfoType.Description;
        DynTraitsInfo.feedbackListUI.InfoType = InfoType.Description;
        // Starts in the same hidden phase that Deassign returns to.
        SetPhaseHidden(false, true, false, false);
    }

    public void Pin(bool choice)
    {
        // While pinned the hoverer is turned off; unpinning turns it back on.
        Hoverer.enabled = !choice;
    }

    public void AssignFrom(Building building)
    {
        // Only one selection marker is visible at a time: the creature marker is hidden and the
        // terrain marker is parented to the building's transform so it follows it.
        Game.I.BuildingPlacementHandler.CreatureSelection_Selected.SetActive(false);
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.SetActive(true);
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.tr.AssignParent(building.tr);
        SetPhaseShown(false, false);
        TitleUI.Assign(building.definition);
        TitleUI.OnClick = building.PulseFocus;
        AssignedDefsInfo.SetActive(false);
        // A section is hidden when it has nothing to list; its title and items are still set
        // either way.
        StatesInfo.SetActive(building.SSComponent.SpecialStates.Count > 0);
        StatesInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.BSSDefinition),
            "section_"+GameDefinitionType.BSSDefinition);
        
        for (int i = 0; i < building.SSComponent.SpecialStates.Count; i++)
        {
            BuildingSpecialStateLogic specialStateLogic = building.SSComponent.SpecialStates[i];
            // Permanent states show only their definition; timed ones carry a turn count, so a
            // state with LastingTurns 3 appears with the number 3.
            if (specialStateLogic.bssDef.lastsForever)
                StatesInfo.AddItem(specialStateLogic.bssDef);
            else
                StatesInfo.AddItemWithAdditionalNumber(specialStateLogic.bssDef, specialStateLogic.LastingTurns);
        }
        DynTraitsInfo.SetActive(building.DynamicTraits.Pairs.Count>0);
        DynTraitsInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.Trait),
            "buildingrecap_traitdyn");
        // All of the building's dynamic traits are listed without filtering, unlike the terrain
        // and creature overloads.
        for (int i = 0; i < building.DynamicTraits.Pairs.Count; i++)
        {
            var pair = building.DynamicTraits.Pairs[i];
            DynTraitsInfo.AddItem(pair.ptr);
        }

        // Passes true so the base definition of the terrain under the building is listed, since
        // the title shows the building rather than the terrain.
        CheckTerrain(building.terrain, true);
        CheckTerrainBonuses(building.terrain);
        LabelsInfo.SetActive(false);
        // Runs after every section is filled so the fitters measure the final content.
        Fit();
    }
    public void AssignFrom(MapTerrain mapTerrain)
    {
        Game.I.BuildingPlacementHandler.CreatureSelection_Selected.SetActive(false);
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.SetActive(true);
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.tr.AssignParent(mapTerrain.tr);
        SetPhaseShown(false, false);
        // The title already shows the terrain's base definition, which is why CheckTerrain below
        // is told not to add it again.
        TitleUI.Assign(mapTerrain.Definition);
        AssignedDefsInfo.SetActive(false);
        StatesInfo.SetActive(mapTerrain.SSComponent.SpecialStates.Count > 0);
        StatesInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.BSSDefinition),
            "section_"+ GameDefinitionType.BSSDefinition);
        
        for (int i = 0; i < mapTerrain.SSComponent.SpecialStates.Count; i++)
        {
            var specialStateLogic = mapTerrain.SSComponent.SpecialStates[i];
            if (specialStateLogic.bssDef.lastsForever)
                StatesInfo.AddItem(specialStateLogic.bssDef);
            else
                StatesInfo.AddItemWithAdditionalNumber(specialStateLogic.bssDef, specialStateLogic.LastingTurns);
        }
        DynTraitsInfo.SetActive(mapTerrain.DynamicTraits.Pairs.Count>0);
        DynTraitsInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.Trait), "section_"+GameDefinitionType.Trait);
        for (int i = 0; i < mapTerrain.DynamicTraits.Pairs.Count; i++)
        {
            var pair = mapTerrain.DynamicTraits.Pairs[i];
            // Label traits are listed only when their related label definition is not Hidden;
            // every other trait kind is always listed.
            if (!(pair.ptr.trait is LabelTraitDefinition ltm) || !ltm.RelatedLabelDef(pair.ptr.parameters).Hidden)
                DynTraitsInfo.AddItem(pair.ptr);
        }
        
        CheckTerrain(mapTerrain, false);
        CheckTerrainBonuses(mapTerrain);
        LabelsInfo.SetActive(false);
        Fit();
    }
    public void AssignFrom(Creature creature)
    {
        current =creature.go;
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.SetActive(false);
        Game.I.BuildingPlacementHandler.CreatureSelection_Selected.SetActive(true);
        // The creature marker follows the graphics transform rather than the creature's root
        // object.
        Game.I.BuildingPlacementHandler.CreatureSelection_Selected.tr.AssignParent(creature.GraphicsTransform);
        SetPhaseShown(false, false);
        TitleUI.useSpecificSpriteIfPossible = true;
        // Elders take their title from the elder definition; pips and other creatures both use the
        // creature's own definition, each with the creature's own name as raw text.
        if (creature.IsElder)
        {
            TitleUI.Assign((creature as Elder).ElderDef, default, LocKey.RAW(creature.OwnName()));
        }
        else if (creature.IsPip)
        {
            TitleUI.Assign(creature.definition, default, LocKey.RAW(creature.OwnName()));
        }
        else
        {
            TitleUI.Assign(creature.definition, default, LocKey.RAW(creature.OwnName()));
        }

        TitleUI.OnClick = creature.PulseFocus;
        
        AssignedDefsInfo.SetActive(true);
        // Unlike the building and terrain paths, this section is shown and emptied before it is
        // refilled.
        AssignedDefsInfo.Clear();
        if (creature.IsElder)
        {
            // Traits come from the handler's current elder definition, not from the creature
            // object, and only triggered ones are listed.
            ElderDefinition elderDefinition = Game.I.elderDefinitionHandler.GetCurrentElderDefinition();
            for (int i = 0; i < elderDefinition.elderTraits.traits.Length; i++)
            {
                TraitDefinition trait = elderDefinition.elderTraits.traits[i];
                if (trait.Triggered)
                {
                    AssignedDefsInfo.AddItem(trait);
                }
            }
        }
        else
        {
            // A creature that is neither an elder nor a Pipo gets no assigned definitions, leaving
            // this section shown but empty.
            Pipo pip = creature as Pipo;
            if (pip != null)
            {
                AssignedDefsInfo.AddItem(pip.ClassDefinition);
                // Race is listed only when the races expansion is present.
                if (ExpansionChecker.HasExpansion(GameExpansion.Races))
                {
                    AssignedDefsInfo.AddItem(pip.RaceDefinition);
                }
                // A VIP definition takes precedence; the job is shown only for a professional who
                // is not a VIP.
                if (pip.IsVip)
                {
                    AssignedDefsInfo.AddItem(pip.VipDefinition);
                } else if (pip.IsProfessional)
                {
                    // The job row's button asks the pip to untrain; the callback rebuilds this
                    // panel for the same creature and refreshes the radial menu so both reflect
                    // the lost profession.
                    AssignedDefsInfo.AddItem(pip.jobDefinition, default, 0, null, 
                        action: () => pip.TryUntrainProfession(() =>
                        {
                            AssignFrom(creature);
                            Game.I.BuildingPlacementHandler.RefreshRadialMenuForCreature();
                        }));
                    // Relies on AddItem appending the row at the end of UIItems, so Last() is the
                    // job row just added.
                    AssignedDefsInfo.feedbackListUI.UIItems.Last().actionButton
                        .GetOrAddComponent<OhTooltip>().key = "tp2_untrainprofession_creature";
                }
                if (pip.workAction != WorkAction.NONE)
                {
                    // Any work action other than Use is described by the working building's
                    // currently chosen action, so this branch needs WorkingBuilding to be set; Use
                    // gets a fixed icon and label.
                    if (pip.workAction != WorkAction.Use)
                    {
                        ActionLogic actionLogic = pip.WorkingBuilding.ActionLogicFor(
                            pip.WorkingBuilding.ActionChoice.action,
                            pip.WorkingBuilding.ActionChoice.param);
                        string workName = actionLogic.TooltipText;
                        AssignedDefsInfo.AddItem(actionLogic.Definition.SpecificIcon, LocKey.RAW(workName));
                    }
                    else
                    {
                        AssignedDefsInfo.AddItem(Game.I.spritesHandler.GetIcon(WorkAction.Use),
                            "workaction_use");
                    }
                }

                if (pip.HasWorkingBuilding())
                {
                    // Clicking the row focuses the workplace; the extra action removes the pip
                    // from its current action, then rebuilds this panel and the radial menu.
                    AssignedDefsInfo.AddItem(pip.WorkingBuilding.definition,
                        action: () =>
                        {
                            pip.WorkingBuilding.PulseFocus();
                        },
                        extra: () =>
                        {
                            pip.CleanRemoveFromCurrentAction(true);
                            AssignFrom(pip);
                            Game.I.BuildingPlacementHandler.RefreshRadialMenuForCreature();
                        });
                    AssignedDefsInfo.feedbackListUI.UIItems.Last().actionButton
                        .GetOrAddComponent<OhTooltip>().key = "tp2_unassignfromcurrent_creature";

                }
            }
        }
        // Creature states use RemainingTurns for timed entries, where buildings and terrain use
        // LastingTurns.
        StatesInfo.SetActive(creature.specialStates.Count > 0);
        StatesInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.CSSDefinition),
            "section_"+GameDefinitionType.CSSDefinition);
        for (int i = 0; i < creature.specialStates.Count; i++)
        {
            CreatureSpecialStateLogic specialStateLogic = creature.specialStates[i];

            if (specialStateLogic.cssDef.lastsForever)
                StatesInfo.AddItem(specialStateLogic.cssDef);
            else
                StatesInfo.AddItemWithAdditionalNumber(specialStateLogic.cssDef, specialStateLogic.RemainingTurns);
        }

        DynTraitsInfo.SetActive(creature.DynamicTraits.Pairs.Count>0);
        DynTraitsInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.Trait),
            "piprecap_traitdyn");
        for (int i = 0; i < creature.DynamicTraits.Pairs.Count; i++)
        {
            var pair = creature.DynamicTraits.Pairs[i];
            // Traits flagged AlwaysHidden are skipped.
            if(!pair.ptr.trait.AlwaysHidden)
            DynTraitsInfo.AddItem(pair.ptr);
        }
        // The terrain sections never apply to creatures.
        TerrainInfo.SetActive(false);
        TerrainBonusesInfo.SetActive(false);
        LabelsInfo.SetActive(creature.CurrentTagLinks.Length>0);
        LabelsInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.LabelDefinition),
            "piprecap_connections");
        for (int i = 0; i < creature.CurrentTagLinks.Length; i++)
        {
            TagLink tagLink = creature.CurrentTagLinks[i];
            // Each tag link adds its own entries to the labels section.
            tagLink.AddTo(LabelsInfo);
        }
        Fit();
    }

    void Fit()
    {

        // Passing true includes inactive children, so fitters inside hidden sections are triggered
        // too.
        var actualFitters = this.GetComponentsInChildren<ActualContentFitter>(true);
        foreach (var fitter in actualFitters)
        {
            fitter.Trigger();
        }
    }
    
    public void Deassign()
    {
        // Focus is released first so the input stack is restored before the panel hides.
        if (isFocused)
        {
            StopFocus();
        }
        Game.I.BuildingPlacementHandler.TerrainSelection_Selected.SetActive(false);
        Game.I.BuildingPlacementHandler.CreatureSelection_Selected.SetActive(false);
        SetPhaseHidden(false, true, false, false);
    }
    
    private void CheckTerrain(MapTerrain mapTerrain, bool addBaseDef)
    {
        TerrainInfo.SetTitle(SpritesHandler.Instance.GetGameDefinitionSprite(GameDefinitionType.TerrainDefinition),
            "section_"+GameDefinitionType.TerrainDefinition);
        // Shown when there is a base definition to add or at least one additional definition; with
        // addBaseDef false and two additional definitions it lists two items, and with none it
        // hides.
        bool show = mapTerrain.additionalDefinitions.HasElements() || addBaseDef;
        TerrainInfo.SetActive(show);
        if (show)
        {
            if (addBaseDef)
            {
                TerrainInfo.AddItem(mapTerrain.Definition);
            }
            for (int i = 0; i < mapTerrain.additionalDefinitions.Count; i++)
            {
                var additionalDefinition = mapTerrain.additionalDefinitions[i];
                TerrainInfo.AddItem(additionalDefinition);
            }
        }
    }

    private void CheckTerrainBonuses(MapTerrain mapTerrain)
    {
        // Keeps only terrain bonus traits: resource bounties that are not creature bounties, bonus
        // hitpoints, and resource bonus or malus traits.
        bool ConsiderShow(ParameterizedTrait ptr)
        {

            if (ptr.trait is ResourceBountyTerrainTrait rbt && !rbt.IsCreatureBounty)
                return true;
            if (ptr.trait is BonusHitpointsTerrainTrait)
                return true;
            if (ptr.trait is ResourceBonusMalusTerrainTrait)
                return true;
            return false; 
        }

        bool shown = false;
        TerrainBonusesInfo.SetTitle(
            SpritesHandler.Instance.GetTraitTypeSprite(TraitType.Terrain_Trait),
            "section_trait_"+ TraitType.Terrain_Trait);
        // Traits of the base definition are listed before those of the additional definitions.
        var baseDef = mapTerrain.definition.reference;
        for (int i = 0; i < baseDef.AllTraits.r.Count; i++)
        {
            var ptr = baseDef.AllTraits.r[i];
            if (ConsiderShow(ptr))
            {
                TerrainBonusesInfo.AddItem(ptr);
                shown = true;
            }
        }
        for (int i = 0; i < mapTerrain.additionalDefinitions.Count; i++)
        {
            var additionalDefinition = mapTerrain.additionalDefinitions[i];
            // A null additional definition is logged with this panel as context and skipped, so
            // the loop continues.
            if (additionalDefinition == null)
            {
                Debug.LogError("Null additional definition at terrain " + mapTerrain.name, gameObject);
                continue;
            }
            for (int r = 0; r < additionalDefinition.AllTraits.r.Count; r++)
            {
                var ptr = additionalDefinition.AllTraits.r[r];
                if (ConsiderShow(ptr))
                {
                    TerrainBonusesInfo.AddItem(ptr);
                    shown = true;
                }
            }
        }
        // Visible only if at least one trait from any definition passed the filter.
        TerrainBonusesInfo.SetActive(shown);
    }

    /// <summary>
    /// True from FocusHere until StopFocus; Deassign reads it to decide whether to release focus.
    /// </summary>
    private bool isFocused = false;
    /// <summary>
    /// Focus group on this object, fetched on first focus and reused after that.
    /// </summary>
    private Ref<InputFocusGroupNonGeneric> focusGrupRef;
    
    public void FocusHere(bool skipStack = false)
    {
        isFocused = true;
        if (!skipStack)
        {
            // Pushes the group that held focus before, so StopFocus can return to it; skipStack
            // leaves the stack untouched.
            StaticInput.AddToStack(StaticInput.lastFocusGroup);
        }

        if (focusGrupRef.isNull)
        {
            focusGrupRef.Set(GetComponent<InputFocusGroupNonGeneric>());
        }
        StaticInput.ForceInGameStartFocusOn(focusGrupRef.reference);

    }
    public override void Update()
    {
        base.Update();
        // Back closes focus only while this panel's group is the active one.
        if (StaticInput.lastFocusGroup == focusGrupRef.reference && StaticInput.InputDown(GameInput.back))
        {
            StopFocus();
        }
    }
    public void StopFocus()
    {
        isFocused = false;
        // If the stack has nothing to return to, the placement handler's focus is cleared instead.
        if (!StaticInput.RevertToLastInStack())
        {
            Game.I.BuildingPlacementHandler.Focus(null);
        }
    }

}
