/*
 * Drives the routes from the title screen into a running game: loading a save, starting a new game
 * with or without the tutorial, retrying, and skipping the intro entirely. Initialise must be
 * called first, to supply the Game and camera-intro controllers that every route uses. The intro
 * routes run as coroutines that open the intro loader, clear the game, run the off-screen start
 * phase, close the loader and then move the camera to the level. isExecuting blocks a second start
 * while one is running. The immediate routes skip the camera moves and call the on-screen start
 * phase directly.
 */
using Cat;
using Cat.Localization;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class StartGameController : MonoBehaviour
{
	/// <summary>
	/// When set, a first-ever play goes straight to the naming step instead of the save slots.
	/// </summary>
	public bool directEnterGameAtFirstPlay;

	private Game gameController;

	private CameraIntroController cameraIntroController;
	/// <summary>
	/// Guards the loader-based coroutines against being started twice. It is set before
	/// StartCoroutine and cleared at the end of each coroutine.
	/// </summary>
	private bool isExecuting;
	public bool IsLoadingGame;
	/// <summary>
	/// Static; it is set only around the CoroutineUtils.Exec call in LoadGame_Immediate.
	/// </summary>
	public static bool IS_LOADING_IMMEDIATE;
	public bool justRerolled;

	public void Initialise(Game gameController, CameraIntroController cameraIntroController)
    {
		this.gameController = gameController;
		this.cameraIntroController = cameraIntroController;
	}

	/// <summary>
	/// Chooses between the camera intro and dropping straight into a game, based on
	/// TConfig.SkipIntro.
	/// </summary>
	public void PrepareStartOfTheGame()
    {
        if (ShouldShowIntro())
        {
			InitialiseIntro();
		}
		else
        {
			DirectToGameSkipIntro();
        }
    }

	public void InitialiseIntro()
	{
		gameController.HideFrontMenus(true, false, false, false, false, false);
		gameController.HideAlwaysActiveMenus();
		
		Game.I.screenFlashGui.ResetGameColor();
		
		cameraIntroController.IntroBeginning();
	}

	public void LoadGame_FromIntro()
    {
		if (isExecuting) return;

		isExecuting = true;
		StartCoroutine(LoadGame_FromIntroCO());
	}

	private IEnumerator LoadGame_FromIntroCO()
	{
		Debug.Log("LOAD GAME FROM INTRO");

		yield return OpenIntroLoader(false);
		// Passing true as StartGame_OffScreenPhase's first argument (loadFromData) restores the
		// saved game; the new-game routes pass false.
		yield return gameController.ClearGame(false, false);
		yield return gameController.StartGame_OffScreenPhase(true);
		yield return CloseIntroLoader();
		
		// On a failed load, the player is sent back to the main menu instead of entering the
		// level, and isExecuting is still cleared below.
		if (gameController.hadLoadBug)
        {
			Debug.LogWarning("Skipping game entrance due to load bug");
			Game.I.ReturnToMain();
        }
		else
		{
			cameraIntroController.MoveToLevel(false);
		}

		isExecuting = false;
	}


	/// <summary>
	/// With withQuestion false, the save is deleted at once. Otherwise the deletion and
	/// onYesCallback wait for the player's yes, and onNo is passed through unchanged.
	/// </summary>
	public void OnClickDeleteGame(System.Action onYesCallback, System.Action onNo = null, bool withQuestion = true)
	{
		if(withQuestion)
			Game.I.confirmationMessage.PoseQuestion(
				LocalizationEngine.GetText("confirm_new_game"),
				()=>
				{
					ConfirmDeleteGame(onYesCallback);
				},
				onNo,
				false,
				LocalizationEngine.GetText("confirm_new_game_title"));
		else
        {
			ConfirmDeleteGame(onYesCallback);
		}
	}
	
	private void ConfirmDeleteGame(System.Action callback)
    {
		Game.I.DeleteGame();
		callback?.Invoke();
	}

	public void OnClickFirstPlay()
	{
		StartCoroutine(OnClickFirstPlayCO());
	}

	private IEnumerator OnClickFirstPlayCO()
    {
		if (GConfig.I.demoEnabled)
		{
			yield return TitleMessagePanel.ShowDemoMessage();
		}

		// Asks the analytics question only for a returning player who has completed the
		// first-predicted-event tutorial section, outside the demo, and whose first-play status is
		// still below AnalyticsCheck.
		if(!Game.I.PlayerProfileData.IsFirstGame && Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted)
			&& !GConfig.I.demoEnabled && Game.I.PlayerProfileData.saveData.firstPlayStatus < FirstPlayStatus.AnalyticsCheck)
        {
			yield return Game.I.confirmationMessage.PoseQuestionAndWait(
							   LocalizationEngine.GetText("question_analytics_optin"),
							   () =>
							   {
								   AnalyticsHelper.I.AnalyticsOptIn();
							   },
							   () =>
							   {
								   AnalyticsHelper.I.AnalyticsOptOut();
							   },
							   false,
							   LocalizationEngine.GetText("title_analytics_optin"));

			// The status is recorded after either answer and saved to both the profile and the
			// options, so this condition no longer holds on later plays.
			Game.I.PlayerProfileData.saveData.firstPlayStatus = FirstPlayStatus.AnalyticsCheck;
			Game.I.saveSystemProfile.Save();
			Game.I.saveSystemOptions.Save();
		}
		
		// consider immediate enter
		if (directEnterGameAtFirstPlay && Game.I.PlayerProfileData.IsFirstGame)
			NewGame_FromIntro_ToName();
        else
			cameraIntroController.MoveTo_SaveSlots(goUp: true); // from the title: with one profile, on to its game slot
	}

	/// <summary>
	/// An existing save takes priority: confirming goes to naming with no tutorial offer. The
	/// tutorial is offered only when there is no save, the game is a first game, and the tutorial
	/// is enabled.
	/// </summary>
	public void OnClickNewGame()
	{
		// ask confirm if there is already a game
		if (Game.I.SaveGameData.HasGameToLoad())
		{
			Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("confirm_new_game"), NewGame_FromIntro_ToName, null, false, LocalizationEngine.GetText("confirm_new_game_title"));
			return;
		}

		if (GConfig.I.enableTutorial && Game.I.PlayerProfileData.IsFirstGame) {
			Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_first_tutorial"), NewGame_Tutorial, NewGame_FromIntro_ToName, false, "", false, 0, true, "yes_tutorial", "no_tutorial");
		} else
			NewGame_FromIntro_ToName();
	}

	public void NewGame_Tutorial()
    {
		if (isExecuting) return;

		isExecuting = true;
		StartCoroutine(NewGame_TutorialCO());
	}

	private IEnumerator NewGame_TutorialCO()
    {
		Debug.Log("NEW GAME TUTORIAL");
		
		// Profile, tutorial flag and default elder are all set before ClearGame runs.
		Game.I.PlayerProfileData.SetFirstGamePassed();
		OConfig.Instance.showTutorial = true;
		Game.I.elderDefinitionHandler.LoadDefaultElder();
		
		yield return OpenIntroLoader(true);
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		yield return CloseIntroLoader();
		
		cameraIntroController.MoveToLevel(false);

		isExecuting = false;
	}
	
	public void NewGame_FromIntro_ToName()
	{
		// A tutorial forced by TConfig replaces the naming step whenever this route is taken.
		if(TConfig.I.ForceTutorial)
        {
			Debug.LogError("[TCONFIG] Forced tutorial");
			NewGame_Tutorial();
			return;
        }
		cameraIntroController.MoveToNewGame();
	}

	/// <summary>
	/// Called after naming; it shares the isExecuting guard with the other loader routes.
	/// </summary>
	public void NewGame_FromName_ToLevel()
	{
		if (isExecuting) return;

		isExecuting = true;
		StartCoroutine(NewGame_FromName_ToLevelCO());
	}
	
	private IEnumerator NewGame_FromName_ToLevelCO()
	{
		Game.I.PlayerProfileData.SetFirstGamePassed();

		Debug.Log("NewGame_FromName_ToLevel");

		yield return OpenIntroLoader(true);
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		yield return CloseIntroLoader();

		if (gameController.hadLoadBug)
		{		
			Debug.LogWarning("Skipping game entrance due to load bug");
			Game.I.ReturnToMain();
		}
		else
		{
			cameraIntroController.MoveToLevel(false);
		}
		
		isExecuting = false;
	}

	/// <summary>
	/// Stops all input focus and raises IsLoadingGame, which stays set until CloseIntroLoader
	/// clears it after ExitLoading.
	/// </summary>
	private IEnumerator OpenIntroLoader(bool newgame)
	{
		StaticInput.StopAllFocus();
		
		IsLoadingGame = true;
		yield return cameraIntroController.introAreaController.EnterLoading();
	}

	private IEnumerator CloseIntroLoader()
	{
		yield return cameraIntroController.introAreaController.ExitLoading();
		IsLoadingGame = false;
	}

	/// <summary>
	/// Removes the intro, then loads the save only if no tutorial is forced, TConfig allows loading
	/// without the intro, and a game can be loaded. Otherwise it starts a new game, with the
	/// tutorial when one is forced.
	/// </summary>
	private void DirectToGameSkipIntro()
    {
		RemoveIntro();

		if (!TConfig.I.ForceTutorial && TConfig.I.LoadGameWithNoIntro && gameController.CanLoadGame())
		{
			LoadGame_Immediate();
		}
		else
		{
			if (TConfig.I.ForceTutorial)
				NewGame_Immediate_Tutorial();
			else
				NewGame_Immediate();
		}
	}

	public void LoadGame_Immediate(bool checkSaveProfile = true)
	{
		// The flag is reset as soon as Exec returns, so it covers only the work done before that
		// return.
		IS_LOADING_IMMEDIATE = true;
		CoroutineUtils.Exec(LoadGame_ImmediateCO(checkSaveProfile));
		IS_LOADING_IMMEDIATE = false;
	}

	private IEnumerator LoadGame_ImmediateCO(bool checkSaveProfile = true)
	{
		yield return gameController.ClearGame(false, false);
		yield return gameController.StartGame_OffScreenPhase(loadFromData:true, checkSaveProfile:checkSaveProfile);

		// On a load failure, this coroutine stops before the music and the on-screen phase; unlike
		// the intro routes, it does not return to the main menu.
		if (gameController.hadLoadBug)
		{
			Debug.LogWarning("Skipping game entrance due to load bug");
			yield break;
		}

		Game.I.musicController.EnterGame();

		gameController.StartGame_OnScreenPhase();
	}

	public void NewGame_Immediate()
	{
		StartCoroutine(NewGame_ImmediateCO());
	}

	private IEnumerator NewGame_ImmediateCO()
	{
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		
		Game.I.musicController.EnterGame();
		
		gameController.StartGame_OnScreenPhase();
	}

	public void NewGame_Immediate_Tutorial()
	{
		StartCoroutine(NewGame_Immediate_TutorialCO());
	}

	private IEnumerator NewGame_Immediate_TutorialCO()
	{
		
		// The tutorial is switched on before clearing, so the new game is built with it.
		OConfig.Instance.showTutorial = true;
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		gameController.StartGame_OnScreenPhase();
	}

	public void RetryGame()
    {
		// Set on each retry; nothing in this class clears it.
		justRerolled = true;
		Game.I.ClearPauseMenus();

		if (ShouldShowIntro())
		{
			RetryGame_FromIntro();
		}
		else
        {
			RetryGame_Immediate();
		}
	}

	private void RetryGame_FromIntro()
	{
		if (isExecuting) return;

		isExecuting = true;
		StartCoroutine(RetryGame_FromIntroCO());
	}

	private IEnumerator RetryGame_FromIntroCO()
	{
		yield return Game.I.GameCutscenesHandler.ShowCutMessage(GameCutscenesHandler.CutTarget.None, "reroll1");
		// Input is held on the LOADING layer while the game is rebuilt and the camera is placed at
		// sea. It is released two seconds before the camera moves to the level.
		InputEnabler.Instance.ForceOpenLayer(InputEnabler.InputLayer.LOADING);
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		CameraZoomer.I.ResetZoom(false);
		cameraIntroController.ForceToSea();
		InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);
		yield return new WaitForSeconds(2f);
		cameraIntroController.MoveToLevel();
		isExecuting = false;
		// All pips are shown after the camera move and before the second reroll message.
		foreach (Pipo p in Game.I.pipsHandler.GetAllPips())
			p.Show();
		yield return Game.I.GameCutscenesHandler.ShowCutMessage(GameCutscenesHandler.CutTarget.None, "reroll2");
	}

	public void RetryGame_Immediate()
	{
		StartCoroutine(RetryGame_ImmediateCO());
	}
	
	private IEnumerator RetryGame_ImmediateCO()
	{
		// Closes the LOADING input layer before rebuilding; this route never opens it.
		InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);
		yield return gameController.ClearGame(true, false);
		yield return gameController.StartGame_OffScreenPhase(false);
		gameController.StartGame_OnScreenPhase();
	}

	private void RemoveIntro()
    {
		cameraIntroController.ForceToLevel();
		cameraIntroController.DisablePanels();
	}
	
	/// <summary>
	/// Used both at the start of a game and on retry.
	/// </summary>
	public bool ShouldShowIntro()
    {
		return !TConfig.I.SkipIntro;
	}
}
