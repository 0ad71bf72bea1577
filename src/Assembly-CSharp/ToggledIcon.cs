/*
 * Swaps an image between its on sprite and its off sprite according to a boolean.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggledIcon : GameUIElement
{
    public Image image;
    public Sprite spriteON;
    public Sprite spriteOFF;

    public void SetOn(bool choice)
    {
        image.sprite = choice ? spriteON : spriteOFF;
    }
}
