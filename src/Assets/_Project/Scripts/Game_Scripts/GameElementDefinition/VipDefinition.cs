/*
 * Defines a VIP subtype. It sets the VIP's traits, alignment, visuals and optional scale gem
 * production, and it derives its icon and action value from these fields.
 */
using UnityEngine;

[CreateAssetMenu]
public class VipDefinition : SubPipDefinition
{
    public TraitDefinition[] traits;

    [Header("Description")]
    public Sprite vipIcon;

    public Alignment Alignment;

    [Header("Visuals")]
    public JobDefinition visualJob;

    public MorphDefinition visualMorph;
    public RaceDefinition raceDefinition;

    [Header("Modifiers")]
    public Resource producedScaleGem;

    public bool breaksChoices;
    public bool IsDefender;
    public bool canBeSelectedAsRnd;
    protected override TraitDefinition[] DefaultTraits => traits;

    public override GameDefinitionType DefType => GameDefinitionType.VIPDefinition;
    /// <summary>
    /// Every VIP shares one background sprite, loaded from Resources each time the property is
    /// read.
    /// </summary>
    public override Sprite BGIcon => Resources.Load<Sprite>("Class/class_VIP_bg");

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    public override Sprite SpecificIcon
    {
        get
        {
            // A visual job's icon takes precedence over vipIcon.
            if(visualJob != null)
                return visualJob.SpecificIcon;

            return vipIcon;
        }
    }

    public override bool HasHeadgearIcon => true;

    /// <summary>
    /// Needs both the resource and its type to be set.
    /// </summary>
    public bool IsProducingScaleGems()
    {
        return producedScaleGem != null && producedScaleGem.type != null;
    }

    /// <summary>
    /// Checks only that producedScaleGem is non-null. A GemActionValue of 0.5 gives 20 × 5 = 100,
    /// and without a gem resource the value is 20.
    /// </summary>
    public float ActionValue => (producedScaleGem != null) ? (20f * (producedScaleGem.GemActionValue * 10f)) : 20f;
}
