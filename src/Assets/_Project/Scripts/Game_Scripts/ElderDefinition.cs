/*
 * Defines an elder as an unlockable game definition that carries its visuals, pip tribe limits,
 * voice pitch, forced colour or race, default map layout and traits. Unlocking is checked in two
 * steps. InternalUnlockTrigger decides whether the elder may unlock at all. SetUnlocked_Internal
 * then runs the side effects before handing over to the base unlock logic. An elder with
 * unlockingElder set can only be earned by winning while playing that elder.
 */
using System;
using UnityEngine;

[Serializable]
public class MapConfigurationDetails
{
    public int GridSizeX;
    public int GridSizeY;
    public int GridViewX;
    public int GridViewY;
    public int ViewCenterStartX;
    public int ViewCenterStartY;
}

public class ElderDefinition : GameElementDefinition
{
    /// <summary>
    /// Per-elder saved progress, holding only the highest mastery level reached.
    /// </summary>
    public class SaveData
    {
        public int reachedMasteryLevel;
    }

    /// <summary>
    /// Default elders skip the Elders mechanic unlock and the NewElder achievement in
    /// SetUnlocked_Internal.
    /// </summary>
    public bool IsDefaultElder;
    public TerrainDefinition BaseTerrain;

    [Header("Visuals")]
    public string elderName;
    public Sprite elderSprite;
    public SpriteSwapAnimator ssa;
    public int sorting;

    [Header("Pip Tribe")]
    public bool allowMale = true;

    public bool allowFemale = true;
    public bool allowHair = true;

    [Header("Sfx")]
    public float voicePitch;

    public bool forceColor;
    public int forceColorIndex;
    public RaceDefinition forcedRace;

    [Header("Map")]
    public MapConfigurationDetails DefaultDetails;

    [Header("Traits")]
    public TraitsCollection elderTraits;

    [Header("Unlocking")]
    public ElderDefinition unlockingElder;

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    public override GameDefinitionType DefType => GameDefinitionType.ElderDefinition;

    /// <summary>
    /// Traits the elder starts with come from the elderTraits collection, so elderTraits must be
    /// assigned.
    /// </summary>
    protected override TraitDefinition[] DefaultTraits => elderTraits.traits;

    protected override void SetUnlocked_Internal()
    {
        // Side effects run before the base unlock.
        if (!IsDefaultElder)
        {
            MonoSingleton<MechanicsHandler>.I.Unlock("Elders");
            Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.NewElder);
        }

        base.SetUnlocked_Internal();
    }

    public override Sprite SpecificIcon => elderSprite;

    /// <summary>
    /// Returns false until the game is won. After a win, an elder with no unlockingElder unlocks.
    /// Otherwise unlockingElder must already be unlocked and must be the elder currently in play.
    /// </summary>
    protected override bool InternalUnlockTrigger()
    {
        if (!Game.I.IsGameWon())
        {
            return false;
        }

        if (unlockingElder == null)
        {
            return true;
        }

        return unlockingElder.IsUnlocked() && Game.I.elderDefinitionHandler.GetCurrentElderDefinition() == unlockingElder;
    }
}
