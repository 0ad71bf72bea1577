/*
 * Pairs a trait definition with one parameter array and forwards queries to the definition, always
 * passing that array along, so one definition can serve many differently parameterized uses.
 * Layout-dependent reads go through the definition only when it is a
 * ParameterizableTraitDefinition. Building queries go through it only when it is a BuildingTrait.
 * Any other trait gets neutral answers: level 1, false, 0, or the value unchanged. Implementing
 * IGEDFeedback lets a use be shown like a definition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A trait together with the parameters of one use of it (level, target, condition, label)
[Serializable]
public class ParameterizedTrait : IGEDFeedback
{
    public TraitDefinition trait;
    /// <summary>
    /// Same layout as MakeParameters builds. The constructors never leave it null.
    /// </summary>
    public int[] parameters;

    /// <summary>
    /// A use built without parameters is level 1.
    /// </summary>
    public ParameterizedTrait(TraitDefinition trait) : this(trait, new int[] { 1 })
    {
    }

    public ParameterizedTrait(TraitDefinition trait, int[] parameters)
    {
        this.trait = trait;
        this.parameters = parameters ?? new int[] { 1 };
    }

    public ParameterizedTrait(TraitDefinition trait, int level, GameElementDefinition gedTarget, GameElementDefinition gedCondition, LabelDefinition labelDef)
        : this(trait, ParameterizableTraitDefinition.MakeParameters(level, gedTarget, gedCondition, labelDef))
    {
    }

    /// <summary>
    /// These are null when the trait is not of that kind, and every member below checks before
    /// using them.
    /// </summary>
    ParameterizableTraitDefinition PTrait => trait as ParameterizableTraitDefinition;
    BuildingTrait BTrait => trait as BuildingTrait;

    public int Level
    {
        // A non-parameterizable trait reports level 1 even after a level has been set.
        get => PTrait != null ? PTrait.Level(parameters) : 1;
        set
        {
            // A null or empty array is replaced by a one-slot array first. In a longer array only
            // slot 0 changes.
            if (parameters == null || parameters.Length == 0) parameters = new int[1];
            parameters[ParameterizableTraitDefinition.PAR_LEVEL] = value;
        }
    }

    public bool IsParametric => PTrait != null && PTrait.IsLeveled;

    /// <summary>
    /// A non-parameterizable trait gives its plain Value. A leveled trait with Value 2 at level 3
    /// gives 6.
    /// </summary>
    public int ValueDyn => PTrait != null ? PTrait.ValueDyn(parameters) : trait.Value;

    public bool Match(ParameterizedTrait other)
    {
        // Two uses match only with the same trait instance and identical arrays slot by slot. Null
        // arrays count as empty, so two nulls match. A 5-slot array never matches a 6-slot one.
        if (other == null || other.trait != trait) return false;
        var a = parameters ?? new int[0];
        var b = other.parameters ?? new int[0];
        if (a.Length != b.Length) return false;
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i]) return false;
        }
        return true;
    }

    #region IGEDFeedback
    // The definition shown for this trait: the label it stands for if it has one, else the trait itself
    public GameElementDefinition GDef
    {
        get
        {
            // RelatedLabelDef runs twice here, and each call may look the label up by ID.
            if (PTrait != null && PTrait.RelatedLabelDef(parameters) != null) return PTrait.RelatedLabelDef(parameters);
            return trait;
        }
    }

    public string GetPrettyName(bool forceNoColor = false, bool permaDisabled = false)
    {
        // Only forceNoColor is passed on; permaDisabled has no effect.
        return trait.GetPrettyName(parameters, forceNoColor);
    }

    /// <summary>
    /// The interface's one-argument form forwards here with permaDisabled left false.
    /// </summary>
    string IGEDFeedback.GetPrettyName(bool forceNoColor) => GetPrettyName(forceNoColor);

    public string GetDescription()
    {
        return trait.GetDescription(parameters);
    }

    public bool IsUnlocked()
    {
        return trait.IsUnlocked();
    }
    #endregion

    public Sprite Sprite1 => trait.Sprite1(parameters);
    public Sprite Sprite2 => trait.Sprite2(parameters);

    #region Building traits
    /// <summary>
    /// These answer false or 0 when the trait is not a building trait.
    /// </summary>
    public bool ChangesOutputValues => BTrait != null && BTrait.ChangesOutputValues;
    public int MinOutputBonusForFeedback => BTrait != null ? BTrait.MinOutputBonusForFeedback : 0;
    public int MaxOutputBonusForFeedback => BTrait != null ? BTrait.MaxOutputBonusForFeedback : 0;
    public bool RequiredForAnyOutputAtAll_CheckOutputs => BTrait != null && BTrait.RequiredForAnyOutputAtAll_CheckOutputs;

    public bool RequiredForAnyOutputAtAll(bool checkBuildableOnly)
    {
        if (BTrait == null) return false;
        // checkBuildableOnly chooses which of the trait's two flags is reported.
        return checkBuildableOnly ? BTrait.RequiredForAnyOutputAtAll_CheckBuildable : BTrait.RequiredForAnyOutputAtAll_CheckOutputs;
    }

    public float GetOutputResourcesValue(ResourceType resType, float value, BuildingDefinition buildingDefinition, MapTerrain terrain, out bool matched)
    {
        // A non-building trait leaves the value untouched and still reports matched as true.
        matched = true;
        if (BTrait == null) return value;
        // The trait receives this use's scaled value and raw parameters.
        return BTrait.GetOutputResourcesValue(resType, value, buildingDefinition, terrain, out matched, ValueDyn, parameters);
    }

    /// <summary>
    /// A non-building trait never forbids building.
    /// </summary>
    public bool CanBuildOn(MapTerrain terrain) => BTrait == null || BTrait.CanBuildOn(terrain);

    /// <summary>
    /// Matches only a CustomAction_BuildingTrait set to this exact action.
    /// </summary>
    public bool HasAsCustomAction(WorkAction action) => trait is CustomAction_BuildingTrait ca && ca.Action == action;

    public void ApplyModifiers(MapTerrain startingTerrain)
    {
        // The level is passed, not ValueDyn, and it is 1 for non-parameterizable traits.
        if (BTrait != null) BTrait.ApplyModifiers(startingTerrain, Level);
    }

    public void SpecificPerTurnLogic()
    {
        if (BTrait != null) BTrait.SpecificPerTurnLogic();
    }

    public void Activate()
    {
        if (BTrait != null) BTrait.Activate();
    }

    public void Deactivate()
    {
        if (BTrait != null) BTrait.Deactivate();
    }
    #endregion

    #region Effects on the carrier
    /// <summary>
    /// Each forwards with this use's parameters, so the same definition can react differently per
    /// use.
    /// </summary>
    public EventTrait ActualEventTrait() => trait.ActualEventTrait(parameters);
    public bool AttractsEvent(EventDefinition ev) => trait.AttractsEvent(ev, parameters);
    public bool RepelsEvent(EventDefinition ev) => trait.RepelsEvent(ev, parameters);
    public bool ImmuneToEvent(EventDefinition ev) => trait.ImmuneToEvent(ev, parameters);

    public bool BlocksSpecialState(GameElementDefinition ssDef) => trait.BlocksSpecialState(ssDef, parameters);
    public bool IsSusceptibleToSS(GameElementDefinition ssDef) => trait.IsSusceptibleToSS(ssDef, parameters);
    public int SSModifier(GameElementDefinition ssDef) => trait.SSModifier(ssDef, parameters);
    public bool CannotBeCuredFromSS(GameElementDefinition ssDef) => trait.CannotBeCuredFromSS(ssDef, parameters);
    public bool CanCure(CreatureSpecialStateDefinition cssDef) => trait.CanCure(cssDef, parameters);

    public void FilterMaxHitpoints(ref int v) => trait.FilterMaxHitpoints(ref v, parameters);
    public void FilterStartCap(ref int cap) => trait.FilterStartCap(ref cap, parameters);
    public float FilterOutputValue(float value) => trait.FilterOutputValue(value, parameters);
    public void FilterResourceDelta(ResourceType resType, ref float value) => trait.FilterResourceDelta(resType, ref value, parameters);
    public void FilterResourceMaxParametricBonus(BuildingDefinition bDef, ResourceType resType, ref float bonus) => trait.FilterResourceMaxParametricBonus(bDef, resType, ref bonus, parameters);
    public void UpdateEating(List<ResourceType> yesFood, List<ResourceType> noFood) => trait.UpdateEating(yesFood, noFood, parameters);

    public void AddDynamicTo(GameElementDefinition ged) => trait.AddDynamicTo(ged, parameters);
    public void RemoveDynamicFrom(GameElementDefinition ged) => trait.RemoveDynamicFrom(ged, parameters);
    #endregion
}
