/*
 * Fills the detail pane for one definition. Events use the layout without a description block and
 * all other types the one with it; the shared custom area panel is moved under the matching pivot.
 * Unknown definitions get a placeholder name and preview and stop there. The rest get their name
 * and preview, an elder animation when encountered, a history graph when history saving is on, and
 * a coming-soon marker for some types.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class EventopediaDescription : MonoBehaviour
{
    public GameObject DescriptionWithDesc;
    public GameObject DescriptionNoDesc;
    public UIGraph graph;
    public TextUI textName;
    public TextUI textNameNoDesc;
    public GameElementPreview preview;
    public EventopediaElder elder;
    public Transform customAreaPanelPivot;
    public Transform customAreaPanelPivotNoDesc;
    [HideInInspector] public GameElementDefinition currentElement;

    public GameObject ComingSoonArea;

    bool initialised = false;

    void Initialise()
    {
        initialised = true;
    }

    public void ShowInfoFor(GameElementDefinition gDef)
    {
        if (!initialised)
            Initialise();
        
        // Despite its name, this is true for every type except events; it selects the layout with
        // the description block.
        bool eventTab = gDef.DefType != GameDefinitionType.EventDefinition;
        DescriptionWithDesc.SetActive(eventTab);
        DescriptionNoDesc.SetActive(!eventTab);
        customAreaPanelPivot.SetActive(eventTab);
        customAreaPanelPivotNoDesc.SetActive(!eventTab);

        Transform panelPivot = eventTab ? customAreaPanelPivot : customAreaPanelPivotNoDesc;
        TextUI textUI = eventTab ? textName : textNameNoDesc;

        currentElement = gDef;
        Game.I.customAreaPanel.AssignTo(panelPivot, true, gDef);

        // Returns before the elder, graph and coming-soon steps.
        if (gDef.IsUnknown())
        {
            textUI.Text = Cat.Localization.LocalizationEngine.GetText("unknown_agepedia");
            preview.SetUnknown();
            return;
        }

        textUI.Text = gDef.GetPrettyName(false);
        preview.SetPreview(gDef, false);


        // elder
        if (gDef.IsEncountered())
            elder.StartTalking();

        // history
        if (GConfig.I.enableHistorySaving)
        {
            List<float> history = HistoryHelper.I.GetStatisticHistory(gDef);
            // The graph is skipped when there is no history; each value also serves as its own
            // label.
            if (history != null)
                graph.UpdateGraph(history.ToArray(), null, history.ConvertAll(x => x.ToString()).ToArray(), null, "");

        }

        bool comingSoon = false;

        // Scale, music and mechanic definitions, and building, terrain and creature-quirk traits,
        // show the coming-soon area.
        switch (gDef.DefType)
        {
            case GameDefinitionType.ScaleDefinition:
            case GameDefinitionType.MusicDefinition:
            case GameDefinitionType.MechanicDefinition:
                comingSoon = true;
                break;
            case GameDefinitionType.Trait:
                {
                    switch ((gDef as TraitDefinition).TraitType)
                    {
                        case TraitType.Building_Trait:
                        case TraitType.Terrain_Trait:
                        case TraitType.Creature_Quirk:
                            comingSoon = true;
                            break;
                    }
                }
                break;
        }
        ComingSoonArea.SetActive(comingSoon);
    }
}
