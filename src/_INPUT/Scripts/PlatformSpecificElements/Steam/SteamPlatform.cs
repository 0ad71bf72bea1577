using Steamworks;
using UnityEngine;

/// <summary>
/// The Steam platform: the player's persona name and avatar, the game's language, stats and achievements, rich presence
/// and the leaderboards (SteamScoreKeeper). PlatformManager creates it when Steam runs with a logged-on user.
/// </summary>
public class SteamPlatform : IPlatform
{
    private SteamScoreKeeper scoreKeeper;

    public bool IsOnSteamDeck => SteamUtils.IsSteamRunningOnSteamDeck();

    public IScoreKeeper ScoreKeeper => scoreKeeper ?? (scoreKeeper = new SteamScoreKeeper());

    public string GetPersonaName() => SteamFriends.GetPersonaName();

    public Texture2D GetPlayerIcon() => MySteamUtils.GetSteamImageAsTexture2D(SteamFriends.GetMediumFriendAvatar(MySteamUtils.PlayerSteamId));

    public string GetCurrentGameLanguage() => SteamApps.GetCurrentGameLanguage();

    // Steam has no loading mode.
    public void StartLoadingMode() { }
    public void StopLoadingMode() { }

    public void RequestStats() => SteamUserStats.RequestCurrentStats();

    public void RegisterStats() => SteamUserStats.StoreStats();

    public void ResetAllStats() => SteamUserStats.ResetAllStats(true);

    public void UnlockAchievement(AchievementData achievementData)
    {
        if (SteamUserStats.GetAchievement(achievementData.Key, out bool achieved) && achieved) return;
        SteamUserStats.SetAchievement(achievementData.Key);
        SteamUserStats.StoreStats();
    }

    public void SetMainMenuRichPresence() => SteamFriends.SetRichPresence("status", "In the main menu");

    public void SetInGameRichPresence(string elderName, int day, string difficulty) => SteamFriends.SetRichPresence("status", $"{elderName}, day {day}, {difficulty}");
}
