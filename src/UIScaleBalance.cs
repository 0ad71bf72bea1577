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
  private List<UIPrediction> assignedPredictions = new List<UIPrediction>();
  public static bool SHOW_THREAT_LEVEL = false;
  public static bool THREAT_LEVEL_ALWAYS_ACTIVE = false;
  public static bool SHOW_THREAT_PRODUCTION = false;
  public static bool THREAT_PRODUCTION_ALWAYS_ACTIVE = false;
  public static bool SHOW_DIFFERENCE = false;
  public static bool SHOW_EVENT_LEVEL = true;
  public static bool EVENT_LEVEL_ALWAYS_ACTIVE = true;
  public static bool SHARED_REFRESH_GEM_TOTALS = false;
  public static bool SHOW_CHANCE = false;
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
  private int lastTotPlusBoss;
  private bool lastArrivingSoon;
  public ParticleSystem explodingParticles1;
  public ParticleSystem explodingParticles2;

  public void Initialise(ScaleDefinition scale)
  {
    this.scale = scale;
    HoverForPreventionChance.Init(scale, this);
    this.poolModAttackUI.SetActive(false);
    this.poolModAttackUI.SetValue(0);
    this.poolModDefenseUI.SetActive(false);
    this.poolModDefenseUI.SetValue(0);
    this.scaleTicks = this.scaleTicksPivotTr.GetComponentsInChildren<UIScaleTick>();
    this.ResetState(false);
  }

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
      this.classImageUI.transform.localPosition = Vector3.zero;
      this.GetComponentInChildren<BaseHidingMenu>(true).RectTr.anchoredPosition = Vector2.zero;
      if (ScalesHandler.VERBOSE_ENABLE)
        global::Cat.Debug.LogError((object) ("ENABLED: " + this.scale?.ToString()));
      this.SetVisible(false);
    }
    int a = Config.MAX_SCALE_VALUE;
    if (GConfig.I.demoEnabled)
      a = GConfig.I.demoMaxThreat;
    for (int index = 0; index < this.scaleTicks.Length; ++index)
      this.scaleTicks[index].SetActive(index < a);
  }

  public void SetScale(ScaleDefinition scale, bool init = false)
  {
    this.scale = scale;
    this.classImageUI.AssignScale(scale);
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
    if (!init)
      this.RefreshGemTotals();
    this.defenseLoweringIconUI.GetComponent<UIGemRecap>().SetAsDefense();
    this.defenseRisingIconUI.GetComponent<UIGemRecap>().SetAsAttack();
  }

  public void SetVisible(bool choice)
  {
    if (Game.I.scalesHandler.GetBalance(this.scale).saveData.Destroyed)
      choice = false;
    Game.I.scalesHandler.GetBalance(this.scale).saveData.Visible = choice;
    this.SetActive(choice);
    if (ScalesHandler.VERBOSE_ENABLE)
      global::Cat.Debug.LogError((object) ("SET VISIBLE: " + this.scale.name + " " + choice.ToString()));
    if (!choice)
      return;
    this.scale.SetEncountered();
    if (Game.I.GameCutscenesHandler.IsPlaying)
      return;
    this.StartCoroutine(UIScaleBalance.UnlockScaleHintsAndMechanics(this.scale, false));
  }

  public static IEnumerator UnlockScaleHintsAndMechanics(ScaleDefinition sc, bool showPending = true)
  {
    Game.I.instructionsHandler.UnlockHint(sc.name, false);
    MechanicsHandler.I.Unlock("EventClass_" + sc.name);
    if (showPending)
      yield return Game.I.passTurnController.ShowPendingUnlocksAndInstructionsCO();
  }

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
					this.SetScale(this.test_scale, false);
					this.test_scale = null;
				}
				this.SetThreat(this.test_value, 0, 0);
				this.SetChance(Game.I.eventController.eventClassChooser.GetEventClassChance(this.scale.eventClass));
			}
			base.Update();
			this.popupPanel.SetActive(Game.I.tutorialController.IsSectionCompleted(TutorialController.TutorialSection.Protection));

  }

  public override void Enter()
  {
    base.Enter();
    if (this.popupPanelOnHover)
      this.popupPanel.Show(true);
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
        int number1 = index + 1;
        int number2 = Game.I.scalesHandler.ThreatToAttackValue(number1);
        Game.I.uiThreatValues.SetRow(index, SpritesHandler.Instance.GetEffectTypeIcon(EffectType.ScaleRise, this.scale), number1, this.scale.riseGem.sprite, number2);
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
        return this.assignedPredictions.Any<UIPrediction>((Func<UIPrediction, bool>) (pr => pr.EventPrediction.IsPreventable()));
      return false;
    }
  }

  private void CheckShowEventLevel()
  {
    int nFailedEventsInARow = Game.I.scalesHandler.GetBalance(this.scale).saveData.nFailedEventsInARow;
    this.DeadlyStrikesUI.SetActive(nFailedEventsInARow > 0);
    this.DeadlyStrike1.enabled = nFailedEventsInARow > 0;
    this.DeadlyStrike2.enabled = nFailedEventsInARow > 1;
    this.DeadlyStrike3.enabled = nFailedEventsInARow > 2;
  }

  public void RefreshGemTotals(bool forced = false)
  {
    bool flag1 = !Game.I.passTurnController.IsShowingEvents();
    bool flag2 = !Game.I.IsAnyPassTurnTime();
    if (forced)
    {
      flag1 = false;
      flag2 = true;
    }
    float num1 = Game.I.scalesHandler.RefreshDefenseValue(this.scale, true);
    float num2 = Game.I.scalesHandler.RefreshDefenseValue(this.scale, false);
    int gemFlowToNextTurn = (int) Game.I.resourcesHandler.GetNextTurnGain(this.scale.GetGemForRising());
    int gemFlowToNextTurn1 = (int) Game.I.resourcesHandler.GetNextTurnGain(this.scale.GetGemForLowering());
    if (DConfig.I.uiRefreshVerbose && this.scale.name == "Serenity")
      UnityEngine.Debug.Log((object) String.Format("[UI] {0} Refresh Gem Totals ({1} <-> {2}) D({3} <-> {4})", (object) this.scale.name, (object) num1, (object) num2, (object) gemFlowToNextTurn1, (object) gemFlowToNextTurn));
    if (!flag1 || (double) num1 > (double) this.defenseLoweringIconUI.Number)
      this.defenseLoweringIconUI.SetNumber(num1);
    if (!flag1 || (double) num2 > (double) this.defenseRisingIconUI.Number)
      this.defenseRisingIconUI.SetNumber(num2);
    if (this.ShouldShowEventLevel)
    {
      int a = ScalesHandler.I.StrengthMeasuredFromDangerOrThreat(this.scale, this.assignedPredictions[0].EventPrediction, false, false);
      int num3 = ScalesHandler.I.StrengthMeasuredFromDangerOrThreat(this.scale, this.assignedPredictions[0].EventPrediction, true, false);
      this.EventStrengthBadUI.SetNumber(a);
      this.EventStrengthGoodUI.SetNumber(num3);
      this.HoverForPreventionChance.attackStrength = a;
      this.HoverForPreventionChance.defenseStrength = num3;
    }
    else
    {
      this.EventStrengthBadUI.SetNumber(0);
      this.EventStrengthGoodUI.SetNumber(0);
      this.HoverForPreventionChance.attackStrength = 0;
      this.HoverForPreventionChance.defenseStrength = 0;
    }
    this.CheckShowEventLevel();
    if (flag2)
    {
      int attackValue = ScalesHandler.I.GetGemValue(GemType.Resources, this.Scale, false, 0, true, GemSourceType.ALL, null, false, false);
      int defenseValue = ScalesHandler.I.GetGemValue(GemType.Resources, this.Scale, true, 0, true, GemSourceType.ALL, null, false, false);
      int numInt1;
      int numInt2;
      float ratio = 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(attackValue, defenseValue, this.Scale, out numInt1, out numInt2, false);
      this.chanceBarUI.SetRatio(ratio);
      attackValue += gemFlowToNextTurn;
      defenseValue += gemFlowToNextTurn1;
      ratio = 1f - Game.I.PredictionBattleHandler.ChanceBetweenAttackAndDefense(attackValue, defenseValue, this.Scale, out numInt2, out numInt1, false);
      this.chanceBarUI.SetNextTurnRatio(ratio);
      float a1 = 0.0f;
      if (this.assignedPredictions.Count > 0 && this.assignedPredictions[0].EventPrediction.IsPreventable() && this.assignedPredictions[0].EventPrediction.IsDeterministic)
        a1 = 0.25f;
      this.chanceBarUI.SetInstaKillAt(a1);
      this.DifferenceUI.SetActive(UIScaleBalance.SHOW_DIFFERENCE);
      this.DifferenceUI.SetNumberWithSign(defenseValue - attackValue);
      this.HoverForPreventionChance.RefreshValues(this);
      EventPrediction prediction = this.assignedPredictions.Count > 0 ? this.assignedPredictions[0].EventPrediction : (EventPrediction) null;
      if (prediction != null)
        this.defenseRisingIconUI.textUI.color = ColorHelper.DangerHue(prediction.ShownLevel);
      else
        this.defenseRisingIconUI.textUI.color = ColorHelper.White;
    }
    foreach (IUIPrediction uiPrediction in Game.I.uiPredictionList.UIPredictions)
      (uiPrediction as UIPrediction).CheckUnlockInstructions();
  }

  public override void Exit()
  {
    base.Exit();
    if (this.popupPanelOnHover)
      this.popupPanel.Show(false);
    this.ThreatProductionUI.SetActive(UIScaleBalance.SHOW_THREAT_PRODUCTION && !UIScaleBalance.THREAT_PRODUCTION_ALWAYS_ACTIVE);
    this.ThreatLevelUI.SetActive(UIScaleBalance.SHOW_THREAT_LEVEL && !UIScaleBalance.THREAT_LEVEL_ALWAYS_ACTIVE);
    this.CheckShowThreatGeneration(false);
  }

  public void RefreshThreat(ScaleDefinition scale)
  {
    ScalesHandler scalesHandler = Game.I.scalesHandler;
    int permanentThreat = scalesHandler.PermanentThreat(scale);
    int temporaryThreat = scalesHandler.TemporaryThreat(scale);
    this.SetThreat(permanentThreat, temporaryThreat);
  }

  public void SetThreat(int permanentThreat, int temporaryThreat = 0, int addedGemThreat = 0)
  {
    int totalThreat1 = permanentThreat + temporaryThreat + addedGemThreat;
    totalThreat1 = Mathf.Clamp(totalThreat1, this.scale.Min, Config.MAX_SCALE_VALUE);
    int num1 = Game.I.scalesHandler.GetBalance(this.scale).saveData.seasonalValue;
    int num2 = Game.I.eventController.NextStrengthMod(this.scale, false);
    if (!this.IsShowingBoss())
      num2 = 0;
    int num3 = temporaryThreat + addedGemThreat + num2;
    if (permanentThreat != 0 && (int) Mathf.Sign((float) totalThreat1) != (int) Mathf.Sign((float) permanentThreat))
      totalThreat1 = 0;
    this.classImageUI.AssignScale(this.scale);
    int totalThreat2 = Mathf.Abs(totalThreat1);
    if (totalThreat2 + num3 >= 2)
      Game.I.instructionsHandler.UnlockHint("IncreasingThreat", false);
    int totalThreat3 = totalThreat2 + num2;
    bool flag1 = totalThreat3 != this.lastTotPlusBoss;
    this.lastTotPlusBoss = totalThreat3;
    bool flag2 = temporaryThreat > 0;
    int iTTotal = Mathf.Abs(flag2 ? permanentThreat : permanentThreat + temporaryThreat);
    iTTotal = Mathf.Clamp(iTTotal, this.scale.Min, Config.MAX_SCALE_VALUE);
    if (totalThreat2 == 0)
      iTTotal = 0;
    int i2 = Mathf.Abs(flag2 ? permanentThreat + temporaryThreat : permanentThreat);
    i2 = Mathf.Clamp(i2, this.scale.Min, Config.MAX_SCALE_VALUE);
    if (totalThreat2 == 0)
      i2 = 0;
    int num4 = Mathf.Abs(permanentThreat);
    if (iTTotal > i2)
    {
      int num5 = iTTotal;
      int num6 = i2;
      i2 = num5;
      iTTotal = num6;
    }
    int num7 = i2 + Mathf.Abs(addedGemThreat);
    int num8 = num7 + Mathf.Abs(num2);
    for (int index = 0; index < this.scaleTicks.Length; ++index)
    {
      if (index < iTTotal)
      {
        if (index < num1)
          this.scaleTicks[index].Activate(true, ThreatType.Season, false);
        else
          this.scaleTicks[index].Activate(true, ThreatType.Flow, false);
      }
      else if (index < num4)
        this.scaleTicks[index].Activate(true, ThreatType.TemporaryMinus, false);
      else if (index < i2)
        this.scaleTicks[index].Activate(true, ThreatType.Temporary, false);
      else if (index < num7)
        this.scaleTicks[index].Activate(true, ThreatType.Gem, false);
      else if (index < num8)
        this.scaleTicks[index].Activate(true, ThreatType.Boss, false);
      else
        this.scaleTicks[index].Activate(false, ThreatType.NONE, false);
    }
    if (flag1)
      this.RefreshChance();
    bool flag3 = Game.I.eventController.IsScaleAwake(this.scale, 0, true);
    bool flag4 = flag3 != this.lastArrivingSoon;
    this.lastArrivingSoon = flag3;
    if (DConfig.I.uiRefreshVerbose && this.scale.name == "Serenity")
      UnityEngine.Debug.Log((object) String.Format("[UI] {0} Threat Refresh ({1} Tot {2}) Awake? {3}", (object) this.scale.name, flag1 ? (object) "changed" : (object) "no change", (object) totalThreat2, (object) flag3));
    for (int i3 = 0; i3 < this.scaleTicks.Length; ++i3)
      this.scaleTicks[i3].SetColor((flag3 ? this.scale.ColorForThreats(permanentThreat, num3) : ColorHelper.Heather));
    if (flag1 | flag4)
    {
      string str1 = LocalizationEngine.GetText("domain_threat_tooltip_1", LocalizationEngine.GetText(string.Format("scale_threat_{0}", (object) totalThreat2)));
      int scaleThreatAttackValue = Game.I.scalesHandler.GetTotalScaleThreatAttackValue(this.scale);
      int totalThreat4 = Game.I.scalesHandler.ThreatWithBoss(this.scale, false);
      int totalThreat5 = Game.I.scalesHandler.ThreatToAttackValue_Normal(totalThreat4);
      int num9 = scaleThreatAttackValue - totalThreat5;
      string str2 = scaleThreatAttackValue.ToString();
      if (num9 > 0)
        str2 = LocalizationEngine.GetText("domain_threat_difficulty", scaleThreatAttackValue.ToString(), num9.ToString());
      string prettyName = this.scale.GetGemForRising().GetPrettyName(false);
      string str3 = str1 + "\n" + (flag3 ? LocalizationEngine.GetText("domain_threat_tooltip_awake", str2, prettyName) : LocalizationEngine.GetText("domain_threat_tooltip_sleeping", str2, prettyName));
      foreach (OnHoverTooltipText onHoverTooltipText in this.onHoverTooltipTexts)
        onHoverTooltipText.text = str3;
    }
    if (!flag1)
      return;
    if (UIScaleBalance.SHOW_THREAT_PRODUCTION)
    {
      int scaleThreatAttackValue = Game.I.scalesHandler.GetTotalScaleThreatAttackValue(this.scale);
      this.ThreatProductionUI.SetNumber(scaleThreatAttackValue);
    }
    if (!UIScaleBalance.SHOW_THREAT_LEVEL)
      return;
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

  private void RefreshChance()
  {
    if (!GConfig.I.enableEvents || (UnityEngine.Object) Game.I.eventController == (UnityEngine.Object) null)
      return;
    float eventClassChance = Game.I.eventController.eventClassChooser.GetEventClassChance(this.scale.eventClass);
    this.SetChance(eventClassChance);
  }

  private void SetChance(float chance)
  {
    if (!UIScaleBalance.SHOW_CHANCE)
      return;
    int number = Mathf.RoundToInt(chance * 100f);
    chanceTextUI.Text = number.ToString("0");
  }

  public void ClearAllPredictions() => this.assignedPredictions.Clear();

  public void InsertPrediction(IUIPrediction _uiPrediction)
  {
    if (!_uiPrediction.EventPrediction.IsMinor)
      this.CheckVisibleEnabling(true);
    UIPrediction uiPrediction1 = _uiPrediction as UIPrediction;
    int siblingIndex = 0;
    foreach (UIPrediction uiPrediction2 in this.assignedPredictions)
    {
      if (uiPrediction1.EventPrediction.turnsBeforeArrival > uiPrediction2.EventPrediction.turnsBeforeArrival)
        ++siblingIndex;
    }
    this.assignedPredictions.Insert(siblingIndex, uiPrediction1);
    uiPrediction1.transform.AssignParent(this.predictionsPivot);
    uiPrediction1.transform.SetSiblingIndex(siblingIndex);
    this.UpdatePredictionsShown();
  }

  private void UpdatePredictionsShown()
  {
    int num = Mathf.Min(this.assignedPredictions.Count, UIScaleBalance.MAX_SHOWN_PREDICTIONS);
    for (int index = 0; index < num; ++index)
    {
      UIPrediction component = this.assignedPredictions[index].transform.GetComponent<UIPrediction>();
      component.Show();
      component.ForceAppear();
    }
    for (int index = num; index < this.assignedPredictions.Count; ++index)
    {
      UIPrediction component = this.assignedPredictions[index].transform.GetComponent<UIPrediction>();
      component.Hide();
      component.ForceDisappear();
    }
  }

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

  private IEnumerator AscendCO()
  {
    this.classImageUI.PlayEyeAnimation("Happy");
    yield break;
  }
}
