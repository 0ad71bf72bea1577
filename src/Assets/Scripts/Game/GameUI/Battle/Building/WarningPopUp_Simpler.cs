using UnityEngine;
using UnityEngine.UI;

// A building's small warning pop-up of a temporary state: just an icon, shown or hidden.
public class WarningPopUp_Simpler : GameUIElement
{
    public Image iconUI;
}
