/*
 * Warning icon that shows a count and switches its parent on before showing. A right click sets
 * Dismissed, which the warnings handler reads to keep the icon hidden.
 */
using UnityEngine;

[RequireComponent(typeof(RightButtonEvent))]
public class WarningIcon : HidingMenuHandler
{
    public GameObject RootParentGO;
    public TextUI textUI;
    public int currentNumber = 0;
    public bool Dismissed = false;

    public override void Initialise()
    {
        base.Initialise();
        GetOrAddComponent<RightButtonEvent>().onRightDown += SecondaryAction;
        DisableManualControl();
    }

    void SecondaryAction()
    {
        Dismiss();
    }

    void Dismiss()
    {
        Dismissed = true;
    }

    public void SetNumber(int n)
    {
        // The label is rewritten only when the number changes; the stored number is updated either
        // way.
        if (currentNumber != n)
        {
            textUI.Text = n.ToString();
        }
        currentNumber = n;
    }

    public override void SetPhaseShown(bool testing = false, bool resetAutoBlock = false)
    {
        transform.parent.SetActive(true);
        base.SetPhaseShown(testing, resetAutoBlock);
    }
}
