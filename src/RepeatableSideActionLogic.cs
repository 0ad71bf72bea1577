/*
 * Side action logic that reports itself repeatable, so SideActionButton keeps the menu open after
 * use.
 */
using UnityEngine;

public class RepeatableSideActionLogic : SideActionLogic
{
    public override bool IsRepeatable()
    {
        return true;
    }
}
