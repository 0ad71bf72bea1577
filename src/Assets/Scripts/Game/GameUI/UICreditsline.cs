/*
 * One credits line as a coroutine step. It animates its literal Text, or the localized key when
 * Text is empty, then waits three seconds.
 */
using System.Collections;
using Cat;
using Cat.Localization;
using UnityEngine;

public class UICreditsLine : MonoBehaviour
{
    public bool startNewSection = false;
    public bool empty = false;
    public bool startScrollingHere = false;

    public string key;

    public string Text;

    public IEnumerator Appear()
    {
        // Empty spacer lines end at once, adding no delay.
        if (empty) yield break;
        
        //Custom text for structuring parent right now
        if (!string.IsNullOrEmpty(Text))
        {
            GetComponent<TextUI>().AnimateText(Text);
        }
        else
        {
            GetComponent<TextUI>().AnimateText(LocalizationEngine.GetText(key));
        }

        yield return new WaitForSeconds(3f);
    }
}
