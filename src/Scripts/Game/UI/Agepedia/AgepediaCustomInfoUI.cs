/*
 * Base class for Agepedia detail panels; it shows or hides its own GameObject.
 */
using UnityEngine;

public abstract class AgepediaCustomInfoUI : GameUIElement
{
    public void HidePanel()
    {
        gameObject.SetActiveFast(false);
    }

    public void ShowPanel()
    {
        gameObject.SetActiveFast(true);
    }
}
