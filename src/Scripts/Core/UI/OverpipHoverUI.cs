/*
 * Hover element for the overpip indicator. The first tooltip line is fixed text. The second line
 * looks ahead from the current village size for the first layer whose overpip value changes, and
 * reports that value and layer. Leaving the element hides the shared threat-values panel.
 */
using Cat.Localization;
using UnityEngine;

public class OverpipHoverUI : InteractableUIElement
{
    public override string LogicTooltipText => LocalizationEngine.GetText("actions_overpip");

    /// <summary>
    /// Example: village size 12 with values 1, 1, 1 for layers 12 to 14 and 2 at layer 15 reports
    /// value 2 at size 15. If no change appears within 200 layers, both reported numbers stay 0.
    /// </summary>
    public override string LogicTooltipText2
    {
        get
        {
            int villageSize = Game.I.pipsHandler.VillageSize;
            int currentOverpipValue = 0;
            int nextLayerSize = 0;
            int nextLayerOverpipValue = 0;
            
            // Look ahead for the next layer whose Overpip value differs from the current one
            for (int i = 0; i < 200; i++)
            {
                int currentLayer = villageSize + i;
            
                int layerValue = Game.I.scalesHandler.ComputeOverpipValue(currentLayer);
                
                // The first layer, the current village size, sets the baseline value to compare
                // against.
                if (i == 0)
                {
                    currentOverpipValue = layerValue;
                }
                else if (layerValue != currentOverpipValue)
                {
                    nextLayerSize = currentLayer;
                    nextLayerOverpipValue = layerValue;
                    break;
                }
            }
            
            return LocalizationEngine.GetText("tp_actions_overpip") + "<br>" + LocalizationEngine.GetText("tp_overpip_next", ColorHelper.Colorize(nextLayerOverpipValue.ToString(), GameDefinitionType.EventDefinition), ColorHelper.Colorize(nextLayerSize.ToString(), ColorHelper.GoldenFizz));
        }
    }

    public override void Enter()
    {
        base.Enter();
    }

    public override void Exit()
    {
        base.Exit();
        
        // Hides the threat-values panel whenever the pointer leaves.
        CheckShowOverpipValues(false);
    }

    private void CheckShowOverpipValues(bool choice)
    {
        // Fills ten rows, one per layer from the current village size upward, then shows the panel
        // at this element.
        if (choice)
        {
            int villageSize = Game.I.pipsHandler.VillageSize;
            for (int i = 0; i < 10; i++)
            {
                int currentLayer = villageSize + i;
                int layerValue = Game.I.scalesHandler.ComputeOverpipValue(currentLayer);
                
                Game.I.uiThreatValues.SetRow(i, SpritesHandler.Instance.GetGeneralIcon("adult_pip"), currentLayer, SpritesHandler.Instance.GetIcon(EventNature.Risk), layerValue);
            }
            Game.I.uiThreatValues.ShowAt(tr);
        }
        else
        {
            Game.I.uiThreatValues.Hide();
        }
    }
}
