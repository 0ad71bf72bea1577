using System;
using Cat;
using Cat.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = Cat.Debug;

public class NewGameMenu : MessagePanel
{
    private static NewGameMenu _instance;

    /// <summary>
    /// Reset on each OpenMenu and set by the first accepted Back or Play, so further presses during
    /// the transition are ignored.
    /// </summary>
    public bool someActionPerformed;

    public ActionButton BtnBack;
    public ActionButton BtnPlay;

    public ValuedIconUI difficultyTitleUI;

    public ValuedIconUI nameInputTitleUI;
    public ValuedIconUI elderTitleUI;


    public AnimatedTextUI textDescriptionUI;

    public TextUI textNameUI;

    public Transform customInfoPivotTr;

    public DifficultyChoiceUI[] DifficultyChoiceUIs;



    public MasteryLevelUI MasteryLevelUI;

    public DifficultyTabs DifficultyTabs;


    public DifficultyChoiceUI BelowMasteryDifficultyChoiceUI;


    public UIElderSelectionItem elderSelectionItem;



    public static NewGameMenu I
    {
        get { return _instance; }
    }

    /// <summary>
    /// Whichever instance runs Awake last becomes the static reference.
    /// </summary>
    public override void Awake()
    {
        _instance = this;

        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        MasteryLevelUI.Initialise();

        BtnBack.action = Back;
        BtnPlay.action = Play;

        // Mastery display is refreshed with -1 here; RefreshSelectedElder later passes the elder's
        // real level.
        MasteryLevelUI.Refresh(-1);

    }


    public override void OpenMenu(bool skipAnimation = false)
    {
        // The base open runs first, so onOpen has already fired before the content below is filled
        // in.
        base.OpenMenu(skipAnimation);
        someActionPerformed = false;

        nameInputTitleUI.AssignTitle("rename", "newgame_name");

        difficultyTitleUI.AssignTitle("difficulty", "newgame_difficulties");

        elderTitleUI.AssignTitle(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.ElderDefinition), "newgame_elder");


        var difficultyTabs = GetComponentInChildren<DifficultyTabs>();
        difficultyTabs.RefreshText(Game.I.difficultyHandler.GetCurrentDifficultyChoice());

        RefreshSelectedElder();
    }


    public void RefreshSelectedElder()
    {
        var elder = Game.I.elderDefinitionHandler.GetCurrentElderDefinition();


        elderSelectionItem.SetElderDef(elder);

        // The default elder is marked as encountered every time it is shown here.
        if (elder.IsDefaultElder)
        {
            elder.SetEncountered();
        }

        Game.I.customAreaPanel.AssignTo(customInfoPivotTr, false, elder);


        textDescriptionUI.AnimateText(LocalizationEngine.GetText("newgame_" + elder.elderName), TextBoxType.InGameCharacter);

        textNameUI.Text = (elder.GetPrettyName(true));


        // Stays 0 when the elder has no saved entry, which also triggers the VERYHARD fallback
        // below.
        int masteryLevel = 0;
        if (Game.I.elderDefinitionHandler.additionalElderDefData.TryGetValue(elder.ID, out ElderDefinition.SaveData data))
        {
            masteryLevel = data.reachedMasteryLevel;
        }

        Debug.Log($"Mastery for {elder.name} is {masteryLevel}");

        // if trying to start game with very hard, but not has reached mastery level for it, reset to what it was most recently
        if (Game.I.difficultyHandler.GetCurrentDifficultyChoice() == DifficultyChoice.VERYHARD)
        {
            if (masteryLevel == 0)
            {
                Game.I.difficultyHandler.SetDifficultyChoice(DifficultyChoice.HARDER);
                // Also selects the below-mastery tab so the tabs match the lowered choice.
                DifficultyTabs.GetComponent<TabButtonsGroup>().HandleTabSelected(BelowMasteryDifficultyChoiceUI, true);
            }
        }


        MasteryLevelUI.Refresh(masteryLevel);

        // Each difficulty option re-evaluates its enabled state after the mastery refresh for this
        // elder.
        foreach (var diffUI in DifficultyChoiceUIs)
        {
            diffUI.RefreshEnabling();
        }

    }


    private void Back()
    {
        if (!Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.NEWGAME))
            return;

        if (someActionPerformed) return;

        someActionPerformed = true;
        Game.I.cameraIntroController.MoveTo_CurrentGameSlot(false, false);
    }

    private void Play()
    {
        if (!Game.I.cameraIntroController.IsAtPhase(CameraIntroController.IntroPhase.NEWGAME))
            return;

        if (someActionPerformed) return;

        someActionPerformed = true;

        // Tutorial starts directly. HARD and above, by enum order, first ask for confirmation with
        // the pink difficulty name; levels above HARD use the harsher message. Anything else
        // starts directly.
        if (Game.I.playerGameDetails.difficulty == DifficultyChoice.TUTORIAL)
        {
            Game.I.startGameController.NewGame_Tutorial();
        }
        else if (Game.I.playerGameDetails.difficulty >= DifficultyChoice.HARD)
        {
            string difficultyName = LocalizationEngine.GetText("difficulty_" + Game.I.playerGameDetails.difficulty.ToString().ToLower());
            difficultyName = ColorHelper.HTMLColor(difficultyName, ColorHelper.AddedPink_Hex);
            string messageId = "msg_challenge";
            if (Game.I.playerGameDetails.difficulty > DifficultyChoice.HARD)
            {
                messageId = "msg_challenge_hard";
            }

            Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText(messageId, difficultyName),
                () => { Game.I.startGameController.NewGame_FromName_ToLevel(); },
                () => someActionPerformed = false,
                title: LocalizationEngine.GetText("msg_challenge_title"));
        }
        else
        {
            Game.I.startGameController.NewGame_FromName_ToLevel();
        }
    }

}
