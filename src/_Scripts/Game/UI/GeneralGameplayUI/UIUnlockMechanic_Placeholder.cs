/*
 * Holds up to two UIUnlockMechanic rows in one slot of the unlock layout. The AssignUI methods
 * reparent a row under a pivot and set its height, and RefreshPoints forwards to each reference
 * that is set. The height, 140 when alternate and 240 otherwise, reads isAlternate at the time of
 * assignment, so Assign must run first for it to apply.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cat.Localization;
using Object = UnityEngine.Object;




[HeaderMark("Meta (Band Element)", TColor.Orchis)]
public class UIUnlockMechanic_Placeholder : GameUIElement
{
    public RectTransform Pivot;
    public RectTransform Pivot1;
    public RectTransform Pivot2;

    public MechanicDefinition[] mechanicDefs;
    public int order;
    public bool isAlternate;
    
    public Ref<UIUnlockMechanic> uiRef;
    public Ref<UIUnlockMechanic> uiRef2;

    public void AssignUI(UIUnlockMechanic ui)
    {
        uiRef.Set(ui);
        TransformUtils.AssignParent(ui.transform, Pivot);
        ui.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, isAlternate ? 140 : 240);
    }
    
    public void AssignUI1(UIUnlockMechanic ui)
    {
        // Stores into uiRef, as AssignUI does, so a row placed here replaces the row under Pivot
        // as the one RefreshPoints reaches.
        uiRef.Set(ui);
        TransformUtils.AssignParent(ui.transform, Pivot1);
        ui.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, isAlternate ? 140 : 240);
    }
    
    public void AssignUI2(UIUnlockMechanic ui)
    {
        uiRef2.Set(ui);
        TransformUtils.AssignParent(ui.transform, Pivot2);
        ui.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, isAlternate ? 140 : 240);
    }

    public void Assign(MechanicDefinition[] mechanicDefs, int order, bool isAlternate)
    {
        this.mechanicDefs = mechanicDefs;
        this.order = order;
        this.isAlternate = isAlternate;
    }
    
    public void RefreshPoints()
    {
        if (uiRef.isSet)
            uiRef.reference.RefreshPoints();
        if (uiRef2.isSet)
            uiRef2.reference.RefreshPoints();
    }
}
