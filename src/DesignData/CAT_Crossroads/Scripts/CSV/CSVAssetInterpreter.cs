using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Cat;
using Debug = Cat.Debug;

#if UNITY_EDITOR
using UnityEditor;
#endif

public partial class CSVAssetInterpreter
{
    static Dictionary<string, ResourceType> 				resource_dict;             
    static Dictionary<string, ResourceTrait> 				resource_trait_dict;           
    static Dictionary<string, CreatureDefinition> 			creature_dict;             
    static Dictionary<string, BuildingDefinition> 			building_dict;             
    static Dictionary<string, BuildingTrait> 				building_trait_dict;           
    static Dictionary<string, EventClass> 					eclasses_dict;             
    static Dictionary<string, ScaleDefinition> 				scales_dict;               
    static Dictionary<string, OutStructureDefinition> 		outstructs_dict;           
    static Dictionary<string, TerrainDefinition> 			terrain_dict;              
    static Dictionary<string, TerrainTrait> 				terrain_trait_dict;            
    static Dictionary<string, BuildingSpecialStateDefinition> 	building_ss_dict;      
    static Dictionary<string, CreatureSpecialStateDefinition> 	creature_ss_dict;      
    static Dictionary<string, TraitDefinition> 				traits_dict;               
    static Dictionary<string, JobDefinition> 				job_dict;                  
    static Dictionary<string, MorphDefinition> 				morph_dict;                
    static Dictionary<string, VipDefinition> 				vip_dict;                  
    static Dictionary<string, RaceDefinition> 				race_dict;                 
    static Dictionary<string, ClassDefinition> 				class_dict;                
    static Dictionary<string, ElderDefinition> 				elder_dict;                
    static Dictionary<string, EventDefinition> 				event_dict;                
	static Dictionary<string, MechanicDefinition> 			mechanic_dict;             
	static Dictionary<string, GodDefinition> 				gods_dict;                 

	static Dictionary<string, LabelDefinition> 				labels_dict; 
	static Dictionary<string, RuleDefinition> 				rules_dict;                

	static string eventSelectNumber = "" ;
	static string eventSelectCondition = "" ;
	static string eventSelectType = "" ;
	static string eventSelectSubtype = "" ;
	static string eventSelectName = "" ;
	static string eventSelectBonus = "" ;
	static string eventSelectMinTargets = "" ;
	static string eventEffectTiming = "" ;
	static string eventEffectTarget = "" ;
	static string eventEffectType = "" ;
	static string eventEffectSubtype = "" ;
	static string eventEffectStrength = "" ;
	static string eventEffectParam1 = "" ;
	static string eventEffectParam2 = "" ;
	static string eventEffectBonus = "" ;
	static string eventDataConstraints = "" ;
	static string eventConstraintType = "" ;
	static string eventConstraintValue = "" ;
	static string eventConstraintMinTargets = "" ;
	static string eventConstraintMinPips = "" ;
	static string eventConstraintPreferredPips = "" ;

	static string scaleStr_1 = "" ;
	static float scalechange_value_1 = 0f ;
	static bool scaleBonus_1 = false;
	static string scaleStr_2 = "" ;
	static float scalechange_value_2 = 0f ;
	static bool scaleBonus_2 = false;


	public static void ParseDefSelector( GameDefSelector selector, string type, string name )
	{
		GameElementDefinition return_def = null;
		switch ( type )
		{
			case "building":
				if (name == "target")
				{
					selector.TargetFromBuildingSelection = true;
				}
				else
				{
					selector.TargetFromBuildingSelection = false ;
					return_def = building_dict[name] ;
				}
				break;
			case "resource":
				if (name == "target")
				{
					selector.TargetFromBuildingSelection = true ;
					selector.TargetIsResOutput = true ;
				}
				else
				{
					selector.TargetFromBuildingSelection = false ;
					selector.TargetIsResOutput = false ;
					return_def = resource_dict[name] ;
				}
				break;
			case "creature":
				return_def = creature_dict[name] ;
				break;
			case "race":
				return_def = race_dict["race_" + name] ;
				break;
			case "css":
				return_def = creature_ss_dict["css_" + name];
				break;
			case "bss":
				return_def = building_ss_dict["bss_" + name];
				break;
		}

		if ( return_def != null)
		{
			selector.TargetDefinitions = new GameElementDefinition[] { return_def };
		}
		else
		{
			selector.TargetDefinitions = null;
		}
	}

	private static string Get(string[,] csvGrid, int i, CSS_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadCSS()
	{
		SetupDicts();

		string[,] csvGrid = CSVReader.ReadFile("DesignData/SpecialStates - CSS");

		for (int i = 1; i < csvGrid.GetLength(0) ; i++)
		{
			if (string.IsNullOrEmpty(Get(csvGrid, i, CSS_LABEL.NAME)) ) continue;

			string CSSName = Get(csvGrid, i, CSS_LABEL.NAME);
			CSSName = "css_" + CSSName;
			CSSName = CSSName.ToLower();
			if (!creature_ss_dict.ContainsKey(CSSName)) {
				Debug.LogWarning("No data found for CSS " + CSSName);
				continue;
			}
			Debug.LogWarning("Reading design data for CSS " + CSSName );

			var cssDef = creature_ss_dict[CSSName];

			cssDef.expansion = StringToGameExpansion(Get(csvGrid, i, CSS_LABEL.EXPANSION)) ;
			cssDef.DefaultTurnsDuration.Set(cssDef, ParseInt(Get(csvGrid, i, CSS_LABEL.DURATION)));
			cssDef.lastsForever = (int)cssDef.DefaultTurnsDuration == 0 ;
			cssDef.willKillAtEnd = ParseInt(Get(csvGrid, i, CSS_LABEL.WILLDIE)) > 0 ;
			cssDef.alignment = EnumUtils.Parse<Alignment>(Get(csvGrid, i, CSS_LABEL.ALIGNMENT));
			cssDef.cannotWork = false ;
			cssDef.unruly = false;
			string cantWork = Get(csvGrid, i, CSS_LABEL.CANNOTWORK);
			switch (cantWork)
			{
				case "UNRULY" :
					cssDef.unruly = true ;
					break;
				default :
					cssDef.cannotWork = ParseInt(cantWork) > 0 ;
					break;
			}
			cssDef.cannotMove = ParseInt(Get(csvGrid, i, CSS_LABEL.CANNOTMOVE)) > 0 ;
			cssDef.visualPriority = ParseInt(Get(csvGrid, i, CSS_LABEL.VISUAL_PRIORITY));
			cssDef.traitTag = Get(csvGrid, i, CSS_LABEL.TRAIT_TAG);
			cssDef.overridenByTag = Get(csvGrid, i, CSS_LABEL.OVERRIDEN_BY_TAG);

			string scaleString = Get(csvGrid, i, CSS_LABEL.SCALE_AFFECTED).ToLower() ;
			if (scaleString != "") {
				int val = ParseInt(Get(csvGrid, i, CSS_LABEL.SCALE_BONUS));
				cssDef.producedScaleGem = new Resource(resource_dict.SafeGet(scaleString + "_gem"), val) ;
			}

			SetDirty(cssDef);
		}
		SaveAssets();	
	}
	public static void SetDirty( UnityEngine.Object o )
	{
#if UNITY_EDITOR
		EditorUtility.SetDirty(o);
#endif
	}
	public static void SaveAssets()
	{
#if UNITY_EDITOR
		AssetDatabase.SaveAssets();
#endif
	}
	public static void DisplayProgressBar( string title, string info, float length)
	{
#if UNITY_EDITOR
		EditorUtility.DisplayProgressBar(title, info, length);
#endif
	}
	public static void ClearProgressBar()
	{
#if UNITY_EDITOR
		EditorUtility.ClearProgressBar();
#endif
	}

	// BSS ---------------------------------
	private static string Get(string[,] csvGrid, int i, BSS_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadBSS()
	{
		SetupDicts();

		string[,] csvGrid = CSVReader.ReadFile("DesignData/SpecialStates - BSS");

		for (int i = 1; i < csvGrid.GetLength(0) ; i++)
		{
			string BSSName = Get(csvGrid, i, BSS_LABEL.NAME);
			if (string.IsNullOrEmpty(BSSName))
			{
				continue;
			}

			BSSName = "bss_" + BSSName;
			BSSName = BSSName.ToLower();

			if (!building_ss_dict.ContainsKey(BSSName)) {
				Debug.LogWarning("No data found for BSS " + BSSName);
				continue;
			}
			Debug.LogWarning("Reading design data for BSS " + BSSName );

			var bssDef = building_ss_dict[BSSName];

			bssDef.expansion = StringToGameExpansion(Get(csvGrid, i, BSS_LABEL.EXPANSION)) ;
			bssDef.alignment = EnumUtils.Parse<Alignment>(Get(csvGrid, i, BSS_LABEL.ALIGNMENT));
			bssDef.defaultTurnsDuration = ParseInt(Get(csvGrid, i, BSS_LABEL.DURATION));
			bssDef.damagePerTurn = ParseInt(Get(csvGrid, i, BSS_LABEL.DAMAGE));
			bssDef.affectsProductions = ParseInt(Get(csvGrid, i, BSS_LABEL.AFFECTS_PRODUCTIONS)) > 0 ;
			bssDef.affectsDwellings = ParseInt(Get(csvGrid, i, BSS_LABEL.AFFECTS_DWELLINGS)) > 0 ;
			bssDef.affectsOnlySusceptibles = ParseInt(Get(csvGrid, i, BSS_LABEL.AFFECTS_SUSCEPTIBLE)) > 0 ;
			bssDef.productionBlocked = ParseInt(Get(csvGrid, i, BSS_LABEL.PRODBLOCKED)) > 0 ;
			bssDef.productionHalved = ParseInt(Get(csvGrid, i, BSS_LABEL.PRODHALVED)) > 0 ;
			bssDef.allPipsBlocked = ParseInt(Get(csvGrid, i, BSS_LABEL.ALLPIPS_BLOCKED)) > 0 ;
			bssDef.growthBlocked = ParseInt(Get(csvGrid, i, BSS_LABEL.GROWTH_BLOCKED)) > 0 ;
			bssDef.dwellingBlocked = ParseInt(Get(csvGrid, i, BSS_LABEL.DWELLING_BLOCKED)) > 0 ;
			bssDef.assignedCSS = null ;

			string linkCssString = Get(csvGrid, i, BSS_LABEL.ADDS_CSS).ToLower() ;
			if (linkCssString != "x") {
				bssDef.assignedCSS = creature_ss_dict.SafeGet("css_" + linkCssString) ;
			}

			string expansionString = Get(csvGrid, i, BSS_LABEL.EXPANDS);
			switch (expansionString)
			{
				case "n":
					bssDef.expandsToNeighs = false;
					bssDef.movesToNeighs = false ;
					break;
				case "y":
					bssDef.expandsToNeighs = true;
					bssDef.movesToNeighs = false ;
					break;
				case "moving":
					bssDef.expandsToNeighs = false;
					bssDef.movesToNeighs = true ;
					break;
			}

			bssDef.affectsTerrains = false;
			if (Get(csvGrid, i, BSS_LABEL.EXPANDS_TERRAIN) != "-")
				bssDef.affectsTerrains = true;

			bssDef.visualPriority = ParseInt(Get(csvGrid, i, BSS_LABEL.VISUAL_PRIORITY));

			bssDef.traitTag = Get(csvGrid, i, BSS_LABEL.TRAIT_TAG);
			bssDef.overridenByTag = Get(csvGrid, i, BSS_LABEL.OVERRIDEN_BY_TAG);

			bssDef.RemovalCost = new ActionCost();
			string curingString = Get(csvGrid, i, BSS_LABEL.CURING).ToLower();
			if (curingString != "x")
			{
				int val = ParseInt(curingString.Split('-')[0]);
				string curingRes = curingString.Split('-')[1];
				bssDef.RemovalCost.Turns = 1;
				bssDef.RemovalCost.Resources = new List<Resource>() {
					new Resource(resource_dict.SafeGet(curingRes), val)
				} ;
			}

			string scaleString = Get(csvGrid, i, BSS_LABEL.SCALE_AFFECTED).ToLower() ;
			if (scaleString != "") {
				int val = ParseInt(Get(csvGrid, i, BSS_LABEL.SCALE_BONUS));
				bssDef.producedScaleGem = new Resource(resource_dict.SafeGet(scaleString + "_gem"), val) ;
			}

			SetDirty(bssDef);
		}
		SaveAssets();		
	}

	// ELDERS
	private static string Get(string[,] csvGrid, int i, ELDER_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadElders()
	{
		SetupDicts();

		string[,] csvGrid = CSVReader.ReadFile("DesignData/Elders - Elders");

		for (int i = 2; i < csvGrid.GetLength(0) ; i++)
		{
			string CSSName = Get(csvGrid, i, ELDER_LABEL.KEY);
			CSSName = "elder_" + CSSName;
			CSSName = CSSName.ToLower();
			if (!elder_dict.ContainsKey(CSSName)) {
				Debug.LogWarning("No data found for Elder " + CSSName);
				continue;
			}
			Debug.LogWarning("Reading design data for Elder " + CSSName );

			var elderDef = elder_dict[CSSName];

			elderDef.expansion = StringToGameExpansion(Get(csvGrid, i, ELDER_LABEL.EXPANSION)) ;
			elderDef.sorting = ParseInt(Get(csvGrid, i, ELDER_LABEL.SORTING));
			elderDef.elderName = Get(csvGrid, i, ELDER_LABEL.NAME) ;

			SetDirty(elderDef);
		}
		FixUIDs<ElderDefinition>(elder_dict);
		SaveAssets();	
	}

	// LABELS
	private static string Get(string[,] csvGrid, int i, LABEL_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadLabels()
	{
		SetupDicts();

		string[,] csvGrid = CSVReader.ReadFile("DesignData/Traits - Labels");

		for (int i = 1; i < csvGrid.GetLength(0) ; i++)
		{
		
			string key = Get(csvGrid, i, LABEL_LABEL.NAME) ;
			string origKey = key;
			if (key == null || key.Trim() == string.Empty)
				continue;

			key = "label_" + key;
			key = key.ToLower();

			if (!labels_dict.ContainsKey(key)) {
				continue;
			}
			Debug.Log("Reading design data for Label " + key );

			var labelDef = labels_dict[key];

			labelDef.ID = Int32.Parse( Get(csvGrid, i, LABEL_LABEL.ID) ) ;

			labelDef.expansion = StringToGameExpansion(Get(csvGrid, i, LABEL_LABEL.EXPANSION)) ;
			if (labelDef.TagAssignment.Trait != null)
			{
				if (labelDef.expansion == GameExpansion.NONE)
				{
					labelDef.TagAssignment.Trait.expansion = labelDef.expansion; 
				}
				SetDirty(labelDef);
				SetDirty(labelDef.TagAssignment.Trait);
			
			}

			if (!labelDef.MatchesExpansions)
			{
				SetDirty(labelDef);
				continue;
			}


			labelDef.TagLinkType = (TagLinkType)Enum.Parse(typeof(TagLinkType), Get(csvGrid, i, LABEL_LABEL.TYPE), true) ;
			string alignement = Get(csvGrid, i, LABEL_LABEL.ALIGNMENT) ;
			labelDef.Hidden = alignement == "HIDDEN" ;
			if (labelDef.Hidden)
			{
				alignement = "Neutral";
			}

			if (labelDef.Hidden)
			{
				labelDef.shownInAgepedia = false;
			}
			else
			{
				labelDef.shownInAgepedia = true;
			}

			labelDef.LabelAlignment = (LabelAlignment)Enum.Parse(typeof(LabelAlignment), alignement, true) ;
			labelDef.Priority = int.Parse( Get(csvGrid, i, LABEL_LABEL.PRIORITY) ) ;

			generatingLabels = true;
			string oldTgtPath = traitGenerationPath;
			traitGenerationPath = traitGenerationPath.Replace("BuildingTraits", "CreatureTraits");

			TraitDefinition labeledTrait = RegenerateTrait(new String[] {"Tag", "", origKey, "", ""});

			generatingLabels = false;
			traitGenerationPath = oldTgtPath;
			// trait generation
			string tagLogic = Get(csvGrid, i, LABEL_LABEL.LOGIC);

			generatingLabels = true;
			oldTgtPath = traitGenerationPath;
			traitGenerationPath = traitGenerationPath.Replace("BuildingTraits", "CreatureTraits");
			var tag = (ParameterizableTraitDefinition)RegenerateTrait(new String[] {tagLogic, "", tagLogic == "Tag" ? origKey : "", "", ""});

			generatingLabels = false;
			traitGenerationPath = oldTgtPath;

			tag.AlwaysHidden = labelDef.Hidden;
			var level = ParseInt(Get(csvGrid, i, LABEL_LABEL.LEVEL));
			var parsubset = Get(csvGrid, i, LABEL_LABEL.PARSUBSET);
			var parSubsetDefs = ParseSubset(tag, tag.TargetDefType, parsubset);

			// mechanic
			AddToMechanic(Get(csvGrid, i, LABEL_LABEL.MECHANIC_EXTRA), labelDef);
			tag.UnlockingMechanic = null; // from csv
			labeledTrait.UnlockingMechanic = labelDef.UnlockingMechanic;

			labelDef.TagAssignment = new TagAssignment()
			{
				Trait = tag,
				Level = level,
				OptionsSubset = parSubsetDefs, // only on given defs
			} ;

			int foundLabels = 0;
			int foundTags = 0;
			foreach (var curEventDef in event_dict.Values)
			{
				if (!curEventDef.MatchesExpansions)
				{
					continue;
				}

				// look for a source
				if (ListUtilities.HasElements(curEventDef.TagAssignments))
				{
					foreach (var tagAss in curEventDef.TagAssignments)
					{
						if (tagAss.Trait == null)
							continue;
						if ((tagAss.Trait as LabelTraitDefinition).LabelDef == labelDef)
						{
							foundLabels ++ ;
						}
					}
				}
					
				// look for a user
				EventLogic eventLogicObj = curEventDef.EventLogicPrefab ;

				if (eventLogicObj == null) 
				{
					UnityEngine.Debug.LogError("No event logic prefab go for " + curEventDef.name);
					continue;
				}

				PipoEventSelector[] selectors = eventLogicObj.GetComponentsInChildren<PipoEventSelector>();
				foreach (var curSel in selectors)
				{
					if (curSel.pipSelectionFilters.onlyWithTags.SafeContains(tag))
					{
						// yep we use it
						foundTags ++;
					}
				}
			}

			if (foundLabels == 0 && labelDef.TagLinkType == TagLinkType.NONE)
			{
				UnityEngine.Debug.LogWarning("Label " + labelDef.name + " has no events ADDING it. Removed.");
				labelDef.expansion = GameExpansion.NONE;
			}
			else if (foundTags == 0 && labelDef.TagLinkType == TagLinkType.NONE)
			{
				UnityEngine.Debug.Log("Label " + labelDef.name + " has no events USING it. May be fine.");
			}

			SetDirty(labelDef);
			SetDirty(labeledTrait);
		}
		SaveAssets();		
	}

	// RULES
	private static string Get(string[,] csvGrid, int i, RULE_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadRules()
	{
		SetupDicts();

		string[,] csvGrid = CSVReader.ReadFile("DesignData/Rules - Rules");

		for (int i = 2; i < csvGrid.GetLength(0) ; i++)
		{
			string RuleName = Get(csvGrid, i, RULE_LABEL.KEY);
			RuleName = "rule_" + RuleName;
			RuleName = RuleName.ToLower();
			if (!rules_dict.ContainsKey(RuleName)) {
				Debug.LogWarning("No data found for Rule " + RuleName);
				continue;
			}
			Debug.LogWarning("Reading design data for Rule " + RuleName );

			var ruleDef = rules_dict[RuleName];

			ruleDef.expansion = StringToGameExpansion(Get(csvGrid, i, RULE_LABEL.EXPANSION)) ;

			SetDirty(ruleDef);
		}
		SaveAssets();	
	}

	private static string Get(string[,] csvGrid, int i, MECHANIC_LABEL l)
	{
		return csvGrid[i,(int)l];
	}

	public static void ReadMechanics()
	{
		SetupDicts();

		// reset 
		foreach (var mech in mechanic_dict)
		{
			mech.Value.expansion = GameExpansion.NONE;
		}

		string debugText = "MECHANICS\n\n";

		string[,] csvGrid = CSVReader.ReadFile("DesignData/Mechanics - Mechanics");

		for (int i = 1; i < csvGrid.GetLength(0) ; i++)
		{
			string key = Get(csvGrid, i, MECHANIC_LABEL.KEY);
			if (string.IsNullOrEmpty(key))
			{
				continue;
			}
			key = "mechanic_" + key;
			key = key.ToLower();

			if (!mechanic_dict.ContainsKey(key)) {
				continue;
			}
			Debug.LogWarning("Reading design data for Mechanic " + key );

			var mechanicDef = mechanic_dict[key];

			mechanicDef.ID = ParseInt(Get(csvGrid, i, MECHANIC_LABEL.ID)) ;
			mechanicDef.expansion = StringToGameExpansion(Get(csvGrid, i, MECHANIC_LABEL.EXPANSION)) ;
			if (mechanicDef.expansion == GameExpansion.NONE)
			{
				mechanicDef.ID = 10000;
			}
				
			string unlockMode = Get(csvGrid, i, MECHANIC_LABEL.UNLOCK_MODE);
			mechanicDef.CanBeUnlocked = unlockMode.Contains("Memories");
			mechanicDef.IsImportantMechanic = unlockMode.Contains("Extra") || unlockMode.Contains("Gameplay") ;
			mechanicDef.unlockTrigger.unlockAtEnd = mechanicDef.CanBeUnlocked;

			string autoSortStr = Get(csvGrid, i, MECHANIC_LABEL.AUTO_SORT);
			if (autoSortStr == "start")
			{
				mechanicDef.AutoSort = 0;
				mechanicDef.unlockedFromStart= true;
			}
			else
			{
				mechanicDef.AutoSort = ParseInt(autoSortStr) ;
				mechanicDef.unlockedFromStart= false;
			}
			mechanicDef.CanBeUnlocked = mechanicDef.AutoSort > 0;

			int eaSortParsed = ParseInt(Get(csvGrid, i, MECHANIC_LABEL.EA_SORT));
			string eaGroup   = Get(csvGrid, i, MECHANIC_LABEL.EA_GROUP);

			mechanicDef.EASorting = eaSortParsed; // no need to be clever
			mechanicDef.EAGroup = eaGroup; // no need to be clever

			mechanicDef.IsSilent = false;
			mechanicDef.UnlockingIconType = GameDefinitionType.MechanicDefinition;
			if (unlockMode.Contains("Events"))
			{
				mechanicDef.UnlockingIconType = GameDefinitionType.EventDefinition;
			}

			foreach (var unlockedDef in Get(csvGrid, i, MECHANIC_LABEL.RELATED_DEF).Split(','))
			{
				if (unlockedDef == "BuildingDefinition")
				{
					mechanicDef.UnlockingIconType = GameDefinitionType.BuildingDefinition;
					mechanicDef.IsSilent = true;
				}
				else if (unlockedDef == "CreatureDefinition")
				{
					mechanicDef.UnlockingIconType = GameDefinitionType.CreatureDefinition;
					mechanicDef.IsSilent = true;
				}
				else if (unlockedDef.StartsWith("Terrain"))
				{
					var terrainDef = terrain_dict.SafeGet(unlockedDef.Replace("Terrain:", "").ToLower()) as TerrainDefinition;
					AddToMechanic(mechanicDef, terrainDef);

					if (terrain_dict.ContainsKey(unlockedDef.Replace("Terrain:", "").ToLower() + "_outer"))
					{
						var outerTerDef = terrain_dict.SafeGet(unlockedDef.Replace("Terrain:", "").ToLower() + "_outer") as TerrainDefinition;
						if (outerTerDef)
						AddToMechanic(mechanicDef, outerTerDef);
					}

					mechanicDef.UnlockingIconType = GameDefinitionType.TerrainDefinition;
					mechanicDef.IsSilent = true;
				}
				else if (unlockedDef.StartsWith("CSS:"))
				{
					var cssDef = creature_ss_dict.SafeGet(unlockedDef.Replace("CSS:", "css_").ToLower()) as CreatureSpecialStateDefinition ;
					AddToMechanic(mechanicDef, cssDef);
					mechanicDef.UnlockingIconType = GameDefinitionType.CSSDefinition;
					mechanicDef.IsSilent = true;
				}
				else if (unlockedDef.StartsWith("BSS:"))
				{
					var bssDef = building_ss_dict.SafeGet(unlockedDef.Replace("BSS:", "bss_").ToLower()) as BuildingSpecialStateDefinition ;
					AddToMechanic(mechanicDef, bssDef);
					mechanicDef.UnlockingIconType = GameDefinitionType.BSSDefinition;
					mechanicDef.IsSilent = true;
				}
				else if (unlockedDef.StartsWith("Elder:"))
				{
					var elderDef = elder_dict.SafeGet(unlockedDef.Replace("Elder:", "Elder_").ToLower()) as ElderDefinition ;
					AddToMechanic(mechanicDef, elderDef);
					mechanicDef.UnlockingIconType = GameDefinitionType.ElderDefinition;
					mechanicDef.IsSilent = true;
				}
			}


			// SORT ====
			List<GameElementDefinition> allDefs = mechanicDef.UnlockedElements.ToList();
			allDefs.RemoveWhere(x => x == null);
			allDefs.RemoveWhere(x => x.unlockedFromStart);

			allDefs.SortBy(x =>
			{
				int cat = 0;
				switch (x.DefType)
				{
					case GameDefinitionType.MechanicDefinition:
						cat = 100;break;
					case GameDefinitionType.ElderDefinition:
						cat = 200;break;
					case GameDefinitionType.TerrainDefinition:
						cat = 300;break;
					case GameDefinitionType.BSSDefinition:
						cat = 320;break;
					case GameDefinitionType.CSSDefinition:
						cat = 340;break;
					case GameDefinitionType.ResourceType:
						cat = 400;break;
					case GameDefinitionType.CreatureDefinition:
						cat = 500;break;
					case GameDefinitionType.ClassDefinition:
						cat = 510;break;
					case GameDefinitionType.RaceDefinition:
						cat = 520;break;
					case GameDefinitionType.JobDefinition:
						cat = 550;break;
					case GameDefinitionType.BuildingDefinition:
						cat = 600;break;
					case GameDefinitionType.VIPDefinition:
						cat = 700;break;
					case GameDefinitionType.EventDefinition:
						cat = 700;break;
					case GameDefinitionType.Trait:
						cat = 800;break;
					case GameDefinitionType.LabelDefinition:
						cat = 801;break;
					case GameDefinitionType.NONE:
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
				return cat * 100 + x.ID;
			});

			// OTHER ===

			foreach (GameElementDefinition gameElem in allDefs)
			{
				gameElem.UnlockingMechanic = mechanicDef ;
			}

			mechanicDef.UnlockedElements = allDefs.ToArray();
			mechanicDef.shownInAgepedia = !mechanicDef.IsSilent;

			SetDirty(mechanicDef);
		}

		// ORDER
		List<MechanicDefinition> mechLeftToSort = mechanic_dict.Values.ToList();
		mechLeftToSort.SortBy(x => x.AutoSort);

		foreach (var mech in mechLeftToSort)
		{
			if (!mech.MatchesExpansions)
				continue;
			debugText += "\n" + mech.AutoSort + "\t" + mech.name.Replace("mechanic_", "") + ":\n" + mech.UnlockedElements.ToJoinedString("", "", "\n") + "\n";
		}

		UnityEngine.Debug.Log(debugText);

		foreach (var mechDef in mechanic_dict)
		{
			var mech = mechDef.Value;
			if (mech.expansion == GameExpansion.NONE && mech.ID == 0)
			{
				UnityEngine.Debug.LogError("UNFOUND MECHANIC: " + mech.name);
			}

			if (mech.expansion == GameExpansion.NONE && mech.ID != 0)
			{
				mech.ID = 0;
				SetDirty(mech);
			}
		}

		// SAVE ===
		SaveAssets();		
	}


	// EVENT TAGS
	private static string Get(string[,] csvGrid, int i, EVENTTAG_LABEL l)
	{
		return csvGrid[i,(int)l];
	}
}
