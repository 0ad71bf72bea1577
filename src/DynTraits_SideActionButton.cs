/*
 * Side action with no effect of its own: hovering shows the building's traits panel and leaving
 * hides it. It is not repeatable and always has a tooltip.
 */
using UnityEngine;

public class DynTraits_SideActionButton : SideActionLogic
{
    public override bool Action(ActionContext context)
    {
        return true;
    }

    public override bool ShowTooltip => true;
    
    public override bool IsRepeatable()
    {
        return false;
    }
    
    public override void ShowHoverInfo()
    {
        building.infoUI.ShowTraits();
    }
    
    public override void HideHoverInfo()
    {
        building.infoUI.HideTraits();
    }
}
