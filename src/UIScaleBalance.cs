/*
 * Drives one scale's balance widget: a row of threat ticks, defense and attack gem totals, a
 * win-chance bar, a strip of upcoming event predictions and hover popups. Initialise binds a
 * ScaleDefinition and caches the ticks. SetScale then wires the icons and helper components to
 * that scale. From then on, RefreshThreat/SetThreat and RefreshGemTotals repaint the widget, and
 * InsertPrediction/RemovePrediction maintain the ordered prediction list that several readouts
 * take their first entry from. Visible, Enabled, Destroyed and the failed-event count are read
 * from and written to the save data of the balance that Game.I.scalesHandler returns for this
 * scale, while the static flags switch optional readouts for every instance at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cat;
using Cat.Localization;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class UIScaleBalance : InteractableUIElement
{
  /// <summary>
  /// Kept sorted by turnsBeforeArrival, ascending, by InsertPrediction, so index 0 is always the
  /// soonest prediction; RefreshGemTotals and IsShowingBoss read it in that order.
  /// </summary>
  private List<UIPrediction> assignedPredictions = new List<UIPrediction>();
  /// <summary>
  /// Static toggles shared by all instances; changing one affects every balance widget at its next
  /// Enter, Exit or refresh.
  /// </summary>
  public static bool SHOW_THREAT_LEVEL = false;
  public static bool THREAT_LEVEL_ALWAYS_ACTIVE = false;
  public static bool SHOW_THREAT_PRODUCTION = false;
  public static bool THREAT_PRODUCTION_ALWAYS_ACTIVE = false;
  public static bool SHOW_DIFFERENCE = false;
  public static bool SHOW_EVENT_LEVEL = true;
  public static bool EVENT_LEVEL_ALWAYS_ACTIVE = true;
  public static bool SHARED_REFRESH_GEM_TOTALS = false;
  public static bool SHOW_CHANCE = false;
  /// <summary>
  /// Only the first four entries of assignedPredictions are shown; later ones are hidden by
  /// UpdatePredictionsShown.
  /// </summary>
  private static int MAX_SHOWN_PREDICTIONS = 4;
  public HoverForPreventionChance HoverForPreventionChance;
  public ValuedIconUI ThreatProductionUI;
  public ValuedIconUI ThreatLevelUI;
  public ValuedIconUI EventStrengthBadUI;
  public ValuedIconUI EventStrengthGoodUI;
  public ChanceBarUI chanceBarUI;
  public ActionButton rollButton;
  public ClassImageUI classImageUI;
  public SmallPredictionBattleUI predictionBattleUI;
  public OnHoverTooltipText[] onHoverTooltipTexts;
  public GameObject BattleUI;
  public TextUI chanceTextUI;
  public Transform scaleTicksPivotTr;
  /// <summary>
  /// Filled by Initialise; every tick method indexes it, so they require Initialise to have run
  /// first.
  /// </summary>
  private UIScaleTick[] scaleTicks;
  public MoveFloatHandler morePredictionsUI;
  public ParticleSystem scaleArrivedParticles;
  public ValuedIconUI defenseLoweringIconUI;
  public ValuedIconUI defenseRisingIconUI;
  public GameObject GemsAreaGO;
  public ValuedIconUI ChanceWinUI;
  public ValuedIconUI ChanceLoseUI;
  public ValuedIconUI DifferenceUI;
  public ModValueUI poolModAttackUI;
  public ModValueUI poolModDefenseUI;

  public ScaleDefinition Scale => this.scale;

  private ScaleDefinition scale { get; set; }

  public GameObject DeadlyStrikesUI;
  public Image DeadlyStrike1;
  public Image DeadlyStrike2;
  public Image DeadlyStrike3;
  [Header("Testing")]
  public bool TESTING;
  public ScaleDefinition test_scale;
  public int test_value;
  public int test_chance;
  [Header("Predictions")]
  public Transform predictionsPivot;
  public bool popupPanelOnHover;
  public GameUIElement popupPanel;
  /// <summary>
  /// Previous ticked threat including the boss modifier; SetThreat compares against it to decide
  /// whether the chance, tooltip and number readouts need rebuilding. It starts at 0, so a first
  /// call that also yields 0 counts as unchanged.
  /// </summary>
  private int lastTotPlusBoss;
  /// <summary>
  /// Last result of IsScaleAwake from SetThreat; Enter also uses it to decide whether the threat
  /// production readout may appear.
  /// </summary>
  private bool lastArrivingSoon;
  public ParticleSystem explodingParticles1;
  public ParticleSystem explodingParticles2;

  /// <summary>
  /// Must run before any other method: it stores the scale, hides both pool modifiers with value 0,
  /// caches the ticks and then calls ResetState, which already loops over them.
  /// </summary>
  public void Initialise(ScaleDefinition scale)
  {
    this.scale = scale;
    HoverForPreventionChance.Init(scale, this);
    this.poolModAttackUI.SetActive(false);
    this.poolModAttackUI.SetValue(0);
    this.poolModDefenseUI.SetActive(false);
    this.poolModDefenseUI.SetValue(0);
    // Ticks come back in hierarchy order, so tick n stands for threat point n+1 throughout
    // SetThreat.
    this.scaleTicks = this.scaleTicksPivotTr.GetComponentsInChildren<UIScaleTick>();
    this.ResetState(false);
  }

  /// <summary>
  /// Clears transient visuals: battle UI, particles, highlights, hover state, the prediction list
  /// and both defense numbers. Only newgame also rewrites the persisted flags and positions that
  /// ExplodeCO changes.
  /// </summary>
  public void ResetState(bool newgame)
  {
    this.BattleUI.SetActive(false);
    this.explodingParticles1.SetActive(false);
    this.TurnAllTicksOff();
    this.Exit();
    this.morePredictionsUI.ForceTo(0);
    this.assignedPredictions.Clear();
    this.defenseLoweringIconUI.SetNumber(0);
    this.defenseRisingIconUI.SetNumber(0);
    this.explodingParticles1.SetActive(false);
    if (newgame)
    {
      Game.I.scalesHandler.GetBalance(this.scale).saveData.Destroyed = false;
      Game.I.scalesHandler.GetBalance(this.scale).saveData.Enabled = true;
      // Undoes the far-off position that ExplodeCO gives the class image.
      this.classImageUI.transform.localPosition = Vector3.zero;
      this.GetComponentInChildren<BaseHidingMenu>(true).RectTr.anchoredPosition = Vector2.zero;
      if (ScalesHandler.VERBOSE_ENABLE)
        global::Cat.Debug.LogError("ENABLED: " + this.scale?.ToString());
      // Runs after Destroyed is cleared, so SetVisible stores Visible as false without the
      // destroyed override.
      this.SetVisible(false);
    }
    // Ticks past the cap are disabled: with a demo cap of 5, ticks 0–4 stay active and the rest
    // are turned off.
    int a = Config.MAX_SCALE_VALUE;
    if (GConfig.I.demoEnabled)
      a = GConfig.I.demoMaxThreat;
    for (int index = 0; index < this.scaleTicks.Length; ++index)
      this.scaleTicks[index].SetActive(index < a);
  }

  /// <summary>
  /// Binds the lowering icon as the defense side and the rising icon as the attack side, adding a
  /// Button and gem pulse component to each and pointing their recap and agepedia components at the
  /// scale.
  /// </summary>
  public void SetScale(ScaleDefinition scale, bool init = false)
  {
    this.scale = scale;
    this.classImageUI.AssignScale(scale);
    // Records lastTotPlusBoss and the tooltip for the start threat; the loop below then clears
    // every tick's visual until the next threat refresh.
    this.SetThreat(scale.StartThreat);
    for (int index = 0; index < this.scaleTicks.Length; ++index)
      this.scaleTicks[index].Activate(false, ThreatType.NONE, true);
    this.defenseLoweringIconUI.SetIcon(scale.GetGemSpriteForLowering());
    this.defenseLoweringIconUI.GetOrAddComponent<Button>();
    this.defenseLoweringIconUI.GetOrAddComponent<PulseProducingGems>().gem = scale.GetGemForLowering();
    this.defenseLoweringIconUI.GetComponent<UIGemRecap>().scaleDef = scale;
    this.defenseLoweringIconUI.name = this.defenseLoweringIconUI.name + "_" + scale.name;
    this.defenseLoweringIconUI.SetActive(scale.canBeDefendedAgainst);
    this.defenseRisingIconUI.SetIcon(scale.GetGemSpriteForRising());
    this.defenseRisingIconUI.GetOrAddComponent<Button>();
    this.defenseRisingIconUI.GetOrAddComponent<PulseProducingGems>().gem = scale.GetGemForRising();
    this.defenseRisingIconUI.GetComponent<UIGemRecap>().scaleDef = scale;
    this.defenseRisingIconUI.name = this.defenseRisingIconUI.name + "_" + scale.name;
    this.classImageUI.GetOrAddComponent<Button>();
    this.classImageUI.topClassImage.GetOrAddComponent<ActivateAgepedia>().def = scale;
    // With init set, the gem refresh is skipped; that refresh reads the resources and scales
    // handlers and the prediction list.
    if (!init)
      this.RefreshGemTotals();
    this.defenseLoweringIconUI.GetComponent<UIGemRecap>().SetAsDefense();
    this.defenseRisingIconUI.GetComponent<UIGemRecap>().SetAsAttack();
  }

  /// <summary>
  /// A destroyed balance can never be made visible: choice is forced false before being saved to
  /// Visible and applied.
  /// </summary>
  public void SetVisible(bool choice)
  {
    if (Game.I.scalesHandler.GetBalance(this.scale).saveData.Destroyed)
      choice = false;
    Game.I.scalesHandler.GetBalance(this.scale).saveData.Visible = choice;
    this.SetActive(choice);
    if (ScalesHandler.VERBOSE_ENABLE)
      global::Cat.Debug.LogError("SET VISIBLE: " + this.scale.name + " " + choice.ToString());
    if (!choice)
      return;
    // Showing marks the scale encountered and, unless a cutscene is playing, unlocks its hint and
    // mechanic without waiting for the pending-unlock display.
    this.scale.SetEncountered();
    if (Game.I.GameCutscenesHandler.IsPlaying)
      return;
    this.StartCoroutine(UIScaleBalance.UnlockScaleHintsAndMechanics(this.scale, false));
  }

  /// <summary>
  /// With showPending true, the coroutine also yields until the pass-turn controller has shown
  /// pending unlocks and instructions.
  /// </summary>
  public static IEnumerator UnlockScaleHintsAndMechanics(ScaleDefinition sc, bool showPending = true)
  {
    Game.I.instructionsHandler.UnlockHint(sc.name, false);
    MechanicsHandler.I.Unlock("EventClass_" + sc.name);
    if (showPending)
      yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
  }

  /// <summary>
  /// A disabled balance is only considered when forced. If it is already saved as visible, it is
  /// shown again. Otherwise it appears only when either forceShowBalances applies to an enabled
  /// balance or the call is forced, and in both cases the event controller must report that
  /// prophecy can be seen.
  /// </summary>
  public void CheckVisibleEnabling(bool forceVisibilityOn = false)
  {
    if (!forceVisibilityOn && !Game.I.scalesHandler.GetBalance(this.scale).saveData.Enabled)
      return;
    if (Game.I.scalesHandler.GetBalance(this.scale).saveData.Visible)
    {
      Game.I.scalesHandlerGUI.CheckEnabling(true);
      this.SetVisible(true);
    }
    else
    {
      if (!(((TConfig.I.forceShowBalances && Game.I.scalesHandler.GetBalance(this.scale).saveData.Enabled) | forceVisibilityOn) && Game.I.eventController.CanSeeProphecy))
        return;
      Game.I.scalesHandlerGUI.CheckEnabling(true);
      this.SetVisible(true);
    }
  }

  public override void Update()
  {

			// Testing mode: keypad keys edit test_value, which is applied each frame as permanent
			// threat, and the chance is re-read.
			if (this.TESTING)
			{
				if (Input.GetKeyDown(KeyCode.KeypadPlus))
				{
					this.test_value += 1;
				}
				if (Input.GetKeyDown(KeyCode.KeypadMinus))
				{
					this.test_value -= 1;
				}
				if (Input.GetKeyDown(KeyCode.Keypad0))
				{
					this.test_value = 0;
				}
				if (Input.GetKeyDown(KeyCode.Keypad1))
				{
					this.test_value = -10;
				}
				if (Input.GetKeyDown(KeyCode.Keypad2))
				{
					this.test_value = 10;
				}
				if (this.test_scale != null)
				{
					// test_scale is consumed once, so assigning it in the inspector rebinds the
					// widget a single time.
					this.SetScale(this.test_scale, false);
					this.test_scale = null;
				}
				this.SetThreat(this.test_value, 0, 0);
				this.SetChance(Game.I.eventController.eventClassChooser.GetEventClassChance(this.scale.eventClass));
			}
			base.Update();
			// Evaluated every frame: the popup panel exists only once the Protection tutorial
			// section is completed.
			this.popupPanel.SetActive(Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Protection));

  }

  public override void Enter()
  {
    base.Enter();
    if (this.popupPanelOnHover)
      this.popupPanel.Show(true);
    // Threat production appears on hover only if its flag is on, the scale was awake at the last
    // SetThreat and no pass-turn phase is running.
    this.ThreatProductionUI.SetActive(UIScaleBalance.SHOW_THREAT_PRODUCTION && this.lastArrivingSoon && !Game.I.IsAnyPassTurnTime());
    this.ThreatLevelUI.SetActive(UIScaleBalance.SHOW_THREAT_LEVEL);
    this.CheckShowEventLevel();
  }

  private void CheckShowThreatGeneration(bool choice)
  {
    if (choice)
    {
      for (int index = 0; index < Config.MAX_SCALE_VALUE; ++index)
      {
        // Row index 0 describes threat 1, so the table covers threat 1 up to
        // Config.MAX_SCALE_VALUE with its attack value.
        int threat = index + 1;
        int attackValue = Game.I.scalesHandler.ThreatToAttackValue(threat);
        Game.I.uiThreatValues.SetRow(index, SpritesHandler.Instance.GetEffectTypeIcon(EffectType.ScaleRise, this.scale), threat, this.scale.riseGem.sprite, attackValue);
      }
      Game.I.uiThreatValues.ShowAt(this.tr);
    }
    else
      Game.I.uiThreatValues.Hide();
  }

  public bool ShouldShowEventLevel
  {
    get
    {
      if (UIScaleBalance.SHOW_EVENT_LEVEL)
        return this.assignedPredictions.Any(pr => pr.EventPrediction.IsPreventable());
      return false;
    }
  }

  private void CheckShowEventLevel()
  {
    // Count 2 enables the first two strike images; 3 or more enables all three; 0 hides the whole
    // group.
    int nFailedEventsInARow = Game.I.scalesHandler.GetBalance(this.scale).saveData.nFailedEventsInARow;
    this.DeadlyStrikesUI.SetActive(nFailedEventsInARow > 0);
    this.DeadlyStrike1.enabled = nFailedEventsInARow > 0;
    this.DeadlyStrike2.enabled = nFailedEventsInARow > 1;
    this.DeadlyStrike3.enabled = nFailedEventsInARow > 2;
  }

  /// <summary>
  /// forced makes both defense numbers update unconditionally and always recomputes the chance bar,
  /// even during a pass turn.
  /// </summary>
  public void RefreshGemTotals(bool forced = false)
  {
    bool notShowingEvents = !Game.I.passTurnController.IsShowingEvents();
    bool outsidePassTurn = !Game.I.IsAnyPassTurnTime();
    if (forced)
    {
      notShowingEvents = false;
      outsidePassTurn = true;
    }
    float loweringDefense = Game.I.scalesHandler.RefreshDefenseValue(this.scale, true);
    float risingDefense = Game.I.scalesHandler.RefreshDefenseValue(this.scale, false);
    // Next-turn gains are truncated toward zero by the int cast.
    int risingGemFlowToNextTurn = (int) Game.I.resourcesHandler.GetNextTurnGain(this.scale.GetGemForRising());
    int loweringGemFlowToNextTurn = (int) Game.I.resourcesHandler.GetNextTurnGain(this.scale.GetGemForLowering());
    if (DConfig.I.uiRefreshVerbose && this.scale.name == "Serenity")
      UnityEngine.Debug.Log(String.Format("[UI] {0} Refresh Gem Totals ({1} <-> {2}) D({3} <-> {4})", this.scale.name, loweringDefense, risingDefense, loweringGemFlowToNextTurn, risingGemFlowToNextTurn));
    // While events are not being shown, a defense number can only rise: an icon at 7 given 5 stays
    // at 7. During event display, or when forced, it takes the new value in either direction.
    if (!notShowingEvents || (double) loweringDefense > (double) this.defenseLoweringIconUI.Number)
      this.defenseLoweringIconUI.SetNumber(loweringDefense);
    if (!notShowingEvents || (double) risingDefense > (double) this.defenseRisingIconUI.Number)
      this.defenseRisingIconUI.SetNumber(risingDefense);
    if (this.ShouldShowEventLevel)
    {
      // Both strengths come from the soonest prediction; the boolean picks defense (true) or
      // attack (false), and the same pair feeds the prevention-chance hover.
      int attackStrength = ScalesHandler.I.StrengthMeasuredFromDangerOrThreat(this.scale, this.assignedPredictions[0].EventPrediction, false, false);
      int defenseStrength = ScalesHandler.I.StrengthMeasuredFromDangerOrThreat(this.scale, this.assignedPredictions[0].EventPrediction, true, false);
      this.EventStrengthBadUI.SetNumber(attackStrength);
      this.EventStrengthGoodUI.SetNumber(defenseStrength);
      this.HoverForPreventionChance.attackStrength = attackStrength;
      this.HoverForPreventionChance.defenseStrength = defenseStrength;
    }
    else
    {
      this.EventStrengthBadUI.SetNumber(0);
      this.EventStrengthGoodUI.SetNumber(0);
      this.HoverForPreventionChance.attackStrength = 0;
      this.HoverForPreventionChance.defenseStrength = 0;
    }
    this.CheckShowEventLevel();
    if (outsidePassTurn)
    {
      int attackValue = ScalesHandler.I.GetGemValue(GemType.Resources, this.Scale, false, 0, true, GemSourceType.ALL, null, false, false);
      int defenseValue = ScalesHandler.I.GetGemValue(GemType.Resources, this.Scale, true, 0, true, GemSourceType.ALL, null, false, false);
      int actualDiffTo100;
      int valueAbove100;
      // The bar shows one minus the value returned for current attack against defense; the out
      // values are discarded in both calls.
      float ratio = 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(attackValue, defenseValue, this.Scale, out actualDiffTo100, out valueAbove100, false);
      this.chanceBarUI.SetRatio(ratio);
      // The second ratio projects next turn by adding each side's gem flow: attack 10 with flow 2
      // against defense 8 with flow 3 gives 12 against 11.
      attackValue += risingGemFlowToNextTurn;
      defenseValue += loweringGemFlowToNextTurn;
      ratio = 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(attackValue, defenseValue, this.Scale, out valueAbove100, out actualDiffTo100, false);
      this.chanceBarUI.SetNextTurnRatio(ratio);
      float instaKillAt = 0.0f;
      // The insta-kill marker at 0.25 appears only when the soonest prediction is both preventable
      // and deterministic; otherwise it is placed at 0.
      if (this.assignedPredictions.Count > 0 && this.assignedPredictions[0].EventPrediction.IsPreventable() && this.assignedPredictions[0].EventPrediction.IsDeterministic)
        instaKillAt = 0.25f;
      this.chanceBarUI.SetInstaKillAt(instaKillAt);
      this.DifferenceUI.SetActive(UIScaleBalance.SHOW_DIFFERENCE);
      // Uses the flow-adjusted values, so in the example above it shows -1.
      this.DifferenceUI.SetNumberWithSign(defenseValue - attackValue);
      this.HoverForPreventionChance.RefreshValues(this);
      EventPrediction prediction = this.assignedPredictions.Count > 0 ? this.assignedPredictions[0].EventPrediction : (EventPrediction) null;
      // The attack number is tinted by the danger hue of the soonest prediction's shown level, or
      // white with no prediction.
      if (prediction != null)
        this.defenseRisingIconUI.textUI.color = ColorHelper.DangerHue(prediction.ShownLevel);
      else
        this.defenseRisingIconUI.textUI.color = ColorHelper.White;
    }
    // Every UI prediction in the global list rechecks its instructions, not only those assigned to
    // this scale.
    foreach (IUIPrediction uiPrediction in Game.I.uiPredictionList.UIPredictions)
      (uiPrediction as UIPrediction).CheckUnlockInstructions();
  }

  public override void Exit()
  {
    base.Exit();
    if (this.popupPanelOnHover)
      this.popupPanel.Show(false);
    // Hover-only readouts are hidden again; those flagged always-active stay on after the pointer
    // leaves.
    this.ThreatProductionUI.SetActive(UIScaleBalance.SHOW_THREAT_PRODUCTION && !UIScaleBalance.THREAT_PRODUCTION_ALWAYS_ACTIVE);
    this.ThreatLevelUI.SetActive(UIScaleBalance.SHOW_THREAT_LEVEL && !UIScaleBalance.THREAT_LEVEL_ALWAYS_ACTIVE);
    this.CheckShowThreatGeneration(false);
  }

  /// <summary>
  /// Repaints from the handler's permanent and temporary threat with no extra gem threat.
  /// </summary>
  public void RefreshThreat(ScaleDefinition scale)
  {
    ScalesHandler scalesHandler = Game.I.scalesHandler;
    int permanentThreat = scalesHandler.PermanentThreat(scale);
    int temporaryThreat = scalesHandler.TemporaryThreat(scale);
    this.SetThreat(permanentThreat, temporaryThreat);
  }

  /// <summary>
  /// Sums the threat, clamps it to [scale.Min, MAX_SCALE_VALUE], and maps the result onto the tick
  /// layers. Changes in threat or awake state then trigger the chance, tooltip and number
  /// refreshes.
  /// </summary>
  public void SetThreat(int permanentThreat, int temporaryThreat = 0, int addedGemThreat = 0)
  {
    int signedTotalThreat = permanentThreat + temporaryThreat + addedGemThreat;
    signedTotalThreat = Mathf.Clamp(signedTotalThreat, this.scale.Min, Config.MAX_SCALE_VALUE);
    int seasonalValue = Game.I.scalesHandler.GetBalance(this.scale).saveData.seasonalValue;
    // The boss modifier counts only while a boss or apocalyptic prediction has not yet passed.
    int bossStrengthMod = Game.I.eventController.NextStrengthMod(this.scale, false);
    if (!this.IsShowingBoss())
      bossStrengthMod = 0;
    int addedThreat = temporaryThreat + addedGemThreat + bossStrengthMod;
    // A total whose sign differs from the permanent threat is zeroed: permanent 3 with temporary
    // -5 gives -2, and therefore no ticks.
    if (permanentThreat != 0 && (int) Mathf.Sign((float) signedTotalThreat) != (int) Mathf.Sign((float) permanentThreat))
      signedTotalThreat = 0;
    this.classImageUI.AssignScale(this.scale);
    int totalThreat = Mathf.Abs(signedTotalThreat);
    // The hint unlocks once the ticked total plus the temporary, gem and boss threat reaches 2.
    if (totalThreat + addedThreat >= 2)
      Game.I.instructionsHandler.UnlockHint("IncreasingThreat", false);
    int totPlusBoss = totalThreat + bossStrengthMod;
    bool threatChanged = totPlusBoss != this.lastTotPlusBoss;
    this.lastTotPlusBoss = totPlusBoss;
    // Positive temporary threat stacks above the permanent base; negative temporary threat lowers
    // the solid base, and the swap below keeps iTTotal as the lower bound.
    bool hasTemporaryThreat = temporaryThreat > 0;
    int iTTotal = Mathf.Abs(hasTemporaryThreat ? permanentThreat : permanentThreat + temporaryThreat);
    iTTotal = Mathf.Clamp(iTTotal, this.scale.Min, Config.MAX_SCALE_VALUE);
    if (totalThreat == 0)
      iTTotal = 0;
    int upperTotal = Mathf.Abs(hasTemporaryThreat ? permanentThreat + temporaryThreat : permanentThreat);
    upperTotal = Mathf.Clamp(upperTotal, this.scale.Min, Config.MAX_SCALE_VALUE);
    if (totalThreat == 0)
      upperTotal = 0;
    int absPermanentThreat = Mathf.Abs(permanentThreat);
    if (iTTotal > upperTotal)
    {
      int larger = iTTotal;
      int smaller = upperTotal;
      upperTotal = larger;
      iTTotal = smaller;
    }
    int gemTotal = upperTotal + Mathf.Abs(addedGemThreat);
    int bossTotal = gemTotal + Mathf.Abs(bossStrengthMod);
    // Layers from the bottom: Season below seasonalValue, then Flow up to iTTotal, TemporaryMinus
    // up to |permanent|, Temporary up to upperTotal, then Gem and Boss bands. Permanent 4,
    // temporary 2, seasonal 1 gives Season at 0, Flow at 1–3, Temporary at 4–5. Permanent 5,
    // temporary -2 gives solid ticks at 0–2 and TemporaryMinus at 3–4.
    for (int index = 0; index < this.scaleTicks.Length; ++index)
    {
      if (index < iTTotal)
      {
        if (index < seasonalValue)
          this.scaleTicks[index].Activate(true, ThreatType.Season, false);
        else
          this.scaleTicks[index].Activate(true, ThreatType.Flow, false);
      }
      else if (index < absPermanentThreat)
        this.scaleTicks[index].Activate(true, ThreatType.TemporaryMinus, false);
      else if (index < upperTotal)
        this.scaleTicks[index].Activate(true, ThreatType.Temporary, false);
      else if (index < gemTotal)
        this.scaleTicks[index].Activate(true, ThreatType.Gem, false);
      else if (index < bossTotal)
        this.scaleTicks[index].Activate(true, ThreatType.Boss, false);
      else
        this.scaleTicks[index].Activate(false, ThreatType.NONE, false);
    }
    if (threatChanged)
      this.RefreshChance();
    bool awake = Game.I.eventController.IsScaleAwake(this.scale, 0, true);
    bool awakeChanged = awake != this.lastArrivingSoon;
    this.lastArrivingSoon = awake;
    if (DConfig.I.uiRefreshVerbose && this.scale.name == "Serenity")
      UnityEngine.Debug.Log(String.Format("[UI] {0} Threat Refresh ({1} Tot {2}) Awake? {3}", this.scale.name, threatChanged ? "changed" : "no change", totalThreat, awake));
    // All ticks use the scale's threat colour while awake and Heather while sleeping.
    for (int index = 0; index < this.scaleTicks.Length; ++index)
      this.scaleTicks[index].SetColor((awake ? this.scale.ColorForThreats(permanentThreat, addedThreat) : ColorHelper.Heather));
    // The tooltip is rebuilt only when threat or awake state changed. The difficulty bonus is the
    // total attack value minus the normal value for the boss-inclusive threat: 12 against 10 shows
    // 12 with a bonus of 2.
    if (threatChanged | awakeChanged)
    {
      string threatTooltip = LocalizationEngine.GetText("domain_threat_tooltip_1", LocalizationEngine.GetText(string.Format("scale_threat_{0}", totalThreat)));
      int scaleThreatAttackValue = Game.I.scalesHandler.GetTotalScaleThreatAttackValue(this.scale);
      int threatWithBoss = Game.I.scalesHandler.ThreatWithBoss(this.scale, false);
      int normalAttackValue = Game.I.scalesHandler.ThreatToAttackValue_Normal(threatWithBoss);
      int difficultyBonus = scaleThreatAttackValue - normalAttackValue;
      string attackValueText = scaleThreatAttackValue.ToString();
      if (difficultyBonus > 0)
        attackValueText = LocalizationEngine.GetText("domain_threat_difficulty", scaleThreatAttackValue.ToString(), difficultyBonus.ToString());
      string prettyName = this.scale.GetGemForRising().GetPrettyName(false);
      string tooltip = threatTooltip + "\n" + (awake ? LocalizationEngine.GetText("domain_threat_tooltip_awake", attackValueText, prettyName) : LocalizationEngine.GetText("domain_threat_tooltip_sleeping", attackValueText, prettyName));
      foreach (OnHoverTooltipText onHoverTooltipText in this.onHoverTooltipTexts)
        onHoverTooltipText.text = tooltip;
    }
    // The number readouts update only on a threat change, not on an awake change alone.
    if (!threatChanged)
      return;
    if (UIScaleBalance.SHOW_THREAT_PRODUCTION)
    {
      int scaleThreatAttackValue = Game.I.scalesHandler.GetTotalScaleThreatAttackValue(this.scale);
      this.ThreatProductionUI.SetNumber(scaleThreatAttackValue);
    }
    if (!UIScaleBalance.SHOW_THREAT_LEVEL)
      return;
    // The level readout shows the balance's ActualScaleValue, not the totalThreat computed above.
    int displayedThreatLevel = Game.I.scalesHandler.GetBalance(this.scale).ActualScaleValue;
    this.ThreatLevelUI.SetNumber(displayedThreatLevel);
  }

  public bool IsShowingBoss()
  {
    for (int index = 0; index < this.assignedPredictions.Count; ++index)
    {
      UIPrediction assignedPrediction = this.assignedPredictions[index];
      if ((assignedPrediction.EventPrediction.Boss || assignedPrediction.EventPrediction.apocaliptic) && !assignedPrediction.EventPrediction.IsPassed())
        return true;
    }
    return false;
  }

  /// <summary>
  /// Does nothing while events are disabled or no event controller exists.
  /// </summary>
  private void RefreshChance()
  {
    if (!GConfig.I.enableEvents || Game.I.eventController == null)
      return;
    float eventClassChance = Game.I.eventController.eventClassChooser.GetEventClassChance(this.scale.eventClass);
    this.SetChance(eventClassChance);
  }

  private void SetChance(float chance)
  {
    if (!UIScaleBalance.SHOW_CHANCE)
      return;
    // Shown as a whole percentage: 0.456 becomes 46.
    int number = Mathf.RoundToInt(chance * 100f);
    chanceTextUI.Text = number.ToString("0");
  }

  /// <summary>
  /// Only empties the list; the prediction objects keep their parent and visibility.
  /// </summary>
  public void ClearAllPredictions() => this.assignedPredictions.Clear();

  /// <summary>
  /// Non-minor predictions force a visibility check first. The insertion index counts predictions
  /// arriving strictly sooner, so with turns [1,3,3,5] a new 3 goes to index 1, ahead of the
  /// existing 3s, and its sibling index is set to match.
  /// </summary>
  public void InsertPrediction(IUIPrediction _uiPrediction)
  {
    if (!_uiPrediction.EventPrediction.IsMinor)
      this.CheckVisibleEnabling(true);
    UIPrediction uiPrediction = _uiPrediction as UIPrediction;
    int siblingIndex = 0;
    foreach (UIPrediction assignedPrediction in this.assignedPredictions)
    {
      if (uiPrediction.EventPrediction.turnsBeforeArrival > assignedPrediction.EventPrediction.turnsBeforeArrival)
        ++siblingIndex;
    }
    this.assignedPredictions.Insert(siblingIndex, uiPrediction);
    uiPrediction.transform.AssignParent(this.predictionsPivot);
    uiPrediction.transform.SetSiblingIndex(siblingIndex);
    this.UpdatePredictionsShown();
  }

  private void UpdatePredictionsShown()
  {
    // With six predictions, indices 0–3 are shown and 4–5 are hidden; this runs after every insert
    // and removal.
    int shownCount = Mathf.Min(this.assignedPredictions.Count, UIScaleBalance.MAX_SHOWN_PREDICTIONS);
    for (int index = 0; index < shownCount; ++index)
    {
      UIPrediction component = this.assignedPredictions[index].transform.GetComponent<UIPrediction>();
      component.Show();
      component.ForceAppear();
    }
    for (int index = shownCount; index < this.assignedPredictions.Count; ++index)
    {
      UIPrediction component = this.assignedPredictions[index].transform.GetComponent<UIPrediction>();
      component.Hide();
      component.ForceDisappear();
    }
  }

  /// <summary>
  /// Returns false for a prediction this widget does not own; the removed object is not reparented
  /// or hidden here.
  /// </summary>
  public bool RemovePrediction(IUIPrediction _uiPrediction)
  {
    UIPrediction uiPrediction = _uiPrediction as UIPrediction;
    if (!this.assignedPredictions.Contains(uiPrediction))
      return false;
    this.assignedPredictions.Remove(uiPrediction);
    this.UpdatePredictionsShown();
    return true;
  }

  public void PulseClassImageUI(PulseColor pulseColor, int nPulses = 1)
  {
    // Visibility is rechecked without forcing, and the pulse runs only if the class image ended up
    // active.
    this.CheckVisibleEnabling();
    if (!this.classImageUI.isActiveAndEnabled)
      return;
    this.StartCoroutine(this.classImageUI.PulseMaterialCO(this.classImageUI.botClassImage, pulseColor, PulseColor.NONE, 0.0f, nPulses, true));
  }

  public void SquashClassImageUI()
  {
    this.CheckVisibleEnabling();
    if (!this.classImageUI.isActiveAndEnabled)
      return;
    this.StartCoroutine(this.classImageUI.SquashItCO(this.classImageUI.botClassImage, this.classImageUI.borderImage, false));
  }

  /// <summary>
  /// i must be a valid tick index; there is no bounds check.
  /// </summary>
  public void TurnTickOn(int i) => this.scaleTicks[i].highlightImage.enabled = true;

  public void TurnTickOff(int i) => this.scaleTicks[i].highlightImage.enabled = false;

  public void TurnAllTicksOff()
  {
    foreach (UIScaleTick scaleTick in this.scaleTicks)
      scaleTick.highlightImage.enabled = false;
  }

  public IEnumerator SquashTickCO(int i)
  {
    yield return this.scaleTicks[i].SquashItCO(this.scaleTicks[i].gemImage, null, false);
  }

  public Transform GetTickTransform(int i) => this.scaleTicks[i].transform;

  /// <summary>
  /// Entering a battle hides both pool modifiers; leaving shows each one only if its current value
  /// is above zero.
  /// </summary>
  public void PrepareForNewBattle(bool isEnteringBattle)
  {
    if (isEnteringBattle)
    {
      this.poolModAttackUI.Hide();
      this.poolModDefenseUI.Hide();
    }
    else
    {
      this.poolModAttackUI.SetActive((double) this.poolModAttackUI.Current > 0.0);
      this.poolModDefenseUI.SetActive((double) this.poolModDefenseUI.Current > 0.0);
    }
  }

  public void Explode() => this.StartCoroutine(this.ExplodeCO());

  /// <summary>
  /// Plays the death animation and particles, waits four seconds, then hides the widget and parks
  /// the class image far off-screen. Destroyed is set last, so from then on SetVisible keeps it
  /// hidden until ResetState(true) clears the flag.
  /// </summary>
  private IEnumerator ExplodeCO()
  {
    this.classImageUI.PlayEyeAnimation("Death_Pre");
    this.explodingParticles1.SetActive(true);
    this.explodingParticles1.Emit(50);
    this.GetComponent<Animation>().Play("Scale_Destroyed");
    yield return new WaitForSeconds(2f);
    yield return new WaitForSeconds(2f);
    this.SetVisible(false);
    this.classImageUI.transform.position = Vector3.up * 10000f;
    Game.I.scalesHandler.GetBalance(this.scale).saveData.Destroyed = true;
  }

  public void Ascend() => this.StartCoroutine(this.AscendCO());

  /// <summary>
  /// Only plays the happy eye animation; the widget stays visible.
  /// </summary>
  private IEnumerator AscendCO()
  {
    this.classImageUI.PlayEyeAnimation("Happy");
    yield break;
  }
}
