using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Base of the research instances (in the research tree and in the research choice message): a button showing a
// building definition. Hovering it (or, with CLICK_INSTEAD_OF_HOVER, a first click) makes it the tree's target and
// shows the definition's information; the click that only showed the information does nothing else (justShownInfo).
// A research just completed pulses when the tree is next shown (AnimateCompletion), unless a new research clears it.
public abstract class BaseResearchTreeInstance : AbstractMenuButton
{
    public static bool CLICK_INSTEAD_OF_HOVER = false;
    /// <summary>The researches not yet reachable show the unknown sprite instead of their building.</summary>
    public static bool RESEARCHES_ARE_HIDDEN = false;

    [Header("Base references")]
    public Image backgroundImage;
    public Image buttonImage;
    public Image buildingFrontImage;
    public GameElementPreview preview;

    protected ResearchTree researchTree;
    protected bool justShownInfo;
    private bool completionPending;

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

    /// <summary>The tree's target changed: an instance that is no longer it stops showing its information.</summary>
    public void ChangeTarget(BaseResearchTreeInstance target)
    {
        if (target != this)
        {
            CheckHideInfo();
        }
    }

    /// <summary>Fits the instance to its content (the lists its state shows) after it moved or changed state.</summary>
    public void RefreshSize()
    {
        if (RectTr != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }
    }

    /// <summary>Marks the research as just completed and pulses it as soon as it is in view.</summary>
    public void AnimateCompletion()
    {
        completionPending = true;
        CheckAnimation();
    }

    /// <summary>Plays the completion pulse still waiting, if the instance is in view.</summary>
    public void CheckAnimation()
    {
        if (!completionPending || !isActiveAndEnabled)
        {
            return;
        }

        completionPending = false;
        StartCoroutine(CompletionCO());
    }

    private IEnumerator CompletionCO()
    {
        SquashIt(buttonImage, backgroundImage);
        StartCoroutine(PulseMaterialCO(backgroundImage, PulseColor.WHITE, PulseColor.NONE, 0, 2, true));
        yield return PulseMaterialCO(buttonImage, PulseColor.WHITE, PulseColor.NONE, 0, 2, true);
    }

    /// <summary>Forgets a completion not yet shown (a new research started).</summary>
    public void ClearCompletion()
    {
        completionPending = false;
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
