/*
 * Switches the title screen between a button group for when a saved game can be loaded and one for
 * when it can't. HideAll runs before either group is shown, so only one is visible at a time.
 * Initialise re-enables the play button and shows the no-load group; the load group also fills a
 * progress display from the saved game.
 */
using UnityEngine;

public class TitleScreenButtonsHandler : MonoSingleton<TitleScreenButtonsHandler>
{
    public GameObject loadAvailableButtonsGo;
    public GameObject loadUnaivalableButtonsGo;
    public UIGameProgress loadGameProgress;

    public TitleScreenDeleteGameButton deleteGameButton;
    public TitleScreenNewGameButton newGameButton;

    public TitleScreenPlayButton playButton;

    /// <summary>
    /// TitleMessagePanel focuses the Selectable under this button when the menu opens.
    /// </summary>
    public AbstractMenuButton FocusButton => playButton;

    public void ReturnToInitialState()
    {
        Initialise();
    }

    public void Initialise()
    {
        playButton.ReenableButtons();
        
        ShowLoadUnavailableButtons();
    }

    void HideAll()
    {
        loadAvailableButtonsGo.SetActive(false);
        loadUnaivalableButtonsGo.SetActive(false);
    }

    public void ShowLoadAvailableButtons()
    {
        HideAll();

        loadAvailableButtonsGo.SetActive(true);

        // Progress is loaded each time the group is shown, so it reflects the current save.
        HighScore loadedGameStats = Game.I.highScoreHandler.LoadGameProgress(-1);
        loadGameProgress.SetProgress(loadedGameStats);
    }

    public void ShowLoadUnavailableButtons()
    {
        HideAll();
        
        loadUnaivalableButtonsGo.SetActive(true);
    }
}
