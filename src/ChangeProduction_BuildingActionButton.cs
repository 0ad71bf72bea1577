/*
 * Side action that steps a building's production exchange in direction dir; with dir 0 it opens
 * the exchange list for the building instead. It is locked while the building cannot be
 * deactivated, and it closes the menu after use.
 */
using UnityEngine;

public class ChangeProduction_BuildingActionButton : SideActionLogic
{
    public ChangeProduction_BuildingActionButton(int dir)
    {
        this.dir = dir;
    }

    private int dir = 0;
    
    public override bool IsRepeatable()
    {
        return false;
    }

    public override bool LockedCheck(bool pop = false)
    {
        if (!building.CanBeDeactivated(pop))
        {
            return true;
        }

        return base.LockedCheck(pop);
    }

    public override bool Action(ActionContext context)
    {
        if (dir == 0)
        {
            Game.I.exchangeListUI.SetBuilding(building);

            return true;
        }

        // ActOn is called before advancing only when the building is activated, and is called
        // again after advancing.
        if (building.Activated) building.ActOn();
        building.AdvanceToNextAvailableProductionExchange(false, true, dir);
        building.ActOn();
        
        return true;
    }
}
