/*
 * Runs the elder picker on the new-game screen. The first OnEnable initialises it: child items are
 * bound to elders by position, the CreatureSelectionInstanceUI slots are collected from the
 * parent, a refresh is subscribed to cheat unlocks, and the first unlocked elder is selected.
 * Every selection goes through SelectElderItem, which stores the elder on the game's elder
 * handler, updates the selected index, refreshes the slots, tells the new-game panel and logs the
 * stored stats. OnPrevious and OnNext step through unlocked elders in a circle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIElderSelectionPanel : MonoBehaviour, IScrollElementUpDown
{
    private List<UIElderSelectionItem> uiItems;
    private List<ElderDefinition> allElders;
    private int selectedIndex;

    public ActionButton PrevButton;
    public ActionButton NextButton;

    public List<CreatureSelectionInstanceUI> ElderSelections;

    bool initialised;
    void Initialise()
    {
        if(initialised)
            return;
        initialised = true;

        allElders = Game.I.elderDefinitionHandler.GetAllElderDefinitions();
        
        uiItems = gameObject.GetComponentsInChildren<UIElderSelectionItem>().ToList();

        var i = 0;
        foreach (var uiItem in uiItems)
        {
            // Items are paired with elders by position, so there must be at least as many elders
            // as child items.
            uiItem.SetElderDef(allElders[i]);
            i++;
        }

        // For now, we need one selection per available elder
        // but we show only what's unlocked
        // all unselected sub items need to be disabled at some point.
        ElderSelections = transform.parent.GetComponentsInChildren<CreatureSelectionInstanceUI>(true).ToList();

        // This subscription is removed in OnDestroy, which unsubscribes only when initialisation
        // happened.
        TConfig.I.CheatConfig.onCheatUnlocked += RefreshElders;

        RefreshElders();
        
        SelectFirst();
    }

    int IndexOfElement(ElderDefinition def)
    {
        return allElders.IndexOf((def));
    }

    /// <summary>
    /// On the first enable, Initialise already refreshes, so RefreshElders runs twice in that case.
    /// </summary>
    void OnEnable()
    {
        if(!initialised)
            Initialise();

        RefreshElders();
    }

    void OnDestroy()
    {
        if(initialised)
            TConfig.I.CheatConfig.onCheatUnlocked -= RefreshElders;
    }

    public void RefreshElders()
    {
        // 1 - fill everything that exists
        var i = 0;
        // Slot i shows elder i, so ElderSelections needs at least as many entries as allElders.
        for (i = 0; i < allElders.Count; i++)
        {
            var elderDef = allElders[i];

            ElderSelections[i].SetDefinition(elderDef);
            ElderSelections[i].uiPip.SetHinted(!elderDef.IsUnlocked());
            // elderDef is declared inside the loop, so each closure keeps its own elder, and the
            // unlock check runs again at click time.
            ElderSelections[i].GetComponentInChildren<ActionButton>().action = () =>
            {
                if(elderDef.IsUnlocked())
                    SelectElderItem(elderDef);
            };
            
            ElderSelections[i].GetComponentInChildren<ActionButton>().SetInteractable(elderDef.IsUnlocked());
        }

        // 2 - disable everything more
        for (var j = i; j < ElderSelections.Count; j++)
        {
            ElderSelections[j].SetActive(false);
        }
    }

    void SelectFirst()
    {
        // LINQ First throws InvalidOperationException if no elder is unlocked.
        SelectElderItem(allElders.First(x=>x.IsUnlocked()), immediate: true);
    }

    public void SelectElderItem(ElderDefinition def, bool immediate = false)
    {
        Game.I.elderDefinitionHandler.SetElderDefinition(def, selectAtNewGame: true);
        // IndexOf gives -1 for a definition not in allElders.
        selectedIndex = IndexOfElement(def);

        RefreshElders();

        Game.I.cameraIntroController.newGamePanel.RefreshSelectedElder();

        // Looks for saved stats for this elder whose difficulty and mastery match the current
        // settings, then logs won/attempts, or 0/0 when none exist.
        var elderStatsForThisDef = Game.I.PlayerProfileData.saveData.ElderStatsList.FirstOrDefault(x => x.elderDefID == def.ID && MonoSingleton<DifficultyHandler>.II.CurrentDifficultyMatches((int) x.difficulty, x.mastery) );
        if (elderStatsForThisDef != null)
        {
            Debug.LogError($"[Elder Stats] for {def.name} at diff {elderStatsForThisDef.difficulty}-{elderStatsForThisDef.mastery}: {elderStatsForThisDef.nWon}/{elderStatsForThisDef.nAttempts}");
        }
        else
        {
            Debug.LogError($"[Elder Stats] for {def.name} at diff {MonoSingleton<DifficultyHandler>.II.GetCurrentDifficultyChoice()}-{MonoSingleton<DifficultyHandler>.II.CurrentMasteryLevel()}: {0}/{0}");
        }
    }

    public void OnPrevious() => OnDir(-1);
    public void OnNext() => OnDir(1);

    /// <summary>
    /// Steps in the given direction and wraps at both ends, e.g. with 4 elders, index 3 and +1 goes
    /// to 0. The search stops at the first unlocked elder. If only the current elder is unlocked,
    /// it wraps back to it and nothing changes. With selectedIndex -1 the loop does not run.
    /// </summary>
    void OnDir(int dir)
    {
        var initialIndex = selectedIndex;
        var newIndex = selectedIndex;
        
        // search
        while (newIndex >= 0 && newIndex < allElders.Count)
        {
            newIndex += dir;
            if(newIndex < 0)
                newIndex = allElders.Count-1;
            if(newIndex == allElders.Count)
                newIndex = 0;
            
            if(allElders[newIndex].IsUnlocked())
                break;
        }

        if (newIndex != initialIndex)
        {
            selectedIndex = newIndex;
            SelectElderItem(allElders[newIndex]);
        }
    }
}
