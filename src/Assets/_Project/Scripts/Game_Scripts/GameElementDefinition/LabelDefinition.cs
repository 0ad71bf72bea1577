/*
 * Defines a label or tag. It chooses its icon by link type and unlocks its assigned trait along
 * with itself. A hidden label reports "???" as its name. It also builds localized active and
 * passive names, caching each one after its first lookup.
 */
using System;
using Cat.Localization;
using UnityEngine;

[CreateAssetMenu]
public class LabelDefinition : GameElementDefinition
{
    public LabelAlignment LabelAlignment;
    public bool Hidden;
    public TagLinkType TagLinkType;
    public int Priority;
    public TagAssignment TagAssignment;

    public override bool EncounteredWhenUnlocked => false;
    public override bool KnownWhenUnlocked => false;

    /// <summary>
    /// The caches are NonSerialized, so they start empty each time the asset loads and are never
    /// saved.
    /// </summary>
    [NonSerialized] private Ref<string> activeName;
    [NonSerialized] private Ref<string> passiveName;

    /// <summary>
    /// Connection and Action share the "connection" icon. Any other link type throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override Sprite SpecificIcon => TagLinkType switch
    {
        TagLinkType.Self => SpritesHandler.Instance.GetGeneralIcon("label"),
        TagLinkType.Connection => SpritesHandler.Instance.GetGeneralIcon("connection"),
        TagLinkType.Action => SpritesHandler.Instance.GetGeneralIcon("connection"),
        _ => throw new ArgumentOutOfRangeException()
    };

    public override GameDefinitionType DefType => GameDefinitionType.LabelDefinition;

    /// <summary>
    /// The assigned trait, if any, is unlocked before the label itself.
    /// </summary>
    protected override void SetUnlocked_Internal()
    {
        ParameterizableTraitDefinition trait = TagAssignment.Trait;
        if (trait != null)
        {
            trait.SetUnlocked();
        }

        base.SetUnlocked_Internal();
    }

    public override string CreatePrettyName()
    {
        if (Hidden)
        {
            return "???";
        }

        return base.CreatePrettyName();
    }

    /// <summary>
    /// Bad maps to -1, Good to 1, and Neutral or any other value to 0.
    /// </summary>
    public float ActionValue => this.LabelAlignment switch
    {
        global::LabelAlignment.Bad => -1f,
        global::LabelAlignment.Good => 1f,
        global::LabelAlignment.Neutral => 0f,
        _ => 0f
    };
    
    public string ActiveKey => "active_" + base.name;

    /// <summary>
    /// Builds the text once from key "active_&lt;asset name&gt;", capitalizes it and colours it for
    /// this label. Later calls return the cached string.
    /// </summary>
    public string GetActiveName()
    {
        if (activeName.isSet)
        {
            return activeName.reference;
        }
        string coloredName = LocalizationEngine.GetTextOrNone(ActiveKey).Capitalize().Colorize(this);
        activeName.Set(coloredName);
        return coloredName;
    }

    public string PassiveKey => "passive_" + base.name;

    /// <summary>
    /// Same caching as GetActiveName, but using key "passive_&lt;asset name&gt;".
    /// </summary>
    public string GetPassiveName()
    {
        if (passiveName.isSet)
        {
            return passiveName.reference;
        }
        string coloredName = LocalizationEngine.GetTextOrNone(PassiveKey).Capitalize().Colorize(this);
        passiveName.Set(coloredName);
        return coloredName;
    }
}
