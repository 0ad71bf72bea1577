/*
 * Holds the scene's debug switches as inspector booleans, all of which start off, and exposes the
 * component through a static accessor. The accessor searches the scene lazily rather than being
 * set in Awake, so any code can read a switch without ordering its calls after this component's
 * startup. One helper hides the game's interface for recording the village.
 */
using UnityEngine;

// Debug configuration: the verbose logs and the debug switches, set in the inspector of the scene's DConfig
public class DConfig : MonoBehaviour
{
    private static Ref<DConfig> _Instance;
    public static DConfig I { get { if (_Instance.isNull || _Instance.reference == null) _Instance.Set(GameObject.FindObjectOfType<DConfig>()); return _Instance.reference; } }

    public bool BreakOnExceptions = false;
    public bool EnableInvasiveBugReport = false;
    public bool animSequencesVerbose = false;
    public bool audioVerbose = false;
    public bool autoAdvanceChoice = false;
    public bool autoHideAllUI = false;
    public bool betaGameplayMoments = false;
    public bool cameraMoverVerbose = false;
    public bool creatureAnimationsVerbose = false;
    public bool cssVerbose = false;
    public bool debugBuildingDamage = false;
    public bool disableAutoZoomOutOnPassTurn = false;
    public bool disableCameraPan = false;
    public bool dwellingVerbose = false;
    public bool eventChainVerbose = false;
    public bool eventChoiceVerbose = false;
    public bool eventClassChooserVerbose = false;
    public bool eventControllerVerbose = false;
    public bool eventExecutionChecks = false;
    public bool eventLogicVerbose = false;
    public bool eventMiniAnimsVerbose = false;
    public bool eventTargetThreatVerbose = false;
    public bool eventVerboseChoiceStatus = false;
    public bool eventVerboseWeights = false;
    public bool fakeCloudError = false;
    public bool gameplayFlowRecap = false;
    public bool hideBuildingPlacement = false;
    public bool hideBuildingUI = false;
    public bool hideCursor = false;
    public bool hideFrontMenus = false;
    public bool hideTerrainUI = false;
    public bool intro_debugKeys = false;
    public bool musicDebug = false;
    public bool passTurnControllerRecap = false;
    public bool passTurnControllerVerbose = false;
    public bool predictionBattleVerbose = false;
    public bool predictionUIVerbose = false;
    public bool researchRandomizerVerbose = false;
    public bool researchRandomizerVerbosePaths = false;
    public bool researchTreeVerbose = false;
    public bool savedStateVerbose = false;
    public bool scaleChange_debugKeys = false;
    public bool scalesVerbose = false;
    public bool skipThrowingSafeCoroutines = false;
    public bool steamVerbose = false;
    public bool testForcedEventException = false;
    public bool testNoEventAvailable = false;
    public bool testResearchRequirements = false;
    public bool testSSCuring = false;
    public bool uiRefreshVerbose = false;
    public bool unlockVerbose = false;
    public bool verboseInput = false;
    public bool zoomVerbose = false;

    // Hides the game's UI, for recording GIFs of the village
    public void HideUIForGIFs()
    {
        // Reuses the cutscene hiding, so exactly the elements a cutscene hides disappear here too.
        Game.I.HideAllUIForCutscenes();
    }
}
