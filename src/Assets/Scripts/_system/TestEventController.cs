/*
 * Drives an in-scene test harness for the event selection system: on start it fixes difficulty and
 * elder traits, loads the event classes, finds the scene's ScalesHandler and EventController, and
 * lays out one TestEventInstance per event definition in a grid. Each frame, keys step the day or
 * run simulations, and Draw pushes every definition's weight and status into its matching instance
 * by index. OnGUI lets the user pick an event class, drag gameplay scales, force a nature and
 * prediction type and set a forced strength. Any GUI change calls ChooseNewEvent, so the display
 * follows the forced settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class TestEventController : MonoBehaviour
{
    /// <summary>
    /// Shown in the GUI and compared with lastPrevious each OnGUI pass, so changing it in the
    /// inspector triggers a reselection.
    /// </summary>
    public EventDefinition previousEvent;

    private EventController eventController;
    private ScalesHandler scalesHandler;

    public GameObject testEventInstancePrefab;
    private List<TestEventInstance> testEventInstances;

    /// <summary>
    /// When true, Draw divides every weight by the largest current weight before display.
    /// </summary>
    public bool normalizeValues = true;

    /// <summary>
    /// When false, definitions whose weight is zero or less are hidden.
    /// </summary>
    public bool showUnselectableEvents = true;

    public ElderDefinition elderDefinition;

    public EventNature chosenEventNature;
    private EventClass chosenEventClass;
    private List<EventClass> allEventClasses;

    private float day;
    private float year;
    private float absDay;

    public int simulationDays = 10;

    /// <summary>
    /// Right and left arrows step the day by one, S runs a day simulation, C runs the class sweep,
    /// and Draw refreshes the grid every frame after any of these.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            Step(1);
        } 
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            Step(-1);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            Simulate();
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            SimulateClasses();
        }

        Draw();
    }

    /// <summary>
    /// Global difficulty and elder traits are set before any event data is loaded, and CRandom is
    /// initialised before the classes are read.
    /// </summary>
    void Start()
    {
        MonoSingleton<DifficultyHandler>.I.SetDifficultyChoice(DifficultyChoice.NORMAL);
        PConfig.I.SetElderTraits(elderDefinition.elderTraits);
        testEventInstances = new List<TestEventInstance>();

        CRandom.I.Initialize();
        allEventClasses = DataLoader.LoadAllEventClasses(false, false);
        // Default class is the first that is neither informational nor fixed; First throws if no
        // class qualifies.
        chosenEventClass = allEventClasses.First(x => !x.isInformational && !x.isFixed);

        scalesHandler = FindObjectOfType<ScalesHandler>();
        // Must run before OnGUI reads GameplayScales and raw values.
        scalesHandler.Initialise();

        DConfig.I.eventControllerVerbose = true;
        eventController = FindObjectOfType<EventController>();
        eventController.forcedEventNature = chosenEventNature;
        eventController.ForcedNature = chosenEventNature;
        eventController.useForcedEventNature = true;

        int nEvents = 0;
        int nEventsPerRow = 6;
        // Sorts the definitions by name with an ordinal comparison; the grid loop below reads the
        // definitions again after this sort.
        eventController.GetAllEventDefinitions().Sort((x, y) => string.Compare(x.name, y.name, StringComparison.Ordinal));
        foreach (var e in eventController.GetAllEventDefinitions())
        {
            var o = Instantiate(testEventInstancePrefab);
            o.transform.SetParent(testEventInstancePrefab.transform.parent);
            // Six columns 2.5 apart and rows 0.3 apart going down, so the event at index 7 sits at
            // column 1, row 1: x = 2.5, y = -0.3.
            o.transform.localPosition = new Vector3(
                (nEvents % nEventsPerRow) * 2.5f,
                -(nEvents / nEventsPerRow) * 0.3f,
                0);
            var comp = o.GetComponent<TestEventInstance>();
            comp.SetEvent(e);
            testEventInstances.Add(comp);
            nEvents++;
        }

        // The template is hidden so only clones show; Draw reactivates it briefly whenever it
        // needs another clone.
        testEventInstancePrefab.gameObject.SetActive(false);

        ChooseNewEvent();
    }

    public void OnGUI()
    {
        GUILayout.BeginHorizontal();
        // GUI.skin.button is a shared style object, so setting its text colour just before each
        // Button call colours only that button as it is drawn.
        var buttonStyle = GUI.skin.button;
        foreach (var ec in allEventClasses)
        {
            if (ec.isInformational)
                continue;

            // Fixed classes are skipped unless they are the "any" class.
            if (ec.isFixed && !ec.isAny)
                continue;
            
            buttonStyle = GUI.skin.button;
            if (chosenEventClass == null)
            {
                chosenEventClass = ec;
            }

            buttonStyle.normal.textColor = chosenEventClass == ec ? Color.green : Color.white;
            if (GUILayout.Button(ec.name, buttonStyle))
            {
                chosenEventClass = ec;
                GUI.changed = true;
            }
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        foreach (var sd in scalesHandler.GameplayScales)
        {
            float val = scalesHandler.GetRawValue(sd, true, true);
            GUILayout.BeginVertical();
            // The label truncates to two decimals, e.g. 3.456 shows as 3.45.
            GUILayout.Label($"{sd.name}: {(int)(val * 100) / 100f}");
            val = GUILayout.HorizontalSlider(val, sd.Min, Config.MAX_SCALE_VALUE);
            GUILayout.EndVertical();
            // The cast truncates the slider position, so a scale only moves in whole steps.
            scalesHandler.SetFlowValue(sd, (int)val);
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Nature:");
        ChangeNature(EventNature.ScaleFlow);
        ChangeNature(EventNature.Risk);
        ChangeNature(EventNature.Lucky);
        ChangeNature(EventNature.Minor);
        ChangeNature(EventNature.Apocalyptic);
        // "Boss" and "Boon" force Risk and Lucky natures but set the prediction type to Boss.
        ChangeNature(EventNature.Risk, "Boss", boss: true);
        ChangeNature(EventNature.Lucky, "Boon", boss: true);
        // Reasserted every GUI pass so the controller keeps using the forced nature.
        eventController.useForcedEventNature = true;
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Previous event: " + (previousEvent != null ? previousEvent.name : "N/A            "));
        GUILayout.Label($"{chosenEventClass.name} - {eventController.forcedEventNature} - {chosenEventClass.name}".PadLeft(60));
        GUILayout.EndHorizontal();

        GUILayout.BeginVertical();
        GUILayout.Label($"Strength: {eventController.ForcedStrength}");
        // Strength is limited to 0 through 7; the cast drops the fractional slider position.
        eventController.ForcedStrength = (int)GUILayout.HorizontalSlider(eventController.ForcedStrength, 0, 7);
        GUILayout.EndVertical();

        if (previousEvent != lastPrevious)
        {
            GUI.changed = true;
        }

        lastPrevious = previousEvent;

        // Any button, slider edit or change of previousEvent this pass triggers a reselection
        // without applying scales.
        if (GUI.changed)
        {
            ChooseNewEvent(false);
        }
    }

    private EventDefinition lastPrevious;

    /// <summary>
    /// Draws one nature button, green when it is the current forced nature; clicking it sets both
    /// nature fields and a matching prediction type.
    /// </summary>
    private void ChangeNature(EventNature nature, string overrideName = "", bool boss = false)
    {
        var buttonStyle = GUI.skin.button;
        buttonStyle.normal.textColor = eventController.forcedEventNature == nature ? Color.green : Color.white;
        if (GUILayout.Button(overrideName != "" ? overrideName : nature.ToString(), buttonStyle))
        {
            eventController.forcedEventNature = nature;
            eventController.ForcedNature = nature;
            GUI.changed = true;
            switch (nature)
            {
                case EventNature.ScaleFlow:
                    eventController.ForcedPredictionType = PredictionType.Destiny;

                    break;
                case EventNature.Season:
                    eventController.ForcedPredictionType = PredictionType.Destiny;
                    break;
                case EventNature.Lucky:
                    eventController.ForcedPredictionType = PredictionType.Risk;
                    if (boss)
                        eventController.ForcedPredictionType = PredictionType.Boss;

                    break;
                case EventNature.ToBe:
                case EventNature.Risk:

                    eventController.ForcedPredictionType = PredictionType.Risk;
                    if (boss)
                        eventController.ForcedPredictionType = PredictionType.Boss;
                    break;
                case EventNature.Apocalyptic:

                    eventController.ForcedPredictionType = PredictionType.Apocalyptic;
                    break;
                case EventNature.Minor:
                    eventController.ForcedPredictionType = PredictionType.Minor;
                    break;
                // Natures without a case here throw; the buttons above only pass ScaleFlow, Risk,
                // Lucky, Minor and Apocalyptic.
                default:
                    throw new ArgumentOutOfRangeException(nameof(nature), nature, null);
            }
        }
    }

    /// <summary>
    /// Instances are matched to definitions by position, so their order must stay the same as the
    /// order used when the instances were created.
    /// </summary>
    public void Draw()
    {
        var maxWeight = 1f;
        var nEvents = 0;

        if (normalizeValues)
        {
            // Normalisation uses the largest weight; e.g. weights 0.2 and 0.5 give maxWeight 0.5,
            // so 0.2 displays as 0.40. The scan stops early once it reaches a weight of exactly 1.
            maxWeight = 0;
            foreach (var defin in eventController.GetAllEventDefinitions())
            {
                var weight = defin.weight;
                if (weight > maxWeight)
                {
                    maxWeight = weight;
                    if (weight == 1)
                        break;
                }
            }

            // With all weights zero, 1 is used so the division below cannot divide by zero.
            if (maxWeight == 0)
            {
                maxWeight = 1;
            }
        }

        nEvents = 0;
        foreach (var defin in eventController.GetAllEventDefinitions())
        {
            // A definition beyond the existing instances gets a new clone, and the template is
            // activated around Instantiate so the clone comes out active.
            if (nEvents >= testEventInstances.Count)
            {
                testEventInstancePrefab.gameObject.SetActive(true);
                var o = Instantiate(testEventInstancePrefab);
                o.transform.SetParent(testEventInstancePrefab.transform.parent);
                var comp = o.GetComponent<TestEventInstance>();
                comp.SetEvent(defin);
                testEventInstances.Add(comp);
                testEventInstancePrefab.gameObject.SetActive(false);
            }

            var inst = testEventInstances[nEvents];
            if (defin.weight > 0 || showUnselectableEvents)
            {
                // Definitions with no entry in the controller's status dictionary are hidden even
                // when selectable.
                if (eventController.statusDict.ContainsKey(defin))
                {
                    inst.SetStatus(eventController.statusDict[defin]);
                    inst.SetWeight(defin.weight / maxWeight);
                    inst.gameObject.SetActive(true);
                }
                else
                {
                    inst.gameObject.SetActive(false);
                }
            }
            else
            {
                inst.gameObject.SetActive(false);
            }

            nEvents++;
        }
    }

    /// <summary>
    /// Clears the event history, advances simulationDays single days, then logs the past events.
    /// </summary>
    private void Simulate()
    {
        eventController.ClearAllEvents();
        for (int i = 0; i < simulationDays; i++)
            Step(1);
        Debug.Log(eventController.GetPastEventsListString());
    }

    /// <summary>
    /// Sweeps every non-fixed, non-informational class through five natures and every value of that
    /// class's scale from its minimum to MAX_SCALE_VALUE, logging the controller's event count for
    /// each value. Any combination with zero events is added to the warnings log. The class, nature
    /// and scale are left at the last values swept.
    /// </summary>
    void SimulateClasses()
    {
        string logString = "Simulation results";
        string logStringWarnings = "Warnings";
        EventNature[] natures = new EventNature[]
            { EventNature.ScaleFlow, EventNature.Risk, EventNature.Apocalyptic, EventNature.Lucky, EventNature.Minor };
        eventController.useForcedEventNature = true;

        eventController.ClearAllEvents();
        
        foreach (var ec in allEventClasses)
        {
            if (ec.isFixed || ec.isInformational)
                continue;

            chosenEventClass = ec;


            var sd = ec.scale;
            foreach (var eventNature in natures)
            {
                chosenEventNature = eventNature;
                eventController.forcedEventNature = chosenEventNature;
                eventController.ForcedNature = chosenEventNature;
                logString += "\n" + ec.name + " - " + chosenEventNature.ToString();

                for (int v = sd.Min; v <= Config.MAX_SCALE_VALUE; v++)
                {
                    scalesHandler.SetFlowValue(sd, v);

                    ChooseNewEvent();
                    logString += $"\nv{v.ToString()}: {eventController.nPapableEvents}";
                    if (eventController.nPapableEvents == 0)
                    {
                        logStringWarnings += "\n" + ec.name + " " + v.ToString() + " - " +
                                             chosenEventNature + " -  has ZERO events";
                    }
                }
            }
        }

        Debug.Log(logString);
        Debug.LogWarning(logStringWarnings);
    }

    /// <summary>
    /// Advances the day, lets the controller pick a random prediction class into chosenEventClass,
    /// then reselects events.
    /// </summary>
    private void Step(int i)
    {
        ChangeDay(i);

        ChangeEventClass();

        ChooseNewEvent();
    }

    IEnumerator SimulateCO()
    {
        float stepDelay = 0.2f;
        eventController.ClearAllEvents();
        for (int i = 0; i < simulationDays; i++)
        {
            yield return new WaitForSeconds(stepDelay);
            Step(1);
        }

        Debug.Log(eventController.GetPastEventsListString());
    }

    private void ChangeScalesRandomly()
    {
        foreach (var sd in scalesHandler.GameplayScales)
        {
            if (Random.value < 0.3f)
            {
                scalesHandler.Increase(sd, 1, FlowType.Flow);
            }
            else if (Random.value < 0.1f)
            {
                scalesHandler.Decrease(sd, 1, FlowType.Flow);
            }
        }
    }

    private void ChangeEventClass()
    {
        eventController.ChooseRndPredictionEventClass(out _, out chosenEventClass, out _);
    }

    private void ChangeDay(int delta)
    {
        // Going backwards stops at day 0 of year 0.
        if (delta < 0 && day == 0 && year == 0)
            return;

        day += delta;
    }

    private void ChooseNewEvent(bool applyScales = true)
    {
        foreach (var defin in eventController.GetAllEventDefinitions())
        {
            defin.weight = 0;
        }
    }
}
