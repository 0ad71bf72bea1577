/*
 * Shows a check box state by swapping the sprite renderer between the on and off sprites.
 */
using UnityEngine;


public class CheckBox : MonoBehaviour
{
    public Sprite spriteOn;
    public Sprite spriteOff;
    public SpriteRenderer spriteRenderer;

    public void SetOn()
    {
        spriteRenderer.sprite = spriteOn;
    }

    public void SetOff()
    {
        spriteRenderer.sprite = spriteOff;
    }
}
