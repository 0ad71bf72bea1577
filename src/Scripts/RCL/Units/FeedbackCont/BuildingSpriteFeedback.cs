/*
 * Drives how one building looks as its state changes: it loads the building's composite sprite
 * from its definition, picks which sprite group to show, chooses outline and base materials, and
 * adds motion and effects. Initialise must be called before anything else, because it stores the
 * Building and the shade renderer that most methods dereference. RefreshState and
 * UpdateBuildingColor are the state-driven entry points. The damaged wobble runs as a coroutine
 * tracked in damagedStateCo, and spawned effect objects are kept in fields so later calls can
 * destroy them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuildingSpriteFeedback : GameVisualElement {

	public float damageStateSpeed = 1f;
	public int damageStatePixels = 12;

	public float hitPeriod = .2f;
	public float hitWavePeriod = 0.05f;
	public float hitMagnitude = 4;

	public static bool SHOW_SHADE_ON_RUINS = true;
	public static bool CHANGE_SPRITE_WHILE_BUILDUP = true;

	//refs
	Building building;
	SpriteRenderer silhouetteSR;

	Coroutine damagedStateCo;
	GameObject damagedFxGO;
	GameObject hitFxGO;
	GameObject crumblingFxGO;

	public BuildingCompositeSprite buildingComposite;
	public SpriteRenderer buildingRuins;

	public void LoadDefinitionSprites(BuildingDefinition def, int variationSeed) {
		buildingComposite.LoadDefinition(def, false, false, variationSeed);
	}

	public void Initialise(Building building) {

		this.building = building;

		buildingRuins.enabled = false;

		if (buildingComposite==null) {
			buildingComposite = GetComponentInChildren<BuildingCompositeSprite>(true);
		}

		LoadDefinitionSprites(building.definition, building.UID);

		// The building needs a direct child named ShadeSprite; Transform.Find returns null
		// otherwise and the next line throws.
		Transform shadow = building.transform.Find("ShadeSprite");
		silhouetteSR = shadow.GetComponent<SpriteRenderer>();
		silhouetteSR.sprite = building.definition.MainSprite;

		SetSpriteFromDefinition();
		HideShade();

		buildingComposite.tr.localPosition = Vector3.zero;

		ExitStateDamaged();
	}

	public void DisablePresence() {
		SpecialFXHandler.CleanDestroyFX(damagedFxGO);
		SpecialFXHandler.CleanDestroyFX(hitFxGO);
		SpecialFXHandler.CleanDestroyFX(crumblingFxGO);
	}

	void SetSpriteFromDefinition() {
		//the first time we set the sprite for a new building
		buildingComposite.ShowActiveGroup();
		buildingComposite.EnableAnim(false, false);
		buildingRuins.enabled = false;
	}

	void SetSpriteFromRuins() {
		// Planted buildings show their disabled group; any other building keeps the full sprite,
		// shows the ruins renderer and turns black.
		if (building.definition.IsPlanted) {
			buildingComposite.ShowDisabledGroup();
		} else {
			ShowFullSprite();
			buildingRuins.enabled = true;
			SetBuildingColor(PulseColor.BLACK);
		}
	}

	void SetSpriteForPlanning() {
		buildingComposite.ShowActiveGroup();
		buildingComposite.EnableAnim(false, false);
	}

	public void RefreshState() {

		// Damage is refreshed for every state, including ruins, before the early returns below.
		RefreshDamaged();

		if (building.IsState(BuildingState.Ruins))
			return;

		// While unbuilt, the sprite only changes if CHANGE_SPRITE_WHILE_BUILDUP is set.
		if (!building.IsBuilt && !CHANGE_SPRITE_WHILE_BUILDUP) {
			return;
		}

		var animate = building.ShouldAnimate;

		if (building.IsState(BuildingState.Planned) || building.IsState(BuildingState.Planning)) {
			SetSpriteForPlanning();
		} else if (animate) {
			if (!building.IsBuilt){
				SetSpriteForPlanning();
			} else {
				// A multi-stage producer that will not produce next turn shows its ripe group, but
				// only when a group tagged "R" exists; otherwise the active group animates.
				if (building.IsMultiStageProduction && !building.WillProduceNextTurn() && buildingComposite.HasGroup("R")) {
					buildingComposite.ShowRipeGroup();
				} else {
					buildingComposite.ShowActiveGroup();
					buildingComposite.EnableAnim(true, false);
				}
			}
		} else if (building.IsState(BuildingState.WIP) && building.definition.IsPlanted){
			// Non-animating planted buildings in WIP get the WIP group; every remaining case shows
			// the inactive group with animation off.
			buildingComposite.ShowWIPGroup(building);
		} else {
			buildingComposite.ShowInactiveGroup(building);
			buildingComposite.EnableAnim(false, false);
		}
	}

	void ShowFullSprite() {
		SetSpriteCutoffValue(1);
	}

	void SetSpriteCutoffValue(float v) {
		GConfig.I.buildingStageCurve.Evaluate(v);
	}

	public void Pulse(PulseType pulseType) {
		if (building.state==BuildingState.Ruins) {
			StartCoroutine(PulseMaterialCO(buildingRuins, ColorHelper.PulseToColor(pulseType)));
		} else {
			buildingComposite.Pulse(pulseType);
		}
	}

	public void Tremble(float period, float wave_period, float xMagnitude, float yMagnitude) {
		StartCoroutine(TrembleCO(buildingComposite.pixelTransform, period, wave_period, xMagnitude, yMagnitude));
	}

	public void Jumps(float period, float wave_period, float xMagnitude, float yMagnitude) {
		StartCoroutine(JumpsCO(buildingComposite.pixelTransform, period, wave_period, xMagnitude, yMagnitude));
	}

	public IEnumerator AnimateToTargetBuildingStageCO(float period, int buildingStage, int targetBuildingStage) {
		float t = 0f;
		int maxBuildingStages = building.definition.MaxBuildingStages;

		while (t<1f) {
			t += Time.deltaTime/period;
			t = Mathf.Clamp01(t);
			// Example: period 0.5, stage 1 to 3, 4 max stages: over 0.5 seconds the cutoff moves
			// from 0.25 to 0.75, and the clamp makes the last frame land exactly on 0.75.
			float cutoff = (buildingStage + t*(targetBuildingStage - buildingStage))*(1f/maxBuildingStages);
			SetSpriteCutoffValue(cutoff);
			yield return null;
		}
	}

	public void UpdateBuildingColor(BuildingState currentState, bool isFocused, bool isTask, bool isPlanted, bool activated, bool unreachable) {

		bool buildingCompositeActive = true;

		// Composite visibility: planning, planned and WIP show it when focused or not a task,
		// ruins when focused or planted, and Built or any unlisted state leaves it active.
		switch (currentState) {
		case BuildingState.Planning:
		case BuildingState.Planned:
			SetColorPlanning();
			buildingCompositeActive = isFocused || !isTask;
			break;
		case BuildingState.Built:
			if (OConfig.Instance.highlightActiveBuildings) {
				if (unreachable) {
					SetBuildingColor(PulseColor.WHITE);
				} else {
					SetBuildingColor(PulseColor.WHITE);
				}
			} else {
				SetBuildingColor(PulseColor.WHITE);
			}
			break;
		case BuildingState.WIP:
			if (OConfig.Instance.highlightActiveBuildings) {
				if (unreachable) {
					SetBuildingColor(PulseColor.WHITE);
				} else {
					SetBuildingColor(PulseColor.WHITE);
				}
			} else {
				SetBuildingColor(PulseColor.WHITE);
			}
			buildingCompositeActive = isFocused || !isTask;
			break;
		case BuildingState.Ruins:
			SetSpriteFromRuins();
			buildingCompositeActive = isFocused || isPlanted;
			break;
		}
		buildingComposite.SetActive(buildingCompositeActive);
	}

	public void SetDesaturated() {
		buildingComposite.SetOutlineMaterial(PulseColor.DESATURATED);
	}

	void SetColorPlanning() {
		// The outline is set first, then the composite's material is replaced: plannedMaterial
		// when workers are assigned or the building is still in Planning, the grayed-out material
		// otherwise, with the WIP structure toggled to match.
		SetBuildingColor(PulseColor.PLANNED);
		if (building.HasWorkers() || building.IsState(BuildingState.Planning)) {
			var mat = Game.I.materialHelper.plannedMaterial;
			buildingComposite.SetMaterial(mat);
			building.feedback.wipStructure.SetWIPActivated(true);
		} else {
			var mat = Game.I.materialHelper.grayedoutMaterial_Outlined;
			buildingComposite.SetMaterial(mat);
			building.feedback.wipStructure.SetWIPActivated(false);
		}
	}

	void RefreshDamaged() {

		// Task buildings never enter the damaged state.
		if (building.definition.IsTask()) return;

		building.RecomputeMaxHipoints();

		// damagedStateCo doubles as the damaged-state flag, so enter and exit each run once per
		// transition and no second coroutine or effect is spawned.
		if (building.IsDamaged && !building.IsRuined && damagedStateCo==null) {
			EnterStateDamaged();
		} else if ((building.IsUndamaged || building.IsRuined) && damagedStateCo!=null){
			ExitStateDamaged();
		}
	}

	void EnterStateDamaged() {
		damagedStateCo = StartCoroutine(DamagedStateCO());
		damagedFxGO = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.damagedBuildingFX);
		damagedFxGO.transform.position = building.tr.position;
	}

	void ExitStateDamaged() {
		SpecialFXHandler.CleanDestroyFX(damagedFxGO);
		// The effect is destroyed in every case; the offset is reset and the coroutine stopped
		// only if the wobble was running.
		if (damagedStateCo!=null) {
			buildingComposite.tr.localPosition = Vector3.zero;
			StopCoroutine(damagedStateCo);
			damagedStateCo = null;
		}
	}

	IEnumerator DamagedStateCO() {

		float t = 0;
		Vector3 worldPos = tr.position;

		while (true) {
			t += Time.deltaTime/damageStateSpeed;
			// Adding the world x and y shifts the phase so buildings at different positions do not
			// wobble in step; worldPos is captured once, when the coroutine starts.
			float tw = Mathf.Repeat(t + worldPos.y+worldPos.x, 1);
			float off = SpritesHandler.Instance.damagedStateCurve.Evaluate(tw);
			// Example: damageStateSpeed 1 gives one cycle per second; a curve value of 0.5 with
			// damageStatePixels 12 shifts the composite 6 pixels right, converted to world units.
			Vector3 pixelOffset = Vector3.zero + ViewGrid.PixelToWorld(Vector3.right * (off * damageStatePixels));
			buildingComposite.SetLocalPos(pixelOffset);
			yield return null;
		}
	}

	public void Explosion() {
		Game.I.audioController.Play("b_crumbling");
		crumblingFxGO = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.crumblingBuildingFX);
		crumblingFxGO.transform.position = building.transform.position;
	}

	public void ExitStateRuins() {
		SetSpriteFromDefinition();
		SpecialFXHandler.CleanDestroyFX(crumblingFxGO);
	}

	public void ShowShade() {
		silhouetteSR.enabled = true;
	}

	public void HideShade() {
		silhouetteSR.enabled = false;
	}

	void SetBuildingColor(PulseColor col) {
		if (col==PulseColor.NONE) {
			Color c = new Color(0,0,0,0);

			if (OConfig.Instance.highlightActiveBuildings) {

				float a = .5f;

				// Checked in priority order: unreachable gives gray, abandoned or off-season gives
				// red, then non-dwellings get yellow if activated or blue if reachable, all at
				// half alpha.
				if (!building.IsReachable) {
					c = new Color(.5f,.5f,.5f,a);
				} else if(building.IsAbandonedOrOffSeason) {
					c = new Color(1,0,0,a);
				} else {
					if(!building.definition.IsDwelling()) {
						if (building.Activated) {
							c = new Color(1,1,0,a);
						} else if (building.IsReachable) {
							c = new Color(0,0,1,a);
						} else if(!building.CanBeActivated(false, false, false)) {
							c = new Color(1,0,0,a);
						}
					}
				}
			}

			buildingComposite.SetBaseMaterial(c);
		} else if(col==PulseColor.BLACK) {
			buildingComposite.SetBlackMaterial();
		} else {
			buildingComposite.SetOutlineMaterial(col);
		}
	}

	public void DamageHit() {
		StaticInput.TriggerVibrationExtended(5,5,5,5);
		// Horizontal-only shake using the hit settings, since yMagnitude is 0.
		Tremble(hitPeriod, hitWavePeriod, hitMagnitude, 0);

		hitFxGO = Game.I.specialFXHandler.SpawnFX(Game.I.specialFXHandler.hitBuildingFX);
		hitFxGO.transform.position = building.transform.position;
	}

}
