/*
 * Passes pointer enter and exit on this element to its research tree instance, selecting it as
 * target or checking hide-info, only while CLICK_INSTEAD_OF_HOVER is false.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchTreeInfoHover : InteractableUIElement
{
    public BaseResearchTreeInstance Instance;

    public override void Enter()
    {
        base.Enter();
        if (!BaseResearchTreeInstance.CLICK_INSTEAD_OF_HOVER)
        {
            Instance.SelectAsTarget();
        }
    }

    public override void Exit()
    {
        base.Exit();
        if (!BaseResearchTreeInstance.CLICK_INSTEAD_OF_HOVER)
        {
            Instance.CheckHideInfo();
        }
    }
}
