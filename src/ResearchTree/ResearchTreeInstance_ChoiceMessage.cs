/*
 * Shows one building option inside the research choice message. AssignBuilding stores the
 * definition, its position in the container and the container itself, then sets the preview, the
 * Agepedia link, the arrows and the background sprite. Activate commits this option to the
 * container, refreshes the research tree instances and closes the message. It does that only when
 * the click didn't just open info, research choices aren't random, and SetChoiceEnabled has
 * enabled choosing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResearchTreeInstance_ChoiceMessage : BaseResearchTreeInstance
{
    private BuildingDefinition buildingDefinition;

    public override BuildingDefinition CurrentDefinition => buildingDefinition;

    private int indexInContainer;
    private BuildingResearchContainer currentContainer;
    public Image nextArrow;
    public Image selectionArrow;
    public Image highlightChoice;

    private bool choiceEnabled;

    // Called with a specific building definition
    public void AssignBuilding(BuildingDefinition def, int indexInContainer,
        BuildingResearchContainer currentContainer, bool isReachable)
    {
        buildingDefinition = def;
        this.indexInContainer = indexInContainer;
        this.currentContainer = currentContainer;
        SetSpriteForDefinition();
        GetComponent<ActivateAgepedia>().def = def;

        selectionArrow.enabled = false;
        highlightChoice.enabled = false;

        // The next arrow appears only when the container links to a further container.
        MonoExtensions.SetActive(nextArrow, currentContainer.nextContainer != null);
        
        backgroundImage.sprite = isReachable ? researchTree.spriteReachable : researchTree.spriteUndiscovered;
    }

    public void SetChoiceEnabled(bool choice)
    {
        choiceEnabled = choice;
    }

    public override void Activate()
    {
        base.Activate();
        if (justShownInfo)
        {
            return;
        }

        if (GConfig.I.randomResearchChoices)
        {
            return;
        }
        if (choiceEnabled)
        {
            // SelectChoice takes the option index plus one, so the first option (index 0) is
            // passed as 1, the same offset the tree node's random choice uses.
            currentContainer.SelectChoice(indexInContainer + 1, false);
            Game.I.researchTree.UpdateInstances();
            Game.I.researchChoiceMessage.CloseMessage(false);
        }
    }

    private void SetSpriteForDefinition()
    {
        buildingFrontImage.sprite = null;
        preview.SetPreview(CurrentDefinition, false, true);
    }

    protected override bool CanShowInfo()
    {
        return true;
    }

    public void SelectHighlight(bool choice)
    {
        selectionArrow.enabled = choice;
    }
    
    public void SelectHighlightChoice(bool choice)
    {
        highlightChoice.enabled = choice;
    }
}
