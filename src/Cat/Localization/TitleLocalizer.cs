using System;
using System.Collections.Generic;
using UnityEngine;

// Shows the game's title made for the current language (the default title when there is none)
public class TitleLocalizer : MonoBehaviour
{
    [Serializable]
    public class LanguageTitle
    {
        public LanguageID language;
        public GameObject title;
    }

    public GameObject defaultTitle;
    public List<LanguageTitle> titles = new List<LanguageTitle>();

    public void Trigger()
    {
        LanguageID current = OConfig.Instance.LanguageID;
        GameObject shown = defaultTitle;
        foreach (var t in titles)
            if (t.language == current && t.title != null) shown = t.title;

        if (defaultTitle != null) defaultTitle.SetActive(shown == defaultTitle);
        foreach (var t in titles)
            if (t.title != null) t.title.SetActive(t.title == shown);
    }
}
