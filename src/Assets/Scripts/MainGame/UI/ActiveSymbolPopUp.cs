/*
 * Switches an Image between an active and an inactive sprite and remembers which one is set.
 * Initialise starts it inactive, and SetState sends the call to SetActive or SetInactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActiveSymbolPopUp : GameUIElement
{

	public Sprite activeSprite;
	public Sprite inactiveSprite;
    public Image imageUI;

    private bool _isActive;

    public void Initialise()
    {
        SetInactive();
    }

    public void SetState(bool activated)
    {
        if (activated)
        {
            SetActive();
        }
        else
        {
            SetInactive();
        }
    }

    public void SetActive()
    {
        _isActive = true;
        imageUI.sprite = activeSprite;
    }

    public void SetInactive()
    {
        _isActive = false;
        imageUI.sprite = inactiveSprite;
    }

    /// <summary>
    /// Reports the last SetActive or SetInactive call, not the sprite currently on the image.
    /// </summary>
    public bool IsActive { get { return this._isActive; } }

}
