/*
 * Bobbing warning pop-up whose background, arrow and icon are set from a warning choice and an
 * optional colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningPopUp : UpDownPopUp
{
    public ValuedIconUI iconUI;
    public Image bgUI;
    public Image arrowUI;

    public Sprite genericWarningSprite;
    public Sprite needsFoodSprite;
    public Sprite canGrowChildrenSprite;
    public Sprite repairSprite;
    public Sprite dismantleRuinsSprite;

    public void SetWarningChoice(WarningChoice choice, GameElementFeedback gef, Color color = default(Color))
    {
        // An omitted colour, equal to default(Color), becomes white.
        if (color == default) color = Color.white;
        bgUI.color = color;
        arrowUI.color = color;

        // DEATH reuses the generic sprite. BSS, CSS and CUSTOM take their icon from the feedback
        // object's Name info, and they are the only cases that use gef. Any other choice leaves
        // the icon as it was.
        switch (choice)
        {
            case WarningChoice.GENERIC:
                iconUI.Assign(genericWarningSprite);
                break;
            case WarningChoice.FOOD:
                iconUI.Assign(needsFoodSprite);
                break;
            case WarningChoice.DEATH:
                iconUI.Assign(genericWarningSprite);
                break;
            case WarningChoice.GROWTH:
                iconUI.Assign(canGrowChildrenSprite);
                break;
            case WarningChoice.DISMANTLE_RUINS:
                iconUI.Assign(dismantleRuinsSprite);
                break;
            case WarningChoice.REPAIR:
                iconUI.Assign(repairSprite);
                break;
            case WarningChoice.BSS:
            case WarningChoice.CSS:
            case WarningChoice.CUSTOM:
                iconUI.Assign(gef, InfoType.Name);
                break;
        }
    }
}
