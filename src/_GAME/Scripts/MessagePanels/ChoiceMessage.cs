using System;
using System.Collections.Generic;
using UnityEngine;

// The message of a choice event: its question over one choice UI per path (the choices of each path with
// their chances and effects); picking a path's button tells the event which one and closes the message.
public class ChoiceMessage : MessagePanel
{
    public TextUI questionTextUI;
    public UIList uiChoices;

    public void PoseChoice(List<List<EventChoice>> paths, string text, Action<int> onChoice)
    {
        questionTextUI.Text = text;
        foreach (MonoBehaviour item in uiChoices.Items()) item.SetActive(false);

        for (int i = 0; i < paths.Count; i++)
        {
            var ui = (UIEventChoice)uiChoices.GetItem(i);
            ui.Show();
            ui.AddChoices(paths[i]);
            int chosen = i;
            ui.actionButton.action = () =>
            {
                CloseMessage();
                onChoice(chosen);
            };
        }

        OpenMenu();
    }
}
