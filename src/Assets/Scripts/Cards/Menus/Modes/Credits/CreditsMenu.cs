/*
 * Fills the credits panel with one text line for each available game language that has a credits
 * localization key. The template text is cloned the first time, and the same clones are rewritten
 * each time the panel is enabled.
 */
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;
using Cat;

public class CreditsMenu : MessagePanel
{

    static CreditsMenu _instance;
    public static CreditsMenu I
    {
        get
        {
            return _instance;
        }
    }

    public ActionButton BtnBack;
    
    public TextUI BaseLocText;
    bool generated = false;
    List<TextUI> generatedLocTexts = new List<TextUI>();
    
    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BtnBack.action = Back;
        Generate();
    }

    /// <summary>
    /// index counts only the languages that have a credits key, so clones are filled in order with
    /// no gaps. For example, with three languages where only the second has credits, clone 0 gets
    /// the second language's line. Clones are added only on the first run; later runs overwrite
    /// those clones by position.
    /// </summary>
    void Generate()
    {
        var index = 0;
        for (var i = 0; i < PlayerGameDetails.availableGameLanguages.Length; i++)
        {
            var language = PlayerGameDetails.availableGameLanguages[i];
            var locName = LocalizationEngine.GetText("language_"+language);
            if (LocalizationEngine.HasKey("credits_"+language))
            {
                var key = LocalizationEngine.GetText("credits_"+language);
                if(!generated)
                    generatedLocTexts.Add(BaseLocText.Clone());

                generatedLocTexts[index].Text = LocalizationEngine.GetText("credits_loc", locName, key);

                index++;
            }
        }
        
        // The template is hidden so that only its clones appear in the list.
        BaseLocText.SetActive(false);
        generated = true;
    }
    

    private void Back()
    {
        Game.I.cameraIntroController.MoveToTitle();
    }
}
