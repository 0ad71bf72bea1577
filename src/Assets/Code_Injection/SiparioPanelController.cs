using UnityEngine;

// The curtain of an input layer (e.g. the loading one): showing it closes the curtain's hole on its target
// (the middle of the screen without one), hiding it opens the hole again.
public class SiparioPanelController : GameUIElement
{
    public SiparioHolePanel holePanel;

    private Transform targetTr;

    public void SetTarget(Transform targetTr)
    {
        this.targetTr = targetTr;
    }

    public override void Show()
    {
        base.Show();
        Vector2 uiPos = targetTr != null ? FloatingUIElement.GetUIPosFromTransform(targetTr) : Vector2.zero;
        holePanel.CloseOn(uiPos);
    }

    public override void Hide()
    {
        if (holePanel != null && holePanel.isActiveAndEnabled)
        {
            holePanel.Open();
            return;
        }
        base.Hide();
    }
}
