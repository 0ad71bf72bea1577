/*
 * Central lookup for fonts, sprites and materials assigned in the Inspector, plus loaders that
 * build Resources paths from enum names or strings. Most getters check a static dictionary first,
 * call Resources.Load on a miss and store whatever comes back, null included, so a cached key is
 * loaded at most once per process. Because the caches are static, every instance shares them and
 * they outlive scene changes. GetEffectTypeIcon, GetSpecialStateIcon, GetGeneralIcon and
 * GetBuildingUnlockIcon share one string cache keyed by full path. The remaining methods pack
 * per-renderer index values into colour channels, and Update binds Shift+Q to force one material
 * onto every creature and building renderer.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpritesHandler : MonoBehaviour
{
	/// <summary>
	/// Fallback singleton reference, used only when Game is not ready yet.
	/// </summary>
	private static SpritesHandler _instance;
	public TMP_FontAsset UnicodePixelFont;
	public TMP_FontAsset AccessibleFont;
	public TMP_FontAsset AccessibleFont_UNICODE;
	public TMP_FontAsset OpenDyslexic;
	public TMP_FontAsset PixelartFont_Chinese;
	public TMP_FontAsset AccessibleFont_Chinese;
	public TMP_FontAsset PixelartFont_Japanese;
	public TMP_FontAsset AccessibleFont_Japanese;

	public Sprite emptySprite;

	public Sprite terrainBaseSprite;

	public Sprite ruinsSprite;

	public Sprite todoTraitSprite;
	public Sprite todoResourceSprite;
	public Sprite todoBuildingSprite;

	public Sprite pinnedSprite;
	public Sprite unpinnedUpSprite;
	public Sprite unpinnedDownSprite;

	public Sprite clockWaiting;
	public Sprite clockNow;
	public Sprite clockPast;
	public Sprite clockContinuous;
	public Sprite clockPrevented;

	public Sprite buildingSelectorOptionBG;
	public Sprite typeSelectorOptionBG;

	public Sprite unknownSprite;

	public Sprite achievementSprite;

	[Header("Arrows")]
	public Sprite arrowPointRed;
	public Sprite arrowLineRed, arrowJointRed;
	public Sprite arrowPointGrey;
	public Sprite arrowLineGrey, arrowJointGrey;
	public Sprite arrowPointBlue;
	public Sprite arrowLineBlue, arrowJointBlue;
	public Sprite arrowPointBrown;
	public Sprite arrowLineBrown, arrowJointBrown;
	public Sprite arrowPointBrownLight;
	public Sprite arrowLineBrownLight, arrowJointBrownLight;
	public Sprite arrowPointGreenLight;
	public Sprite arrowLineGreenLight, arrowJointGreenLight;
	public Sprite arrowPointGreenDark;
	public Sprite arrowLineGreenDark, arrowJointGreenDark;
	public Sprite arrowPointWhite;
	public Sprite arrowLineWhite, arrowJointWhite;

	[Header("General UI")]
	public Sprite backIcon;
	public Sprite uiBasicBG;
	public Sprite resDataBGBase, resDataBGBad, resDataBGBlank;
	public Sprite dotSprite;

	[Header("BG UI")]
	public Sprite borderedTabBG;
	public Sprite unborderedTabBG;
	public Sprite borderedAreaBG;
	public Sprite unborderedAreaBG;

	[Header("Vision")]
	public Sprite visionSprite;
	public Sprite yearOff;
	public Sprite yearOn;
	public Sprite luckyEventClassSprite;

	[Header("Threat")]
	public Sprite threatUp;

	[Header("Seen State Icons")]
	public Sprite seenState_Locked;
	public Sprite seenState_ToBeEncountered;
	public Sprite seenState_ToBeExamined;

	[Header("Pip Icons")]
	public Sprite pipIconFull;
	public Sprite pipIconEmpty;
	public Sprite eldIconFull;
	public Sprite eldIconEmpty;
	public Sprite pipDeadIcon;
	public Sprite pipDisappearIcon;
	public Sprite pipCSSIcon;
	public Sprite pipChildIcon;
	public Sprite pipAdultIcon;

	/// <summary>
	/// Upper bound for chin indices; GetChinSprite clamps anything at or above it to MAX_RND_CHINS
	/// - 1.
	/// </summary>
	public static int MAX_RND_CHINS = 5;
	public static int MAX_RND_HAIRS = 10;
	/// <summary>
	/// Static caches like this one are shared by all instances and keep null entries for sprites
	/// that failed to load, so a missing asset is not searched for again.
	/// </summary>
	static Dictionary<EventTag, Sprite> EventTag_cache = new Dictionary<EventTag, Sprite>();

	[Header("Action Icons")]
	public Sprite buildingActionIcon;
	public Sprite repairingActionIcon;
	public Sprite dismantlingActionIcon;
	public Sprite hitpointsActionIcon;

	[Header("Res Icons")]
	public Sprite researchIcon;
	public Sprite researchLargeIcon;

	[Header("Mini UI")]
	public Sprite defaultMiniUI;
	public Sprite goodMiniUI;
	public Sprite badMiniUI;

	[Header("Traits")]
	public Sprite traitGrid_Self;
	public Sprite traitGrid_TrisH;
	public Sprite traitGrid_TrisV;
	public Sprite traitGrid_Square;
	public Sprite traitGrid_Cross;
	public Sprite traitGrid_LineH;
	public Sprite traitGrid_LineV;
	public Sprite traitGrid_Diagonal;
	public Sprite traitGrid_L;
	public Sprite traitGrid_D;
	public Sprite traitGrid_U;
	public Sprite traitGrid_R;
	public Sprite traitGrid_TrisAllH;
	public Sprite traitGrid_TrisAllV;
	public Sprite traitGrid_CrossAll;
	public Sprite traitGrid_Global;

	[Header("Production")]
	public Sprite prodArrow_Products, prodArrow_Creatures, prodArrow_Scales;
	public Sprite prodArrow_Lowering;
	public Sprite prodBar_Products, prodBar_Creatures, prodBar_Scales;
	public Sprite prodTicks_2, prodTicks_3;

	static Dictionary<BuildingType, Sprite> BuildingType_cache = new Dictionary<BuildingType, Sprite>();
	static Dictionary<BuildingType2, Sprite> BuildingType2_cache = new Dictionary<BuildingType2, Sprite>();

	static Dictionary<NotificationType, Sprite> NotificationType_cache = new Dictionary<NotificationType, Sprite>();

	static Dictionary<GameDefinitionType, Sprite> GameDefinitionType_cache = new Dictionary<GameDefinitionType, Sprite>();

	static Dictionary<TraitType, Sprite> TraitType_cache = new Dictionary<TraitType, Sprite>();

	/// <summary>
	/// One dictionary for several loaders; keys are full Resources paths, so the different folder
	/// prefixes keep their entries apart.
	/// </summary>
	static Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();

	static Dictionary<EventSeverity, Sprite> EventSeverity_cache = new Dictionary<EventSeverity, Sprite>();
	static Dictionary<EventNature, Sprite> EventNature_cache = new Dictionary<EventNature, Sprite>();
	static Dictionary<ProductionType, Sprite> ProductionType_cache = new Dictionary<ProductionType, Sprite>();
	static Dictionary<DifficultyChoice, Sprite> DifficultyChoice_cache = new Dictionary<DifficultyChoice, Sprite>();
	static Dictionary<WorkAction, Sprite> WorkAction_cache = new Dictionary<WorkAction, Sprite>();

	[Header("Curves")]
	public AnimationCurve damagedStateCurve;

	private Sprite _BuildingUnlockIcon;

	[Header("Materials")]
	public Material matUICreature;
	public Material matUIPip;
	public Material matDefaultTerrain;
	public Material switchDefaultMaterial;
	public Material matBorderSwap;
	public Material matLerp;
	public Material matUnlit;

	/// <summary>
	/// Resolves the live handler: while Game.Ready is true it returns Game.I.spritesHandler and
	/// bypasses the cached field entirely.
	/// </summary>
	public static SpritesHandler Instance
	{
		get
		{
			if (Game.Ready) return Game.I.spritesHandler;

			// Unity's bool conversion is false for both null and destroyed objects, so a handler
			// lost with its scene is searched for again.
			if (!(bool) _instance)
			{
				_instance = FindObjectOfType<SpritesHandler>();
			}

			return _instance;
		}
	}

	public void Initialise()
	{
	}

	/// <summary>
	/// Not cached; each call hits Resources.Load. A trait whose Range formats as 2 loads
	/// "GridType/Simple_Man2", and a missing asset yields emptySprite instead of null.
	/// </summary>
	public Sprite GetGridSprite(BuildingTrait trait)
	{
		var spr = Resources.Load<Sprite>(string.Format("GridType/Simple_Man{0}", trait.Range));
		if (spr == null)
		{
			spr = emptySprite;
		}

		return spr;
	}

	public Sprite GetEventTagSprite(EventTag tag)
	{
		if (EventTag_cache.TryGetValue(tag, out var sprite))
			return sprite;
		
		// The tag's enum name is formatted into the file name, so renaming an enum value breaks
		// the lookup.
		sprite = Resources.Load<Sprite>(string.Format("Sprites/Traits/EventTags/Trait_Event_{0}", tag));
		EventTag_cache.Add(tag, sprite);
		if (sprite != null)
		{
			return sprite;
		}
		Debug.LogWarning(string.Format("Could not find sprite for event tag {0}", tag));
		return todoTraitSprite;
	}

	public bool TEST_MAC = false;
	
	public Sprite GetChinSprite(int chinIndex, bool isMale)
	{
		// Only the upper bound is clamped: with MAX_RND_CHINS 5, index 7 becomes 4 and loads
		// "chin_M_4 V2" for a male pip.
		if (chinIndex >= MAX_RND_CHINS)
		{
			chinIndex = MAX_RND_CHINS - 1;
		}
		string gen = isMale ? "M" : "F";
		return Resources.Load<Sprite>(string.Format("Sprites/PipAccessories/Hair/chin_{0}_{1} V2", gen, chinIndex));
	}

	/// <summary>
	/// No clamping and no caching, unlike GetChinSprite; the index goes straight into the path.
	/// </summary>
	public Sprite GetHairSprite(int hairIndex, bool isMale)
	{
		string gen = isMale ? "M" : "F";
		return Resources.Load<Sprite>(string.Format("Sprites/PipAccessories/Hair/hair_{0}_{1} V2", gen, hairIndex));
	}
	
	public Sprite GetHairSpriteUnderHat(int hairIndex, bool isMale)
	{
		string gen = isMale ? "M" : "F";
		return Resources.Load<Sprite>(string.Format("Sprites/PipAccessories/Hair/hairUnderHat_{0}_{1} V2", gen, hairIndex));
	}

	/// <summary>
	/// Static, so callable without an instance; the indexer assignment stores the result, null
	/// included.
	/// </summary>
	public static Sprite GetBuildingTypeSprite(BuildingType buildingType)
	{
		if (BuildingType_cache.TryGetValue(buildingType, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Sprites/BuildingTypes/BuildingType_" + buildingType.ToString());
		BuildingType_cache[buildingType] = sprite;
		return sprite;
	}

	/// <summary>
	/// Overload for BuildingType2, whose enum name is the whole file name, with no "BuildingType_"
	/// prefix.
	/// </summary>
	public static Sprite GetBuildingTypeSprite(BuildingType2 buildingType)
	{
		if (BuildingType2_cache.TryGetValue(buildingType, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Sprites/BuildingTypes/" + buildingType.ToString());
		BuildingType2_cache[buildingType] = sprite;
		return sprite;
	}

	public Sprite GetNotificationSprite(NotificationType type)
	{
		if (NotificationType_cache.TryGetValue(type, out var sprite))
			return sprite;

		// Uses the enum name as written, not lowercased, and also lands in iconCache under
		// "Icons/icon_<name>".
		sprite = GetGeneralIcon(type.ToString());
		NotificationType_cache[type] = sprite;
		return sprite;
	}

	public Sprite GetGameDefinitionSprite(GameDefinitionType defType)
	{
		if (GameDefinitionType_cache.TryGetValue(defType, out var sprite))
			return sprite;

		// Loads from the Resources root, with no subfolder in the path.
		sprite = Resources.Load<Sprite>(string.Format("GameDef_{0}", defType));
		GameDefinitionType_cache[defType] = sprite;
		return sprite;
	}

	public Sprite GetTraitTypeSprite(TraitType type)
	{
		if (TraitType_cache.TryGetValue(type, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>(string.Format("TraitType_{0}", type));
		TraitType_cache[type] = sprite;
		return sprite;
	}

	/// <summary>
	/// Maps each effect type to a shared icon name, then loads
	/// "EventAssets/EventEffectTypes/EffectType_&lt;name&gt;" through iconCache. For example,
	/// ResourceAdd gives "EffectType_AddSide", and several effect types reuse one file.
	/// </summary>
	public Sprite GetEffectTypeIcon(EffectType effectType, ScaleDefinition scaleDef = null)
	{
		var iconName = "";

		switch (effectType)
		{
			case EffectType.ResourceAdd:
				iconName = "AddSide";
				break;
			case EffectType.CreatureAdd:
			case EffectType.PipAdd:
			case EffectType.VipAdd:
			case EffectType.TerrainBonusBuilding:
				iconName = "New";
				break;
			case EffectType.ResourceRemove:
				iconName = "RemoveSide";
				break;
			case EffectType.TerrainRefill:
			case EffectType.TerrainTrait:
			case EffectType.BuildingDamageCure:
				iconName = "Add";
				break;
			case EffectType.PipExile:
			case EffectType.TerrainRemove:
				iconName = "Remove";
				break;
			case EffectType.ScaleRise:
				// The four scale cases read scaleDef.name, so callers must pass a ScaleDefinition
				// for them; other cases ignore it.
				iconName = "ScaleUp_" + scaleDef.name;
				break;
			case EffectType.ScaleLower:
				iconName = "ScaleDown_" + scaleDef.name;
				break;
			case EffectType.ScaleRiseTemp:
				iconName = "ScaleUp_" + scaleDef.name;
				break;
			case EffectType.ScaleLowerTemp:
				iconName = "ScaleDown_" + scaleDef.name;
				break;
			case EffectType.TraitAdd:
			case EffectType.TagAdd:
			case EffectType.TagRemoval:
				iconName = "Trait";
				break;
			case EffectType.CreatureDeath:
			case EffectType.PipDeath:
			case EffectType.BuildingDeath:
				iconName = "Death";
				break;
			case EffectType.CreatureSS:
			case EffectType.PipSS:
			case EffectType.PipSSPlus:
			case EffectType.PipSSMinus:
			case EffectType.BuildingSS:
			case EffectType.BuildingSSCure:
			case EffectType.PipSSCure:
				iconName = "SS";
				break;
			case EffectType.PipMorph:
			case EffectType.TerrainMorph:
			case EffectType.ScaleChange:
				iconName = "Morph";
				break;
			case EffectType.TerrainUnbuildable:
				iconName = "Unbuildable";
				break;
			case EffectType.BuildingDamage:
				iconName = "Damage";
				break;
			case EffectType.ResearchKnowledge:
			case EffectType.BuildingUnlock:
				iconName = "Research";
				break;
			case EffectType.EventUnlock:
			case EffectType.EventBlock:
				iconName = "Event";
				break;
			case EffectType.Choice:
				iconName = "Choice";
				break;
			case EffectType.Nothing:
			case EffectType.Mystery:
				iconName = "Nothing";
				break;
			case EffectType.BonusTurn:
				iconName = "Add";
				break;
			case EffectType.NONE:
				// iconName is still empty when this case is reached, so NONE always returns null
				// without touching the cache.
				if (iconName == "") return null;
				break;
			default:
				// Any effect type not listed above throws, so new enum values need a case here.
				throw new ArgumentOutOfRangeException(nameof(effectType), effectType, null);
		}

		var path = "EventAssets/EventEffectTypes/EffectType_" + iconName;
		if (iconCache.TryGetValue(path, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>(path);
		iconCache.Add(path, sprite);
		return sprite;
	}

	public Sprite GetSpecialStateIcon(string ssName)
	{
		var path = "EventAssets/SpecialStates/Icons/SS_" + ssName;
		if (iconCache.TryGetValue(path, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>(path);
		iconCache.Add(path, sprite);
		return sprite;
	}

	public Sprite GetGeneralIcon(string n)
	{
		var path = "Icons/icon_" + n;
		if (iconCache.TryGetValue(path, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>(path);
		iconCache.Add(path, sprite);
		return sprite;
	}

	public Sprite GetBuildingUnlockIcon(string s)
	{
		var path = "Sprites/BuildingUnlockIcons/BuildingUnlock_" + s;
		if (iconCache.TryGetValue(path, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>(path);
		iconCache.Add(path, sprite);
		return sprite;
	}

	/// <summary>
	/// Not cached. Instant, Permanent and Flow all share the instant icon: Permanent with suffix
	/// "_b" loads "Icons/icon_duration_instant_b". Other durations use their own lowercased name.
	/// </summary>
	public Sprite GetIcon(EventDuration duration, string suffix = "")
	{
		switch (duration)
		{
			case EventDuration.Instant:
			case EventDuration.Permanent:
			case EventDuration.Flow:
				duration = EventDuration.Instant;
				break;
		}

		return Resources.Load<Sprite>("Icons/icon_duration_" + duration.ToString().ToLower() + suffix);
	}

	public Sprite GetIcon(EventSeverity severity, string suffix = "")
	{
		// Only the unsuffixed icon is cached; any suffixed variant is reloaded on every call.
		if (suffix == "" && EventSeverity_cache.TryGetValue(severity, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Icons/icon_severity_" + severity.ToString().ToLower() + suffix);
		if (suffix == "") EventSeverity_cache[severity] = sprite;
		return sprite;
	}

	public Sprite GetIcon(EventNature nature, string suffix = "")
	{
		if (suffix == "" && EventNature_cache.TryGetValue(nature, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Icons/icon_nature_" + nature.ToString().ToLower() + suffix);
		if (suffix == "") EventNature_cache[nature] = sprite;
		return sprite;
	}

	/// <summary>
	/// Caches with Add, which is safe only because TryGetValue has just missed for this key.
	/// </summary>
	public Sprite GetIcon(ProductionType prodType)
	{
		if (ProductionType_cache.TryGetValue(prodType, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Icons/icon_prod_" + prodType.ToString().ToLower());
		ProductionType_cache.Add(prodType, sprite);
		return sprite;
	}

	public Sprite GetIcon(DifficultyChoice diffChoice)
	{
		if (DifficultyChoice_cache.TryGetValue(diffChoice, out var sprite))
			return sprite;

		sprite = Resources.Load<Sprite>("Icons/difficulty_" + diffChoice.ToString().ToLower());
		DifficultyChoice_cache.Add(diffChoice, sprite);
		return sprite;
	}

	public Sprite GetIcon(WorkAction action)
	{
		if (WorkAction_cache.TryGetValue(action, out var sprite))
			return sprite;

		// Goes through GetGeneralIcon, so the sprite is stored both here and in iconCache under
		// "Icons/icon_<lowercased action>".
		sprite = GetGeneralIcon(action.ToString().ToLower());
		WorkAction_cache.Add(action, sprite);
		return sprite;
	}

	/// <summary>
	/// Exposes the default terrain material as the one shared game material.
	/// </summary>
	public Material SharedGameMaterial => matDefaultTerrain;

	/// <summary>
	/// Each frame, Shift held with Q pressed forces matBorderSwap onto all creature and building
	/// renderers.
	/// </summary>
	public void Update()
	{
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Q))
		{
			ForceMaterials(matBorderSwap);
		}
	}

	/// <summary>
	/// Assigns sharedMaterial rather than material, so no per-renderer material copies are made,
	/// and sets TEST_MAC first.
	/// </summary>
	void ForceMaterials(Material material)
	{
		TEST_MAC = true;
		var craetures = Game.I.creaturesHandler.GetAllCreatures();
		foreach (var c in craetures)
		{
			// Passing true includes renderers on inactive child objects as well.
			var srs = c.GetComponentsInChildren<SpriteRenderer>(true);
			foreach (var sr in srs)
			{
				sr.sharedMaterial = material;
			}
		}

		// Buildings come from the buildings handler's current list; creatures come from
		// GetAllCreatures above.
		var buildables = Game.I.buildingsHandler.currentBuildings;
		foreach (var b in buildables)
		{
			var srs = b.GetComponentsInChildren<SpriteRenderer>(true);
			foreach (var sr in srs)
			{
				sr.sharedMaterial = material;
			}

		}


	}

	/// <summary>
	/// Writes the wave index into the red channel, keeps green and blue, and replaces alpha with
	/// baseAlpha, which defaults to 0.
	/// </summary>
	public void SetWaveIndex(SpriteRenderer sr, float v, float baseAlpha=0f)
	{
		var oldC = sr.color;
		var newC = new Color(v, oldC.g, oldC.b, baseAlpha);
		sr.color = newC;
	}

	/// <summary>
	/// Sets red to 1 with the same channel layout as SetWaveIndex, and alpha from baseAlpha.
	/// </summary>
	public void SetNonWavy(SpriteRenderer sr, float baseAlpha=0f)
	{
		var oldC = sr.color;
		var newC = new Color(1f, oldC.g, oldC.b, baseAlpha);
		sr.color = newC;
	}

	/// <summary>
	/// Stores the body colour index in green, keeps red and blue, and always sets alpha to 0.
	/// </summary>
	public void SetPipBodyColorIndex(SpriteRenderer sr, float v)
	{
		var oldC = sr.color;
		var newC= new Color(oldC.r, v, oldC.b ,0f);
		sr.color = newC;
	}

	/// <summary>
	/// Stores the swap index in blue as finalIndex / 255, computed in float; 51 becomes 0.2 and 255
	/// becomes 1. Alpha is always set to 0.
	/// </summary>
	public void SetPipSwapIndex(SpriteRenderer sr, int finalIndex)
	{
		var oldC = sr.color;
		Color newC;
		newC = new Color(oldC.r, oldC.g, (float) finalIndex / 255, 0f);
		sr.color = newC;
	}

	/// <summary>
	/// UI Image overload with the same encoding: blue holds finalIndex / 255 and alpha is zeroed.
	/// </summary>
	public void SetPipSwapIndex(Image img, int finalIndex)
	{
		var oldC = img.color;
		Color newC;

		newC = new Color(oldC.r, oldC.g, (float) finalIndex / 255, 0f);
		img.color = newC;
	}
}
