/*
 * Toggles pinning of the target menu on each activation, showing the pinned sprite while pinned
 * and the stored unpinned sprite otherwise. SetDown and SetUp choose which unpinned sprite is
 * stored and show it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinMenuButton : InteractableUIElement
{
    public Image image;

    public HidingMenuHandler targetMenu;

    private bool pinOn = false;
    /// <summary>
    /// Stays null until SetDown or SetUp is called.
    /// </summary>
    private Sprite currentUnpinnedSprite;

    public override void Activate()
    {
        pinOn = !pinOn;
        if (pinOn)
        {
            targetMenu.SetShownPinned(true);
            image.sprite = Game.I.spritesHandler.pinnedSprite;
        }
        else
        {
            targetMenu.SetShownPinned(false);
            image.sprite = currentUnpinnedSprite;
        }
    }

    public void SetDown()
    {
        currentUnpinnedSprite = Game.I.spritesHandler.unpinnedDownSprite;
        image.sprite = currentUnpinnedSprite;
    }
    public void SetUp()
    {
        currentUnpinnedSprite = Game.I.spritesHandler.unpinnedUpSprite;
        image.sprite = currentUnpinnedSprite;
    }

}
