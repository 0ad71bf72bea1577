using System.Collections.Generic;
using UnityEngine;

// One section (tab) of the research tree: its tier pivots (one per research tier, holding the instances), the arrows
// between the instances, the locks of the tiers not unlocked yet, and the focus group of its instances.
// Its connections are made the first time it shows.
public class ResearchTreeSection : GameUIElement
{
    public RectTransform contentRectTr;
    public Transform instancesAnchorTr;
    public Transform arrowsAnchorTr;

    private ResearchHandler researchHandler;
    private readonly List<GameObject> tierPivots = new List<GameObject>();
    private readonly List<bool> tierHasContent = new List<bool>();
    private Ref<ResearchFocusGroup> focusGroup;
    private bool connectionsCreated;

    public int NTiers => tierPivots.Count;

    public ResearchFocusGroup FocusGroup
    {
        get
        {
            if (focusGroup.isNull) focusGroup.Set(GetComponentInChildren<ResearchFocusGroup>(true));
            return focusGroup.reference;
        }
    }

    public void Initialise(ResearchHandler researchHandler)
    {
        this.researchHandler = researchHandler;
    }

    public override void Show()
    {
        base.Show();
        if (!connectionsCreated)
        {
            connectionsCreated = true;
            Game.I.researchTree.TriggerConnectionsCreation(this);
        }
    }

    public void AddTier(GameObject tierPivotGO)
    {
        tierPivots.Add(tierPivotGO);
        tierHasContent.Add(tierPivotGO.activeSelf);
    }

    public GameObject GetTierPivot(int tierIndex)
    {
        return tierPivots[tierIndex];
    }

    public void Clear()
    {
        foreach (var pivot in tierPivots)
        {
            if (pivot != null) Destroy(pivot);
        }
        tierPivots.Clear();
        tierHasContent.Clear();
        for (int i = arrowsAnchorTr.childCount - 1; i >= 0; i--)
        {
            Destroy(arrowsAnchorTr.GetChild(i).gameObject);
        }
        connectionsCreated = false;
    }

    // Tiers beyond the first locked one stay hidden
    public void CheckTierHiding()
    {
        int maxShown = researchHandler.CurrentMaxUnlockedTier + 1;
        for (int i = 0; i < tierPivots.Count; i++)
        {
            tierPivots[i].SetActiveFast(tierHasContent[i] && i <= maxShown);
        }
    }

    // Locked tiers show their cover with what unlocks them
    public void CheckTierUnlocking()
    {
        for (int i = 0; i < tierPivots.Count; i++)
        {
            var pivot = tierPivots[i].GetComponent<ResearchTierPivot>();
            bool locked = !researchHandler.IsTierUnlocked(i);
            pivot.UnlockCover.SetActive(locked);
            pivot.UnlockCoverTextGo.SetActive(locked);
        }
    }

    public void CheckAutoShowChoices(bool skipOpen)
    {
        foreach (var rti in instancesAnchorTr.GetComponentsInChildren<ResearchTreeInstance_Tree>())
        {
            if (rti.ShouldAutoShowChoice(skipOpen))
            {
                rti.StartCoroutine(rti.ShowChoiceCO());
                return;
            }
        }
    }

    // The arrows lie over the same area as the instances, behind them
    public void FixArrowsAnchoring()
    {
        var arrowsRect = arrowsAnchorTr as RectTransform;
        var instancesRect = instancesAnchorTr as RectTransform;
        if (arrowsRect != null && instancesRect != null)
        {
            arrowsRect.anchorMin = instancesRect.anchorMin;
            arrowsRect.anchorMax = instancesRect.anchorMax;
            arrowsRect.pivot = instancesRect.pivot;
            arrowsRect.sizeDelta = instancesRect.sizeDelta;
            arrowsRect.anchoredPosition = instancesRect.anchoredPosition;
        }
        arrowsAnchorTr.SetSiblingIndex(instancesAnchorTr.GetSiblingIndex());
    }
}
