/*
 * Keeps a threat value for each gameplay scale and turns it into gem amounts, gem pop-ups and
 * event strengths. LoadDataCO must finish before Initialise, because Initialise builds one
 * ScaleBalance per non-internal definition from the static list that LoadDataCO fills. Clear and
 * InitCurrentGame then reset or seed the balances. Each balance holds flow, temporary, snowball
 * and seasonal parts, changed through Increase, Decrease, ForceValue and SetFlowValue. GetRawValue
 * sums those parts, ThreatToAttackValue maps a threat to an attack value, and GetGemValue and
 * GenerateGemsForType total or spawn gems by source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ScalesHandler : MonoBehaviour, IClearable {
    /// <summary>
    /// Pairs a scale with a weight. RetrieveScaleWeights sets the scale once and refreshes the
    /// weight from the balance's NormalizedScaleValue on every call.
    /// </summary>
    public struct ScaleWeight {
        public float weight;
        public ScaleDefinition scale;
    }
    
    public struct ScaleWeights {
        /// <summary>
        /// One static buffer shared by every ScaleWeights value. SelectOneWeighted overwrites its
        /// first weights.Length slots on each call, so callers need at most ten weights. Slots past
        /// that length keep values from earlier calls.
        /// </summary>
        private static float[] weightCache = new float[10]; // TMP
        public ScaleWeight[] weights;

        /// <summary>
        /// Plain sum over the array, so an empty array gives 0 and a null array throws.
        /// </summary>
        public float WeightSum {
            get {
                float sum = 0;
                for (var i = 0; i < weights.Length; i++) {
                    var weight = weights[i];
                    sum += weight.weight;
                }

                return sum;
            }
        }

        /// <summary>
        /// Copies each weight into the shared cache at the same index, so cache slot i lines up
        /// with weights[i]. It then passes both arrays to RandomUtilities.WeightedSelect to pick
        /// one entry in proportion to its weight.
        /// </summary>
        public ScaleWeight SelectOneWeighted() {
            for (int i = 0; i < weights.Length; i++) {
                weightCache[i] = weights[i].weight;
            }
            return RandomUtilities.WeightedSelect(weights, weightCache, false);
        }

        /// <summary>
        /// The comparison is strict and starts from 0, so ties keep the earlier entry and a set
        /// with no positive weight returns weights[0]. For example, weights {0.2, 0.5, 0.5} return
        /// index 1. An empty array throws on the first read.
        /// </summary>
        public ScaleWeight SelectMax() {
            float max = 0;
            ScaleWeight maxW = weights[0];;
            for (int i = 0; i < weights.Length; i++) {
                if (weights[i].weight > max) {
                    max = weights[i].weight;
                    maxW = weights[i];
                }
            }
            return maxW;
        }
        
    }

    /// <summary>
    /// When true, GetTotGemValue returns either the resource part or the produced part instead of
    /// their sum. ThreatToAttackValue also takes its table and formula path, and GenerateAddedGems
    /// spawns gems. When false, GenerateAddedGems returns at once.
    /// </summary>
    public static bool ATTACK_GEMS_PRODUCED_BY_THREAT = true;
    /// <summary>
    /// Stores GetTotGemValue results under a packed key, but only while
    /// UIScaleBalance.SHARED_REFRESH_GEM_TOTALS is on. A stored value is returned until the
    /// dictionary is emptied, so stale totals are served until then.
    /// </summary>
    public static Dictionary<int, float> GetTotGemValue_cache = new Dictionary<int, float>();
    /// <summary>
    /// When true, ThreatWithoutBoss with considerCounterDefenses returns the value clamped to the
    /// maximum instead of the unclamped raw sum.
    /// </summary>
    public static bool COUNTER_VALUE_INCREASES_EVENT_STRENGTH = true;

    // ========================================================================
    // STATIC
    // ========================================================================
    public delegate void ValueChangeHandler(object sender, bool animate, ScaleDefinition scale, int value);
    /// <summary>
    /// Lower bound for strengths returned by StrengthMeasuredFromDangerOrThreat. It is also the
    /// floor for forced strengths.
    /// </summary>
    public static int MIN_STRENGTH = 0;

    // ========================================================================
    // INSTANCE
    // ========================================================================
    private static ScalesHandler _Instance;

    /// <summary>
    /// These flags only pick which fixed table ThreatToAttackValue uses when
    /// GConfig.I.ManualAttackValues is set. The if/else chain tests them from
    /// FINAL_VALUES_HARDER_ENDGAME_3 downward and takes the first true one. With every flag true,
    /// only that first table is reached.
    /// </summary>
    private static bool EASIER_REDUCTION = true;
    private static bool EVEN_EASIER_REDUCTION = true;
    private static bool CLEANER_EVEN_EASIER_VALUES = true;


    private static bool VERY_EASIER_VALUES = true;

    private static bool
        VERY_VERY_EASIER_VALUES = true;


    private static bool VERY_VERY_VERY_EASIER_VALUES = true;


    private static bool
        VERY_VERY_VERY_VERY_EASIER_VALUES =
            true;


    private static bool
        VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER =
            true;


    private static bool
        VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER_2 =
            true;


    private static bool VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER_3 =
        true;

    /// <summary>
    /// The three FINAL_VALUES_HARDER_ENDGAME flags sit at the top of that chain, checked in the
    /// order _3, _2, then the plain one.
    /// </summary>
    private static bool FINAL_VALUES_HARDER_ENDGAME = true;
    private static bool FINAL_VALUES_HARDER_ENDGAME_2 = true;
    private static bool FINAL_VALUES_HARDER_ENDGAME_3 = true;

    // =====================================================================
    private static bool USE_DATA_DRIVEN_VALUES = true;

    /// <summary>
    /// Static, so it outlives any one handler. LoadDataCO fills it, Initialise sorts it by ID, and
    /// Initialise replaces it with testScales when useTestScales is set. It includes internal
    /// definitions, which gameplayScales leaves out.
    /// </summary>
    private static List<ScaleDefinition> scales;
    /// <summary>
    /// The non-internal subset of scales. Only these get balances, name entries and event flags.
    /// </summary>
    private List<ScaleDefinition> gameplayScales;
    /// <summary>
    /// Name lookup for gameplay scales only. Internal scales are absent, so GetScaleByName cannot
    /// find them.
    /// </summary>
    private Dictionary<string, ScaleDefinition> scalesDict;

    /// <summary>
    /// One balance per gameplay scale. Methods that index it directly throw KeyNotFoundException
    /// for other scales, while the ContainsKey-guarded getters return 0.
    /// </summary>
    private Dictionary<ScaleDefinition, ScaleBalance> scaleBalances;
    public bool useTestScales;
    public List<ScaleDefinition> testScales;

    /// <summary>
    /// Per-scale flag set through SetScaleEffectedByEvent and reset to false by Initialise and
    /// Clear.
    /// </summary>
    private Dictionary<ScaleDefinition, bool> scalesWasAffectedByEvents;
    /// <summary>
    /// InitialiseScaleScenario uses this when the demo is on, the scenario mechanic is locked, or
    /// the tutorial section is not done.
    /// </summary>
    public ScaleTargetValueCollection defaultScenario;
    /// <summary>
    /// When assigned, this collection overrides every other rule in InitialiseScaleScenario.
    /// </summary>
    public ScaleTargetValueCollection forcedScenario;
    /// <summary>
    /// The collection that the target-value and tick methods read per-day curves from.
    /// </summary>
    public ScaleTargetValueCollection chosenScenario;
    /// <summary>
    /// Position of chosenScenario among the child collections. IndexOf gives -1 when the forced or
    /// default collection is not a child.
    /// </summary>
    [HideInInspector]
    public int chosenScenarioIndex;
    /// <summary>
    /// Parallel lists: entry i of the scale list goes with entry i of the value list.
    /// CommitLaterModifications applies them and Clear empties them.
    /// </summary>
    private List<ScaleDefinition> tmpScalesModificationsScales;
    private List<int> tmpScalesModificationsValues;
    public ScaleDefinition debugScale;

    public static ScalesHandler I => _Instance;
    public event ValueChangeHandler valueChangeHandler;

    /// <summary>
    /// Indexes the dictionary directly, so it throws for a scale that has no entry.
    /// </summary>
    public bool ScaleWasAffectedByEvent(ScaleDefinition def) {
        return scalesWasAffectedByEvents[def];
    }

    public void InitialiseNewGameStart() {
        InitialiseScaleScenario();
    }

    /// <summary>
    /// Keeps exactly the temperature scale of the current season enabled and the other disabled. It
    /// does nothing while a cutscene plays or before the prophecy can be seen. The heat or cold
    /// class is picked from InHotSeason, and the other class is the opposite one.
    /// </summary>
    public void CheckScaleEnabling() {
        if (Game.I.GameCutscenesHandler.IsPlaying) {
            return;
        }
        if (!Game.I.eventController.CanSeeProphecy) {
            return;
        }

        var currentClass = Game.I.yearController.InHotSeason
            ? Game.I.eventController.HeatClass
            : Game.I.eventController.ColdClass;
        var otherClass = Game.I.yearController.InHotSeason
            ? Game.I.eventController.ColdClass
            : Game.I.eventController.HeatClass;
        var def = currentClass.scale;
        var otherDef = otherClass.scale;
        var isJustUnveiled = false;
        // True only when the current scale was off and the other was on, which is what a season
        // change looks like. Calling it twice in one season finds the current scale already
        // enabled and skips the reset.
        if (!scaleBalances[def].saveData.Enabled && scaleBalances[otherDef].saveData.Enabled) {
            isJustUnveiled = true;
        }

        scaleBalances[def].saveData.Enabled = true;
        scaleBalances[otherDef].saveData.Enabled = false;
        if (VERBOSE_ENABLE) {
            Cat.Debug.LogError("ENABLED: " + def);
            Cat.Debug.LogError("DISABLED: " + otherDef);
        }

        // The disabled scale's UI is hidden unless ForceShowBalances keeps all balances on screen.
        if (!TConfig.I.ForceShowBalances) {
            Game.I.scalesHandlerGUI.GetUIScaleBalance(otherDef).SetVisible(false);
        }

        if (isJustUnveiled) {
            if (VERBOSE_ENABLE) {
                Debug.LogError("RESETTING TEMPERATURE VALUES DUE TO ENABLE/DISABLE");
            }
            // On a switch, both gem stockpiles of the newly enabled scale are set to 0, so gems
            // from the previous season do not carry over.
            Game.I.resourcesHandler.GetResourceContainer(def.lowerGem).ForceCurrentValue(0);
            Game.I.resourcesHandler.GetResourceContainer(def.riseGem).ForceCurrentValue(0);
        }

        if (isJustUnveiled) {
            Game.I.scalesHandlerGUI.RefreshThreatValues(true, true);
        }
    }

    public static bool VERBOSE_ENABLE = false;

    /// <summary>
    /// Chooses the scenario in this order: forcedScenario, then defaultScenario when any gating
    /// condition holds, then a random child collection. Candidates come from
    /// GetComponentsInChildren, so the child order sets the indexes.
    /// </summary>
    public void InitialiseScaleScenario() {
        var options = GetComponentsInChildren<ScaleTargetValueCollection>().ToList();
        if (forcedScenario != null) {
            chosenScenario = forcedScenario;
            chosenScenarioIndex = options.IndexOf(chosenScenario);
            if (DConfig.I.eventClassChooserVerbose) {
                Debug.LogError("Class Scenario: FORCED " + chosenScenario.name);
            }

            return;
        }

        if (GConfig.I.demoEnabled ||
            !MonoSingleton<MechanicsHandler>.I.HasUnlocked("Events_Scenarios", false) ||
            !Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.FirstEventPredicted)
        ) {
            chosenScenario = defaultScenario;
            chosenScenarioIndex = options.IndexOf(chosenScenario);
            if (DConfig.I.eventClassChooserVerbose) {
                Debug.Log("Class Scenario: DEFAULTED TO " + chosenScenario.name);
            }

            return;
        }
        // Each elder trait with ForceScenarioWithThis narrows the candidates to collections whose
        // bootstrap or second class is the trait scale's event class. Several such traits
        // intersect their filters.
        foreach (var tr in Game.I.elderDefinitionHandler.GetTraitsFast<ScaleOffsetElderTrait>()) {
            var tr2 = (ScaleOffsetElderTrait)tr;
            if (tr2.ForceScenarioWithThis) {
                options = options.Where(x => x.BootstrapClass == tr2.Scale.eventClass || x.SecondClass == tr2.Scale.eventClass).ToList();
            }
        }
        // CRandom picks an index in the range of the current candidate list, and chosenScenario is
        // read from that same list.
        chosenScenarioIndex = CRandom.I.Int(options.Count, true);
        chosenScenario = options[chosenScenarioIndex];
        if (DConfig.I.eventClassChooserVerbose) {
            Debug.Log("Class Scenario: chosen " + chosenScenario.name);
        }
    }


    /// <summary>
    /// Rebuilds the child list and selects by index. Apart from the -1 fallback, an index outside
    /// the list throws.
    /// </summary>
    public void ForceScenarioIndex(int index) {
        if(index == -1) index = 0; //fallback to tutorial scenario in case index not updated in file
        chosenScenarioIndex = index;
        var options = GetComponentsInChildren<ScaleTargetValueCollection>().ToList();
        chosenScenario = options[index];
        if (DConfig.I.eventClassChooserVerbose) {
            Debug.Log("Class Scenario: forced " + chosenScenario.name);
        }
    }


    /// <summary>
    /// Debug hook. While scaleChange_debugKeys is on, the comma and period keys raise or lower
    /// debugScale's flow value by 1 through the normal Increase and Decrease paths.
    /// </summary>
    public void Update() {
        if (DConfig.I.scaleChange_debugKeys) {
            if (Input.GetKeyDown(",")) {
                Increase(debugScale, 1, FlowType.Flow);
            }

            if (Input.GetKeyDown(".")) {
                Decrease(debugScale, 1, FlowType.Flow);
            }
        }
    }



    /// <summary>
    /// Loads every definition again through DataLoader and keeps only non-internal ones. It does
    /// not read the cached static list.
    /// </summary>
    private List<ScaleDefinition> GetUsableScales() {
        return DataLoader.LoadAllScaleDefinitions(false)
            .LWhere(x => x.isInternal == false);
    }

    /// <summary>
    /// Static coroutine. The loader writes into the Pointer, and the list is copied into the static
    /// field only after the load has yielded to completion.
    /// </summary>
    public static IEnumerator LoadDataCO() {
        var ptr = new Pointer<List<ScaleDefinition>>();
        yield return DataLoader.LoadAllScaleDefinitionsCO(ptr, false, false);
        scales = ptr.reference;
    }

    /// <summary>
    /// Must run after LoadDataCO. It recreates all three dictionaries, so any earlier balances are
    /// dropped. Each balance starts from the definition's StartThreat.
    /// </summary>
    public void Initialise() {
        _Instance = this;
        tmpScalesModificationsScales = new List<ScaleDefinition>();
        tmpScalesModificationsValues = new List<int>();

        // Sorting happens before the test swap, so testScales keep their inspector order.
        scales.SortBy(x => x.ID);

        scalesDict = new Dictionary<string, ScaleDefinition>();
        scaleBalances = new Dictionary<ScaleDefinition, ScaleBalance>();
        scalesWasAffectedByEvents = new Dictionary<ScaleDefinition, bool>();
        if (useTestScales) {
            scales = testScales;
        }

        gameplayScales = scales.LWhere(x => x.isInternal == false);

        int i = 0;
        foreach (var scaleDefinition in GameplayScales) {
            scaleBalances[scaleDefinition] = new ScaleBalance(scaleDefinition, scaleDefinition.StartThreat);
            scalesDict[scaleDefinition.name] = scaleDefinition;
            scalesWasAffectedByEvents[scaleDefinition] = false;

            i++;
        }
    }

    /// <summary>
    /// On a new game, each ScaleOffsetElderTrait sets its scale's flow value directly to the
    /// trait's Delta. This skips the max and min checks, messages and notifications. If two traits
    /// name the same scale, the later one wins.
    /// </summary>
    public void InitCurrentGame(bool isNewGame) {
        if (isNewGame) {
            foreach (var tr in Game.I.elderDefinitionHandler.GetTraitsFast<ScaleOffsetElderTrait>()) {
                ScaleOffsetElderTrait tr2 = (ScaleOffsetElderTrait)tr;
                Debug.LogError($"SET STARTING THREAT {tr2.Scale.name} to {tr2.Delta}");
                scaleBalances[tr2.Scale].saveData.flowValue = tr2.Delta;
            }
        }
    }

    /// <summary>
    /// Resets flow to StartThreat and the temporary, snowball, seasonal and failed-event counters
    /// to 0. It also clears the event flags and pending modifications. Enabled, Visible and the
    /// stored defense totals stay as they were.
    /// </summary>
    public void Clear() {
        foreach (ScaleBalance scaleBalance in scaleBalances.Values) {
            scaleBalance.saveData.flowValue = scaleBalance.scale.StartThreat;
            scaleBalance.saveData.temporaryValue = 0;
            scaleBalance.saveData.snowballValue = 0;
            scaleBalance.saveData.seasonalValue = 0;
            scaleBalance.saveData.nFailedEventsInARow = 0;
            scalesWasAffectedByEvents[scaleBalance.scale] = false;
        }

        tmpScalesModificationsScales.Clear();
        tmpScalesModificationsValues.Clear();
    }

    public ScaleBalance GetBalance(ScaleDefinition scale) {
        return scaleBalances[scale];
    }

    /// <summary>
    /// A value outside the configured min and max is logged and rejected as a whole, not clamped.
    /// Unlike Increase and Decrease, it notifies with the new absolute value and animate false, not
    /// with a change amount.
    /// </summary>
    public void SetFlowValue(ScaleDefinition scale, int flowValue) {
        if (scale == null) {
            return;
        }

        if (flowValue > Config.MAX_SCALE_VALUE) {
            Debug.LogError(
                $"Setting scale {scale.name} to {flowValue} but MAX is {Config.MAX_SCALE_VALUE}");
            return;
        }

        if (flowValue < Config.MIN_SCALE_VALUE) {
            Debug.LogError(
                $"Setting scale {scale.name} to {flowValue} but MIN is {Config.MIN_SCALE_VALUE}");
            return;
        }

        scaleBalances[scale].saveData.flowValue = flowValue;

        NotifyValueChange(scale, flowValue);
    }


    /// <summary>
    /// The four Increase wrappers and the four Decrease wrappers take GameElementDefinition and
    /// only fix the FlowType.
    /// </summary>
    public void IncreaseTemp(GameElementDefinition scale, int value) {
        Increase(scale, value, FlowType.Temp);
    }

    public void IncreaseFlow(GameElementDefinition scale, int value) {
        Increase(scale, value, FlowType.Flow);
    }

    public void IncreaseSnowball(GameElementDefinition scale, int value) {
        Increase(scale, value, FlowType.Snowball);
    }

    public void IncreaseSeasonal(GameElementDefinition scale, int value) {
        Increase(scale, value, FlowType.Seasonal);
    }


    /// <summary>
    /// The 'as' cast turns a definition that is not a ScaleDefinition into null. The public
    /// overload logs it and then returns without changing anything.
    /// </summary>
    private void Increase(GameElementDefinition scale, int value, FlowType flowType) {
        Increase(scale as ScaleDefinition, value, flowType);
    }

    /// <summary>
    /// Adds dValue to the part chosen by flowType. For every part except Temp, the change is
    /// trimmed so PermanentValue does not pass Config.MAX_SCALE_VALUE. For example, with
    /// PermanentValue 5, dValue 3 and a max of 6, dValue becomes 1. If PermanentValue is already
    /// above the max, dValue turns negative and the call brings it down to the max.
    /// </summary>
    public void Increase(ScaleDefinition scale, int dValue, FlowType flowType) {
        if (DConfig.I.scalesVerbose || DConfig.I.scaleChange_debugKeys) {
            Debug.Log($"INC {scale} {dValue} {flowType}");
        }

        if (scale == null) {
            return;
        }

        if (flowType != FlowType.Temp && scaleBalances[scale].PermanentValue + dValue > Config.MAX_SCALE_VALUE) {
            Debug.LogWarning($"Trying to raise scale {scale} over its max! Forcing to max.");
            dValue = Config.MAX_SCALE_VALUE - scaleBalances[scale].PermanentValue;
            // A trimmed change of 0 means the scale is already at the max. The call returns before
            // any message or notification.
            if (dValue == 0) {
                return;
            }
        }

        switch (flowType) {
            case FlowType.Flow:
                scaleBalances[scale].saveData.flowValue += dValue;
                break;
            case FlowType.Temp:
                scaleBalances[scale].saveData.temporaryValue += dValue;
                break;
            case FlowType.Snowball:
                scaleBalances[scale].saveData.snowballValue += dValue;
                break;
            case FlowType.Seasonal:
                scaleBalances[scale].saveData.seasonalValue += dValue;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
        }

        // The short message is suppressed during first placement. The value still changes and the
        // notification still fires.
        if (!Game.I.isPerformingFirstPlacement) {
            ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_scale_increase", GetBadScalePrettyName(scale)),
                scale);
        }

        // Listeners receive the applied change, after trimming, with animate true.
        NotifyValueChange(scale, dValue, true);
    }

    /// <summary>
    /// Overwrites one part with no range check, no message and no notification. Callers must
    /// refresh any UI themselves.
    /// </summary>
    public void ForceValue(ScaleDefinition scale, int v, FlowType flowType) {
        switch (flowType) {
            case FlowType.Flow:
                scaleBalances[scale].saveData.flowValue = v;
                break;
            case FlowType.Temp:
                scaleBalances[scale].saveData.temporaryValue = v;
                break;
            case FlowType.Snowball:
                scaleBalances[scale].saveData.snowballValue = v;
                break;
            case FlowType.Seasonal:
                scaleBalances[scale].saveData.seasonalValue = v;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
        }
    }


    public void DecreaseTemp(GameElementDefinition scale, int value) {
        Decrease(scale, value, FlowType.Temp);
    }

    public void DecreaseFlow(GameElementDefinition scale, int value) {
        Decrease(scale, value, FlowType.Flow);
    }

    public void DecreaseSnowball(GameElementDefinition scale, int value) {
        Decrease(scale, value, FlowType.Snowball);
    }

    public void DecreaseSeasonal(GameElementDefinition scale, int value) {
        Decrease(scale, value, FlowType.Seasonal);
    }


    /// <summary>
    /// Same as the Increase overload: the 'as' cast turns other definition types into null, which
    /// the public overload ignores.
    /// </summary>
    private void Decrease(GameElementDefinition scale, int dValue, FlowType flowType) {
        Decrease(scale as ScaleDefinition, dValue, flowType);
    }

    /// <summary>
    /// Mirrors Increase, but the floor is the definition's own Min, not Config.MIN_SCALE_VALUE.
    /// Temp changes are never trimmed. The message is shown even during first placement, and
    /// listeners receive the negated change.
    /// </summary>
    public void Decrease(ScaleDefinition scale, int dValue, FlowType flowType) {
        if (DConfig.I.scalesVerbose || DConfig.I.scaleChange_debugKeys) {
            Debug.Log($"DEC {scale} {dValue} {flowType}");
        }

        if (scale == null) {
            return;
        }

        // For example, with PermanentValue 2, Min 0 and dValue 5, dValue becomes 2 and the scale
        // lands on 0. A value already below Min gives a negative dValue, which raises the scale to
        // Min.
        if (flowType != FlowType.Temp && scaleBalances[scale].PermanentValue - dValue < scale.Min) {
            Debug.LogWarning($"Trying to decrease scale {scale} below its min! Forcing at min");
            dValue = scaleBalances[scale].PermanentValue - scale.Min;
            if (dValue == 0) {
                return;
            }
        }

        switch (flowType) {
            case FlowType.Flow:
                scaleBalances[scale].saveData.flowValue -= dValue;
                break;
            case FlowType.Temp:
                scaleBalances[scale].saveData.temporaryValue -= dValue;
                break;
            case FlowType.Snowball:
                scaleBalances[scale].saveData.snowballValue -= dValue;
                break;
            case FlowType.Seasonal:
                scaleBalances[scale].saveData.seasonalValue -= dValue;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
        }

        ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_scale_decrease", GetBadScalePrettyName(scale)),
            scale);

        NotifyValueChange(scale, -dValue, true);
    }

    /// <summary>
    /// The null-conditional call makes this a no-op when nothing has subscribed.
    /// </summary>
    public void NotifyValueChange(ScaleDefinition scale, int value, bool animating = false) {
        valueChangeHandler?.Invoke(this, animating, scale, value);
    }

    /// <summary>
    /// Replays the pending pairs as flow changes. Positive values go through Increase. Zero and
    /// negative values go through Decrease with the sign flipped, so the usual trimming, messages
    /// and notifications apply. The lists are emptied afterwards, so each pending change is applied
    /// once.
    /// </summary>
    public void CommitLaterModifications() {
        for (int i = 0; i < tmpScalesModificationsScales.Count; i++) {
            ScaleDefinition scale = tmpScalesModificationsScales[i];
            int value = tmpScalesModificationsValues[i];
            if (value > 0) {
                Increase(scale, value, FlowType.Flow);
            } else {
                Decrease(scale, -value, FlowType.Flow);
            }
        }

        tmpScalesModificationsScales.Clear();
        tmpScalesModificationsValues.Clear();
    }

    /// <summary>
    /// With IGNORE_UNUSED_SCALES set, an unknown name is logged and returns null. Without it, the
    /// dictionary indexer throws KeyNotFoundException.
    /// </summary>
    public ScaleDefinition GetScaleByName(string _name) {
        if (Config.IGNORE_UNUSED_SCALES) {
            if (!scalesDict.ContainsKey(_name)) {
                Debug.Log("No scale of name " + _name + "!");
                return null;
            }
        }

        return scalesDict[_name];
    }

    /// <summary>
    /// Leaves out temporary and snowball but still includes the seasonal part, because GetRawValue
    /// always adds seasonal to flow.
    /// </summary>
    public int GetFlowOnlyValue(ScaleDefinition scale) {
        return GetRawValue(scale, false, false);
    }

    /// <summary>
    /// Sums flow and seasonal, plus temporary and snowball when requested, and floors the total at
    /// 0 but does not cap it. For example, flow 2, seasonal 1, temporary -4 and snowball 0 sum to
    /// -1, which returns 0. An unknown scale returns 0.
    /// </summary>
    public int GetRawValue(ScaleDefinition scale, bool withTemporary = true, bool withSnowball = true) {
        if (!scaleBalances.ContainsKey(scale)) {
            return 0;
        }
        
        int sum = scaleBalances[scale].saveData.flowValue +
                  scaleBalances[scale].saveData.seasonalValue;
        if (withTemporary) {
            sum += scaleBalances[scale].saveData.temporaryValue;
        }

        if (withSnowball) {
            sum += scaleBalances[scale].saveData.snowballValue;
        }

        return Mathf.Max(0, sum);
    }


    /// <summary>
    /// Divides the raw value by Config.MAX_SCALE_VALUE. For example, a raw value of 3 with a max of
    /// 6 gives 0.5. The raw value is not capped, so the result can exceed 1.
    /// </summary>
    public float GetNormalizedRawValue(ScaleDefinition scale, bool withTemporary = true, bool withSnowball = true) {
        return Mathf.Abs(GetRawValue(scale, withTemporary, withSnowball)) * 1.0f / Config.MAX_SCALE_VALUE;
    }
    
    /// <summary>
    /// Uses the value clamped to the max, so the result stays between 0 and 1.
    /// </summary>
    public float GetNormalizedAndCounterProductiveValue(ScaleDefinition scale) {
        return Mathf.Abs(GetRawAndCounterProductiveValue(scale)) * 1.0f / Config.MAX_SCALE_VALUE;
    }

    public int GetTemporaryValue(ScaleDefinition scale) {
        if (!scaleBalances.ContainsKey(scale)) {
            return 0;
        }

        return scaleBalances[scale].saveData.temporaryValue;
    }

    /// <summary>
    /// Shorthand for the lowering side, with the resource-side flag taken from asProduction.
    /// </summary>
    public float GetTotGemValue(ScaleDefinition scale, bool asProduction = false) {
        return GetTotGemValue(scale, true, asProduction, false);
    }

    /// <summary>
    /// Sums the current stockpile of the side's gem and the produced gems, meaning threat, boss,
    /// map sources and difficulty. It returns one part or the total depending on
    /// ATTACK_GEMS_PRODUCED_BY_THREAT and asProduction.
    /// </summary>
    public float GetTotGemValue(ScaleDefinition scale, bool forLowering, bool asProduction, bool ignoreAddedWeirdBug = false) {
        int cacheKey = 0;
        if (UIScaleBalance.SHARED_REFRESH_GEM_TOTALS) {
            // Packs the scale ID and three flags into one int. For example, ID 3 with forLowering
            // true, asProduction false and ignoreAddedWeirdBug true gives 30000 + 1000 + 0 + 10 =
            // 31010.
            cacheKey = (scale.ID * 10000) + (forLowering ? 1000 : 0) + (asProduction ? 100 : 0) + (ignoreAddedWeirdBug ? 10 : 0);
            if (GetTotGemValue_cache.TryGetValue(cacheKey, out var val)) {
                return val;
            }
        }

        int value = 0;
        value += GetGemValue(GemType.Resources, scale, forLowering, 0, ignoreAddedWeirdBug);

        int totNonProduction = GetTotProducedGemValueBeforeDifficulty(scale, forLowering);
        int totDifficulty = GetDifficultyProducedGems(scale, forLowering);

        // Difficulty gems are added after the base total because they are computed from a base
        // total of their own inside GetDifficultyProducedGems.
        totNonProduction += totDifficulty;
        int given = value + totNonProduction;
        // With the flag on, asProduction selects the produced part and otherwise only the resource
        // stockpile. The full sum is returned only when the flag is off.
        if (ATTACK_GEMS_PRODUCED_BY_THREAT) {
            if (asProduction) {
                given = totNonProduction;
            } else {
                given = value;
            }
        }
        if (UIScaleBalance.SHARED_REFRESH_GEM_TOTALS) {
            GetTotGemValue_cache.Add(cacheKey, given);
        }

        return given;
    }

    

    /// <summary>
    /// Builds a base total that includes production and may be restricted to threat and boss. It
    /// then asks GetGemValue for the difficulty adjustment on that base.
    /// </summary>
    public int GetDifficultyProducedGems(ScaleDefinition scale, bool forLowering) {
        if (VersionChecker.GameUniqueVersion >= 103 && Game.I.difficultyHandler.GetCurrentDifficultyChoice() >= DifficultyChoice.HARDER) {
            return 0; //since hard-2 and later, IT DOESN'T APPLY VIA GEMS anymore!
        }
        int totNonDifficulty = GetTotProducedGemValueBeforeDifficulty(scale, forLowering, true, true);
        return GetGemValue(GemType.Difficulty, scale, forLowering, totNonDifficulty);
    }

    //Does not count the difficulty gems themselves
    private int GetTotProducedGemValueBeforeDifficulty(ScaleDefinition scale, bool forLowering, bool getProductionToo = false, bool considerOnlySomeForDifficulty = false) {
        // The restriction to threat and boss gems for difficulty applies only to games at version
        // 103 or later.
        if (VersionChecker.GameUniqueVersion < 103) {
            considerOnlySomeForDifficulty = false; //old games
        }

        // A difficulty modifier below 1 uses the full set of sources, so the reduction is computed
        // from everything produced.
        if (considerOnlySomeForDifficulty && Game.I.difficultyHandler.DifficultyThreatModifier < 1) {
            considerOnlySomeForDifficulty = false; //no need for higher difficulties
        }
        int value = 0;
        value += GetGemValue(GemType.Threat, scale, forLowering);
        value += GetGemValue(GemType.Boss, scale, forLowering);

        
        if (!considerOnlySomeForDifficulty) {
            //these values don't apply to changes in difficulty:
            value += GetGemValue(GemType.Buildings, scale, forLowering);
            value += GetGemValue(GemType.Terrains, scale, forLowering);
            value += GetGemValue(GemType.Creatures, scale, forLowering);
            value += GetGemValue(GemType.VillageSize, scale, forLowering);
            value += GetGemValue(GemType.Boon, scale, forLowering);
            // Only the difficulty path asks for production, and it flags the request so the
            // building handler counts active output.
            if (getProductionToo) {
                value += GetGemValue(GemType.Production, scale, forLowering, 0, false, GemSourceType.ALL, null, true);
            }
        }

        return value;
    }

    /// <summary>
    /// Returns how many gems of the given source type this scale gets on the chosen side. Most
    /// sources ask their owning handler. Threat, boss, village size, boon and difficulty are
    /// computed here. Resources, Elder and Production are only reported and are not spawned by
    /// GenerateAddedGems.
    /// </summary>
    public int GetGemValue(GemType type, ScaleDefinition scale, bool getForLoweringScale, int currentTotForDifficulty = 0, bool ignoreAddedWeirdBug = false, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null, bool triggeredByDifficulty = false, bool ignoreAwake = false) {
        switch (type) {
            case GemType.Threat:
                // A scale that is not awake produces no threat gems. The lowering side always gets
                // 0 because threat only feeds the rising gem.
                if (!Game.I.eventController.IsScaleAwake(scale)) {
                    return 0;
                }

                // Passes false to skip the counter clamp, so the full raw threat is converted to
                // an attack value.
                int val = getForLoweringScale ? 0 : ThreatWithoutBoss(scale, false);
                return ThreatToAttackValue(val);
            case GemType.Resources:
                // Reads the current stockpile of the lowering or rising gem, not a per-turn
                // amount.
                return Game.I.resourcesHandler.GetCurrentResourceValueForType(
                    getForLoweringScale ? scale.lowerGem : scale.riseGem, ignoreAddedWeirdBug);
            case GemType.Buildings:
                return Game.I.buildingsHandler.GetTotGems(scale, getForLoweringScale, gemSourceType,
                    parameterDef);
            case GemType.Elder:
                return Game.I.buildingsHandler.GetElderGems(scale, getForLoweringScale, gemSourceType,
                    parameterDef);
            case GemType.Terrains:
                return Game.I.mapController.GetTotGems(scale, getForLoweringScale, gemSourceType,
                    parameterDef);
            case GemType.Creatures:
                return Game.I.creaturesHandler.GetTotGems(scale, getForLoweringScale, gemSourceType,
                    parameterDef);
            case GemType.Boss:
                if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa)) {
                    return 0;
                }

                // The boss share is the extra attack value that the boss strength modifier adds on
                // top of today's threat. For example, if threat 3 maps to 7 and threat 5 maps to
                // 20, a modifier of 2 gives 13.
                int todayThreat = getForLoweringScale ? 0 : ThreatWithoutBoss(scale, false);
                int todayThreatMod = getForLoweringScale ? 0 : Game.I.eventController.NextStrengthMod(scale, false);
                int todayTot = todayThreat + todayThreatMod;
                return ThreatToAttackValue(todayTot) - ThreatToAttackValue(todayThreat);
            case GemType.Production:
                if (triggeredByDifficulty) {
                    return Game.I.buildingsHandler.GetTotProductionOfGems_FromActiveOutput(scale, getForLoweringScale);
                }

                return Game.I.buildingsHandler.GetTotProductionOfGems(scale, getForLoweringScale);
            case GemType.VillageSize:
                // ignoreAwake lets callers skip the awake check. Overcrowding feeds only the
                // rising side and needs the Overcrowding mechanic to be unlocked.
                if (!ignoreAwake && !Game.I.eventController.IsScaleAwake(scale)) {
                    return 0;
                }

                if (getForLoweringScale) {
                    return 0;
                }

                // The mechanic definition is looked up once and kept in overcrowdingMechanicDefRef
                // for later calls.
                if (overcrowdingMechanicDefRef.isNull) {
                    overcrowdingMechanicDefRef.Set(
                        MonoSingleton<MechanicsHandler>.I.GetMechanicDef("Overcrowding")
                        );
                }

                if (!MonoSingleton<MechanicsHandler>.I.HasUnlocked(overcrowdingMechanicDefRef
                        .reference)) {
                    return 0;
                }

                //no cold overpop in new years

                if (scale.IsCold) {
                    return 0;
                }

                int n = Game.I.pipsHandler.VillageSize;
                return ComputeOverpipValue(n);
            // Adds bonuses from global traits, each limited to particular scale IDs and, in every
            // case, the lowering side. Parts can be negative, but only the summed total is floored
            // at 0.
            case GemType.Boon:
                int bonusThreat = 0;
                if (GTH.HasGlobalTrait(ParametericLogicID.OvercapBonus)) {
                    if (Game.I.scalesHandler.GetBalance(scale).saveData.Enabled && scale.ID == 4 &&
                        getForLoweringScale) {
                        // During pass-turn time, the overcap bonus reuses the amount cached by the
                        // last query outside pass-turn time. That keeps it equal to what the
                        // player saw before the turn resolved.
                        if (Game.I.IsAnyPassTurnTime()) {
                            bonusThreat += this.lastOvercapValue;
                        } else {
                            Game.I.resourcesHandler.WillGoOverCap(out var kept);
                            bonusThreat += kept;
                            lastOvercapValue = kept;
                        }
                    }
                }

                if (GTH.HasGlobalTrait(ParametericLogicID.Bonus_Heat_Dwellings)) {

                    if (Game.I.scalesHandler.GetBalance(scale).saveData.Enabled && scale.ID == 4 &&
                        getForLoweringScale) {

                        // The bonus is village size minus the number of dwelling buildings, so it
                        // can be negative before the final floor.
                        int nDwellings = Game.I.buildingsHandler.currentBuildings.Count(x => x.definition.IsPipDwelling());

                        int nPips = Game.I.pipsHandler.VillageSize;
                        bonusThreat += nPips - nDwellings;
                    }
                }

                if (GTH.HasGlobalTrait(ParametericLogicID.EmptySpaces)) {
                    if (scale.ID == 5 && getForLoweringScale) {
                        int foundSpaces = Game.I.mapController.GetAllInnerTerrains()
                            .Count(x => x.definition.reference.ID == Game.I.mapController.BaseTerrainDefinition.ID &&
                                        x.IsFree() && x.CanBeReachedWithRoad());
                        // Counts free, road-reachable inner tiles of the base terrain and uses
                        // half of them with integer division. For example, 7 tiles give 3.
                        bonusThreat += foundSpaces / 2;
                    }
                }

                if (GTH.HasGlobalTrait(ParametericLogicID.LowPop)) {
                    if (scale.ID == 2 && getForLoweringScale) {
                        // For example, a village of 20 adds 5. A village of 30 adds -5, which the
                        // final floor can cancel.
                        bonusThreat += 25 - Game.I.pipsHandler.VillageSize;
                    }
                }

                bonusThreat = Mathf.Max(0, bonusThreat);
                return bonusThreat;
            // Computes the extra gems the difficulty multiplier adds to a base total: base ×
            // (multiplier − 1). A fractional part above 0.5 rounds up and anything else rounds
            // down. For example, base 10 with multiplier 1.25 gives 2.5, which becomes 2. Base 10
            // with multiplier 1.3 gives 3.
            case GemType.Difficulty:
                if (getForLoweringScale) {
                    return 0; //only on the rising side
                }

                float diffMul = Game.I.difficultyHandler.DifficultyThreatModifier;
                float floatTot = currentTotForDifficulty * diffMul - currentTotForDifficulty;
                float floatFr = floatTot - Mathf.FloorToInt(floatTot);
                int difficultyValue = 0;
                if (floatFr > 0.5f) {
                    difficultyValue = Mathf.CeilToInt(floatTot);
                } else {
                    difficultyValue = Mathf.FloorToInt(floatTot);
                }
                //never go to zero
                if (currentTotForDifficulty > 0) {
                    difficultyValue = Mathf.Max(-currentTotForDifficulty + 1, difficultyValue);
                }
                return difficultyValue;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Filled on the first village-size query and reused afterwards.
    /// </summary>
    private Ref<MechanicDefinition> overcrowdingMechanicDefRef;
    /// <summary>
    /// The overcap amount from the last query outside pass-turn time, reused during pass-turn time.
    /// </summary>
    private int lastOvercapValue;

    /// <summary>
    /// Converts a village size into overcrowding gems. With the Prayers trait, workable free pips
    /// are subtracted first. Only the amount above the year's threshold counts, raised to the
    /// exponent and scaled by the factor and the difficulty term, then rounded up. For example,
    /// with threshold 10, size 13, exponent 2, factor 0.5 and a difficulty term of 0: ceil(0.5 × 9)
    /// = 5. A size at or below the threshold gives 0.
    /// </summary>
    public int ComputeOverpipValue(int size) {
        if (GTH.HasGlobalTrait(ParametericLogicID.Prayers)) {
            size -= Game.I.pipsHandler.NWorkableFreePips;
        }

        int SOFT_MAX = Game.I.yearController.YearControllerData.OverpipThreshold;
        float EXP = Game.I.yearController.YearControllerData.OverpipExponent;
        float FACTOR = Game.I.yearController.YearControllerData.OverpipFactor;
        float diff = Game.I.difficultyHandler.DifficultyThreatModifier;

        if (size > SOFT_MAX) {
            int extra = size - SOFT_MAX;

            return Mathf.CeilToInt(
                (1 + (diff * Game.I.yearController.YearControllerData.OverpipDifficultyChange)) *
                FACTOR * Mathf.Pow(extra, EXP)
            );
        } else {
            return 0;
        }
    }

    /// <summary>
    /// The raw value, already floored at 0, also capped at Config.MAX_SCALE_VALUE. An unknown scale
    /// returns 0.
    /// </summary>
    public int GetRawAndCounterProductiveValue(ScaleDefinition scale) {
        if (!scaleBalances.ContainsKey(scale)) {
            return 0;
        }

        return Mathf.Clamp(GetRawValue(scale), 0, Config.MAX_SCALE_VALUE);
    }

    /// <summary>
    /// Adds the event controller's next strength modifier to the capped threat and clamps the
    /// result to the scale range. For example, threat 4 with modifier 3 and a max of 6 gives 6.
    /// </summary>
    public int ThreatWithBoss(ScaleDefinition scale, bool fixUseBossValue = false) {
        int todayBossMod = BossThreat(scale, fixUseBossValue);
        return Mathf.Clamp(ThreatWithoutBoss(scale, true) + todayBossMod, 0, Config.MAX_SCALE_VALUE);
    }

    public int BossThreat(ScaleDefinition scale, bool fixUseBossValue = false) {
        return Game.I.eventController.NextStrengthMod(scale, fixUseBossValue);
    }

    /// <summary>
    /// True as soon as any gameplay scale has a positive next strength modifier.
    /// </summary>
    public bool IsBossIncoming() {
        foreach (var scale in gameplayScales) {
            if (Game.I.eventController.NextStrengthMod(scale, false) > 0) {
                return true;
            }
        }

        return false;
    }

    public bool IsBossIncoming(ScaleDefinition scale) {
        return Game.I.eventController.NextStrengthMod(scale, false) > 0;
    }

    /// <summary>
    /// With counter defenses considered and the global flag on, the value is capped at the max.
    /// Otherwise the raw value is not capped, which is what the gem paths request.
    /// </summary>
    public int ThreatWithoutBoss(ScaleDefinition scale, bool considerCounterDefenses = true) {
        if (COUNTER_VALUE_INCREASES_EVENT_STRENGTH && considerCounterDefenses) {
            return GetRawAndCounterProductiveValue(scale);
        } else {
            return GetRawValue(scale);
        }
    }

    public int GetTotalScaleThreatAttackValue(ScaleDefinition scale) {
        int d = ThreatWithBoss(scale);
        return ThreatToAttackValue(d);
    }

    /// <summary>
    /// Checks run in a fixed order. Minor predictions may cap the result at 3. Mortal predictions
    /// return the global maximum, not the minor cap. Chaotic events return a random value. Forced
    /// strength is used next. Bad, unpreventable events follow the threat. Everything else is
    /// derived from danger or protection.
    /// </summary>
    public int StrengthMeasuredFromDangerOrThreat(ScaleDefinition scale, EventPrediction pred, bool good = false, bool clampForMinor = false) {
        int MAX_THREAT = Config.MAX_THREAT_FOR_STRENGTH;
        if (clampForMinor) {
            if (pred != null) {
                if (pred.IsMinor) {
                    MAX_THREAT = Mathf.Min(MAX_THREAT, 3);
                }
            }
        }
        
        if (pred != null && pred.Mortal) {
            return Config.MAX_THREAT_FOR_STRENGTH;
        }
        
        if (Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.ChaoticEvents)) {
            return CRandom.I.IntControlled(1, MAX_THREAT);
        }

        if (Game.I.eventController.UseForcedThreatAndDanger) {
            return Mathf.Max(MIN_STRENGTH, Game.I.eventController.ForcedStrength);
        }

        // From this point, pred is dereferenced, so callers must pass a prediction. A Lucky
        // prediction counts as good.
        good = good || pred.nature == EventNature.Lucky;
        if (!good && !pred.IsPreventable()) {
            int val = Game.I.scalesHandler.ThreatWithBoss(scale, false);
            val = Mathf.Clamp(val, MIN_STRENGTH, MAX_THREAT);
            // ApocalypticMini subtracts 2 after the clamp. For example, a threat of 1 yields -1,
            // below MIN_STRENGTH.
            if (pred.PredictionType == PredictionType.ApocalypticMini) {
                val -= 2;
            }
            return val;
        }

        int v = EventDefinition.DangerToEquivalentStrength(GetDangerOrProtectionValue(scale, pred, good));
        // Boss predictions get at least 2 before the optional roll scaling and the final clamp.
        if (pred.Boss) {
            v = Mathf.Max(2, v);
        }

        if (EventController.ScaleLevelOnRoll) {
            v = Mathf.RoundToInt(EventSelector.ScaleOnRoll(scale, v, good));
        }

        v = Mathf.Clamp(v, MIN_STRENGTH, MAX_THREAT);

        return v;
    }

    /// <summary>
    /// Returns the forced danger when forced. Otherwise a nonzero saved ArrivalDanger takes
    /// priority. Bad, unpreventable events get 0. Everything else reads the gem stockpile: good
    /// asks for the lowering gem and bad for the rising gem.
    /// </summary>
    public float GetDangerOrProtectionValue(ScaleDefinition scale, EventPrediction pred, bool good = false) {
        if (Game.I.eventController.UseForcedThreatAndDanger) {
            return Game.I.eventController.ForcedDanger;
        }

        if (pred.saveData.ArrivalDanger != 0) {
            return pred.saveData.ArrivalDanger;
        }

        if (!good && !pred.IsPreventable()) {
            return 0;
        }

        // With this setting, good events are also measured from the rising gem.
        if (GConfig.I.EventStrengthUsesOnlyBadGems) {
            good = false;
        }

        int value = Game.I.scalesHandler.GetGemValue(GemType.Resources, scale, good);
        if (GConfig.I.EventStrengthCountsVillageSize) {
            value += Game.I.pipsHandler.VillageSize;
        }

        return value;
    }

    /// <summary>
    /// Returns a new list each call, so callers can change it without touching the dictionary.
    /// </summary>
    public List<ScaleBalance> AllBalances => new List<ScaleBalance>(scaleBalances.Values);

    /// <summary>
    /// Returns the static list itself, internal scales included, so changes to it affect the
    /// handler.
    /// </summary>
    public List<ScaleDefinition> AllScales => scales;

    public List<ScaleDefinition> GameplayScales => gameplayScales;

    public bool HasScale(ScaleDefinition sc) {
        return scaleBalances.ContainsKey(sc);
    }

    public void SetScaleEffectedByEvent(ScaleDefinition scale, bool choice = true) {
        scalesWasAffectedByEvents[scale] = choice;
    }

    public bool AChangeInScalesDueToEventsHasBeenSeen() {
        foreach (bool seen in scalesWasAffectedByEvents.Values) {
            if (seen) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The guarded version returns false for a scale without an entry, where the parameterless
    /// version only scans the values.
    /// </summary>
    public bool AChangeInScalesDueToEventsHasBeenSeen(ScaleDefinition scale) {
        return scalesWasAffectedByEvents.ContainsKey(scale) &&
               scalesWasAffectedByEvents[scale];
    }

    /// <summary>
    /// Recomputes the lowering or rising total with asProduction false and ignoreAddedWeirdBug
    /// true, then stores it on the balance. Its cache key differs from the default overloads
    /// because of the ignore flag.
    /// </summary>
    public float RefreshDefenseValue(ScaleDefinition sc, bool forLowering = true) {
        float newV = GetTotGemValue(sc, forLowering, false, true);

        UpdateDefenseValue(sc, newV, forLowering);

        return newV;
    }

    private void UpdateDefenseValue(ScaleDefinition sc, float value, bool forLowering = true) {
        if (forLowering) {
            scaleBalances[sc].totalLoweringDefense = value;
        } else {
            scaleBalances[sc].totalRisingDefense = value;
        }
    }

    public float GetDefenseValueForLowering(ScaleDefinition scale) {
        if (!scaleBalances.ContainsKey(scale)) {
            return 0;
        }

        return scaleBalances[scale].totalLoweringDefense;
    }

    public float GetDefenseValueForRising(ScaleDefinition scale) {
        if (!scaleBalances.ContainsKey(scale)) {
            return 0;
        }

        return scaleBalances[scale].totalRisingDefense;
    }

    /// <summary>
    /// Builds a debug report. For each usable scale it lists every day where the target value
    /// changes, rounded to the nearest ten. For example, day 47 is shown as 50. It also counts
    /// changes per season period. The per-page listing starts at index 1 and labels each entry one
    /// higher than its index.
    /// </summary>
    public string PrintScaleThreatScenario(ScaleTargetValueCollection scenario) {
        string final = "";
        var scales = GetUsableScales();
        int[] perChange = new int[10];
        foreach (var scale in scales) {
            int last = 0;
            string sc = "Scale " + scale.name;
            for (int i = 0; i < GConfig.I.TargetEndGameDays_BeforeApocalypse; i++) {
                int v2 = GetScaleTargetValue_SingleDef(scenario, scale, i);
                if (v2 != last) {
                    int day = Mathf.RoundToInt(1.0f * i / 10) * 10;
                    int period = YearController.SeasonPeriodIndexFromAbsDay(day);
                    sc += $"\n V{v2}: {day} {YearController.DateFromAbsDay(day)} p{period}";
                    last = v2;
                    perChange[period]++;
                }
            }

            final += sc + "\n";
        }

        final += "\nOmens per page:";
        for (int i = 1; i < perChange.Length; i++) {
            final += $"\nPage {i + 1}: {perChange[i]}";
        }

        return final;
    }


    /// <summary>
    /// For each usable scale, records the days where the chosen scenario's target changes to a
    /// value above StartThreat. The scale whose event class bootstraps the scenario has its first
    /// such day removed.
    /// </summary>
    public Dictionary<ScaleDefinition, List<int>> GetScaleThreatScenarioTicks() {
        Dictionary<ScaleDefinition, List<int>> final = new Dictionary<ScaleDefinition, List<int>>();
        var scenario = chosenScenario;
        var scales = GetUsableScales();
        for (var i = 0; i < scales.Count; i++) {
            ScaleDefinition scale = scales[i];
            List<int> changes = new List<int>();
            int last = 0;
            for (int j = 0; j < GConfig.I.TargetEndGameDays_BeforeApocalypse; j++) {
                int v2 = GetScaleTargetValue_MainDef(scenario, scale, j);
                if (v2 != last) {
                    if (v2 > scale.StartThreat) {
                        changes.Add(j);
                    }
                    last = v2;
                }
            }

            if (scenario.BootstrapClass == scale.eventClass) {
                changes.RemoveAt(0);
            }

            final[scale] = changes;
        }

        return final;
    }


    /// <summary>
    /// Cold scales read the heat scale's curve; that fallback is already noted at the call.
    /// </summary>
    public int GetScaleTargetValue(ScaleDefinition scaleDef, int forcedDay = -1) {
        if (scaleDef.IsCold) {
            return GetScaleTargetValue_SingleDef(chosenScenario, Game.I.eventController.HeatClass.scale, forcedDay); //Given that cold will be the same as heat
        }

        return GetScaleTargetValue_SingleDef(chosenScenario, scaleDef, forcedDay);
    }

    private int GetScaleTargetValue_MainDef(ScaleTargetValueCollection scenario, ScaleDefinition scaleDef, int forcedDay = -1) {
        return GetScaleTargetValue_SingleDef(scenario, scaleDef, forcedDay);
    }

    /// <summary>
    /// Turns the scenario curve at a day into a threat. Negative days, including the default -1,
    /// become day 0. A missing scenario or missing params give 0, so the result is just
    /// StartThreat. The curve value is scaled by the global multiplier, clamped to 0..1, multiplied
    /// by the unclamped max and floored, capped at 6, then added to StartThreat and capped at the
    /// scale max.
    /// </summary>
    private int GetScaleTargetValue_SingleDef(ScaleTargetValueCollection scenario, ScaleDefinition singleScaleDef, int forcedDay = -1, bool addToStartValue = true) {
        int adding = 0;
        forcedDay += adding;
        
        if (forcedDay < 0) {
            forcedDay = 0;
        }

        float subV = 0f;
        if (scenario != null) {
            var scenarioParams = scenario.GetParams(singleScaleDef);
            if (scenarioParams != null) {
                subV = scenarioParams.Evaluate(forcedDay);
            }
        }

        subV *= PConfig.I.EventThreatGlobalMultiplier.Get();
        subV = Mathf.Clamp(subV, 0f, 1f);
        // For example, a curve value of 0.45 with an unclamped max of 10 gives 4. With StartThreat
        // 1 the final target is 5.
        int reached = Mathf.FloorToInt(subV * Config.MAX_SCALE_VALUE_UNCLAMPED);
        int CAP = 6;//safeguard
        reached = Mathf.Min(reached, CAP);
        if (!addToStartValue) {
            return reached;
        }
        return Mathf.Min(reached + singleScaleDef.StartThreat, Config.MAX_SCALE_VALUE);
    }

    

    /// <summary>
    /// Allocates the array on first use, sized to the number of balances, and sets each scale at
    /// that point. Later calls only refresh the weights, in the dictionary's enumeration order. The
    /// returned struct shares the array with the field, so a caller's copy changes on the next
    /// call.
    /// </summary>
    public ScaleWeights RetrieveScaleWeights() {
        bool init = false;
        if (!scaleWeights.weights.HasElements()) {
            init = true;
            scaleWeights = new ScaleWeights() {
                weights = new ScaleWeight[scaleBalances.Count]
            };
        }

        int i2 = 0;
        foreach (ScaleBalance scaleBalance in scaleBalances.Values) {
            if (init) {
                var sc = scaleBalance.Scale;
                scaleWeights.weights[i2] = new ScaleWeight() {
                    scale = sc,
                };
            }

            scaleWeights.weights[i2++].weight = scaleBalance.NormalizedScaleValue;
        }

        return scaleWeights;
    }

    private ScaleWeights scaleWeights;

    /// <summary>
    /// Excludes temporary but keeps the snowball and seasonal parts.
    /// </summary>
    public int PermanentThreat(ScaleDefinition scale) {
        return GetRawValue(scale, false);
    }
    
    public int TemporaryThreat(ScaleDefinition scale) {
        return GetTemporaryValue(scale);
    }

    /// <summary>
    /// Asks the definition for the name variant matching whether the permanent value is zero or
    /// above.
    /// </summary>
    public string GetBadScalePrettyName(ScaleDefinition scale) {
        var val = scaleBalances[scale].PermanentValue;
        return scale.GetValuedPrettyName(val >= 0);
    }

    /// <summary>
    /// Uses the NORMAL difficulty's mapping when data-driven values are on and that data exists.
    /// Otherwise it falls back to the current-difficulty mapping.
    /// </summary>
    public int ThreatToAttackValue_Normal(int threat) {
        if (USE_DATA_DRIVEN_VALUES) {
            var ddd = Game.I.yearController.YearControllerData.GetDifficultyDataFor(DifficultyChoice.NORMAL);
            if (ddd != null) {
                return ddd.DangerForThreat(threat);
            }
        }
        return ThreatToAttackValue(threat);
    }
    
    /// <summary>
    /// Maps a threat level to an attack value. With the flag on, the current difficulty data
    /// decides when it exists. Otherwise the manual tables or a formula apply. With the flag off,
    /// the threat is optionally squared and then scaled by EventThreatModifier.
    /// </summary>
    public int ThreatToAttackValue(int threat) {
        if (ATTACK_GEMS_PRODUCED_BY_THREAT) {
            int f = threat;
            if (USE_DATA_DRIVEN_VALUES) {
                var ddd = Game.I.yearController.YearControllerData.CurrentDifficultyData;
                if (ddd != null) {
                    int d = ddd.DangerForThreat(f);
                    GTH.HasGlobalTrait(ParametericLogicID.MoreRandom);
                    GTH.HasGlobalTrait(ParametericLogicID.NoRandom);
                    return d;
                }
            }
            // Each table covers threats 0 to 6. Every other threat, negatives included, gets the
            // default entry.
            if (GConfig.I.ManualAttackValues) {
                if (FINAL_VALUES_HARDER_ENDGAME_3) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 7;
                        }
                        case 4: {
                            return 13;
                        }
                        case 5: {
                            return 20;
                        }
                        case 6: {
                            return 30;
                        }
                        default: {
                            return 45;
                        }
                    }
                } else if (FINAL_VALUES_HARDER_ENDGAME_2) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 7;
                        }
                        case 4: {
                            return 12;
                        }
                        case 5: {
                            return 18;
                        }
                        case 6: {
                            return 25;
                        }
                        default: {
                            return 40;
                        }
                    }
                } else if (FINAL_VALUES_HARDER_ENDGAME) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 6;
                        }
                        case 4: {
                            return 10;
                        }
                        case 5: {
                            return 15;
                        }
                        case 6: {
                            return 25;
                        }
                        default: {
                            return 40;
                        }
                    }
                } else if (VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER_3) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 6;
                        }
                        case 4: {
                            return 10;
                        }
                        case 5: {
                            return 15;
                        }
                        case 6: {
                            return 22;
                        }
                        default: {
                            return 30;
                        }
                    }
                } else if (VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER_2) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 6;
                        }
                        case 4: {
                            return 9;
                        }
                        case 5: {
                            return 14;
                        }
                        case 6: {
                            return 22;
                        }
                        default: {
                            return 30;
                        }
                    }
                }

                // The two tables below multiply by 1 × 1.25 and truncate. For example, 7 × 1.25 =
                // 8.75 gives 8. They are reached only when all five flags checked above are false.
                const float LESS_STRONG_VALUES_THAN_OLD = 1f;
                const float A_LITTLE_MORE_STRONG = 0.25f;

                float MOD = LESS_STRONG_VALUES_THAN_OLD;
                MOD *= (1 + A_LITTLE_MORE_STRONG);
                if (VERY_VERY_VERY_VERY_EASIER_VALUES_BUT_A_BIT_HARDER) {
                    switch (threat) {
                        case 0: {
                            return (int)(0 * MOD);
                        }
                        case 1: {
                            return (int)(1 * MOD);
                        }
                        case 2: {
                            return (int)(2 * MOD);
                        }
                        case 3: {
                            return (int)(4 * MOD);
                        }
                        case 4: {
                            return (int)(7 * MOD);
                        }
                        case 5: {
                            return (int)(12 * MOD);
                        }
                        case 6: {
                            return (int)(18 * MOD);
                        }
                        default: {
                            return (int)(25 * MOD);
                        }
                    }
                } else if (VERY_VERY_VERY_VERY_EASIER_VALUES) {
                    switch (threat) {
                        case 0: {
                            return (int)(0 * MOD);
                        }
                        case 1: {
                            return (int)(1 * MOD);
                        }
                        case 2: {
                            return (int)(2 * MOD);
                        }
                        case 3: {
                            return (int)(4 * MOD);
                        }
                        case 4: {
                            return (int)(7 * MOD);
                        }
                        case 5: {
                            return (int)(11 * MOD);
                        }
                        case 6: {
                            return (int)(15 * MOD);
                        }
                        default: {
                            return (int)(20 * MOD);
                        }
                    }
                } else if (VERY_VERY_VERY_EASIER_VALUES) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 2;
                        }
                        case 3: {
                            return 4;
                        }
                        case 4: {
                            return 7;
                        }
                        case 5: {
                            return 11;
                        }
                        case 6: {
                            return 16;
                        }
                        default: {
                            return 22;
                        }
                    }
                } else if (VERY_EASIER_VALUES) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 2;
                        }
                        case 3: {
                            return 4;
                        }
                        case 4: {
                            return 8;
                        }
                        case 5: {
                            return 15;
                        }
                        case 6: {
                            return 25;
                        }
                        default: {
                            return 40;
                        }
                    }
                } else if (CLEANER_EVEN_EASIER_VALUES) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 2;
                        }
                        case 3: {
                            return 4;
                        }
                        case 4: {
                            return 8;
                        }
                        case 5: {
                            return 15;
                        }
                        case 6: {
                            return 30;
                        }
                        default: {
                            return 60;
                        }
                    }
                } else if (EVEN_EASIER_REDUCTION) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 2;
                        }
                        case 3: {
                            return 4;
                        }
                        case 4: {
                            return 8;
                        }
                        case 5: {
                            return 16;
                        }
                        case 6: {
                            return 32;
                        }
                        default: {
                            return 64;
                        }
                    }
                } else if (EASIER_REDUCTION) {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 6;
                        }
                        case 4: {
                            return 12;
                        }
                        case 5: {
                            return 24;
                        }
                        case 6: {
                            return 42;
                        }
                        default: {
                            return 60;
                        }
                    }
                } else {
                    switch (threat) {
                        case 0: {
                            return 0;
                        }
                        case 1: {
                            return 1;
                        }
                        case 2: {
                            return 3;
                        }
                        case 3: {
                            return 8;
                        }
                        case 4: {
                            return 16;
                        }
                        case 5: {
                            return 30;
                        }
                        case 6: {
                            return 50;
                        }
                        default: {
                            return 70;
                        }
                    }
                }
            }

            // Formula options. Square-minus-one maps 1→1, 2→3, 3→8, and floors 0 at 0. Geometric
            // sums 1 through threat, so 4 gives 10. Square gives threat², and the default is
            // linear.
            int att;
            if (GConfig.I.SquareMinusOneAttackValues) {
                att = threat * threat - 1;
                if (threat == 1) {
                    att = 1;
                }
                att = Mathf.Max(0, att);
            } else if (GConfig.I.GeometricAttackValues) {
                att = 0;
                for (int i = 1; i <= threat; i++) {
                    att += i;
                }
            } else if (GConfig.I.SquareAttackValues) {
                att = threat * threat;
            } else {
                att = threat;
            }

            return att;
        } else {
            // The path used when threat does not produce attack gems. For example, threat 3 with
            // modifier 1.5 gives ceil(4.5) = 5.
            int attack = threat;

            if (GConfig.I.SquareAttackValues) {
                attack = threat * threat;
            }

            attack = Mathf.CeilToInt(attack * PConfig.I.EventThreatModifier.Get());
            return attack;
        }
    }

    /// <summary>
    /// For each gameplay scale, spawns rising gems from threat, buildings, terrains, creatures,
    /// boss, difficulty and village size. It then spawns lowering gems from buildings, terrains,
    /// creatures and boon, and finally waits for the pop-ups to land. Each source's enumerator is
    /// advanced here. Some are handed back to the runner once, others are stepped one frame per
    /// step.
    /// </summary>
    public IEnumerator GenerateAddedGems() {
        if (!ATTACK_GEMS_PRODUCED_BY_THREAT) {
            yield break;
        }
        Game.I.passTurnController.LogTime("Start generate gems");
        for (int i = 0; i < Game.I.scalesHandler.GameplayScales.Count; i++) {
            ScaleDefinition scale = Game.I.scalesHandler.GameplayScales[i];
            var c = GenerateGemsForType(GemType.Threat, scale, false);
            if (c.MoveNext()) {
                yield return c;
            }
            Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).poolModAttackUI.SetValue(0);//pool no longer part of normal ui
            c = GenerateGemsForType(GemType.Buildings, scale, false);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Terrains, scale, false);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Creatures, scale, false);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Boss, scale, false);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Difficulty, scale, false);
            if (c.MoveNext()) {
                yield return c;
            }

            c = GenerateGemsForType(GemType.VillageSize, scale, false);
            if (c.MoveNext()) {
                yield return c;
            }

            c = GenerateGemsForType(GemType.Buildings, scale, true);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Terrains, scale, true);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Creatures, scale, true);
            while (c.MoveNext()) {
                yield return null;
            }

            c = GenerateGemsForType(GemType.Boon, scale, true);
            while (c.MoveNext()) {
                yield return null;
            }
        }


        Game.I.passTurnController.LogTime("End generate gems");
        var c2 = Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
        while (c2.MoveNext()) {
            yield return null;
        }

        Game.I.passTurnController.LogTime("End wait gems");
    }

    /// <summary>
    /// Spawns the gems for one source and side. Threat and boss emit one pop-up per tick, worth
    /// that tick's share of the attack value, from the tick's transform, and squash the tick.
    /// Village size, boon and difficulty emit single gems from the scale's transform. Resources,
    /// Elder and Production throw.
    /// </summary>
    public IEnumerator GenerateGemsForType(GemType type, ScaleDefinition scale, bool forLowering) {
        switch (type) {
            case GemType.Threat: {
                if (!Game.I.eventController.IsScaleAwake(scale)) {
                    yield break;
                }

                // For example, with a mapping 0, 1, 3, 7, a threat of 3 spawns ticks worth 1, 2
                // and 4, which sum to the attack value 7.
                int today = forLowering ? 0 : ThreatWithoutBoss(scale, false);
                today = Mathf.Clamp(today, 0, Config.MAX_SCALE_VALUE);
                for (int i = 0; i < today; i++) {
                    StartCoroutine(Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).SquashTickCO(i));
                    GenerateGems(GemValuePerTick(i), scale.GetGemFor(forLowering), Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).GetTickTransform(i));
                }

                break;
            }
            case GemType.Boss: {
                if (!Game.I.eventController.IsScaleAwake(scale)) {
                    yield break;
                }

                int today = forLowering ? 0 : ThreatWithoutBoss(scale, false);
                int todayMod = forLowering ? 0 : Game.I.eventController.NextStrengthMod(scale, false);
                int todayTot = today + todayMod;
                // Boss ticks continue from today's threat up to the clamped total. A total above
                // the max is trimmed, and a non-positive modifier spawns nothing.
                todayTot = Mathf.Clamp(todayTot, 0, Config.MAX_SCALE_VALUE);
                for (int i = today; i < todayTot; i++) {
                    StartCoroutine(Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).SquashTickCO(i));
                    GenerateGems(GemValuePerTick(i), scale.GetGemFor(forLowering), Game.I.scalesHandlerGUI.GetUIScaleBalance(scale).GetTickTransform(i));
                }

                break;
            }
            case GemType.Buildings:
                Game.I.buildingsHandler.GenerateGems(scale, forLowering);

                break;
            case GemType.Terrains:
                Game.I.mapController.GenerateGems(scale, forLowering);

                break;
            case GemType.Creatures:
                Game.I.creaturesHandler.GenerateGems(scale, forLowering);
                break;
            case GemType.VillageSize: {
                if (!Game.I.eventController.IsScaleAwake(scale)) {
                    yield break;
                }

                int dValue = GetGemValue(GemType.VillageSize, scale, forLowering, 0);
                // A negative amount spawns that many gems of value -1, so pop-ups remove gems one
                // at a time.
                if (dValue < 0) {
                    for (int i = 0; i < -dValue; i++) {
                        GenerateGems(-1, scale.GetGemFor(forLowering),
                            Game.I.scalesHandlerGUI.GetScaleTransform(scale, forLowering));
                    }
                } else {
                    for (int i = 0; i < dValue; i++) {
                        GenerateGems(1, scale.GetGemFor(forLowering),
                            Game.I.scalesHandlerGUI.GetScaleTransform(scale, forLowering));
                    }
                }

                break;
            }
            case GemType.Boon: {
                int bonusV = GetGemValue(GemType.Boon, scale, forLowering);
                for (int i = 0; i < bonusV; i++) {
                    GenerateGems(1, scale.GetGemFor(forLowering),
                        Game.I.scalesHandlerGUI.GetScaleTransform(scale, forLowering));
                }

                break;
            }
            case GemType.Difficulty: {
                int difficultyValue = GetDifficultyProducedGems(scale, forLowering);
                if (difficultyValue < 0) {
                    for (int i = 0; i < -difficultyValue; i++) {
                        GenerateGems(-1, scale.GetGemFor(forLowering),
                            Game.I.scalesHandlerGUI.GetScaleTransform(scale, forLowering));
                    }
                } else {
                    for (int i = 0; i < difficultyValue; i++) {
                        GenerateGems(1, scale.GetGemFor(forLowering),
                            Game.I.scalesHandlerGUI.GetScaleTransform(scale, forLowering));
                    }
                }

                break;
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// The marginal attack value of tick i, found by comparing the mapping at i+1 and at i.
    /// </summary>
    private int GemValuePerTick(int i) {
        int attV = ThreatToAttackValue(i + 1);
        int attV0 = ThreatToAttackValue(i);
        return attV - attV0;
    }

    /// <summary>
    /// Builds a resource of the given gem and amount, adds it to the resources handler, then sends
    /// a floating pop-up from fromTr to the pool.
    /// </summary>
    public void GenerateGems(int value, ResourceType gem, Transform fromTr, bool addHalfMore = false) {
        Resource res = new Resource(gem, value);
        res.SetToMaximum();

        Game.I.resourcesHandler.Add(res);
        Game.I.floatingManager.SendResourceToPool(fromTr, res);
    }

    /// <summary>
    /// Disabling also hides the scale. Enabling a temperature scale copies flow and snowball from
    /// its counterpart, found by the name "Cold" or "Heat", so the active season continues from the
    /// other's level. Temporary and seasonal parts are not copied.
    /// </summary>
    public void SwitchScale(ScaleDefinition scale, bool toEnable) {
        scaleBalances[scale].saveData.Enabled = toEnable;
        if (!toEnable) {
            scaleBalances[scale].saveData.Visible = false;
        }

        if (VERBOSE_ENABLE) {
            if (toEnable) {
                Cat.Debug.LogError("ENABLED: " + scale);
            } else {
                Cat.Debug.LogError("DISABLED: " + scale.name);
            }
        }

        if (toEnable && scale.eventClass.isTemperature) {
            var coldOrhotScale = GetScaleByName(scale.IsHeat ? "Cold" : "Heat");
            GetBalance(scale).saveData.flowValue =
                GetBalance(coldOrhotScale).saveData.flowValue;
            GetBalance(scale).saveData.snowballValue =
                GetBalance(coldOrhotScale).saveData.snowballValue;
        }
    }
}
