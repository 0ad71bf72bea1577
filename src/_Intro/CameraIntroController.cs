/*
 * Drives the title-screen sequence by moving a camera between anchor objects, one per IntroPhase,
 * and opening that phase's menu when the camera arrives. MoveToPhase stores the target phase and
 * anchor position and starts MoveCO, which asks CameraMover to travel. CameraMover's
 * OnArrivedAtPosition, subscribed in Initialize, calls ArrivedAtPhase, which sets the base menu,
 * input focus and CurrentPhase, so Initialize has to run before any move. Most MoveTo methods also
 * start the intro area's panel transition, and SkipToTitleScreen cuts the sequence short on a skip
 * input during the logo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraIntroController : MonoSingleton<CameraIntroController> {

    public static bool ALLOW_SKIP = true;

    public LogoAnimation logoAnimation;
    public Transform introPhaseStartTransform;
    /// <summary>
    /// Indexed by IntroPhase value, so the order must follow the enum: CREDITS reads entry 5, and
    /// all eight phases need eight entries.
    /// </summary>
    public GameObject[] introPhaseGos;

    [Header("Parameters")]
    public float introLoadingTime;

    /// <summary>
    /// Phase being moved to or last forced; it can lead CurrentPhase, which changes only on
    /// arrival.
    /// </summary>
    private IntroPhase currentMoveToPhase;
    private Vector3 currentMoveToPhasePosition;
    private List<IntroPhase> phases;

    /// <summary>
    /// Once set, CheckSkipIntro ignores skip input.
    /// </summary>
    bool reachedTitlePhaseOnce;

    public IntroPhase CurrentPhase;

    /// <summary>
    /// Seconds MoveCO waits first when withDelay is true.
    /// </summary>
    private float introPhaseDelay = 1f;

    public IntroAreaController introAreaController { get { return MonoSingleton<IntroAreaController>.I; } }
    public TitleMessagePanel titlePanel { get { return TitleMessagePanel.I; } }
    public NewGameMenu newGamePanel { get { return NewGameMenu.I; } }
    public CreditsMenu creditsPanel { get { return CreditsMenu.I; } }
    public EnterPlayerNameGUI enterPlayerNameGui { get { return EnterPlayerNameGUI.I; } }
    public TitleScreenButtonsHandler titleScreenButtons { get { return MonoSingleton<TitleScreenButtonsHandler>.I; } }
    public CameraMover cameraMover { get { return MonoSingleton<CameraMover>.I; } }
    public IntroBonusPropController introBonusPropController { get { return MonoSingleton<IntroBonusPropController>.I; } }
    public SaveSlotsMenu saveSlotsPanel { get { return SaveSlotsMenu.I; } }
    public CurrentSlotMenu currentGameSlotPanel { get { return CurrentSlotMenu.I; } }

    public enum IntroPhase {
        LOGO, TITLE, NEWGAME, LEVEL, SKY,
        CREDITS, SaveSlots, CurrentGameSlot
    }


    public bool DEBUG_BUTTONS { get { return DConfig.I.intro_debugKeys; } }

    public bool IsInGamePhase { get { return currentMoveToPhase == IntroPhase.LEVEL; } }


    public void Update() {
        if (DEBUG_BUTTONS) {
            if (Input.GetKeyDown(KeyCode.Alpha8)) MoveToLevel();
            if (Input.GetKeyDown(KeyCode.Alpha9)) MoveToSky();
            if (Input.GetKeyDown(KeyCode.Alpha0)) ShowMainMenuOverlayOnGame();
        }
        CheckSkipIntro();
    }

    private void ShowMainMenuOverlayOnGame() {
        titlePanel.OpenMenu(false);
        Game.I.HideFrontMenus(true, true, false, false, false, false);
    }




    /// <summary>
    /// The phases list gets LOGO and TITLE only when the matching Config flags are on.
    /// </summary>
    public void Initialize(){
        cameraMover.OnArrivedAtPosition += ArrivedAtCurrentPhase;

        phases = new List<IntroPhase>();
        if (Config.SHOW_INTRO_LOGO) {
            phases.Add(IntroPhase.LOGO);
        }
        if (Config.SHOW_INTRO_MENU) {
            phases.Add(IntroPhase.TITLE);
        }
        phases.Add(IntroPhase.NEWGAME);
        phases.Add(IntroPhase.LEVEL);
        phases.Add(IntroPhase.CREDITS);
        phases.Add(IntroPhase.SaveSlots);
        phases.Add(IntroPhase.CurrentGameSlot);

        reachedTitlePhaseOnce = false;
    }

    public void IntroBeginning() {

        cameraMover.ForcePos(introPhaseStartTransform.position);
        StartCoroutine(IntroGameCO());
    }

    /// <summary>
    /// Blocks input on the LOADING layer for introLoadingTime, starts title music, waits the
    /// sea-to-logo delay, then moves to the logo, which adds the default one-second phase delay.
    /// </summary>
    IEnumerator IntroGameCO() {
        InputEnabler.Instance.ForceOpenLayer(InputEnabler.InputLayer.LOADING);

        introBonusPropController.Trigger();

        yield return new WaitForSeconds(introLoadingTime);

        InputEnabler.Instance.CloseLayer(InputEnabler.InputLayer.LOADING);

        Game.I.musicController.PlayTitle(0f);

        yield return new WaitForSeconds(GConfig.I.introFromSeaToLogoDelay);
        MoveToLogo();
    }

    /// <summary>
    /// A request for the phase already targeted is dropped, so music and camera are not restarted;
    /// LOGO is exempt. Music switches before currentMoveToPhase changes.
    /// </summary>
    public void MoveToPhase(IntroPhase newPhase, bool withDelay){
        if(currentMoveToPhase == newPhase && currentMoveToPhase != IntroPhase.LOGO) return;
        HandleMusicSwitching(newPhase);

        currentMoveToPhase = newPhase;
        this.currentMoveToPhasePosition = introPhaseGos[(int)newPhase].transform.position;

        StartCoroutine(MoveCO(withDelay));

    }

    public bool IsMoving { get; private set; }
    IEnumerator MoveCO(bool withDelay) {

        // Stays true until ArrivedAtPhase clears it.
        IsMoving = true;

        if (withDelay) yield return new WaitForSeconds(introPhaseDelay);
        // Vector2.Distance ignores z. Within 0.01 units CameraMover would not move or raise its
        // event, so arrival is raised here directly.
        if (Vector2.Distance(currentMoveToPhasePosition, cameraMover.transform.position) > 0.01f) {
            cameraMover.GoTo(currentMoveToPhasePosition, GConfig.I.introCameraSpeed);
        }
        else {
            if (cameraMover.OnArrivedAtPosition != null) cameraMover.OnArrivedAtPosition();
        }

    }

    private void ArrivedAtCurrentPhase() {
        ArrivedAtPhase(currentMoveToPhase);
    }
    public void DisablePanels() {
    }


    /// <summary>
    /// During a cutscene the base menu and CurrentPhase keep their old values. LOGO, LEVEL and SKY
    /// leave panelBase null, so UIManager.BaseMenu is cleared for them, and LEVEL starts the game
    /// only if it has not started yet.
    /// </summary>
    private void ArrivedAtPhase(IntroPhase introPhase) {

        IsMoving = false;
        if (Game.I.IsInCutscene()) return;

        MessagePanel panelBase = null;

        switch(introPhase) {
            case IntroPhase.LOGO:
                logoAnimation.Initialise();
                break;

            case IntroPhase.TITLE:

                if (PlatformManager.Initialized) {
                    PlatformManager.Instance.SetMainMenuRichPresence();
                }

                panelBase = titlePanel;
                reachedTitlePhaseOnce = true;
                Game.I.CheckAutoShowNews();
                break;

            case IntroPhase.NEWGAME:
                panelBase = newGamePanel;
                StaticInput.ForceInGameStartFocusOn<Selectable>(newGamePanel, null);
                break;

            case IntroPhase.SaveSlots:
                panelBase = saveSlotsPanel;
                StaticInput.ForceInGameStartFocusOn<Selectable>(saveSlotsPanel, null);
                break;

            case IntroPhase.CurrentGameSlot:
                panelBase = currentGameSlotPanel;
                StaticInput.ForceInGameStartFocusOn<Selectable>(currentGameSlotPanel, null);
                break;
 
            case IntroPhase.LEVEL:

                introAreaController.DespawnEverything();
                if(!Game.I.GameIsStarted()) {
                    Game.I.StartGame_OnScreenPhase();
                }

                break;

            case IntroPhase.CREDITS:
                panelBase = creditsPanel;
                StaticInput.ForceInGameStartFocusOn<Selectable>(creditsPanel, null);
                break;
        }

        UIManager.BaseMenu = panelBase;
        CurrentPhase = introPhase;
    }



    public void MoveToLogo(bool withDelay = true){
        MoveToPhase(CameraIntroController.IntroPhase.LOGO, withDelay);
    }
    /// <summary>
    /// Always-active menus are hidden even when the title is already the target; only the rest is
    /// skipped then. goUp gives transition direction -1, otherwise 1.
    /// </summary>
    public void MoveToTitle(bool goUp = false, bool withDelay = false){

        Game.I.HideAlwaysActiveMenus();
        if (currentMoveToPhase == IntroPhase.TITLE) return;
        if (saveSlotsPanel.IsOpen) saveSlotsPanel.CloseMessage(false);

        StartCoroutine(introAreaController.TransitionToCO(goUp ? -1 : 1, titlePanel));

        titleScreenButtons.Initialise();

        MoveToPhase(CameraIntroController.IntroPhase.TITLE, withDelay);

    }
    public void MoveToNewGame(bool goUp = false, bool withDelay = false) {

        StartCoroutine(introAreaController.TransitionToCO(goUp ? -1 : 1, newGamePanel));
        MoveToPhase(CameraIntroController.IntroPhase.NEWGAME, withDelay);
    }

    public void MoveTo_SaveSlots(bool goUp = false, bool withDelay = false) {

        // Without multiple profiles this step is skipped: moving down goes to the title, moving up
        // to the current game slot.
        if (!GConfig.I.enableMultipleProfiles) {
            if (!goUp)
                MoveToTitle(false, withDelay);
            else
                MoveTo_CurrentGameSlot(goUp, withDelay);
            return;
        }

        StartCoroutine(introAreaController.TransitionToCO(goUp ? -1 : 1, saveSlotsPanel));
        MoveToPhase(CameraIntroController.IntroPhase.SaveSlots, withDelay);
    }

    public void MoveTo_CurrentGameSlot(bool goUp = false, bool withDelay = false) {

        StartCoroutine(introAreaController.TransitionToCO(goUp ? -1 : 1, currentGameSlotPanel));
        MoveToPhase(CameraIntroController.IntroPhase.CurrentGameSlot, withDelay);
    }

    public void MoveToCredits(bool goUp = false, bool withDelay = false) {
        StartCoroutine(introAreaController.TransitionToCO(goUp ? -1 : 1, creditsPanel));
        MoveToPhase(CameraIntroController.IntroPhase.CREDITS, withDelay);
    }
    public void MoveToLevel(bool withDelay = false) {
        MoveToPhase(CameraIntroController.IntroPhase.LEVEL, withDelay);
    }
    public void MoveToSky(bool withDelay = false) {
        MoveToPhase(CameraIntroController.IntroPhase.SKY, withDelay);
    }


    public void ForceToLevel() {
        ForceToPhase(CameraIntroController.IntroPhase.LEVEL);
    }
    public void ForceToSea() {
        // Uses the NEWGAME anchor.
        ForceToPhase(CameraIntroController.IntroPhase.NEWGAME);
    }
    public bool ReachedTitlePhaseOnce { get { return reachedTitlePhaseOnce; } }
    /// <summary>
    /// A skip needs the game ready and past post-awake, GAME input allowed, ALLOW_SKIP, the INTRO
    /// game phase, a LOGO or TITLE target and the title not yet reached; then jump, back or yes
    /// triggers it.
    /// </summary>
    void CheckSkipIntro() {
        if (!Game.Ready) return;
        if (!Game.I.FinishedPostAwake) return;
        if (!InputEnabler.Instance.CanInteract(InputEnabler.InputLayer.GAME)) return;

        if (ALLOW_SKIP && Game.I.IsPhase(Game.GamePhase.INTRO) && ( currentMoveToPhase == IntroPhase.LOGO || currentMoveToPhase == IntroPhase.TITLE ) ) {
            if(!reachedTitlePhaseOnce) {
                if (StaticInput.ActionShortcutJump || StaticInput.InputDown(GameInput.back, false) || StaticInput.ActionShortcutYes) {
                    SkipToTitleScreen();
                }
            }
        }
    }

    /// <summary>
    /// StopAllCoroutines cancels IntroGameCO and any pending MoveCO delay, so no later move to the
    /// logo overrides the skip; it also stops transitions this component started. ForcePos raises
    /// no arrival event, so ArrivedAtPhase is called by hand at the end.
    /// </summary>
    public void SkipToTitleScreen() {

        StopAllCoroutines();
        currentMoveToPhase = IntroPhase.TITLE;
        currentMoveToPhasePosition = introPhaseGos[(int)currentMoveToPhase].transform.position;
        cameraMover.ForcePos(currentMoveToPhasePosition);


        SiparioHolePanel spHole = FindObjectOfType<SiparioHolePanel>();
        if (spHole != null) spHole.FastHide();

        if (titlePanel != null) titlePanel.OpenMenu(true);

        if (introAreaController != null)
            introAreaController.StopAndForcePanel(titlePanel);

        if (titleScreenButtons != null) titleScreenButtons.Initialise();

        if(logoAnimation != null) 
        { 
            if (logoAnimation.logoIntroMessage != null) logoAnimation.logoIntroMessage.SetActive(false);
            logoAnimation.SetActive(false);
        }

        if (introAreaController != null && introAreaController.seaArea != null)
        {
            introAreaController.seaArea.StopMoving(-1);
        }

        ArrivedAtPhase(IntroPhase.TITLE);


    }



    /// <summary>
    /// ForcePos stops any move without raising OnArrivedAtPosition, so no menu opens, CurrentPhase
    /// stays unchanged and music is untouched.
    /// </summary>
    private void ForceToPhase(IntroPhase phase) {
        currentMoveToPhase = phase;
        cameraMover.ForcePos(introPhaseGos[(int)currentMoveToPhase].transform.position);
    }




    public bool IsAtPhase(IntroPhase phase) {
        return currentMoveToPhase == phase;
    }

    void ShowPlayerNamePanel() {
        newGamePanel.SetActive(true);
    }
    public void HidePlayerNamePanel() {
        newGamePanel.SetActive(false);
    }

    /// <summary>
    /// LEVEL switches to game music only before the game has started; TITLE restarts title music.
    /// </summary>
    void HandleMusicSwitching(IntroPhase newPhase) {
        if (newPhase == IntroPhase.LEVEL && !Game.I.GameIsStarted()) {
            Game.I.musicController.EnterGame();
        }else if (newPhase == IntroPhase.TITLE){
            Game.I.musicController.PlayTitle(0f);
        }
    }
}
