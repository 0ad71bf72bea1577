using UnityEngine;

// What a store platform (Steam) gives the game: the player, the language, achievements, stats, rich presence, leaderboards.
public interface IPlatform
{
    bool IsOnSteamDeck { get; }
    IScoreKeeper ScoreKeeper { get; }
    string GetPersonaName();
    Texture2D GetPlayerIcon();
    string GetCurrentGameLanguage();
    void StartLoadingMode();
    void StopLoadingMode();
    void RequestStats();
    void RegisterStats();
    void ResetAllStats();
    void UnlockAchievement(AchievementData achievementData);
    void SetMainMenuRichPresence();
    void SetInGameRichPresence(string elderName, int day, string difficulty);
}

/// <summary>
/// Connects the game to the store platform it runs on. Game.Awake calls Initialise; everything else asks Initialized first.
/// A platform is there only when its client runs and has a logged-on user: with Steam on (GConfig) and its user logged on,
/// the Steam platform, whose callbacks run each frame; else the game runs with no platform (no achievements, stats or
/// leaderboards: OnlineScoreKeeper posts and gets no scores).
/// </summary>
public class PlatformManager : MonoBehaviour
{
    public static PlatformManager Instance { get; private set; }
    public static bool Initialized { get; private set; }

    public IPlatform Platform { get; private set; }

    private IScoreKeeper stubScoreKeeper;
    public IScoreKeeper ScoreKeeper => Platform != null ? Platform.ScoreKeeper : stubScoreKeeper ?? (stubScoreKeeper = new StubScoreKeeper());

    public void Initialise()
    {
        Instance = this;
        Platform = null;
        Initialized = false;

        if (!GConfig.I.IsSteamEnabled() || Steamworks.SteamUser.GetSteamID().m_SteamID == 0)
        {
            if (DConfig.I.steamVerbose) Debug.LogWarning("[Platform] Steam is not running: playing without a platform.");
            return;
        }

        Platform = new SteamPlatform();
        Initialized = true;
    }

    void Update()
    {
        if (Initialized) Steamworks.SteamAPI.RunCallbacks();
    }

    public static bool IsOnSteamDeck => Initialized && Instance.Platform.IsOnSteamDeck;

    public static string GetPersonaName() => Instance.Platform.GetPersonaName();
    public static Texture2D GetPlayerIcon() => Instance.Platform.GetPlayerIcon();
    public static string GetCurrentGameLanguage() => Instance.Platform.GetCurrentGameLanguage();

    public void RequestStats() => Platform.RequestStats();
    public void RegisterStats() => Platform.RegisterStats();
    public void UnlockAchievement(AchievementData achievementData) => Platform.UnlockAchievement(achievementData);
    public void SetMainMenuRichPresence() => Platform.SetMainMenuRichPresence();
    public void SetInGameRichPresence(string elderName, int day, string difficulty) => Platform.SetInGameRichPresence(elderName, day, difficulty);

    public void ResetAllStats()
    {
        if (!Initialized)
        {
            Debug.LogWarning("[Platform] No platform: no stats to reset.");
            return;
        }
        Platform.ResetAllStats();
    }
}
