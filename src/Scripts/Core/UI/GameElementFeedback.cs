using UnityEngine;

/// <summary>
/// One piece of feedback to show in the UI (a pop-up over an element, an item of a list):
/// an icon or a definition, with a value, a text and a tooltip.
/// </summary>
public class GameElementFeedback
{
    public GameElementDefinition ged;
    public Sprite sprite;
    public Sprite innerSprite;
    public ToggledInt value;
    public LocKey text;
    public LocKey tooltip;

    public GameElementFeedback(GameElementDefinition ged)
    {
        this.ged = ged;
        sprite = ged != null ? ged.SpecificIcon : null;
    }

    public GameElementFeedback(Sprite sprite)
    {
        this.sprite = sprite;
    }

    public GameElementFeedback(Sprite sprite, LocKey text)
    {
        this.sprite = sprite;
        this.text = text;
    }

    public GameElementFeedback(Sprite sprite, LocKey text, LocKey tooltip, int value)
        : this(sprite, new ToggledInt(false, value), text, tooltip)
    {
    }

    public GameElementFeedback(Sprite sprite, ToggledInt value, LocKey text, LocKey tooltip)
    {
        this.sprite = sprite;
        this.value = value;
        this.text = text;
        this.tooltip = tooltip;
    }

    public Sprite Icon => sprite != null ? sprite : ged != null ? ged.SpecificIcon : null;
}
