/*
 * Defines a pip class. It sets the class's food, the class it is promoted from, its training cost,
 * hunger behaviour and the idle job that supplies its icon. The background icon is loaded from
 * Resources on first use and cached.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class ClassDefinition : SubPipDefinition
{
    [Header("Visuals")]
    public JobDefinition idleJobDef;
    public int colorStartIndex;

    [Header("Gameplay")]
    public ResourceType EatenFood;
    public ClassDefinition promotingFrom;
    public bool Trainable;
    public ActionCost trainingCost;
    public bool NotWorkingWhileHungry;
    
    /// <summary>
    /// Lazy cache for BGIcon. It is filled by the first successful load.
    /// </summary>
    private Ref<Sprite> cachedBgIcon;
    
    public bool IsBaseClass;

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    public override GameDefinitionType DefType => GameDefinitionType.ClassDefinition;

    public override ResourceType DietBaseFood => EatenFood;
    public override Sprite SpecificIcon => idleJobDef.SpecificIcon;
    protected override string TextSuffix => "";

    public override bool HasHeadgearIcon => true;
    public override Sprite BGIcon
    {
        get
        {
            // Loads Resources path "Class/<lowercase asset name>_bg" only while the cache is
            // empty.
            if (cachedBgIcon.isNull)
            {
                cachedBgIcon.Set(Resources.Load<Sprite>("Class/" + name.ToLower() + "_bg"));
            }
            return cachedBgIcon.reference;
        }
    }

    /// <summary>
    /// Reference equality with promotingFrom. A class with no promotingFrom matches only a null
    /// argument.
    /// </summary>
    public bool CanBePromotedFrom(ClassDefinition otherClassDef)
    {
        return promotingFrom == otherClassDef;
    }

    public float ActionValue => 10f;
}
