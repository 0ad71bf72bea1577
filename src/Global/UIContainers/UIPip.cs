/*
 * Renders a creature portrait in the UI from a creature definition plus optional job, race, class,
 * VIP or morph overrides, layering hair, chin, hat and tool images over a body image. OnEnable
 * runs InitialiseGraphics, RefreshGraphics, SetupDetailAnimations, an optional auto animation and
 * finally UpdateColorIndices, so the inspector fields decide the first look. RefreshGraphics picks
 * materials, sprites and overrides, then rebuilds the body animator through AssignSexAndAnimation.
 * SetCreature and the two SetDefinition overloads are the runtime entry points that fill the
 * fields and call into these. The colour index is stored by AssignColorIndex and reaches the
 * shader only when UpdateColorIndices runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIPip : MonoBehaviour
{
	/// <summary>
	/// Picks the main or alternate animator prefab and the hair and chin sprite sets; a morph with
	/// forceSex overwrites it.
	/// </summary>
	public bool isMale = true;

	/// <summary>
	/// When not NONE, this animation is played on every enable, after the graphics are set up.
	/// </summary>
	public AnimChoice autoAnim = AnimChoice.NONE;

	public static bool TEST_IN_EDITOR;

	[HideInInspector]
	public SpriteSwapAnimator ssAnimator;

	/// <summary>
	/// Used instead of ssAnimator when Creature.USE_ANIM_CURSORS is set; created on first need and
	/// then reused.
	/// </summary>
	public AnimCursor animCursor;

	public CreatureDefinition CreatureDefinition;

	/// <summary>
	/// RefreshGraphics applies the forced overrides in the order job, race, class, VIP, so a later
	/// one can replace the hat and tool set by an earlier one.
	/// </summary>
	public JobDefinition ForcedJobDefinition;

	public VipDefinition ForcedVIP;

	public RaceDefinition ForcedRace;

	public ClassDefinition ForcedClass;

	public Image creatureImage;

	public Image hairImage;

	public Image chinImage;

	public Image toolImage;

	public Image hatImage;

	/// <summary>
	/// Passed to SpritesHandler with the current sex to pick the hair sprite; ResetToDefaultPip
	/// sets it to 1.
	/// </summary>
	public int hairIndex;

	public int colorIndex;

	/// <summary>
	/// Frame shown by PlayAnimation outside play mode, where no animator runs; it must lie within
	/// the chosen animation's frame array.
	/// </summary>
	public int frameIndex;

	public int chinIndex;

	/// <summary>
	/// When set, its animator replaces the creature definition's in AssignSexAndAnimation; set by
	/// SetDefinition for elder definitions and cleared by ResetToDefaultPip.
	/// </summary>
	private ElderDefinition elderDefinition;

	/// <summary>
	/// While true, RefreshGraphics leaves the materials alone so the pulse material from SetHinted
	/// stays on creatureImage.
	/// </summary>
	private bool hinted;

	/// <summary>
	/// Does nothing until Game.Ready and a definition is assigned. Pips get the pip material, hair
	/// and chin from the indices, then the forced overrides; other creatures get the creature
	/// material with every overlay blanked.
	/// </summary>
	public void RefreshGraphics()
	{
		if (!Game.Ready)
		{
			return;
		}
		if (!CreatureDefinition)
		{
			return;
		}
		if (CreatureDefinition.isPip)
		{
			if (!hinted)
			{
				creatureImage.material = SpritesHandler.Instance.matUIPip;
				hairImage.material = SpritesHandler.Instance.matUIPip;
				chinImage.material = SpritesHandler.Instance.matUIPip;
			}
			AssignHairSprite(hairIndex, chinIndex, isMale);
			AssignColorIndex(colorIndex);
			if (ForcedJobDefinition != null)
			{
				SetJob(ForcedJobDefinition);
			}
			if (ForcedRace != null)
			{
				SetRace(ForcedRace);
			}
			if (ForcedClass != null)
			{
				SetClass(ForcedClass);
			}
			if (ForcedVIP != null)
			{
				SetVIP(ForcedVIP);
			}
			// Runs after AssignHairSprite and the overrides, so child pips always end with blank
			// hair and chin whatever the indices say.
			if (CreatureDefinition.isChild)
			{
				hairImage.sprite = SpritesHandler.Instance.emptySprite;
				chinImage.sprite = SpritesHandler.Instance.emptySprite;
			}
		}
		else
		{
			if (!hinted)
			{
				creatureImage.material = SpritesHandler.Instance.matUICreature;
				hairImage.material = SpritesHandler.Instance.matUICreature;
				chinImage.material = SpritesHandler.Instance.matUICreature;
			}
			toolImage.sprite = SpritesHandler.Instance.emptySprite;
			hatImage.sprite = SpritesHandler.Instance.emptySprite;
			hairImage.sprite = SpritesHandler.Instance.emptySprite;
			chinImage.sprite = SpritesHandler.Instance.emptySprite;
		}
		// Reached for pips and non-pips alike, after all sprite work, so the animator matches the
		// final definition.
		AssignSexAndAnimation(isMale);
	}

	/// <summary>
	/// A sprite missing for an index falls back to emptySprite, so the image shows nothing instead
	/// of holding a null sprite.
	/// </summary>
	private void AssignHairSprite(int _hairIndex, int _chinIndex, bool _isMale)
	{
		Sprite hairSprite = SpritesHandler.Instance.GetHairSprite(_hairIndex, _isMale);
		if (hairSprite == null)
		{
			hairSprite = SpritesHandler.Instance.emptySprite;
		}
		hairImage.sprite = hairSprite;
		Sprite chinSprite = SpritesHandler.Instance.GetChinSprite(_chinIndex, _isMale);
		if (chinSprite == null)
		{
			chinSprite = SpritesHandler.Instance.emptySprite;
		}
		chinImage.sprite = chinSprite;
	}

	/// <summary>
	/// Only stores the index; the shader changes when updateColorIndices is true or a later
	/// UpdateColorIndices call runs, as in OnEnable and CopyVisuals.
	/// </summary>
	public void AssignColorIndex(int i, bool updateColorIndices = false)
	{
		colorIndex = i;
		if (updateColorIndices)
		{
			UpdateColorIndices();
		}
	}

	/// <summary>
	/// With shader optimisation on, the raw index goes to SpritesHandler, but only once Game.Ready;
	/// otherwise it is encoded in the red channel of _SwapIndices as index/256, e.g. index 12 gives
	/// 0.046875. Body, hair and chin always receive the same value.
	/// </summary>
	public void UpdateColorIndices()
	{
		if (Creature.OPTIMIZE_SHADERS)
		{
			if (Game.Ready)
			{
				SpritesHandler.Instance.SetPipSwapIndex(creatureImage, colorIndex);
				SpritesHandler.Instance.SetPipSwapIndex(hairImage, colorIndex);
				SpritesHandler.Instance.SetPipSwapIndex(chinImage, colorIndex);
			}
		}
		else
		{
			Color sIVector = new Color((float)colorIndex / 256f, 0f, 0f, 0f);
			MaterialPropUtils.SetMaterialColor(creatureImage, "_SwapIndices", sIVector);
			MaterialPropUtils.SetMaterialColor(hairImage, "_SwapIndices", sIVector);
			MaterialPropUtils.SetMaterialColor(chinImage, "_SwapIndices", sIVector);
		}
	}

	/// <summary>
	/// Skipped outside play mode. The previous animator is stopped and destroyed first so repeated
	/// calls never stack instances. Prefab choice: male uses ssAnimatorGo, female the alternate,
	/// falling back to ssAnimatorGo when no alternate exists, and an elder definition overrides
	/// both.
	/// </summary>
	private void AssignSexAndAnimation(bool isMale)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (ssAnimator != null)
		{
			ssAnimator.StopAllAnimations();
			UnityEngine.Object.Destroy(ssAnimator.gameObject);
		}
		GameObject gameObject = (isMale ? CreatureDefinition.ssAnimatorGo : CreatureDefinition.ssAnimatorGo_alternate);
		if (CreatureDefinition.ssAnimatorGo_alternate == null)
		{
			gameObject = CreatureDefinition.ssAnimatorGo;
		}
		if (elderDefinition != null)
		{
			gameObject = elderDefinition.ssa.gameObject;
		}
		if (!Creature.USE_ANIM_CURSORS)
		{
			// Parented under creatureImage keeping its world position; the new animator drives
			// creatureImage through imageUI.
			GameObject animatorInstance = UnityEngine.Object.Instantiate(gameObject, creatureImage.transform, true);
			ssAnimator = animatorInstance.GetComponent<SpriteSwapAnimator>();
			ssAnimator.imageUI = creatureImage;
		}
		else
		{
			if (animCursor == null)
			{
				animCursor = new AnimCursor();
			}
			// The cursor is given the prefab's own SpriteSwapAnimator, with no instance spawned,
			// and starts on Idle.
			animCursor.Initialise(creatureImage, gameObject.GetComponent<SpriteSwapAnimator>());
			animCursor.Play(AnimChoice.Idle, false, 0, true, true);
		}
		creatureImage.ForceNativeSize();
		SetupDetailAnimations();
		// Hair and chin are visible only for adult workers.
		hairImage.SetActive(CreatureDefinition.IsWorker() && !CreatureDefinition.isChild);
		chinImage.SetActive(CreatureDefinition.IsWorker() && !CreatureDefinition.isChild);
	}

	/// <summary>
	/// Outside play mode no animator instance exists, so it initialises the prefab's animator,
	/// finds the animation named like the enum value and shows frame frameIndex, passing the same
	/// choice and frame to child detail animations. In play mode it drives the cursor or ssAnimator
	/// and resizes the image to the new sprite.
	/// </summary>
	public void PlayAnimation(AnimChoice choice)
	{
		if (!Application.isPlaying)
		{
			GameObject gameObject = (isMale ? CreatureDefinition.ssAnimatorGo : CreatureDefinition.ssAnimatorGo_alternate);
			SpriteSwapAnimator component = gameObject.GetComponent<SpriteSwapAnimator>();
			component.Initialise(canChangeSkins: false);
			SpriteSwapAnimation spriteSwapAnimation = component.animations.FirstOrDefault((SpriteSwapAnimation x) => x.animationName == choice.ToString());
			if (spriteSwapAnimation != null)
			{
				creatureImage.AssignSprite(spriteSwapAnimation.frames[frameIndex]);
				PipDetailAnimation[] componentsInChildren = GetComponentsInChildren<PipDetailAnimation>();
				foreach (PipDetailAnimation detailAnimation in componentsInChildren)
				{
					detailAnimation.HandleSpriteSwap(choice, frameIndex);
				}
			}
		}
		else
		{
			if (Creature.USE_ANIM_CURSORS)
			{
				animCursor.Play(choice, false, 0, true, true);
				creatureImage.ForceNativeSize();
				return;
			}
			// Reached when no instance was spawned, for example before AssignSexAndAnimation ran
			// in play mode.
			if (ObjectUtils.IsNull(ssAnimator))
			{
				Debug.LogError("Null SS animator! Check!");
				return;
			}
			ssAnimator.Play(choice.ToString(), false, 0, true, false);
			ssAnimator.imageUI.ForceNativeSize();
		}
	}

	/// <summary>
	/// For workers, binds the tool, hat, hair and chin animations to the current animator or
	/// cursor, and pushes the hat to Config.PIPO_HAT_DEPTH on z.
	/// </summary>
	private void InitialiseGraphics()
	{
		if ((bool)CreatureDefinition && CreatureDefinition.IsWorker())
		{
			Vector3 position = toolImage.transform.position;
			toolImage.transform.position = position;
			GetComponentInChildren<ToolAnimation>().InitialiseSwap(ssAnimator, animCursor, isMale);
			position = hatImage.transform.position;
			position.z = Config.PIPO_HAT_DEPTH;
			hatImage.transform.position = position;
			GetComponentInChildren<HatAnimation>().InitialiseSwap(ssAnimator, animCursor, isMale);
			// Hair and chin positions are captured before InitialiseSwap and written back after
			// it, undoing any position change that call makes.
			position = hairImage.transform.position;
			GetComponentInChildren<HairAnimation>().InitialiseSwap(ssAnimator, animCursor, isMale);
			hairImage.transform.position = position;
			position = chinImage.transform.position;
			GetComponentInChildren<ChinAnimation>().InitialiseSwap(ssAnimator, animCursor, isMale);
			chinImage.transform.position = position;
		}
		creatureImage.ForceNativeSize();
	}

	/// <summary>
	/// InitialiseGraphics binds to whatever animator is present at that point; RefreshGraphics then
	/// rebuilds it and SetupDetailAnimations rebinds the details. The colour goes out last because
	/// RefreshGraphics only stores it.
	/// </summary>
	private void OnEnable()
	{
		InitialiseGraphics();
		RefreshGraphics();
		SetupDetailAnimations();
		if (autoAnim != AnimChoice.NONE)
		{
			PlayAnimation(autoAnim);
		}
		UpdateColorIndices();
	}

	/// <summary>
	/// Dereferences CreatureDefinition, so a definition must be assigned. Rebinds every
	/// PipDetailAnimation child to the current animator or cursor, which is needed after each
	/// animator rebuild.
	/// </summary>
	private void SetupDetailAnimations()
	{
		if (CreatureDefinition.IsWorker())
		{
			PipDetailAnimation[] componentsInChildren = GetComponentsInChildren<PipDetailAnimation>();
			foreach (PipDetailAnimation detailAnimation in componentsInChildren)
			{
				detailAnimation.InitialiseSwap(ssAnimator, animCursor, isMale);
			}
		}
		creatureImage.ForceNativeSize();
	}

	/// <summary>
	/// The building's hat and tool alternates each take precedence over its job on their own.
	/// </summary>
	public void SetItemsOf(BuildingDefinition b, bool keepForever = false)
	{
		if (b.hatAlternateDefinition != null)
		{
			SetHatOf(b.hatAlternateDefinition, keepForever);
		}
		else
		{
			SetHatOf(b.jobDefinition, keepForever);
		}
		if (b.toolAlternateDefinition != null)
		{
			SetToolOf(b.toolAlternateDefinition, keepForever);
		}
		else
		{
			SetToolOf(b.jobDefinition, keepForever);
		}
	}

	public void SetJob(JobDefinition job, bool keepForever = false)
	{
		SetHatOf(job, keepForever);
		SetToolOf(job, keepForever);
	}

	/// <summary>
	/// A null definition or a missing hat sprite leaves the hat empty.
	/// </summary>
	public void SetHatOf(JobDefinition def, bool keepForever = false)
	{
		Sprite sprite = null;
		if (def != null)
		{
			sprite = def.HatSprite;
		}
		if (sprite == null)
		{
			sprite = SpritesHandler.Instance.emptySprite;
		}
		hatImage.sprite = sprite;
		hatImage.ForceNativeSize();
	}

	public void SetToolOf(JobDefinition def, bool keepForever = false)
	{
		Sprite sprite = null;
		if (def != null)
		{
			sprite = def.toolSprite;
		}
		if (sprite == null)
		{
			sprite = SpritesHandler.Instance.emptySprite;
		}
		toolImage.sprite = sprite;
		toolImage.ForceNativeSize();
	}

	/// <summary>
	/// Leaves hair and chin untouched.
	/// </summary>
	public void RemoveItems()
	{
		hatImage.sprite = SpritesHandler.Instance.emptySprite;
		toolImage.sprite = SpritesHandler.Instance.emptySprite;
	}

	public void SetMorph(MorphDefinition morphDef)
	{
		ShowGraphicsForMorph(morphDef);
	}

	/// <summary>
	/// Clears hat and tool first, so a null morph leaves a bare pip. A visual creature goes through
	/// SetDefinition, which refreshes graphics and reapplies the forced fields. The colour is only
	/// stored here, not sent to the shader.
	/// </summary>
	private void ShowGraphicsForMorph(MorphDefinition _morphDef)
	{
		RemoveItems();
		if (_morphDef == null)
		{
			return;
		}
		if (_morphDef.visualCreature != null)
		{
			SetDefinition(_morphDef.visualCreature);
		}
		if (_morphDef.forceSex)
		{
			isMale = _morphDef.maleSex;
		}
		hairImage.enabled = !_morphDef.hideHair;
		chinImage.enabled = !_morphDef.hideHair;
		if (_morphDef.forceColor)
		{
			AssignColorIndex(_morphDef.forcedColorIndex);
		}
		// A null visual job yields empty hat and tool sprites.
		SetHatOf(_morphDef.visualJob, keepForever: true);
		SetToolOf(_morphDef.visualJob);
	}

	/// <summary>
	/// Applies race, then morph, then job, so the VIP's job sets hat and tool after any morph has
	/// cleared them.
	/// </summary>
	public void SetVIP(VipDefinition vipDef)
	{
		if (vipDef == null)
		{
			return;
		}
		if (vipDef.raceDefinition != null)
		{
			SetRace(vipDef.raceDefinition);
		}
		if (vipDef.visualMorph != null)
		{
			ShowGraphicsForMorph(vipDef.visualMorph);
		}
		if (vipDef.visualJob != null)
		{
			SetJob(vipDef.visualJob);
		}
	}

	public void SetRace(RaceDefinition raceDef)
	{
		if (raceDef == null)
		{
			return;
		}
		if (raceDef.morph != null)
		{
			ShowGraphicsForMorph(raceDef.morph);
		}
	}

	/// <summary>
	/// Moves the colour into the class range only when below colorStartIndex, by adding the start:
	/// start 8 and index 3 give 11, while index 9 stays 9. The result is pushed to the shader at
	/// once, then the class's idle job sets hat and tool.
	/// </summary>
	public void SetClass(ClassDefinition classDef)
	{
		if (ObjectUtils.NotNull(classDef))
		{
			int classColorIndex = colorIndex;
			if (classColorIndex < classDef.colorStartIndex)
			{
				classColorIndex += classDef.colorStartIndex;
			}
			AssignColorIndex(classColorIndex, updateColorIndices: true);
			SetJob(classDef.idleJobDef);
		}
	}

	/// <summary>
	/// Copies sex and colour from the live pip, rebuilds the animator and pushes the colour to the
	/// shader straight away.
	/// </summary>
	public void CopyVisuals(Pipo pip)
	{
		isMale = pip.isMale;
		AssignSexAndAnimation(pip.isMale);
		AssignColorIndex(pip.pipColorIndex);
		UpdateColorIndices();
		AssignHairSprite(pip.pipHairIndex, pip.pipHairIndex, pip.isMale);
	}

	/// <summary>
	/// Activates the object first. For pips, morph, VIP, class and job are applied in that order,
	/// so an assigned job sets the final hat and tool. The animation then follows state: dead plays
	/// Dead, disappeared hides the object, a special state plays the creature's idle animation,
	/// anything else plays Idle.
	/// </summary>
	public void SetCreature(Creature creature)
	{
		gameObject.SetActive(value: true);
		CreatureDefinition = creature.definition;
		if (creature is Pipo)
		{
			Pipo pipo = creature as Pipo;
			CopyVisuals(pipo);
			SetMorph(pipo.MorphDefinition);
			SetVIP(pipo.VipDefinition);
			SetClass(pipo.ClassDefinition);
			if (pipo.jobDefinition != null)
			{
				SetJob(pipo.jobDefinition);
			}
		}
		if (creature.IsDead(DeathType.Death))
		{
			PlayAnimation(AnimChoice.Dead);
		}
		else if (creature.IsDead(DeathType.Disappear))
		{
			base.gameObject.SetActive(value: false);
		}
		else if (creature.HasAnySpecialState(Alignment.NONE))
		{
			PlayAnimation(creature.GetIdleAnim());
		}
		else
		{
			PlayAnimation(AnimChoice.Idle);
		}
	}

	/// <summary>
	/// With hinted true the pulse material is set before the refresh, which then keeps it; passing
	/// false does not clear an existing hint.
	/// </summary>
	public void SetDefinition(CreatureDefinition cDef, bool refreshGraphics = true, bool hinted = false)
	{
		CreatureDefinition = cDef;
		if (hinted) SetHinted(true);
		if (refreshGraphics)
		{
			RefreshGraphics();
		}
	}

	/// <summary>
	/// Starts from the default pip, then maps each definition type to the creature shown: creature
	/// definitions as they are, elders as "Elder" with the elder's animator, everything else as
	/// "Pip" with that type's overrides. Unhandled types throw ArgumentOutOfRangeException. The
	/// closing RefreshGraphics also reapplies the forced fields.
	/// </summary>
	public void SetDefinition(GameElementDefinition gDef)
	{
		ResetToDefaultPip();
		switch (gDef.DefType)
		{
		case GameDefinitionType.CreatureDefinition:
			CreatureDefinition = gDef as CreatureDefinition;
			break;
		case GameDefinitionType.ElderDefinition:
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Elder");
			elderDefinition = gDef as ElderDefinition;
			break;
		case GameDefinitionType.VIPDefinition:
		{
			VipDefinition vipDef = gDef as VipDefinition;
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			SetVIP(vipDef);
			break;
		}
		case GameDefinitionType.MorphDefinition:
		{
			MorphDefinition morphDef = gDef as MorphDefinition;
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			SetMorph(morphDef);
			break;
		}
		case GameDefinitionType.ClassDefinition:
		{
			ClassDefinition classDef = gDef as ClassDefinition;
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			SetClass(classDef);
			break;
		}
		case GameDefinitionType.ActionDefinition:
		case GameDefinitionType.CSSDefinition:
		case GameDefinitionType.LabelDefinition:
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			break;
		case GameDefinitionType.JobDefinition:
		{
			JobDefinition jobDefinition = gDef as JobDefinition;
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			// The class goes first so this job's hat and tool replace the class's idle job items.
			if (jobDefinition.ClassDefinition != null)
			{
				SetClass(jobDefinition.ClassDefinition);
			}
			SetJob(jobDefinition);
			break;
		}
		case GameDefinitionType.RaceDefinition:
		{
			RaceDefinition raceDef = gDef as RaceDefinition;
			CreatureDefinition = Game.I.creaturesHandler.GetDefinitionByName("Pip");
			SetRace(raceDef);
			break;
		}
		default:
			throw new ArgumentOutOfRangeException();
		}
		RefreshGraphics();
	}

	/// <summary>
	/// Does not refresh graphics. Clears items, sets hair 1, chin 0 and colour 0 (stored only) and
	/// drops any elder; isMale, hinted and the forced fields stay as they were.
	/// </summary>
	public void ResetToDefaultPip()
	{
		SetDefinition(Game.I.creaturesHandler.PipDefinition, refreshGraphics: false);
		RemoveItems();
		hairIndex = 1;
		chinIndex = 0;
		AssignColorIndex(0);
		elderDefinition = null;
	}

	/// <summary>
	/// Only creatureImage's material changes; hair and chin keep theirs.
	/// </summary>
	public void SetHinted(bool choice)
	{
		hinted = choice;
		if (choice)
		{
			creatureImage.material = Game.I.materialHelper.GetPulseMaterial(PulseColor.BLACK);
		}
		else
		{
			creatureImage.material = Game.I.materialHelper.uiPipsMaterial;
		}
	}
}
