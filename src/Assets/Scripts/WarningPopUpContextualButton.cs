/*
 * Acts on the linked building when a warning choice has been set, then clears the choice and
 * refreshes the building's feedback.
 */
using UnityEngine;
using static Game;

public class WarningPopUpContextualButton : AbstractMenuButton
{
    private WarningChoice contextualActionChoice = WarningChoice.NONE;
    [HideInInspector]
    public Building building;
    
    public void SetWarningChoice(WarningChoice choice)
    {
        contextualActionChoice = choice;
    }

    public override void PerformLogic(bool isOn)
    {
        // Only choices other than NONE whose integer value lies between 0 and 8 trigger the
        // action, and the choice is cleared after every click.
        if (contextualActionChoice != WarningChoice.NONE && (int)contextualActionChoice >= 0 && (int)contextualActionChoice <= 8)
        {
            building.ActOn();
        }
        SetWarningChoice(WarningChoice.NONE);
        building.RefreshFeedback();
    }
}
