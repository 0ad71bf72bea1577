using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static GameEvents;


public class ExitGameMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        
    }
}
