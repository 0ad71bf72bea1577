/*
 * Messages wait in a queue that one coroutine drains, posting one every messagePeriod seconds.
 * queueCO is null whenever no drain is running, and AddMessage or OnEnable then start one. Posted
 * messages stay in log in posting order, and RefreshShownLines decides which of their instances
 * show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The game log: the short messages of the game, queued and added one at a time as lines of the log.
// Closed, it shows only the latest lines; opened (by its toggle buttons), the whole log.
// Messages that are not to be logged show as the latest line for a while, then leave it.
public class GameLogGUI : HidingMenuHandler
{
    public bool onAlwaysDuringPlay;
    public ToggleActionButton toggleActionButton;
    public ToggleActionButton toggleActionButton_Controller;
    public GameLogInstanceGUI instancePrefab;
    public Transform instancesParentTr;
    public int nLinesWhenClosed = 3;
    public float messagePeriod = 0.5f;
    public float unloggedMessageDuration = 3f;

    private readonly List<UIMessage> log = new List<UIMessage>();
    private readonly Queue<UIMessage> queue = new Queue<UIMessage>();
    private Coroutine queueCO;
    private bool wholeLogShown;

    public override void Initialise()
    {
        base.Initialise();
        if (instancesParentTr == null) instancesParentTr = transform;
        // Both toggle buttons drive the same ShowWholeLog, so either one opens or closes the whole
        // log.
        if (toggleActionButton != null) toggleActionButton.actionToggle = ShowWholeLog;
        if (toggleActionButton_Controller != null) toggleActionButton_Controller.actionToggle = ShowWholeLog;
        RefreshShownLines();
    }

    public void AddMessage(ShortMessageGUI.Message message)
    {
        queue.Enqueue(new UIMessage(message));
        // While inactive, the message only waits in the queue; OnEnable starts the drain later.
        if (queueCO == null && isActiveAndEnabled)
        {
            queueCO = StartCoroutine(QueueCO());
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (queueCO == null && queue.Count > 0)
        {
            queueCO = StartCoroutine(QueueCO());
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clears the handle so that the next AddMessage or OnEnable can start a drain again.
        queueCO = null;
    }

    public void StopQueue()
    {
        if (queueCO != null)
        {
            StopCoroutine(queueCO);
            queueCO = null;
        }
        // Queued messages are dropped; lines already posted stay in the log.
        queue.Clear();
    }

    public void ShowWholeLog(bool choice)
    {
        wholeLogShown = choice;
        RefreshShownLines();
    }

    private IEnumerator QueueCO()
    {
        while (queue.Count > 0)
        {
            var uiMessage = queue.Dequeue();
            Post(uiMessage);
            if (!uiMessage.message.logged)
            {
                // Started as its own coroutine, so the unlogged line's timer runs alongside the
                // queue.
                StartCoroutine(RemoveLaterCO(uiMessage));
            }
            yield return new WaitForSeconds(messagePeriod);
        }
        // Reset on exit, so a message added after the queue empties starts a new drain.
        queueCO = null;
    }

    private void Post(UIMessage uiMessage)
    {
        uiMessage.instance = Instantiate(instancePrefab, instancesParentTr);
        uiMessage.instance.SetMessage(uiMessage.message);
        uiMessage.instance.transform.SetAsLastSibling();
        log.Add(uiMessage);
        RefreshShownLines();
    }

    private IEnumerator RemoveLaterCO(UIMessage uiMessage)
    {
        yield return new WaitForSeconds(unloggedMessageDuration);
        log.Remove(uiMessage);
        Destroy(uiMessage.instance.gameObject);
        RefreshShownLines();
    }

    private void RefreshShownLines()
    {
        for (int i = 0; i < log.Count; i++)
        {
            // E.g. with 5 lines and nLinesWhenClosed 3, indices 2 to 4 show while closed, and all
            // 5 show while open.
            log[i].instance.Show(wholeLogShown || i >= log.Count - nLinesWhenClosed);
        }
    }
}
