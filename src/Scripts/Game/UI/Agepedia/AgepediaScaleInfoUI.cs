/*
 * Agepedia panel for scale definitions; SetDefinition only titles its general section.
 */
using UnityEngine;

public class AgepediaScaleInfoUI : AgepediaCustomInfoUI
{
    public InfoContainerUI generalUI;
    public void SetDefinition(ScaleDefinition scaleDef)
    {
        // General
        generalUI.SetTitle("general", "info_general", true);
    }
}
