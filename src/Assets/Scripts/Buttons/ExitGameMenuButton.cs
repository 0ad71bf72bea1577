/*
 * A menu button whose click performs no action of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class ExitGameMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        
    }
}
