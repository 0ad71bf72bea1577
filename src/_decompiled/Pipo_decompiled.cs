/*
 * Tracks a worker creature's job, class, race, VIP status and morph, and keeps its layered sprites
 * in step with that state. The layers are body, chin, two hair layers, hat and tool. Colour, hair
 * and sex rolls defer first to the active morph, then to the current elder definition, and only
 * then fall back to random values. SetJob, SetClass, SetRace, SetMorphed and SetVIP are the main
 * entry points: each changes a definition field and then reapplies hat, tool, colour or hair
 * through SetHatFor, SetToolFor, ForceColor and ForceHair. Animation requests pass through a chain
 * of Fix filters that swap in special-state, scale, wind, dance and tool variants before reaching
 * the base class. Trait queries such as CanWork, NeedsFood and SkillLevel combine race flags with
 * VIP and race traits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Pipo : Worker
{
	/// <summary>
	/// Range passed to CRandom.I.Int for the random colour roll when neither a morph nor the elder
	/// forces a colour.
	/// </summary>
	public static int MAX_COLORS = 12;

	private static bool TEST_PIPS = false;

	private static bool TEST_SPECIAL_STATES = false;

	public SpriteRenderer toolSpriteRenderer;

	public SpriteRenderer hatSpriteRenderer;

	public HairAnimation hairAnimation_NoHat;

	public HairAnimation hairAnimation_UnderHat;

	public ChinAnimation chinAnimation;

	/// <summary>
	/// Colour index before the class offset. ForceColor adds ClassDefinition.colorStartIndex to it,
	/// and FinalSetClass reapplies it so a class change recolours the pip without rerolling.
	/// </summary>
	public int pipColorIndex;

	/// <summary>
	/// Last index given to ForceHair; CopyVisualsFrom reads it to clone another pip's hair.
	/// </summary>
	public int pipHairIndex;

	/// <summary>
	/// Current job. A Profession-type job makes the pip professional, and SetJob then refuses to
	/// overwrite it unless the call is forced.
	/// </summary>
	public JobDefinition jobDefinition;

	/// <summary>
	/// Job whose tool is actually in hand. It can differ from jobDefinition, for example a
	/// building's tool alternate or a special state's forced tool, and FixWorkAnim takes the work
	/// animation from it.
	/// </summary>
	private JobDefinition toolJobDef;

	/// <summary>
	/// Set when a hat is applied with keepForever. While true, SetHatFor ignores non-forever
	/// requests and RemoveHat does nothing; within this class only ClearMorphed clears it.
	/// </summary>
	public bool cannotChangeHat;

	/// <summary>
	/// Tool counterpart of cannotChangeHat: blocks SetToolFor without keepForever and blocks
	/// RemoveTool until ClearMorphed resets it.
	/// </summary>
	public bool cannotChangeTool;

	private ToolAnimation toolAnimation;

	private HatAnimation hatAnimation;

	/// <summary>
	/// Rebuilt by ResetupAnimator with the hat, tool, chin and both hair animations, in that order.
	/// The show, hide, highlight and pulse loops iterate it.
	/// </summary>
	public List<PipDetailAnimation> detailAnimations = new List<PipDetailAnimation>();

	/// <summary>
	/// Static, so every pip shares it. It counts profession assignments across all pips, and
	/// reaching 3 unlocks the untrain hint.
	/// </summary>
	public static int COUNT_nJobsAssigned;

	/// <summary>
	/// Tool imposed by the highest-priority special state that has a forcedTool. While set,
	/// SetToolFor shows it in place of whatever job it is given.
	/// </summary>
	private JobDefinition forcedToolJobDef;

	/// <summary>
	/// Once a HideTool or ShowTool call passes overrideAnim, later calls without it are ignored
	/// until ResetToolHatOverride clears this.
	/// </summary>
	private bool _overridenToolShow;

	private bool _overridenHatShow;

	/// <summary>
	/// Fetched lazily in Update.
	/// </summary>
	private Collider2D _collider2D;

	/// <summary>
	/// IsVip reads this wrapper's isSet flag, not whether its reference is null.
	/// </summary>
	private Ref<VipDefinition> vipDef;

	private RaceDefinition raceDef;

	private MorphDefinition morphDef;

	private ClassDefinition classDef;

	/// <summary>
	/// Males get a fixed -0.2. Females get 0.2 plus 0.1 per step of UID mod 4, so UID 7 gives 0.2 +
	/// 3 × 0.1 = 0.5.
	/// </summary>
	protected override float VoicePitch
	{
		get
		{
			if (!isMale)
			{
				return 0.2f + (float)(UID % 4) * 0.1f;
			}
			return -0.2f;
		}
	}

	/// <summary>
	/// True when either the tool job or the current job has a real tool sprite, one that is neither
	/// null nor the shared empty sprite. FixWalkAnim uses it to choose the carrying walk.
	/// </summary>
	private bool HasToolInHand
	{
		get
		{
			if (ObjectUtils.NotNull(toolJobDef) && toolJobDef.toolSprite != SpritesHandler.Instance.emptySprite && toolJobDef.toolSprite != null)
			{
				return true;
			}
			if (jobDefinition != null && jobDefinition.toolSprite != SpritesHandler.Instance.emptySprite && jobDefinition.toolSprite != null)
			{
				return true;
			}
			return false;
		}
	}

	public bool IsVip => vipDef.isSet;

	public VipDefinition VipDefinition
	{
		get
		{
			return vipDef.reference;
		}
		// Null both unsets the wrapper and clears its reference, so IsVip turns false and the
		// getter returns null.
		set
		{
			if (value == null)
			{
				vipDef.Unset();
				vipDef.reference = null;
			}
			else
			{
				vipDef.Set(value);
			}
		}
	}

	/// <summary>
	/// A missing race is replaced on read by the default race. ClearToDefaultRace may also clear
	/// the current morph through CheckClearMorphed.
	/// </summary>
	public RaceDefinition RaceDefinition
	{
		get
		{
			if (ObjectUtils.IsNull(raceDef))
			{
				ClearToDefaultRace();
			}
			return raceDef;
		}
		set
		{
			raceDef = value;
		}
	}

	public MorphDefinition MorphDefinition
	{
		get
		{
			return morphDef;
		}
		set
		{
			morphDef = value;
		}
	}

	/// <summary>
	/// Reading a missing class resets the pip to the default class. That reset also assigns the
	/// class idle job through FinalSetClass.
	/// </summary>
	public ClassDefinition ClassDefinition
	{
		get
		{
			if (ObjectUtils.IsNull(classDef))
			{
				ClearToDefaultClass();
			}
			return classDef;
		}
		set
		{
			// Any class assignment raises MustRecomputeFood before the field changes.
			MustRecomputeFood = true;
			classDef = value;
		}
	}

	public bool IsProfessional
	{
		get
		{
			if (ObjectUtils.NotNull(jobDefinition))
			{
				return jobDefinition.jobDefType == JobDefinition.JobDefinitionType.Profession;
			}
			return false;
		}
	}

	public bool IsNotProfessional => !IsProfessional;

	/// <summary>
	/// A global MiddleCanWork trait overrides the class idle job's canWork setting.
	/// </summary>
	public bool CanWorkAsHandyman
	{
		get
		{
			if (GameElementDefinition.HasGlobalTrait<MiddleCanWork_CreatureTrait>())
			{
				return true;
			}
			return ClassDefinition.idleJobDef.canWork;
		}
	}

	/// <summary>
	/// True as soon as any active special state has skipsBadEffects; the loop stops at the first
	/// match.
	/// </summary>
	public bool SkipsBadEffects
	{
		get
		{
			bool result = false;
			foreach (CreatureSpecialStateLogic specialState in specialStates)
			{
				if (specialState.cssDef.skipsBadEffects)
				{
					result = true;
					break;
				}
			}
			return result;
		}
	}

	private Camera _camera => Game.I.MainCamera;

	/// <summary>
	/// After base setup, strips hat and tool and resets the pip to the default class.
	/// </summary>
	public override void Initialise(Vector3 startPosition = default(Vector3), bool isLoading = false)
	{
		base.Initialise(startPosition, isLoading);
		RemoveItems();
		ClearToDefaultClass();
	}

	/// <summary>
	/// Colour is rolled before hair; both go through the Force methods so the shaders and sprites
	/// update at once.
	/// </summary>
	protected override void RollPostVisuals()
	{
		base.RollPostVisuals();
		ForceColor(RollNewPipColorIndex());
		ForceHair(RollNewHairSpriteIndex());
	}

	/// <summary>
	/// Priority order: morph forced colour, then elder forced colour, then a random index within
	/// MAX_COLORS.
	/// </summary>
	public int RollNewPipColorIndex()
	{
		if (ObjectUtils.NotNull(morphDef) && morphDef.forceColor)
		{
			return morphDef.forcedColorIndex;
		}
		ElderDefinition currentElderDefinition = Game.I.elderDefinitionHandler.GetCurrentElderDefinition();
		if (currentElderDefinition.forceColor)
		{
			return currentElderDefinition.forceColorIndex;
		}
		return CRandom.I.Int(MAX_COLORS, true);
	}

	/// <summary>
	/// Returns index 0 when the morph hides hair or the elder disallows hair. A morph's forced hair
	/// wins over the elder rule.
	/// </summary>
	private int RollNewHairSpriteIndex()
	{
		if (ObjectUtils.NotNull(morphDef))
		{
			if (morphDef.hideHair)
			{
				return 0;
			}
			if (morphDef.forceHair)
			{
				return morphDef.forcedHairIndex;
			}
		}
		if (!Game.I.elderDefinitionHandler.GetCurrentElderDefinition().allowHair)
		{
			return 0;
		}
		return CRandom.I.Int(SpritesHandler.MAX_RND_HAIRS, true);
	}

	/// <summary>
	/// A morph with forceSex decides outright. Otherwise, if the elder bans one sex the other is
	/// chosen; if both are allowed, the pip is male when Float exceeds 0.5.
	/// </summary>
	protected override bool RollIsMale()
	{
		if (ObjectUtils.NotNull(morphDef) && morphDef.forceSex)
		{
			if (!morphDef.maleSex)
			{
				return false;
			}
			return true;
		}
		ElderDefinition currentElderDefinition = Game.I.elderDefinitionHandler.GetCurrentElderDefinition();
		if (!currentElderDefinition.allowFemale)
		{
			return true;
		}
		if (!currentElderDefinition.allowMale)
		{
			return false;
		}
		return CRandom.I.Float(true) > 0.5f;
	}

	public override void SetBodyColorIndex(int index)
	{
		// Negative indices are ignored entirely, including the base call.
		if (index < 0)
		{
			return;
		}
		base.SetBodyColorIndex(index);
		// The value falls as the index rises: index 4 gives 1 − 4/16 = 0.75, and index 0 gives 1.
		float colorSwap = 1f - (float)index / 16f;
		// On the shared-material path the value is pinned to 1 and also applied to hat and tool.
		// The per-renderer path writes only chin and both hair layers.
		if (Creature.OPTIMIZE_SHADERS)
		{
			colorSwap = 1f;
			SpritesHandler.Instance.SetPipBodyColorIndex(hatAnimation.SpriteRenderer, colorSwap);
			SpritesHandler.Instance.SetPipBodyColorIndex(toolAnimation.SpriteRenderer, colorSwap);
			SpritesHandler.Instance.SetPipBodyColorIndex(chinAnimation.SpriteRenderer, colorSwap);
			SpritesHandler.Instance.SetPipBodyColorIndex(hairAnimation_NoHat.SpriteRenderer, colorSwap);
			SpritesHandler.Instance.SetPipBodyColorIndex(hairAnimation_UnderHat.SpriteRenderer, colorSwap);
		}
		else
		{
			MaterialPropUtils.SetMaterialFloat(chinAnimation.SpriteRenderer, "_ColorSwap", colorSwap);
			MaterialPropUtils.SetMaterialFloat(hairAnimation_NoHat.SpriteRenderer, "_ColorSwap", colorSwap);
			MaterialPropUtils.SetMaterialFloat(hairAnimation_UnderHat.SpriteRenderer, "_ColorSwap", colorSwap);
		}
	}

	/// <summary>
	/// Stores the raw index, then offsets it by the class's colorStartIndex for the shaders.
	/// </summary>
	public void ForceColor(int v)
	{
		pipColorIndex = v;
		int swapIndex = pipColorIndex;
		if (ObjectUtils.NotNull(ClassDefinition))
		{
			// Example: pipColorIndex 3 with colorStartIndex 12 gives swapIndex 15.
			swapIndex += ClassDefinition.colorStartIndex;
		}
		if (Creature.OPTIMIZE_SHADERS)
		{
			// Hat and tool are set to swap index 0, while body, chin and hair share the pip's swap
			// index.
			SpritesHandler.Instance.SetPipSwapIndex(toolAnimation.SpriteRenderer, 0);
			SpritesHandler.Instance.SetPipSwapIndex(hatAnimation.SpriteRenderer, 0);
			SpritesHandler.Instance.SetPipSwapIndex(creatureSpriteRenderer, swapIndex);
			SpritesHandler.Instance.SetPipSwapIndex(chinAnimation.SpriteRenderer, swapIndex);
			SpritesHandler.Instance.SetPipSwapIndex(hairAnimation_NoHat.SpriteRenderer, swapIndex);
			SpritesHandler.Instance.SetPipSwapIndex(hairAnimation_UnderHat.SpriteRenderer, swapIndex);
		}
		else
		{
			// The index is packed into the red channel as swapIndex / 256, so 15 becomes about
			// 0.0586.
			Color value = new Color((float)swapIndex / 256f, 0f, 0f, 0f);
			MaterialPropUtils.SetMaterialColor(creatureSpriteRenderer, "_SwapIndices", value);
			MaterialPropUtils.SetMaterialColor(chinAnimation.SpriteRenderer, "_SwapIndices", value);
			MaterialPropUtils.SetMaterialColor(hairAnimation_NoHat.SpriteRenderer, "_SwapIndices", value);
			MaterialPropUtils.SetMaterialColor(hairAnimation_UnderHat.SpriteRenderer, "_SwapIndices", value);
		}
	}

	/// <summary>
	/// Chin, free hair and under-hat hair are all chosen from the same index and the current sex,
	/// so isMale must be final before this is called.
	/// </summary>
	public void ForceHair(int hairIndex)
	{
		pipHairIndex = hairIndex;
		chinAnimation.SpriteRenderer.sprite = Game.I.spritesHandler.GetChinSprite(hairIndex, isMale);
		hairAnimation_NoHat.SpriteRenderer.sprite = Game.I.spritesHandler.GetHairSprite(hairIndex, isMale);
		hairAnimation_UnderHat.SpriteRenderer.sprite = Game.I.spritesHandler.GetHairSpriteUnderHat(hairIndex, isMale);
	}

	/// <summary>
	/// Also hides every detail animation and every transported-resource renderer, which the base
	/// hide does not cover here.
	/// </summary>
	protected override void HideGraphics()
	{
		base.HideGraphics();
		foreach (PipDetailAnimation detailAnimation in detailAnimations)
		{
			detailAnimation.ShowGraphics(choice: false);
		}
		foreach (SpriteRenderer transportedResourcesSR in transportedResourcesSRS)
		{
			transportedResourcesSR.enabled = false;
		}
	}

	/// <summary>
	/// Mirror of HideGraphics: re-enables detail animations and transported-resource renderers
	/// after the base show.
	/// </summary>
	protected override void ShowGraphics()
	{
		base.ShowGraphics();
		foreach (PipDetailAnimation detailAnimation in detailAnimations)
		{
			detailAnimation.ShowGraphics(choice: true);
		}
		foreach (SpriteRenderer transportedResourcesSR in transportedResourcesSRS)
		{
			transportedResourcesSR.enabled = true;
		}
	}

	/// <summary>
	/// Sex is copied first because ForceHair picks sprites by sex. ResetupAnimator then rebinds the
	/// detail animations.
	/// </summary>
	public void CopyVisualsFrom(Pipo otherPip)
	{
		isMale = otherPip.isMale;
		ForceColor(otherPip.pipColorIndex);
		ForceHair(otherPip.pipHairIndex);
		ResetupAnimator();
	}

	public override void SetWorkingBuilding(Building building, WorkAction action = WorkAction.Use, int param = 0)
	{
		base.SetWorkingBuilding(building, action, param);
		// Runs after the base records the building and chooses the job or items for the new
		// action.
		switch (action)
		{
		case WorkAction.Use:
			// Plain use only swaps in the building's alternate hat and tool; the job itself stays
			// unchanged.
			if (ObjectUtils.FastNotNull(building.definition.hatAlternateDefinition))
			{
				SetHatFor(building.definition.hatAlternateDefinition);
			}
			if (ObjectUtils.FastNotNull(building.definition.toolAlternateDefinition))
			{
				SetToolFor(building.definition.toolAlternateDefinition);
			}
			break;
		case WorkAction.TrainProfession:
		{
			// The performing job is set first. The action logic is then cast to
			// Action_TrainProfession so the trained job's tool is shown when it has a tool icon.
			ActionLogic actionLogic = building.ActionLogicFor(action, param);
			SetJob(actionLogic.PerformingJobDef);
			Action_TrainProfession action_TrainProfession = (Action_TrainProfession)(object)actionLogic;
			if (action_TrainProfession.Job.HasToolIcon)
			{
				SetToolFor(action_TrainProfession.Job);
			}
			break;
		}
		case WorkAction.Build:
		case WorkAction.Rebuild:
			// Task buildings supply their own job; every other build or rebuild uses the shared
			// builder job.
			if (building.definition.IsTask())
			{
				SetJob(building.definition.jobDefinition);
			}
			else
			{
				SetJob(Game.I.pipsHandler.builderJobDefinition);
			}
			break;
		case WorkAction.Plant:
			SetJob(Game.I.pipsHandler.planterJobDefinition);
			break;
		case WorkAction.NONE:
			break;
		default:
		{
			ActionLogic actionLogic = building.ActionLogicFor(action, param);
			// Actions with no performing job leave the current job and items untouched.
			if (actionLogic.PerformingJobDef != null)
			{
				SetJob(actionLogic.PerformingJobDef);
			}
			break;
		}
		}
	}

	/// <summary>
	/// With keepTools the job and items stay as they are. Otherwise ClearJobDefinition runs.
	/// </summary>
	public override void InternalRemoveWorkingBuilding(bool keepTools = false)
	{
		base.InternalRemoveWorkingBuilding(keepTools);
		if (!keepTools)
		{
			ClearJobDefinition();
		}
	}

	/// <summary>
	/// Registers the pip with pipsHandler. Children get chin and hair removed, adults get them
	/// restored.
	/// </summary>
	public override void InitialisePipInVillage()
	{
		base.InitialisePipInVillage();
		Game.I.pipsHandler.Add(this);
		SetHairRemoved(IsChild);
	}

	/// <summary>
	/// A professional keeps the profession and only gets its tool back; anyone else returns to the
	/// class idle job.
	/// </summary>
	private void ClearJobDefinition()
	{
		if (IsProfessional)
		{
			SetToolFor(jobDefinition);
		}
		else
		{
			SetJob(ClassDefinition.idleJobDef);
		}
	}

	/// <summary>
	/// Items are removed first. The forced SetJob is then what lets the idle job replace a
	/// profession.
	/// </summary>
	public void UntrainProfession()
	{
		RemoveItems();
		SetJob(ClassDefinition.idleJobDef, keepForever: false, forced: true);
		CleanRemoveFromCurrentAction();
	}

	public void SetJob(JobDefinition newJob, bool keepForever = false, bool forced = false)
	{
		ClearModificationCaches();
		// Logs an error whenever a profession is about to be dropped, either by a null job or by a
		// forced call.
		if (jobDefinition != null && jobDefinition.IsProfession && (newJob == null || forced))
		{
			Debug.LogError("LOST PROFESSION!!!");
		}
		// Null job: a professional keeps everything unless the call is forced. Otherwise job,
		// experience and items are all cleared.
		if (ObjectUtils.IsNull(newJob))
		{
			if (IsProfessional && !forced)
			{
				return;
			}
			jobDefinition = null;
			saveData.jobExperience = 0;
			RemoveItems();
			return;
		}
		// A professional given an unforced job that does not override the hat keeps the profession
		// and only changes the tool in hand.
		if (IsProfessional && !forced && !newJob.OverridesHat)
		{
			SetToolFor(newJob);
			return;
		}
		jobDefinition = newJob;
		// A new profession starts at experience 1 and marks a professions list available: base
		// classes use one list and class ID 2 another.
		if (jobDefinition.IsProfession)
		{
			saveData.jobExperience = 1;
			if (classDef.IsBaseClass)
			{
				Game.I.ActionsUi.professionsDict.SetDataAvailable();
			}
			else if (classDef.ID == 2)
			{
				Game.I.ActionsUi.professionsBourgeoiseDict.SetDataAvailable();
			}
			COUNT_nJobsAssigned++;
			if (COUNT_nJobsAssigned >= 3)
			{
				Game.I.instructionsHandler.UnlockHint("Jobs_untrain", silentUnlock: false);
			}
		}
		// The job is stored before CheckWorkDisabled so the work check sees it. Hat and tool
		// follow the new job and honour keepForever.
		jobDefinition.SetEncountered();
		CheckWorkDisabled();
		SetHatFor(newJob, keepForever);
		SetToolFor(newJob, keepForever);
	}

	/// <summary>
	/// Pulls the pip off its building, keeping its tools, once it can no longer work. A
	/// TrainProfession action continues when CannotWorkDueToPicky is true.
	/// </summary>
	public void CheckWorkDisabled()
	{
		if (!CanWork() && workingBuilding != null)
		{
			if (workAction == WorkAction.TrainProfession && CannotWorkDueToPicky())
			{
				Debug.Log($"Keep doing {workAction} for hungry bourgeoises");
				return;
			}
			RemoveFromCurrentWorkingBuilding();
			InternalRemoveWorkingBuilding(keepTools: true);
			Debug.LogWarning("Removing " + base.name + " from work as it cannot work anymore");
		}
	}

	/// <summary>
	/// Only jobs that override the hat change it. keepForever both bypasses an existing lock and
	/// then sets one.
	/// </summary>
	public void SetHatFor(JobDefinition job, bool keepForever = false)
	{
		if (!ObjectUtils.IsNull(job) && job.OverridesHat && (!cannotChangeHat || keepForever))
		{
			SetHatSprite((bool)job ? job.HatSprite : null);
			if (keepForever)
			{
				cannotChangeHat = true;
			}
		}
	}

	/// <summary>
	/// Reapplies the current job's hat, or removes the hat when the job does not override it. A
	/// locked hat stays either way.
	/// </summary>
	public void ClearToCurrentHat()
	{
		if (jobDefinition.OverridesHat)
		{
			SetHatFor(jobDefinition);
		}
		else
		{
			RemoveHat();
		}
	}

	public void RemoveHat()
	{
		if (!cannotChangeHat)
		{
			SetHatSprite(null);
		}
	}

	/// <summary>
	/// A hat with the empty sprite counts as no hat, so hair switches between the free and
	/// under-hat layers. The animator swap is then refreshed so the change is drawn.
	/// </summary>
	private void SetHatSprite(Sprite sprite)
	{
		if (!ObjectUtils.IsNull(hatSpriteRenderer))
		{
			hatSpriteRenderer.SetActive(choice: true);
			hatSpriteRenderer.sprite = sprite;
			bool hasHat = sprite != null && sprite != SpritesHandler.Instance.emptySprite;
			hairAnimation_NoHat.SetShown(!hasHat);
			hairAnimation_UnderHat.SetShown(hasHat);
			if (Creature.USE_ANIM_CURSORS)
			{
				animCursor.RefreshSwap();
			}
			else
			{
				ssAnimator.RefreshSwap();
			}
		}
	}

	/// <summary>
	/// While a special state forces a tool, that tool replaces the requested job. toolJobDef
	/// records what is actually shown.
	/// </summary>
	public void SetToolFor(JobDefinition job, bool keepForever = false)
	{
		if (!(toolSpriteRenderer == null) && (!cannotChangeTool || keepForever))
		{
			if ((bool)forcedToolJobDef)
			{
				job = forcedToolJobDef;
			}
			Sprite sprite = ((bool)job ? job.toolSprite : null);
			toolSpriteRenderer.SetActive(choice: true);
			toolSpriteRenderer.sprite = sprite;
			toolAnimation.SetToolFor(job);
			toolJobDef = job;
			if (keepForever)
			{
				cannotChangeTool = true;
			}
		}
	}

	/// <summary>
	/// Clears the sprite and tool job but leaves the renderer active. A locked tool is kept.
	/// </summary>
	public void RemoveTool()
	{
		if (!ObjectUtils.IsNull(toolSpriteRenderer) && !cannotChangeTool)
		{
			toolJobDef = null;
			toolSpriteRenderer.sprite = null;
		}
	}

	public void RemoveItems()
	{
		RemoveHat();
		RemoveTool();
	}

	/// <summary>
	/// Example: HideTool(true) sets the override and hides the tool; a later ShowTool() without
	/// override does nothing until ResetToolHatOverride runs.
	/// </summary>
	public void HideTool(bool overrideAnim = false)
	{
		if (overrideAnim)
		{
			_overridenToolShow = true;
		}
		if (overrideAnim || !_overridenToolShow)
		{
			toolSpriteRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Dead pips always route to HideTool instead of showing the tool.
	/// </summary>
	public void ShowTool(bool overrideAnim = false)
	{
		if (IsDead())
		{
			HideTool();
			return;
		}
		if (overrideAnim)
		{
			_overridenToolShow = true;
		}
		if (overrideAnim || !_overridenToolShow)
		{
			toolSpriteRenderer.enabled = true;
		}
	}

	/// <summary>
	/// Same override rule as HideTool; each applied hide is also logged as an error with the
	/// object.
	/// </summary>
	public void HideHat(bool overrideAnim = false)
	{
		if (overrideAnim)
		{
			_overridenHatShow = true;
		}
		if (overrideAnim || !_overridenHatShow)
		{
			Debug.LogError(base.name + " HIDING HAT", base.gameObject);
			hatSpriteRenderer.enabled = false;
		}
	}

	/// <summary>
	/// Same override rule as ShowTool; each applied show is logged as an error with the object.
	/// </summary>
	public void ShowHat(bool overrideAnim = false)
	{
		if (overrideAnim)
		{
			_overridenHatShow = true;
		}
		if (overrideAnim || !_overridenHatShow)
		{
			Debug.LogError(base.name + " SHOWING HAT", base.gameObject);
			hatSpriteRenderer.enabled = true;
		}
	}

	public void ResetToolHatOverride()
	{
		_overridenHatShow = false;
		_overridenToolShow = false;
	}

	/// <summary>
	/// Applied to all three head-detail layers together, so chin and both hair variants always
	/// agree.
	/// </summary>
	private void SetHairRemoved(bool choice)
	{
		chinAnimation.SetRemoved(choice);
		hairAnimation_NoHat.SetRemoved(choice);
		hairAnimation_UnderHat.SetRemoved(choice);
	}

	public override void SetAnimation(AnimChoice animId, bool stopFrame = false, int stopFrameIndex = 0, bool forced = false, Action onAnimChange = null, bool ignoreOverrides = false)
	{
		if (DConfig.I.creatureAnimationsVerbose || DEBUG_ANIMATION)
		{
			Debug.Log($"[{base.name}] Input animation {animId}");
		}
		// Unless overrides are ignored or the pip is dead, the request passes through the dance,
		// work, idle, walk and wade filters in that order. The base always receives
		// ignoreOverrides false.
		if (!ignoreOverrides && !IsDead())
		{
			animId = FixDanceAnim(animId);
			animId = FixWorkAnim(animId);
			animId = FixIdleAnim(animId);
			animId = FixWalkAnim(animId);
			animId = CheckWade(animId);
		}
		if (DConfig.I.creatureAnimationsVerbose || DEBUG_ANIMATION)
		{
			Debug.Log($"[{base.name}] Output animation {animId}");
		}
		base.SetAnimation(animId, stopFrame, stopFrameIndex, forced, onAnimChange, ignoreOverrides: false);
	}

	/// <summary>
	/// Non-worker visuals and non-idle ids pass through unchanged, without the base filter.
	/// </summary>
	protected override AnimChoice FixIdleAnim(AnimChoice id)
	{
		if (!visualDefinition.IsWorker())
		{
			return id;
		}
		if (!IsIdleAnim(id))
		{
			return id;
		}
		if (!IsEventControlled())
		{
			// Outside event control, a special state with a forcedIdle wins outright and skips the
			// base filter.
			if (HasAnySpecialState())
			{
				CreatureSpecialStateDefinition higherPrioritySSDef = GetHigherPrioritySSDef((CreatureSpecialStateDefinition def) => def.forcedIdle != AnimChoice.NONE);
				if (ObjectUtils.NotNull(higherPrioritySSDef))
				{
					return higherPrioritySSDef.forcedIdle;
				}
			}
			ScalesHandler.ScaleWeights scaleWeights = Game.I.scalesHandler.RetrieveScaleWeights();
			// When a scale's weight exceeds the configured threshold, one of that scale's bonus
			// idles is picked. Wind at 1.5 or more then overrides it with Idle_Wind.
			if (scaleWeights.weights.Max((ScalesHandler.ScaleWeight we) => we.weight) > GConfig.I.scaleWeightForSpecialAnims)
			{
				id = RandomUtilities.ChooseOne(scaleWeights.SelectMax().scale.bonusIdles);
			}
			if (Game.I.WindHandler.WindForce >= 1.5f)
			{
				id = AnimChoice.Idle_Wind;
			}
		}
		return base.FixIdleAnim(id);
	}

	/// <summary>
	/// Same priorities as FixIdleAnim, but a non-worker still goes through the base walk filter.
	/// </summary>
	protected override AnimChoice FixWalkAnim(AnimChoice id)
	{
		if (!visualDefinition.IsWorker())
		{
			return base.FixWalkAnim(id);
		}
		if (!IsWalkAnim(id))
		{
			return id;
		}
		if (!IsEventControlled())
		{
			if (HasAnySpecialState())
			{
				CreatureSpecialStateDefinition higherPrioritySSDef = GetHigherPrioritySSDef((CreatureSpecialStateDefinition def) => def.forcedWalk != AnimChoice.NONE);
				if (ObjectUtils.NotNull(higherPrioritySSDef) && higherPrioritySSDef.forcedWalk != AnimChoice.NONE)
				{
					return higherPrioritySSDef.forcedWalk;
				}
			}
			ScalesHandler.ScaleWeights scaleWeights = Game.I.scalesHandler.RetrieveScaleWeights();
			// Starting at negative infinity means an empty weight list never passes the threshold.
			float maxWeight = float.NegativeInfinity;
			foreach (ScalesHandler.ScaleWeight weight in scaleWeights.weights)
			{
				if (weight.weight > maxWeight)
				{
					maxWeight = weight.weight;
				}
			}
			if (maxWeight > GConfig.I.scaleWeightForSpecialAnims)
			{
				id = RandomUtilities.ChooseOne(scaleWeights.SelectMax().scale.bonusWalks);
			}
			if (Game.I.WindHandler.WindForce >= 1.5f)
			{
				id = AnimChoice.Walk_Wind;
			}
		}
		// Holding a tool while carrying no resource forces WalkItem, overriding the scale and wind
		// choices.
		if (HasToolInHand && !FirstTransportedResource)
		{
			id = AnimChoice.WalkItem;
		}
		return base.FixWalkAnim(id);
	}

	protected AnimChoice FixDanceAnim(AnimChoice id)
	{
		if (!visualDefinition.IsWorker())
		{
			return id;
		}
		if (!IsDanceAnim(id))
		{
			return id;
		}
		// Any dance id becomes one of three dance variants chosen by CRandom.I.Int(3).
		switch (CRandom.I.Int(3))
		{
		case 0:
			id = AnimChoice.Dance;
			break;
		case 1:
			id = AnimChoice.DanceB;
			break;
		case 2:
			id = AnimChoice.DanceC;
			break;
		}
		return id;
	}

	protected AnimChoice FixWorkAnim(AnimChoice id)
	{
		if (!visualDefinition.IsWorker())
		{
			return id;
		}
		if (!IsWorkAnim(id))
		{
			return id;
		}
		// Only the generic Work id is replaced by the work animation of the tool job in hand;
		// specific work ids pass through.
		if (id != AnimChoice.Work)
		{
			return id;
		}
		if (ObjectUtils.NotNull(toolJobDef))
		{
			id = toolJobDef.workAnim;
		}
		return id;
	}

	/// <summary>
	/// Only the first transported-resource renderer is toggled: it is shown during Transport and
	/// hidden otherwise.
	/// </summary>
	protected override void TriggerSpecialAnimation(AnimChoice id)
	{
		if (ObjectUtils.IsNull(this))
		{
			return;
		}
		if (!ListUtilities.HasElements(transportedResourcesSRS))
		{
			Cat.Debug.LogWarning("No transported resource SRS found", this);
			return;
		}
		switch (id)
		{
		// Scared also hides the tool. Other ids re-show the tool unless the pip is hidden.
		case AnimChoice.Scared:
			transportedResourcesSRS[0].SetActive(choice: false);
			HideTool();
			break;
		default:
			if (!IsHidden())
			{
				ShowTool();
			}
			transportedResourcesSRS[0].SetActive(choice: false);
			break;
		case AnimChoice.Transport:
			transportedResourcesSRS[0].SetActive(choice: true);
			break;
		}
	}

	/// <summary>
	/// Makes the pip unworkable and drops its items before the base death update runs.
	/// </summary>
	protected override void UpdateStateDead()
	{
		SetUnworkable();
		RemoveItems();
		base.UpdateStateDead();
	}

	protected override void PerformSpecialKillBehaviour()
	{
		// Deaths caused by the game quitting are not counted in the statistics.
		if (!Game.I.IsQuitting)
		{
			Game.I.statisticsHandler.Increment(StatisticType.N_PIP_DEATHS);
		}
	}

	protected override void HandleStartCollision(Creature otherCreature)
	{
		// Nothing starts once the global talking cap is reached. Pip and elder meetings each roll
		// their own cosmetic chance, and both sides must accept a talk interruption.
		if (TotalCreaturesTalking >= GConfig.I.maxCreaturesTalkingAtOnce)
		{
			return;
		}
		if (otherCreature.CompareTag("Pip"))
		{
			if (CanBeTalkInterrupted() && otherCreature.CanBeTalkInterrupted() && CRandom.I.RollCosmetic(GConfig.I.meetingPipSpeakChance))
			{
				StartCoroutine(TalkCO(this, otherCreature));
			}
			if (CanBeMoveInterrupted())
			{
				_ = otherCreature.CanBeMoveInterrupted();
			}
		}
		else if (otherCreature.CompareTag("Elder") && CanBeTalkInterrupted() && otherCreature.CanBeTalkInterrupted() && CRandom.I.RollCosmetic(GConfig.I.meetingElderSpeakChance))
		{
			StartCoroutine(TalkCO(this, otherCreature));
		}
	}

	/// <summary>
	/// The pulse material is built once and assigned to each enabled detail animation while this
	/// pip is active.
	/// </summary>
	public override void HighlightKeep(PulseType pulseType = PulseType.Neutral)
	{
		Material pulseMaterial = Game.I.materialHelper.GetPulseMaterial(ColorHelper.PulseToColor(pulseType));
		base.HighlightKeep(pulseType);
		foreach (PipDetailAnimation detailAnimation in detailAnimations)
		{
			if (detailAnimation.enabled && base.isActiveAndEnabled)
			{
				AssignTemporaryMaterial(detailAnimation.SpriteRenderer, pulseMaterial);
			}
		}
	}

	public override void PulseColor(PulseColor pulseColor)
	{
		base.PulseColor(pulseColor);
		// pulseInfoCooldown is reset to 1 for each detail that gets pulsed.
		for (int i = 0; i < detailAnimations.Count; i++)
		{
			PipDetailAnimation pipDetailAnimation = detailAnimations[i];
			if (pipDetailAnimation.enabled && base.isActiveAndEnabled)
			{
				PulseMaterial(pipDetailAnimation.SpriteRenderer, pulseColor);
				pulseInfoCooldown = 1f;
			}
		}
	}

	public override void Update()
	{
		base.Update();
		// The collider is fetched lazily, skipping frames where UIUtils.IsOnGUI is true.
		if (!UIUtils.IsOnGUI() && ObjectUtils.IsNull(_collider2D))
		{
			_collider2D = GetComponent<Collider2D>();
		}
	}

	public override void SetToAdult()
	{
		base.SetToAdult();
		// Rerunning village setup calls SetHairRemoved again with the updated IsChild.
		InitialisePipInVillage();
	}

	public void SetVIP(VipDefinition vipDef)
	{
		ClearModificationCaches();
		VipDefinition = vipDef;
		// Both assigning and clearing take the pip off work, clear any morph and untrain it.
		bool vipAssigned = vipDef != null;
		if (!vipAssigned)
		{
			RemoveFromCurrentWorkingBuilding();
			ClearMorphed();
			UntrainProfession();
		}
		if (vipAssigned)
		{
			RemoveFromCurrentWorkingBuilding();
			ClearMorphed();
			// raceDef is nulled directly, so the SetRace below never sees the VIP race as
			// unchanged. Without a VIP race, the getter later falls back to the default race.
			raceDef = null;
			UntrainProfession();
			if (ObjectUtils.NotNull(vipDef.raceDefinition))
			{
				SetRace(vipDef.raceDefinition);
			}
			// A VIP visual morph takes precedence over its visual job.
			if (ObjectUtils.NotNull(vipDef.visualMorph))
			{
				SetMorphed(vipDef.visualMorph);
			}
			else if (ObjectUtils.NotNull(vipDef.visualJob))
			{
				SetJob(vipDef.visualJob);
			}
			if (vipDef.IsProducingScaleGems())
			{
				infoUI.AddScaleGem(vipDef.producedScaleGem);
			}
			// VIPs that no longer need housing leave their home and lose the homeless state.
			if (!NeedsHousing())
			{
				if (HasHome())
				{
					homeBuilding.RemoveFromHome(this);
				}
				RemoveSpecialState(Game.I.specialStatesHandler.HomelessCSS);
			}
			if (GConfig.I.sendAnalytics)
			{
				AnalyticsHelper.Send("vip_assigned", new Dictionary<string, object>
				{
					{
						"vipDef",
						vipDef.name
					},
					{
						"creatureDef",
						definition.name
					}
				});
			}
		}
		Game.I.scalesHandlerGUI.RefreshThreatValues();
		if (vipAssigned)
		{
			vipDef.SetEncountered();
			Game.I.ActionsUi.vipsDict.SetDataAvailable();
		}
		// Runs for both cases, after VIP traits such as CrNoWork may have removed the ability to
		// work.
		CheckWorkDisabled();
		if (!vipAssigned)
		{
			return;
		}
		// Only the first UnlockBuilding trait unlocks its building.
		foreach (TraitDefinition trait in vipDef.traits)
		{
			UnlockBuilding_CreatureTrait unlockBuilding_CreatureTrait = trait as UnlockBuilding_CreatureTrait;
			if (unlockBuilding_CreatureTrait != null)
			{
				Game.I.buildingsHandler.UnlockSpecialBuilding(unlockBuilding_CreatureTrait.toUnlock);
				break;
			}
		}
	}

	/// <summary>
	/// Null restores the default race, the same race is a no-op, and a race carrying a morph
	/// applies it.
	/// </summary>
	public void SetRace(RaceDefinition _raceDef)
	{
		ClearModificationCaches();
		if (ObjectUtils.IsNull(_raceDef))
		{
			ClearToDefaultRace();
			return;
		}
		if (_raceDef == raceDef)
		{
			return;
		}
		raceDef = _raceDef;
		raceDef.SetEncountered();
		if (_raceDef.morph != null)
		{
			SetMorphed(_raceDef.morph);
		}
	}

	/// <summary>
	/// The morph is cleared only when the new race has no morph and the pip is not a VIP.
	/// </summary>
	public void ClearToDefaultRace()
	{
		raceDef = Game.I.pipsHandler.defaultRaceDef;
		CheckClearMorphed();
	}

	/// <summary>
	/// Passing the current morph is a no-op, so lastingTurns is not re-armed. With lastingTurns
	/// above 0, a turn timer later runs CheckClearMorphed.
	/// </summary>
	public void SetMorphed(MorphDefinition _morphDef, int lastingTurns = 0)
	{
		if (!(_morphDef == morphDef))
		{
			if (ObjectUtils.IsNull(_morphDef))
			{
				Debug.LogError("ERROR: trying to set a null Morph Definition to this creature!");
				return;
			}
			if (lastingTurns > 0)
			{
				AddTurnTimer(lastingTurns, CheckClearMorphed);
			}
			morphDef = _morphDef;
			ShowGraphicsForMorph(_morphDef);
		}
	}

	/// <summary>
	/// A race morph or VIP status keeps the current morph; otherwise it is cleared.
	/// </summary>
	private void CheckClearMorphed()
	{
		if ((ObjectUtils.IsNull(raceDef) || ObjectUtils.IsNull(raceDef.morph)) && !IsVip)
		{
			ClearMorphed();
		}
	}

	/// <summary>
	/// Undoes what the morph changed: restores definition graphics, restores hair when it was
	/// hidden, and resets colour to index 0 when it was forced.
	/// </summary>
	public void ClearMorphed()
	{
		if (!ObjectUtils.IsNull(morphDef))
		{
			ShowGraphicsForDefinition(definition);
			if (morphDef.hideHair)
			{
				SetHairRemoved(choice: false);
			}
			if (morphDef.forceColor)
			{
				ForceColor(0);
			}
			// The locks are released before RemoveItems; otherwise RemoveHat and RemoveTool would
			// keep the morph's items.
			cannotChangeHat = false;
			cannotChangeTool = false;
			RemoveItems();
			morphDef = null;
		}
	}

	public void ShowGraphicsForMorph(MorphDefinition _morphDef)
	{
		if (ObjectUtils.NotNull(_morphDef.visualCreature))
		{
			// Children use the visual creature's child definition.
			ShowGraphicsForDefinition(IsChild ? _morphDef.visualCreature.childDefinition : _morphDef.visualCreature);
		}
		if (_morphDef.forceSex)
		{
			// Sex is set before ResetupAnimator and ForceHair, which both read isMale.
			isMale = _morphDef.maleSex;
		}
		if (_morphDef.hideHair)
		{
			SetHairRemoved(choice: true);
		}
		ResetupAnimator();
		if (_morphDef.forceHair)
		{
			ForceHair(_morphDef.forcedHairIndex);
		}
		if (_morphDef.forceColor)
		{
			ForceColor(_morphDef.forcedColorIndex);
		}
		// A morph with a visual job locks its hat and tool through keepForever. Without one,
		// SetHatFor does nothing and SetToolFor receives a null job without a lock.
		SetHatFor(_morphDef.visualJob, ObjectUtils.NotNull(_morphDef.visualJob));
		SetToolFor(_morphDef.visualJob, ObjectUtils.NotNull(_morphDef.visualJob));
	}

	/// <summary>
	/// Pins tool and hat to fixed depths and refetches the tool, hat and chin animations, including
	/// inactive ones, which SetBodyColorIndex, ForceColor and SetToolFor read.
	/// </summary>
	public override void ResetupAnimator()
	{
		base.ResetupAnimator();
		Transform toolTransform = toolSpriteRenderer.transform;
		Vector3 position = toolTransform.position;
		position.z = Config.PIPO_TOOL_DEPTH;
		toolTransform.position = position;
		Transform hatTransform = hatSpriteRenderer.transform;
		position = hatTransform.position;
		position.z = Config.PIPO_HAT_DEPTH;
		hatTransform.position = position;
		toolAnimation = GetComponentInChildren<ToolAnimation>(includeInactive: true);
		toolAnimation.CreatureOffset = visualDefinition.toolOffset;
		hatAnimation = GetComponentInChildren<HatAnimation>(includeInactive: true);
		hatAnimation.CreatureOffset = visualDefinition.headOffset;
		chinAnimation = GetComponentInChildren<ChinAnimation>(includeInactive: true);
		chinAnimation.CreatureOffset = visualDefinition.headOffset;
		detailAnimations.Clear();
		detailAnimations.Add(hatAnimation);
		detailAnimations.Add(toolAnimation);
		detailAnimations.Add(chinAnimation);
		detailAnimations.Add(hairAnimation_NoHat);
		detailAnimations.Add(hairAnimation_UnderHat);
		if (Creature.OPTIMIZE_SHADERS)
		{
			foreach (PipDetailAnimation detailAnimation in detailAnimations)
			{
				detailAnimation.SpriteRenderer.sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
			}
		}
		foreach (PipDetailAnimation detailAnimation in detailAnimations)
		{
			// Removing the handler before adding it keeps repeated calls from subscribing twice.
			// startMaterials records each renderer's material after any shared-material swap.
			onChangeDefinition -= detailAnimation.InitialiseSwapEvent;
			onChangeDefinition += detailAnimation.InitialiseSwapEvent;
			detailAnimation.InitialiseSwap(this, isMale);
			startMaterials[detailAnimation.SpriteRenderer] = detailAnimation.SpriteRenderer.sharedMaterial;
		}
	}

	/// <summary>
	/// Null restores the default class, and the current class is a no-op.
	/// </summary>
	public void SetClass(ClassDefinition def, BuildingDwelling newHome = null, bool ignoreHomes = false)
	{
		ClearModificationCaches();
		if (ObjectUtils.IsNull(def))
		{
			ClearToDefaultClass();
		}
		else if (!(def == ClassDefinition))
		{
			FinalSetClass(def, newHome, ignoreHomes);
		}
	}

	private void FinalSetClass(ClassDefinition def, BuildingDwelling newHome = null, bool ignoreHomes = false)
	{
		ClassDefinition = def;
		// Reapplies the stored colour so the new class's colour offset takes effect.
		ForceColor(pipColorIndex);
		if (!ignoreHomes && HasHome())
		{
			// Without a new home the pip is removed from its home; with one it is moved directly.
			if (ObjectUtils.IsNull(newHome))
			{
				homeBuilding.RemoveFromHome(this);
			}
			else
			{
				homeBuilding.DirectlyMoveHome(this, newHome);
			}
		}
		if (ClassDefinition.idleJobDef != null)
		{
			// A forced idle job replaces even a profession.
			SetJob(ClassDefinition.idleJobDef, keepForever: false, forced: true);
		}
	}

	private void ClearToDefaultClass()
	{
		// The profession check must run before FinalSetClass, which replaces both class and job.
		bool hadClassProfession = false;
		if (IsProfessional && jobDefinition.ClassDefinition == ClassDefinition)
		{
			hadClassProfession = true;
		}
		RemoveHat();
		FinalSetClass(Game.I.pipsHandler.defaultClassDef);
		if (hadClassProfession)
		{
			UntrainProfession();
		}
	}

	public override void PlayVoiceSFX(AudioID clipName, bool spatialized = true)
	{
		// A morph that counts as another creature speaks with that creature's voice at this pip's
		// pitch.
		if (morphDef != null && morphDef.countsAsCreature != null)
		{
			Game.I.audioController.Play(tr.position, morphDef.countsAsCreature.voiceSfx, ActualVoicePitch, 0f, false, false, 1f, spatialized, SfxType.UI);
		}
		else
		{
			base.PlayVoiceSFX(clipName, spatialized);
		}
	}

	public override void PlayVoiceSFX(SpeakBalloonType bType, bool spatialized = true)
	{
		if (morphDef != null && morphDef.countsAsCreature != null)
		{
			Game.I.audioController.Play(tr.position, morphDef.countsAsCreature.voiceSfx, ActualVoicePitch, 0f, false, false, 1f, spatialized, SfxType.UI);
			return;
		}
		// A none balloon is silent unless the morph voice applies.
		if (bType == SpeakBalloonType.none)
		{
			return;
		}
		AudioID clipName = BalloonPopUp.ToAudio(bType);
		Game.I.audioController.PlayVoice(definition, clipName, tr.position, ActualVoicePitch, 0f, false, false, 1f, spatialized);
	}

	public override void RefreshSSVisuals()
	{
		// The tool is reassigned only when the forced tool changes. Losing every forced tool
		// removes the tool.
		CreatureSpecialStateDefinition forcedToolSSDef = GetHigherPrioritySSDef((CreatureSpecialStateDefinition x) => x.forcedTool != null);
		if (forcedToolSSDef != null)
		{
			if (forcedToolJobDef != forcedToolSSDef.forcedTool)
			{
				forcedToolJobDef = forcedToolSSDef.forcedTool;
				SetToolFor(forcedToolJobDef);
			}
		}
		else if (forcedToolJobDef != null)
		{
			forcedToolJobDef = null;
			RemoveTool();
		}
		// A special state's forced morph is applied; otherwise the morph is cleared when race and
		// VIP status allow.
		CreatureSpecialStateDefinition forcedMorphSSDef = GetHigherPrioritySSDef((CreatureSpecialStateDefinition x) => x.forcedMorph != null);
		if (ObjectUtils.NotNull(forcedMorphSSDef))
		{
			SetMorphed(forcedMorphSSDef.forcedMorph);
		}
		else
		{
			CheckClearMorphed();
		}
		base.RefreshSSVisuals();
	}

	/// <summary>
	/// Checks VIP traits, then race traits, rather than the full GetAllTraits list.
	/// </summary>
	public bool HasTrait(TraitDefinition trait)
	{
		if (IsVip && VipDefinition.HasTrait(trait))
		{
			return true;
		}
		if (RaceDefinition.HasTrait(trait))
		{
			return true;
		}
		return false;
	}

	public override bool CanWork()
	{
		if (HasTrait(Game.I.traitsHandler.CrNoWork))
		{
			return false;
		}
		return base.CanWork();
	}

	/// <summary>
	/// Blocked by the race flag or the CrNoGrowth trait. Class buildings also require a matching
	/// class.
	/// </summary>
	public bool CanProcreateInside(Building building)
	{
		if (RaceDefinition.NoReproduction)
		{
			return false;
		}
		if (HasTrait(Game.I.traitsHandler.CrNoGrowth))
		{
			return false;
		}
		if (building.definition.IsClassBuilding())
		{
			ClassDefinition @class = building.definition.Class;
			if (!MatchesClass(@class))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A race flag or the matching trait vetoes it; otherwise true. NeedsHousing, NeedsFood and
	/// CanMixRaces below follow the same pattern.
	/// </summary>
	public override bool CanDie()
	{
		if (RaceDefinition.NoDeath)
		{
			return false;
		}
		if (HasTrait(Game.I.traitsHandler.CrNoDeath))
		{
			return false;
		}
		return true;
	}

	public bool NeedsHousing()
	{
		if (RaceDefinition.NoHousing)
		{
			return false;
		}
		if (HasTrait(Game.I.traitsHandler.CrNoHousing))
		{
			return false;
		}
		return true;
	}

	public bool NeedsFood()
	{
		if (RaceDefinition.NoFood)
		{
			return false;
		}
		if (HasTrait(Game.I.traitsHandler.CrNoFood))
		{
			return false;
		}
		return true;
	}

	public bool CanMixRaces()
	{
		if (RaceDefinition.NoMixRace)
		{
			return false;
		}
		if (HasTrait(Game.I.traitsHandler.CrNoMixRace))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// First match wins: profession skill, class, race, a dynamic trait's value, then CrSkilled
	/// giving 2, else 1.
	/// </summary>
	public int SkillLevel(Building inBuilding)
	{
		if (IsProfessional && jobDefinition.DynamicSkill != null && jobDefinition.DynamicSkill.MatchesFilter(inBuilding))
		{
			Debug.LogWarning("Requesting SKILL LEVEL for professional with job " + jobDefinition.name + ". Why?");
			return jobDefinition.ActualSkillLevel;
		}
		if (ClassDefinition.DynamicSkill != null && ClassDefinition.DynamicSkill.MatchesFilter(inBuilding))
		{
			return ClassDefinition.ActualSkillLevel;
		}
		if (RaceDefinition.DynamicSkill != null && RaceDefinition.DynamicSkill.MatchesFilter(inBuilding))
		{
			return RaceDefinition.ActualSkillLevel;
		}
		foreach (DynamicTraits.TraitPair pair in DynamicTraits.Pairs)
		{
			if (pair.ptr.trait is SkilledInBuilding_CreatureTrait && (pair.ptr.trait as SkilledInBuilding_CreatureTrait).AddedSkilled.MatchesFilter(inBuilding))
			{
				Debug.Log("Found a TRAIT that adds t the skill! We use its value");
				return pair.ptr.ValueDyn;
			}
		}
		if (HasTrait(Game.I.traitsHandler.CrSkilled))
		{
			return 2;
		}
		return 1;
	}

	public float BonusForResource(ResourceType type, float fromValue)
	{
		// A special state with the work-bonus trait gives half of fromValue, so 8 gives 4.
		float result = 0f;
		List<ParameterizedTrait> allTraits = GetAllTraits();
		if (specialStates.Any((CreatureSpecialStateLogic x) => x.cssDef.HasTrait(Game.I.traitsHandler.CSSWorkBonus)))
		{
			result = fromValue * 0.5f;
		}
		if (!ExpansionChecker.HasExpansion(GameExpansion.Races))
		{
			return result;
		}
		for (int i = 0; i < allTraits.Count; i++)
		{
			ParameterizedTrait parameterizedTrait = allTraits[i];
			BonusProduction_CreatureTrait bonusProduction_CreatureTrait = parameterizedTrait.trait as BonusProduction_CreatureTrait;
			// With the Races expansion, the first matching production trait replaces that bonus
			// with its SkillLevel rather than adding to it.
			if (bonusProduction_CreatureTrait != null && bonusProduction_CreatureTrait.AddedSkilled.MatchesFilters(type))
			{
				Debug.Log("Found a TRAIT that adds t the skill! We use its value");
				return bonusProduction_CreatureTrait.SkillLevel;
			}
		}
		return result;
	}

	public void RestoreAfterEvent()
	{
		// Clears event overrides and carried resources, then returns to idle through the normal
		// animation filters.
		ResetToolHatOverride();
		ClearTransportedResources();
		SetAnimation(AnimChoice.Idle);
	}

	/// <summary>
	/// Applied in the order VIP, race, job, class. A class change comes last and forces the class
	/// idle job, replacing a job set just before.
	/// </summary>
	public void ApplyFilters(PipSelectionFilters filters)
	{
		if (ObjectUtils.NotNull(filters.vipDefinition))
		{
			SetVIP(filters.vipDefinition);
		}
		if (ObjectUtils.NotNull(filters.raceDefinition))
		{
			SetRace(filters.raceDefinition);
		}
		if (ObjectUtils.NotNull(filters.jobDefinition))
		{
			SetJob(filters.jobDefinition);
		}
		if (ObjectUtils.NotNull(filters.classDefinition))
		{
			SetClass(filters.classDefinition);
		}
	}

	/// <summary>
	/// True for the same job and, when the job belongs to a class, the same class.
	/// </summary>
	public bool MatchesJob(JobDefinition targetJobDef)
	{
		if (jobDefinition == targetJobDef)
		{
			if (!ObjectUtils.IsNull(targetJobDef.ClassDefinition))
			{
				return ClassDefinition == targetJobDef.ClassDefinition;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The first trait, in list order, that explicitly allows or forbids the building decides;
	/// otherwise the building's own rule applies.
	/// </summary>
	public bool CanWorkInside(Building b)
	{
		List<ParameterizedTrait> allTraits = GetAllTraits();
		for (int i = 0; i < allTraits.Count; i++)
		{
			if (allTraits[i].trait is CreatureTrait creatureTrait)
			{
				if (creatureTrait.BonusCanWorkIn(b))
				{
					return true;
				}
				if (creatureTrait.BonusCannotWorkIn(b))
				{
					return false;
				}
			}
		}
		return b.definition.CanWorkHere(this);
	}

	public bool MatchesClass(ClassDefinition cd)
	{
		return ClassDefinition.ID == cd.ID;
	}

	/// <summary>
	/// Relies on the base call to fill allTraitsCache, then appends the race traits.
	/// </summary>
	public override List<ParameterizedTrait> GetAllTraits()
	{
		base.GetAllTraits();
		for (int i = 0; i < raceDef.AllTraits.r.Count; i++)
		{
			ParameterizedTrait item = raceDef.AllTraits.r[i];
			allTraitsCache.Add(item);
		}
		return allTraitsCache;
	}

	public override float ActionValue
	{
		get
		{
			// Base PipAV, plus 10 for a professional, plus the class and VIP values when present.
			float actionValue = BalanceHelper.PipAV;
			if (IsProfessional)
			{
				actionValue += 10f;
			}
			if (classDef != null)
			{
				actionValue += classDef.ActionValue;
			}
			if (IsVip)
			{
				actionValue += vipDef.reference.ActionValue;
			}
			return actionValue;
		}
	}

	/// <summary>
	/// Untrains only if the player confirms; onYes then runs.
	/// </summary>
	public void TryUntrainProfession(Action onYes = null)
	{
		Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_untrain", OwnName()), delegate
		{
			UntrainProfession();
			onYes?.Trigger();
		}, null, false, LocalizationEngine.GetText("title_untrain"));
	}

	/// <summary>
	/// On confirmation, resets to the default class, clears the current action and then runs onYes.
	/// </summary>
	public void TryDemoteClass(Action onYes = null)
	{
		Game.I.confirmationMessage.PoseQuestion(LocalizationEngine.GetText("question_demote", OwnName()), delegate
		{
			SetClass(null);
			CleanRemoveFromCurrentAction();
			onYes?.Trigger();
		}, null, false, LocalizationEngine.GetText("title_demote"));
	}

	/// <summary>
	/// Requires the global switch, a self-curable state the pip actually has, adulthood, the
	/// ability to work, and no other active state that blocks work.
	/// </summary>
	public bool CanCureHimselfFrom(CreatureSpecialStateDefinition cssDef)
	{
		if (!Action_CureCSS.ALLOW_PIPS_TO_CURE_THEMSELVES)
		{
			return false;
		}
		if (cssDef.cannotSelfCure)
		{
			return false;
		}
		if (!HasSpecialState(cssDef))
		{
			return false;
		}
		if (IsChild)
		{
			return false;
		}
		if (!CanWork())
		{
			return false;
		}
		foreach (CreatureSpecialStateLogic specialState in specialStates)
		{
			if (cssDef.ID != specialState.cssDef.ID && specialState.cssDef.cannotWork)
			{
				return false;
			}
		}
		return true;
	}
}
