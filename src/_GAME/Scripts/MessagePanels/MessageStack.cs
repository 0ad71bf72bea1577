using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Cat;
public class MessageStack : MessagePanel
{
    Stack<string> pendingMessages;
    public TextUI textUI;

    public override void Initialise()
    {
        hasMessage = false;
        pendingMessages = new Stack<string>();
        PlaceOutOfSight();

        base.Initialise();

    }



    private bool hasMessage;

    private Action callback;

    public void Add(string s, bool forceClear = false, Action callback = null)
    {
        string message = "";
        int length = 0;
        for (int i = 0; i < s.Length; i++)
        {
            message += s[i];
            length++;

        }

        if (forceClear)
        {
            pendingMessages.Clear();
            CloseMessage(true);
        }

        if (!hasMessage)
        {
            Game.I.SetPaused(true);
            OpenMenu();
            textUI.Text = message;
            this.callback = callback;
            hasMessage = true;
        }
        else
        {
            pendingMessages.Push(message);
        }
    }

    public override void CloseMessage(bool forceClear = false)
    {

        if (pendingMessages.Count == 0)
        {
            base.CloseMessage(forceClear);
            hasMessage = false;
            if (callback != null)
            {
                callback();
                callback = null;
            }

            Game.I.SetPaused(false);
        }
        else
        {

            StopAllCoroutines();
            StartCoroutine("NextMessageCoroutine");
        }
    }

    public IEnumerator NextMessageCoroutine()
    {
        yield return StartCoroutine("MoveOutOfSightBottomRoutine");
        textUI.Text = pendingMessages.Pop();
        PlaceOutTop();
        yield return StartCoroutine("MoveToTheMiddleRoutine");
    }

}
