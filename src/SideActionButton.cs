/*
 * Button in the building action menu that runs an action for a target terrain, building or
 * creature. SetTarget resolves the target, passes it to actionLogic and refreshes the lock and
 * graphics state. For the action and each check, an assigned delegate such as actionFunc or
 * showCheckFunc comes first; otherwise actionLogic is used. PerformLogic runs a click. A locked or
 * failed action pulses an error and enables hold-to-force. Otherwise the graphics update, and the
 * menu either stays open for repeatable actions or closes. Hover shows building feedback and the
 * logic's hover info; exit or disable hides them.
 */
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class SideActionButton : AbstractMenuButton
{
    /// <summary>
    /// Target as given; terrain, building and creature below are derived from it in SetTarget.
    /// </summary>
    protected GameElement target;

    protected MapTerrain terrain;
    protected Building building;
    protected Creature creature;

    public Image lockedUI;

    public Image repeatUI;
    public Image selectedActionUI;
    
    public Sprite activatedSprite;
    public Sprite deactivatedSprite;

    public string tpKey;
    
    public ValuedIconUI mainIconUI;
    
    public Image specificIconUI;
    
    public SideActionLogic actionLogic;

    /// <summary>
    /// Select the building action logic that supplies the icon in Appear and the forced-action
    /// preview on hover.
    /// </summary>
    public WorkAction action;
    public int param;

    public bool IsRepeatable => actionLogic.IsRepeatable();

    /// <summary>
    /// When set, each delegate replaces actionLogic for its matching step.
    /// </summary>
    public System.Action<MapTerrain, Building> actionFunc;
    public System.Func<MapTerrain, Building, bool> activatedCheckFunc;
    public System.Func<MapTerrain, Building, bool> showCheckFunc;
    public System.Func<MapTerrain, Building, bool> lockedCheckFunc;
    
    public bool radial;

    public bool ShowBuildingInfoOnHover;
    public bool ShowDynamicInfoOnHover;

    private bool couldForceAct;
    private bool forceActionOn;

    /// <summary>
    /// A false result makes PerformLogic pulse an error. An actionFunc always counts as success,
    /// and with neither a delegate nor a logic the action fails.
    /// </summary>
    public bool Action()
    {
        if (actionFunc != null)
        {
            actionFunc(terrain, building);
            return true;
        }
        
        if (actionLogic != null)
        {
            // A fresh context with the current targets is built on each call.
            var context = new ActionContext
            {
                target = target,
                building = building,
                terrain = terrain,
                creature = creature
            };
            if (Building.VERBOSE_FORCE_REMOVAL) Building.SPrint(context.building, "ACTION LOGIC triggered with context " + context.building?.name);
            return actionLogic.Action(context);
        }

        return false;
    }

    /// <summary>
    /// The other checks return false early when this is false, so a hidden button is never locked,
    /// activated or selected. actionLogic must exist when no delegate is set.
    /// </summary>
    public bool ShowCheck()
    {
        if (showCheckFunc != null)
        {
            return showCheckFunc(terrain, building);
        }
        
        return actionLogic.ShowCheck();
    }

    public void Appear()
    {
        if (ObjectUtils.NotNull(building))
        {
            // With a building, the building supplies the logic; with only a terrain, the handler
            // is asked with no building. The icon is left unchanged when no logic or GEF is found.
            var logic = building.ActionLogicFor(action, param);
            if (logic != null && logic.GEF != null)
            {
                mainIconUI.Assign(logic.GEF, InfoType.Name);
            }
        }
        else if (ObjectUtils.NotNull(terrain))
        {
            var logic = Game.I.buildingsHandler.GetActionLogic(action, param, null);
            if (logic != null && logic.GEF != null)
            {
                mainIconUI.Assign(logic.GEF, InfoType.Name);
            }
        }
        
        Show();
    }

    public bool ActivatedCheck()
    {
        if (!ShowCheck()) return false;
        
        if (activatedCheckFunc != null)
        {
            return activatedCheckFunc(terrain, building);
        }
        
        return actionLogic.ActivatedCheck();
    }
    
    public bool LockedCheck(bool pop)
    {
        if (!ShowCheck()) return false;
        
        if (lockedCheckFunc != null)
        {
            return lockedCheckFunc(terrain, building);
        }
        
        return actionLogic.LockedCheck(pop);
    }

    public bool SelectedCheck()
    {
        if (!ShowCheck()) return false;
        
        return actionLogic.SelectedCheck();
    }

    /// <summary>
    /// Not activated uses action_building_&lt;tpKey&gt;_off; activated with an empty logic text
    /// uses action_building_&lt;tpKey&gt;. A hidden tooltip or missing logic gives "NONE".
    /// </summary>
    public override string LogicTooltipText
    {
        get
        {
            if (actionLogic == null)
            {
                Debug.LogError("Null action logic");
                return "NONE";
            }
            
            if (!actionLogic.ShowTooltip) return "NONE";
            
            if (!ActivatedCheck())
            {
                return LocalizationEngine.GetText("action_building_"+ tpKey+"_off");
            }
            
            if (string.IsNullOrEmpty(actionLogic.TooltipText))
            {
                return LocalizationEngine.GetText("action_building_"+ tpKey);
            }

            return actionLogic.TooltipText;
        }
    }
    
    /// <summary>
    /// Same rules as LogicTooltipText, with the tp2_ key prefix and TooltipText2.
    /// </summary>
    public override string LogicTooltipText2
    {
        get
        {
            if (!actionLogic.ShowTooltip) return "NONE";
            
            if (!ActivatedCheck())
            {
                return LocalizationEngine.GetText("tp2_action_building_"+ tpKey+"_off");
            }

            if (string.IsNullOrEmpty(actionLogic.TooltipText2))
            {
                return LocalizationEngine.GetText("tp2_action_building_"+ tpKey);
            }

            return actionLogic.TooltipText2;
        }
    }
    
    public void SetTarget(GameElement ge)
    {
        target = ge;
        
        // A terrain also brings the building standing on it. Any other element type leaves the
        // previous terrain, building and creature in place.
        switch (ge)
        {
            case MapTerrain t:
                terrain = t;
                building = t.Building;
                creature = null;
                break;
            case Building b:
                terrain = null;
                building = b;
                creature = null;
                break;
            case Creature c:
                terrain = null;
                building = null;
                creature = c;
                break;
        }
        
        actionLogic.SetTargets(terrain, building, creature, ge);

        // Lock and graphics are refreshed at once, so the button matches the new target before any
        // hover.
        SetLocked(LockedCheck(false));
        ToggleGraphics(ActivatedCheck());
    }

    

    /// <summary>
    /// Holding after a failed click forces the action: PerformLogic sets couldForceActWithHold on
    /// failure, and overrideForceActionOn is raised only around this one call.
    /// </summary>
    public override void ActivateHold()
    {
        base.ActivateHold();

        if (!AdvancedInteractionHandler.couldForceActWithHold) return;
        if (!isClickable) return;
        if (!IsEnabled()) return;
        if (!CanInteract()) return;

        Cat.Debug.LogError("ACTIVATED HOLD - Button " + name);
            
        AdvancedInteractionHandler.overrideForceActionOn = true;
        PerformLogic(true);
        AdvancedInteractionHandler.overrideForceActionOn = false;
    }

    /// <summary>
    /// The lock check runs with pop feedback; then placement is hidden, the action runs, and
    /// graphics are taken from the state after the action.
    /// </summary>
    public override void PerformLogic(bool isOn)
    {
        if (LockedCheck(true))
        {
            PulseBad();
            AdvancedInteractionHandler.couldForceActWithHold = true;
            
            return;
        }
        
        Game.I.BuildingPlacementHandler.HideAndDeselect(false);
        
        if (!Action())
        {
            PulseBad();
            AdvancedInteractionHandler.couldForceActWithHold = true;
            return;
        }
        
        var activated = ActivatedCheck();
        ToggleGraphics(activated);
        
        // For repeatable actions, Exit then Enter refreshes hover info and the tooltip for the new
        // state.
        Exit();

        if (IsRepeatable)
        {
            Enter();
            Game.I.toolTipPopUp.RefreshTooltip();
        }
        else
        {
            Game.I.buildingActionMenu.Close();
        }

        // The success pulse plays only if the object is still active after the menu update.
        if (gameObject.activeInHierarchy)
        {
            PulseGood();
        }
    }
    

    private void PulseBad()
    {
        mainIconUI.Pulse(PulseType.Error);
    }
    
    private void PulseGood()
    {
        mainIconUI.Pulse(PulseType.Correct);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();
        
        HideOverInfo();
    }

    private void SetLocked(bool choice)
    {
        lockedUI.SetActive(choice);
    }

    private void ToggleGraphics(bool choice)
    {
        if (choice)
        {
            mainIconUI.Assign(activatedSprite);
        }
        else
        {
            mainIconUI.Assign(deactivatedSprite);
        }

        // The repeat marker shows only for repeatable actions that are currently activated.
        repeatUI.enabled = IsRepeatable && choice;

        selectedActionUI.enabled = SelectedCheck();
    }

    public override void Enter()
    {
        base.Enter();
        
        // Disabled buttons get the base hover handling but no info preview.
        if (!IsEnabled()) return;

        ShowHoverInfo();
    }

    public override void Exit()
    {
        base.Exit();

        HideOverInfo();
        
        ActivateAgepedia.RemoveCurrentSelection();
    }
    
    private void ShowHoverInfo()
    {
        // Dynamic details come from the building if there is one, otherwise from the terrain; the
        // building preview below needs a building.
        if (ShowDynamicInfoOnHover && GConfig.I.enableDynamicDetailsUI)
        {
            if (ObjectUtils.NotNull(building))
            {
                Game.I.dynInfo.AssignFrom(building);
            }
            else
            {
                Game.I.dynInfo.AssignFrom(terrain);
            }
        }

        if (ObjectUtils.IsNull(building)) return;

        building.feedback.ShowForcedAction(action, param, false, ShowBuildingInfoOnHover);
        if (actionLogic != null)
        {
            actionLogic.ShowHoverInfo();
            // Runs the logic's lock check with pop set on hover as well as on click.
            actionLogic.LockedCheck(true);
        }
    }

    /// <summary>
    /// Undoes the forced-action preview and the logic's hover info set by ShowHoverInfo.
    /// </summary>
    private void HideOverInfo()
    {
        if (ObjectUtils.IsNull(building)) return;
        
        building.feedback.UnsetForcedData();
        actionLogic?.HideHoverInfo();
    }
}
