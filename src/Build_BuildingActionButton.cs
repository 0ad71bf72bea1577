/*
 * Side action that calls CheckOpenBuildingViewerForThis on the stored terrain, not the context's,
 * and returns true.
 */
using UnityEngine;

public class Build_BuildingActionButton : SideActionLogic
{
    public override bool Action(ActionContext context)
    {
        terrain.CheckOpenBuildingViewerForThis();
        
        return true;
    }
}
