/*
 * Agepedia panel for mechanic definitions; SetDefinition only titles its general section.
 */
using UnityEngine;

public class AgepediaMechanicInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public void SetDefinition(MechanicDefinition def)
    {
        // General
        generalUI.SetTitle("general", "info_mechanic_general", true);
    }
}
