/*
 * Defines an event category asset that takes its sprites and colours either from its own fields or
 * from a linked scale. It also defines a chooser that keeps a hotness counter for each category
 * and picks which category to predict next. The prediction path weights each category by its
 * configured chance plus a hotness bonus, zeroes categories already in range or whose scale reads
 * zero, ticks hotness down, then makes a weighted pick. The circumstantial path rolls each
 * category separately from its scale's gem values and keeps the successful roll with the highest
 * chance. SetEventClassesList has to run before the other chooser calls, since they iterate the
 * stored list and index hotness by ID.
 */
using Cat.Localization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EventClass : ScriptableObject
{
    /// <summary>
    /// This is the key into the chooser's hotness dictionary, so categories that share an ID also
    /// share one counter.
    /// </summary>
    public int ID;
    [Header("Visuals")]
    public Sprite sprite;
    public Sprite spriteLarge;
    /// <summary>
    /// When set, most sprite getters use the scale's sprites instead of this asset's own fields,
    /// but isAny overrides this and keeps the own fields.
    /// </summary>
    public bool getSpriteFromScale;
    [Header("References")]
    public ScaleDefinition scale;
    [Header("Data")]
    public bool isTemperature;
    public bool isFixed;
    public bool isInformational;
    public bool isAny;
    public EventNature Nature;
    public EventClassChanceParameters EventClassChanceParameters;

    public EventClass(string name)
    {
        this.name = name;
    }
    public string PrettyName
    {
        // The localized text is looked up under the asset name prefixed with "s_".
        get { return LocalizationEngine.GetText("s_" + name); }
    }
    public Sprite GetBasicSprite()
    {
        if (!getSpriteFromScale || isAny) return sprite;
        return scale.badSprite;
    }
    /// <summary>
    /// A prevented event shows the good-side large sprite.
    /// </summary>
    public Sprite GetLargePreventedClassSprite()
    {
        return GetLargeGoodClassSprite();
    }
    public Sprite GetLargeIncomingClassSprite()
    {
        return spriteLarge;
    }
    /// <summary>
    /// A fulfilled event shows the bad-side large sprite.
    /// </summary>
    public Sprite GetLargeFulfilledClassSprite()
    {
        return GetLargeBadClassSprite();
    }
    public Sprite GetLargeGoodClassSprite()
    {
        if (isAny) return spriteLarge;
        if (getSpriteFromScale)
        {
            // The good sprite is picked from the scale's current threat value, so the result can
            // change between calls.
            int val = Game.I.scalesHandler.ThreatWithBoss(scale, false);
            return scale.GetGoodScaleForValue(val, isSmall: false);
        }
        return spriteLarge;
    }
    /// <summary>
    /// Unlike the other getters, this one consults the scale even when getSpriteFromScale is false;
    /// only isAny falls back to the own sprite.
    /// </summary>
    public Sprite GetBadSmallClassSprite(int sign)
    {
        if (isAny) return sprite;
        return scale.GetBadScaleForValue(sign, isSmall: true);
    }
    public Sprite GetSmallBadClassSprite()
    {
        if (!getSpriteFromScale || isAny) return sprite;
        return scale.badSprite;
    }
    public Sprite GetLargeBadClassSprite()
    {
        if (!getSpriteFromScale || isAny) return spriteLarge;
        return scale.badSpriteLarge;
    }

    public Color GetColorForValue(int sign)
    {
        if (isAny) return Color.white;
        // Zero counts with the negatives: a sign of 0 gets minusColor, and only 1 or more gets
        // plusColor.
        if (sign < 1) return scale.minusColor;
        return scale.plusColor;
    }

    public Color CurrentColor
    {
        get {
            if (isAny) return Color.white;
            return scale.CurrentColor; 
        }
    }
}
public class EventClassChooser
{
    private CRandom random;
    private List<EventClass> classes;
    /// <summary>
    /// Holds, per class ID, the number of prediction calls left during which that category gets a
    /// chance boost.
    /// </summary>
    public Dictionary<int, int> classHotness;
    public EventClassChooser(CRandom random)
    {
        this.random = random;
        classHotness = new Dictionary<int, int>();
    }
    public void SetEventClassesList(List<EventClass> classes)
    {
        this.classes = classes;
        // Every ID starts at 0, so later indexer reads and the += in IncreaseChanceHotness don't
        // fail on a missing key.
        foreach (var ec in classes)
        {
            classHotness[ec.ID] = 0;
        }
    }
    public void ResetState()
    {
        foreach (var ec in classes)
        {
            classHotness[ec.ID] = 0;
        }
    }
    public void IncreaseChanceHotness(EventClass ec, int nTurns)
    {
        classHotness[ec.ID] += nTurns;
    }

    /// <summary>
    /// Example: with base 0.1, bonus 0.05 and minimum 0.3, a hot category gets max(0.15, 0.3) =
    /// 0.3, while a cold one gets the base 0.1 unchanged.
    /// </summary>
    public float GetEventClassChance(EventClass ec)
    {
        float chance = PConfig.I.GetEventClassChance(ec);
        if (classHotness[ec.ID] > 0)
        {
            chance += GConfig.I.EventClassHotnessBonus;
            chance = Mathf.Max(chance, GConfig.I.EventClassHotnessMinimum);
        }
        return chance;
    }
    public void ChoosePredictionEventClass(out bool predicting, out EventClass chosenClass, out bool forcedPred)
    {
        // The testing override returns the forced class at once, skipping the weights and leaving
        // hotness untouched.
        if (TConfig.I.allowTestingValues && TConfig.I.forcedEventClass != null)
        {
            predicting = true;
            chosenClass = TConfig.I.forcedEventClass;
            forcedPred = true;
            return;
        }
        string logString = "";
        logString += string.Format("EC at day {0} choosing with chances: ", Game.CurrentDay);
        predicting = true;
        List<PredictedEventClass> validClasses = new List<PredictedEventClass>();
        List<float> weights = new List<float>();
        foreach (var eventClass in classes)
        {
            float chance = GetEventClassChance(eventClass);
            // A category already due within vision range, or whose scale reads zero, keeps its
            // entry with weight zero, so validClasses and weights stay aligned by index.
            if (Game.I.eventController.ArrivesInVisionRangePlusDelta(eventClass))
                chance = 0;
            if (ScalesHandler.I.GetRawValue(eventClass.scale) == 0)
                chance = 0;
            // Hotness ticks down once per call for every hot category, after its chance has been
            // taken and whether or not it gets chosen.
            if (classHotness[eventClass.ID] > 0)
                classHotness[eventClass.ID] -= 1;

            if (DConfig.I.eventClassChooserVerbose)
                logString += "\n" + string.Format("{0} Weight({1})", eventClass.name, chance);
            validClasses.Add(new PredictedEventClass(eventClass, chance));
            weights.Add(chance);
        }
        // When every weight is zero, nothing is predicted and chosenClass is null.
        if (weights.Sum() == 0)
        {
            predicting = false;
            chosenClass = null;
            forcedPred = false;
            CLog(logString);
            return;
        }

        PredictedEventClass selectedClass = RandomUtilities.WeightedSelect(validClasses.ToArray(), weights.ToArray());
        predicting = true;
        chosenClass = selectedClass.ec;
        logString += "\n Choosing " + selectedClass.ec.name;

        CLog(logString);
        forcedPred = false;
    }
    private void CLog(string s)
    {
        if (DConfig.I.eventClassChooserVerbose)
            Debug.Log("[EC Chooser] " + s);
    }

    /// <summary>
    /// Per-class chances are combined as independent odds: chances of 0.2 and 0.5 give a total of 1
    /// - 0.8*0.5 = 0.6. This uses the same hotness-aware chance but changes no state.
    /// </summary>
    public string PrintEventClassChances()
    {
        string chances = "";
        float noPredictionChance = 1;
        foreach (var eventClass in classes)
        {
            float chance = GetEventClassChance(eventClass);
            chances += string.Format("{0} Chance({1})\n", eventClass.name, chance);
            noPredictionChance *= 1 - chance;
        }
        noPredictionChance = 1 - noPredictionChance;
        chances = string.Format("Total chance of a new event: {0}\n{1}", noPredictionChance, chances);
        return chances;
    }

    /// <summary>
    /// These are the event natures that count as already coming up for a category, which blocks it
    /// in the circumstantial pass.
    /// </summary>
    private static EventNature[] naturesToConsiderForCircumstantial =
    {
            EventNature.Risk,
            EventNature.ToBe,
            EventNature.Boss,
            EventNature.Season,
            EventNature.Apocalyptic,
            EventNature.Deadly,
            EventNature.ScaleFlow,
    };

    /// <summary>
    /// Pairs a category with the chance it was weighted or rolled with.
    /// </summary>
    private class PredictedEventClass
    {
        public EventClass ec;
        public float chance;
        public PredictedEventClass(EventClass ec, float chance)
        {
            this.ec = ec;
            this.chance = chance;
        }
    }

    public void ChooseCircumstanceEventClass(out bool predicting, out EventClass chosenClass)
    {
        string logString = "";
        logString += string.Format("EC at day {0} choosing with chances: ", Game.CurrentDay);

        float noPredictionChance = 1;
        List<PredictedEventClass> validClasses = new List<PredictedEventClass>();

        foreach (var eventClass in classes)
        {
            float chance = 0;
            bool eventComingUp = Game.I.eventController.EventComingUpFor(eventClass, naturesToConsiderForCircumstantial);
            bool balanceEnabled = Game.I.scalesHandler.GetBalance(eventClass.scale).saveData.Enabled;

            // A category with an event coming up, or with its balance disabled, gets zero chance
            // and is never rolled.
            if (eventComingUp || !balanceEnabled)
                chance = 0;
            else
            {
                float currentGems = Game.I.scalesHandler.GetTotGemValue(eventClass.scale);
                float gemsRemaining = Game.I.scalesHandler.GetTotGemValue(eventClass.scale, asProduction: true);

                // The chance is a linear ramp on the gem difference: with EmptyAt 2 and FullAt 6,
                // a difference of 5 gives (5-2)/4 = 0.75. The result is floored at 0 but not
                // capped at 1.
                chance = (currentGems - gemsRemaining - GConfig.I.CircumstantialPredictionEmptyAt) / (GConfig.I.CircumstantialPredictionFullAt - GConfig.I.CircumstantialPredictionEmptyAt);
                if (chance < 0)
                    chance = 0;

                if (DConfig.I.eventClassChooserVerbose)
                    logString += "\n" + string.Format("{0} Chance({1})", eventClass.name, chance);
                // Each category rolls on its own, so several can pass, and only those that pass
                // become candidates.
                if (random.RollControlled(chance))
                {
                    if (DConfig.I.eventClassChooserVerbose)
                        logString += " OK!";
                    validClasses.Add(new PredictedEventClass(eventClass, chance));
                }
            }
            noPredictionChance *= 1 - chance;
        }
        noPredictionChance = 1 - noPredictionChance;
        logString = string.Format("Total chance of a new event: {0}\n{1}", noPredictionChance, logString);
        if (validClasses.Count == 0)
        {
            predicting = false;
            chosenClass = null;
            CLog(logString);
            return;
        }
        // Among the categories that passed, the one with the highest chance wins; it is not a
        // random pick.
        PredictedEventClass selectedClass = validClasses.MaxBy(eventClass => eventClass.chance);
        predicting = true;
        chosenClass = selectedClass.ec;
        logString += "\n Choosing " + selectedClass.ec.name;

        CLog(logString);
    }
}
