using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Cat.Localization;

//do not inherit from clearable monosingleton, class instance is destroyed before clear is called
public class CreaturePicker : MonoSingleton<CreaturePicker>, IClearable
{
    // Reference to the UI shown when the player is selecting creatures.
    public GameObject PickingInstructionsUIGo;
    public TextUI PickingInstructionsUI;


    // Flag to indicate whether creature picking is active.
    public bool IsCreaturePicking;
    private bool hasPipHoveringToggled = false;


    // Number of creatures the player needs to pick.
    private int nToPick;
    // List of creatures currently picked by the player.
    private List<Creature> pickList = new List<Creature>();

    // List of all creatures that can be picked.
    private List<Pipo> allPickables;

    // Running building-picking coroutine, if any.
    private Coroutine buildingPickingCO;


    // The building associated with this picking stage.
    public Building actionBuilding;
    // The work action that should be performed with the picked creatures.
    public WorkAction workAction;
    // Flag to determine if the work action should be assigned automatically after picking.
    public bool autoAssignActionOnPicking;

    public bool IsBuildingPicking;


    public void Clear()
    {
        this.IsCreaturePicking = false;
        this.IsBuildingPicking = false;
    }


    public bool IsPipHovering => Game.I.IsPlayTime() && !Game.I.BuildingPlacementHandler.IsCurrentlyBuilding() && HasPipHoveringOn;
    public bool HasPipHoveringOn => hasPipHoveringToggled || AdvancedInteractionHandler.AdvancedActionOn;


    public void StartPickingPhase(WorkAction workAction, int param, int nToPick, List<Pipo> workers, Building actionBuilding = null, bool autoAssignActionOnPicking = true, string actionLocKey = "")
    {
        if (this.IsCreaturePicking) // our call might have come too late
            return;

        UnityEngine.Debug.LogError($"[Picking] START PICKING PHASE for {workAction} {actionLocKey}");

        string actionText = string.Empty;
        if (actionLocKey.IsNullOrEmpty())
        {
            if (workAction == WorkAction.Use)
            {
                actionLocKey = "workaction_use";
                actionText = LocalizationEngine.GetText(actionLocKey);
            }
            else
            {
                actionText = actionBuilding.ActionLogicFor(workAction, param).TooltipText;
            }
        }
        else
        {
            actionText = LocalizationEngine.GetText(actionLocKey);
        }
        this.PickingInstructionsUIGo.SetActiveFast(true);
        nToPick = Mathf.Min(nToPick, workers.Count());
        this.PickingInstructionsUI.Text = LocalizationEngine.GetText("pick_choice", new string[] { nToPick.ToString(), actionText });
        this.actionBuilding = actionBuilding;
        this.nToPick = nToPick;
        this.workAction = workAction;
        this.autoAssignActionOnPicking = autoAssignActionOnPicking;
        this.pickList.Clear();
        this.allPickables = workers;
        foreach (Pipo worker in this.allPickables)
        {
            worker.SetPickable();
        }
        this.IsCreaturePicking = true;
        foreach (Creature creature in Game.I.creaturesHandler.GetAllCreatures())
        {
            if (!creature.CanBePicked)
            {
                creature.enabled = false;
            }
        }
        StaticInput.ForceInGameStartFocusOn(Game.I.grid.CreatureFocusGroup, null);
        StartCoroutine(WaitForCreaturePickingCO());
    }

    public IEnumerator WaitForCreaturePickingCO()
    {
        yield return new WaitForSeconds(0.25f);
        do
        {
            yield return null;
            if (StaticInput.CurrentInputSystem == InputSystem.Controller && StaticInput.ButtonMainDown)
                Game.I.grid.CreatureFocusGroup.Current.Pick();
        }
        while (this.IsCreaturePicking);
        yield break;
    }

    private void EndCreaturePicking()
    {
        if (!this.IsCreaturePicking)
            return;

        UnityEngine.Debug.LogError($"[Picking] END CREATURE PICKING");

        this.IsCreaturePicking = false;
        foreach (Pipo worker in this.allPickables)
        {
            worker.UnsetPickable();
        }
        foreach (Creature creature in Game.I.creaturesHandler.GetAllCreatures())
        {
            creature.enabled = true;
        }
    }


    public List<Creature> PickedCreaturesList => this.pickList;

    public void HandlePick(Creature c)
    {
        UnityEngine.Debug.LogError($"[Picking] Picked: {c.name}");

        this.pickList.Add(c);
        if (this.pickList.Count < this.nToPick)
            return;

        this.EndCreaturePicking();

        if (actionBuilding == null)
        {
            UnityEngine.Debug.LogError($"Must find a building!");
            this.IsBuildingPicking = true;
            this.buildingPickingCO = this.StartCoroutine(WaitForBuildingPickingCO());
            return;
        }

        this.CompletePicking();
    }


    private void CompletePicking()
    {
        if (this.autoAssignActionOnPicking)
        {
            foreach (Creature creature in this.pickList)
            {
                this.actionBuilding.DirectAddWorkerAndActivate(new ActionAssignment(this.workAction, 0), creature as Worker);
            }
        }

        this.FinalizePicking();

        this.PickingInstructionsUIGo.SetActiveFast(false);
    }

    private IEnumerator WaitForBuildingPickingCO()
    {
        while (true)
        {
            if (!IsBuildingPicking)
                break;

            yield return null;
        }

        UnityEngine.Debug.LogError($"[Picking] Picked a building: {actionBuilding?.name}");

        CompletePicking();

        yield break;
    }
    public void AssignBuilding(Building b)
    {
        this.actionBuilding = b;
        IsBuildingPicking = false;
    }
    public void EndBuildingPicking()
    {
        if (!IsBuildingPicking)
        {
            return;
        }

        IsBuildingPicking = false;
    }


    public bool CanBePickedHere(Building b)
    {
        if (!b.CanBeActivated_NotAlreadyActive(false))
            return false;

        foreach (var pip in this.pickList.OfType<Pipo>())
        {
            if (!b.CanWorkHere(pip, this.workAction))
                return false;
        }

        return true;
    }

    public void AbortPicking()
    {
        if (!this.IsCreaturePicking && !this.IsBuildingPicking) return;

        Cat.Debug.LogError($"[Picking] Abort Picking");
        this.EndCreaturePicking();
        this.EndBuildingPicking();
        this.FinalizePicking();
        this.PickingInstructionsUIGo.SetActiveFast(false);
    }
    public void FinalizePicking()
    {
        base.StopCoroutine(this.WaitForCreaturePickingCO());
        if (this.buildingPickingCO != null)
        {
            base.StopCoroutine(this.buildingPickingCO);
            this.buildingPickingCO = null;
        }
    }


    public void Update()
    {
        //toggle shift pip hover
        if (Game.I.IsPlayTime() && !Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
        {
            if (FocusGroupStatics.CurrentlyFocused == Game.I.grid.GridFocusGroup ||
                FocusGroupStatics.CurrentlyFocused == Game.I.grid.CreatureFocusGroup)
            {
                if (!FocusGroupStatics.InSpecialFocus)
                {
                    if (StaticInput.InputDown(GameInput.shiftToggle))
                        hasPipHoveringToggled = !hasPipHoveringToggled;

                    if (hasPipHoveringToggled && FocusGroupStatics.CurrentlyFocused == Game.I.grid.CreatureFocusGroup)
                    {
                        if (StaticInput.InputDown(GameInput.back))
                            hasPipHoveringToggled = false;
                    }
                }
                else
                    hasPipHoveringToggled = false;
            }
            else
                hasPipHoveringToggled = false;
        }
        else
            hasPipHoveringToggled = false;



        if (!GConfig.I.enablePicking)
            return;

        UpdateShiftPicking();

        bool secondaryButton = StaticInput.ButtonSecondaryDown;
    }

    public static bool PICK_AT_ANYTIME_WITH_BUTTON = false;
    public static bool PICK_REQUIRES_BUTTON = true;

    public static bool PICK_BUTTON_HELD => AdvancedInteractionHandler.PickingActionOn;

    public static bool PICK_FIRST_SELECT_ACTION = true;
    public static bool PICK_ALSO_BUSY = false;
    public void UpdateShiftPicking()
    {
        if (!PICK_AT_ANYTIME_WITH_BUTTON)
            return;

        if (this.IsCreaturePicking)
            return;

        if (this.IsBuildingPicking)
            return;

        if (PICK_BUTTON_HELD)
        {
            var list = Game.I.pipsHandler.AllWorkableFreePips;
            this.StartPickingPhase(WorkAction.Use, 0, 1, list, null, true, "");
        }
    }
}
