/*
 * Tints the SpriteRenderer on the same object with one of three preset colours chosen by Choice,
 * or with any colour through SetColor.
 */
using UnityEngine;

public class BackSky : MonoBehaviour
{

    public Color clearColor;

    public Color nightColor;

    public Color darknightColor;

    public enum Choice
    {
        clear,
        night,
        darknight

    }

    /// <summary>
    /// The renderer is looked up again on each call; a Choice value outside the three cases leaves
    /// the colour unchanged.
    /// </summary>
    public void SetChoice(Choice c)
    {
        switch (c)
        {
            case Choice.clear:
                GetComponent<SpriteRenderer>().color = clearColor;

                break;
            case Choice.night:
                GetComponent<SpriteRenderer>().color = nightColor;

                break;
            case Choice.darknight:
                GetComponent<SpriteRenderer>().color = darknightColor;

                break;
        }
    }

    public void SetColor(Color c)
    {
        GetComponent<SpriteRenderer>().color = c;
    }
}
