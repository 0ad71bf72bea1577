using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using Cat;
using Debug = Cat.Debug;

public partial class CSVAssetInterpreter
{
    #region Fix Traits
    static void FixTraitGraphics(TraitDefinition trait, int id)
    {
        Debug.Log("Fixing design data for Trait " + trait.name + "");

        // Set sprites based on trait type, etc
        if (trait is AffinityBuilding_BuildingTrait)
        {
            AffinityBuilding_BuildingTrait t = trait as AffinityBuilding_BuildingTrait;
            t.bgSprite = LoadSprite("BG_Trait_Building");

            var bf = t.buildingFilters;
            if (bf.Icon != null)
            {
                t.explainSpriteB = bf.Icon;
            }
            
            if (t.considerAnyBuilding)
            {
                t.explainSpriteB = LoadSprite("Trait_AnyBuilding");
            }

            if (t.IsType_RawBonus())
            {
                t.explainSpriteB = bf.ProducedResIcon;

                if (t.name.StartsWith("space", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (t.bonus == 0) { t.bonus = 1; }
                    t.customEffectName = "more_space";
                    t.nRequiredForBonus = 0;
                }
            }

            t.explainSprite = null;
            t.effectOnTop = false;
            t.effectOnSide = false;
            t.showValue = false;

            if (t.IsType_BonusHug())
            {
                t.effectOnSide = true;
                t.showValue = true;
                t.effectIconSprite = LoadSprite("TraitEffect_BonusHug");
            }          
            else if (t.IsType_RawBonus())
            {
                t.showValue = true;
                t.effectOnTop = true;
                t.effectIconSprite = null;
            }

            if (t.IsType_RequiresOne())
            {
                t.effectOnTop = true;
                t.effectIconSprite = SpritesHandler.Instance.emptySprite;
            }
            else if (t.IsType_RequiresAll())
            {
                t.effectOnTop = true;
                t.effectIconSprite = LoadSprite("TraitEffect_RequiresOne");
            }
            else if (t.IsType_BonusOne())
            {
                t.showValue = true;
                t.effectIconSprite = null;
            }
            else if (t.IsType_BonusEach())
            {
                t.effectOnSide = true;
                t.showValue = false;
                t.offsetB = Vector2.zero;
                t.offsetB = new Vector2(8f, 0f);
                t.effectIconSprite = LoadSprite("TraitEffect_BonusEach3");
            }
            else if (t.IsType_Discount())
            {
                t.effectIconSprite = LoadSprite("TraitEffect_Discount");
            }
            else if (t.IsType_Full())
            {
                t.showValue = true;
                t.effectIconSprite = null;
            }
        }
        else if (trait is ConnectedWithPavement_BuildingTrait)
        {
            (trait as ConnectedWithPavement_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Terrain");
            (trait as ConnectedWithPavement_BuildingTrait).maskSprite = LoadSprite("BG_Trait_Terrain Border");
            var t = trait as ConnectedWithPavement_BuildingTrait;
            string sprName = t.desiredTerrainDef.name;
            t.explainSprite = LoadSprite("TraitTerrain_" + sprName);
            t.explainSpriteB = t.connectTo.Icon;
            t.showValue = t.IsSoft;
            
        }
        else if (trait is AffinityTerrain_BuildingTrait)
        {
            AffinityTerrain_BuildingTrait t = trait as AffinityTerrain_BuildingTrait;
            t.bgSprite = LoadSprite("BG_Trait_Terrain");
            t.maskSprite = LoadSprite("BG_Trait_Terrain Border");

            var iconName = t.terrainFilters.IconName;
            var terrainSprite = LoadSprite("TraitTerrain_" + iconName);
            if (terrainSprite != null)
            {
                t.explainSprite = terrainSprite;
            }
            t.explainSpriteB = null;
            if (t.terrainFilters.onlyFreeCells)
            {
                t.explainSpriteB = LoadSprite("icon_road");
            }
            t.shownInAgepedia = true;

            t.effectOnSide = false;
            t.effectOnTop = false;
            t.showValue = false;
            if (t.IsType_BonusHug())
            {
                t.effectOnSide = true;
                t.showValue = true;
                t.effectIconSprite = LoadSprite("TraitEffect_BonusHug");
            }
            else if (t.IsType_RequiresOne())
            {
                t.effectOnTop = true;
                t.effectIconSprite = SpritesHandler.Instance.emptySprite;
            }
            else if (t.IsType_RequiresAll())
            {
                t.effectOnTop = true;
                t.effectIconSprite = LoadSprite("TraitEffect_RequiresOne");
            }
            else if (t.IsType_BonusOne())
            {
                t.showValue = true;
                t.effectIconSprite = null;
            }
            else if (t.IsType_BonusEach())
            {
                t.effectOnSide = true;
                t.showValue = true;
                t.effectIconSprite = LoadSprite("TraitEffect_BonusEach3");
            }
            else if (t.IsType_Extracting())
            {
                t.effectOnTop = true;
                t.effectIconSprite = LoadSprite("TraitEffect_Extracting");
            }
            else if (t.IsType_Depleting())
            {
                var sp = t.terrainFilters.SpecificIcon;
                if (sp != null)
                {
                    t.explainSprite = sp;
                }
                t.effectIconSprite = LoadSprite("TraitEffect_Hunting");
                t.effectOnSide = true;
                t.offsetA = new Vector2(5f, 0f);
            }
            else if (t.IsType_Full())
            {
                t.effectIconSprite = null;
            }
        }
        else if (trait is AddTerrain_BuildingTrait)
        {
            (trait as AddTerrain_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Terrain");
            (trait as AddTerrain_BuildingTrait).maskSprite = LoadSprite("BG_Trait_Terrain Border");
            var t = trait as AddTerrain_BuildingTrait;
            var tf = t.terrainFilters;
            t.explainSprite = LoadSprite("TraitTerrain_" + tf.IconName);
            t.explainSpriteB = null;
            t.effectIconSprite = LoadSprite("TraitEffect_AddTerrain");
        }
        else if (trait is RemoveTerrain_BuildingTrait)
        {
            (trait as RemoveTerrain_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Terrain");
            (trait as RemoveTerrain_BuildingTrait).maskSprite = LoadSprite("BG_Trait_Terrain Border");
            var t = trait as RemoveTerrain_BuildingTrait;
            var tf = t.terrainFilters;
            t.explainSprite = LoadSprite("TraitTerrain_" + tf.IconName);
            t.explainSpriteB = null;
            t.effectIconSprite = LoadSprite("TraitEffect_RemoveTerrain");            
        }
        else if (trait is BuildableOnTerrain_BuildingTrait)
        {
            (trait as BuildableOnTerrain_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Terrain");
            (trait as BuildableOnTerrain_BuildingTrait).maskSprite = LoadSprite("BG_Trait_Terrain Border");
            var t = trait as BuildableOnTerrain_BuildingTrait;
            var tf = t.terrainFilters;
            t.explainSprite = LoadSprite("TraitTerrain_" + tf.IconName);
            t.explainSpriteB = null;
        }
        else if (trait is AttractsEvents_BuildingTrait)
        {
            var t = trait as AttractsEvents_BuildingTrait;
            if (t.Repelling)
            {
                t.bgSprite = LoadSprite("BG_Trait_Event_Repelling");
            }
            else
            {
                t.bgSprite = LoadSprite("BG_Trait_Event_Attracting");
            }

            t.effectIconSprite = null;
            t.explainSprite = null;
            t.explainSpriteB = LoadSprite(string.Format("Trait_Event_{0}", t.eventTrait.eventTag));
            if (t.Repelling)
            {
                t.customIconMaterial = Resources.Load<Material>("Sprites_Outline_Good");
            }
            else
            {
                t.customIconMaterial = Resources.Load<Material>("Sprites_Outline_Bad");
            }
        }
        else if (trait is AffinityEvent_BuildingTrait)
        {
            var t = trait as AffinityEvent_BuildingTrait;
            t.bgSprite = LoadSprite("BG_Trait_Event");

            t.explainSprite = null;         
            if (t.eventTrait != null)
            {
                t.explainSpriteB = LoadSprite(string.Format("Trait_Event_{0}", t.eventTrait.eventTag));
            }
            
            bool isInvert = (t.effectChoice == AffinityEffectChoice.FullOrZero) && t.inverted;
            t.showCross = isInvert;
            t.showValue = !isInvert;

            t.effectOnTop = false;
            if (isInvert)
            {
                t.effectOnTop = true;
            }

            if (isInvert)
            {
                t.effectIconSprite = null;
            }
            else if (t.bonus < 0)
            {
                t.effectIconSprite = null;
            }
            else
            {
                t.effectIconSprite = null;
                t.effectOnTop = true;
                t.hideValueSign = true;
            }

            if (t.bonus < 0)
            {
                t.customIconMaterial = Resources.Load<Material>("Sprites_Outline_Black");
            }
            else
            {
                t.customIconMaterial = Resources.Load<Material>("Sprites_Outline_Black");
            }
        }
        else if (trait is AffinityScale_BuildingTrait)
        {
            var t = trait as AffinityScale_BuildingTrait;
            t.bgSprite = LoadSprite("BG_Trait_Scale");
            t.explainSprite = null;
            t.explainSpriteB = t.targetScale.GetBadScaleForValue(t.scaleMultiplier, true);
            t.showValue = true;

            if (t.IsType_BonusOne())
            {
                t.effectIconSprite = LoadSprite("TraitEffect_Threshold4");
                t.effectOnSide = false;
            }

            if (t.IsType_MalusOne())
            {
                t.effectIconSprite = LoadSprite("TraitEffect_Malus");
            }

            if (t.IsType_RequiresAll())
            {
                t.effectIconSprite = LoadSprite("TraitEffect_Warning");
            }

            if (t.IsType_BonusEach())
            {
                t.effectOnSide = true;
                t.showValue = true;
                t.effectIconSprite = LoadSprite("TraitEffect_BonusEach3");
            }
        }
        else if (trait is AffinitySeason_BuildingTrait)
        {
            var t = trait as AffinitySeason_BuildingTrait;
            t.bgSprite = SpritesHandler.Instance.emptySprite;
            t.explainSprite = null;
            t.explainSpriteB = LoadSprite("season_" + t.SeasonString.ToLower());
            t.effectOnTop = true;
            t.showValue = false;
            t.effectIconSprite = LoadSprite("TraitEffect_RequiresOne");
        }
        else if (trait is Refills_BuildingTrait)
        {
            var t = trait as Refills_BuildingTrait;
            t.bgSprite = SpritesHandler.Instance.emptySprite;
            t.explainSprite = null;
            t.explainSpriteB = LoadSprite("season_" + t.SeasonString.ToLower());
            t.effectOnTop = true;
            t.showValue = false;
            t.effectIconSprite = LoadSprite("TraitEffect_RequiresOne");
        }
        else if (trait is DamageModifier_BuildingTrait)
        {
            (trait as DamageModifier_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Building");
            (trait as DamageModifier_BuildingTrait).explainSprite = null;
            (trait as DamageModifier_BuildingTrait).explainSpriteB = LoadSprite("Trait_Special_DamageResistence");
            (trait as DamageModifier_BuildingTrait).showValue = true;
        }
        else if (trait is EnhancingResource_BuildingTrait)
        {
            (trait as EnhancingResource_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Resource");
            (trait as EnhancingResource_BuildingTrait).effectIconSprite = null;
            (trait as EnhancingResource_BuildingTrait).explainSprite = null;

            var t = trait as EnhancingResource_BuildingTrait;
            var resSelector = t.resourceFilters;
            t.explainSpriteB = resSelector.Icon;
            t.showValue = true;
        }
        else if (trait is SSImmunity_BuildingTrait)
        {
            (trait as SSImmunity_BuildingTrait).bgSprite = LoadSprite("BG_Trait_BSS_Immune");
            var t = trait as SSImmunity_BuildingTrait;
            var ssDef = t.bssDef;
            t.explainSprite = null;
            t.explainSpriteB = ssDef.Icon;
            t.effectIconSprite = null;
        }
        else if (trait is SpecialStateModifier_BuildingTrait)
        {
            var t = trait as SpecialStateModifier_BuildingTrait;
            if (t.Susceptible)
            {
                t.bgSprite = LoadSprite("BG_Trait_BSS_Susceptible");
            }
            else
            {
                t.bgSprite = LoadSprite("BG_Trait_BSS_Resistance");
            }

            var ssDef = t.bssDef;
            t.explainSprite = null;
            t.explainSpriteB = ssDef.Icon;
            if (t.inverted)
            {
                t.effectIconSprite = null;
            }            
        }
        else if (trait is CuresCreatures_BuildingTrait)
        {
            (trait as CuresCreatures_BuildingTrait).bgSprite = LoadSprite("BG_Trait_CSS");
            (trait as CuresCreatures_BuildingTrait).explainSprite = null;
            (trait as CuresCreatures_BuildingTrait).effectIconSprite = null;
            (trait as CuresCreatures_BuildingTrait).offsetB = new Vector2(-7f, -7f);
        }
        else if (trait is PipWelcoming_BuildingTrait)
        {
            (trait as PipWelcoming_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Welcoming");
            var t = trait as PipWelcoming_BuildingTrait;
            var pipSel = t.pipFilters;
            t.explainSprite = SpritesHandler.Instance.GetGeneralIcon("head");
            t.explainSpriteB = pipSel.Icon;
            t.effectIconSprite = null;
            t.offsetA = new Vector2(0f, 2f);
            t.offsetB = new Vector2(0f, 3f);
            t.showValue = true;
            t.hideValueSign = true;
        }
        else if (trait is CreatureWelcoming_BuildingTrait)
        {
            (trait as CreatureWelcoming_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Welcoming");
            var t = trait as CreatureWelcoming_BuildingTrait;
            var pipSel = t.creatureFilters;
            t.explainSprite = null;
            t.explainSpriteB = pipSel.definitions[0].SpecificIcon;
            t.effectIconSprite = null;
            t.offsetA = new Vector2(0f, 0f);
            t.offsetB = new Vector2(0f, 0f);
            t.showValue = true;
            t.hideValueSign = true;
        }
        else if (trait is IncreasingScale_BuildingTrait)
        {
            (trait as IncreasingScale_BuildingTrait).bgSprite = LoadSprite("BG_Trait_Scale_Degrading");
            var t = trait as IncreasingScale_BuildingTrait;
            var scale = t.targetScale;
            t.explainSprite = null;
            t.explainSpriteB = scale.badSprite;
            t.effectIconSprite = null;
            t.effectOnTop = true;
            t.showValue = true;
            t.hideValueSign = true;
        }
        else if (trait is Eats_CreatureTrait)
        {
            (trait as Eats_CreatureTrait).offsetA = new Vector2(-7f, -7f);
            (trait as Eats_CreatureTrait).explainSprite = SpritesHandler.Instance.GetGeneralIcon("food");
        }
        else if (trait is Tagging_BuildingTrait)
        {
            var t = trait as Tagging_BuildingTrait;
            t.bgSprite = LoadSprite("BG_Trait_Tag");
            t.explainSprite = null;

            var spr = SpritesHandler.Instance.GetGeneralIcon(t.tagName.ToLower());
            if (spr != null)
            {
                t.explainSpriteB = spr;
            }

            t.effectOnTop = true;
            t.showValue = t.Value != 0;
            t.hideValueSign = true;
        }
        else if (trait is TaggingTerrainTrait)
        {
            (trait as TaggingTerrainTrait).bgSprite = LoadSprite("BG_Trait_Tag");
            (trait as TaggingTerrainTrait).explainSprite = null;
            (trait as TaggingTerrainTrait).effectOnTop = true;
            (trait as TaggingTerrainTrait).showValue = (trait as TaggingTerrainTrait).Value != 0;
            (trait as TaggingTerrainTrait).hideValueSign = true;
        }
        else if (trait is ResourceBountyTerrainTrait)
        {
            (trait as ResourceBountyTerrainTrait).bgSprite = LoadSprite("BG_Trait_Tag");
            (trait as ResourceBountyTerrainTrait).explainSprite = null;
            (trait as ResourceBountyTerrainTrait).explainSpriteB = (trait as ResourceBountyTerrainTrait).SpecificIcon;
        }        
        else if (trait is AddedExchange_BuildingTrait)
        {
            (trait as AddedExchange_BuildingTrait).bgSprite = LoadSprite("BG_Trait_AddExchange");
            (trait as AddedExchange_BuildingTrait).offsetA = new Vector2(-8f, 8f);
            (trait as AddedExchange_BuildingTrait).offsetB = new Vector2(8f, -8f);
        }
        else if (trait is CreatureTrait)
        {
            (trait as CreatureTrait).bgSprite = LoadSprite("BG_Trait_Tag");
            (trait as CreatureTrait).explainSprite = null;
        }
        else if (trait is EventTrait)
        {
            var t = (trait as EventTrait);
            t.bgSprite = LoadSprite("BG_Trait_Tag");
            t.explainSprite = null;
            t.explainSpriteB = LoadSprite(string.Format("Trait_Event_{0}", t.eventTag));
        }
        else if (trait is TerrainTrait)
        {
            var t = (trait as TerrainTrait);
            t.bgSprite = LoadSprite("BG_Trait_Tag");
            t.maskSprite = LoadSprite("BG_Trait_Tag Border");
            t.explainSprite = LoadSprite("TraitTerrain_" + t.name.Split('_')[0]);
        }
        else if (trait is ResourceTrait)
        {
            (trait as ResourceTrait).bgSprite = LoadSprite("BG_Trait_Tag");
            (trait as ResourceTrait).explainSprite = LoadSprite((trait as ResourceTrait).name + "");
        }

        SetDirty(trait);
    }
    #endregion

    #region Achievements
    public static void ReadAchievements()
    {
        SetupDicts();

        var achievementDict = new Dictionary<string, AchievementDefinition>();
        foreach (AchievementDefinition achiDef in DataLoader.LoadAllAchievementDefinitions())
        {
            if (achiDef.key != null)
            {
                achievementDict[achiDef.key] = achiDef;
            }
        }

        var csvGrid = CSVReader.ReadFile("DesignData/Achievements - Data");

        Debug.LogWarning(string.Format("N Achievements: {0}", csvGrid.GetLength(0)));
        for (int i = 1; i < csvGrid.GetLength(0); i++)
        {
            string key = csvGrid[i, 0];
            if (key.IsNullOrEmpty())
            {
                continue;
            }
            Debug.LogWarning("Reading design data for Achievement " + key + "");

            AchievementDefinition achiDef = null;
            if (achievementDict.ContainsKey(key))
            {
                achiDef = achievementDict[key];

                achiDef.key = key;
                achiDef.enabled = ParseBool(csvGrid[i, 1]);
                if (achiDef.enabled)
                {
                    string logicString = csvGrid[i, 2];
                    if (logicString.IsNullOrEmpty())
                    {
                        achiDef.logic = AchievementCheckLogic.Stats;
                    }
                    else
                    {
                        achiDef.logic = (AchievementCheckLogic)System.Enum.Parse(typeof(AchievementCheckLogic), logicString);
                    }

                    if (achiDef.logic != AchievementCheckLogic.Stats)
                    {
                        achiDef.TargetValue = ParseInt(csvGrid[i, 3]);
                    }

                    int UNLOCK_TRIGGER_START = 13;
                    if (!csvGrid[i, UNLOCK_TRIGGER_START + 1].IsNullOrEmpty())
                    {
                        ReadUnlockTrigger(achiDef.unlockTrigger, UNLOCK_TRIGGER_START, csvGrid, i, 2);
                    }



                    achiDef.hidden = (csvGrid[i, 23] == "y");
                    achiDef.checkAtWin = (csvGrid[i, 24] == "x");
                }

                SetDirty(achiDef);
            }
        }

        SaveAssets();
    }
    #endregion

    #region Generate Traits
    static bool SKIP_EXPANSIONS = true;
    public static bool FORCE_SINGLE_TOOLS = true;
    public static bool EXPAND_RES_TRAITS = true;
    static List<ResourceTrait> relatedTraits = new List<ResourceTrait>();
    #endregion

    #region Generate Events
    static bool GENERATE_NEW_EVENTS = false;

    static bool cleanupDestroyEventLogics = true;

    static List<EventConstraint> wantedConstraints = new List<EventConstraint>();
    static List<EventEffect> wantedEffects = new List<EventEffect>();
    static string CHECK_cssThreatRangesResult = "";
    static List<EventSelector> wantedSelectors = new List<EventSelector>();
    #endregion

    #region PIP TRAITS
    static bool generatingPipTraits = false;
    static string traitGenerationPath = "Assets/Resources/GameElementDefinitions/TraitDefinitions/BuildingTraits/";
    #endregion

    #region Labels
    static bool generatingLabels = false;
    #endregion

    #region Helpers
    public static float ParseFloat(string value)
    {
        try
        {
            return value.IsNullOrEmpty() ? 0 : float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            Debug.LogError("ParseFloat could not parse value: '" + value + "'");
            throw e;
        }
    }

    public static int ParseInt(string value)
    {
        try
        {
            return value.IsNullOrEmpty() ? 0 : int.Parse(value);
        }
        catch (Exception e)
        {
            Debug.LogError("ParseInt could not parse value: '" + value + "'");
            throw e;
        }
    }

    public static bool ParseBool(string value, bool dashIsFalse = true)
    {
        if (dashIsFalse)
        {
            if (value == "-")
            {
                return false;
            }
        }

        return !string.IsNullOrEmpty(value);
    }

    static void ReadBuildingUnlockTrigger(BuildingDefinition bDef, int START_INDEX, string[,] csvGrid, int i)
    {
        var unlockDirective = csvGrid[i, START_INDEX + 1].ToLower();
        bDef.UnlockData_Reset();

        if (unlockDirective == "start")
        {
            bDef.UnlockData_Start();
        }
        else if (unlockDirective == "prereq")
        {
            bDef.UnlockData_Start();
        }
        else if (unlockDirective == "with")
        {
            BuildingDefinition prereqB = building_dict.SafeGet(csvGrid[i, START_INDEX + 2].ToLower());
            bDef.UnlockData_With(prereqB);
        }
        else
        {
            ReadUnlockTrigger(bDef.unlockTrigger, START_INDEX, csvGrid, i, 1);
        }
    }

    static void ReadEventUnlockTrigger(EventDefinition eDef, int START_INDEX, string[,] csvGrid, int i)
    {
        var unlockDirective = csvGrid[i, START_INDEX + 1].ToLower();
        eDef.UnlockData_Reset();

        if (unlockDirective == "start")
        {
            eDef.UnlockData_Start();
        }
        else if (unlockDirective == "withchain")
        {
            eDef.unlockedWithChain = true;
        }
        else if (unlockDirective == "afterchain")
        {
            eDef.unlockedFromChain = true;
        }
        else
        {
            ReadUnlockTrigger(eDef.unlockTrigger, START_INDEX, csvGrid, i, 1);
        }
    }

    static void ReadUnlockTrigger(UnlockTrigger unlockTrigger, int START_INDEX, string[,] csvGrid, int i, int n_triggers)
    {
        unlockTrigger.statisticTargets.Clear();

        unlockTrigger.unlockAtEnd = ParseBool(csvGrid[i, START_INDEX]);

        string tempScope = csvGrid[i, START_INDEX + 1];

        for (int sti = 0; sti < n_triggers; sti++) // Up too N statistics to specify for an achievement
        {
            StatisticTarget st = new StatisticTarget();
            int STAT_START = START_INDEX + 2;
            string statType = csvGrid[i, STAT_START + sti * 4];
            if (statType == "")
            {
                continue;
            }

            try
            {
                st.type = (StatisticType)Enum.Parse(typeof(StatisticType), statType, true);
            }
            catch  // No more statTypes specified
            {
                break;
            }

            try
            {
                st.scope = (StatisticScope)Enum.Parse(typeof(StatisticScope), tempScope, true);
            }
            catch
            {

            }

            GameDefinitionType parameterType = GameDefinitionType.NONE;
            string statTarget = csvGrid[i, STAT_START + 1 + sti * 4];
            if (statTarget.ToLower() != "total")
            {
                int statID = 0;
                switch (st.type)
                {
                    case StatisticType.C_BUILDINGS_CURRENT:
                    case StatisticType.N_BUILDINGS_BUILT:
                    case StatisticType.N_BUILDINGS_RUINED:
                    case StatisticType.N_BUILDINGS_RESEARCHED:
                        parameterType = GameDefinitionType.BuildingDefinition;
                        statID = building_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_CREATURES_CURRENT:
                        parameterType = GameDefinitionType.CreatureDefinition;
                        statID = creature_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_PIP_SS_CURRENT:
                    case StatisticType.N_PIP_SS_ADDED:
                        parameterType = GameDefinitionType.CSSDefinition;
                        statID = creature_ss_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_TERRAINS_FREE:
                    case StatisticType.C_TERRAINS_CURRENT:
                        parameterType = GameDefinitionType.TerrainDefinition;
                        statID = terrain_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_BUILDING_SS_CURRENT:
                    case StatisticType.N_BUILDING_SS_ADDED:
                        parameterType = GameDefinitionType.BSSDefinition;
                        statID = building_ss_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_SCALE:
                    case StatisticType.C_DEFENSE:
                        parameterType = GameDefinitionType.ScaleDefinition;
                        statID = scales_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.C_RESOURCES_CURRENT:
                    case StatisticType.N_RESOURCES_PRODUCED:
                        parameterType = GameDefinitionType.ResourceType;
                        statID = resource_dict.SafeGet(statTarget.ToLower()).ID;
                        break;
                    case StatisticType.N_EVENTS_PREDICTED:
                    case StatisticType.N_EVENTS_PREVENTED:
                    case StatisticType.N_EVENTS_ARRIVED:
                        parameterType = GameDefinitionType.EventDefinition;
                        statID = event_dict.SafeGet(statTarget).ID;
                        break;
                }
                if (parameterType != GameDefinitionType.NONE)
                {
                    statTarget = GameElementDefinition.ToUEID_STATIC(parameterType, statID);
                }
            }
            st.parameter = statTarget;

            string statValue = csvGrid[i, STAT_START + 2 + sti * 4];
            if (statValue != "" && statValue.Contains("%"))
            {
                st.isPercentage = true;
                statValue = statValue.Replace("%", "");
            }
            else
            {
                st.isPercentage = false;
            }
            st.targetValue = ParseInt(statValue);
            var invertedCond = csvGrid[i, STAT_START + 3 + sti * 4];
            st.invertedCondition = !string.IsNullOrEmpty(invertedCond);
            unlockTrigger.statisticTargets.Add(st);
        }
    }
    #endregion
}
