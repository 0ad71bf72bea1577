using UnityEngine;
using UnityEngine.UI;

// The outer part of a scale's column in the events tree: the scale's class picture above it, the mark of today,
// the next flow change and the destinies still to come.
public class EventTreeTimelineOutUI : GameUIElement
{
    public Image scaleNowUI;
    public Image futureFlowUI;
    public TextUI futureFlowValueUI;
    public Image destinyUI;
    public TextUI destinyValueUI;

    public ScaleBalance ScaleBalance { get; private set; }

    public void SetScale(ScaleBalance scaleBalance, ClassImageUI classImageUI)
    {
        ScaleBalance = scaleBalance;
        classImageUI.AssignScale(scaleBalance.scale);
        classImageUI.SetActive(scaleBalance.saveData.Visible && !scaleBalance.saveData.Destroyed);
        Vector3 p = classImageUI.transform.position;
        classImageUI.transform.position = new Vector3(transform.position.x, p.y, p.z);
    }
}
