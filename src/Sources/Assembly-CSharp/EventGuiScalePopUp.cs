/*
 * Popup that shows a scale change as an unsigned number with a sprite chosen by the sign flag. Set
 * stores the values and redraws. Draw is virtual and updates the sprite only once a scale is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventGuiScalePopUp : GameUIElement
{
    public ScaleDefinition Scale
    {
        get
        {
            return this.scale;
        }
    }

    public Image imageUI;

    public Text resourceTextUI;

    protected ScaleDefinition scale;

    protected bool positive;

    protected int value;

    public void Set(ScaleDefinition scale, bool positive, int value)
    {
        this.scale = scale;
        this.positive = positive;
        this.value = value;
        // The sign lives only in the positive flag, so a value of -3 displays as "3".
        this.SetText(Mathf.Abs(value).ToString());
        this.Draw();
    }

    public void SetText(string s)
    {
        this.resourceTextUI.text = s;
    }

    public virtual void Draw()
    {
        if (this.scale != null)
        {
            this.UpdateSprite();
        }
    }

    public void UpdateSprite()
    {
        // The positive flag selects the scale's badSprite, and otherwise goodSprite.
        if (this.positive)
        {
            this.imageUI.sprite = this.scale.badSprite;
            return;
        }
        this.imageUI.sprite = this.scale.goodSprite;
    }
}
