using Cat.GameLoop;
using EasyCharacterMovement;
using I2.Loc;
using UnityEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using static Game;
using static GameEvents;


public class NewsMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.ShowNews();
    }
}
