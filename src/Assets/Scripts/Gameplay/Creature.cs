using System;
using UnityEngine;
using Cat.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class Creature: GameWorldElement, ISaveable, IGameplayElement {
	/// <summary>
	/// Shared by every creature; RegisterUID draws from it only while UID is still 0, so 0 means no
	/// identifier has been assigned yet.
	/// </summary>
	public static UIDFactory UIDs = new UIDFactory();

	public static bool DEBUG_TALKING = false;
	public static bool DEBUG_STOPPING = false;
	public static bool USE_SHADOWS = true;
	public static bool USE_ANIM_CURSORS = true;
	public int UID  = 0;

	/// <summary>
	/// KeepPerformFreeCourseCO raises CURR_PER_FRAME each time it picks a new course and waits a
	/// frame while the counter is above LIMIT_PER_FRAME; because the test is "&gt;", the counter
	/// values 0 to 5 still allow a pick, so six choices go through before the wait starts.
	/// </summary>
	static int LIMIT_PER_FRAME = 5;
	public static int CURR_PER_FRAME = 0;

	public bool DEBUG_ANIMATION = false;
	public bool DEBUG_MOVEMENT = false;

	public bool SELECT_VERBOSE = false;
	public bool DEBUG_COURSES = false;

	/// <summary>
	/// Counts creatures with a balloon showing; StartSpeaking and StopSpeaking change it only when
	/// isSpeaking flips, so each creature adds at most one, and TestSpeakShortRandom compares it to
	/// the configured maximum.
	/// </summary>
	public static int TotalCreaturesSpeaking = 0;
    /// <summary>
    /// One cached WaitForSeconds that SpeakShortCO reuses, so it does not allocate a new wait
    /// object on every call.
    /// </summary>
    static WaitForSeconds Wait1 = new WaitForSeconds(1f);
	public static int TotalCreaturesTalking = 0;

	public CircleCollider2D trigger;
	public SpriteRenderer creatureSpriteRenderer;
	public SpriteSwapAnimator ssAnimator;

	public AnimCursor animCursor;

	public Transform shadeTr;
	public CreatureShadow shadow;

	/// <summary>
	/// Set in Initialise from a pooled BalloonPopUp; StartSpeaking returns early while it is not
	/// set.
	/// </summary>
	Ref<BalloonPopUp> speakBalloonPopUpRef;
	public GameElementInfoUI infoUI;
	public AnimationCurve spiritOutCurve;
	public AnimationCurve spiritSideCurve;

	[Header("Special FXs")]
	public SpecialFX runPsPrefab;

	/// <summary>
	/// Invoke cannot pass arguments, so GetInTheOpenThenKill stores the kill options here and
	/// KillInvoked reads them back after the delay.
	/// </summary>
	NotificationType invokeNotificationType = NotificationType.NONE;
	bool invokeBloody   = false;

	/// <summary>
	/// Maps each renderer to the material it had after Initialise; ClearPulsing writes these back
	/// to end a pulse or highlight.
	/// </summary>
	protected Dictionary<SpriteRenderer, Material> startMaterials = new Dictionary<SpriteRenderer, Material>();

	public CreatureDefinition definition;
	public bool isMale = true;
	/// <summary>
	/// The definition whose graphics are currently built; ShowGraphicsForDefinition compares
	/// against it to skip rebuilding the animator when nothing changed.
	/// </summary>
	public CreatureDefinition visualDefinition;
	public BuildingDwelling homeBuilding;
	public MapTerrain homeTerrain;
	public Ref<Building> placedInsideBuilding;

	/// <summary>
	/// Turn-based timers that UpdateTurnTimers steps once per new day and drops when their
	/// remaining turns reach exactly 0.
	/// </summary>
	List<TurnTimer> timers = new List<TurnTimer>();

	public CreatureSaveData saveData = new CreatureSaveData();
	public string ownName;

	public CreatureState creatureState;
	public List<CreatureSpecialStateLogic> specialStates;
	TurnTimerMono leavingCountdown;

	public bool _isFree  = false;

	/// <summary>
	/// Speed in pixels, -1 until SetSpeed runs; CurrentSpeed turns it into world units by dividing
	/// by 64.
	/// </summary>
	public int currentSpeedPx = -1;

	protected WalkableGrid walkableGrid;
	protected Waypoint currentWaypoint = null;

	protected bool _canBeTalkInterrupted        = false;
	protected bool _canBeMoveInterrupted        = false;
	protected bool _blockedMovements     = false;

	protected bool _onTheMove    = false;
	bool _willBeKilledAtNight   = false;
	bool _canPassOnUnwalkableTerrain = false;
	protected bool _willStayOutsideAtNight  = false;
	protected bool _isLogicPaused     = false;
	protected bool _isNotWalking    = false;

	protected List<ResourceType> transportedResources = new List<ResourceType>();

	bool lookingLeft        = false;
	bool stoppedAnimation   = false;

	/// <summary>
	/// Counts nested PauseAllLogic calls so that _isLogicPaused clears only after the same number
	/// of UnpauseAllLogic calls; notWalkingCauses does the same for PauseWalking.
	/// </summary>
	protected int logicPausingCauses = 0;
	int notWalkingCauses = 0;

	public List<Creature> targetAnimCreatures = new List<Creature>();

	public SpriteRenderer[] transportedResourcesSRS;
	protected Creature drivenCreature;
	protected Creature driverCreature;
	protected Creature rideCreature;
	protected List<Creature> ridingCreatures = new List<Creature>();
	public RidingType ridingType  = RidingType.Sitting;

	/// <summary>
	/// The animation choices that IsWorkAnim treats as working animations.
	/// </summary>
	AnimChoice[] workAnims  = new AnimChoice[] { AnimChoice.Work, AnimChoice.Work_Bow, AnimChoice.Work_Digging, AnimChoice.Work_FrontWave, AnimChoice.Work_Impale, AnimChoice.Work_WaveUp, AnimChoice.Work_Hammer };

	/// <summary>
	/// While false, RequestMove refuses every new movement before doing anything else.
	/// </summary>
	public bool _canAcceptNewMoveRequests = true;

	/// <summary>
	/// The last animation and stop-frame flag that were played; SetAnimation uses them to skip
	/// repeats, and ResetupAnimator replays them on a freshly built animator.
	/// </summary>
	AnimChoice currentAnim = AnimChoice.NONE;
	bool currentStopFrame = false;
	Action onAnimChange;

	protected float pulseInfoCooldown = 0f;
	protected float pulseColorCooldown = 0f;

	MovementBehaviour currentMovement = null;

	/// <summary>
	/// Handle to the running KeepPerformFreeCourseCO so ClearFreeCourseState can stop it.
	/// </summary>
	Coroutine freeCourseCo = null;
	/// <summary>
	/// Movement steps queued by AddNewMovementFromBlueprintToExistingCourse; StartFreeCourse hands
	/// this same list to PerformCourseCO, which empties it as it plays each step.
	/// </summary>
	List<MovementBehaviour> currentFreeCourse = new List<MovementBehaviour>();

	/// <summary>
	/// A single context object that is re-Setup and passed to every movement this creature creates,
	/// so all movements share it.
	/// </summary>
	protected MovementBehaviourContext _movementBehaviourContext = new MovementBehaviourContext();

	MovementCourseBlueprint currentCourseBlueprint = null;
	public Coroutine currentCourseCo = null;
	public Coroutine currentMoveCo = null;

	/// <summary>
	/// Set true by PerformCourse and set false only when PerformCourseCO has played out the whole
	/// list.
	/// </summary>
	bool isInMiddleOfCourse = false;

	public static bool OPTIMIZE_SHADERS   => true;

	DynamicTraits dynamicTraits   = new DynamicTraits();
	/// <summary>
	/// Reused buffer that GetAllTraits refills and returns; every caller gets the same list, which
	/// the next call overwrites.
	/// </summary>
	protected List<ParameterizedTrait> allTraitsCache   = new List<ParameterizedTrait>();
	public HashSet<Creature> currentCollidingCreatures = new HashSet<Creature>();

	private SpecialFX bloodyFX;

	/// <summary>
	/// FX instances attached through AddFXPrefab; HideGraphics and ShowGraphics toggle them, and
	/// RemoveFXPrefab finds them by name.
	/// </summary>
	HashSet<SpecialFX> addedFXs = new HashSet<SpecialFX>();
	public HashSet<GameObject> addedSSs = new HashSet<GameObject>();


	bool destroyed  = false;

	KillParams currentKillParams;
	bool isMarkedForAnimatedKilling = false;
	CreatureSpecialStateDefinition markedCSS;

	Ref<ParticleSystem> runPs;

	bool isSpeedForced = false;
	bool isSpeaking     = false;
	float speakingTimer     = 0;

	public bool _isActionControlled    = false;
	bool _isEventControlled    = false;
	/// <summary>
	/// Lazily built static gem resources shared by all creatures; the amount is fixed from the
	/// global trait value at first access and is not recomputed afterwards.
	/// </summary>
	static Resource _deadHealthGem    = null;
	static Resource _deadSerenityGem    = null;
	/// <summary>
	/// Static parameters read by GemFunc_MatchRes and GemFunc_MatchScale; GetTotalProducedGems and
	/// GetTotGemsForScale set them just before GetTotalGemsWithFunc runs, so the predicates depend
	/// on these fields rather than on arguments.
	/// </summary>
	public static ResourceType GemFuncParam1;
	public static ScaleDefinition GemFuncParam2;
	public static bool GemFuncParam3;
	/// <summary>
	/// Caches of gem totals keyed by packed integers built in GetTotalProducedGems and
	/// GetTotGemsForScale; ClearModificationCaches empties both.
	/// </summary>
	Dictionary<int, int> totGemsCacheForRes = new Dictionary<int, int>();
	Dictionary<int, int> totGemsCacheForScale = new Dictionary<int, int>();
	/// <summary>
	/// When true, GetEatenFoods rebuilds its lists on the next call even if they are filled.
	/// </summary>
	public bool MustRecomputeFood;
	/// <summary>
	/// Food lists rebuilt by GetEatenFoods: accepted foods, rejected foods, and accepted foods
	/// including upgraded tiers.
	/// </summary>
	List<ResourceType> yesEatenFoodCache = new List<ResourceType>();
	List<ResourceType> noEatenFoodCache  = new List<ResourceType>();
	List<ResourceType> yesEatenFoodCache_higherTier = new List<ResourceType>();
	public bool CanBePicked;
	Building enteredBuilding = null;

	public bool skipDesaturation = false;

	public event Action<Creature> onChangeDefinition;
	public void RegisterUID()
	{
		if (UID == 0)
		{
			UID = UIDs.Get();
		}
	}

	public int GetUID()
	{
		return UID;
	}

	public Building EnteredBuilding => enteredBuilding;

	public override bool Alignable => true;

	/*================================================================================================*/
	public MapTerrain CurrentHomeTerrain {
		// A home building's terrain takes precedence over the stored home terrain.
		get {
			if(homeBuilding != null) {
				return homeBuilding.terrain;
			}

			return homeTerrain;
		}
	}

	public bool HasHome() {
		return homeBuilding.NotNull();
	}

	/// <summary>
	/// If the creature already had a different home and that building's Child is this creature, the
	/// old building releases it before the new home is stored; the food bar is then refreshed
	/// because RefreshFoodFeedback reads the home building.
	/// </summary>
	public void AssignHome(BuildingDwelling home)
    {
		if (homeBuilding.NotNull())
		{
			if (BuildingsHandler.VERBOSE_HOME_ASSIGNMENT)
			{
				Cat.Debug.LogError("[Home] {c.name} was previously assigned to " + homeBuilding.name, homeBuilding.gameObject);
			}

			if(homeBuilding != home && homeBuilding.Child == this) {
				homeBuilding.ForceChildCreature(null);
			}
		}
		this.homeBuilding = home;
		RefreshFoodFeedback();
	}

	/// <summary>
	/// Clears the home and then asks for the homeless special state; SetAsHomeless does nothing for
	/// a Pipo that does not need housing.
	/// </summary>
	public void RemoveHome(bool notify = true) {
        AssignHome(null);
		SetAsHomeless(false, notify);
    }

	/*================================================================================================*/
	public MapTerrain CurrentTerrainBelow  => Game.I.mapController.GetTerrain(GetVillagePos(false));

	public bool HasPlacedInsideBuilding => placedInsideBuilding.isSet;

	/// <summary>
	/// Uses the creature's own name, colorized unless forceNoColor is set, and falls back to the
	/// definition's pretty name when no own name exists.
	/// </summary>
	public string OwnName(bool forceNoColor = false)
	{
		if (ownName.Exists()) {
			if (forceNoColor) return ownName;
			return ColorHelper.Colorize(ownName, GameDefinitionType.CreatureDefinition);
		}
		return definition.GetPrettyName(forceNoColor);
	}

	public ISaveData SaveData => saveData;

    /*================================================================================================*/
	public bool IsReachingTarget { get; protected set; }

	/// <summary>
	/// Returns the value of the assignment, so callers always get true.
	/// </summary>
	public bool ForceReachingTarget()
    {
		return IsReachingTarget = true;
	}

	/*================================================================================================*/
	public bool IsTransportingResources => transportedResources.Count > 0;

	public ResourceType FirstTransportedResource {
		get { return IsTransportingResources ? transportedResources[0] : null; }
	}

	/*================================================================================================*/
	public void AddTransportedResource(ResourceType rType) {
		if(transportedResourcesSRS.Length == 0) return;

		if(transportedResourcesSRS.Length == 1) ClearTransportedResources();

		transportedResources.Add(rType);

		var lastIndex = transportedResources.Count-1;

		transportedResourcesSRS[lastIndex].sprite = rType.sprite;
		transportedResourcesSRS[lastIndex].enabled = true;
	}

	/*================================================================================================*/
	public void ClearTransportedResources() {
		transportedResources.Clear();

		for(int i = 0; i < transportedResourcesSRS.Length; ++i) {
			var sr = transportedResourcesSRS[i];
			sr.sprite = null;
			sr.enabled = false;

			if(OPTIMIZE_SHADERS) {
				for(int j=0; j<transportedResourcesSRS.Length; j++)
					transportedResourcesSRS[j].sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
			}
		}
	}

	/*================================================================================================*/
	public bool CanMoveOnTerrain(TerrainDefinition tDef) {
		if(definition.flying) {
			return true;
		}

		if(definition.inWater) {
			return tDef.watery;
		}

		if(_canPassOnUnwalkableTerrain) {
			return true;
		}

		return tDef.walkable;
	}

	public bool CanPassOnUnwalkableTerrain => _canPassOnUnwalkableTerrain;

	/*================================================================================================*/
	public float CurrentSpeed {
		get {
			if (TConfig.I.SuperFastPassTurn_RunSpeed && Game.I.IsAnyPassTurnTime()) {
				return 5 * currentSpeedPx * definition.moveSpeedMultiplier * (1f/64f);
			}

			return currentSpeedPx * definition.moveSpeedMultiplier * (1f/64f);
		}
	}

	public Vector2 LatestVelocity { get; set; }
	public override Transform TransformForFollow  => creatureSpriteRenderer.transform;

	/// <summary>
	/// Non-Pipo creatures and homeless ones are ready at once; a Pipo with a home is ready only if
	/// its movements are blocked, it is hidden, or it is set to stay outside at night.
	/// </summary>
	public bool IsReadyForNightSleep() {
		if(this is not Pipo) {
			return true;
		}

		if (homeBuilding == null) {
			return true;
		}

		return _blockedMovements || IsHidden() || _willStayOutsideAtNight;
	}

	/// <summary>
	/// Usable needs both _isFree and either being in the village or being a wild creature.
	/// </summary>
	public bool Usable {
		get { return (InVillage || definition.isWild) && _isFree; }
	}

	public bool InVillage {
		// Stored inverted in saveData.offVillage, so the saved flag is true when the creature is
		// away.
		get { return !saveData.offVillage; }
		set {
			saveData.offVillage = !value;
		}
	}

	/// <summary>
	/// Only a Pipo that is a VIP can be a defender, and then its VIP definition decides.
	/// </summary>
	public bool IsDefender {
		get {
			if(this is not Pipo) {
				return false;
			}

			Pipo pip = this as Pipo;

			if(pip.IsVip == false) {
				return false;
			}

			return pip.VipDefinition.IsDefender;
		}
	}

	/// <summary>
	/// Picks the first non-wild definition whose childDefinition is the current one; if none
	/// matches, null is passed on and SetDefinition's catch logs the error.
	/// </summary>
	public virtual void SetToAdult() {
		CreatureDefinition	adultDefinition   = null;
		var creatureDefinitions = Game.I.creaturesHandler.GetAllDefinitions();
		for (int i = 0; i < creatureDefinitions.Count; i++) {
			var cDef = creatureDefinitions[i];
			if (cDef.childDefinition == definition && cDef.isWild == false) {
				adultDefinition = cDef;
				break;
			}
		}

		SetDefinition(adultDefinition);
	}

	/// <summary>
	/// Gender is rolled only for new creatures; when loading it comes from the saved data inside
	/// SetDefinition.
	/// </summary>
	public void SetFirstDefinition(CreatureDefinition definition, bool isLoading = false, CreatureData data = null) {
		if(!isLoading) {
			RollPreGeneration();
		}

		SetDefinition(definition, isLoading, data);
	}

	/// <summary>
	/// When isLoading is true, data must be non-null because gender is read from it; any exception
	/// while switching is logged here and not rethrown.
	/// </summary>
	public void SetDefinition(CreatureDefinition definition, bool isLoading=false, CreatureData data=null) {
		try {

			if(isLoading) this.isMale = data.isMale;

			this.definition = definition;

			ShowGraphicsForDefinition(definition);

		} catch (Exception e) {
			Debug.LogError(e);
			if (definition == null)
			{
				Debug.LogError("ERROR: trying to set a null Creature Definition to this creature!");
			}
		}
	}

	/// <summary>
	/// Uses the alternate animator prefab for non-male creatures when one exists, raises flying
	/// creatures by flyHeight, applies the shadow index and then replays the current animation
	/// forced, so the new animator shows the same state as before.
	/// </summary>
	public virtual void ResetupAnimator() {
		var creatureShadow  = visualDefinition;

		GameObject ssGo = creatureShadow.ssAnimatorGo;

		if(!isMale && creatureShadow.ssAnimatorGo_alternate != null) {
			ssGo = creatureShadow.ssAnimatorGo_alternate;
		}

		InstantiateAnimator(ssGo);

		if(creatureShadow.flying) {
			if(USE_ANIM_CURSORS) {
				GraphicsTransform.localPosition += Vector3.up * creatureShadow.flyHeight;
			}
			else {
				ssAnimator.transform.localPosition += Vector3.up * creatureShadow.flyHeight;
			}
		}

		shadeTr.SetActive(USE_SHADOWS);

		if(shadow.IsNull()) shadow = shadeTr.GetComponent<CreatureShadow>();

		shadow.SetShade(creatureShadow.shadeIndex);

		SpritesHandler.Instance.SetPipBodyColorIndex(creatureSpriteRenderer, 0);

		SetAnimation(currentAnim, currentStopFrame, 0, true);
	}

	/// <summary>
	/// With anim cursors the prefab is never instantiated: its SpriteSwapAnimator serves only as a
	/// blueprint for a new AnimCursor drawing into creatureSpriteRenderer; otherwise the old
	/// animator object is destroyed and a copy of the prefab is parented under the sprite renderer.
	/// </summary>
	protected void InstantiateAnimator(GameObject prefab) {
		if(prefab == null) {
			Debug.LogError("No SSAnimator prefab!");
			return;
		}

		if(!USE_ANIM_CURSORS) {
			if(ssAnimator.NotNull()) {
				ssAnimator.StopAllAnimations();
				Destroy(ssAnimator.gameObject);
			}

			var go = Instantiate(prefab, creatureSpriteRenderer.transform, true);

			ssAnimator = go.GetComponent<SpriteSwapAnimator>();

			ssAnimator.renderer = creatureSpriteRenderer;
		}

		if(USE_ANIM_CURSORS) {
			var blueprint = prefab.GetComponent<SpriteSwapAnimator>();

			if(animCursor != null) {
				animCursor.StopAllAnimations();
				animCursor  = null;
			}

			animCursor  = new AnimCursor();
			animCursor.Initialise(creatureSpriteRenderer, blueprint);

			animCursor.Play(AnimChoice.Idle, false, 0, true, false);
		}
		else {
			ssAnimator.Play("Idle", false, 0, true, false);
		}
	}

	/// <summary>
	/// Rebuilds graphics and raises onChangeDefinition only when the shown definition actually
	/// changes.
	/// </summary>
	protected void ShowGraphicsForDefinition(CreatureDefinition _shownDefinition) {
		if (_shownDefinition == visualDefinition) {
			return;
		}

		visualDefinition = _shownDefinition;

		ResetupAnimator();

		onChangeDefinition.Trigger(this);
	}

	void RollPreGeneration() {
		isMale = RollIsMale();
	}

	protected virtual void RollPostVisuals() {

	}

	/// <summary>
	/// Each gender has about half the chance, using the game's own random source.
	/// </summary>
	protected virtual bool RollIsMale() {
		return CRandom.I.Float(true) > 0.5f;
	}

	/*================================================================================================*/
	public static Creature CreateNewCreature(string definitionName) {
		var creatureComp = Instantiate(Game.I.creaturesHandler.creaturePrefab).GetComponent<Creature>();
		creatureComp.SetFirstDefinition(DataLoader.LoadCreatureDefinition(definitionName));
		return creatureComp;
	}

	/*================================================================================================*/
	public virtual void Initialise(Vector3 startPosition = default, bool isLoading=false) {
		// Any Collider2D and Rigidbody2D found under the prefab are destroyed, so this creature's
		// physics comes only from the trigger and the rest of the setup.
		Collider2D existingCollider = GetComponentInChildren<Collider2D>();
		if(existingCollider != null) Destroy(existingCollider);

		Rigidbody2D existingRb = GetComponentInChildren<Rigidbody2D>();
		if(existingRb != null) Destroy(existingRb);

		_canAcceptNewMoveRequests = true;
		_isFree = true;
		_willBeKilledAtNight  = false;
		_isLogicPaused    = false;
		_willStayOutsideAtNight = false;
		_canPassOnUnwalkableTerrain = false;
		_onTheMove   = false;
		lookingLeft = false;
		logicPausingCauses = 0;
		IsReachingTarget = false;
		specialStates.Clear();

		SetState(CreatureState.Normal);

		SetAnimation(AnimChoice.Idle);

		if(OPTIMIZE_SHADERS) {
			creatureSpriteRenderer.sharedMaterial = SpritesHandler.Instance.SharedGameMaterial;
		}

		startMaterials[creatureSpriteRenderer] = creatureSpriteRenderer.sharedMaterial;

		InitialiseGraphics(isLoading);

		if(!isLoading) {
			RollPostVisuals();
		}

		// The run particle system is parented to the creature and kept in runPs so that SetSpeed
		// can toggle its emission and TeleportPos can clear its trail.
		if(runPsPrefab.NotNull()) {

			SpecialFX fx = Game.I.specialFXHandler.SpawnFX(runPsPrefab);

			PlaceHere(fx.gameObject, true);

			var fxPs = fx.GetComponentInChildren<ParticleSystem>();
			if(fxPs.NotNull()) {
				runPs.Set(fxPs);
			}
		}

		infoUI = Game.I.gameElementsInfosController.CreateNewInfoUI_Creature();
		infoUI.ClearScaleGems();
		infoUI.SetFollowing(transform, Vector3.up * 0.25f);
		infoUI.Show();
		infoUI.HideName();
		infoUI.RemoveAllNotifications();

		// The balloon is parented to the graphics pivot and placed slightly toward the camera so
		// it follows jumps and stays in front of the sprite.
		speakBalloonPopUpRef.Set(BalloonPopUp.GetInstance());
		speakBalloonPopUpRef.reference.Init(this);

		var popupTr = speakBalloonPopUpRef.reference.transform;

		popupTr.parent = GraphicsPivotTransform;
		popupTr.localPosition = Vector3.back * 0.25f;

		StopSpeaking();

		// Names are only generated for new creatures: pips get a random name for their gender,
		// while others get an empty name, so their object is named "C_" plus the definition name.
		if(!isLoading) {
			if(definition.isPip) SetCreatureName(Game.I.namesHandler.GetRandomName(isMale));
			else SetCreatureName(string.Empty);
		}

		walkableGrid = Game.I.walkableGrid;

		SetPos(startPosition);

		ClearTransportedResources();

		Game.I.creaturesHandler.Add(this);

		// These subscriptions drive all per-phase logic; OnDestroy removes them.
		Game.I.onStartPhasePreDay   += StartPhasePreDay;
		Game.I.onStartNewDay		+= StartNewDay;
		Game.I.onStartAfternoon		+= StartPhaseAfternoon;
		Game.I.onStartPhaseMorning	+= StartPhaseMorning;
		Game.I.onStartNight			+= StartNight;

		SetAtMaxFood();
		dynamicTraits.Clear();
		RefreshTraitsUI();

		// The animator calls OnFirstSwitch when it first switches to a new animation, which fires
		// the pending onAnimChange callback and TriggerSpecialAnimation.
		if(USE_ANIM_CURSORS) {
			animCursor.onFirstAnimSwitch   = OnFirstSwitch;
		}
		else {
			ssAnimator.onFirstAnimSwitch   = OnFirstSwitch;
		}
	}

	void OnDestroy()
	{
		// Game.I may already be gone when objects are destroyed during shutdown, so unsubscribing
		// is skipped in that case.
		if (!Game.I)
		{
			return;
		}

		Game.I.onStartPhasePreDay -= StartPhasePreDay;
		Game.I.onStartNewDay 	-= StartNewDay;
		Game.I.onStartAfternoon   -= StartPhaseAfternoon;
		Game.I.onStartPhaseMorning -= StartPhaseMorning;
		Game.I.onStartNight 	-= StartNight;

		try
		{
			Debug.LogError($"OnDestroy Creature {name}");
		}
		catch (Exception e)
		{
			Debug.LogError($"OnDestroy Creature EXCEPTION: {e}");
			throw;
		}
	}

	/*================================================================================================*/
	public void OnPlacedInside(bool choice)
    {
		if(choice) {
			if(this is Pipo && IsDead(DeathType.Death)) {
				infoUI.RemoveScaleGem(deadHealthGem);
				infoUI.RemoveScaleGem(deadSerenityGem);
			}
        }
        else {
			if(this is Pipo && IsDead(DeathType.Death)) {
				infoUI.AddScaleGem(deadHealthGem);
				infoUI.AddScaleGem(deadSerenityGem);
			}
		}

		ClearModificationCaches();

		RefreshDeathVisuals();
	}

	/// <summary>
	/// A normal death shows a grave frame when placed inside a building and the Dead animation
	/// otherwise; a Disappear death hides the graphics. Any other death type, or being alive,
	/// returns false.
	/// </summary>
	public bool RefreshDeathVisuals() {
		if(IsDead(DeathType.Death)) {
			if(HasPlacedInsideBuilding) {
				SetAnimation(AnimChoice.Grave, true, 0, true);
			}
			else {
				SetAnimation(AnimChoice.Dead, false, 0, true);
			}

			return true;
		}

		if(IsDead(DeathType.Disappear)) {
			HideGraphics();
			return true;
		}

		return false;
	}

	/*================================================================================================*/
	public void RefreshAfterLoad() {
		if(!RefreshDeathVisuals()) {
			if(IsAlive && CanWalk) {
				Do_Wander();
			}
		}
	}

	/// <summary>
	/// The first letter is uppercased before trimming, so "anna " becomes "Anna " and then "Anna",
	/// and the object is named "C_&lt;definition&gt;_Anna"; a leading space would be uppercased
	/// instead of the letter.
	/// </summary>
	public void SetCreatureName(string newName) {
		ownName = newName;

		if(!ownName.IsNullOrEmpty()) {
			ownName = ownName.Substring(0, 1).ToUpper() + ownName.Substring(1, ownName.Length-1);
			ownName = ownName.Trim();
		}

		var gName = "C_"+definition.name;

		if(!ownName.IsNullOrEmpty())
			gName += "_"+ownName;

		go.name = gName;

		infoUI.SetName(ownName);
	}

	public bool IsDead() {
		return creatureState == CreatureState.Dead;
	}

	/// <summary>
	/// True only when the creature is dead and its saved death type matches.
	/// </summary>
	public bool IsDead(DeathType deathType) {
		return IsDead() && deathType == saveData.deathType;
	}

	public bool IsAlive => !IsDead();

	public bool IsAdult => !IsChild && !IsElder;

	public bool IsElder => definition.isElder;

	public bool IsChild => definition.isChild;

	public bool IsPipOrElder => definition.isPip || definition.isElder;

	public bool IsPip => definition.isPip;

	/// <summary>
	/// A creature counts as a machine when it has the creatures handler's machine trait from any
	/// source checked by HasTrait.
	/// </summary>
	public bool IsMachine => HasTrait(Game.I.creaturesHandler.machineTrait);

	public bool HasTag(TraitDefinition _tagTrait) {
		return HasTrait(_tagTrait);
	}

	public void AddTag(TraitDefinition tagTrait) {
		AddDynamicTrait(tagTrait.DefaultParameterized);
	}

	/// <summary>
	/// Uses the default tag form when there is no target, no label and level 1; otherwise builds a
	/// parameterized trait and marks the label as encountered.
	/// </summary>
	public void AddTag(TraitDefinition tagTrait, int level, GameElementDefinition gedTarget, GameElementDefinition gedCondition = null, LabelDefinition labelDef = null) {
		if(gedTarget == null && level == 1 && labelDef == null) {
			AddTag(tagTrait);
			return;
		}

		ParameterizedTrait ptr = new ParameterizedTrait(tagTrait, level, gedTarget, gedCondition, labelDef);

		if(labelDef != null)
        {
			labelDef.SetEncountered();
        }

		AddDynamicTrait(ptr);
	}

	public int NTags
		=> dynamicTraits.Pairs.Count;

	/// <summary>
	/// The link is appended to the saved array; on the target side a "connection" popup shows the
	/// localized label text up to its first underscore, so "Friend_of" would show "Friend". Hidden
	/// labels get no popup.
	/// </summary>
	public void AddTagLink(TagLink tagLink, bool isTarget) {
		ArrayUtils.Append(ref saveData.tagLinks, tagLink);

		if(isTarget) {
			var keyRaw  = LocalizationEngine.GetText(tagLink.labelDef.LocKey).Split('_')[0];
			var key = LocKey.RAW(keyRaw);

			if (!tagLink.labelDef.Hidden)
			{
				infoUI.PopupTempPivot(new GameElementFeedback(
					SpritesHandler.Instance.GetGeneralIcon("connection"),
					key));
			}
		}
	}

	/// <summary>
	/// Looks the trait up as "tag_" plus the given text and removes its default parameterized form.
	/// </summary>
	public void RemoveTag(string s) {
		var trait = Game.I.traitsHandler.GetTraitByName("tag_"+s);
		RemoveDynamicTrait(trait.DefaultParameterized);

		infoUI.PopupTempPivot(new GameElementFeedback(
			SpritesHandler.Instance.GetGeneralIcon("tag_removal"),
			LocKey.RAW(trait.GetPrettyName(false))));
	}

	/// <summary>
	/// Removes every saved link with this label id, then shows a removal popup unless popUp is
	/// false.
	/// </summary>
	public void RemoveTagLink(int id, bool popUp = true) {
		saveData.tagLinks = saveData.tagLinks.Where(t => t.labelId != id).ToArray();

		LabelDefinition ldef = MonoSingleton<LabelsHandler>.I.GetLabelDefByID(id);

		if(popUp)
        {
			infoUI.PopupTempPivot(new GameElementFeedback(
				SpritesHandler.Instance.GetGeneralIcon("connection_removal"),
				new LocKey(ldef.LocKey)));
		}
	}

	public bool HasTagLink(int id) {
		for(int i=0; i<saveData.tagLinks.Length; i++) {
			if(saveData.tagLinks[i].labelId == id) return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first link with the given label id, or default(TagLink) when none matches.
	/// </summary>
	public TagLink GetTagLink(int defId) {
		for(int i=0; i<saveData.tagLinks.Length; i++) {
			TagLink t = saveData.tagLinks[i];

			if(t.labelId != defId) continue;

			return t;
		}

		return default;
	}

	public TagLink[] CurrentTagLinks => saveData.tagLinks;

	/*================================================================================================*/
	public bool CanBeTalkInterrupted() {
		if(DEBUG_TALKING) Debug.Log($"{name} Can be talk interrupted? {_canBeTalkInterrupted}");

		return _canBeTalkInterrupted && creatureState == CreatureState.Normal;
	}

	public void SetCanBeTalkInterrupted(bool choice) {
		_canBeTalkInterrupted = choice;
	}

	/// <summary>
	/// Blocked movements override the flag and always refuse interruption.
	/// </summary>
	public bool CanBeMoveInterrupted() {
		if(_blockedMovements) {
			return false;
		}

		if(DEBUG_TALKING) Debug.Log($"{name} Can be move interrupted? {_canBeMoveInterrupted}");

		return _canBeMoveInterrupted && creatureState == CreatureState.Normal;
	}

	/// <summary>
	/// While movements are blocked the request is ignored, so the flag keeps its previous value.
	/// </summary>
	public void SetCanBeMoveInterrupted(bool choice) {
		if(_blockedMovements) {
			return;
		}

		_canBeMoveInterrupted = choice;
	}

	void SetBlockedMovements(bool choice) {
		_blockedMovements = choice;
	}

	public bool AreMovementsBlocked() {
		return _blockedMovements;
	}

	/*================================================================================================*/
	public bool CanParticipateInEvents(bool canTargetStuck = false) {
		if(IsDead()) return false;

		if(!canTargetStuck && HasAnySpecialState()) {
			if(specialStates.Any(x=>x.cssDef.cannotParticipateInEvents)) return false;
		}

		return true;
	}

	/*================================================================================================*/
	public void SetOnTheMove(bool choice) {
		_onTheMove = choice;

		if(SELECT_VERBOSE) Debug.Log($"_on the move: {_onTheMove}");
	}

	public bool IsOnTheMove() {
		return _onTheMove;
	}

	/*================================================================================================*/
	public override void CheckEventReaction(EventDefinition eventDef) {
		// Iterates backwards so a special state that removes itself during its reaction does not
		// shift the states still to be visited.
		for(int i = specialStates.Count - 1; i >= 0; i--) {
			specialStates[i].CheckEventReaction(eventDef);
		}
	}

	/*================================================================================================*/
	public void PauseWalking() {
		_isNotWalking = true;
		notWalkingCauses++;
	}

	public void UnpauseWalking() {
		notWalkingCauses--;

		if(notWalkingCauses == 0) {
			_isNotWalking = false;
		}
	}

	public void ClearPauseWalking() {
		notWalkingCauses = 0;
		_isNotWalking = false;
	}

	/// <summary>
	/// Action or event control overrides everything, even death; otherwise dead creatures cannot
	/// walk, and living ones cannot while logic is paused, walking is paused or movements are
	/// blocked.
	/// </summary>
	public bool CannotWalk() {

		if (_isActionControlled)
		{
			return false;
		}

		if (_isEventControlled)
		{
			return false;
		}

		if (IsDead())
		{
			return true;
		}

		return _isLogicPaused || _isNotWalking || _blockedMovements;
	}

	public bool CanWalk => !CannotWalk();

	/*================================================================================================*/
	public void SetOccupied(WorkAction occupyAction = WorkAction.NONE) {
		ClearFreeCourseState();

		_isFree = false;

		if(occupyAction != WorkAction.NONE) {
			saveData.occupyAction = occupyAction;
		}

		Game.I.actionsHandler.UpdateCurrentAvailableActions();
	}

	public bool HasActionOccupying => saveData.occupyAction != WorkAction.NONE;

	/// <summary>
	/// Dead creatures stay occupied; freeing also clears the recorded action and the temporary
	/// not-pickable flag.
	/// </summary>
	public void SetFree() {
		if(IsDead()) return;

		_isFree = true;
		saveData.occupyAction = WorkAction.NONE;

		Game.I.actionsHandler.UpdateCurrentAvailableActions();

		TempNotPickableForWork = false;
	}

	public bool TempNotPickableForWork { get; set; }

	public bool ForcePickingForWork { get; set; }

	public bool Free {
		get {
			if(IsDead()) return false;

			return _isFree;
		}
	}

	/// <summary>
	/// True when any current special state is flagged unruly; Insane below does the same with the
	/// insane flag.
	/// </summary>
	public bool Unruly {
		get {
			foreach(var ss in specialStates) {
				if(ss.cssDef.unruly) return true;
			}

			return false;
		}
	}

	public bool Insane {
		get {
			foreach(var ss in specialStates) {
				if(ss.cssDef.insane) return true;
			}

			return false;
		}
	}

	/*================================================================================================*/
	public void ForceSprite(Sprite sprite, int nTurns = -1) {
		creatureSpriteRenderer.sprite = sprite;

		DisableAnimations();

		AddTurnTimer(nTurns, EnableAnimations);
	}

	/// <summary>
	/// stoppedAnimation makes SetAnimation return early until EnableAnimations clears it.
	/// </summary>
	public void DisableAnimations() {
		stoppedAnimation = true;

		if(USE_ANIM_CURSORS) {
			animCursor.StopAllAnimations();
		}
		else {
			ssAnimator.StopAllAnimations();
			ssAnimator.enabled = false;
		}
	}

	public void EnableAnimations() {
		stoppedAnimation = false;

		if(USE_ANIM_CURSORS) {
			animCursor.StopAllAnimations();
			animCursor.Play(AnimChoice.Idle, false, 0, true, false);
		}
		else {
			ssAnimator.enabled = true;
			ssAnimator.Play(AnimChoice.Idle.ToString(), false, 0, true, false);
		}
	}

	protected virtual void InitialiseGraphics(bool isLoading = false) {

	}

	/*================================================================================================*/
	public void SetAnimationAmong(AnimChoice[] choices) {
		SetAnimation(RandomUtilities.ChooseOne(choices));
	}

	/// <summary>
	/// Worker visuals cast CRandom.I.Int(6) to AnimChoice, picking among the enum's lowest values;
	/// all others play Idle.
	/// </summary>
	public void SetAnimationRandom() {
		if(visualDefinition.IsWorker()) {
			SetAnimation((AnimChoice)CRandom.I.Int(6));
			return;
		}

		SetAnimation(AnimChoice.Idle);
	}

	/// <summary>
	/// Yell counts as a walking animation here, so it follows the walk rules in SetAnimation and
	/// FixWalkAnim.
	/// </summary>
	protected bool IsWalkAnim(AnimChoice id) {
		switch(id) {
			case AnimChoice.Walk:
			case AnimChoice.Transport:
			case AnimChoice.WalkItem:
			case AnimChoice.Wade:
			case AnimChoice.Walk_Pain:
			case AnimChoice.Walk_Tired:
			case AnimChoice.Walk_Wind:
			case AnimChoice.Yell:
				return true;
			default:
				return false;
		}
	}

	protected bool IsWorkAnim(AnimChoice id) {
		for(int i=0; i<workAnims.Length; i++) {
			if(id == workAnims[i]) return true;
		}

		return false;
	}

	protected bool IsDanceAnim(AnimChoice id) {
		return id == AnimChoice.Dance;
	}

	protected bool IsIdleAnim(AnimChoice id) {
		return id == AnimChoice.Idle;
	}

	public AnimChoice GetIdleAnim() {
		return FixIdleAnim(AnimChoice.Idle);
	}

	protected virtual AnimChoice FixIdleAnim(AnimChoice id) {
		if(IsTransportingResources) {
			id = AnimChoice.Transport;
		}

		return id;
	}

	/// <summary>
	/// Only walk animations of elders and workers are adjusted: carrying a resource turns them into
	/// Transport, and CheckWade then decides between Wade and Walk.
	/// </summary>
	protected virtual AnimChoice FixWalkAnim(AnimChoice id) {
		if(!IsWalkAnim(id)) return id;

		if(!IsElder && !visualDefinition.IsWorker()) return id;

		if(FirstTransportedResource.NotNull()) {
			id = AnimChoice.Transport;
		}

		id = CheckWade(id);

		return id;
	}

	/// <summary>
	/// Wade is first turned back into Walk and then chosen again only on watery terrain: inside the
	/// cell it always wades, while on an edge it wades only if every neighbour cell on the edge
	/// sides exists and is watery; with no such neighbour it stays Walk.
	/// </summary>
	public AnimChoice CheckWade(AnimChoice id) {
		if(id == AnimChoice.Wade) {
			id = AnimChoice.Walk;
		}

		Vector3 pos = tr.position;
		MapTerrain terrain = Game.I.mapController.GetTerrain(MovementBehaviour.ToVillagePos(tr.position));

		if(terrain.NotNull() && terrain.HasTerrainDef && terrain.Watery) {
			Vector3 localPos = pos - terrain.tr.position;

			if(!terrain.IsOnEdge(localPos)) {
				id = AnimChoice.Wade;
			}
			else {
				Direction dirX = terrain.EdgeDirectionX(localPos);
				Direction dirY = terrain.EdgeDirectionY(localPos);

				Cell neighbourX = Game.I.mapController.GetNeighbour(terrain, dirX);
				Cell neighbourY = Game.I.mapController.GetNeighbour(terrain, dirY);

				bool hasX = neighbourX != null;
				bool hasY = neighbourY != null;

				if(hasX && !hasY) {
					MapTerrain terrainX = Game.I.mapController.GetTerrain(neighbourX);

					if(terrainX.HasTerrainDef && terrainX.Watery) {
						id = AnimChoice.Wade;
					}
				}
				else if(!hasX && hasY) {
					MapTerrain terrainY = Game.I.mapController.GetTerrain(neighbourY);

					if(terrainY.HasTerrainDef && terrainY.Watery) {
						id = AnimChoice.Wade;
					}
				}
				else if(hasX && hasY) {
					MapTerrain terrainX = Game.I.mapController.GetTerrain(neighbourX);
					MapTerrain terrainY = Game.I.mapController.GetTerrain(neighbourY);

					if(terrainX.HasTerrainDef && terrainX.Watery && terrainY.HasTerrainDef && terrainY.Watery) {
						id = AnimChoice.Wade;
					}
				}
			}
		}

		return id;
	}

	/// <summary>
	/// The request passes through several filters in order: dead creatures only accept forced
	/// calls, a special state may replace the animation, drivers pass walk animations on to what
	/// they drive, riders walking beside copy walk animations, and non-worker, non-elder visuals
	/// collapse every walk variant into Walk.
	/// </summary>
	public virtual void SetAnimation(AnimChoice animId, bool stopFrame = false, int stopFrameIndex = 0, bool forced = false, Action onAnimChange = null, bool ignoreOverrides = false) {
		if(IsDead() && !forced) return;

		if(animId == AnimChoice.NONE) return;

		var forcingSS = GetHigherPrioritySSDef(x => x.forcedAnimation != AnimChoice.NONE);

		if(forcingSS != null && !forced) {
			if(animId == AnimChoice.Dead && forcingSS.visualsKeptWhenDead) {
				if(DEBUG_ANIMATION) Debug.Log("[Anim] "+name+" cannot anim. Death visual forced by ss");
				return;
			}

			if(DEBUG_ANIMATION) Debug.Log("[Anim] "+name+" cannot animate. Forced anim by a SS");

			// Walk animations still play under a forcing special state unless it sets
			// forcedAnimationReallyForced.
			if(!IsWalkAnim(animId) || forcingSS.forcedAnimationReallyForced) {
				animId = forcingSS.forcedAnimation;
			}
		}

		if(IsDriven) {
			if(DEBUG_ANIMATION) Debug.Log($"DRIVER PASSED ANIM {animId} TO {name}");

			if(animId == AnimChoice.WalkItem) {
				animId = AnimChoice.Walk;
			}
		}

		if(IsDriving) {
			if(IsWalkAnim(animId)) {
				if(DEBUG_ANIMATION) Debug.Log($"PASSING {animId} TO DRIVEN CREATURE {drivenCreature.name}");

				drivenCreature.SetAnimation(animId, stopFrame, stopFrameIndex);
			}
			else {
				drivenCreature.SetAnimation(AnimChoice.Idle, stopFrame, stopFrameIndex);
			}

			// A sitting driver only shows its own Riding animation, and a standing driver does not
			// play walk animations.
			if(ridingType == RidingType.Sitting && animId != AnimChoice.Riding) return;

			if(IsWalkAnim(animId) && ridingType == RidingType.Standing) return;
		}

		if(HasRidingCreatures) {
			for(int i=0; i<ridingCreatures.Count; i++) {
				var creature = ridingCreatures[i];

				if(IsWalkAnim(animId) && creature.ridingType == RidingType.Walking) {
					creature.SetAnimation(animId);
				}
			}
		}

		if(!IsElder && !visualDefinition.IsWorker() && IsWalkAnim(animId)) {
			animId = AnimChoice.Walk;
		}

		if(stoppedAnimation) {
			if(DConfig.I.creatureAnimationsVerbose || DEBUG_ANIMATION) Debug.Log("Animation: stopped!");
			return;
		}

		this.onAnimChange = onAnimChange;

		if(DConfig.I.creatureAnimationsVerbose || DEBUG_ANIMATION) Debug.Log($"Animation: trying to set {animId} for {name}");

		// Repeating the same animation does not restart it, but OnFirstSwitch still runs so the
		// caller's onAnimChange fires.
		if(!forced && animId == currentAnim && stopFrame == currentStopFrame) {
			OnFirstSwitch();
			return;
		}

		currentAnim = animId;
		currentStopFrame = stopFrame;

		ChangeAnimSpeed(1f);

		// Walk animations and forced calls restart from the start; any other new animation is
		// played without a restart.
		bool restart = IsWalkAnim(animId) | forced;

		if(USE_ANIM_CURSORS) {
			animCursor.Play(animId, stopFrame, stopFrameIndex, restart, forced);
		}
		else {
			ssAnimator.Play(animId, stopFrame, stopFrameIndex, restart);
		}

		if(DConfig.I.creatureAnimationsVerbose || DEBUG_ANIMATION) Debug.Log($"Animation: set {animId} for {name}");
	}

	void OnFirstSwitch() {
		onAnimChange?.Trigger();

		TriggerSpecialAnimation(currentAnim);
	}

	/// <summary>
	/// SetAnimation resets the speed factor to 1 on every change, so a faster speed must be set
	/// again after switching animations.
	/// </summary>
	public void ChangeAnimSpeed(float factor = 1f) {
		if(USE_ANIM_CURSORS) {
			animCursor.speedUp = factor;
			return;
		}

		for(int i=0; i<ssAnimator.animations.Length; i++) {
			ssAnimator.animations[i].speedUp = factor;
		}
	}

	protected virtual void TriggerSpecialAnimation(AnimChoice id) {

	}

	/*================================================================================================*/
	public virtual void RefreshSSVisuals() {
		var colorSS = GetHigherPrioritySSDef(x => x.bodyColorIndex > 0);

		if(colorSS.NotNull()) {
			SetBodyColorIndex(colorSS.bodyColorIndex);
		}
		else {
			SetBodyColorIndex(0);
		}

		if(!IsEventControlled()) {
			SetAnimation(AnimChoice.Idle);
		}

		var animSS = GetHigherPrioritySSDef(x => x.forcedAnimation != AnimChoice.NONE);

		if(animSS != null) {
			SetAnimation(animSS.forcedAnimation, animSS.forcedAnimationSingleFrame, 0, true);
		}
	}

	/// <summary>
	/// Any state with cannotMove blocks movement; usability follows cannotWork unless the creature
	/// is busy curing a special state, in which case it is left unchanged.
	/// </summary>
	public void RefreshSSEffects() {
		bool blocked = specialStates.Any(x => x.cssDef.cannotMove);

		SetBlockedMovements(blocked);

		bool cannotWork = specialStates.Any(x => x.cssDef.CannotWork);

		if(HasActionOccupying && saveData.occupyAction == WorkAction.CureCSS) {
			return;
		}

		if(cannotWork) {
			SetUnusable();
		}
		else {
			SetUsable();
		}
	}

	/*================================================================================================*/
	/// Make creature look to the left if X value is less
	public void LookTowards(Vector3 p) {
		if((p.x - tr.position.x) > 0) LookRight();
		else LookLeft();
	}

	/*================================================================================================*/
	public void LookLeftBool(bool dirChoice) {
		if(dirChoice) LookLeft();
		else LookRight();
	}

	/// <summary>
	/// Returns early when already facing that way, so driven creatures and riders are not flipped
	/// twice.
	/// </summary>
	public void LookLeft() {
		if(lookingLeft) return;
		LookInt(-1);
	}

	public void LookRight() {
		if(!lookingLeft) return;

		LookInt(1);
	}

	public Transform GraphicsTransform => creatureSpriteRenderer.transform;

	public Transform GraphicsPivotTransform => creatureSpriteRenderer.transform.parent;

	/// <summary>
	/// Sets the sprite's X scale to the direction, then mirrors the driven creature and every rider
	/// except the driver, also flipping their graphics' local X so their offsets follow the turn.
	/// </summary>
	void LookInt(int dir) {
		creatureSpriteRenderer.transform.SetScaleX(dir);

		lookingLeft = dir == -1;

		if(IsDriving) {
			drivenCreature.LookInt(dir);

			drivenCreature.GraphicsTransform.FlipLocalX();
		}

		if(HasRidingCreatures) {

			for(int i=0; i<ridingCreatures.Count; i++) {
				var creature = ridingCreatures[i];

				if(creature == driverCreature) continue;

				creature.LookInt(dir);
				creature.GraphicsTransform.FlipLocalX();
			}
		}
	}

	public Vector3 LookingDir {
		get { return lookingLeft ? Vector3.left : Vector3.right; }
	}

	/*================================================================================================*/
	public void SetState(CreatureState state) {
		creatureState = state;
		if(state == CreatureState.Dead) UpdateStateDead();
		Game.I.actionsHandler.UpdateCurrentAvailableActions();
	}

	/// <summary>
	/// Hide and Show do nothing once the creature is dead or destroyed, so death visuals are not
	/// undone.
	/// </summary>
	public override void Hide() {
		if(destroyed || IsDead()) return;
		HideGraphics();
	}

	public override void Show() {
		if(destroyed || IsDead()) return;
		ShowGraphics();
	}

	/// <summary>
	/// Hidden means the main sprite renderer is disabled.
	/// </summary>
	public override bool IsHidden() {
		return !creatureSpriteRenderer.enabled;
	}

	protected virtual void HideGraphics() {
		creatureSpriteRenderer.enabled = false;
		shadeTr.SetActive(false);

		foreach(var go in addedSSs) {
			go.SetActive(false);
		}

		foreach(var fx in addedFXs) {
			fx.SetActive(false);
		}
	}

	protected virtual void ShowGraphics() {
		try {

			creatureSpriteRenderer.enabled = true;

			if(shadeTr.NotNull()) shadeTr.SetActive(true);

			foreach(var go in addedSSs) {
				go.SetActiveFast(true);
			}

			foreach(var go in addedFXs) {
				go.SetActive(true);
			}
		}
		catch (Exception e) {
			Debug.LogError(e);
			Debug.LogError("Prolly null for ShowGraphics on Creature");
		}
	}

	public virtual void SetUnusable() {

	}

	public virtual void SetUsable() {

	}

	/*================================================================================================*/
	public Vector3 GetPos() {
		if(IsDriving) {
			return drivenCreature.GetPos();
		}

		return SmoothPos;
	}

	/// <summary>
	/// Outside saving, the stored position is first re-synced from the transform with moving set,
	/// then offset by the world origin; saving uses a separate origin. Any exception gives
	/// Vector3.zero.
	/// </summary>
	public Vector3 GetVillagePos(bool forSaving = false) {
		try {

			if(!forSaving) {
				SetPos(tr.position, true);

				return GetPos() - Game.I.WorldPos;
			}

			return GetPos() - Game.I.WorldPosForSaving;

		}catch(Exception e) {
			Debug.LogError(e);
			return Vector3.zero;
		}
	}

	/*================================================================================================*/
	public void SetVillagePos(Vector2 villagePos) {
		SetPos((Vector3) villagePos + Game.I.WorldPos);
	}

	/*================================================================================================*/
	public override void SetPos(Vector3 p, bool moving=false) {
		if(IsDriving) {
			drivenCreature.SetPos(p, moving);
			return;
		}

		p = Game.I.grid.FixPosDepthOnGrid(p);

		if(definition.flying) p.z -= 5f;

		base.SetPos(p, moving);
	}

	/// <summary>
	/// The run particles are hidden and cleared around the jump so no trail is drawn between the
	/// two positions.
	/// </summary>
	public void TeleportPos(Vector3 toPos) {

		if(runPs.isSet) {
			runPs.reference.SetActive(false);
			runPs.reference.Clear();
		}

		SetPos(toPos);

		if(runPs.isSet) {
			runPs.reference.SetActive(true);
		}
	}

	/*================================================================================================*/
	public void PauseAllLogic() {
		_isLogicPaused = true;
		logicPausingCauses++;

		if(DEBUG_STOPPING) Debug.Log(name+$"Stopping causes: {logicPausingCauses}", gameObject);
	}

	/*================================================================================================*/
	public void UnpauseAllLogic() {
		if(destroyed || IsDead()) return;

		if(logicPausingCauses == 0) return;

		logicPausingCauses--;

		if(logicPausingCauses == 0) {
			_isLogicPaused = false;
		}

		if(DEBUG_STOPPING) Debug.Log(name+$" Stopping causes: {logicPausingCauses}", gameObject);
	}

	/*================================================================================================*/
	public void ClearPauseLogic() {
		logicPausingCauses = 0;
		_isLogicPaused = false;

		if(DEBUG_STOPPING) Debug.Log(name+$" Stopping clear", gameObject);
	}

	/*================================================================================================*/
	public bool IsLogicPaused() {
		return _isLogicPaused;
	}

	protected virtual void DoStartTurnActions()		{}
	protected virtual void DoMorningActions()		{}
	protected virtual void DoAfternoonActions()		{}
	protected virtual void DoNightActions()			{}

	/// <summary>
	/// While food is tied to buildings, a homeless Pipo loses one food step each pre-day and shows
	/// its food bar; special states always advance afterwards.
	/// </summary>
	void StartPhasePreDay() {
		if(destroyed || IsDead()) return;

		if(!GConfig.I.foodSeparatedFromBuildings) {
			if(this is Pipo && IsHomeless())
			{
				FoodDown();
				infoUI.ShowBarState(true);
			}
		}

		UpdateSpecialStates();
	}

	/// <summary>
	/// Every new day the forced speed is lifted and pending notifications are shown; dead creatures
	/// only clean up their blood pool and, unless they are workers or a building's input creature,
	/// are destroyed.
	/// </summary>
	void StartNewDay() {
		UnforceSpeed();

		infoUI.StartNewDayTriggerPendingNotifications();

		if (IsDead())
		{
			if (bloodyFX != null)
			{
				SpecialFXHandler.CleanDestroyFX(bloodyFX);
				bloodyFX = null;
			}

			if (this is Worker == false && Game.I.buildingsHandler.currentBuildings.Any(x => x.InputCreature == this) == false)
			{
				FinalDestroy();
			}

			return;
		}

		// An animal that is still hungry at the start of a day dies of hunger.
		if (definition.isAnimal && HasSpecialState(Game.I.specialStatesHandler.HungryCSS)) {
			Kill(false, NotificationType.death_nofood);
		}

		saveData.daysInVillage ++;
		saveData.age ++;

		// Job experience only grows once it has started, that is, when it is above 0.
		if(saveData.jobExperience > 0) {
			saveData.jobExperience ++;
		}

		UpdateTurnTimers();
		dynamicTraits.Tick();

		for(int i=0; i<saveData.tagLinks.Length; i++) {
			saveData.tagLinks[i].turnsElapsed++;
		}

		// Age, timers, traits and tag links advance for every living creature, but turn actions
		// run only in the Normal state.
		if (creatureState != CreatureState.Normal)
		{
			return;
		}

		DoStartTurnActions();
	}

	/// <summary>
	/// An unruly creature is taken out of its current work and put to use in a random building that
	/// is inactive, has no workers, can be activated and accepts it; the casts assume the creature
	/// is a Pipo.
	/// </summary>
	public void CheckUnruly() {

		if(!Unruly) return;

		(this as Pipo).RemoveFromCurrentWorkingBuilding();

		var allBuildings = Game.I.buildingsHandler.AllBuildings();
		List<Building> possibilities = new List<Building>();

		for(int i = allBuildings.Count-1; i >= 0; i--) {
			var build = allBuildings[i];

			if(!build.Activated
				&& !build.HasWorkers()
				&& build.CanBeActivated()
				&& build.CanWorkHere(this as Pipo, WorkAction.Use)) {
				possibilities.Add(build);
			}
		}

		if(possibilities.Count == 0) return;

		var chosenBuild = possibilities.ChooseOne(true);

		chosenBuild.DirectAddWorker(new ActionAssignment(WorkAction.Use), this as Worker);
		chosenBuild.SetActivated(true);
		chosenBuild.RefreshFeedback();
	}

	void StartPhaseMorning() {
		infoUI.HideTemporaryInfo();

		if (creatureState != CreatureState.Normal)
		{
			return;
		}

		DoMorningActions();
	}

	void StartPhaseAfternoon() {
		if (creatureState != CreatureState.Normal)
		{
			return;
		}

		DoAfternoonActions();
	}

	void StartNight() {

		if (creatureState != CreatureState.Normal)
		{
			return;
		}

		// A creature marked for killing at night dies instead of doing its night actions.
		if(_willBeKilledAtNight) {
			Kill();
			return;
		}

		DoNightActions();
	}

	/*================================================================================================*/
	public virtual void Update() {
		if(speakingTimer > 0) {
			speakingTimer -= Time.deltaTime;

			if(speakingTimer <= 0) {
				StopSpeaking();
				speakingTimer = 0;
			}
		}

		if(pulseInfoCooldown > 0) {
			pulseInfoCooldown -= Time.deltaTime;

			if(pulseInfoCooldown <= 0) {
				PulseInfoReset();
			}
		}

		if(pulseColorCooldown > 0) {
			pulseColorCooldown -= Time.deltaTime;

			if(pulseColorCooldown <= 0) {
				ClearPulsing();
			}
		}

		if(GameVisualElement.CONTINUOUS_ALIGN_TO_VIEW) {
			if (Alignable) {
				DoAlign();
			}
		}

		if(IsWalkAnim(currentAnim) && !IsDead()) {
			var corrected = FixWalkAnim(currentAnim);
			if(corrected != currentAnim) {
				SetAnimation(corrected);
			}
		}
	}

	public string MovementStatus {
		get {
			var status = "";

			status += $"Movement: {currentMovement}\n";
			status += $"Accepts reqs: {_canAcceptNewMoveRequests}\n";
			status += $"Blocked: {AreMovementsBlocked()}\n";

			if(currentCourseBlueprint != null) {
				status += $"Blueprint: {currentCourseBlueprint}\n";
			}

			if(freeCourseCo != null) {
				status += $"Free course CO: {freeCourseCo}\n";
			}

			return status;
		}
	}

	/// <summary>
	/// The movement is added as a component on this creature's own object, and the shared context
	/// is set up with this creature and the duration before the movement is initialised.
	/// </summary>
	protected T AddNewMovement<T>(float maxDuration=0) where T : MovementBehaviour {
		T move = go.AddComponent<T>();

		_movementBehaviourContext.Setup(this, maxDuration);

		move.Initialise(walkableGrid, _movementBehaviourContext);
		move.maxDuration = maxDuration;

		return move;
	}

	/// <summary>
	/// StopAllCoroutines ends every coroutine on this creature, including free-course and course
	/// coroutines, not only the current movement.
	/// </summary>
	public void InterruptCurrentMove() {
		RemoveCurrentMovement();
		StopAllCoroutines();
	}

	/// <summary>
	/// Movements cloned from blueprints live on their own child objects, which are destroyed whole;
	/// movements added to this object only lose their component.
	/// </summary>
	public void RemoveCurrentMovement() {
		ClearMovementState();

		if(currentMovement != null) {
			currentMovement.Remove(_movementBehaviourContext);

			if(currentMovement.gameObject != go) {
				Destroy(currentMovement.gameObject);
			}
			else {
				Destroy(currentMovement);
			}

			currentMovement = null;
		}
	}

	/*================================================================================================*/
	protected void Play_Movement<T>(T move) where T:MovementBehaviour {
		InterruptCurrentMove();

		StartCoroutine(Play_MovementCO(move));
	}

	/// <summary>
	/// If the movement cannot run, IsPlaying is set false so a waiting PerformCourseCO moves on to
	/// the next step.
	/// </summary>
	protected IEnumerator Play_MovementCO<T>(T move) where T:MovementBehaviour {
		if(IsDriven) {
			Debug.Log("PLAYING DRIVEN MOVE "+move.name);
		}

		if(!move.CanPerform(_movementBehaviourContext)) {
			Debug.LogError(name+" cannot perform move "+move.name);
			move.IsPlaying = false;
			yield break;
		}

		RemoveCurrentMovement();

		currentMovement  = move;

		yield return currentMovement.PlayCO(_movementBehaviourContext);
	}

	/*================================================================================================*/
	public void PerformNewFreeCourse(bool rndDelay=false) {
		if(DEBUG_MOVEMENT) {
			Debug.LogError(name+" start performing free courses");
		}

		ClearFreeCourseState();

		PerformFreeCourse(null, rndDelay);
	}

	/// <summary>
	/// Does nothing for dead, destroyed or blocked creatures, or while a free course is already
	/// playing unless a course is forced.
	/// </summary>
	public void PerformFreeCourse(MovementCourseBlueprint forcedCourse = null, bool rndDelay=false, bool skipShowing = false)
    {
		if(destroyed || IsDead()) {
			return;
		}

		if(AreMovementsBlocked()) {
			return;
		}

        if (IsPerformingFreeCourse() && forcedCourse == null)
        {
			return;
        }

		InterruptCurrentMove();

		freeCourseCo = StartCoroutine(KeepPerformFreeCourseCO(forcedCourse, rndDelay));
    }

	bool IsPerformingFreeCourse()
        => currentCourseBlueprint.NotNull() && currentCourseBlueprint.IsPlaying;

	/// <summary>
	/// Loops forever: it waits while the creature cannot walk, uses the forced course once and
	/// otherwise asks the move library for one within the per-frame cap, then waits until the
	/// blueprint stops playing and pauses a random delay before the next one.
	/// </summary>
	IEnumerator KeepPerformFreeCourseCO(MovementCourseBlueprint forcedCourse = null, bool rndDelay=false) {
		if(rndDelay) {
			yield return new WaitForSeconds(CRandom.I.FloatCosmetic(FlowConfig.I.MinCourseRndDelay, FlowConfig.I.MaxCourseRndDelay));
		}

		currentFreeCourse.Clear();

		while(true) {

			if(CannotWalk()) {
				yield return null;
				continue;
			}

            if (forcedCourse)
            {
                currentCourseBlueprint = forcedCourse;
                forcedCourse = null;
            }
            else
			{
                if (CURR_PER_FRAME > LIMIT_PER_FRAME)
                {
					yield return null;
					continue;
                }

                currentCourseBlueprint = ChooseNewFreeCourse();
				CURR_PER_FRAME++;
            }

            if (currentCourseBlueprint == null)
            {
                Debug.LogError($"No course blueprint could be found for {name}");
                yield break;
			}

            if (DEBUG_MOVEMENT)
			{
				Cat.Debug.LogWarning($"{name} Free course starting: {currentCourseBlueprint.name}");
			}

			// The blueprint drives the course once connected; the inner loop ends when it stops
			// playing and leaves the coroutine if the blueprint object is destroyed.
			currentCourseBlueprint.ConnectCreature(this);

			while (true)
			{
				if (ObjectUtils.IsNull(currentCourseBlueprint))
				{
					yield break;
				}

				if (currentCourseBlueprint.IsPlaying == false)
				{
					break;
				}

				yield return null;
			}

            yield return new WaitForSeconds(CRandom.I.FloatCosmetic(FlowConfig.I.MinPostCourseDelay, FlowConfig.I.MaxPostCourseDelay));
		}
	}

	/// <summary>
	/// Once the game reaches its END phase, queued free-course steps are no longer started.
	/// </summary>
	public void StartFreeCourse() {
		if(Game.I.gamePhase == Game.GamePhase.END) {
			return;
		}

		PerformCourse(currentFreeCourse);
	}

    MovementCourseBlueprint ChooseNewFreeCourse() {
		var blueprint = Game.I.moveLibrary.ChooseCourseBlueprintForCreature(this);

		if(DEBUG_COURSES) {
			Debug.LogError(name+" COURSE chosen free course: "+blueprint.name);
		}

		return blueprint;
	}

	/*================================================================================================*/
	public T AddNewMovementToCourse<T>(List<MovementBehaviour> course, float maxDuration=0) where T:MovementBehaviour {
		T move = AddNewMovement<T>(maxDuration);

		return AddExistingMovementToCourse(course, move, maxDuration);
	}

	/// <summary>
	/// A null movement is not added to the course.
	/// </summary>
	public T AddExistingMovementToCourse<T>(List<MovementBehaviour> course, T newMove, float maxDuration=0) where T:MovementBehaviour {
		if(newMove.NotNull()) {
			course.Add(newMove);
		}

		newMove.maxDuration = maxDuration;

		return newMove;
	}

	/*================================================================================================*/
	public void AddNewMovementFromBlueprint(List<MovementBehaviour> course, MovementBehaviour blueprint, float maxDuration=0) {
		_movementBehaviourContext.Setup(this, maxDuration);

		var gameObject = Instantiate(blueprint.gameObject, tr, true);
		gameObject.transform.position = tr.position;

		MovementBehaviour newMove = gameObject.GetComponent<MovementBehaviour>();
		newMove.Initialise(walkableGrid, _movementBehaviourContext);

		AddExistingMovementToCourse(course, newMove, maxDuration);
	}

	public void AddNewMovementFromBlueprintToExistingCourse(MovementBehaviour blueprint, float maxDuration=0) {
		AddNewMovementFromBlueprint(currentFreeCourse, blueprint, maxDuration);
	}

    /*================================================================================================*/
    public void PerformCourse(List<MovementBehaviour> course) {
		if(DEBUG_COURSES) {
			Debug.LogError(name+" PERFORM COURSE: "+course.ToJoinedString(separator:", "));
		}

		if(currentCourseCo != null) StopCoroutine(currentCourseCo);
		if(currentMoveCo != null) StopCoroutine(currentMoveCo);

		isInMiddleOfCourse = true;

		currentCourseCo = StartCoroutine(PerformCourseCO(course));

	}

	public bool IsInMiddleOfCourse => isInMiddleOfCourse;

	/// <summary>
	/// Resets movement flags, drops the current movement and carried resources, stops the
	/// free-course loop and disconnects from its blueprint, so a caller can take full control of
	/// the creature.
	/// </summary>
	public void ClearFreeCourseState()
    {
		ClearMovementState();

		RemoveCurrentMovement();

		ClearTransportedResources();

		if(freeCourseCo != null) {
			StopCoroutine(freeCourseCo);
			freeCourseCo = null;
		}

		if(currentCourseBlueprint != null) {
			currentCourseBlueprint.DisconnectCreature(this);
			currentCourseBlueprint = null;
		}

		currentFreeCourse.Clear();
	}

	/// <summary>
	/// Consumes the given list in place, so the caller's list ends empty; each step plays as its
	/// own coroutine, the loop waits while that step is playing, and one frame passes between
	/// steps.
	/// </summary>
	IEnumerator PerformCourseCO(List<MovementBehaviour> course) {

		if(DEBUG_COURSES) {
			Debug.LogError(name+" COURSE CO: "+course.ToJoinedString(separator:", "));
		}

		while(course.Count > 0) {
			var nextMove = course[0];
			course.RemoveAt(0);

			if(DEBUG_COURSES) {
				Debug.LogError($"{name} - Course is now: {nextMove.GetType().Name} duration {nextMove.maxDuration}");
			}

			nextMove.IsPlaying = true;
			currentMoveCo = StartCoroutine(Play_MovementCO(nextMove));

			if(DEBUG_COURSES) {
				Debug.LogError(name+" - Wait for current move... "+nextMove);
			}

            while (nextMove.IsPlaying)
            {
				yield return null;
			}

			if(DEBUG_COURSES) {
				Debug.LogError(name+" - Finished current move... "+nextMove);
			}

			if(DEBUG_COURSES) {
				Debug.LogError($"{name} - Finished course! We still have {course.Count}");
			}

			yield return null;
		}

		if(DEBUG_COURSES) {
			Debug.Log("Finished course");
		}

		isInMiddleOfCourse = false;
	}

	protected virtual void ChooseMorningCourse(List<MovementBehaviour> course) {
		//will be overriden by creatures with different behaviours
		PerformFreeCourse(null, true);
	}

	/*================================================================================================*/
	public bool IsDriven => driverCreature.NotNull();

	public bool IsRide => HasRidingCreatures;

	public bool HasRidingCreatures => ridingCreatures.Count > 0;

	public bool IsDriving => false;

	public bool IsRiding => false;

	/// <summary>
	/// Links both sides, so the driven creature also knows its driver.
	/// </summary>
	public void SetDriving(Creature drivenCreature) {

		this.drivenCreature = drivenCreature;

		drivenCreature.SetDrivenBy(this);
	}

	void SetDrivenBy(Creature driverCreature) {
		this.driverCreature = driverCreature;
	}

	/// <summary>
	/// The slot is computed before this rider is added, so the rider count excludes it; the rider
	/// is parented to the ride, sitting riders play Riding, and both facing and offset follow the
	/// ride.
	/// </summary>
	public void SetRidingOn(Creature rideCreature, int specificSlotIndex=-1, RidingType ridingType = RidingType.Sitting) {

		Vector2 offset = rideCreature.GetAvailableRidingSlot(specificSlotIndex, ridingType);

		this.ridingType = ridingType;
		this.rideCreature = rideCreature;

		if(ridingType == RidingType.Sitting) {
			SetAnimation(AnimChoice.Riding);
		}

		rideCreature.SetRidenBy(this);

		tr.SetParent(rideCreature.transform);
		tr.localPosition = Vector3.zero;
		LookLeftBool(rideCreature.lookingLeft);

		SetRidingOffset(offset);
	}

	void SetRidenBy(Creature ridingCreature) {
		ridingCreatures.Add(ridingCreature);
	}

	/// <summary>
	/// Walking riders use a fixed (20, -2) pixel slot; other riders stack backwards by 4 pixels
	/// each, so with 0, 1 and 2 existing riders x is -5, -9 and -13 at height 12.
	/// </summary>
	Vector2 GetAvailableRidingSlot(int specificIndex = -1, RidingType ridingType = RidingType.Sitting) {
		int existingCount = ridingCreatures.Count;

		if(ridingType == RidingType.Walking) {
			return new Vector2(20f, -2f);
		}
		else {
			return new Vector2(-5 - 4 * existingCount, 12f);
		}
	}

	/// <summary>
	/// The x offset is mirrored by the ride's facing, converted from pixels to units by 1/64 and
	/// snapped to the view grid.
	/// </summary>
	void SetRidingOffset(Vector2 ridingOffset) {

		ridingOffset.x *= rideCreature.LookingDir.x;

		GraphicsTransform.localPosition = ViewGrid.Align(ridingOffset*(1/64f), true);

		LookLeftBool(rideCreature.lookingLeft);
	}

	public void ClearDrivingAndRiding() {
		drivenCreature = null;
		driverCreature = null;
		rideCreature = null;
		ridingCreatures.Clear();
	}

	/*================================================================================================*/
	protected bool RequestMove<T>(Action<T> parameterize = null, bool driveCommand=false) where T:MovementBehaviour {
		return RequestMove<T>(out _, parameterize, driveCommand);
	}

	/// <summary>
	/// Requests are refused in order when new moves are not accepted, logic is paused or the
	/// creature is destroyed, the creature is driven and this is not a drive command, or it is a
	/// passenger; otherwise the movement is created, configured by parameterize and then played.
	/// </summary>
	protected bool RequestMove<T>(out T move, Action<T> parameterize = null, bool driveCommand=false) where T : MovementBehaviour {

		if(!_canAcceptNewMoveRequests) {
			if(DEBUG_MOVEMENT) Cat.Debug.LogWarning("Trying to send a new move requesto to "+name+" but cannot accept it!");

			move = default;
			return false;
		}

		if(!CheckInitialiseNewMovementRequest()) {
			move = default;
			return false;
		}

		if(IsDriven && !driveCommand) {
			move = default;
			return false;
		}

		if(IsRiding && !IsDriving) {
			Debug.Log($"Is riding as PASSANGER! Ignore all movements.");
			move = default;
			return false;
		}

		move = AddNewMovement<T>();

		parameterize?.Invoke(move);

		Play_Movement(move);

		return true;
	}

	/*================================================================================================*/
	public bool Do_Idle() {
		return RequestMove<IdleMovement>();
	}

	public bool Do_Pause() {
		return RequestMove<PauseMovement>();
	}

	public void Do_Wander() {
		PerformFreeCourse(null, true);
	}

	public bool Do_Wander_NoPause() {
		WanderMovement move;
		return RequestMove<WanderMovement>(out move, m=>{
			m.canPause = true;
		});
	}

	/// <summary>
	/// Scared wandering cannot be interrupted by moves or talks and runs with the Scared animation.
	/// </summary>
	public bool Do_WanderScared() {
		WanderMovement move;
		return RequestMove<WanderMovement>(out move, m=>{
			m.canInterruptMove = false;
			m.canInterruptTalk = false;
			m.animChoice = AnimChoice.Scared;
			m.speedChoice = PipSpeedChoice.Run;
		});
	}

	public bool Do_WanderAroundHome() {
		return RequestMove<WanderAroundHomeMovement>();
	}

	public bool Do_TravelBackHome() {
		return RequestMove<TravelBackHomeMovement>();
	}

	public bool Do_GoInsideBuilding(Building b) {
		return RequestMove<GoInsideBuildingMovement>(m=>{
			m.targetBuilding = b;
		});
	}

	/// <summary>
	/// Uses slot 0 by default, while Do_TravelInFrontOfBuilding defaults to -1.
	/// </summary>
	public bool Do_GoOutside(Building b, int slotIndex=0) {
		return Do_TravelInFrontOfBuilding(b, slotIndex);
	}

	public bool Do_TravelInFrontOfBuilding(Building b, int slotIndex=-1) {
		var pos = b.GetWaitFrontPosition(slotIndex);
		return Do_TravelToPoint(pos);
	}

	public bool Do_TravelToPoint(Vector3 pos, bool ignoreWalkability = false, float waitAtEndTime = 0f, float tolerance = 0f) {

		return RequestMove<TravelToPointMovement>(m => {
			m.worldPos = pos;
			m.ignoreWalkability = ignoreWalkability;
			m.waitAtEndTime = waitAtEndTime;
			m.tolerance = tolerance;
		});
	}

	public bool Do_DirectGoToPoint(Vector3 pos) {
		return RequestMove<DirectGoToPointMovement>(m => {
			m.pos = pos;
		});
	}

	public bool Do_TravelTowardsTransform(Transform targetTransform, PipSpeedChoice forcedSpeed = PipSpeedChoice.NONE, float tolerance = 0f) {
		return RequestMove<TravelTowardsTransformMovement>(m => {
			m.targetTransform = targetTransform;
			m.tolerance = tolerance;

			if(forcedSpeed != PipSpeedChoice.NONE) {
				m.speedChoice = forcedSpeed;
			}
		});
	}

	public bool Do_TravelAroundPoint(Vector3 worldPoint, int slotIndex, WaypointSlotPosition waypointSlotPosition = WaypointSlotPosition.Circle,
		int nTogether=1, bool ignoreWalkability = false, HashSet<int> sharedChosenSlots = null, int overridenSpan = 0, bool ignorePosPicking = false) {

		return RequestMove<TravelAroundPointMovement>(m => {
			m.worldPoint = worldPoint;
			m.slotIndex = slotIndex;
			m.nTogether	= nTogether;
			m.waypointSlotPosition = waypointSlotPosition;
			m.ignoreWalkability = ignoreWalkability;
			m.sharedChosenSlots = sharedChosenSlots;
			m.overridenSpan = overridenSpan;
			m.ignorePosPicking = ignorePosPicking;

		});
	}

	/*================================================================================================*/
	protected bool CheckInitialiseNewMovementRequest(bool ignoreStopped = false) {
		if(destroyed) return false;

		if(!ignoreStopped && _isLogicPaused) {
			if(DEBUG_MOVEMENT) {
				Debug.LogError("Cannot get other move due to Logic Paused");
			}

			return false;
		}

		Show();
		ClearMovementState();

		return true;
	}

	/// <summary>
	/// Resets reaching, walking pauses, pulsing, speech and the on-the-move flag, but leaves the
	/// current movement object in place.
	/// </summary>
	void ClearMovementState() {
		if(DEBUG_MOVEMENT) Debug.Log("ClearMovementState for "+name, gameObject);

		IsReachingTarget = false;
		ClearPauseWalking();
		ClearPulsing();
		StopSpeaking();

		SetOnTheMove(false);
	}

	void Do_LeaveFromMap() {
		RequestMove<LeaveFromMapMovement>();
	}

	public virtual void CheckReachedEndOfMovement() {}

	public void MarkForKillingAtNight(bool choice=true) {
		_willBeKilledAtNight = choice;
	}

	/// <summary>
	/// The spirit rises in two phases of 2 seconds each: for t up to 1 it follows the two curves
	/// scaled to 0.3 up and 0.25 sideways, then it climbs 5 units per second; each frame it is
	/// pushed 10 units toward the camera, and at the end the smoke and the spirit are destroyed.
	/// </summary>
	IEnumerator FloatTowardsHeavenCO() {
		shadeTr.SetActive(false);

		var fxGO = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.smokeFollowFX);
		TransformUtils.AssignParent(fxGO.transform, transform);

		SetAnimation(AnimChoice.Idle);

		float t = 0;

		Vector3 startPos = tr.localPosition;
		Vector3 pos = startPos;

		float period = 2f;
		float maxHeight = 0.3f;
		float maxSide = 0.25f;

		while(t < 1f) {
			t += Time.deltaTime/period;

			pos.y = startPos.y + spiritOutCurve.Evaluate(t)*maxHeight;
			pos.x =	startPos.x + spiritSideCurve.Evaluate(t)*maxSide;

			SetLocalPos(pos);

			tr.position += Vector3.forward*-10f;

			yield return null;
		}

		while(t < 2f) {
			t += Time.deltaTime/period;

			pos.y += 5 * Time.deltaTime;

			SetLocalPos(pos);

			tr.position += Vector3.forward*-10f;

			yield return null;
		}

		SpecialFXHandler.CleanDestroyFX(fxGO);

		FinalDestroy();
	}

	/// <summary>
	/// Sinks 0.1 units per second for one second with the Scared animation, then hides the object.
	/// </summary>
	IEnumerator FallAnimation() {
		shadeTr.SetActive(false);

		SetAnimation(AnimChoice.Scared);

		float t = 0;
		Vector3 pos = GetPos();

		float period = 1f;

		while(t < 1f) {
			t += Time.deltaTime/period;

			pos.y -= 0.1f * Time.deltaTime;

			SetPos(pos, true);

			yield return null;
		}

		HideCorpse();
	}

	protected virtual void PerformSpecialKillBehaviour() {}

	/// <summary>
	/// Runs from SetState when the creature becomes Dead: it is marked occupied and unusable and
	/// plays Dead.
	/// </summary>
	protected virtual void UpdateStateDead() {
		SetOccupied(WorkAction.NONE);
		SetUnusable();
		SetAnimation(AnimChoice.Dead);
	}

	/// <summary>
	/// Always keeps a corpse and a spirit; the other options come from the params.
	/// </summary>
	public void Kill(KillParams killParams) {
		Kill(
			killParams.bloody,
			killParams.notificationType,
			true, true,
			killParams.deathType,
			killParams.notificationIcon,
			notificationText: killParams.notificationText,
			deathMorph: killParams.deathMorph
		);
	}

	/// <summary>
	/// Already dead or destroyed creatures ignore further kills. SetState(Dead) runs first, which
	/// is why the later animations pass forced: unforced SetAnimation calls are ignored once dead.
	/// </summary>
	public void Kill(bool bloody=false, NotificationType notificationType=NotificationType.NONE, bool withCorpse=true, bool withSpirit=true, DeathType deathType = DeathType.Death, Sprite notificationIcon = null,
		string specialDeath="", string notificationText="", MorphDefinition deathMorph=null, bool falling = false) {

		if(OConfig.Instance.disableBlood) {
			bloody  = false;
		}

		if(destroyed || IsDead()) return;

		SetState(CreatureState.Dead);

		saveData.deathType   = deathType;
		isMarkedForAnimatedKilling = false;

		InterruptCurrentMove();

		// The message uses the explicit text, or else the localized "notif_" key of the
		// notification type in lowercase; for a Pipo it is also kept as the last death reason.
		if(!string.IsNullOrEmpty(notificationText) || notificationType != NotificationType.NONE) {

			string nText  = notificationText;

			if(string.IsNullOrEmpty(nText))
				nText = LocalizationEngine.GetText("notif_"+$"{notificationType}".ToLower());

			ShortMessageGUI.AddMessage(
				LocalizationEngine.GetText("msg_pip_death", OwnName(true), nText),
				"pip_dead",
				this,
				true);

			if(this is Pipo) {
				Game.I.playerGameDetails.LastDeadPip = this;
				Game.I.playerGameDetails.LastDeadReason = nText;
			}
		}

		if(deathMorph != null && this is Pipo) {

			var pip = this as Pipo;

			if(pip != null) {
				pip.ShowGraphicsForMorph(deathMorph);
			}
		}

		if(withCorpse) {
			// A special death parses "Death_" plus the given name case-insensitively into
			// AnimChoice, so a name with no matching member makes Enum.Parse throw; its FX is
			// loaded as "CSS_Death_" plus the name.
			if(specialDeath != "") {
				var deathAnimChoice = "Death_"+specialDeath;

				SetAnimation((AnimChoice)Enum.Parse(typeof(AnimChoice), deathAnimChoice, true), forced:true);

				var fx = DataLoader.LoadCreatureSpecialStateFX("CSS_"+deathAnimChoice);

				AppendAsChild(fx.gameObject);
			}
			else {
				SetAnimation(AnimChoice.Dead, forced:true);
			}
		}

		// The home building is told about the death before the reference is cleared below.
		if(homeBuilding != null) {
			homeBuilding.KillCreature(this, notificationType);
		}

		PauseAllLogic();

		PerformSpecialKillBehaviour();

		// States flagged visualsKeptWhenDead survive so their look stays on the corpse.
		ClearSpecialStates(true);

		RemoveFromHomeTerrain();

		homeBuilding = null;
		isMarkedForAnimatedKilling = false;

		if(bloody) {
			bloodyFX = AddFXPrefab(Resources.Load<SpecialFX>("EventAssets/Additional/BloodPool_FX"));
			SpawnBelow(bloodyFX.gameObject);
		}

		if(withSpirit) PlayVoiceSFX(AudioID.deathcry, false);

		// Only creatures with the soul trait release a spirit, which gets its own creature, is
		// placed at this position and floats away.
		if(withSpirit && HasTrait(Game.I.creaturesHandler.soulTrait)) {
			Creature spirit = Game.I.creaturesHandler.CreateNew<Creature>("PipSpirit");

			spirit.transform.AssignParent(Game.I.WorldTransform);

			spirit.Initialise();
			spirit.StopAllCoroutines();

			spirit.SetPos(tr.position);
			// The spirit is marked dead directly instead of through SetState, so UpdateStateDead
			// does not run for it.
			spirit.creatureState  = CreatureState.Dead;

			spirit.StartCoroutine(spirit.FloatTowardsHeavenCO());
		}

		if(falling) {
			StartCoroutine(FallAnimation());
		}

		if(notificationType != NotificationType.NONE) infoUI.AddNotification(notificationType, temporary: true);
		if(notificationIcon != null) infoUI.AddNotification(notificationIcon, temporary: true, countAllowed: true);

		if(!withCorpse) HideCorpse();

		infoUI.ShowBarState(false);
		infoUI.ClearScaleGems();

		// With dead gameplay enabled, a Pipo that dies normally shows the health and serenity dead
		// gems.
		if(GConfig.I.enableDeadGameplay && this is Pipo) {
			if(deathType == DeathType.Death) {
				infoUI.AddScaleGem(deadHealthGem);
				infoUI.AddScaleGem(deadSerenityGem);
			}
		}

		if(definition.isPip && deathType == DeathType.Death && !Game.I.IsQuitting) {
			Game.I.instructionsHandler.UnlockHint("DeadPips");
			Game.I.instructionsHandler.UnlockHint("Losing");
		} else if(definition.isPip && deathType == DeathType.Disappear && !Game.I.IsQuitting) {
			Game.I.instructionsHandler.UnlockHint("DisappearedPips");
		}

		// With the elder trait for animal deaths, a dead animal adds a serenity bad gem of 5
		// straight to resources.
		if(definition.isAnimal && deathType == DeathType.Death && Game.I.elderDefinitionHandler.HasCustomTrait(CustomElderTraitTag.MalusOnAnimalDeath)) {
			var gem = new Resource(deadSerenityGem.type, 5);

			infoUI.PopupTempPivot(new GameElementFeedback(deadSerenityGem.type.SpecificIcon,
				 LocKey.RAW($"+{gem.max}")));

			Game.I.StartCoroutine(Game.I.resourcesHandler.DirectlyAddResource(gem, transform));
		}

		// This may refresh the amount of guards or other geucks related to dead creature
		ClearModificationCaches();
	}

	/// <summary>
	/// Restores full food, the Normal state, homelessness, visibility and availability, lets
	/// homeless creatures look for homes and removes the dead gems.
	/// </summary>
	public void Resurrect() {
		if(!IsDead()) {
			return;
		}

		SetAtMaxFood();

		creatureState = CreatureState.Normal;

		SetAsHomeless(false, true);

		ShowAgain();
		SetFree();
		SetUsable();

		Game.I.buildingsHandler.CheckForHomelessCreaturesFindingHomes(null, true);

		if(GConfig.I.enableDeadGameplay) {
			infoUI.RemoveScaleGem(deadHealthGem);
			infoUI.RemoveScaleGem(deadSerenityGem);
		}
	}

	/// <summary>
	/// AppendAsChild first orients the object by facing, then it is placed just behind the creature
	/// and moved to the world root so it stays put when the creature moves.
	/// </summary>
	public void SpawnBelow(GameObject otherGo) {
		AppendAsChild(otherGo);

		otherGo.transform.position = tr.position + Vector3.forward*0.01f;
		otherGo.transform.SetParent(Game.I.WorldTransform);
	}

	/// <summary>
	/// Waits 15 seconds of frame time before hiding the corpse.
	/// </summary>
	IEnumerator DisappearCorpseCO() {
		float deathTime = 15f; // 15 seconds before disappearing
		float t = 0;

		while(t < deathTime) {
			t += Time.deltaTime;
			yield return null;
		}

		HideCorpse();
	}

	/// <summary>
	/// A disappearance leaves no corpse or spirit and notifies only when asked.
	/// </summary>
	public void Disappear(bool withNotification=false) {
		Kill(false, notificationType:withNotification ? NotificationType.pip_disappear : NotificationType.NONE, false, false, deathType:DeathType.Disappear);
	}

	public void HideCorpse() {
		SetActive(false);
	}

	void ShowAgain() {
		SetActive(true);
	}

	/// <summary>
	/// Unity's null check stops a second call; Destroy takes effect at the end of the frame, so the
	/// cleanup after it still runs, and tag links are removed from their partners without popups.
	/// </summary>
	public void FinalDestroy() {
		if(this == null) return;

		if(USE_ANIM_CURSORS) {
			animCursor.StopAllAnimations();
		}

		Game.I.BuildingPlacementHandler.ResetSelections();

		Game.I.creaturesHandler.Remove(this);

		StopAllCoroutines();
		Destroy(go);
		Destroy(this);

		destroyed = true;

		if(homeTerrain != null) {
			homeTerrain.RemovePropFromPivot(gameObject);
		}

		foreach(var link in saveData.tagLinks) {
			if(link.Other != null) {
				link.Other.RemoveTagLink(link.labelId, false);
			}
		}
	}

	/// <summary>
	/// Leaving play makes the creature Busy, unusable and removed from the handler; coming back
	/// reverses all three.
	/// </summary>
	public void SetGamePresence(bool choice) {
		if(choice == go.activeSelf) {
			return;
		}

		SetActive(choice);

		if(choice) {
			SetAsUsable(true);
			SetState(CreatureState.Normal);
			Game.I.creaturesHandler.Add(this);
		}
		else {
			SetAsUsable(false);
			SetState(CreatureState.Busy);
			Game.I.creaturesHandler.Remove(this);
		}
	}

	public void SetActive(bool choice) {
		go.SetActiveFast(choice);
	}

	/*================================================================================================*/
	public bool IsMarkedForAnimatedKilling => isMarkedForAnimatedKilling;

	/*================================================================================================*/
	public void UnmarkForAnimatedKilling() {
		SetAsUsable(true);

		isMarkedForAnimatedKilling = false;
	}

	/// <summary>
	/// Stores the params for AnimateMarkedKillCO, which plays the death animation and only then
	/// calls Kill.
	/// </summary>
	public void MarkForAnimatedKilling(KillParams killParams) {
		SetAsUsable(false);

		currentKillParams = killParams;

		isMarkedForAnimatedKilling = true;
	}

	/// <summary>
	/// Moves the creature into view, plays the death animation with an optional FX, waits unless
	/// super-fast pass turns skip it, kills, waits again and removes the FX.
	/// </summary>
	public IEnumerator AnimateMarkedKillCO(float periodFactor) {
		yield return PrepareForAnimationCO();

        var animAnimation = go.AddComponent<AnimMiniAnimation>();
        animAnimation.animChoice = currentKillParams.deathAnim;

        GameObject fxGO = null;

        if (currentKillParams.deathFXPrefab != null)
        {
	        fxGO = Game.I.specialFXHandler.SpawnFX(currentKillParams.deathFXPrefab);

	        PlaceHere(fxGO, false);
        }

        yield return animAnimation.TriggerCO(this);

        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
        {
	        yield return new WaitForSeconds(2 * periodFactor);
        }

        Kill(currentKillParams);

        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
        {
	        yield return new WaitForSeconds(GConfig.I.pipPostMarkedAnimationWait * periodFactor);
        }

        if (fxGO != null)
        {
	        SpecialFXHandler.CleanDestroyFX(fxGO);
        }
	}

	/*================================================================================================*/
	public bool IsMarkedForCSS { get; private set; }

	/// <summary>
	/// Does nothing if the state is already present; AnimateMarkedCSSCO applies the stored state
	/// later.
	/// </summary>
	public void MarkForCSS(CreatureSpecialStateDefinition cssDef) {

		if(HasSpecialState(cssDef)) {
			return;
		}

		IsMarkedForCSS = true;
		markedCSS = cssDef;
	}

	/// <summary>
	/// PrepareForAnimationCO ends by pausing logic, and the UnpauseAllLogic at the end balances
	/// that pause.
	/// </summary>
	public IEnumerator AnimateMarkedCSSCO(float periodFactor) {
		IsMarkedForCSS = false;

		yield return PrepareForAnimationCO();

		AddSpecialState(markedCSS);

        if (!TConfig.I.SuperFastPassTurn_PrepareAnims)
        {
	        yield return new WaitForSeconds(GConfig.I.pipPostMarkedAnimationWait * periodFactor);
        }

        UnpauseAllLogic();
	}

	public IEnumerator PerformAnimationForLogicCO(Action logic, float periodFactor) {
		yield return PrepareForAnimationCO();

		logic();

		yield return new WaitForSeconds(GConfig.I.pipPostMarkedAnimationWait * periodFactor);

		UnpauseAllLogic();
	}

	/*================================================================================================*/
	public void CompleteAnimation() {
		UnpauseAllLogic();
	}

	/*================================================================================================*/
	public IEnumerator PrepareForAnimationCO(bool checkVisibility=true, bool zoomToo=true, bool asPickable=false, float periodFactor=1f) {
		ClearFreeCourseState();

		if(IsHidden()) {
			ExitBuilding();
		}

		bool shouldMove = (checkVisibility
		                   && !MovementHelper.IsPickableWorldPos(SmoothPos, true, true));

		if(!TConfig.I.SuperFastPassTurn_Zoom && zoomToo) {
			yield return CameraZoomer.I.ZoomFollowCO(GraphicsTransform, false);
		}

		if(CannotWalk() || this is FarmAnimal || !shouldMove) {
			if(!TConfig.I.SuperFastPassTurn_PrepareAnims) {
				yield return new WaitForSeconds(1f * periodFactor);
			}
		}
		else {
			MoveToWaypointMiniAnimation move = go.AddComponent<MoveToWaypointMiniAnimation>();
			move.waitForArrival = true;
			move.unobstructedVision = true;
			move.waypointCloseToTarget = true;
			move.ignoreWalkability = true;

			yield return move.TriggerCO(this);
		}

		if(asPickable) {
			infoUI.MainPivotGO.SetActive(true);
		}

		PauseAllLogic();
		Do_Pause();
	}

	/*================================================================================================*/
	public void GetInTheOpenThenKill(NotificationType notificationType, bool bloody) {
		isMarkedForAnimatedKilling = true;
		SetAsUsable(false);

		if(IsHidden()) {
			GetInTheOpen();

			invokeNotificationType = notificationType;
			invokeBloody = bloody;
			Invoke(nameof(KillInvoked), 1.5f);
		} else {
			Kill(bloody, notificationType);
		}
	}

	void GetInTheOpen() {
		ExitBuilding();

		Waypoint closestWaypoint = Game.I.walkableGrid.GetClosestWaypoint(tr.position);

		Do_TravelAroundPoint(closestWaypoint.pos, 0, WaypointSlotPosition.Circle);
	}

	void KillInvoked() {
		Kill(invokeBloody, invokeNotificationType);
	}

	protected virtual void SetAsUsable(bool choice)	{}

	/*================================================================================================*/
	public void StayOutside(bool choice) {
		_willStayOutsideAtNight = choice;
	}

	/*================================================================================================*/
	public void UnforceSpeed() {
		isSpeedForced = false;
	}

	/// <summary>
	/// The speed is applied before the forced flag is set, and stays forced until UnforceSpeed,
	/// which StartNewDay calls every day.
	/// </summary>
	public void SetForcedSpeed(int speedPx) {
		SetSpeed(speedPx, false);

		isSpeedForced = true;
	}

	/// <summary>
	/// Run particles emit only while the speed is at or above the configured running speed.
	/// </summary>
	public void SetSpeed(int speedPx, bool ignoreForced = false) {
		if(!ignoreForced) {
			if(isSpeedForced) {
				return;
			}
		}

		currentSpeedPx = speedPx;

		if(runPs.isSet) {
			var emission = runPs.reference.emission;

			emission.enabled = (currentSpeedPx >= GConfig.I.creatureRunningSpeed);
		}
	}

	public override void PlaceHere(GameObject go, bool reparent = false) {
		if(reparent) AppendAsChild(go);
		else PositionHere(go.transform);
	}

	public void AppendAsChild(GameObject otherGo) {
		otherGo.transform.parent = transform;
		otherGo.transform.localPosition = Vector3.zero;

		PositionHere(otherGo.transform);
	}

	/// <summary>
	/// Facing left rotates the object 180 degrees around Y and negates its children's local z so
	/// their layering survives the flip; it is then placed 0.01 in front of the creature.
	/// </summary>
	void PositionHere(Transform otherTr) {

		otherTr.localEulerAngles = lookingLeft ? new Vector3(0, 180f, 0) : Vector3.zero;

		if(lookingLeft) {
			foreach(Transform child in otherTr.transform) {
				if(child == otherTr.transform) {
					continue;
				}

				child.SetLocalZ(-child.localPosition.z);
			}
		}

		otherTr.transform.position = tr.position + Vector3.back*0.01f;
	}

	/*================================================================================================*/
	public IEnumerator PerformJumpAnimationCO(int heightPx=20, int lateralPx=20, int verticalPx=0, float period=0.4f, int nSpins=0, bool matchFacing=true) {
		Game.I.cameraZoomer.PauseFollowing();

		float height = heightPx * 1/64f;
		float lateral = lateralPx * 1/64f;
		float vertical = verticalPx * 1/64f;

		Vector3 startPos = GraphicsPivotTransform.localPosition;
		Vector3 lateralVector = matchFacing ? LookingDir * lateral : Vector3.right * lateral;

		Vector3 endPos = startPos + lateralVector + (vertical*Vector3.up);

		float jumpY = height;

		Vector3 startShadePos = shadeTr.localPosition;

		float t = 0;

		while(t < 1f) {
			t += Time.deltaTime/period;

			float a = t, b = Mathf.Sin(t*Mathf.PI);

			Vector3 calculatedPos = Vector3.Lerp(startPos, endPos, a) + Vector3.up*Mathf.Lerp(0, jumpY, b);

			GraphicsPivotTransform.localPosition = ViewGrid.Align(calculatedPos, true);

			if(nSpins > 0) {
				int angleIndex = Mathf.FloorToInt((nSpins*t)*4)%4;
				GraphicsPivotTransform.localEulerAngles = Vector3.forward * 90f * angleIndex;
			}

			shadeTr.localPosition = Vector3.Lerp(startShadePos, startShadePos + lateralVector + (vertical*Vector3.up), t);

			yield return null;
		}

		GraphicsPivotTransform.localPosition = startPos;
		GraphicsPivotTransform.localEulerAngles = Vector3.zero;

		shadeTr.localPosition = startShadePos;

		SetPos(transform.position + endPos - startPos, true);

		Game.I.cameraZoomer.PausedFollow = false;
	}

	/*================================================================================================*/
	public IEnumerator FlyAwayAnimationCO() {
		yield return StartCoroutine(TweenEngine.Instance.AnimateLocalPositionCO(creatureSpriteRenderer.transform, new Vector3(20f, 20f, 0f), 3f));
	}

	/*================================================================================================*/
	public void SetCanPassOnUnwalkableTerrain() {
		_canPassOnUnwalkableTerrain = true;
	}

	/*================================================================================================*/
	public DynamicTraits DynamicTraits {
		get => dynamicTraits;
		set => dynamicTraits = value;
	}

	/// <summary>
	/// Checks the definition, then a Pipo's VIP, class and job, then dynamic traits; label traits
	/// match by label ID instead of trait ID. Entries with a missing trait are skipped and are
	/// pruned only when no match was found.
	/// </summary>
	public bool HasTrait(TraitDefinition trait) {
		if(definition.HasTrait(trait)) {
			return true;
		}

		if(this is Pipo) {
			var pip = this as Pipo;

			if(pip.VipDefinition != null && pip.VipDefinition.HasTrait(trait)) {
				return true;
			}

			if(pip.ClassDefinition != null && pip.ClassDefinition.HasTrait(trait)) {
				return true;
			}

			if(pip.jobDefinition != null && pip.jobDefinition.HasTrait(trait)) {
				return true;
			}
		}

		for(int i=0; i<this.DynamicTraits.Pairs.Count; i++) {
			var pair = this.DynamicTraits.Pairs[i];

			if(pair.ptr.trait == null) {
				Debug.LogError("Could not find trait. Ignore it");
				continue;
			}

			if(trait is LabelTraitDefinition ltrait) { // LABEL SPECIAL CASE: link traits need to check labels with same id

				var label = pair.ptr.GDef as LabelDefinition;

				if(label is not null && label.ID == ltrait.LabelDef.ID) {
					return true;
				}
			}
			else {

				if(pair.ptr.trait.ID == trait.ID) {
					return true;
				}
			}
		}

		for(int i = this.DynamicTraits.Pairs.Count-1; i >= 0; i--) {
			if(this.DynamicTraits.Pairs[i].ptr.trait == null) {
				this.DynamicTraits.Pairs.RemoveAt(i);
			}
		}

		return false;
	}

	/// <summary>
	/// Hidden labels are added without a message or popup; every addition clears the gem caches.
	/// </summary>
	public void AddDynamicTrait(ParameterizedTrait ptr, int duration = 0) {
		ClearModificationCaches();

		ptr.trait.SetEncountered();

		dynamicTraits.Add(ptr, duration);

		if(ptr.trait is not LabelTraitDefinition ltd || !ltd.LabelDef.Hidden) {
			var preferredTag = ptr.GetPrettyName(true);

			ShortMessageGUI.AddMessage(
				LocalizationEngine.GetText("msg_target_tagged", preferredTag, OwnName(true)),
				"tag",
				this,
				true);

			infoUI.PopupTempPivot(new GameElementFeedback(
				SpritesHandler.Instance.GetGeneralIcon("tag"),
				LocKey.RAW(ptr.GetPrettyName(false))));
		}
	}

	public void RemoveDynamicTrait(ParameterizedTrait ptr) {
		ClearModificationCaches();

		dynamicTraits.Remove(ptr);
	}

	public void RefreshTraitsUI() {
		infoUI.SetTraits(DynamicParTraits);
	}

	/// <summary>
	/// Lists definition traits first and then dynamic ones, in the shared buffer described above.
	/// </summary>
	public virtual List<ParameterizedTrait> GetAllTraits()
    {
		allTraitsCache.Clear();

		for(int i = 0; i < definition.AllTraits.r.Count; ++i)
        {
			var par = definition.AllTraits.r[i];

			allTraitsCache.Add(par);
		}

		for (int i = 0; i < dynamicTraits.Pairs.Count; ++i)
		{
			var par = dynamicTraits.Pairs[i];

			allTraitsCache.Add(par.ptr);
		}

		return allTraitsCache;
	}

	public IEnumerable<ParameterizedTrait> DynamicParTraits {
		get {
			foreach(DynamicTraits.TraitPair p in dynamicTraits.Pairs) {
				yield return p.ptr;
			}
		}
	}

	/*================================================================================================*/
	public void StartSpeaking(SpeakBalloonType[] types) {
		SpeakBalloonType chosenType = RandomUtilities.ChooseOne(types);

		StartSpeaking(chosenType);
	}

	/// <summary>
	/// Nothing shows while the balloon is missing or the creature is hidden; a corollary line is
	/// dropped if already speaking, and the speaking counter rises only on the first line. An
	/// explicit audio id takes the place of the balloon type's voice.
	/// </summary>
	public void StartSpeaking(SpeakBalloonType type, Sprite icon = null, bool spatialized = true, AudioID audio=AudioID.none, bool isCorollary=false) {
		if (speakBalloonPopUpRef.isNull) {
			return;
		}

		if(IsHidden()) {
			return;
		}

		if(isCorollary && isSpeaking) {
			return;
		}

		if(!isSpeaking) {
			isSpeaking = true;
			TotalCreaturesSpeaking++;
		}

		speakBalloonPopUpRef.reference.ShowBalloon(type, icon);

		if(audio != AudioID.none) {
			PlayVoiceSFX(audio, spatialized);
		}
		else {
			PlayVoiceSFX(type, spatialized);
		}
	}

	public void StartSpeakingRandom() {
		StartSpeaking(ChooseSpeakTopic());
	}

	/// <summary>
	/// When the summed scale weights are 0.2 or less the creature uses its own topics, or plain
	/// talk if it has none; otherwise a scale is drawn by weight and one of its topics is used.
	/// </summary>
	SpeakBalloonType ChooseSpeakTopic() {
		ScalesHandler.ScaleWeights scaleWeights = Game.I.scalesHandler.RetrieveScaleWeights();

		if(scaleWeights.WeightSum <= 0.2f) {
			if(!definition.topics.HasElements()) {
				return SpeakBalloonType.talk;
			}

			return definition.topics.ChooseOne();
		}

		var scale = scaleWeights.SelectOneWeighted().scale;

		if(scale.topics.Count == 0) {
			return SpeakBalloonType.talk;
		}

		return scale.topics.ChooseOne();
	}

	/// <summary>
	/// Skipped when too many creatures already speak; otherwise speaks with the configured chance.
	/// </summary>
	public void TestSpeakShortRandom() {
		if(TotalCreaturesSpeaking >= GConfig.I.maxCreaturesSpeakingAtOnce) {
			return;
		}

		if(CRandom.I.RollCosmetic(GConfig.I.workingPipSpeakChance)) {
			SpeakShortRandom();
		}
	}

	/// <summary>
	/// Three ways to speak for about one second follow: Invoke here, a coroutine in SpeakShortCO,
	/// and the Update timer in SpeakShort.
	/// </summary>
	public void SpeakShortRandom() {
		StartSpeakingRandom();
		Invoke(nameof(StopSpeaking), 1f);
	}

	public IEnumerator SpeakShortCO(SpeakBalloonType bType, Sprite icon = null) {
		StartSpeaking(bType, icon);

		yield return Wait1;

		StopSpeaking();
	}

	public void SpeakShort(SpeakBalloonType bType, Sprite icon = null) {
		StartSpeaking(bType, icon);

		speakingTimer = 1f;
	}

	/*================================================================================================*/
	public void StopSpeaking() {
		if(destroyed)
			return;

		if(speakBalloonPopUpRef.isSet) {
			speakBalloonPopUpRef.reference.ShowBalloon(SpeakBalloonType.none, null);
		}

		if(!isSpeaking)
			return;

		isSpeaking = false;
		TotalCreaturesSpeaking--;
	}

	/// <summary>
	/// Both creatures face each other and pause walking, take turns for a random number of
	/// one-second lines, finish with one more line from p1, then unpause and go back to wandering
	/// if free.
	/// </summary>
	protected IEnumerator TalkCO(Creature p1, Creature p2) {
		TotalCreaturesTalking++;

		p1.LookTowards(p2.transform.position);
		p2.LookTowards(p1.transform.position);

		p1.PauseWalking();
		p2.PauseWalking();

		for(int i=0; i<CRandom.I.Int(3); i++) {
			p1.SetAnimationRandom();
			p1.StartSpeakingRandom();
			yield return new WaitForSeconds(1f);
			p1.StopSpeaking();
			p1.SetAnimation(AnimChoice.Idle);

			p2.SetAnimationRandom();
			p2.StartSpeakingRandom();
			yield return new WaitForSeconds(1f);
			p2.StopSpeaking();
			p2.SetAnimation(AnimChoice.Idle);
		}

		p1.StartSpeakingRandom();
		yield return new WaitForSeconds(1f);
		p1.StopSpeaking();

		p1.UnpauseWalking();
		p2.UnpauseWalking();

		if(p1.Free) p1.Do_Wander();
		if(p2.Free) p2.Do_Wander();

		TotalCreaturesTalking--;
	}

	/*================================================================================================*/
	public void AddNotification(NotificationType type, bool temporary = false) {
		infoUI.AddNotification(type, temporary: temporary);
	}

	/*================================================================================================*/
	public virtual void HighlightKeep(PulseType pulseType=PulseType.Neutral) {
		var mat = Game.I.materialHelper.GetPulseMaterial(ColorHelper.PulseToColor(pulseType));
		AssignTemporaryMaterial(creatureSpriteRenderer, mat);
	}

	public void HighlightStop() {
		ResetPulseMaterial(creatureSpriteRenderer);
	}

	/*================================================================================================*/
	public void PulseFocus() {
		PulseInfo();

		Pulse(PulseType.Neutral);

		CameraZoomer.I.MoveTo(tr.position);
	}

	/*================================================================================================*/
	public override void Pulse(PulseType pulseType=PulseType.Neutral) {
		PulseColor(ColorHelper.PulseToColor(pulseType));
	}

	/// <summary>
	/// Pulses only while the object is active in the hierarchy; Update clears the pulse after one
	/// second.
	/// </summary>
	public virtual void PulseColor(PulseColor pulseColor) {
		ClearPulsing();

		if(go.activeInHierarchy){
			PulseMaterial(creatureSpriteRenderer, pulseColor);
			pulseColorCooldown = 1f;
		}
	}

	/// <summary>
	/// Restores the recorded materials, skipping renderers that have been destroyed.
	/// </summary>
	public void ClearPulsing() {
		foreach(var keyValue in startMaterials) {
			if(keyValue.Key != null) {
				keyValue.Key.material = keyValue.Value;
			}
		}
	}

	/// <summary>
	/// Other creatures are added to the colliding set; a terrain lane FX also gets its hit callback
	/// for this creature.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other) {
		AddCollision(other);

		if(other.gameObject.GetComponent<FXTerrainLane>()) {
			other.gameObject.GetComponent<FXTerrainLane>().onCreatureHit?.Trigger(this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		RemoveCollision(other);
	}

	protected void AddCollision(Collider2D other) {
		var otherCreature = other.GetComponent<Creature>();

		if(otherCreature != null) {
			currentCollidingCreatures.Add(otherCreature);

			HandleStartCollision(otherCreature);
		}
	}

	protected virtual void HandleStartCollision(Creature otherCreature) {

	}

	protected void RemoveCollision(Collider2D other) {
		var otherCreature = other.GetComponent<Creature>();

		if(otherCreature != null) {
			currentCollidingCreatures.Remove(otherCreature);
		}
	}

	/*================================================================================================*/
	public void SetLeavingCountdown(int inTurns) {
		if(inTurns <= 0) return;

		leavingCountdown = go.AddComponent<TurnTimerMono>();
		leavingCountdown.Initialise(inTurns, Do_LeaveFromMap);
	}

	public int GetLeavingCountdownTurns() {
		if(!leavingCountdown.NotNull()) return 0;

		return leavingCountdown.TurnsLeft;
	}

	/*================================================================================================*/
	void UpdateSpecialStates() {
		for (int i = specialStates.Count - 1; i >= 0; i--) {
			specialStates[i].Perform();
		}

        for (int i = specialStates.Count - 1; i >= 0; i--)
        {
            specialStates[i].LatePerform();
        }

        for (int i = specialStates.Count - 1; i >= 0; i--) {
			if(specialStates[i].Step()) {
				var ss = specialStates[i];

				specialStates.RemoveAt(i);
				RemoveSpecialStateNotification(ss);
				ss.Clear();
			}
        }

        RefreshSpecialStateNotifications();
	}

	/// <summary>
	/// Shifts a present state's remaining turns and clears it when the shift ends it.
	/// </summary>
	public void ShiftSpecialState(CreatureSpecialStateDefinition cssDef, int turns) {

		if(GetSpecialState(cssDef).ShiftTurns(turns)) {
			ClearSpecialState(cssDef);
		}

		RefreshSpecialStateNotifications();
	}

	public void RemoveSpecialState(CreatureSpecialStateDefinition cssDef, bool notify = true) {
		ClearSpecialState(cssDef, notify);
	}

	public void AddSpecialState(string cssDefName, int turns = -1, bool init = false, bool notify = true) {
		var cssDef = Game.I.specialStatesHandler.GetCSSByName(cssDefName);
		AddSpecialState(cssDef, turns, init, notify, false);
	}

	public void AddSpecialState(int defID, int turns = -1, bool init = false, bool notify = true) {
		var cssDef = Game.I.specialStatesHandler.GetCSSByDefID(defID);
		AddSpecialState(cssDef, turns, init, notify, false);
	}

	/*================================================================================================*/
	public void AddSpecialState(CreatureSpecialStateDefinition cssDef, int turns = -1, bool init = false, bool notify = true, bool loading = false) {

		if (HasSpecialState(cssDef)) {
			CreatureSpecialStateLogic css = specialStates.FirstOrDefault(ss => ss.cssDef == cssDef);

			if (turns != -1)
			{
				css.ForceRamainingTurns(turns);
			}
			else
			{
				css.ForceRamainingTurns((int)cssDef.DefaultTurnsDuration);
			}

			return;
		}

		if(!CanAddSpecialState(cssDef)) {
			Debug.LogWarning("Trying to add SS "+cssDef.name+" but we cannot!");
			return;
		}

		if(!loading && BlocksSS(cssDef)) {

			ParameterizedTrait blockinParTrait = null;

			foreach(var partrait in GetAllTraits()) {
				if(partrait.BlocksSpecialState(cssDef)) {
					blockinParTrait = partrait;
					break;
				}
			}

			// The chance to resist uses the first blocking trait found, at 10 percent per level,
			// so level 3 gives 30 percent.
			float chance = blockinParTrait.Level*10 / 100f;

			if(CRandom.I.RollControlled(chance)) {
				if(!cssDef.skipNotification) {
					infoUI.PopupTempPivot(new GameElementFeedback(
						cssDef.Icon,
						new LocKey("ssimmune_notification", cssDef.GetPrettyName(false))));
				}

				return;
			}
		}

		ClearModificationCaches();

		// When multiple states are not allowed, every current state is cleared first.
		if(!GConfig.I.allowMultipleSpecialStates) {
			ClearSpecialStates();
		}

		// A current state whose overridenByTag equals the new state's traitTag is cleared before
		// the new one is added.
		var overridenSS = specialStates.FirstOrDefault(currentSS =>
			currentSS.cssDef.overridenByTag != "" && string.Equals(currentSS.cssDef.overridenByTag, cssDef.traitTag));

		if(overridenSS != null) {
			ClearSpecialState(overridenSS.cssDef, true);
		}

		// Each state is a component on the creature's object and stays listed in specialStates
		// until removed.
		CreatureSpecialStateLogic ss = go.AddComponent<CreatureSpecialStateLogic>();
		ss.cssDef = cssDef;

		if(!init && !loading) {
			if(!cssDef.skipNotification & notify) {
				ShortMessageGUI.AddMessage(
					LocalizationEngine.GetText("msg_css_add", OwnName(true), cssDef.GetPrettyName(true)),
					cssDef,
					this,
					true);
			}

			Game.I.statisticsHandler.Increment(StatisticType.N_PIP_SS_ADDED, ss.cssDef.UNIQUE_ENTITY_ID);
		}

		specialStates.Add(ss);
		ss.Initialize(this);

		// Duration is the default or the given turns, plus the traits' SSModifier, plus 1 for new
		// states; for example default 3 with modifier -1 gives 3, and a result of 0 leaves the
		// state's own duration unchanged.
		int defaultTurns = (int)cssDef.DefaultTurnsDuration;

		if(turns != -1) {
			defaultTurns = turns;
		}

		defaultTurns += SSModifier(cssDef);

		if(!loading) {
			defaultTurns	+= 1;
		}

		if(defaultTurns != 0) {
			ss.ForceRamainingTurns(defaultTurns);
		}

		if(!init && notify && !loading) { // Should notify the popup to the player

			if (!cssDef.skipNotification)
			{
				infoUI.PopupTempPivot(new GameElementFeedback(
					cssDef.Icon,
					LocKey.RAW(cssDef.GetPrettyName(false))));
			}
		}

		// CSS can be cured/ allowed / etc by trait EVEN if they dont start with them. UPDATE here
		Game.I.actionsHandler.UpdateCurrentAvailableActions();
		Game.I.ActionsUi.pipsSSDict.SetDataAvailable();

		if (!init && !loading) {
			if (!cssDef.skipNotification && cssDef != Game.I.specialStatesHandler.ChildCSS)
			{
				MechanicsHandler.I.Unlock("CreatureSS");
			}

			if(cssDef != Game.I.specialStatesHandler.ChildCSS && !Game.I.IsQuitting) {
				bool isHungry = cssDef == Game.I.specialStatesHandler.HungryCSS;
				bool isHomeless = cssDef == Game.I.specialStatesHandler.HomelessCSS;

				if(!isHungry && !isHomeless) {
					Game.I.instructionsHandler.UnlockHint("CreatureSpecialEffects");
					Game.I.instructionsHandler.UnlockHint("CSS_Curing");
					Game.I.instructionsHandler.UnlockHint("PipSelection");
				}

				if(cssDef.willKillAtEnd) {
					Game.I.instructionsHandler.UnlockHint("DyingPips");
                }

				if(cssDef.cannotWork || cssDef.cannotMove) {
					Game.I.instructionsHandler.UnlockHint("DisabledPips");
				}

				if(isHungry) {
					Game.I.instructionsHandler.UnlockHint("HungryPips");
					Game.I.instructionsHandler.TriggerPlayHints();
				}

				if(isHomeless) {
					Game.I.instructionsHandler.UnlockHint("HomelessPips");
				}

				if(cssDef.IsProducingScaleGems()) {
					if(Game.I.eventController.PredictionsAreEnabled(0)) Game.I.instructionsHandler.UnlockHint("AdditionalAttackGems");
				}
			}

			if(GConfig.I.sendAnalytics) {
				AnalyticsHelper.Send("css_assigned", new Dictionary<string, object> {{ "cssDef", cssDef.name }, { "creatureDef", definition.name }});
			}
		}

		// A Pipo rechecks whether its work is disabled after any new state.
		if(this is Pipo) {
			(this as Pipo).CheckWorkDisabled();
		}
	}

	void AddSpecialStateNotification(CreatureSpecialStateLogic ss) {
		infoUI.AddNotification(ss.cssDef.Icon, ss.VisibleRemainingTurns, temporary: false, countAllowed: true);
	}

	void RemoveSpecialStateNotification(CreatureSpecialStateLogic ss) {
		infoUI.RemoveNotification(ss.cssDef.Icon);
	}

	/// <summary>
	/// Re-adds each state's notification with its current visible turns, so the counts shown stay
	/// current.
	/// </summary>
	void RefreshSpecialStateNotifications() {
        for (var i = 0; i < specialStates.Count; i++) {
            CreatureSpecialStateLogic ss = specialStates[i];
            infoUI.AddNotification(ss.cssDef.Icon, ss.VisibleRemainingTurns, temporary: false, countAllowed: true);
        }
	}

	public bool HasSpecialState(string cssName)
    {
		var cssDef  = Game.I.specialStatesHandler.GetCSSByName(cssName);

		return HasSpecialState(cssDef);
    }

	public bool HasSpecialState(CreatureSpecialStateDefinition cssDef) {
		for (int i = 0; i < specialStates.Count; i++) {
			if (specialStates[i].cssDef == cssDef) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Blocking counts states with cannotWork, including incurable ones; other alignments count
	/// only curable states of that alignment.
	/// </summary>
	public bool HasAnySpecialState(Alignment alignment = Alignment.NONE) {
		if(alignment == Alignment.NONE) {
			return SpecialStatesNumber > 0;
		}

		int n = 0;
		for (int i = 0; i < specialStates.Count; i++) {
			CreatureSpecialStateLogic ss = specialStates[i];
			if(alignment == Alignment.Blocking) {
				if(ss.cssDef.cannotWork) n++;
			} else if(!ss.cssDef.Incurable) {
				if(ss.cssDef.alignment == alignment) {
					n++;
				}
			}
		}

		return n > 0;
	}

	public CreatureSpecialStateLogic GetSpecialState(int sequentialIndex) {
		return specialStates[sequentialIndex];
	}

	public CreatureSpecialStateLogic GetSpecialState(CreatureSpecialStateDefinition cssDef) {
		for(int i=0; i<specialStates.Count; i++) {
			var specialState = specialStates[i];

			if(specialState.cssDef == cssDef) {
				return specialState;
			}
		}

		return null;
	}

	public int SpecialStatesNumber {
		get { return specialStates.Count; }
	}

	/*================================================================================================*/
	public void ClearSpecialStates(bool forDeath=false, Alignment ofAlignment=Alignment.NONE) {

		List<CreatureSpecialStateLogic> statesToRemove = new List<CreatureSpecialStateLogic>();
		statesToRemove.AddRange(specialStates);

		for(int i = 0; i < statesToRemove.Count; ++i) {
			var state = statesToRemove[i];

			if(ofAlignment == Alignment.NONE || state.cssDef.alignment == ofAlignment) {
				if(!forDeath || !state.cssDef.visualsKeptWhenDead) {

					specialStates.Remove(state);
					state.Clear();

					RemoveSpecialStateNotification(state);
				}
			}
		}

		Game.I.actionsHandler.UpdateCurrentAvailableActions();

		ClearModificationCaches();
	}

	/*================================================================================================*/
	public void ClearSpecialState(CreatureSpecialStateDefinition curedCssDef, bool notify = true) {

		if(!HasSpecialState(curedCssDef)) {
			return;
		}

		ClearModificationCaches();

		CreatureSpecialStateLogic ssToRemove  = null;

		for (int i = 0; i < specialStates.Count; i++) {
			CreatureSpecialStateLogic ss = specialStates[i];

			if (ss.cssDef.ID == curedCssDef.ID) {
				ssToRemove = ss;
				break;
			}
		}

		RemoveSpecialStateNotification(ssToRemove);
		specialStates.Remove(ssToRemove);
		ssToRemove.Clear();

		if(Game.I.FirstTurnPassed() && notify && !curedCssDef.skipNotification) {
			ShortMessageGUI.AddMessage(
				LocalizationEngine.GetText("msg_css_remove", OwnName(true), curedCssDef.GetPrettyName(true)),
				curedCssDef,
				this,
				true);
		}

		if(curedCssDef.name == "CSS_Terrified") {
			Game.I.achievementsHandler.TriggerAchievementCompletion(AchievementCheckLogic.CureTerrified);
		}
	}

	/// <summary>
	/// Pipos that do not need housing never get the homeless or settling states.
	/// </summary>
	public void SetAsHomeless(bool init = false, bool notify = true) {
		if(this is Pipo && !((this as Pipo).NeedsHousing())) {
			return;
		}

		AddSpecialState(Game.I.specialStatesHandler.HomelessCSS, init:init, notify:notify);
	}

	public void SetAsSettling(bool init = false, bool notify = true) {
		if(this is Pipo && !((this as Pipo).NeedsHousing())) {
			return;
		}

		AddSpecialState(Game.I.specialStatesHandler.SettlingCSS, init:init, notify:notify);
	}

	/// <summary>
	/// A state is refused when already present, when it has a non-empty overridenByTag that some
	/// current state's traitTag matches, or when its definition says it cannot affect this
	/// creature.
	/// </summary>
	public bool CanAddSpecialState(CreatureSpecialStateDefinition cssDef) {

		if(HasSpecialState(cssDef)) {
			return false;
		}

		bool isOverriden = false;

		foreach(var ss in specialStates) {
			if(string.Equals(ss.cssDef.traitTag, cssDef.overridenByTag)) {
				isOverriden = true;
				break;
			}
		}

		if(cssDef.overridenByTag != "" & isOverriden) {
			return false;
		}

		if(!cssDef.CanAffect(this)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// The first matching state is always taken, and later ones replace it only with a strictly
	/// higher priority, so ties keep the earlier state.
	/// </summary>
	public CreatureSpecialStateLogic GetHigherPrioritySS(Func<CreatureSpecialStateDefinition, bool> condition) {
		if(specialStates.Count == 0) return null;

		int hPriority = 0;
		CreatureSpecialStateLogic hVisualSS = null;

		foreach(var ss in specialStates) {
			if(!condition.Invoke(ss.cssDef)) continue;

			if(hVisualSS == null || ss.cssDef.visualPriority > hPriority) {
				hPriority = ss.cssDef.visualPriority;
				hVisualSS = ss;
			}
		}

		return hVisualSS;
	}

	public CreatureSpecialStateDefinition GetHigherPrioritySSDef(Func<CreatureSpecialStateDefinition, bool> condition) {
		if(specialStates.Count == 0) return null;

		var hVisualSS = GetHigherPrioritySS(condition);

		if(hVisualSS != null) {
			return hVisualSS.cssDef;
		}

		return null;
	}

	public bool IsSusceptibleToSS(CreatureSpecialStateDefinition ssDef) {
		return GetAllTraits().Any(x => x.IsSusceptibleToSS(ssDef));
	}

	public bool BlocksSS(CreatureSpecialStateDefinition ssDef) {
		List<ParameterizedTrait> allTraits  = GetAllTraits();

		for(int i = 0; i < allTraits.Count; ++i) {
			if(allTraits[i].BlocksSpecialState(ssDef)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Sums the duration changes every trait gives for this state.
	/// </summary>
	public int SSModifier(CreatureSpecialStateDefinition ssDef) {
		List<ParameterizedTrait> allTraits  = GetAllTraits();

		int result = 0;

		for(int i = 0; i < allTraits.Count; ++i) {
			var par = allTraits[i];

			result += par.SSModifier(ssDef);
		}

		return result;
	}

	public bool CannotBeCuredFrom(CreatureSpecialStateDefinition ssDef) {
		List<ParameterizedTrait> allTraits  = GetAllTraits();

		for(int i = 0; i < allTraits.Count; ++i) {
			if(allTraits[i].CannotBeCuredFromSS(ssDef)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Pipos of a non-base class skip trait food adjustments.
	/// </summary>
	public void UpdateEating(List<ResourceType> yesFood, List<ResourceType> noFood) {
		if(this is Pipo && !(this as Pipo).ClassDefinition.IsBaseClass) {
			return;
		}

		List<ParameterizedTrait> allTraits = GetAllTraits();

		for(int i = 0; i < allTraits.Count; ++i) {
			allTraits[i].UpdateEating(yesFood, noFood);
		}
	}

	/*================================================================================================*/
	public void PulseInfo() {
		PulseInfo(true, false);
	}

	public void PulseFoodInfo() {
		PulseInfo(false, true);
	}

	/// <summary>
	/// Hides the balloon and starts a 2-second cooldown after which Update hides the temporary
	/// info.
	/// </summary>
	void PulseInfo(bool tempInfo, bool foodInfo) {
		speakBalloonPopUpRef.reference.Hide();

		pulseInfoCooldown = 2f;

		if(tempInfo) infoUI.ShowTemporaryInfo();

		if(!GConfig.I.foodSeparatedFromBuildings) {
			if(foodInfo) {
				infoUI.ShowBarState(true);
			}
		}
	}

	public void PulseInfoReset() {
		pulseInfoCooldown = 0f;

		infoUI.HideTemporaryInfo();
	}

	/*================================================================================================*/
	void UpdateTurnTimers() {
		for(int i=0; i<timers.Count; i++) {
			timers[i].Step();
		}

		timers.RemoveAll(x => x.remainingTurns == 0);
	}

	protected void AddTurnTimer(int turns, Action endAction) {
		if(turns <= 0) {
			return;
		}

		timers.Add(new TurnTimer(turns, endAction));
	}

	/*================================================================================================*/
	protected virtual float VoicePitch {
		get { return isMale ? -0.1f : 0.4f; }
	}

	protected float ActualVoicePitch {
		get { return definition.voicePitch + VoicePitch; }
	}

	public virtual void PlayVoiceSFX(SpeakBalloonType bType, bool spatialized = true) {
		if(bType == SpeakBalloonType.none) return;

		if(definition.voiceSfx == null) return;

		PlayVoiceSFX(definition.voiceSfx, spatialized);
	}

	public virtual void PlayVoiceSFX(AudioID clipName, bool spatialized = true) {
		Game.I.audioController.PlayVoice(definition, clipName, tr.position, ActualVoicePitch, 0, false, false, 1, spatialized);
	}

	public void PlayVoiceSFX(string clipName, bool spatialized = true) {
		if(!GConfig.I.sfxVoicesEnabled) return;
		Game.I.audioController.Play(tr.position, clipName, ActualVoicePitch, 0, false, false, 1f, spatialized, SfxType.UI);
	}

	public void PlayVoiceSFX(AudioClip clip, bool spatialized = true) {
		if(!GConfig.I.sfxVoicesEnabled) return;
		Game.I.audioController.Play(tr.position, clip, ActualVoicePitch, 0, false, false, 1f, spatialized, SfxType.UI);
	}

	public void TriggerVoiceSFX(bool spatialized=true) {
		if(!GConfig.I.sfxVoicesEnabled) return;

		if(definition.voiceSfx == null) return;

		Game.I.audioController.Play(tr.position, definition.voiceSfx, ActualVoicePitch, 0, false, false, 1f, spatialized, SfxType.UI);
	}

	public bool IsHomeless() {
		return homeBuilding == null;
	}

	/// <summary>
	/// AddFXPrefab renames instances to the prefab's name, which is why lookup is by name; any
	/// destroyed entry in the set stops the removal.
	/// </summary>
	public void RemoveFXPrefab(SpecialFX fxPrefab) {

		if(fxPrefab == null) {
			Cat.Debug.LogWarning("Trying to destroy a copy of a null fxPrefab");
			return;
		}

		foreach(var fx in addedFXs) {
			if(fx == null) {
				Debug.LogError("We have a missing FX here!");
				return;
			}
		}

		var instanceFx = addedFXs.FirstOrDefault(f =>
			string.Equals(f.name, fxPrefab.name));

		if(instanceFx == null) return;

		addedFXs.Remove(instanceFx);
		SpecialFXHandler.CleanDestroyFX(instanceFx);
	}

	public SpecialFX AddFXPrefab(SpecialFX fxPrefab) {
		SpecialFX fx = Game.I.specialFXHandler.SpawnFX(fxPrefab);

		PlaceHere(fx.gameObject, true);

		fx.name = fxPrefab.name;

		addedFXs.Add(fx);

		return fx;
	}
	/*================================================================================================*/
	public virtual void SetBodyColorIndex(int index) {
		if(index < 0) return;

		// multiply by this const so regular colors (not pale or bleeding) look decent
		const float k	= 16;
		float factor = 1 - (index/k);

		if(OPTIMIZE_SHADERS) {
			SpritesHandler.Instance.SetPipBodyColorIndex(creatureSpriteRenderer, factor);
		}
		else {
			creatureSpriteRenderer.SetMaterialFloat("_ColorSwap", factor);
		}
	}

	/*================================================================================================*/
	public static Resource deadHealthGem
		=> _deadHealthGem ?? (_deadHealthGem = new Resource(Game.I.resourcesHandler.GetResourceTypeByName("Health_Bad_Gem"), 1 + GTH.ValueFromGlobalTrait(ParametericLogicID.IncreasedDeadSickness)));

	public static Resource deadSerenityGem
		=> _deadSerenityGem ?? (_deadSerenityGem = new Resource(Game.I.resourcesHandler.GetResourceTypeByName("Serenity_Bad_Gem"), 1 + GTH.ValueFromGlobalTrait(ParametericLogicID.IncreasedDeadFear)));

	/*================================================================================================*/
	public bool IsEventControlled() {
		return _isEventControlled;
	}

	public void SetEventControlled(bool choice) {
		_isEventControlled = choice;
	}

	/*================================================================================================*/
	int GetTotalGemsWithFunc(GemFuncType gemFuncType, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null)
    {
		int gems = 0;

		// Special case for PIP
		if(this is Pipo) {
			var pip = this as Pipo;

			if(pip.SkipsBadEffects) return 0;

			if(gemSourceType is GemSourceType.ALL or GemSourceType.Dead) {
				// Dead gameplay malus
				if(GConfig.I.enableDeadGameplay && pip.IsDead(DeathType.Death)
					&& !pip.HasPlacedInsideBuilding && !GameElementDefinition.HasGlobalTrait<NoDeathMalus_CreatureTrait>()) {
					var gem = deadHealthGem;

					if(GemFunc(gem, gemFuncType)) {
						gems += gem.max;
					}

					gem = deadSerenityGem;

					if(GemFunc(gem, gemFuncType)) {
						gems += gem.max;
					}
				}
			}

			if(gemSourceType is GemSourceType.ALL or GemSourceType.VIP) {
				// Vip produces gem
				if(pip.IsAlive && pip.IsVip && pip.InVillage) {
					var vGem = pip.VipDefinition.producedScaleGem;
					if(vGem.type.NotNull() && GemFunc(vGem, gemFuncType)) {
						gems += vGem.max;
					}
				}
			}

			if(gemSourceType is GemSourceType.ALL or GemSourceType.Traits) {
				// JOB
				if(pip.IsProfessional && pip.jobDefinition.HasDynTraits) {
					gems += CheckGems(gemFuncType, pip.jobDefinition.DynamicTraits.Pairs);
				}

				// VIP
				if(pip.IsVip && pip.VipDefinition.HasDynTraits) {
					gems += CheckGems(gemFuncType, pip.VipDefinition.DynamicTraits.Pairs);
				}

				// CLASS
				if(pip.ClassDefinition.HasDynTraits) {
					gems += CheckGems(gemFuncType, pip.ClassDefinition.DynamicTraits.Pairs);
				}

				// RACE
				if(pip.RaceDefinition.HasDynTraits) {
					gems += CheckGems(gemFuncType, pip.RaceDefinition.DynamicTraits.Pairs);
				}
			}
		}

		if(gemSourceType is GemSourceType.ALL or GemSourceType.Traits) {
			// INITIAL DEF
			if(definition.HasDynTraits) {
				gems += CheckGems(gemFuncType, definition.DynamicTraits.Pairs);
			}

			// CURRENT DYNAMIC TRAITS
			gems += CheckGems(gemFuncType, dynamicTraits.Pairs);
		}

		if(gemSourceType is GemSourceType.ALL or GemSourceType.SS) {
			if(CanProduceScaleGemsFromSS()) { // this = Pip
				for(int s=0; s<specialStates.Count; s++) {
					CreatureSpecialStateLogic creatureSS = specialStates[s];

					if(parameterDef is not null && creatureSS.cssDef != parameterDef) continue;

					// States
					if(IsAlive && creatureSS.cssDef.IsProducingScaleGems()) {
						if(GemFunc(creatureSS.cssDef.producedScaleGem, gemFuncType)) {
							gems += creatureSS.cssDef.ActualProducedGemValue();
						}
					}
				}
			}
		}

		return gems;
	}

	/// <summary>
	/// Adds ValueDyn for each gem-increasing trait whose condition holds for this creature and
	/// whose gem passes the current match.
	/// </summary>
	int CheckGems(GemFuncType gemFuncType, List<DynamicTraits.TraitPair> pairs) {
		int gems = 0;

		for(int i = 0; i < pairs.Count; ++i) {
			var par = pairs[i];

			if(par.ptr.trait is IncreasesGem_AnyTrait gemTrait
				&& gemTrait.FulfillsCondition(par.ptr, this)
				&& GemFunc(gemTrait.Gem, gemFuncType)) {

				gems += par.ptr.ValueDyn;
			}
		}

		return gems;
    }

	public static bool GemFunc(Resource gem, GemFuncType gemFuncType) {
        return gemFuncType switch
		{
		    GemFuncType.Res   => GemFunc_MatchRes(gem),
		    GemFuncType.Scale => GemFunc_MatchScale(gem),
		    _ => false
		};
	}

	/*================================================================================================*/
	static bool GemFunc_MatchRes(Resource res) => res.type.ID == GemFuncParam1.ID;

	/*================================================================================================*/
	static bool GemFunc_MatchScale(Resource res) => res.MatchesScale(GemFuncParam2, GemFuncParam3);

	/*================================================================================================*/
	public void ClearModificationCaches() {
		totGemsCacheForRes.Clear();
		totGemsCacheForScale.Clear();
	}

	/*================================================================================================*/
	public int GetTotalProducedGems(ResourceType gemResType, GemSourceType gemSourceType = GemSourceType.ALL) {
		int key = gemResType.ID*100000 + ((int)gemSourceType)*10000;

		int value;
		if(totGemsCacheForRes.TryGetValue(key, out value)) {
			return value;
		}

		GemFuncParam1 = gemResType;

		int intValue = GetTotalGemsWithFunc(GemFuncType.Res, gemSourceType);
		totGemsCacheForRes[key] = intValue;
		return intValue;
	}

    /*================================================================================================*/
    public int GetTotGemsForScale(ScaleDefinition scale, bool getForLoweringScale, GemSourceType gemSourceType = GemSourceType.ALL, GameElementDefinition parameterDef = null)
    {
	    int key = scale.ID*100000
	               + ((getForLoweringScale)?1000:0)
	               + ((int)gemSourceType) * 10000
	               + ((parameterDef!=null)?parameterDef.ID:0);

        if(totGemsCacheForScale.TryGetValue(key, out int value)) {
            return value;
        }

        GemFuncParam2 = scale;
        GemFuncParam3 = getForLoweringScale;

		int intValue = GetTotalGemsWithFunc(GemFuncType.Scale, gemSourceType, parameterDef);
		totGemsCacheForScale[key] = intValue;
		return intValue;
    }

	/*================================================================================================*/
	public virtual bool CanDie() { return true; }

	/*================================================================================================*/
	public bool MustEat {
		// Any state that skips eating wins; otherwise only living non-elders in the village must
		// eat.
		get {
			if(HasAnySpecialState()) {
				foreach(var css in specialStates) {
					if(css.cssDef.SkipsEating) {
						return false;
					}
				}
			}

			if(InVillage && !IsElder) {
				return IsAlive;
			}

			return false;
		}
	}

	int FullFoodTurns => GConfig.I.foodTurns;

	public bool IsAtMaxFood => saveData.fed == FullFoodTurns;

	/// <summary>
	/// These food helpers do nothing unless the new food mechanics are enabled.
	/// </summary>
	public void SetAtMaxFood() {
		if(!GConfig.I.newFoodMechanics) {
			return;
		}

		SetFoodValue(FullFoodTurns);
	}

	/// <summary>
	/// The value is clamped between 0 and the full number of food turns before the bar is
	/// refreshed.
	/// </summary>
	public void SetFoodValue(int v) {
		if(!GConfig.I.newFoodMechanics) {
			return;
		}

		saveData.fed = v;

		saveData.fed = Mathf.Clamp(saveData.fed, 0, FullFoodTurns);

		RefreshFoodFeedback();
	}

	/// <summary>
	/// Food availability comes from an active home building, or from assigned food when food is
	/// separated from buildings.
	/// </summary>
	public void RefreshFoodFeedback() {
		bool hasFood = homeBuilding.NotNull() && homeBuilding.activated;

		if(GConfig.I.foodSeparatedFromBuildings) {
			hasFood = Game.I.buildingsHandler.HasFoodAssigned(this);
		}

		infoUI.SetBarState(saveData.fed, hasFood);
	}

	public void FoodUp() {
		if(!GConfig.I.newFoodMechanics) {
			return;
		}

		SetFoodValue(saveData.fed + 1);

		if(saveData.fed == FullFoodTurns) {
			ClearHunger();
		}
	}

	/// <summary>
	/// With 3 food turns, going from 3 to 2 marks hunger, and going from 1 to 0 marks the creature
	/// for a hunger death.
	/// </summary>
	public void FoodDown() {
		if(!GConfig.I.newFoodMechanics) {
			return;
		}

		SetFoodValue(saveData.fed - 1);

		if(saveData.fed == 0) {
			MarkForHungerDeath();
		}
		else if(saveData.fed < FullFoodTurns) {
			MarkForHunger();
		}
	}

	/// <summary>
	/// Skipped in the tutorial and while already stunned by hunger; if the next hunger state is the
	/// stunned one and plain hunger is present, hunger is cleared so the stronger state can be
	/// marked.
	/// </summary>
	void MarkForHunger() {
		if(Config.IN_TUTORIAL_SCENE) return;

		CreatureSpecialStateDefinition hungryCSS = Game.I.specialStatesHandler.GetHungryCSS();

		if(HasSpecialState(Game.I.specialStatesHandler.HungryStunnedCSS)) {
			return;
		}

		if(HasSpecialState(Game.I.specialStatesHandler.HungryCSS) && hungryCSS == Game.I.specialStatesHandler.HungryStunnedCSS) {
			ClearHunger();
		}

		MarkForCSS(hungryCSS);
	}

	void MarkForHungerDeath() {
		var killParams = new KillParams
		{
			bloody = false,
			deathAnim = AnimChoice.Pain,
			deathFXPrefab = Game.I.specialFXHandler.hungerFX,
			deathType = DeathType.Death,
			notificationType = NotificationType.death_nofood
		};

		MarkForAnimatedKilling(killParams);
	}

	void ClearHunger() {
		var starvingType1 = Game.I.specialStatesHandler.HungryStunnedCSS;
		var starvingType2 = Game.I.specialStatesHandler.HungryCSS;

		ClearSpecialState(starvingType1);
		ClearSpecialState(starvingType2);
	}

	/*================================================================================================*/
	public GameElementDefinition Definition => definition;

	/*================================================================================================*/
	public List<ResourceType> GetEatenFoods(bool allowHigherTiers) {
		if(!MustRecomputeFood && allowHigherTiers && yesEatenFoodCache_higherTier.Count > 0) return yesEatenFoodCache_higherTier;
		if(!MustRecomputeFood && !allowHigherTiers && yesEatenFoodCache.Count > 0) return yesEatenFoodCache;

		MustRecomputeFood	= false;
		yesEatenFoodCache_higherTier.Clear();
		yesEatenFoodCache.Clear();
		noEatenFoodCache.Clear();

		var pip = this as Pipo;

		if(pip != null) {
			yesEatenFoodCache.Add(pip.ClassDefinition.EatenFood);
		} else {
			yesEatenFoodCache.Add(definition.EatenFood);
		}

		// Trait- or class-based foods also accept the foods of every upgraded trait in the
		// higher-tier list.
		if(definition.EatenFood.IsTraitOrClass) {
			yesEatenFoodCache_higherTier.AddRange(yesEatenFoodCache);

			foreach(var t in ((definition.EatenFood.TraitDef as ResourceTagTrait).UpgradedTraits)) {
				var r = ((t as ResourceTagTrait)).RelatedTagResource;
				yesEatenFoodCache_higherTier.Add(r);
			}
		}

		UpdateEating(yesEatenFoodCache, noEatenFoodCache);
		UpdateEating(yesEatenFoodCache_higherTier, noEatenFoodCache);

		ResourceType.ExpandResources(yesEatenFoodCache_higherTier);
		ResourceType.ExpandResources(yesEatenFoodCache);
		ResourceType.ExpandResources(noEatenFoodCache);

		yesEatenFoodCache_higherTier.RemoveWhere(x => noEatenFoodCache.Contains(x));
		yesEatenFoodCache.RemoveWhere(x => noEatenFoodCache.Contains(x));

		// Sorts by ID plus 1000 times the class trait value, so tier comes first when IDs stay
		// below 1000.
		ListUtilities.SortBy(yesEatenFoodCache_higherTier, type => type.ID + 1000 * type.GetClassTrait().Value);
		ListUtilities.SortBy(yesEatenFoodCache, type => type.ID + 1000 * type.GetClassTrait().Value);

		if(!allowHigherTiers) return yesEatenFoodCache;

		return yesEatenFoodCache_higherTier;
	}

	/*================================================================================================*/
	public void ShowHoverInfo(bool choice) {
		infoUI.SetName(ownName);
		infoUI.ShowHoverInfo(choice);
	}

	public void ShowIcon(string iconName) {
		infoUI.AddNotification(Game.I.spritesHandler.GetGeneralIcon(iconName));
		infoUI.Show();
		infoUI.SetName(ownName);
		infoUI.CheckWholeShow(false, true);
	}

	public void HideIcon(string iconName) {
		infoUI.RemoveNotification(Game.I.spritesHandler.GetGeneralIcon(iconName));
		infoUI.CheckWholeShow(false, false);
	}

	/*================================================================================================*/
	public void SetPickable() {
		CanBePicked = true;

		ShowIcon("pickable");

		infoUI.SetCallback(Pick);

		StartCoroutine(PrepareForAnimationCO(checkVisibility:false, zoomToo:false, asPickable:true));
	}

	/*================================================================================================*/
	public void UnsetPickable() {
		CanBePicked = false;

		HideIcon("pickable");
		HideIcon("picked");

		infoUI.UnsetCallback();

		CompleteAnimation();

		if(Free) {
			PerformNewFreeCourse();
		}
	}

	/*================================================================================================*/
	public void Pick() {
		if(!CanBePicked) {
			return;
		}

		HideIcon("pickable");
		ShowIcon("picked");

		CreaturePicker.I.HandlePick(this);
	}

	/*================================================================================================*/
	public void TransformToAdult() {
		SetToAdult();
		Do_Wander();

		AddNotification(NotificationType.pip_adult, true);

        if(this is Pipo) {
			ShortMessageGUI.AddMessage(LocalizationEngine.GetText("msg_pip_adult", OwnName(true)), "pip_adult", null, true);
        }

		if(HasHome()) {
			homeBuilding.TransformChildToAdult(this);
		}

		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
	}

	/*================================================================================================*/
	public void Tame() {
		if(definition.isWild) {
			var baseDefinition = Game.I.creaturesHandler.GetAllDefinitions()
				.FirstOrDefault(x => !x.isWild && x.wildDefinition == definition);

			if(baseDefinition != null) {
				Pointer<SSGAData> ssgaPointer = new Pointer<SSGAData>();

				Game.I.CustomEventAnimationsHandler.StartCoroutine(Game.I.CustomEventAnimationsHandler.PerformCustomAnimationCO(
					LocalizationEngine.GetText("action_lurecreature_completion").ToLower(),
					ssgaPointer,
					new List<Creature>() { this },
					new List<Building>(),
					() => SetDefinition(baseDefinition)));
			}
		}

		RemoveFromHomeTerrain();

		Game.I.creaturesHandler.FreeCreature(this);
	}

	/*================================================================================================*/
	public void RemoveFromHomeTerrain() {
		if(homeTerrain != null) {
			homeTerrain.RemoveCreature(this);
			homeTerrain = null;
			saveData.homeTerrainId = -1;
		}
		Game.I.CreaturesResourcesHandler.UpdateResourceValues();
	}

	/*================================================================================================*/
	public void SetHomeTerrain(MapTerrain t, bool setPos) {
		homeTerrain = t;
		saveData.homeTerrainId = t.GetMapId();
		t.PlaceCreatureHere(this, setPos);
	}

	public bool IsInReachableTerrain => true;

	/*================================================================================================*/
	public void EnterBuilding(Building building) {
		if(enteredBuilding != null) {
			Debug.LogWarning($"{name} is already inside a building!");
			Hide();
			return;
		}

		enteredBuilding = building;

		enteredBuilding.OnCreatureEntered();

		Hide();
	}

	/*================================================================================================*/
	public void ExitBuilding() {
		if(enteredBuilding == null) {
			return;
		}

		enteredBuilding.OnCreatureExited();
		enteredBuilding = null;

		Show();
	}

	/*================================================================================================*/
	public virtual float ActionValue => BalanceHelper.CreatureAV;

	/*================================================================================================*/
	public bool CanProduceScaleGemsFromSS() {
		return this is Pipo;
	}

	/*================================================================================================*/
	public void StartDragging(Creature dragged) {
		PlaceHere(dragged.gameObject, true);
	}

	public void StopDragging(Creature dragged) {
		dragged.transform.localEulerAngles = Vector3.zero;

		dragged.transform.SetParent(Game.I.WorldTransform);
	}

	/// <summary>
	/// Switches the main sprite, and each enabled detail animation of an active Pipo, to either the
	/// desaturated UI material or the shared game material.
	/// </summary>
	public void RefreshDesaturation() {
		if(MaterialHelper.DESATURATED_MODE_ON && !skipDesaturation) {
			var mat = Game.I.materialHelper.GetUIMaterial(global::PulseColor.DESATURATED);

			creatureSpriteRenderer.sharedMaterial = mat;

			if(this is Pipo pip) {
				foreach(var anim in pip.detailAnimations) {
					if(anim.enabled && isActiveAndEnabled) {
						AssignTemporaryMaterial(anim.SpriteRenderer, mat);
					}
				}
			}
		}
		else {
			var mat = SpritesHandler.Instance.SharedGameMaterial;

			creatureSpriteRenderer.sharedMaterial = mat;

			if(this is Pipo pip) {
				foreach(var anim in pip.detailAnimations) {
					if(anim.enabled && isActiveAndEnabled) {
						AssignTemporaryMaterial(anim.SpriteRenderer, mat);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sitting and Standing riders stack on the ride; Walking riders move beside it and copy its
	/// walk animations.
	/// </summary>
	public enum RidingType {
		Sitting,
		Standing,
		Walking
	}
}
