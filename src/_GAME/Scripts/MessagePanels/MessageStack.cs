/*
 * Shows text messages one at a time in a sliding panel. Add opens the panel with the first message
 * and queues later ones together with their callbacks. Closing either shuts the panel, runs the
 * current callback and unpauses, or runs the current callback and brings in the next queued
 * message. The two queues are filled and cleared together so their entries stay paired. Initialise
 * must run before Add, since it creates the queues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Cat;
public class MessageStack : MessagePanel
{
    Queue<string> pendingMessages;
    Queue<Action> pendingCallbacks;
    public TextUI textUI;

    public override void Initialise()
    {
        hasMessage = false;
        pendingMessages = new Queue<string>();
        pendingCallbacks = new Queue<Action>();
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

        // forceClear empties both queues and closes the panel instantly, without animation, before
        // the new message is handled.
        if (forceClear)
        {
            pendingMessages.Clear();
            pendingCallbacks.Clear();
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
            pendingMessages.Enqueue(message);
            pendingCallbacks.Enqueue(callback);
        }
    }

    /// <summary>
    /// Each callback runs when its own message is dismissed. With A showing and B queued, closing A
    /// runs A's callback and makes B's the current one.
    /// </summary>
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

            Action done = callback;
            callback = pendingCallbacks.Count > 0 ? pendingCallbacks.Dequeue() : null;
            if (done != null)
            {
                done();
            }

            StopAllCoroutines();
            StartCoroutine("NextMessageCoroutine");
        }
    }

    public IEnumerator NextMessageCoroutine()
    {
        yield return StartCoroutine("MoveOutOfSightBottomRoutine");
        textUI.Text = pendingMessages.Dequeue();
        PlaceOutTop();
        yield return StartCoroutine("MoveToTheMiddleRoutine");
    }

}
