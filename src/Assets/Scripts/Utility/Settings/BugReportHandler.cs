/*
 * Collects runtime log messages into error, exception and full-log buffers, and turns an exception
 * into a prefilled web form with device and game details. HandleLog handles each message: it
 * returns in the editor or when error logging is off, records through HandleErrors, and only with
 * auto bug reports enabled also appends to the full log and handles the first exception.
 * GetGameDetails builds a text report from live game handlers, and OpenBugReportForm escapes it
 * into the form's query string. The full log is written to completelog.txt under the persistent
 * data path.
 */
using Cat.Localization;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// This is an instantiable object and should not be a singleton
/// Singletons can be added after manually, when the object is created
/// </summary>
public class BugReportHandler : MonoBehaviour
{
    /// <summary>
    /// Holds the condition and stack trace of each message HandleLog passes on. SaveCompleteLogFile
    /// and ResetCompleteLogFile both clear it.
    /// </summary>
    private StringBuilder completeLog = new StringBuilder();
    public string LastStackTrace = "";

    public const string UrlSupportForm = "https://docs.google.com/forms/u/0/d/e/FORM_ID_PLACEHOLDER/viewform";

    public void Initialise()
    {
    }


    private void OnDestroy()
    {
    }

    /// <summary>
    /// Latches on the first exception, so later exceptions on this instance never open the form
    /// again.
    /// </summary>
    private bool alreadySentException = false;

    private bool firstTimeSending = true;
    public StringBuilder Errors = new StringBuilder();
    public StringBuilder Exceptions = new StringBuilder();

    private void HandleLog(string condition, string stacktrace, LogType type)
    {
        if (Application.isEditor)
            return;

        if (GConfig.I.enableErrorLogging == false)
            return;

        HandleErrors(condition, stacktrace, type);

        if (GConfig.I.enableAutoBugReport == false)
            return;


        // Log contents are reported at crashes
        completeLog.AppendLine(condition);
        completeLog.AppendLine(stacktrace);

        // Only the first exception stores its trace in LastStackTrace and, when invasive reports
        // are enabled, opens the form. Later exceptions are only added to the logs.
        if (type == LogType.Exception)
        {
            // Only send once
            if (alreadySentException)
                return;
            alreadySentException = true;

            LastStackTrace = stacktrace;
            if (DConfig.I.EnableInvasiveBugReport)
                OpenBugReportForm(condition, stacktrace);

            if (firstTimeSending)
            {
                firstTimeSending = false;
            }
        }
    }

    public void HandleErrors(string condition, string stacktrace, LogType type)
    {
        // Debug.Break pauses the player when breaking on exceptions is enabled, and the exception
        // is still recorded below.
        if (type == LogType.Exception && DConfig.I.BreakOnExceptions)
        {
            Debug.Break();
        }

        if (type == LogType.Exception)
        {
            Exceptions.AppendLine("\n");
            Exceptions.AppendLine(condition);
            Exceptions.AppendLine(stacktrace);
        }
        else if (type == LogType.Error)
        {

            Errors.AppendLine("\n");
            Errors.AppendLine(condition);
            // Errors keep only the first stack line while exceptions keep the full trace, and each
            // entry starts with a blank spacer.
            Errors.AppendLine(stacktrace.Split('\n')[0]);
        }

    }

    public string GetPipAssignmentDetails()
    {
        // Starts with the total pip count, then adds one line per pip with its name, "free" or its
        // work action, its building and the names of all its special states.
        string result = $"Pips: {Game.I.pipsHandler.NAllPips}";
        var pips = Game.I.pipsHandler.GetAllPips();
        for (int i = 0; i < pips.Count; i++)
        {
            var pip = pips[i];
            string text = "";
            text += $"{pip.name}";
            text += " " + (pip.Free ? " free " : pip.workAction.ToString());
            if (pip.HasWorkingBuilding())
            {
                text += " at " + pip.WorkingBuilding.name;
            }

            if (pip.HasAnySpecialState())
            {
                text += "\n    SS: ";

                for (int ssIndex = 0; ssIndex < pip.specialStates.Count; ssIndex++)
                {
                    var ss = pip.specialStates[ssIndex];
                    text += $"{ss.cssDef.name} ";
                }
            }

            result += $"\n {text}";
        }

        return result;
    }


    /// <summary>
    /// When true, GetGameDetails leaves out the player persona name.
    /// </summary>
    public static bool ANONYMIZE_DATA => GConfig.I.influencerVersion;
    public string GetGameDetails()
    {
        string r = "";
        r += "Version " + MonoSingleton<VersionChecker>.I.VersionText + "\n";
        r += $"Game Data UniqueVersion {Game.I.playerGameDetails.saveData.uniqueVersion}\n";
        r += $"Save Data Version {Game.I.playerGameDetails.saveData.saveVersion}\n";
        if (ANONYMIZE_DATA == false)
            r += "SteamName: " + Game.I.playerGameDetails.personaName + "\n";
        r += "Elder " + Game.I.elderDefinitionHandler.GetCurrentElderDefinition().name + "\n";
        r += $"Seed {CRandom.I.Seed}\n";
        r += $"Difficulty: {Game.I.difficultyHandler.GetCurrentDifficultyChoice()} M{Game.I.playerGameDetails.saveData.masteryLevel}\n";
        r += $"Resolution: {Screen.currentResolution.width}x{Screen.currentResolution.height}\n";
        r += $"Current Day: {Game.CurrentDay}\n";
        r += $"Game phase - Day Time: {Game.I.gamePhase} {Game.I.dayTime}\n";

        r += $"Current Story Total play time: {Game.I.playTimeHandler.CurrentStoryTotalPlayTime}\n";
        r += $"Profile play time: {Game.I.playTimeHandler.ProfilePlayTime}\n";

        int totalUnlocks = MonoSingleton<MechanicsHandler>.I.TotalUnlockableMemories();
        int currentUnlocks = MonoSingleton<MechanicsHandler>.I.CurrentUnlockedMemories();
        r += $"Unlocks {currentUnlocks}/{totalUnlocks}\n";

        r += GetPipAssignmentDetails() + "\n";

        // Creatures status
        string csString = Game.I.creaturesHandler.GetCreatureStatusString();
        r += csString + "\n";

        // Buildings status
        string bString = $"Buildings: {Game.I.buildingsHandler.NExistingBuildings}";
        foreach (Building b in Game.I.buildingsHandler.AllBuildings())
        {
            // Null-conditional access lets a null building print as a blank description instead of
            // throwing.
            var bdesc = $"{b?.name} {b?.state}";
            bString += $"\n {bdesc}";
        }
        r += bString + "\n";

        // Event Reentry status
        r += Game.I.eventController.GetPastEventsListString();

        r += "\nSettings: " + Game.I.saveSystemOptions.ContentsToJSON();

        r += "\nDeviceInfo: " + JsonUtility.ToJson(new DeviceInfo());

        return r;
    }

    public void OpenBugReportForm(string logMessage, string stacktrace)
    {
        // Appends four prefilled form fields in a fixed order: device info JSON, log message,
        // stack trace and game details. Each value is URL-escaped so newlines and symbols survive
        // in the query string.
        string url = UrlSupportForm;
        string first = "?entry.1300808895=";
        url += first;
        url += UnityWebRequest.EscapeURL(JsonUtility.ToJson(new DeviceInfo()));

        string second = "&entry.562456484=";
        url += second;
        url += UnityWebRequest.EscapeURL(logMessage);

        string third = "&entry.62753393=";
        url += third;
        url += UnityWebRequest.EscapeURL(stacktrace);

        string fourth = "&entry.2026417154=";
        url += fourth;
        string details = GetGameDetails();
        url += UnityWebRequest.EscapeURL(details);

        Application.OpenURL(url);
    }

    private void ReportCrash(string message, string stack)
    {
        StringBuilder log = new StringBuilder();
        log.AppendLine(string.Format(".Age {0}", Application.platform));

        log.AppendLine();
        log.AppendLine(message);
        log.AppendLine(stack);

        log.AppendFormat("{0} {1} {2} {3}\n{4}, {5}, {6}, {7}x {8}\n{9}x{10} {11}dpi FullScreen {12}, {13}, {14} vmem: {15} Max Texture: {16}\n\n Unity Version {17}, \n {18}",
            SystemInfo.deviceModel, SystemInfo.deviceName, SystemInfo.deviceType, SystemInfo.deviceUniqueIdentifier,
            SystemInfo.operatingSystem, LocalizationEngine.GetLanguage(), SystemInfo.systemMemorySize, SystemInfo.processorCount, SystemInfo.processorType,
            Screen.currentResolution.width, Screen.currentResolution.height, Screen.dpi, Screen.fullScreen, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsMemorySize, SystemInfo.maxTextureSize, Application.unityVersion, JsonUtility.ToJson(new DeviceInfo()));
    }

    public void ResetCompleteLogFile()
    {
        // Clears the memory buffer and writes an empty string to the file on disk.
        string completeLogPath = Application.persistentDataPath + "/completelog.txt";
        completeLog.Clear();
        JSONSaveSystem.WriteFile(completeLogPath, "");
    }

    public string SaveCompleteLogFile()
    {
        string completeLogPath = Application.persistentDataPath + "/completelog.txt";
        // The buffer is cleared after writing, so the next save carries only messages logged after
        // this one. The path is returned to the caller.
        JSONSaveSystem.WriteFile(completeLogPath, completeLog.ToString(), false, true);
        completeLog.Clear();
        return completeLogPath;
    }

    public void SendErrorReport(string errorString, bool withConfirmation = true)
    {
        // Runs the coroutine on this component, and that coroutine only logs the text as an error
        // and ends at once.
        StartCoroutine(SendErrorReportCO(errorString, withConfirmation));
    }

    public IEnumerator SendErrorReportCO(string errorString, bool withConfirmation = true)
    {
        Debug.LogError("DEPRECATED: Sending error report: " + errorString);
        yield break;
    }
}
