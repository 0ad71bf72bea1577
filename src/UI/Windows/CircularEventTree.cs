/*
 * Places every non-fake event whose first scale condition names a gameplay scale inside that
 * scale's set of concentric rings. Then, every frame, it pushes overlapping events apart, pulls
 * chained events together, keeps each event's distance from its ring centre within its scale
 * range, and draws debug lines for the chains. Draw must be called first: it builds one ring set
 * per scale through AssignScale and fills the event-to-instance map that Update and the relaxation
 * helper read. Each Chain toggle enables one kind of chain, each with its own link colour.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class CircularEventTree : MonoBehaviour {
    #region Public Fields

    public ECircleEvent eventInstancePrefab;
    public GameObject   scaleCirclePrefab;
    public Image        scaleCircleImagePrefab;

    #endregion
    #region Non-Public Fields
    
    /// <summary>
    /// Maps each drawn event to its instance; a missing key means the event is not shown and is
    /// ignored by chaining.
    /// </summary>
    private Dictionary<EventDefinition, ECircleEvent> eventInstancesDict
        = new Dictionary<EventDefinition, ECircleEvent>();

    public bool         ChainFroms                                      = true;
    public              bool             ChainNexts                     = true;
    public              bool             ChainDirects                   = true;
    public              bool             ChainTriggereds                = true;
    public              Color            SameScaleChainColor            = Color.white;
    public              Color            OtherScaleChainColor           = Color.white;
    public              Color            NextEventChainColor            = Color.white;
    public              Color            NextEventDifferentScaleChainColor = Color.white;
    public              Color            DirectEventChainColor          = Color.white;
    public              Color            TriggeredEventChainColor       = Color.white;
    /// <summary>
    /// Caps the squared distance that RelaxFromTo uses as pull speed.
    /// </summary>
    public              int              RelaxationMastSqrDist          = 10;
    public              float            RelaxationSpeed                = 1f;
    public              float            RelaxationSafeDistance         = 2f;
    public              float            SeparationMinDistance          = 1f;
    public              float            SeparationSpeed                = 1f;
    /// <summary>
    /// Holds the links found for the event currently being processed in Update.
    /// </summary>
    private             List<Link>       links                          = new List<Link>();
    public              int          CircleScaleSpan               = 100;
    public              int          CircleScaleSize               = 100;
    public              Color        fromColor                     = Color.black;
    /// <summary>
    /// Ring offset for value zero: the innermost ring is this many CircleScaleSize units wide, and
    /// the radius limits in Update use the same offset.
    /// </summary>
    public              int          ThreatZeroSize                = 2;
    private             Dictionary<ScaleDefinition, GameObject> scaleCircleDict = new Dictionary<ScaleDefinition, GameObject>();

    #endregion
    #region Static Methods

    public void Draw(List<EventDefinition> allEventDefs) {
        var sh = FindObjectOfType<ScalesHandler>();
        for (var i = 0; i < sh.GameplayScales.Count; i++) {
            var scaleDef = sh.GameplayScales[i];
            AssignScale(scaleDef, i);
        }

        scaleCirclePrefab.SetActive(false);
        scaleCircleImagePrefab.SetActive(false);

        // The fixed seed 0 gives the same starting positions on every run.
        var r = new CRandom();
        r.Initialize(0);
        foreach (var e in allEventDefs) {
            if (e.isFake) continue;
            // Only the first scale condition picks the circle, so every non-fake event needs at
            // least one; events on scales that are not gameplay scales are skipped below.
            var ecpScale = e.scaleConditions[0].scale;
            
            if(!scaleCircleDict.ContainsKey(ecpScale)) continue;
            
            var instance = eventInstancePrefab.Clone();
            instance.SetEvent(e);
            var scaleGo = scaleCircleDict[ecpScale];
            instance.transform.SetParent(scaleGo.transform);
            // Add throws if the same definition appears twice in the list.
            eventInstancesDict.Add(e, instance);
            instance.transform.localPosition = new Vector3(r.Float(-5f, 5f), r.Float(-5f, 5f));
        }

        eventInstancePrefab.SetActive(false);
    }

    void Update() {
        foreach (var kvp in eventInstancesDict) {
            var ev       = kvp.Key;
            var instance = kvp.Value;

            // links is rebuilt for each event, so the lines drawn at the end of this iteration
            // belong to this event only.
            links.Clear();

            foreach (var 
                otherInstance in eventInstancesDict.Values) {
                if (otherInstance == instance) continue;

                // Pushes this event away from any other event closer than SeparationMinDistance,
                // harder the farther apart they still are within that range; the world-space
                // offset is applied to the local position.
                if (Vector2.SqrMagnitude(otherInstance.transform.position - instance.transform.position) <
                    SeparationMinDistance * SeparationMinDistance) {
                    var separationVec =  otherInstance.transform.position - instance.transform.position;
                    instance.transform.localPosition +=
                        -separationVec * Time.deltaTime * SeparationSpeed;
                }
            }

            // Pulls this event toward the event it chains from, colouring the link by whether both
            // share a main class.
            if (ChainFroms) {
                if (ev.chainFrom != null && !ev.chainFrom.isFake && eventInstancesDict.ContainsKey(ev.chainFrom)) {
                    RelaxFromTo(ev, ev.chainFrom);
                    var link = new Link(ev, ev.chainFrom);
                    link.color = ev.chainFrom.GetMainClass() == ev.GetMainClass()
                        ? SameScaleChainColor
                        : OtherScaleChainColor;
                    links.Add(link);
                }
            }

            // The direction reverses here: each next event is pulled toward this one.
            if (ChainNexts) {
                if (ev.nextEvents.HasElements()) {
                    foreach (var nev in ev.nextEvents) {
                        if (!CanUse(nev)) continue;
                        RelaxFromTo(nev, ev);
                        var link = new Link(nev, ev);
                        link.color = nev.GetMainClass() == ev.GetMainClass()
                            ? NextEventChainColor
                            : NextEventDifferentScaleChainColor;
                        links.Add(link);
                    }
                }
            }

            if (ChainDirects) {
                var directEvs = ev.GetChainedEventsBy(EventChainType.Direct, false);
                if (directEvs.Count > 0) {
                    foreach (var nev in directEvs) {
                        if (!CanUse(nev)) continue;
                        RelaxFromTo(nev, ev);
                        var link = new Link(nev, ev);
                        link.color = DirectEventChainColor;
                        links.Add(link);
                    }
                }
            }

            if (ChainTriggereds) {
                if (!string.IsNullOrEmpty(ev.triggerNextTag)) {
                    var triggerEvents = ev.GetTriggerTaggedChainedEvents();
                    if (triggerEvents.Count > 0) {
                        foreach (var nev in triggerEvents) {
                            if (!CanUse(nev)) continue;
                            RelaxFromTo(nev, ev);
                            var link = new Link(nev, ev);
                            link.color = TriggeredEventChainColor;
                            links.Add(link);
                        }
                    }
                }
            }

            if (ev.HasSomeScaleConditions()) {
                // Events with no links drift toward the circle's centre by 10% of their offset per
                // second.
                if (links.Count == 0) {
                    instance.transform.localPosition -=
                        instance.transform.localPosition * 0.1f * Time.deltaTime;
                }

                // Keeps the event's radius within its scale range, using the ring formula from
                // AssignScale. Example with CircleScaleSize 100 and ThreatZeroSize 2: range 2..4
                // gives scaleMin 3 and scaleMax 6, so a radius of 150..300. Range -3..2 gives -4
                // and 4; the signs differ, so the radius is 0..200.
                var v        = instance.transform.localPosition;
                var scaleMin = ev.scaleConditions[0].ActualMinValue;
                var scaleMax = ev.scaleConditions[0].ActualMaxValue+1;

                // A zero minimum gets no offset, so its lower limit stays 0.
                if (Mathf.Abs(scaleMin) > 0) {
                    scaleMin += (ThreatZeroSize - 1) * (int) Mathf.Sign(scaleMin);
                }

                scaleMax += (ThreatZeroSize - 1) * (int) Mathf.Sign(scaleMax);
                var min = Mathf.Abs(scaleMin * CircleScaleSize / 2f);
                var max = Mathf.Abs(scaleMax * CircleScaleSize / 2f);

                if (Mathf.Sign(scaleMin) != Mathf.Sign(scaleMax)) {
                    min = 0;
                }

                // The normalized zero vector is zero, so an event exactly at the centre is not
                // moved out to min.
                if (v.magnitude < min) {
                    instance.transform.localPosition = v.normalized * (min);
                }

                if (v.magnitude > max) {
                    instance.transform.localPosition = v.normalized * (max);
                }
            }

            // Debug.DrawLine draws in the editor only, so these links are visible only there.
            foreach (var link in links) {
                var p1 = eventInstancesDict[link.prevEv].transform.position;
                var p2 = eventInstancesDict[link.nextEv].transform.position;
                Debug.DrawLine(p1, p2, link.color);
            }
        }
    }

    private bool CanUse(EventDefinition ev) {
        return ev != null && eventInstancesDict.ContainsKey(ev);
    }

    /// <summary>
    /// Moves e1 toward e2 at a speed equal to their squared distance, capped at
    /// RelaxationMastSqrDist, and stops once within RelaxationSafeDistance. Example with the
    /// defaults: 3 apart pulls at 9 × RelaxationSpeed per second, 5 apart is capped at 10, and 1.5
    /// apart does not move.
    /// </summary>
    private void RelaxFromTo(EventDefinition e1, EventDefinition e2) {
        var instance = eventInstancesDict[e1];
        var v = (eventInstancesDict[e2].transform.position - instance.transform.position);
        var sqrDist = v.sqrMagnitude;
        sqrDist = Mathf.Min(sqrDist, RelaxationMastSqrDist);

        if (v.sqrMagnitude > RelaxationSafeDistance * RelaxationSafeDistance) {
            instance.transform.localPosition +=
                v.normalized * sqrDist * Time.deltaTime * RelaxationSpeed;
        }
    }

    #endregion

    /// <summary>
    /// A pair of events to draw a line between, in the colour chosen by chain kind.
    /// </summary>
    private class Link {
        #region Public Fields
        public EventDefinition prevEv;

        public EventDefinition nextEv;

        public Color color;

        public float strenght = 1f;

        #endregion
        #region Constructors

        public Link(EventDefinition e1, EventDefinition e2) {
            prevEv = e1;
            nextEv = e2;
        }

        #endregion
    }

    /// <summary>
    /// Creates the circle for one scale, placed CircleScaleSpan apart along x by index, with
    /// Config.MAX_SCALE_VALUE rings. Ring i is CircleScaleSize × (ThreatZeroSize + i) wide and
    /// shades from fromColor toward the scale's plusColor. Example: size 100 with offset 2 gives
    /// rings 200, 300 and 400 wide.
    /// </summary>
    public void AssignScale(ScaleDefinition scaleDef, int scaleIndex) {
        var scaleGo = scaleCirclePrefab.Clone();
        scaleGo.transform.localPosition = Vector3.right * scaleIndex * CircleScaleSpan;
        scaleCircleDict[scaleDef] = scaleGo;

        for (var i = 0; i < Config.MAX_SCALE_VALUE; i++) {
            var scaleCircle = scaleCircleImagePrefab.Clone();
            scaleCircle.color = Color.Lerp(fromColor, scaleDef.plusColor, (float)i / Config.MAX_SCALE_VALUE);
            scaleCircle.transform.SetParent(scaleGo.transform);
            scaleCircle.transform.localPosition = Vector3.zero;
            scaleCircle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CircleScaleSize * (ThreatZeroSize+i));
            scaleCircle.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CircleScaleSize * (ThreatZeroSize+i));
            // Each new, larger ring becomes the first sibling, so the UI draws it behind the
            // smaller ones.
            scaleCircle.transform.SetAsFirstSibling();
        }
    }
}
