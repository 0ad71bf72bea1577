/*
 * Tracks the chosen difficulty and the DifficultyData whose modifier collection is registered
 * while that difficulty is active. It also derives the threat multiplier and display strings from
 * the choice plus the saved mastery level. SetDifficultyChoice keeps everything in step: it stores
 * the choice, copies it into playerGameDetails and swaps the registered modifiers. The debug keys
 * in Update both go through it. The execution order of -2000 runs this component before scripts
 * with a higher order value.
 */
using UnityEngine;

[DefaultExecutionOrder(-2000)]
public class DifficultyHandler : MonoSingleton<DifficultyHandler>, IClearable
{
    private DifficultyChoice difficultyChoice = DifficultyChoice.NORMAL;

    public DifficultyData[] difficulties;
    private DifficultyData currentDifficultyData;

    /// <summary>
    /// Threat multiplier with the neutral 1 removed, so a multiplier of 1.25 gives 0.25.
    /// </summary>
    public float DifficultyModifier => DifficultyThreatModifier - 1;

    /// <summary>
    /// Starts from the configured base. On VERYHARD it adds mastery * MASTERY_LEVEL_INCREASE / 100,
    /// so mastery 2 with an increase of 5 adds 0.1. From game version 103, VERYHARD also subtracts
    /// 0.5.
    /// </summary>
    public float DifficultyThreatModifier
    {
        get
        {
            float num = PConfig.I.EventThreatToGemsModifier.Get();
            if (Game.I.difficultyHandler.GetCurrentDifficultyChoice() == DifficultyChoice.VERYHARD)
            {
                num += Game.I.playerGameDetails.saveData.masteryLevel * MasteryLevelUI.MASTERY_LEVEL_INCREASE / 100f;
                if (VersionChecker.GameUniqueVersion >= 103)
                {
                    num -= 0.5f;
                }
            }

            return num;
        }
    }

    /// <summary>
    /// Mastery is appended for every difficulty, not only VERYHARD. For example, NORMAL with
    /// mastery 3 gives "NORMAL-3".
    /// </summary>
    public string DifficultyString => $"{difficultyChoice}-{CurrentMasteryLevel()}";
    public string DifficultyLocalized
    {
        get
        {
            string text = Cat.Localization.LocalizationEngine.GetText($"difficulty_{difficultyChoice}");
            if (difficultyChoice == DifficultyChoice.VERYHARD)
            {
                text += " " + CurrentMasteryLevel();
            }
            return text;
        }
    }

    public DifficultyChoice GetCurrentDifficultyChoice()
    {
        return difficultyChoice;
    }

    public int CurrentMasteryLevel()
    {
        return Game.I.playerGameDetails.saveData.masteryLevel;
    }

    /// <summary>
    /// The previous data's modifiers are unregistered before currentDifficultyData is replaced, so
    /// the two modifier sets never stay registered together. On the first call nothing is
    /// registered yet and that step is skipped.
    /// </summary>
    public void SetDifficultyChoice(DifficultyChoice difficultyChoice)
    {
        this.difficultyChoice = difficultyChoice;
        if (Game.I) Game.I.playerGameDetails.difficulty = difficultyChoice;

        if (currentDifficultyData != null) currentDifficultyData.ModifiersCollection.UnregisterModifiers();
        currentDifficultyData = GetDifficultyData(difficultyChoice);
        currentDifficultyData.ModifiersCollection.RegisterModifiers();
    }

    /// <summary>
    /// TUTORIAL reuses NORMAL's data. The array is indexed by enum value, so the order of
    /// difficulties must match the DifficultyChoice order.
    /// </summary>
    public DifficultyData GetDifficultyData(DifficultyChoice choice)
    {
        DifficultyChoice foundChoice = choice;
        if (choice == DifficultyChoice.TUTORIAL) foundChoice = DifficultyChoice.NORMAL;

        return difficulties[(int)foundChoice];
    }

    public void Clear()
    {
    }

    /// <summary>
    /// Highest mastery level: 10 before game version 103, and 8 from then on.
    /// </summary>
    public static int MAX_MASTERY
    {
        get
        {
            if (VersionChecker.GameUniqueVersion < 103)
            {
                return 10;
            }

            return 8;
        }
    }

    public void Update()
    {
        if (!Game.Ready)
            return;

        if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.N))
        {
            // Steps to the next enum value and wraps back to RELAX on reaching IMPOSSIBLE, so this
            // key never selects IMPOSSIBLE.
            difficultyChoice = difficultyChoice + 1;
            if (difficultyChoice == DifficultyChoice.IMPOSSIBLE)
            {
                difficultyChoice = DifficultyChoice.RELAX;
            }
            SetDifficultyChoice(difficultyChoice);
            Debug.LogError($"DEBUG Set difficulty to {difficultyChoice} M{Game.I.playerGameDetails.saveData.masteryLevel} - Diff Threat Mod is {DifficultyThreatModifier}");

        }
        if (TConfig.I.DebugKeysEnabled && Input.GetKeyDown(KeyCode.M))
        {
            // Mastery wraps to 1 after MAX_MASTERY. The difficulty is then re-applied so its
            // modifiers are registered again.
            Game.I.playerGameDetails.saveData.masteryLevel++;
            if (Game.I.playerGameDetails.saveData.masteryLevel > MAX_MASTERY)
            {
                Game.I.playerGameDetails.saveData.masteryLevel = 1;
            }
            SetDifficultyChoice(difficultyChoice);
            Debug.LogError($"DEBUG Set difficulty to {difficultyChoice} M{Game.I.playerGameDetails.saveData.masteryLevel} - Diff Threat Mod is {DifficultyThreatModifier}");
        }

    }

    /// <summary>
    /// diff is compared as the enum's int value. mastery only matters on VERYHARD and is ignored on
    /// every other difficulty.
    /// </summary>
    public bool CurrentDifficultyMatches(int diff, int mastery)
    {
        if ((int)GetCurrentDifficultyChoice() != diff)
        {
            return false;
        }

        if (GetCurrentDifficultyChoice() == DifficultyChoice.VERYHARD && mastery != CurrentMasteryLevel())
        {
            return false;
        }
        return true;
    }
}
