/*
 * Fills a choice button and its effect rows for a set of weighted event choices. AddChoices labels
 * the button from the first choice, hides every pooled effect row, then gives each choice its
 * share of the total weight. AddChoice shows the row at the same index, prints the chance, fills
 * the effects and refits the layout.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class UIEventChoice: InteractableUIElement
{
    public UIList choiceEffectUIs;
    public ActionButton actionButton;

    /// <summary>
    /// Copied onto each row's effects recap before that recap is filled.
    /// </summary>
    public bool isAgepedia = false;

    public void AddChoices(List<EventChoice> choices)
    {
        actionButton.textUINew.SetFont(OConfig.Instance.font);
        // Needs at least one choice; the first choice's forced key wins over the key built from
        // its lockey.
        if (choices[0].forcedLocKey.Exists())
        {
            actionButton.textUINew.Text = Cat.Localization.LocalizationEngine.GetText(choices[0].forcedLocKey);
        }
        else
        {
            actionButton.textUINew.Text = Cat.Localization.LocalizationEngine.GetText(
                "choice_" + choices[0].lockey);

        }
        // Shares are weight over the total, so weights 1 and 3 give 25% and 75%.
        float totalWeight = choices.Sum(c => c.weight);
        foreach (MonoBehaviour behaviour in choiceEffectUIs.Items())
        {
            behaviour.SetActive(false);
        }

        for (int i = 0; i < choices.Count; i++)
        {
            EventChoice choice = choices[i];
            float percentage = choice.weight/ totalWeight;
                AddChoice(i, choice, percentage);

        }
    }

    private void AddChoice(int index, EventChoice eChoice, float percentage)
    {
        ChoiceEffectUI chosenChoiceEffectUI = choiceEffectUIs.GetItem(index) as ChoiceEffectUI;
        chosenChoiceEffectUI.Show();
        // A choice holding all the weight has a share of 1 and hides its chance label.
        if (percentage >= 1f)
        {
            chosenChoiceEffectUI.chanceUI.Hide();
        }
        else
        {
            chosenChoiceEffectUI.chanceUI.Show();
            chosenChoiceEffectUI.chanceUI.SetText($"{Mathf.RoundToInt(percentage * 100)}%");
        }
        
        UIUtils.RefreshLayout(Game.I.choiceMessage.RectTr);

        bool useRich = true;
        chosenChoiceEffectUI.effectsRecapUI.isAgepedia = isAgepedia;
        if (eChoice.relatedEventDef == null)
        {
            chosenChoiceEffectUI.effectsRecapUI.SetEffectsFromChoice(eChoice, false,useRich);
        }
        else
        {
            chosenChoiceEffectUI.effectsRecapUI.SetEffectsFromEvent(eChoice.relatedEventDef,useRich);
        }
        // The inner fitter runs before the outer one so the row measures the recap's new size.
        chosenChoiceEffectUI.effectsRecapUI.GetComponent<ActualContentFitter>().Trigger();
        chosenChoiceEffectUI.GetComponent<ActualContentFitter>().Trigger();

        if (index == 0) actionButton.SetInteractable(true);
        if (eChoice.name == "yesGo_SANTA" && index ==0) // yes, BAD, but the best I can think of
        {
            // The static flag is raised only around these checks and lowered right after; the
            // button is disabled when every dissipate effect under the choice fails its check.
            DissipateResourcesAtPipoEffect.FORCE_PASS_CHECK = true;
            if (eChoice.GetComponentsInChildren<DissipateResourcesAtPipoEffect>(true)
                .All(x => !x.Check(out _)))
            {
                actionButton.SetInteractable(false);
            }
            DissipateResourcesAtPipoEffect.FORCE_PASS_CHECK = false;

        }
    }
}
