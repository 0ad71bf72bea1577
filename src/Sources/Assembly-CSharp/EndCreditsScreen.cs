/*
 * Plays the end credits as a coroutine. LoadCredits gathers every credit line under this object
 * and assigns each its text. Animate then reveals the lines one by one, clearing the screen at
 * each section start and pausing before the next section begins. The shared skipping flag, set by
 * Skip when the pause input is pressed during Update, makes the loop and every pause end early and
 * hides all lines.
 */
using Cat.Localization;
using System.Collections;
using System.Linq;
using UnityEngine;

public class EndCreditsScreen : MessagePanel
{
    public static Ref<EndCreditsScreen> _instance;
    /// <summary>
    /// Lazily finds the scene's credits screen on first access and caches it in _instance.
    /// </summary>
    public static EndCreditsScreen I
    {
        get
        {
            if (_instance.isNull)
            {
                _instance.Set(FindObjectOfType<EndCreditsScreen>());
            }
            return _instance.reference;
        }
    }

    public bool IsShowingCredits { get; private set; } = false;

    public System.Collections.Generic.List<UICreditsLine> Lines;
    bool skipping = false;

    public IEnumerator Animate()
    {
        IsShowingCredits = true;
        skipping = false;

        // Load the contents
        yield return LoadCredits();

        // Deactivate all lines
        foreach (UICreditsLine line in Lines)
        {
            line.SetActive(false);
        }

        for (int iLine = 0; iLine < Lines.Count; iLine++)
        {
            bool abortLoop = skipping;
            if (abortLoop)
            {
                break;
            }

            UICreditsLine line = Lines[iLine];

            // Looks one line ahead, so a section stays on screen for a pause before the next
            // section's first line clears it. The last line has no next line, so this is false for
            // it.
            bool nextStartNewSection = iLine < Lines.Count - 1 && Lines[iLine + 1].startNewSection;

            if (line.startNewSection)
            {
                // Deactivate all lines
                foreach (UICreditsLine l in Lines)
                {
                    l.SetActive(false);
                }
            }

            // Activate this line
            line.SetActive(true);

            // If it starts scrolling, activate the panel scroller
            if (line.startScrollingHere)
            {
                // Once enabled, the scroller stays on for the rest of the credits unless Skip
                // turns it off.
                GetComponent<MoveUIPP>().enabled = true;
            }

            // Bring it to stable position and waut
            if (!skipping)
            {
                yield return line.Appear();
            }

            // try to pause asap
            if (nextStartNewSection)
            {
                // After a skip, SkippablePause returns at once, so the final 10 s wait is also cut
                // short and IsShowingCredits is still reset.
                yield return SkippablePause(4f);
            }
        }

        // Wait at the end for a while
        yield return SkippablePause(10f);
        IsShowingCredits = false;
    }

    public IEnumerator SkippablePause(float period)
    {
        float t = 0f;
        // Counts frame time until the period is reached. At 60 fps a 4 s pause takes about 240
        // frames. It exits on the first frame where skipping is set.
        while (t < period)
        {
            if (skipping)
            {
                break;
            }

            t += Time.deltaTime;
            yield return null;
        }
    }

    public void Update()
    {
        // Input is read only while credits run and before a skip, so a second press does nothing.
        bool abort = !IsShowingCredits || skipping;
        if (!abort)
        {
            bool skip = StaticInput.InputDown(GameInput.pause, false);
            if (skip)
            {
                Skip();
            }
        }
    }

    public void Skip()
    {
        skipping = true;
        Game.I.elder.PlayVoiceSFX(AudioID.sad);
        // Disable scroller
        GetComponent<MoveUIPP>().enabled = false;

        // Deactivate all lines
        foreach (UICreditsLine line in Lines)
        {
            line.SetActive(false);
        }
    }

    private IEnumerator LoadCredits()
    {
        Lines = GetComponentsInChildren<UICreditsLine>(true).ToList();

        // Only non-empty lines consume a number. The 7th non-empty line shows the localisation
        // credit built from the current language. The numbering continues past it, so the next
        // line gets "end_credits_8".
        int pos = 1;
        foreach (UICreditsLine line in Lines)
        {
            if (!line.empty)
            {
                if (pos == 7)
                {
                    // Credits loc is the default one
                    string fullLang = LocalizationEngine.GetLanguage().ToLower();
                    string intLangue = LocalizationEngine.GetText(string.Format("language_{0}", fullLang));
                    string intText = LocalizationEngine.GetText(string.Format("credits_{0}", fullLang));
                    line.Text = LocalizationEngine.GetText("credits_loc", intLangue, intText);
                }
                else
                {
                    line.key = string.Format("end_credits_{0}", pos);
                }
                ++pos;
            }
        }

        // Nothing here waits, so the caller's yield on LoadCredits resumes without a frame delay.
        yield break;
    }
}
