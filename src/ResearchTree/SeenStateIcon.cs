/*
 * Sets an icon's sprite from a definition's seen state: the locked sprite when it is locked and
 * showLocked is true, otherwise the empty sprite in every branch; then sizes the image natively.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeenStateIcon : GameUIElement
{
    public Image iconImage;

    public void UpdateSeenState(GameElementDefinition gDef, bool showLocked = false)
    {
        if (gDef.IsLocked() && showLocked)
        {
            iconImage.sprite = SpritesHandler.Instance.seenState_Locked;
        }
        else if (gDef.IsToBeExamined())
        {
            iconImage.sprite = SpritesHandler.Instance.emptySprite;
        }
        else if (gDef.IsAlreadyExamined())
        {
            iconImage.sprite = SpritesHandler.Instance.emptySprite;
        }
        else
        {
            iconImage.sprite = SpritesHandler.Instance.emptySprite;
        }
        iconImage.ForceNativeSize();
    }
}
