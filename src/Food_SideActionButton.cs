/*
 * Shown only for dwellings whose food needs action, the opposite case of FoodRemove; clicking
 * toggles activation, and non-dwellings fail.
 */
using UnityEngine;

public class Food_SideActionButton : SideActionLogic
{
    public override bool Action(ActionContext context)
    {
        var b = building as BuildingDwelling;

        if (ObjectUtils.IsNull(b)) return false;

        b.Action_ToggleActivation();

        return true;
    }

    public override bool ShowCheck()
    {
        var b = building as BuildingDwelling;

        if (ObjectUtils.IsNull(b)) return false;
        
        return b.IsInNeedOfAction_Food();
    }
}
