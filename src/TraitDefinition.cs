/*
 * The base of every trait definition: flags and graphics set in data, virtual values and texts,
 * and virtual hooks a carrier calls about events, special states, hitpoints, caps, output,
 * resources and eating. Each base hook gives a neutral answer (0, false, null, the value
 * unchanged, or nothing done), so a subclass overrides only what it affects.
 * SpecialStateModifier_BuildingTrait, for example, overrides the special state hooks. Names and
 * descriptions are localized from EffectName with TargetName as the first parameter and the custom
 * parameters after it. DefaultParameterized creates one ParameterizedTrait of this trait on first
 * use and keeps it.
 */
using System;
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;

// A lasting effect that buildings, creatures, resources, events and terrains carry; ParameterizedTrait pairs it with its parameters.
public class TraitDefinition : GameElementDefinition
{
    [Header("Trait")]
    public bool unused;
    public bool CanBeInitialTrait;
    public bool Triggered;
    public bool AlwaysHidden;
    public TraitDefinition mergedWithDef;

    [Header("Graphics")]
    public Sprite bgSprite;
    public Sprite maskSprite;
    public Sprite explainSprite;
    public Sprite explainSpriteB;
    public Vector2 offsetA;
    public Vector2 offsetB;
    public bool effectOnTop;
    public bool effectOnSide;
    public bool showValue;
    public bool hideValueSign;
    public Material customIconMaterial;

    public override GameDefinitionType DefType => GameDefinitionType.Trait;

    public virtual TraitType TraitType => TraitType.NONE;

    public virtual GameDefinitionType AssignedToType { get => GameDefinitionType.NONE; }

    public virtual bool isMasked => false;

    /// <summary>
    /// NonSerialized, so the cache is not stored with the asset and is built again on first access.
    /// </summary>
    [NonSerialized] private ParameterizedTrait defaultParameterized;
    public ParameterizedTrait DefaultParameterized
    {
        get
        {
            if (defaultParameterized == null)
                defaultParameterized = new ParameterizedTrait(this);
            return defaultParameterized;
        }
    }

    #region Values
    public virtual int Value { get { return 0; } }
    public virtual int SecondaryValue { get { return 0; } }
    public virtual bool SecondaryIsRequirement { get { return false; } }
    public virtual bool Multiplies { get { return false; } }
    public virtual bool UseSpecialPercentValue { get { return false; } }
    public virtual float ValuePerUnit { get { return 1f; } }
    /// <summary>
    /// Defaults to Value, so a subclass that overrides only Value also changes the shown value.
    /// </summary>
    public virtual float CustomShownValue { get { return Value; } }
    public virtual bool ShowCrossOnTarget { get { return false; } }
    public virtual int ProbabilityBonus { get { return 0; } }
    public virtual bool IsAttractingOrRepelling { get { return false; } }
    #endregion

    #region Texts
    /// <summary>
    /// The default key part is the asset name in lower case. For example, a trait named Rich uses
    /// trait_rich and desc_trait_rich.
    /// </summary>
    public virtual string EffectName => name.ToLower();

    public virtual string[] GetCustomLocParameters(int[] pars)
    {
        // By default there are no extra parameters, so the text gets only the target name.
        return new string[0];
    }

    protected virtual string TargetName(int[] pars)
    {
        // By default the target name is empty, but it still fills the first parameter, so custom
        // parameters always start at the second place.
        return "";
    }

    // The text of the trait with its parameters: "trait_<effect>" filled with the target's name and the custom parameters
    public virtual string GetPrettyName(int[] pars, bool forceNoColor = false)
    {
        var locPars = new List<string>();
        locPars.Add(TargetName(pars));
        locPars.AddRange(GetCustomLocParameters(pars));
        string text = LocalizationEngine.GetText("trait_" + EffectName, locPars.ToArray());
        // With forceNoColor, the plain localized text is returned. Otherwise it goes through
        // Colorize.
        return forceNoColor ? text : Colorize(text);
    }

    public virtual string GetDescription(int[] pars)
    {
        var locPars = new List<string>();
        locPars.Add(TargetName(pars));
        locPars.AddRange(GetCustomLocParameters(pars));
        // Uses the same parameters, in the same order, as GetPrettyName, but the description is
        // never colorized.
        return LocalizationEngine.GetText("desc_trait_" + EffectName, locPars.ToArray());
    }

    public virtual Sprite Sprite1(int[] pars)
    {
        return explainSprite;
    }

    public virtual Sprite Sprite2(int[] pars)
    {
        return explainSpriteB;
    }
    #endregion

    #region Effects on the carrier
    /// <summary>
    /// By default a trait neither attracts, repels nor protects against any event, and it has no
    /// event trait.
    /// </summary>
    public virtual bool AttractsEvent(EventDefinition ev, int[] pars) { return false; }
    public virtual bool RepelsEvent(EventDefinition ev, int[] pars) { return false; }
    public virtual bool ImmuneToEvent(EventDefinition ev, int[] pars) { return false; }
    public virtual EventTrait ActualEventTrait(int[] pars) { return null; }

    /// <summary>
    /// By default a trait does not block a special state or make its carrier susceptible, and its
    /// modifier is 0.
    /// </summary>
    public virtual bool BlocksSpecialState(GameElementDefinition ssDef, int[] pars) { return false; }
    public virtual bool IsSusceptibleToSS(GameElementDefinition ssDef, int[] pars) { return false; }
    public virtual int SSModifier(GameElementDefinition ssDef, int[] pars) { return 0; }
    public virtual bool CannotBeCuredFromSS(GameElementDefinition ssDef, int[] pars) { return false; }
    public virtual bool CanCure(CreatureSpecialStateDefinition cssDef, int[] pars) { return false; }

    /// <summary>
    /// By default each filter leaves the value it receives unchanged, whether by ref or as the
    /// return value.
    /// </summary>
    public virtual void FilterMaxHitpoints(ref int v, int[] pars) { }
    public virtual void FilterStartCap(ref int cap, int[] pars) { }
    public virtual float FilterOutputValue(float value, int[] pars) { return value; }
    public virtual void FilterResourceDelta(ResourceType resType, ref float value, int[] pars) { }
    // A terrain trait that grants a parametric bonus to what a building there produces raises the bonus to its own
    public virtual void FilterResourceMaxParametricBonus(BuildingDefinition bDef, ResourceType resType, ref float bonus, int[] pars) { }
    public virtual void UpdateEating(List<ResourceType> yesFood, List<ResourceType> noFood, int[] pars) { }

    /// <summary>
    /// By default a trait adds nothing to the element it is on and removes nothing from it.
    /// </summary>
    public virtual void AddDynamicTo(GameElementDefinition ged, int[] pars) { }
    public virtual void RemoveDynamicFrom(GameElementDefinition ged, int[] pars) { }
    #endregion
}
