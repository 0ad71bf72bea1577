using System;
using System.Collections;
using System.Text.RegularExpressions;
using Cat.Localization;
using UnityEngine;

// The yes/no question the game poses over everything (quit, new game, options to keep...): a question, an
// optional title, a yes and a no button each running its action, and an optional delay after which the
// question answers itself with no. A question that can be cancelled closes with the back key, answering neither.
public class ConfirmationMessage : MessagePanel
{
    private static ConfirmationMessage _instance;
    public static ConfirmationMessage I => _instance;

    public TextUI questionTextUI;
    public TextUI titleTextUI;
    public ActionButton yesButton;
    public ActionButton noButton;

    /// <summary>Called whenever the posed question goes away (answered or cancelled).</summary>
    public Action onRemoveConfirmation;

    private bool canCancel;
    private Coroutine autoDenyCO;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public void PoseQuestion(string question, Action onYes, Action onNo = null, bool hideNoButton = false,
        string title = "", bool doNotShowConfirmButton = false, int secondsToWaitBeforePosingDeny = 0,
        bool formatURLS = false, string yesKey = "", string noKey = "", bool canCancel = false)
    {
        this.canCancel = canCancel;
        questionTextUI.Text = formatURLS ? Regex.Replace(question, @"https?://\S+", "<link=\"$0\"><u>$0</u></link>") : question;
        if (titleTextUI != null)
        {
            titleTextUI.Text = title;
            titleTextUI.SetActive(!string.IsNullOrEmpty(title));
        }

        SetButton(yesButton, onYes, string.IsNullOrEmpty(yesKey) ? "yes" : yesKey, !doNotShowConfirmButton);
        SetButton(noButton, onNo, string.IsNullOrEmpty(noKey) ? "no" : noKey, !hideNoButton);

        if (autoDenyCO != null) StopCoroutine(autoDenyCO);
        autoDenyCO = null;

        OpenMenu();
        if (secondsToWaitBeforePosingDeny > 0) autoDenyCO = StartCoroutine(AutoDenyCO(secondsToWaitBeforePosingDeny, onNo));
    }

    /// <summary>Poses the question and waits until it is answered or cancelled.</summary>
    public IEnumerator PoseQuestionAndWait(string question, Action onYes, Action onNo = null, bool hideNoButton = false, string title = "")
    {
        bool removed = false;
        Action previous = onRemoveConfirmation;
        onRemoveConfirmation = () => removed = true;
        PoseQuestion(question, onYes, onNo, hideNoButton, title);
        while (!removed) yield return null;
        onRemoveConfirmation = previous;
    }

    private void SetButton(ActionButton button, Action answer, string locKey, bool shown)
    {
        if (button == null) return;
        button.SetActive(shown);
        button.messageToClose = this;
        button.action = answer;
        if (!string.IsNullOrEmpty(locKey) && button.textUINew != null) button.textUINew.Text = LocalizationEngine.GetText(locKey);
    }

    private IEnumerator AutoDenyCO(int seconds, Action onNo)
    {
        yield return new WaitForSecondsRealtime(seconds);
        autoDenyCO = null;
        if (!IsOpen) yield break;
        CloseMessage();
        onNo?.Invoke();
    }

    public void Update()
    {
        if (canCancel && IsOpen && IsClickable() && StaticInput.InputDown(GameInput.back)) CloseMessage();
    }

    public override void CloseMessage(bool forceClear = false)
    {
        if (!CanClose(forceClear)) return;
        if (autoDenyCO != null) StopCoroutine(autoDenyCO);
        autoDenyCO = null;
        base.CloseMessage(forceClear);
        onRemoveConfirmation?.Invoke();
    }
}
