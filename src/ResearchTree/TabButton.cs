/*
 * Tab button that finds its group among its parents when none is set, stays usable during pause,
 * and hands selection and visual selection to that group.
 */
using System;
using UnityEngine;

public class TabButton : AbstractMenuButton
{
    [Header("Tabs")]
    public TabButtonsGroup group;
    public int tabGroupIndex;
    public ValuedIconUI groupIconUI;
    public Action action;

    public override void Awake()
    {
        base.Awake();
        if (group == null)
        {
            group = GetComponentInParent<TabButtonsGroup>();
        }
        isEnabledDuringPause = true;
    }

    public override void PerformLogic(bool isOn)
    {
        group.HandleTabSelected(this, true);
    }

    public void VisualSelect()
    {
        group.HandleTabVisualSelected(this);
    }
}
