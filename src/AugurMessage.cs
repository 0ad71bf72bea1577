/*
 * Presents one button per event prediction in a message panel and returns once the panel closes.
 * PoseChoiceCO grows the pool of choice widgets by cloning the first, wires each button to report
 * its index and close, opens the panel, and animates the localized text once the panel stops
 * moving. PerformRandomChoiceCO moves a slowing highlight across the choices, then presses a
 * randomly picked button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Cat.Localization;

public class AugurMessage : MessagePanel
{
    public AnimatedTextUI messageUI = null;
    List<UIAugurChoice> uiChoices;

    public IEnumerator PoseChoiceCO(List<EventPrediction> predictions, System.Action<int> choiceAction)
    {
        bool autoRolled = false;

        if (uiChoices == null)
        {
            uiChoices = GetComponentsInChildren<UIAugurChoice>(true).ToList();
        }

        // The first child is cloned until there is a widget per prediction, so at least one widget
        // must exist.
        while (uiChoices.Count < predictions.Count)
        {
            uiChoices.Add(uiChoices[0].Clone());
        }

        // All widgets are hidden first, so ones left over from a longer earlier list stay hidden.
        foreach (var uiChoice in uiChoices)
        {
            uiChoice.Hide();
        }
        for(int i = 0; i < predictions.Count; i++)
        {
            var choice = predictions[i];
            var uiChoice = uiChoices[i];
            uiChoice.Show();
            uiChoice.AddPrediction(choice);
            // A copy made each iteration: a lambda capturing the for variable i would see its
            // final value, predictions.Count, in every button.
            int _iPred = i;

            uiChoice.actionButton.action = (() =>
            {
                choiceAction.Invoke(_iPred);
                CloseMessage();
            });
        }

        OpenMenu(false);

        string txt = LocalizationEngine.GetText("augur_message");


        // Cleared before waiting, so text from an earlier message does not show while the panel
        // moves.
        messageUI.Text = "";
        while (IsMoving())
        {
            yield return null;
        }
        messageUI.AnimateText(txt);

        if (autoRolled)
        {
            StartCoroutine(PerformRandomChoiceCO());
        }

        // The coroutine ends only when the panel is no longer shown, which a choice button causes
        // through CloseMessage.
        while (IsShown())
        {
            yield return null;
        }
    }

    IEnumerator PerformRandomChoiceCO()
    {
        var choices = uiChoices;

        int nChoices = choices.Count;

        foreach (var choice in choices)
        {
            choice.SelectHighlight(false);
        }

        foreach(var choice in choices)
        {
            choice.SelectHighlightChoice(false);
        }

        int finalChoiceIndex = CRandom.I.Int(0, nChoices);

        int currentIndex = 0;
        float waitTime = 0.1f;
        // Ten steps, each waiting 10% longer than the last: from 0.1 s up to about 0.24 s, roughly
        // 1.6 s in total, leaving waitTime near 0.26 s.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(waitTime);
            waitTime *= 1.1f;
            currentIndex++;
            if (currentIndex >= nChoices)
                currentIndex = 0;

            foreach (var c in choices)
            {
                c.SelectHighlight(false);
            }

            choices[currentIndex].SelectHighlight(true);
        }

        // Keeps stepping at that final pace, wrapping past the last choice to 0, until the
        // highlight reaches the randomly picked index.
        while (finalChoiceIndex != currentIndex)
        {
            yield return new WaitForSeconds(waitTime);
            currentIndex++;
            if (currentIndex >= nChoices)
                currentIndex = 0;

            foreach (var c in choices)
            {
                c.SelectHighlight(false);
            }

            choices[currentIndex].SelectHighlight(true);
        }

        yield return new WaitForSeconds(waitTime);
        
        choices[currentIndex].SelectHighlightChoice(true);

        yield return new WaitForSeconds(1f);

        // After a one-second pause the highlighted button is activated as if clicked, which runs
        // its choice callback.
        choices[currentIndex].actionButton.Activate();
    }
}
