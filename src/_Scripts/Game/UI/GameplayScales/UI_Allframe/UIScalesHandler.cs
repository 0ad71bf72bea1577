using System;
using System.Collections;
using System.Collections.Generic;
using Cat;
using UnityEngine;

[HeaderMark("Gem (Band Element)", TColor.Glacies)]
public class UIScalesHandler : HidingMenuHandler
{
    [Header("Testing")]
    public bool DEBUG;
    public int debugScaleIndex;

    [Header("Timing")]
    public float automaticAppearTime = 0.1f;
    public float automaticDisappearTime = 1f;

    [Header("References")]
    public UIScaleBalance uiScaleBalancePrefab;
    
    private Dictionary<ScaleDefinition, UIScaleBalance> uiScaleBalances;
    private ScalesHandler scalesHandler;

    public InfoContainerUI gemRecapInfoUI;

    public Transform activeUIsPivot;
    
    public InputFocusGroupNonGeneric FocusGroup;

    private void Update()
    {
        if (_isEnabled)
            UpdateFocusGroup();

        if (DEBUG)
        {
            if (Input.GetKeyDown(KeyCode.Keypad0))
                debugScaleIndex = 0;
            if (Input.GetKeyDown(KeyCode.Keypad1))
                debugScaleIndex = 1;
            if (Input.GetKeyDown(KeyCode.Keypad2))
                debugScaleIndex = 2;
            if (Input.GetKeyDown(KeyCode.Keypad3))
                debugScaleIndex = 3;

            ScaleDefinition def = Game.I.scalesHandler.GameplayScales[debugScaleIndex];

            if (Input.GetKeyDown(KeyCode.KeypadPlus))
                Game.I.scalesHandler.IncreaseFlow(def, 1);
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
                Game.I.scalesHandler.DecreaseFlow(def, 1);

            if (Input.GetKeyDown(KeyCode.Keypad9))
                Game.I.scalesHandler.IncreaseSnowball(def, 1);
            if (Input.GetKeyDown(KeyCode.Keypad6))
                Game.I.scalesHandler.DecreaseSnowball(def, 1);

            if (Input.GetKeyDown(KeyCode.Keypad8))
                Game.I.scalesHandler.IncreaseTemp(def, 1);
            if (Input.GetKeyDown(KeyCode.Keypad5))
                Game.I.scalesHandler.DecreaseTemp(def, 1);
        }
    }

    private void UpdateFocusGroup()
    {
        if (Game.I.BuildingPlacementHandler.IsCurrentlyBuilding())
            return;

        StaticInput.CheckFocusChange(GameInput.focusDomains, FocusGroup);
    }

    public void SetHandler(ScalesHandler scalesHandler)
    {
        this.scalesHandler = scalesHandler;
        this.scalesHandler.valueChangeHandler += this.HandleValueChange;
    }

    public override void Initialise()
    {
        InitIdlePosition(GetAnchoredPos());
        SetHidingDirection(Direction.N, 300);
        RefreshPosDeltas();

        uiScaleBalances = new Dictionary<ScaleDefinition, UIScaleBalance>();
        for (int i = 0; i < scalesHandler.GameplayScales.Count; i++)
        {
            ScaleDefinition scale = scalesHandler.GameplayScales[i];

            UIScaleBalance ui = uiScaleBalancePrefab.Clone();
            ui.gameObject.name = "UIScaleBalance_" + scale.name;
            ui.Initialise(scale);
            ui.SetScale(scale, true);

            uiScaleBalances[scale] = ui;
        }

        uiScaleBalancePrefab.SetActive(false);

        activeUIsPivot.SetAsLastSibling();
        base.Initialise();
    }

    public void ResetState(bool newgame, bool clearOnly)
    {
        foreach (UIScaleBalance ui in uiScaleBalances.Values)
        {
            ui.ResetState(newgame);
            if (!clearOnly)
                ui.CheckVisibleEnabling();
        }
        RefreshThreatValues();
    }

    public void InitialisePostLoad()
    {
        foreach (var uiScaleBalance in uiScaleBalances.Values)
        {
            bool balanceVisible = Game.I.scalesHandler.GetBalance(uiScaleBalance.Scale).saveData.Visible;

            if (balanceVisible)
            {
                if (uiScaleBalance.Scale.IsHeat && !MonoSingleton<YearController>.I.IsHotSeasonAt(Game.CurrentDay))
                    balanceVisible = false;
                if (uiScaleBalance.Scale.IsCold && MonoSingleton<YearController>.I.IsHotSeasonAt(Game.CurrentDay))
                    balanceVisible = false;
            }

            uiScaleBalance.SetVisible(balanceVisible);
        }
        RefreshThreatValues();
    }

    //refresh values do not check for visibility per-se.
    public void RefreshThreatValues(bool gemsToo = false, bool forced = false)
    {
        for (int i = 0; i < scalesHandler.GameplayScales.Count; i++)
        {
            ScaleDefinition scale = scalesHandler.GameplayScales[i];
            
            uiScaleBalances[scale].RefreshThreat(scale);
            if (gemsToo)
                uiScaleBalances[scale].RefreshGemTotals(forced);
        }
    }

    public void CheckWhetherWeNeedToShowIt()
    {
    }

    public void HandleValueChange(object sender, bool animating, ScaleDefinition scale, int value)
    {
        if (animating)
        {
            if (this.IsEnabled())
                AnimateScaleChange(scale, value);
        }
        else
        {
            RefreshThreatValues();
        }
    }
    
    bool rising = false;
    void AnimateScaleChange(ScaleDefinition scale, int value)
    {
        if (gameObject.activeSelf)
            StartCoroutine(AnimateScaleChangeCO(scale, value));
    }

    IEnumerator AnimateScaleChangeCO(ScaleDefinition scale, int value)
    {
        if (!IsShown())
        {
            rising = true;
            SetPhaseShown(false, false);

            autoControlIsBlockingAnimation = true;
            yield return new WaitForSeconds(automaticAppearTime);
            autoControlIsBlockingAnimation = false;

            rising = false;
        }
        else if (Game.I.GameIsStarted())
        {
            SetPhaseShown(false, false);
        }

        uiScaleBalances[scale].PulseClassImageUI(PulseColor.WHITE);
        RefreshThreatValues();
        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();

        yield return new WaitForSeconds(automaticDisappearTime);
        if (!entered && !rising && Game.I.GameIsStarted())
            SetPhaseHinted(false, false);
    }
    
    public struct ScaleDelta
    {
        public ScaleDefinition Scale;
        public bool Lowering;

        public ScaleDelta(ScaleDefinition Scale, bool Lowering)
        {
            this.Scale = Scale;
            this.Lowering = Lowering;
        }
    }

    public Transform GetScaleTransform(ResourceType gem)
    {
        ScaleDelta scaleDelta = GetScaleDeltaForGem(gem);
        if (scaleDelta.Scale == null)
        {
            Cat.Debug.LogError("Null scale delta! Using a fake transform");
            return transform;
        }
        return GetScaleTransform(scaleDelta.Scale, scaleDelta.Lowering);
    }
    
    public Transform GetScaleTransform(ScaleDefinition scale, bool lowering)
    {
        return lowering 
            ? uiScaleBalances[scale].defenseLoweringIconUI.iconUI.transform
            : uiScaleBalances[scale].defenseRisingIconUI.iconUI.transform;
    }
    
    public Transform GetBadScaleTransform(ScaleDefinition scale, int value)
    {
        return uiScaleBalances[scale].defenseRisingIconUI.iconUI.transform;
    }

    public Transform GetGoodScaleTransform(ScaleDefinition scale, int value)
    {
        return uiScaleBalances[scale].defenseLoweringIconUI.iconUI.transform;
    }
    
    public void SetPhaseShownAction(GameElementDefinition scale, int value)
    {
        if (Game.I.IsPlayTime())
        {
            SetPhaseShown();
        }
    }
    
    
    public void PopGetAndChangeScaleFromEvent(Transform toTr, ScaleDefinition scale, int value, bool doIncrease, FlowType flowType)
    {
        if (doIncrease)
        {
            switch (flowType)
            {
                case FlowType.Flow:
                    PopGetFromEvent(toTr, scale, value, true, scalesHandler.IncreaseFlow);
                    break;
                case FlowType.Temp:
                    PopGetFromEvent(toTr, scale, value, true, scalesHandler.IncreaseTemp);
                    break;
                case FlowType.Snowball:
                    PopGetFromEvent(toTr, scale, value, true, scalesHandler.IncreaseSnowball);
                    break;
                case FlowType.Seasonal:
                    PopGetFromEvent(toTr, scale, value, true, scalesHandler.IncreaseSeasonal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
            }
        }
        else
        {
            switch (flowType)
            {
                case FlowType.Flow:
                    PopGetFromEvent(toTr, scale, value, false, scalesHandler.DecreaseFlow);
                    break;
                case FlowType.Temp:
                    PopGetFromEvent(toTr, scale, value, false, scalesHandler.DecreaseTemp);
                    break;
                case FlowType.Snowball:
                    PopGetFromEvent(toTr, scale, value, false, scalesHandler.DecreaseSnowball);
                    break;
                case FlowType.Seasonal:
                    PopGetFromEvent(toTr, scale, value, false, scalesHandler.DecreaseSeasonal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
            }
        }
    }

    void PopGetFromEvent(Transform toTr, ScaleDefinition scale, int value, bool isIncreasing, Action<GameElementDefinition, int> startAction)
    {
        if (scale == null)
        {
            Cat.Debug.LogWarning("TRYING TO GET INEXISTENT SCALES!");
            return;
        }

        // Flag this scale as effected by an event effect, so that
        // when the event returns from the current day, it doesn't
        // give double value back. This is not an ideal change as we
        // need to make this a generic tool for anything on the
        // scales that may have happened outside of the decision.
        scalesHandler.SetScaleEffectedByEvent(scale, true);

        if (!this._isEnabled && Game.I.GameIsStarted() == true)
            this.Enable();

        if (_isEnabled)
        {
            this.SetPhaseShown();
            Game.I.floatingManager.GetScales(toTr, scale, isIncreasing, value, startAction);
        }
        else
        {
            startAction(scale, value);
        }
    }
    
    public void PopSendAndChangeScaleFromEvent(Transform fromTr, ScaleDefinition scale, int value, bool increase, FlowType flowType, bool isSmall = true, bool popIt = true)
    {
        if (increase)
        {
            switch (flowType)
            {
                case FlowType.Flow:
                    PopSendFromEvent(fromTr, scale, value, true, scalesHandler.IncreaseFlow, isSmall, popIt);
                    break;
                case FlowType.Temp:
                    PopSendFromEvent(fromTr, scale, value, true, scalesHandler.IncreaseTemp, isSmall, popIt);
                    break;
                case FlowType.Snowball:
                    PopSendFromEvent(fromTr, scale, value, true, scalesHandler.IncreaseSnowball, isSmall, popIt);
                    break;
                case FlowType.Seasonal:
                    PopSendFromEvent(fromTr, scale, value, true, scalesHandler.IncreaseSeasonal, isSmall, popIt);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
            }
        }
        else
        {
            switch (flowType)
            {
                case FlowType.Flow:
                    PopSendFromEvent(fromTr, scale, value, false, scalesHandler.DecreaseFlow, isSmall, popIt);
                    break;
                case FlowType.Temp:
                    PopSendFromEvent(fromTr, scale, value, false, scalesHandler.DecreaseTemp, isSmall, popIt);
                    break;
                case FlowType.Snowball:
                    PopSendFromEvent(fromTr, scale, value, false, scalesHandler.DecreaseSnowball, isSmall, popIt);
                    break;
                case FlowType.Seasonal:
                    PopSendFromEvent(fromTr, scale, value, false, scalesHandler.DecreaseSeasonal, isSmall, popIt);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(flowType), flowType, null);
            }
        }

    }

    void PopSendFromEvent(Transform fromTr, ScaleDefinition scale, int value, bool isIncreasing, Action<GameElementDefinition, int> endAction, bool isSmall = true, bool popIt = true)
    {
        if (scale == null)
        {
            Cat.Debug.LogWarning("TRYING TO SEND INEXISTENT SCALES!");
            return;
        }

        // Flag this scale as effected by an event effect, so that
        // when the event returns from the current day, it doesn't
        // give double value back. This is not an ideal change as we
        // need to make this a generic tool for anything on the
        // scales that may have happened outside of the decision.
        scalesHandler.SetScaleEffectedByEvent(scale, true);

        if (!this._isEnabled && Game.I.GameIsStarted() == true)
            this.Enable();

        if (_isEnabled)
        {
            this.SetPhaseShown();
            Game.I.floatingManager.SendScaleThreats(fromTr, scale, value, isIncreasing, SetPhaseShownAction, endAction, isSmall, popIt);
        }
        else
        {
            endAction(scale, value);
        }
    }

    public IEnumerator ShowOracleSpriteCO(Transform fromTr, Sprite sprite)
    {
        IUIPrediction ui = Game.I.uiPredictionList.GetLastInsertedUIPrediction();
        UIScaleBalance b = GetUIScaleBalance(ui);
        FloatParams fp = new FloatParams(fromTr, b.classImageUI.transform, sprite)
        {
            customSpawnIt = false, doPopPubbleFXs = false, isSmall = true, showBubbleSprite = false
        };
        Game.I.floatingManager.SendOne(fp);
        yield return Game.I.floatingManager.floatController.WaitForAllPopUpsToArriveCO();
    }
    
    public override void Enter()
    {
        base.Enter();
        if (shownPinned == true)
        {
            SetPhaseShown();
        }
    }

    public override void Exit()
    {
        base.Exit();
        if (shownPinned == true)
        {
            SetPhaseHinted(fullHint: false);
        }
    }

    public void ClearAllPredictions()
    {
        foreach (UIScaleBalance b in uiScaleBalances.Values)
        {
            b.ClearAllPredictions();
        }
    }
    
    
    /// <summary> Can be null if not found. </summary>
    public UIScaleBalance GetUIScaleBalanceForGem(ResourceType gem)
    {
        if (!gem.IsScale)
            return null;
        ScaleBalance balance = GetScaleBalanceForGem(gem);
        if (balance == null)
            return null;
        return uiScaleBalances[balance.scale];
    }
    
    /// <summary> Returns NULL SCALE if not found. Is rising if the resource is sent from the scale!</summary>
    public ScaleDelta GetScaleDeltaForGem(ResourceType gem)
    {
        if (!gem.IsScale)
            return default;
        
        ScalesHandler scaleManager = Game.I.scalesHandler;
        for (int i = 0; i < scaleManager.GameplayScales.Count; i++)
        {
            ScaleDefinition scale = scaleManager.GameplayScales[i];
            if (scaleManager.GetBalance(scale).saveData.Enabled == false)
                continue;
            if (scale.GetGemForRising() == gem)
                return new ScaleDelta(scale, false);
            if (scale.GetGemForLowering() == gem)
                return new ScaleDelta(scale, true);
        }
        return new ScaleDelta(null, true);
    }
    
    
    /// <summary> Can be null if not found.</summary>
    public ScaleBalance GetScaleBalanceForGem(ResourceType gem)
    {
        if (!gem.IsScale)
            return null;
        
        ScalesHandler scaleManager = Game.I.scalesHandler;
        for (int i = 0; i < scaleManager.GameplayScales.Count; i++)
        {
            ScaleDefinition scale = scaleManager.GameplayScales[i];
            ScaleBalance balance = scaleManager.GetBalance(scale);
            if (balance.saveData.Enabled == false)
                continue;
            if (scale.GetGemForRising() == gem)
                return balance;
            if (scale.GetGemForLowering() == gem)
                return balance;
        }
        return null;
    }

    public void CheckAllBalanceVisibility()
    {
        foreach (ScaleBalance balance in Game.I.scalesHandler.AllBalances)
        {
            Game.I.scalesHandlerGUI.GetUIScaleBalance(balance.scale).CheckVisibleEnabling();
        }
    }
    
    
    public UIScaleBalance GetUIScaleBalance(ScaleDefinition scaleDef)
    {
        return uiScaleBalances[scaleDef];
    }
    
    public UIScaleBalance GetUIScaleBalance(IUIPrediction uiPrediction)
    {
        ScaleDefinition def = uiPrediction.EventPrediction.ScaleDef;
        return uiScaleBalances[def];
    }

    public void AssignPrediction(IUIPrediction uiPrediction)
    {
        GetUIScaleBalance(uiPrediction).InsertPrediction(uiPrediction);
    }
    
    public void CheckEnabling(bool forceIt = false)
    {
        if (Game.I.saveData.postEndGame)
        {
            SetPhaseHidden(false, true, false, false);
            Disable();
            return;
        }

        if (_isEnabled)
            return;
        
        if (forceIt || Game.I.eventController.CanSeeProphecy)
            Enable();
        else
            Disable();
    }
    
    public void RemovePrediction(IUIPrediction uiPrediction)
    {
        foreach (var b in uiScaleBalances.Values)
        {
            if (b.RemovePrediction(uiPrediction))
                return;
        }
    }

    public bool IsShowingBoss()
    {
        foreach (var uiScaleBalance in uiScaleBalances.Values)
        {
            if (uiScaleBalance.IsShowingBoss())
                return true;
        }
        return false;
    }
}
