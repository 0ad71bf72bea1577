using UnityEngine;
using UnityEngine.UI;

// A scroll rect that code can scroll to a place at once (ScrollRectEnsureVisible puts a focused item in view).
public class AdvancedScrollRect : ScrollRect
{
    public void SetAnchoredPos(Vector2 position)
    {
        StopMovement();
        SetContentAnchoredPosition(position);
    }
}
