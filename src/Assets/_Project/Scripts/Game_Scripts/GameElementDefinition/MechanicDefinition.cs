/*
 * Defines an unlockable mechanic. It carries its ordering, cost, early-access group,
 * unique-version and demo gating, and the hint prefabs it reveals. The unlock checks compare these
 * fields against GConfig settings. Unlocking runs the base logic first and then unlocks each hint.
 */
using UnityEngine;

[CreateAssetMenu]
public class MechanicDefinition : GameElementDefinition
{
    [Header("Mechanic")]
    public int AutoSort;

    public bool CanBeUnlocked;
    public bool UnlockedDuringDemo;
    public int Cost;

    public bool IsSpecialUnlockedInOtherWays;
    public int EASorting;
    public string EAGroup;
    public int FromUniqueVersion;
    public GameDefinitionType UnlockingIconType;
    public bool IsSilent;
    public bool IsImportantMechanic;
    public GameObject[] UnlockedHintsPrefabs;

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public GameElementDefinition[] UnlockedElements = new GameElementDefinition[0];

    public int Points { get; set; }

    public override bool EncounteredWhenUnlocked => true;
    public override bool KnownWhenUnlocked => true;

    public override GameDefinitionType DefType => GameDefinitionType.MechanicDefinition;

    public bool IsUniqueVersionAvailable()
    {
        return MonoSingleton<MechanicsHandler>.I.IsUniqueVersionAvailable(this);
    }

    /// <summary>
    /// True only when FromUniqueVersion equals the current unique version exactly.
    /// </summary>
    public bool IsExactlyUniqueVersion()
    {
        return VersionChecker.UNIQUE_VERSION == FromUniqueVersion;
    }

    /// <summary>
    /// With early access off, every mechanic counts as unlocked. Otherwise EASorting must not
    /// exceed the unlocked group: with group 3, sorting 3 passes and sorting 4 fails.
    /// </summary>
    public override bool IsEAUnlocked()
    {
        if (!GConfig.I.eaEnabled)
        {
            return true;
        }
        return EASorting <= GConfig.I.eaUnlockedUpToGroup;
    }

    /// <summary>
    /// Applies the demo cap. In a demo with a max of 10, a mechanic with AutoSort 11 cannot be
    /// unlocked.
    /// </summary>
    public bool CheckCanBeUnlocked_SkipInDemo()
    {
        if (!CanBeUnlocked)
        {
            return false;
        }
        if (GConfig.I.demoEnabled && AutoSort > GConfig.I.demoMaxUnlockMechanic)
        {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Same as the variant above but ignores the demo cap, so demo-locked mechanics still pass.
    /// </summary>
    public bool CheckCanBeUnlocked_ShowInDemo()
    {
        if (!CanBeUnlocked)
        {
            return false;
        }
        return true;
    }

    public bool IsDemoLocked()
    {
        return GConfig.I.demoEnabled && AutoSort > GConfig.I.demoMaxUnlockMechanic;
    }
    protected override void SetUnlocked_Internal()
    {
        base.SetUnlocked_Internal();
        // Each hint prefab needs an InstructionMessage component, whose UUID is passed to
        // UnlockHint with false.
        if (UnlockedHintsPrefabs.HasElements())
        {
            for (int i = 0; i < UnlockedHintsPrefabs.Length; i++)
            {
                GameObject gameObject = UnlockedHintsPrefabs[i];
                Game.I.instructionsHandler.UnlockHint(gameObject.GetComponent<InstructionMessage>().UUID, false);
            }
        }
    }
}
