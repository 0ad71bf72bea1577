/*
 * Holds a game's gameplay parameters on the scene's PConfig component, found lazily through I.
 * Most values sit in Param<T> wrappers read with Get. Event class chances come from a list with a
 * default. The elder's traits are attached when a game starts, through InitialiseStartGameValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Gameplay parameters of a game: values set in the scene's PConfig, some of them overridden by the chosen elder's traits
public class PConfig : MonoBehaviour
{
    private static Ref<PConfig> _Instance;
    /// <summary>
    /// Searches the scene with FindObjectOfType when nothing is cached or the cached component has
    /// been destroyed (Unity's null check); the search gives null when the scene has none.
    /// </summary>
    public static PConfig I { get { if (_Instance.isNull || _Instance.reference == null) _Instance.Set(GameObject.FindObjectOfType<PConfig>()); return _Instance.reference; } }

    /// <summary>
    /// A serializable wrapper with a parameterless constructor so it can be created empty; Get just
    /// returns value.
    /// </summary>
    [Serializable]
    public class Param<T>
    {
        public T value;

        public Param() { }
        public Param(T value) { this.value = value; }

        public T Get() { return value; }
    }

    [Serializable]
    public class EventClassChance
    {
        public EventClass eventClass;
        public float chance;
    }

    [Header("Features")]
    public Param<bool> ResearchEnabled = new Param<bool>(true);
    public Param<bool> PredictionsEnabled = new Param<bool>(true);
    public Param<bool> ExplorationEnabled = new Param<bool>(true);
    public Param<bool> ApocalypseEnabled = new Param<bool>(true);
    public Param<bool> EventsEnabled = new Param<bool>(true);
    public Param<bool> EventsRandom = new Param<bool>(false);
    public Param<bool> PipsCanGrow = new Param<bool>(true);
    public Param<bool> ConsiderBonusScaleChanges = new Param<bool>(true);

    [Header("Start")]
    public Param<int> StartingPipsNum = new Param<int>(4);
    /// <summary>
    /// Each Param gets its own empty list, so no two parameters share one.
    /// </summary>
    public Param<List<GameElementDefinitionPair>> StartingResources = new Param<List<GameElementDefinitionPair>>(new List<GameElementDefinitionPair>());
    public Param<List<GameElementDefinitionPair>> AdditionalKnownBuildings = new Param<List<GameElementDefinitionPair>>(new List<GameElementDefinitionPair>());
    public MapConfig MapConfig;

    [Header("Research and building")]
    public Param<int> ResearchPointsBase = new Param<int>(1);
    public Param<float> ResearchPointsIncrease = new Param<float>(0f);
    public Param<float> SpeedUpResearch = new Param<float>(0f);
    public Param<int> SpeedUpBuildActions = new Param<int>(0);

    [Header("Events")]
    public float EventGoodChance = 0.5f;
    public float DefaultEventClassChance = 1f;
    public List<EventClassChance> EventClassChances = new List<EventClassChance>();
    public Param<float> EventClassHotnessBonus = new Param<float>(0f);
    public Param<float> EventClassHotnessMinimum = new Param<float>(0f);
    public Param<float> EventNatureWeight_Risk = new Param<float>(1f);
    public Param<float> EventDecayDivisor = new Param<float>(1f);
    public Param<int> EventThreatCurveTurnsOffset = new Param<int>(0);
    public Param<float> EventThreatModifier = new Param<float>(1f);
    public Param<float> EventThreatGlobalMultiplier = new Param<float>(1f);
    public Param<float> EventThreatToGemsModifier = new Param<float>(1f);
    public Param<float> EventPreventionChanceModifier = new Param<float>(1f);

    // The traits of the elder of the game (its start pips and resources are applied by PipsHandler and ResourcesHandler)
    public TraitsCollection ElderTraits { get; private set; }

    public float GetEventClassChance(EventClass ec)
    {
        // Only the first entry for a class counts, so later duplicates are ignored; a class with
        // no entry gets DefaultEventClassChance, 1 by default.
        var pair = EventClassChances.FirstOrDefault(x => x.eventClass == ec);
        return pair != null ? pair.chance : DefaultEventClassChance;
    }

    public void SetElderTraits(TraitsCollection traits)
    {
        ElderTraits = traits;
    }

    // A game starts (new or loaded) with the traits of its current elder
    public void InitialiseStartGameValues()
    {
        // A null current elder definition would throw a NullReferenceException here.
        SetElderTraits(Game.I.elderDefinitionHandler.GetCurrentElderDefinition().elderTraits);
    }
}
