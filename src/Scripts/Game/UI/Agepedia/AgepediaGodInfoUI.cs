/*
 * Prepares the Agepedia info panel for a god by titling its general section.
 */
using UnityEngine;

public class AgepediaGodInfoUI : AgepediaCustomInfoUI
{
    /// <summary>
    /// Section that SetDefinition titles with the "general" and "info_general" strings.
    /// </summary>
    public InfoContainerUI generalUI;
    public void SetDefinition(GodDefinition godDef)
    {
        // General
        generalUI.SetTitle("general", "info_general", true);
    }
}
