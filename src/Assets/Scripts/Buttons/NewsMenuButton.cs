/*
 * A menu button that asks the game singleton to show the news.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static Game;


public class NewsMenuButton : AbstractMenuButton
{
    public override void PerformLogic(bool isOn)
    {
        I.ShowNews();
    }
}
