/*
 * Runs the title screen panel through two phases. OpenMenu sets fonts, activates the panel and
 * plays the logo intro alongside a timed audio coroutine, then reveals the press-to-play prompt.
 * SwitchToMenuPhase, triggered by that prompt, plays the logo's menu animation, focuses the first
 * button and only then opens the base message panel. Static flags block re-entry during the switch
 * and record that the title phase was reached; the play button reads both. Two static coroutines
 * each pose a confirmation message and wait until it is removed.
 */
using System.Collections;
using Cat.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleMessagePanel : MessagePanel
{
    static TitleMessagePanel _instance;
    public static TitleMessagePanel I => _instance;

    public LogoTweenController logoTweenController;
    
    public TitleScreenPressToPlay TitleScreenPressToPlay;
    public GameObject NewsIconGO;
    public GameObject VersionNews;

    /// <summary>
    /// Static, shared with TitleScreenPlayButton, which ignores presses while a switch is running.
    /// </summary>
    public static bool isSwitchingToMenuPhase;
    public static bool reachedTitlePhaseOnce;

    public override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    public override void OpenMenu(bool skipAnimation = false)
    {
        // The font is applied to inactive children too, before the panel is shown.
        foreach (TextUI t in GetComponentsInChildren<TextUI>(true))
            t.SetFont(OConfig.Instance.font);
        
        gameObject.SetActive(true);
        
        StartCoroutine(OpenCO());
    }

    IEnumerator OpenCO()
    {
        logoTweenController.transform.localPosition = new Vector3(0, 0, 0);
        // Audio runs in parallel with the intro: the title clip plays after 1 s and the second
        // sound 1 s after that.
        StartCoroutine(TitleAudioCO());
        yield return logoTweenController.PlayIntroCO();
        TitleScreenPressToPlay.SetActive(true);
        VersionNews.SetActiveFast(true);
    }

    IEnumerator TitleAudioCO()
    {
        yield return new WaitForSeconds(1);
        Game.I.audioController.Play("dotage_title_2", 0f, 0f, false, false, 1.5f);
        yield return new WaitForSeconds(1);
        Game.I.audioController.Play("slash1");
    }

    public void SwitchToMenuPhase()
    {
        // Repeated presses during the switch are ignored until SwitchToMenuPhaseCO clears the flag
        // at its end.
        if (isSwitchingToMenuPhase) return;
        isSwitchingToMenuPhase = true;
        
        gameObject.SetActive(true);
        StartCoroutine(SwitchToMenuPhaseCO());
    }

    IEnumerator SwitchToMenuPhaseCO()
    {
        Game.I.audioController.Play("magic");
        // The LOADING input layer is closed before the menu animation starts.
        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);
        TitleScreenPressToPlay.gameObject.SetActive(false);

        
        yield return logoTweenController.PlayMenuCO();
        // Focus goes to the Selectable under the title buttons' focus button, once the menu
        // animation has finished.
        StaticInput.ForceInGameStartFocusOn(this, Game.I.cameraIntroController.titleScreenButtons.FocusButton.GetComponentInChildren<Selectable>(true));

        // Set on the first completed switch and never cleared here; until then the play button
        // ignores presses.
        if (reachedTitlePhaseOnce == false)
        {
            reachedTitlePhaseOnce = true;
        }
        
        // The base panel opens only after the animation, and the re-entry flag is cleared last.
        base.OpenMenu();
        isSwitchingToMenuPhase = false;
    }

    public static IEnumerator ShowDemoMessage()
    {
        bool hasRemovedConfirmation = false;
        
        // The callback sets a flag captured by the closure, WaitWhile polls it each frame, and the
        // handler is cleared afterwards so later removals no longer touch it.
        Game.I.confirmationMessage.onRemoveConfirmation = () => { hasRemovedConfirmation = true; };
        Game.I.confirmationMessage.PoseQuestion(
            LocalizationEngine.GetText("ui_demo_message"),
            null, null,
            false, LocalizationEngine.GetText("ui_demo_title"),
            canCancel: true);

        yield return new WaitWhile(() => !hasRemovedConfirmation);
        
        Game.I.confirmationMessage.onRemoveConfirmation = null;
    }

    public static IEnumerator ShowBetaMessage()
    {
        bool hasRemovedConfirmation = false;

        Game.I.confirmationMessage.onRemoveConfirmation = () => { hasRemovedConfirmation = true; };
        Game.I.confirmationMessage.PoseQuestion(
            "Thank you for playing the Beta.\n" +
            "Beware: content is not final and balance is undergoing.\n" +
            "Enjoy!",
            null, null,
            false, "Welcome to the beta!",
            canCancel: true);

        yield return new WaitWhile(() => !hasRemovedConfirmation);
        
        Game.I.confirmationMessage.onRemoveConfirmation = null;
    }

    public override void CloseMessage(bool forceClear = false)
    {
        // A coroutine can't be started on an inactive object, so an inactive panel closes directly
        // without the outro.
        if (isActiveAndEnabled == false)
        {
            base.CloseMessage(forceClear);
            return;
        }
        
        StartCoroutine(CloseCO(forceClear));
    }

    IEnumerator CloseCO(bool forceClear)
    {
        // The base close runs first and the logo outro plays after it.
        base.CloseMessage(forceClear);
        yield return logoTweenController.PlayOutroCO();
    }
}
