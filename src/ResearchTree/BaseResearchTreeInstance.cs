using UnityEngine;
using UnityEngine.UI;

// Base of the research instances (in the research tree and in the research choice message): a button showing a
// building definition. Hovering it (or, with CLICK_INSTEAD_OF_HOVER, a first click) makes it the tree's target and
// shows the definition's information; the click that only showed the information does nothing else (justShownInfo).
public abstract class BaseResearchTreeInstance : AbstractMenuButton
{
    public static bool CLICK_INSTEAD_OF_HOVER = false;

    [Header("Base references")]
    public Image backgroundImage;
    public Image buttonImage;
    public Image buildingFrontImage;
    public GameElementPreview preview;

    protected ResearchTree researchTree;
    protected bool justShownInfo;

    public abstract BuildingDefinition CurrentDefinition { get; }

    protected abstract bool CanShowInfo();

    public virtual void Initialise(ResearchTree researchTree)
    {
        this.researchTree = researchTree;
    }

    public override void PerformLogic(bool isOn)
    {
        justShownInfo = false;
        if (CLICK_INSTEAD_OF_HOVER && !IsShowingInfo())
        {
            SelectAsTarget();
            justShownInfo = IsShowingInfo();
        }
    }

    public override void Activate()
    {
        justShownInfo = false;
        base.Activate();
    }

    public void SelectAsTarget()
    {
        Game.I.researchTree.ChangeTarget(this);
        if (CanShowInfo())
        {
            Game.I.buildingInfo.SetDefinitionAndShow(CurrentDefinition, false, true, RectTr);
        }
    }

    public void CheckHideInfo()
    {
        if (IsShowingInfo())
        {
            Game.I.buildingInfo.HideAndDeselect();
        }
    }

    private bool IsShowingInfo()
    {
        var info = Game.I.buildingInfo;
        return info != null && info.IsShown() && info.Definition == CurrentDefinition;
    }

    protected void SetSprite(Sprite sprite)
    {
        buildingFrontImage.sprite = sprite;
    }

    protected void SetColor(Color color)
    {
        buildingFrontImage.color = color;
    }
}
