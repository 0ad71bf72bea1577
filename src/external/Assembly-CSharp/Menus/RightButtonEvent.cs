/*
 * Fires onRightDown and onRightUp when the secondary action input goes down or up while the
 * pointer is over this object. Hover is tracked through the pointer enter and exit events, and the
 * component also runs in edit mode.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[AddComponentMenu("Event/RightButtonEvent")]
public class RightButtonEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
    public Action onRightDown;

    public Action onRightUp;

    private bool isOver;

    private void Update()
    {
        if (isOver)
        {
            if (StaticInput.InputDown(GameInput.secondaryAction))
            {
                onRightDown.Trigger();
            }
            if (StaticInput.InputUp(GameInput.secondaryAction))
            {
                onRightUp.Trigger();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isOver = false;
    }
}
