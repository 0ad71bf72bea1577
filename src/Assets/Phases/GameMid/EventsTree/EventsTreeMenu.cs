/*
 * Builds and animates a scrollable prophecy timeline that places past, active and upcoming event
 * predictions by turn, one column per scale. When the attached MessagePanel opens, HandlePanelOpen
 * runs Initialise once, rebuilds ProphecyPages from the sorted boss predictions, picks the page
 * holding the current day and calls UpdateValues. UpdateValues restricts drawing to a turn window
 * of that page and rebuilds turn lines, scale columns, season panels, prediction icons and
 * connecting lines from pooled UI objects. Vertical positions go through Mod (turn relative to the
 * page start) and then PadY (padding plus per-turn spacing). Coroutines drive the opening,
 * scrolling, reveal and exit animations, and page tabs switch pages by running UpdateValues again.
 */
using Cat.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventsTreeMenu : MonoBehaviour
{
    /// <summary>
    /// MessagePanel on the same GameObject, fetched in Awake. Its onOpen event drives
    /// HandlePanelOpen, and it is also used for the scroll tweens and for closing.
    /// </summary>
    MessagePanel panel;
    /// <summary>
    /// Maps each scale to its top timeline UI. It is refilled in UpdateValues before any icon is
    /// placed, because PlaceOnBranch reads a column's x position from it.
    /// </summary>
    Dictionary<ScaleDefinition, EventTreeTimelineTopUI> timelineTopDict = new Dictionary<ScaleDefinition, EventTreeTimelineTopUI>();
    /// <summary>
    /// Maps each prediction to its icon, for the current page only. The branching pass uses it to
    /// find a chained prediction's parent, and lookups go through SafeGet because parents outside
    /// the page have no entry.
    /// </summary>
    Dictionary<EventPrediction, EventTreeInstanceUI> instanceDict = new Dictionary<EventPrediction, EventTreeInstanceUI>();
    [NonSerialized]
    public List<EventTreeInstanceUI> instanceSequence = new List<EventTreeInstanceUI>();
    /// <summary>
    /// Chain colour is used for elbow lines between predictions of the same scale. Side-chain
    /// colour is used for direct lines that cross to another scale.
    /// </summary>
    public Color dotColorChain = Color.white;
    public Color dotColorSideChain = ColorHelper.Heather;
    public Color dotColorBranch = ColorHelper.DeepKoamaru;
    public Color dotColorFuture = ColorHelper.Heather;
    /// <summary>
    /// The first entry is the template. UpdateValues clones it whenever a page needs more turn
    /// lines, so the list only grows.
    /// </summary>
    public List<RectTransform> turnLines = new List<RectTransform>();
    public UIEventDetails eventDetailsUI => UIEventDetails.I;
    /// <summary>
    /// Rebuilt from scratch by GeneratePages each time the panel opens.
    /// </summary>
    public List<ProphecyPage> ProphecyPages = new List<ProphecyPage>();

    /// <summary>
    /// A span of turns covered by one prophecy tab. Consecutive pages share one turn, because each
    /// new page starts at the previous page's EndTurn minus 1.
    /// </summary>
    public class ProphecyPage
    {
        public int StartTurn;
        public int EndTurn;
        /// <summary>
        /// For example, StartTurn 0 and EndTurn 11 give 11 turns.
        /// </summary>
        public int Turns => EndTurn - StartTurn;
    }

    public bool ShowValueHistory;
    public bool ShowWeatherBars;
    public ScrollRect scrollRect;
    public RectTransform contentUI;
    public RectTransform bgPastUI;
    public RectTransform bgOldDaysUI;
    public EventTreeInstanceUI instancePrefab;
    public EventTreeSeasonPanelUI seasonPrefab;
    public EventTreeTimelineBotUI timelineBotPrefab;
    public EventTreeTimelineTopUI timelineTopPrefab;
    public EventTreeTimelineOutUI timelineOutPrefab;
    public Image flowBarPrefab;
    public UIDottedLine dottedLineUiPrefab;
    public Sprite bigDotSprite;
    /// <summary>
    /// Duration in seconds of AnimatedOpenCO. Its progress advances by deltaTime divided by this
    /// value.
    /// </summary>
    public float OpenPeriod = 1;
    /// <summary>
    /// Width in pixels of a flow bar whose normalised value is 1.
    /// </summary>
    public int flowBarMaxWidth = 64;
    /// <summary>
    /// Horizontal distance between scale columns. It is also the width given to each column.
    /// </summary>
    public int xBalanceSpan = 128;
    /// <summary>
    /// Empty turns added before turn zero by PadY, so the first turns are not flush with the top.
    /// </summary>
    public int startPaddingTurns = 2;
    public RectTransform currentDayLineUI;
    public TurnUI currentDayTurnUI;
    public RectTransform[] yearLines;
    public RectTransform apocalypseLineUI;
    /// <summary>
    /// Added to the bottom edge of both mist rects after PadY.
    /// </summary>
    public float MistOffsetY;
    public RectTransform mistUI;
    public RectTransform apocMistUI;
    /// <summary>
    /// Created from their prefabs in Initialise. Each refresh calls FreeAll and then Take, so
    /// objects are reused instead of being destroyed.
    /// </summary>
    PooledList<EventTreeSeasonPanelUI> seasonList;
    PooledList<EventTreeInstanceUI> instanceList;
    PooledList<EventTreeTimelineBotUI> timelineBotList;
    PooledList<EventTreeTimelineTopUI> timelineTopList;
    PooledList<EventTreeTimelineOutUI> timelineOutList;
    PooledList<Image> flowBarList;
    PooledList<UIDottedLine> dottedLinesList;
    /// <summary>
    /// Stays true until the first UpdateValues finishes. Lines taken during that first pass get an
    /// xOffset of 60.
    /// </summary>
    private bool firstUpdate = true;
    /// <summary>
    /// When true, every tab that has a page is enabled, even if its start turn has not been reached
    /// yet.
    /// </summary>
    public bool ShowAllPages = true;
    /// <summary>
    /// Extra turns added to the window in limited-vision mode. The turn lines in these trailing
    /// turns are hidden.
    /// </summary>
    private int offsetTurnsShown = 5;
    /// <summary>
    /// Pixels per turn. PadY doubles it at the slowest game speed, but flow bar, season and
    /// background heights multiply by it directly.
    /// </summary>
    public float ySpanPerTurn;
    public ValuedIconListUI branchingListUI;
    public ValuedTraitListUI elderTraitsUI;
    public ValuedIconListUI eventTagsStatusUI;
    public UIPanel elderTraitsPanel;
    public UIPanel branchingListPanel;
    public TabButtonsGroup tabGroup;
    public TabButtonsGroup tabGroupPages;
    public TabButton elderTraitsButton;

    public RectTransform PivotAll;
    public AnimationCurve OpenCurve;
    public RectTransform InnerTabGroupParent;
    /// <summary>
    /// Number of horizontal lanes around a scale column. The middle lane is MaxBranches / 2, which
    /// is 2 when there are 5 lanes.
    /// </summary>
    public int MaxBranches = 5;
    private Dictionary<string, BranchTag> branchIndices = new Dictionary<string, BranchTag>();
    private class BranchTag { public int index; }
    /// <summary>
    /// Half-range of the random horizontal jitter added to each icon.
    /// </summary>
    public int xRandomOffset = 32;
    public int dottedLineOffsetX = -10;
    /// <summary>
    /// Horizontal distance between neighbouring lanes.
    /// </summary>
    public int xPathOffset = 24;
    public int blindInstancesSpanX = 50;
    public int focusOnProphecyOffset = -4;
    public Transform scrollTop;
    private bool initialised = false;
    static bool LOG_PROPHECY_PAGES = false;
    public int centerAtCurrentDayOffset = 0;
    /// <summary>
    /// Recreated and seeded from the game's seed on every UpdateValues. The jitter sequence
    /// therefore repeats as long as PlaceOnBranch is called in the same order.
    /// </summary>
    private CRandom selfRandom;
    /// <summary>
    /// Visible turn window used by InPage, InPastPage and InFuturePage. turnsToShow also sets the
    /// content height.
    /// </summary>
    private int turnStartShow;
    private int turnEndShow;
    private int turnsToShow;
    /// <summary>
    /// Filled lazily from a child at the end of UpdateValues and pushed onto the input stack.
    /// AnimateExitCO releases it.
    /// </summary>
    private Ref<EventsTreeFocusGroup> focusGroup;
    private EventTreeInstanceUI chosenInstance;
    public CloseMessageMenuButton closeButton;
    /// <summary>
    /// Index into ProphecyPages. CurrentPage clamps it to the last page.
    /// </summary>
    private int pageIndex;

    /// <summary>
    /// Integer division. For example, day 25 with TurnsBeforeFirstBoss 10 gives page 2.
    /// </summary>
    public static int CurrentProphecyPage => Game.CurrentDay / GConfig.I.TurnsBeforeFirstBoss;

    ProphecyPage CurrentPage
    {
        get
        {
            // An index past the end reads the last page. For example, pageIndex 4 with 3 pages
            // reads index 2.
            int iIndex = Mathf.Min(pageIndex, ProphecyPages.Count - 1);
            return ProphecyPages[iIndex];
        }
    }
    /// <summary>
    /// Returns the first page whose EndTurn minus 2 is at least the day, or null when the day is
    /// past every page. With pages [0,11] and [10,21], day 9 maps to the first page and day 10 to
    /// the second.
    /// </summary>
    private ProphecyPage PageForDay(int day)
    {
        for (int i = 0; i < ProphecyPages.Count; i++)
        {
            ProphecyPage page = ProphecyPages[i];
            if (day <= page.EndTurn - 2)
            {
                return page;
            }
        }
        return null;
    }
    /// <summary>
    /// Gives -1 when the page is null or not in the list, which HandlePanelOpen handles.
    /// </summary>
    int IndexOfPage(ProphecyPage page)
    {
        return ProphecyPages.IndexOf(page);
    }

    void Awake()
    {
        // Subscribing here means every open of the panel rebuilds and refreshes the timeline.
        panel = GetComponent<MessagePanel>();
        panel.onOpen += HandlePanelOpen;
    }

    /// <summary>
    /// Tab label for page numbers 1 to 20. Any other value gives "NONE". Initialise asks for 2 to
    /// 15.
    /// </summary>
    string ToRomanNumbers(int iPage)
    {
        switch (iPage)
        {
            case 1: return "I";
            case 2: return "II";
            case 3: return "III";
            case 4: return "IV";
            case 5: return "V";
            case 6: return "VI";
            case 7: return "VII";
            case 8: return "VIII";
            case 9: return "IX";
            case 10: return "X";
            case 11: return "XI";
            case 12: return "XII";
            case 13: return "XIII";
            case 14: return "XIV";
            case 15: return "XV";
            case 16: return "XVI";
            case 17: return "XVII";
            case 18: return "XVIII";
            case 19: return "XIX";
            case 20: return "XX";
            default: return "NONE";
        }
    }

    /// <summary>
    /// Tab 0 hides both side panels, tab 1 shows elder traits, and tab 2 shows the branching list.
    /// Any other index changes nothing.
    /// </summary>
    void HandleTabSelection(TabButton tabButton)
    {
        switch (tabButton.tabGroupIndex)
        {
            default: break;
            case 0:
                branchingListPanel.ToHidden(false);
                elderTraitsPanel.ToHidden(false);
                break;
            case 1:
                branchingListPanel.ToHidden(false);
                elderTraitsPanel.ToShown(false);
                break;
            case 2:
                branchingListPanel.ToShown(false);
                elderTraitsPanel.ToHidden(false);
                break;
        }
    }

    void HandlePanelOpen()
    {
        // Initialise must run before GeneratePages, because GeneratePages recolours a page tab by
        // index and those tabs are cloned in Initialise.
        Initialise();
        GeneratePages();

        int CurrentDay = Game.CurrentDay;
        pageIndex = IndexOfPage(PageForDay(CurrentDay));
        // Moves one page ahead when the next page was requested. For example, with 3 pages and
        // today on the last one, the index becomes 3, which equals Count and is pulled back below.
        if (showNextPageToo && pageIndex != -1)
        {
            pageIndex++;
        }
        // Always staring at last page if page went too far
        if (pageIndex == -1 || pageIndex == ProphecyPages.Count)
        {
            pageIndex = ProphecyPages.Count - 1;
        }
        // UpdateValues sizes the content before the animation starts, because the animation stops
        // once PivotAll reaches the content height.
        UpdateValues();
        StartCoroutine(AnimatedOpenCO());
    }

    /// <summary>
    /// Resets PivotAll to a height of 27, then tweens its vertical sizeDelta toward -60 along
    /// OpenCurve. startAt skips the early part of the curve, so page switches pass 0.3. The tween
    /// stops early, clamped to the content height, once PivotAll is at least that tall.
    /// </summary>
    IEnumerator AnimatedOpenCO(float startAt = 0f)
    {
        int end = -60;
        float t = startAt;
        PivotAll.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 27);

        // Read after the resize, so the tween starts from the sizeDelta that matches a height of
        // 27 under the current anchors.
        float start = PivotAll.sizeDelta.y;
        float period = OpenPeriod;

        while (t < 1f)
        {
            t += Time.deltaTime / period;
            float fCurves = OpenCurve.Evaluate(t);
            // LerpUnclamped lets an OpenCurve that goes above 1 or below 0 overshoot the end
            // value.
            float val = Mathf.LerpUnclamped(start, end, fCurves);

            PivotAll.sizeDelta = new Vector2(PivotAll.sizeDelta.x, val);
            if (PivotAll.rect.height >= scrollRect.content.rect.height)
            {
                PivotAll.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scrollRect.content.rect.height);
                yield break;
            }
            yield return null;
        }
        // Only reached when the content-height clamp never triggered, so the size lands exactly on
        // the end value.
        PivotAll.sizeDelta = new Vector2(PivotAll.sizeDelta.x, end);

    }

    public void Update()
    {
        // Debug shortcut: Y replays the scroll-up animation with icons popping in.
        if (Config.DEBUG_KEYS && Input.GetKeyDown(KeyCode.Y))
        {
            StartCoroutine(AnimateUpCO(true));
        }
    }
    /// <summary>
    /// Creates one page per non-apocalyptic boss prediction, in order of arrival, and each page
    /// ends one turn after its boss arrives. With bosses at 10 and 20 the pages are [0,11] and
    /// [10,21], and the apocalypse page is [20, 20 + apocalypse turns].
    /// </summary>
    public void GeneratePages()
    {
        ProphecyPages.Clear();
        int iStartTurn = 0;

        // Add Pre-APOC Pages
        List<EventPrediction> rSortedPredictions = Game.I.eventController.AllPredictions.ToList();
        // Sorting is required because each page starts from the end of the page before it.
        rSortedPredictions.SortBy(x => x.PredictedArrivalTurn);

        for (int i = 0; i < rSortedPredictions.Count; i++)
        {
            EventPrediction prediciton = rSortedPredictions[i];
            if (prediciton.Boss && !prediciton.apocaliptic)
            {
                var page = new ProphecyPage
                {
                    StartTurn = iStartTurn,
                    EndTurn = prediciton.PredictedArrivalTurn + 1
                };
                iStartTurn = page.EndTurn - 1;
                ProphecyPages.Add(page);
                if (LOG_PROPHECY_PAGES)
                {
                    Debug.LogError($"Added PROPHECY PAGE {ProphecyPages.Count} with boss {prediciton.GetAvailableName()} from {page.StartTurn} to {page.EndTurn} duration {page.Turns}");
                }
            }
        }

        // Add APOC Page (unless we're in Santa APOC)
        if (!Game.ElderH.IsCurrent(ElderID.Santa))
        {
            var apocPage = new ProphecyPage
            {
                StartTurn = iStartTurn,
                EndTurn = iStartTurn + AddedActualTurnsForApocalypse
            };
            ProphecyPages.Add(apocPage);
            // The tab at the apocalypse page's index is tinted red with black text. This relies on
            // Initialise having created enough tabs.
            var tg = tabGroupPages.buttons[ProphecyPages.Count - 1];
            tg.GetComponent<Image>().color = Color.red;
            var text = tg.GetComponentInChildren<TextMeshProUGUI>();
            text.color = Color.black;
            if (LOG_PROPHECY_PAGES)
            {
                Debug.LogError($"Added APOC PROPHECY PAGE {ProphecyPages.Count} from {apocPage.StartTurn} to {apocPage.EndTurn} duration {apocPage.Turns}");
            }
        }
    }

    /// <summary>
    /// Runs its body only once, guarded by the initialised flag. It wires up both tab groups,
    /// clones the page tabs and creates every pool. The prefabs are deactivated so the templates
    /// themselves stay hidden.
    /// </summary>
    public void Initialise()
    {
        if (initialised)
        {
            return;
        }
        initialised = true;
        tabGroup.onTabSelection += HandleTabSelection;
        tabGroup.Initialise();

        tabGroupPages.onTabSelection += HandlePageSelection;
        // Makes 14 copies of the selected page tab, with tabGroupIndex 1 to 14 and labels II to
        // XV.
        for (int max = 15, i = 1; i < max; i++)
        {
            GameObject newButton = Instantiate(tabGroupPages.currentSelection.gameObject);
            newButton.transform.AssignParent(tabGroupPages.currentSelection.gameObject.transform.parent);
            newButton.GetComponent<TabButton>().tabGroupIndex = i;
            newButton.GetComponentInChildren<TextMeshProUGUI>().text = ToRomanNumbers(i + 1);
            // Copies the template's rotation so the clones keep its tilt.
            newButton.transform.localEulerAngles = tabGroupPages.currentSelection.gameObject.transform.localEulerAngles;
        }
        tabGroupPages.Initialise();

        // The elder traits tab is only available when prophecy powers are enabled in the config.
        elderTraitsButton.SetActive(GConfig.I.EnableProphecyPowers);
        eventDetailsUI.gameObject.SetActive(false);
        instanceList = new PooledList<EventTreeInstanceUI>(instancePrefab);
        instancePrefab.gameObject.SetActive(false);
        seasonList = new PooledList<EventTreeSeasonPanelUI>(seasonPrefab);
        seasonPrefab.gameObject.SetActive(false);
        timelineBotList = new PooledList<EventTreeTimelineBotUI>(timelineBotPrefab);
        timelineBotPrefab.gameObject.SetActive(false);
        timelineTopList = new PooledList<EventTreeTimelineTopUI>(timelineTopPrefab);
        timelineTopPrefab.gameObject.SetActive(false);
        timelineOutList = new PooledList<EventTreeTimelineOutUI>(timelineOutPrefab);
        timelineOutPrefab.gameObject.SetActive(false);
        flowBarList = new PooledList<Image>(flowBarPrefab);
        flowBarPrefab.gameObject.SetActive(false);
        dottedLinesList = new PooledList<UIDottedLine>(dottedLineUiPrefab);
        dottedLineUiPrefab.gameObject.SetActive(false);

        Game.I.GameIsStarted();
    }

    /// <summary>
    /// Converts a turn offset into a y distance: (startPaddingTurns + v) × ySpanPerTurn × factor.
    /// The factor is 2 at the slowest speed. For example, padding 2, v 3 and span 20 give 100 at
    /// normal speed and 200 at the slowest speed.
    /// </summary>
    float PadY(float v)
    {
        float fYSpanPerTurn = 1;
        if (MonoSingleton<GameSpeedHandler>.II.CurrentSpeedChoice <= GameSpeedChoice.SLOWEST)
        {
            fYSpanPerTurn = 2f; //if slow speed, show twice as much per turn so things are less crammed in.
        }
        return (startPaddingTurns + v) * ySpanPerTurn * fYSpanPerTurn;
    }

    /// <summary>
    /// Rebuilds the whole view in a fixed order: window, turn lines, scale columns, seasons, icons,
    /// branch lanes and lines, mist, scroll and focus. Columns must come before icons because
    /// placement reads timelineTopDict. Nothing is drawn until the game reports that it has
    /// started.
    /// </summary>
    private void UpdateValues()
    {
        if (!Game.I.GameIsStarted())
        {
            return;
        }

        // Reseeding here gives the same jitter on every refresh for the same placement order.
        selfRandom = new CRandom();
        selfRandom.Initialize(Game.I.cRandom.Seed);

        int CurrentDay = Game.CurrentDay;
        // The default mist position is PredictionTurns ahead of today. Limited-vision mode resets
        // it to today.
        int bossDay = CurrentDay + GConfig.PredictionTurns;
        int nTurns = YearController.TotalTurns;
        // Without limited vision, the window covers the whole year plus the apocalypse period.
        turnsToShow = nTurns + AddedActualTurnsForApocalypse;
        turnStartShow = 0;
        turnEndShow = turnsToShow;

        int apocStartTurn = GConfig.I.TurnApocalypseForcefullyStarts;
        // Limits the window to the current page plus offsetTurnsShown. For page [10,21] with an
        // offset of 5, the window starts at 10, ends at 21, and turnsToShow is 16.
        if (GConfig.I.LimitVisionToBoss)
        {
            turnStartShow = CurrentPage.StartTurn;
            turnEndShow = CurrentPage.EndTurn;
            turnsToShow = CurrentPage.Turns;
            turnsToShow += offsetTurnsShown;
            bossDay = CurrentDay;
            int iMaxPages = MaxPages(showNextPageToo);
            // Tabs past MaxPages are hidden. The others are shown once today has reached their
            // page start, or always when any show-all flag is set.
            for (int i = 0; i < tabGroupPages.buttons.Count; i++)
            {
                TabButton tabButton = tabGroupPages.buttons[i];
                if (i >= iMaxPages)
                {
                    tabButton.SetActive(false);
                    continue;
                }
                tabButton.SetActive(i < ProphecyPages.Count && CurrentDay >= ProphecyPages[i].StartTurn);
                if (ShowAllPages || TConfig.I.ForceShowBalances || Game.I.playerGameDetails.saveData.showAllPages || Game.I.playerGameDetails.saveData.showAllPagesTabsOnly)
                {
                    tabButton.SetActive(i < ProphecyPages.Count);
                }
            }
            tabGroupPages.buttons[pageIndex].VisualSelect();
        }
        // The current-day marker is drawn only when today falls inside the window.
        if (InPage(CurrentDay))
        {
            currentDayLineUI.anchoredPosition = new Vector3(0f, PadY(Mod(CurrentDay)));
            currentDayTurnUI.SetDay(CurrentDay);
            currentDayLineUI.gameObject.SetActive(true);
        }
        else
        {
            currentDayLineUI.gameObject.SetActive(false);
        }
        if (InPage(apocStartTurn))
        {
            apocalypseLineUI.anchoredPosition = new Vector2(0f, PadY(Mod(apocStartTurn)));
            apocalypseLineUI.gameObject.SetActive(true);
        }
        else
        {
            apocalypseLineUI.gameObject.SetActive(false);
        }

        // One line per window turn, cloned from the template on demand. With start 10, turnsToShow
        // 16 and offset 5, turns 21 to 25 are hidden, because iTurn must stay below 10 + 16 - 5.
        for (int n = 0; n < turnsToShow; n++)
        {
            int iTurn;
            if (n >= turnLines.Count)
            {
                var turnLine = turnLines[0].gameObject.Clone();
                turnLine.transform.AssignParent(turnLines[0].transform.parent);
                turnLines.Add(turnLine.GetComponent<RectTransform>());
            }
            iTurn = turnStartShow + n;
            if (iTurn >= turnStartShow + turnsToShow - offsetTurnsShown)
            {
                turnLines[n].gameObject.SetActive(false);
            }
            else
            {
                turnLines[n].gameObject.SetActive(true);
            }
            var txt = turnLines[n].GetComponentInChildren<TextUI>();
            // Highlights every DaysBetweenFirstDestinyEvents-th day. With a value of 5, turns 4, 9
            // and 14 are highlighted, since iTurn + 1 must be a multiple of 5.
            txt.color = (iTurn + 1) % GConfig.I.DaysBetweenFirstDestinyEvents == 0 ? ColorHelper.Mandy : ColorHelper.Rope;
            // The label shows the day within its season, or the raw absolute turn when balances
            // are forced on.
            int iVisualDay = YearController.VisualDayInSeasonFromAbsDay(iTurn);
            txt.Text = iVisualDay.ToString();
            if (TConfig.I.ForceShowBalances)
            {
                txt.Text = iTurn.ToString();
            }
            turnLines[n].anchoredPosition = new Vector2(0f, PadY(Mod(iTurn)));
        }

        // Keeps the current-day line drawn above any turn lines cloned after it.
        currentDayLineUI.SetAsLastSibling();

        timelineTopDict.Clear();
        timelineBotList.FreeAll();
        timelineTopList.FreeAll();
        timelineOutList.FreeAll();
        flowBarList.FreeAll();
        ScalesHandler scalesH = Game.I.scalesHandler;
        // Columns are laid out as if there were iNb = 4 of them, centred. j is the column slot.
        // The cold scale undoes its increment, so it shares the previous slot instead of taking a
        // new one.
        int iNb = 4;
        ClassImageUI[] aScaleImgUI = scrollTop.GetComponentsInChildren<ClassImageUI>(true);
        int j = -1;
        for (int i = 0; i < scalesH.AllBalances.Count; i++)
        {
            ScaleBalance scaleBalance = scalesH.AllBalances[i];
            j++;
            if (scaleBalance.scale == Game.I.eventController.ColdClass.scale) // skip cold element from flow display
            {
                j--;
            }
            EventTreeTimelineBotUI timelineBot = timelineBotList.Take();
            EventTreeTimelineTopUI timelineTop = timelineTopList.Take();
            EventTreeTimelineOutUI timelineOut = timelineOutList.Take();
            // Bottom timelines are hidden from slot Count - 2 onward. For example, with 5
            // balances, slots 3 and above are hidden.
            bool bHideIt = j >= scalesH.AllBalances.Count - 2;
            timelineBot.gameObject.SetActive(!bHideIt);
            timelineBot.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, PadY(turnsToShow));
            timelineTop.gameObject.SetActive(false);
            Rect outParentRect = (timelineOut.transform.parent as RectTransform).rect;
            // The column centre offset from the middle is span × (j + 0.5 - 2). With width 600 and
            // span 128, slot 0 sits at 108 and slot 3 at 492.
            float xBalance = outParentRect.width / 2f + xBalanceSpan * (j + 0.5f - iNb / 2f);
            timelineBot.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xBalanceSpan);
            timelineOut.RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xBalanceSpan);
            timelineBot.transform.localPosition = new Vector3(xBalance, PadY(startPaddingTurns / 2));
            timelineTop.transform.localPosition = new Vector3(xBalance, 0f);
            timelineOut.transform.localPosition = new Vector3(xBalance, 0f);
            // The header image is picked by balance index i, not by slot j.
            timelineOut.SetScale(scaleBalance, aScaleImgUI[i]);
            // The outer column is shown only for scales that are visible and not destroyed.
            timelineOut.SetActive(scaleBalance.saveData.Visible && !scaleBalance.saveData.Destroyed);
            timelineTopDict[scaleBalance.scale] = timelineTop;
            timelineOut.scaleNowUI.transform.localPosition = new Vector3(0f, PadY(turnsToShow), 0f);
            timelineTop.futureFlowUI.transform.localPosition = new Vector3(0f, PadY(bossDay - .5f), 0f);

            // Shows the next flow change as a range of ±5 days, with the lower end floored at 0,
            // or as "50+" once it is 50 or more days away. For example, 12 days gives "7-17" and 3
            // days gives "0-8".
            int iDaysToNextFlow = Game.I.eventController.DayAtNextFlowChange(scaleBalance.scale) - CurrentDay;
            int iApproximation = 5;
            int iCeiling = 50;
            int from = Mathf.Max(0, iDaysToNextFlow - iApproximation);
            int to = Mathf.Max(0, iDaysToNextFlow + iApproximation);

            if (iDaysToNextFlow >= iCeiling)
            {
                timelineTop.futureFlowValueUI.Text = $"{iCeiling}+";
                timelineTop.futureFlowUI.GetOrAddComponent<OhTooltip>().text = LocalizationEngine.GetText("ui_prophecy_nextflow_later", iCeiling.ToString());

                timelineOut.futureFlowValueUI.Text = $"{iCeiling}+";
                timelineOut.futureFlowUI.GetOrAddComponent<OhTooltip>().text = LocalizationEngine.GetText("ui_prophecy_nextflow_later", iCeiling.ToString());
            }
            else
            {
                timelineTop.futureFlowValueUI.Text = $"{from}-{to}";
                timelineTop.futureFlowUI.GetOrAddComponent<OhTooltip>().text = LocalizationEngine.GetText("ui_prophecy_nextflow", from.ToString(), to.ToString());

                timelineOut.futureFlowValueUI.Text = $"{from}-{to}";
                timelineOut.futureFlowUI.GetOrAddComponent<OhTooltip>().text = LocalizationEngine.GetText("ui_prophecy_nextflow", from.ToString(), to.ToString());
            }
            timelineTop.futureFlowUI.SetActive(false);
            timelineOut.futureFlowUI.SetActive(false);

            int iDestiny = Game.I.eventController.DaysToNextDestiny(scaleBalance.scale);
            timelineOut.destinyUI.gameObject.SetActive(iDestiny > 0);
            timelineOut.destinyValueUI.Text = iDestiny.ToString();
            timelineOut.destinyUI.GetOrAddComponent<OhTooltip>().text = LocalizationEngine.GetText("ui_prophecy_nextdestiny", iDestiny.ToString());
            timelineOut.destinyUI.SetActive(false);

            // Compresses the recorded history into runs of equal value. Whenever the value
            // changes, a flow bar is emitted covering the previous run. At the last entry, the end
            // is pushed one further so the final entry is covered.
            if (ShowValueHistory)
            {
                List<float> lHistory = HistoryHelper.I.GetStatisticHistory(scaleBalance.scale);
                int historyStartDay = HistoryHelper.I.StartHistoryDay;
                if (lHistory != null)
                {
                    Debug.LogWarning($"History of {scaleBalance.scale} is {lHistory.Count} long");
                    int startRun = 0;
                    float prevVal = 0f;
                    for (int d = 0; d < lHistory.Count; d++)
                    {
                        if (lHistory[d] != prevVal || d == lHistory.Count - 1)
                        {
                            int end = d;
                            if (d == lHistory.Count - 1)
                            {
                                end++;
                            }
                            // The bar width scales with the absolute value over MAX_SCALE_VALUE,
                            // and the colour is the threat colour at that value.
                            float normVal = Mathf.Abs(prevVal) / Config.MAX_SCALE_VALUE;
                            AddFlowBar(xBalance, historyStartDay + startRun, end - startRun, normVal, scaleBalance.ThreatColorAt((int)prevVal));
                            Debug.LogWarning($"Added flow bar from {startRun} to {end} with value {prevVal}");
                            prevVal = lHistory[d];
                            startRun = d;
                        }
                    }
                }
            }

            if (ShowValueHistory)
            {
                // Projects the current value as one bar from today to turnsToShow.
                float size = turnsToShow - CurrentDay;
                AddFlowBar(xBalance, CurrentDay, size, scaleBalance.NormalizedScaleValue, scaleBalance.ThreatColor);
            }
        }

        // Walks the enabled season periods, accumulating start turns, and draws a panel for each
        // season that overlaps the window. Each panel is clipped at whichever edge of the window
        // it crosses.
        seasonList.FreeAll();
        contentUI.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, PadY(turnsToShow));
        {
            int nTotalTurns = 0;
            for (int iPeriod = 0; iPeriod < YearController.I.SeasonSequence.Periods.Length; iPeriod++)
            {
                SeasonPeriod period = YearController.I.SeasonSequence.Periods[iPeriod];
                if (!period.Disabled)
                {
                    Season season = period.Season;
                    int startSeasonTurn = nTotalTurns;
                    int seasonTurns = period.ActualTurns;
                    int endSeasonTurn = startSeasonTurn + seasonTurns;
                    if (InPage(startSeasonTurn) && InPage(endSeasonTurn))
                    {
                        AddSeason(season, startSeasonTurn, seasonTurns);
                    }
                    else if (InPage(startSeasonTurn))
                    {
                        // The season starts inside the window but ends after it, so it is given
                        // turnsToShow as its height to reach the bottom.
                        AddSeason(season, startSeasonTurn, turnsToShow);
                    }
                    else if (InPage(endSeasonTurn))
                    {
                        // The season started before the window and ends inside it, so it is drawn
                        // from the page start to the season's end.
                        AddSeason(season, CurrentPage.StartTurn, endSeasonTurn - CurrentPage.StartTurn);
                    }
                    else if (InPastPage(startSeasonTurn) && InFuturePage(endSeasonTurn))
                    {
                        // The season covers the entire window.
                        AddSeason(season, CurrentPage.StartTurn, turnsToShow);
                    }
                    nTotalTurns += seasonTurns;
                }
            }
        }
        if (InPage(apocStartTurn))
        {
            AddSeason(Season.APOCALYPSE, apocStartTurn, AddedActualTurnsForApocalypse);
        }
        // Icons are rebuilt from the past, active and next lists. Internal events are skipped only
        // in the first two lists. AddInstance drops any prediction outside the window.
        instanceList.FreeAll();
        instanceDict.Clear();
        dottedLinesList.FreeAll();

        branchIndices.Clear();
        instanceSequence.Clear();
        List<EventPrediction> lPast = Game.I.eventController.pastPredictionsList;
        for (int n = 0; n < lPast.Count; n++)
        {
            EventPrediction prediction = lPast[n];
            if (prediction.Event != null && prediction.Event.isInternal)
            {
                continue;
            }
            AddInstance(prediction);
        }
        List<EventPrediction> lActive = Game.I.eventController.activePredictionsList;
        for (int n = 0; n < lActive.Count; n++)
        {
            EventPrediction prediction = lActive[n];
            if (prediction.Event != null && prediction.Event.isInternal)
            {
                continue;
            }
            AddInstance(prediction);
        }

        List<EventPrediction> lNext = Game.I.eventController.nextPredictionsList;
        for (int n = 0; n < lNext.Count; n++)
        {
            EventPrediction prediction = lNext[n];
            AddInstance(prediction);
        }

        elderTraitsUI.AssignDynamicTraits(Game.I.elder.DynamicTraits);
        List<IconData> lBranches = Game.I.eventController.exclusiveTagsList.ConvertAll(x => new IconData(null, 0, false, x.branch));
        branchingListUI.AssignList(lBranches);
        List<IconData> lTags = new List<IconData>();
        foreach (ParameterizedTrait param in Game.I.eventController.RetrieveChanceAffectingTraits())
        {
            EventTrait eTrait = param.ActualEventTrait();
            if (eTrait != null)
            {
                // Lists each chance-affecting trait whose event trait resolves, with the trait's
                // probability bonus built into the localisation key.
                IconData data = new IconData(eTrait.SpecificIcon, 0, false, LocalizationEngine.GetText($"event_tag_{eTrait.eventTag} +{param.trait.ProbabilityBonus}00%"));
                lTags.Add(data);
            }
        }
        eventTagsStatusUI.AssignList(lTags);

        // Update branching from a prediction of another class
        for (int i = 0; i < instanceSequence.Count; i++)
        {

            // For a chained, defined prediction whose parent is on the page and that has no lane
            // yet, the code first tries the lane left of the parent. If another upcoming
            // prediction already uses that lane, it takes the lane to the right. The result is
            // clamped, and it moves off the parent's lane if the clamp landed on it. With 5 lanes:
            // parent 2 gives 1, or 3 if 1 is taken. Parent 0 gives 1. Parent 4 with lane 3 taken
            // gives 3.
            EventTreeInstanceUI instUI = instanceSequence[i];
            EventPrediction prediction = instUI.prediction;
            if (!prediction.IsUndefinedDestiny && prediction.ChainedFromPrediction != null)
            {
                EventTreeInstanceUI parentInstUI = instanceDict.SafeGet(prediction.ChainedFromPrediction);
                if (parentInstUI != null)
                {
                    if (instUI.branchIndex == -1)
                    {
                        int iNewOffset = 1;
                        int iBranch = parentInstUI.branchIndex;
                        {
                            iBranch = parentInstUI.branchIndex - iNewOffset;
                            foreach (var pred in Game.I.eventController.nextPredictionsList)
                            {
                                if (prediction != pred)
                                {
                                    if (instanceDict.ContainsKey(pred))
                                    {
                                        var pInstUI = instanceDict.SafeGet(pred);
                                        if (pInstUI.branchIndex == iBranch)
                                        {
                                            iBranch = parentInstUI.branchIndex + iNewOffset;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        iBranch = Mathf.Clamp(iBranch, 0, MaxBranches - 1);
                        if (iBranch == parentInstUI.branchIndex)
                        {
                            iBranch = parentInstUI.branchIndex + 1;
                        }
                        if (iBranch == MaxBranches)
                        {
                            iBranch = parentInstUI.branchIndex - 1;
                        }
                        instUI.branchIndex = iBranch;
                    }
                    PlaceOnBranch(instUI, instUI.branchIndex);
                }
            }
            else
            {
                // Unchained or undefined-destiny predictions go to the middle lane. Season events
                // are always forced there, while other natures keep any lane they already have.
                if (prediction.nature == EventNature.Season)
                {
                    instUI.branchIndex = MaxBranches / 2;
                    PlaceOnBranch(instUI, instUI.branchIndex);
                }
                else
                {
                    if (instUI.branchIndex == -1)
                    {
                        instUI.branchIndex = MaxBranches / 2;
                    }
                    PlaceOnBranch(instUI, instUI.branchIndex);
                }
            }

            // Branching lines
            if (prediction.ChainedFromPrediction != null)
            {
                EventTreeInstanceUI prevEventUI = instanceDict.SafeGet(prediction.ChainedFromPrediction);
                if (prevEventUI != null)
                {
                    // Same-scale links get an elbow line in the chain colour, with big dots for
                    // destiny events. Cross-scale links get a direct line in the side-chain
                    // colour.
                    bool inChain = prediction.ChainedFromPrediction.ScaleDef == prediction.ScaleDef;
                    if (inChain)
                    {
                        AddLine(prevEventUI.RectTr, instUI.RectTr, dotColorChain, prediction.Destiny ? bigDotSprite : null, UIDottedLine.LineType.Elbow);
                    }
                    else
                    {
                        AddLine(prevEventUI.RectTr, instUI.RectTr, dotColorSideChain, null, UIDottedLine.LineType.Direct);
                    }
                }
            }
        }

        // Places the mist bottom at the mist day when that day is inside the window, or at the top
        // when it lies before the window.
        if (InPage(bossDay))
        {
            mistUI.gameObject.SetActive(true);
            UIUtils.SetBottom(mistUI, PadY(Mod(bossDay)) + MistOffsetY);
        }
        else if (InPastPage(bossDay))
        {
            mistUI.gameObject.SetActive(true);
            UIUtils.SetBottom(mistUI, PadY(0) + MistOffsetY);
        }
        else if (InFuturePage(bossDay))
        {
            mistUI.gameObject.SetActive(false);
        }

        // The apocalypse mist sits BossPredictionTurns before the window end. On the last page it
        // moves up to the window start.
        apocMistUI.gameObject.SetActive(true);
        UIUtils.SetBottom(apocMistUI, PadY(Mod(turnEndShow - GConfig.BossPredictionTurns)) + MistOffsetY);
        if (pageIndex == ProphecyPages.Count - 1)
        {
            UIUtils.SetBottom(apocMistUI, PadY(Mod(turnStartShow)) + MistOffsetY);
        }
        mistUI.gameObject.SetActive(false);

        // Scrolls to today plus the configured offset. Clearing firstUpdate afterwards stops later
        // lines from getting the first-pass xOffset.
        SetContentPos(CurrentDay + centerAtCurrentDayOffset);
        firstUpdate = false;

        // True when today lies before the window's first turn, meaning the viewed page is ahead of
        // the current day.
        bool inPast = InPastPage(CurrentDay);

        // Icons start hidden during a scripted opening, so they can pop in later, and on pages
        // ahead of today. Otherwise their backgrounds are reset to native size.
        if (!TConfig.I.ForceShowBalances && (openedAutomatically || inPast)) // Don't reveal all events when showing old turns
        {
            HideAllInstances();
        }
        else
        {
            foreach (var instUI in instanceSequence)
            {
                instUI.circleBG.SetNativeSize();
            }
        }

        // Looked up once and cached. It is then attached to the scroll rect and focused so
        // controller input navigates the tree.
        if (focusGroup.isNull)
        {
            focusGroup.Set(GetComponentInChildren<EventsTreeFocusGroup>());
        }
        tabGroupPages.ControllerTabNavigationEnabled = true;
        focusGroup.reference.connectedScrollRect = scrollRect;
        StaticInput.AddToStackAndFocus(focusGroup.reference);
    }
    /// <summary>
    /// Counts enabled season periods minus one. It adds one for a requested next page and removes
    /// one for the Santa elder. For example, 5 enabled periods give 4, or 5 with the next page.
    /// </summary>
    int MaxPages(bool _showNextPageToo = false)
    {
        var nMaxPages = YearController.I.SeasonSequence.Periods.Count(x => !x.Disabled) - 1;
        if (_showNextPageToo)
        {
            nMaxPages++;
        }
        if (Game.ElderH.IsCurrent(ElderID.Santa))
        {
            nMaxPages--;
        }
        return nMaxPages;
    }
    /// <summary>
    /// A turn is in the window when it is above the start and at or below the end. Turn 0 is in
    /// only when the window starts at 0. With window [10,21], turn 10 is out and turns 11 to 21 are
    /// in.
    /// </summary>
    bool InPage(int turn)
    {
        if (turn == 0)
        {
            return turnStartShow == 0;
        }
        return turn > turnStartShow && turn <= turnEndShow;
    }
    /// <summary>
    /// The start turn itself, when above 0, counts as neither past nor in the page.
    /// </summary>
    bool InPastPage(int turn)
    {
        return turn < turnStartShow;
    }
    bool InFuturePage(int turn)
    {
        return turn > turnEndShow;
    }

    /// <summary>
    /// Sets an icon's x from its scale column, a fixed shift, random jitter and its lane, and its y
    /// half a turn above its arrival turn. Passed minor events use the Nature column with an extra
    /// shift. A negative lane or a passed prediction with no event leaves the icon where it is.
    /// Each call draws fresh jitter, so the later of the two placements per icon decides its x.
    /// </summary>
    void PlaceOnBranch(EventTreeInstanceUI ui, int branchIndex)
    {
        if (branchIndex < 0)
        {
            return;
        }
        int a = Mod(ui.prediction.PredictedArrivalTurn);
        if (ui.prediction.IsPassed() && ui.prediction.Event == null)
        {
            Debug.LogWarning("Trying to place passed prediction on branch while it has no event. Probably due to jump ahead. Skip!");
            return;
        }
        bool bIsPassedMinor = ui.prediction.IsPassed() && ui.prediction.IsMinor;
        float balanceX = timelineTopDict[ui.prediction.ScaleDef].GetComponent<RectTransform>().localPosition.x;
        if (bIsPassedMinor)
        {
            balanceX = timelineTopDict[Game.I.scalesHandler.GetScaleByName("Nature")].GetComponent<RectTransform>().localPosition.x;
        }
        balanceX -= 132f;
        if (bIsPassedMinor)
        {
            balanceX += 58f;
        }
        balanceX += selfRandom.Int(-xRandomOffset, xRandomOffset, true);
        // Lane offset from the centre. With 5 lanes and a spacing of 24, lane 2 moves 0, lane 0
        // moves -48 and lane 4 moves +48.
        float branchOffset = branchIndex - MaxBranches / 2f;
        float offsetX = branchOffset + 0.5f;
        balanceX += xPathOffset * offsetX;
        float periodsB = a - .5f;
        ui.GetComponent<RectTransform>().localPosition = new Vector3(balanceX, PadY(periodsB));
    }
    /// <summary>
    /// Turn relative to the current page start. For example, page start 10 and turn 14 give 4.
    /// </summary>
    int Mod(int turn)
    {
        return turn - CurrentPage.StartTurn;
    }
    /// <summary>
    /// Takes a pooled dotted line and draws it between two icons. The xOffset of 60 is applied only
    /// during the first refresh.
    /// </summary>
    UIDottedLine AddLine(RectTransform ui1, RectTransform ui2, Color color, Sprite dotSprite = null, UIDottedLine.LineType lineType = UIDottedLine.LineType.Elbow, bool animated = false)
    {
        UIDottedLine line = dottedLinesList.Take();
        line.gameObject.SetActive(true);
        line.lineType = lineType;
        if (firstUpdate)
        {
            line.xOffset = 60;
        }
        line.CreateLine(ui1, ui2, color, dotSprite, animated);
        return line;
    }

    /// <summary>
    /// Positions a bar at PadY(startDay). Its height is size × ySpanPerTurn and its width is
    /// normalValue × flowBarMaxWidth. For example, 0.5 × 64 gives 32.
    /// </summary>
    void AddFlowBar(float xBalance, int startDay, float size, float normalValue, Color color)
    {
        var flowBar = flowBarList.Take();
        flowBar.gameObject.SetActive(true);
        flowBar.rectTransform.localPosition = new Vector3(xBalance, PadY(startDay), 0f);
        flowBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (size * ySpanPerTurn));
        flowBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, normalValue * flowBarMaxWidth);
        flowBar.color = color;
    }

    /// <summary>
    /// A season starting at turn 0 is extended 10 turns upward so it also fills the top padding.
    /// For example, start 0 with 10 days sits at PadY(-10.5) and is 20 turns tall.
    /// </summary>
    void AddSeason(Season season, int startSeasonDay, int seasonDays)
    {
        EventTreeSeasonPanelUI panelUI = seasonList.Take();
        panelUI.gameObject.SetActive(true);
        panelUI.SetSeason(season);
        RectTransform rect = panelUI.RectTr;
        int offset = startSeasonDay == 0 ? 10 : 0;
        rect.anchoredPosition = new Vector3(0f, PadY(Mod(startSeasonDay) - .5f - offset));
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (seasonDays + offset) * ySpanPerTurn);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (rect.transform.parent as RectTransform).rect.width);
    }

    /// <summary>
    /// Returns null for predictions outside the window. Otherwise it sets up a pooled icon, places
    /// it on its current lane and registers it in both the map and the sequence.
    /// </summary>
    EventTreeInstanceUI AddInstance(EventPrediction prediction)
    {
        if (!InPage(prediction.PredictedArrivalTurn))
        {
            return null;
        }
        var time = instanceList.Take();
        time.SetActive(true);
        time.SetPrediction(prediction);
        time.tree = this;
        PlaceOnBranch(time, time.branchIndex);
        instanceDict[prediction] = time;
        instanceSequence.Add(time);

        // Passed weather events get a bar as tall as their duration, when weather bars are
        // enabled.
        if (prediction.IsPassed() && ShowWeatherBars && prediction.Event != null && prediction.Event.IsWeather())
        {
            time.weatherBar.gameObject.SetActive(true);
            time.weatherBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, prediction.TurnsDuration * ySpanPerTurn);
        }
        // Undefined destinies get a background spanning their vision turns, except for the None
        // and Season natures.
        if (prediction.IsUndefinedDestiny)
        {
            if (prediction.nature != EventNature.None && prediction.nature != EventNature.Season)
            {
                time.toBeBG.SetActive(true);
                time.toBeBG.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, prediction.VisionPredictionTurns * ySpanPerTurn);
            }
            else
            {
                time.toBeBG.SetActive(false);
            }
        }
        return time;
    }
    /// <summary>
    /// The apocalypse length is taken from the last season period's turns.
    /// </summary>
    private int AddedActualTurnsForApocalypse => YearController.I.SeasonSequence.Periods.Last().ActualTurns;


    public bool ShowNextPage { set => showNextPageToo = value; }

    /// <summary>
    /// Scripted opening. It hides the close button, opens the panel and scrolls to the top, then
    /// waits for the panel to stop moving. It optionally waits 2 seconds and hides the icons, then
    /// waits 2 more seconds. openedAutomatically stays true throughout, so a refresh during this
    /// time hides the icons.
    /// </summary>
    public IEnumerator AnimateEntranceCO(bool _showNextPageToo = true, bool _showAllPages = false, bool _popStuffIn = false)
    {
        if (!initialised)
        {
            Initialise();
        }
        openedAutomatically = true;
        showNextPageToo = _showNextPageToo;
        if (_showAllPages)
        {
            Game.I.playerGameDetails.saveData.showAllPages = true;
        }
        closeButton.gameObject.SetActive(false);
        MessagePanel panel = GetComponent<MessagePanel>();
        panel.OpenMenu(false);
        SetContentPos(0f);
        while (panel.IsMoving())
        {
            yield return null;
        }
        if (_popStuffIn)
        {
            yield return new WaitForSeconds(2f);
            HideAllInstances();
        }
        yield return new WaitForSeconds(2f);
        openedAutomatically = false;
    }

    private bool openedAutomatically;
    private bool showNextPageToo;

    /// <summary>
    /// Starts the pop-in without waiting on it, then waits the same period, so callers resume
    /// roughly when it finishes.
    /// </summary>
    public IEnumerator AnimatePopStuffIn()
    {
        float period = 2f;
        StartCoroutine(PopVisionsIn(period));
        yield return new WaitForSeconds(period);
    }
    /// <summary>
    /// Stores the tabs-only flag in the save data first, so later refreshes keep the tabs visible.
    /// </summary>
    public IEnumerator AnimateTabsAppearing()
    {
        Game.I.playerGameDetails.saveData.showAllPagesTabsOnly = true;
        float period = 2f;
        yield return StartCoroutine(PopTabsIn(period));
    }

    /// <summary>
    /// Scrolls from the top to the bottom over 1 second, eased. turnsToShow is captured at the
    /// start, so a refresh during the tween does not change the target.
    /// </summary>
    public IEnumerator AnimateUpCO(bool _popStuffIn = false)
    {
        float period = 1f;
        if (_popStuffIn)
        {
            HideAllInstances();
            StartCoroutine(PopVisionsIn(period));
        }
        int nTurnsToShow = turnsToShow;
        var curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        yield return panel.FromTo(period, f => SetContentPos(f * nTurnsToShow), curve);
    }

    private void HideAllInstances()
    {
        foreach (var instUI in instanceSequence)
        {
            instUI.Hide();
        }
    }
    private void ShowAllInstances()
    {
        foreach (var instUI in instanceSequence)
        {
            instUI.Show();
        }
    }

    /// <summary>
    /// Reveals icons one at a time in order of world y, lowest first, spacing them evenly over the
    /// period. For example, 8 icons over 2 seconds gives 0.25 seconds each. With no icons the loop
    /// does nothing.
    /// </summary>
    IEnumerator PopVisionsIn(float period)
    {
        float delay = period / instanceSequence.Count;
        var ordered = instanceSequence.ToList();
        ordered.SortBy((x) => x.transform.position.y);
        foreach (var instUI in ordered)
        {
            instUI.Show();
            instUI.SquashIt(instUI.iconUI, instUI.circleBG);
            yield return new WaitForSeconds(delay);
            instUI.circleBG.SetNativeSize();
        }
    }

    /// <summary>
    /// Reveals the first MaxPages() tabs evenly over the period.
    /// </summary>
    IEnumerator PopTabsIn(float period)
    {
        var buttons = tabGroupPages.buttons;
        buttons = buttons.GetRange(0, MaxPages());
        float delay = period / buttons.Count;
        foreach (var button in buttons)
        {
            button.Show();
            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// Scrolls from the bottom back to the top over 2 seconds, then pauses for 1 second.
    /// </summary>
    public IEnumerator AnimateDownCO()
    {
        int nTurnsToShow = turnsToShow;
        var curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        yield return panel.FromTo(2f, f => SetContentPos((1f - f) * nTurnsToShow), curve);
        yield return new WaitForSeconds(1f);
    }

    public void AllowExit()
    {
        closeButton.gameObject.SetActive(true);
        showNextPageToo = false;
    }

    /// <summary>
    /// Closes the panel and waits for it to stop moving. It then restores the close button and
    /// resets the flags. Input focus returns to the previous stack entry, or focus on the tree is
    /// force-stopped if there is none.
    /// </summary>
    public IEnumerator AnimateExitCO()
    {
        panel.CloseMessage(false);
        while (panel.IsMoving())
        {
            yield return null;
        }
        closeButton.gameObject.SetActive(true);
        showNextPageToo = false;
        tabGroupPages.ControllerTabNavigationEnabled = false;
        if (!StaticInput.RevertToLastInStack())
        {
            StaticInput.ForceInGameStopFocusOn(focusGroup.reference);
        }
    }

    /// <summary>
    /// The content y is -PadY(v), clamped so it never goes above 0. For example, with padding 2, v
    /// = -3 would give a positive y, so it becomes 0.
    /// </summary>
    void SetContentPos(float v)
    {
        UIUtils.SetPosY(contentUI, -PadY(v));
        if (contentUI.anchoredPosition.y > 0)
        {
            UIUtils.SetPosY(contentUI, 0f);
        }
    }

    EventTreeInstanceUI NextUndefinedDestiny()
    {
        // These searches scan instanceSequence in insertion order, so "next" and "last" follow
        // that order, not arrival turn.
        return instanceSequence.FirstOrDefault(x => x.prediction.IsUndefinedDestiny);
    }

    EventTreeInstanceUI NextUndefinedDestinyOfClass(EventClass eClass)
    {
        return instanceSequence.FirstOrDefault(x => x.prediction.eventClass == eClass && x.prediction.IsUndefinedDestiny);
    }

    EventTreeInstanceUI LastDefinedDestinyOfClass(EventClass eClass)
    {
        return instanceSequence.LastOrDefault(x => x.prediction.eventClass == eClass && x.prediction.IsDefinedDestiny);
    }

    /// <summary>
    /// Switches to the chosen page and replays the open animation from 30% along.
    /// </summary>
    void HandlePageSelection(TabButton tabButton)
    {
        SetPage(tabButton.tabGroupIndex);
        StartCoroutine(AnimatedOpenCO(.3f));
    }

    void SetPage(int page)
    {
        pageIndex = page;
        UpdateValues();
    }
}
