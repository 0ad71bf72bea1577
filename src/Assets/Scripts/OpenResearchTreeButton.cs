/*
 * A button that opens the research tree and shows the current research target. Its icon is a plain
 * image when nothing is chosen or everything is researched, and a child composite building sprite
 * when a building is chosen. The attached encyclopedia activator follows the same definition.
 * Hovering shows building info for the current research, and leaving hides it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static MonoExtensions;
using static Game;


public class OpenResearchTreeButton : AbstractMenuButton
{
    public Image iconUI;
    private BuildingCompositeSprite buildingCompositeSprite;
    public Sprite notChosenSprite;
    public Sprite allResearchedSprite;
    private Ref<ActivateAgepedia> agep;

    public override void Awake()
    {
        base.Awake();
        isEnabledDuringPause = false;
    }

    public override void PerformLogic(bool isOn)
    {
        // Clicks count only while focus is on the grid, and the tree opens only if research is
        // available, its bar is enabled and the game is playing.
        if (!StaticInput.IsFocusingOnGrid) return;
        if (I.researchHandler.IsAvailable() && I.researchBarGUI.IsEnabled() && I.GameIsPlaying())
            I.researchTree.ShowTree();
    }

    public void SetChosen(BuildingDefinition def)
    {
        iconUI.enabled = false;

        buildingCompositeSprite = this.GetOrAddComponentInNewChild<BuildingCompositeSprite>("CompositeSprite");
        buildingCompositeSprite.LoadDefinition(def, true);
        buildingCompositeSprite.ShowActiveGroup();
        buildingCompositeSprite.Show();

        // The activator is fetched or added once and then cached in the Ref.
        if (agep.isNull) agep.Set(gameObject.GetOrAddComponent<ActivateAgepedia>());
        agep.reference.AssignDef(def);
    }

    public void SetNotChosen()
    {
        iconUI.enabled = true;
        iconUI.sprite = notChosenSprite;

        buildingCompositeSprite = this.GetOrAddComponentInNewChild<BuildingCompositeSprite>("CompositeSprite");
        buildingCompositeSprite.Hide();

        if (agep.isNull) agep.Set(gameObject.GetOrAddComponent<ActivateAgepedia>());
        // Clearing the definition keeps the activator in step with the unchosen icon.
        agep.reference.AssignDef(null);
    }

    /// <summary>
    /// Only the image changes; the composite sprite keeps whatever state it had.
    /// </summary>
    public void SetAllResearched()
    {
        iconUI.enabled = true;
        iconUI.sprite = allResearchedSprite;
    }

    public override void EnterSlow()
    {
        base.EnterSlow();        
        // get the current research if there's one
        if (I.researchHandler.IsCurrentlyResearchingSomething())
            I.buildingInfo.SetDefinitionAndShow(I.researchHandler.GetCurrentResearchingBuilding(), false, true, uiRectTr);
    }

    /// <summary>
    /// Leaving always hides building info, even if entering showed none.
    /// </summary>
    public override void Exit()
    {
        base.Exit();
        I.buildingInfo.HideAndDeselect();
    }
}
