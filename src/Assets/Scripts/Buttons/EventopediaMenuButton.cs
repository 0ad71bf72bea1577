/*
 * Opens the encyclopedia panel, either on an assigned definition or in its default view; the whole
 * button is disabled when the config turns the feature off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class EventopediaMenuButton : AbstractMenuButton
{
    public bool mainMenu;
    public GameElementDefinition def;

    public override void Awake()
    {
        // When the feature is off, returning here skips base.Awake altogether.
        if (!GConfig.I.enableAgepedia)
        {
            Disable();
            return;
        }
        if (mainMenu) isEnabledDuringPause = true;
        base.Awake();
    }

    public override void PerformLogic(bool isOn)
    {
        // The config is checked again at click time, and only a warning is logged when the feature
        // is off.
        if (!GConfig.I.enableAgepedia)
        {
            Debug.LogWarning("Agepedia is disabled.");
            return;
        }
        
        // In the tutorial scene, the Pensatory entry is shown no matter what def holds.
        if (Config.IN_TUTORIAL_SCENE)
        {
            BuildingDefinition pensatoryDef = I.buildingsHandler.GetDefinitionByName("Pensatory");
            I.eventopedia.MakeAppearAndShowInfoFor(pensatoryDef);
        }
        else
        {
            if (def != null)
            {
                I.eventopedia.MakeAppearAndShowInfoFor(def);
            }
            else
            {
                I.eventopedia.MakeAppear();
            }
        }
    }
}
