using System.Linq;
using UnityEngine;

public class VersionChecker : MonoSingleton<VersionChecker>
{
    public static int[] AvailableBalanceVersion = new[] {25, 101, 102, 103, 104, 105, 200, 202};
    public static int[] AvailableHighscoreVersions = new int[] {0, 100, 200, 10000};
    
    public const int EXP_VERSION = 10000;
    public const int DIFFICULTY_CHANGE_VERSION = 103;
    public const int MINI_APOC_VERSION = 103;
    public const int EVENT_REFACTOR_VERSION = 200;
    
    public int main_version;
    public int autoVersionNumber;
    
    public static bool HasDifficultyChangeVersion => GameUniqueVersion >= DIFFICULTY_CHANGE_VERSION;
    public static bool HasEventRefactorVersion => GameUniqueVersion >= EVENT_REFACTOR_VERSION;
    public static bool SECRET_VERSION => false;
    public static bool EXPERIMENTAL => false;
    
    public static int LatestAvailableBalanceVersion => AvailableBalanceVersion.Last();

    public static int LEADERBOARD_UNIQUE_VERSION
    {
        get
        {
            if (EXPERIMENTAL)
            {
                return EXP_VERSION;
            }
            else
            {
                return main_mini_version * 100;
            }
        }
    }
    
    // Do not edit turning it to experimental.
    public static string experimental_special_tag = "";
    public static string main_special_tag = "d";
    
    public static int experimental_mini_version => 3;
    public static int experimental_patch_version => 0;
    
    public static int main_mini_version => 2;
    public static int main_patch_version => 3;
    
    public static int MINI_VERSION => EXPERIMENTAL ? experimental_mini_version : main_mini_version;
    public static int PATCH_VERSION => EXPERIMENTAL ? experimental_patch_version : main_patch_version;

    public static int UNIQUE_VERSION => MINI_VERSION * 100 + PATCH_VERSION;
    public static int UNIQUE_VERSION_NONEXPERIMENTAL => main_mini_version * 100 + main_patch_version;
    public static int UNIQUE_VERSION_EXPERIMENTAL => experimental_mini_version * 100 + experimental_patch_version;
    
    // Get UniqueVersion in-game
    public static int GameUniqueVersion
    {
        get
        {
            // In Editor, when Game has not launched yet, the UniqueVersion have not yet been loaded
            if (!Application.isPlaying)
                return UNIQUE_VERSION;
            
            if (Game.I == null || Game.I.SaveGameData == null)
                return UNIQUE_VERSION;
            
            if (Game.I.SaveGameData.HasGameToLoad())
                return Game.I.playerGameDetails.saveData.uniqueVersion;
            
            return UNIQUE_VERSION;
        }
    }

    public string versionType => !GConfig.I.betaEnabled ? "" : "beta";
    public string additional_version
    {
        get
        {
            string s = string.Empty;
            
            if (EXPERIMENTAL && experimental_special_tag != "") s += experimental_special_tag;
            if (!EXPERIMENTAL && main_special_tag != "") s += main_special_tag;
            
            if (EXPERIMENTAL) s += EXPERIMENTAL ? " EXP" : "";
            if (GConfig.I.demoEnabled) s += " DEMO";
            if (TConfig.I.CheatForLocalization) s += " LOC";

            s += " GOG";
            
            return s;
        }
    }
    
    public string ManualVersionText => main_version + "." + MINI_VERSION;
    
    public string VersionText => $"{versionType} {main_version}.{MINI_VERSION}.{PATCH_VERSION}{additional_version}";
    public string VersionPath => $"{versionType}_{main_version}_{MINI_VERSION}_{PATCH_VERSION}_{additional_version}";

    public static string BalanceVersion => $"v{BalanceVersionNumber.ToString().PadLeft(3, '0')}";
    public static int BalanceVersionNumber
    {
        get
        {
            int unique = GameUniqueVersion;
            int record = AvailableBalanceVersion[0];
            foreach (int i in AvailableBalanceVersion)
                if (i <= unique)
                    record = i;
            return record;
        }
    }
    
    /// TEXT SETTERS
    public TextUI textVersion;
    
    void Awake()
    {
        GConfig.Define(); // before any other element, because GConfig is used by MonoSingleton Constructors
        _instance.Set(this);
        if (textVersion != null) textVersion.Text = VersionText;
    }
}
