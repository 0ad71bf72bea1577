using UnityEngine;
using UnityEngine.EventSystems;
using static Game;
using static GameEvents;


public class NewsMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.ShowNews();
    }
}
