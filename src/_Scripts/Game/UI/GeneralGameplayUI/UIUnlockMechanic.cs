/*
 * Shows one mechanic in the unlock menu and unlocks it. Assign stores the definition and its
 * position, and Reinit fills the title, icon, button action and list of unlocked items, then
 * RefreshPoints sets the cost and whether the button works. The button, or the main controller
 * button on the focused row, calls TryUnlock. Its coroutine unlocks the mechanic, rebuilds the row
 * and research paths, takes the cost off the progression counter and refreshes the menu.
 */
using System.Collections;
using Cat.Localization;
using UnityEngine;
using UnityEngine.UI;


[HeaderMark("Meta (Band Element)", TColor.Orchis)]
public class UIUnlockMechanic : GameUIElement
{
    public ControllerIconUI UnlockControllerIconUI;
    public InfoContainerUI  UnlockItems;
    
    public ActionButton UnlockButton;

    public ValuedIconUI PointsCost;
    public TextUI       Title;
    public Image        Arrow;
    public Image        TypeIcon;

    public GameObject DemoLocked;
    
    public bool LINEAR_UNLOCK = true;
    public bool UNLOCK_CHOOSE_PATH = true;

    MechanicDefinition mechanicDef;
    private int order;
    private bool canBeUnlocked;

    public void Assign(MechanicDefinition mechanicDef, int order)
    {
        this.mechanicDef    = mechanicDef;
        this.order = order;
        
        Reinit();
    }

    void TryUnlock()
    {
        // Ignored while the unlocks menu is disappearing.
        if (UnlocksMenu.I.isDisappearing)
            return;
        StartCoroutine(UnlockCO());
    }

    public IEnumerator UnlockCO()
    {
        if (mechanicDef.IsUnlocked() == true)
            yield break;

        // Cheat shortcut: with RightShift held, it first unlocks every mechanic that has a nonzero
        // AutoSort lower than this one's and is not unlocked from the start, waiting on each. For
        // example, AutoSort 5 pulls in the mechanics sorted 1 to 4.
        if (TConfig.I.CheatModeOn && UnityEngine.Input.GetKey(KeyCode.RightShift))
        {
            var l = MonoSingleton<MechanicsHandler>.I.GetAllMechanicDefs();
            foreach (var md in l)
            {
                if (md.AutoSort != 0
                    && !md.unlockedFromStart 
                    && md.AutoSort < mechanicDef.AutoSort)
                {
                    yield return Game.I.unlocksHandler.UnlockMechanicAndItsDefs(md);
                }
            }
        }

        yield return Game.I.unlocksHandler.UnlockMechanicAndItsDefs(mechanicDef);
        
        Reinit();

        Game.I.researchHandler.RefreshPaths();
        
        // Points is read here, after the unlock; for example, a counter of 10 and a cost of 3 is
        // forced to 7.
        Game.I.PlayerProfileData.ForceProgressionCounter(Game.I.PlayerProfileData.CurrentProgressionCounter - this.Points, true);
        Game.I.UnlocksMenu.Refresh();
    }

    public int Points
    {
        get
        {
            if (mechanicDef.IsExactlyUniqueVersion())
                return 0;
            if (mechanicDef.UnlockingIconType == GameDefinitionType.ElderDefinition && TConfig.I.forceEldersLowCost)
                return 1;
            
            // Past the two fixed cases, each read also stores the cost in mechanicDef.Points. The
            // order is shifted by one, so order 1 asks ProgressionTargetPerUnlockForN for N = 0.
            mechanicDef.Points = Game.I.PlayerProfileData.ProgressionTargetPerUnlockForN(order - 1);
            return mechanicDef.Points;
        }
    }
    
    public void RefreshPoints()
    {
        // With LINEAR_UNLOCK on, only a mechanic whose AutoSort is at or below
        // MinLockedAutoSortValue passes, unless cheat mode is on. Low-cost elders always pass.
        bool checkUnlocking = !LINEAR_UNLOCK || mechanicDef.AutoSort <= Game.I.PlayerProfileData.MinLockedAutoSortValue || TConfig.I.CheatModeOn;
        
        if (mechanicDef.UnlockingIconType == GameDefinitionType.ElderDefinition && TConfig.I.forceEldersLowCost)
            checkUnlocking = true;
        
        UnlockButton.SetActive(!mechanicDef.IsUnlocked());
        // && binds tighter than ||, so cheat mode alone makes the mechanic unlockable. Otherwise
        // it must allow unlocking, pass checkUnlocking and have enough progression.
        canBeUnlocked = TConfig.I.CheatModeOn || 
                        mechanicDef.CanBeUnlocked 
                        && checkUnlocking 
                        && Game.I.PlayerProfileData.CurrentProgressionCounter >= Points;
        UnlockButton.SetInteractable(canBeUnlocked);
        
        if (mechanicDef.IsUnlocked())
        {
            PointsCost.SetText(LocalizationEngine.GetText("unlocked_yes_title"));
            Arrow.SetActive(true);
        }
        else
        {
            PointsCost.Assign(null, Points);
            Arrow.SetActive(false);
        }

        if (mechanicDef.CanBeUnlocked)
        {
            UnlockButton.textUINew.Text = !checkUnlocking 
                ? LocalizationEngine.GetText("unlock_previous_first") 
                : LocalizationEngine.GetText("unlock_with_points", Points.ToString());
        }
        else
        {
            UnlockButton.textUINew.Text = "Unlock during play";
        }
    }

    public void Update()
    {
        // With mouse and keyboard the button itself is used; the controller icon and the
        // main-button unlock run only for other input systems.
        if (StaticInput.CurrentInputSystem == InputSystem.MKB)
            return;
        
        if (Game.I.UnlocksMenu.FocusGroup.Current != this)
        {
            UnlockControllerIconUI.SetActive(false);
            return;
        }

        bool activeIcon = Game.I.UnlocksMenu.FocusGroup.Current == this && canBeUnlocked;
        UnlockControllerIconUI.SetActive(activeIcon);
        
        if (!mechanicDef.IsUnlocked() && UnlockButton.CanInteract() && StaticInput.ButtonMainDown)
            TryUnlock();
    }

    public void Reinit()
    {
        RefreshPoints();
        TypeIcon.sprite = Game.I.spritesHandler.GetGameDefinitionSprite(mechanicDef.UnlockingIconType);
        
        // Assigned rather than added, so repeated Reinit calls keep a single handler.
        UnlockButton.action = () =>
        {
            TryUnlock();
        };

        DemoLocked.SetActiveFast(mechanicDef.IsDemoLocked());
        
        Title.Text = mechanicDef.GetPrettyName();
        UnlockItems.SetTitle("unlocked_items", true);

        if (mechanicDef.IsImportantMechanic)
        {
            UnlockItems.AddItem(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.MechanicDefinition), 
                new LocKey("important_mechanic"));
        }

        int evCount = 0;
        int laCount = 0;
        
        // Null elements, elements that do not match the expansions and elements not shown in the
        // Agepedia are skipped. Events and labels are only counted; every other element gets its
        // own row. Example: three events and two labels add two summary rows with counts 3 and 2.
        foreach (GameElementDefinition gd in mechanicDef.UnlockedElements)
        {
            if (gd == null) 
                continue;

            if (gd.MatchesExpansions == false)
                continue;

            if (gd.shownInAgepedia == false)
                continue;
            
            if (gd is EventDefinition)
                evCount++;
            else
            if (gd is LabelDefinition)
                laCount++;
            else
                UnlockItems.AddItem(gd);
        }

        if (evCount > 0)
            UnlockItems.AddItem(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.EventDefinition), 
                new LocKey("n_events", evCount.ToString()));
        if (laCount > 0)
            UnlockItems.AddItem(Game.I.spritesHandler.GetGameDefinitionSprite(GameDefinitionType.LabelDefinition), 
                new LocKey("n_labels", laCount.ToString()));
    }
}
