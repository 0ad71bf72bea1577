/*
 * Agepedia detail panel for elder definitions; SetDefinition leaves its content unchanged.
 */
using UnityEngine;

public class AgepediaElderInfoUI : AgepediaCustomInfoUI
{
    public void SetDefinition(ElderDefinition elderDef)
    {
    }
}
