/*
 * Keeps an on-screen list of event prediction widgets in step with the game's event controller.
 * Inserts clone a hidden prefab, add the clone to a private stack, register it with the scales
 * handler and post a short message. Every removal goes through one internal routine that
 * unregisters, destroys and drops the widget. Turn hooks refresh statuses, and the end-of-turn
 * pass also removes entries that are in the past. Three fixed widgets show the active weather,
 * season and minor events outside the stack. Initialise must run before any insert, update or
 * clear, because it creates the stack.
 */
using System.Collections.Generic;
using System.Linq;
using Cat;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UIPredictionsList : MonoBehaviour, IUIPredictionsList
{

    [Header("References")]
    public UIPrediction uiPredictionPrefab;

    /// <summary>
    /// Seconds waited before and after the appear animation when an insertion is not fast. The
    /// trailing wait also delays marking the prediction as shown.
    /// </summary>
    [Header("Timings")]
    public float predictionInsertStartWait = 0.5f;
    public float predictionInsertHideWait = 3.5f;

    /// <summary>
    /// Every prediction widget currently in the list, in insertion order; it stays null until
    /// Initialise runs.
    /// </summary>
    private List<IUIPrediction> uiPredictionsStack;
    /// <summary>
    /// Set by every successful insert and not cleared by removal. GetLastInsertedUIPrediction only
    /// guards it by checking that the stack is non-empty.
    /// </summary>
    private IUIPrediction lastInsertedUIPrediction;
    /// <summary>
    /// Written only by ForceTodayPrediction and RetrieveTodayUIPrediction; the removal paths here
    /// leave it unchanged.
    /// </summary>
    private IUIPrediction todayUIPrediction;

    /// <summary>
    /// Fixed widgets that are never cloned or stacked; the Set and Remove pairs below only toggle
    /// and rebind them.
    /// </summary>
    public UIPrediction activeWeatherUI;
    public UIPrediction activeSeasonUI;
    public UIPrediction activeMinorUI;

    private bool VERBOSE { get { return DConfig.I.predictionUIVerbose; } }

    public UIScalesHandler uiScalesHandler { get { return Game.I.scalesHandlerGUI; } }
    public UIEventDetails UIEventDetails { get { return UIEventDetails.I; } }

    public List<IUIPrediction> UIPredictions { get { return uiPredictionsStack; } }
    public IUIPrediction TodayUIPrediction { get { return todayUIPrediction; } }

    /// <summary>
    /// Returns early when the same prediction is already bound, so the widget is not rebound.
    /// Otherwise it shows the widget, binds it and forces its revealed state without any appear
    /// animation.
    /// </summary>
    public void SetActiveWeather(EventPrediction pred)
    {
        if (this.activeWeatherUI.EventPrediction == pred) return;
        this.activeWeatherUI.SetActive(true);
        this.activeWeatherUI.SetPrediction(pred);
        this.activeWeatherUI.ForceHasRevealed();
    }

    public void RemoveActiveWeather()
    {
        this.activeWeatherUI.SetActive(false);
    }

    /// <summary>
    /// Same pattern as SetActiveWeather, applied to the season widget.
    /// </summary>
    public void SetActiveSeason(EventPrediction pred)
    {
        if (this.activeSeasonUI.EventPrediction == pred) return;
        this.activeSeasonUI.SetActive(true);
        this.activeSeasonUI.SetPrediction(pred);
        this.activeSeasonUI.ForceHasRevealed();
    }

    public void RemoveActiveSeason()
    {
        this.activeSeasonUI.SetActive(false);
    }

    /// <summary>
    /// Same pattern as SetActiveWeather, applied to the minor widget.
    /// </summary>
    public void SetActiveMinor(EventPrediction pred)
    {
        if (this.activeMinorUI.EventPrediction == pred) return;
        this.activeMinorUI.SetActive(true);
        this.activeMinorUI.SetPrediction(pred);
        this.activeMinorUI.ForceHasRevealed();
    }

    public void RemoveActiveMinor()
    {
        this.activeMinorUI.SetActive(false);
    }

    /// <summary>
    /// Hides the prefab so that only its clones are ever visible. It also moves the minor widget's
    /// parent to the last sibling slot, which Unity UI draws on top of earlier siblings.
    /// </summary>
    public void Initialise()
    {
        uiPredictionsStack = new List<IUIPrediction>();
        uiPredictionPrefab.SetActive(false);
        this.UIEventDetails.Hide();
        this.activeMinorUI.transform.parent.SetAsLastSibling();
    }

    /// <summary>
    /// Destroys and forgets every stacked widget and clears the scales handler's assignments. It
    /// hides the weather and minor widgets but does not touch the season widget or the two cached
    /// prediction fields.
    /// </summary>
    public void Clear()
    {
        foreach (var uip in uiPredictionsStack)
        {
            uip.Destroy();
        }

        uiPredictionsStack.Clear();

        uiScalesHandler.ClearAllPredictions();
        this.activeWeatherUI.SetActive(false);
        this.activeMinorUI.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the list after a load. Active predictions are inserted and revealed at once, and
    /// upcoming ones only if they arrive in vision range. The end-of-turn update then drops
    /// anything already past. The coroutine has no waits, so it finishes on its first step.
    /// </summary>
    public System.Collections.IEnumerator InitialisePostLoad()
    {
        var eventController = Game.I.eventController;

        for (int i = 0; i < eventController.activePredictionsList.Count; i++)
        {
            var ap = eventController.activePredictionsList[i];
            var uip = ForceInsertNewEventPrediction(ap);
            // The insert returns null when the Santa rule refuses a prediction, so only real
            // widgets are revealed.
            if (uip != null) uip.ForceHasRevealed();
        }

        for (int i = 0; i < eventController.nextPredictionsList.Count; i++)
        {
            var np = eventController.nextPredictionsList[i];
            if (!np.ArrivesInVisionRange) continue;
            var uip = ForceInsertNewEventPrediction(np);
        }

        UpdateAllPredictions_EndOfTurn();
        yield break;
    }

    /// <summary>
    /// Hides the widget first. Unless fastAnimation is set, it waits before the animation and again
    /// after it. The appear animation runs only if the widget is active in the hierarchy, because
    /// Unity cannot start a coroutine on an inactive object. The prediction's saveData is marked
    /// shown in either case.
    /// </summary>
    public System.Collections.IEnumerator AnimateInsertionOfPredictionCO(IUIPrediction uiPrediction, bool fastAnimation)
    {
        uiPrediction.ForceDisappear();

        if (!fastAnimation)
        {
            yield return new WaitForSeconds(predictionInsertStartWait);
        }

        if (uiPrediction.transform.gameObject.activeInHierarchy)
        {
            yield return uiPrediction.StartCoroutine(uiPrediction.MoveAppearCO());
        }

        if (!fastAnimation)
        {
            yield return new WaitForSeconds(predictionInsertHideWait);
        }

        uiPrediction.EventPrediction.saveData.shown = true;
    }

    public IUIPrediction InsertNewEventPrediction(EventPrediction ep)
    {
        if (VERBOSE)
        {
            Debug.Log(string.Format("INSERTING {0}", ep));
        }

        // While the Santa elder is current, a prediction arriving on turn 100 or later gets no
        // widget. The method returns null, and every caller here passes that null on.
        if (Game.I.elderDefinitionHandler.IsCurrent(ElderID.Santa) && ep.PredictedArrivalTurn >= 100)
        {
            return null;
        }

        // Temperature predictions are rebound to the heat or cold class by the season of the turn
        // before arrival. For example, arrival on turn 10 checks whether turn 9 is hot and swaps
        // the class if it does not match.
        if (ep.eventClass.isTemperature)
        {
            var isHotSeason = Game.I.yearController.IsHotSeasonAt(ep.PredictedArrivalTurn - 1);
            var actualClass = isHotSeason ? Game.I.eventController.HeatClass.scale : Game.I.eventController.ColdClass.scale;


            if (ep.eventClass != actualClass.eventClass)
            {
                Cat.Debug.LogWarning("Fixing Temperature scale def for event prediction " + ep.ToString());
                ep.eventClass = actualClass.eventClass;
            }

        }

        // The clone must be activated explicitly because Initialise deactivates the prefab it is
        // copied from.
        var uiPrediction = uiPredictionPrefab.Clone();
        uiPrediction.SetActive(true);

        uiPrediction.SetPrediction(ep);

        uiPredictionsStack.Add(uiPrediction);

        uiScalesHandler.AssignPrediction(uiPrediction);
        // The widget is registered but left hidden. Callers either animate it in with
        // AnimateInsertionOfPredictionCO or show it directly with ForceAppear.
        uiPrediction.ForceDisappear();
        lastInsertedUIPrediction = uiPrediction;
        ShortMessageGUI.AddMessage(Cat.Localization.LocalizationEngine.GetText("msg_vision_new", new string[] { ScalesHandler.I.GetBadScalePrettyName(ep.ScaleDef) }), ep.ScaleDef, null, true);

        // Hints unlock only once the first turn has passed and not while loading. They are also
        // skipped when the predicted event is internal.
        var showInfoDelay = Game.I.FirstTurnPassed();


        // Instruction hints
        if (ep.PredictedAlsoTheEvent() && ep.Event.isInternal)
        {
            showInfoDelay = false; //do not show ifdo instruction for internal events
        }
        // Each check is independent, so one prediction can unlock several hints, such as a Risk
        // prediction whose nature is Season.
        if (showInfoDelay && !Game.I.IsCurrentlyLoading)
        {
            if (ep.PredictionType == PredictionType.Risk || ep.IncomingNature == EventNature.ToBe)
            {
                Game.I.instructionsHandler.UnlockHint("RiskEvents");
            }
            if (ep.PredictionType == PredictionType.Circumstantial)
            {
                Game.I.instructionsHandler.UnlockHint("CircumstantialEvents");
            }
            if (ep.PredictionType == PredictionType.Boss)
            {
                Game.I.instructionsHandler.UnlockHint("BossEvents");
            }
            if (ep.PredictionType == PredictionType.Apocalyptic)
            {
                Game.I.instructionsHandler.UnlockHint("Apocalypse");
            }
            if (ep.IncomingNature == EventNature.Season)
            {
                Game.I.instructionsHandler.UnlockHint("SeasonEvents");
            }
            if (ep.IncomingNature == EventNature.ScaleFlow)
            {
                Game.I.instructionsHandler.UnlockHint("DoomEvents");
            }
        }
        Game.I.resourcesPoolGui.RefreshScaleModifiers();
        return uiPrediction;
    }

    /// <summary>
    /// Inserts the prediction and shows it at once without animation, then refreshes its status. A
    /// refused insert yields null.
    /// </summary>
    public IUIPrediction ForceInsertNewEventPrediction(EventPrediction eventPrediction)
    {
        if (VERBOSE)
        {
            Debug.Log(string.Format("Force insert of event prediction: {0}", eventPrediction));
        }
        var uiPrediction = InsertNewEventPrediction(eventPrediction);
        if (uiPrediction == null) return null;
        uiPrediction.ForceAppear();
        uiPrediction.UpdateStatus();

        return uiPrediction;
    }

    /// <summary>
    /// Marks the prediction fulfilled and records its arrival day before inserting, so the widget
    /// is built from the finished state. It is then shown and revealed at once.
    /// </summary>
    public IUIPrediction InsertPassedPrediction(EventPrediction eventPrediction, int dayOfArrival)
    {
        eventPrediction.SetFulfilled();
        eventPrediction.dayOfArrival = dayOfArrival;
        if (VERBOSE)
        {
            Debug.Log(string.Format("Insert passed prediction: {0}", eventPrediction));
        }
        var uiPrediction = InsertNewEventPrediction(eventPrediction);
        if (uiPrediction == null) return null;
        uiPrediction.ForceAppear();
        uiPrediction.UpdateStatus();
        uiPrediction.ForceHasRevealed();

        return uiPrediction;
    }

    /// <summary>
    /// If the insert is refused, the today widget becomes null.
    /// </summary>
    public void ForceTodayPrediction(EventPrediction ep)
    {
        var todayEP = ForceInsertNewEventPrediction(ep);
        this.todayUIPrediction = todayEP;
    }

    /// <summary>
    /// Refreshes only the widgets whose prediction is today, then removes the past ones.
    /// </summary>
    public void UpdateAllPredictions_EndOfTurn()
    {
        if (VERBOSE)
        {
            Debug.Log("[UIPredictions] End of turn update");
        }
       
        for (int i = 0; i < uiPredictionsStack.Count; i++)
        {
            var uiPrediction = uiPredictionsStack[i];
            if (uiPrediction.IsToday())
            {
                uiPrediction.UpdateStatus();
            }
        }

        CheckForPredictionsToRemove();
    }

    /// <summary>
    /// Refreshes every stacked widget and the three fixed widgets. It puts the minor widget's
    /// parent back on top, as Initialise does, and unlocks the mortal hint if any stacked
    /// prediction is mortal.
    /// </summary>
    public void UpdateAllPredictions_StartOfTurn()
    {
        if (VERBOSE)
        {
            Debug.Log("[UIPredictions] Start of turn update");
        }
        
        for (int i = 0; i < uiPredictionsStack.Count; i++)
        {
            var uiPrediction = uiPredictionsStack[i];
            uiPrediction.UpdateStatus();
        }

       this.activeWeatherUI.UpdateStatus();
       
        this.activeSeasonUI.UpdateStatus();
       
        this.activeMinorUI.UpdateStatus();
        
        this.activeMinorUI.transform.parent.SetAsLastSibling();

        for (int i = 0; i < uiPredictionsStack.Count; i++)
        {
            if (uiPredictionsStack[i].EventPrediction.Mortal)
            {
                Game.I.instructionsHandler.UnlockHint("MortalEvents");
            }
        }

    }

    /// <summary>
    /// Walks backwards because removal shrinks the list. An entry is removed once it is in the
    /// past, unless it is continuous and neither a season nor a weather event. Such continuous
    /// entries stay until ContinuousEndingCO removes them.
    /// </summary>
    void CheckForPredictionsToRemove()
    {
        for (int i = uiPredictionsStack.Count - 1; i >= 0; i--)
        {
            var uiPrediction = uiPredictionsStack[i];
            if (uiPrediction.IsInThePast() && (!uiPrediction.Continuous || uiPrediction.EventPrediction.Event.IsSeason() || uiPrediction.EventPrediction.Event.IsWeather()))
            {
                RemovePredictionInstantCO(uiPrediction);
            }
        }
    }

    /// <summary>
    /// LINQ's Last throws on an empty stack.
    /// </summary>
    public System.Collections.IEnumerator TestRemoveLastPredictionCO()
    {
        var last = UIPredictions.Last();
        yield return RemovePredictionCO(last);

    }

    /// <summary>
    /// Despite the name, this is not a coroutine; it removes the widget immediately, without
    /// animation.
    /// </summary>
    void RemovePredictionInstantCO(IUIPrediction inst)
    {
        InternalRemovePrediction(inst);
    }

    /// <summary>
    /// A null widget logs an error and stops. Otherwise the widget's own removal animation plays
    /// only while it is active in the hierarchy, and it is removed from the list either way.
    /// </summary>
    public System.Collections.IEnumerator RemovePredictionCO(IUIPrediction inst)
    {
        if (inst == null)
        {
            Debug.LogError("NO inst to remove");
            yield break;
        }

        if (inst.transform.gameObject.activeInHierarchy)
        {
            yield return inst.RemovePredictionCO();
        }

        InternalRemovePrediction(inst);
    }

    public void ForceRemovePrediction(IUIPrediction uiPrediction)
    {
        InternalRemovePrediction(uiPrediction);
    }

    /// <summary>
    /// Unregisters the widget from the scales handler before destroying it, then drops it from the
    /// stack. List.Remove does nothing if the widget is absent.
    /// </summary>
    void InternalRemovePrediction(IUIPrediction uiPrediction)
    {
        if (VERBOSE)
        {
            Debug.Log(string.Format("Removing UIPrediction for {0}", uiPrediction));
        }
        uiScalesHandler.RemovePrediction(uiPrediction);
        uiPrediction.Destroy();
        uiPredictionsStack.Remove(uiPrediction);
    }

    /// <summary>
    /// Uses the first widget tied to this event logic. If none matches, ContinuousEndCO logs an
    /// error for the null.
    /// </summary>
    public System.Collections.IEnumerator ContinuousEndingCO(EventLogic el)
    {
        var inst = uiPredictionsStack.FirstOrDefault(inst1 => inst1.EventLogic == el);
        yield return ContinuousEndCO(inst);
    }

    System.Collections.IEnumerator ContinuousEndCO(IUIPrediction inst)
    {
        if (inst == null)
        {
            Debug.LogError("Trying to pulse null UI prediction");
            yield break;
        }

        // Plays a yellow pulse with argument 3 before the animated removal.
        yield return inst.PulseCO(PulseColor.YELLOW, 3);

        yield return RemovePredictionCO(inst);
    }

    public bool HasPrediction(EventPrediction p)
    {
        foreach (var uip in uiPredictionsStack)
        {
            if (uip.EventPrediction == p)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasPredictionUIs()
    {
        return uiPredictionsStack.Count > 0;
    }

    /// <summary>
    /// Reads only the cached field and does not search the stack.
    /// </summary>
    public bool HasPredictionArrivingToday()
    {
        return todayUIPrediction != null;
    }

    public IUIPrediction GetUIPredictionForEventLogic(EventLogic el)
    {
        foreach (var uipInstance in uiPredictionsStack)
        {
            if (uipInstance.EventLogic == el)
            {
                return uipInstance;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the today widget to the first stacked widget whose prediction is today's instance, or
    /// to null if there is none.
    /// </summary>
    public void RetrieveTodayUIPrediction()
    {
        if (!HasPredictionUIs())
        {
            this.todayUIPrediction = null;
            return;
        }

        IUIPrediction inst = null;
        foreach (var uipInstance in uiPredictionsStack)
        {
            if (uipInstance.EventPrediction.IsTodayInstance())
            {
                inst = uipInstance;
                break;
            }
        }

        this.todayUIPrediction = inst;
    }

    public IUIPrediction GetLastInsertedUIPrediction()
    {
        if (!HasPredictionUIs()) return null;
        return lastInsertedUIPrediction;
    }

    /// <summary>
    /// Falls back to the event GUI's transform when there is no today widget, so callers always get
    /// a transform.
    /// </summary>
    public Transform GetTodayUIPredictionTransform_OnArrivedEventGUI()
    {
        var t = GetTodayUIPredictionTransform();
        if (t == null) return Game.I.eventGui.transform;
        return t;
    }

    Transform GetTodayUIPredictionTransform()
    {
        var inst = todayUIPrediction;
        if (inst == null) return null;
        return inst.transform;
    }

    /// <summary>
    /// Always reports enabled; the three phase methods are empty, so hint, show and hide requests
    /// have no effect here.
    /// </summary>
    public bool IsEnabled() { return true; }
    public void SetPhaseHinted(bool resetAutoBlock = false, bool testing = false)
    {
    }

    public void SetPhaseShown(bool testing = false, bool resetAutoBlock = false)
    {
    }

    public void SetPhaseHidden(bool forceHidden = false, bool performAnimation = true, bool testing = false, bool autoBlock = false)
    {
    }
}
