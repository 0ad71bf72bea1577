/*
 * Side action that calls ActOn on the context's building and always returns success.
 */
using UnityEngine;

public class Activate_SideActionButton : SideActionLogic
{
    public override bool Action(ActionContext context)
    {
        context.building.ActOn();

        return true;
    }
}
