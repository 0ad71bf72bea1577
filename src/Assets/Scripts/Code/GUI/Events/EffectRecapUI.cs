/*
 * Fills an InfoContainerUI with rows describing what an event does, starting from an event
 * definition, a loaded EventLogic or a single EventChoice. All three entry points funnel into
 * SetEffects. SetEffects clears the container, filters the effects and picks a SelectionResult for
 * each one: the event's potential result, or one read from an EventPrediction when results are
 * shown. Each effect then goes through the EventEffect overload of AddEffect, which resolves
 * icons, the related definition, the localization key and the parameters before handing off to the
 * general AddEffect that builds the GameElementFeedback. Tag and connection assignments become
 * extra rows, and an empty container gets a single "nothing" row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;

public class EffectRecapUI : GameUIElement {
	
	/// <summary>
	/// When set, SetEffectsFromChoice never shows results, and merge-source effects can use
	/// "_merged" keys.
	/// </summary>
	public bool isAgepedia;
	
	/// <summary>
	/// When set, each non-result call of SetEffects also appends the result-text version of the
	/// same effects below it.
	/// </summary>
	public static bool TEST_RESULT_EVENT_TEXT;
	public static bool VERBOSE_SELECTION_RESULT;

	/// <summary>
	/// Component references cached on first use and reused on later calls.
	/// </summary>
	private Ref<OhTooltip> _tooltip;
	private Ref<ActivateAgepedia> _agepedia;
	private Ref<InfoContainerUI> InfoContainerUI;

	public void SetEffectsFromEvent(EventDefinition eventDef, bool showResult = false, bool showResultInChoice = false, EventPrediction prediction = null) {
		EventLogic eLogic = EventController.LoadEventLogicPrefab(eventDef);
		SetEffectsFromEventLogic(eLogic, showResult, showResultInChoice, prediction);
	}

	/// <summary>
	/// SetEffects runs before the tooltip and agepedia components are looked up, so the rows exist
	/// even on the first call, when those components still have to be added.
	/// </summary>
	public void SetEffectsFromEventLogic(EventLogic eLogic, bool showResult, bool showResultInChoice = false, EventPrediction prediction = null) {
		SelectionResult selectionResult = eLogic.eventDefinition.PotentialSelectionResult;

		name = "Effects_" + eLogic.eventDefinition.name;

		// Set effects from prefab
		EventEffect[] effects = eLogic.GetComponentsInChildren<EventEffect>(true).Where(ef => !ef.IsOptional || GConfig.I.ConsiderOptionalScaleChanges).ToArray();
		SetEffects(effects, selectionResult, showResult, eLogic.eventDefinition, showResultInChoice: showResultInChoice, prediction: prediction);

		if (_agepedia.isNull) {
			_agepedia.Set(this.GetOrAddComponent<ActivateAgepedia>());
		}
		if (_tooltip.isNull) {
			_tooltip.Set(this.GetOrAddComponent<OhTooltip>());
		}
		
		// The recap is left with agepedia activation off and no tooltip feed of its own.
		_agepedia.reference.enabled = false;
		_tooltip.reference.Fed = null;

	}

	public void SetEffectsFromChoice(EventChoice eventChoice, bool known, bool showResult, bool showResultInChoice = false, EventPrediction prediction = null) {
		// A mystery choice the player does not know yet shows only a title and an "unknown" row
		// instead of its real effects.
		if (eventChoice.Mystery && !known) {
			SetUnknownEffects();
			return;
		}
		
		EventEffect[] effects = eventChoice.GetComponentsInChildren<EventEffect>(true);

		// Takes the nearest EventLogic above the choice, so the choice is expected to sit under
		// one.
		EventLogic eLogic = eventChoice.GetComponentsInParent<EventLogic>(true)[0];

		if (isAgepedia) {
			showResult = false;
			showResultInChoice = false;
		}

		SetEffects(effects, eLogic.eventDefinition.PotentialSelectionResult, showResult, eLogic.eventDefinition, showResultInChoice: showResultInChoice, prediction: prediction);
	}

	private void SetUnknownEffects() {
		InfoContainerUI infoContainerUI = GetComponent<InfoContainerUI>();

		const string key = "info_event_effects";

		infoContainerUI.SetTitle(SpritesHandler.Instance.GetGeneralIcon("instant"), key);

		AddUnknownItem(infoContainerUI);
	}

	private void AddUnknownItem(InfoContainerUI infoUI) {
		Sprite icon = SpritesHandler.Instance.GetEffectTypeIcon(EffectType.Choice);
		infoUI.AddItem(icon, "event_effect_unknown");
	}

	private void AddNothingItem(InfoContainerUI infoUI) {
		Sprite icon = SpritesHandler.Instance.GetEffectTypeIcon(EffectType.Nothing);
		infoUI.AddItem(icon, "event_effect_Nothing");
	}

	/// <summary>
	/// The append flag keeps existing rows and is used only by the TEST_RESULT_EVENT_TEXT pass at
	/// the end.
	/// </summary>
	private void SetEffects(EventEffect[] effects, SelectionResult selectionResult, bool showResult, EventDefinition eDef, bool append = false, bool showResultInChoice = false, EventPrediction prediction = null) {
		if (InfoContainerUI.isNull) {
			InfoContainerUI.Set(GetComponent<InfoContainerUI>());
		}

		InfoContainerUI infoUI = InfoContainerUI.reference;

		if (!append) {
			infoUI.Clear();
		}

		// If showing result in the choice tooltip in feedback scene, reset result and get the actual selection from the prediction
		int effectCount = 0;
		for (int effectInd = 0; effectInd < effects.Length; effectInd++) {
			bool showResult2 = showResult;

			EventEffect eventEffect = effects[effectInd];

			if (eventEffect.EffectType == EffectType.NONE) {
				continue;
			}

			// Event definitions with tags or connections get their own rows below, so a
			// placeholder effect would be redundant.
			if ((eventEffect.EffectType == EffectType.Nothing || eventEffect.EffectType == EffectType.Mystery) && eDef != null &&
			    (ListUtilities.HasElements(eDef.TagAssignments) || ListUtilities.HasElements(eDef.ConnectionAssignments))) { // don't show "nothing"[?] icon when there are tags or connections assigned
				continue;
			}

			// In choice-result mode only pip exile and resource removal keep showing results;
			// every other type falls back to its targeted text.
			if (showResult2 && showResultInChoice) { // choice result: only some types show result
				showResult2 = eventEffect.EffectType == EffectType.PipExile || eventEffect.EffectType == EffectType.ResourceRemove;
			}

			// This check uses the caller's showResult, not the narrowed per-effect flag, so scale
			// effects are dropped whenever results are shown during the apocalypse.
			if (Game.I.eventController.ApocalypseIsOn && showResult && eventEffect.IsScaleEffect) {
				continue;
			}

			SelectionResult effectResult = selectionResult;

			if (showResult2 && showResultInChoice) {
				effectResult = eventEffect.ChoiceSelectionResult(prediction, effectCount);
			} else if (showResult2) {
				effectResult = eventEffect.ActualSelectionResultFromPrediction(prediction, effectCount);
			}

			// A prediction result with zero targets falls back to the event's potential selection
			// result.
			if (effectResult.Number == 0) {
				effectResult = selectionResult;
			}

			AddEffect(infoUI, eventEffect, effectResult, showResult2);
			effectCount++;
		}


		if (eDef != null) {
			if (ListUtilities.HasElements(eDef.TagAssignments)) {
				for (int i = 0; i < eDef.TagAssignments.Length; i++) {
					TagAssignment assignment = eDef.TagAssignments[i];

					if (assignment.Trait.LabelDef.Hidden) {
						continue;
					}

					// When results are shown, the key takes a "result_" prefix with no existence
					// check.
					string key = "event_effect_Tag";
					if (showResult) {
						key = "result_" + key;
					}

					string tagName = assignment.GetPrettyName_Default();
					AddEffect(infoUI, selectionResult, showResult, SpritesHandler.Instance.GetGeneralIcon("label"), null, null, 0, key, "tp_" + key, new[] { tagName });
				}
			}

			if (ListUtilities.HasElements(eDef.ConnectionAssignments)) {
				for (var i = 0; i < eDef.ConnectionAssignments.Length; i++) {
					LabelDefinition labelDefinition = eDef.ConnectionAssignments[i];

					if (labelDefinition.Hidden) {
						continue;
					}

					string tagLinkType = labelDefinition.TagLinkType.ToString().ToLower();
					string key = "event_effect_TagLink_" + tagLinkType;
					// Connections, unlike tags, take the "result_" prefix only when that key
					// exists.
					if (showResult && LocalizationEngine.HasKey("result_" + key)) {
						key = "result_" + key;
					}

					string connectionName = labelDefinition.GetPrettyName(false);
					// Action-type connections show their active name instead of the pretty name.
					if (labelDefinition.TagLinkType == TagLinkType.Action) {
						connectionName = labelDefinition.GetActiveName();
					}
					AddEffect(infoUI, selectionResult, showResult, SpritesHandler.Instance.GetGeneralIcon("connection"), null, null, 0, key, "tp_" + key, new[] { connectionName });
				}
			}
		}

		// This also covers the case where every effect and assignment was skipped. In append mode,
		// rows kept from earlier count as well.
		if (infoUI.feedbackListUI.Count == 0) {
			AddNothingItem(infoUI);
		}

		infoUI.RefreshFitters();

		if (!showResult && TEST_RESULT_EVENT_TEXT) {
			// Passing showResult true and append true makes this recursion stop after one level.
			SetEffects(effects, selectionResult, true, eDef, true);
		}
	}

	private void AddEffect(InfoContainerUI infoUI, EventEffect eventEffect, SelectionResult selectionResult, bool showResult) {
		int effectValue = Mathf.Abs(eventEffect.GetEffectValueUI(showResult));
		Sprite effectIcon = GetEffectIcon(eventEffect);
		Sprite innerIcon = GetInnerIcon(eventEffect);
		// For these two types GetInnerIcon yields the resource icon or, for pip exile, null, so
		// the type icon moves to the inner slot.
		if (eventEffect.EffectType == EffectType.PipExile || eventEffect.EffectType == EffectType.ResourceRemove) { // Swap icons around
			Sprite temp = innerIcon;
			innerIcon = effectIcon;
			effectIcon = temp;
		}

		GameElementDefinition relatedDef = GetRelatedDef(eventEffect);
		// The result key is used when showing outcomes and the targeted key otherwise. The tooltip
		// key stays the same in both cases.
		string locKey = showResult ? eventEffect.ResultKey : eventEffect.TargetedKey;
		string tpKey = eventEffect.TooltipKey;

		// special case for agepedia - show (target) and (result) keys separately, so we don't need a myriad of separate keys for agepedia-exclusive keys
		if (isAgepedia && eventEffect.IsMergeSource && !eventEffect.IsMergedInSelectionOnly && LocalizationEngine.HasKey(locKey + "_merged")) {
			locKey = locKey + "_merged";
			tpKey = locKey;
		}

		string[] pars = eventEffect.TooltipParams;
		if (showResult && (eventEffect.EffectType == EffectType.PipExile || eventEffect.EffectType == EffectType.ResourceRemove)) { // Resource remove also needs to worry about satisfaction points adapting its amount, unlike resource add
			// Replaces the first tooltip parameter with the real target count from the selection
			// result.
			pars[0] = selectionResult.TargetsText; // set actual count
		}
		if (!showResult && eventEffect.IsMergeSource && !eventEffect.IsMergedInSelectionOnly && eventEffect.MergedTooltipParams != null) {
			pars = eventEffect.MergedTooltipParams;
		}

		// The chance per target is passed on so that values below 1 select the "_chance" key
		// variant.
		AddEffect(infoUI, selectionResult, showResult, effectIcon, innerIcon, relatedDef, effectValue, locKey, tpKey, pars, eventEffect.ChancePerTarget);
	}

	/// <summary>
	/// Parameter 0 is always the selection's target text, followed by any tooltip parameters. Keys
	/// are suffixed in a fixed order: first "_chance" when chance is below 1, then "_N" only if the
	/// selection is plural and that key exists. Example: key "k", chance 0.5, plural selection with
	/// "k_chance_N" present gives "k_chance_N".
	/// </summary>
	private void AddEffect(InfoContainerUI infoUI, SelectionResult selectionResult, bool showResult, Sprite effectSprite, Sprite innerSprite, GameElementDefinition relatedDef, int effectValue, string locKey, string tpKey, string[] tpParams = null, float chance = 1) {
		int value = effectValue;
		bool toggled = false;

		List<string> parList = new List<string>();
		parList.Add(selectionResult.TargetsText);
		if (tpParams != null) {
			parList.AddRange(tpParams);
		}

		if (chance < 1) {
			locKey += "_chance";
		}

		if (selectionResult.IsPlural && LocalizationEngine.HasKey(locKey + "_N")) {
			locKey += "_N";
		}

		Debug.Log("effect " + locKey + " pars [" + string.Join(", ", parList) + "] " + LocalizationEngine.GetText(locKey, parList.ToArray()));

		// Result rows carry no tooltip.
		LocKey tooltip = showResult ? LocKey.EMPTY() : new LocKey(tpKey, parList.ToArray());

		GameElementFeedback feedback = new GameElementFeedback(effectSprite, new ToggledInt(toggled, value), new LocKey(locKey, parList.ToArray()), tooltip);

		if (showResult && relatedDef != null) {
			// Showing a result marks the related special-state definition as encountered.
			relatedDef.SetEncountered();
		}

		feedback.innerSprite = innerSprite;
		infoUI.AddItem(feedback, false);
	}

	/// <summary>
	/// Maps special-state and cure effects to the definition they apply or remove. Other types
	/// return null, which skips the encountered marking.
	/// </summary>
	private GameElementDefinition GetRelatedDef(EventEffect eventEffect) {
		if (eventEffect.EffectType == EffectType.BuildingSS) { // CureBSS should stay inside infoUI -- There is a removal animation (when buildings become colapsed, for example)
			if (eventEffect is SpecialStateTerrainEffect tEf) {
				return tEf.bssDef;
			}

			// Any building special-state effect that is not the terrain variant is treated as a
			// building effect.
			SpecialStateBuildingEffect bEf = eventEffect as SpecialStateBuildingEffect;
			return bEf.bssDef;
		}

		if (eventEffect.EffectType == EffectType.BuildingSSCure) {
			if (eventEffect is RemoveAllBSSEventEffect removeAllBSS) {
				return removeAllBSS.def;
			}

			return ((CureBSSBuildingEffect) eventEffect).curedBSSDef;
		}

		if (eventEffect.EffectType == EffectType.CreatureSS) {
			SpecialStateCreatureEffect ef = eventEffect as SpecialStateCreatureEffect;
			return ef.cssDefinition;
		}

		if (eventEffect.EffectType == EffectType.PipSS || eventEffect.EffectType == EffectType.PipSSMinus || eventEffect.EffectType == EffectType.PipSSPlus) {
			SpecialStatePipoEffect ef = eventEffect as SpecialStatePipoEffect;
			return ef.cssDef;
		}

		if (eventEffect.EffectType == EffectType.PipSSCure) {
			if (eventEffect is RemoveAllCSSEventEffect removeAllCSS) {
				return removeAllCSS.def;
			}

			return ((CureCSSPipoEffect) eventEffect).curedCSSDef;
		}

		return null;
	}

	/// <summary>
	/// Returns the icon of the special state involved, or the resource icon for resource add and
	/// remove, and null for every other type. Missing special-state icons are logged, not replaced.
	/// </summary>
	private Sprite GetInnerIcon(EventEffect eventEffect) {
		if (eventEffect.EffectType == EffectType.BuildingSS) {
			Sprite sprite = null;
			if (eventEffect is SpecialStateBuildingEffect bEf) {
				sprite = bEf.bssDef?.Icon;
			} else if (eventEffect is SpecialStateTerrainEffect tEf) {
				sprite = tEf.bssDef?.Icon;
			}
			
			if (sprite == null) {
				Cat.Debug.Log("No icon for ss");
			}

			return sprite;
		}

		if (eventEffect.EffectType == EffectType.BuildingSSCure) {
			Sprite sprite = null;
			if (eventEffect is CureBSSBuildingEffect cureBSS) {
				sprite = cureBSS.curedBSSDef?.Icon;
			} else if (eventEffect is RemoveAllBSSEventEffect removeBSS) {
				sprite = removeBSS.def?.Icon;
			}
			
			if (sprite == null) {
				Cat.Debug.Log("No icon for ss");
			}

			return sprite;
		}

		if (eventEffect.EffectType == EffectType.CreatureSS) {
			Sprite sprite = (eventEffect as SpecialStateCreatureEffect).cssDefinition.Icon;
			if (sprite == null) {
				Cat.Debug.Log("No icon for ss " + (eventEffect as SpecialStateCreatureEffect).cssDefinition.name);
			}

			return sprite;
		}

		if (eventEffect.EffectType == EffectType.PipSS || eventEffect.EffectType == EffectType.PipSSPlus || eventEffect.EffectType == EffectType.PipSSMinus) {
			Sprite sprite = (eventEffect as SpecialStatePipoEffect).cssDef?.Icon;
			if (sprite == null) {
				Cat.Debug.Log("No icon for ss " + (eventEffect as SpecialStatePipoEffect).cssDef?.name);
			}

			return sprite;
		}

		if (eventEffect.EffectType == EffectType.PipSSCure) {
			Sprite sprite = null;
			if (eventEffect is CureCSSPipoEffect cureCSS) {
				sprite = cureCSS.curedCSSDef?.Icon;
			} else if (eventEffect is RemoveAllCSSEventEffect removeCSS) {
				sprite = removeCSS.def?.Icon;
			}
			
			if (sprite == null) {
				Cat.Debug.Log("No icon for ss");
			}

			return sprite;
		}

		if (eventEffect.EffectType == EffectType.ResourceAdd) {
			ResourceAtPipoEffect ef = (ResourceAtPipoEffect) eventEffect;

			// Trading effects show the specific icon of their first available resource type;
			// others show their filter's icon.
			if (ef.tradingResources) {
				return ef.AvailableResTypes[0].SpecificIcon;
			}

			return ef.resourceFilters.Icon;
		} else if (eventEffect.EffectType == EffectType.ResourceRemove) {
			ResourceAtPipoEffect ef = (ResourceAtPipoEffect) eventEffect;

			if (ef.tradingResources) {
				return ef.AvailableResTypes[0].SpecificIcon;
			}

			return ef.resourceFilters.Icon;
		}

		return null;
	}

	private Sprite GetEffectIcon(EventEffect eventEffect) {
		ScaleDefinition scaleDef = null;

		// Scale effects pass their scale definition so the type icon can depend on the scale.
		if (eventEffect.IsScaleEffect) {
			scaleDef = (eventEffect as IRiseScaleEffect).ScaleDef;
		}

		Sprite sprite = SpritesHandler.Instance.GetEffectTypeIcon(eventEffect.EffectType, scaleDef);

		if (sprite == null) {
			Debug.LogWarning($"No effect sprite for {eventEffect.EffectType}");
		}

		return sprite;
	}

	private Sprite GetSelectionIcon(EventEffect eventEffect) {
		Sprite sprite = SpritesHandler.Instance.GetGameDefinitionSprite(eventEffect.SelectionType);

		// Scale effects replace the selection-type sprite with the sprite of the scale gem they
		// affect.
		if (eventEffect.IsScaleEffect) {
			sprite = (eventEffect as IRiseScaleEffect).AffectedScaleGem.sprite;
		}

		return sprite;
	}
}
