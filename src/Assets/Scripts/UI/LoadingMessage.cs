/*
 * A singleton loading panel: the latest instance to run Awake becomes I. ShowLoading shows the
 * game loader, then either wobbles the already shown panel or activates and opens it. HideLoading
 * stops coroutines, closes the panel and hides the loader, and updates to the fill bar are
 * throttled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoadingMessage : MessagePanel
{
    public TextUI textUI;
    public Image FillBar;

    static LoadingMessage _instance;
    public static LoadingMessage I
    {
        get
        {
            return _instance;
        }
    }
    float lastValue;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public void ShowLoading(string text)
    {
        GameLoader.I.r.ShowIt();
        SetMessage(text);
        if (IsShown())
        {
            WobbleInTheMiddle();
        }
        else
        {
            if (!isActiveAndEnabled)
            {
                gameObject.SetActive(true);
            }
            OpenMenu(false);
        }
    }

    public void SetMessage(string text)
    {
        // No text is applied until a language has been chosen.
        if (!Cat.Localization.LocalizationEngine.LanguageChosen)
        {
            return;
        }
        textUI.SetFont(OConfig.Instance.font);
        textUI.Text = text;
    }

    public void SetLoadingPercent(float v)
    {
        // Changes smaller than 0.05 are skipped unless v has reached 1; e.g. after 0.30, a value
        // of 0.33 is ignored but 0.36 or 1.0 is applied.
        if (Math.Abs(lastValue - v) < 0.05f && v < 1f)
        {
            return;
        }
        FillBar.fillAmount = v;
        lastValue = v;
    }

    public void HideLoading()
    {
        StopAllCoroutines();
        CloseMessageNoClear();
        GameLoader.I.r.HideIt();
    }

}
